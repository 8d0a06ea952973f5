/*
 * During uninstall, shows a dialog asking why the product is being removed, and on Yes hands a
 * prepared mail link to the shell. The link holds the version list, the notification choice and
 * the typed message. Uninstall runs the base step, then starts a worker thread for the dialog and
 * polls a volatile flag every 50 ms. The flag is set in the thread's finally block, so the
 * installer waits until the dialog closes or fails. Exceptions on both threads are swallowed, so
 * the dialog can never make the uninstall fail.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Configuration.Install;
using System.Threading;

using eldanix;

using SmartHelp3.SpecialExtensions.AboutExtension;

namespace SmartHelp3.Setup
{
	[RunInstaller(true)]
	[ComVisible(false)]
	public sealed class UninstallReason : Installer
	{
		/// <summary>
		/// Written only by the worker thread and read by the polling loop; volatile so the loop
		/// sees the write without a lock.
		/// </summary>
		volatile bool thread_finished = false;

		public UninstallReason()
		{
		}

		public override void	Uninstall(IDictionary saved_state)
		{
			// The base uninstall finishes before the dialog appears, so nothing the user does in
			// the dialog affects what gets removed.
			base.Uninstall(saved_state);
			try
			{
				thread_finished = false;
				Thread t = new Thread(new ThreadStart(UninstallReason_thread));
				// The dialog hosts the IE browser, an ActiveX control, which needs a single-threaded
				// apartment; the installer's own thread is not one.
				t.SetApartmentState(ApartmentState.STA);
				t.Start();
				// Polls instead of joining; if Start throws, the catch below skips the wait
				// entirely.
				while (!thread_finished)
					Thread.Sleep(50);
			}
			catch {}
		}

		void UninstallReason_thread()
		{
			try
			{
				using (UninstallReasonDialog dlg = new UninstallReasonDialog())
					dlg.ShowDialog();
			}
			catch {}
			finally
			{
				// In finally so that a dialog that throws still releases the waiting installer
				// thread.
				thread_finished = true;
			}
		}
	}

	internal class UninstallReasonDialog : FormNearCursor
	{
		private System.Windows.Forms.Panel panel1 = null;
		private mySplitter splitter = null;
		private eldanix.HtmlBrowser browser = null;
		private System.Windows.Forms.CheckBox receive_notification = null;
		private System.Windows.Forms.Label label1 = null;
		private System.Windows.Forms.Button ok = null;
		private System.Windows.Forms.Button cancel = null;
		private System.Windows.Forms.TextBox message = null;

		private System.ComponentModel.Container components = null;

		public UninstallReasonDialog()
		{
			InitializeComponent();
			browser.Navigate(new eldanix.HtmlBrowser.Guide(this, "...UninstallReason.html"));
			message.Focus();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				if (components != null)
					components.Dispose();

			base.Dispose(disposing);
		}

		#region Windows Forms Designer generated code

		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(UninstallReasonDialog));
			this.browser = new eldanix.HtmlBrowser();
			this.message = new System.Windows.Forms.TextBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.splitter = new eldanix.mySplitter();
			this.receive_notification = new System.Windows.Forms.CheckBox();
			this.label1 = new System.Windows.Forms.Label();
			this.ok = new System.Windows.Forms.Button();
			this.cancel = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// browser
			// 
			this.browser.Dock = System.Windows.Forms.DockStyle.Top;
			this.browser.Name = "browser";
			this.browser.Size = new System.Drawing.Size(454, 164);
			this.browser.TabIndex = 0;
			// 
			// message
			// 
			this.message.AcceptsReturn = true;
			this.message.AcceptsTab = true;
			this.message.AutoSize = false;
			this.message.Dock = System.Windows.Forms.DockStyle.Fill;
			this.message.HideSelection = false;
			this.message.Location = new System.Drawing.Point(0, 172);
			this.message.Multiline = true;
			this.message.Name = "message";
			this.message.Size = new System.Drawing.Size(454, 156);
			this.message.TabIndex = 1;
			this.message.Text = "";
			// 
			// panel1
			// 
			this.panel1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right);
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.message,
																				 this.splitter,
																				 this.browser});
			this.panel1.Location = new System.Drawing.Point(7, 8);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(454, 328);
			this.panel1.TabIndex = 2;
			// 
			// splitter
			// 
			this.splitter.Cursor = System.Windows.Forms.Cursors.HSplit;
			this.splitter.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter.Enabled = false;
			this.splitter.Factor = 0.5F;
			this.splitter.Location = new System.Drawing.Point(0, 164);
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(454, 8);
			this.splitter.TabIndex = 1;
			this.splitter.TabStop = false;
			// 
			// receive_notification
			// 
			this.receive_notification.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.receive_notification.Checked = true;
			this.receive_notification.CheckState = System.Windows.Forms.CheckState.Checked;
			this.receive_notification.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.receive_notification.Location = new System.Drawing.Point(7, 343);
			this.receive_notification.Name = "receive_notification";
			this.receive_notification.Size = new System.Drawing.Size(347, 23);
			this.receive_notification.TabIndex = 3;
			this.receive_notification.Text = "&Receive notification when the presented issue is resolved";
			// 
			// label1
			// 
			this.label1.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.label1.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.label1.Location = new System.Drawing.Point(195, 376);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(91, 24);
			this.label1.TabIndex = 4;
			this.label1.Text = "Send:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// ok
			// 
			this.ok.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.ok.Location = new System.Drawing.Point(295, 376);
			this.ok.Name = "ok";
			this.ok.Size = new System.Drawing.Size(68, 24);
			this.ok.TabIndex = 5;
			this.ok.Text = "&Yes";
			this.ok.Click += new System.EventHandler(this.ok_Click);
			// 
			// cancel
			// 
			this.cancel.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel.Location = new System.Drawing.Point(375, 376);
			this.cancel.Name = "cancel";
			this.cancel.Size = new System.Drawing.Size(69, 24);
			this.cancel.TabIndex = 5;
			this.cancel.Text = "&No";
			// 
			// UninstallReasonDialog
			// 
			this.AcceptButton = this.ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(468, 406);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.ok,
																		  this.label1,
																		  this.receive_notification,
																		  this.panel1,
																		  this.cancel});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(396, 260);
			this.Name = "UninstallReasonDialog";
			this.ShowInTaskbar = false;
			this.Text = "Uninstall reason";
			this.Load += new System.EventHandler(this.UninstallReasonDialog_Load);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

		#endregion

		private void ok_Click(object sender, EventArgs e)
		{
			// The report is made safe for a mail body: query delimiters become bracketed tokens,
			// so "a=b&c" arrives as "a<eq>b<amp>c" instead of being split into parameters.
			string text = MakeReport();
			// query
			text = text.Replace("&", "<amp>");
			text = text.Replace("=", "<eq>");
			text = text.Replace("?", "<qm>");
			// special characters
			text = text.Replace("\t", "    ");
			// Percent signs, hashes, spaces and line breaks are percent-encoded by hand, the percent
			// signs first. "a b\r\n" becomes "a%20b%0D%0A". Tabs become four spaces first, so they
			// end up as %20 too.
			text = text.Replace("%", "%25");
			text = text.Replace("#", "%23");
			text = text.Replace(" ", "%20");
			text = text.Replace("\x0D", "%0D");
			text = text.Replace("\x0A", "%0A");
			// let's do it
			string query = @"mailto:support@helpdesk.example?subject=uninstall-reason%20form&body=" + text;
			Win32.ShellExecute(0, "open", query, null, null, (int) Win32.ShowState.SW_SHOW);
			// The dialog closes whatever ShellExecute returned; its result is not checked.
			Close();
		}

		private void UninstallReasonDialog_Load(object sender, EventArgs e)
		{
			// fix for .NET's INSANE way to go TOPMOST and FOREGROUND
			Win32.BringWindowToTop((int)Handle);
			message.Focus();
		}

		string MakeReport()
		{
			// Header lines are joined with "\n" and converted to Environment.NewLine in one step
			// before the user's text is added.
			string text = "Versions:\n";
			foreach (string str in AboutPage.GetVersions())
				text += str + "\n";

			text += "\nNotify when resolved: " + (receive_notification.Checked ? "yes" : "no");

			text += "\nMessage:\n";
			// to system standard
			text = text.Replace("\n", Environment.NewLine);
			// Appended after the newline conversion, so the typed message keeps its own line
			// breaks untouched.
			text += message.Text;

			return text;
		}
	}
}
