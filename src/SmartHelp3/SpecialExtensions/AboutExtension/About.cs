/*
 * Adds an About page as a special extension whose GetOptions returns a single AboutPage. The page
 * builds its controls, overwrites the designer label texts, makes the picture's pure green pixels
 * transparent and lists the lines GetVersions collects. GetVersions is static, so callers can use
 * it without creating the page.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using eldanix;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SmartHelp3.SpecialExtensions.AboutExtension
{
	[Done, NotDisableable, NoBugReports]
	sealed class About: SmartHelpSpecialExtension
	{
		public About(): base() {}

		/// <summary>
		/// Each call creates a new page instance.
		/// </summary>
		protected internal override Options[] GetOptions()
		{
			return new Options[] { new AboutPage(this) };
		}
	}

	[OptionsIcon("...About.bmp"), SpecialOptionPage]
	sealed class AboutPage: Options
	{
		private System.Windows.Forms.Label       smarthelp;
		private System.Windows.Forms.ListBox     versions;
		private System.Windows.Forms.Label       label3;
		private System.Windows.Forms.Label       by;
		private System.Windows.Forms.PictureBox  picture;
		private System.ComponentModel.Container  components = null;

		public AboutPage(SmartHelpExtension ext): base(ext)
		{
			// Must run first: the labels, picture and list box used below are created here.
			InitializeComponent();

			// Replaces the designer texts set in InitializeComponent; the picture's pure green
			// pixels are then made transparent.
			smarthelp.Text = "SmartHelp 3.04";
			by       .Text = "by Jallavo Vellarel in 2000-2002";

			((Bitmap) picture.Image).MakeTransparent(Utils.ColorFromRGB(Utils.RGB(0, 255, 0)));
			
			// The list shows the lines in the order GetVersions adds them.
			foreach (string version in GetVersions())
				versions.Items.Add(version);
		}

		/// <summary>
		/// Versions, paths and miscellaneous information, one per line: the page shows them and the
		/// bug and uninstall reports start with them. The uninstaller calls it outside Visual
		/// Studio, so nothing here asks Globals.app: the host is the executable this process runs.
		/// </summary>
		internal static unsafe string[] GetVersions()
		{
			ArrayList list = new ArrayList();
			list.Add(Globals.PRODUCT_FULLNAME);
			list.Add("SmartHelp path: " + Assembly.GetExecutingAssembly().Location);
			list.Add(".NET Framework: " + Environment.Version + " (" + RuntimeEnvironment.GetRuntimeDirectory() + ")");
			list.Add("Operating system: " + Environment.OSVersion);

			string host;
			// host is filled through the out parameter and is printed before the returned version.
			string version = SmartHelp.GetFileVersion(0, out host);
			list.Add("Host: " + host + " " + version);

			SmartHelp.SYSTEM_INFO info;
			// GetSystemInfo takes the struct's address as an int. The struct lives on the stack
			// and is filled in place, which is why this method is unsafe.
			SmartHelp.GetSystemInfo((int)&info);
			// The revision is printed as four lowercase hex digits, for example 1 becomes "0001".
			list.Add("Processors: " + info.dwNumberOfProcessors + " (type " + info.dwProcessorType
				+ ", level " + info.wProcessorLevel + ", revision " + info.wProcessorRevision.ToString("x4") + ")");

			return (string[])list.ToArray(typeof(string));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				if (components != null)
					components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// The picture's bitmap comes from this type's resources under the key "picture.Image"; the
		/// constructor casts that image to Bitmap.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources
				= new ResourceManager(typeof(AboutPage));
			this.smarthelp = new System.Windows.Forms.Label();
			this.by = new System.Windows.Forms.Label();
			this.versions = new System.Windows.Forms.ListBox();
			this.label3 = new System.Windows.Forms.Label();
			this.picture = new System.Windows.Forms.PictureBox();
			this.SuspendLayout();
			// 
			// smarthelp
			// 
			this.smarthelp.Font = new System.Drawing.Font("Trebuchet MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.smarthelp.Location = new System.Drawing.Point(88, 136);
			this.smarthelp.Name = "smarthelp";
			this.smarthelp.Size = new System.Drawing.Size(400, 24);
			this.smarthelp.TabIndex = 0;
			this.smarthelp.Text = "SmartHelp 3.0";
			this.smarthelp.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// by
			// 
			this.by.Font = new System.Drawing.Font("Trebuchet MS", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.by.Location = new System.Drawing.Point(124, 160);
			this.by.Name = "by";
			this.by.Size = new System.Drawing.Size(364, 24);
			this.by.TabIndex = 1;
			this.by.Text = "by Jallavo Vellarel in 2000-2002";
			// 
			// versions
			// 
			this.versions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.versions.HorizontalScrollbar = true;
			this.versions.IntegralHeight = false;
			this.versions.Location = new System.Drawing.Point(80, 208);
			this.versions.Name = "versions";
			this.versions.Size = new System.Drawing.Size(392, 76);
			this.versions.TabIndex = 3;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(72, 188);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(332, 20);
			this.label3.TabIndex = 2;
			this.label3.Text = "Versions, paths and miscellaneous informations:";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// picture
			// 
			this.picture.Image = ((System.Drawing.Bitmap)(resources.GetObject("picture.Image")));
			this.picture.Location = new System.Drawing.Point(4, 4);
			this.picture.Name = "picture";
			this.picture.Size = new System.Drawing.Size(544, 128);
			this.picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.picture.TabIndex = 1;
			this.picture.TabStop = false;
			// 
			// AboutPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.label3,
																		  this.versions,
																		  this.picture,
																		  this.smarthelp,
																		  this.by});
			this.Name = "AboutPage";
			this.Size = new System.Drawing.Size(552, 292);
			this.ResumeLayout(false);

		}
	}
}
