/*
 * Builds every path the program uses from two roots. The first is the program's base directory,
 * whose Plugins folder holds the plugins. The second is a folder under the user's roaming
 * application data, holding Settings.xml plus one subfolder per plugin with its own Settings.xml.
 * Paths are recomputed on each access, and nothing here creates a directory.
 */
using System;
using System.IO;

namespace Chatter.Logic
{
	static class Directories
	{
		public static string GetPluginSettingsDirectory(string plugin)
		{
			return Path.Combine(PluginSettingsRootDirectory, plugin);
		}

		public static string GetPluginSettingsFilename(string plugin)
		{
			string directory = GetPluginSettingsDirectory(plugin);
			return Path.Combine(directory, "Settings.xml");
		}

		public static string ProgramDirectory
		{
			get { return AppDomain.CurrentDomain.BaseDirectory; }
		}

		public static string PluginDirectory
		{
			get { return Path.Combine(ProgramDirectory, "Plugins"); }
		}

		public static string ProgramSettingsDirectory
		{
			get
			{
				string app = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				string vendor = Path.Combine(app, "Example Software");
				return Path.Combine(vendor, "Chatter");
			}
		}

		public static string ProgramSettingsFilename
		{
			get
			{
				return Path.Combine(ProgramSettingsDirectory, "Settings.xml");
			}
		}

		public static string PluginSettingsRootDirectory
		{
			get
			{
				return Path.Combine(ProgramSettingsDirectory, "Plugins");
			}
		}
	}
}
