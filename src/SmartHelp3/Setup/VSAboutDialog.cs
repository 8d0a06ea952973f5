using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Configuration.Install;
using Microsoft.Win32;

namespace SmartHelp3.Setup
{
	[RunInstaller(true)]
	[ComVisible(false)]
	public sealed class VSAboutDialog : Installer
	{
		// WARNING this class is invoked by InstallUtil.exe, which runs under the CLR
		// instance that is colocated for each dll involved in the install. So, the
		// SmartHelpSetup.dll, SmartHelp3.dll, Microsoft.Office.Core.dll, and
		// Extensibility.dll
		public VSAboutDialog()
		{
		}

		public override void Install(IDictionary saved_state)
		{
			base.Install(saved_state);
			// nothing here
		}

		/// <summary>
		/// The About-dialog entry is registered at Commit rather than Install, so it is not added
		/// while the install can still roll back. Both the per-user and per-machine add-in keys are
		/// tried. Failures are swallowed so Commit cannot fail.
		/// </summary>
		public override void Commit(IDictionary saved_state)
		{
			base.Commit(saved_state);
			try
			{
				SmartHelp3.SpecialExtensions.VSAboutDialog.Setup(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\VisualStudio\7.0\AddIns\SmartHelp3", true));
				SmartHelp3.SpecialExtensions.VSAboutDialog.Setup(Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\VisualStudio\7.0\AddIns\SmartHelp3", true));
			}
			catch {}
		}
	}
}
