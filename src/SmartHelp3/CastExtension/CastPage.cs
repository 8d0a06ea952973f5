/*
 * Options page that edits the ordered list of user cast names and the always_available flag.
 * SuckConfig copies the extension's user_casts into a ListView, and PlantConfig writes the trimmed
 * item texts back in list order. The add, remove, up and down buttons and in-place label edits
 * change the list and call Modified() to mark the page changed. casts_SelectedIndexChanged enables
 * the up, down and remove buttons only when exactly one item is selected and the move is possible.
 */
using System;
using System.Windows.Forms;

namespace SmartHelp3.CastExtension
{
	[OptionsIcon("...Cast.bmp")]
	internal class CastPage : Options
	{
		private System.Windows.Forms.Label label1;
		[MapTo("always_available")]
		private System.Windows.Forms.CheckBox always_available;
		private System.Windows.Forms.ListView casts;
		private System.Windows.Forms.Button add;
		private System.Windows.Forms.Button remove;
		private System.Windows.Forms.Button up;
		private System.Windows.Forms.Button down;
		private System.Windows.Forms.ImageList imagelist;
		private System.Windows.Forms.ColumnHeader column;
		private System.ComponentModel.IContainer components;

		#region Initialization
		public CastPage(SmartHelpExtension parent) : base(parent)
		{
			InitializeComponent();
			ImageListBugWorkaround.Fix
			(
				this.imagelist, this.components,
				new AssociatedImage(up,   "...Cast_Up.bmp"),
				new AssociatedImage(down, "...Cast_Down.bmp")
			);
			// Called here with no selection so that up, down and remove start disabled.
			this.casts_SelectedIndexChanged(null, null);
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Component Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.always_available = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.casts = new System.Windows.Forms.ListView();
			this.column = new System.Windows.Forms.ColumnHeader();
			this.add = new System.Windows.Forms.Button();
			this.remove = new System.Windows.Forms.Button();
			this.up = new System.Windows.Forms.Button();
			this.imagelist = new System.Windows.Forms.ImageList(this.components);
			this.down = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// always_available
			// 
			this.always_available.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.always_available.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.always_available.Location = new System.Drawing.Point(8, 204);
			this.always_available.Name = "always_available";
			this.always_available.Size = new System.Drawing.Size(224, 32);
			this.always_available.TabIndex = 6;
			this.always_available.Text = "The Cast dialog is available regardless of the used language";
			this.always_available.CheckedChanged += new System.EventHandler(this.Modified);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(88, 20);
			this.label1.TabIndex = 0;
			this.label1.Text = "User casts:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// casts
			// 
			this.casts.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.casts.AutoArrange = false;
			this.casts.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					this.column});
			this.casts.FullRowSelect = true;
			this.casts.GridLines = true;
			this.casts.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.casts.HideSelection = false;
			this.casts.LabelEdit = true;
			this.casts.Location = new System.Drawing.Point(16, 28);
			this.casts.MultiSelect = false;
			this.casts.Name = "casts";
			this.casts.Size = new System.Drawing.Size(192, 144);
			this.casts.TabIndex = 1;
			this.casts.View = System.Windows.Forms.View.Details;
			this.casts.Resize += new System.EventHandler(this.casts_Resize);
			this.casts.DoubleClick += new System.EventHandler(this.casts_DoubleClick);
			this.casts.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.casts_AfterLabelEdit);
			this.casts.SelectedIndexChanged += new System.EventHandler(this.casts_SelectedIndexChanged);
			// 
			// column
			// 
			this.column.Width = 6;
			// 
			// add
			// 
			this.add.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.add.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.add.Location = new System.Drawing.Point(72, 176);
			this.add.Name = "add";
			this.add.Size = new System.Drawing.Size(56, 24);
			this.add.TabIndex = 4;
			this.add.Text = "&Add";
			this.add.Click += new System.EventHandler(this.add_Click);
			// 
			// remove
			// 
			this.remove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.remove.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.remove.Location = new System.Drawing.Point(132, 176);
			this.remove.Name = "remove";
			this.remove.Size = new System.Drawing.Size(72, 24);
			this.remove.TabIndex = 5;
			this.remove.Text = "&Remove";
			this.remove.Click += new System.EventHandler(this.remove_Click);
			// 
			// up
			// 
			this.up.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.up.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.up.Location = new System.Drawing.Point(212, 116);
			this.up.Name = "up";
			this.up.Size = new System.Drawing.Size(20, 24);
			this.up.TabIndex = 2;
			this.up.Click += new System.EventHandler(this.up_Click);
			// 
			// imagelist
			// 
			this.imagelist.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.imagelist.ImageSize = new System.Drawing.Size(8, 10);
			this.imagelist.TransparentColor = System.Drawing.Color.Lime;
			// 
			// down
			// 
			this.down.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.down.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.down.Location = new System.Drawing.Point(212, 148);
			this.down.Name = "down";
			this.down.Size = new System.Drawing.Size(20, 24);
			this.down.TabIndex = 3;
			this.down.Click += new System.EventHandler(this.down_Click);
			// 
			// CastPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.casts,
																		  this.add,
																		  this.label1,
																		  this.always_available,
																		  this.remove,
																		  this.up,
																		  this.down});
			this.Name = "CastPage";
			this.Size = new System.Drawing.Size(240, 240);
			this.ResumeLayout(false);
		}
		#endregion

		#region Event handlers
		/// <summary>
		/// up is enabled only when the selected index is above 0. For example, an item at index 2
		/// is removed and then reinserted at 1.
		/// </summary>
		private void up_Click(object sender, EventArgs e)
		{
			if(up.Enabled)
			{
				try
				{
					Int32 index = casts.SelectedIndices[0];
					ListViewItem item = casts.Items[index];
					casts.Items.RemoveAt(index);
					casts.Items.Insert(index-1, item);
				}
				finally
				{
					// In a finally block, so the page is marked modified even if the move throws.
					Modified();
				}
			}
		}

		/// <summary>
		/// down is enabled only below the last index, so index+1 stays within the list after the
		/// removal.
		/// </summary>
		private void down_Click(object sender, EventArgs e)
		{
			if(down.Enabled)
			{
				try
				{
					Int32 index = casts.SelectedIndices[0];
					ListViewItem item = casts.Items[index];
					casts.Items.RemoveAt(index);
					casts.Items.Insert(index+1, item);
				}
				finally
				{
					Modified();
				}
			}
		}

		private void add_Click(object sender, EventArgs e)
		{
			casts.Items.Add("<new>");
			// The new "<new>" item opens straight into label editing so it can be renamed at once.
			casts.Items[casts.Items.Count-1].BeginEdit();
			Modified();
		}

		private void remove_Click(object sender, EventArgs e)
		{
			if(remove.Enabled)
			{
				casts.Items.RemoveAt(casts.SelectedIndices[0]);
				Modified();
			}
		}

		private void casts_SelectedIndexChanged(object sender, EventArgs e)
		{
			if(casts.SelectedIndices.Count == 1)
			{
				up.Enabled = casts.SelectedIndices[0] > 0;
				down.Enabled = casts.SelectedIndices[0] < casts.Items.Count-1;
				remove.Enabled = true;
			}
			else
			{
				up.Enabled = false;
				down.Enabled = false;
				remove.Enabled = false;
			}
		}

		private void casts_AfterLabelEdit(object sender, LabelEditEventArgs e)
		{
			// A blank name is refused; a null label means the text was left unchanged.
			e.CancelEdit = e.Label != null && e.Label.Trim().Length == 0;
			Modified();
		}

		private void casts_DoubleClick(object sender, EventArgs e)
		{
			if(casts.SelectedIndices.Count == 1)
				casts.SelectedItems[0].BeginEdit();
		}

		/// <summary>
		/// A width of -2 makes the ListView size its single column to the remaining width, so it
		/// spans the control after each resize.
		/// </summary>
		private void casts_Resize(object sender, EventArgs e)
		{
			column.Width = -2;
		}
		#endregion

		#region Sucking and Planting
		protected internal override void SuckConfig()
		{
			casts.BeginUpdate();
			foreach(string user_cast in ((Cast) ext).user_casts)
				casts.Items.Add(user_cast);
			// Brings the button states in line with the list just loaded.
			casts_SelectedIndexChanged(null, null);			// ListView bugdoc^Hn quirk
			casts.EndUpdate();
		}

		protected internal override void PlantConfig()
		{
			System.Collections.ArrayList set = new System.Collections.ArrayList();
			// Texts are trimmed and kept in display order, which is the order the dialog's combo
			// lists them.
			foreach(ListViewItem item in casts.Items)
				set.Add(item.Text.Trim());
			((Cast) ext).user_casts = (set.ToArray(typeof(string)) as string[]);
		}
		#endregion
	}
}
