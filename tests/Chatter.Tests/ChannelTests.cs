/*
 * Each test runs the program's main window as a Session on the shared ngircd and drives it against
 * one or more Peer clients, which play the other users over plain sockets. A test types into a
 * window's entry box or calls a menu or list handler. It then waits either for a line at a peer or
 * for text and user-list entries in a window. Whoever is passed to Session.Join joins first and so
 * holds the channel's operator mark.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Chatter.Tests
{
	[Collection("Chatter")]
	public class ChannelTests
	{
		private readonly IrcServer server;

		/// <summary>
		/// xUnit makes a new instance for every test, so UseServer runs before each one and
		/// replaces any server listing, default server or ident setting that an earlier test
		/// changed.
		/// </summary>
		public ChannelTests(IrcServer server)
		{
			this.server = server;
			server.UseServer();
		}

		[Fact]
		public void JoinOpensTheChannelWithItsUsersLeaveClosesItAndLogOutQuits()
		{
			using (Session session = new Session())
			using (Peer bob = new Peer(server.Port, "bob1"))
			{
				session.LogIn("cara");
				Channel window = session.Join(bob, "#join");
				// bob1 created the channel, so it carries the @ mark.
				Assert.Equal(new string[] { "@bob1", "cara" }, session.Users(window));

				// Leave is a main-window menu item, so the channel is made the active child before
				// it is clicked.
				session.Do(() => window.Activate());
				session.Click("mnuCommandsLeave_Click");
				// Click only posts the handler, so the PART is awaited at the peer before the
				// window is checked.
				bob.Expect(" PART #join");
				session.WaitFor(() => window.IsDisposed, "the channel window to close");

				session.Type(session.Status, "/join #join");
				window = session.Window("#join");
				// While connected this menu item logs out; afterwards its text reads &Log in
				// again.
				session.Click("mnuFileLogin_Click");
				bob.Expect(" QUIT ");
				// The status window is also a Channel, so this waits until every one of them,
				// status included, has closed.
				session.WaitFor(() => !session.Main.MdiChildren.OfType<Channel>().Any(), "the windows to close");
				Assert.Equal("&Log in", session.MenuText("mnuFileLogin"));
			}
		}

		[Fact]
		public void MessagesActionsAndNoticesTravelBothWays()
		{
			using (Session session = new Session())
			using (Peer eve = new Peer(server.Port, "eve1"))
			{
				session.LogIn("dan");
				Channel window = session.Join(eve, "#talk");

				session.Type(window, "hello all");
				eve.Expect("PRIVMSG #talk :hello all");
				session.Type(window, "/a waves");
				eve.Expect("PRIVMSG #talk :\u0001ACTION waves\u0001");
				session.Type(window, "/n eve1 psst");
				eve.Expect("NOTICE eve1 :psst");
				session.Type(window, "/m eve1 hi there");
				eve.Expect("PRIVMSG eve1 :hi there");
				// /m with a nickname but no text is refused in the window and sends nothing.
				session.Type(window, "/m eve1");
				session.WaitForText(window, "Unrecognized command syntax");

				eve.Send("PRIVMSG #talk :hi dan");
				session.WaitForText(window, "eve1 message: hi dan");
				eve.Send("PRIVMSG #talk :\u0001ACTION smiles\u0001");
				session.WaitForText(window, "eve1 action: smiles");
				eve.Send("PRIVMSG dan :a private word");
				// A message to the user's own nickname opens a window named after the sender, and
				// the notice that follows is shown in that same window.
				Channel chat = session.Window("eve1");
				session.WaitForText(chat, "eve1 message: a private word");
				eve.Send("NOTICE dan :heads up");
				session.WaitForText(chat, "eve1 notice: heads up");
			}
		}

		[Fact]
		public void OthersJoinsNicknamesModesPartsKicksAndQuitsAreShown()
		{
			using (Session session = new Session())
			using (Peer fay = new Peer(server.Port, "fay1"))
			using (Peer hal = new Peer(server.Port, "hal1"))
			{
				session.LogIn("gus");
				Channel window = session.Join(fay, "#events");

				hal.Send("JOIN #events");
				session.WaitForText(window, "hal1 joined #events");
				hal.Send("NICK hal2");
				session.WaitForText(window, "name change hal1 to hal2");
				Assert.Equal(new string[] { "@fay1", "gus", "hal2" }, session.Users(window));

				fay.Send("MODE #events +o gus");
				session.WaitForText(window, "fay1 sets mode +o gus");
				Assert.Contains("@gus", session.Users(window));
				// Modes take their arguments in order, so -o applies to gus and +v to hal2.
				fay.Send("MODE #events -o+v gus hal2");
				// +hal2 is the last change applied, so after it the whole list can be compared.
				session.WaitFor(() => session.Users(window).Contains("+hal2"), "+hal2");
				// A changed entry keeps its place in the list.
				Assert.Equal(new string[] { "@fay1", "+hal2", "gus" }, session.Users(window));

				hal.Send("PART #events :bye");
				session.WaitForText(window, "hal2 left #events");
				hal.Send("JOIN #events");
				fay.Send("KICK #events hal2 :out");
				session.WaitForText(window, "fay1 kicked hal2 from #events (out)");
				hal.Send("JOIN #events");
				hal.Send("QUIT :gone");
				// The quit reason is shown in quotes, and the user who quit leaves the list, which
				// is back to two names.
				session.WaitForText(window, "hal2 quit (\"gone\")");
				Assert.Equal(new string[] { "@fay1", "gus" }, session.Users(window));
			}
		}

		[Fact]
		public void ChannelsAreListedSortedAndJoinedByDoubleClick()
		{
			using (Session session = new Session())
			using (Peer ivy = new Peer(server.Port, "ivy1"))
			using (Peer jon = new Peer(server.Port, "jon1"))
			{
				ivy.Send("JOIN #big");
				ivy.Send("TOPIC #big :all about lists");
				ivy.Send("JOIN #small");
				jon.Send("JOIN #big");
				// This waits for the end of jon's names reply, so that #big already counts two
				// users when it is listed.
				jon.Expect(" 366 ");
				session.LogIn("kay");
				session.Type(session.Status, "/list");
				session.WaitForText(session.Status, "Channel listing complete");

				ChannelList list = session.Child<ChannelList>(l => true);
				ListView view = session.Get(() => Private.Field<ListView>(list, "lstChannels"));
				// The server's own &SERVER channel is listed too.
				Func<string[]> rows = () => session.Get(() => view.Items.Cast<ListViewItem>().Where(i => i.Text.StartsWith("#"))
					.Select(i => i.SubItems[0].Text + " " + i.SubItems[1].Text + " " + i.SubItems[2].Text).ToArray());
				Assert.Equal(new string[] { "#big 2 all about lists", "#small 1 " }, rows());
				// The title counts 3 because &SERVER is included, while rows() keeps only the 2
				// channels that start with #.
				Assert.Equal("Channel List - 3 channels", session.Get(() => list.Text));

				// Column 1 is the user count, so sorting on it puts #small, with 1 user, ahead of
				// #big, with 2.
				session.Do(() => Private.Call(list, "lstChannels_ColumnClick", view, new ColumnClickEventArgs(1)));
				Assert.Equal(new string[] { "#small 1 ", "#big 2 all about lists" }, rows());

				session.Do(() =>
				{
					view.Items.Cast<ListViewItem>().Single(i => i.Text == "#small").Selected = true;
					Private.Call(list, "lstChannels_DoubleClick", view, EventArgs.Empty);
				});
				// Window waits until the double-clicked channel has opened.
				session.Window("#small");
			}
		}

		[Fact]
		public void ChangeNicknameRenamesTheUserEverywhere()
		{
			using (Session session = new Session())
			using (Peer lee = new Peer(server.Port, "lee1"))
			{
				session.LogIn("mia");
				Channel window = session.Join(lee, "#nick");
				session.Click("mnuCommandsNickname_Click");
				// Click returned at once, so Answer can fill in the modal nickname dialog and
				// accept it.
				session.Answer("mia2");
				session.WaitForText(window, "name change mia to mia2");
				Assert.Equal(new string[] { "@lee1", "mia2" }, session.Users(window));
				Assert.Equal("mia2", session.Main.Nickname);
			}
		}

		[Fact]
		public void PingShowsTheDelayVersionIsAnsweredAndPrivateChatOpensAWindow()
		{
			using (Session session = new Session())
			using (Peer ola = new Peer(server.Port, "ola1"))
			{
				session.LogIn("ned");
				Channel window = session.Join(ola, "#ping");
				session.Do(() =>
				{
					// The entry is chosen with its @ mark, but the PING is addressed to ola1
					// without it.
					Private.Field<ListBox>(window, "userList").SelectedItem = "@ola1";
					Private.Call(window, "mnuUserPing_Click", null, EventArgs.Empty);
				});
				string ping = ola.Expect("PRIVMSG ola1 :\u0001PING ");
				ola.Send("NOTICE ned " + ping.Substring(ping.IndexOf(" :")));
				session.WaitForText(session.Status, "ping to ola1 took ");

				ola.Send("PRIVMSG ned :\u0001VERSION\u0001");
				ola.Expect("NOTICE ola1 :\u0001VERSION Chatter 1.0 - Internet Relay Chat client\u0001");

				// Private chat uses the user still selected at 353, so the new window is named
				// ola1.
				session.Do(() => Private.Call(window, "mnuUserPrivateChat_Click", null, EventArgs.Empty));
				session.Type(session.Window("ola1"), "just us");
				ola.Expect("PRIVMSG ola1 :just us");
			}
		}
	}
}
