// Stand-in for Flickr and the feed's host: FlickrServer PORT FOLDER serves FOLDER on http://127.0.0.1:PORT/.
using System;
using System.Threading;

namespace FlickrServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: FlickrServer PORT FOLDER");
                return 1;
            }
            FlickrStandIn server = new FlickrStandIn(int.Parse(args[0]), args[1]);
            server.Start();
            Console.WriteLine("Flickr stand-in: REST API at http://127.0.0.1:" + args[0] + "/services/rest/, files from " + args[1] + "; Ctrl+C stops it");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
