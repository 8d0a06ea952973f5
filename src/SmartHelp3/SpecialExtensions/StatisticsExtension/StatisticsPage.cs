/*
 * Shows, in a tree on an options page, the statistics nodes that extensions return when asked. The
 * tree is rebuilt from scratch each time refresh_Click runs.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;

namespace SmartHelp3.SpecialExtensions.StatisticsExtension {
	[SpecialOptionPage]
	[OptionsIcon ("Statistics.bmp")]
	class StatisticsPage: Options {
		// --------------------



		public StatisticsPage (SmartHelpExtension ext): base (ext) {
			InitializeComponent();
		}

		System.ComponentModel.Container components = null;
		protected override void Dispose (bool disposing) {
			if (disposing && components != null)
				components.Dispose ();
			base.Dispose (disposing);
		}





		private TreeView stats;
		private Button refresh;
		private void InitializeComponent() {
			this.stats = new TreeView();
			this.refresh = new Button();
			this.SuspendLayout();
			// 
			// stats
			// 
			this.stats.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Bottom) 
				| AnchorStyles.Left) 
				| AnchorStyles.Right));
			this.stats.FullRowSelect = true;
			this.stats.HotTracking = true;
			this.stats.ImageIndex = -1;
			this.stats.Location = new System.Drawing.Point(4, 4);
			this.stats.Name = "stats";
			this.stats.SelectedImageIndex = -1;
			this.stats.Size = new System.Drawing.Size(224, 120);
			this.stats.TabIndex = 0;
			// 
			// refresh
			// 
			this.refresh.Anchor = ((AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right));
			this.refresh.FlatStyle = FlatStyle.System;
			this.refresh.Location = new System.Drawing.Point(144, 128);
			this.refresh.Name = "refresh";
			this.refresh.TabIndex = 1;
			this.refresh.Text = "&Refresh";
			this.refresh.Click += new EventHandler (this.refresh_Click);
			// 
			// StatisticsPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.refresh,
																		  this.stats});
			this.Name = "StatisticsPage";
			this.Size = new System.Drawing.Size(232, 156);
			this.ResumeLayout(false);

		}
		/// <summary>
		/// Every extension gets the statistics message with this.ext as parameter. A single
		/// TreeNode reply is wrapped into an array, TreeNode[] replies are collected, and null or
		/// other replies are skipped. The roots are sorted by text before being added.
		/// </summary>
		internal void refresh_Click (object sender, EventArgs e) {
			stats.Nodes.Clear();

			ArrayList nodes_list = new ArrayList();
			foreach (SmartHelpExtension ext in Globals.all_extensions) {
				object ret = ext.PostUserNotify (Statistics.MSG_GET_STATISTICS, this.ext);
				if (ret != null) {
					if (ret is TreeNode)
						ret = new TreeNode[] {(TreeNode)ret};
					if (ret is TreeNode[])
						nodes_list.AddRange ((TreeNode[])ret);
				}
			}

			nodes_list.Sort (new TreeNodeComparer());
			foreach (TreeNode node in nodes_list)
				stats.Nodes.Add (node);
		}
	}
}
