using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using eldanix;
using SmartHelp3;
using VisualStudio;
using Xunit;
using static SmartHelp3.Tests.Shared;

namespace SmartHelp3.Tests
{
	public class BackgroundTests
	{
		const string autosave = "SmartHelp3.AutoSaveExtension.AutoSave";
		const string startup = "SmartHelp3.StartupExtension.Startup";

		[Fact]
		public void AutoSave_SavesChangedFilesEachPeriodButNotReadOnlyOnes()
		{
			string dir = NewFolder();
			string a = Write(dir, "a.cpp", "int a;"), b = Write(dir, "b.cpp", "int b;");
			Write(dir, "p.vcproj", "<VisualStudioProject/>");
			string sln = Write(dir, "s.sln", "Project(\"{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}\") = \"p\", \"p.vcproj\", \"{1F7C1C5A-55A8-4A4B-9A3B-6D4B0E0F2B11}\"\nEndProject\n");
			// The period is a setting in the registry, as the Options page leaves it.
			object settings = NewExtension(autosave);
			Set(settings, "autosave_period", 100);
			RegistryStore.Store(settings);

			Host host = Host.Start(new Connect());
			try
			{
				VisualStudio.Document da = host.Open(a), db = host.Open(b);
				da.Text = "int a = 1;";
				db.Text = "int b = 1;";
				db.ReadOnly = true;
				host.Dte.Solution.Open(sln);
				VisualStudio.Project project = host.Dte.Solution.Projects.List[0];
				project.Saved = false;

				WaitFor(() => host.Dte.StatusBar.Text == "1 file auto-saved...");
				Assert.Equal("int a = 1;", File.ReadAllText(a));
				Assert.True(da.Saved);
				Assert.Equal("int b;", File.ReadAllText(b));
				Assert.False(db.Saved);
				Assert.True(project.Saved);

				// Turned off, it saves no more; turned on with the solution open, it saves again.
				host.Run("SmartHelp3.SHAutoSave");
				da.Text = "int a = 2;";
				System.Threading.Thread.Sleep(400);
				string kept = File.ReadAllText(a);
				host.Run("SmartHelp3.SHAutoSave");
				Assert.Equal("int a = 1;", kept);
				WaitFor(() => da.Saved);
				Assert.Equal("int a = 2;", File.ReadAllText(a));
			}
			finally
			{
				host.DisconnectAddIn();
				RegistryStore.Store(NewExtension(autosave));
			}
		}

		[Fact]
		public void Startup_RunsTheEnabledCommandsListedForStartupAndSolutionOpened()
		{
			string dir = NewFolder();
			string a = Write(dir, "a.txt", "a"), b = Write(dir, "b.txt", "b"), sln = Write(dir, "s.sln", "");
			object settings = NewExtension(startup);
			Type type = settings.GetType().Assembly.GetType("SmartHelp3.StartupExtension.StartupPage+StartupCommand", true);
			Array commands = Array.CreateInstance(type, 3);
			commands.SetValue(NewCommand(type, "File.OpenFile", "\"" + a + "\"", "VSNET_STARTUP", true), 0);
			// Listed before the one that is seen to run, in the same pass.
			commands.SetValue(NewCommand(type, "File.OpenFile", b, "SOLUTION_OPENED", false), 1);
			commands.SetValue(NewCommand(type, "SmartHelp3.SHToggleReadOnly", "", "SOLUTION_OPENED", true), 2);
			Set(settings, "commands", commands);
			RegistryStore.Store(settings);

			Host host = Host.Start(new Connect());
			try
			{
				WaitFor(() => host.Dte.Documents.Active != null);
				VisualStudio.Document doc = host.Dte.Documents.Active;
				Assert.Equal(a, doc.FullName);
				Assert.False(doc.ReadOnly);

				host.Dte.Solution.Open(sln);
				WaitFor(() => doc.ReadOnly);
				Assert.Equal(1, host.Dte.Documents.Count);
			}
			finally
			{
				host.DisconnectAddIn();
				RegistryStore.Store(NewExtension(startup));
			}
		}

		[Fact]
		public void AutoBracesPage_KeepsTheLastHandledBraceKindChecked()
		{
			Type type = typeof(Connect).Assembly.GetType("SmartHelp3.AutoBracesExtension.AutoBracesPage", true);
			using (Control page = (Control)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { null }, null))
			{
				CheckBox round = (CheckBox)page.Controls["handle_round"], square = (CheckBox)page.Controls["handle_square"], curly = (CheckBox)page.Controls["handle_curly"];
				round.Checked = square.Checked = curly.Checked = true;
				square.Checked = curly.Checked = false;
				Assert.False(round.Enabled);
				curly.Checked = true;
				Assert.True(round.Enabled);
			}
		}

		static object NewCommand(Type type, string command, string parameters, string activation, bool enabled)
		{
			object c = Activator.CreateInstance(type);
			Set(c, "command", command);
			Set(c, "parameters", parameters);
			Set(c, "activation", Enum.Parse(type.GetField("activation").FieldType, activation));
			Set(c, "enabled", enabled);
			return c;
		}

		static object NewExtension(string name)
		{
			return Activator.CreateInstance(typeof(Connect).Assembly.GetType(name, true), true);
		}
	}
}
