// Stands in for the IXLANO backend web service (see BackendServer.cs): the console entry point.
// Usage: BackendServer.exe <port> [dataFolder]; the data folder defaults to "data" next to the exe.
using System;
using System.IO;
using System.Threading;

namespace BackendStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: BackendServer.exe <port> [dataFolder]");
                return 2;
            }
            string dataFolder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            using (new BackendServer(port, dataFolder).Start())
            {
                Console.WriteLine($"Backend stand-in listening on http://127.0.0.1:{port}/ (data: {dataFolder}); Ctrl+C stops it.");
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
