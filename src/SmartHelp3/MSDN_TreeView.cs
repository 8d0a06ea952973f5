using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

using eldanix;

namespace SmartHelp3 {
	/// <summary>
	/// MSDN class - the calls on Visual Studio's help contents tree (a SysTreeView32) and on its
	/// filter combo box, made through their window messages.
	/// The windows belong to Visual Studio's own process, the one the add-in runs in (they are
	/// found with only_current_process), and SendMessage runs the window procedure before it
	/// returns, so structures and text buffers on this thread's stack are valid where the
	/// controls read and write them.
	/// </summary>
	public partial class MSDN {

		#region Tree view items

		/// <summary>
		/// TVITEMW of commctrl.h.
		/// </summary>
		[StructLayout( LayoutKind.Sequential )]
		private unsafe struct TVITEM {
			public uint mask;
			public IntPtr hItem;
			public uint state;
			public uint stateMask;
			public char* pszText;
			public int cchTextMax;
			public int iImage;
			public int iSelectedImage;
			public int cChildren;
			public IntPtr lParam;
		}

		/// <summary>
		/// Longest item text read, in characters with the terminating zero; longer texts are cut.
		/// </summary>
		private const int TREEVIEW_TEXT_MAX = 1024;

		/// <summary>
		/// Returns the text of the tree item.
		/// </summary>
		/// <param name="tree">Handle to the treeview.</param>
		/// <param name="item">Item handle.</param>
		/// <returns>The text; an empty string when the tree has no such item.</returns>
		static unsafe string TreeView_GetItemText( int tree, int item ) {
			char* buffer = stackalloc char[ TREEVIEW_TEXT_MAX ];
			buffer[0] = '\0';

			TVITEM tvi = new TVITEM();
			tvi.mask = Win32.TVIF_TEXT | Win32.TVIF_HANDLE;
			tvi.hItem = new IntPtr( item );
			tvi.pszText = buffer;
			tvi.cchTextMax = TREEVIEW_TEXT_MAX;

			if ( Win32.SendMessage( tree, Win32.TVM_GETITEMW, 0, (int) &tvi ) == 0 )
				return string.Empty;

			// The control may point pszText at its own copy of the text instead of filling the
			// buffer, so the text is read where pszText points after the call.
			if ( tvi.pszText == null )
				return string.Empty;
			return new string( tvi.pszText );
		}

		/// <summary>
		/// Sets the state bits of the tree item that the mask names; the others are kept.
		/// Unlike a selection through TVM_SELECTITEM, setting TVIS_SELECTED so notifies nobody.
		/// </summary>
		/// <param name="tree">Handle to the treeview.</param>
		/// <param name="item">Item handle.</param>
		/// <param name="state">New values of the state bits (TVIS_...).</param>
		/// <param name="mask">State bits to change.</param>
		static unsafe void TreeView_SetItemState( int tree, int item, uint state, uint mask ) {
			TVITEM tvi = new TVITEM();
			tvi.mask = Win32.TVIF_STATE;
			tvi.hItem = new IntPtr( item );
			tvi.state = state;
			tvi.stateMask = mask;

			Win32.SendMessage( tree, Win32.TVM_SETITEMW, 0, (int) &tvi );
		}

		/// <summary>
		/// Selects the tree item so that the tree's owner is notified (TVN_SELCHANGING,
		/// TVN_SELCHANGED) and shows the item's article.
		/// </summary>
		/// <param name="tree">Handle to the treeview.</param>
		/// <param name="item">Item handle.</param>
		static void TreeView_SelectItemWithNotify( int tree, int item ) {
			HWND h = new HWND( tree );

			// The tree notifies only a change of the selection, so an item that already is the
			// caret is deselected first and the selection that follows is a change again.
			if ( h.SendMessage( Win32.TVM_GETNEXTITEM, Win32.TVGN_CARET ) == item )
				h.SendMessage( Win32.TVM_SELECTITEM, Win32.TVGN_CARET, 0 );

			h.SendMessage( Win32.TVM_SELECTITEM, Win32.TVGN_CARET, item );
		}

		/// <summary>
		/// Expands or collapses the tree item.
		/// The first expansion, and the first after a collapse with TVE_COLLAPSERESET, tells the
		/// tree's owner (TVN_ITEMEXPANDING), which fills in the item's children then.
		/// </summary>
		/// <param name="tree">Handle to the treeview.</param>
		/// <param name="item">Item handle.</param>
		/// <param name="code">TVE_EXPAND, or TVE_COLLAPSE with or without TVE_COLLAPSERESET.</param>
		static void ExpandItem( HWND tree, int item, uint code ) {
			tree.SendMessage( Win32.TVM_EXPAND, code, item );
		}

		#endregion


		#region Filters

		/// <summary>
		/// The filters the contents window offers, in the order of its filter combo box.
		/// Empty if the combo box was not looked for (fast init).
		/// </summary>
		public unsafe StringCollection Filters {
			get {
				StringCollection filters = new StringCollection();

				// CB_ERR (-1) for a count or a length reads as no items or a skipped item.
				int count = contentswnd_filter.SendMessage( Win32.CB_GETCOUNT );
				for ( int i = 0; i < count; i++ ) {
					int length = contentswnd_filter.SendMessage( Win32.CB_GETLBTEXTLEN, i );
					if ( length < 0 )
						continue;

					// Win32.SendMessage binds SendMessageW (CharSet.Auto on Windows NT), so the text
					// comes in UTF-16 with a terminating zero.
					char[] text = new char[ length + 1 ];
					fixed ( char* p = text ) {
						length = contentswnd_filter.SendMessage( Win32.CB_GETLBTEXT, i, (int) p );
					}
					if ( length < 0 )
						continue;

					filters.Add( new string( text, 0, length ) );
				}

				return filters;
			}
		}

		#endregion
	}
}
