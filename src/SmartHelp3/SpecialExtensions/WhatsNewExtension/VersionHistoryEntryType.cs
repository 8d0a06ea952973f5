/*
 * Kinds of version-history entry; NONE comes first, so it is the default zero value.
 */
#pragma warning disable 1591

using System.Runtime.InteropServices;

namespace SmartHelp3.SpecialExtensions.WhatsNewExtension
{
	#region TYPE enum
	[ComVisible(false)]
	public enum TYPE
	{
		NONE,
		ADDED,
		BUGFIXED,
		IMPROVED,
		REMOVED
	}
	#endregion
}
