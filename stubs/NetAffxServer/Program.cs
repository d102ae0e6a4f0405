// Stand-in for the vendor's catalogue server: NetAffxServer.exe FOLDER PORT USER:PASSWORD...
using System;
using System.Linq;
using System.Threading;

namespace NetAffxServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: NetAffxServer.exe FOLDER PORT USER:PASSWORD...");
                return 1;
            }

            var server = new CatalogueServer(args[0], int.Parse(args[1]), args.Skip(2));
            server.Start();
            Console.WriteLine("Serving {0} at {1}", args[0], server.Url);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
