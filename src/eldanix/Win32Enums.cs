using System;
using System.Runtime.InteropServices;

namespace eldanix
{
	/// <summary>
	/// The mask bits of SCROLLINFO: which members are set or asked for.
	/// </summary>
	[Flags, ComVisible(false)]
	public enum ScrollInfoFlags
	{
		SIF_RANGE = 0x0001,
		SIF_PAGE = 0x0002,
		SIF_POS = 0x0004,
		SIF_DISABLENOSCROLL = 0x0008,
		SIF_TRACKPOS = 0x0010
	}

	/// <summary>
	/// Which scroll bar of a window a scroll bar function works on.
	/// </summary>
	[ComVisible(false)]
	public enum OrientationConstants
	{
		SB_HORZ = 0
	}

	/// <summary>
	/// Hook types of SetWindowsHookEx.
	/// </summary>
	[ComVisible(false)]
	public enum Hook
	{
		MOUSE = 7
	}
}
