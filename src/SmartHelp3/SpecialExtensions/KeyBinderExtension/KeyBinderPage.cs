/*
 * An options page that lists every extension's key bindings in a scrolling panel, with a combo box
 * to jump to a group or command and buttons to assign or reset everything. Init sorts the
 * extensions, reloads saved keys and enable flags into the shared hashtables, then stacks one
 * KeyBindGroup per extension and records each group's and each binding's Y offset in the combo.
 * Cleanup saves only the keys that differ from their defaults, together with every enable flag and
 * the scroll offset. A timer re-checks the keyboard mapping scheme twice a second and shows or
 * clears an error icon beside a placeholder label.
 */
using System;
using System.Timers;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.Collections;
using System.Runtime.InteropServices;
using SmartHelp3;
using eldanix;

namespace SmartHelp3.SpecialExtensions.KeyBinderExtension
{
	[OptionsIcon("...KeyBinder.bmp")]
	[SpecialOptionPage()]
	internal sealed class KeyBinderPage : Options
	{
		System.Windows.Forms.Panel panel;
		private System.Windows.Forms.Button assign_all;
		private System.Windows.Forms.Button reset_all;
		private System.Windows.Forms.ErrorProvider keyboard_scheme_error;
		private System.Timers.Timer timer;
		private System.Windows.Forms.Label error_placeholder;
		private System.Windows.Forms.ComboBox combo;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Keyed by command string. FlushState compares current_keys against default_keys, and
		/// enables holds the group flags read and written by KeyBindGroup.
		/// </summary>
		internal readonly Hashtable		default_keys	= new Hashtable();
		internal readonly Hashtable		current_keys	= new Hashtable();
		internal readonly Hashtable		enables			= new Hashtable();

		[SaveInRegistry()]
		int								scroller_vertical_pos
										= 0;

		KeyBindGroup[]					keybindgroups;

		public KeyBinderPage(SmartHelpExtension ext) : base(ext)
		{
			// Loads the [SaveInRegistry] scroll offset before the controls exist;
			// KeyBinderPage_Load applies it later.
			RegistryStore.Restore(this);
			this.ext = ext;

			InitializeComponent();

			keyboard_scheme_error.ContainerControl = this;
		}

		internal readonly SmartHelpExtension ext;

		public void Init(KeyBindExtensionData[] kbeds)
		{
			// Sorts the caller's array in place, by extension name.
			Array.Sort(kbeds, new KeyBindExtensionData.Comparer());
			// Must run before the groups are built, since each KeyBindGroup constructor reads its
			// flag from enables.
			RestoreState();

			int	y = 0;
			panel.SuspendLayout();
			ArrayList	groups = new ArrayList();
			foreach(KeyBindExtensionData kbed in kbeds)
			{
				KeyBindGroup	group = new KeyBindGroup(this, kbed);
				group.Location = new Point(0, y);
				group.Width = panel.Width;
				group.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				y += group.Size.Height;
				groups.Add(group);

				// The group entry stores the group's panel offset. Each child entry stores its
				// row's offset within the group, and ComboEntry.y adds the two together.
				ComboEntry	cte = new ComboEntry(kbed.ext.Name, group.Location.Y);
				combo.Items.Add(cte);

				foreach(KeyBindData kbd in kbed.keybinds)
				{
					string	x = kbd.command;
					// Trims the namespace prefix for display only, so "SmartHelp3.Foo" is listed
					// as "Foo".
					if(x.StartsWith("SmartHelp3.")) x = x.Substring("SmartHelp3.".Length);
					combo.Items.Add(new ComboEntry(cte, x, kbd.control.Location.Y));
				}
			}
			keybindgroups = groups.ToArray(typeof(KeyBindGroup)) as KeyBindGroup[];
			if(keybindgroups.Length > 0)
			{
				// Guarded here, unlike in KeyBindGroup, so an empty list of extensions builds an
				// empty page.
				keybindgroups[keybindgroups.Length-1].separator.Visible = false;
			}

			panel.Controls.AddRange(keybindgroups);
			if(combo.Items.Count > 0)
			{
				// Raises combo_SelectedIndexChanged, which scrolls the panel to the first group.
				combo.SelectedIndex = 0;
			}
			panel.ResumeLayout();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				// Disposed separately because the timer was not created inside components.
				if(timer != null)
				{
					timer.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		internal protected override void Cleanup(bool canceled)
		{
			// Init restores the saved state only when the page is first shown; a page never shown
			// holds none of it, and flushing it would store empty keys over the saved ones.
			if(keybindgroups == null)
				return;

			FlushState();

			// AutoScrollPosition reports a scrolled panel as a negative Y, and setting it takes a
			// positive one. For example, scrolling down 120 pixels reads as -120 and is stored as
			// 120 for KeyBinderPage_Load.
			scroller_vertical_pos = Math.Abs(panel.AutoScrollPosition.Y);
			RegistryStore.Store(this);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		void InitializeComponent()
		{ 
			this.panel = new System.Windows.Forms.Panel();
			this.assign_all = new System.Windows.Forms.Button();
			this.reset_all = new System.Windows.Forms.Button();
			this.keyboard_scheme_error = new System.Windows.Forms.ErrorProvider();
			this.timer = new System.Timers.Timer();
			this.error_placeholder = new System.Windows.Forms.Label();
			this.combo = new System.Windows.Forms.ComboBox();
			((System.ComponentModel.ISupportInitialize)(this.timer)).BeginInit();
			this.SuspendLayout();
			// 
			// panel
			// 
			this.panel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.panel.AutoScroll = true;
			this.panel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel.Location = new System.Drawing.Point(8, 32);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(280, 68);
			this.panel.TabIndex = 1;
			// 
			// assign_all
			// 
			this.assign_all.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.assign_all.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.assign_all.Location = new System.Drawing.Point(204, 104);
			this.assign_all.Name = "assign_all";
			this.assign_all.Size = new System.Drawing.Size(80, 23);
			this.assign_all.TabIndex = 4;
			this.assign_all.Text = "&Assign all";
			this.assign_all.Click += new System.EventHandler(this.assign_all_Click);
			// 
			// reset_all
			// 
			this.reset_all.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.reset_all.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.reset_all.Location = new System.Drawing.Point(112, 104);
			this.reset_all.Name = "reset_all";
			this.reset_all.Size = new System.Drawing.Size(80, 23);
			this.reset_all.TabIndex = 3;
			this.reset_all.Text = "&Reset all";
			this.reset_all.Click += new System.EventHandler(this.reset_all_Click);
			// 
			// keyboard_scheme_error
			// 
			this.keyboard_scheme_error.DataMember = null;
			// 
			// timer
			// 
			this.timer.Enabled = true;
			this.timer.Interval = 500;
			this.timer.SynchronizingObject = this;
			this.timer.Elapsed += new System.Timers.ElapsedEventHandler(this.timer_Elapsed);
			// 
			// error_placeholder
			// 
			this.error_placeholder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.error_placeholder.Location = new System.Drawing.Point(8, 104);
			this.error_placeholder.Name = "error_placeholder";
			this.error_placeholder.Size = new System.Drawing.Size(12, 20);
			this.error_placeholder.TabIndex = 2;
			// 
			// combo
			// 
			this.combo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.combo.IntegralHeight = false;
			this.combo.Location = new System.Drawing.Point(8, 4);
			this.combo.Name = "combo";
			this.combo.Size = new System.Drawing.Size(280, 24);
			this.combo.TabIndex = 0;
			this.combo.SelectedIndexChanged += new System.EventHandler(this.combo_SelectedIndexChanged);
			// 
			// KeyBinderPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
															 this.combo,
															 this.error_placeholder,
															 this.assign_all,
															 this.panel,
															 this.reset_all});
			this.Name = "KeyBinderPage";
			this.Size = new System.Drawing.Size(296, 132);
			this.Load += new System.EventHandler(this.KeyBinderPage_Load);
			((System.ComponentModel.ISupportInitialize)(this.timer)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		public override string ToString()
		{
			return "Key binder";
		}

		void FlushState()
		{
			State2	state = new State2();
			ArrayList	list = new ArrayList();
			foreach(DictionaryEntry e in current_keys)
			{
				string	command	= e.Key as string;
				string	key		= e.Value as string;
				object	v;
				// Saves a binding only if its command has no default or its key differs, ignoring
				// case. A current "ctrl+k" against the default "Ctrl+K" is therefore dropped.
				if(!eldanix.myHashtable.Get(default_keys, command, out v)
					|| CaseInsensitiveComparer.Default.Compare(key, v) != 0)
				{
					list.Add(new State2.StringKeysPair(command, key));
				}
			}
			state.current_keys = list.ToArray(typeof(State2.StringKeysPair)) as State2.StringKeysPair[];

			list.Clear();
			foreach(DictionaryEntry e in enables)
			{
				// Flags are saved as plain strings, for example "Name$% = FALSE", which
				// RestoreState parses by suffix.
				list.Add((e.Key as string) + ((bool)e.Value ? " = TRUE" : " = FALSE"));
			}
			state.enables = list.ToArray(typeof(string)) as string[];

			RegistryStore.Store(state);
		}

		void RestoreState()
		{
			State2	state = new State2();
			RegistryStore.Restore(state);

			// Saved pairs overwrite any entry for the same command. Both arrays start empty, so an
			// unfilled State2 changes nothing.
			foreach(State2.StringKeysPair ske in state.current_keys)
			{
				current_keys[ske.command] = ske.key;
			}

			foreach(string e in state.enables)
			{
				if(e.EndsWith(" = TRUE"))
				{
					// 7 and 8 are the lengths of " = TRUE" and " = FALSE". A string with neither
					// suffix is skipped.
					enables[e.Substring(0, e.Length-7)] = true;
				}
				else if(e.EndsWith(" = FALSE"))
				{
					enables[e.Substring(0, e.Length-8)] = false;
				}
			}
		}

		/// <summary>
		/// The persisted form of the page's tables, stored through RegistryStore as a separate
		/// object with its own [SaveInRegistry] fields.
		/// </summary>
		private sealed class State2
		{
			[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto, Pack=1)]
			[ComVisible(false)]
			public struct StringKeysPair
			{
				public string command;
				public string key;
				public StringKeysPair(string command, string key)
				{
					this.command	= command;
					this.key		= key;
				}
			}

			[SaveInRegistry()]
			public StringKeysPair[]			current_keys = new StringKeysPair[]{};
			[SaveInRegistry()]
			public string[]					enables = new string[]{};
		}

		private void assign_all_Click(object sender, System.EventArgs e)
		{
			foreach(KeyBindGroup g in keybindgroups)
			{
				g.AssignKey();
			}
		}

		private void reset_all_Click(object sender, EventArgs e)
		{
			foreach(KeyBindGroup g in keybindgroups)
			{
				g.ResetKey();
			}
		}

		internal Hashtable	getkeybindings_cache	= null;

		private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// SynchronizingObject is this page, so the handler runs on the UI thread. Passing an
			// empty string clears the error icon.
			keyboard_scheme_error.SetError(
				error_placeholder,
				!KeyBinder.IsCustomKeyboardMappingScheme() ? KeyBinder.MAPPING_SCHEME_PROBLEM : "");
		}

		private void combo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ComboEntry	x = combo.SelectedItem as ComboEntry;
			if(x != null)
			{
				// Scrolls so that the chosen group or command sits at the top, offset by the
				// panel's AutoScrollMargin.
				panel.AutoScrollPosition = new Point(0, x.y + panel.AutoScrollMargin.Height);
			}
		}

		private void KeyBinderPage_Load(object sender, System.EventArgs e)
		{
		    panel.AutoScrollPosition = new Point(0, scroller_vertical_pos);
		}

		/// <summary>
		/// A group entry has a null parent; a command entry is indented by four spaces and holds
		/// its position relative to its group.
		/// </summary>
		private sealed class ComboEntry
		{
			public readonly string			name;
			public readonly int				pos;
			public readonly ComboEntry		parent;

			public ComboEntry(string name, int pos)
			{
				this.name		= name;
				this.pos		= pos;
				this.parent		= null;
			}

			public ComboEntry(ComboEntry parent, string name, int pos)
			{
				this.name		= name;
				this.pos		= pos;
				this.parent		= parent;
			}

			public override string ToString()
			{
				return (parent != null ? "    " : "") + name;
			}

			public int y
			{
				get
				{
					// For example, a group at 96 with a command row at 44 gives 140.
					return pos + (parent != null ? parent.pos : 0);
				}
			}
		}
	}
}
