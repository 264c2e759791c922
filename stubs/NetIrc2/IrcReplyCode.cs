// Replacement for the NetIrc2 library: a small IRC client written from Chatter's calls.
namespace NetIrc2.Parsing
{
	// Numeric server replies; numbers without a name here are cast from the number.
	public enum IrcReplyCode
	{
		ERR_NICKNAMEINUSE = 433,
		ERR_NICKCOLLISION = 436
	}
}
