using System.Globalization;
using System.IO;
using SecondLanguage;
using Xunit;

namespace Chatter.Tests
{
	[Collection("Chatter")]
	public class TranslationTests
	{
		private readonly IrcServer server;

		public TranslationTests(IrcServer server)
		{
			this.server = server;
			server.UseServer();
		}

		[Fact]
		public void TheUiCulturesTranslationReplacesTheEnglishTexts()
		{
			string folder = Path.Combine(server.ConfigHome, "Languages");
			Directory.CreateDirectory(folder);
			// Only the neutral de.po is there; the missing de-DE.po is no error.
			File.WriteAllText(Path.Combine(folder, "de.po"), "# German\nmsgid \"\"\nmsgstr \"\"\n\"Language: de\\n\"\n\n"
				+ "msgid \"Status\"\nmsgstr \"Zu\"\n\"stand\"\n\nmsgid \"motd: {0}\"\nmsgstr \"\"\n");
			CultureInfo culture = CultureInfo.CurrentUICulture;
			CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
			try
			{
				Translator.Default.RegisterTranslationsByCulture(Path.Combine(folder, "{0}.po"));
			}
			finally
			{
				CultureInfo.CurrentUICulture = culture;
			}

			// Other texts have no translation here, or an empty one, and stay in English.
			using (Session session = new Session())
			{
				session.LogIn("sam");
				Assert.Equal("Zustand", session.Get(() => session.Status.Text));
			}
		}
	}
}
