/*
 * A track bar whose Enabled setter also recolours the background: default colour when enabled,
 * ControlLight when disabled.
 */
using System.Windows.Forms;
using System.Drawing;

namespace SmartHelp3.SmartExceptionsExtension
{
	[System.Runtime.InteropServices.ComVisibleAttribute(false)]
	public class TrackBar2: System.Windows.Forms.TrackBar
	{
		public TrackBar2()
		{
		}

		/// <summary>
		/// Declared with new, so the recolouring only happens when Enabled is set through a
		/// TrackBar2 reference, not through a TrackBar or Control one.
		/// </summary>
		public new bool Enabled
		{
			set
			{
				base.Enabled     = value;
				this.BackColor   = value ? Control.DefaultBackColor : SystemColors.ControlLight;
			}
			get
			{
				return base.Enabled;
			}
		}
	}
}
