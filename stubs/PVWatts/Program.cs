// Stand-in for the PVWatts web service: runs PVWattsServer on 127.0.0.1 until Ctrl-C or SIGTERM.
using System;
using System.Threading;

namespace PVWatts
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: PVWatts.exe PORT");
                return 1;
            }
            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            using (PVWattsServer server = new PVWattsServer(port))
            {
                server.Start();
                Console.WriteLine("PVWatts stand-in on http://127.0.0.1:" + port + "/api/pvwatts/v6.xml");
                stop.WaitOne();
            }
            return 0;
        }
    }
}
