// Stand-in for Visual Studio's main window: not Visual Studio, a plain replacement so the add-in
// runs. It shows the command bars as toolbars (one button per CommandBarButton, by caption), a
// Commands menu of every command the add-in registered, a File menu, an Edit menu (Undo), an
// editor pane with a tab per document, a tool pane with a tab per visible tool window, and the
// status bar. QueryStatus decides each command's Enabled and Checked state whenever the
// application is idle or a command ran. The pane and the document's TextDocument keep the same
// text and selection: what the add-in changed shows in the pane, what the user changed goes to the
// document (before a command runs, and when idle).
// A Debug menu starts and stops debugging (Debug.Start, Debug.StopDebugging: the DTE's Mode), and
// makes the debugger (Debugger.cs) meet an exception or a breakpoint at the caret's line in the
// active document, in a function named there; the status bar shows whether the run went on.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using EnvDTE;

namespace VisualStudio
{
	public sealed class MainForm : Form
	{
		readonly Dte dte;
		readonly Host host;
		readonly MenuStrip menu = new MenuStrip();
		readonly ToolStripMenuItem commands_menu = new ToolStripMenuItem("&Commands");
		readonly Panel toolbars = new Panel();
		readonly TabControl tabs = new TabControl();
		readonly TabControl tool_tabs = new TabControl();
		readonly Splitter tool_splitter = new Splitter();
		// Hidden tool windows' objects wait here, their windows kept.
		readonly Panel parked = new Panel();
		readonly HashSet<Window> tool_windows = new HashSet<Window>();
		readonly StatusStrip status = new StatusStrip();
		readonly ToolStripStatusLabel status_text = new ToolStripStatusLabel();
		readonly Timer timer = new Timer();
		bool syncing;
		DateTime last_update;

		public MainForm(Dte dte, Host host)
		{
			this.dte = dte;
			this.host = host;
			Text = "Microsoft Development Environment [design]";
			Size = new Size(1100, 650);
			dte.MainWindow.Form = this;

			ToolStripMenuItem file = new ToolStripMenuItem("&File");
			file.DropDownItems.Add("&Open file...", null, delegate { OpenFile(); });
			file.DropDownItems.Add("&Save file", null, delegate { SaveFile(); });
			file.DropDownItems.Add("&Close file", null, delegate { CloseFile(); });
			file.DropDownItems.Add(new ToolStripSeparator());
			file.DropDownItems.Add("Open &solution...", null, delegate { OpenSolution(); });
			file.DropDownItems.Add("Close so&lution", null, delegate { Report(delegate { dte.Solution.Close(false); }); });
			file.DropDownItems.Add(new ToolStripSeparator());
			file.DropDownItems.Add("E&xit", null, delegate { Close(); });
			ToolStripMenuItem edit = new ToolStripMenuItem("&Edit");
			ToolStripMenuItem undo = new ToolStripMenuItem("&Undo", null, delegate { Undo(); });
			undo.ShortcutKeys = Keys.Control | Keys.Z;
			edit.DropDownItems.Add(undo);
			commands_menu.DropDownOpening += delegate { UpdateStates(); };
			menu.Items.Add(file);
			menu.Items.Add(edit);
			menu.Items.Add(commands_menu);
			ToolStripMenuItem debug = new ToolStripMenuItem("&Debug");
			debug.DropDownItems.Add("&Start", null, delegate { Report(delegate { dte.ExecuteCommand("Debug.Start", ""); }); });
			debug.DropDownItems.Add("Stop &Debugging", null, delegate { Report(delegate { dte.ExecuteCommand("Debug.StopDebugging", ""); }); });
			debug.DropDownItems.Add(new ToolStripSeparator());
			debug.DropDownItems.Add("Throw &Exception at Caret...", null, delegate { BreakAtCaret(true); });
			debug.DropDownItems.Add("Hit &Breakpoint at Caret...", null, delegate { BreakAtCaret(false); });
			menu.Items.Add(debug);

			toolbars.Dock = DockStyle.Top;
			toolbars.AutoSize = true;
			tabs.Dock = DockStyle.Fill;
			tabs.SelectedIndexChanged += delegate
			{
				if (!syncing && tabs.SelectedTab != null)
					((Document)tabs.SelectedTab.Tag).Activate();
			};
			tool_tabs.Dock = DockStyle.Right;
			tool_tabs.Width = 300;
			tool_splitter.Dock = DockStyle.Right;
			parked.Visible = false;
			status.Items.Add(status_text);
			status_text.Spring = true;
			status_text.TextAlign = ContentAlignment.MiddleLeft;

			Controls.Add(tabs);
			Controls.Add(tool_splitter);
			Controls.Add(tool_tabs);
			Controls.Add(parked);
			Controls.Add(toolbars);
			Controls.Add(menu);
			Controls.Add(status);
			MainMenuStrip = menu;

			dte.Commands.Changed += delegate { Post(BuildCommandsMenu); };
			dte.CommandBars.Changed += delegate { Post(BuildToolbars); };
			dte.Documents.Changed += delegate { Post(SyncDocuments); };
			dte.Windows.Changed += delegate { Post(SyncToolWindows); };
			dte.StatusBar.Changed += delegate { Post(ShowStatusText); };
			dte.Solution.Changed += delegate { Post(UpdateTitle); };
			Application.Idle += OnIdle;
			// Mono raises Idle many times a second: the add-in is asked at most every 200 ms then,
			// and the timer makes sure a change from one of its threads shows without input.
			timer.Interval = 500;
			timer.Tick += OnIdle;
			timer.Start();
			BuildCommandsMenu();
			BuildToolbars();
			ShowStatusText();
			SyncToolWindows();
		}

		void ShowStatusText()
		{
			status_text.Text = dte.StatusBar.Text.Length != 0 ? dte.StatusBar.Text : "Ready";
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			Application.Idle -= OnIdle;
			timer.Dispose();
			base.OnFormClosed(e);
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (!e.Cancel && host != null)
				Report(host.DisconnectAddIn);
		}

		/// <summary>Runs on the window's thread (now, when it is that thread or the window has no handle yet).</summary>
		void Post(Action a)
		{
			if (IsHandleCreated && InvokeRequired)
				BeginInvoke(a);
			else
				a();
		}

		void OnIdle(object sender, EventArgs e)
		{
			if ((DateTime.UtcNow - last_update).TotalMilliseconds >= 200)
				UpdateStates();
		}

		/// <summary>A command from a button or the Commands menu: QueryStatus, then Exec.</summary>
		void RunCommand(Command c)
		{
			SyncEditor();
			Report(delegate { c.Run(null); });
			UpdateStates();
		}

		void Report(Action a)
		{
			try
			{
				a();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("VisualStudio: " + e);
				status_text.Text = e.Message;
			}
		}

		void BuildCommandsMenu()
		{
			commands_menu.DropDownItems.Clear();
			foreach (Command c in dte.Commands.List)
			{
				if (c.AddIn == null)
					continue;
				Command command = c;
				ToolStripMenuItem item = new ToolStripMenuItem(c.Name, null, delegate { RunCommand(command); });
				item.ToolTipText = c.Tooltip;
				item.Tag = c;
				commands_menu.DropDownItems.Add(item);
			}
		}

		void BuildToolbars()
		{
			toolbars.SuspendLayout();
			foreach (Control old in toolbars.Controls)
				old.Dispose();
			toolbars.Controls.Clear();
			foreach (CommandBar bar in dte.CommandBars.List)
			{
				if (!bar.Visible || bar.Type != vsCommandBarType.vsCommandBarTypeToolbar)
					continue;
				ToolStrip strip = new ToolStrip();
				strip.Dock = DockStyle.Top;
				strip.LayoutStyle = ToolStripLayoutStyle.Flow;
				strip.Text = bar.Name;
				foreach (CommandBarButton b in bar.Controls.List)
				{
					if (b.BeginGroup)
						strip.Items.Add(new ToolStripSeparator());
					Command command = b.Command;
					ToolStripButton button = new ToolStripButton(b.Caption, null, delegate { RunCommand(command); });
					button.DisplayStyle = ToolStripItemDisplayStyle.Text;
					button.ToolTipText = b.TooltipText;
					button.Tag = command;
					strip.Items.Add(button);
				}
				toolbars.Controls.Add(strip);
			}
			toolbars.ResumeLayout();
			UpdateStates();
		}

		/// <summary>Enabled and Checked (latched) of every button and menu item, from QueryStatus.</summary>
		void UpdateStates()
		{
			last_update = DateTime.UtcNow;
			Dictionary<Command, vsCommandStatus> statuses = new Dictionary<Command, vsCommandStatus>();
			foreach (Control c in toolbars.Controls)
				foreach (ToolStripItem item in ((ToolStrip)c).Items)
					if (item.Tag is Command)
						SetState(item, StatusOf((Command)item.Tag, statuses));
			foreach (ToolStripItem item in commands_menu.DropDownItems)
				if (item.Tag is Command)
					SetState(item, StatusOf((Command)item.Tag, statuses));
			SyncEditor();
		}

		/// <summary>
		/// The active document's text and selection into its pane when they changed since the
		/// last sync, else the pane's selection into the document; its read-only state and caption.
		/// </summary>
		void SyncEditor()
		{
			Document active = dte.Documents.Active;
			if (tabs.SelectedTab == null || tabs.SelectedTab.Tag != active)
				return;
			TextBox box = (TextBox)tabs.SelectedTab.Controls[0];
			TextDocument text = active.TextDocument;
			// What the last sync left: the document's version, the pane's selection start and length.
			int[] synced = (int[])box.Tag;
			if (synced[0] != text.Version)
			{
				syncing = true;
				if (box.Text != text.Text)
					box.Text = text.Text;
				syncing = false;
				int top = text.Selection.TopPoint.pos, bottom = text.Selection.BottomPoint.pos;
				// Mono's TextBox can miss a selection that starts where the last one did.
				box.Select(0, 0);
				box.Select(top, bottom - top);
			}
			// Mono's TextBox.SelectionLength is wrong across lines; the selected text's length is right.
			else if (box.SelectionStart != synced[1] || box.SelectedText.Length != synced[2])
				text.Selection.Select(box.SelectionStart, box.SelectionStart + box.SelectedText.Length);
			box.Tag = new int[] { text.Version, box.SelectionStart, box.SelectedText.Length };
			if (box.ReadOnly != active.ReadOnly)
				box.ReadOnly = active.ReadOnly;
			string caption = active.Name + (active.Saved ? "" : " *");
			if (tabs.SelectedTab.Text != caption)
				tabs.SelectedTab.Text = caption;
		}

		/// <summary>Edit > Undo: takes back the active document's last undo step.</summary>
		void Undo()
		{
			Document d = dte.Documents.Active;
			if (d == null)
				return;
			SyncEditor();
			d.Undo();
			UpdateStates();
		}

		static vsCommandStatus StatusOf(Command c, Dictionary<Command, vsCommandStatus> statuses)
		{
			vsCommandStatus s;
			if (!statuses.TryGetValue(c, out s))
				statuses[c] = s = c.Status;
			return s;
		}

		static void SetState(ToolStripItem item, vsCommandStatus s)
		{
			bool enabled = (s & vsCommandStatus.vsCommandStatusEnabled) != 0;
			bool latched = (s & vsCommandStatus.vsCommandStatusLatched) != 0;
			if (item.Enabled != enabled)
				item.Enabled = enabled;
			ToolStripButton button = item as ToolStripButton;
			if (button != null && button.Checked != latched)
				button.Checked = latched;
			ToolStripMenuItem menu_item = item as ToolStripMenuItem;
			if (menu_item != null && menu_item.Checked != latched)
				menu_item.Checked = latched;
		}

		/// <summary>One tab per open document; the active document's tab selected.</summary>
		void SyncDocuments()
		{
			syncing = true;
			try
			{
				IList<Document> docs = dte.Documents.List;
				for (int i = tabs.TabPages.Count - 1; i >= 0; i--)
					if (!docs.Contains((Document)tabs.TabPages[i].Tag))
					{
						// Mono's TabControl fails when the focus leaves a removed last page for it: it goes there first.
						if (tabs.TabPages[i].Contains(ActiveControl))
							ActiveControl = tabs;
						tabs.TabPages.RemoveAt(i);
					}
				foreach (Document d in docs)
				{
					bool shown = false;
					foreach (TabPage p in tabs.TabPages)
						shown |= p.Tag == d;
					if (!shown)
						tabs.TabPages.Add(NewTab(d));
				}
				foreach (TabPage p in tabs.TabPages)
					if (p.Tag == dte.Documents.Active)
						tabs.SelectedTab = p;
			}
			finally
			{
				syncing = false;
			}
			UpdateTitle();
		}

		/// <summary>One tab per visible tool window, hosting its object; no pane while none is visible.</summary>
		void SyncToolWindows()
		{
			IList<Window> windows = dte.Windows.List;
			for (int i = tool_tabs.TabPages.Count - 1; i >= 0; i--)
			{
				TabPage page = tool_tabs.TabPages[i];
				Window w = (Window)page.Tag;
				if (!windows.Contains(w) || !w.Visible)
				{
					// As for the documents' tabs: the focus leaves the page before it goes.
					if (page.Contains(ActiveControl))
						ActiveControl = tool_tabs;
					if (windows.Contains(w))
						while (page.Controls.Count > 0)
							parked.Controls.Add(page.Controls[0]);
					tool_tabs.TabPages.RemoveAt(i);
				}
			}
			foreach (Window w in windows)
			{
				Control c = (Control)w.Object;
				if (tool_windows.Add(w))
				{
					Window window = w;
					w.Activated += delegate { Post(delegate { SelectToolWindow(window); }); };
					c.Dock = DockStyle.Fill;
					parked.Controls.Add(c);
				}
				TabPage page = FindToolTab(w);
				if (page == null && w.Visible)
				{
					page = new TabPage(w.Caption);
					page.Tag = w;
					page.Controls.Add(c);
					tool_tabs.TabPages.Add(page);
				}
				if (page != null && page.Text != w.Caption)
					page.Text = w.Caption;
			}
			tool_windows.IntersectWith(windows);
			tool_tabs.Visible = tool_splitter.Visible = tool_tabs.TabPages.Count > 0;
		}

		TabPage FindToolTab(Window w)
		{
			foreach (TabPage p in tool_tabs.TabPages)
				if (p.Tag == w)
					return p;
			return null;
		}

		void SelectToolWindow(Window w)
		{
			TabPage page = FindToolTab(w);
			if (page != null)
			{
				tool_tabs.SelectedTab = page;
				page.Controls[0].Focus();
			}
		}

		TabPage NewTab(Document d)
		{
			TabPage page = new TabPage(d.Name);
			page.Tag = d;
			page.ToolTipText = d.FullName;
			TextBox box = new TextBox();
			box.Multiline = true;
			box.AcceptsTab = true;
			box.AcceptsReturn = true;
			box.WordWrap = false;
			box.ScrollBars = ScrollBars.Both;
			box.Font = new Font(FontFamily.GenericMonospace, 10);
			box.Dock = DockStyle.Fill;
			box.Text = d.Text;
			box.ReadOnly = d.ReadOnly;
			box.Tag = new int[] { -1, 0, 0 };
			box.TextChanged += delegate
			{
				if (syncing)
					return;
				d.Text = box.Text;
				d.Selection.Select(box.SelectionStart, box.SelectionStart + box.SelectedText.Length);
				box.Tag = new int[] { d.TextDocument.Version, box.SelectionStart, box.SelectedText.Length };
			};
			page.Controls.Add(box);
			return page;
		}

		void UpdateTitle()
		{
			string title = "Microsoft Development Environment [design]";
			if (dte.Solution.IsOpen)
				title = System.IO.Path.GetFileNameWithoutExtension(dte.Solution.FullName) + " - " + title;
			if (dte.Documents.Active != null)
				title += " - " + dte.Documents.Active.Name;
			Text = title;
		}

		void OpenFile()
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Title = "Open File";
				if (dialog.ShowDialog(this) == DialogResult.OK)
					Report(delegate { dte.Documents.Open(dialog.FileName).Activate(); });
			}
		}

		void SaveFile()
		{
			Document d = dte.Documents.Active;
			if (d == null)
				return;
			SyncEditor();
			Report(delegate { d.Save(""); });
		}

		/// <summary>
		/// Debug > Throw Exception / Hit Breakpoint: the program meets an exception (handled: it is
		/// thrown) or a breakpoint at the caret's line of the active document, in the function typed.
		/// </summary>
		void BreakAtCaret(bool exception)
		{
			Document d = dte.Documents.Active;
			if (d == null)
			{
				status_text.Text = "Open the file where the program should break.";
				return;
			}
			SyncEditor();
			string file = d.FullName;
			int line = d.Selection.ActivePoint.Line;
			string[] typed = exception ? Ask("Throw Exception", "Function:", "Program.Main", "Exception:", "System.IO.IOException") : Ask("Hit Breakpoint", "Function:", "Program.Main");
			if (typed == null)
				return;
			Report(delegate
			{
				bool went_on;
				string what;
				if (exception)
				{
					went_on = dte.Debugger.ThrowException(file, line, typed[0], "Common Language Runtime Exceptions", typed[1], 0,
						"An exception of type '" + typed[1] + "' was thrown in " + typed[0] + ".", true);
					what = typed[1] + " thrown";
				}
				else
				{
					went_on = dte.Debugger.HitBreakpoint(file, line, typed[0]);
					what = "Breakpoint hit";
				}
				dte.StatusBar.Text = what + " at " + d.Name + " line " + line + " in " + typed[0] + ": " +
					(went_on ? "the add-in let the run go on." : "stopped in break mode.");
			});
			UpdateStates();
		}

		/// <summary>A small dialog of text boxes (label, initial text, ...); what was typed, or null when cancelled.</summary>
		string[] Ask(string title, params string[] fields)
		{
			using (Form f = new Form())
			{
				f.Text = title;
				f.FormBorderStyle = FormBorderStyle.FixedDialog;
				f.StartPosition = FormStartPosition.CenterParent;
				f.MinimizeBox = f.MaximizeBox = false;
				TextBox[] boxes = new TextBox[fields.Length / 2];
				int y = 12;
				for (int i = 0; i < boxes.Length; i++, y += 30)
				{
					Label label = new Label();
					label.Text = fields[2 * i];
					label.SetBounds(12, y + 3, 80, 20);
					boxes[i] = new TextBox();
					boxes[i].Text = fields[2 * i + 1];
					boxes[i].SetBounds(96, y, 260, 22);
					f.Controls.Add(label);
					f.Controls.Add(boxes[i]);
				}
				Button ok = new Button(), cancel = new Button();
				ok.Text = "OK";
				ok.DialogResult = DialogResult.OK;
				ok.SetBounds(200, y + 6, 75, 25);
				cancel.Text = "Cancel";
				cancel.DialogResult = DialogResult.Cancel;
				cancel.SetBounds(281, y + 6, 75, 25);
				f.Controls.Add(ok);
				f.Controls.Add(cancel);
				f.AcceptButton = ok;
				f.CancelButton = cancel;
				f.ClientSize = new Size(368, y + 43);
				if (f.ShowDialog(this) != DialogResult.OK)
					return null;
				string[] typed = new string[boxes.Length];
				for (int i = 0; i < boxes.Length; i++)
					typed[i] = boxes[i].Text.Trim();
				return typed;
			}
		}

		void CloseFile()
		{
			Document d = dte.Documents.Active;
			if (d == null)
				return;
			vsSaveChanges save = vsSaveChanges.vsSaveChangesNo;
			if (!d.Saved)
			{
				DialogResult r = MessageBox.Show(this, "Save changes to " + d.Name + "?", Text, MessageBoxButtons.YesNoCancel);
				if (r == DialogResult.Cancel)
					return;
				if (r == DialogResult.Yes)
					save = vsSaveChanges.vsSaveChangesYes;
			}
			Report(delegate { d.Close(save); });
		}

		void OpenSolution()
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Title = "Open Solution";
				dialog.Filter = "Solution files (*.sln)|*.sln|All files (*.*)|*.*";
				if (dialog.ShowDialog(this) == DialogResult.OK)
					Report(delegate { dte.Solution.Open(dialog.FileName); });
			}
		}
	}
}
