/*
 * Loads plugins in the constructor. Each PluginLoader entry is instantiated, started with the main
 * window if it implements IPlugin, and given a submenu under Plugins when it offers options, a
 * menu, or both. Started plugins are kept until Dispose, which stops each one, disposes those that
 * are IDisposable, and drops the list, so a second Dispose does nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Chatter.Logic;
using Chatter.Plugins.Client;

namespace Chatter.Plugins
{
	/// <summary>
	/// Creates, starts and stops every plugin found by PluginLoader and builds their entries in the
	/// Plugins menu.
	/// </summary>
	class Manager : IDisposable
	{
		public List<Plugin> Plugins
		{
			get { return plugins; }
		}

		public Manager(ChatterMDI main)
		{
			this.main = main;

			plugins = new List<Plugin>();
			foreach (PluginLoader.Entry ent in Logic.PluginLoader.GetAllPlugins())
			{
				// A type that fails to construct leaves Instance null, so the IPlugin test below
				// rejects it and it is logged instead of started.
				Plugin plugin = new Plugin(ent);
				if (plugin.Instance is IPlugin)
				{
					plugins.Add(plugin);
					((IPlugin)plugin.Instance).StartPlugin(main);

					if (plugin.Instance is IPluginMenu || plugin.Instance is IPluginOptions)
					{
						MenuItem item = new MenuItem(plugin.ToString());
						main.mnuPlugins.MenuItems.Add(item);

						if (plugin.Instance is IPluginOptions)
						{
							// Each PluginOptionsLoader holds its own plugin, so every Options item
							// opens the options for the right plugin.
							item.MenuItems.Add(new MenuItem("Options", new PluginOptionsLoader(plugin, main).ShowOptions));
							// A separator is added only when the plugin's own menu items will
							// follow the Options item.
							if (plugin.Instance is IPluginMenu)
								item.MenuItems.Add(new MenuItem("-"));
						}

						if (plugin.Instance is IPluginMenu)
							((IPluginMenu)plugin.Instance).ShowMenu(item);

						// The Plugins menu stays disabled unless at least one plugin added an
						// entry.
						main.mnuPlugins.Enabled = true;
					}
				}
				else
					Console.WriteLine("'{0}' does not implement IPlugin!", plugin.Info.Type);
			}
		}

		private class PluginOptionsLoader
		{
			private Plugin plugin;
			private ChatterMDI main;

			public PluginOptionsLoader(Plugin plugin, ChatterMDI main)
			{
				this.plugin = plugin;
				this.main = main;
			}
			public void ShowOptions(object o, EventArgs e)
			{
				((IPluginOptions)plugin.Instance).ShowOptions(main);
			}
		}

		public class Plugin
		{
			public Plugin(PluginLoader.Entry plugin)
			{
				this.Info = plugin;
				try
				{
					Instance = Activator.CreateInstance(plugin.Type);
				}
				catch { }
			}

			public override string ToString()
			{
				return Info.FriendlyName;
			}

			public PluginLoader.Entry Info;
			public object Instance;
		}

		public void Dispose()
		{
			if (plugins != null)
			{
				foreach (Plugin plugin in plugins)
				{
					object instance = plugin.Instance;

					((IPlugin)instance).StopPlugin();

					if (instance is IDisposable)
						((IDisposable)instance).Dispose();
				}

				plugins.Clear();
				plugins = null;
			}
		}
		ChatterMDI main;
		List<Plugin> plugins;
	}
}
