// Stands in for the course portal's servers: command line of the local proxy.
// Usage: mono Portal.exe [--port N] [--data DIR] [--pfx FILE]
//   --port 0 (the default) takes a free port; the chosen one is printed as "Portal listening on 127.0.0.1:N".
//   --data defaults to the data folder beside Portal.exe; without --pfx, https (CONNECT) is refused.
// Runs until killed (SIGTERM / Ctrl+C); it does not read stdin, so it can run in the background.
using System;
using System.IO;
using System.Threading;

namespace Portal
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port = 0;
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"), pfx = null;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port" when value != null: port = int.Parse(value); i++; break;
                    case "--data" when value != null: data = value; i++; break;
                    case "--pfx" when value != null: pfx = value; i++; break;
                    default:
                        Console.Error.WriteLine("usage: Portal.exe [--port N] [--data DIR] [--pfx FILE]");
                        return 2;
                }
            }
            var server = PortalServer.Start(port, data, pfx);
            server.Log = line => Console.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + line);
            Console.WriteLine($"Portal listening on 127.0.0.1:{server.Port} (data {server.DataDir}, https {(pfx == null ? "off" : "on")})");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
