/*
 * Provides one MDI child window per conversation: a channel (name starting with '#'), a private
 * chat, or a status window (name prefixed "**:"). Typed lines go through ProcessMessage, which
 * either runs a slash command or sends the text through main.Connection, echoes it locally via
 * ChatEntry and reports it to plugins. The owning ChatterMDI pushes incoming text and user-list
 * changes in through the public ChatEntry, UserAdd, UserRemove and NameChange methods. Closing the
 * window calls main.LeaveChannel with the name the window was created with.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Chatter
{
	public class Channel : System.Windows.Forms.Form
	{
		private System.Windows.Forms.RichTextBox chatText;
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// The full window name as passed in; status windows keep their "**:" prefix here, and
		/// UpdateTitle strips it only for display.
		/// </summary>
		private string channel;
		private System.Windows.Forms.ListBox userList;
		private System.Windows.Forms.TextBox textEntry;
		private System.Windows.Forms.ContextMenu mnuUser;
		private System.Windows.Forms.MenuItem mnuUserPrivateChat;
		private System.Windows.Forms.MenuItem mnuUserPing;
		private System.Windows.Forms.ContextMenu mnuChat;
		private System.Windows.Forms.MenuItem mnuChatClear;
		private ChatterMDI main;

		public Channel(ChatterMDI main, string channel)
		{
			InitializeComponent();

			this.main = main;
			this.channel = channel;

			Closed += new EventHandler(Channel_Closed);
			textEntry.KeyPress += new KeyPressEventHandler(textEntry_KeyPress);
			chatText.SelectionHangingIndent = 8;

			// Apply fonts
			chatText.Font = main.Fonts.ChatText;
			textEntry.Font = main.Fonts.ChatText;
			userList.Font = main.Fonts.UserList;

			this.UpdateTitle();
		}

		#region Channel Methods
		private string FilterPrePostNames(string Name)
		{
			if ((Name[0] == '+') || (Name[0] == '@'))
				return Name.Substring(1);
			else
				return Name;
		}

		/// <summary>
		/// Returns just the sign that FilterPrePostNames would remove: "+bob" gives "+", and "bob"
		/// gives an empty string.
		/// </summary>
		private string FilterOnlyPreName(string Name)
		{
			if ((Name[0] == '+') || (Name[0] == '@'))
				return Name[0].ToString();
			else
				return "";
		}
		
		/// <summary>
		/// Only status windows refuse plain text; channel and private-chat windows accept it.
		/// </summary>
		private bool AllowResponse()
		{
			return !IsStatusWindow();
		}
		public bool IsStatusWindow()
		{
			return channel.StartsWith("**:");
		}
		public bool IsChannelWindow()
		{
			return channel.StartsWith("#");
		}

		/// <summary>
		/// A status window shows its name without the three-character prefix, so "**:Status"
		/// becomes "Status". Only '#' windows show the user list.
		/// </summary>
		public void UpdateTitle()
		{
			if (!this.AllowResponse())
			{
				Text = channel.Substring(3);
				userList.Visible = false;
			}
			else if (this.IsChannelWindow())
			{
				Text = channel;
				userList.Visible = true;
			}
			else
			{
				Text = channel;
				userList.Visible = false;
			}
		}
		#endregion

		#region Form Designer
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			chatText = new System.Windows.Forms.RichTextBox();
			mnuChat = new System.Windows.Forms.ContextMenu();
			mnuChatClear = new System.Windows.Forms.MenuItem();
			userList = new System.Windows.Forms.ListBox();
			mnuUser = new System.Windows.Forms.ContextMenu();
			mnuUserPing = new System.Windows.Forms.MenuItem();
			mnuUserPrivateChat = new System.Windows.Forms.MenuItem();
			textEntry = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// chatText
			// 
			chatText.ContextMenu = mnuChat;
			chatText.Dock = System.Windows.Forms.DockStyle.Fill;
			chatText.HideSelection = false;
			chatText.Location = new System.Drawing.Point(0, 0);
			chatText.Name = "chatText";
			chatText.ReadOnly = true;
			chatText.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			chatText.Size = new System.Drawing.Size(336, 226);
			chatText.TabIndex = 1;
			chatText.Text = "";
			chatText.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.chatText_LinkClicked);
			// 
			// mnuChat
			// 
			mnuChat.MenuItems.AddRange(
				new System.Windows.Forms.MenuItem[] {
																mnuChatClear});
			// 
			// mnuChatClear
			// 
			mnuChatClear.Index = 0;
			mnuChatClear.Text = "&Clear";
			mnuChatClear.Click += new System.EventHandler(this.mnuChatClear_Click);
			// 
			// userList
			// 
			userList.ContextMenu = mnuUser;
			userList.Dock = System.Windows.Forms.DockStyle.Right;
			userList.Location = new System.Drawing.Point(336, 0);
			userList.Name = "userList";
			userList.Size = new System.Drawing.Size(104, 226);
			userList.Sorted = true;
			userList.TabIndex = 2;
			userList.MouseDown += new System.Windows.Forms.MouseEventHandler(this.userList_MouseDown);
			// 
			// mnuUser
			// 
			mnuUser.MenuItems.AddRange(
				new System.Windows.Forms.MenuItem[] {
																mnuUserPing,
																mnuUserPrivateChat});
			// 
			// mnuUserPing
			// 
			mnuUserPing.Index = 0;
			mnuUserPing.Text = "&Ping";
			mnuUserPing.Click += new System.EventHandler(this.mnuUserPing_Click);
			// 
			// mnuUserPrivateChat
			// 
			mnuUserPrivateChat.Index = 1;
			mnuUserPrivateChat.Text = "Private &chat";
			mnuUserPrivateChat.Click += new System.EventHandler(this.mnuUserPrivateChat_Click);
			// 
			// textEntry
			// 
			textEntry.Dock = System.Windows.Forms.DockStyle.Bottom;
			textEntry.Location = new System.Drawing.Point(0, 226);
			textEntry.Name = "textEntry";
			textEntry.Size = new System.Drawing.Size(440, 20);
			textEntry.TabIndex = 0;
			// 
			// Channel
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(440, 246);
			this.Controls.Add(chatText);
			this.Controls.Add(userList);
			this.Controls.Add(textEntry);
			this.Name = "Channel";
			this.Text = "Channel";
			this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#endregion

		private void Channel_Closed(object o, EventArgs e)
		{
			// main.LeaveChannel receives the name as stored, including any status prefix.
			main.LeaveChannel(channel);
		}

		#region Chat Methods
		/// <summary>
		/// The text is filtered by main.ComputeFilteredMessage, echoed in navy, and returned so the
		/// caller sends exactly what was shown. With an empty header and no target, the echo "
		/// -&gt; text" is trimmed to "-&gt; text".
		/// </summary>
		private string ShowAndFilterMessage(string Header, string Target, string Message)
		{
			Message = main.ComputeFilteredMessage(Message);

			if (Target != null)
				ChatEntry(Color.Navy, (Header + " [" + Target.Trim() + "] -> " + Message).Trim());
			else
				ChatEntry(Color.Navy, (Header + " -> "  + Message).Trim());

			return Message;
		}

		/// <summary>
		/// The line is split at the first space only, so "/msg bob hi there" gives "/msg" and "bob
		/// hi there", and the command word is matched case-insensitively. A known command missing
		/// its arguments breaks out of the switch and reaches the same "Unrecognized command
		/// syntax" line as an unknown command.
		/// </summary>
		private void ProcessMessage(string Message)
		{
			if (Message.StartsWith("/"))	// Command received
			{
				string[] Payload = Message.Trim().Split(new char[] { ' ' }, 2);
				switch (Payload[0].ToLower())
				{
					case "/join":
					case "/j":
						if (Payload.Length >= 2)
						{
							main.JoinChannel(Payload[1].Trim());
							return;
						}
						break;

					case "/action":
					case "/a":
						if (Payload.Length >= 2)
						{
							main.Connection.ChatAction(channel, ShowAndFilterMessage("Action", null, Payload[1]));
							return;
						}
						break;

					case "/list":
						main.Connection.ListChannels();
						return;

					case "/msg":
					case "/notice":
					case "/m":
					case "/n":
						if (Payload.Length >= 2)
						{
							string[] Target = Payload[1].Split(new char[] { ' ' }, 2);
							if (Target.Length >= 2)
							{
								// The second character of the command word picks the kind: 'n' for
								// /notice and /n, otherwise /msg and /m.
								if (Char.ToLower(Payload[0][1]) == 'n')
								{
									main.Connection.Notice(Target[0].Trim(), ShowAndFilterMessage("Notice", Target[0], Target[1]));
									// Plugins get the trimmed, unfiltered text, not the filtered
									// text that was sent.
									main.InvokePluginMessage(main.Nickname, Target[0].Trim(),
										Target[1].Trim(), Plugins.MessageType.Notice,
										Plugins.MessageFlags.Echoed);
								}
								else
								{
									main.Connection.Message(Target[0].Trim(), ShowAndFilterMessage("Message", Target[0], Target[1]));
									main.InvokePluginMessage(main.Nickname, Target[0].Trim(),
										Target[1].Trim(), Plugins.MessageType.Message,
										Plugins.MessageFlags.Echoed);
								}
								return;
							}
						}
						break;
				}

				ChatEntry(Color.DarkKhaki, "Unrecognized command syntax");
			}
			else if (this.AllowResponse())
			{
				// This branch runs only outside status windows; plain text typed in a status
				// window is discarded. As with /msg, the server gets the filtered text and plugins
				// get the original.
				main.Connection.Message(channel, ShowAndFilterMessage("", null, Message));
				main.InvokePluginMessage(main.Nickname, channel,
					Message, Plugins.MessageType.Message,
					Plugins.MessageFlags.Echoed);
			}
		}

		/// <summary>
		/// Setting Handled after Enter keeps the Enter character out of the text box.
		/// </summary>
		private void textEntry_KeyPress(object o, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Whitespace-only input is cleared without being sent.
			if ((e.KeyChar == (char)Keys.Enter) && (textEntry.Text.Length > 0))
			{
				string Message = textEntry.Text.Trim();

				if (Message.Length > 0)
					ProcessMessage(Message);

				textEntry.Clear();
				e.Handled = true;
			}
		}
		#endregion

		#region User List Methods
		/// <summary>
		/// Names are stored exactly as received, including any '@' or '+' sign; the list is Sorted,
		/// so the control sets their order.
		/// </summary>
		public void UserAdd(string[] Name)
		{
			userList.Items.AddRange(Name);
		}

		public void UserRemove(string Name)
		{
			// The list holds names with their mode prefix, as the server sent them.
			userList.Items.Remove(Name);
			// Trying all three forms removes the user whatever their mode; removing an item that
			// is absent does nothing.
			userList.Items.Remove("@" + Name);
			userList.Items.Remove("+" + Name);
		}

		// Add a new chat entry
		public void ChatEntry(Color messageColor, string messageText)
		{
			// Change color and append text to the chat window
			chatText.SelectionStart = chatText.TextLength;
			// Moving the caret to the end first makes the colour and the inserted text apply only
			// to the new entry.
			chatText.SelectionColor = messageColor;
			// Removing CR, LF and NUL keeps each entry on a single line, so incoming text cannot
			// add extra lines of its own.
			chatText.SelectedText = messageText.
				Replace("\r", "").
				Replace("\n", "").
				Replace("\0", "")
				+ "\r\n";
			chatText.ScrollToCaret();
		}
		#endregion

		#region User Menu Methods
		private void mnuUserPrivateChat_Click(object sender, System.EventArgs e)
		{
			// Get the actual user name
			string Name = (string)userList.SelectedItem;

			// SelectedItem is null when no user is selected, and then the menu does nothing. The
			// mode sign is removed so the private chat opens under the bare nick.
			if (Name != null)
				main.FormChatWindow(FilterPrePostNames(Name));
		}

		// Ping a user
		private void mnuUserPing_Click(object sender, System.EventArgs e)
		{
			// Get the actual user name
			string Name = (string)userList.SelectedItem;

			if (Name != null)
				main.Connection.Ping(FilterPrePostNames(Name));
		}

		#endregion

		#region Name Crud
		// User name changes

		// Searches for a name from the user list and replaces it with a new one
		public bool NameChangeRawBoth(string OldName, string NewName)
		{
			// Try to find the name in the name list
			for (int i = 0; i < userList.Items.Count; i++)
			{
				// The match is exact, including any mode sign, and only the first match is
				// replaced.
				if ((string)userList.Items[i] == OldName)
				{
					userList.Items[i] = NewName;
					return true;
				}
			}

			return false;
		}

		// Searches for a name from the user list and replaces it with a new one, ignoring opping characters
		public bool NameChangeRawNew(string OldName, string NewName)
		{
			// Try to find the name in the name list
			for (int i = 0; i < userList.Items.Count; i++)
			{
				// This matches without the mode sign but stores NewName unchanged, so renaming
				// "@bob" to "robert" drops the '@' unless NewName includes it.
				if (FilterPrePostNames((string)userList.Items[i]) == OldName)
				{
					userList.Items[i] = NewName;
					return true;
				}
			}

			return false;
		}

		// Searches for a name from the user list and replaces it with a new one, keeping opping characters
		public bool NameChange(string OldName, string NewName)
		{
			// Try to find the name in the name list
			for (int i = 0; i < userList.Items.Count; i++)
			{
				if (FilterPrePostNames((string)userList.Items[i]) == OldName)
				{
					// The old sign is kept, so "@bob" renamed to "robert" becomes "@robert".
					userList.Items[i] = FilterOnlyPreName((string)userList.Items[i]) + NewName;
					return true;
				}
			}

			return false;
		}
		#endregion

		private void mnuChatClear_Click(object sender, System.EventArgs e)
		{
			chatText.Clear();
		}

		private void chatText_LinkClicked(object sender, LinkClickedEventArgs e)
		{
			try
			{
				Uri link;
				// Only absolute http, https, ftp and mailto links reach the shell. Anything else
				// is thrown here and lands in the same catch as a Process.Start failure.
				if (!Uri.TryCreate(e.LinkText, UriKind.Absolute, out link) || !IsBrowsableLink(link))
					throw new ArgumentException("Unsupported link", "e");

				// The parsed, normalised AbsoluteUri is started, not the raw clicked text.
				System.Diagnostics.Process.Start(link.AbsoluteUri);
			}
			catch (Exception)
			{
				System.Windows.Forms.MessageBox.Show(this,
					"Something went wrong while trying to follow that link.",
					"Oops", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}

		private static bool IsBrowsableLink(Uri link)
		{
			string scheme = link.Scheme;
			return scheme == Uri.UriSchemeHttp
				|| scheme == Uri.UriSchemeHttps
				|| scheme == Uri.UriSchemeFtp
				|| scheme == Uri.UriSchemeMailto;
		}

		private void userList_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// select the item under the cursor
			int iIndex = userList.IndexFromPoint(e.X, e.Y);
			// With no item under the pointer, the previous selection is kept, and the context menu
			// acts on whichever user is selected.
			if (iIndex != ListBox.NoMatches)	
				userList.SelectedIndex = iIndex;	
		}
	}
}
