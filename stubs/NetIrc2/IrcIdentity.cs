// Replacement for the NetIrc2 library: a small IRC client written from Chatter's calls.
using System;

namespace NetIrc2
{
	// The sender of a line, from its "nick!user@host" prefix (or a server name).
	public sealed class IrcIdentity
	{
		internal IrcIdentity(IrcString nickname)
		{
			Nickname = nickname;
		}

		public IrcString Nickname { get; private set; }

		internal static IrcIdentity Parse(IrcString prefix)
		{
			if (prefix == null)
			{
				return null;
			}
			int end = Array.FindIndex(prefix.Bytes, b => b == '!' || b == '@');
			if (end < 0)
			{
				return new IrcIdentity(prefix);
			}
			byte[] nickname = new byte[end];
			Array.Copy(prefix.Bytes, nickname, end);
			return new IrcIdentity(new IrcString(nickname));
		}
	}
}
