using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SmartHelp3.SmartExceptionsExtension {
	/// <summary>
	/// Supplies the icon this page shows among the options.
	/// </summary>
	[OptionsIcon ("...SmartExceptions.bmp")]
	internal class SmartExceptionsPage : Options {
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The parent is passed to the Options base before the designer builds the controls.
		/// </summary>
		public SmartExceptionsPage (SmartHelpExtension parent) : base (parent) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if (components != null) {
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
			this.label1 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(36, 32);
			this.label1.TabIndex = 1;
			this.label1.Text = "This page is intentionally left blank.";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// SmartExceptionsPage
			// 
			this.Controls.Add(this.label1);
			this.Name = "SmartExceptionsPage";
			this.Size = new System.Drawing.Size(36, 32);
			this.ResumeLayout(false);
		}
		#endregion
	
		/// <summary>
		/// The base list shows this text as the page name.
		/// </summary>
		public override string ToString () {
			return "Smart exceptions";
		}
	}
}
