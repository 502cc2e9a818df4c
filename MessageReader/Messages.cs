/*
 * Downloads an RSS document from a URL and turns each item under each channel into a MessageItem,
 * replacing the previous list. The constructor stores the URL and loads at once, throwing if
 * nothing loads; later LoadMessages calls reload from the stored URL. Progress is written to the
 * console.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections.Generic;

namespace MessageReader
{
	// Tracks a list of messages.
	// Intended to be initialized by reading an RSS feed but generalized to allow update by timer
	// to support bots manipulating messages
	public class Messages : IMessageUpdate
	{
		public string title;
		public string bodyText;
		public string date;

		private XmlDocument doc;
		private string contentURL;

		public List<MessageItem> MessageItems
		{
			get { return messages; }
		}

		private XmlDocument getRSSDoc(string contentURL)
		{
			XmlDocument rssDoc = new XmlDocument();
			// A null resolver keeps the parser from fetching external resources the feed refers
			// to.
			rssDoc.XmlResolver = null;
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(contentURL);
			try
			{
				// Any failure in the response or parse returns null, which LoadMessages reports as
				// false.
				rssDoc.Load(request.GetResponse().GetResponseStream());
			}
			catch
			{
				return null;
			}
			return rssDoc;
		}

		private void loadItem(XmlNode item)
		{
			Console.Write("   Item : " + item["title"]?.FirstChild?.Value);
			string itemTitle = item["title"]?.FirstChild?.Value;
			XmlNode description = item["description"];
			// Items without a description are skipped, while a missing title or pubDate only
			// leaves that field null.
			if (description == null)
			{
				Console.WriteLine(" *** Failed");
				return;
			}
			string itemBody = item["description"].FirstChild?.Value;
			string itemDate = item["pubDate"]?.FirstChild?.Value;
			messages.Add(new MessageItem(itemTitle, itemBody, itemDate));
			Console.WriteLine(" OK");
		}

		private void loadChannel(XmlNode channel)
		{
			Console.WriteLine("Channel : " + channel["title"].FirstChild.Value);
			foreach (XmlNode node in channel.ChildNodes)
			{
				if (node.Name.Equals("item"))
				{
					loadItem(node);
				}
			}
		}

		private bool loadMessages(XmlDocument doc)
		{
			XmlElement rss = doc["rss"];
			if (rss == null)
			{
				return false;
			}
			// Clearing happens only after the rss root is found, so a failed download or a
			// document without one keeps the previous messages.
			messages.Clear();
			foreach (XmlNode node in rss.ChildNodes)
			{
				if (node.Name.Equals("channel"))
				{
					loadChannel(node);
				}
			}
			return true;
		}

		public bool LoadMessages(string inContentURL)
		{
			contentURL = inContentURL;
			return LoadMessages();
		}

		public bool LoadMessages()
		{
			doc = getRSSDoc(contentURL);
			if (doc == null)
			{
				return false;
			}
			return loadMessages(doc);
		}

		/// <summary>
		/// The field initializer runs before the constructor body, so the list exists when the
		/// constructor loads.
		/// </summary>
		private List<MessageItem> messages = new List<MessageItem>();

		public Messages(string inContentURL)
		{
			if (!LoadMessages(inContentURL))
			{
				throw new Exception("Invalid content url : " + inContentURL);
			}
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.AppendLine("Message Reader");
			builder.AppendLine("URL: " + contentURL);
			builder.AppendLine("Number of messages : " + MessageItems.Count);
			foreach (MessageItem item in MessageItems)
			{
				builder.AppendLine(item.ToString());
				builder.AppendLine();
			}
			return builder.ToString();
		}
	}
}
