/*
 * A user control that wraps a native hotkey child window whose handle is held in hotkey. It
 * resizes the child with itself and destroys it on dispose. It raises HotkeyChanged when a
 * WM_COMMAND with EN_CHANGE arrives from that child. The value property translates between Keys
 * flags and the control's packed word: low byte virtual key, high byte HOTKEYF modifier bits.
 * While hotkey is 0, value only writes and reads postponed_hotkey_set.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using eldanix;

namespace SmartHelp3.SpecialExtensions.KeyBinderExtension
{
	[DefaultEvent("HotkeyChanged"), ComVisible(false)]
	public class Hotkey : System.Windows.Forms.UserControl
	{
		#region Destructor data

		private const      string     HOTKEY_CLASS    = "msctls_hotkey32";

		private System.ComponentModel.Container  components = null;
		/// <summary>
		/// Handle of the native child; 0 means none exists. Dispose, WndProc and value test for 0
		/// before using it.
		/// </summary>
		protected          int       hotkey          = 0;
		/// <summary>
		/// Last packed hotkey word that was set, so value still round-trips while no child exists.
		/// </summary>
		private            int       postponed_hotkey_set = 0;
		#endregion
		#region Auxiliary NCall structures

		private struct INITCOMMONCONTROLSEX
		{
			public int     dwSize;
			public int     dwICC;
		}

		#endregion
		#region Auxiliary Win32 functions

		[DllImport("COMCTL32.DLL")] private unsafe static extern bool InitCommonControlsEx(INITCOMMONCONTROLSEX* icce);

		#endregion
		#region Constructor & Destructor

		public Hotkey()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (hotkey != 0)
				{
					eldanix.Win32.DestroyWindow(hotkey);
					hotkey = 0;
				}

				if (components != null)
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			// 
			// Hotkey
			// 
			this.Name = "Hotkey";
			this.Size = new System.Drawing.Size(104, 24);
		}

		#endregion
		#region Overrides

		/// <summary>
		/// Returning true reports Tab as handled, so Tab does not move focus away from the control.
		/// </summary>
		protected override bool ProcessTabKey(bool forward)
		{
			return true;
		}

		protected override void OnResize(EventArgs e)
		{
			eldanix.Win32.MoveWindow(hotkey, ClientRectangle.X, ClientRectangle.Y, ClientRectangle.Width, ClientRectangle.Height, true);
			// A null e means a direct call. In that case only the child is moved, and base
			// handling and the Resize event are skipped.
			if (e != null)
				base.OnResize(e);
		}

		protected override void WndProc(ref Message m)
		{
			// Only messages whose LParam equals the child handle are checked. 273 is WM_COMMAND,
			// and 0x300 in the high word is the EN_CHANGE notification.
			if (hotkey != 0 && (int) m.LParam == hotkey)
				if (m.Msg == 273 && Utils.HIWORD((int) m.WParam) == 0x300)
					OnHotkeyChanged();

			base.WndProc(ref m);
		}
		#endregion
		#region Event handling

		[Description("The event is called everytime a hotkey is changed.")]
		public event Utils.NullaryFunction HotkeyChanged;

		protected virtual void OnHotkeyChanged()
		{
			if (HotkeyChanged != null)
				HotkeyChanged();
		}
		#endregion
		#region Public Properties

		public virtual Keys value
		{
			set
			{
				int  modifiers = 0;
				// For example, Ctrl+Shift+F5 gives low byte 0x74, and CONTROL|SHIFT goes into the
				// high byte through MAKEWORD. Other Keys modifier bits are dropped by the 0xff
				// mask.
				if ((((int) value) & (int) Keys.Alt) != 0)
					modifiers |= eldanix.Win32.HOTKEYF_ALT;
				if ((((int) value) & (int) Keys.Control) != 0)
					modifiers |= eldanix.Win32.HOTKEYF_CONTROL;
				if ((((int) value) & (int) Keys.Shift) != 0)
					modifiers |= eldanix.Win32.HOTKEYF_SHIFT;

				postponed_hotkey_set = Utils.MAKEWORD(((int) value) & 0xff, modifiers);

				if (hotkey != 0)
					eldanix.Win32.SendMessage(hotkey, eldanix.Win32.HKM_SETHOTKEY, postponed_hotkey_set, 0);
			}
			get
			{
				try
				{
					int hotkey_value = hotkey != 0 ? eldanix.Win32.SendMessage(hotkey, eldanix.Win32.HKM_GETHOTKEY, 0, 0) : postponed_hotkey_set;

					Keys keys = (Keys) Utils.LOBYTE(hotkey_value);
	
					if ((Utils.HIBYTE(hotkey_value) & eldanix.Win32.HOTKEYF_ALT) != 0)
						keys |= Keys.Alt;
	
					if ((Utils.HIBYTE(hotkey_value) & eldanix.Win32.HOTKEYF_CONTROL) != 0)
						keys |= Keys.Control;
	
					if ((Utils.HIBYTE(hotkey_value) & eldanix.Win32.HOTKEYF_SHIFT) != 0)
						keys |= Keys.Shift;
	
					return keys;
				}
				catch
				{
					// Any failure while reading or converting yields Keys.None instead of
					// throwing.
					return Keys.None;
				}
			}
		}
		#endregion
	}
}
