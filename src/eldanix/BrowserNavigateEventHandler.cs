using System.Runtime.InteropServices;

namespace eldanix
{
	/// <summary>
	/// Summery description for BrowserNavigateEventHandler.
	/// </summary>
	[ComVisible(false)]
	public delegate void BrowserNavigateEventHandler(object s, BrowserNavigateEventArgs e);
}
