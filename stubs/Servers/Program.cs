// Stand-in of the app's backend servers: command line. `--port N` (default 5080), `--relay-port N`
// (the stream relay's, default 5300), `--data FILE` (default: data.json beside the program). Runs until killed or until its piped stdin closes.
using System;
using System.IO;
using System.Threading;

namespace MivenoServers
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 5080;
            int relayPort = 5300;
            string dataFile = ServerStandIn.DefaultDataFile;
            for (int i = 0; i < args.Length; i += 2)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                if (args[i] == "--port" && int.TryParse(value, out int number))
                {
                    port = number;
                }
                else if (args[i] == "--relay-port" && int.TryParse(value, out number))
                {
                    relayPort = number;
                }
                else if (args[i] == "--data" && value != null)
                {
                    dataFile = value;
                }
                else
                {
                    Console.Error.WriteLine("Usage: Servers [--port N] [--relay-port N] [--data FILE]");
                    return 2;
                }
            }

            using (ServerStandIn server = new ServerStandIn(port, dataFile) { RelayPort = relayPort })
            {
                server.Start();
                Console.WriteLine(server.Url);
                Console.WriteLine("stream relay " + server.RelayUrl);
                // A parent that pipes stdin stops us by closing it; a terminal, or the /dev/null a
                // script gives a background job, leaves us running until killed.
                if (Console.IsInputRedirected && new FileInfo("/proc/self/fd/0").LinkTarget != "/dev/null")
                {
                    while (Console.In.ReadLine() != null) { }
                }
                else
                {
                    Thread.Sleep(Timeout.Infinite);
                }
            }
            return 0;
        }
    }
}
