using System;
using System.Runtime.InteropServices;

namespace SmartHelp3 {
	#region SpecialExtensions
	/// <summary>
	/// Instructs that this extension doesn't display bug reports
	/// </summary>
	[AttributeUsage(AttributeTargets.Class), ComVisible(false)]
	public sealed class NoBugReportsAttribute : Attribute {
		/// <summary>
		/// Marker only; it has no data.
		/// </summary>
		public NoBugReportsAttribute() {}
	}
	#endregion
}
