// Stands in for the product's web backend process: starts BackendServer on 127.0.0.1 and waits.
using System;
using System.Threading;

namespace Backend
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new BackendServer(args.Length > 0 ? int.Parse(args[0]) : 5080);
            server.Start();
            Console.WriteLine("Backend listening on " + server.BaseUrl);
            new ManualResetEvent(false).WaitOne();
        }
    }
}
