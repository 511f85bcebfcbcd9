// Starts the stand-in MongoDB server on 127.0.0.1, on the port of the first argument (default 27017).
using System;
using System.Threading;

namespace Stubs.MongoServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new InMemoryMongoServer(args.Length > 0 ? int.Parse(args[0]) : 27017);
            server.Start();
            Console.WriteLine($"stand-in MongoDB server listening on 127.0.0.1:{server.Port}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
