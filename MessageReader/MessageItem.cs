/*
 * Holds one message's title, body and publication date, fixed at construction, plus a settable Tag
 * for callers to attach their own object.
 */
using System.Text;

namespace MessageReader
{
	// A single message item with title, body and pubDate
	public class MessageItem
	{
		private string title;
		private string bodyString;
		private string pubDate;
		private object tag;

		public string Title
		{
			get { return title; }
		}

		public string BodyString
		{
			get { return bodyString; }
		}

		public string PubDate
		{
			get { return pubDate; }
		}

		public object Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		public MessageItem(string inTitle, string inBodyString, string inPubDate)
		{
			title = inTitle;
			bodyString = inBodyString;
			pubDate = inPubDate;
		}

		/// <summary>
		/// The title and date share the first line and the body takes the second, each ended by
		/// AppendLine.
		/// </summary>
		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("Title: ");
			builder.Append(title);
			builder.Append(" Pubdate: ");
			builder.AppendLine(pubDate);
			builder.Append("Body: ");
			builder.AppendLine(bodyString);
			return builder.ToString();
		}
	}
}
