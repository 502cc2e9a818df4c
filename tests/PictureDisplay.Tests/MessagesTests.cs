/*
 * Checks MessageReader.Messages against RSS 2.0 feeds written into a StandInFolder and read over
 * HTTP: which items it keeps, how it fills Title, BodyString and PubDate, and that a bad url or a
 * page that is not a feed makes the constructor throw.
 */
using System;
using System.Linq;
using MessageReader;
using Xunit;

namespace PictureDisplay.Tests
{
    public class MessagesTests
    {
        private static string feed(params string[] items)
        {
            return "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>News</title>" + string.Concat(items) + "</channel></rss>";
        }

        /// <summary>
        /// A null body leaves out the description element altogether, while an empty string writes
        /// an empty one; the tests expect these two cases to be treated differently.
        /// </summary>
        private static string item(string title, string body, string date)
        {
            return "<item><title>" + title + "</title>" + (body == null ? "" : "<description>" + body + "</description>")
                + "<pubDate>" + date + "</pubDate></item>";
        }

        [Fact]
        public void ReadsTheFeedsItemsAndReadsItAgainWhenItChanges()
        {
            using (StandInFolder server = new StandInFolder())
            {
                // The third body is entity-escaped markup, so it is expected back as real tags;
                // the item with no description is expected to be left out.
                server.Write("news.xml", feed(item("First", "Body one", "Mon, 07 Dec 2026 09:00:00 GMT"),
                                              item("No body", null, "Mon, 07 Dec 2026 10:00:00 GMT"),
                                              item("Third", "&lt;p&gt;Body &lt;b&gt;three&lt;/b&gt;&lt;/p&gt;", "Tue, 08 Dec 2026 09:00:00 GMT")));

                // The asserts follow straight on, so the constructor must read the feed itself,
                // without a LoadMessages call.
                Messages messages = new Messages(server.Url("news.xml"));

                Assert.Equal(new[] { "First", "Third" }, messages.MessageItems.Select(m => m.Title));
                Assert.Equal(new[] { "Body one", "<p>Body <b>three</b></p>" }, messages.MessageItems.Select(m => m.BodyString));
                Assert.Equal(new[] { "Mon, 07 Dec 2026 09:00:00 GMT", "Tue, 08 Dec 2026 09:00:00 GMT" }, messages.MessageItems.Select(m => m.PubDate));

                server.Write("news.xml", feed(item("Fresh", "New body", "Wed, 09 Dec 2026 09:00:00 GMT")));

                // LoadMessages must report true and replace the three old items rather than add to
                // them.
                Assert.True(messages.LoadMessages());
                Assert.Equal("Fresh", Assert.Single(messages.MessageItems).Title);
            }
        }

        [Fact]
        public void ItemsWithNoDateOrEmptyElementsAreStillRead()
        {
            using (StandInFolder server = new StandInFolder())
            {
                server.Write("news.xml", feed("<item><title>Undated</title><description>Body one</description></item>",
                                              item("Empty date", "Body two", ""),
                                              item("Empty body", "", "Wed, 09 Dec 2026 09:00:00 GMT"),
                                              "<item><description>Untitled body</description><pubDate>Thu, 10 Dec 2026 09:00:00 GMT</pubDate></item>"));

                Messages messages = new Messages(server.Url("news.xml"));

                // A missing title comes back null, and an empty pubDate reads the same as a
                // missing one.
                Assert.Equal(new[] { "Undated", "Empty date", "Empty body", null }, messages.MessageItems.Select(m => m.Title));
                // An empty description element gives a null body, not an empty string.
                Assert.Equal(new[] { "Body one", "Body two", null, "Untitled body" }, messages.MessageItems.Select(m => m.BodyString));
                Assert.Equal(new[] { null, null, "Wed, 09 Dec 2026 09:00:00 GMT", "Thu, 10 Dec 2026 09:00:00 GMT" }, messages.MessageItems.Select(m => m.PubDate));
            }
        }

        [Fact]
        public void AUrlWithNoFeedIsRefused()
        {
            using (StandInFolder server = new StandInFolder())
            {
                server.Write("page.xml", "<html><body>not a feed</body></html>");
                // FreePort returns a port it has just released, so nothing answers at this url.
                string nothingThere = "http://127.0.0.1:" + StandInFolder.FreePort() + "/news.xml";

                // Assert.Throws in xUnit matches the exact type, so Messages must throw a plain
                // Exception, not a subclass.
                Exception noAnswer = Assert.Throws<Exception>(() => new Messages(nothingThere));
                Assert.Equal("Invalid content url : " + nothingThere, noAnswer.Message);
                // This url does answer, but with an html page rather than an RSS feed.
                Assert.Throws<Exception>(() => new Messages(server.Url("page.xml")));
            }
        }
    }
}
