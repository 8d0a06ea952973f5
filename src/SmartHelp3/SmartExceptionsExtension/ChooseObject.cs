/*
 * Shows a modal picker that lists the classes or functions found in the open solution's code files
 * as a tree, and returns the one the user picks as a dotted path. RecreateTree walks each project
 * item's code model with Walker. MergeNodes then joins the per-file node arrays according to the
 * chosen layout, and MarkNodes grays every node whose icon is not of the requested kind so that
 * tree_BeforeSelect can refuse it. The layout and window size persist through RegistryStore: they
 * are restored before the controls exist and stored again in Dispose. ShowDialog turns the chosen
 * node's FullPath into the returned string.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using eldanix;

namespace SmartHelp3.SmartExceptionsExtension
{
	/// <summary>
	/// Summary description for ChooseObject.
	/// </summary>
	internal class ChooseObject : FormNearCursor
	{
		/// <summary>
		/// Values index the rows of relevant_icons, so their order must match that array.
		/// </summary>
		internal enum TYPE {
			CLASS = 0,
			FUNCTION
		};

		/// <summary>
		/// Values equal the item indexes of the layout combo box ("Mixed", "Project items"), and
		/// the code casts between the two.
		/// </summary>
		private enum LAYOUT {
			MIXED = 0,
			PROJECT_ITEMS
		};

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TreeView tree;
		private System.Windows.Forms.Button select;
		private System.Windows.Forms.Button cancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ComboBox layout;
		private System.Windows.Forms.ImageList image_list;

		[SaveInRegistry]
		private LAYOUT tree_layout = LAYOUT.MIXED;
		/// <summary>
		/// Stays Size.Empty until a size has been stored; while it is empty, ChooseObject_Load
		/// keeps the designer size.
		/// </summary>
		[SaveInRegistry]
		private Size size;

		private TYPE type;
		/// <summary>
		/// This gray foreground also marks a node as unselectable, and tree_BeforeSelect compares
		/// against it.
		/// </summary>
		private readonly Color disabled_color = SystemColors.GrayText;
		/// <summary>
		/// Set to the picked node's FullPath by select_Click; null means nothing was chosen.
		/// </summary>
		public string selected_object = null;

		/// <summary>
		/// One row per TYPE. A node qualifies when its image index falls in a range that starts at
		/// one of these icons and ends three past it. That range covers the four access variants
		/// (Public, Protected, Private, Internal) that each icon group has in the image list.
		/// </summary>
		private static readonly Walker.NodeIcons[][] relevant_icons = new Walker.NodeIcons[][] {
			new Walker.NodeIcons[] {
				Walker.NodeIcons.CLASS
			},
			new Walker.NodeIcons[] {
				Walker.NodeIcons.FUNCTION_CONSTRUCTOR,
				Walker.NodeIcons.FUNCTION_CONSTRUCTOR_STATIC,
				Walker.NodeIcons.FUNCTION,
				Walker.NodeIcons.FUNCTION_STATIC,
				Walker.NodeIcons.PROPERTY_GET,
				Walker.NodeIcons.PROPERTY_GET_STATIC,
				Walker.NodeIcons.PROPERTY_SET,
				Walker.NodeIcons.PROPERTY_SET_STATIC
			}
		};

		public ChooseObject(TYPE type, string initial_select_path) {
			this.type = type;

			// Restore runs before InitializeComponent, so tree_layout already holds the saved
			// layout when the combo box is set from it.
			RegistryStore.Restore(this);

			InitializeComponent();

			// An image's position in this list is its image index. Walker.NodeIcons values are
			// used as those indexes in MarkNodes and MergeNodes, so this order must stay in step
			// with that enum.
			ImageListBugWorkaround.Fix(image_list, components,
				new AssociatedImage(tree, "...FileLayoutIcons_00_Event.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_01_Namespace.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_02_Error.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_03_Macro.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_04_Class_Public.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_05_Class_Protected.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_06_Class_Private.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_07_Class_Internal.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_08_Interface_Public.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_09_Interface_Protected.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_10_Interface_Private.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_11_Interface_Internal.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_12_Struct_Public.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_13_Struct_Protected.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_14_Struct_Private.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_15_Struct_Internal.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_16_Enum_Public.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_17_Enum_Protected.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_18_Enum_Private.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_19_Enum_Internal.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_20_Delegate_Public.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_21_Delegate_Protected.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_22_Delegate_Private.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_23_Delegate_Internal.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_24_Constructor_Public.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_25_Constructor_Protected.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_26_Constructor_Private.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_27_Constructor_Internal.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_28_Constructor_Static_Public.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_29_Constructor_Static_Protected.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_30_Constructor_Static_Private.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_31_Constructor_Static_Internal.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_32_Function_Public.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_33_Function_Protected.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_34_Function_Private.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_35_Function_Internal.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_36_Function_Static_Public.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_37_Function_Static_Protected.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_38_Function_Static_Private.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_39_Function_Static_Internal.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_40_Property_Public.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_41_Property_Protected.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_42_Property_Private.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_43_Property_Internal.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_44_Property_Static_Public.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_45_Property_Static_Protected.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_46_Property_Static_Private.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_47_Property_Static_Internal.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_48_Property_Get_Public.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_49_Property_Get_Protected.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_50_Property_Get_Private.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_51_Property_Get_Internal.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_52_Property_Static_Get_Public.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_53_Property_Static_Get_Protected.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_54_Property_Static_Get_Private.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_55_Property_Static_Get_Internal.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_56_Property_Set_Public.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_57_Property_Set_Protected.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_58_Property_Set_Private.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_59_Property_Set_Internal.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_60_Property_Static_Set_Public.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_61_Property_Static_Set_Protected.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_62_Property_Static_Set_Private.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_63_Property_Static_Set_Internal.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_64_Variable_Public.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_65_Variable_Protected.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_66_Variable_Private.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_67_Variable_Internal.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_68_Variable_Static_Public.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_69_Variable_Static_Protected.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_70_Variable_Static_Private.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_71_Variable_Static_Internal.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_72_Enum_Const_Public.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_73_Enum_Const_Protected.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_74_Enum_Const_Private.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_75_Enum_Const_Internal.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_76_Typedef.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_77_Include.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_78_Union.bmp"),
				new AssociatedImage(null, "...FileLayoutIcons_79_ProjectItem.bmp")
			);

			// Puts the combo box on the restored layout.
			layout.SelectedIndex = (int)tree_layout;

			Text = (type == TYPE.CLASS) ? "Choose Class" : "Choose Function";
			RecreateTree();

			// A null path leaves nothing selected. Setting SelectedNode goes through the select
			// handlers, which also update the Select button.
			if (initial_select_path != null) {
				tree.SelectedNode = Utils.FindNode(tree, initial_select_path);
			}
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				// The current window size is copied into the persisted field before Store writes
				// the [SaveInRegistry] fields.
				size = Size;
				RegistryStore.Store(this);
				if (components != null) components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Hides Form.ShowDialog and returns a string instead of a DialogResult: null when
		/// cancelled, otherwise the picked path with the tree separator "#" replaced by dots. In
		/// the Project items layout the first segment is the project item root and is dropped, e.g.
		/// "Foo.cs#NS#C#M" becomes "NS#C#M" and then "NS.C.M".
		/// </summary>
		public string ShowDialog() {
			// Cleared first so that a value from an earlier showing is not returned after a
			// cancel.
			selected_object = null;
			base.ShowDialog();

			string s = selected_object;
			if (s == null) return null;
			if (tree_layout == LAYOUT.PROJECT_ITEMS) {
				int idx = s.IndexOf(tree.PathSeparator);
				if (idx != -1) s = s.Substring(idx + tree.PathSeparator.Length);
			}
			return s.Replace(tree.PathSeparator, ".");
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(ChooseObject));
			this.tree = new System.Windows.Forms.TreeView();
			this.image_list = new System.Windows.Forms.ImageList(this.components);
			this.select = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.cancel = new System.Windows.Forms.Button();
			this.layout = new System.Windows.Forms.ComboBox();
			this.SuspendLayout();
			// 
			// tree
			// 
			this.tree.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right));
			this.tree.FullRowSelect = true;
			this.tree.HotTracking = true;
			this.tree.Location = new System.Drawing.Point(7, 8);
			this.tree.Name = "tree";
			this.tree.PathSeparator = "#";
			this.tree.Size = new System.Drawing.Size(338, 272);
			this.tree.Sorted = true;
			this.tree.TabIndex = 0;
			this.tree.DoubleClick += new System.EventHandler(this.tree_DoubleClick);
			this.tree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tree_AfterSelect);
			this.tree.BeforeSelect += new System.Windows.Forms.TreeViewCancelEventHandler(this.tree_BeforeSelect);
			// 
			// image_list
			// 
			this.image_list.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.image_list.ImageSize = new System.Drawing.Size(16, 16);
			this.image_list.TransparentColor = System.Drawing.Color.Lime;
			// 
			// select
			// 
			this.select.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.select.Enabled = false;
			this.select.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.select.Location = new System.Drawing.Point(216, 288);
			this.select.Name = "select";
			this.select.Size = new System.Drawing.Size(58, 23);
			this.select.TabIndex = 3;
			this.select.Text = "&Select";
			this.select.Click += new System.EventHandler(this.select_Click);
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.label1.Location = new System.Drawing.Point(7, 288);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(51, 23);
			this.label1.TabIndex = 1;
			this.label1.Text = "Layout:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// cancel
			// 
			this.cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancel.Location = new System.Drawing.Point(279, 288);
			this.cancel.Name = "cancel";
			this.cancel.Size = new System.Drawing.Size(59, 23);
			this.cancel.TabIndex = 4;
			this.cancel.Text = "&Cancel";
			this.cancel.Click += new System.EventHandler(this.cancel_Click);
			// 
			// layout
			// 
			this.layout.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.layout.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.layout.DropDownWidth = 112;
			this.layout.Items.AddRange(new object[] {
				"Mixed",
				"Project items"});
			this.layout.Location = new System.Drawing.Point(66, 288);
			this.layout.Name = "layout";
			this.layout.Size = new System.Drawing.Size(102, 21);
			this.layout.TabIndex = 2;
			this.layout.SelectedIndexChanged += new System.EventHandler(this.layout_SelectedIndexChanged);
			// 
			// ChooseObject
			// 
			this.AcceptButton = this.select;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancel;
			this.ClientSize = new System.Drawing.Size(352, 315);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.label1,
																		  this.layout,
																		  this.select,
																		  this.tree,
																		  this.cancel});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(360, 100);
			this.Name = "ChooseObject";
			this.ShowInTaskbar = false;
			this.Text = "ChooseObject";
			this.Load += new System.EventHandler(this.ChooseObject_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Applies the saved size only if one was stored; Size.Empty means no size has been saved
		/// yet.
		/// </summary>
		private void ChooseObject_Load(object sender, EventArgs e) {
			if (size != Size.Empty) {
				Size = size;
			}
		}

		/// <summary>
		/// Switching layout rebuilds the whole tree from scratch.
		/// </summary>
		private void layout_SelectedIndexChanged(object sender, System.EventArgs e) {
			tree_layout = (LAYOUT)layout.SelectedIndex;
			RecreateTree();
		}

		/// <summary>
		/// A grayed node cannot be selected: the change is cancelled and the selection cleared. The
		/// Select button is refreshed either way, because a cancelled change raises no AfterSelect.
		/// </summary>
		private void tree_BeforeSelect(object sender, System.Windows.Forms.TreeViewCancelEventArgs e) {
			if (e.Node.ForeColor == disabled_color) {
				e.Cancel = true;
				tree.SelectedNode = null;
			}
			tree_AfterSelect(sender, null);
		}

		/// <summary>
		/// Select is enabled exactly when a node is selected; select_Click and tree_DoubleClick
		/// rely on this so they never read a null SelectedNode.
		/// </summary>
		private void tree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e) {
			select.Enabled = tree.SelectedNode != null;
		}

		private void tree_DoubleClick(object sender, System.EventArgs e) {
			if (select.Enabled) select_Click(this, null);
		}

		private void select_Click(object sender, System.EventArgs e) {
			// The check also covers the Enter key, since Select is the form's AcceptButton.
			if (select.Enabled) {
				selected_object = tree.SelectedNode.FullPath;
				Close();
			}
		}

		private void cancel_Click(object sender, System.EventArgs e) {
			selected_object = null;
			Close();
		}

		/// <summary>
		/// Rebuilds the tree from every project item in the solution that has a code model. trees
		/// and proj_names are filled in step, so index i of one belongs to index i of the other.
		/// Any exception ends the rebuild silently; one thrown after Nodes.Clear leaves the tree
		/// empty.
		/// </summary>
		private void RecreateTree() {
			try {
				// Walker part
				ArrayList trees = new ArrayList();
				System.Collections.Specialized.StringCollection proj_names =
					new System.Collections.Specialized.StringCollection();
				foreach (EnvDTE.Project project in Globals.app.Solution.Projects) {
					foreach (EnvDTE.ProjectItem prj_item in project.ProjectItems) {
						if (prj_item.FileCodeModel != null) {
							Walker walker = new Walker(false);
							trees.Add(walker.Walk(prj_item.FileCodeModel.CodeElements));
							proj_names.Add(prj_item.Name);
						}
					}
				}
				// TreeNode part
				tree.Nodes.Clear();
				// Starts empty, and MergeNodes grows it one file at a time.
				TreeNode[] accumulator = new TreeNode[0];
				for (int i = 0; i < trees.Count; i++) {
					MergeNodes(ref accumulator, (TreeNode[]) trees[i], proj_names[i]);
				}
				tree.Nodes.AddRange(accumulator);
				// Marking runs on the final nodes after merging, so merged children are grayed as
				// well.
				MarkNodes(tree.Nodes);
			} catch {
			}
		}

		/// <summary>
		/// Joins src into dest according to tree_layout; name is the project item the nodes came
		/// from. result begins as a copy of dest, so result[j] and dest[j] are the same node.
		/// </summary>
		private void MergeNodes(ref TreeNode[] dest, TreeNode[] src, string name) {
			ArrayList result = new ArrayList(dest.Length);
			result.AddRange(dest);
			switch (tree_layout) {
			case LAYOUT.MIXED:
				foreach (TreeNode s in src) {
					bool to_add = true;
					for (int j = 0; j < dest.Length; j++) {
						// Only a same-named node that has children is merged into an existing one;
						// a same-named leaf is appended as a further node. src is compared only
						// with the nodes dest had on entry. Example: dest [A{x}] and src [A{y}, B]
						// give [A{x, y}, B].
						if (s.Text == dest[j].Text && s.Nodes != null && s.Nodes.Count > 0) {
							TreeNode[] merged = new TreeNode[((TreeNode) result[j]).Nodes.Count];
							((TreeNode) result[j]).Nodes.CopyTo(merged, 0);
							TreeNode[] src_children = new TreeNode[s.Nodes.Count];
							s.Nodes.CopyTo(src_children, 0);
							// merged may come back as a new, longer array, which is why it is
							// passed by ref.
							MergeNodes(ref merged, src_children, name);
							// merged holds the existing children too, so they are taken out before
							// the merged set goes back in.
							((TreeNode) result[j]).Nodes.Clear();
							((TreeNode) result[j]).Nodes.AddRange(merged);
							to_add = false;
						}
					}
					if (to_add) result.Add(s);
				}
				break;
			case LAYOUT.PROJECT_ITEMS:
				// A file whose walk produced no nodes gets no root.
				if (src.Length > 0) {
					TreeNode root = new TreeNode(name);
					// The ProjectItem image (79) is the last one in the list passed to
					// ImageListBugWorkaround.Fix.
					root.ImageIndex = root.SelectedImageIndex = (int)Walker.NodeIcons.PROJECT_ITEM;
					root.Nodes.AddRange(src);
					root.Expand();
					result.Add(root);
				}
				break;
			}
			// A changed count needs a new array. Otherwise the same nodes are written back into
			// dest, and their children may have changed in place.
			if (result.Count != dest.Length) {
				dest = result.ToArray(typeof(TreeNode)) as TreeNode[];
			} else {
				result.CopyTo(dest, 0);
			}
		}

		/// <summary>
		/// Grays every node, at any depth, whose image index lies in none of the relevant_icons
		/// ranges for type. Colors are only ever set, never cleared; RecreateTree builds new nodes
		/// before each call.
		/// </summary>
		private void MarkNodes(TreeNodeCollection nodes) {
			if (nodes == null) return;
			foreach (TreeNode node in nodes) {
				bool mark = false;
				foreach (Walker.NodeIcons i in relevant_icons[(int)type]) {
					if (Utils.Between((int)i, node.SelectedImageIndex, (int)i + 3)) {
						mark = true;
						break;
					}
				}
				if (!mark) {
					node.ForeColor = disabled_color;
				}
				if (node.Nodes != null && node.Nodes.Count > 0) {
					MarkNodes(node.Nodes);
				}
			}
		}
	}
}
