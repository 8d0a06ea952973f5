/*
 * Defines attributes that tag a class with version-history entries and release dates, plus an
 * options page holding one list box. VersionHistoryEntryAttribute keeps the raw text, a kind and
 * an extension type. Its entry property builds the display text on each read: it finds the loaded
 * extension of that type and wraps the text in a phrase chosen by the kind.
 */
namespace SmartHelp3.SpecialExtensions.WhatsNewExtension {
	using System;
	using System.Runtime.InteropServices;
	using SmartHelp3.SpecialExtensions.OptionsExtension;
	using SmartHelp3.SpecialExtensions.TroubleshooterExtension;

	[ComVisible(false)]
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class VersionHistoryEntryAttribute : Attribute {
		public readonly string version;
		private readonly string orig_entry;
		private readonly TYPE type;
		private readonly Type ext;
		/// <summary>
		/// The short form sets TYPE.NONE and no extension, so entry returns the text unchanged.
		/// </summary>
		public VersionHistoryEntryAttribute(string version, string entry) {
			this.version = version;
			// A null entry is stored as "", so the Length checks in entry cannot fail on null.
			this.orig_entry = entry == null ? "" : entry;
			type = TYPE.NONE;
			ext = null;
		}
		public VersionHistoryEntryAttribute(string version, string entry, TYPE type, Type ext) {
			this.version = version;
			this.orig_entry = entry == null ? "" : entry;
			this.type = type;
			this.ext = ext;
		}
		public string entry {
			get {
				SmartHelpExtension src = null;
				// The feature name is resolved on each read from the extensions that are loaded.
				// It shows "?" when ext matches no loaded extension.
				foreach (SmartHelpExtension extension in Globals.all_extensions) {
					// Only an extension whose runtime type equals ext exactly is matched; a
					// subclass of ext does not match.
					if (extension.GetType() == ext) { src = extension; break; }
				}
				string name = src != null ? src.Name : "?";
				switch (type) {
					// Example: for an extension named X, empty text gives "Added X feature." and
					// the text "tabs" gives "Added X feature: tabs".
					case TYPE.ADDED: return "Added " + name + " feature" + (orig_entry.Length > 0 ? ": " + orig_entry : ".");
					// Unlike ADDED and REMOVED, this form and the IMPROVED form keep the colon
					// even when the text is empty.
					case TYPE.BUGFIXED: return "Bugfix in " + name + ": " + orig_entry;
					case TYPE.IMPROVED: return name + " improvement: " + orig_entry;
					case TYPE.REMOVED: return "Removed " + name + " feature" + (orig_entry.Length > 0 ? ": " + orig_entry : ".");
					case TYPE.NONE:
					default: return orig_entry;
				}
			}
		}
	}

	[ComVisible(false)]
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class VersionReleaseDateAttribute : Attribute {
		public readonly string version, date;
		public VersionReleaseDateAttribute(string version, string date) {
			this.version = version;
			this.date = date;
		}
	}

	[SpecialOptionPage]
	[OptionsIcon("...WhatsNew.bmp")]
	sealed class WhatsNewPage : SmartHelp3.Options {
		internal ListBox2 list;
		private System.ComponentModel.Container components = null;
		public WhatsNewPage(SmartHelpExtension ext) : base(ext) { InitializeComponent(); }
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}
		public override string ToString() { return "What's new"; }
		private void InitializeComponent() {
			this.list = new SmartHelp3.SpecialExtensions.TroubleshooterExtension.ListBox2();
			this.SuspendLayout();
			// 
			// list
			// 
			this.list.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right));
			this.list.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.list.Location = new System.Drawing.Point(8, 4);
			this.list.Name = "list";
			this.list.Size = new System.Drawing.Size(136, 144);
			this.list.TabIndex = 0;
			// 
			// WhatsNewPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																										this.list});
			this.Name = "WhatsNewPage";
			this.Size = new System.Drawing.Size(152, 152);
			this.ResumeLayout(false);

		}
	}

}
