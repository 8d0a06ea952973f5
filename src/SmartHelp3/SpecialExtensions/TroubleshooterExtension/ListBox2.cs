/*
 * Shows groups of name and entry pairs in an owner-drawn list whose rows wrap and differ in
 * height. Add splits a group into one row per entry. The measure handler caches text sizes in each
 * row, and the draw handler reuses those sizes to place the name, a dash and the wrapped entry.
 * The resize handler re-adds every row so heights are measured again.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace SmartHelp3.SpecialExtensions.TroubleshooterExtension {
    [ComVisible (false)]
    public class ListBox2: UserControl {
		public ListBox list;
		System.ComponentModel.Container components = null;

		public ListBox2 () {
			this.InitializeComponent();
		}
		protected override void Dispose (bool disposing) {
			if (disposing && components != null)
				components.Dispose ();
			base.Dispose (disposing);
		}

		[ComVisible (false)]
        public class ListBox2Item {
			public readonly string name;
			public readonly string[] items;
			public ListBox2Item (string name, string[] items) {
				this.name = name;
				this.items = items;
			}
		}

		public void Add (string name, string[] items) {
			Add (new ListBox2Item (name, items));
		}
		/// <summary>
		/// Only a group's first row shows the name; later rows keep its width as a blank indent.
		/// With null items, the group becomes one name-only row. For example, "X" with entries e1
		/// and e2 gives rows (X, e1, shown) and (X, e2, hidden).
		/// </summary>
		public void Add (ListBox2Item item) {
			if (item.items != null) {
				for (int j = 0; j < item.items.Length; j++)
					list.Items.Add (new Item (item.name, item.items[j], j==0));
			} else {
				list.Items.Add (new Item (item.name, null, true));
			}
		}

		public void Clear () {
			list.Items.Clear ();
		}

		#region Component Designer generated code
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		private void InitializeComponent() {
			this.list = new ListBox();
			this.SuspendLayout();
			// 
			// list
			// 
			this.list.Dock = System.Windows.Forms.DockStyle.Fill;
			this.list.DrawMode = DrawMode.OwnerDrawVariable;
			this.list.HorizontalScrollbar = true;
			this.list.IntegralHeight = false;
			this.list.Name = "list";
			this.list.Size = new System.Drawing.Size(150, 150);
			this.list.TabIndex = 0;
			this.list.Resize += new System.EventHandler (this.list_Resize);
			this.list.MeasureItem += new MeasureItemEventHandler (this.list_MeasureItem);
			this.list.DrawItem += new DrawItemEventHandler (this.list_DrawItem);
			// 
			// ListBox2
			// 
			this.Controls.AddRange(new Control[] {this.list});
			this.Name = "ListBox2";
			this.ResumeLayout(false);

		}
		#endregion


		class Item {
			public readonly string name, entry;
			public readonly bool display;
			/// <summary>
			/// These sizes are set by list_MeasureItem and read by list_DrawItem. For a null entry,
			/// size2 and size3 stay zero.
			/// </summary>
			public SizeF size1, size2, size3;
			public Item (string name, string entry, bool display) {
				this.name = name;
				this.entry = entry;
				this.display = display;
			}
		}

		private void list_MeasureItem (object sender, MeasureItemEventArgs e) {
			if (e.Index < list.Items.Count) {
				Item item = (Item) list.Items[e.Index];
				item.size1 = e.Graphics.MeasureString (item.name, Font);
				if (item.entry != null) {
					item.size2 = e.Graphics.MeasureString (" - ", Font);
					// The entry gets the width left after the name and dash, with a tall height
					// limit, so long text wraps and raises the row height.
					item.size3 = e.Graphics.MeasureString (item.entry, Font, new SizeF (this.list.ClientSize.Width - item.size1.Width - item.size2.Width, 5000));
				}
				e.ItemWidth = (int) (item.size1.Width + item.size2.Width + item.size3.Width);
				e.ItemHeight = (int) Math.Max (item.size1.Height, Math.Max (item.size2.Height, item.size3.Height));
			}
		}
		private void list_DrawItem (object sender, DrawItemEventArgs e) {
			if (e.Index >= 0 && e.Index < list.Items.Count) {
				Item item = (Item) list.Items[e.Index];
				// Only the last row (index Count-1) fills its whole bounds. The others leave their
				// bottom pixel for the separator line.
				bool last_item = e.Index > list.Items.Count-2;
				using (Brush b = new SolidBrush (e.BackColor))
					if (last_item)
						e.Graphics.FillRectangle (b, e.Bounds);
					else
						e.Graphics.FillRectangle (b, new Rectangle (e.Bounds.Location, e.Bounds.Size - new System.Drawing.Size (0,1)));

				if (!last_item) {
					// independent from Font size
					float max_width = 5000;
					// Separators start 5 pixels past the narrowest name in the list, so every
					// row's line begins at the same x.
					foreach (Item item_ in list.Items)
						max_width = Math.Min (item_.size1.Width + e.Bounds.X + 5, max_width);

					e.Graphics.DrawLine (SystemPens.ControlDark, new Point ((int)max_width, e.Bounds.Bottom - 1), new Point (e.Bounds.Right - 5, e.Bounds.Bottom - 1));
				}

				using (Brush fg = new SolidBrush (e.ForeColor)) {
					if (item.display)
						e.Graphics.DrawString (item.name, Font, fg, e.Bounds.X, e.Bounds.Y);
					if (item.entry != null) {
						e.Graphics.DrawString (" - ", Font, fg, e.Bounds.X + item.size1.Width, e.Bounds.Y);
						RectangleF rect = new RectangleF (new PointF (item.size1.Width + item.size2.Width, 0), item.size3);
						rect.Offset (e.Bounds.Location);
						e.Graphics.DrawString (item.entry, Font, fg, rect);
					}
				}
			}
		}
		private void list_Resize (object sender, System.EventArgs e) {
			if (list.Items.Count > 0) {
				// Re-adding the rows makes the list measure them again against the new client
				// width. Selection and scroll position are saved and then restored.
				int top = list.TopIndex;
				int sel = list.SelectedIndex;
				// Workaround for a .NET bug
				// http://discuss.develop.com/archives/wa.exe?A2=ind0202B&L=DOTNET&P=R4073
				// --------------------
				ArrayList items = new ArrayList();
				items.AddRange (list.Items);
				list.BeginUpdate();
				list.Items.Clear();
				foreach (object item in items)
					list.Items.Add (item);

				list.SelectedIndex = sel;
				list.TopIndex = top;
				list.EndUpdate();
			}
		}
	}
}
