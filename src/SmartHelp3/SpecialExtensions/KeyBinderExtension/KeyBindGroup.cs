/*
 * A user control that shows one extension's key bindings as a group: an enable checkbox, a header
 * with the extension's name and group-wide Reset and Assign buttons, and one KeyBind row per
 * KeyBindData stacked inside an inner panel. The constructor reads the group's enabled flag from
 * the owning page's shared enables table, using the initial flag as the starting value, and then
 * writes it back through the CheckedChanged handler. Rows are stacked downward from the hidden
 * top_marker's Y, and the control grows by their total height. AssignKey and ResetKey forward to
 * every row, but only while the group's checkbox is checked.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SmartHelp3.SpecialExtensions.KeyBinderExtension
{
	class KeyBindGroup : KBUserControl
	{
		private System.Windows.Forms.Panel panel;
		private System.Windows.Forms.CheckBox enabled;
		private System.Windows.Forms.Button assign;
		private System.Windows.Forms.Label extension;
		private System.Windows.Forms.Label top_marker;
		internal System.Windows.Forms.Label separator;
		private System.Windows.Forms.Button reset;
		private System.Windows.Forms.ToolTip tooltip;
		private eldanix.DrawingPrimitive drawingPrimitive1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private KeyBind[]				keybinds;

		/// <summary>
		/// Unpacks a KeyBindExtensionData into the full constructor, so both paths build the group
		/// the same way.
		/// </summary>
		public KeyBindGroup(KeyBinderPage parent, KeyBindExtensionData kbed) : this(parent, kbed.ext, kbed.initially_enabled, kbed.extension, kbed.keybinds)
		{
		}

		public KeyBindGroup(KeyBinderPage parent, SmartHelpExtension ext, bool initially_enabled, string extension, KeyBindData[] keybinds)
		{
			// Set before InitializeComponent because the enabled handler and FormGroupPath below
			// use parent and ext.
			this.parent		= parent;
			this.ext		= ext;

			InitializeComponent();

			this.extension.Text	= extension;

			{
				// The boxed initial flag is passed by reference to myHashtable.GetTransparent
				// together with the page's enables table and this group's key, and Checked takes
				// whatever o holds afterwards.
				object	o = initially_enabled;
				eldanix.myHashtable.GetTransparent(parent.enables, FormGroupPath(), ref o);
				enabled.Checked	= (bool)o;
			}
			// Called directly because assigning Checked raises no event when the value stays
			// unchanged. Without this call, an unchecked group would keep its panel enabled and
			// never get an entry in parent.enables.
			enabled_CheckedChanged(this, null);

			int			y = top_marker.Location.Y;
			panel.SuspendLayout();
			ArrayList	list = new ArrayList();
			foreach(KeyBindData kbd in keybinds)
			{
				KeyBind	keybind = new KeyBind(this, kbd);
				keybind.Location = new Point(0, y);
				keybind.Width = panel.Width;
				keybind.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
				y += keybind.Size.Height;
				list.Add(keybind);
				// Links the data to its row so that KeyBinderPage.Init can read each row's
				// Location.Y for its combo entries; this must happen before Init reads it.
				kbd.control = keybind;
			}
			panel.Height	= y;
			this.keybinds	= list.ToArray(typeof(KeyBind)) as KeyBind[];
			// Hides the separator under the last row; the code needs at least one binding, because
			// an empty array would index -1.
			this.keybinds[this.keybinds.Length-1].separator.Visible = false;

			panel.Controls.AddRange(this.keybinds);
			// Grows by the rows' combined height. For example, with top_marker at Y 20 and three
			// rows of 24 pixels, y ends at 92 and the height goes from 32 to 104.
			this.Height = Height + (y - top_marker.Location.Y);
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
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.assign = new System.Windows.Forms.Button();
			this.extension = new System.Windows.Forms.Label();
			this.panel = new System.Windows.Forms.Panel();
			this.top_marker = new System.Windows.Forms.Label();
			this.reset = new System.Windows.Forms.Button();
			this.enabled = new System.Windows.Forms.CheckBox();
			this.separator = new System.Windows.Forms.Label();
			this.tooltip = new System.Windows.Forms.ToolTip(this.components);
			this.drawingPrimitive1 = new eldanix.DrawingPrimitive();
			this.panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// assign
			// 
			this.assign.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.assign.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.assign.Location = new System.Drawing.Point(180, 0);
			this.assign.Name = "assign";
			this.assign.Size = new System.Drawing.Size(132, 23);
			this.assign.TabIndex = 2;
			this.assign.Text = "Assign whole group";
			this.assign.Click += new System.EventHandler(this.assign_Click);
			// 
			// extension
			// 
			this.extension.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.extension.ForeColor = System.Drawing.Color.Blue;
			this.extension.Location = new System.Drawing.Point(4, 0);
			this.extension.Name = "extension";
			this.extension.Size = new System.Drawing.Size(32, 20);
			this.extension.TabIndex = 0;
			this.extension.Text = "extension";
			this.extension.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panel
			// 
			this.panel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel.Controls.AddRange(new System.Windows.Forms.Control[] {
														 this.top_marker,
														 this.extension,
														 this.assign,
														 this.reset});
			this.panel.Location = new System.Drawing.Point(24, 4);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(312, 24);
			this.panel.TabIndex = 2;
			// 
			// top_marker
			// 
			this.top_marker.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.top_marker.Enabled = false;
			this.top_marker.Location = new System.Drawing.Point(4, 20);
			this.top_marker.Name = "top_marker";
			this.top_marker.Size = new System.Drawing.Size(236, 1);
			this.top_marker.TabIndex = 3;
			this.top_marker.Text = "label1";
			this.top_marker.Visible = false;
			// 
			// reset
			// 
			this.reset.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.reset.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.reset.Location = new System.Drawing.Point(40, 0);
			this.reset.Name = "reset";
			this.reset.Size = new System.Drawing.Size(132, 23);
			this.reset.TabIndex = 1;
			this.reset.Text = "Reset whole group";
			this.tooltip.SetToolTip(this.reset, "Reset hotkeys to the default values (you still have to manually assign them).");
			this.reset.Click += new System.EventHandler(this.reset_Click);
			// 
			// enabled
			// 
			this.enabled.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.enabled.Location = new System.Drawing.Point(4, 4);
			this.enabled.Name = "enabled";
			this.enabled.Size = new System.Drawing.Size(20, 20);
			this.enabled.TabIndex = 0;
			this.enabled.CheckedChanged += new System.EventHandler(this.enabled_CheckedChanged);
			// 
			// separator
			// 
			this.separator.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.separator.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.separator.Enabled = false;
			this.separator.Location = new System.Drawing.Point(32, 24);
			this.separator.Name = "separator";
			this.separator.Size = new System.Drawing.Size(296, 2);
			this.separator.TabIndex = 3;
			this.separator.Text = "label1";
			// 
			// drawingPrimitive1
			// 
			this.drawingPrimitive1.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
			this.drawingPrimitive1.FillColor = System.Drawing.Color.White;
			this.drawingPrimitive1.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
			this.drawingPrimitive1.Location = new System.Drawing.Point(4, 24);
			this.drawingPrimitive1.Name = "drawingPrimitive1";
			this.drawingPrimitive1.Size = new System.Drawing.Size(12, 1);
			this.drawingPrimitive1.TabIndex = 4;
			this.drawingPrimitive1.Type = eldanix.DrawingPrimitive.Primitive.LINE_CENTER_VERTICAL;
			// 
			// KeyBindGroup
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
														 this.drawingPrimitive1,
														 this.panel,
														 this.enabled,
														 this.separator});
			this.Name = "KeyBindGroup";
			this.Size = new System.Drawing.Size(340, 32);
			this.panel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		internal readonly KeyBinderPage			parent;
		internal readonly SmartHelpExtension	ext;

		private void enabled_CheckedChanged(object sender, System.EventArgs e)
		{
			panel.Enabled = enabled.Checked;
			parent.enables[FormGroupPath()] = enabled.Checked;
		}

		private void assign_Click(object sender, System.EventArgs e)
		{
			AssignKey();
		}

		private void reset_Click(object sender, System.EventArgs e)
		{
			ResetKey();
		}

		public override void AssignKey()
		{
			// Requires both a checked group and an enabled Assign button before forwarding to each
			// row.
			if(enabled.Checked && assign.Enabled)
			{
				foreach(KeyBind kb in keybinds)
					kb.AssignKey();
			}
		}

		public override void ResetKey()
		{
			if(enabled.Checked)
			{
				foreach(KeyBind kb in keybinds)
					kb.ResetKey();
			}
		}

		private string FormGroupPath()
		{
			// The key under which this group's flag lives in parent.enables; the same key is used
			// for reading and writing, and FlushState saves it as, for example, "Name$% = TRUE".
			return ext.Name + "$%";
		}
	}
}
