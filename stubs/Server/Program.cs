// Stand-in for the Valvovex backend and storage, run as its own process:
//   dotnet run --project stubs/Server -- [--port 8081] [--data <dir>]
// (the SMTP receiver takes the next port, 8082 by default).
// It runs until killed, or until its standard input closes (when that is not /dev/null), so a
// start script can stop it by closing the pipe.
using System;
using System.IO;
using System.Threading;

namespace Valvovex.Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8081;
            string data = Path.Combine(Path.GetTempPath(), "valvovex-server");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            BackendServer server = BackendServer.Start(port, data);
            Console.WriteLine("Valvovex stand-in server on " + server.BaseUrl + " (SMTP on port " + server.SmtpPort + "), data in " + server.DataDir);
            if (!Console.IsInputRedirected || IsDevNull())
            {
                Thread.Sleep(Timeout.Infinite);
            }
            while (Console.In.ReadLine() != null)
            {
            }
            server.Stop();
        }

        private static bool IsDevNull()
        {
            FileInfo stdin = new FileInfo("/proc/self/fd/0");
            return stdin.Exists && stdin.LinkTarget == "/dev/null";
        }
    }
}
