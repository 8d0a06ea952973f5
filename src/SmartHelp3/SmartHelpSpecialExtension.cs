/*
 * Abstract base for special extensions; adds no members to SmartHelpExtension.
 */
using System.Runtime.InteropServices;

namespace SmartHelp3
{
	[ComVisible(false)]
	public abstract class SmartHelpSpecialExtension: SmartHelpExtension
	{
		protected SmartHelpSpecialExtension()
		{
		}
	}
}
