using System;
using System.Windows.Forms;
using Chatter.Plugins.Server;

namespace Chatter.Plugins.Client
{
	/// <summary>
	/// Marks a class in a plugin DLL as a plugin; the friendly name becomes its menu caption.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class PluginAttribute : Attribute
	{
		public PluginAttribute(string friendlyName)
		{
			FriendlyName = friendlyName;
		}

		public string FriendlyName { get; private set; }
	}

	public interface IPlugin
	{
		void StartPlugin(IPluginServer server);
		void StopPlugin();
	}

	public interface IPluginMenu
	{
		/// <summary>
		/// Adds the plugin's own items under its submenu.
		/// </summary>
		void ShowMenu(MenuItem item);
	}

	public interface IPluginOptions
	{
		void ShowOptions(IWin32Window owner);
	}
}
