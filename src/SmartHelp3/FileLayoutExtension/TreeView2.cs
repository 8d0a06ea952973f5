/*
 * A TreeView whose SelectedNode setter ignores assignments while a menu loop is active. Unless
 * expand_on_select is on, the setter selects the outermost collapsed node on the path to the root.
 */
namespace SmartHelp3.FileLayoutExtension
{
	using System.Windows.Forms;

	sealed class TreeView2 : TreeView
	{
		private eldanix.Win32MsgDispatcher w32md;

		public TreeView2() : base()
		{
			w32md = new eldanix.Win32MsgDispatcher(this);
		}

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			w32md.WndProcHandler(ref m);
			base.WndProc (ref m);
		}
	
		[eldanix.Win32Msg(eldanix.Windows.WM_ENTERMENULOOP)]
		void OnEnterMenuLoop()
		{
			ignore_SelectedNode = true;
		}

		[eldanix.Win32Msg(eldanix.Windows.WM_EXITMENULOOP)]
		void OnExitMenuLoop()
		{
			ignore_SelectedNode = false;
		}
		/// <summary>
		/// Set on WM_ENTERMENULOOP and cleared on WM_EXITMENULOOP.
		/// </summary>
		private volatile bool ignore_SelectedNode = false;
		public new TreeNode SelectedNode 
		{
			get
			{
				return base.SelectedNode;
			}
			set
			{
				if(ignore_SelectedNode)
					return ;

				// The extension is looked up on every set; if it is missing, expand_on_select
				// counts as false.
				FileLayout fl = SmartHelpExtension.FindExtension(typeof(FileLayout)) as FileLayout;
				bool expand_on_select = fl != null ? fl.expand_on_select : false;

				if(expand_on_select || value == null)
				{
					base.SelectedNode = value;
					return ;
				}


				/* find first collapsed parent - if any */
				TreeNode tn = value, highlight = tn;
				// Walks toward the root and keeps the highest node that is not expanded. For
				// example, A collapsed > B expanded > C leaf selects A. If every ancestor is
				// expanded, the leaf itself is selected.
				while(tn != null)
				{
					if(!tn.IsExpanded)
						highlight = tn;
					tn = tn.Parent;
				}

				base.SelectedNode = highlight;
			}
		}
	}
}
