/*
 * Options page for the auto-brace extension. Each of its eight checkboxes is bound by MapTo to a
 * setting of the owning extension, and the base class copies values between those settings and the
 * controls. Every checkbox change calls Modified, and the three brace-kind boxes also pass their
 * group to Utils.DisableCheckedSingleton.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using eldanix;

namespace SmartHelp3.AutoBracesExtension {
	[OptionsIcon("...AutoBraces.bmp")]
	class AutoBracesPage : Options {

		[Options.MapTo("autoskip_disabled")]
		CheckBox dont_skip_closing_braces;
		[Options.MapTo("new_line_curly")]
		CheckBox newline_curly;
		/// <summary>
		/// NEGATE inverts the flag in both directions, so a checked box stores disable_animation as
		/// false.
		/// </summary>
		[Options.MapTo("disable_animation", Options.OP.NEGATE)]
		CheckBox show_statusbar_anim;
		[Options.MapTo("flush_on_esc")]
		CheckBox flush_buffer_on_esc;
		[Options.MapTo("space_after_brace")]
		CheckBox insert_space;
		Label label1;
		[Options.MapTo("handle_round")]
		CheckBox handle_round;
		[Options.MapTo("handle_square")]
		CheckBox handle_square;
		[Options.MapTo("handle_curly")]
		CheckBox handle_curly;
		ToolTip tooltip;
		
		private IContainer components;

		public AutoBracesPage(SmartHelpExtension parent): base(parent) {
			InitializeComponent();
			// Applies the group rule once after the controls exist, the same way a change to any
			// of the three boxes does.
			handle_round_CheckedChanged(null, null);
		}

		protected override void Dispose(bool disposing) {
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Initialize-section.
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.dont_skip_closing_braces = new System.Windows.Forms.CheckBox();
			this.newline_curly = new System.Windows.Forms.CheckBox();
			this.show_statusbar_anim = new System.Windows.Forms.CheckBox();
			this.flush_buffer_on_esc = new System.Windows.Forms.CheckBox();
			this.insert_space = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.handle_round = new System.Windows.Forms.CheckBox();
			this.handle_square = new System.Windows.Forms.CheckBox();
			this.handle_curly = new System.Windows.Forms.CheckBox();
			this.tooltip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// dont_skip_closing_braces
			// 
			this.dont_skip_closing_braces.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.dont_skip_closing_braces.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.dont_skip_closing_braces.Location = new System.Drawing.Point(8, 52);
			this.dont_skip_closing_braces.Name = "dont_skip_closing_braces";
			this.dont_skip_closing_braces.Size = new System.Drawing.Size(288, 24);
			this.dont_skip_closing_braces.TabIndex = 2;
			this.dont_skip_closing_braces.Text = "Don\'t &automatically skip closing braces";
			this.tooltip.SetToolTip(this.dont_skip_closing_braces, "If not checked, you will write-trought the automatically inserted closing braces." +
			"");
			this.dont_skip_closing_braces.CheckedChanged += new System.EventHandler(this.Modified);
			// 
			// newline_curly
			// 
			this.newline_curly.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.newline_curly.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.newline_curly.Location = new System.Drawing.Point(8, 28);
			this.newline_curly.Name = "newline_curly";
			this.newline_curly.Size = new System.Drawing.Size(288, 24);
			this.newline_curly.TabIndex = 1;
			this.newline_curly.Text = "Put a closing curly brace into the &new line";
			this.newline_curly.CheckedChanged += new System.EventHandler(this.Modified);
			// 
			// show_statusbar_anim
			// 
			this.show_statusbar_anim.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.show_statusbar_anim.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.show_statusbar_anim.Location = new System.Drawing.Point(8, 100);
			this.show_statusbar_anim.Name = "show_statusbar_anim";
			this.show_statusbar_anim.Size = new System.Drawing.Size(216, 24);
			this.show_statusbar_anim.TabIndex = 4;
			this.show_statusbar_anim.Text = "Show a &status-bar animation";
			this.tooltip.SetToolTip(this.show_statusbar_anim, "A status-bar animation will give you an information about which brace will be ove" +
			"rwritten, if any at all.");
			this.show_statusbar_anim.CheckedChanged += new System.EventHandler(this.Modified);
			// 
			// flush_buffer_on_esc
			// 
			this.flush_buffer_on_esc.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.flush_buffer_on_esc.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.flush_buffer_on_esc.Location = new System.Drawing.Point(8, 76);
			this.flush_buffer_on_esc.Name = "flush_buffer_on_esc";
			this.flush_buffer_on_esc.Size = new System.Drawing.Size(288, 24);
			this.flush_buffer_on_esc.TabIndex = 3;
			this.flush_buffer_on_esc.Text = "&Flush closing braces buffer on the ESC-key";
			this.tooltip.SetToolTip(this.flush_buffer_on_esc, "No closing braces will be overwritten after the ESC-key is pressed.");
			this.flush_buffer_on_esc.CheckedChanged += new System.EventHandler(this.Modified);
			// 
			// insert_space
			// 
			this.insert_space.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.insert_space.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.insert_space.Location = new System.Drawing.Point(8, 4);
			this.insert_space.Name = "insert_space";
			this.insert_space.Size = new System.Drawing.Size(300, 24);
			this.insert_space.TabIndex = 0;
			this.insert_space.Text = "&Insert a space after the opening round brace";
			this.insert_space.CheckedChanged += new System.EventHandler(this.Modified);
			// 
			// label1
			// 
			this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.label1.Location = new System.Drawing.Point(8, 132);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(60, 20);
			this.label1.TabIndex = 5;
			this.label1.Text = "Handle:";
			// 
			// handle_round
			// 
			this.handle_round.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.handle_round.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.handle_round.Location = new System.Drawing.Point(72, 128);
			this.handle_round.Name = "handle_round";
			this.handle_round.Size = new System.Drawing.Size(112, 24);
			this.handle_round.TabIndex = 6;
			this.handle_round.Text = "&round braces";
			this.tooltip.SetToolTip(this.handle_round, "Closing round brace will be inserted.");
			this.handle_round.CheckedChanged += new System.EventHandler(this.Modified);
			this.handle_round.CheckedChanged += new System.EventHandler(this.handle_round_CheckedChanged);
			// 
			// handle_square
			// 
			this.handle_square.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.handle_square.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.handle_square.Location = new System.Drawing.Point(72, 152);
			this.handle_square.Name = "handle_square";
			this.handle_square.Size = new System.Drawing.Size(120, 24);
			this.handle_square.TabIndex = 7;
			this.handle_square.Text = "s&quare braces";
			this.tooltip.SetToolTip(this.handle_square, "Closing square brace will be inserted.");
			this.handle_square.CheckedChanged += new System.EventHandler(this.Modified);
			this.handle_square.CheckedChanged += new System.EventHandler(this.handle_square_CheckedChanged);
			// 
			// handle_curly
			// 
			this.handle_curly.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.handle_curly.ImeMode = System.Windows.Forms.ImeMode.NoControl;
			this.handle_curly.Location = new System.Drawing.Point(72, 176);
			this.handle_curly.Name = "handle_curly";
			this.handle_curly.Size = new System.Drawing.Size(108, 24);
			this.handle_curly.TabIndex = 8;
			this.handle_curly.Text = "&curly braces";
			this.tooltip.SetToolTip(this.handle_curly, "Closing curly brace will be inserted.");
			this.handle_curly.CheckedChanged += new System.EventHandler(this.Modified);
			this.handle_curly.CheckedChanged += new System.EventHandler(this.handle_curly_CheckedChanged);
			// 
			// AutoBracesPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.label1,
																		  this.dont_skip_closing_braces,
																		  this.insert_space,
																		  this.newline_curly,
																		  this.show_statusbar_anim,
																		  this.flush_buffer_on_esc,
																		  this.handle_round,
																		  this.handle_square,
																		  this.handle_curly});
			this.Name = "AutoBracesPage";
			this.Size = new System.Drawing.Size(320, 204);
			this.ResumeLayout(false);
		}
		#endregion

		public override string ToString() {
			// Overrides the base name, which would otherwise be AutoBraces, taken from the class
			// name.
			return "Auto-braces";
		}

		// maintain radio-states

		void handle_round_CheckedChanged(object sender, EventArgs e) {
			Utils.DisableCheckedSingleton(new CheckBox[] { handle_round, handle_square, handle_curly });
		}

		void handle_square_CheckedChanged(object sender, EventArgs e) {
			Utils.DisableCheckedSingleton(new CheckBox[] { handle_round, handle_square, handle_curly });
		}

		void handle_curly_CheckedChanged(object sender, EventArgs e) {
			Utils.DisableCheckedSingleton(new CheckBox[] { handle_round, handle_square, handle_curly });
		}
	}
}
