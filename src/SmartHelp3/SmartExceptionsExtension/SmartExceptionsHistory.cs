/*
 * Shows a numbered list of exceptions, one row for each AddItem call, in a list view. The sort
 * column, the column order and widths, and two options are restored from the registry when the
 * control is built, and Cleanup saves them back. A row's Tag is read as a HistoryLine, which
 * supplies the file and line for Go to and the variables for the submenu. UpdateContextMenu
 * re-runs after each change to the items, the selection or an option. Rows can be copied to the
 * clipboard or written to a file as a text table built by FormatItems.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Windows.Forms;

using EnvDTE;
using eldanix;

namespace SmartHelp3.SmartExceptionsExtension {
	internal class SmartExceptionsHistory : System.Windows.Forms.UserControl {
		/// <summary>
		/// Holds one exception's name, code and handled flag, plus its source position, captured
		/// variable texts and history. It is marked Serializable.
		/// </summary>
		[Serializable]
		internal class HistoryLine {
			/// <summary>
			/// The one shared empty array is the default for vars and history, so both are non-null
			/// unless something assigns null.
			/// </summary>
			static readonly string[] empty_string_array = new string[] {};

			public readonly string exception_name;
			public readonly int    exception_code;
			public          bool   handled;
		
			public string   filename           = "";
			public int      line               = 0;
			public string[] vars               = empty_string_array;
			public string[] history            = empty_string_array;
			public string   function_name      = "";
			public bool     breakpoint         = false;

			public HistoryLine(string name, int code, bool handled) {
				this.exception_name = name;
				this.exception_code = code;
				this.handled        = handled;
			}
		}
		/// <summary>
		/// Compares list rows by the column stored in column. That value is restored and stored in
		/// the registry separately from the control, and list_ColumnClick sets it.
		/// </summary>
		class Sorter : IComparer {
			[SaveInRegistry]
			public int column = 0;
        
			public int Compare(Object x, Object y) {
				ListViewItem left = x as ListViewItem, right = y as ListViewItem;
				if (left == null || right == null) { return 0; }
				
				switch (column) {
				case 0: case 2: case 3: case 4:
					// Columns 0, 2 and 4 hold the number (e.g. "12."), the code and the thread id,
					// so they compare numerically after the trailing dot is stripped; int.Parse
					// throws if the text is not a plain integer. The time (3) compares by the
					// number, which counts the lines in the order they came.
					int c = column == 3 ? 0 : column;
					// For example, "12." against "3." gives 12 - 3 = 9, so row 3 sorts first.
					return int.Parse(left.SubItems [c].Text.TrimEnd ('.')) - int.Parse(right.SubItems [c].Text.TrimEnd ('.'));
				default:
					// All other columns compare as case-insensitive text.
					return CaseInsensitiveComparer.Default.Compare(left.SubItems [column].Text, right.SubItems [column].Text);
				}
			}
		}
	
		internal System.Windows.Forms.ListView list;
		private System.Windows.Forms.ColumnHeader column_no;
		private System.Windows.Forms.ColumnHeader column_exception;
		private System.Windows.Forms.ColumnHeader column_code;
		private System.Windows.Forms.ColumnHeader column_handled;
		private System.Windows.Forms.ColumnHeader column_function;
		private System.Windows.Forms.ColumnHeader column_filename;
		private System.Windows.Forms.ColumnHeader column_description;
		private System.Windows.Forms.ContextMenu context_menu;
		private System.Windows.Forms.MenuItem menuItem4;
		private System.Windows.Forms.MenuItem menu_copy_to_clipboard;
		private System.Windows.Forms.MenuItem menu_export_selection;
		private System.Windows.Forms.MenuItem menu_export_all;
		private System.Windows.Forms.MenuItem menu_clear;
		private System.Windows.Forms.MenuItem menu_clear_on_run;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.ColumnHeader column_action;
		private System.Windows.Forms.MenuItem menu_persist;
		private System.Windows.Forms.ColumnHeader column_threadid;
		private System.Windows.Forms.ColumnHeader column_time;
		private System.Windows.Forms.MenuItem menu_view_vars;
		private System.Windows.Forms.MenuItem menu_goto;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// One entry per column, indexed by its place in list.Columns. It stays null until the
		/// registry restores it or Cleanup fills it.
		/// </summary>
		[SaveInRegistry]
		private ColumnData[] columns;

		/// <summary>
		/// This is the number given to the latest row. Clearing resets it to 0, so numbering
		/// restarts at 1.
		/// </summary>
		internal int last_no = 0;
		[SaveInRegistry]
		internal bool persist = true;
		[SaveInRegistry]
		internal bool clear_on_run = true;

		/// <summary>
		/// The sorter is restored and stored on its own, because its column field carries its own
		/// registry attribute.
		/// </summary>
		private readonly Sorter sorter = new Sorter();

		/// <summary>
		/// The list sorts by the column last clicked and shows its columns in the order and widths
		/// they were left in; the context menu follows the saved options.
		/// </summary>
		public SmartExceptionsHistory() {
			InitializeComponent();

			// This runs after InitializeComponent so the restored options replace the designer
			// defaults, and list exists for the loop below.
			RegistryStore.Restore(this);
			RegistryStore.Restore(sorter);
			// The sorter is attached only after its column is restored, so the first sort uses the
			// saved column.
			list.ListViewItemSorter = sorter;
			if (columns != null) {
				// Both bounds are checked, so a saved array of a different length leaves the extra
				// columns at their designer widths and order.
				for (int i = 0; i < columns.Length && i < list.Columns.Count; i++) {
					list.Columns [i].DisplayIndex = columns [i].index;
					list.Columns [i].Width = columns [i].width;
				}
			}

			// This sets the check marks from the restored options, replacing the designer's
			// Checked = true.
			UpdateContextMenu();
		}

		/// <summary>
		/// Keeps the columns' order and widths, the sort column and the options in the registry.
		/// </summary>
		internal void Cleanup() {
			// DisplayIndex records any reordering the user made, since the list allows column
			// reordering. The constructor applies it again on the next start.
			columns = new ColumnData[list.Columns.Count];
			for (int i = 0; i < columns.Length; i++)
				columns [i] = new ColumnData (list.Columns [i].DisplayIndex, list.Columns [i].Width);

			RegistryStore.Store(this);
			RegistryStore.Store(sorter);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.menu_export_selection = new System.Windows.Forms.MenuItem();
			this.column_function = new System.Windows.Forms.ColumnHeader();
			this.column_description = new System.Windows.Forms.ColumnHeader();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.menu_export_all = new System.Windows.Forms.MenuItem();
			this.column_threadid = new System.Windows.Forms.ColumnHeader();
			this.list = new System.Windows.Forms.ListView();
			this.column_no = new System.Windows.Forms.ColumnHeader();
			this.column_exception = new System.Windows.Forms.ColumnHeader();
			this.column_code = new System.Windows.Forms.ColumnHeader();
			this.column_time = new System.Windows.Forms.ColumnHeader();
			this.column_handled = new System.Windows.Forms.ColumnHeader();
			this.column_action = new System.Windows.Forms.ColumnHeader();
			this.column_filename = new System.Windows.Forms.ColumnHeader();
			this.context_menu = new System.Windows.Forms.ContextMenu();
			this.menu_clear = new System.Windows.Forms.MenuItem();
			this.menu_clear_on_run = new System.Windows.Forms.MenuItem();
			this.menu_persist = new System.Windows.Forms.MenuItem();
			this.menu_goto = new System.Windows.Forms.MenuItem();
			this.menu_view_vars = new System.Windows.Forms.MenuItem();
			this.menu_copy_to_clipboard = new System.Windows.Forms.MenuItem();
			this.menuItem4 = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// menu_export_selection
			// 
			this.menu_export_selection.Index = 8;
			this.menu_export_selection.Text = "Export &selection...";
			this.menu_export_selection.Click += new System.EventHandler(this.menu_export_selection_Click);
			// 
			// column_function
			// 
			this.column_function.Text = "Function";
			this.column_function.Width = 180;
			// 
			// column_description
			// 
			this.column_description.Text = "Description";
			this.column_description.Width = 1200;
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 3;
			this.menuItem2.Text = "-";
			// 
			// menu_export_all
			// 
			this.menu_export_all.Index = 9;
			this.menu_export_all.Text = "&Export whole list...";
			this.menu_export_all.Click += new System.EventHandler(this.menu_export_all_Click);
			// 
			// column_threadid
			// 
			this.column_threadid.Text = "Thread ID";
			this.column_threadid.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.column_threadid.Width = 40;
			// 
			// list
			// 
			this.list.AllowColumnReorder = true;
			this.list.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					this.column_no,
																					this.column_exception,
																					this.column_code,
																					this.column_time,
																					this.column_threadid,
																					this.column_handled,
																					this.column_action,
																					this.column_function,
																					this.column_filename,
																					this.column_description});
			this.list.ContextMenu = this.context_menu;
			this.list.Dock = System.Windows.Forms.DockStyle.Fill;
			this.list.FullRowSelect = true;
			this.list.GridLines = true;
			this.list.Name = "list";
			this.list.Size = new System.Drawing.Size(392, 216);
			this.list.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.list.TabIndex = 0;
			this.list.View = System.Windows.Forms.View.Details;
			this.list.DoubleClick += new System.EventHandler(this.list_DoubleClick);
			this.list.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.list_ColumnClick);
			this.list.SelectedIndexChanged += new System.EventHandler(this.list_SelectedIndexChanged);
			// 
			// column_no
			// 
			this.column_no.Text = "No.";
			this.column_no.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.column_no.Width = 40;
			// 
			// column_exception
			// 
			this.column_exception.Text = "Exception";
			this.column_exception.Width = 240;
			// 
			// column_code
			// 
			this.column_code.Text = "Code";
			this.column_code.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.column_code.Width = 40;
			// 
			// column_time
			// 
			this.column_time.Text = "Time";
			this.column_time.Width = 120;
			// 
			// column_handled
			// 
			this.column_handled.Text = "Handled";
			this.column_handled.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.column_handled.Width = 40;
			// 
			// column_action
			// 
			this.column_action.Text = "Action";
			// 
			// column_filename
			// 
			this.column_filename.Text = "Position";
			this.column_filename.Width = 400;
			// 
			// context_menu
			// 
			this.context_menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						 this.menu_clear,
																						 this.menu_clear_on_run,
																						 this.menu_persist,
																						 this.menuItem2,
																						 this.menu_goto,
																						 this.menu_view_vars,
																						 this.menu_copy_to_clipboard,
																						 this.menuItem4,
																						 this.menu_export_selection,
																						 this.menu_export_all});
			// 
			// menu_clear
			// 
			this.menu_clear.Index = 0;
			this.menu_clear.Text = "Clea&r list";
			this.menu_clear.Click += new System.EventHandler(this.menu_clear_Click);
			// 
			// menu_clear_on_run
			// 
			this.menu_clear_on_run.Checked = true;
			this.menu_clear_on_run.Index = 1;
			this.menu_clear_on_run.Text = "Clear list on ru&n";
			this.menu_clear_on_run.Click += new System.EventHandler(this.menu_clear_on_run_Click);
			// 
			// menu_persist
			// 
			this.menu_persist.Checked = true;
			this.menu_persist.Index = 2;
			this.menu_persist.Text = "&Persist list through sessions";
			this.menu_persist.Click += new System.EventHandler(this.menu_persist_Click);
			// 
			// menu_goto
			// 
			this.menu_goto.Index = 4;
			this.menu_goto.Text = "&Go to";
			this.menu_goto.Click += new System.EventHandler(this.menu_goto_Click);
			// 
			// menu_view_vars
			// 
			this.menu_view_vars.Index = 5;
			this.menu_view_vars.Text = "Captured &variables";
			// 
			// menu_copy_to_clipboard
			// 
			this.menu_copy_to_clipboard.Index = 6;
			this.menu_copy_to_clipboard.Text = "&Copy exception to clipboard";
			this.menu_copy_to_clipboard.Click += new System.EventHandler(this.menu_copy_to_clipboard_Click);
			// 
			// menuItem4
			// 
			this.menuItem4.Index = 7;
			this.menuItem4.Text = "-";
			// 
			// SmartExceptionsHistory
			// 
			this.Controls.Add(this.list);
			this.Enabled = false;
			this.Name = "SmartExceptionsHistory";
			this.Size = new System.Drawing.Size(392, 216);
			this.ResumeLayout(false);
		}
		#endregion
	
		private void menu_copy_to_clipboard_Click(object sender, System.EventArgs e) {
			if (list.SelectedIndices.Count > 0) {
				// The 10 covers the ten subitems that AddItem puts in each row.
				string text = FormatItems (10, list.SelectedItems);
				// Passing true asks the clipboard to keep the text after the application exits.
				Clipboard.SetDataObject (text, true);
			}
		}

		private void menu_export_selection_Click(object sender, System.EventArgs e) {
			if (list.SelectedIndices.Count > 0) {
				WriteToFile (FormatItems (10, list.SelectedItems));
			}
		}

		private void menu_export_all_Click(object sender, System.EventArgs e) {
			if (list.Items.Count > 0) {
				WriteToFile (FormatItems (10, list.Items));
			}
		}
	
		/// <summary>
		/// Asks for a target file and writes the text into it. Failures from the dialog, opening or
		/// writing are shown in a message box and go no further.
		/// </summary>
		private void WriteToFile (string text) {
			try {
				SaveFileDialog dlg = new SaveFileDialog();
				dlg.Filter           = "log files (*.log; *.txt)|*.log;*.txt|All files (*.*)|*.*" ;
				dlg.FilterIndex      = 0 ;
				dlg.RestoreDirectory = true ;
				dlg.DefaultExt       = "log";
			
				if (dlg.ShowDialog() == DialogResult.OK) {
					using (Stream stream = dlg.OpenFile ()) {
						// Encoding.Default writes the text in the system's default ANSI code page.
						using (StreamWriter writer = new StreamWriter (stream, System.Text.Encoding.Default)) {
							writer.Write (text);
						}
					}
				}
			}
			catch (Exception e) {
				MessageBox.Show("Exporting the list failed with following message:\n\n" + e.Message);
			}
		}

		internal void menu_clear_Click(object sender, System.EventArgs e) {
			// Resetting this makes the next added row number 1.
			last_no = 0;
			list.Items.Clear();
			UpdateContextMenu();
		}

		internal void menu_clear_on_run_Click(object sender, System.EventArgs e) {
			this.clear_on_run = !this.clear_on_run;
			UpdateContextMenu();
		}

		private void menu_persist_Click(object sender, System.EventArgs e) {
			this.persist = !this.persist;
			UpdateContextMenu();
		}

		private void menu_goto_Click(object sender, EventArgs e) {
			// The null EventArgs is fine here, because list_DoubleClick does not read it.
			this.list_DoubleClick (sender, null);
		}

		private void list_SelectedIndexChanged (object sender, EventArgs e) {
			this.clear_on_run = this.clear_on_run;
			UpdateContextMenu();
		}

		private void list_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e) {
			// Only the column changes; the list's order stays ascending, so clicking the same
			// column again gives the same order.
			sorter.column = e.Column;
			list.Sort();
		}

		private void list_DoubleClick(object sender, EventArgs e) {
			if (list.SelectedIndices.Count == 1) {
				// If the Tag is not a HistoryLine, this passes null, and Goto returns at once.
				Goto (list.SelectedItems [0].Tag as HistoryLine);
			}
		}

		/// <summary>
		/// Sets each menu entry from the selection count and the options. For example, with two
		/// rows selected the copy entry reads "exceptions" and is enabled, while Go to and the
		/// variables submenu are disabled.
		/// </summary>
		internal void UpdateContextMenu () {
			menu_copy_to_clipboard.Enabled   = list.SelectedIndices.Count > 0;
			menu_copy_to_clipboard.Text      = list.SelectedIndices.Count == 1 ? "&Copy exception to clipboard" : "&Copy exceptions to clipboard";
			menu_export_selection.Enabled    = list.SelectedIndices.Count > 0;
			menu_export_all.Enabled          = list.Items.Count > 0;
			menu_clear.Enabled               = list.Items.Count > 0;
			menu_persist.Checked             = this.persist;
			menu_clear_on_run.Checked        = this.clear_on_run;
			menu_goto.Enabled                = list.SelectedIndices.Count == 1;
			// The submenu is rebuilt each time from the single selected row's vars, so it never
			// shows entries left over from an earlier selection.
			menu_view_vars.MenuItems.Clear   ();
			menu_view_vars.Enabled           = false;

			if (list.SelectedIndices.Count == 1) {
				HistoryLine line = list.SelectedItems [0].Tag as HistoryLine;
				if (line != null && line.vars != null && line.vars.Length > 0) {
					menu_view_vars.Enabled = true;
					foreach (string var in line.vars) {
						menu_view_vars.MenuItems.Add (new MenuItem (var));
					}
				}
			}
		}

		/// <summary>
		/// The subitems follow the column order: No., Exception, Code, Time, Thread ID, Handled,
		/// Action, Function, Position, Description. The time is the culture's long time plus
		/// milliseconds padded to three digits, so 45 ms becomes ".045".
		/// </summary>
		internal ListViewItem AddItem (string exception, int code, int threadid, string handled, string action, string function, string filename, string description) {
			DateTime now = DateTime.Now;
			ListViewItem item = new ListViewItem (new string[] {
				(++last_no).ToString () + ".",
				exception,
				code.ToString (),
				now.ToLongTimeString () + "." + now.Millisecond.ToString ("d03"),
				threadid.ToString (),
				handled,
				action,
				function,
				filename,
				description
			});
			// Because the list sorts ascending through the sorter, the new row goes where the
			// current sort column places it, not always at the bottom.
			list.Items.Add (item);

			UpdateContextMenu();

			return item;
		}

		/// <summary>
		/// Lays the given rows out as a text table. Each column is as wide as its longest text plus
		/// 3. For example, the longest text "12." gives width 6, a border piece "-----+" and an
		/// empty cell "     |". Each row line is followed by a dashed border.
		/// </summary>
		private string FormatItems (int columns, ICollection col) {
			// Determine column widths
			int[] widths = new int[columns];
			foreach (ListViewItem item in col) {
				for (int i = 0; i < columns; i++) {
					// The +3 makes room for the bar, a space and at least one trailing blank,
					// which the cell search below relies on.
					widths [i] = Math.Max (widths [i], item.SubItems [i].Text.Length + 3);
				}
			}

			// Generate headers
			string header_dash   = "+";
			string header_space  = "|";
			foreach (int width in widths) {
				header_dash  += new string ('-', width-1) + '+';
				header_space += new string (' ', width-1) + '|';
			}
			header_dash  += System.Environment.NewLine;
			header_space += System.Environment.NewLine;

			// Format
			StringBuilder text = new StringBuilder ();
			text.Append (header_dash);
			foreach (ListViewItem item in col) {
				// replace spaces with actual text
				string line = header_space;
				int start = 0;
				for (int i = 0; i < columns; i++) {
					// Each cell replaces the "| " that starts its own column plus enough blanks for
					// its text; it relies on every width exceeding the text length by at least 3.
					int index = line.IndexOf ("| " + new string (' ', item.SubItems [i].Text.Length), start);
					// The search start moves by the column width, so the next search begins at the
					// bar that opens the next column.
					start += widths [i];
					if (index != -1) {
						// For "12." in a width-6 cell, this removes "|    " (5 chars) at the bar
						// and inserts "| 12.", giving "| 12.|".
						line = line.Remove (index, item.SubItems [i].Text.Length + 2);
						line = line.Insert (index, "| " + item.SubItems [i].Text);
					}
				}
				text.Append (line);
				text.Append (header_dash);
			}

			return text.ToString ();
		}
		/// <summary>
		/// Opens the line's file through the File.OpenFile command, with the name quoted so paths
		/// with spaces work. It then moves to the line in the active document. Any exception along
		/// the way is ignored.
		/// </summary>
		private void Goto (HistoryLine line) {
			if (line == null)
				return;
			try {
				Globals.app.ExecuteCommand ("File.OpenFile", eldanix.Utils.DoubleQuoteString (line.filename));
				TextDocument doc = Globals.app.ActiveDocument.Object ("TextDocument") as TextDocument;
				if (doc != null) {
					// Passing true selects the whole target line.
					doc.Selection.GotoLine (line.line, true);
				}
			}
			catch {
			}
		}
	}
}
