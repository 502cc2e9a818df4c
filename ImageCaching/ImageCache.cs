using System;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;


namespace ImageCaching
{
    /// <summary>
    /// This is a fixed number of entries. Each entry moves from empty to uploading to available,
    /// and then between available and inuse. A failed download puts it back to empty.
    /// </summary>
    public class ImageCache : IGetCachedImage
    {
        /// <summary>
        /// cache is an array of structures. Each structure contains the actual cached image and the
        /// state of the cache for the image.
        /// </summary>
        private CacheEntry[] cache;
        Random rand = new Random();
        /// <summary>
        /// Constructor becomes very simple - just allocating our fixed size cache.
        /// Each element represents one entry in our cache.
        /// </summary>
        FlickrFetcher.IImageFetcher urlFetcher;
        public ImageCache(int inSize, FlickrFetcher.IImageFetcher inUrlFetcher)
        {
            // A size of 0 gives a cache that never adds an image, and a negative size throws.
            cache = new CacheEntry[inSize];
            for (int i = 0; i < cache.Length; i++)
            {
                cache[i] = new CacheEntry();
            }
            urlFetcher =  inUrlFetcher;
        }

        /// <summary>
        /// Looks first for an empty slot. If it finds nothing, it picks the available
        /// entry with the highest used count.
        /// </summary>
        /// <returns></returns>
        public CacheEntry FindOldestEntry()
        {
            // Entries that are uploading match no case, so they are skipped just like inuse ones.
            CacheEntry returnEntry = null;
            foreach (CacheEntry entry in cache)
            {
                switch (entry.State)
                {
                    case CacheEntryState.empty:
                        return entry;  //found an empty entry, return immediately, we are done.
                    case CacheEntryState.inuse:
                        break;   //ignore the element if it's in use.
                    case CacheEntryState.available:
                        // The most shown image gets replaced first. With counts 3 and 5, the entry
                        // at 5 is taken. On a tie the earlier entry stays.
                        if (returnEntry == null || entry.UsedCount > returnEntry.UsedCount)
                        { //found a more used one, take that instead.
                            returnEntry = entry;
                        }
                        break;
                }

            }
            // This returns null when every entry is uploading or inuse.
            return returnEntry;  //no empty ones, return the most used available one, null if none is available.

        }

        /// <summary>
        /// Called by handler to add an Image to our cache. If there is an empty slot, we use that.
        /// If not, we find the oldest image and replace it.
        /// </summary>
        /// <returns>true if image was added, false if not</returns>
        public bool AddImage(string imageURL)
        {
            // A url that is already in a non-empty entry is not downloaded a second time.
            if (ImagePresent(imageURL))
            {
                return false;
            }
            CacheEntry entry = FindOldestEntry();
            // Every entry is busy, so nothing is replaced.
            if (entry == null)
            {
                return false;
            }
            // The old url goes back to the fetcher before it is overwritten. An empty slot holds
            // null or string.Empty, which FlickrImageFinder ignores.
            urlFetcher.ReturnRandomPictureUrl(entry.ImageUrl);
            //Update the CacheEntry and get a bitmap set up.
            entry.State = CacheEntryState.uploading;
            entry.ImageUrl = imageURL;
            // The uploading state set above keeps this entry away from FindOldestEntry and
            // GetRandomImage until a handler runs. Both handlers are attached before UriSource and
            // EndInit start the download.
            BitmapImage image = new BitmapImage();
            entry.Image = image;
            //begin the initialization process.
            image.BeginInit();
            //add a callback for when the download completes.
            image.DownloadCompleted += new EventHandler(downloadDone);
            //add a callback for when the download fails.
            image.DownloadFailed += new EventHandler<ExceptionEventArgs>(downloadFailed);
            //set the URI, which starts the download process.
            image.UriSource = new Uri(imageURL);
            //call EndInit which will make the process go on its own from now.
            image.EndInit();
            return true;
        }
        public bool AddRandomImage()
        {
            // ImagesLoaded counts every non-empty entry. Once it equals the fetcher's count, every
            // url is already cached or downloading. For example, 20 photos and 30 slots stop here
            // at 20.
            if (ImagesLoaded == urlFetcher.GetImageCount())
            {
                return false;

            }
            string url = urlFetcher.GetRandomPictureUrl();
            return  AddImage(url);
        }

        /// <summary>
        /// Entries are matched to the image by reference. The entry goes back to empty. Its url is
        /// set to string.Empty, so ReturnRandomPictureUrl ignores it later and the failed url is
        /// not put back into the fetcher's pool.
        /// </summary>
        void downloadFailed(object sender, EventArgs e)
        {
            BitmapImage image = sender as BitmapImage;
            foreach (CacheEntry entry in cache)
            {
                if (entry.Image == image)
                {
                    entry.UsedCount = 0;
                    entry.State = CacheEntryState.empty;
                    entry.ImageUrl = string.Empty;
                }
            }

        }

        /// <summary>
        /// This gets   called by PresentationCore when the download has succeeded.
        /// </summary>
        void downloadDone(object sender, EventArgs e)
        {
            BitmapImage image = sender as BitmapImage;
            foreach (CacheEntry entry in cache)
            {
                if (entry.Image == image)
                {
                    // A fresh image starts at 0 uses, which makes it the last choice among
                    // available entries for replacement.
                    entry.UsedCount = 0;
                    entry.State = CacheEntryState.available;
                }
            }

        }



        public BitmapImage GetRandomImage()
        {
            // The first pass counts the available entries. The second pass walks to the which-th
            // of them. With 3 available and which = 1, the second available entry is taken.
            int howMany = 0;
            foreach (CacheEntry entry in cache)
            {
                if (entry.State == CacheEntryState.available)
                {
                    howMany++;
                }
            }
            if (howMany == 0)
            {
                return null;
            }
            int which = rand.Next(howMany);
            howMany = 0;
            foreach (CacheEntry entry in cache)
            {
                if (entry.State == CacheEntryState.available)
                    if (which == howMany)
                    {
                        // Marked inuse, the entry is neither handed out again nor replaced until
                        // ReturnImage.
                        entry.State = CacheEntryState.inuse;
                        return entry.Image;

                    }
                    else
                    {
                        howMany++;
                    }
            }
            return null;
        }

        /// <summary>
        /// Each return counts one more showing, which raises the entry's priority for replacement.
        /// An image not in the cache changes nothing.
        /// </summary>
        public void ReturnImage(BitmapImage image)
        {
            foreach (CacheEntry entry in cache)
            {
                if (entry.Image == image)
                {
                    entry.State = CacheEntryState.available;
                    entry.UsedCount++;
                    break;
                }
            }
        }
        /// <summary>
        /// Adds up entries that have a state of available.
        /// </summary>
        public int ImagesAvailable
        {
            get
            {
                int count = 0;
                foreach (CacheEntry entry in cache)
                {
                    if (entry.State == CacheEntryState.available)
                    {
                        count++;
                    }
                }
                return count;
            }
        }
        /// <summary>
        /// Adds up entries that are not empty.
        /// </summary>
        public int ImagesLoaded
        {
            get
            {
                int count = 0;
                foreach (CacheEntry entry in cache)
                {
                    // Uploading and inuse entries count as loaded, not just available ones.
                    if ((entry.State) != CacheEntryState.empty)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// override tostring to create a string representation of the cache, useful for debuggin.
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Image Cache size : " + cache.Length);
            foreach (CacheEntry en in cache)
            {

                builder.AppendLine(en.ToString());
            }
            return builder.ToString();


        }

        /// <summary>
        /// Checks whether a non-empty entry already holds the given url.
        /// </summary>
        /// <returns>true if the url is already cached</returns>
        public bool ImagePresent(string path)
        {
            foreach (CacheEntry entry in cache)
            {
                // Empty entries are skipped whatever url they still hold.
                if (entry.State != CacheEntryState.empty && entry.ImageUrl == path)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// This nested class represents an actual cache structure. It contains the actual cached image, 
        /// the url of the image, the amount of time it has been used, and the state of the 
        /// cache entry.
        /// </summary>
        public class CacheEntry
        {
            public BitmapImage Image;
            public string ImageUrl;
            public int UsedCount;
            public CacheEntryState State;
            /// <summary>
            /// Constructor makes it an invalidentry.
            /// </summary>
            public CacheEntry()
            {
                Image = null;
                // The count stays -1 until a completed download sets it to 0.
                UsedCount = -1;
                State = CacheEntryState.empty;

            }
            /// <summary>
            /// Creates a text version of the State, useful for debugging and printing all the cached 
            /// images and their states.
            /// </summary>
            /// <returns>text version of enum</returns>
            public string StateString()
            {
                switch (State)
                {
                    case CacheEntryState.available:
                        return "available";
                    case CacheEntryState.empty:
                        return "empty";
                    case CacheEntryState.inuse:
                        return "inuse";
                    case CacheEntryState.uploading:
                        return "uploading";
                    default:
                        return "invalid";
                }

            }
            /// <summary>
            /// Creates a text version of this entry, useful for debugging and
            /// printing all cache entries with their states.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                return "Image: " + ImageUrl + " Used: " + UsedCount + " "
                    + StateString();
            }

        }
        /// <summary>
        /// This is the startup state, which means no entry has ever been loaded.
        /// It is possible that the entry is being downloaded, which is the uploading state.
        /// If the entry is done downloading, it becomes available.
        /// If the entry is given to an observer, it becomes in inuse.
        /// When the entry is given back to our cache, it becomes available again.
        /// </summary>
        public enum CacheEntryState
        {
            /// <summary>
            /// See the summary above for how these states move.
            /// </summary>
            empty, uploading, available, inuse
        }


    }
}
