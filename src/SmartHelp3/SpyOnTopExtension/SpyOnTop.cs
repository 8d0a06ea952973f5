/*
 * Keeps a handle to the window found through Globals.SPY and lets a command toggle whether it
 * stays above other windows. A background thread probes for the window every half second. When the
 * option is on, it makes a newly found window topmost and repeats this once on the next probe. The
 * command handlers read the handle that the thread last stored. SpyOnTopPage is the options page
 * whose checkbox is paired with initial_topmostness.
 */
using System;
using System.Collections.Generic;

namespace SmartHelp3.SpyOnTopExtension {
	using System.Threading;
	using eldanix;
	using System.Windows.Forms;
	using SmartHelp3.SpecialExtensions.OptionsExtension;

	[Done]
	[NotDisableable]
	[SecondButtonGroup]
	[Guide("...SpyOnTop.html")]
	sealed class SpyOnTop : SmartHelpExtension {
		/// <summary>
		/// Paired with the MapTo("initial_topmostness") checkbox on SpyOnTopPage.
		/// </summary>
		[MapTarget] bool initial_topmostness = false;

		private const int probe_period = 500;
		private Thread thread;
		/// <summary>
		/// Written only by the polling thread and read by the command handlers. When used as a
		/// condition it is false if no window was found.
		/// </summary>
		HWND spy;
		/// <summary>
		/// Asks the next probe to set the topmost flag once more.
		/// </summary>
		bool once_more;

		private SpyOnTop() { }

		protected internal override void OnConnection(Extensibility.ext_ConnectMode connect_mode) {
			thread = new Thread(new ThreadStart(this.SpyOnTopThread));
			thread.Name = "SmartHelpExtension_SpyOnTop";
			thread.Start();
		}

		/// <summary>
		/// The polling loop never exits on its own, so it is aborted here.
		/// </summary>
		protected internal override void OnDisconnection(Extensibility.ext_DisconnectMode remove_mode) {
			if (thread.IsAlive) thread.Abort();
			thread = null;
		}

		protected internal override SmartHelp3.Options[] GetOptions() { return new SmartHelp3.Options[] { new SpyOnTopPage(this) }; }

		protected internal override SHCommand[] GetCommands() {
			return new SHCommand[] {
				new SHCommand("SHSpyOnTop", "...SpyOnTop.bmp", "SpyOnTop",
					"Place Spy++ above all windows")	
			};
		}

		protected internal override void OnExecuteCommand(SHCommand command, object param_in, ref object param_out) {
			// Toggles the window's topmost flag, based on its current extended style; nothing
			// happens when no window is known.
			if (command.name == "SHSpyOnTop" && spy) {
				if ((Win32.GetWindowLong(spy, Win32.GWL_EXSTYLE) & Win32.WS_EX_TOPMOST) == 0)
					Win32.SetWindowPos(spy, Win32.HWND_TOPMOST, 0, 0, 0, 0, Win32.SWP_NOACTIVATE | Win32.SWP_NOMOVE | Win32.SWP_NOSIZE);
				else Win32.SetWindowPos(spy, Win32.HWND_NOTOPMOST, 0, 0, 0, 0, Win32.SWP_NOACTIVATE | Win32.SWP_NOMOVE | Win32.SWP_NOSIZE);
			}
		}

		protected internal override EnvDTE.vsCommandStatus OnQueryCommandStatus(SHCommand command) {
			switch (command.name) {
				case "SHSpyOnTop":
					// Enabled only while a window is known, and latched while that window is
					// topmost; otherwise the status is 0.
					if (spy)
						return EnvDTE.vsCommandStatus.vsCommandStatusSupported
							| EnvDTE.vsCommandStatus.vsCommandStatusEnabled
							| (
							((Win32.GetWindowLong(spy, Win32.GWL_EXSTYLE) & Win32.WS_EX_TOPMOST) != 0)
							? EnvDTE.vsCommandStatus.vsCommandStatusLatched
							: 0);
					else return 0;
			}
			return base.OnQueryCommandStatus(command);
		}

		private void SpyOnTopThread() {
			while (true) {
				HWND topmost_spy = MSDN.FindTopLevelWindow(Globals.SPY);
				if (once_more) {
					if (topmost_spy) Win32.SetWindowPos(topmost_spy, Win32.HWND_TOPMOST, 0, 0, 0, 0, Win32.SWP_NOACTIVATE | Win32.SWP_NOMOVE | Win32.SWP_NOSIZE);
					once_more = false;
				}
				// Acts only on the change from no window to a found window, so a window the user
				// later makes non-topmost is left alone. once_more then repeats the call on the
				// next probe.
				if (initial_topmostness && !spy && !!topmost_spy) {
					Win32.SetWindowPos(topmost_spy, Win32.HWND_TOPMOST, 0, 0, 0, 0, Win32.SWP_NOACTIVATE | Win32.SWP_NOMOVE | Win32.SWP_NOSIZE);
					once_more = true;
				}
				spy = topmost_spy;
				Thread.Sleep(probe_period);
			}
		}

	}

	[OptionsIcon("...SpyOnTopPage.bmp")]
	class SpyOnTopPage : SmartHelp3.Options {
		[MapTo("initial_topmostness")] CheckBox initial_topmostness;

		private System.ComponentModel.Container components = null;

		public SpyOnTopPage(SmartHelpExtension parent) : base(parent) {
			InitializeComponent();
		}
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}
		private void InitializeComponent() {
			this.initial_topmostness = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// initial_topmostness
			// 
			this.initial_topmostness.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.initial_topmostness.Location = new System.Drawing.Point(8, 4);
			this.initial_topmostness.Name = "initial_topmostness";
			this.initial_topmostness.Size = new System.Drawing.Size(264, 24);
			this.initial_topmostness.TabIndex = 0;
			this.initial_topmostness.Text = "Initially make Spy++'s window &topmost";
			this.initial_topmostness.CheckedChanged += new System.EventHandler(this.Modified);
			// 
			// SpyOnTopPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																																this.initial_topmostness});
			this.Name = "SpyOnTopPage";
			this.Size = new System.Drawing.Size(280, 32);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// The page's title text.
		/// </summary>
		public override string ToString() { return "Spy++ on top"; }

	}
}
