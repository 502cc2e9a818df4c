using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Xml;
using FlickrFetcher.Properties;

namespace FlickrFetcher
{
    /// <summary>
    /// Finds the pictures of a Flickr user and tags through Flickr's REST API and hands
    /// their urls out at random, each one once until every one is out.
    /// </summary>
    public class FlickrImageFinder : IImageFetcher
    {
        /// <summary>
        /// The user name as given to FetchImages; null or empty means photos of any user are
        /// searched.
        /// </summary>
        private string user;
        private string tags;
        private string recentError = string.Empty;
        /// <summary>
        /// Holds every url found by the most recent fetch, and is empty after a failed fetch.
        /// </summary>
        private List<string> urls = new List<string>();
        /// <summary>
        /// Holds the urls not handed out yet. It is filled from urls only after a fetch succeeds,
        /// and urls taken back are added again.
        /// </summary>
        private List<string> notHandedOut = new List<string>();
        Random rand = new Random();

        /// <summary>
        /// Asks Flickr for the photos of the user (if one is given) with any of the tags.
        /// </summary>
        /// <returns>true if at least one photo url was found, false if not: RecentError says why</returns>
        public bool FetchImages(string inUser, string inTags)
        {
            user = inUser;
            tags = inTags;
            // Both lists are cleared first, so a failed fetch leaves no urls from an earlier one
            // and GetImageCount returns 0.
            urls.Clear();
            notHandedOut.Clear();
            try
            {
                // extras=url_m asks Flickr to put a url_m attribute on each photo, which is the
                // attribute the loop below reads.
                string search = "method=flickr.photos.search&extras=url_m&tags=" + Uri.EscapeDataString(tags);
                if (!string.IsNullOrEmpty(user))
                {
                    // The search takes a user id, not a name, so the name is first turned into the
                    // nsid of the matching user.
                    XmlElement found = callFlickr("method=flickr.people.findByUsername&username=" + Uri.EscapeDataString(user));
                    if (found == null)
                    {
                        // callFlickr has already kept Flickr's error message in recentError.
                        return false;
                    }
                    search += "&user_id=" + Uri.EscapeDataString(found["user"].GetAttribute("nsid"));
                }
                XmlElement result = callFlickr(search);
                if (result == null)
                {
                    return false;
                }
                foreach (XmlElement photo in result.GetElementsByTagName("photo"))
                {
                    // Photos that come back without a url_m attribute are skipped.
                    if (photo.GetAttribute("url_m").Length > 0)
                    {
                        urls.Add(photo.GetAttribute("url_m"));
                    }
                }
            }
            catch (Exception e)
            {
                // Network, XML and missing-element errors from either call all end up here.
                recentError = e.Message;
                return false;
            }
            if (urls.Count == 0)
            {
                recentError = "No photos found for user '" + user + "' with tags '" + tags + "'";
                return false;
            }
            notHandedOut.AddRange(urls);
            return true;
        }

        /// <summary>
        /// Makes one call of the REST API.
        /// </summary>
        /// <returns>the rsp element if Flickr answered ok, null (with the error kept) if not</returns>
        private XmlElement callFlickr(string query)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, the loaded document fetches no external DTDs or entities.
            doc.XmlResolver = null;
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Settings.Default.FlickrApiUrl + "?" + query +
                "&api_key=" + Uri.EscapeDataString(Settings.Default.FlickrApiKey));
            using (WebResponse response = request.GetResponse())
            {
                doc.Load(response.GetResponseStream());
            }
            XmlElement rsp = doc["rsp"];
            if (rsp.GetAttribute("stat") == "ok")
            {
                return rsp;
            }
            // This gives text such as "msg (Flickr error code)", with msg and code taken from the
            // err element.
            recentError = rsp["err"].GetAttribute("msg") + " (Flickr error " + rsp["err"].GetAttribute("code") + ")";
            return null;
        }

        public string RecentError()
        {
            return recentError;
        }

        public int GetImageCount()
        {
            return urls.Count;
        }

        /// <summary>
        /// Picks a url not handed out yet; once all are out, any of them.
        /// </summary>
        public string GetRandomPictureUrl()
        {
            // This needs a successful fetch. With urls empty, Next(0) gives 0 and urls[0] throws.
            if (notHandedOut.Count == 0)
            {
                return urls[rand.Next(urls.Count)];
            }
            int which = rand.Next(notHandedOut.Count);
            string url = notHandedOut[which];
            // The url is removed so it is not handed out again until it is returned.
            notHandedOut.RemoveAt(which);
            return url;
        }

        /// <summary>
        /// Takes back a url handed out, so that it can be handed out again.
        /// The url of an entry never filled, or whose download failed, is null or empty and ignored.
        /// </summary>
        public void ReturnRandomPictureUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            notHandedOut.Add(url);
        }

        /// <summary>
        /// override tostring to create a string representation of the finder, useful for debugging.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Flickr Image Finder");
            builder.AppendLine("User : " + user + " Tags : " + tags);
            builder.AppendLine("Number of images : " + urls.Count);
            foreach (string url in urls)
            {
                builder.AppendLine(url);
            }
            return builder.ToString();
        }
    }
}
