/*
 * Detects a Visual Studio add-in registered under AddIns\VAssistNET.Connect, sets an exported
 * SHActive flag in its patch library, and offers a page for excluding single extensions from
 * special handling. Detection runs once in the VAssistCompatibility constructor and fills
 * read-only fields. The page lists extensions marked with SpecialVisualAssistHandlingAttribute,
 * and PlantConfig stores the unchecked ones, sorted, in no_vassist_special_handling.
 * IsVisualAssistDetected then answers per extension by binary search in that list.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using eldanix;
using EnvDTE;

namespace SmartHelp3 {
	//\description Should be used with SpecialExtensions.VAssistCompatibilityExtension.VAssistCompatibilityPage.

	[ComVisible(false), AttributeUsage(AttributeTargets.Class)]
	public sealed class SpecialVisualAssistHandlingAttribute : Attribute {
		public SpecialVisualAssistHandlingAttribute() {}
	}
}

namespace SmartHelp3.SpecialExtensions.VAssistCompatibilityExtension {
	//\description Visual Assist.NET compatibility (icon disabilities).
	//\notes Disableable.

	[InitPriority(InitPriorityAttribute.RELATIVE.AFTER, typeof(OptionsExtension.Options))]
	[ComVisible(false), NotDisableable, Done]
	public sealed class VAssistCompatibility : SmartHelpSpecialExtension {
		/// <summary>
		/// File names looked up in the add-in's satellite directory. VAssistNET.dll must load
		/// first, then one of the two editor module names, then VANETPatch.dll.
		/// </summary>
		public const string VAssistNET_dll = "VAssistNET.dll";
		const string EdTer_dll1 = "VANet.dll";
		const string EdTer_dll2 = "EdTer.dll";
		public const string VANETPatch_dll = "VANETPatch.dll";

		//\description Gets extension's description.

		public const string MSG_GET_VASSIST_COMPATIBILITY_DESCRIPTION = "Msg_VAssistCompatibility_GetDescription";

		//	vars
		[SaveInRegistry]
		internal string[] no_vassist_special_handling = new string[] {};
		/// <summary>
		/// Module handles from LoadLibrary, 0 when a module was not loaded. The page reads
		/// vassistnet to tell an absent add-in apart from one that lacks the exported flag.
		/// </summary>
		public readonly int vassistnet = 0;
		public readonly int edter = 0;
		public readonly int vanetpatch = 0;
		/// <summary>
		/// VisualAssist_detected becomes true only when the whole load chain succeeds and SHActive
		/// is set. VisualAssist_installed only records that the registry key exists in either hive.
		/// </summary>
		public readonly bool VisualAssist_detected = false;
		public readonly bool VisualAssist_installed = false;

		//	constructor

		public unsafe VAssistCompatibility() {
			// Saved settings are restored before detection. Any exception after this point ends in
			// the outer catch and leaves the remaining fields at their defaults.
			RegistryStore.Restore(this);
			try {
				string vassistnet_dir = "";
				try {
					using (Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(((_DTE)Globals.app).RegistryRoot+@"\AddIns\VAssistNET.Connect")) {
						if (regkey != null) {
							VisualAssist_installed = true;
							// Bit 1 of LoadBehavior marks the add-in as loaded. A value of 3 gives
							// 3 & 1 = 1, so the satellite path is read, while 2 gives 0 and the
							// path stays empty. A missing value counts as 0, and a non-integer
							// value throws into the catch.
							if (((int)regkey.GetValue("LoadBehavior", 0) & 1) != 0)
								vassistnet_dir = (string)regkey.GetValue("SatelliteDLLPath", "");
						}
					}
				}
				catch {
					vassistnet_dir = "";
				}
				// The machine-wide key is read only when the per-user key gave no path, so a
				// per-user registration takes precedence.
				if (vassistnet_dir == "")
					// try HKLM
					try {
						using (Microsoft.Win32.RegistryKey regkey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(((_DTE)Globals.app).RegistryRoot+@"\AddIns\VAssistNET.Connect")) {
							if (regkey != null) {
								VisualAssist_installed = true;
								if (((int)regkey.GetValue("LoadBehavior", 0) & 1) != 0)
									vassistnet_dir = (string)regkey.GetValue("SatelliteDLLPath", "");
							}
						}
					}
					catch {
						vassistnet_dir = "";
					}
				if (vassistnet_dir != "") {
					vassistnet = Win32.LoadLibrary(System.IO.Path.Combine(vassistnet_dir, VAssistNET_dll));
					if (vassistnet != 0) {
						edter = Win32.LoadLibrary(System.IO.Path.Combine(vassistnet_dir, EdTer_dll1));
						if (edter == 0)
							edter = Win32.LoadLibrary(System.IO.Path.Combine(vassistnet_dir, EdTer_dll2));
						if (edter != 0) {
							vanetpatch = Win32.LoadLibrary(System.IO.Path.Combine(vassistnet_dir, VANETPatch_dll));
							if (vanetpatch != 0) {
								// SHActive is read as the address of a bool inside the patch
								// library and set to true. Detection counts as successful only
								// after this write.
								bool* shactive = (bool*)Win32.GetProcAddress(vanetpatch, "SHActive");
								if (shactive != null) {
									*shactive = true;
									VisualAssist_detected = true;
								}
							}
						}
					}
				}
			}
			catch {
			}
		}

		//	methods

		protected override object OnUserNotify(string name, SmartHelpExtension source, object param) {
			return null;
		}

		protected internal override Options[] GetOptions() {
			return new Options[] { new VAssistCompatibilityPage(this) };
		}

		//\description Checks if Visual Assist.NET is detected (by Visual Assist.NET).

		public bool IsVisualAssistDetected(SmartHelpExtension ext) {
			// Returns false when nothing was detected, and also when the extension's ToString() is
			// in the exclusion list. A null extension gets the plain detection result.
			if (!VisualAssist_detected)
				return VisualAssist_detected;
			// Array.BinarySearch needs no_vassist_special_handling sorted with the default
			// comparer, which PlantConfig keeps by sorting before it stores the array.
			if (ext != null && Array.BinarySearch(no_vassist_special_handling, ext.ToString())>=0)
				return false;
			return VisualAssist_detected;
		}

		//\description Returns VANet.dll (VAssist 6.x) or EdTer.dll (VAssist 5.x) dependent on which version is loaded.

		static public string EdTer_dll {
			get {
				// Picks the name by which module is already loaded in the process. A non-zero
				// handle for VANet.dll returns that name; otherwise EdTer.dll is returned, even
				// when neither module is loaded.
				if (Win32.GetModuleHandle(EdTer_dll1)!=0)
					return EdTer_dll1;
				return EdTer_dll2;
			}
		}
	}

	//\description Options page.

	[OptionsIcon("../Misc/VAssistCompatibility.bmp")]
	[SpecialOptionPage]
	internal class VAssistCompatibilityPage : Options {

		//	controls

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox vassist_detected;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private mySplitter splitter;
		private System.Windows.Forms.CheckedListBox list;
		private System.Windows.Forms.TextBox description;
		private System.Windows.Forms.Panel panel3;
		private mySplitter mySplitter1;
		private System.Windows.Forms.Panel panel4;
		private System.Windows.Forms.Label label2;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		//	constructor

		public VAssistCompatibilityPage(SmartHelpExtension parent) : base(parent) {
			// Once the controls exist, every extension whose type carries
			// SpecialVisualAssistHandlingAttribute is added to the check list, with both extension
			// collections locked.
			InitializeComponent();

			// Add special VisualAssist.NET handling
			lock (Globals.extensions)
			lock (Globals.inactive_extensions)
			foreach (SmartHelpExtension ext in Globals.all_extensions)
				if (Attribute.IsDefined(ext.GetType(), typeof(SpecialVisualAssistHandlingAttribute)))
					list.Items.Add(ext);

			VAssistCompatibility compatibility = (VAssistCompatibility)parent;
			// There are three states: flag set (options enabled), add-in module loaded but flag
			// missing, and add-in module not loaded. The last two disable panel1, so the list
			// cannot be changed.
			if (compatibility.vassistnet != 0) {
				if (compatibility.VisualAssist_detected)
					vassist_detected.Text = "   Visual Assist.NET detected.\r\n\r\n   You shouldn't really alter options below until asked to do so by the SmartHelp's support. However, if you do so anyway, restart Visual Studio for changes to take the effect and make sure you have both the Visual Assist and the SmartHelp add-ins set to load at the Visual Studio's startup.";
				else {
					vassist_detected.Text = "Visual Assist.NET detected, but SmartHelp support is not found - be sure you downloaded at least 5.0.0.1038 version of VA.NET!";
					panel1.Enabled = false;
				}
			} else {
				vassist_detected.Text = "   Visual Assist.NET not detected!\r\n\r\n   If it's installed, please make sure you have both the Visual Assist and the SmartHelp add-ins set to load at the Visual Studio's startup.";
				panel1.Enabled = false;
			}
		}

		//	methods

		protected override void Dispose(bool disposing) {
			if (disposing && components!=null)
				components.Dispose();
			base.Dispose(disposing);
		}

		protected internal override void SuckConfig() {
			// An item is checked when its ToString() is absent from the exclusion list. Because
			// the list box is Sorted, indexes refer to sorted order, which this loop and
			// PlantConfig share.
			for (int i=0; i<list.Items.Count; i++) {
				SmartHelpExtension item = list.Items[i] as SmartHelpExtension;
				if (item != null)
					list.SetItemChecked(i, Array.BinarySearch(((VAssistCompatibility)ext).no_vassist_special_handling, item.ToString())<0);
			}
		}

		protected internal override void PlantConfig() {
			ArrayList uncheckedones = new ArrayList();
			for (int i=0; i<list.Items.Count; i++) {
				if (!list.GetItemChecked(i)) {
					SmartHelpExtension item = list.Items[i] as SmartHelpExtension;
					if (item != null)
						uncheckedones.Add(item.ToString());
				}
			}
			// Sorting keeps the order that the binary searches rely on. When every item is
			// checked, an empty array is stored.
			uncheckedones.Sort();
			((VAssistCompatibility)ext).no_vassist_special_handling = (uncheckedones.ToArray(typeof(string)) as string[]);
		}

		#region //	Designer generated code

		private void InitializeComponent() {
			this.list = new System.Windows.Forms.CheckedListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.description = new System.Windows.Forms.TextBox();
			this.vassist_detected = new System.Windows.Forms.TextBox();
			this.panel1 = new System.Windows.Forms.Panel();
			this.panel2 = new System.Windows.Forms.Panel();
			this.splitter = new mySplitter();
			this.panel4 = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.panel3 = new System.Windows.Forms.Panel();
			this.mySplitter1 = new mySplitter();
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.panel4.SuspendLayout();
			this.panel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// list
			// 
			this.list.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.list.HorizontalScrollbar = true;
			this.list.IntegralHeight = false;
			this.list.Location = new System.Drawing.Point(0, 24);
			this.list.Name = "list";
			this.list.Size = new System.Drawing.Size(320, 44);
			this.list.Sorted = true;
			this.list.TabIndex = 0;
			this.list.SelectedIndexChanged += new System.EventHandler(this.checkedListBox1_SelectedIndexChanged);
			this.list.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBox1_ItemCheck);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(4, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(112, 20);
			this.label1.TabIndex = 0;
			this.label1.Text = "Description:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// description
			// 
			this.description.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.description.AutoSize = false;
			this.description.HideSelection = false;
			this.description.Location = new System.Drawing.Point(0, 24);
			this.description.Multiline = true;
			this.description.Name = "description";
			this.description.ReadOnly = true;
			this.description.Size = new System.Drawing.Size(320, 76);
			this.description.TabIndex = 1;
			this.description.Text = "";
			// 
			// vassist_detected
			// 
			this.vassist_detected.Dock = System.Windows.Forms.DockStyle.Top;
			this.vassist_detected.Multiline = true;
			this.vassist_detected.Name = "vassist_detected";
			this.vassist_detected.ReadOnly = true;
			this.vassist_detected.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.vassist_detected.Size = new System.Drawing.Size(320, 44);
			this.vassist_detected.TabIndex = 0;
			this.vassist_detected.Text = "vassist_detected";
			// 
			// panel1
			// 
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.panel2,
																				 this.splitter,
																				 this.panel4});
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 50);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(320, 174);
			this.panel1.TabIndex = 3;
			// 
			// panel2
			// 
			this.panel2.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.description,
																				 this.label1});
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(0, 73);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(320, 101);
			this.panel2.TabIndex = 1;
			// 
			// splitter
			// 
			this.splitter.Dock = System.Windows.Forms.DockStyle.Top;
			this.splitter.Enabled = false;
			this.splitter.Factor = 0.4F;
			this.splitter.Location = new System.Drawing.Point(0, 69);
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(320, 4);
			this.splitter.TabIndex = 1;
			this.splitter.TabStop = false;
			// 
			// panel4
			// 
			this.panel4.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.list,
																				 this.label2});
			this.panel4.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel4.Name = "panel4";
			this.panel4.Size = new System.Drawing.Size(320, 69);
			this.panel4.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(4, 0);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(228, 20);
			this.label2.TabIndex = 0;
			this.label2.Text = "Special VisualAssist.NET handling:";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// panel3
			// 
			this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel3.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.panel1,
																				 this.mySplitter1,
																				 this.vassist_detected});
			this.panel3.Location = new System.Drawing.Point(8, 4);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(320, 224);
			this.panel3.TabIndex = 4;
			// 
			// mySplitter1
			// 
			this.mySplitter1.Dock = System.Windows.Forms.DockStyle.Top;
			this.mySplitter1.Enabled = false;
			this.mySplitter1.Factor = 0.2F;
			this.mySplitter1.Location = new System.Drawing.Point(0, 44);
			this.mySplitter1.Name = "mySplitter1";
			this.mySplitter1.Size = new System.Drawing.Size(320, 6);
			this.mySplitter1.TabIndex = 1;
			this.mySplitter1.TabStop = false;
			// 
			// VAssistCompatibilityPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.panel3});
			this.Name = "VAssistCompatibilityPage";
			this.Size = new System.Drawing.Size(336, 232);
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		//\description Gets a string describing the page.

		public override string ToString() {
			return "Visual Assist.NET compatibility";
		}

		private void checkedListBox1_SelectedIndexChanged(object sender, System.EventArgs e) {
			SmartHelpExtension ext = list.SelectedItem as SmartHelpExtension;
			if (ext!=null) {
				// The selected extension supplies its own description in answer to
				// MSG_GET_VASSIST_COMPATIBILITY_DESCRIPTION. A null or non-string answer leaves
				// the box empty.
				string answer = ext.PostUserNotify(VAssistCompatibility.MSG_GET_VASSIST_COMPATIBILITY_DESCRIPTION, this.ext) as string;
				if (answer == null)
					answer = "";
				description.Text = answer;
			} else
				description.Text = "";
		}

		private void checkedListBox1_ItemCheck(object sender, System.Windows.Forms.ItemCheckEventArgs e) {
			// Any check change marks the page modified. The exclusion list itself is rewritten
			// only in PlantConfig.
			Modified();
		}
	}
}
