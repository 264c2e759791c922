/*
 * A login form that lists the configured servers in sorted order, preselects the saved default,
 * and fills in the saved nickname and real name. Connect checks the nickname, writes the entries
 * back into Settings, picks a port from the server's range and asks the main window to connect. It
 * then sends the login on main.Connection and closes; a failure shows a message and leaves the
 * form open.
 */
using System;
using System.Windows.Forms;
using NetIrc2;
using SecondLanguage;
using Chatter.Logic;

namespace Chatter
{
	/// <summary>
	/// MDI child that picks a server and the user's names, connects through the main window and
	/// logs in.
	/// </summary>
	public class Login : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label serverLabel;
		private System.Windows.Forms.ComboBox serverList;
		private System.Windows.Forms.Label nicknameLabel;
		private System.Windows.Forms.TextBox nicknameText;
		private System.Windows.Forms.Label realNameLabel;
		private System.Windows.Forms.TextBox realNameText;
		private System.Windows.Forms.Button connectButton;
		private System.Windows.Forms.Button cancelButton;
		private System.ComponentModel.Container components = null;
		private ChatterMDI main;

		public Login(ChatterMDI main)
		{
			InitializeComponent();
			this.main = main;

			// ServerEntry sorts by its display text; the entry named by Servers.Default is chosen.
			ServerEntry[] servers = (ServerEntry[])Settings.Instance.Servers.Listing.Clone();
			Array.Sort(servers);
			serverList.Items.AddRange(servers);
			// If no entry matches the saved default, nothing is selected, and Connect does nothing
			// until one is picked.
			foreach (ServerEntry server in servers)
			{
				if (server.Description == Settings.Instance.Servers.Default)
				{
					serverList.SelectedItem = server;
				}
			}
			nicknameText.Text = Settings.Instance.UserInfo.Nickname;
			realNameText.Text = Settings.Instance.UserInfo.RealName;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.serverLabel = new System.Windows.Forms.Label();
			this.serverList = new System.Windows.Forms.ComboBox();
			this.nicknameLabel = new System.Windows.Forms.Label();
			this.nicknameText = new System.Windows.Forms.TextBox();
			this.realNameLabel = new System.Windows.Forms.Label();
			this.realNameText = new System.Windows.Forms.TextBox();
			this.connectButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// serverLabel
			// 
			this.serverLabel.Location = new System.Drawing.Point(8, 11);
			this.serverLabel.Name = "serverLabel";
			this.serverLabel.Size = new System.Drawing.Size(72, 16);
			this.serverLabel.Text = "&Server";
			// 
			// serverList
			// 
			this.serverList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.serverList.Location = new System.Drawing.Point(88, 8);
			this.serverList.Name = "serverList";
			this.serverList.Size = new System.Drawing.Size(224, 21);
			this.serverList.TabIndex = 0;
			// 
			// nicknameLabel
			// 
			this.nicknameLabel.Location = new System.Drawing.Point(8, 43);
			this.nicknameLabel.Name = "nicknameLabel";
			this.nicknameLabel.Size = new System.Drawing.Size(72, 16);
			this.nicknameLabel.Text = "&Nickname";
			// 
			// nicknameText
			// 
			this.nicknameText.Location = new System.Drawing.Point(88, 40);
			this.nicknameText.Name = "nicknameText";
			this.nicknameText.Size = new System.Drawing.Size(224, 20);
			this.nicknameText.TabIndex = 1;
			// 
			// realNameLabel
			// 
			this.realNameLabel.Location = new System.Drawing.Point(8, 75);
			this.realNameLabel.Name = "realNameLabel";
			this.realNameLabel.Size = new System.Drawing.Size(72, 16);
			this.realNameLabel.Text = "&Real name";
			// 
			// realNameText
			// 
			this.realNameText.Location = new System.Drawing.Point(88, 72);
			this.realNameText.Name = "realNameText";
			this.realNameText.Size = new System.Drawing.Size(224, 20);
			this.realNameText.TabIndex = 2;
			// 
			// connectButton
			// 
			this.connectButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.connectButton.Location = new System.Drawing.Point(88, 104);
			this.connectButton.Name = "connectButton";
			this.connectButton.Size = new System.Drawing.Size(72, 24);
			this.connectButton.TabIndex = 3;
			this.connectButton.Text = "Connect";
			this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
			// 
			// cancelButton
			// 
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(240, 104);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(72, 24);
			this.cancelButton.TabIndex = 4;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// Login
			// 
			this.AcceptButton = this.connectButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(320, 136);
			this.Controls.Add(this.serverLabel);
			this.Controls.Add(this.serverList);
			this.Controls.Add(this.nicknameLabel);
			this.Controls.Add(this.nicknameText);
			this.Controls.Add(this.realNameLabel);
			this.Controls.Add(this.realNameText);
			this.Controls.Add(this.connectButton);
			this.Controls.Add(this.cancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Login";
			this.Text = "Log in";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		private void connectButton_Click(object sender, EventArgs e)
		{
			string nickname = nicknameText.Text.Trim();
			if (!IrcValidation.IsNickname(nickname))
			{
				MessageBox.Show(this, _["'{0}' is not a valid nickname.", nickname], Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			ServerEntry server = (ServerEntry)serverList.SelectedItem;
			// The list is a drop-down list, so this is null only when nothing is selected; the
			// click is then ignored without a message.
			if (server == null)
			{
				return;
			}

			// ConnectTo reads the nickname from the settings, so they are stored first.
			Settings.Instance.UserInfo.Nickname = nickname;
			Settings.Instance.UserInfo.RealName = realNameText.Text;
			Settings.Instance.Servers.Default = server.Description;

			int port = PickPort(server.PortRange);
			Cursor.Current = Cursors.WaitCursor;
			bool connected = main.ConnectTo(server.Host, port, server.SSL);
			Cursor.Current = Cursors.Default;
			// The settings written above stay changed even when the connection fails.
			if (!connected)
			{
				MessageBox.Show(this, _["Could not connect to {0}:{1}.", server.Host, port], Text, MessageBoxButtons.OK, MessageBoxIcon.Stop);
				return;
			}
			// The nickname is the trimmed one, while the real name is sent as typed.
			main.Connection.LogIn(Settings.Instance.Identd.UserID, realNameText.Text, nickname);
			Close();
		}

		/// <summary>
		/// A single port, or one picked at random in a "low-high" range, both ends included.
		/// </summary>
		private static int PickPort(string portRange)
		{
			// With "6667" both ends are 6667; "6660-6669" gives 6660 and 6669. Next excludes its
			// upper bound, so high + 1 is needed for 6669 to be picked. A non-numeric end makes
			// int.Parse throw, and low must not exceed high, or Next throws.
			string[] ends = portRange.Split('-');
			int low = int.Parse(ends[0].Trim());
			int high = int.Parse(ends[ends.Length - 1].Trim());
			return new Random().Next(low, high + 1);
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		private static Translator _ = Translator.Default;
	}
}
