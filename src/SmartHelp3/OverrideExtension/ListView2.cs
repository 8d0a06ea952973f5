using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using eldanix;

namespace SmartHelp3.OverrideExtension
{
	/// <summary>
	/// A list view that auto-resizes its column width to fit the max column width.
	/// </summary>
	[ComVisible(false)]
	public class ListView2 : ListView
	{
		/// <summary>Constructs a ListView2.</summary>
		public ListView2()
		{
		}
		/// <summary>
		/// Automatically called when control changes its size.
		/// Resizes the list view control.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			ResizeColumn();
			base.OnSizeChanged(e);
		}
		/// <summary>
		/// Automatically called when control is created.
		/// Resizes the list view control.
		/// </summary>
		protected override void OnCreateControl()
		{
			ResizeColumn();
			base.OnCreateControl();
		}
		/// <summary>
		/// Automatically called after control is updated.
		/// Resizes the list view control.
		/// </summary>
		public new void EndUpdate()
		{
			ResizeColumn();
			base.EndUpdate();
		}
		/// <summary>
		/// Resizes the single list view column.
		/// </summary>
		public virtual void ResizeColumn()
		{
			// The width cannot be set until the window exists.
			if ( Handle.ToInt32() == 0 )
				return;
			// A width of -2 tells the list view to size the column to fit its header or contents.
			Columns[0].Width = -2;
		}
	};
}
