/*
 * Adds an options page that gathers problem reports from every extension. When the page is about
 * to be shown, OnUserNotify sends MSG_GET_PROBLEMS to each extension in Globals.all_extensions,
 * indents the answers and adds them to the page's problems list under the extension's name. When
 * the page is left, the list is cleared, so the reports are collected again on each visit.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using eldanix;
using EnvDTE;

namespace SmartHelp3.SpecialExtensions.TroubleshooterExtension {
	//\description Troubleshooter
	//\notes Globally available.
	[Guide("../Documentation/Extensions/Troubleshooter.html")]
	[ComVisible(false), NotDisableable, Done]
	public sealed class Troubleshooter : SmartHelpSpecialExtension {

		//	constructor

		public Troubleshooter() {}

		//	methods

		protected internal override Options[] GetOptions() {
			return new Options[] { new TroubleshooterPage(this) };
		}

		//\descripton Gets possible problems with SmartHelp.

		public const string MSG_GET_PROBLEMS = "MsgTroubleshooter_GetProblems";

		/// <summary>
		/// Returns null for every message. Only the two page-selection notifications do any work,
		/// and both expect param to be the TroubleshooterPage.
		/// </summary>
		protected override object OnUserNotify(string name, SmartHelpExtension source, object param) {
			switch (name) {
				case "OptionsPageBeforeSelected":
					TroubleshooterPage page = (TroubleshooterPage)param;
					page.problems.Clear();
					foreach (SmartHelpExtension ext in Globals.all_extensions) {
						object answer = ext.PostUserNotify(MSG_GET_PROBLEMS, this, null);
						string[] strings = null;
						// An extension may answer with a single string or a string array. Any
						// other answer, including null, leaves strings null, and that extension is
						// skipped.
						if (answer is string)
							strings = new string[] { answer.ToString() };
						else
							strings = answer as string[];
						if (strings!=null && strings.Length>0) {
							// Indents every line by two spaces, so "a\nb" becomes "  a\n  b" under
							// the extension's name.
							for (int i=0; i<strings.Length; i++)
							strings[i] = "  "+strings[i].Replace("\n", "\n  ");
							page.problems.Add(ext.Name, strings);
						}
					}
					// When no extension reports anything, a single "None!" entry is shown instead
					// of an empty list.
					if (page.problems.list.Items.Count==0)
						page.problems.Add("None!", null);
					break;
				case "OptionsPageUnselected":
					((TroubleshooterPage)param).problems.Clear();
					break;
			}
			return null;
		}
	}

	//\description Options page.

	[OptionsIcon("../Misc/Troubleshooter.bmp")]
	[SpecialOptionPage]
	internal sealed class TroubleshooterPage : Options {

		//	controls

		private System.Windows.Forms.Label label1;
		public ListBox2 problems;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		//	constructor

		public TroubleshooterPage(SmartHelpExtension ext) : base(ext) {
			InitializeComponent();
		}

		//	methods

		protected override void Dispose(bool disposing) {
			if (disposing && components!=null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#region //	Designer generated code

		private void InitializeComponent() {
			this.label1 = new System.Windows.Forms.Label();
			this.problems = new ListBox2();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(148, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Detected problems:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// problems
			// 
			this.problems.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.problems.Font = new System.Drawing.Font("Trebuchet MS", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.problems.Location = new System.Drawing.Point(16, 28);
			this.problems.Name = "problems";
			this.problems.Size = new System.Drawing.Size(256, 108);
			this.problems.TabIndex = 1;
			// 
			// TroubleshooterPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.problems,
																		  this.label1});
			this.Name = "TroubleshooterPage";
			this.Size = new System.Drawing.Size(280, 140);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
