/*
 * Contributes a single options page with an embedded browser. The Contacts guide is loaded lazily,
 * on the first OptionsPageBeforeSelected notification after GetOptions, with setup_page as the
 * one-shot flag.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using eldanix;

namespace SmartHelp3.SpecialExtensions.ContactsExtension
{
	[NotDisableable, NoBugReports, Done]
	sealed class Contacts: SmartHelpSpecialExtension
	{
		public Contacts(): base() {}

		protected internal override Options[] GetOptions()
		{
			// Set again on every call, so each newly built page is navigated once.
			setup_page = true;
			return new Options[] { new ContactsPage(this) };
		}

		protected override object OnUserNotify(string name, SmartHelpExtension source, object param)
		{
			switch(name)
			{
				case "OptionsPageBeforeSelected":

					if (setup_page && param is ContactsPage)
					{
						// Cleared first, so only the first selection loads the guide.
						setup_page = false;
						((ContactsPage) param).browser.Navigate(new HtmlBrowser.Guide(this, "...Contacts.html"));
					}

					break;
			}

			return null;
		}

		bool setup_page;
	}

	[CreateImmediately, SpecialOptionPage, OptionsIcon("...Contacts.bmp")]
	sealed class ContactsPage: Options
	{
		public ContactsPage(SmartHelpExtension ext): base(ext)
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				if (components != null)
					components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.browser = new eldanix.HtmlBrowser();
			this.SuspendLayout();
			// 
			// browser
			// 
			this.browser.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Right | System.Windows.Forms.AnchorStyles.Bottom)
									| System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Top);
			this.browser.Location = new System.Drawing.Point(8, 4);
			this.browser.Name = "browser";
			this.browser.Size = new System.Drawing.Size(308, 224);
			this.browser.TabIndex = 4;
			// 
			// ContactsPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {  this.browser
																		});
			this.Name = "ContactsPage";
			this.Size = new System.Drawing.Size(324, 232);
			this.ResumeLayout(false);
		}

		public HtmlBrowser   browser;
		private System.ComponentModel.Container components = null;
	}
}
