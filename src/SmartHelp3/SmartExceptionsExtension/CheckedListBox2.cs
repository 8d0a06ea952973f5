/*
 * Derives from the WinForms CheckedListBox without adding any behavior.
 */
namespace SmartHelp3.SmartExceptionsExtension
{
	/// <summary>
	/// Hides this type from COM clients.
	/// </summary>
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class CheckedListBox2 : System.Windows.Forms.CheckedListBox
	{
		public CheckedListBox2() : base()
		{
		}
	}
}
