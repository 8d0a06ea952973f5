/*
 * Installer steps that register an assembly with the .NET tools during setup and undo that on
 * rollback and uninstall. Commit first calls Cleanup, then reads the "MainDll" path. When
 * "Precompiled" equals "Checked" (case aside), it shows a small dialog on its own thread, runs
 * gacutil /i and then ngen on the file, waiting for each process, and aborts the dialog thread at
 * the end. Cleanup runs ngen /delete and then gacutil /u by assembly name. Failures after the base
 * calls are caught, so these tools cannot stop the installation.
 */
using System;
using System.Runtime.InteropServices; // Marshal...
using System.Text; // StringBuilder
using System.ComponentModel; // Component, ISite, Container
using System.Drawing; // Rectangle, Point, Color
using System.Drawing.Imaging; // ColorMap
using System.Windows.Forms; // Form, ...
using System.Data; // DataTable
using System.Threading; // ThreadStart
using System.IO; // StreamWriter
using System.Collections; // IDictionary
using eldanix; // WaitingCursor
using System.Diagnostics; // ProcessStartInfo
using Microsoft.Win32; // Registry
using System.Configuration.Install; // Installer, InstallerAttribute

namespace SmartHelp3.Setup
{
	[ComVisible(false), RunInstaller(true)]
	public sealed class Precompile : Installer
	{
		/// <summary>
		/// Fills the buffer with the runtime's install directory, where ngen.exe is looked for; the
		/// return value and len are not read.
		/// </summary>
		[DllImport("mscoree.dll")]
		private static extern int GetCORSystemDirectory(
			[MarshalAs(UnmanagedType.LPWStr)]StringBuilder buffer,
			int max_len, ref int len);

		public Precompile()
		{
		}

		public override void Commit(IDictionary saved_state)
		{
			base.Commit(saved_state);

			// Removes any native image and GAC entry from an earlier install before adding new
			// ones; Cleanup catches its own errors, so Commit goes on regardless.
			Cleanup(); // delete any previous links

			try
			{
				string main_dll = Context.Parameters["MainDll"];
				if(main_dll == null || main_dll.Length == 0)
					throw new InstallException("No arguments specified.");
				// Quotes are stripped because the path is wrapped in quotes again when each
				// command line is built, e.g. "C:\App\Help.dll" with quotes becomes
				// C:\App\Help.dll.
				main_dll = main_dll.Replace("\"", "");

				string precompiled = Context.Parameters["Precompiled"];
				// A null or any other value gives a nonzero comparison, so Commit ends after the
				// cleanup step and nothing is installed.
				if(CaseInsensitiveComparer.Default.Compare(precompiled, "Checked") != 0)
					return;

				Thread thread = new Thread(new ThreadStart(Precompile_thread));
				thread.Priority = ThreadPriority.AboveNormal;
				thread.Start();
				// The short pause lets the dialog thread create its window before the tool
				// processes start.
				Thread.Sleep(100);

				try
				{
					using(WaitingCursor wait = new WaitingCursor())
					{
						try
						{
							// The SDK root comes from sdkInstallRoot; if the key is absent the
							// exception is caught and only the GAC step is skipped, while the ngen
							// step still runs.
							using(RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\.NETFramework"))
							{
								ProcessStartInfo psi = new ProcessStartInfo(
									'"' + Path.Combine((string) rk.GetValue("sdkInstallRoot", ""), @"bin\gacutil.exe") + '"',
									"/i " + '"' + main_dll + '"');
								psi.WindowStyle = ProcessWindowStyle.Hidden;
								// Polls every 100 ms until the tool exits; its exit code is not
								// checked.
								using(Process process = Process.Start(psi))
									while(!process.HasExited)
										Thread.Sleep(100);
							}
						}
						catch {}

						try
						{
							
							StringBuilder sb = new StringBuilder(1024);
							int len = 0;
							GetCORSystemDirectory(sb, sb.Capacity, ref len);

							ProcessStartInfo psi = new ProcessStartInfo(
								'"' + Path.Combine(sb.ToString(), "ngen.exe") + '"',
								'"' + main_dll + '"');
							psi.WindowStyle = ProcessWindowStyle.Hidden;
							using(Process process = Process.Start(psi))
								while(!process.HasExited)
									Thread.Sleep(100);
						}
						catch {}
					}
				}
				finally
				{
					// Abort ends the endless loop in Precompile_thread, and its using block then
					// disposes the dialog; Join waits at most 200 ms.
					thread.Abort();
					thread.Join(200);
				}
			}
			catch {}
		}

		public override void Rollback(IDictionary saved_state)
		{
			base.Rollback(saved_state);
			Cleanup();
		}

		public override void Uninstall(IDictionary saved_state)
		{
			base.Uninstall(saved_state);
			Cleanup();
		}

		private void Cleanup()
		{
			try
			{
				string main_dll = Context.Parameters["MainDll"];
				if(main_dll == null || main_dll.Length == 0)
					throw new InstallException("No arguments specified.");
				main_dll = main_dll.Replace("\"", "");

				using(WaitingCursor wait = new WaitingCursor())
				{
					try
					{
						StringBuilder sb = new StringBuilder(1024);
						int len = 0;
						GetCORSystemDirectory(sb, sb.Capacity, ref len);

						// Both removal tools take an assembly name rather than a path, so
						// C:\App\Help.dll is passed as Help; the order is the reverse of Commit's.
						ProcessStartInfo psi = new ProcessStartInfo(
							'"' + Path.Combine(sb.ToString(), "ngen.exe") + '"',
							"/delete " + Path.GetFileNameWithoutExtension(main_dll));
						psi.WindowStyle = ProcessWindowStyle.Hidden;
						using(Process process = Process.Start(psi))
							while(!process.HasExited)
								Thread.Sleep(100);
					}
					catch {}

					try
					{
						using(RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\.NETFramework"))
						{
							ProcessStartInfo psi = new ProcessStartInfo(
								'"' + Path.Combine((string) rk.GetValue("sdkInstallRoot", ""), @"bin\gacutil.exe") + '"',
								"/u " + Path.GetFileNameWithoutExtension(main_dll));
							psi.WindowStyle = ProcessWindowStyle.Hidden;
							using(Process process = Process.Start(psi))
								while(!process.HasExited)
									Thread.Sleep(100);
						}
					}
					catch {}
				}
			}
			catch {}
		}

		/// <summary>
		/// Shows the "Precompile assembly" window while the tools run; Commit aborts the thread
		/// when they are done, which closes it.
		/// </summary>
		static void Precompile_thread()
		{
			// The dialog has no Application.Run loop, so DoEvents pumps its messages every 300 ms
			// until the thread is aborted.
			using(PrecompileDialog dlg = new PrecompileDialog())
			{
				dlg.Show();
				while(true)
				{
					Application.DoEvents();
					Thread.Sleep(300);
				}
			}
		}

	} // installer





	/// <summary>
	/// Borderless, topmost, centred window with no taskbar button that holds a single picture
	/// inside a bordered panel.
	/// </summary>
	internal sealed class PrecompileDialog : Form
	{
		private Panel panel;
		private PictureBox picture;

		private System.ComponentModel.Container components = null;

		public PrecompileDialog()
		{
			// After the controls exist, the colour built from RGB(0,255,0) is made transparent in
			// the resource image.
			InitializeComponent();
			((Bitmap) picture.Image).MakeTransparent(Utils.ColorFromRGB(Utils.RGB(0,255,0)));	
		}

		protected override void Dispose(bool disposing)
		{
			if( disposing )
				if(components != null)
					components.Dispose();

			base.Dispose(disposing);
		}


		/// <summary>
		/// The 244×48 panel fills the client area, and the 234×38 picture sits 4 pixels in from its
		/// corner.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(PrecompileDialog));
			this.panel = new System.Windows.Forms.Panel();
			this.picture = new System.Windows.Forms.PictureBox();
			this.panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel
			// 
			this.panel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel.Controls.AddRange(new System.Windows.Forms.Control[] {
																				this.picture});
			this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(244, 48);
			this.panel.TabIndex = 0;
			// 
			// picture
			// 
			this.picture.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.picture.Image = ((System.Drawing.Bitmap)(resources.GetObject("picture.Image")));
			this.picture.Location = new System.Drawing.Point(4, 4);
			this.picture.Name = "picture";
			this.picture.Size = new System.Drawing.Size(234, 38);
			this.picture.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.picture.TabIndex = 0;
			this.picture.TabStop = false;
			// 
			// PrecompileDialog
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(244, 48);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.panel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PrecompileDialog";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Precompile assembly";
			this.TopMost = true;
			this.panel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	} // form








} // namespace SmartHelp3.Setup
