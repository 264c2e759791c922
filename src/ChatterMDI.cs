/*
 * Main MDI window of an IRC client. It owns the IrcClient and ident server, turns each IRC event
 * into a coloured line in a child window, and serves plugins as their controller, event source and
 * settings store. Chatter_Load creates the plugin manager and opens the login form. ConnectTo then
 * resets state, optionally starts ident and connects, and Disconnect closes every child window.
 * All routing goes through the channels list, whose entries FindChannelWindow matches on trimmed,
 * upper-cased names; lines with no channel, and notices for names with no window, land in the
 * window named StatusWindowName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Net.Security;
using NetIrc2;
using NetIrc2.Events;
using NetIrc2.Parsing;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Linq;
using SecondLanguage;
using Chatter.Plugins;
using Chatter.Plugins.Server;
using Chatter.Plugins.Events;

namespace Chatter
{
	public sealed partial class ChatterMDI : Form, IPluginServer, IChatController, IChatEvents, ISettings
	{
		object IPluginServer.GetInterface(Type type)
		{
			// Plugins ask for a service by type; any of the three supported interfaces is served
			// by this form itself, and any other type yields null.
			if (type != typeof(IChatController) && type != typeof(IChatEvents) && type != typeof(Chatter.Plugins.Server.ISettings))
			{
				return null;
			}
			return this;
		}

		// =================

		#region ISettings Members

		string ISettings.ProgramDirectory { get { return Logic.Directories.ProgramDirectory; } }
		string ISettings.PluginDirectory { get { return Logic.Directories.PluginDirectory; } }

		object ISettings.Load(Type objectType)
		{
			// The settings filename comes from the name of the assembly that called in, so
			// different plugin assemblies read different files.
			string assemblyName = System.Reflection.Assembly.GetCallingAssembly().GetName().Name;
			object result;
			// A failed load is reported as null rather than as an exception, so callers must check
			// for null.
			if (!Logic.SettingsIO.TryLoad(Logic.Directories.GetPluginSettingsFilename(assemblyName), objectType, out result))
			{
				return null;
			}
			return result;
		}

		void ISettings.Save(object settings)
		{
			string assemblyName = System.Reflection.Assembly.GetCallingAssembly().GetName().Name;
			// The result of TrySave is ignored, so a plugin gets no signal that saving failed.
			Logic.SettingsIO.TrySave(Logic.Directories.GetPluginSettingsFilename(assemblyName), settings);
		}

		#endregion

		// =================

		#region IChatController Members

		string IChatController.ActiveChannel
		{
			get
			{
				// Null is returned when there is no active child, when the active child is not a
				// Channel (such as the login form), or when it is the status window; otherwise the
				// window title is the channel name.
				Channel current = ActiveMdiChild as Channel;
				if (current == null || current.IsStatusWindow())
				{
					return null;
				}
				return current.Text;
			}
		}

		string IChatController.ApplicationName { get { return "Chatter"; } }

		bool IChatController.IsConnected { get { return ircClient != null && ircClient.IsConnected; } }

		public string Nickname { get { return trueNickname; } }

		System.Version IChatController.Version { get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version; } }

		void IChatController.Message(string recipient, MessageType messageType, string message)
		{
			// With no client or a null message, nothing is sent, echoed or raised.
			if (ircClient != null && message != null)
			{
				switch (messageType)
				{
					case MessageType.Action:
						ircClient.ChatAction(recipient, message);
						break;
					case MessageType.Message:
						ircClient.Message(recipient, message);
						break;
					case MessageType.Notice:
						ircClient.Notice(recipient, message);
						break;
				}
				// isNotice is true, so a recipient with no open window gets the echo in the status
				// window.
				ChannelMessage(Color.DarkBlue, recipient, "Plugin " + messageType.ToString() + " [" + recipient + "] -> " + message, true);
				// Outgoing | Plugin lets handlers tell plugin-sent text apart from received
				// messages, which are raised with MessageFlags.None.
				InvokePluginMessage(Nickname, recipient, message, messageType, MessageFlags.Outgoing | MessageFlags.Plugin);
			}
		}

		void IChatController.Join(string channelName)
		{
			if (ircClient != null)
			{
				ircClient.Join(channelName);
			}
		}

		void IChatController.Leave(string channelName)
		{
			if (ircClient != null)
			{
				ircClient.Leave(channelName);
			}
		}

		bool IChatController.QueryUser(string queryMessage, string queryTitle, out string userResponse)
		{
			// The validator accepts any text, so only OK versus Cancel decides the result.
			return (InputDialog.QueryDialog(queryMessage, queryTitle, s => true, out userResponse) == DialogResult.OK);			
		}


		#endregion

		/// <summary>
		/// Private backing events; the explicit interface accessors forward plugin subscriptions
		/// here so the IRC handlers below can raise them.
		/// </summary>
		private event EventHandler<EntryEventArgs> entryEvent;
		event EventHandler<EntryEventArgs> IChatEvents.Entry { add { entryEvent += value; } remove { entryEvent -= value; } }

		private event EventHandler<MessageEventArgs> messageEvent;
		event EventHandler<MessageEventArgs> IChatEvents.Message { add { messageEvent += value; } remove { messageEvent -= value; } }

		// =================

		#region Constructor and IDisposable
		// Constructor
		internal ChatterMDI()
		{
			// InitializeComponent must run first because it creates ircClient and wires its
			// events. The current directory is then set to the program directory so relative paths
			// resolve there, and fontList must exist before UpdateFonts fills it.
			InitializeComponent();
			Directory.SetCurrentDirectory(((ISettings)this).ProgramDirectory);
			fontList = new FontList();
			channels = new List<ChannelWindow>();
			UpdateFonts();
			ResetTrueName();
		}

		#endregion

		private void ResetTrueName()
		{
			trueNickname = Logic.Settings.Instance.UserInfo.Nickname;
		}

		/// <summary>
		/// The static _ field is initialised before any instance field, so this works. The "**:"
		/// prefix never starts with '#', so ChannelMessage creates this window on demand like a
		/// private chat.
		/// </summary>
		private string StatusWindowName = "**:" + _["Status"];
		#region Private items

		/// <summary>
		/// Created in Chatter_Load and disposed and nulled in Chatter_Closed; PluginList depends on
		/// it being set.
		/// </summary>
		private Plugins.Manager pluginManager;
		/// <summary>
		/// Our own nickname as last known. It is reset from settings on each connect and updated
		/// when the server reports our own name change.
		/// </summary>
		private string trueNickname;
		private FontList fontList;
		/// <summary>
		/// At most one login form is kept; mnuFileLogin_Click reuses a visible one and replaces a
		/// hidden one.
		/// </summary>
		private Login windowLogin;
		/// <summary>
		/// The single channel-list window; each new listing closes the old one and opens a fresh
		/// one.
		/// </summary>
		private ChannelList chanList;

		#region Windows Form Designer

		private System.Windows.Forms.MainMenu mnuMain;
		private System.Windows.Forms.MenuItem menuFile;
		private System.Windows.Forms.MenuItem mnuCommands;
		private System.Windows.Forms.MenuItem mnuCommandsJoin;
		private System.Windows.Forms.MenuItem mnuCommandsLeave;
		private System.Windows.Forms.MenuItem mnuHelp;
		private System.Windows.Forms.MenuItem mnuHelpAbout;
		private System.Windows.Forms.MenuItem mnuFileLogin;
		private System.Windows.Forms.MenuItem mnuFileBar1;
		private System.Windows.Forms.MenuItem mnuFileExit;
		private System.Windows.Forms.MenuItem menuCommandsList;
		private System.Windows.Forms.MenuItem mnuCommandsBar1;
		private System.Windows.Forms.MenuItem mnuCommandsFilters;
		private System.Windows.Forms.MenuItem mnuCommandsFiltersEliz;
		private System.Windows.Forms.MenuItem mnuCommandsFiltersPropEng;
		private System.Windows.Forms.MenuItem mnuCommandsFiltersShort;
		private System.Windows.Forms.MenuItem mnuCommandsBar2;
		private System.Windows.Forms.MenuItem mnuCommandsNickname;
		internal System.Windows.Forms.MenuItem mnuPlugins;
		private System.Windows.Forms.MenuItem mnuWindow;
		private System.Windows.Forms.MenuItem mnuWindowTileH;
		private System.Windows.Forms.MenuItem mnuWindowTileV;
		private System.Windows.Forms.MenuItem mnuWindowCascade;
		private System.Windows.Forms.MenuItem mnuWindowArrange;
		/// <summary>
		/// Created and wired to every Chatter_On* handler in InitializeComponent, so it is never
		/// null after construction.
		/// </summary>
		private NetIrc2.IrcClient ircClient;
		private NetIrc2.IdentServer identServer;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ChatterMDI));
			this.mnuMain = new System.Windows.Forms.MainMenu(this.components);
			this.menuFile = new System.Windows.Forms.MenuItem();
			this.mnuFileLogin = new System.Windows.Forms.MenuItem();
			this.mnuFileBar1 = new System.Windows.Forms.MenuItem();
			this.mnuFileExit = new System.Windows.Forms.MenuItem();
			this.mnuCommands = new System.Windows.Forms.MenuItem();
			this.mnuCommandsJoin = new System.Windows.Forms.MenuItem();
			this.mnuCommandsLeave = new System.Windows.Forms.MenuItem();
			this.menuCommandsList = new System.Windows.Forms.MenuItem();
			this.mnuCommandsBar1 = new System.Windows.Forms.MenuItem();
			this.mnuCommandsNickname = new System.Windows.Forms.MenuItem();
			this.mnuCommandsBar2 = new System.Windows.Forms.MenuItem();
			this.mnuCommandsFilters = new System.Windows.Forms.MenuItem();
			this.mnuCommandsFiltersEliz = new System.Windows.Forms.MenuItem();
			this.mnuCommandsFiltersPropEng = new System.Windows.Forms.MenuItem();
			this.mnuCommandsFiltersShort = new System.Windows.Forms.MenuItem();
			this.mnuPlugins = new System.Windows.Forms.MenuItem();
			this.mnuWindow = new System.Windows.Forms.MenuItem();
			this.mnuWindowCascade = new System.Windows.Forms.MenuItem();
			this.mnuWindowTileH = new System.Windows.Forms.MenuItem();
			this.mnuWindowTileV = new System.Windows.Forms.MenuItem();
			this.mnuWindowArrange = new System.Windows.Forms.MenuItem();
			this.mnuHelp = new System.Windows.Forms.MenuItem();
			this.mnuHelpAbout = new System.Windows.Forms.MenuItem();
			this.ircClient = new NetIrc2.IrcClient();
			this.identServer = new NetIrc2.IdentServer();
			this.SuspendLayout();
			// 
			// mnuMain
			// 
			this.mnuMain.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuFile,
            this.mnuCommands,
            this.mnuPlugins,
            this.mnuWindow,
            this.mnuHelp});
			// 
			// menuFile
			// 
			this.menuFile.Index = 0;
			this.menuFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuFileLogin,
            this.mnuFileBar1,
            this.mnuFileExit});
			this.menuFile.Text = "&File";
			// 
			// mnuFileLogin
			// 
			this.mnuFileLogin.Index = 0;
			this.mnuFileLogin.Text = "&Log in";
			this.mnuFileLogin.Click += new System.EventHandler(this.mnuFileLogin_Click);
			// 
			// mnuFileBar1
			// 
			this.mnuFileBar1.Index = 1;
			this.mnuFileBar1.Text = "-";
			// 
			// mnuFileExit
			// 
			this.mnuFileExit.Index = 2;
			this.mnuFileExit.Text = "E&xit";
			this.mnuFileExit.Click += new System.EventHandler(this.mnuFileExit_Click);
			// 
			// mnuCommands
			// 
			this.mnuCommands.Enabled = false;
			this.mnuCommands.Index = 1;
			this.mnuCommands.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuCommandsJoin,
            this.mnuCommandsLeave,
            this.menuCommandsList,
            this.mnuCommandsBar1,
            this.mnuCommandsNickname,
            this.mnuCommandsBar2,
            this.mnuCommandsFilters});
			this.mnuCommands.Text = "&Commands";
			// 
			// mnuCommandsJoin
			// 
			this.mnuCommandsJoin.Index = 0;
			this.mnuCommandsJoin.Text = "&Join channel";
			this.mnuCommandsJoin.Click += new System.EventHandler(this.mnuCommandsJoin_Click);
			// 
			// mnuCommandsLeave
			// 
			this.mnuCommandsLeave.Index = 1;
			this.mnuCommandsLeave.Text = "&Leave channel";
			this.mnuCommandsLeave.Click += new System.EventHandler(this.mnuCommandsLeave_Click);
			// 
			// menuCommandsList
			// 
			this.menuCommandsList.Index = 2;
			this.menuCommandsList.Text = "List &channels";
			this.menuCommandsList.Click += new System.EventHandler(this.menuCommandsList_Click);
			// 
			// mnuCommandsBar1
			// 
			this.mnuCommandsBar1.Index = 3;
			this.mnuCommandsBar1.Text = "-";
			// 
			// mnuCommandsNickname
			// 
			this.mnuCommandsNickname.Index = 4;
			this.mnuCommandsNickname.Text = "Change &nickname";
			this.mnuCommandsNickname.Click += new System.EventHandler(this.mnuCommandsNickname_Click);
			// 
			// mnuCommandsBar2
			// 
			this.mnuCommandsBar2.Index = 5;
			this.mnuCommandsBar2.Text = "-";
			// 
			// mnuCommandsFilters
			// 
			this.mnuCommandsFilters.Index = 6;
			this.mnuCommandsFilters.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuCommandsFiltersEliz,
            this.mnuCommandsFiltersPropEng,
            this.mnuCommandsFiltersShort});
			this.mnuCommandsFilters.Text = "Text &filters";
			// 
			// mnuCommandsFiltersEliz
			// 
			this.mnuCommandsFiltersEliz.Index = 0;
			this.mnuCommandsFiltersEliz.Text = "Elizabethan";
			this.mnuCommandsFiltersEliz.Click += new System.EventHandler(this.mnuCommandsFiltersEliz_Click);
			// 
			// mnuCommandsFiltersPropEng
			// 
			this.mnuCommandsFiltersPropEng.Index = 1;
			this.mnuCommandsFiltersPropEng.Text = "Proper English";
			this.mnuCommandsFiltersPropEng.Click += new System.EventHandler(this.mnuCommandsFiltersPropEng_Click);
			// 
			// mnuCommandsFiltersShort
			// 
			this.mnuCommandsFiltersShort.Index = 2;
			this.mnuCommandsFiltersShort.Text = "Shorthand";
			this.mnuCommandsFiltersShort.Click += new System.EventHandler(this.mnuCommandsFiltersShort_Click);
			// 
			// mnuPlugins
			// 
			this.mnuPlugins.Enabled = false;
			this.mnuPlugins.Index = 2;
			this.mnuPlugins.Text = "&Plugins";
			// 
			// mnuWindow
			// 
			this.mnuWindow.Index = 3;
			this.mnuWindow.MdiList = true;
			this.mnuWindow.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuWindowCascade,
            this.mnuWindowTileH,
            this.mnuWindowTileV,
            this.mnuWindowArrange});
			this.mnuWindow.Text = "&Window";
			// 
			// mnuWindowCascade
			// 
			this.mnuWindowCascade.Index = 0;
			this.mnuWindowCascade.Text = "&Cascade";
			this.mnuWindowCascade.Click += new System.EventHandler(this.mnuWindowCascade_Click);
			// 
			// mnuWindowTileH
			// 
			this.mnuWindowTileH.Index = 1;
			this.mnuWindowTileH.Text = "Tile &Horizontally";
			this.mnuWindowTileH.Click += new System.EventHandler(this.mnuWindowTileH_Click);
			// 
			// mnuWindowTileV
			// 
			this.mnuWindowTileV.Index = 2;
			this.mnuWindowTileV.Text = "&Tile Vertically";
			this.mnuWindowTileV.Click += new System.EventHandler(this.mnuWindowTileV_Click);
			// 
			// mnuWindowArrange
			// 
			this.mnuWindowArrange.Index = 3;
			this.mnuWindowArrange.Text = "&Arrange Icons";
			this.mnuWindowArrange.Click += new System.EventHandler(this.mnuWindowArrange_Click);
			// 
			// mnuHelp
			// 
			this.mnuHelp.Index = 4;
			this.mnuHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuHelpAbout});
			this.mnuHelp.Text = "&Help";
			// 
			// mnuHelpAbout
			// 
			this.mnuHelpAbout.Index = 0;
			this.mnuHelpAbout.Text = "&About this program";
			this.mnuHelpAbout.Click += new System.EventHandler(this.mnuHelpAbout_Click);
			// 
			// ircClient
			// 
			this.ircClient.ClientVersion = ((NetIrc2.IrcString)(resources.GetObject("ircClient.ClientVersion")));
			this.ircClient.GotChannelListBegin += new System.EventHandler(this.Chatter_OnChannelListBegin);
			this.ircClient.GotChannelListEntry += new System.EventHandler<NetIrc2.Events.ChannelListEntryEventArgs>(this.Chatter_OnChannelListEntry);
			this.ircClient.GotChannelListEnd += new System.EventHandler(this.Chatter_OnChannelListEnd);
			this.ircClient.GotChatAction += new System.EventHandler<NetIrc2.Events.ChatMessageEventArgs>(this.Chatter_OnChatAction);
			this.ircClient.GotIrcError += new System.EventHandler<NetIrc2.Events.IrcErrorEventArgs>(this.Chatter_OnError);
			this.ircClient.GotJoinChannel += new System.EventHandler<NetIrc2.Events.JoinLeaveEventArgs>(this.Chatter_OnJoin);
			this.ircClient.GotLeaveChannel += new System.EventHandler<NetIrc2.Events.JoinLeaveEventArgs>(this.Chatter_OnLeave);
			this.ircClient.GotMessage += new System.EventHandler<NetIrc2.Events.ChatMessageEventArgs>(this.Chatter_OnMessage);
			this.ircClient.GotMode += new System.EventHandler<NetIrc2.Events.ModeEventArgs>(this.Chatter_OnMode);
			this.ircClient.GotMotdText += new System.EventHandler<NetIrc2.Events.SimpleMessageEventArgs>(this.Chatter_OnMOTDText);
			this.ircClient.GotNameChange += new System.EventHandler<NetIrc2.Events.NameChangeEventArgs>(this.Chatter_OnNameChange);
			this.ircClient.GotNameListReply += new System.EventHandler<NetIrc2.Events.NameListReplyEventArgs>(this.Chatter_OnNameListReply);
			this.ircClient.GotNotice += new System.EventHandler<NetIrc2.Events.ChatMessageEventArgs>(this.Chatter_OnNotice);
			this.ircClient.GotPingReply += new System.EventHandler<NetIrc2.Events.PingReplyEventArgs>(this.Chatter_OnPingReply);
			this.ircClient.GotUserKicked += new System.EventHandler<NetIrc2.Events.KickEventArgs>(this.Chatter_OnKick);
			this.ircClient.GotUserQuit += new System.EventHandler<NetIrc2.Events.QuitEventArgs>(this.Chatter_OnQuit);
			// 
			// ChatterMDI
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(660, 578);
			this.IsMdiContainer = true;
			this.Menu = this.mnuMain;
			this.Name = "ChatterMDI";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Chatter";
			this.Load += new System.EventHandler(this.Chatter_Load);
			this.ResumeLayout(false);

		}
		# endregion

		#endregion

		/// <summary>
		/// Valid only after Chatter_Load has created pluginManager.
		/// </summary>
		internal List<Plugins.Manager.Plugin> PluginList { get { return pluginManager.Plugins; } }

		internal FontList Fonts { get { return fontList; } }
		internal IrcClient Connection { get { return ircClient; } }
		/// <summary>
		/// Rebuilds all three fonts from the current settings; call it again after the font
		/// settings change.
		/// </summary>
		internal void UpdateFonts()
		{
			this.Fonts.Channels = new Font(Logic.Settings.Instance.Fonts.Channels.Name, Logic.Settings.Instance.Fonts.Channels.Size);
			this.Fonts.ChatText = new Font(Logic.Settings.Instance.Fonts.ChatText.Name, Logic.Settings.Instance.Fonts.ChatText.Size);
			this.Fonts.UserList = new Font(Logic.Settings.Instance.Fonts.UserList.Name, Logic.Settings.Instance.Fonts.UserList.Size);
		}

		#region IRC connectivity functions
		internal bool ConnectTo(string Hostname, int Port, bool SSL)
		{
			// Disconnecting first makes a reconnect start from a closed socket, with no channel
			// windows and the ident server stopped.
			Disconnect();

			if (Logic.Settings.Instance.Identd.Enabled)
			{
				try
				{
					this.identServer.OperatingSystem = Logic.Settings.Instance.Identd.OperatingSystem;
					this.identServer.UserID = Logic.Settings.Instance.Identd.UserID;
					// 113 is the standard ident port. A SocketException, such as when the port is
					// in use, is only reported, and the connection attempt goes ahead.
					this.identServer.Start(113);
				}
				catch (SocketException)
				{
					// A null channel with isNotice true sends this line to the status window.
					ChannelMessage(Color.DarkKhaki, null, "Ident server failed to start.", true);
				}
			}

			// The menu text doubles as the login state; mnuFileLogin_Click compares it against
			// these exact strings.
			mnuFileLogin.Text = "&Log out";
			mnuCommands.Enabled = true;

			ResetTrueName();
			IrcClientConnectionOptions options = new IrcClientConnectionOptions();
			options.Ssl = SSL;
			// A certificate with no policy errors is accepted silently; any error asks the user in
			// a modal Yes/No box, and only Yes continues.
			options.SslCertificateValidationCallback = (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors) =>
			{
				if (sslPolicyErrors == SslPolicyErrors.None)
				{
					return true;
				}
				return (MessageBox.Show(this, "There is a problem with the server's SSL certificate.\n\nContinue anyway?", "Certificate Error", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
			};
			// The certificate is checked against this name.
			options.SslHostname = Hostname;
			try
			{
				// On an authentication, IO or socket failure, Disconnect reverts the menus and
				// stops ident before false is returned; other exception types propagate to the
				// caller.
				ircClient.Connect(Hostname, Port, options);
			}
			catch (AuthenticationException)
			{
				Disconnect();
				return false;
			}
			catch (IOException)
			{
				Disconnect();
				return false;
			}
			catch (SocketException)
			{
				Disconnect();
				return false;
			}
			return true;
		}

		internal void Disconnect()
		{
			identServer.Stop();

			ircClient.LogOut();
			ircClient.Close();
			// Index 0 is closed repeatedly instead of using foreach, so the list is never modified
			// during enumeration. The loop ends only if closing each form removes its entry from
			// channels, as LeaveChannel does.
			while (channels.Count > 0)
			{
				channels[0].Form.Close();
			}
			mnuFileLogin.Text = "&Log in";
			mnuCommands.Enabled = false;
		}
		#endregion

		#region Service functions
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Main window item handlers
		private void Chatter_Load(object sender, EventArgs e)
		{
			// Plugins see the saved filter states in the menu checks, and the login form opens at
			// once, as if File > Log in had been clicked.
			Closed += new EventHandler(Chatter_Closed);
			mnuCommandsFiltersEliz.Checked = Logic.Settings.Instance.Language.Filters.Elizabethan;
			mnuCommandsFiltersPropEng.Checked = Logic.Settings.Instance.Language.Filters.ProperEnglish;
			mnuCommandsFiltersShort.Checked = Logic.Settings.Instance.Language.Filters.Shorthand;
			pluginManager = new Plugins.Manager(this);
			mnuFileLogin_Click(sender, e);
		}

		private void Chatter_Closed(object sender, EventArgs e)
		{
			// Plugins are disposed before the connection is closed, and the whole application
			// exits when this window closes.
			pluginManager.Dispose();
			pluginManager = null;
			Disconnect();
			Application.Exit();
		}

		private void mnuFileLogin_Click(object sender, EventArgs e)
		{
			// This branch is taken while connected, since ConnectTo sets this exact text and
			// Disconnect restores "&Log in".
			if (mnuFileLogin.Text == "&Log out")
			{
				Cursor.Current = Cursors.WaitCursor;
				Disconnect();
				Cursor.Current = Cursors.Default;
			}
			else
			{
				// A visible login form is left as it is and no second form opens; a hidden one is
				// disposed and replaced.
				if (windowLogin != null)
				{
					if (windowLogin.Visible)
					{
						return;
					}
					windowLogin.Dispose();
				}
				windowLogin = new Login(this);
				windowLogin.MdiParent = this;
				windowLogin.Show();
			}
		}

		private void mnuFileExit_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void mnuCommandsJoin_Click(object sender, EventArgs e)
		{
			string newChannel;
			// Input must pass IrcValidation.IsChannelName before OK is accepted; surrounding
			// spaces are trimmed before joining.
			if (InputDialog.QueryDialog("Join which channel?", "Join", s => IrcValidation.IsChannelName(s), out newChannel) == DialogResult.OK)
			{
				JoinChannel(newChannel.Trim());
			}
		}
		#endregion

		#region Channel list
		/// <summary>
		/// Pairs a name (channel, nickname or the status name) with the child form that shows it.
		/// </summary>
		private class ChannelWindow
		{
			public string Channel;
			public Channel Form;
		}

		private List<ChannelWindow> channels;

		/// <summary>
		/// Match ignores case and surrounding spaces, so " #Foo " finds the entry "#foo". The first
		/// match wins, and null means no window.
		/// </summary>
		private ChannelWindow FindChannelWindow(string channel)
		{
			channel = channel.Trim().ToUpper();
			foreach (ChannelWindow window in channels)
			{
				if (window.Channel.Trim().ToUpper() == channel)
				{
					return window;
				}
			}
			return null;
		}

		/// <summary>
		/// JOIN is sent only when no window exists yet. The window itself appears later, when the
		/// server's name list reply reaches ChannelMessage with null text.
		/// </summary>
		internal void JoinChannel(string channel)
		{
			ChannelWindow alreadyInside = FindChannelWindow(channel);
			if (alreadyInside == null)
			{
				ircClient.Join(channel);
				return;
			}
		}

		/// <summary>
		/// PART is sent only for '#' names; private and status windows are just dropped from the
		/// list. The form is not closed here.
		/// </summary>
		internal void LeaveChannel(string channel)
		{
			ChannelWindow entry = FindChannelWindow(channel);
			if (entry != null)
			{
				if (ircClient != null && channel.StartsWith("#"))
				{
					ircClient.Leave(channel);
				}
				channels.Remove(entry);
			}
		}

		/// <summary>
		/// Opens a window for a name, such as a nickname for private chat, only if none exists.
		/// </summary>
		internal void FormChatWindow(string Title)
		{
			if (FindChannelWindow(Title) == null)
			{
				CreateChatWindow(Title);
			}
		}

		/// <summary>
		/// Removals from a name with no window are ignored. Adds to a '#' channel with no window
		/// are dropped, since channel windows come from the name list path. Adds to any other name
		/// open a private window.
		/// </summary>
		private void ChannelListMessage(IrcString channelName, IrcString[] users, bool doRemove)
		{
			ChannelWindow entry = FindChannelWindow((string)channelName);
			if (doRemove)
			{
				if (entry != null)
				{
					foreach (IrcString user in users)
					{
						entry.Form.UserRemove((string)user);
					}
				}
			}
			else
			{
				if (entry == null)
				{
					if (channelName.StartsWith("#"))
					{
						return;
					}
					entry = CreateChatWindow((string)channelName);
				}
				entry.Form.UserAdd(users.Select(user => (string)user).ToArray());
			}
		}

		private ChannelWindow CreateChatWindow(string channelName)
		{
			ChannelWindow item = new ChannelWindow();
			item.Channel = channelName;
			item.Form = new Channel(this, channelName);
			item.Form.MdiParent = this;
			item.Form.Show();
			channels.Add(item);
			return item;
		}
		#endregion

		#region Chat box functions

		/// <summary>
		/// Routing example: a notice for "bob" with no window recurses with the status name and
		/// isNotice false; that name is not found and does not start with '#', so the status window
		/// is created and the line written. A '#' channel with no window is created only when
		/// messageText is null, and otherwise the line is dropped. Other names get a new window,
		/// and null text writes nothing.
		/// </summary>
		private void ChannelMessage(Color messageColor, IrcString channelName, IrcString messageText, bool isNotice)
		{
			ChannelWindow entry = FindChannelWindow((channelName == null) ? StatusWindowName : (string)channelName);
			if (entry == null)
			{
				if (isNotice)
				{
					ChannelMessage(messageColor, StatusWindowName, messageText, false);
					return;
				}
				if (channelName.StartsWith("#"))
				{
					if (messageText == null)
					{
						CreateChatWindow((string)channelName);
					}
					return;
				}
				entry = CreateChatWindow((string)channelName);
			}
			if (messageText != null)
			{
				entry.Form.ChatEntry(messageColor, (string)messageText);
			}
		}
		#endregion

		#region IRC event handlers

		private void Chatter_OnJoin(object o, JoinLeaveEventArgs e)
		{
			// One event can list several channels; each gets its own line, user-list update and
			// Entry event.
			foreach (IrcString channel in e.GetChannelList())
			{
				// If the channel has no window yet, as right after our own JOIN, both this line
				// and the user add are dropped.
				ChannelMessage(Color.Green, channel, Translator.Default["{0} joined {1}", e.Identity.Nickname, channel], false);
				ChannelListMessage(channel, new IrcString[] { e.Identity.Nickname }, false);

				if (entryEvent != null)
				{
					entryEvent(this, new EntryEventArgs(EntryType.Enter, (string)e.Identity.Nickname, (string)channel));
				}
			}
		}

		private void Chatter_OnLeave(object o, JoinLeaveEventArgs e)
		{
			foreach (IrcString channel in e.GetChannelList())
			{
				ChannelMessage(Color.Green, channel, Translator.Default["{0} left {1}", e.Identity.Nickname, channel], false);
				ChannelListMessage(channel, new IrcString[] { e.Identity.Nickname }, true);

				if (entryEvent != null)
				{
					entryEvent(this, new EntryEventArgs(EntryType.Leave, (string)e.Identity.Nickname, (string)channel));
				}
			}
		}

		private void Chatter_OnKick(object sender, KickEventArgs e)
		{
			// The reason is shown only when the server supplied one.
			ChannelMessage(Color.Green, e.Channel, (e.Reason != null) ?
				Translator.Default["{0} kicked {1} from {2} ({3})", e.Sender.Nickname, e.Recipient, e.Channel, e.Reason] :
				Translator.Default["{0} kicked {1} from {2}", e.Sender.Nickname, e.Recipient, e.Channel],
				false);
			ChannelListMessage(e.Channel, new IrcString[] { e.Recipient }, true);

			if (entryEvent != null)
			{
				entryEvent(this, new EntryEventArgs(EntryType.Kicked, (string)e.Recipient, (string)e.Channel));
			}
		}

		private void Chatter_OnQuit(object sender, QuitEventArgs e)
		{
			// A quit names no channel, so it is applied to every '#' window. The line and the
			// Entry event are produced for each one, whether or not the user was listed there.
			foreach (ChannelWindow item in channels)
			{
				string channelName = item.Channel;
				if (channelName.StartsWith("#"))
				{
					ChannelMessage(Color.Green, channelName, (e.QuitMessage != null) ?
						Translator.Default["{0} quit ({1})", e.Identity.Nickname, e.QuitMessage] :
						Translator.Default["{0} quit", e.Identity.Nickname],
						false);
					ChannelListMessage(channelName, new IrcString[] { e.Identity.Nickname }, true);

					if (entryEvent != null)
					{
						entryEvent(this, new EntryEventArgs(EntryType.Quit, (string)e.Identity.Nickname, channelName));
					}
				}
			}
		}

		private void Chatter_OnNameListReply(object o, NameListReplyEventArgs e)
		{
			// Null text creates the channel window if it is missing, so the names that follow have
			// a form to go into.
			ChannelMessage(Color.White, e.Channel, null, false);
			ChannelListMessage(e.Channel, e.GetNameList(), false);
		}

		private void MessageAction(Color messageColor, string formatMessage, ChatMessageEventArgs e, bool Notice)
		{
			// A sender of null becomes an empty string.
			IrcString sender = ((e.Sender == null) ? IrcString.Empty : e.Sender.Nickname);
			// Channel traffic goes to the channel window; a private message goes to the window
			// named after the sender. "alice" messaging us directly opens or uses the "alice"
			// window.
			ChannelMessage(messageColor, (e.Recipient.StartsWith("#")) ? e.Recipient : sender, Translator.Default[formatMessage, sender, e.Message], Notice);
		}

		/// <summary>
		/// Rebuilds the mode line as received: command "+ov" with parameters alice and bob gives
		/// "+ov alice bob".
		/// </summary>
		private string GetOriginalModeString(ModeEventArgs e)
		{
			string modeString = (string)e.Command;
			foreach (IrcString parameter in e.GetParameterList())
			{
				modeString += " " + (string)parameter;
			}
			return modeString;
		}

		private void Chatter_OnMode(object o, ModeEventArgs e)
		{
			IrcString sender = ((e.Sender == null) ? IrcString.Empty : e.Sender.Nickname);
			string message = Translator.Default["{0} sets mode {1}", sender, GetOriginalModeString(e)];
			// A mode on a nickname is shown in the status window.
			if (!e.Recipient.StartsWith("#"))
			{
				ChannelMessage(Color.DarkGreen, StatusWindowName, message, true);
				return;
			}
			ChannelMessage(Color.DarkGreen, e.Recipient, message, false);
			ChannelWindow entry = FindChannelWindow((string)e.Recipient);
			if (entry == null)
			{
				return;
			}
			// Each letter that takes a parameter takes the next one in turn; l takes one only
			// when set. Only o and v change the user list's prefixes.
			IrcString[] parameters = e.GetParameterList();
			// Example "+o-v alice bob": '+' sets set; 'o' takes alice and she is renamed "@alice";
			// '-' clears set; 'v' takes bob, and "+bob" becomes "bob". Letters outside "ovbeIk",
			// and 'l' when removed, take no parameter.
			int next = 0;
			bool set = true;
			foreach (char mode in (string)e.Command)
			{
				if (mode == '+' || mode == '-')
				{
					set = (mode == '+');
				}
				else if ("ovbeIk".IndexOf(mode) >= 0 || (mode == 'l' && set))
				{
					// Too few parameters stop processing rather than reading past the array.
					if (next >= parameters.Length)
					{
						break;
					}
					string nick = (string)parameters[next++];
					if (mode == 'o')
					{
						if (set)
						{
							entry.Form.NameChangeRawNew(nick, "@" + nick);
						}
						else
						{
							// Removing op strips the "@" prefix; the raw calls work on prefixed
							// names as they appear in the user list.
							entry.Form.NameChangeRawBoth("@" + nick, nick);
						}
					}
					else if (mode == 'v')
					{
						entry.Form.NameChangeRawBoth(set ? nick : "+" + nick, set ? "+" + nick : nick);
					}
				}
			}
		}

		private void InvokePluginMessage(ChatMessageEventArgs message, MessageType messageType, MessageFlags messageFlags)
		{
			// A null sender is passed to plugins as an empty string.
			IrcString sender = (message.Sender == null) ? IrcString.Empty : message.Sender.Nickname;
			InvokePluginMessage((string)sender, (string)message.Recipient, (string)message.Message, messageType, messageFlags);
		}

		internal void InvokePluginMessage(string sender, string recipient, string message, MessageType messageType, MessageFlags messageFlags)
		{
			// With no subscribers, nothing is built or raised.
			if (messageEvent != null)
			{
				messageEvent(this, new MessageEventArgs(sender, recipient, message, messageType, messageFlags));
			}
		}

		private void Chatter_OnMessage(object o, ChatMessageEventArgs e)
		{
			// Received messages carry MessageFlags.None, unlike plugin-sent ones.
			MessageAction(Color.Black, "{0} message: {1}", e, false);
			InvokePluginMessage(e, MessageType.Message, MessageFlags.None);
		}

		private void Chatter_OnChatAction(object o, ChatMessageEventArgs e)
		{
			MessageAction(Color.Purple, "{0} action: {1}", e, false);
			InvokePluginMessage(e, MessageType.Action, MessageFlags.None);
		}

		private void Chatter_OnNotice(object o, ChatMessageEventArgs e)
		{
			// isNotice true sends a notice from a name with no window to the status window instead
			// of opening a private window.
			MessageAction(Color.Red, "{0} notice: {1}", e, true);
			InvokePluginMessage(e, MessageType.Notice, MessageFlags.None);
		}

		private void Chatter_OnPingReply(object o, PingReplyEventArgs e)
		{
			ChannelMessage(Color.BlueViolet, StatusWindowName, Translator.Default["ping to {0} took {1} ms", e.Identity.Nickname, e.Delay], true);
		}

		private void Chatter_OnMOTDText(object o, SimpleMessageEventArgs e)
		{
			ChannelMessage(Color.DarkRed, StatusWindowName, Translator.Default["motd: {0}", e.Message], true);
		}

		private void Chatter_OnNameChange(object o, NameChangeEventArgs e)
		{
			IrcString sender = e.Identity.Nickname;
			IrcString newname = e.NewName;

			bool found = false;
			string message = Translator.Default["name change {0} to {1}", sender, newname];
			// Our own rename updates trueNickname, so later comparisons and the Nickname property
			// follow the new name.
			if (sender == trueNickname)
			{
				trueNickname = (string)newname;
			}
			foreach (ChannelWindow channel in channels)
			{
				// The notice is written into every window where the form reports it renamed the
				// user; if none did, it goes to the status window instead.
				if (channel.Form.NameChange((string)sender, (string)newname))
				{
					found = true;
					ChannelMessage(Color.DarkGreen, channel.Channel, message, true);
				}
			}
			if (!found)
			{
				ChannelMessage(Color.DarkGreen, StatusWindowName, message, true);
			}
		}

		private void Chatter_OnError(object o, IrcErrorEventArgs e)
		{
			switch (e.Error)
			{
				case IrcReplyCode.ERR_NICKNAMEINUSE:
				case IrcReplyCode.ERR_NICKCOLLISION:
					// Picks the configured nickname plus a random number from 10000 to 99999
					// (upper bound exclusive), so "bob" might become "bob48213". The base is the
					// settings nickname, not the current one, and the error is still logged below.
					ircClient.ChangeName(Logic.Settings.Instance.UserInfo.Nickname + new Random().Next(10000, 99999));
					break;
			}
			ChannelMessage(Color.DarkKhaki, StatusWindowName, "Error: " + e.Error, true);
		}

		private void Chatter_OnChannelListBegin(object o, EventArgs e)
		{
			ChannelMessage(Color.DarkKhaki, StatusWindowName, "Channel listing started", true);
			// A new listing replaces any earlier list window, so entries never mix between
			// listings.
			if (chanList != null)
			{
				chanList.Close();
			}
			chanList = new ChannelList(this);
			chanList.MdiParent = this;
			chanList.Show();
		}

		private void Chatter_OnChannelListEnd(object o, EventArgs e)
		{
			chanList.Done();
			ChannelMessage(Color.DarkKhaki, StatusWindowName, "Channel listing complete", true);
		}

		private void Chatter_OnChannelListEntry(object o, ChannelListEntryEventArgs e)
		{
			// Entries are dropped if the user has closed or hidden the list window during the
			// listing.
			if (chanList != null && chanList.Visible)
			{
				chanList.AddChannel((string)e.Channel, e.UserCount, (string)e.Topic);
			}
		}
		#endregion

		#region Language filters
		private void mnuCommandsFiltersEliz_Click(object sender, EventArgs e)
		{
			// The chained assignment flips the setting and sets the check mark to the new value in
			// one step; the other two toggles work the same way.
			mnuCommandsFiltersEliz.Checked = Logic.Settings.Instance.Language.Filters.Elizabethan = !Logic.Settings.Instance.Language.Filters.Elizabethan;
		}

		private void mnuCommandsFiltersPropEng_Click(object sender, EventArgs e)
		{
			mnuCommandsFiltersPropEng.Checked = Logic.Settings.Instance.Language.Filters.ProperEnglish = !Logic.Settings.Instance.Language.Filters.ProperEnglish;			
		}

		private void mnuCommandsFiltersShort_Click(object sender, EventArgs e)
		{
			mnuCommandsFiltersShort.Checked = Logic.Settings.Instance.Language.Filters.Shorthand = !Logic.Settings.Instance.Language.Filters.Shorthand;
		}

		internal string ComputeFilteredMessage(string Message)
		{
			// Filters run in a fixed order, Elizabethan, then Proper English, then Shorthand, each
			// working on the previous output; with all off, only the trimmed text is returned.
			Message = Message.Trim();
			if (Logic.Settings.Instance.Language.Filters.Elizabethan)
			{
				Message = Filters.ComputeElizabethan(Message);
			}
			if (Logic.Settings.Instance.Language.Filters.ProperEnglish)
			{
				Message = Filters.ComputeProperEnglish(Message);
			}
			if (Logic.Settings.Instance.Language.Filters.Shorthand)
			{
				return Filters.ComputeShorthand(Message);
			}
			return Message;
		}
		#endregion

		#region Menu item handlers
		private void menuCommandsList_Click(object sender, EventArgs e)
		{
			ircClient.ListChannels();
		}

		private void mnuHelpAbout_Click(object sender, EventArgs e)
		{
			new About().ShowDialog();
		}

		private void mnuCommandsLeave_Click(object sender, EventArgs e)
		{
			Form form = ActiveMdiChild;
			if (form != null)
			{
				Channel channel = form as Channel;
				// Only a non-status Channel window is closed; the status window and other child
				// forms are left open.
				if (channel != null && !channel.IsStatusWindow())
				{
					channel.Close();
				}
			}
		}

		private void mnuCommandsNickname_Click(object sender, EventArgs e)
		{
			string newname;
			// The new name must pass IrcValidation.IsNickname. trueNickname is not changed here;
			// it updates only when the server confirms the change in Chatter_OnNameChange.
			if (InputDialog.QueryDialog("Change to what nickname?", "Change nickname", s => IrcValidation.IsNickname(s), out newname) == DialogResult.OK)
			{
				ircClient.ChangeName(newname);
			}
		}

		private void mnuWindowCascade_Click(object sender, EventArgs e)
		{
			LayoutMdi(MdiLayout.Cascade);
		}

		private void mnuWindowTileH_Click(object sender, EventArgs e)
		{
			LayoutMdi(MdiLayout.TileHorizontal);
		}

		private void mnuWindowTileV_Click(object sender, EventArgs e)
		{
			LayoutMdi(MdiLayout.TileVertical);
		}

		private void mnuWindowArrange_Click(object sender, EventArgs e)
		{
			LayoutMdi(MdiLayout.ArrangeIcons);
		}
		#endregion

		/// <summary>
		/// Static, so it is initialised before the StatusWindowName instance field that uses it.
		/// </summary>
		private static Translator _ = Translator.Default;
	}
}
