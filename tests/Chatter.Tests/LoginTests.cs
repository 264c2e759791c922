/*
 * Covers logging in and what goes wrong during it. The server combo is filled in, and a successful
 * log-in is saved to settings. Dialogs appear for a refused nickname, an unreachable port, the
 * About box and a self-signed certificate. A nickname already in use is retried, and the ident
 * answer is checked. Changes to Settings.Instance made here do not leak into later tests, because
 * UseServer replaces the whole listing and turns ident off again.
 */
using System.Windows.Forms;
using Chatter.Logic;
using Xunit;

namespace Chatter.Tests
{
	[Collection("Chatter")]
	public class LoginTests
	{
		private readonly IrcServer server;

		public LoginTests(IrcServer server)
		{
			this.server = server;
			server.UseServer();
		}

		[Fact]
		public void StartOpensTheLogInWindowWhichLogsInAndIsRememberedForTheNextStart()
		{
			using (Session session = new Session())
			{
				Login login = session.Child<Login>(l => true);
				// The server entry is shown as its description followed by its host.
				Assert.Equal("Local - 127.0.0.1", session.Get(() => Private.Field<ComboBox>(login, "serverList").Text));
				session.LogIn("ann");
				Assert.Contains("motd: - Welcome to the Chatter test server", session.Text(session.Status));
				Assert.Null(session.Child<Login>(l => true));
				Assert.Equal("&Log out", session.MenuText("mnuFileLogin"));
			}
			// Startup saves the settings at exit; the next start reads them back.
			Settings.Instance.Save();
			object saved;
			Assert.True(SettingsIO.TryLoad(Directories.ProgramSettingsFilename, typeof(Settings), out saved));
			Assert.Equal("ann", ((Settings)saved).UserInfo.Nickname);
			Assert.Equal("Local", ((Settings)saved).Servers.Default);
		}

		[Fact]
		public void LogInRefusesAnInvalidNicknameAndStaysOpenWhenTheServerIsUnreachable()
		{
			using (Session session = new Session())
			{
				Login login = session.Child<Login>(l => true);
				// The nickname starts with a digit and is refused with a dialog, which Answer
				// closes.
				session.PressConnect("9lives");
				session.Answer(null);
				Assert.False(session.Get(() => session.Main.Connection.IsConnected));

				// The listener that chose this port has already stopped, so nothing accepts the
				// connection.
				Settings.Instance.Servers.Listing[0].PortRange = IrcServer.FreePort().ToString();
				session.PressConnect("ann");
				session.Answer(null);
				// After a failed connection the same Log in window stays open.
				Assert.Same(login, session.Child<Login>(l => true));
				Assert.Equal("&Log in", session.MenuText("mnuFileLogin"));
			}
		}

		[Fact]
		public void AboutShowsTheProgramsVersion()
		{
			using (Session session = new Session())
			{
				session.Click("mnuHelpAbout_Click");
				// Answer returns the texts of the dialog's controls joined together, and the
				// version appears among them.
				Assert.Contains("Version 1.0.0.0", session.Answer(null));
			}
		}

		[Fact]
		public void AnUntrustedCertificateIsUsedOnceTheUserAcceptsIt()
		{
			// These settings are made before the Session starts, so the log-in uses the SSL port.
			Settings.Instance.Servers.Listing[0].SSL = true;
			Settings.Instance.Servers.Listing[0].PortRange = server.SslPort.ToString();
			using (Session session = new Session())
			{
				session.PressConnect("tess");
				// This accepts the dialog that asks about the self-signed certificate.
				session.Answer(null);
				session.WaitForMotd();
				Assert.True(session.Get(() => session.Main.Connection.IsConnected));
			}
		}

		[Fact]
		public void ATakenNicknameIsRetriedWithANumberAndIdentAnswersWithTheUserId()
		{
			Settings.Instance.Identd.Enabled = true;
			Settings.Instance.Identd.UserID = "identuser";
			// rex is taken by the peer first, so the session's log-in meets ERR_NICKNAMEINUSE.
			using (Peer rex = new Peer(server.Port, "rex"))
			using (Session session = new Session())
			{
				session.LogIn("rex");
				session.WaitForText(session.Status, "Error: ERR_NICKNAMEINUSE");
				rex.Send("JOIN #dup");
				rex.Expect("366");
				session.Type(session.Status, "/join #dup");
				// The JOIN that the server relays carries the session's prefix, for example
				// :rex12345!identuser@…, which shows both the five-digit retry and the ident user
				// id.
				string join = rex.Expect(" JOIN ");
				// The ident answer replaces the ~ that marks a user name the server could not check.
				Assert.Matches(@"^:rex\d{5}!identuser@", join);
			}
		}
	}
}
