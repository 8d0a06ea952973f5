/*
 * Shows a small note window whose text is an HTML page loaded into an HtmlBrowser, with a "Never
 * show again" check box and an OK button. The check box starts checked and is internal, so the
 * code that shows the note can read its state afterwards. The OK button carries
 * DialogResult.Cancel and is also the CancelButton, so OK and Esc both close the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using eldanix;

namespace SmartHelp3.SmartExceptionsExtension {
	/// <summary>
	/// Summary description for DebugExceptionsInfo.
	/// </summary>
	internal class DebugExceptionsInfo : FormNearCursor {
		#region RTF box
		[StructLayout(LayoutKind.Sequential)]
		private struct PARAFORMAT2 {
			public UInt32 cbSize;
			public UInt32 dwMask;
			public UInt16 wNumbering;
			public UInt16 wEffects;
			public Int32 dxStartIndent;
			public Int32 dxRightIndent;
			public Int32 dxOffset;
			public UInt16 wAlignment;
			public Int16 cTabCount;
			public Int32 rgxTabs0;
			public Int32 rgxTabs1;
			public Int32 rgxTabs2;
			public Int32 rgxTabs3;
			public Int32 rgxTabs4;
			public Int32 rgxTabs5;
			public Int32 rgxTabs6;
			public Int32 rgxTabs7;
			public Int32 rgxTabs8;
			public Int32 rgxTabs9;
			public Int32 rgxTabs10;
			public Int32 rgxTabs11;
			public Int32 rgxTabs12;
			public Int32 rgxTabs13;
			public Int32 rgxTabs14;
			public Int32 rgxTabs15;
			public Int32 rgxTabs16;
			public Int32 rgxTabs17;
			public Int32 rgxTabs18;
			public Int32 rgxTabs19;
			public Int32 rgxTabs20;
			public Int32 rgxTabs21;
			public Int32 rgxTabs22;
			public Int32 rgxTabs23;
			public Int32 rgxTabs24;
			public Int32 rgxTabs25;
			public Int32 rgxTabs26;
			public Int32 rgxTabs27;
			public Int32 rgxTabs28;
			public Int32 rgxTabs29;
			public Int32 rgxTabs30;
			public Int32 rgxTabs31;
			public Int32 dySpaceBefore;
			public Int32 dySpaceAfter;
			public Int32 dyLineSpacing;
			public Int16 sStyle;
			public Byte bLineSpacingRule;
			public Byte bOutlineLevel;
			public UInt16 wShadingWeight;
			public UInt16 wShadingStyle;
			public UInt16 wNumberingStart;
			public UInt16 wNumberingStyle;
			public UInt16 wNumberingTab;
			public UInt16 wBorderSpace;
			public UInt16 wBorderWidth;
			public UInt16 wBorders;
		};

		/// <summary>
		/// Message and flag values from the rich edit control's interface, kept with the structure
		/// above.
		/// </summary>
		private const int PFM_ALIGNMENT = 0x00000008;
		private const int PFA_FULL_INTERWORD = 4;
		private const int EM_SETPARAFORMAT = 0x0447;
		private const int EM_SETTYPOGRAPHYOPTIONS = 0x04ca;
		private const int TO_ADVANCEDTYPOGRAPHY = 0x00000001;
		#endregion

		/// <summary>
		/// Left internal so the caller can read whether the user kept it checked after the form
		/// closes.
		/// </summary>
		internal CheckBox never_show_again;
		private Button OKbutton;
		private HtmlBrowser browser;
		private System.ComponentModel.Container components = null;

		public DebugExceptionsInfo() {
			InitializeComponent();

			browser.Navigate(new HtmlBrowser.Guide(this, "...DebugExceptionsInfo.html"));

			// The button is the active control, so it has focus when the note shows and Enter and
			// Esc close the note rather than acting in the page.
			ActiveControl = OKbutton;
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(DebugExceptionsInfo));
			this.never_show_again = new System.Windows.Forms.CheckBox();
			this.OKbutton = new System.Windows.Forms.Button();
			this.browser = new eldanix.HtmlBrowser();
			this.SuspendLayout();
			// 
			// never_show_again
			// 
			this.never_show_again.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.never_show_again.Checked = true;
			this.never_show_again.CheckState = System.Windows.Forms.CheckState.Checked;
			this.never_show_again.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.never_show_again.Location = new System.Drawing.Point(17, 106);
			this.never_show_again.Name = "never_show_again";
			this.never_show_again.Size = new System.Drawing.Size(171, 27);
			this.never_show_again.TabIndex = 1;
			this.never_show_again.Text = "&Never show again";
			// 
			// OKbutton
			// 
			this.OKbutton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.OKbutton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.OKbutton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.OKbutton.Location = new System.Drawing.Point(384, 106);
			this.OKbutton.Name = "OKbutton";
			this.OKbutton.Size = new System.Drawing.Size(77, 27);
			this.OKbutton.TabIndex = 2;
			this.OKbutton.Text = "OK";
			// 
			// browser
			// 
			this.browser.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.browser.Location = new System.Drawing.Point(7, 8);
			this.browser.Name = "browser";
			this.browser.Size = new System.Drawing.Size(461, 90);
			this.browser.TabIndex = 3;
			// 
			// DebugExceptionsInfo
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.OKbutton;
			this.ClientSize = new System.Drawing.Size(474, 137);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.browser,
																		  this.OKbutton,
																		  this.never_show_again});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DebugExceptionsInfo";
			this.ShowInTaskbar = false;
			this.Text = "Debug\\Exceptions...";
			this.ResumeLayout(false);

		}
		#endregion
	}
}
