/*
 * Builds a gallery page listing one guide for each active or inactive extension whose
 * GuideAttribute has non-null html. The guides are sorted, and the gallery's own intro guide is
 * placed in front. Choosing an entry navigates the browser and records its html in last_page.
 * RegistryStore restores last_page on construction and saves it in Cleanup, so the page reopens on
 * the last viewed guide. The arrow buttons only step the combo selection.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using eldanix;

namespace SmartHelp3.SpecialExtensions.FeaturesGalleryExtension
{
	[Done, NotDisableable, NoBugReports]
	sealed class FeaturesGallery: SmartHelpSpecialExtension
	{
		public     FeaturesGallery     (): base() {}

		protected internal override Options[] GetOptions()
		{
			return new Options[] { new FeaturesGalleryPage(this) };
		}
	}

	[OptionsIcon("...FeaturesGallery.bmp"), SpecialOptionPage, CreateImmediately]
	sealed class FeaturesGalleryPage: Options
	{
		public FeaturesGalleryPage(SmartHelpExtension ext): base(ext)
		{
			// Runs before the list is filled, so the saved last_page is available for matching
			// below.
			RegistryStore.Restore(this);

			InitializeComponent();

 			ArrayList guides = new ArrayList();
			lock(Globals.extensions)
			lock(Globals.inactive_extensions)
			foreach(SmartHelpExtension e in Globals.all_extensions)
			{
				GuideAttribute ga = System.Attribute.GetCustomAttribute(e.GetType(), typeof(GuideAttribute)) as GuideAttribute;
				if (ga != null && ga.html != null)
					guides.Add(new HtmlBrowser.Guide(e, ga.html, e.GetType().Assembly));
			}

			guides.Sort(new HtmlBrowser.Guide.Comparer());

			// Inserted after sorting, so the intro always stays at index 0.
			guides.Insert(0, new HtmlBrowser.Guide(ext, "...FeaturesGallery.html"));

			extensions.Items.AddRange(guides.ToArray(typeof(object)) as object[]);

			// Finds the saved page. If nothing matches, i ends equal to Count and index 0 is
			// chosen. For example, with 4 items and no match, i is 4 and the intro is selected.
			int i;
			for (i = 0; i < extensions.Items.Count; i ++)
				if (((HtmlBrowser.Guide)extensions.Items[i]).html == last_page)
					break;

			extensions.SelectedIndex = i < extensions.Items.Count ? i : 0;

			comboBox1_SelectedIndexChanged(this, null);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				if (components != null)
					components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Persists last_page whether or not the dialog was canceled.
		/// </summary>
		protected internal override void Cleanup(bool canceled)
		{
			RegistryStore.Store(this);
		}

		private void InitializeComponent()
		{
			this.browser = new eldanix.HtmlBrowser();
			this.extensions = new System.Windows.Forms.ComboBox();
			this.previous = new System.Windows.Forms.Button();
			this.next = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// browser
			// 
			this.browser.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.browser.Location = new System.Drawing.Point(8, 32);
			this.browser.Name = "browser";
			this.browser.Size = new System.Drawing.Size(248, 150);
			this.browser.TabIndex = 3;
			// 
			// extensions
			// 
			this.extensions.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.extensions.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.extensions.Location = new System.Drawing.Point(12, 4);
			this.extensions.Name = "extensions";
			this.extensions.Size = new System.Drawing.Size(160, 21);
			this.extensions.TabIndex = 0;
			this.extensions.SelectedIndexChanged += new System.EventHandler(this.comboBox1_SelectedIndexChanged);
			// 
			// previous
			// 
			this.previous.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.previous.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.previous.Location = new System.Drawing.Point(176, 4);
			this.previous.Name = "previous";
			this.previous.Size = new System.Drawing.Size(36, 23);
			this.previous.TabIndex = 1;
			this.previous.Text = "&<<";
			this.previous.Click += new System.EventHandler(this.previous_Click);
			// 
			// next
			// 
			this.next.Anchor = ((System.Windows.Forms.AnchorStyles) (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
			this.next.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.next.Location = new System.Drawing.Point(216, 4);
			this.next.Name = "next";
			this.next.Size = new System.Drawing.Size(36, 23);
			this.next.TabIndex = 2;
			this.next.Text = ">&>";
			this.next.Click += new System.EventHandler(this.next_Click);
			// 
			// FeaturesGalleryPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {  this.previous,
																			this.extensions,
																			this.browser,
																			this.next
																		});
			this.Name = "FeaturesGalleryPage";
			this.Size = new System.Drawing.Size(264, 188);
			this.ResumeLayout(false);
		}
		#region Destructor data

		private System.ComponentModel.Container    components      = null;
		private HtmlBrowser                        browser;
		private System.Windows.Forms.Button        previous;
		private System.Windows.Forms.Button        next;
		private System.Windows.Forms.ComboBox      extensions;

		/// <summary>
		/// Saved through RegistryStore; holds the html of the guide shown last.
		/// </summary>
		[SaveInRegistry] private string            last_page       = "";

		#endregion
		#region Events

		public override string ToString()
		{
			return "Features gallery";
		}

		/// <summary>
		/// Arrow states follow the index. With 3 items at index 2, previous is enabled and next is
		/// disabled. Any exception, including one from Navigate, is swallowed.
		/// </summary>
		private void comboBox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			try
			{
				previous.Enabled = extensions.SelectedIndex > 0;
				next    .Enabled = extensions.SelectedIndex < extensions.Items.Count - 1;
				HtmlBrowser.Guide i = extensions.SelectedItem as HtmlBrowser.Guide;
				if (i != null)
					last_page        = i.html;
				browser.Navigate(i);
			}
			catch
			{}
		}
		#endregion

		private void previous_Click(object sender, System.EventArgs e)
		{
			// Changing SelectedIndex raises SelectedIndexChanged, which does the navigation.
			if(extensions.SelectedIndex > 0)
				extensions.SelectedIndex --;
		}

		private void next_Click(object sender, System.EventArgs e)
		{
			if(extensions.SelectedIndex < extensions.Items.Count - 1)
				extensions.SelectedIndex ++;
		}
	}
}
