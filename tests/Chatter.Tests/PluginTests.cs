/*
 * Tests the Greeter plugin across two sessions. In the first, its Options dialog sets a greeting,
 * which is saved under the config home. In the second, that greeting is sent to a peer who joins,
 * and Wave sends an action to the active channel.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Chatter.Plugins.Server;
using Xunit;

namespace Chatter.Tests
{
	[Collection("Chatter")]
	public class PluginTests
	{
		private readonly IrcServer server;

		public PluginTests(IrcServer server)
		{
			this.server = server;
			server.UseServer();
		}

		private static MenuItem Greeter(Session session)
		{
			// Single throws unless exactly one plugin menu item is named Greeter.
			return session.Get(() => session.Main.mnuPlugins.MenuItems.Cast<MenuItem>().Single(m => m.Text == "Greeter"));
		}

		[Fact]
		public void TheGreeterFromThePluginsFolderKeepsItsGreetingAndGreetsWhoeverJoins()
		{
			using (Session session = new Session())
			{
				Assert.True(session.Get(() => session.Main.mnuPlugins.Enabled));
				// A plugin's controller reports this program's version.
				IChatController chat = (IChatController)((IPluginServer)session.Main).GetInterface(typeof(IChatController));
				Assert.Equal(typeof(ChatterMDI).Assembly.GetName().Version, chat.Version);
				MenuItem greeter = Greeter(session);
				Assert.Equal(new string[] { "Options", "-", "&Wave" }, session.Get(() => greeter.MenuItems.Cast<MenuItem>().Select(m => m.Text).ToArray()));
				// Options opens a modal dialog, so it is posted and Answer fills it in.
				session.Post(() => greeter.MenuItems[0].PerformClick());
				session.Answer("Howdy");
			}
			// The file is read after the first session has closed.
			Assert.Contains("Howdy", File.ReadAllText(Path.Combine(server.ConfigHome, "Example Software", "Chatter", "Plugins", "Greeter", "Settings.xml")));

			// After a restart the saved greeting is used.
			using (Session session = new Session())
			using (Peer uli = new Peer(server.Port, "uli1"))
			{
				session.LogIn("val");
				session.Type(session.Status, "/join #greet");
				Channel window = session.Window("#greet");
				// The window is open before uli joins, so the greeter sees the join.
				uli.Send("JOIN #greet");
				uli.Expect("PRIVMSG #greet :Howdy, uli1!");
				session.WaitForText(window, "Plugin Message [#greet] -> Howdy, uli1!");

				session.Do(() => window.Activate());
				// Index 2 is &Wave because index 1 is the separator. The channel was made the
				// active window first, and the action is sent to it.
				session.Post(() => Greeter(session).MenuItems[2].PerformClick());
				uli.Expect("PRIVMSG #greet :\u0001ACTION waves to everyone\u0001");
			}
		}
	}
}
