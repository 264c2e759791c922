/*
 * Shows a channel list in a sortable details view. Callers feed rows through AddChannel, which
 * buffers them and flushes batches into the view through Done. Callers should call Done once the
 * list ends so that a partial batch is shown. ClearChannels empties both the view and the buffer,
 * a column click re-sorts, and a double-click asks the main window to join the chosen channel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Chatter {
	public class FontList {
		public Font Channels, ChatText, UserList;
	}

	public class ChannelList : Form {
		private Container components = null;
		private ListView lstChannels;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private ColumnHeader columnHeader3;
		ChatterMDI main;
		private class ChannelInfo {
			public string Name;
			public int Users;
			public string Description;
		}
		List<ChannelInfo> cache;

		static SecondLanguage.Translator _ = SecondLanguage.Translator.Default;

		public ChannelList( ChatterMDI main) {
			InitializeComponent();
			this.main=main;
			cache = new List<ChannelInfo>();
			lstChannels.DoubleClick += new EventHandler( lstChannels_DoubleClick);
			UpdateSorting(1);
		}
		protected override void Dispose( bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			lstChannels = new ListView();
			columnHeader1 = new ColumnHeader();
			columnHeader2 = new ColumnHeader();
			columnHeader3 = new ColumnHeader();
			SuspendLayout();
			// 
			// lstChannels
			// 
			lstChannels.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					 this.columnHeader1,
																					 this.columnHeader2,
																					 this.columnHeader3});
			lstChannels.Dock = DockStyle.Fill;
			lstChannels.FullRowSelect = true;
			lstChannels.Location = new System.Drawing.Point(0, 0);
			lstChannels.MultiSelect = false;
			lstChannels.Name = "lstChannels";
			lstChannels.Size = new System.Drawing.Size(573, 370);
			lstChannels.TabIndex = 0;
			lstChannels.UseCompatibleStateImageBehavior = false;
			lstChannels.View = View.Details;
			lstChannels.ColumnClick += new ColumnClickEventHandler(lstChannels_ColumnClick);
			// 
			// columnHeader1
			// 
			columnHeader1.Text = "Name";
			columnHeader1.Width = 100;
			// 
			// columnHeader2
			// 
			columnHeader2.Text = "Users";
			columnHeader2.TextAlign = HorizontalAlignment.Right;
			// 
			// columnHeader3
			// 
			columnHeader3.Text = "Description";
			columnHeader3.Width = 400;
			// 
			// ChannelList
			// 
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			ClientSize = new System.Drawing.Size(573, 370);
			this.Controls.Add(this.lstChannels);
			Name = "ChannelList";
			Load += new System.EventHandler(this.ChannelList_Load);
			ResumeLayout(false);
		}
		#endregion

		private void lstChannels_DoubleClick( object sender, EventArgs e) {
			ListView.SelectedListViewItemCollection sel = lstChannels.SelectedItems;
			if (sel.Count>=1) {
				// Tag holds the ChannelInfo set in Done, so the join uses the stored name rather
				// than the cell text.
				ChannelInfo info = sel[0].Tag as ChannelInfo;
				if (info != null) {
					main.JoinChannel( info.Name);
				}
			}
		}

		private void ChannelList_Load( object sender, System.EventArgs e) {
			lstChannels.Font = main.Fonts.Channels;
			UpdateTitle();
		}

		public void ClearChannels() {
			lstChannels.Items.Clear();
			cache.Clear();
		}

		public void Done() {
			if (cache.Count > 0) {
				lstChannels.Items.AddRange(cache.Select(x => {
					var item = new ListViewItem(new string[] { x.Name, x.Users.ToString(), x.Description });
					item.Tag = x;
					return item;
				}).ToArray());
				cache.Clear();
				UpdateTitle();
			}
		}

		void UpdateTitle() {
			// Counts only rows already in the view, not rows still waiting in the buffer.
			Text = _["Channel List - {0} channels", lstChannels.Items.Count];
		}

		public void AddChannel( string Name, int Users, string Description) {
			// Entries named "*" are dropped and never shown.
			if (Name != "*") {
				ChannelInfo info = new ChannelInfo();
				info.Name = Name;
				info.Users = Users;
				info.Description = Description;
				cache.Add( info);
				// Batch size grows with the list: at least 32, or an eighth of the rows shown, so
				// 800 shown rows flush once 100 are buffered.
				int maxDelay = Math.Max( 32, lstChannels.Items.Count / 8);
				if (cache.Count >= maxDelay) {
					Done();
				}
			}
		}

		#region Sorting

		sealed class SortComparer : System.Collections.IComparer {
			public int Column { get; set; }
			public bool Reversed { get; set; }

			public int Compare( object o1, object o2) {
				int cmp;
				var item1 = (ListViewItem)o1;
				var item2 = (ListViewItem)o2;
				string s1 = item1.SubItems[Column].Text;
				string s2 = item2.SubItems[Column].Text;
				if (Column == 1) {
					// User counts compare as numbers and are negated, so the unreversed order puts
					// the largest count first.
					cmp = -int.Parse( s1).CompareTo( int.Parse( s2));
				} else {
					cmp = string.Compare( s1, s2);
				}
				if (Reversed) {
					cmp = -cmp;
				}
				return cmp;
			}
		}

		int sortColumn;
		bool sortReversed;

		void UpdateSorting( int column) {
			// Clicking the same column again flips the direction, and a new column starts
			// unreversed. The constructor's call with column 1, against the default of 0, sorts by
			// users with the largest first.
			sortReversed = column == sortColumn && !sortReversed;
			sortColumn = column;
			lstChannels.ListViewItemSorter = new SortComparer { Column = column, Reversed = sortReversed };
		}

		private void lstChannels_ColumnClick( object sender, ColumnClickEventArgs e) {
			UpdateSorting( e.Column);
		}

		#endregion
	}
}
