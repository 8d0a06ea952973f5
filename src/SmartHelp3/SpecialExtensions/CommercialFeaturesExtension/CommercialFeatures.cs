/*
 * Provides one options page that hosts an HTML browser, but offers no page at all when an
 * extension of the Registration type is present. GetOptions sets setup_page when it builds the
 * page. The first OptionsPageBeforeSelected notification for that page clears the flag and loads
 * the guide, so navigation happens once per built page and only when the page is about to be
 * shown.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using eldanix;

namespace SmartHelp3.SpecialExtensions.CommercialFeaturesExtension
{
	[Done, NotDisableable, NoBugReports,
	 Guide_MapFile("...WndTabs_before.png" , "C:\\Code\\MyProjects\\SmartHelp3/Extensions/Special Extensions/CommercialFeatures/html/WndTabs_before.png"),
	 Guide_MapFile("...EndOf_after.png"    , "C:\\Code\\MyProjects\\SmartHelp3/Extensions/Special Extensions/CommercialFeatures/html/EndOf_after.png"),
	 Guide_MapFile("...EndOf_before.png"   , "C:\\Code\\MyProjects\\SmartHelp3/Extensions/Special Extensions/CommercialFeatures/html/EndOf_before.png"),
	 Guide_MapFile("...WndTabs_after.png"  , "C:\\Code\\MyProjects\\SmartHelp3/Extensions/Special Extensions/CommercialFeatures/html/WndTabs_after.png")]
	sealed class CommercialFeatures: SmartHelpSpecialExtension
	{
		public CommercialFeatures(): base() {}

		protected internal override Options[] GetOptions()
		{
			// Takes extensions and then inactive_extensions, the same order the gallery page uses.
			// Returning from inside the loop releases both locks.
			lock(Globals.extensions)
			lock(Globals.inactive_extensions)
			foreach(SmartHelpExtension extension in Globals.all_extensions)
				if (extension.GetType().FullName == "SmartHelp3.SpecialExtensions.RegistrationExtension.Registration")
					return Options.empty;

			// Set only when a page is actually returned, so the notification handler navigates
			// just for that new page.
			setup_page = true;

			return new Options[] { new CommercialFeaturesPage(this) };
		}

		protected override object OnUserNotify(string name, SmartHelpExtension source, object param)
		{
			switch(name)
			{
				case "OptionsPageBeforeSelected":

					if (setup_page && param is CommercialFeaturesPage)
					{
						// Cleared before navigating, so later selections of the page keep whatever
						// the user browsed to.
						setup_page = false;

						((CommercialFeaturesPage) param).browser.Navigate(new HtmlBrowser.Guide(this, "...CommercialFeatures.html"));
					}

					break;
			}

			return null;
		}

		/// <summary>
		/// True from GetOptions until the built page first navigates.
		/// </summary>
		bool setup_page;
	}

	[OptionsIcon("...CommercialFeatures.bmp"), CreateImmediately, SpecialOptionPage]
	sealed class CommercialFeaturesPage: Options
	{
		public CommercialFeaturesPage(SmartHelpExtension ext): base(ext)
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
			// CommercialFeaturesPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {  this.browser
																		});
			this.Name = "CommercialFeaturesPage";
			this.Size = new System.Drawing.Size(324, 232);
			this.ResumeLayout(false);
		}

		public HtmlBrowser   browser;
		private System.ComponentModel.Container components = null;
	}
}
