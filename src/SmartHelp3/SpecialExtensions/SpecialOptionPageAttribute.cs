using System;
using System.Runtime.InteropServices;

namespace SmartHelp3.SpecialExtensions {
	/// <summary>
	/// Instructs the options dialog to classify all classes decorated with this attribute as special pages in the tree 
	/// (on a separate node)
	/// </summary>
	[AttributeUsage(AttributeTargets.Class), ComVisible(false)]
	public sealed class SpecialOptionPageAttribute : Attribute {
		/// <summary>
		/// Marker only; the options dialog checks for its presence through Attribute.IsDefined.
		/// </summary>
		public SpecialOptionPageAttribute() {}
	}
}
