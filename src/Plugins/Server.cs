/*
 * Services the host hands a plugin through IPluginServer.GetInterface: chat control and user
 * queries, entry and message events, and loading and saving of a plugin's settings object. The
 * plugin casts the returned object to the interface type it asked for.
 */
using System;
using Chatter.Plugins.Events;

namespace Chatter.Plugins.Server
{
	public interface IPluginServer
	{
		/// <summary>
		/// Gives IChatController, IChatEvents or ISettings; any other type yields null.
		/// </summary>
		object GetInterface(Type type);
	}

	public interface IChatController
	{
		string ActiveChannel { get; }
		string ApplicationName { get; }
		bool IsConnected { get; }
		string Nickname { get; }
		Version Version { get; }

		void Message(string recipient, MessageType messageType, string message);
		void Join(string channelName);
		void Leave(string channelName);
		bool QueryUser(string queryMessage, string queryTitle, out string userResponse);
	}

	public interface IChatEvents
	{
		event EventHandler<EntryEventArgs> Entry;
		event EventHandler<MessageEventArgs> Message;
	}

	public interface ISettings
	{
		string ProgramDirectory { get; }
		string PluginDirectory { get; }

		object Load(Type objectType);
		void Save(object settings);
	}
}
