using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace eldanix {
	/// <summary>
	/// Provides a cute way to show a waiting cursor over a place of application's execution.
	/// </summary>		
	[ComVisible(false)]
	public sealed class WaitingCursor : IDisposable {
		private readonly Cursor old_cursor;

		/// <summary>
		/// Changes the cursor type to waiting cursor.
		/// </summary>
		public WaitingCursor() {
			// The cursor is captured before the change so that Dispose can restore it. Use this in
			// a using block.
			old_cursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
		}

		/// <summary>
		/// Resets the cursor type to old type.
		/// </summary>
		public void Dispose() {
			// This restores the cursor captured at construction.
			Cursor.Current = old_cursor;
		}
	}

}
