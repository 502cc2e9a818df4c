// Stand-in for Flickr's REST API (flickr.people.findByUsername, flickr.photos.search) and its photo server,
// and a plain file server for the rest of a run (the RSS feed, the background image).
// Photos are the files under FOLDER/photos/USERNAME/; a photo's tags are the words of its file name split on '-'.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;

namespace FlickrServer
{
    public class FlickrStandIn
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string folder;

        public FlickrStandIn(int port, string inFolder)
        {
            folder = Path.GetFullPath(inFolder);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public void Start()
        {
            listener.Start();
            listener.BeginGetContext(onRequest, null);
        }

        public void Stop()
        {
            listener.Close();
        }

        private void onRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(onRequest, null);
            }
            catch (Exception)
            {
                return;    // stopped
            }
            using (HttpListenerResponse response = context.Response)
            {
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                byte[] body;
                if (path == "/services/rest/")
                {
                    response.ContentType = "text/xml";
                    body = Encoding.UTF8.GetBytes(answer(context.Request));
                }
                else if (File.Exists(Path.Combine(folder, path.TrimStart('/'))))
                {
                    body = File.ReadAllBytes(Path.Combine(folder, path.TrimStart('/')));
                }
                else
                {
                    response.StatusCode = 404;
                    body = new byte[0];
                }
                response.OutputStream.Write(body, 0, body.Length);
            }
        }

        private string[] users()
        {
            string photos = Path.Combine(folder, "photos");
            return Directory.Exists(photos) ? Directory.GetDirectories(photos).Select(Path.GetFileName).OrderBy(u => u).ToArray() : new string[0];
        }

        // A user's nsid is its place among the users, in Flickr's form.
        private static string nsid(string[] users, string user)
        {
            return (Array.IndexOf(users, user) + 1) + "@N00";
        }

        private string answer(HttpListenerRequest request)
        {
            string[] allUsers = users();
            // Any non-empty api_key is accepted here, whereas Flickr itself checks the key and
            // gives error 100 for one it does not know.
            if (string.IsNullOrEmpty(request.QueryString["api_key"]))
            {
                return fail(100, "Invalid API Key");
            }
            switch (request.QueryString["method"])
            {
                case "flickr.people.findByUsername":
                    string user = request.QueryString["username"];
                    if (!allUsers.Contains(user))
                    {
                        return fail(1, "User not found");
                    }
                    return "<rsp stat=\"ok\"><user id=\"" + nsid(allUsers, user) + "\" nsid=\"" + nsid(allUsers, user) + "\"><username>"
                        + SecurityElement.Escape(user) + "</username></user></rsp>";
                case "flickr.photos.search":
                    string[] tags = (request.QueryString["tags"] ?? "").Split(',').Select(t => t.Trim().ToLowerInvariant()).Where(t => t.Length > 0).ToArray();
                    string userId = request.QueryString["user_id"];
                    StringBuilder photos = new StringBuilder();
                    int count = 0;
                    foreach (string owner in allUsers.Where(u => string.IsNullOrEmpty(userId) || nsid(allUsers, u) == userId))
                    {
                        foreach (string file in Directory.GetFiles(Path.Combine(folder, "photos", owner)).OrderBy(f => f))
                        {
                            string title = Path.GetFileNameWithoutExtension(file);
                            if (tags.Length > 0 && !title.ToLowerInvariant().Split('-').Intersect(tags).Any())
                            {
                                continue;
                            }
                            string url = "http://" + request.Url.Authority + "/photos/" + Uri.EscapeDataString(owner) + "/" + Uri.EscapeDataString(Path.GetFileName(file));
                            // url_m is written for every photo in this stub, while Flickr returns
                            // it only when the extras argument asks for url_m.
                            photos.Append("<photo id=\"" + (++count) + "\" owner=\"" + nsid(allUsers, owner) + "\" title=\"" + SecurityElement.Escape(title)
                                + "\" url_m=\"" + SecurityElement.Escape(url) + "\" />");
                        }
                    }
                    // All matches come back as one page, with perpage set to the count, unlike
                    // Flickr, which pages results and ignores no per_page or page argument.
                    return "<rsp stat=\"ok\"><photos page=\"1\" pages=\"1\" perpage=\"" + count + "\" total=\"" + count + "\">" + photos + "</photos></rsp>";
                default:
                    return fail(112, "Method \"" + request.QueryString["method"] + "\" not found");
            }
        }

        private static string fail(int code, string message)
        {
            return "<rsp stat=\"fail\"><err code=\"" + code + "\" msg=\"" + SecurityElement.Escape(message) + "\" /></rsp>";
        }
    }
}
