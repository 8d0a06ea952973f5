/*
 * Asks the user for one string in a modal dialog. The constructor is private, so the dialog is
 * only built through the static Show. Show copies the edited text back into its ref argument only
 * when canceled is false after the dialog closes. The window size is read from the registry when
 * the dialog is built, applied on Load and written back on Dispose.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using eldanix;
namespace SmartHelp3
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public class EnterString : eldanix.FormNearCursor
	{
		#region SmartHelpInputBox
		private System.Windows.Forms.Button ok;
		private System.Windows.Forms.Label label;
		private System.Windows.Forms.Button cancel;
		private System.Windows.Forms.TextBox text;
		[eldanix.SaveInRegistry()]
		private System.Drawing.Size size;

		private bool canceled;
		private string ret = null;

		private System.ComponentModel.Container components = null;

		private EnterString(string title, string label, string default_string)
		{
			InitializeComponent();
			RegistryStore.Restore(this);
			Text = title;
			this.label.Text = label;
			text.Text = default_string;
			text.Focus();
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				size = Size;
				RegistryStore.Store(this);
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
        /// <summary>
		/// uses a dialog to allow the user to edit/add a single string.
		/// </summary>
		/// <param name="title">The <paramref name="title"/> of the dialog.</param>
		/// <param name="label">The <paramref name="label"/> above the edit box.</param>
		/// <param name="text">The <paramref name="text"/> already existing in the edit box. This will be updated with the text of the edit box.</param>
		/// <returns>
		/// <c>true</c> if ok was pressed, <c>false</c> if cancel was pressed.
		///</returns>
		public static bool Show(string title, string label, ref string text)
		{
			using (EnterString dlg = new EnterString(title, label, text))
			{
				dlg.ShowDialog();
				if (dlg.canceled == false)
				{
					text = dlg.ret;
				}
				return dlg.canceled == false;
			}
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label = new System.Windows.Forms.Label();
			this.ok = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.text = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// label
			// 
			this.label.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right;
			this.label.Location = new System.Drawing.Point(9, 0);
			this.label.Name = "label";
			this.label.Size = new System.Drawing.Size(243, 26);
			this.label.TabIndex = 0;
			this.label.Text = "label1";
			this.label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// ok
			// 
			this.ok.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ok.Location = new System.Drawing.Point(92, 64);
			this.ok.Name = "ok";
			this.ok.Size = new System.Drawing.Size(76, 26);
			this.ok.TabIndex = 2;
			this.ok.Text = "OK";
			this.ok.Click += new System.EventHandler(this.ok_Click);
			// 
			// cancel
			// 
			this.cancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel.Location = new System.Drawing.Point(178, 64);
			this.cancel.Name = "cancel";
			this.cancel.Size = new System.Drawing.Size(74, 26);
			this.cancel.TabIndex = 3;
			this.cancel.Text = "Cancel";
			this.cancel.Click += new System.EventHandler(this.cancel_Click);
			// 
			// text
			// 
			this.text.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right;
			this.text.Location = new System.Drawing.Point(9, 32);
			this.text.Name = "text";
			this.text.Size = new System.Drawing.Size(243, 22);
			this.text.TabIndex = 1;
			this.text.Text = "textBox1";
			// 
			// EnterString
			// 
			this.AcceptButton = this.ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(6, 15);
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(261, 95);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.text,
																		  this.ok,
																		  this.label,
																		  this.cancel});
			this.MaximumSize = new System.Drawing.Size(2000, 128);
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(168, 128);
			this.Name = "EnterString";
			this.ShowInTaskbar = false;
			this.Text = "EnterString";
			this.Load += new System.EventHandler(this.EnterString_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// OK is the AcceptButton, so pressing Enter also runs this; the text is captured here
		/// because Show reads ret after the dialog has closed.
		/// </summary>
		private void ok_Click(object sender, System.EventArgs e)
		{
			ret = text.Text;
			canceled = false;
			Close();
		}

		/// <summary>
		/// Cancel is the form's CancelButton, so Escape also runs this handler.
		/// </summary>
		private void cancel_Click(object sender, System.EventArgs e)
		{
			canceled = true;
			Close();
		}

		private void EnterString_Load(object sender, System.EventArgs e)
		{
			// Size.Empty means nothing was restored, so the designer size stays. MinimumSize and
			// MaximumSize both fix the height at 128, so only the width really varies.
			if (size != System.Drawing.Size.Empty)
			{
				Size = size;
			}
			text.Focus();
		}
	}
}
