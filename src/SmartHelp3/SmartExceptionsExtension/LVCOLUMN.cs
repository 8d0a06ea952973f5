/*
 * Plain structure with a raw char pointer for its text field, so declaring or using that field
 * requires compiling with unsafe code enabled.
 */
#pragma warning disable 1591

using System.Runtime.InteropServices;

namespace SmartHelp3.SmartExceptionsExtension
{
	#region LVCOLUMN structure
	[ComVisible(false)]
	public struct LVCOLUMN
	{
		public int mask;

		public int fmt;

		public int cx;

		public unsafe char* Text;

		public int TextMax;

		public int SubItem;

		public int Image;

		public int Order;
	}
	#endregion
}
