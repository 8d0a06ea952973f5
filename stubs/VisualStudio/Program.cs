// Stand-in for Visual Studio's start (devenv.exe): not Visual Studio, a plain replacement so the
// add-in runs. It creates the stand-in DTE and the main window, connects SmartHelp3.Connect
// (OnConnection with ext_cm_Startup, OnStartupComplete), opens the files named on the command
// line, and disconnects the add-in (OnBeginShutdown, OnDisconnection) when the window closes.
//   mono VisualStudio.exe [file ...]
using System;
using System.Windows.Forms;

namespace VisualStudio
{
	public static class Program
	{
		[STAThread]
		public static int Main(string[] args)
		{
			Application.EnableVisualStyles();
			Dte dte = new Dte();
			Host host = new Host(dte, new SmartHelp3.Connect(), "SmartHelp3");
			MainForm form = new MainForm(dte, host);
			// Its handle now (CreateControl makes none while the window is hidden): what the add-in's
			// threads change before Application.Run is then posted to the window's thread.
			IntPtr handle = form.Handle;
			try
			{
				host.ConnectAddIn();
			}
			catch (Exception e)
			{
				// Visual Studio reports an add-in that fails to load and goes on without it.
				Console.Error.WriteLine("VisualStudio: the add-in " + host.AddIn.ProgID + " failed to load: " + e);
				dte.StatusBar.Text = "The add-in " + host.AddIn.ProgID + " failed to load: " + e.Message;
			}
			foreach (string file in args)
				try
				{
					dte.Documents.Open(file).Activate();
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("VisualStudio: cannot open " + file + ": " + e.Message);
					dte.StatusBar.Text = "Cannot open " + file + ": " + e.Message;
				}
			Application.Run(form);
			return 0;
		}
	}
}
