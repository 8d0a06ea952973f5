/*
 * Defines marker attributes for extension classes and an options page that reports them.
 * WhatsDonePage's constructor turns each extension in Globals.all_extensions into a tree node
 * labelled by its Done and Experimental attributes, with the CommentAttribute texts as child
 * nodes. It adds a node for each type in Globals.failed_extensions and shows all nodes sorted by
 * label.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using eldanix;

namespace SmartHelp3 {
	//\description SmartHelpExtension done attribute.

	[ComVisible(false), AttributeUsage(AttributeTargets.Class)]
	public sealed class DoneAttribute : Attribute {
		public DoneAttribute() {}
	}
	//\description Mark a class as experimental (and done).
	//	useful when User implements its own code of SmartHelpExtension which is not backed up by the SmartHelp's author

	[AttributeUsage(AttributeTargets.Class), ComVisible(false)]
	public sealed class ExperimentalAttribute : Attribute {
		public ExperimentalAttribute() {}
	}
	//\description SmartHelpExtension comment attribute.

	[ComVisible(false), AttributeUsage(AttributeTargets.Class, AllowMultiple=true)]
	public sealed class CommentAttribute : Attribute {
		/// <summary>
		/// A class may carry several comments; each one becomes a child node on the page.
		/// </summary>
		public readonly string comment;
		public CommentAttribute(string comment) {
			this.comment = comment;
		}
	}
}

namespace SmartHelp3.SpecialExtensions.WhatsDoneExtension {
	//\description WhatsDone
	//\notes Globally available.
	[NotDisableable, NoBugReports, Done]
	internal sealed class WhatsDone : SmartHelpSpecialExtension {
		//	constructor

		public WhatsDone() {}

		//	methods

		protected internal override Options[] GetOptions() {
			return new Options[] { new WhatsDonePage(this) };
		}
	}

	//\description Options page.

	[OptionsIcon("../Misc/WhatsDone.bmp")]
	[SpecialOptionPage]
	internal class WhatsDonePage : Options {

		//	controls

		private System.Windows.Forms.TreeView dones;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		//	constructor

		public WhatsDonePage(SmartHelpExtension ext) : base(ext) {
			InitializeComponent();
			ArrayList nodes = new ArrayList();
			foreach (SmartHelpExtension item in Globals.all_extensions) {
				Type t = item.GetType();
				bool isdone = Attribute.IsDefined(t, typeof(DoneAttribute));
				bool isexperimental = Attribute.IsDefined(t, typeof(ExperimentalAttribute));
				// Experimental takes precedence over done in both label and colour. A class marked
				// Experimental but not Done is labelled "experimental" and is first set red, then
				// blue.
				TreeNode tn = new TreeNode(item.Name+": "+(isexperimental ? "experimental" : (isdone ? "done" : "not done")));
				if (!isdone)
					tn.ForeColor = Color.Red;
				if (isexperimental)
					tn.ForeColor = Color.Blue;
				nodes.Add(tn);
				foreach (CommentAttribute ca in Attribute.GetCustomAttributes(t, typeof(CommentAttribute)))
					tn.Nodes.Add(ca.comment);
			}
			// Types that failed to initialize have no instance, so only the type name is shown, in
			// green.
			foreach (Type t in Globals.failed_extensions) {
				TreeNode tn = new TreeNode(t.Name+": failed to initialize");
				tn.ForeColor = Color.Green;
				nodes.Add(tn);
			}
			dones.Nodes.Clear();
			// All nodes are sorted together by label before insertion, so failed types are mixed
			// in by name rather than listed last.
			nodes.Sort(new TreeNodeComparer());
			foreach (TreeNode node in nodes)
				dones.Nodes.Add(node);
		}

		//	methods

		protected override void Dispose(bool disposing) {
			if (disposing && components!=null)
				components.Dispose();
			base.Dispose(disposing);
		}

		//\description Gets page's description.

		public override string ToString() {
			return "What's done";
		}

		#region //	Designer generated code

		private void InitializeComponent() {
			this.dones = new System.Windows.Forms.TreeView();
			this.SuspendLayout();
			// 
			// dones
			//
			this.dones.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.dones.FullRowSelect = true;
			this.dones.HotTracking = true;
			this.dones.ImageIndex = -1;
			this.dones.Location = new System.Drawing.Point(8, 4);
			this.dones.Name = "dones";
			this.dones.SelectedImageIndex = -1;
			this.dones.Size = new System.Drawing.Size(172, 144);
			this.dones.TabIndex = 0;
			// 
			// WhatsDonePage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.dones});
			this.Name = "WhatsDonePage";
			this.Size = new System.Drawing.Size(188, 152);
			this.ResumeLayout(false);

		}
		#endregion

		//	classes

		private class TreeNodeComparer : IComparer {
			public int Compare(object x, object y) {
				// Compares labels with the culture-sensitive String.CompareTo.
				return ((TreeNode)x).Text.CompareTo(((TreeNode)y).Text);
			}
		}
	}
}
