/*
 * Builds a report from the choices and text on this options page, then either copies it to the
 * clipboard or opens it as a new mail through the shell. The constructor fills the extension list
 * once. Each time either button handler runs, MakeReport assembles the report from the current
 * control values. The mail path then escapes that text so it fits in the body of a mailto URL.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using SmartHelp3.SpecialExtensions.AboutExtension;

namespace SmartHelp3.SpecialExtensions.ReportBugsExtension {
	[SpecialOptionPage]
	[OptionsIcon("ReportBugs.bmp")]
	sealed class ReportBugsPage : SmartHelp3.Options {
		#region Initialization
		/// <summary>
		/// Both extension lists stay locked while all_extensions is walked. Extensions marked
		/// NoBugReports are left out of the choices.
		/// </summary>
		public ReportBugsPage (SmartHelpExtension ext): base (ext) {
			InitializeComponent();

			lock (Globals.extensions) lock (Globals.inactive_extensions)
				foreach (SmartHelpExtension ext2 in Globals.all_extensions)
					if (!System.Attribute.IsDefined (ext2.GetType(), typeof (NoBugReportsAttribute)))
						extension.Items.Add (ext2.Name);

			// The designer turns Sorted on, so the names above arrive in alphabetical order.
			// Switching it off before adding "Other" keeps that entry last, and selecting its
			// index makes it the default.
			extension.Sorted = false;
			extension.SelectedIndex = extension.Items.Add ("Other");
			// Index 0 selects "Bug", the first of the designer's message types.
			message_type.SelectedIndex = 0;
		}

		System.ComponentModel.Container components = null;
		protected override void Dispose (bool disposing) {
			if (disposing && components != null)
				components.Dispose ();
			base.Dispose (disposing);
		}



		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox extension;
		private System.Windows.Forms.ComboBox message_type;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox message;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button copy_to_clipboard;
		private System.Windows.Forms.CheckBox receive_notification;
		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.extension = new System.Windows.Forms.ComboBox();
			this.message_type = new System.Windows.Forms.ComboBox();
			this.label2 = new System.Windows.Forms.Label();
			this.message = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.button1 = new System.Windows.Forms.Button();
			this.copy_to_clipboard = new System.Windows.Forms.Button();
			this.receive_notification = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(108, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Extension:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// extension
			// 
			this.extension.Location = new System.Drawing.Point(120, 8);
			this.extension.Name = "extension";
			this.extension.Size = new System.Drawing.Size(188, 24);
			this.extension.Sorted = true;
			this.extension.TabIndex = 1;
			// 
			// message_type
			// 
			this.message_type.Items.AddRange(new object[] {
															  "Bug",
															  "Problem",
															  "Question",
															  "Suggestion",
															  "Other"});
			this.message_type.Location = new System.Drawing.Point(120, 44);
			this.message_type.Name = "message_type";
			this.message_type.Size = new System.Drawing.Size(188, 24);
			this.message_type.TabIndex = 3;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 44);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(108, 23);
			this.label2.TabIndex = 2;
			this.label2.Text = "Message type:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// message
			// 
			this.message.AcceptsReturn = true;
			this.message.AcceptsTab = true;
			this.message.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.message.AutoSize = false;
			this.message.Location = new System.Drawing.Point(8, 112);
			this.message.Multiline = true;
			this.message.Name = "message";
			this.message.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.message.Size = new System.Drawing.Size(376, 72);
			this.message.TabIndex = 5;
			this.message.Text = "";
			// 
			// label3
			// 
			this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label3.Location = new System.Drawing.Point(8, 76);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(376, 32);
			this.label3.TabIndex = 4;
			this.label3.Text = "Relevant configuration details, reproduction steps, problem description and/or al" +
				"l personal notes about the issue:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
			// 
			// button1
			// 
			this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.button1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button1.Location = new System.Drawing.Point(256, 216);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(120, 23);
			this.button1.TabIndex = 8;
			this.button1.Text = "&Send by E-Mail";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// copy_to_clipboard
			// 
			this.copy_to_clipboard.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right));
			this.copy_to_clipboard.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.copy_to_clipboard.Location = new System.Drawing.Point(116, 216);
			this.copy_to_clipboard.Name = "copy_to_clipboard";
			this.copy_to_clipboard.Size = new System.Drawing.Size(136, 23);
			this.copy_to_clipboard.TabIndex = 7;
			this.copy_to_clipboard.Text = "&Copy to clipboard";
			this.copy_to_clipboard.Click += new System.EventHandler(this.copy_to_clipboard_Click);
			// 
			// receive_notification
			// 
			this.receive_notification.Anchor = ((System.Windows.Forms.AnchorStyles)(System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left));
			this.receive_notification.Checked = true;
			this.receive_notification.CheckState = System.Windows.Forms.CheckState.Checked;
			this.receive_notification.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.receive_notification.Location = new System.Drawing.Point(12, 188);
			this.receive_notification.Name = "receive_notification";
			this.receive_notification.Size = new System.Drawing.Size(368, 24);
			this.receive_notification.TabIndex = 6;
			this.receive_notification.Text = "&Receive notification when the presented issue is resolved";
			// 
			// ReportBugsPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.receive_notification,
																		  this.button1,
																		  this.message,
																		  this.extension,
																		  this.label1,
																		  this.message_type,
																		  this.label2,
																		  this.label3,
																		  this.copy_to_clipboard});
			this.Name = "ReportBugsPage";
			this.Size = new System.Drawing.Size(392, 244);
			this.ResumeLayout(false);

		}
		#endregion



		public override string ToString () =>	"Report bugs";



		private string MakeReport () {
			string str = "Versions:\n";
			foreach (string s in AboutPage.GetVersions())
				str += s + "\n";
			str += "\nExtension: " + extension.Text;
			str += "\nMessage type: " + message_type.Text;
			str += "\nNotify when resolved: " + (receive_notification.Checked? "yes": "no");
			str += "\nMessage:\n";
			// Line breaks are normalized before the message is appended, so only the header lines
			// change and the user's own text goes out as typed. For example, "Versions:\n" becomes
			// "Versions:\r\n" on Windows.
			str = str.Replace ("\n", Environment.NewLine);
			str += message.Text;
			return str;
		}
		private void copy_to_clipboard_Click (object sender, System.EventArgs e) {
			Clipboard.SetDataObject (MakeReport());
		}
		private void button1_Click (object sender, System.EventArgs e) {
			// msdn.microsoft.com/library/en-us/guide/html/04020d19.asp

			// "'&' and '=' have special meanings when included in a query string. Also, '%' has a special meaning because it is used by the Escape Sequence Encoding (URL encoding). However, this encoding does not allow for '?'s to be escaped properly so they need to be converted into a tags instead."
			// "The type of space that is recommended is the space character ' ' (ASCII 32), or the query string escape sequence '+' (ASCII 43)."
			// "when using the Escape Sequence Encoding the space character ' ' is encoded as '%20' and TAB ('\t') as '%09'"
			// "Symbol | URL encoding | Outlook encoding | Symbol | URL encoding | Outlook encoding
			//     '?'      '%3F'           '&qm'          '\r'       '%0D'          '%0D'
			//     '&'      '%26'           '&amp'         '\n'       '%0A'          '%0A'
			//     '%'      '%25'           '%'            '\t'       '%09'          n/a
			//     '='      '%3D'           '&eq'          ' '        '%20'          +/%20"

			string str = MakeReport().Replace ("%","%25").Replace ("#","%23").Replace ("&","<amp>").Replace ("=","<eq>").Replace ("?","<qm>")
				.Replace ("\t","    ").Replace (" ","%20").Replace ("\r","%0D").Replace ("\n","%0A");

			// The body above is escaped in a fixed order. '%' and '#' are escaped first, so the
			// escapes added after them stay intact and no '#' cuts the body off. '&', '=' and '?'
			// become placeholders so they cannot end the body or start a parameter. Tabs become
			// four spaces before spaces become "%20", and line breaks become "%0D%0A".
			string url = "mailto:"
				+ "support@helpdesk.example" + "?"
				+ "subject=" + "bug-report-form%20form" + "&"
				+ "body=" + str;
			// The shell opens the URL with its "open" verb. For example, a body of "x & y"
			// followed by a line break arrives here as "x%20<amp>%20y%0D%0A".
			eldanix.Win32.ShellExecute (0, "open", url, null, null, (int) eldanix.Win32.ShowState.SW_SHOW);
		}
	}
}
