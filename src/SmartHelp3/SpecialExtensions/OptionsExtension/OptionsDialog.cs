/*
 * Collects the option pages of every extension in Globals.all_extensions, hosts them in one
 * placeholder panel and lists them as nodes in a tree. The constructor restores the saved size and
 * last page through RegistryStore, loads each page's values, builds the tree and sets the form's
 * minimum size. Selecting a node shows only that page and syncs the Enabled toggle, whose edits
 * stay in the onoff table. OK writes back each extension with a modified page between
 * PostUserNotify messages, then copies onoff into each extension; Cancel only cleans up the pages.
 * Dispose clears Globals.options and stores the dialog's own state.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using eldanix;

namespace SmartHelp3.SpecialExtensions.OptionsExtension {
	[ComVisible(false)]
	public sealed class OptionsDialog : FormNearCursor {
		private System.Windows.Forms.Button OK;
		private System.Windows.Forms.Button Cancel;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TreeView tree;
		private System.Windows.Forms.Panel placeholder;
		private System.Windows.Forms.ImageList imagelist_tree;
		private System.Windows.Forms.GroupBox on_separator;
		private System.Windows.Forms.GroupBox off_separator;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.CheckBox enabled;
		private System.Windows.Forms.ToolTip tooltip;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Restored before InitializeComponent and applied in OptionsDialog_Load; Size.Empty means
		/// nothing was saved, so the designer size stays.
		/// </summary>
		[SaveInRegistry]
		private Size size;		// saved size, remembered across invocations

		/// <summary>
		/// Holds a tree FullPath, set by RememberLastPage and passed to Utils.FindNode on the next
		/// opening.
		/// </summary>
		[SaveInRegistry]
		private string last_page;		// saved last page, remembered across invocations

		/// <summary>
		/// Null when no node is selected or the node's Tag is not an Options page, as for the misc
		/// node.
		/// </summary>
		private SmartHelp3.Options selected = null;		// currently selected page
		/// <summary>
		/// Passed as an argument with the page selection notifications.
		/// </summary>
		private readonly Options parent;		// our parent, to propagate the PostUserNotify()
		/// <summary>
		/// Maps each extension to the Options[] from its GetOptions(); OK and Cancel walk this
		/// table.
		/// </summary>
		public readonly Hashtable extensions;	// ext->[pages]
		/// <summary>
		/// Per-extension enabled flag edited by the toggle; only OK_Click copies it to ext.enabled,
		/// so Cancel drops toggle changes.
		/// </summary>
		private readonly Hashtable onoff;		// ext->onoff
		/// <summary>
		/// Flat list of every page, used by OptionsDialog_Load.
		/// </summary>
		private readonly ArrayList all_pages;
		//------------------------------------------------

		public OptionsDialog (Options parent) {
			// Empty default; RegistryStore.Restore runs after this and may replace it.
			last_page = "";

			// Published while the dialog is open; Dispose resets it to null.
			Globals.options = this;
			this.parent = parent;
			extensions = new Hashtable();
			onoff = new Hashtable();
			all_pages  = new ArrayList();

			// restore saved size, before InitializeComponent()
			RegistryStore.Restore(this);
			//
			InitializeComponent();
			// Page icons added later are appended after these, and each node takes Count - 1 as
			// its index.
			ImageListBugWorkaround.Fix(
				imagelist_tree, 
				components,
				new AssociatedImage(tree,			@"...OptionsDialog_blank.bmp"),			// 0
				new AssociatedImage(null,			@"...OptionsDialog_modified.bmp"),		// 1
				new AssociatedImage(null,			@"...OptionsDialog_SmartHelp.bmp"),		// 2
				new AssociatedImage(null,			@"...OptionsDialog_misc.bmp")			// 3
			);
			//

			using (new WaitingCursor()) {

				// Suspended while every page is added; resumed once the tree is built.
				placeholder.SuspendLayout();

				// calculate size needed for the placeholder
				// fill the tree and create all pages
				Size size = new Size(0,0);

				// Non-root page nodes, sorted and split into normal and misc below.
				ArrayList root = new ArrayList();
			
				// Default root; a SmartHelpPage node replaces it, so the other nodes hang under
				// that page, and if several exist the last one wins.
				TreeNode r = new TreeNode("SmartHelp3");
				r.ImageIndex = r.SelectedImageIndex = 2;

				// Both lists stay locked while all_extensions is enumerated and each extension is
				// called.
				lock (Globals.extensions) {
					lock (Globals.inactive_extensions) {
						foreach (SmartHelpExtension ext in Globals.all_extensions) {
							extensions[ext] = ext.GetOptions();
							onoff    [ext] = ext.enabled;
							
							foreach (SmartHelp3.Options p in extensions[ext] as SmartHelp3.Options[]) {
								all_pages.Add(p);
								p.Visible = false;
								p.Top = p.Left = 0;
								placeholder.Controls.Add(p);

								TreeNode n = new TreeNode( p.PageName );
								// The icon attribute is optional; nodes without it keep the tree's
								// default image.
								OptionsIconAttribute a = Attribute.GetCustomAttribute(p.GetType(), typeof(OptionsIconAttribute)) as OptionsIconAttribute;
								if (a != null) {
									imagelist_tree.Images.Add(SmartHelp.LoadBitmap(p.GetType().Assembly, a.icon) as Bitmap);
									n.SelectedImageIndex = n.ImageIndex = imagelist_tree.Images.Count - 1;
								}
								n.Tag = p;
								// UpdateEnabledDisabledPage keeps this colour in sync later.
								if (!ext.enabled) {
									n.ForeColor = Color.Gray;
								}
								if (p is SmartHelpPage) {
									r = n;
								}
								else {
									root.Add(n);
								}
								
								// Loading runs in this order: OptionsPageBefore, MapFields IN,
								// SuckConfig, OptionsPageAfter.
								p.ext.PostUserNotify("OptionsPageBefore");
								p.MapFields(SmartHelp3.Options.DIRECTION.IN);
								p.SuckConfig();
								p.ext.PostUserNotify("OptionsPageAfter");
								// Kept so UpdateEnabledDisabledPage can recolour the node.
								p.node = n;
								
								// Tracks the largest width and height separately, e.g. pages
								// 300x200 and 250x280 give 300x280.
								if ( p.Size.Width > size.Width)
									size.Width = p.Size.Width;
								if ( p.Size.Height > size.Height)
									size.Height = p.Size.Height;
							}
						}
					}
				}

				// put special pages in a "misc" node
				root.Sort(new OptionSorter());
				// Pages whose type carries SpecialOptionPage go under misc, the rest directly
				// under the root, both in sorted order.
				ArrayList specials = new ArrayList();
				foreach (TreeNode n in root) {
					if (Attribute.IsDefined(n.Tag.GetType(), typeof(SpecialOptionPageAttribute)))
						specials.Add(n);
					else
						r.Nodes.Add(n);
				}
				// The misc node is added even when no special page exists.
				TreeNode misc = new TreeNode("misc");
				misc.Nodes.AddRange( specials.ToArray(typeof(TreeNode)) as TreeNode[] );
				misc.Expand();
				misc.ImageIndex = misc.SelectedImageIndex = 3;
				r.Nodes.Add(misc);

				r.Expand();
				tree.Nodes.Add(r);
				
				// Minimum form size is the current size minus the placeholder plus the largest
				// page, e.g. form 550x360, placeholder 340x256, page 412x124 gives 622x228.
				placeholder.ResumeLayout();

				// set minimal size for this form, when the user resized, based on the placeholder's size
				this.MinimumSize = new Size (
					this.Size.Width  - placeholder.Width  + size.Width,
					this.Size.Height - placeholder.Height + size.Height
				);

				// select the last page or the root
				tree.SelectedNode = Utils.FindNode(tree, last_page);
			}
		}

		private void OptionsDialog_Load(object sender, System.EventArgs e) {
			if (size != Size.Empty)
				Size = size;
			
			// hack to automatically create pages with the CreateImmediately attribute
			foreach (SmartHelp3.Options op in all_pages) {
				// Briefly showing and hiding each hidden page marked CreateImmediately makes
				// WinForms create it now rather than when it is first selected.
				if (
					Attribute.IsDefined(op.GetType(), typeof(CreateImmediatelyAttribute))
					&& 
					!op.Visible
				) {
					op.Visible = true;
					op.Visible = false;
				}
			}
		}

		protected override void Dispose( bool disposing ) {
			if( disposing )
			{
				Globals.options = null;

				// Taken before Store so the current size is saved; last_page was set by
				// RememberLastPage in OK or Cancel.
				size = this.Size;

				// Save the state of this dialog
				RegistryStore.Store(this);
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(OptionsDialog));
			this.OK = new System.Windows.Forms.Button();
			this.Cancel = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.placeholder = new System.Windows.Forms.Panel();
			this.tree = new System.Windows.Forms.TreeView();
			this.imagelist_tree = new System.Windows.Forms.ImageList(this.components);
			this.on_separator = new System.Windows.Forms.GroupBox();
			this.off_separator = new System.Windows.Forms.GroupBox();
			this.panel2 = new System.Windows.Forms.Panel();
			this.enabled = new System.Windows.Forms.CheckBox();
			this.tooltip = new System.Windows.Forms.ToolTip(this.components);
			this.panel1.SuspendLayout();
			this.panel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// OK
			// 
			this.OK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.OK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.OK.Location = new System.Drawing.Point(332, 284);
			this.OK.Name = "OK";
			this.OK.Size = new System.Drawing.Size(77, 26);
			this.OK.TabIndex = 1;
			this.OK.Text = "OK";
			this.OK.Click += new System.EventHandler(this.OK_Click);
			// 
			// Cancel
			// 
			this.Cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.Cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.Cancel.Location = new System.Drawing.Point(427, 284);
			this.Cancel.Name = "Cancel";
			this.Cancel.Size = new System.Drawing.Size(77, 26);
			this.Cancel.TabIndex = 2;
			this.Cancel.Text = "Cancel";
			this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
			// 
			// panel1
			// 
			this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.placeholder,
																				 this.tree});
			this.panel1.Location = new System.Drawing.Point(11, 11);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(516, 258);
			this.panel1.TabIndex = 2;
			// 
			// placeholder
			// 
			this.placeholder.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.placeholder.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.placeholder.Location = new System.Drawing.Point(172, 0);
			this.placeholder.Name = "placeholder";
			this.placeholder.Size = new System.Drawing.Size(340, 256);
			this.placeholder.TabIndex = 1;
			this.placeholder.Resize += new System.EventHandler(this.placeholder_Resize);
			// 
			// tree
			// 
			this.tree.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left)));
			this.tree.FullRowSelect = true;
			this.tree.HideSelection = false;
			this.tree.HotTracking = true;
			this.tree.ImageIndex = -1;
			this.tree.ItemHeight = 16;
			this.tree.Name = "tree";
			this.tree.SelectedImageIndex = -1;
			this.tree.ShowRootLines = false;
			this.tree.Size = new System.Drawing.Size(168, 256);
			this.tree.TabIndex = 0;
			this.tree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tree_AfterSelect);
			// 
			// imagelist_tree
			// 
			this.imagelist_tree.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imagelist_tree.ImageSize = new System.Drawing.Size(16, 16);
			this.imagelist_tree.TransparentColor = System.Drawing.Color.Lime;
			// 
			// on_separator
			// 
			this.on_separator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.on_separator.Enabled = false;
			this.on_separator.Location = new System.Drawing.Point(102, 269);
			this.on_separator.Name = "on_separator";
			this.on_separator.Size = new System.Drawing.Size(420, 10);
			this.on_separator.TabIndex = 3;
			this.on_separator.TabStop = false;
			// 
			// off_separator
			// 
			this.off_separator.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.off_separator.Enabled = false;
			this.off_separator.Location = new System.Drawing.Point(15, 269);
			this.off_separator.Name = "off_separator";
			this.off_separator.Size = new System.Drawing.Size(507, 10);
			this.off_separator.TabIndex = 3;
			this.off_separator.TabStop = false;
			this.off_separator.Visible = false;
			// 
			// panel2
			// 
			this.panel2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.panel2.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.enabled});
			this.panel2.Location = new System.Drawing.Point(18, 273);
			this.panel2.Name = "panel2";
			this.panel2.Size = new System.Drawing.Size(84, 34);
			this.panel2.TabIndex = 0;
			// 
			// enabled
			// 
			this.enabled.Appearance = System.Windows.Forms.Appearance.Button;
			this.enabled.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.enabled.Name = "enabled";
			this.enabled.Size = new System.Drawing.Size(73, 27);
			this.enabled.TabIndex = 0;
			this.enabled.Text = "Enabled";
			this.enabled.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.tooltip.SetToolTip(this.enabled, "Choose whether the extension will be active or not.");
			this.enabled.CheckedChanged += new System.EventHandler(this.enabled_CheckedChanged);
			// 
			// OptionsDialog
			// 
			this.AcceptButton = this.OK;
			this.AutoScale = false;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.Cancel;
			this.ClientSize = new System.Drawing.Size(533, 320);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.panel1,
																		  this.Cancel,
																		  this.OK,
																		  this.on_separator,
																		  this.off_separator,
																		  this.panel2});
			this.HelpButton = true;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimizeBox = false;
			this.Name = "OptionsDialog";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Text = "SmartHelp Options";
			this.Load += new System.EventHandler(this.OptionsDialog_Load);
			this.panel1.ResumeLayout(false);
			this.panel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void OK_Click(object sender, System.EventArgs evt) {
			// for each extension
			foreach (DictionaryEntry entry in extensions) {

				SmartHelpExtension ext = entry.Key as SmartHelpExtension;

				// determine modification status
				bool modified = false;
				// An extension is written back if any one of its pages reports modified.
				foreach (SmartHelp3.Options page in entry.Value as SmartHelp3.Options[])
					if (page.modified) {
						modified = true;
						break;
					}

				// do we have to store for this extension ?
				if (modified) {
					ext.PostUserNotify("OptionsApplyBefore");

					// for each page
					foreach (SmartHelp3.Options page in entry.Value as SmartHelp3.Options[]) {
						// An exception from one page is swallowed so the remaining pages are still
						// written.
						try {
							page.MapFields(SmartHelp3.Options.DIRECTION.OUT);
							page.PlantConfig();
						} catch {}
					}

					// for each page in the saving process
					ext.PostUserNotify("OptionsApplyMid");

					// save configuration in registry
					if (Attribute.GetCustomAttribute(ext.GetType(), typeof(SkipRegistryStoreAttribute)) == null)
						RegistryStore.Store(ext);

					ext.PostUserNotify("OptionsApplyAfter");
				}
				else
					ext.PostUserNotify("OptionsApplyNotModified");

				// cleanup temporary values
				foreach (SmartHelp3.Options page in entry.Value as SmartHelp3.Options[])
					page.Cleanup(false);
			}
			
			// update real ext.enabled
			foreach (DictionaryEntry entry in onoff)
				((SmartHelpExtension)entry.Key).enabled = (bool)entry.Value;

			// close
			RememberLastPage();
			// Clearing the selection and calling tree_AfterSelect directly hides the visible page
			// and sends OptionsPageUnselected before closing.
			tree.SelectedNode = null;
			tree_AfterSelect(null, null);
			Close();
		}

		/// <summary>
		/// No MapFields OUT, PlantConfig or onoff copy happens here, so all edits and toggles are
		/// dropped.
		/// </summary>
		private void Cancel_Click(object sender, System.EventArgs e) {
			// for each extension
			foreach (DictionaryEntry entry in extensions) {
				// for each page
				foreach (SmartHelp3.Options page in entry.Value as SmartHelp3.Options[])
					page.Cleanup(false);
			}

			// close
			RememberLastPage();
			tree.SelectedNode = null;
			tree_AfterSelect(null, null);
			Close();
		}

		private void RememberLastPage() {
			// Empty when nothing is selected.
			last_page = (tree.SelectedNode != null) ? tree.SelectedNode.FullPath : "";
		}

		/// <summary>
		/// Shows the selected node's page and hides the others; if the selected page is already
		/// visible it returns early and leaves the toggle untouched.
		/// </summary>
		private void tree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e) {
			// change previous selection
			if (tree.SelectedNode != null)
				selected = tree.SelectedNode.Tag as SmartHelp3.Options;
			else
				selected = null;
			
			// deselect everything
			foreach (SmartHelp3.Options op in placeholder.Controls) {
				if (op.Visible) {
					if (op == selected) {
						return;
					}

					op.Visible = false;
					op.ext.PostUserNotify("OptionsPageUnselected", parent, op);
				}
			}

			// and select the current one
			if (selected != null) {
				// The page is fitted to the placeholder before it becomes visible.
				placeholder_Resize(this, null);
				selected.ext.PostUserNotify("OptionsPageBeforeSelected", parent, selected);
				selected.Visible = true;
				selected.ext.PostUserNotify("OptionsPageSelected", parent, selected);
				// onoff holds a bool for every extension, filled in the constructor.
				enabled.Checked = (bool)onoff[selected.ext];
				
				// For NotDisableable extensions the toggle is disabled and hidden, and
				// off_separator is shown instead.
				enabled.Enabled = ! Attribute.IsDefined(selected.ext.GetType(), typeof(NotDisableableAttribute));
				UpdateOnOff();

				enabled.Visible = enabled.Enabled;
				off_separator.Visible = ! enabled.Enabled;
				on_separator.Visible = enabled.Enabled;
			}
			else {
				// No page: the toggle is hidden and unchecked.
				enabled.Visible = false;
				enabled.Checked = false;
				enabled.Enabled = false;
				off_separator.Visible = true;
				on_separator.Visible = false;
			}
		}

		/// <summary>
		/// Turning on either of the two named extension types needs a
		/// SmartHelpRegistrationExtension reporting registered; otherwise the toggle is reset and a
		/// warning shown. That reset fires this handler again with Checked false, which records the
		/// extension as disabled.
		/// </summary>
		private void enabled_CheckedChanged(object sender, System.EventArgs e) {
			if (selected != null) {

				// do not enable smart help extensions whose id is not registered!
				if (enabled.Checked && (selected.ext.GetType().FullName=="SmartHelp3.EndOfExtension.EndOf" || selected.ext.GetType().FullName=="SmartHelp3.WndTabsExtension.WndTabs"))
				{
					try{
						lock (Globals.extensions)
							lock (Globals.inactive_extensions) {
								foreach (SmartHelpExtension ex in Globals.all_extensions) {
									if (ex is SmartHelpRegistrationExtension) {
										// is registration extension says it is not registered, throw an exception
										if (!((SmartHelpRegistrationExtension)ex).registered) throw new Exception();
										// Leaves both locks and skips the throw below when
										// registered.
										goto Registered;
									}
								}
								// No registration extension found counts the same as unregistered.
								throw new Exception();
							}
		Registered:		;
						}catch{
							enabled.Checked=false;
							MessageBox.Show("You cannot enable the End-of or the Smart tabs extensions\nuntil the SmartHelp is registered or the trial period is started!", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
						}
				}
				// Records the choice only in onoff and the node colour.
				UpdateEnabledDisabledPage(selected, enabled.Checked);}
			// Runs even with no page selected, so the label always matches Checked.
			UpdateOnOff();
		}

		public void UpdateEnabledDisabledPage(SmartHelp3.Options page, bool enabled) {
			onoff[page.ext] = enabled;
			page.node.ForeColor = enabled ? Control.DefaultForeColor : Color.Gray;
		}

		private void UpdateOnOff() {
			enabled.Text = enabled.Checked ? "Enabled" : "Disabled";
		}

		/// <summary>
		/// Keeps the selected page filling the placeholder; the constructor sets no selection.
		/// </summary>
		private void placeholder_Resize(object sender, System.EventArgs e) {
			// resize the selected page if needed
			if (selected != null && selected.Bounds != placeholder.ClientRectangle)
				selected.Bounds = placeholder.ClientRectangle;
		}
		
		private class OptionSorter : IComparer {
			public int Compare (object _x, object _y) {
				TreeNode x = (TreeNode)_x;
				TreeNode y = (TreeNode)_y;
				// Nodes are ordered by their page's ToString(), not by node text.
				return x.Tag.ToString().CompareTo(y.Tag.ToString());
			}
		}
	}
}
