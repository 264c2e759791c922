// Replacement for the NetIrc2 library: a small IRC client written from Chatter's calls.
using System;

namespace NetIrc2
{
	// Name rules of RFC 2812.
	public static class IrcValidation
	{
		const string Specials = "[]\\`_^{|}";

		public static bool IsChannelName(IrcString name)
		{
			if (name == null || name.Bytes.Length == 0 || name.Bytes.Length > 50 || (name.Bytes[0] != '#' && name.Bytes[0] != '&'))
			{
				return false;
			}
			return Array.FindIndex(name.Bytes, b => b == ' ' || b == ',' || b == 7 || b == '\r' || b == '\n' || b == 0) < 0;
		}

		public static bool IsNickname(IrcString name)
		{
			if (name == null || name.Bytes.Length == 0)
			{
				return false;
			}
			for (int i = 0; i < name.Bytes.Length; i++)
			{
				char c = (char)name.Bytes[i];
				bool letter = (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || Specials.IndexOf(c) >= 0;
				if (!letter && (i == 0 || !((c >= '0' && c <= '9') || c == '-')))
				{
					return false;
				}
			}
			return true;
		}
	}
}
