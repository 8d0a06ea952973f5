/*
 * Options page that holds only a browser control filling its area. The supported languages table
 * is loaded into it by SupportedLanguages.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace SmartHelp3.SpecialExtensions.SupportedLanguagesExtension {
	[SpecialOptionPage]
	[CreateImmediately]
	[OptionsIcon ("SupportedLanguages.bmp")]
	sealed class SupportedLanguagesPage: Options {
		/// <summary>
		/// Public so that SupportedLanguages.ShowTable can navigate it to the generated HTML file.
		/// </summary>
		public eldanix.HtmlBrowser browser;



		// --------------------



		public SupportedLanguagesPage (SmartHelpExtension ext): base (ext) {
			InitializeComponent();
		}

		System.ComponentModel.Container components = null;
		protected override void Dispose (bool disposing) {
			if (disposing && components != null)
				components.Dispose ();
			base.Dispose (disposing);
		}

		#region Component Designer generated code
		//Required method for Designer support - do not modify
		//the contents of this method with the code editor.
		private void InitializeComponent() {
			this.browser = new eldanix.HtmlBrowser();
			this.SuspendLayout();
			// 
			// browser
			// 
			this.browser.Anchor = ((AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.browser.Location = new System.Drawing.Point(8, 4);
			this.browser.Name = "browser";
			this.browser.Size = new System.Drawing.Size(308, 224);
			this.browser.TabIndex = 4;
			// 
			// SupportedLanguagesPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.browser});
			this.Name = "SupportedLanguagesPage";
			this.Size = new System.Drawing.Size(324, 232);
			this.ResumeLayout(false);

		}
		#endregion



		public override string ToString () => "Supported languages";
	}
}
