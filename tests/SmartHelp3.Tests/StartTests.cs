/*
 * Each test starts the add-in through the test host with a fresh Connect, acts on it, and
 * disconnects it in a finally block so later tests start clean. The tests check that startup
 * registers the commands and toolbar, that an on/off command's state survives a restart, and that
 * a solution's data file follows a renamed solution. The last test connects in command-line mode,
 * where nothing should be registered.
 */
using System;
using System.Linq;
using EnvDTE;
using Extensibility;
using SmartHelp3;
using VisualStudio;
using Xunit;

namespace SmartHelp3.Tests
{
	public class StartTests
	{
		[Fact]
		public void Start_RegistersTheCommandsBuildsTheBarAndDispatches()
		{
			Host host = Host.Start(new Connect());
			try
			{
				string[] names = host.AddInCommands.Select(c => c.Name).ToArray();
				Assert.Contains("SmartHelp3.SHOptions", names);
				Assert.Contains("SmartHelp3.SHAutoSave", names);
				// Every registered command must share this prefix, not just the two checked above.
				Assert.All(names, n => Assert.StartsWith("SmartHelp3.SH", n));
				// AutoBraces makes its status bar animations with AxHost.GetIPictureDispFromPicture,
				// which Mono does not implement: the one extension that can't be created here.
				Assert.Equal(new[] { "AutoBraces" }, Globals.failed_extensions.Cast<Type>().Select(t => t.Name));

				VisualStudio.CommandBar bar = host.Bar(SmartHelp.toolbar_name);
				Assert.NotNull(bar);
				Assert.Contains(bar.Controls.List, b => b.Command.Name == "SmartHelp3.SHOptions");
				// At least one toolbar button must start a group.
				Assert.Contains(bar.Controls.List, b => b.BeginGroup);

				Assert.True(host.IsEnabled("SmartHelp3.SHGarbageCollect"));
				host.Run("SmartHelp3.SHGarbageCollect");
			}
			finally
			{
				host.DisconnectAddIn();
			}
			// Disconnecting must remove the toolbar, not leave it behind.
			Assert.Null(host.Bar(SmartHelp.toolbar_name));
		}

		[Fact]
		public void OnOffCommand_TurnsTheExtensionOffAndTheRegistryKeepsIt()
		{
			Host host = Host.Start(new Connect());
			try
			{
				Assert.True(host.IsLatched("SmartHelp3.SHAutoSave"));
				host.Run("SmartHelp3.SHAutoSave");
				Assert.False(host.IsLatched("SmartHelp3.SHAutoSave"));
			}
			finally
			{
				host.DisconnectAddIn();
			}

			// A second start with a new Connect has only persisted state to tell it that AutoSave
			// was turned off.
			host = Host.Start(new Connect());
			try
			{
				Assert.False(host.IsLatched("SmartHelp3.SHAutoSave"));
				// Globals is static, so these lists reflect the extensions as the second start
				// loaded them.
				Assert.Contains(Globals.inactive_extensions.Cast<SmartHelpExtension>(), e => e.Name == "AutoSave");
				host.Run("SmartHelp3.SHAutoSave");
				Assert.True(host.IsLatched("SmartHelp3.SHAutoSave"));
				Assert.Contains(Globals.extensions.Cast<SmartHelpExtension>(), e => e.Name == "AutoSave");
			}
			finally
			{
				host.DisconnectAddIn();
			}
		}

		[Fact]
		public void SolutionRenamed_TheSolutionsDataFileFollowsIt()
		{
			string dir = Shared.NewFolder();
			string sln = Shared.Write(dir, "a.sln", "");
			// The data file shares the solution's base name, so renaming a.sln to b.sln should
			// carry a.SmartHelp to b.SmartHelp.
			Shared.Write(dir, "a.SmartHelp", "data");
			Host host = Host.Start(new Connect());
			try
			{
				host.Dte.Solution.Open(sln);
				host.Dte.Solution.SaveAs(System.IO.Path.Combine(dir, "b.sln"));
				Assert.Equal("data", System.IO.File.ReadAllText(System.IO.Path.Combine(dir, "b.SmartHelp")));
			}
			finally
			{
				host.DisconnectAddIn();
			}
		}

		[Fact]
		public void CommandLineBuild_LeavesEveryCommandInert()
		{
			Connect connect = new Connect();
			Host host = new Host(connect);
			Array custom = new object[0];
			// Connecting by hand instead of through Host.Start allows the command-line mode.
			connect.OnConnection(host.DTE, ext_ConnectMode.ext_cm_CommandLine, Proxy.Wrap(host.AddIn), ref custom);
			try
			{
				Assert.Empty(host.AddInCommands);
				Assert.Null(host.Bar(SmartHelp.toolbar_name));
				object none = null;
				// Starting at true proves that Exec itself set it to false.
				bool handled = true;
				connect.Exec("SmartHelp3.SHGarbageCollect", vsCommandExecOption.vsCommandExecOptionDoDefault, ref none, ref none, ref handled);
				Assert.False(handled);
			}
			finally
			{
				// The add-in was connected by hand, so it is disconnected by hand too.
				connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
			}
		}
	}
}
