using System.Collections;
using System.Threading;
using eldanix;

using SmartHelp3.APIPatcher;

namespace SmartHelp3.ExtraOutputLineExtension
{
	/// <summary>
	/// The Output window shows its pane combo in a row of its own above the panes. The worker
	/// moves the panes up over that row and the combo to the row's right end, over the panes,
	/// which gives the output one more line; the frames Visual Studio draws around the panes
	/// are moved up with them.
	/// </summary>
	sealed partial class ExtraOutputLine
	{
		/// <summary>
		/// Top of the combo in the Output window's client area, measured with combo_height.
		/// </summary>
		int combo_top = 0;

		void ExtraOutputLine_thread()
		{
			while (true)
			{
				try
				{
					// A device context counts as the Output window's only for HDC_timeout after its
					// BeginPaint.
					lock (this)
						foreach (object hdc in new ArrayList(hdcs.Keys))
							if ((ulong) hdcs[hdc] + HDC_timeout < Utils.Ticks)
								hdcs.Remove(hdc);

					HWND output = MSDN.FindChildWindow(new HWND(Globals.app.MainWindow.HWnd), Globals.VC_OUTPUT_WINDOW, Globals.VC_TOP_LEVEL_CONTAINER);
					HWND combo = MSDN.FindChildWindow(output, Globals.COMBO);
					if (combo)
						LayOut(output, combo);
				}
				catch
				{
					// The Output window may close while it is probed; the next probe starts anew.
				}
				Thread.Sleep(probe_period);
			}
		}

		unsafe void LayOut(HWND output, HWND combo)
		{
			RECT output_rect, combo_rect;
			Win32.GetClientRect(output, out output_rect);
			Win32.GetWindowRect(combo, out combo_rect);
			Win32.MapWindowPoints(0, output, ref combo_rect, 2);
			// Visual Studio lays the children out anew, e.g. when the window is resized; the combo
			// still has the place it was given when it is where resized_children says.
			object given;
			bool combo_already_resized = myHashtable.Get(resized_children, (int) combo, out given) && (System.Drawing.Rectangle) given == (System.Drawing.Rectangle) combo_rect;

			EnumParams param = new EnumParams(output, combo, output_rect, combo_rect, combo_already_resized, Win32.BeginDeferWindowPos(4));
			Win32.EnumChildWindows(output, new Win32.WNDENUMPROC(LayOutChild), (int) &param);
			if (param.combo_height != 0)
			{
				combo_top = combo_rect.top;
				combo_height = param.combo_height;
			}
			if (param.hdwp != 0)
				Win32.EndDeferWindowPos(param.hdwp);
		}

		unsafe bool LayOutChild(int hwnd, int param)
		{
			EnumParams* p = (EnumParams*) param;
			if (Win32.GetParent(hwnd) != p->output || p->hdwp == 0)
				return true;
			if (hwnd == p->combo)
			{
				if (!p->combo_already_resized)
				{
					// To the right end of the row, clear of the panes' vertical scroll bar, and on
					// top of them.
					int x = p->output_rect.right - Win32.GetSystemMetrics(Win32.SM_CXVSCROLL) - p->combo_rect.width;
					p->hdwp = Win32.DeferWindowPos(p->hdwp, hwnd, Win32.HWND_TOP, x, p->combo_rect.top, p->combo_rect.width, p->combo_rect.height, Win32.SWP_NOACTIVATE);
					resized_children[hwnd] = (System.Drawing.Rectangle) new RECT(x, p->combo_rect.top, x + p->combo_rect.width, p->combo_rect.bottom);
				}
				return true;
			}
			RECT rect;
			Win32.GetWindowRect(hwnd, out rect);
			Win32.MapWindowPoints(0, p->output, ref rect, 2);
			// Only a pane still below the combo row is moved up over it and grows by its height.
			if (rect.top < p->combo_rect.bottom)
				return true;
			p->combo_height = rect.top - p->combo_rect.top;
			p->hdwp = Win32.DeferWindowPos(p->hdwp, hwnd, 0, rect.left, p->combo_rect.top, rect.width, rect.height + p->combo_height, Win32.SWP_NOZORDER | Win32.SWP_NOACTIVATE);
			return true;
		}

		int patchedFrameRect(Ring ring)
		{
			object painted;
			bool output_painting;
			lock (this)
				output_painting = myHashtable.Get(hdcs, ring[0], out painted) && (ulong) painted + HDC_timeout >= Utils.Ticks;
			if (!output_painting || combo_height == 0)
				return ring.CallNext();
			unsafe
			{
				// FrameRect(hdc, rect, brush): a frame below the combo's top is a pane's, drawn
				// where Visual Studio placed the pane; it goes up with the pane, and the caller's
				// rectangle is given back unchanged.
				RECT* rect = (RECT*) ring[1];
				if (rect->top <= combo_top)
					return ring.CallNext();
				int height = combo_height;
				rect->top -= height;
				try
				{
					return ring.CallNext();
				}
				finally
				{
					rect->top += height;
				}
			}
		}
	}
}
