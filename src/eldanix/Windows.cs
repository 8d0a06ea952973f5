using System.Runtime.InteropServices;

namespace eldanix
{
	/// <summary>
	/// Window message ids as ushort, the type the Win32Msg attribute takes.
	/// </summary>
	[ComVisible(false)]
	public sealed class Windows
	{
		private Windows() {}

		public const ushort WM_KEYDOWN = 0x0100;
		public const ushort WM_ENTERMENULOOP = 0x0211;
		public const ushort WM_EXITMENULOOP = 0x0212;
	} // class Windows
}
