/*
 * A single row of the key binder options page. It looks up a DTE command by name, restores the
 * row's enabled flag and hotkey from tables held by the group's owner, and shows the command's
 * current bindings and which command already owns the chosen key. Those tables are keyed by the
 * path FormCommandPath builds, so the command must be resolved before any table is touched. Assign
 * writes a Global binding and drops the shared reverse-lookup cache, and Reset brings back the
 * default key recorded at construction.
 */
using System;
using EnvDTE;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Specialized;
using eldanix;

namespace SmartHelp3.SpecialExtensions.KeyBinderExtension
{
	sealed internal class KeyBind : KBUserControl
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.CheckBox enabled;
		private System.Windows.Forms.Button assign;
		private eldanix.Hotkey2 hotkey;
		private System.Windows.Forms.TextBox description;
		private System.Windows.Forms.Label name;
		private System.Windows.Forms.Panel panel;
		internal System.Windows.Forms.Label separator;
		private System.Windows.Forms.TextBox currently_assigned;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox currently_assigned_command;
		private System.Windows.Forms.Button reset;
		private readonly Command command;
		internal readonly KeyBindGroup parent;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private KeyBind() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		public KeyBind(KeyBindGroup parent, KeyBindData kb) : this(parent, kb.initially_enabled, kb.command, kb.default_hotkey, kb.description) {}

		public KeyBind(KeyBindGroup parent, bool initially_enabled, string command, string default_key, string description) : this() {
			this.parent = parent;
			// If any step throws, the row is left unchecked and its checkbox is locked.
			// enabled_CheckedChanged then skips the table write whenever command is still null.
			try {
				this.command = ((_DTE) Globals.app).Commands.Item(command, -1);
				name.Text = this.command.Name;
				object res = initially_enabled;
				myHashtable.GetTransparent(parent.parent.enables, FormCommandPath(), ref res);
				enabled.Checked = (bool) res;
				// Called directly because setting Checked to its current value raises no
				// CheckedChanged, so the panel state and the enables entry would otherwise stay
				// unsynced.
				enabled_CheckedChanged(this, null);
				// The default is stored before the current key is read, so ResetKey can restore it
				// later even when the user's stored key differs.
				parent.parent.default_keys[FormCommandPath()] = default_key;
				object key = default_key;
				myHashtable.GetTransparent(parent.parent.current_keys, FormCommandPath(), ref key);
				hotkey.value = (string) key;
				hotkey_HotkeyChanged();
				this.description.Text = description;
			} catch {
				enabled.Checked = false;
				enabled.Enabled = false;
				enabled_CheckedChanged(this, null);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.enabled = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.assign = new System.Windows.Forms.Button();
			this.hotkey = new eldanix.Hotkey2();
			this.label2 = new System.Windows.Forms.Label();
			this.description = new System.Windows.Forms.TextBox();
			this.name = new System.Windows.Forms.Label();
			this.panel = new System.Windows.Forms.Panel();
			this.currently_assigned = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.currently_assigned_command = new System.Windows.Forms.TextBox();
			this.reset = new System.Windows.Forms.Button();
			this.separator = new System.Windows.Forms.Label();
			this.panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// enabled
			// 
			this.enabled.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.enabled.Location = new System.Drawing.Point(4, 6);
			this.enabled.Name = "enabled";
			this.enabled.Size = new System.Drawing.Size(20, 20);
			this.enabled.TabIndex = 0;
			this.enabled.CheckedChanged += new System.EventHandler(this.enabled_CheckedChanged);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(4, 52);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(204, 20);
			this.label1.TabIndex = 4;
			this.label1.Text = "Key currently assigned to:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// assign
			// 
			this.assign.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.assign.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.assign.Location = new System.Drawing.Point(224, 28);
			this.assign.Name = "assign";
			this.assign.Size = new System.Drawing.Size(75, 20);
			this.assign.TabIndex = 3;
			this.assign.Text = "Assign";
			this.assign.Click += new System.EventHandler(this.assign_Click);
			// 
			// hotkey
			// 
			this.hotkey.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.hotkey.HideSelection = true;
			this.hotkey.Location = new System.Drawing.Point(0, 28);
			this.hotkey.Name = "hotkey";
			this.hotkey.Size = new System.Drawing.Size(136, 20);
			this.hotkey.TabIndex = 1;
			this.hotkey.value = "None";
			this.hotkey.HotkeyChanged += new eldanix.Utils.NullaryFunction(this.hotkey_HotkeyChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(4, 100);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(204, 20);
			this.label2.TabIndex = 8;
			this.label2.Text = "Description:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// description
			// 
			this.description.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.description.Location = new System.Drawing.Point(208, 100);
			this.description.Name = "description";
			this.description.ReadOnly = true;
			this.description.Size = new System.Drawing.Size(92, 20);
			this.description.TabIndex = 9;
			this.description.Text = "description";
			// 
			// name
			// 
			this.name.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.name.Location = new System.Drawing.Point(4, 4);
			this.name.Name = "name";
			this.name.Size = new System.Drawing.Size(296, 20);
			this.name.TabIndex = 0;
			this.name.Text = "name";
			this.name.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panel
			// 
			this.panel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.panel.Controls.AddRange(new System.Windows.Forms.Control[] {
																				this.label2,
																				this.name,
																				this.assign,
																				this.description,
																				this.hotkey,
																				this.label1,
																				this.currently_assigned,
																				this.label3,
																				this.currently_assigned_command,
																				this.reset});
			this.panel.Location = new System.Drawing.Point(24, 4);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(300, 124);
			this.panel.TabIndex = 0;
			// 
			// currently_assigned
			// 
			this.currently_assigned.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.currently_assigned.Location = new System.Drawing.Point(208, 76);
			this.currently_assigned.Name = "currently_assigned";
			this.currently_assigned.ReadOnly = true;
			this.currently_assigned.Size = new System.Drawing.Size(92, 20);
			this.currently_assigned.TabIndex = 7;
			this.currently_assigned.Text = "currently_assigned";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(4, 76);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(204, 20);
			this.label3.TabIndex = 6;
			this.label3.Text = "Command currently assigned to:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// currently_assigned_command
			// 
			this.currently_assigned_command.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.currently_assigned_command.Location = new System.Drawing.Point(208, 52);
			this.currently_assigned_command.Name = "currently_assigned_command";
			this.currently_assigned_command.ReadOnly = true;
			this.currently_assigned_command.Size = new System.Drawing.Size(92, 20);
			this.currently_assigned_command.TabIndex = 5;
			this.currently_assigned_command.Text = "currently_assigned_command";
			// 
			// reset
			// 
			this.reset.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.reset.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.reset.Location = new System.Drawing.Point(144, 28);
			this.reset.Name = "reset";
			this.reset.Size = new System.Drawing.Size(75, 20);
			this.reset.TabIndex = 2;
			this.reset.Text = "Reset";
			this.reset.Click += new System.EventHandler(this.reset_Click);
			// 
			// separator
			// 
			this.separator.Anchor = (((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.separator.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.separator.Enabled = false;
			this.separator.Location = new System.Drawing.Point(32, 136);
			this.separator.Name = "separator";
			this.separator.Size = new System.Drawing.Size(284, 2);
			this.separator.TabIndex = 1;
			this.separator.Text = "label3";
			// 
			// KeyBind
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		   this.separator,
																		   this.panel,
																		   this.enabled});
			this.Name = "KeyBind";
			this.Size = new System.Drawing.Size(328, 140);
			this.panel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void enabled_CheckedChanged(object sender, System.EventArgs e) {
			panel.Enabled = enabled.Checked;
			// FormCommandPath dereferences command, hence the null guard.
			if (command != null) parent.parent.enables[FormCommandPath()] = enabled.Checked;
		}
		
		private void hotkey_HotkeyChanged() {
			parent.parent.current_keys[FormCommandPath()] = hotkey.value;
			// "None" is the hotkey control's value for no key, and there is nothing to assign
			// then.
			assign.Enabled = hotkey.value != "None";
			if (command != null) {
				string cur_binds = "";
				object[] bindings = command.Bindings as object[];
				if (bindings == null) bindings = new object[0];
				// Each binding such as "Global::Ctrl+K" is shown as "Global: Ctrl+K". The entries
				// are joined with "; ", the trailing separator is trimmed, and an empty list shows
				// "none".
				foreach (string i in bindings) cur_binds += i.Replace("::", ": ") + "; ";
				if (cur_binds.Length > 0) cur_binds = cur_binds.TrimEnd(';', ' ');
				else cur_binds = "none";
				currently_assigned.Text = cur_binds;
				object res = "none";
				switch (hotkey.value) {
					case "None":
						break;
					default:
						// The reverse table maps key text to a command name. res stays "none" when
						// the key is unbound or is "None".
						myHashtable.GetTransparent(GetKeyBindings(), hotkey.value, ref res);
						break;
				}
				currently_assigned_command.Text = (string) res;
			}
		}

		private void assign_Click(object sender, System.EventArgs e) {
			AssignKey();
		}

		private void reset_Click(object sender, System.EventArgs e) {
			ResetKey();
		}

		public override void AssignKey() {
			if (enabled.Checked && assign.Enabled && command != null) {
				string i = hotkey.value;
				if (i != "None") {
					try {
						// This sets the command's bindings to one Global binding, and an exception
						// here is swallowed, so the displayed boxes keep their old values.
						command.Bindings = "Global::" + i;
						// The shared lookup cache is dropped so that the boxes, refreshed here,
						// show the new binding.
						parent.parent.getkeybindings_cache = null;
						hotkey_HotkeyChanged();
					} catch {}
				}
			}
		}

		public override void ResetKey() {
			if (enabled.Checked && reset.Enabled && command != null) {
				object i = "None";
				myHashtable.GetTransparent(parent.parent.default_keys, FormCommandPath(), ref i);
				hotkey.value = (string) i;
				hotkey_HotkeyChanged();
			}
		}

		private string FormCommandPath() {
			// Rows of different extensions sharing a command name stay distinct because the
			// extension name comes first.
			return parent.ext.Name + "$$" + command.Name;
		}

		private Hashtable GetKeyBindings() {
			// The table is built once and shared by every row until AssignKey clears it, and it
			// ignores case when matching key text.
			if (parent.parent.getkeybindings_cache == null) {
				Hashtable res = CollectionsUtil.CreateCaseInsensitiveHashtable();
				foreach (Command i in ((_DTE) Globals.app).Commands) {
					try {
						object[] bindings = i.Bindings as object[];
						if (bindings == null) continue;
						foreach (string j in bindings) {
							int y = j.IndexOf(':');
							// For "Global::Ctrl+K", y is 6 and Substring(8) gives "Ctrl+K". A
							// later command holding the same key overwrites an earlier one.
							if (y != -1) res[j.Substring(y + 2)] = i.Name;
						}
					} catch {}
				}
				parent.parent.getkeybindings_cache = res;
			}
			return parent.parent.getkeybindings_cache;
		}
	}
}
