/*
 * Checks DebugMsgBase against a master file in a random folder that windir points to, and that
 * folder is created anew for each test. Master writes that file, and CaptureConsole returns
 * whatever an action prints. The tests cover which lines make the object collect, edits that are
 * seen while it runs, log file and console output, and dropped repeats.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Brimerel.Prometheus.Tests
{
    // One class, so that the tests that set windir or the console never run in parallel.
    public class DebugMsgBaseTests
    {
        readonly string m_temp;

        public DebugMsgBaseTests()
        {
            string windir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            m_temp = Path.Combine(windir, "temp");
            Directory.CreateDirectory(m_temp);
            Environment.SetEnvironmentVariable("windir", windir);
        }

        void Master(string text)
        {
            File.WriteAllText(Path.Combine(m_temp, "ExactiveDebugMaster.txt"), text);
        }

        static string CaptureConsole(Action action)
        {
            TextWriter old = Console.Out;
            StringWriter sw = new StringWriter();
            Console.SetOut(sw);
            // The finally puts back the earlier writer even if the action throws, so later tests
            // do not print into this capture.
            try { action(); } finally { Console.SetOut(old); }
            return sw.ToString();
        }

        [Fact]
        public void Collecting_WhenALineBeginsWithTheToken()
        {
            Master("OTHER\nTOKEN\tlog.txt\n");
            Assert.True(new DebugMsgBase("TOKEN", false).Collecting);
        }

        [Fact]
        public void NotCollecting_ForOtherTokenMissingMasterOrNoWindir()
        {
            // A longer word that starts with the token does not count, nor does the token later in
            // a line; then a missing file, and then no windir, also leave it off.
            Master("TOKENS\nOTHER TOKEN\n");
            Assert.False(new DebugMsgBase("TOKEN", false).Collecting);
            File.Delete(Path.Combine(m_temp, "ExactiveDebugMaster.txt"));
            Assert.False(new DebugMsgBase("TOKEN", false).Collecting);
            Master("TOKEN\n");
            Environment.SetEnvironmentVariable("windir", null);
            Assert.False(new DebugMsgBase("TOKEN", false).Collecting);
        }

        [Fact]
        public void EditedMasterFile_IsPickedUpWhileRunning()
        {
            Master("TOKEN\n");
            DebugMsgBase debug = new DebugMsgBase("TOKEN", false);
            Assert.True(debug.Collecting);
            Master("OTHER\n");
            // The write time is moved a minute ahead so it differs from the first write; the loop
            // then polls every 100 ms for up to 10 seconds.
            File.SetLastWriteTime(Path.Combine(m_temp, "ExactiveDebugMaster.txt"), DateTime.Now.AddMinutes(1));
            Stopwatch watch = Stopwatch.StartNew();
            while (debug.Collecting && watch.Elapsed.TotalSeconds < 10)
            {
                Thread.Sleep(100);
            }
            Assert.False(debug.Collecting);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void Msg_AppendsToTheLogFile(bool absolute)
        {
            string log = Path.Combine(m_temp, "debug.log");
            // Runs once with a bare file name, expected under m_temp, and once with the full path;
            // both must land in the same file.
            Master("TOKEN " + (absolute ? log : "debug.log") + "\n");
            new DebugMsgBase("TOKEN", false).Msg("hello", false);
            // Splits on either newline style; the expected layout has the process name on the
            // third line and the timed message, with the process id in parentheses, on the fifth.
            string[] lines = File.ReadAllText(log).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Assert.Equal(Process.GetCurrentProcess().ProcessName, lines[2]);
            Assert.Matches(new Regex(@"^\d\d:\d\d:\d\d\.\d{3}\(" + Process.GetCurrentProcess().Id + @"\) hello$"), lines[4]);
        }

        [Fact]
        public void Msg_WritesToTheConsole()
        {
            Master("TOKEN console\n");
            string output = CaptureConsole(() => new DebugMsgBase("TOKEN", false).Msg("hello", false));
            Assert.Contains(Process.GetCurrentProcess().ProcessName, output);
            Assert.EndsWith(") hello" + Environment.NewLine, output);
        }

        [Fact]
        public void Repeats_AreDroppedUnlessForced()
        {
            Master("TOKEN Console\n");
            DebugMsgBase debug = new DebugMsgBase("TOKEN", false);
            debug.Msg("first", false);
            string output = CaptureConsole(() =>
            {
                debug.Msg("first", false);
                debug.Msg("first", true);
                debug.Msg("first", false);
                debug.Msg("second", false);
            });
            string[] lines = output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // Expected trace: the plain repeat prints "...", the forced one prints the message
            // again, the next plain repeat prints "..." again, and a new message prints in full.
            Assert.Equal(4, lines.Length);
            Assert.Equal("...", lines[0]);
            Assert.EndsWith(") first", lines[1]);
            Assert.Equal("...", lines[2]);
            Assert.EndsWith(") second", lines[3]);
        }

        [Theory]
        [InlineData("")]
        [InlineData(" ../outside.log")]
        public void TokenAloneOrLogOutsideTheFolder_CollectsButWritesNothing(string log)
        {
            // With no log name, or one that climbs out of temp with "../", the object still
            // collects but must print nothing and create no file.
            Master("TOKEN" + log + "\n");
            DebugMsgBase debug = new DebugMsgBase("TOKEN", false);
            string output = CaptureConsole(() => debug.Msg("hello", false));
            Assert.True(debug.Collecting);
            Assert.Equal("", output);
            // Only the master file may sit in temp, and windir itself must hold no files, so
            // outside.log was never written.
            Assert.Single(Directory.GetFiles(m_temp));
            Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(m_temp)));
        }
    }
}
