// Replacement for the SecondLanguage library: gettext .po translations, written from Chatter's calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace SecondLanguage
{
	public class Translator
	{
		private static readonly Translator defaultTranslator = new Translator();
		private readonly List<Dictionary<string, string>> translations = new List<Dictionary<string, string>>();

		public static Translator Default
		{
			get { return defaultTranslator; }
		}

		/// <summary>
		/// The msgstr of the first registered translation that has a non-empty one for the format,
		/// else the format itself; then formatted with the arguments.
		/// </summary>
		public string this[string format, params object[] args]
		{
			get
			{
				string text = format;
				lock (translations)
				{
					foreach (Dictionary<string, string> translation in translations)
					{
						string found;
						if (translation.TryGetValue(format, out found) && found.Length > 0)
						{
							text = found;
							break;
						}
					}
				}
				return String.Format(text, args);
			}
		}

		/// <summary>
		/// Registers the pattern formatted with the UI culture's name, then with its neutral parent,
		/// each where the file can be opened.
		/// </summary>
		public void RegisterTranslationsByCulture(string pattern)
		{
			for (CultureInfo culture = CultureInfo.CurrentUICulture; culture.Name.Length > 0; culture = culture.Parent)
			{
				try
				{
					RegisterTranslation(String.Format(pattern, culture.Name));
				}
				catch (IOException) { }
			}
		}

		public void RegisterTranslation(string path)
		{
			// Opened as given: under Mono, MONO_IOMAP=all maps backslash paths only on opening.
			Dictionary<string, string> translation = new Dictionary<string, string>();
			using (StreamReader reader = new StreamReader(path, Encoding.UTF8))
			{
				StringBuilder msgid = new StringBuilder(), msgstr = new StringBuilder(), current = null;
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					line = line.Trim();
					if (line.StartsWith("msgid "))
					{
						Add(translation, msgid, msgstr);
						current = msgid;
						line = line.Substring(6);
					}
					else if (line.StartsWith("msgstr "))
					{
						current = msgstr;
						line = line.Substring(7);
					}
					else if (!line.StartsWith("\""))
					{
						// Comments and blank lines are skipped; other keywords are not kept.
						if (line.Length > 0 && !line.StartsWith("#"))
						{
							current = null;
						}
						continue;
					}
					if (current != null)
					{
						current.Append(Unquote(line.Trim()));
					}
				}
				Add(translation, msgid, msgstr);
			}
			lock (translations)
			{
				translations.Add(translation);
			}
		}

		/// <summary>
		/// Keeps an entry and clears both parts for the next; the header (an empty msgid) is not kept.
		/// </summary>
		private static void Add(Dictionary<string, string> translation, StringBuilder msgid, StringBuilder msgstr)
		{
			if (msgid.Length > 0 && !translation.ContainsKey(msgid.ToString()))
			{
				translation.Add(msgid.ToString(), msgstr.ToString());
			}
			msgid.Length = 0;
			msgstr.Length = 0;
		}

		private static string Unquote(string quoted)
		{
			StringBuilder text = new StringBuilder();
			for (int i = 1; i < quoted.Length - 1; i++)
			{
				char c = quoted[i];
				if (c == '\\' && i < quoted.Length - 2)
				{
					c = quoted[++i];
					switch (c)
					{
						case 'n': c = '\n'; break;
						case 't': c = '\t'; break;
						case 'r': c = '\r'; break;
					}
				}
				text.Append(c);
			}
			return text.ToString();
		}
	}
}
