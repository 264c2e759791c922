/*
 * Checks the text filters in two ways: once through the menu with a real channel, and otherwise by
 * calling the static Filters functions directly.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace Chatter.Tests
{
	[Collection("Chatter")]
	public class FilterTests
	{
		private readonly IrcServer server;

		public FilterTests(IrcServer server)
		{
			this.server = server;
			server.UseServer();
		}

		[Fact]
		public void ATextFilterChosenInTheMenuChangesWhatTheUserSends()
		{
			using (Session session = new Session())
			using (Peer pam = new Peer(server.Port, "pam1"))
			{
				session.LogIn("quin");
				Channel window = session.Join(pam, "#filter");
				// The same handler switches the filter; it is called again in finally, so the
				// filter is switched back even if an assertion fails.
				session.Do(() => Private.Call(session.Main, "mnuCommandsFiltersEliz_Click", null, EventArgs.Empty));
				try
				{
					Assert.True(session.Get(() => Private.Field<MenuItem>(session.Main, "mnuCommandsFiltersEliz").Checked));
					// Leading and trailing spaces are trimmed, and you and are become thou and
					// art.
					session.Type(window, "  so you are here  ");
					pam.Expect("PRIVMSG #filter :so thou art here");
					// The user's own filtered line is echoed in the window after "-> ".
					session.WaitForText(window, "-> so thou art here");
				}
				finally
				{
					session.Do(() => Private.Call(session.Main, "mnuCommandsFiltersEliz_Click", null, EventArgs.Empty));
				}
			}
		}

		[Fact]
		public void FilterRules()
		{
			// Only whole words between spaces change; the first word is capitalised.
			Assert.Equal("You are ur best", Filters.ComputeProperEnglish("u r ur best"));
			// your becomes thy, but yours? stays as it is because the ? makes it part of a longer
			// word.
			Assert.Equal("Is thy car yours?", Filters.ComputeElizabethan("Is your car yours?"));
			// Standing alone, yours becomes thine and is becomes doth be.
			Assert.Equal("so thy car doth be thine too", Filters.ComputeElizabethan("so your car is yours too"));
			// A mark after a macro takes the place of its trailing space; a doubled backtick is kept.
			Assert.Matches("^(Greetings|Salutations|Hello|Hey),friend$", Filters.ComputeShorthand("`g, friend"));
			Assert.Equal("a`b", Filters.ComputeShorthand("a``b"));
			Assert.Equal("h.", Filters.ComputeShorthand("hi`."));
			// Text after a backtick that matches no macro is dropped together with the backtick.
			Assert.Equal("ok", Filters.ComputeShorthand("ok`xyz"));
		}
	}
}
