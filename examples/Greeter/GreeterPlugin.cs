/*
 * A sample plugin that gets the chat, event and settings services from the host when it starts,
 * loads its greeting, and greets other users as they enter a channel. Its menu item sends a wave
 * action, and its options query replaces the greeting and saves it.
 */
using System;
using System.Windows.Forms;
using Chatter.Plugins;
using Chatter.Plugins.Client;
using Chatter.Plugins.Events;
using Chatter.Plugins.Server;

namespace Greeter
{
	/// <summary>
	/// Saved through ISettings in the plugin's own Settings.xml.
	/// </summary>
	public class GreeterSettings
	{
		/// <summary>
		/// Used when nothing has been saved; ShowOptions replaces it.
		/// </summary>
		public string Greeting = "Welcome";
	}

	/// <summary>
	/// Greets everyone who joins a channel that the user is in.
	/// </summary>
	[Plugin("Greeter")]
	public class GreeterPlugin : IPlugin, IPluginMenu, IPluginOptions
	{
		private IChatController chat;
		private IChatEvents events;
		private ISettings settings;
		private GreeterSettings options;

		public void StartPlugin(IPluginServer server)
		{
			chat = (IChatController)server.GetInterface(typeof(IChatController));
			events = (IChatEvents)server.GetInterface(typeof(IChatEvents));
			settings = (ISettings)server.GetInterface(typeof(ISettings));
			// Nothing saved yet gives null, and so the defaults.
			options = (GreeterSettings)settings.Load(typeof(GreeterSettings)) ?? new GreeterSettings();
			events.Entry += OnEntry;
		}

		public void StopPlugin()
		{
			events.Entry -= OnEntry;
		}

		private void OnEntry(object sender, EntryEventArgs e)
		{
			// Entry also reports leaves, kicks, quits and the user's own joins, which the exact,
			// case-sensitive nickname check skips; with Greeting "Welcome", bob joining gets
			// "Welcome, bob!".
			if (e.Type == EntryType.Enter && e.Nickname != chat.Nickname)
			{
				chat.Message(e.Channel, MessageType.Message, options.Greeting + ", " + e.Nickname + "!");
			}
		}

		public void ShowMenu(MenuItem item)
		{
			item.MenuItems.Add(new MenuItem("&Wave", OnWave));
		}

		private void OnWave(object sender, EventArgs e)
		{
			string channel = chat.ActiveChannel;
			if (channel != null)
			{
				chat.Message(channel, MessageType.Action, "waves to everyone");
			}
		}

		public void ShowOptions(IWin32Window owner)
		{
			string greeting;
			// When QueryUser returns false, the greeting and the saved settings are left as they
			// were.
			if (chat.QueryUser("Greeting for those who join:", "Greeter", out greeting))
			{
				options.Greeting = greeting;
				settings.Save(options);
			}
		}
	}
}
