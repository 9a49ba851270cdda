/*
 * Prints the instrument name and assembly version, builds a DebugMsgBase from the first argument,
 * shows whether it collects, then sends each later argument as a message.
 */
using System;
using Brimerel.Prometheus;
using Brimerel.Prometheus.Version;

// Does a caller's part: Example.exe TOKEN MESSAGE...
class Program
{
    static void Main(string[] args)
    {
        Console.WriteLine("{0} {1}", Instrument.Name, Brimerel.Prometheus.Version.Version.Assembly);
        DebugMsgBase debug = new DebugMsgBase(args[0], false);
        Console.WriteLine("Collecting: {0}", debug.Collecting);
        for (int i = 1; i < args.Length; i++)
        {
            debug.Msg(args[i], false);
        }
    }
}
