/*
 * Defines the shape of the saved settings as public fields and structs, with field initialisers as
 * the defaults. The static constructor loads Settings.Instance from the program settings file the
 * first time the class is used, or uses a new default object when loading yields nothing. Save
 * writes that same instance back to the same file through SettingsIO.
 */
using System;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace Chatter.Logic
{
	public class ServerEntry : IComparable
	{
		public string Host;
		public string Description;
		public bool SSL = false;

		public override string ToString()
		{
			// An empty description shows only the host, and an empty host shows only the
			// description; otherwise the result is "description - host".
			if (Description == "")
				return Host;
			else if (Host == "")
				return Description;
			else
				return Description + " - " + Host;
		}

		/// <summary>
		/// Entries sort by their display text, so a sorted list follows what the user sees.
		/// </summary>
		public int CompareTo(object o)
		{
			return ToString().CompareTo(o.ToString());
		}

		/// <summary>
		/// Holds a single port or a "low-high" range, as in the defaults below.
		/// </summary>
		public string PortRange = "6667";
	}

	public class ServerSettings
	{
		public string Default = "Freenode";
		public ServerEntry[] Listing = new ServerEntry[] {
			new ServerEntry() {
				Host="irc.freenode.net",
				Description="Freenode",
				PortRange="7070",
				SSL=true
			},
			new ServerEntry() {
				Host="irc.oftc.net",
				Description="OFTC"
			},
			new ServerEntry() {
				Host="irc.rizon.net",
				Description="Rizon"
			},
			new ServerEntry() {
				Host="irc.quakenet.org",
				Description="QuakeNet",
				PortRange="6667-6669"
			}
		};
	}

	public struct FontSetting
	{
		public string Name;
		public float Size;
	}

	public struct FontSettings
	{
		public FontSetting Channels;
		public FontSetting ChatText;
		public FontSetting UserList;
	}

	public struct IdentdSettings
	{
		public bool Enabled;
		public string OperatingSystem;
		public string UserID;
	}

	public struct UserSettings
	{
		public string Nickname;
		public string RealName;
	}

	public struct FilterOptions
	{
		public bool Elizabethan;
		public bool ProperEnglish;
		public bool Shorthand;
	}

	public class LanguageOptions
	{
		public FilterOptions Filters;
	}

	public sealed class Settings
	{
		static Settings()
		{
			object obj;
			SettingsIO.TryLoad(Directories.ProgramSettingsFilename, typeof(Settings), out obj);
			// When TryLoad leaves obj null, the field initialisers below become the settings in
			// use.
			Instance = (Settings)obj ?? new Settings();
		}

		public LanguageOptions Language = new LanguageOptions();
		public IdentdSettings Identd = new IdentdSettings() {
			Enabled = true,
			OperatingSystem = "UNIX",
			UserID = "johndoe"
		};
		public UserSettings UserInfo = new UserSettings() {
			Nickname = "YourNameHere",
			RealName = "John Doe"
		};
		public ServerSettings Servers = new ServerSettings();
		public FontSettings Fonts = new FontSettings() {
			Channels = new FontSetting() {
				Name = "Verdana",
				Size = 9.75f
			},
			ChatText = new FontSetting() {
				Name = "Verdana",
				Size = 9.75f
			},
			UserList = new FontSetting() {
				Name = "Verdana",
				Size = 9.75f
			}
		};

		public static Settings Instance { get; private set; }

		/// <summary>
		/// Being private, the constructor leaves Instance as the only way for other code to reach a
		/// Settings object.
		/// </summary>
		private Settings() { }

		public void Save()
		{
			SettingsIO.TrySave(Directories.ProgramSettingsFilename, this);
		}
	}
}
