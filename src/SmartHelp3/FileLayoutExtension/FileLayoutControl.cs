/*
 * A user control shows a tree of code elements, and a tool-window dialog hosts it. Choosing a node
 * moves the active document's caret to that node's line range, or selects the range, and then
 * calls an optional close callback. The node can be chosen by mouse, Enter or the context menu.
 * Every node's Tag must be a Walker.NodeData. The dialog fills the control with the nodes it is
 * given and passes its own Close as the callback. It restores its size through RegistryStore when
 * built and stores it again on dispose. Both the control and its tree pass every window message to
 * a Win32MsgDispatcher before base handling. The methods tagged with Win32Msg name the messages
 * they handle.
 */
namespace SmartHelp3.FileLayoutExtension
{
	using System;
	using System.Windows.Forms;
	using System.Drawing;

	using System.ComponentModel;

	using Debug = System.Diagnostics.Debug;
	using EnvDTE;
	using Globals = SmartHelp3.Globals;

	using eldanix;

	using Color = System.Drawing.Color;

	class FileLayoutControl : System.Windows.Forms.UserControl 
	{
		
		/// <summary>
		/// Internal rather than private because FileLayoutDialog reads and sets
		/// tree.tree.SelectedNode directly.
		/// </summary>
		internal TreeView2 tree;
		private ImageList image_list;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.ContextMenu context_menu_class;
		private System.Windows.Forms.MenuItem context_select;
		private System.Windows.Forms.MenuItem context_goto;

		// Required designer variable.
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Called after a node is chosen or Escape is pressed; while it is null, nothing closes.
		/// </summary>
		private eldanix.Utils.NullaryFunction Close;
		private eldanix.Win32MsgDispatcher w32md;

		/// <summary>
		/// Set after a mouse selection so the next left button release calls Close once more;
		/// cleared there.
		/// </summary>
		private bool close_on_click = false;
		public FileLayoutControl()
		{
			// WndProc dereferences w32md for every message, so it is assigned before anything else
			// runs.
			w32md = new Win32MsgDispatcher(this);
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// The entries follow the numbers in their resource names, four access levels per
			// element kind; only the first entry names a control, the tree.
			ImageListBugWorkaround.Fix(image_list, components, new AssociatedImage[] {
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
			});
		}

		/// <summary>
		/// FileLayoutDialog adds its nodes through this collection.
		/// </summary>
		public TreeNodeCollection Nodes
		{
			get { return tree.Nodes; }
		}

		/// <summary>
		/// Write-only; assigning null turns off all closing from this control.
		/// </summary>
		public eldanix.Utils.NullaryFunction CloseCallback
		{
			set { Close = value; }
		}

		/// <summary>
		/// components owns image_list, so disposing it releases the images.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Moves the caret first to line nd.end, then to line nd.start, and ends at column 1 of the
		/// start line. For example, with start 10 and end 25 it visits 25:1 and finishes at 10:1.
		/// Any exception, such as no active document or a non-text selection, is swallowed, and
		/// then nothing moves.
		/// </summary>
		public void GotoNode(Walker.NodeData nd)
		{
			try
			{
				EnvDTE.TextSelection sel = (EnvDTE.TextSelection)Globals.app.ActiveDocument.Selection;
				sel.MoveToLineAndOffset(nd.end, 1, false);
				sel.MoveToLineAndOffset(nd.start, 1, false);
				sel.StartOfLine(EnvDTE.vsStartOfLineOptions.vsStartOfLineOptionsFirstColumn, false);
			}
			catch
			{
			}
		}

		public void SelectNode(Walker.NodeData nd)
		{
			try
			{
				EnvDTE.TextSelection sel = (EnvDTE.TextSelection)Globals.app.ActiveDocument.Selection;
				sel.MoveToLineAndOffset(nd.end, 1, false);
				sel.EndOfLine(false);
				sel.MoveToLineAndOffset(nd.start, 1, true);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Only mouse-driven selections navigate, so arrow-key browsing does not move the caret.
		/// The Enter handlers reuse this method by passing TreeViewAction.ByMouse.
		/// </summary>
		private void tree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if(e.Action != TreeViewAction.ByMouse)
				return;

			GotoNode((Walker.NodeData)e.Node.Tag);

			if(Close != null)
				Close();

			// Set after Close so the trailing mouse-up of the same click can also call Close.
			close_on_click = true;
		}

		/// <summary>
		/// Acts only on a left release that follows a mouse selection, then resets the flag so
		/// later releases do nothing.
		/// </summary>
		private void tree_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button == MouseButtons.Left && close_on_click)
			{
				if(Close != null)
					Close();
				close_on_click = false;
			}
		}

		/// <summary>
		/// The dispatcher sees each message before the TreeView base handling.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			w32md.WndProcHandler(ref m);
			base.WndProc(ref m);
		}

		/// <remarks>The value for this constant was taken from 'winuser.h' and apparently these values are not part of .NET API.</remarks>        
		private const ushort WM_FORWARD_MSG = 0x037F;


		/// <summary>
		/// If a message is posted to another window, the global hook function is not entered.
		/// For example, the WH_KEYBOARD and WH_MOUSE hook functions cannot monitor messages
		/// for the active window if the message originates from a window of another thread or process.
		/// Consequently, lots of keystrokes are sent to us without passing our KeyboardHookProc.
		/// Consequently, we need to forward keyboard messages that occur while we're busy; this
		/// is the cost of using local windows hooks rather than low-level ones.
		/// </summary>
		[Win32Msg( WM_FORWARD_MSG)]
		unsafe void OnForwardMsg(LPARAM lparam)
		{	  
			// lparam carries a pointer to a native MSG. It is turned into a Message and run
			// through the dispatcher again, so handlers such as OnKeyDown see forwarded
			// keystrokes.
			MSG* nativeMsg = (MSG*)lparam;
			Message m = (Message)(*nativeMsg);
			
			w32md.WndProcHandler(ref m);
		}

		/// <summary>
		/// Enter with a selected node acts like a mouse selection; any other key, or no selection,
		/// does nothing.
		/// </summary>
		[Win32Msg(eldanix.Windows.WM_KEYDOWN)]
		void OnKeyDown(WPARAM wparam)
		{
			if((uint)wparam == (uint)Keys.Enter && tree.SelectedNode != null)
				tree_AfterSelect(tree, new TreeViewEventArgs(tree.SelectedNode, TreeViewAction.ByMouse));
		}

		// KeyDown for nodes not working in Windows Forms TreeView?!?
		private void tree_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// CR or LF acts as a mouse selection, Escape closes, and space toggles the node's
			// expansion; all other characters are ignored.
			switch(e.KeyChar)
			{
				case '\r':
				case '\n':
					if(tree.SelectedNode != null)
						tree_AfterSelect(sender, new TreeViewEventArgs(tree.SelectedNode, TreeViewAction.ByMouse));
					break;

				case '\x001B': //escape
					if(Close != null)
						Close();
					break ;

				case ' ':
					if(tree.SelectedNode != null)
						tree.SelectedNode.Toggle();
					break ;
			}
		}

		/// <summary>
		/// A right click first selects the node under the cursor so the context menu acts on it. A
		/// click on empty space leaves the selection unchanged.
		/// </summary>
		private void tree_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if(e.Button != MouseButtons.Right)
				return ;

			TreeNode tn = tree.GetNodeAt(e.X, e.Y);
			if(tn == null)
				return ;

			// This goes through TreeView2.SelectedNode, so it may select a collapsed ancestor
			// instead. It is ignored while a menu loop is active. Because the change is not
			// mouse-driven, tree_AfterSelect does not navigate.
			tree.SelectedNode = tn;
		}

		/// <summary>
		/// GetNodeAt can return a node for a point anywhere on its row. The Bounds check shows the
		/// hand cursor only over the node's own label.
		/// </summary>
		private void tree_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			var tn = tree.GetNodeAt(e.X, e.Y);
			if(tn != null && tn.Bounds.Contains(e.X, e.Y))
				tree.Cursor = Cursors.Hand;
			else
				tree.Cursor = Cursors.Default;
		}

		/// <summary>
		/// Navigates to the selected node and closes; with no selection it does nothing.
		/// </summary>
		private void context_goto_definition_Click(object sender, System.EventArgs e)
		{
			if(tree.SelectedNode != null)
			{
				GotoNode((Walker.NodeData)tree.SelectedNode.Tag);
				if(Close != null)
					Close();
			}
		}

		/// <summary>
		/// Selects the node's line range and closes; with no selection it does nothing.
		/// </summary>
		private void context_select_Click(object sender, System.EventArgs e)
		{
			if(tree.SelectedNode != null)
			{
				SelectNode((Walker.NodeData)tree.SelectedNode.Tag);
				if(Close != null)
					Close();
			}
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.tree = new TreeView2();
			this.context_menu_class = new System.Windows.Forms.ContextMenu();
			this.context_goto = new System.Windows.Forms.MenuItem();
			this.context_select = new System.Windows.Forms.MenuItem();
			this.image_list = new System.Windows.Forms.ImageList(this.components);
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.SuspendLayout();
			// 
			// tree
			// 
			this.tree.ContextMenu = this.context_menu_class;
			this.tree.Cursor = Cursors.Default;
			this.tree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tree.FullRowSelect = true;
			this.tree.HideSelection = false;
			this.tree.HotTracking = true;
			this.tree.Name = "tree";
			this.tree.PathSeparator = ".";
			this.tree.Size = new System.Drawing.Size(208, 239);
			this.tree.TabIndex = 0;
			this.tree.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tree_MouseDown);
			this.tree.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tree_KeyPress);
			this.tree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tree_AfterSelect);
			this.tree.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tree_MouseUp);
			this.tree.MouseMove += new System.Windows.Forms.MouseEventHandler(this.tree_MouseMove);
			// 
			// context_menu_class
			// 
			this.context_menu_class.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																							   this.context_goto,
																							   this.context_select});
			// 
			// context_goto
			// 
			this.context_goto.Index = 0;
			this.context_goto.Text = "&Go To";
			this.context_goto.Click += new System.EventHandler(this.context_goto_definition_Click);
			// 
			// context_select
			// 
			this.context_select.Index = 1;
			this.context_select.Text = "&Select";
			this.context_select.Click += new System.EventHandler(this.context_select_Click);
			// 
			// image_list
			// 
			this.image_list.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.image_list.ImageSize = new System.Drawing.Size(16, 16);
			this.image_list.TransparentColor = System.Drawing.Color.Lime;
			// 
			// menuItem1
			// 
			this.menuItem1.Index = -1;
			this.menuItem1.Text = "&Go To";
			// 
			// FileLayoutControl
			// 
			this.Controls.Add(this.tree);
			this.Name = "FileLayoutControl";
			this.Size = new System.Drawing.Size(208, 239);
			this.ResumeLayout(false);

		}


		
	} // FileLayoutControl

	/// <summary>
	/// A sizable tool window that holds a FileLayoutControl filled with the given nodes and closes
	/// itself when the control asks.
	/// </summary>
	class FileLayoutDialog : FormNearCursor
	{
		private System.ComponentModel.IContainer components;
		
		private FileLayoutControl tree;
		/// <summary>
		/// Persisted through RegistryStore. It is restored in the constructor, applied on Load and
		/// saved on dispose.
		/// </summary>
		[SaveInRegistry]
		private Size size;
		/// <summary>
		/// Restore runs before InitializeComponent, but size is applied only on Load. Nodes are
		/// added after the control exists, and the control closes this form through its callback.
		/// </summary>
		public FileLayoutDialog(TreeNode[] nodes)
		{
			components = null;
			RegistryStore.Restore(this);
			InitializeComponent();
			tree.Nodes.AddRange(nodes);
			tree.CloseCallback = new eldanix.Utils.NullaryFunction(this.Close);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// The current size is copied into the field before Store so that it is the value
				// saved.
				size = Size;
				RegistryStore.Store(this);
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Reads and writes go to the inner TreeView2, so its menu-loop and collapsed-ancestor
		/// rules apply to sets.
		/// </summary>
		public TreeNode SelectedNode
		{
			get { return tree.tree.SelectedNode; }
			set { tree.tree.SelectedNode = value; }
		}

		private void InitializeComponent()
		{
			this.tree = new FileLayoutControl();
			this.SuspendLayout();
			// 
			// tree
			// 
			this.tree.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tree.Name = "tree";
			this.tree.Size = new System.Drawing.Size(219, 416);
			this.tree.TabIndex = 0;
			// 
			// FileLayoutDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(219, 416);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.tree});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(200, 300);
			this.Name = "FileLayoutDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "FileLayout";
			this.Load += new System.EventHandler(this.FileLayoutDialog_Load);
			this.ResumeLayout(false);

		}

		private void FileLayoutDialog_Load(object sender, System.EventArgs e)
		{
			// An empty stored size keeps the designer's 219x416 client size.
			if(size != Size.Empty)
				Size = size;
		}
	}
}
