/*
 * An options page for editing a list of commands, each with a command name, parameters, activation
 * flags and lifetime flags, shown as rows of a ListView. SuckConfig copies clones of the
 * extension's commands into the rows under commands_lock, with each row's Tag holding its clone.
 * Edits made in the detail controls go into the clone in `selected`, and UpdateCurrentItem then
 * redraws that row. PlantConfig gathers the Tags in row order and swaps them in as the extension's
 * new array. Column layout and the sort column are restored through RegistryStore in the
 * constructor and saved in Cleanup, and the picker's command names come from Globals.app.Commands.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using EnvDTE;
using eldanix;
using SmartHelp3.SmartExceptionsExtension;



namespace SmartHelp3.StartupExtension {
	[OptionsIcon("...Startup.bmp")]
	internal sealed class StartupPage: Options {
		System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button up;
		private System.Windows.Forms.Button down;
		private System.Windows.Forms.ImageList imagelist;
		private System.Windows.Forms.ColumnHeader column_command;
		private System.Windows.Forms.ColumnHeader column_parameters;
		private System.Windows.Forms.ColumnHeader column_activated_on;
		private System.Windows.Forms.ColumnHeader column_lifetime;
		private System.Windows.Forms.ListView commands;
		private System.Windows.Forms.TextBox contains;
		private System.Windows.Forms.ListBox commands_all;
		private System.Windows.Forms.TextBox parameters;
		private System.Windows.Forms.Label parameters_label;
		private System.Windows.Forms.CheckBox activation_debug;
		private System.Windows.Forms.CheckBox try_until_executed;
		private System.Windows.Forms.CheckBox activation_design;
		private System.Windows.Forms.CheckBox repeat_infinitely;
		private System.Windows.Forms.TextBox command;
		private System.Windows.Forms.Label command_label;
		private System.Windows.Forms.Label activation_label;
		private System.Windows.Forms.CheckBox activation_startup;
		private System.Windows.Forms.ColumnHeader column_executed;
		private System.Windows.Forms.Button add;
		private System.Windows.Forms.Button remove; 
		private System.Windows.Forms.CheckBox activation_solution_opened;
		private System.Windows.Forms.CheckBox activation_solution_closed;
		private System.Windows.Forms.ToolTip tooltip; 
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// cmds must exist before InitCommands fills it, and the sorter is attached before its
		/// column is restored, so the later Sort calls use the restored column.
		/// </summary>
		public StartupPage(SmartHelpExtension ext): base(ext) {
			InitializeComponent();
			cmds = new ArrayList();
			InitCommands();
			commands.ListViewItemSorter = sorter;
			// The column order and widths and the sort column as the user left them.
			RegistryStore.Restore(this);
			RegistryStore.Restore(sorter);
			// columns is null when nothing was stored yet. It is indexed against commands.Columns,
			// so it is expected to hold at most as many entries as the list has columns.
			if (columns!=null)
				for (int i=0; i<columns.Length; i++) {
					commands.Columns[i].DisplayIndex = columns[i].index;
					commands.Columns[i].Width = columns[i].width;
				}
			// With no row selected yet, this disables and clears every detail control.
			UpdateGUI();
		}

		/// <summary>
		/// The layout is saved whether or not the page was canceled, since it does not depend on
		/// the edited commands.
		/// </summary>
		protected internal override void Cleanup(bool canceled) {
			columns = new ColumnData[commands.Columns.Count];
			for (int i=0; i<columns.Length; i++)
				columns[i] = new ColumnData(commands.Columns[i].DisplayIndex, commands.Columns[i].Width);
			RegistryStore.Store(this);
			RegistryStore.Store(sorter);
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components!=null) components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// The clone held in the single selected row's Tag, or null. Handlers write straight into
		/// it, and the extension's commands stay untouched until PlantConfig.
		/// </summary>
		StartupCommand selected = null;
		ArrayList cmds; // all command's names; filled with InitCommands()
		/// <summary>
		/// Saved so command_TextChanged can undo its red error colors.
		/// </summary>
		readonly Color textbox_back=System.Drawing.SystemColors.Window, textbox_fore=System.Drawing.SystemColors.WindowText;

		/// <summary>
		/// Each row starts with five empty cells so UpdateItem can index columns 0 to 4. Clones
		/// keep the page's edits apart from the live commands.
		/// </summary>
		protected internal override void SuckConfig() {
			commands.BeginUpdate();
			try {
				lock(((Startup)ext).commands_lock) {
					foreach(StartupCommand cmd in ((Startup)ext).commands) {
						ListViewItem t=new ListViewItem( new string[]{"", "", "", "", ""} );
						StartupCommand c = cmd.Clone();
						t.Tag = c;
						t.Checked = c.enabled;
						commands.Items.Add(t);
						UpdateItem(t, c);
					}
				}
				commands.Sort();
			} finally {
				commands.EndUpdate();
			}
		}

		/// <summary>
		/// The array order follows the current row order, which the sorter or the up/down buttons
		/// may have changed. Only the reference swap happens under the lock.
		/// </summary>
		protected internal override void PlantConfig() {
			ArrayList lst=new ArrayList();
			foreach(ListViewItem i in commands.Items)
				lst.Add(i.Tag);
			lock(((Startup)ext).commands_lock)
				((Startup)ext).commands = (lst.ToArray(typeof(StartupCommand))) as StartupCommand[];
		}

		/// <summary>
		/// One entry per list column, holding its DisplayIndex and Width; filled by Cleanup and
		/// restored by RegistryStore.
		/// </summary>
		[SaveInRegistry]
		ColumnData[] columns;
		private void InitializeComponent() {
				this.components = new System.ComponentModel.Container();
				this.commands = new System.Windows.Forms.ListView();
				this.column_command = new System.Windows.Forms.ColumnHeader();
				this.column_parameters = new System.Windows.Forms.ColumnHeader();
				this.column_activated_on = new System.Windows.Forms.ColumnHeader();
				this.column_lifetime = new System.Windows.Forms.ColumnHeader();
				this.column_executed = new System.Windows.Forms.ColumnHeader();
				this.add = new System.Windows.Forms.Button();
				this.remove = new System.Windows.Forms.Button();
				this.contains = new System.Windows.Forms.TextBox();
				this.label1 = new System.Windows.Forms.Label();
				this.commands_all = new System.Windows.Forms.ListBox();
				this.parameters = new System.Windows.Forms.TextBox();
				this.parameters_label = new System.Windows.Forms.Label();
				this.activation_debug = new System.Windows.Forms.CheckBox();
				this.try_until_executed = new System.Windows.Forms.CheckBox();
				this.activation_design = new System.Windows.Forms.CheckBox();
				this.repeat_infinitely = new System.Windows.Forms.CheckBox();
				this.up = new System.Windows.Forms.Button();
				this.imagelist = new System.Windows.Forms.ImageList(this.components);
				this.down = new System.Windows.Forms.Button();
				this.command = new System.Windows.Forms.TextBox();
				this.command_label = new System.Windows.Forms.Label();
				this.activation_label = new System.Windows.Forms.Label();
				this.activation_startup = new System.Windows.Forms.CheckBox();
				this.activation_solution_opened = new System.Windows.Forms.CheckBox();
				this.activation_solution_closed = new System.Windows.Forms.CheckBox();
				this.tooltip = new System.Windows.Forms.ToolTip(this.components);
				this.SuspendLayout();
				// 
				// commands
				// 
				this.commands.AllowColumnReorder = true;
				this.commands.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
					| System.Windows.Forms.AnchorStyles.Left) 
					| System.Windows.Forms.AnchorStyles.Right)));
				this.commands.CheckBoxes = true;
				this.commands.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																							this.column_command,
																							this.column_parameters,
																							this.column_activated_on,
																							this.column_lifetime,
																							this.column_executed});
				this.commands.FullRowSelect = true;
				this.commands.GridLines = true;
				this.commands.HideSelection = false;
				this.commands.Location = new System.Drawing.Point(8, 4);
				this.commands.MultiSelect = false;
				this.commands.Name = "commands";
				this.commands.Size = new System.Drawing.Size(444, 80);
				this.commands.TabIndex = 0;
				this.commands.View = System.Windows.Forms.View.Details;
				this.commands.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.commands_ColumnClick);
				this.commands.SelectedIndexChanged += new System.EventHandler(this.commands_SelectedIndexChanged);
				this.commands.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.commands_ItemCheck);
				// 
				// column_command
				// 
				this.column_command.Text = "Command";
				this.column_command.Width = 150;
				// 
				// column_parameters
				// 
				this.column_parameters.Text = "Parameters";
				this.column_parameters.Width = 100;
				// 
				// column_activated_on
				// 
				this.column_activated_on.Text = "Activated on...";
				this.column_activated_on.Width = 100;
				// 
				// column_lifetime
				// 
				this.column_lifetime.Text = "Lifetime";
				this.column_lifetime.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
				this.column_lifetime.Width = 100;
				// 
				// column_executed
				// 
				this.column_executed.Text = "Already executed";
				this.column_executed.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
				this.column_executed.Width = 80;
				// 
				// add
				// 
				this.add.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
				this.add.FlatStyle = System.Windows.Forms.FlatStyle.System;
				this.add.Location = new System.Drawing.Point(292, 88);
				this.add.Name = "add";
				this.add.Size = new System.Drawing.Size(52, 24);
				this.add.TabIndex = 1;
				this.add.Text = "&Add";
				this.add.Click += new System.EventHandler(this.add_Click);
				// 
				// remove
				// 
				this.remove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
				this.remove.FlatStyle = System.Windows.Forms.FlatStyle.System;
				this.remove.Location = new System.Drawing.Point(352, 88);
				this.remove.Name = "remove";
				this.remove.Size = new System.Drawing.Size(72, 24);
				this.remove.TabIndex = 2;
				this.remove.Text = "&Remove";
				this.remove.Click += new System.EventHandler(this.remove_Click);
				// 
				// contains
				// 
				this.contains.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
					| System.Windows.Forms.AnchorStyles.Right)));
				this.contains.Location = new System.Drawing.Point(192, 92);
				this.contains.MaxLength = 256;
				this.contains.Name = "contains";
				this.contains.Size = new System.Drawing.Size(48, 20);
				this.contains.TabIndex = 6;
				this.contains.Text = "";
				this.contains.TextChanged += new System.EventHandler(this.contains_TextChanged);
				// 
				// label1
				// 
				this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
				this.label1.Location = new System.Drawing.Point(12, 92);
				this.label1.Name = "label1";
				this.label1.Size = new System.Drawing.Size(176, 20);
				this.label1.TabIndex = 5;
				this.label1.Text = "Show commands containing:";
				this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
				// 
				// commands_all
				// 
				this.commands_all.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
					| System.Windows.Forms.AnchorStyles.Right)));
				this.commands_all.HorizontalScrollbar = true;
				this.commands_all.IntegralHeight = false;
				this.commands_all.Location = new System.Drawing.Point(8, 116);
				this.commands_all.Name = "commands_all";
				this.commands_all.Size = new System.Drawing.Size(232, 148);
				this.commands_all.TabIndex = 7;
				this.commands_all.DoubleClick += new System.EventHandler(this.commands_all_DoubleClick);
				// 
				// parameters
				// 
				this.parameters.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
					| System.Windows.Forms.AnchorStyles.Right)));
				this.parameters.Location = new System.Drawing.Point(96, 292);
				this.parameters.Name = "parameters";
				this.parameters.Size = new System.Drawing.Size(144, 20);
				this.parameters.TabIndex = 11;
				this.parameters.Text = "";
				this.parameters.TextChanged += new System.EventHandler(this.parameters_TextChanged);
				// 
				// parameters_label
				// 
				this.parameters_label.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
				this.parameters_label.Location = new System.Drawing.Point(8, 292);
				this.parameters_label.Name = "parameters_label";
				this.parameters_label.Size = new System.Drawing.Size(84, 20);
				this.parameters_label.TabIndex = 10;
				this.parameters_label.Text = "Parameters:";
				this.parameters_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
				// 
				// activation_debug
				// 
				this.activation_debug.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
				this.activation_debug.FlatStyle = System.Windows.Forms.FlatStyle.System;
				this.activation_debug.Location = new System.Drawing.Point(284, 192);
				this.activation_debug.Name = "activation_debug";
				this.activation_debug.Size = new System.Drawing.Size(168, 24);
				this.activation_debug.TabIndex = 15;
				this.activation_debug.Text = "mode change to de&bug";
				this.activation_debug.CheckedChanged += new System.EventHandler(this.activation_debug_CheckedChanged);
				// 
				// try_until_executed
				// 
				this.try_until_executed.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
				this.try_until_executed.FlatStyle = System.Windows.Forms.FlatStyle.System;
				this.try_until_executed.Location = new System.Drawing.Point(268, 268);
				this.try_until_executed.Name = "try_until_executed";
				this.try_until_executed.Size = new System.Drawing.Size(128, 24);
				this.try_until_executed.TabIndex = 18;
				this.try_until_executed.Text = "try until &executed";
				this.tooltip.SetToolTip(this.try_until_executed, "If checked, a command execution will be postponed until the command becomes enabl" +
					"ed.");
				this.try_until_executed.CheckedChanged += new System.EventHandler(this.try_until_executed_CheckedChanged);
				// 
				// activation_design
				// 
				this.activation_design.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
				this.activation_design.FlatStyle = System.Windows.Forms.FlatStyle.System;
				this.activation_design.Location = new System.Drawing.Point(284, 168);
				this.activation_design.Name = "activation_design";
				this.activation_design.Size = new System.Drawing.Size(168, 24);
				this.activation_design.TabIndex = 14;
				this.activation_design.Text = "mode change to &design";
				this.activation_design.CheckedChanged += new System.EventHandler(this.activation_design_CheckedChanged);
				// 
				// repeat_infinitely
				// 
				this.repeat_infinitely.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
				this.repeat_infinitely.FlatStyle = System.Windows.Forms.FlatStyle.System;
				this.repeat_infinitely.Location = new System.Drawing.Point(268, 292);
				this.repeat_infinitely.Name = "repeat_infinitely";
				this.repeat_infinitely.Size = new System.Drawing.Size(72, 24);
				this.repeat_infinitely.TabIndex = 19;
				this.repeat_infinitely.Text = "&repeat";
				this.repeat_infinitely.CheckedChanged += new System.EventHandler(this.repeat_infinitely_CheckedChanged);
				// 
				// up
				// 
				this.up.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
				this.up.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
				this.up.Location = new System.Drawing.Point(432, 88);
				this.up.Name = "up";
				this.up.Size = new System.Drawing.Size(20, 24);
				this.up.TabIndex = 3;
				this.up.Visible = false;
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
				this.down.Location = new System.Drawing.Point(432, 120);
				this.down.Name = "down";
				this.down.Size = new System.Drawing.Size(20, 24);
				this.down.TabIndex = 4;
				this.down.Visible = false;
				this.down.Click += new System.EventHandler(this.down_Click);
				// 
				// command
				// 
				this.command.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
					| System.Windows.Forms.AnchorStyles.Right)));
				this.command.Location = new System.Drawing.Point(96, 268);
				this.command.Name = "command";
				this.command.Size = new System.Drawing.Size(144, 20);
				this.command.TabIndex = 9;
				this.command.Text = "";
				this.command.TextChanged += new System.EventHandler(this.command_TextChanged);
				// 
				// command_label
				// 
				this.command_label.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
				this.command_label.Location = new System.Drawing.Point(8, 268);
				this.command_label.Name = "command_label";
				this.command_label.Size = new System.Drawing.Size(80, 20);
				this.command_label.TabIndex = 8;
				this.command_label.Text = "Command:";
				this.command_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
				// 
				// activation_label
				// 
				this.activation_label.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
				this.activation_label.Location = new System.Drawing.Point(244, 120);
				this.activation_label.Name = "activation_label";
				this.activation_label.Size = new System.Drawing.Size(192, 20);
				this.activation_label.TabIndex = 12;
				this.activation_label.Text = "Command will be activated on:";
				this.activation_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
				// 
				// activation_startup
				// 
				this.activation_startup.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
				this.activation_startup.FlatStyle = System.Windows.Forms.FlatStyle.System;
				this.activation_startup.Location = new System.Drawing.Point(284, 144);
				this.activation_startup.Name = "activation_startup";
				this.activation_startup.Size = new System.Drawing.Size(132, 24);
				this.activation_startup.TabIndex = 13;
				this.activation_startup.Text = "VS.NET\' &startup";
				this.activation_startup.CheckedChanged += new System.EventHandler(this.activation_startup_CheckedChanged);
				// 
				// activation_solution_opened
				// 
				this.activation_solution_opened.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
				this.activation_solution_opened.FlatStyle = System.Windows.Forms.FlatStyle.System;
				this.activation_solution_opened.Location = new System.Drawing.Point(284, 216);
				this.activation_solution_opened.Name = "activation_solution_opened";
				this.activation_solution_opened.Size = new System.Drawing.Size(128, 24);
				this.activation_solution_opened.TabIndex = 16;
				this.activation_solution_opened.Text = "solution &opened";
				this.activation_solution_opened.CheckedChanged += new System.EventHandler(this.activation_solution_opened_CheckedChanged);
				// 
				// activation_solution_closed
				// 
				this.activation_solution_closed.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
				this.activation_solution_closed.FlatStyle = System.Windows.Forms.FlatStyle.System;
				this.activation_solution_closed.Location = new System.Drawing.Point(284, 240);
				this.activation_solution_closed.Name = "activation_solution_closed";
				this.activation_solution_closed.Size = new System.Drawing.Size(124, 24);
				this.activation_solution_closed.TabIndex = 17;
				this.activation_solution_closed.Text = "solution &closed";
				this.activation_solution_closed.CheckedChanged += new System.EventHandler(this.activation_solution_closed_CheckedChanged);
				// 
				// StartupPage
				// 
				this.Controls.Add(this.up);
				this.Controls.Add(this.down);
				this.Controls.Add(this.parameters);
				this.Controls.Add(this.commands_all);
				this.Controls.Add(this.label1);
				this.Controls.Add(this.contains);
				this.Controls.Add(this.add);
				this.Controls.Add(this.commands);
				this.Controls.Add(this.remove);
				this.Controls.Add(this.parameters_label);
				this.Controls.Add(this.activation_debug);
				this.Controls.Add(this.try_until_executed);
				this.Controls.Add(this.activation_design);
				this.Controls.Add(this.repeat_infinitely);
				this.Controls.Add(this.command);
				this.Controls.Add(this.command_label);
				this.Controls.Add(this.activation_label);
				this.Controls.Add(this.activation_startup);
				this.Controls.Add(this.activation_solution_opened);
				this.Controls.Add(this.activation_solution_closed);
				this.Name = "StartupPage";
				this.Size = new System.Drawing.Size(460, 316);
				this.ResumeLayout(false);

		}

		/// <summary>
		/// Multi-select is off, so the count is 0 or 1. UpdateGUI then loads the chosen command
		/// into the detail controls.
		/// </summary>
		private void commands_SelectedIndexChanged(object sender, System.EventArgs e) {
			if (commands.SelectedItems.Count==1)
				selected = commands.SelectedItems[0].Tag as StartupCommand;
			else selected = null;
			UpdateGUI();
		}


		/// <summary>
		/// Orders rows by the text of one cell, compared case-insensitively. Arguments that are not
		/// ListViewItems compare equal.
		/// </summary>
		class Sorter: IComparer {
			[SaveInRegistry]
			public int column = (int)COLUMNS.COMMAND;
			public int Compare(object x, object y) {
				ListViewItem xx=x as ListViewItem,
					yy=y as ListViewItem;
				if (xx==null || yy==null) return 0;
				return CaseInsensitiveComparer.Default.Compare(xx.SubItems[column].Text, yy.SubItems[column].Text);
			}
		}

		Sorter sorter = new Sorter();
		/// <summary>
		/// Each header click sorts ascending by that column; clicking again does not reverse the
		/// order.
		/// </summary>
		private void commands_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e) {
			sorter.column = e.Column;
			commands.Sort();
		}

		/// <summary>
		/// Moves the selected row to index i-1. Modified runs in the finally block, so the page is
		/// marked changed even if the move throws.
		/// </summary>
		private void up_Click(object sender, System.EventArgs e) {
			if (up.Enabled) {
				try {
					int i = commands.SelectedIndices[0];
					ListViewItem t = commands.Items[i];
					commands.Items.RemoveAt(i);
					commands.Items.Insert(i-1, t);
				} finally {
					Modified();
				}
			}
		}

		/// <summary>
		/// Moves the selected row to index i+1, like up_Click.
		/// </summary>
		private void down_Click(object sender, System.EventArgs e) {
			if (down.Enabled) {
				try {
					int i = commands.SelectedIndices[0];
					ListViewItem t = commands.Items[i];
					commands.Items.RemoveAt(i);
					commands.Items.Insert(i+1, t);
				} finally {
					Modified();
				}
			}
		}

		/// <summary>
		/// The new command has the class defaults: enabled, activated on startup, lifetime TRY.
		/// Selecting it raises SelectedIndexChanged, which loads it into the detail controls. Its
		/// cells stay blank until an edit calls UpdateCurrentItem.
		/// </summary>
		private void add_Click(object sender, System.EventArgs e) {
			try {
				commands.BeginUpdate();
				ListViewItem t = new ListViewItem( new string[]{"", "", "", "", ""} );
				t.Tag = new StartupCommand();
				commands.Items.Add(t);
				t.Checked = ((StartupCommand)t.Tag).enabled;
				t.Selected = true;
				commands.Focus();
				Modified();
			} finally {
				commands.EndUpdate();
			}
		}

		/// <summary>
		/// Removing the row also drops its clone, so PlantConfig leaves that command out.
		/// </summary>
		private void remove_Click(object sender, System.EventArgs e) {
			if (commands.SelectedIndices.Count==1) {
				commands.Items.RemoveAt( commands.SelectedIndices[0] );
				Modified();
			}
		}

		/// <summary>
		/// Setting command.Text raises command_TextChanged, which stores the name in the selected
		/// command.
		/// </summary>
		private void commands_all_DoubleClick(object sender, System.EventArgs e) {
			if (selected!=null && commands_all.SelectedItem!=null)
				command.Text = commands_all.SelectedItem.ToString();
		}

		/// <summary>
		/// Case-insensitive substring filter over cmds. For example, "sol" keeps every name
		/// containing "Sol" or "SOL". An empty or all-blank filter lists every name.
		/// </summary>
		private void contains_TextChanged(object sender, System.EventArgs e) {
			try {
				using(new WaitingCursor()) {
					Cursor.Current = Cursors.WaitCursor;
					commands_all.BeginUpdate();
					commands_all.Items.Clear();
					string s = contains.Text.ToLower().Trim();

					if (s.Length>0) {
						ArrayList a = new ArrayList();
						foreach(string i in cmds)
							if (i.ToLower().IndexOf(s)!=-1) a.Add(i);
						commands_all.Items.AddRange(a.ToArray());
					} else
						commands_all.Items.AddRange(cmds.ToArray());
				}
			} finally {
				commands_all.EndUpdate();
			}
		}

		/// <summary>
		/// The trimmed text is stored even when it is not a known name. The check is an exact,
		/// case-sensitive match against cmds, and a miss turns the box red. This handler also runs
		/// when UpdateGUI loads a command into the box.
		/// </summary>
		private void command_TextChanged(object sender, System.EventArgs e) {
			if (selected!=null) {
				selected.command = command.Text.Trim();
				if (cmds.IndexOf(selected.command)==-1) {
					// invalid command name -> show error
					command.BackColor = Color.Red;
					command.ForeColor = Color.White;
				} else {
					command.BackColor = textbox_back;
					command.ForeColor = textbox_fore;
				}
				UpdateCurrentItem();
				Modified();
			} else {
				command.BackColor = textbox_back;
				command.ForeColor = textbox_fore;
			}
		}

		/// <summary>
		/// Names that are null are skipped. The sorted list is shown unfiltered until the filter
		/// box changes.
		/// </summary>
		private void InitCommands() {
			foreach(EnvDTE.Command c in Globals.app.Commands)
				if (c.Name!=null) cmds.Add(c.Name);
			cmds.Sort();
			commands_all.Items.AddRange(cmds.ToArray());
		}

		private void parameters_TextChanged(object sender, System.EventArgs e) {
			if (selected!=null) {
				selected.parameters = parameters.Text.Trim();
				UpdateCurrentItem();
				Modified();
			}
		}

		/// <summary>
		/// Clears the flag's bit, then sets it again if the box is checked. For example, activation
		/// 9 (startup|solution opened) with startup unchecked becomes 8. UpdateGUI runs afterwards
		/// so repeat_infinitely follows activation_startup's enabled state.
		/// </summary>
		private void activation_startup_CheckedChanged(object sender, System.EventArgs e) {
			if (selected!=null) {
				Utils.DisableCheckedSingleton(new CheckBox[]{activation_startup, activation_design, activation_debug, activation_solution_opened, activation_solution_closed});
				selected.activation &= ~ACTIVATION.VSNET_STARTUP;
				if (activation_startup.Checked) selected.activation |= ACTIVATION.VSNET_STARTUP;
				Modified();
				UpdateCurrentItem();
				UpdateGUI();
			}
		}

		/// <summary>
		/// Same clear-then-set pattern for the design-mode bit (2).
		/// </summary>
		private void activation_design_CheckedChanged(object sender, System.EventArgs e) {
			if (selected!=null) {
				Utils.DisableCheckedSingleton(new CheckBox[]{activation_startup, activation_design, activation_debug, activation_solution_opened, activation_solution_closed});
				selected.activation &= ~ACTIVATION.MODE_CHANGE_DESIGN;
				if (activation_design.Checked) selected.activation |= ACTIVATION.MODE_CHANGE_DESIGN;
				Modified();
				UpdateCurrentItem();
				UpdateGUI();
			}
		}

		/// <summary>
		/// Same pattern for the debug-mode bit (4).
		/// </summary>
		private void activation_debug_CheckedChanged(object sender, System.EventArgs e) {
			if (selected!=null) {
				Utils.DisableCheckedSingleton(new CheckBox[]{activation_startup, activation_design, activation_debug, activation_solution_opened, activation_solution_closed});
				selected.activation &= ~ACTIVATION.MODE_CHANGE_DEBUG;
				if (activation_debug.Checked) selected.activation |= ACTIVATION.MODE_CHANGE_DEBUG;
				Modified();
				UpdateCurrentItem();
				UpdateGUI();
			}
		}

		/// <summary>
		/// Same pattern for the solution-opened bit (8).
		/// </summary>
		private void activation_solution_opened_CheckedChanged(object sender, System.EventArgs e) {
			if (selected!=null) {
				Utils.DisableCheckedSingleton(new CheckBox[]{activation_startup, activation_design, activation_debug, activation_solution_opened, activation_solution_closed});
				selected.activation &= ~ACTIVATION.SOLUTION_OPENED;
				if (activation_solution_opened.Checked) selected.activation |= ACTIVATION.SOLUTION_OPENED;
				Modified();
				UpdateCurrentItem();
				UpdateGUI();
			}
		}

		/// <summary>
		/// Same pattern for the solution-closed bit (16).
		/// </summary>
		private void activation_solution_closed_CheckedChanged(object sender, System.EventArgs e) {
			if (selected!=null) {
				Utils.DisableCheckedSingleton(new CheckBox[]{activation_startup, activation_design, activation_debug, activation_solution_opened, activation_solution_closed});
				selected.activation &= ~ACTIVATION.SOLUTION_CLOSED;
				if (activation_solution_closed.Checked) selected.activation |= ACTIVATION.SOLUTION_CLOSED;
				Modified();
				UpdateCurrentItem();
				UpdateGUI();
			}
		}

		/// <summary>
		/// Lifetime flags take the same clear-then-set pattern but need no UpdateGUI, since no
		/// enabled state depends on them.
		/// </summary>
		private void try_until_executed_CheckedChanged(object sender, System.EventArgs e) {
			if (selected!=null) {
				selected.lifetime &= ~LIFETIME.TRY;
				if (try_until_executed.Checked) selected.lifetime |= LIFETIME.TRY;
				Modified();
				UpdateCurrentItem();
			}
		}

		/// <summary>
		/// REPEAT is bit 2, so lifetime 1 (TRY) with repeat checked becomes 3.
		/// </summary>
		private void repeat_infinitely_CheckedChanged(object sender, System.EventArgs e) {
			if (selected!=null) {
				selected.lifetime &= ~LIFETIME.REPEAT;
				if (repeat_infinitely.Checked) selected.lifetime |= LIFETIME.REPEAT;
				Modified();
				UpdateCurrentItem();
			}
		}

		/// <summary>
		/// The toggled row is selected first so the update hits it and not another row. e.NewValue
		/// is read because the item's Checked still holds the old state while ItemCheck runs.
		/// </summary>
		private void commands_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e) {
			commands.Items[e.Index].Selected = true;
			if (commands.SelectedItems.Count==1) {
				((StartupCommand)commands.SelectedItems[0].Tag).enabled = e.NewValue==CheckState.Checked;
				Modified();
			}
		}


		#region Gui handling

		/// <summary>
		/// modify_disabled is pushed while the controls are assigned, because each assignment
		/// raises the change handlers above. Enabled states are set before the values are loaded.
		/// </summary>
		private void UpdateGUI() {
			modify_disabled.Push(true);
			if (selected!=null) {
				remove.Enabled = true;

				command_label.Enabled = true;
				command.Enabled = true;
				parameters_label.Enabled = true;
				parameters.Enabled = true;
				activation_label.Enabled = true;
				Utils.DisableCheckedSingleton(new CheckBox[]{activation_startup, activation_design, activation_debug, activation_solution_opened, activation_solution_closed});
				try_until_executed.Enabled = true;
				// Repeat is only offered while the startup box is enabled.
				repeat_infinitely.Enabled = activation_startup.Enabled;
				command.Text = selected.command;
				parameters.Text = selected.parameters;
				activation_startup.Checked = (selected.activation&ACTIVATION.VSNET_STARTUP)!=0;
				activation_design.Checked = (selected.activation&ACTIVATION.MODE_CHANGE_DESIGN)!=0;
				activation_debug.Checked = (selected.activation&ACTIVATION.MODE_CHANGE_DEBUG)!=0;
				activation_solution_opened.Checked = (selected.activation&ACTIVATION.SOLUTION_OPENED)!=0;
				activation_solution_closed.Checked = (selected.activation&ACTIVATION.SOLUTION_CLOSED)!=0;
				try_until_executed.Checked = (selected.lifetime&LIFETIME.TRY)!=0;
				repeat_infinitely.Checked = (selected.lifetime&LIFETIME.REPEAT)!=0;
			} else {
				remove.Enabled = false;
				up.Enabled = false;
				down.Enabled = false;

				command_label.Enabled = false;
				command.Enabled = false;
				parameters_label.Enabled = false;
				parameters.Enabled = false;
				activation_label.Enabled = false;
				activation_startup.Enabled = false;
				activation_design.Enabled = false;
				activation_debug.Enabled = false;
				activation_solution_opened.Enabled = false;
				activation_solution_closed.Enabled = false;
				try_until_executed.Enabled = false;
				repeat_infinitely.Enabled = false;

				command.Text = "";
				parameters.Text = "";
				activation_startup.Checked = false;
				activation_design.Checked = false;
				activation_debug.Checked = false;
				activation_solution_opened.Checked = false;
				activation_solution_closed.Checked = false;
				try_until_executed.Checked = false;
				repeat_infinitely.Checked = false;
			}
			modify_disabled.Pop();
		}

		/// <summary>
		/// Needs both a selected command and exactly one selected row, so the pair always refers to
		/// the same entry.
		/// </summary>
		private void UpdateCurrentItem() {
			if (selected!=null && commands.SelectedItems.Count==1)
				UpdateItem(commands.SelectedItems[0], selected);
		}

		/// <summary>
		/// The parameter shadows the `selected` field. For example, activation 6 gives "design,
		/// debug". Lifetime 0 gives "-", and lifetime 3 gives "try, repeat".
		/// </summary>
		private void UpdateItem(ListViewItem item, StartupCommand selected) {
			item.SubItems[(int)COLUMNS.COMMAND].Text = selected.command;
			item.SubItems[(int)COLUMNS.PARAMETERS].Text = selected.parameters;
			ArrayList a = new ArrayList();
			if ((selected.activation&ACTIVATION.VSNET_STARTUP)!=0) a.Add("startup");
			if ((selected.activation&ACTIVATION.MODE_CHANGE_DESIGN)!=0) a.Add("design");
			if ((selected.activation&ACTIVATION.MODE_CHANGE_DEBUG)!=0) a.Add("debug");
			if ((selected.activation&ACTIVATION.SOLUTION_OPENED)!=0) a.Add("solution opened");
			if ((selected.activation&ACTIVATION.SOLUTION_CLOSED)!=0) a.Add("solution closed");
			item.SubItems[(int)COLUMNS.ACTIVATION].Text = Utils.FormList(a.ToArray(typeof(string)) as string[], ", ");
			a.Clear();
			if ((selected.lifetime&LIFETIME.TRY)!=0) a.Add("try");
			if ((selected.lifetime&LIFETIME.REPEAT)!=0) a.Add("repeat");
			if (a.Count>0) item.SubItems[(int)COLUMNS.LIFETIME].Text = Utils.FormList(a.ToArray(typeof(string)) as string[], ", ");
			else item.SubItems[(int)COLUMNS.LIFETIME].Text = "-";
			item.SubItems[(int)COLUMNS.ALREADY_EXECUTED].Text = selected.already_executed? "yes":"no";
		}

		#endregion

		/// <summary>
		/// Fields marked DontStore hold state that is not persisted. Clone is a memberwise copy,
		/// and every field is a string, enum or bool, so edits to a clone do not reach the
		/// original.
		/// </summary>
		[StoreLikeStruct]
		internal class StartupCommand {
			public string command = "";
			public string parameters = "";
			public ACTIVATION activation = ACTIVATION.VSNET_STARTUP;
			public LIFETIME lifetime = LIFETIME.TRY;
			[DontStore]
			public bool already_executed = false;
			public bool enabled = true;
			[DontStore]
			public bool ready = false;

			public StartupCommand Clone() {
				return (StartupCommand)MemberwiseClone();
			}
		}

		/// <summary>
		/// One bit per activation event, so a command may hold several at once.
		/// </summary>
		[Flags]
		internal enum ACTIVATION {
			VSNET_STARTUP = 1,
			MODE_CHANGE_DESIGN = 2,
			MODE_CHANGE_DEBUG = 4,
			SOLUTION_OPENED = 8,
			SOLUTION_CLOSED = 16,
		}

		/// <summary>
		/// Cell indices; they must match the order of the columns added in InitializeComponent.
		/// </summary>
		private enum COLUMNS {
			COMMAND = 0,
			PARAMETERS = 1,
			ACTIVATION = 2,
			LIFETIME = 3,
			ALREADY_EXECUTED = 4,
		}

		/// <summary>
		/// TRY and REPEAT are independent bits, so zero, one or both may be set.
		/// </summary>
		[Flags]
		internal enum LIFETIME {
			TRY = 1,
			REPEAT = 2,
		}
	}

}
