/*
 * Message kinds and combinable flags for plugin messages and events.
 */
using System;

namespace Chatter.Plugins
{
	public enum MessageType
	{
		Action,
		Message,
		Notice
	}

	[Flags]
	public enum MessageFlags
	{
		None = 0,
		Outgoing = 1,
		Plugin = 2,
		Echoed = 4
	}
}
