/*
 * Provides an options page for editing a tree of favourites, shown as a flat owner-drawn ListBox
 * of strings. Each item's nesting depth is stored as a run of leading '$' characters in front of
 * the URL text. SuckConfig loads the tree and flattens it into those prefixed strings. PlantConfig
 * rebuilds the tree from the prefixes before storing it. The edit, move and remove handlers change
 * the prefixes and item order directly, and nearly every change goes through SetLevel or
 * UpdateGUI, so the buttons are re-enabled and the page is marked modified.
 */
namespace SmartHelp3.HelpLayoutRecorderExtension
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;
	using Microsoft.Win32;
	using eldanix;

	/// <summary>
	/// Every list item is a string of '$' repeated level times followed by a URL string, and every
	/// helper below reads and writes that format.
	/// </summary>
	[OptionsIcon("...HelpLayoutRecorder.bmp")]
	internal sealed class HelpLayoutRecorderPage : Options
	{
		private ListBox favorites;
		private Button add;
		private Button remove;
		private Button up;
		private Button down;
		private Button modify;
		private Button add_other;
		private ImageList imagelist;
		private ContextMenu contextMenu1;
		private MenuItem add_favorite;
		private MenuItem add_folder;
		private MenuItem add_separator;
		private Button import;
		private System.ComponentModel.IContainer components;
		private readonly Font font;

		public HelpLayoutRecorderPage(SmartHelpExtension ext) : base(ext)
		{
			this.font = new Font("Courier New", 9);
			InitializeComponent();
			// Runs after InitializeComponent, because it needs the image list, the container and
			// the up and down buttons already created.
			ImageListBugWorkaround.Fix(this.imagelist, this.components,
				new AssociatedImage(this.up, "...HelpLayoutRecorder_Up.bmp"),
				new AssociatedImage(this.down, "...HelpLayoutRecorder_Down.bmp"));
			UpdateGUI();
			try
			{
				// OpenSubKey returns null when the key is absent, so key.GetValue throws and the
				// catch disables the import button; import is enabled only when that key holds a
				// positive Item_Count.
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Utilities\\SmartHelp"))
				{
					int item_count = (int)key.GetValue("Item_Count", 0);
					this.import.Enabled = (item_count>0);
				}
			}
			catch
			{
				this.import.Enabled = false;
			}
		}

		/// <summary>
		/// Releases the designer container and also the Font built in the constructor, which the
		/// container does not own.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
				if (this.font != null)
					this.font.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Replaces the list contents with the stored tree, flattened depth-first.
		/// </summary>
		protected internal override void SuckConfig()
		{
			Favourites favs = new Favourites();
			eldanix.RegistryStore.Restore(favs);
			SetItems(favs.favourites, 0);
		}

		/// <summary>
		/// Recursive pre-order walk that adds each node and then its children one level deeper. For
		/// example, A{B{C}}, D becomes "A", "$B", "$$C", "D".
		/// </summary>
		private void SetItems(Favourite[] favs, int level)
		{
			foreach (Favourite fav in favs)
			{
				int sel = this.favorites.Items.Add(fav.url);
				SetLevel(sel, level);
				if (fav.children.Length > 0)
                    SetItems(fav.children, level + 1);
			}
		}

		protected internal override void PlantConfig()
		{
			// Each item is first copied into a Favourite with its prefix intact, so that
			// Favourite.level can report its depth.
			ArrayList items = new ArrayList();
			int maxlevel = 0;
			for (int i = 0;  i < this.favorites.Items.Count;  i++)
			{
				Favourite fav = new Favourite(this.favorites.Items[i].ToString());
				items.Add(fav);
				maxlevel = Math.Max(maxlevel, fav.level);
			}
			// Folds the deepest level first so that, when a shallower level is handled, its deeper
			// descendants are already gone from the list. The runs of siblings at that shallower
			// level are then adjacent. Trace: "A", "$B", "$$C", "$D". Level 2 moves C under $B and
			// leaves "A", "$B", "$D". Level 1 then takes the run B, D starting at index 1 and
			// moves it under A, which gives A{B{C}, D}.
			for (;  maxlevel > 0;  maxlevel--)
			{
				// The scan starts at 1 because a run is attached to the item just before it, at
				// x-1. Items.Count shrinks as runs are removed, and the loop reads it again on
				// each pass.
				for (int x = 1;  x < items.Count;  x++)
				{
					Favourite fav = (Favourite)items[x];
					if (fav.level == maxlevel)
					{
						// Each item's prefix is stripped only after its level was read for the
						// grouping test.
						fav.url = fav.url.TrimStart('$');
						// Extends the run over the following items at the same depth, stripping
						// each one, until an item at a different depth is reached.
						int start = x + 1;
						for (;  start < items.Count;  start++)
						{
							Favourite sibling = (Favourite)items[start];
							if (sibling.level != maxlevel)
								break;
							sibling.url = sibling.url.TrimStart('$');
						}
						((Favourite)items[x-1]).children = items.GetRange(x, start-x).ToArray(typeof(Favourite)) as Favourite[];
						items.RemoveRange(x, start-x);
					}
				}
			}			
			Favourites favs = new Favourites();
			favs.favourites = items.ToArray(typeof(Favourite)) as Favourite[];
			eldanix.RegistryStore.Store(favs);
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.favorites = new System.Windows.Forms.ListBox();
			this.add = new System.Windows.Forms.Button();
			this.remove = new System.Windows.Forms.Button();
			this.up = new System.Windows.Forms.Button();
			this.imagelist = new System.Windows.Forms.ImageList(this.components);
			this.down = new System.Windows.Forms.Button();
			this.modify = new System.Windows.Forms.Button();
			this.add_other = new System.Windows.Forms.Button();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.add_favorite = new System.Windows.Forms.MenuItem();
			this.add_folder = new System.Windows.Forms.MenuItem();
			this.add_separator = new System.Windows.Forms.MenuItem();
			this.import = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// favorites
			// 
			this.favorites.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.favorites.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
			this.favorites.IntegralHeight = false;
			this.favorites.Location = new System.Drawing.Point(8, 4);
			this.favorites.Name = "favorites";
			this.favorites.Size = new System.Drawing.Size(464, 148);
			this.favorites.TabIndex = 0;
			this.favorites.DoubleClick += new System.EventHandler(this.favorites_DoubleClick);
			this.favorites.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this.favorites_MeasureItem);
			this.favorites.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.favorites_DrawItem);
			this.favorites.SelectedIndexChanged += new System.EventHandler(this.favorites_SelectedIndexChanged_1);
			// 
			// add
			// 
			this.add.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.add.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.add.Location = new System.Drawing.Point(228, 156);
			this.add.Name = "add";
			this.add.Size = new System.Drawing.Size(56, 23);
			this.add.TabIndex = 4;
			this.add.Text = "&Add";
			this.add.Click += new System.EventHandler(this.add_Click);
			// 
			// remove
			// 
			this.remove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.remove.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.remove.Location = new System.Drawing.Point(392, 156);
			this.remove.Name = "remove";
			this.remove.TabIndex = 7;
			this.remove.Text = "&Remove";
			this.remove.Click += new System.EventHandler(this.remove_Click);
			// 
			// up
			// 
			this.up.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.up.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.up.Location = new System.Drawing.Point(476, 104);
			this.up.Name = "up";
			this.up.Size = new System.Drawing.Size(20, 23);
			this.up.TabIndex = 1;
			this.up.Click += new System.EventHandler(this.up_Click);
			// 
			// imagelist
			// 
			this.imagelist.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imagelist.ImageSize = new System.Drawing.Size(8, 10);
			this.imagelist.TransparentColor = System.Drawing.Color.Lime;
			// 
			// down
			// 
			this.down.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.down.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.down.Location = new System.Drawing.Point(476, 128);
			this.down.Name = "down";
			this.down.Size = new System.Drawing.Size(20, 23);
			this.down.TabIndex = 2;
			this.down.Click += new System.EventHandler(this.down_Click);
			// 
			// modify
			// 
			this.modify.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.modify.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.modify.Location = new System.Drawing.Point(308, 156);
			this.modify.Name = "modify";
			this.modify.TabIndex = 6;
			this.modify.Text = "&Modify";
			this.modify.Click += new System.EventHandler(this.modify_Click);
			// 
			// add_other
			// 
			this.add_other.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.add_other.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.add_other.Location = new System.Drawing.Point(284, 156);
			this.add_other.Name = "add_other";
			this.add_other.Size = new System.Drawing.Size(16, 23);
			this.add_other.TabIndex = 5;
			this.add_other.Text = "v";
			this.add_other.Click += new System.EventHandler(this.add_other_Click);
			// 
			// contextMenu1
			// 
			this.contextMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.add_favorite,
																						 this.add_folder,
																						 this.add_separator});
			// 
			// add_favorite
			// 
			this.add_favorite.Index = 0;
			this.add_favorite.Text = "Add &favourite";
			this.add_favorite.Click += new System.EventHandler(this.add_favorite_Click);
			// 
			// add_folder
			// 
			this.add_folder.Index = 1;
			this.add_folder.Text = "Add fol&der";
			this.add_folder.Click += new System.EventHandler(this.add_folder_Click);
			// 
			// add_separator
			// 
			this.add_separator.Index = 2;
			this.add_separator.Text = "Add &separator";
			this.add_separator.Click += new System.EventHandler(this.add_separator_Click);
			// 
			// import
			// 
			this.import.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.import.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.import.Location = new System.Drawing.Point(8, 156);
			this.import.Name = "import";
			this.import.Size = new System.Drawing.Size(216, 23);
			this.import.TabIndex = 3;
			this.import.Text = "&Import SmartHelp 2\'s favourites";
			this.import.Click += new System.EventHandler(this.import_Click);
			// 
			// HelpLayoutRecorderPage
			// 
			this.Controls.Add(this.import);
			this.Controls.Add(this.add);
			this.Controls.Add(this.add_other);
			this.Controls.Add(this.favorites);
			this.Controls.Add(this.remove);
			this.Controls.Add(this.up);
			this.Controls.Add(this.down);
			this.Controls.Add(this.modify);
			this.Name = "HelpLayoutRecorderPage";
			this.Size = new System.Drawing.Size(504, 184);
			this.ResumeLayout(false);
		}

		public override string ToString()
		{
			return "Help layout recorder";
		}

		/// <summary>
		/// Appends the new favourite at the end of the list at level 0, with no '$' prefix, and
		/// selects it.
		/// </summary>
		private void add_Click(object sender, System.EventArgs e)
		{
			using (AddFavorite dlg = new AddFavorite())
			{
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					int added = this.favorites.Items.Add(dlg.url.ToString());
					this.favorites.SelectedIndex = added;
					UpdateGUI();
					Modified();
				}
			}
		}

		/// <summary>
		/// Drops the context menu down just below the small arrow button.
		/// </summary>
		private void add_other_Click(object sender, System.EventArgs e)
		{
			this.contextMenu1.Show(this.add_other, new Point(0, this.add_other.Height));
		}

		private void add_favorite_Click(object sender, System.EventArgs e)
		{
			this.add_Click(this, null);
		}

		/// <summary>
		/// Adds an empty folder at top level, with no children, under the default name.
		/// </summary>
		private void add_folder_Click(object sender, System.EventArgs e)
		{
			URL url = new URL(URL.Types.FOLDER, "New Folder", "", false);
			int added = this.favorites.Items.Add(url.ToString());
			this.favorites.SelectedIndex = added;
			UpdateGUI();
			Modified();
		}

		private void add_separator_Click(object sender, System.EventArgs e)
		{
			URL url = new URL(URL.Types.SEPARATOR, "", "", false);
			int added = this.favorites.Items.Add(url.ToString());
			this.favorites.SelectedIndex = added;
			UpdateGUI();
			Modified();
		}

		/// <summary>
		/// Separators cannot be edited. Folders can only be renamed, and other entries reopen the
		/// add dialog filled in with their current type, name and path.
		/// </summary>
		private void modify_Click(object sender, System.EventArgs e)
		{
			int sel = this.favorites.SelectedIndex;
			if (sel == -1)
				return;
			URL url = new URL(RemoveLevels(sel));
			bool modified = false;
			if (!IsItemFolder(sel))
			{
				if (url.GetType() == URL.Types.SEPARATOR)
					return;
				using (AddFavorite dlg = new AddFavorite(true, url.GetType(), url.GetName(), url.GetPath()))
				{
					if (url.GetType() == URL.Types.MSDN)
						dlg.expand.Checked = url.GetExpand();
					modified = (dlg.ShowDialog() == DialogResult.OK);
					url = dlg.url;
				}
			}
			else
			{
				using (Rename dlg = new Rename(url.GetName()))
				{
					if (dlg.ShowDialog() == DialogResult.OK)
					{
						url = new URL(URL.Types.FOLDER, dlg.renamed_folder, "", false);
						modified = true;
					}
				}
			}
			if (modified)
			{
				// The replacement string has no prefix, so the old depth is read first and then
				// written back after the item is reinserted at the same index.
				int oldlev = GetLevel(sel);
				this.favorites.Items.RemoveAt(sel);
				this.favorites.Items.Insert(sel, url.ToString());
				SetLevel(sel, oldlev);
				this.favorites.Invalidate();
				this.favorites.SelectedIndex = sel;
				UpdateGUI();
				Modified();
			}
		}

		private void remove_Click(object sender, System.EventArgs e)
		{
			int sel = this.favorites.SelectedIndex;
			if (sel == -1)
				return;
			
			if (IsItemFolder(sel))
			{
				// Yes deletes the folder together with every following item that is deeper than
				// it. No keeps those items but moves each of them up one level. Cancel leaves the
				// list as it is.
				switch (MessageBox.Show(this, "Do you also want to delete all the folder's children?", "Delete", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2))
				{
					case DialogResult.Yes:
					{
						int level = GetLevel(sel);
						this.favorites.Items.RemoveAt(sel);
						// The index stays at sel while removing, because each RemoveAt shifts the
						// next candidate into that slot.
						while (sel < this.favorites.Items.Count)
						{
							int curlev = GetLevel(sel);
							if (curlev <= level)
								break;
							this.favorites.Items.RemoveAt(sel);
						}
						break;
					}
					case DialogResult.No:
					{
						int level = GetLevel(sel);
						this.favorites.Items.RemoveAt(sel);
						int c = this.favorites.Items.Count;
						for ( int i = sel; i < c; i++)
						{
							int curlev = GetLevel(i);
							if (curlev <= level)
								break;
							SetLevel(i, curlev-1);
						}
						this.favorites.Invalidate();
						break;
					}
					case DialogResult.Cancel:
						return;
				}
			} 
			else 
				this.favorites.Items.RemoveAt(sel);
			// If the removed item was the last one, the selection moves back one. On a list that
			// is now empty this gives -1, which clears the selection.
			if (sel == this.favorites.Items.Count)
				sel--;
			this.favorites.SelectedIndex = sel;
			UpdateGUI();
			Modified();
		}

		private void up_Click(object sender, System.EventArgs e)
		{
			int sel = this.favorites.SelectedIndex;
			if (sel <= 0)
				return;
			int oldlev = GetLevel(sel);
			int newlev = GetLevel(sel-1);
			// A folder travels with its subtree: its descendants are taken out of the list before
			// the move and put back after it at the same relative depths.
			Stack stack = null;
			if (IsItemFolder(sel))
				PackItems(sel, out stack);
			// The item swaps with the one above it only when that one is shallower, or at the same
			// depth and not a folder. Otherwise the item stays in place and goes one level deeper.
			// For example, X at level 0 directly below a folder F at level 0 becomes F's last
			// child at level 1.
			if (newlev <= oldlev && (newlev<oldlev || !IsItemFolder(sel-1)))
			{
				string s = this.favorites.Items[sel].ToString();
				this.favorites.Items.RemoveAt(sel); 
				sel--;
				this.favorites.Items.Insert(sel, s);
				SetLevel(sel, newlev);
			}
			else
				SetLevel(sel, oldlev+1);
			UnpackItems(sel, stack);
			this.favorites.Invalidate();
			this.favorites.SelectedIndex = sel;
			UpdateGUI();
			Modified();
		}

		private void down_Click(object sender, System.EventArgs e)
		{
			int sel = this.favorites.SelectedIndex;
			if (sel == -1  ||  sel > this.favorites.Items.Count-1)
				return;
			int oldlev = GetLevel(sel);
			Stack stack = null;
			if (IsItemFolder(sel))
				PackItems(sel, out stack);
			// After packing, sel+1 is the first item past the moved subtree.
			if (sel != this.favorites.Items.Count-1)
			{
				int newlev = GetLevel(sel+1);
				// When the next item is at the same depth or deeper, the item swaps past it. If
				// that next item is a folder, the moved item also goes one level deeper and
				// becomes the folder's first child.
				if (oldlev <= newlev)
				{
					bool isnextFolder = IsItemFolder(sel+1);
					string s = this.favorites.Items[sel].ToString();
					this.favorites.Items.RemoveAt(sel); 
					this.favorites.Items.Insert(sel + 1, s);
					SetLevel(sel+1, isnextFolder ? oldlev + 1 : oldlev);
					UnpackItems(sel + 1, stack);
					this.favorites.Invalidate();
					this.favorites.SelectedIndex = sel+1;
				}
				else
				{
					// The next item is shallower, so the item is the last entry in its folder.
					// Moving it down steps it out of the folder by one level while it keeps its
					// position.
					if (oldlev == 0)
						return;
					SetLevel(sel, oldlev-1);
					UnpackItems(sel, stack);
					this.favorites.Invalidate();
					this.favorites.SelectedIndex = sel;
				}

			} 
			else 
			{
				if (oldlev == 0)
					return;
				SetLevel(sel, oldlev-1);
				UnpackItems(sel, stack);
				this.favorites.Invalidate();
				this.favorites.SelectedIndex = sel;
			}
			UpdateGUI();
			Modified();
		}

		private void favorites_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			UpdateGUI();
		}

		private void favorites_DoubleClick(object sender, System.EventArgs e)
		{
			this.modify_Click(this, null);
		}

		/// <summary>
		/// Holds a packed descendant: its text without prefix, and its depth relative to the folder
		/// being moved.
		/// </summary>
		private sealed class LBoxItem 
		{
			public string text;
			public int deltalevel;

			public LBoxItem(string text, int deltalevel)
			{
				this.text = text;
				this.deltalevel = deltalevel;
			}
		}

		[StoreLikeStruct]
		internal class Favourite
		{
			public string url;
			/// <summary>
			/// Leaf nodes share a single static empty array rather than null, so that SetItems can
			/// read children.Length without a null check.
			/// </summary>
			public Favourite[] children = empty;
			internal static readonly Favourite[] empty = new Favourite[0];

			public Favourite()
			{
			}

			public Favourite(string url)
			{
				this.url = url;
			}

			/// <summary>
			/// Counts the leading '$' characters. A string made only of '$' yields its full length.
			/// </summary>
			public int level
			{
				get
				{
					for (int i = 0;  i < this.url.Length;  i++)
					{
						if (this.url[i] != '$')
							return i;
					}
					return this.url.Length;
				}
			}
		}

		internal class Favourites
		{
			[SaveInRegistry]
			public Favourite[] favourites = Favourite.empty;
		}

		private void favorites_MeasureItem(object sender, System.Windows.Forms.MeasureItemEventArgs e)
		{
			if (e.Index == -1)
				return;
			Size size = e.Graphics.MeasureString(this.favorites.Items[e.Index].ToString(), font).ToSize();
			e.ItemWidth = 0;
			// The row is at least as tall as the system check mark and has 3 pixels of padding,
			// which leaves room for the tree lines drawn in DrawItem.
			e.ItemHeight = Math.Max(size.Height, SystemInformation.MenuCheckSize.Height) + 3;
		}

		private void favorites_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
			if (e.Index == -1)
				return;

			using (Brush brush = new SolidBrush(Utils.ColorFromRGB(Win32.GetSysColor((e.State & DrawItemState.Selected) != 0 ? (int)Win32.GetSysColor_Indexes.COLOR_HIGHLIGHT : (int)Win32.GetSysColor_Indexes.COLOR_WINDOW))))
				e.Graphics.FillRectangle(brush, e.Bounds);
			
			if ((e.State & DrawItemState.Focus) != 0)
				e.DrawFocusRectangle();
			
			int color;
			if ((e.State & DrawItemState.Selected) != 0)
				color = Win32.GetSysColor((int)Win32.GetSysColor_Indexes.COLOR_HIGHLIGHTTEXT);
			else if ((e.State & DrawItemState.Disabled) != 0)
				color = Win32.GetSysColor((int)Win32.GetSysColor_Indexes.COLOR_GRAYTEXT);
			else
				color = Win32.GetSysColor((int)Win32.GetSysColor_Indexes.COLOR_WINDOWTEXT);
			
			using (Brush brush = new SolidBrush(Utils.ColorFromRGB(color)))
			using (Brush brushtype = new SolidBrush(Utils.ColorFromRGB((e.State & DrawItemState.Selected) != 0 ? Utils.RGB(0xFF,0xFF,0x00) : Utils.RGB(0x00,0x00,0xFF))))
			{
				// A string that does not parse as a valid URL is drawn raw. A valid one is drawn
				// in three pieces: the type prefix with its optional "e" flag, the name in the
				// accent colour, and "/path", which is trimmed with an ellipsis.
				URL url = new URL(this.RemoveLevels(e.Index));
				if (!url.IsValid())
					e.Graphics.DrawString(url.ToString(), font, brush, e.Bounds);
				else
				{
					StringFormat format = new StringFormat();
					format.LineAlignment = StringAlignment.Center;
					string text;
					Rectangle rect = e.Bounds;
					// The text starts 2 pixels past the indentation returned by DrawFolderLines.
					// Each piece that follows is measured so that the rectangle's left edge can
					// move past it.
					int size = 2 + this.DrawFolderLines(e.Graphics, e.Index, rect.Left, rect.Top, rect.Height,
						(e.State & DrawItemState.Selected) != 0 ? Utils.RGB(0xC0,0xC0,0xC0) : Utils.RGB(0x40,0x40,0x40));
					rect.X += size;
					rect.Width -= size;
					text = URL.GetTypeString(url.GetType()) + ":" + (url.GetExpand() ? "e" : "") + "//";
					e.Graphics.DrawString(text, font, brush, rect, format);
					size = e.Graphics.MeasureString(text, font, new PointF(0,0), format).ToSize().Width;
					rect.X += size;
					rect.Width -= size;
					text = url.GetName().Trim();
					e.Graphics.DrawString(text, font, brushtype, rect, format);
					size = e.Graphics.MeasureString(text, font, new PointF(0,0), format).ToSize().Width;
					rect.X += size;
					rect.Width -= size;
					text = "/" + url.GetPath();
					format.Trimming = StringTrimming.EllipsisCharacter;
					format.FormatFlags |= StringFormatFlags.NoWrap;
					e.Graphics.DrawString(text, font, brush, rect, format);
					format.Dispose();
				}
			}
		}

		private void import_Click(object sender, System.EventArgs e)
		{
			try
			{
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Utilities\\SmartHelp"))
				{
					int item_count = (int)key.GetValue("Item_Count", 0);
					if (item_count>0)
					{
						Modified();
						// The imported entries go under one new top-level folder, so their own
						// nesting starts at level 1.
						URL url = new URL(URL.Types.FOLDER, "Imported favourites", "", false);
						int added = this.favorites.Items.Add(url.ToString());
						int level = 1;
						
						for (int i = 0; i < item_count; i++)
						{
							string value = (string)key.GetValue("Item_" + i.ToString(), "");
							if (value.Length>0)
							{
								URL u= new URL(value);
								if (!u.IsValid())
									continue;
								URL.Types type = u.GetType();
								if (type == URL.Types.MSDN)
									continue;
								// Legacy folder entries act as brackets. One whose path is "end"
								// closes the current level, and the level never drops below 0. Any
								// other folder opens a new level for the entries that follow it.
								// Invalid entries and MSDN entries are skipped.
								if (type == URL.Types.FOLDER)
								{
									if (u.GetPath() != "end")
									{
										SetLevel(this.favorites.Items.Add(u.ToString()), level);
										level++;
									}
									else
									{
										if (level>0)
											level--;
									}
								}
								else
									SetLevel(this.favorites.Items.Add(u.ToString()), level);
							}
						}
						this.favorites.SelectedIndex = added;
						this.favorites_SelectedIndexChanged(this, null);
					}
				}
			}
			catch {}
		}

		private void UpdateGUI()
		{
			int sel = this.favorites.SelectedIndex;
			int items = this.favorites.Items.Count;
			bool isseparator = false;

			if (sel == -1  ||  items == 0)
			{
				this.up.Enabled = false;
				this.down.Enabled = false;
				this.modify.Enabled = false;
				this.remove.Enabled = false;
			}
			else
			{
				URL url = new URL(RemoveLevels(sel));
				
				this.up.Enabled = (sel > 0);

				int level = GetLevel(sel);
				bool check = true;
				
				// Inside this branch, check stays true only for a top-level folder that is
				// followed by nothing at level 0, meaning the last top-level block. The down
				// button is disabled for that case.
				if (IsItemFolder(sel)  &&  level == 0)
				{
					for (int i = sel+1;  i < items;  i++)
					{
						int lev = GetLevel(i);
						if ( lev <= level  &&  lev <= level)
						{
							check = false;
							break;
						}
					}
				} 
				else
					check = false;

				// The last item can still move down when it is nested, because moving down then
				// steps it out one level. A last item at level 0 cannot.
				this.down.Enabled = (sel < items-1  ||  (sel == items-1  &&  level != 0))  &&  !check;
			
				isseparator = (url.GetType() == URL.Types.SEPARATOR);
				
				this.modify.Enabled = (!isseparator);
				
				this.remove.Enabled = true;

			}

			// Separators keep the previous caption. With no selection, IsItemFolder(-1) is false,
			// so the caption reads Modify.
			if (!isseparator)
				this.modify.Text = IsItemFolder(sel) ? "Re&name" : "&Modify";
		}

		private int GetLevel(int pos)
		{
			string s = this.favorites.Items[pos].ToString();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '$')
					return i;
			}
			return s.Length;
		}


		private string RemoveLevels(int pos)
		{
			return this.favorites.Items[pos].ToString().TrimStart(new char[] {'$'});
		}


		private void SetLevel(int pos, int level)
		{
			// Rebuilds the item from the bare URL and the requested number of '$'. This also
			// refreshes the buttons and flags the page as modified, so each move or load marks a
			// change.
			this.favorites.Items[pos] = new string('$', level) + this.RemoveLevels(pos);
			UpdateGUI();
			Modified();
		}
		
		private void favorites_SelectedIndexChanged_1(object sender, System.EventArgs e)
		{
			UpdateGUI();
		}

		private bool IsItemFolder(int sel)
		{
			if (sel == -1  ||  sel >= this.favorites.Items.Count)
				return false;
			// An item is a folder when the start of its text, after the prefix, matches the folder
			// type string, ignoring case.
			return CaseInsensitiveComparer.Default.Compare(this.RemoveLevels(sel).Substring(0, URL.GetTypeLen(URL.Types.FOLDER)), URL.GetTypeString(URL.Types.FOLDER)) == 0;
		}

		/// <summary>
		/// Each depth takes a column dx = height*2/3 wide. With an 18-pixel row, dx is 12 and a
		/// level-2 item is indented 12*2+2 = 26 pixels. Every ancestor column gets a full vertical
		/// line while that ancestor depth still has a later sibling. The item's own column gets a
		/// tee when it has a later sibling and an elbow when it does not.
		/// </summary>
		private int DrawFolderLines(Graphics g, int item, int x, int y, int height, int color)
		{
			int dx = height*2/3;
			int level = GetLevel(item);
			if (level > 0)
			{
				using (Pen pen = new Pen(Utils.ColorFromRGB(color)))
				{
					int i;
					for (i = 0; i < level-1; i++)
					{
						if (MoreSameLevelLines(item+1, i+1))
							g.DrawLine(pen, x + dx*i + dx/2, y, x + dx*i + dx/2, y + height);
					}
					i = level-1;
					if (item >= this.favorites.Items.Count-1  ||  level > GetLevel(item+1)  ||  !MoreSameLevelLines(item+1, i+1))
						g.DrawLines(pen, new Point[] {new Point(x + dx*i + dx/2, y), new Point(x + dx*i + dx/2, y + height/2), new Point(x + dx*i + dx, y + height/2)});
					else
					{
						g.DrawLine(pen, x + dx*i + dx/2, y, x + dx*i + dx/2, y + height);
						g.DrawLine(pen, x + dx*i + dx/2, y + height/2, x + dx*i + dx, y + height/2);
					}
				}
			}

			return dx*level + (level>0?2:0);
		}

		/// <summary>
		/// Scans forward to the first item at this depth or shallower, and reports true only if
		/// that item is at exactly this depth, meaning a sibling follows.
		/// </summary>
		private bool MoreSameLevelLines(int item, int level)
		{
			if (level <= 0)
				return false;
			for (int i = item; i < this.favorites.Items.Count; i++)
			{
				int curlev = GetLevel(i);
				if (curlev <= level)
				{
					if (curlev == level)
						return true;
					else
						return false;
				}
			}
			return false;
		}

		/// <summary>
		/// Removes every item after cursel that is deeper than it, stopping at the first one that
		/// is not. Each is pushed in list order, so the last descendant ends up on top of the
		/// stack.
		/// </summary>
		private void PackItems(int cursel, out Stack items)
		{
			items = new Stack();
			int firstlev = GetLevel(cursel);
			cursel++;
			while (cursel < this.favorites.Items.Count)
			{
				int curlev = GetLevel(cursel);
				if (curlev <= firstlev)
					break;
				items.Push(new LBoxItem(RemoveLevels(cursel), curlev-firstlev));
				this.favorites.Items.RemoveAt(cursel);
			}
		}

		/// <summary>
		/// Each popped item is inserted directly after cursel, so the reversed stack order restores
		/// the original order. Trace: a and b are pushed in that order; b is inserted first, then a
		/// goes in ahead of it, giving F, a, b. Depths are rebuilt relative to the folder's new
		/// level.
		/// </summary>
		private void UnpackItems(int cursel, Stack items)
		{
			if (items == null  ||  items.Count == 0)
				return;
			int firstlev = GetLevel(cursel);
			cursel++;
			while (items.Count>0)
			{
				LBoxItem lbitem = (LBoxItem)items.Pop();
				this.favorites.Items.Insert(cursel, lbitem.text);
				SetLevel(cursel, firstlev + lbitem.deltalevel);
			}
		}

	}
}
