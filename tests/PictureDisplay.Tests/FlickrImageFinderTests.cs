/*
 * Runs FlickrImageFinder against FlickrStandIn serving a temporary folder of empty png files, with
 * the shared Settings.Default pointed at it, and checks the urls handed out and the reasons given
 * on failure.
 */
using System.Linq;
using FlickrFetcher;
using FlickrFetcher.Properties;
using Xunit;

namespace PictureDisplay.Tests
{
    public class FlickrImageFinderTests
    {
        [Fact]
        public void FindsTheUsersPhotosWithTheTagsAndHandsEachOutOnceBeforeAnyRepeats()
        {
            using (StandInFolder server = flickr())
            {
                FlickrImageFinder finder = new FlickrImageFinder();

                // The assertions below expect only alice's beach-dog.png and sunset.png, leaving
                // out her city.png and bob's dog.png.
                Assert.True(finder.FetchImages("alice", "dog, sunset"));

                Assert.Equal(2, finder.GetImageCount());
                string[] urls = { server.Url("photos/alice/beach-dog.png"), server.Url("photos/alice/sunset.png") };
                string first = finder.GetRandomPictureUrl();
                string second = finder.GetRandomPictureUrl();
                // The two picks come in random order, so they are sorted before comparing; urls is
                // already in that order, beach-dog before sunset.
                Assert.Equal(urls, new[] { first, second }.OrderBy(u => u));
                // Both urls are out now, so the third pick falls back to any url.
                Assert.Contains(finder.GetRandomPictureUrl(), urls);

                finder.ReturnRandomPictureUrl(null);
                finder.ReturnRandomPictureUrl("");
                Assert.Contains(finder.GetRandomPictureUrl(), urls);
                // The null and empty returns were ignored, so first is the only url not handed out
                // and must come back next.
                finder.ReturnRandomPictureUrl(first);
                Assert.Equal(first, finder.GetRandomPictureUrl());
            }
        }

        [Theory]
        [InlineData("nobody", "dog", "User not found")]
        [InlineData("alice", "volcano", "No photos found for user 'alice' with tags 'volcano'")]
        public void FailsWithTheReasonInRecentError(string user, string tags, string reason)
        {
            using (StandInFolder server = flickr())
            {
                FlickrImageFinder finder = new FlickrImageFinder();

                Assert.False(finder.FetchImages(user, tags));

                // StartsWith, since a Flickr error message gets its code appended after it.
                Assert.StartsWith(reason, finder.RecentError());
                Assert.Equal(0, finder.GetImageCount());
            }
        }

        private static StandInFolder flickr()
        {
            StandInFolder server = new StandInFolder();
            server.Write("photos/alice/beach-dog.png", "");
            server.Write("photos/alice/sunset.png", "");
            server.Write("photos/alice/city.png", "");
            server.Write("photos/bob/dog.png", "");
            // Writing through the indexer sets the values callFlickr reads for each request.
            Settings.Default["FlickrApiUrl"] = server.Url("services/rest/");
            Settings.Default["FlickrApiKey"] = "test-key";
            return server;
        }
    }
}
