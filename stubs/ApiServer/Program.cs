// Starts the server stand-in (see ApiServer.cs) by hand:
//   mono ApiServer.exe [address] [data folder] [log folder]
using System;
using System.IO;
using System.Threading;

namespace ApiServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "127.0.0.2";
            string dataDir = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            string logDir = args.Length > 2 ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");

            ApiServer server = new ApiServer(address, dataDir, logDir);
            server.Start();
            Console.WriteLine("Listening on http://{0}/ (logs in {1}); Enter stops it.", address, logDir);
            if (Console.ReadLine() == null)
            {
                Thread.Sleep(Timeout.Infinite);
            }
            server.Stop();
        }
    }
}
