using System;
using System.Windows.Forms;
using EnvDTE;
using eldanix;

namespace SmartHelp3.FileLayoutExtension
{
	[Done]
	[NewFrontButtonGroup("FileLayout")]
	[Guide("...FileLayout.html")]
	sealed partial class FileLayout : SmartHelpExtension
	{
		#region TMPCODE
		/// <summary>
		/// Persisted chunk that maps a document name to the StringCollection of node paths saved by
		/// FillTree for that document.
		/// </summary>
		[Serializable] class SaveFile_FileLayoutExtension: Chunk
		{
			public System.Collections.Hashtable documents = new myCIHashtable();

			private SaveFile_FileLayoutExtension() {}
		}
		#endregion
		protected internal override Options[] GetOptions() { return new Options[] { new FileLayoutPage(this) }; }
		protected internal override SHCommand[] GetCommands() { return new SHCommand[] {
			new SHOnOffCommand("SHFileLayout", "...FileLayout.bmp", "FileLayout", "Show/hide FileLayout tool window"),
			new SHCommand("SHShowFileLayout", (string)null, "Show FileLayout", "Shows FileLayout tool window"),
			new SHCommand("SHGotoMember", "...GotoMember.bmp", "Go to Member", "Shows a FileLayout popup to quickly jump to a class member")
		}; }

		System.Windows.Forms.TreeNode initial_node;
		readonly stdole.IPictureDisp toolwnd_icon;
		
		EnvDTE.DTEEvents dte_events;
		EnvDTE.SolutionEvents solution_events;
		EnvDTE.WindowEvents window_events;
		EnvDTE.TextEditorEvents text_editor_events;

		EnvDTE.Window toolwnd;
		ToolWindowHost toolobj;
		FileLayoutControl flc;

		System.Threading.Thread thread;
		volatile bool exit_thread;

		string last_document = null, last_document_to_be = null;
		[MapTarget]
		volatile int  FileLayout_dock_refresh;
		[MapTarget]
		volatile bool show_unknown;
		[MapTarget]
		internal volatile bool expand_on_select;

		/// <summary>Where Visual Studio keeps the tool window's place and size.</summary>
		const string toolwnd_guid = "{B30D65C5-33A0-46F5-9C01-5C53414EA3B4}";

		/// <summary>
		/// The refresh period starts at the options page's 750 ms. A picture that cannot be made
		/// leaves the tab without an icon.
		/// </summary>
		FileLayout()
		{
			FileLayout_dock_refresh = 750;
			try
			{
				using (System.Drawing.Bitmap bmp = SmartHelp.LoadBitmap(null, "...FileLayout.bmp"))
					toolwnd_icon = SmartHelp.CreatePicture(bmp);
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Hosts a FileLayoutControl in a tool window, follows the events that call for a new walk
		/// and starts the refresh thread. At Visual Studio's start the window is shown once the
		/// start is complete; connected later, it is shown at once.
		/// </summary>
		protected internal override void OnConnection(Extensibility.ext_ConnectMode connect_mode)
		{
			object docobj = null;
			toolwnd = Globals.app.Windows.CreateToolWindow(Globals.addin, "SmartHelp3.ToolWindowHost", "FileLayout", toolwnd_guid, ref docobj);
			toolobj = (ToolWindowHost)docobj;
			flc = new FileLayoutControl();
			// After a jump the caret's document gets the focus back.
			flc.CloseCallback = new Utils.NullaryFunction(SetDocumentFocus);
			toolobj.HostControl(flc);
			if (toolwnd_icon != null) toolwnd.SetTabPicture(toolwnd_icon);

			dte_events = Globals.app.Events.DTEEvents;
			dte_events.OnStartupComplete += new _dispDTEEvents_OnStartupCompleteEventHandler(OnStartupComplete);
			solution_events = Globals.app.Events.SolutionEvents;
			solution_events.Opened += new _dispSolutionEvents_OpenedEventHandler(OnSolutionOpened);
			solution_events.AfterClosing += new _dispSolutionEvents_AfterClosingEventHandler(OnSolutionAfterClosing);
			window_events = Globals.app.Events.get_WindowEvents(null);
			window_events.WindowActivated += new _dispWindowEvents_WindowActivatedEventHandler(OnWindowActivated);
			text_editor_events = Globals.app.Events.get_TextEditorEvents(null);
			text_editor_events.LineChanged += new _dispTextEditorEvents_LineChangedEventHandler(OnLineChanged);

			if (connect_mode != Extensibility.ext_ConnectMode.ext_cm_Startup)
				toolwnd.Visible = true;

			// A refresh thread told to stop by OnDisconnection ends first, so that one runs, not two;
			// while it ends, a refresh of it may wait for this (the UI) thread.
			if (thread != null)
				while (!thread.Join(20))
					Application.DoEvents();
			exit_thread = false;
			thread = new System.Threading.Thread(new System.Threading.ThreadStart(FileLayoutThread));
			thread.Name = "SmartHelpExtension_FileLayout";
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// The refresh thread ends on its own at its next check of exit_thread; it is not waited
		/// for, as a walk in progress waits for this (the UI) thread.
		/// </summary>
		protected internal override void OnDisconnection(Extensibility.ext_DisconnectMode remove_mode)
		{
			exit_thread = true;

			text_editor_events.LineChanged -= new _dispTextEditorEvents_LineChangedEventHandler(OnLineChanged);
			window_events.WindowActivated -= new _dispWindowEvents_WindowActivatedEventHandler(OnWindowActivated);
			solution_events.AfterClosing -= new _dispSolutionEvents_AfterClosingEventHandler(OnSolutionAfterClosing);
			solution_events.Opened -= new _dispSolutionEvents_OpenedEventHandler(OnSolutionOpened);
			dte_events.OnStartupComplete -= new _dispDTEEvents_OnStartupCompleteEventHandler(OnStartupComplete);
			text_editor_events = null;
			window_events = null;
			solution_events = null;
			dte_events = null;

			toolwnd.Close(vsSaveChanges.vsSaveChangesNo);
			toolwnd = null;
			toolobj = null;
		}
		
		protected override object OnUserNotify(string name, SmartHelpExtension source, object param)
		{
			switch (name)
			{
				case "KeyBinder$GetKeyBindings":
					return new ExtensionKeys(true,
						new KeyBindings(false,	"SHShowFileLayout",	Keys.Alt | Keys.L, "Show FileLayout tool window."),
						new KeyBindings(		"SHGotoMember",		Keys.Alt | Keys.M, "Show a FileLayout popup to quick jump to a class member."));
			}

			return null;
		}

		protected internal override void OnExecuteCommand(SHCommand command, object param_in, ref object param_out)
		{
			switch (command.name)
			{
				case "SHShowFileLayout":
					enabled = true;
					if (toolwnd != null) toolwnd.Activate();
					break;

				case "SHGotoMember":
					ShowFileLayout();
					break;
			}
		}

		protected internal override vsCommandStatus OnQueryCommandStatus(SHCommand command)
		{
			switch (command.name)
			{
				case "SHGotoMember":
					return
						(Globals.app.ActiveDocument != null
						&& Globals.app.ActiveWindow != null
						&& Globals.app.ActiveWindow.Kind == "Document")
						? vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported
						: vsCommandStatus.vsCommandStatusUnsupported;
				
				default:
					return base.OnQueryCommandStatus(command);
			}
		}

		/// <summary>
		/// exit_thread is checked before and after each fill, so a stop request is honoured without
		/// waiting out another sleep. Exceptions are swallowed so that one failed walk does not end
		/// the loop. The sleep lasts FileLayout_dock_refresh milliseconds.
		/// </summary>
		private void FileLayoutThread()
		{
			for (;;)
			{
				if (exit_thread) return;
				try { if (!exit_thread) FillTree(); } catch (Exception) { }
				if (exit_thread) break;
				System.Threading.Thread.Sleep(FileLayout_dock_refresh);
			}
		}

		void OnStartupComplete()
		{
			try { if (toolwnd != null) toolwnd.Visible = true; } catch (Exception) { }
		}

		void OnSolutionOpened() { DelayedFillTree(); }
		void OnSolutionAfterClosing() { DelayedFillTree(); }
		void OnWindowActivated(EnvDTE.Window GotFocus, EnvDTE.Window LostFocus) { DelayedFillTree(); }
		void OnLineChanged(EnvDTE.TextPoint StartPoint, EnvDTE.TextPoint EndPoint, int Hint) { DelayedFillTree(); }

		/// <summary>
		/// Each event starts its own thread, which waits 50 ms and then fills the tree. Several
		/// events in quick succession start several threads, and the lock in FillTree makes them
		/// run one after another. A failed fill ends only its thread, as FileLayoutThread's does.
		/// </summary>
		private void DelayedFillTree()
		{
			System.Threading.Thread thread = new System.Threading.Thread(new System.Threading.ThreadStart(DelayedFillTreeThread));
			thread.Name = "SmartHelpExtension_FileLayout_DelayedFillTree";
			thread.Start();
		}
		private void DelayedFillTreeThread()
		{
			System.Threading.Thread.Sleep(50);
			try { FillTree(); } catch (Exception) { }
		}
		private void FillTree()
		{
			// DoWalk takes the same lock again on this thread, which a Monitor allows.
			lock (this)
			try
			{
				System.Windows.Forms.TreeNode[] tree = DoWalk();
				// BeginInvoke marshals SetTree onto the tree's UI thread, and EndInvoke blocks
				// until it has finished, so the lock is held for the whole update.
				flc.tree.EndInvoke(flc.tree.BeginInvoke(new Utils.BinaryFunction(SetTree), new Object[]{flc.tree, tree}));
			}
			catch (Exception)
			{
				// Comparing against an empty collection makes AreTreesEqual fail at once, so it
				// walks all of flc.tree and returns every node whose state differs from its
				// default. That list is then stored under last_document before the tree is
				// cleared.
				if (last_document != null)
				{
					System.Collections.Specialized.StringCollection expanded;
					AreTreesEqual(new TreeNode("").Nodes, flc.tree.Nodes, out expanded);
					using (SaveFile savefile = new SaveFile(SmartHelp.GetSaveFile()))
						(savefile.GetChunk(typeof(SaveFile_FileLayoutExtension)) as SaveFile_FileLayoutExtension).documents[last_document] = expanded;
					last_document = null;
				}
				last_document_to_be = null;
				
				flc.tree.EndInvoke(flc.tree.BeginInvoke(new Utils.BinaryFunction(SetTree), new Object[]{flc.tree, null}));
			}
		}
		/// <summary>
		/// Runs on the tree's thread, where FillTree marshals it. A walk equal to the tree shown
		/// for the same document keeps that tree and only brings its lines up to date, so the
		/// scrolling and the nodes the user opened stay. Otherwise the shown tree's state is saved
		/// under last_document, the walked nodes replace it and the state saved for
		/// last_document_to_be is restored. The states live in the solution's save file, so
		/// without a solution none is kept. A null walk empties the tree. The node holding the
		/// caret is selected.
		/// </summary>
		private void SetTree(object tree_view, object walked_nodes)
		{
			TreeView2 tree = (TreeView2)tree_view;
			TreeNode[] nodes = walked_nodes == null ? new TreeNode[]{} : (TreeNode[])walked_nodes;
			TreeNode walked = new TreeNode("", nodes);
			System.Collections.Specialized.StringCollection expanded;
			if (AreTreesEqual(walked.Nodes, tree.Nodes, out expanded) && last_document == last_document_to_be)
				KeepLines(tree.Nodes, walked.Nodes);
			else
			{
				walked.Nodes.Clear();
				tree.BeginUpdate();
				try
				{
					using (SaveFile savefile = Globals.app.Solution.IsOpen ? new SaveFile(SmartHelp.GetSaveFile()) : null)
					{
						System.Collections.Hashtable documents = savefile == null ? null : (savefile.GetChunk(typeof(SaveFile_FileLayoutExtension)) as SaveFile_FileLayoutExtension).documents;
						if (documents != null && last_document != null)
							documents[last_document] = expanded;

						tree.Nodes.Clear();
						tree.Nodes.AddRange(nodes);

						if (documents != null && last_document_to_be != null && documents[last_document_to_be] != null)
							FindMatchingNodes(tree.Nodes, (System.Collections.Specialized.StringCollection)documents[last_document_to_be], tree.PathSeparator, new FindMatchingNodesCallback(ToggleNode));
					}
				}
				finally
				{
					tree.EndUpdate();
				}
			}
			// A failed walk has no node for the caret.
			tree.SelectedNode = walked_nodes == null ? null : initial_node;
			last_document = last_document_to_be;
		}
		/// <summary>
		/// The walked nodes' lines go to the equal nodes shown, and the shown node that stands for
		/// the walked initial_node takes its place.
		/// </summary>
		private void KeepLines(TreeNodeCollection shown, TreeNodeCollection walked)
		{
			for (int i=0; i<shown.Count; i++)
			{
				shown[i].Tag = walked[i].Tag;
				if (walked[i] == initial_node) SetInitialNode(shown[i]);
				KeepLines(shown[i].Nodes, walked[i].Nodes);
			}
		}
		private void SetDocumentFocus()
		{
			Globals.app.ActiveDocument.Activate();
		}
		private static void ToggleNode(System.Windows.Forms.TreeNode node)
		{
			node.Toggle();
		}
		private void SetInitialNode(System.Windows.Forms.TreeNode node)
		{
			initial_node = node;
		}

		/// <summary>
		/// Walks both trees in step using a stack that holds pairs, tree1 pushed before tree2. A
		/// path is collected when IsEnum equals IsExpanded, that is, for an enum that is expanded
		/// or any other node that is collapsed. These are the nodes that differ from the state
		/// MakeTreeNode gives them.
		/// </summary>
		private static bool AreTreesEqual(TreeNodeCollection tree1, TreeNodeCollection tree2, out System.Collections.Specialized.StringCollection expanded)
		{
			expanded = new System.Collections.Specialized.StringCollection();

			System.Collections.Stack stack = new System.Collections.Stack();
			stack.Push(tree1);
			stack.Push(tree2);

			bool equal = true;
			// The stack holds pairs, so fewer than two entries means nothing is left to compare.
			while (equal && stack.Count > 1)
			{
				tree2 = stack.Pop() as TreeNodeCollection;
				tree1 = stack.Pop() as TreeNodeCollection;

				if (!(tree1 == null && tree2 == null))
				{
					if (tree1 == null || tree2 == null) { equal = false; break; }

					if (tree1.Count != tree2.Count)
					{
						// The pair is pushed back so the second loop can still gather paths from
						// tree2 below this point.
						stack.Push(tree1);
						stack.Push(tree2);
						equal = false;
						break;
					}

					for (int i=tree1.Count-1; i>=0; i--)
					{
						stack.Push(tree1[i].Nodes);
						stack.Push(tree2[i].Nodes);

						if (tree2[i].Nodes.Count != 0 && !(Walker.IsEnum(tree2[i].ImageIndex) ^ tree2[i].IsExpanded))
							expanded.Add(tree2[i].FullPath);

						if (tree1[i].Text != tree2[i].Text || tree1[i].ImageIndex != tree2[i].ImageIndex) equal = false;
					}
				}
			}

			if (equal) return true; 

			// We return false but we must scan the hierarchy in order to find the expanded nodes.
			while (stack.Count > 1)
			{
				tree2 = stack.Pop() as TreeNodeCollection;
								 stack.Pop();	// unused 'tree1'

				if (tree2 != null)
					for (int i=tree2.Count-1; i>=0; i--)
					{
						if (tree2[i].Nodes.Count != 0 && !(Walker.IsEnum(tree2[i].ImageIndex) ^ tree2[i].IsExpanded))
							expanded.Add(tree2[i].FullPath);

						// A null stands in for tree1 so the stack keeps its pair layout.
						stack.Push(null);
						stack.Push(tree2[i].Nodes);
					}
			}

			return false;
		}

		private delegate void FindMatchingNodesCallback(System.Windows.Forms.TreeNode node);
		/// <summary>
		/// Each entry is a path split on the first character of separator, and empty segments are
		/// skipped. The callback receives the deepest node only when every segment matched. An
		/// entry with no segments leaves n null and is ignored.
		/// </summary>
		private static void FindMatchingNodes(System.Windows.Forms.TreeNodeCollection tree, System.Collections.Specialized.StringCollection nodes, string separator, FindMatchingNodesCallback callback)
		{
			foreach (string path in nodes)
			{
				System.Windows.Forms.TreeNodeCollection		c = tree;
				System.Windows.Forms.TreeNode				n = null;
				bool										found = true;
				foreach (string node in path.Split(separator[0]))
				{
					if (node.Length == 0) continue;
					found = false;
					for (int i=0; i<c.Count; i++)
						if (node == (n = c[i]).Text) { found = true; break; }

					if (!found) break;
					c = n.Nodes;
				}

				if (found && n != null) callback(n);
			}
		}

		private void ShowFileLayout()
		{
			if (Globals.app.ActiveDocument != null && Globals.app.ActiveDocument.ProjectItem.FileCodeModel != null)
			{
				using (FileLayoutDialog fld = new FileLayoutDialog(DoWalk()))
				{
					fld.SelectedNode = initial_node;
					fld.ShowDialog();
				}
			}
			else
				Win32.MessageBeep(0x30);
		}

		private TreeNode[] DoWalk()
		{
			if (Globals.app.ActiveDocument != null)
			{
				// Recorded before the walk, even if the walk then throws.
				last_document_to_be = Globals.app.ActiveDocument.Name;
				// A refresh holds this lock while it waits for the UI thread to show its walk: on the
				// UI thread (Go to Member) this wait handles the thread's messages, so that the
				// refresh can finish.
				while (!System.Threading.Monitor.TryEnter(this, 20))
					Application.DoEvents();
				try
				{
					// The selection's anchor line picks the node that contains the caret.
					Walker walker = new Walker(((TextSelection)Globals.app.ActiveDocument.Selection).AnchorPoint.Line, show_unknown);
					TreeNode[] tree = walker.Walk(Globals.app.ActiveDocument.ProjectItem.FileCodeModel.CodeElements);
					initial_node = walker.initial_node;
					return tree;
				}
				finally
				{
					System.Threading.Monitor.Exit(this);
				}
			}
			else
				return new TreeNode[]{};
		}
	}
}
