/*
 * Holds one list column's display position and width, saved to and restored from the registry by
 * the history control.
 */
using System.Runtime.Serialization.Formatters.Binary;
using System.IO.IsolatedStorage;

namespace SmartHelp3.SmartExceptionsExtension {
	[System.Runtime.InteropServices.ComVisible (false)]
	public struct ColumnData {
		public int index;
		public int width;

		public ColumnData (int index, int width) {
			this.index = index;
			this.width = width;
		}
	}
}
