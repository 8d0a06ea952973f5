/*
 * Internal contract pairing an operation that assigns a key with one that resets it.
 */
#pragma warning disable 1591

namespace SmartHelp3.SpecialExtensions.KeyBinderExtension
{
	#region IKeyAssignable interface
	internal interface IKeyAssignable
	{
		void AssignKey();

		void ResetKey();
	}
	#endregion
}
