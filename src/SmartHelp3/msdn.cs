using System;
using System.Diagnostics;

using System.Runtime.InteropServices;

using EnvDTE;
using Microsoft.VisualStudio.CommandBars;
using System.Collections;
using System.Collections.Specialized;
using System.Text;
using System.Text.RegularExpressions;

using eldanix;

namespace SmartHelp3 {
	/// <summary>
	/// MSDN class - main library to the MSDN.
	///  - contains all functions needed for locating, changing, saving and restoring
	///    contens in the MSDN. Also offers methods for "fast" searching of MSDN article
	///    (in order to be used for local search).
	/// </summary>
	[ComVisible( false )]
	public partial class MSDN {


		#region Definitions

		/// <summary>
		/// Possible opening/closing operation done with the article.
		/// </summary>
		private enum ShowArticle_Action : byte {
			NOTHING = 0,
			EXPAND,
			COLLAPSE,
			RESTORE_LAYOUT
		};

		/// <summary>
		/// OnMSDNNotify Types which are supported by the SmartHelp. For referece, see Notify.
		/// </summary>
		[ComVisible( false )]
		public enum NotifyTypes : int {
			CONSTRUCTOR = 0,
			CONSTRUCTOR_MILESTONE_1,
			CONSTRUCTOR_MILESTONE_2,
			CONSTRUCTOR_MILESTONE_3,
			CONSTRUCTOR_MILESTONE_4,
			DESTRUCTOR,
			GET_LAYOUT,
			SET_LAYOUT,
		};
		
		/// <summary>
		/// Delegate to the MSDN notify function.
		/// </summary>
		public delegate void MSDNNotify( MSDN msdn, NotifyTypes type );

		#endregion



		#region Event implementation

		/// <summary>
		/// Notify function - invokes the registered notify handlers.
		/// Application should append its notify function to this one.
		/// </summary>
		/// <param name="type">Notify type (enum NotifyTypes)</param>
		private void Notify( NotifyTypes type ) {
			// Handlers are static, so every MSDN instance notifies all subscribers, and the trace
			// handler is always among them.
			if ( n != null )
				n.Invoke( this, type );
		}

		/// <summary>
		/// TraceNotify
		/// </summary>
		/// <param name="type">Notify type (enum NotifyTypes)</param>
		private static void TraceNotify( MSDN msdn, NotifyTypes type ) {
			if ( Globals.ToLog() ) {
				Trace.WriteLine( "MSDN::TraceNotify: " + type.ToString() );
				Trace.WriteLine( "      MSDN state: " + msdn.ToString() );
			}
		}

		/// <summary>
		/// Notify function.
		/// </summary>
		private static MSDNNotify n;

		/// <summary>
		/// Event definition.
		/// </summary>
		public static event MSDNNotify OnMSDNNotify {
			// Synchronized locks the containing type, so add and remove on the static event cannot
			// interleave.
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			add {
				n += value;
			}
			[System.Runtime.CompilerServices.MethodImpl( System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			remove {
				n -= value;
			}
		}

		#endregion



		#region Exceptions

		/// <summary>
		/// This exception is thrown when we cannot locate the MSDN - contents window.
		/// </summary>
		[ComVisible( false )]
		public class MSDNContentsWindowNotFound : System.Exception {
			public MSDNContentsWindowNotFound() : base() { }
		}

		/// <summary>
		/// This exception is thrown when we cannot locate the VisualC++ window.
		/// </summary>
		[ComVisible( false )]
		public class MSDNVCWindowNotFound : System.Exception {
			public MSDNVCWindowNotFound() : base() { }
		}

		#endregion



		#region ctor and Init

		/// <summary>
		/// Static ctor - registers the trace notify function.
		/// </summary>
		static MSDN() {
			n += new MSDNNotify( TraceNotify );
		}

		/// <summary>
		/// ctor().
		/// </summary>
		public MSDN() { Init( false ); }

		/// <summary>
		/// ctor() with option.
		/// </summary>
		/// <param name="fast_init">Works only partially - does not search for MSDN handles. </param>
		public MSDN( bool fast_init ) { Init( fast_init ); }

		/// <summary>
		/// Searching for the window handles. If fast_init, only the window for the
		/// Microsofot Visual Studio is found.
		/// </summary>
		/// <param name="fast_init">fast init tells us to find only mandatory window handles.</param>
		protected void Init( bool fast_init ) {

			// Only the main window is needed when fast_init is set; the contents, tree and filter
			// handles then stay empty.
			vcwnd = new HWND( ((_DTE)Globals.app).MainWindow.HWnd );
			Notify( NotifyTypes.CONSTRUCTOR_MILESTONE_1 );

			if ( ! vcwnd )
				throw new MSDNVCWindowNotFound();

			if ( ! fast_init ) {

				// Search for contents tab
				contentswnd = FindChildWindow( vcwnd, Globals.VC_CONTENTS_TAB,
					Globals.VC_TOP_LEVEL_CONTAINER
				);
				Notify( NotifyTypes.CONSTRUCTOR_MILESTONE_2 );

				// For some reason the vista bizzare doesn't like the automatic window creation
				// in some special cases, so force the window to create
				if ( ! contentswnd && 
					! (bool)((_DTE)((_DTE)Globals.app).DTE).get_Properties(
							"Environment", "Help"
						).Item( "External" ).Value
					) {
						((_DTE)Globals.app).ExecuteCommand( "Help.Contents", "" );
						contentswnd = FindChildWindow( vcwnd, Globals.VC_CONTENTS_TAB,
							Globals.VC_TOP_LEVEL_CONTAINER
						);
				}

				if ( ! contentswnd )
					throw new MSDNContentsWindowNotFound();

				Notify( NotifyTypes.CONSTRUCTOR_MILESTONE_3 );

				// We have the tab for MSDN window, we need the window itself:
				// gw_next : http://msdn.microsoft.com/library/default.asp?url=/library/en-us/winui/winui/windowsuserinterface/windowing/windows/windowreference/windowfunctions/getwindow.asp
				contentswnd = (HWND) Win32.GetWindow( (int) contentswnd, Win32.GW_CHILD );

				Notify( NotifyTypes.CONSTRUCTOR_MILESTONE_4 );

				// Tree & filter
				contentswnd_tree = FindChildWindow( contentswnd,
					Globals.VC_CONTENTS_TREEVIEW
				);
				contentswnd_filter = FindChildWindow( contentswnd,
					Globals.VC_CONTENTS_FILTER
				);
				// Both the tree and the filter are required; Filter_string reads the filter's
				// window text.
				if ( ! contentswnd_tree || ! contentswnd_filter )
					throw new MSDNContentsWindowNotFound();

			}

			Notify( NotifyTypes.CONSTRUCTOR );
		}

		/// <summary>
		/// dtor()
		/// </summary>
		~MSDN() { Notify( NotifyTypes.DESTRUCTOR ); }

		#endregion



		#region MSDN Layout

		/// <summary>
		/// Read the Tree layout and transforms it to StringCollection of strings read
		/// from layout.ToString functions.
		/// </summary>
		/// <returns>Collection of strings created from the MSDN Tree.</returns>
		public StringCollection GetLayout() { return GetLayout( 0 ); }

		/// <summary>
		/// Read the Tree layout and transforms it to StringCollection. Start item
		/// is given in a parameter.
		/// </summary>
		/// <param name="start_item">Item to start (0 means root).</param>
		/// <returns></returns>
		public StringCollection GetLayout( int start_item ) {

			Notify( NotifyTypes.GET_LAYOUT );

			StringCollection sc = new StringCollection();

			if ( start_item == 0 ) {
				// Handle 0 is treated as "start from the root", so item 0 can never be passed on
				// as a real start item.
				start_item = contentswnd_tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_ROOT );
			}

			// Convert Tree into to StringCollection
			ItemWalk_get( contentswnd_tree, start_item, sc, null );

			return sc;
		}


		/// <summary>
		/// Sets the new layout from StringCollection of strings using Layout.SetData(string) function.
		/// </summary>
		/// <param name="layout">Layout (StringCollection) to restore.</param>
		public void SetLayout( StringCollection layout ) {

			// Collapse the whole tree.
			int item = contentswnd_tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_ROOT );
			// Only the root and its top-level siblings are collapsed; COLLAPSERESET also drops
			// their children, so a restore starts from a freshly populated tree.
			contentswnd_tree.SendMessage( Win32.TVM_EXPAND, Win32.TVE_COLLAPSE|Win32.TVE_COLLAPSERESET, item );
			while ( ( item = contentswnd_tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_NEXT, item ) ) != 0 )
				contentswnd_tree.SendMessage( Win32.TVM_EXPAND, Win32.TVE_COLLAPSE|Win32.TVE_COLLAPSERESET, item );

			SetLayout( layout, 0 );
		}

		/// <summary>
		/// Sets the new layout from StringCollection of strings using Layout.SetData(string) function.
		/// </summary>
		/// <param name="layout">Layout to restore.</param>
		/// <param name="start_item">Item to start (0 means root).</param>
		public void SetLayout( StringCollection layout, int start_item ) {
			Notify( NotifyTypes.SET_LAYOUT );

			if ( start_item == 0 ) {
				start_item = contentswnd_tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_ROOT );
			}

			// Force collapse (only the first item so that the
			// whole MSDN tree does not change to dumb state).
			//
			// Without this saving the MSDN Layout could be
			// bizzare sometimes.
			contentswnd_tree.SendMessage( Win32.TVM_EXPAND, Win32.TVE_COLLAPSE|Win32.TVE_COLLAPSERESET, start_item );

			// Change Tree from StringCollection
			ItemWalk_set( contentswnd_tree, start_item, layout, 0, null );
		}

		#region MSDN Layout Private methods.

		/// <summary>
		/// Converts the contents window (from item) into the List of strings, where
		/// each one contains a Layout. Uses layout.ToString functions.
		/// </summary>
		/// <param name="tree">wnd</param>
		/// <param name="item">start item</param>
		/// <param name="la">output List of strings.</param>
		/// <param name="layout">layout level</param>
		/// <returns>Number of total items.</returns>
		static int ItemWalk_get( HWND tree, int item, StringCollection la, Layout layout ) {
			// The top call passes null; recursion shares one Layout and adds and removes a level
			// per depth, so its levels always mirror the current path.
			if ( layout == null )
				layout = new Layout();

			int ret = 0;

			layout.NewLevel();
			
			do {
				layout.NextPos();
				layout.last.second = TreeView_GetItemText( (int) tree, item );
				int child = tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_CHILD, item );
				int s = tree.SendMessage( Win32.TVM_GETITEMSTATE, item, Win32.TVIS_EXPANDED );
				// Only expanded nodes that have children are recorded, and a parent is added
				// before its descendants, so the list is in pre-order.
				if ( (s & Win32.TVIS_EXPANDED) != 0 && child != 0 ) {
					la.Add( layout.ToString() );
					ret += 1 + ItemWalk_get( tree, child, la, layout );
				}
				item=tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_NEXT, item );
			} while ( item != 0 );

		
			layout.RemoveLevel();
			return ret;
		}

		/// <summary>
		/// Tries to transform the input StringCollection into a contents window
		/// starting from the item item.
		/// </summary>
		/// <param name="tree">Handle to the treeview.</param>
		/// <param name="item">Space to start switching items (=search for the 
		/// StringCollection string).</param>
		/// <param name="la">Input strings, converted by ItemWalk_get</param>
		/// <param name="i">Recursion variable.</param>
		/// <param name="layout">Temporary layout object</param>
		/// <returns>Last processed object.</returns>
		static int ItemWalk_set( HWND tree, int item, StringCollection la, int i, Layout layout ) {
			// The matching depends on la being in the pre-order produced by ItemWalk_get; each
			// string is compared only against the next unmatched entry i.
			if ( layout == null )
				layout = new Layout();

			layout.NewLevel();
			
			while ( true ) {
				if ( i >= la.Count )
					break;

				layout.NextPos();
				layout.last.second = TreeView_GetItemText( (int) tree, item );

				// A match expands the item first, so its children exist and the expanded check
				// below descends into them.
				if ( layout.ToString() == (string) la[i] ) {
					ExpandItem( tree, item, Win32.TVE_EXPAND );
					if ( ++i >= la.Count )
						break;
				}

				int child = tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_CHILD, item );
				int s = tree.SendMessage( Win32.TVM_GETITEMSTATE, item, Win32.TVIS_EXPANDED );
				// Expanded but unrecorded nodes are walked too, so later entries beneath them can
				// still match.
				if ( (s & Win32.TVIS_EXPANDED) != 0 && child != 0 )
					i = ItemWalk_set( tree, child, la, i, layout );

				item = tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_NEXT, item );
				if ( item == 0 )
					break;

			}

			layout.RemoveLevel();
			return i;
		}
		#endregion
		#endregion


		#region Functions to get/set the current article


		/// <summary>
		/// Returns the layout of the currently selected item.
		/// </summary>
		/// <returns></returns>
		public URL GetSelectedItem() {
			int item = contentswnd_tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_CARET );

			return GetItem( item );
		}

		/// <summary>
		/// Returns true if the selected item is expandable, false when not.
		/// </summary>
		/// <returns></returns>
		public bool IsSelectedItemExpandable() {
			int item = contentswnd_tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_CARET );
			bool ret = contentswnd_tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_CHILD, item ) != 0;
			return ret;
		}

		/// <summary>
		/// Returns the layout of the first visible item in the contents view.
		/// </summary>
		/// <returns></returns>
		public URL GetFirstVisibleItem() {
			int item = contentswnd_tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_FIRSTVISIBLE );
			return GetItem( item );
		}


		/// <summary>
		/// Returns the item.
		/// </summary>
		/// <param name="item"></param>
		/// <returns></returns>
		private URL GetItem( int item ) {
			// Handle 0 means there is no caret or visible item; an "Error" URL is returned instead
			// of a layout.
			if ( item == 0 )
				return new URL( "Error" );

			int root = item;
			Layout l = new Layout();
			int n;
			do {
				l.NewLevel();
				l.last.second = TreeView_GetItemText( (int) contentswnd_tree, item );
				n = item;
				do {
					l.NextPos();
				} while ( (n = contentswnd_tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_PREVIOUS, n )) != 0 );
				item = contentswnd_tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_PARENT, item );
			} while ( item != 0 );

			l.Reverse();
			URL u = new URL( URL.Types.MSDN,
				TreeView_GetItemText( (int) contentswnd_tree, root ),
				l.ToString(),
				(contentswnd_tree.SendMessage( Win32.TVM_GETITEMSTATE, root, Win32.TVIS_EXPANDED ) & Win32.TVIS_EXPANDED) != 0
			);
			return u;
		}


		/// <summary>
		/// Converts the layout to item handle.
		/// </summary>
		/// <param name="layout">Input layout</param>
		/// <returns>The item handle to the layout.</returns>
		private int GetItem( Layout layout ) {
			return GetItem( layout, true );
		}

		/// <summary>
		/// Converts the layout to item handle.
		/// </summary>
		/// <param name="layout">Input layout</param>
		/// <param name="expand">Should we expand the articles found by this layout.</param>
		/// <returns>The item handle to the layout.</returns>
		private int GetItem( Layout layout, bool expand ) {
			// Items are matched by text only, never by position, so the first sibling with equal
			// text wins.
			int item = contentswnd_tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_ROOT );
			int i = 0;
			while ( i < layout.levels ) {
				if ( item == 0 )
					return 0;
				if ( layout[i].second != TreeView_GetItemText( (int) contentswnd_tree, item ) ) {
					item = contentswnd_tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_NEXT, item );
					continue;
				}
				if ( i == layout.levels - 1 )
					break;
				// Children exist only while a node is expanded, so a collapsed ancestor is either
				// expanded or, when expand is false, the lookup fails with 0.
				int s = contentswnd_tree.SendMessage( Win32.TVM_GETITEMSTATE, item, Win32.TVIS_EXPANDED );
				if ( (s & Win32.TVIS_EXPANDED) == 0 )
					if ( expand )
						ExpandItem( contentswnd_tree, item, Win32.TVE_EXPAND );
					else {
						item = 0;
						break;
					}
				item = contentswnd_tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_CHILD, item );
				// Running out of children before the last level returns 0 rather than a partial
				// match.
				if ( item == 0 )
					break;
				i++;
			}
			return item;
		}
		#endregion


		#region Locating and ShowArticle

		/// <summary>
		/// Displays the MSDN and brings it to the top of others windows.
		/// </summary>
		public void BringMSDNToTop() {
			((_DTE)Globals.app).ExecuteCommand( "Help.Contents", "" );
		}


		/// <summary>
		/// Locates the article in the VC's contents.
		/// </summary>
		/// <returns>True if successfully located.</returns>
		public bool Locate() {
			try {
				Command cmd = ((_DTE)Globals.app).Commands.Item( "Help.SyncContents", -1 );
				// The sync command can be missing or unavailable when no article is shown; any COM
				// failure also results in false.
				if ( cmd != null && cmd.IsAvailable ) {
					((_DTE)Globals.app).ExecuteCommand( "Help.SyncContents", "" );
					return true;
				}
			} catch {}
			return false;
		}


		/// <summary>
		/// Opened/closes the article. The kind of operation is defined by ShowArticle_table.
		/// </summary>
		/// <param name="slayout">Layout to open</param>
		/// <param name="expand">The command we did was "expand" (else "collapse").</param>
		public void ShowArticle( Layout slayout, bool expand ) {
			int item = GetItem( slayout );

			if ( item != 0 ) {

				StringCollection sc = null;
				bool expanded = false;
				// The expanded subtree is saved before selecting, because selecting can change the
				// expansion, and RESTORE_LAYOUT needs the earlier state.
				if ( contentswnd_tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_CHILD, item ) != 0 ) {
					expanded = ( contentswnd_tree.SendMessage( Win32.TVM_GETITEMSTATE, item, Win32.TVIS_EXPANDED ) & Win32.TVIS_EXPANDED) != 0;
					if ( expanded ) {
						sc = GetLayout( item );
					}
				}
			

				TreeView_SelectItemWithNotify( (int) contentswnd_tree, item );

				if ( contentswnd_tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_CHILD, item ) != 0 ) {
					bool expandedAfter = (contentswnd_tree.SendMessage( Win32.TVM_GETITEMSTATE, item, Win32.TVIS_EXPANDED ) & Win32.TVIS_EXPANDED) != 0;
					// The indices are [expanded before][expand requested][expanded after select];
					// for example an expanded item that the select collapsed, with expand
					// requested, maps to RESTORE_LAYOUT.
					switch ( ShowArticle_table[ Convert.ToInt32( expanded ), Convert.ToInt32( expand ), Convert.ToInt32( expandedAfter ) ] ) {
						case ShowArticle_Action.EXPAND:
							ExpandItem( contentswnd_tree, item, Win32.TVE_EXPAND );
							goto case ShowArticle_Action.NOTHING;

						case ShowArticle_Action.COLLAPSE:
							ExpandItem( contentswnd_tree, item, Win32.TVE_COLLAPSE|Win32.TVE_COLLAPSERESET );
							goto case ShowArticle_Action.NOTHING;

						case ShowArticle_Action.RESTORE_LAYOUT:
							// sc is non-null here, because RESTORE_LAYOUT is only reached when the
							// item was expanded before selecting.
							SetLayout( sc, item );
							break;

						case ShowArticle_Action.NOTHING:
						default:
							// Nothing...
							break;
					}
				}
			
				TryToCenterItem( contentswnd_tree, item );
			}
		}
		/// <summary>
		/// ShowArticle_table
		/// [expanded before, expand command, expanded after select]
		/// </summary>
		static ShowArticle_Action[,,] ShowArticle_table = { 
					// not expanded before: COLLAPSE, EXPAND
					{ 
						{ ShowArticle_Action.NOTHING, ShowArticle_Action.COLLAPSE },
						{ ShowArticle_Action.EXPAND,  ShowArticle_Action.NOTHING  }
					},

					// expanded before: COLLAPSE, EXPAND
					{ 
						{ ShowArticle_Action.RESTORE_LAYOUT, ShowArticle_Action.NOTHING },
						{ ShowArticle_Action.RESTORE_LAYOUT, ShowArticle_Action.NOTHING }
					}

		};

		/// <summary>
		/// Try to achieve that the item stays in the middle of the tree.
		/// </summary>
		/// <param name="tree">Treeview handle</param>
		/// <param name="item">Item to center.</param>
		static void TryToCenterItem( HWND tree, int item ) {
			int orig = item;

			// Ensure visible, so that the coordinates will be valid

			if ( item == 0 ) {
				return;
			}

			tree.SendMessage( Win32.TVM_ENSUREVISIBLE, 0, item );

			int how_high = tree.SendMessage( Win32.TVM_GETVISIBLECOUNT );

			// Trees with fewer than 10 visible rows are too short to centre; the item is only made
			// visible.
			if ( how_high < 10 )
				return;

			int before = item;
			int after = item;
			// Walks about half a page minus two rows each way; with 20 visible rows that is 8
			// steps up and 8 down.
			for ( int i=0; i<how_high/2 - 2; i++ ) {
				int new_before = tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_PREVIOUSVISIBLE, before );
				if ( new_before != 0 )
					before = new_before;
				
				int new_after = tree.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_NEXTVISIBLE, after );
				if ( new_after != 0 ) 
					after = new_after;
			}

			tree.SendMessage( Win32.TVM_ENSUREVISIBLE, 0, before );
			tree.SendMessage( Win32.TVM_ENSUREVISIBLE, 0, after );
			// Scrolling to the item last keeps it visible even when the before/after span is wider
			// than the page.
			tree.SendMessage( Win32.TVM_ENSUREVISIBLE, 0, orig );
		}


		/// <summary>
		/// Sets the first visible item in MSDN.
		/// This function is MSDN's preferential loaction function. Other methods alse exist,
		/// but this one is the best.
		/// </summary>
		/// <param name="layout">Which layout to locate.</param>
		public void SetFirstVisibleItem( Layout layout ) {
			// A layout that is not found gives item 0, which is still sent to the tree.
			int item = GetItem( layout );

			contentswnd_tree.SendMessage( Win32.TVM_SELECTITEM, Win32.TVGN_FIRSTVISIBLE, item );
		}


		/// <summary>
		/// Trying to selecting the parameter layout if it is visible in the current MSDN tree.
		/// </summary>
		/// <param name="layout">Layout</param>
		public void SelectArticleIfVisible( Layout layout ) {
			// A registry switch can turn this off without rebuilding; any non-zero value disables
			// it.
			if ( RegConfig.GetValue( "TROUBLESHOOT_DisableSelectArticle", 0 ) != 0 )
				return;

			int item = GetItem( layout, false );
			if ( item != 0 ) {
				TreeView_SetItemState( (int) contentswnd_tree, item, Win32.TVIS_SELECTED, Win32.TVIS_SELECTED );
			}
		}

		#endregion



		/// <summary>
		/// Sets the articles horizontal scrollbar to left position.
		/// </summary>
		public void ResetHorScrollBar() {
			Win32.SetScrollPos( (int) contentswnd_tree, (int)OrientationConstants.SB_HORZ, 0, true );
		}


		#region Layout Filtering 

		/// <summary>
		/// Filter returns the current filtering status with respect to
		/// MSDNManager.Filters static string list.
		/// </summary>
		public int Filter {
			get {
				// IndexOf gives -1 for an unknown filter string; the saturation maps that to 0.
				return Range.Saturate( 0, Filters.IndexOf( Filter_string ), Int32.MaxValue );
			}
		}

		/// <summary>
		/// Filter_String returns the current filtering string.
		/// </summary>
		public string Filter_string {
			get {
				StringBuilder  wt = new StringBuilder( 512 ); /* 512 is maximum page title stringbuilder length*/
				Win32.GetWindowText( (int) contentswnd_filter, wt, wt.Capacity );
				return wt.ToString();
			}
		}
		#endregion


		public HWND GetVCWindow() {
			return vcwnd;
		}



		#region Variables, delegates, properties

		/// <summary>
		/// Window handles of the Microsoft Visual Studio main window and of the
		/// MSDN contents window, its tree and its filter.
		/// </summary>
		protected HWND vcwnd = new HWND(), contentswnd = new HWND(),
			contentswnd_tree = new HWND(), contentswnd_filter = new HWND();

		/// <summary>
		/// Helping properties used in the functions below.
		/// </summary>
		public static object[] MS_param { get { return MS_param_stack.Peek() as object[]; } }
		/// <summary>
		/// Array lock.
		/// </summary>
		public static readonly object MS_param_lock = new object();
		/// <summary>
		/// Stack.
		/// </summary>
		public static readonly System.Collections.Stack MS_param_stack = new System.Collections.Stack();

		#endregion


		#region MatchStrings and FindChildWindow Functions

		/// <summary>
		/// Matches strings agaist the parameter.
		/// </summary>
		/// <param name="hwnd">Window handle to test.</param>
		/// <param name="param">Parameter to compare. </param>
		/// <returns>True if continue, false to end searching.</returns>
		public static bool MatchStrings( int hwnd, int param ) {

			// The process check applies only if every criterion asks for it; a single criterion
			// without it disables the check.
			bool only_current_process = true;
			foreach ( Globals.strings s in MS_param[0] as Globals.strings[] )
				only_current_process &= s.only_current_process;

			if ( only_current_process ) {
				uint process_id = 0;
				Win32.GetWindowThreadProcessId( hwnd, out process_id );
				if ( Win32.GetCurrentProcessId() != process_id )
					return true;
			}


			if ( Compare( hwnd, MS_param[0] as Globals.strings[] ) ) {
				// A match is stored in slot 1 of the top stack frame, and returning false stops
				// the enumeration.
				MS_param[1] = new HWND( hwnd );
				return false;
			}

			return true;
		}

		/// <summary>
		/// Also matches also for child windows, now recurses into the function.
		/// </summary>
		/// <param name="hwnd">Window handle to test.</param>
		/// <param name="param">Parameter to compare.</param>
		/// <returns>True if continue, false to end searching.</returns>
		public static bool MatchStringsAndChild( int hwnd, int param ) {

			if ( ! MatchStrings( hwnd, param) ) {
				// Slots 1 and 3 of a four-slot frame hold the found child and its container; the
				// nested FindChildWindow pushes its own frame, so the outer frame is restored
				// before writing.
				MS_param[1] = FindChildWindow( new HWND( hwnd ),
				     MS_param[2] as Globals.strings[] );
				MS_param[3] = new HWND( hwnd );
				// If no child matched, enumeration goes on with the next top-level window, and
				// slot 1 is left empty.
				return ( (HWND) MS_param[1] ).empty;
			}

			return true;
		}

		/// <summary>
		/// Does the window match the structure strs.
		/// </summary>
		/// <param name="hwnd">Window handle</param>
		/// <param name="strs">Structure</param>
		/// <returns>True if matched</returns>
		public static bool Compare( int hwnd, Globals.strings[] strs ) {
			if ( strs == null )
				return false;
			StringBuilder str = new StringBuilder( 256 );

			str.Length = 0;
			string orig = null;
			string class_name = null;

			// The criteria are OR-ed: the first entry whose checks all pass makes a match; an
			// empty array never matches.
			foreach ( Globals.strings s in strs ) {
				// Basic checks
				if ( s.only_visible && !Win32.IsWindowVisible( hwnd ) )
					continue;
				if ( s.style_mask != 0 &&
					( Win32.GetWindowLong( hwnd, Win32.GWL_STYLE ) & s.style_mask ) != s.style_value )
					continue;
				if ( s.exstyle_mask != 0 &&
					( Win32.GetWindowLong( hwnd, Win32.GWL_EXSTYLE ) & s.exstyle_mask ) != s.exstyle_value )
					continue;

				// Specific classification

				// Class name
				if ( s.class_name != null ) {
					// Class name and title are fetched at most once per window and reused across
					// criteria.
					if ( class_name == null ) {
						str.Remove( 0, str.Length );
						Win32.GetClassName( hwnd, str, str.Capacity );
						class_name = str.ToString();
					}
					if ( !MatchString( class_name, s.class_name, Globals.TFType.IS, true ) )
						continue;
				}

				// window title
				if ( s.text != null ) {
					if ( orig == null ) {
						str.Remove( 0, str.Length );
						Win32.GetWindowText( hwnd, str, str.Capacity );
						orig = str.ToString();
					}
					if ( !MatchString( orig, (string) s.text, s.text_find_type, s.case_sensitive ) )
						continue;
				}

				// no window specific options or match
				return true;
			}

			return false;
		}


		/// <summary>
		/// Match the specified string against the given substring, using the options.
		/// - used in the Fast Search to match the articles.
		/// </summary>
		/// <param name="main">The string to convert</param>
		/// <param name="substring">The substring to search</param>
		/// <param name="type">The comparison function</param>
		/// <param name="case_sensitive">Should we cs</param>
		/// <returns>True if the strings match</returns>
		private static bool MatchString( string main, string substring, Globals.TFType type, bool case_sensitive ) {
			// A longer pattern can never match; this also keeps the Substring calls below in
			// range.
			if ( substring.Length > main.Length )
				return false;

			IComparer comparer = case_sensitive
				? (IComparer) Comparer.Default
				: (IComparer) CaseInsensitiveComparer.Default;

			int i;
			switch ( type ) {
				case Globals.TFType.BEGINS:
					if ( comparer.Compare( main.Substring( 0, substring.Length ), substring ) == 0 )
						return true;
					break;

				case Globals.TFType.ENDS:
					if ( comparer.Compare( main.Substring( main.Length - substring.Length ), substring ) == 0 )
						return true;
					break;

				case Globals.TFType.CONTAINS:
					for ( i=0; i<=(main.Length - substring.Length); i++ )
						if ( comparer.Compare( main.Substring( i, substring.Length ), substring ) == 0 )
							return true;
					break;

				case Globals.TFType.IS:
					if ( comparer.Compare( main, substring ) == 0 )
						return true;
					break;
			}

			return false;
		}

		/// <summary>
		/// Finds a single top level window matching the structure.
		/// </summary>
		/// <param name="strs">Structure</param>
		/// <returns>HWND of the window or NULL.</returns>
		public static HWND FindTopLevelWindow( Globals.strings[] strs ) {
			// The stack frame carries parameters into the callback, because the enumeration param
			// is unused; the lock serialises users of the shared stack, and nesting works because
			// the lock is re-entrant.
			lock ( MS_param_lock ) {
				try {
					MS_param_stack.Push( new object[] { strs, new HWND() } );

					Win32.EnumWindows( new Win32.WNDENUMPROC( MatchStrings ), 0);

					return (HWND) MS_param[1];
				} finally { MS_param_stack.Pop(); }
			}
		}


		/// <summary>
		/// Wrapper around the upper function FindChildWindow/3 which finds a single
		/// window.
		/// </summary>
		/// <param name="parent">Parent window or 0</param>
		/// <param name="strs">Structure</param>
		/// <returns>HWND of the window or NULL.</returns>
		public static HWND FindChildWindow( HWND parent, Globals.strings[] strs ) {

			// An empty parent gives an empty handle, so the enumeration never runs over the
			// desktop.
			if ( ! parent ) {
				return new HWND( 0 );
			}

			lock ( MS_param_lock ) {
				try {
					MS_param_stack.Push( new object[] { strs, new HWND() } );

					Win32.EnumChildWindows( (int) parent, new Win32.WNDENUMPROC( MatchStrings ), 0);

					return (HWND) MS_param[1];
				} finally { MS_param_stack.Pop(); }
			}
		}



		/// <summary>
		/// Wrapper around the upper function FindChildWindow/3 which finds a single
		/// window.
		/// </summary>
		/// <param name="parent">Parent window or 0</param>
		/// <param name="strs">Structure</param>
		/// <param name="toplevel_container">Container criteria</param>
		/// <returns>HWND of the window or NULL.</returns>
		public static HWND FindChildWindow( HWND parent, Globals.strings[] strs, Globals.strings[] toplevel_container ) {
			HWND found_toplevel_container;
			return FindChildWindow( parent, strs, toplevel_container, out found_toplevel_container );
		}

		/// <summary>
		/// Wrapper around the upper function FindChildWindow/3 which finds a single
		/// window.
		/// </summary>
		/// <param name="parent">Parent window or 0</param>
		/// <param name="strs">Structure</param>
		/// <param name="toplevel_container">Container criteria</param>
		/// <returns>HWND of the window or NULL.</returns>
		public static HWND FindChildWindow( HWND parent, Globals.strings[] strs, Globals.strings[] toplevel_container, out HWND found_toplevel_container ) {
			
			// First try to find cheaply if we have parent

			if ( parent ) {
				// The direct search under the parent is tried first; the full top-level
				// enumeration runs only if that fails.
				HWND found = FindChildWindow( parent, strs );
				if ( found ) {
					found_toplevel_container = parent;
					return found;
				}
			}

			lock ( MS_param_lock ) {
				try {
					MS_param_stack.Push( new object[] { toplevel_container, new HWND(), strs, new HWND() } );

					Win32.EnumWindows( new Win32.WNDENUMPROC( MatchStringsAndChild ), 0);

					found_toplevel_container = (HWND) MS_param[3];
					return (HWND) MS_param[1];
				} finally { MS_param_stack.Pop(); }
			}
		}

		#endregion




		/// <summary>
		/// Converts this object into a String object.
		/// </summary>
		/// <returns>The String object.</returns>
		public override string ToString() {
			string str = "vcwnd: {0}; contentswnd: {1}; contentswnd_tree: {2}; "
					+ "contentswnd_filter: {3}";

			return String.Format( str, vcwnd, contentswnd, contentswnd_tree, contentswnd_filter );
		}

	}
}
