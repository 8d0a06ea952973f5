using System;
using System.Text;
using System.Runtime.InteropServices;

namespace eldanix
{
	/// <summary>
	/// The Win32 API as the add-in uses it: handles are 32-bit ints, as they are in the Visual
	/// Studio .NET process the add-in runs in. The delegates are declared in Win32Wrappers.cs.
	/// </summary>
	public partial class Win32
	{
		#region kernel32

		[DllImport("kernel32.dll")]
		public static extern int GetProcessHeap();

		[DllImport("kernel32.dll")]
		public static unsafe extern void* HeapAlloc(int heap, int flags, int size);

		[DllImport("kernel32.dll")]
		public static unsafe extern bool HeapFree(int heap, int flags, void* block);

		[DllImport("kernel32.dll")]
		public static unsafe extern void* HeapReAlloc(int heap, int flags, void* block, int size);

		[DllImport("kernel32.dll")]
		public static unsafe extern int HeapSize(int heap, int flags, void* block);

		/// <summary>
		/// Returns 0 when the module is not loaded in this process; it does not load it.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		public static extern uint GetModuleHandle(string module_name);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		public static extern int LoadLibrary(string file_name);

		[DllImport("kernel32.dll")]
		public static extern bool FreeLibrary(int module);

		/// <summary>
		/// Export names are ANSI only, so there is no wide version of this function.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Ansi, ExactSpelling = true)]
		public static extern int GetProcAddress(int module, string proc_name);

		[DllImport("kernel32.dll")]
		public static extern uint GetCurrentThreadId();

		[DllImport("kernel32.dll")]
		public static extern uint GetCurrentProcessId();

		/// <summary>
		/// Changes the protection of the pages holding the range; gives the previous protection of
		/// the first page.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static unsafe extern bool VirtualProtect(void* address, int size, uint new_protect, out uint old_protect);

		#endregion
		#region Messages

		// One declaration per form of wparam and lparam the callers pass, all binding the same
		// entry point.

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int SendMessage(int hwnd, uint msg, uint wparam, uint lparam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int SendMessage(int hwnd, uint msg, uint wparam, int lparam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int SendMessage(int hwnd, uint msg, int wparam, uint lparam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int SendMessage(int hwnd, uint msg, int wparam, int lparam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern bool PostMessage(int hwnd, uint msg, uint wparam, uint lparam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern bool PostMessage(int hwnd, uint msg, uint wparam, int lparam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern bool PostMessage(int hwnd, uint msg, int wparam, uint lparam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern bool PostMessage(int hwnd, uint msg, int wparam, int lparam);

		/// <summary>
		/// Registered ids lie in 0xC000 through 0xFFFF; 0 means failure.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern uint RegisterWindowMessage(string name);

		/// <summary>
		/// The cursor position of the last message read from the queue: x in the low word, y in
		/// the high word, both signed.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int GetMessagePos();

		[DllImport("user32.dll")]
		public static extern uint GetDoubleClickTime();

		/// <summary>
		/// The high bit (0x8000) is set while the key is down.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern short GetKeyState(int virtual_key);

		[DllImport("user32.dll")]
		public static extern bool MessageBeep(uint type);

		#endregion
		#region Hooks

		/// <summary>
		/// hook_proc is the address of the hook function; a thread id of the current thread with
		/// no module installs a hook for this thread only. Returns the hook handle, 0 on failure.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern uint SetWindowsHookEx(int hook_id, int hook_proc, int module, uint thread_id);

		[DllImport("user32.dll")]
		public static extern bool UnhookWindowsHookEx(uint hook);

		[DllImport("user32.dll")]
		public static extern uint CallNextHookEx(uint hook, int code, uint wparam, uint lparam);

		#endregion
		#region Windows

		[DllImport("user32.dll")]
		public static extern bool IsWindow(int hwnd);

		[DllImport("user32.dll")]
		public static extern bool IsWindowVisible(int hwnd);

		[DllImport("user32.dll", EntryPoint = "IsZoomed")]
		public static extern bool IsWindowMaximized(int hwnd);

		[DllImport("user32.dll")]
		public static extern bool ShowWindow(int hwnd, int show);

		[DllImport("user32.dll")]
		public static extern bool DestroyWindow(int hwnd);

		[DllImport("user32.dll")]
		public static extern bool BringWindowToTop(int hwnd);

		[DllImport("user32.dll")]
		public static extern bool MoveWindow(int hwnd, int x, int y, int width, int height, bool repaint);

		/// <summary>
		/// insert_after is a window handle or one of the HWND_ values.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool SetWindowPos(int hwnd, int insert_after, int x, int y, int cx, int cy, uint flags);

		[DllImport("user32.dll")]
		public static extern bool GetWindowRect(int hwnd, out RECT rect);

		[DllImport("user32.dll")]
		public static extern bool GetClientRect(int hwnd, out RECT rect);

		/// <summary>
		/// Converts count points (a RECT is two) from the client coordinates of from to those of
		/// to; 0 stands for the screen.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int MapWindowPoints(int from, int to, ref RECT rect, int count);

		/// <summary>
		/// Returns a handle for DeferWindowPos, which returns the handle to use next (0 on
		/// failure); EndDeferWindowPos moves all the windows at once.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int BeginDeferWindowPos(int count);

		[DllImport("user32.dll")]
		public static extern int DeferWindowPos(int hdwp, int hwnd, int insert_after, int x, int y, int cx, int cy, uint flags);

		[DllImport("user32.dll")]
		public static extern bool EndDeferWindowPos(int hdwp);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int GetWindowLong(int hwnd, int index);

		[DllImport("user32.dll")]
		public static extern int GetParent(int hwnd);

		[DllImport("user32.dll")]
		public static extern int GetWindow(int hwnd, uint relation);

		/// <summary>
		/// Returns the id of the thread that created the window, and gives the id of its process.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern uint GetWindowThreadProcessId(int hwnd, out uint process_id);

		/// <summary>
		/// Copies at most max_count - 1 characters and a terminating zero into the buffer.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int GetWindowText(int hwnd, StringBuilder text, int max_count);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int GetClassName(int hwnd, StringBuilder class_name, int max_count);

		/// <summary>
		/// Top-level windows only; the callback returns false to stop.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool EnumWindows(WNDENUMPROC callback, int param);

		/// <summary>
		/// All descendants of the parent, not only its direct children.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern bool EnumChildWindows(int parent, WNDENUMPROC callback, int param);

		/// <summary>
		/// bar is SB_HORZ, SB_VERT or SB_CTL; returns the previous position.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern int SetScrollPos(int hwnd, int bar, int pos, bool redraw);

		[DllImport("user32.dll")]
		public static extern int GetSysColor(int index);

		[DllImport("user32.dll")]
		public static extern int GetSystemMetrics(int index);

		#endregion
		#region shell32

		/// <summary>
		/// A result above 32 means success.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Auto)]
		public static extern int ShellExecute(int hwnd, string operation, string file, string parameters, string directory, int show);

		#endregion
		#region Constants

		// winuser.h
		public const int WM_KEYDOWN = 0x0100;
		public const int WM_KEYUP = 0x0101;
		public const int WM_CHAR = 0x0102;

		public const uint VK_TAB = 0x09;
		public const uint VK_ESCAPE = 0x1B;

		public const int WH_GETMESSAGE = 3;
		public const int HC_ACTION = 0;
		public const uint PM_REMOVE = 0x0001;

		public const uint GW_CHILD = 5;

		public const int GWL_STYLE = -16;
		public const int GWL_EXSTYLE = -20;
		public const int WS_EX_TOPMOST = 0x00000008;

		public const int HWND_TOP = 0;
		public const int HWND_TOPMOST = -1;
		public const int HWND_NOTOPMOST = -2;

		public const uint SWP_NOSIZE = 0x0001;
		public const uint SWP_NOMOVE = 0x0002;
		public const uint SWP_NOZORDER = 0x0004;
		public const uint SWP_NOACTIVATE = 0x0010;
		public const uint SWP_SHOWWINDOW = 0x0040;

		public const int SW_MAXIMIZE = 3;

		public const int SM_CXVSCROLL = 2;

		// winnt.h
		public const uint PAGE_EXECUTE_READWRITE = 0x40;

		// commctrl.h: hotkey control
		public const uint HKM_SETHOTKEY = 0x0401;
		public const uint HKM_GETHOTKEY = 0x0402;

		public const int HOTKEYF_SHIFT = 0x01;
		public const int HOTKEYF_CONTROL = 0x02;
		public const int HOTKEYF_ALT = 0x04;

		// commctrl.h: tree view
		public const uint TVM_EXPAND = 0x1102;
		public const uint TVM_GETNEXTITEM = 0x110A;
		public const uint TVM_SELECTITEM = 0x110B;
		public const uint TVM_GETVISIBLECOUNT = 0x1110;
		public const uint TVM_ENSUREVISIBLE = 0x1114;
		public const uint TVM_GETITEMSTATE = 0x1127;

		public const uint TVGN_ROOT = 0x0000;
		public const uint TVGN_NEXT = 0x0001;
		public const uint TVGN_PREVIOUS = 0x0002;
		public const uint TVGN_PARENT = 0x0003;
		public const uint TVGN_CHILD = 0x0004;
		public const uint TVGN_FIRSTVISIBLE = 0x0005;
		public const uint TVGN_NEXTVISIBLE = 0x0006;
		public const uint TVGN_PREVIOUSVISIBLE = 0x0007;
		public const uint TVGN_CARET = 0x0009;

		public const uint TVE_COLLAPSE = 0x0001;
		public const uint TVE_EXPAND = 0x0002;
		public const uint TVE_COLLAPSERESET = 0x8000;

		public const uint TVM_GETITEMW = 0x113E;
		public const uint TVM_SETITEMW = 0x113F;

		public const uint TVIF_TEXT = 0x0001;
		public const uint TVIF_STATE = 0x0008;
		public const uint TVIF_HANDLE = 0x0010;

		public const uint TVIS_SELECTED = 0x0002;
		public const uint TVIS_EXPANDED = 0x0020;

		// winuser.h: combo box
		public const uint CB_GETCOUNT = 0x0146;
		public const uint CB_GETLBTEXT = 0x0148;
		public const uint CB_GETLBTEXTLEN = 0x0149;

		#endregion
		#region Enumerations

		/// <summary>
		/// Mouse messages, as a mouse hook receives them in wparam.
		/// </summary>
		public enum Message : uint
		{
			WM_LBUTTONDOWN = 0x0201,
			WM_LBUTTONUP = 0x0202,
			WM_LBUTTONDBLCLK = 0x0203,
			WM_RBUTTONDOWN = 0x0204,
			WM_RBUTTONUP = 0x0205,
			WM_RBUTTONDBLCLK = 0x0206,
			WM_MBUTTONDOWN = 0x0207,
			WM_XBUTTONDOWN = 0x020B
		}

		/// <summary>
		/// Show commands of ShowWindow and ShellExecute.
		/// </summary>
		public enum ShowState
		{
			SW_SHOW = 5
		}

		/// <summary>
		/// Indexes of GetSysColor.
		/// </summary>
		public enum GetSysColor_Indexes
		{
			COLOR_WINDOW = 5,
			COLOR_WINDOWTEXT = 8,
			COLOR_HIGHLIGHT = 13,
			COLOR_HIGHLIGHTTEXT = 14,
			COLOR_GRAYTEXT = 17
		}

		#endregion
	} // class Win32
}
