using System;
using System.Windows.Forms;
using eldanix;

namespace SmartHelp3.HelpLayoutRecorderExtension {

	/// <summary>
	/// Small rename dialog; the result is read from renamed_folder after it closes.
	/// </summary>
	internal class Rename : eldanix.FormNearCursor{
		private System.Windows.Forms.Button ok;
		private System.Windows.Forms.Button cancel;
		private System.Windows.Forms.TextBox text;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public Rename( string text ) {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.text.Text = text;
			// Seeded so that renamed_folder holds the original name even when the text is never
			// edited.
			renamed_folder = text;
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.ok = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.text = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// ok
			// 
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ok.Location = new System.Drawing.Point(110, 42);
			this.ok.Name = "ok";
			this.ok.Size = new System.Drawing.Size(68, 21);
			this.ok.TabIndex = 1;
			this.ok.Text = "OK";
			// 
			// cancel
			// 
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel.Location = new System.Drawing.Point(186, 42);
			this.cancel.Name = "cancel";
			this.cancel.Size = new System.Drawing.Size(69, 21);
			this.cancel.TabIndex = 2;
			this.cancel.Text = "Cancel";
			// 
			// text
			// 
			this.text.Location = new System.Drawing.Point(7, 8);
			this.text.Name = "text";
			this.text.Size = new System.Drawing.Size(252, 20);
			this.text.TabIndex = 0;
			this.text.Text = "";
			this.text.TextChanged += new EventHandler( text_TextChanged );
			// 
			// Rename
			// 
			this.AcceptButton = this.ok;
			this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size( 266, 69 );
			this.ControlBox = false;
			this.Controls.AddRange( new System.Windows.Forms.Control[] { this.text,
					this.ok,
					this.cancel} );
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Rename";
			this.Text = "Rename folder";
			this.ResumeLayout( false );

		}
		#endregion

		/// <summary>
		/// The text
		/// </summary>
		public string renamed_folder;

		/// <summary>
		/// Saves the textbox as renamed_folder.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void text_TextChanged(object sender, EventArgs e) {
			// Kept current on each edit, so it also holds the typed text after Cancel; callers
			// must check DialogResult.
			renamed_folder = text.Text;
		}
	}
}
