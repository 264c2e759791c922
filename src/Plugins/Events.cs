/*
 * Event data the host passes to plugins through IChatEvents: who entered or left which channel and
 * how, and the sender, recipient, text, kind and flags of a message. Each object is read-only once
 * built.
 */
using System;

namespace Chatter.Plugins.Events
{
	public enum EntryType
	{
		Enter,
		Leave,
		Kicked,
		Quit
	}

	public class EntryEventArgs : EventArgs
	{
		public EntryEventArgs(EntryType type, string nickname, string channel)
		{
			Type = type;
			Nickname = nickname;
			Channel = channel;
		}

		public EntryType Type { get; private set; }
		public string Nickname { get; private set; }
		public string Channel { get; private set; }
	}

	public class MessageEventArgs : EventArgs
	{
		public MessageEventArgs(string sender, string recipient, string message, MessageType type, MessageFlags flags)
		{
			Sender = sender;
			Recipient = recipient;
			Message = message;
			Type = type;
			Flags = flags;
		}

		public string Sender { get; private set; }
		public string Recipient { get; private set; }
		public string Message { get; private set; }
		public MessageType Type { get; private set; }
		public MessageFlags Flags { get; private set; }
	}
}
