/*
 * Options page for the auto-open-header settings, which are stored as fields of the SmallCommands
 * extension rather than on the page. SuckConfig reloads that extension from the registry and
 * copies its five flags into the checkboxes. PlantConfig copies them back and stores them. Both do
 * nothing when flipper was not found.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using eldanix;
using EnvDTE;
using Extensibility;
namespace SmartHelp3.SmallCommandsExtension
{
	[OptionsIcon("...AutoOpenHeader.bmp")]
	internal class AutoOpenHeaderPage: Options
	{
		private System.Windows.Forms.CheckBox source_before_header;
		private System.Windows.Forms.ToolTip tooltip;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox close_in_pair;
		private System.Windows.Forms.CheckBox close_source;
		private System.Windows.Forms.CheckBox close_header;
		private System.Windows.Forms.CheckBox dont_open_stdafx_cpp;
		public AutoOpenHeaderPage(SmartHelpExtension parent): base(parent)
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#region Overrides
		protected internal override void SuckConfig()
		{
			// ext is cast to AutoOpenHeader, whose GetOptions builds this page with itself as
			// parent.
			AutoOpenHeader p = (AutoOpenHeader)ext;
			if (p.flipper != null)
			{
				// Reading the registry into flipper first makes the boxes show the stored values.
				RegistryStore.Restore(p.flipper);
				source_before_header.Checked = p.flipper.open_source_first;
				close_in_pair.Checked = p.flipper.close_in_pair;
				close_source.Checked = p.flipper.drag_source_in_closing;
				close_header.Checked = p.flipper.drag_header_in_closing;
				dont_open_stdafx_cpp.Checked = p.flipper.dont_open_stdafx_cpp;
				UpdateGUI();
			}
		}
		protected internal override void PlantConfig()
		{
			AutoOpenHeader p = (AutoOpenHeader)ext;
			if (p.flipper != null)
			{
				p.flipper.open_source_first = source_before_header.Checked;
				p.flipper.close_in_pair = close_in_pair.Checked;			
				p.flipper.drag_source_in_closing = close_source.Checked;
				p.flipper.drag_header_in_closing = close_header.Checked;			
				p.flipper.dont_open_stdafx_cpp = dont_open_stdafx_cpp.Checked;
				RegistryStore.Store(p.flipper);
			}
		}
		#endregion
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.source_before_header = new System.Windows.Forms.CheckBox();
			this.tooltip = new System.Windows.Forms.ToolTip(this.components);
			this.close_in_pair = new System.Windows.Forms.CheckBox();
			this.dont_open_stdafx_cpp = new System.Windows.Forms.CheckBox();
			this.close_source = new System.Windows.Forms.CheckBox();
			this.close_header = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// source_before_header
			// 
			this.source_before_header.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.source_before_header.Location = new System.Drawing.Point(8, 4);
			this.source_before_header.Name = "source_before_header";
			this.source_before_header.Size = new System.Drawing.Size(284, 24);
			this.source_before_header.TabIndex = 0;
			this.source_before_header.Text = "&Always open a source file before a header";
			this.tooltip.SetToolTip(this.source_before_header, "If checked, no matter whether you open a source or a header file first, the sourc" +
				"e file will appear on the header\'s left in the Tabs window.");
			this.source_before_header.CheckedChanged += new System.EventHandler(this.Modified);
			// 
			// close_in_pair
			// 
			this.close_in_pair.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.close_in_pair.Location = new System.Drawing.Point(8, 60);
			this.close_in_pair.Name = "close_in_pair";
			this.close_in_pair.Size = new System.Drawing.Size(136, 24);
			this.close_in_pair.TabIndex = 0;
			this.close_in_pair.Text = "&Close files in pair";
			this.tooltip.SetToolTip(this.close_in_pair, "If checked, you\'ll be able to choose whether a source file will be closed along w" +
				"ith its header and vice versa.");
			this.close_in_pair.CheckedChanged += new System.EventHandler(this.close_in_pair_CheckedChanged);
			// 
			// dont_open_stdafx_cpp
			// 
			this.dont_open_stdafx_cpp.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.dont_open_stdafx_cpp.Location = new System.Drawing.Point(8, 32);
			this.dont_open_stdafx_cpp.Name = "dont_open_stdafx_cpp";
			this.dont_open_stdafx_cpp.Size = new System.Drawing.Size(364, 24);
			this.dont_open_stdafx_cpp.TabIndex = 0;
			this.dont_open_stdafx_cpp.Text = "Do not automatically open &stdafx.cpp along with stdafx.h";
			this.dont_open_stdafx_cpp.CheckedChanged += new System.EventHandler(this.Modified);
			// 
			// close_source
			// 
			this.close_source.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.close_source.Location = new System.Drawing.Point(24, 84);
			this.close_source.Name = "close_source";
			this.close_source.Size = new System.Drawing.Size(348, 24);
			this.close_source.TabIndex = 0;
			this.close_source.Text = "Close the matching &source while closing a header file";
			this.close_source.CheckedChanged += new System.EventHandler(this.close_source_CheckedChanged);
			// 
			// close_header
			// 
			this.close_header.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.close_header.Location = new System.Drawing.Point(24, 108);
			this.close_header.Name = "close_header";
			this.close_header.Size = new System.Drawing.Size(348, 24);
			this.close_header.TabIndex = 0;
			this.close_header.Text = "Close the matching &header while closing a source file";
			this.close_header.CheckedChanged += new System.EventHandler(this.close_header_CheckedChanged);
			// 
			// AutoOpenHeaderPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.source_before_header,
																		  this.close_in_pair,
																		  this.close_source,
																		  this.close_header,
																		  this.dont_open_stdafx_cpp});
			this.Name = "AutoOpenHeaderPage";
			this.Size = new System.Drawing.Size(380, 136);
			this.ResumeLayout(false);

		}
		#endregion

		public override string ToString()
		{
			return "Auto-open header";
		}

		private void close_in_pair_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateGUI();
			Modified();
		}

		private void close_source_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateGUI();
			Modified();
		}

		private void close_header_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdateGUI();
			Modified();
		}
		/// <summary>
		/// The two closing options only apply when files close in pairs, so unchecking
		/// close_in_pair disables both. Otherwise their enabled state is left to
		/// Utils.DisableCheckedSingleton, which is why each of them also calls UpdateGUI.
		/// </summary>
		private void UpdateGUI()
		{
			if (close_in_pair.Checked)
			{
				eldanix.Utils.DisableCheckedSingleton(close_source, close_header);
			}
			else
			{
				close_source.Enabled = false;
                close_header.Enabled = false;
			}
		}
}
}
