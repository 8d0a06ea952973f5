/*
 * Places a form near the mouse pointer when it loads, shifted so that it lies within the working
 * area of the screen under the pointer. Any failure leaves the form where it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace eldanix
{
	[ComVisible(false)]
	public class FormNearCursor : Form
	{
		/// <summary>
		/// Fraction of the form's width that ends up left of the pointer.
		/// </summary>
		const double horizontal_position = 0.25;	// from the left; given on <0,1>::R+
		const int pixels_below_titlebar = 5;

		public FormNearCursor()
		{
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			Reposition(this, DesignMode);
		}

		public static void Reposition(Form @this, bool DesignMode)
		{
			try
			{
				if(!DesignMode)
				{
					Point mouse = Control.MousePosition;
					Rectangle workarea = Screen.GetWorkingArea(mouse);

					// For a 400-pixel-wide form, the pointer falls 100 pixels from its left edge
					// and just below the title bar: caption plus border plus 5 pixels down.
					Rectangle ours = new Rectangle(
						mouse - new Size(
							(int)(@this.Width*horizontal_position),
							SystemInformation.CaptionHeight+SystemInformation.BorderSize.Height+pixels_below_titlebar),
						@this.Size);

					// Right and bottom are corrected before left and top, so a form larger than
					// the working area keeps its top-left corner visible.
					if(ours.Right > workarea.Right)		ours.Offset(workarea.Right-ours.Right, 0);
					if(ours.Bottom > workarea.Bottom)	ours.Offset(0, workarea.Bottom-ours.Bottom);
					if(ours.Left < workarea.Left)		ours.Offset(workarea.Left-ours.Left, 0);
					if(ours.Top < workarea.Top)			ours.Offset(0, workarea.Top-ours.Top);

					@this.Location = ours.Location;
				}
			}
			catch {}
		}
	}
}
