using System.Collections.Generic;

namespace MessageReader
{
	// Interface of methods for manipulating messages
	public interface IMessageUpdate
	{
		bool LoadMessages();

		/// <summary>
		/// Returned as a mutable List, so callers can add or remove items.
		/// </summary>
		List<MessageItem> MessageItems
		{
			get;
		}
	}
}
