// Replacement for the NetIrc2 library: a small IRC client written from Chatter's calls.
using System;
using NetIrc2.Parsing;

namespace NetIrc2.Events
{
	// PRIVMSG, NOTICE and CTCP ACTION.
	public class ChatMessageEventArgs : EventArgs
	{
		internal ChatMessageEventArgs(IrcIdentity sender, IrcString recipient, IrcString message)
		{
			Sender = sender;
			Recipient = recipient;
			Message = message;
		}

		public IrcIdentity Sender { get; private set; }
		public IrcString Recipient { get; private set; }
		public IrcString Message { get; private set; }
	}

	// JOIN and PART.
	public class JoinLeaveEventArgs : EventArgs
	{
		readonly IrcString[] channels;

		internal JoinLeaveEventArgs(IrcIdentity identity, IrcString[] channels)
		{
			Identity = identity;
			this.channels = channels;
		}

		public IrcIdentity Identity { get; private set; }

		public IrcString[] GetChannelList()
		{
			return (IrcString[])channels.Clone();
		}
	}

	public class KickEventArgs : EventArgs
	{
		internal KickEventArgs(IrcIdentity sender, IrcString recipient, IrcString channel, IrcString reason)
		{
			Sender = sender;
			Recipient = recipient;
			Channel = channel;
			Reason = reason;
		}

		public IrcIdentity Sender { get; private set; }
		public IrcString Recipient { get; private set; }
		public IrcString Channel { get; private set; }
		public IrcString Reason { get; private set; }
	}

	public class QuitEventArgs : EventArgs
	{
		internal QuitEventArgs(IrcIdentity identity, IrcString quitMessage)
		{
			Identity = identity;
			QuitMessage = quitMessage;
		}

		public IrcIdentity Identity { get; private set; }
		public IrcString QuitMessage { get; private set; }
	}

	public class NameChangeEventArgs : EventArgs
	{
		internal NameChangeEventArgs(IrcIdentity identity, IrcString newName)
		{
			Identity = identity;
			NewName = newName;
		}

		public IrcIdentity Identity { get; private set; }
		public IrcString NewName { get; private set; }
	}

	// MODE: Command holds the mode letters ("+o"), the parameter list the rest.
	public class ModeEventArgs : EventArgs
	{
		readonly IrcString[] parameters;

		internal ModeEventArgs(IrcIdentity sender, IrcString recipient, IrcString command, IrcString[] parameters)
		{
			Sender = sender;
			Recipient = recipient;
			Command = command;
			this.parameters = parameters;
		}

		public IrcIdentity Sender { get; private set; }
		public IrcString Recipient { get; private set; }
		public IrcString Command { get; private set; }

		public IrcString[] GetParameterList()
		{
			return (IrcString[])parameters.Clone();
		}
	}

	// RPL_NAMREPLY (353): names as sent, with their @/+ prefixes.
	public class NameListReplyEventArgs : EventArgs
	{
		readonly IrcString[] names;

		internal NameListReplyEventArgs(IrcString channel, IrcString[] names)
		{
			Channel = channel;
			this.names = names;
		}

		public IrcString Channel { get; private set; }

		public IrcString[] GetNameList()
		{
			return (IrcString[])names.Clone();
		}
	}

	public class SimpleMessageEventArgs : EventArgs
	{
		internal SimpleMessageEventArgs(IrcString message)
		{
			Message = message;
		}

		public IrcString Message { get; private set; }
	}

	public class PingReplyEventArgs : EventArgs
	{
		internal PingReplyEventArgs(IrcIdentity identity, int delay)
		{
			Identity = identity;
			Delay = delay;
		}

		public IrcIdentity Identity { get; private set; }
		public int Delay { get; private set; }
	}

	// RPL_LIST (322).
	public class ChannelListEntryEventArgs : EventArgs
	{
		internal ChannelListEntryEventArgs(IrcString channel, int userCount, IrcString topic)
		{
			Channel = channel;
			UserCount = userCount;
			Topic = topic;
		}

		public IrcString Channel { get; private set; }
		public int UserCount { get; private set; }
		public IrcString Topic { get; private set; }
	}

	// Numeric replies 400 to 599.
	public class IrcErrorEventArgs : EventArgs
	{
		internal IrcErrorEventArgs(IrcReplyCode error)
		{
			Error = error;
		}

		public IrcReplyCode Error { get; private set; }
	}
}
