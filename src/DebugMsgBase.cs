/*
 * Turns debug-message output on or off from a master text file in the Windows temp directory. A
 * line whose first word equals this instance's token turns collection on, and an optional second
 * part names where output goes: the console, or a file inside that directory. The one-second timer
 * only raises a flag, and Collecting and Msg share a three-second throttle before calling
 * ParseMasterFile, which rereads the file only when its write time has changed. Msg drops repeated
 * messages and writes timestamped lines, each preceded by any pending continuation text; failures
 * switch collection off instead of throwing.
 */
using System;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using System.Threading;

//This base class is to be used for native and mixed implementation of debug message functionaity.

namespace Brimerel.Prometheus
{
    public class DebugMsgBase
    {
        // Information about the debug master file.
        string              m_masterFileBase;
        string              m_masterFileName;
        /// <summary>
        /// True only while the last parsed master file holds a line for m_token; Collecting returns
        /// it and Msg writes only when it is set.
        /// </summary>
        bool                m_debugDump;
        /// <summary>
        /// Null means nothing is written even while collecting; when m_consoleOutput is set, this
        /// holds the console keyword instead of a path.
        /// </summary>
        string              m_logFileName;
        FileSecurity        m_security;
        string              m_lastMsg;
        /// <summary>
        /// Text written before the next message: "..." after suppressed duplicates, a banner after
        /// a reparse. Msg clears it at its end.
        /// </summary>
        string              m_continue;
        System.Threading.Timer
                            m_timer;
        bool                m_consoleOutput = false;
        bool                m_emitDebugLine;
        System.Diagnostics.Process m_process = System.Diagnostics.Process.GetCurrentProcess();
        /// <summary>
        /// A value of DateTime.MinValue never equals a real write time, so the next check rereads
        /// the file.
        /// </summary>
        DateTime            m_masterFileModified = DateTime.MinValue;
        /// <summary>
        /// Shared by Collecting and Msg, so a parse triggered by either one holds back the other
        /// for three seconds.
        /// </summary>
        DateTime m_nextCheck = DateTime.MinValue;
        bool                m_recheckCollectionState = true;    
        String m_token;

        public DebugMsgBase(String token,  bool emitDebugLine)
        {
            m_token = token;
            m_emitDebugLine = emitDebugLine;
            // The first tick comes at once and then every 1000 ms; the callback only sets a flag,
            // so parsing always happens on the calling thread.
            m_timer = new Timer(new TimerCallback(TimerExpired), null, 0, 1000);
        }    
  
        void ParseMasterFile()
        {
            try
            {
                if (m_security == null)
                {
                    // Create an ACL for debug files.
                    m_security = new FileSecurity();
                    // Authenticated users get Modify rights; the rule applies only when Msg's
                    // FileStream creates a new log file.
                    FileSystemAccessRule rule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null), 
                        FileSystemRights.Modify, 
                        AccessControlType.Allow);
                    m_security.SetAccessRule(rule);
                }
                if (m_masterFileName == null)
                {
                    // For example, a windir of C:\Windows gives C:\Windows\temp. If windir is
                    // unset, Combine throws, and the catch below turns collection off;
                    // m_masterFileName stays null, so the next check tries again.
                    m_masterFileBase = Path.Combine(Environment.GetEnvironmentVariable("windir"), "temp");
                    m_masterFileName = Path.Combine(m_masterFileBase, "ExactiveDebugMaster.txt");
                }
            }
            catch
            {
                m_debugDump = false;
                m_recheckCollectionState = false;
                return;
            }



            try
            {
                if (File.Exists(m_masterFileName))
                {
                    DateTime fileModified = File.GetLastWriteTime(m_masterFileName);
                    // An unchanged write time skips the read and keeps the values from the last
                    // parse.
                    if (fileModified != m_masterFileModified)
                    {
                        // Need to re-read, reset values, then parse file for this token
                        m_logFileName = null;
                        m_debugDump = false;
                        using (StreamReader sr = new StreamReader(m_masterFileName))
                        {
                            String line;
                            while ((line = sr.ReadLine()) != null)
                            {
                                // A split into at most two parts at the first space or tab: "Tok
                                // logs\a.txt" gives "Tok" and " logs\a.txt", which is trimmed to
                                // "logs\a.txt". Every matching line is applied, so a later name
                                // replaces an earlier one.
                                String[] tokens = line.Split(new char[] { ' ', '\t' }, 2);
                                if (tokens.Length > 0 && tokens[0].Trim() == m_token)
                                {
                                    m_debugDump = true;
                                    if (tokens.Length > 1)
                                    {
                                        // Second part defines log file name.  Trim it and use it if not empty.
                                        line = tokens[1].Trim();
                                        if (line != String.Empty)
                                        {
                                            m_logFileName = line;
                                            m_consoleOutput = m_logFileName.Equals("Console", StringComparison.InvariantCultureIgnoreCase);
                                            if (!m_consoleOutput && !Path.IsPathRooted(m_logFileName))
                                            {
                                                // If the file name is relative, make it relative to the directory where the master file is.
                                                m_logFileName = Path.Combine(m_masterFileBase, m_logFileName);
                                            }
                                            // The separator is appended so that a sibling such as
                                            // C:\Windows\tempX fails the prefix test. "..\x.txt"
                                            // resolves to C:\Windows\x.txt and is dropped.
                                            if (!m_consoleOutput && !Path.GetFullPath(m_logFileName).StartsWith(Path.GetFullPath(m_masterFileBase) + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                                            {
                                                // A log file outside the master file's directory is not written.
                                                m_logFileName = null;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        m_masterFileModified = fileModified;
                        // The banner is a separator line twice, then the process name, then the
                        // separator again. It marks the first message written after the
                        // configuration was reread.
                        m_continue = String.Format("{0}\r\n{0}\r\n{1}\r\n{0}", "######################################################", System.Diagnostics.Process.GetCurrentProcess().ProcessName);
                    }
                }
                else
                {
                    // Master file doesn't exist but may have before now.  Recheck.
                    m_debugDump = false;
                    m_logFileName = null;
                    // Resetting the time means a file recreated later is always parsed, even if
                    // its write time matches the old one.
                    m_masterFileModified = DateTime.MinValue;
                }
            }
            catch
            {
                // A read failure turns collection off. The reset time makes the next check try the
                // read again.
                m_debugDump = false;
                m_logFileName = null;
                m_masterFileModified = DateTime.MinValue;
            }
        }

        void TimerExpired(object dummy)
        {
            m_recheckCollectionState = true;
        }

        public bool Collecting
        {
            get
            {
                if (m_recheckCollectionState)
                {
                    try
                    {
                        // The flag is cleared before parsing, so even after an exception there is
                        // no new attempt until the next timer tick sets it again.
                        m_recheckCollectionState = false;
                        DateTime now = DateTime.Now;
                        if (now > m_nextCheck)
                        {
                            ParseMasterFile();
                            m_nextCheck = now.AddSeconds(3);
                        }
                    }
                    catch
                    {
                    }
                }
                // Between checks, this returns the cached result without touching the file.
                return m_debugDump;
            }
        }

        public string LastMsg 
        { 
            get 
            { 
                return m_lastMsg; 
            } 
            set 
            { 
                m_lastMsg = value;
            }
        }

        public string Continue
        {
            get
            {
                return m_continue;
            }
            set 
            {
                m_continue = value;
            }

        }
        public void Msg(string msg, bool force)
        {


            // A repeated message is not written; "..." is queued so the next different message
            // shows that something was skipped. This test runs before any collection check.
            if (!force && msg == m_lastMsg)
            {
                m_continue = "...";
                return;
            }
            m_lastMsg = msg;
            DateTime now;
            // Checking the debug master file is very time consuming so we only do it about every 3 seconds.
            try
            {
                now = DateTime.Now;
                if (now > m_nextCheck)
                {
                    ParseMasterFile();
                    m_nextCheck = now.AddSeconds(3);
                }
            }
            catch
            {
                // Returning here skips the reset at the end, so pending continuation text is kept.
                return;
            }
            if (m_debugDump)
            {
                try
                {
                    if (m_logFileName != null)
                    {
                        // Example output: "14:03:07.125(4321) text", with the time from the check
                        // above and the process id.
                        msg = string.Format("{0}({1}) {2}", now.ToString("HH':'mm':'ss.fff"), m_process.Id, msg);
                        if (m_consoleOutput)
                        {
                            // When we are writing to the console there's no need to reopen the log on every message.
                            if (m_continue != null)
                            {
                                Console.WriteLine(m_continue);
                            }
                            Console.WriteLine(msg);
                        }
                        else
                        {
                            // The file is opened for appending once per message and can be read by
                            // others meanwhile; it is created with the m_security ACL if it does
                            // not exist.
                            using (FileStream fs = new FileStream(m_logFileName, FileMode.Append, FileSystemRights.AppendData, FileShare.Read, 4096, FileOptions.None, m_security))
                            {
                                using (StreamWriter sw = new StreamWriter(fs, Encoding.Default))
                                {
                                    if (m_continue != null)
                                    {
                                        sw.WriteLine(m_continue);
                                    }
                                    sw.WriteLine(msg);
                                    sw.Flush();
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // Ignore errors writing to debug log.
                }
            }
            // The reset happens even when nothing was written, so a banner or "..." is dropped
            // while collection is off or no log name is set.
            m_continue = null;
        }
    }
}
