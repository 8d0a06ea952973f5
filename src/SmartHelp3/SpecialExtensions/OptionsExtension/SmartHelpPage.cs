using System;
using System.Drawing;
using System.ComponentModel;

namespace SmartHelp3.SpecialExtensions.OptionsExtension
{
	/// <summary>
	/// SpecialOptionPage is present, but because this is a SmartHelpPage the dialog uses it as the
	/// tree root rather than placing it under "misc".
	/// </summary>
	[SpecialOptionPage]
	[OptionsIcon(@"...OptionsDialog_SmartHelp.bmp")]
	sealed internal class SmartHelpPage : SmartHelp3.Options
	{
		private System.Windows.Forms.PictureBox picture;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
        private Container components = null;

        public SmartHelpPage(SmartHelpExtension ext) : base(ext)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		#region Component Designer generated code

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SmartHelpPage));
			this.picture = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// picture
			// 
			this.picture.Dock = System.Windows.Forms.DockStyle.Fill;
			this.picture.Image = ((System.Drawing.Image)(resources.GetObject("picture.Image")));
			this.picture.Name = "picture";
			this.picture.Size = new System.Drawing.Size(412, 124);
			this.picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.picture.TabIndex = 1;
			this.picture.TabStop = false;
			this.picture.Visible = false;
			// 
			// SmartHelpPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.picture});
			this.Name = "SmartHelpPage";
			this.Size = new System.Drawing.Size(412, 124);
			this.DoubleClick += new System.EventHandler(this.SmartHelpPage_DoubleClick);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The picture starts hidden and appears only after the page is double-clicked.
		/// </summary>
		private void SmartHelpPage_DoubleClick(object sender, System.EventArgs e) {
			picture.Visible = true;
		}
	}
}
