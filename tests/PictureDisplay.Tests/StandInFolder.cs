/*
 * Gives each test its own folder and HTTP server: tests write files with Write, build their urls
 * with Url, and Dispose stops the server and removes the folder.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using FlickrServer;

namespace PictureDisplay.Tests
{
    // A temporary folder served by the Flickr stand-in on a free 127.0.0.1 port.
    public class StandInFolder : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so Folder and Port are set when the
        /// server is built.
        /// </summary>
        public readonly string Folder = Directory.CreateTempSubdirectory("picturedisplay").FullName;
        public readonly int Port = FreePort();
        private readonly FlickrStandIn server;

        public StandInFolder()
        {
            server = new FlickrStandIn(Port, Folder);
            server.Start();
        }

        public string Url(string path)
        {
            return "http://127.0.0.1:" + Port + "/" + path;
        }

        public void Write(string path, string content)
        {
            // Nested paths such as photos/alice/x.png need their parent folders made first.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(Folder, path)));
            File.WriteAllText(Path.Combine(Folder, path), content);
        }

        public static int FreePort()
        {
            // Binding port 0 lets the system pick a free loopback port, which is read back and
            // then released.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            server.Stop();
            Directory.Delete(Folder, true);
        }
    }
}
