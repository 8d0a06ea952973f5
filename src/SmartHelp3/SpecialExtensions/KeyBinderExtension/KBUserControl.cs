/*
 * User control base that satisfies IKeyAssignable with empty virtual AssignKey and ResetKey for
 * subclasses to override.
 */
using System.Windows.Forms;

namespace SmartHelp3.SpecialExtensions.KeyBinderExtension
{
	class KBUserControl: System.Windows.Forms.UserControl, IKeyAssignable
	{
		public KBUserControl()
		{
		}

		public virtual void AssignKey() {}

		public virtual void ResetKey() {}
	}
}
