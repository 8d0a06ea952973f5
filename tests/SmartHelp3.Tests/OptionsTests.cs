/*
 * Tests the options pages of the add-in's extensions against a host started with a new Connect,
 * reaching private fields and methods through the shared reflection helpers. Each test starts its
 * own host and disconnects it in finally. Settings and statistics must survive a disconnect, so
 * two tests start a second host and check what the first one stored. Pages that fill themselves
 * when shown are first sent MSG_OPTIONS_PAGE_SELECTED or MSG_OPTIONS_PAGE_BEFORE_SELECTED. The
 * last two tests cover the About page's version lookup and the about-box registry values.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using SmartHelp3;
using SmartHelp3.SpecialExtensions.TroubleshooterExtension;
using VisualStudio;
using Xunit;
using static SmartHelp3.Tests.Shared;

namespace SmartHelp3.Tests
{
	public class OptionsTests
	{
		/// <summary>
		/// Static is included because GetVersions is invoked with no target.
		/// </summary>
		const BindingFlags any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		/// <summary>
		/// First throws if no loaded extension has that name.
		/// </summary>
		static SmartHelpExtension Ext(string name) { return Globals.all_extensions.Cast<SmartHelpExtension>().First(e => e.Name == name); }
		/// <summary>
		/// GetOptions returns an Options array; only its first page is used.
		/// </summary>
		static Options Page(SmartHelpExtension ext) { return ((Options[])Call(ext, "GetOptions"))[0]; }
		/// <summary>
		/// Matches by prefix, since statistics nodes carry a count or time after the name.
		/// </summary>
		static TreeNode Node(IEnumerable nodes, string prefix) { return nodes.Cast<TreeNode>().First(n => n.Text.StartsWith(prefix)); }

		static void MapFields(Options page, string direction)
		{
			// DIRECTION is a non-public nested enum, so its value is parsed from the name "IN" or
			// "OUT".
			Type dir = typeof(Options).GetNestedType("DIRECTION", BindingFlags.NonPublic);
			typeof(Options).GetMethod("MapFields", any).Invoke(page, new object[] { Enum.Parse(dir, direction) });
		}

		/// <summary>(name, entry) of each row of a ListBox2 page (Troubleshooter, What's new).</summary>
		static Tuple<string, string>[] Rows(Options page, string field)
		{
			// Reads each row object's private name and entry fields.
			return ((ListBox2)Get(page, field)).list.Items.Cast<object>().Select(i => Tuple.Create((string)Get(i, "name"), (string)Get(i, "entry"))).ToArray();
		}

		[Fact]
		public void Options_RestoresSettingsOfActiveAndDisabledExtensions_AndStoresThemOnDisconnecting()
		{
			Host host = Host.Start(new Connect());
			// Kept so that the second session can put the period back as it was found.
			object period = Get(Ext("AutoSave"), "autosave_period");
			try
			{
				Set(Ext("SpyOnTop"), "initial_topmostness", true);
				Set(Ext("AutoSave"), "autosave_period", 7);
				host.Run("SmartHelp3.SHAutoSave");          // off: disconnects it now
			}
			finally
			{
				// Disconnecting stores the settings, AutoSave's among them, although it is turned
				// off.
				host.DisconnectAddIn();
			}

			host = Host.Start(new Connect());
			try
			{
				Assert.True((bool)Get(Ext("SpyOnTop"), "initial_topmostness"));
				// AutoSave comes back disabled, yet its period was still restored.
				Assert.Contains(Ext("AutoSave"), Globals.inactive_extensions.ToArray());
				Assert.Equal(7, Get(Ext("AutoSave"), "autosave_period"));
				// Puts both values back so that the second disconnect stores them as they were
				// before the test.
				Set(Ext("SpyOnTop"), "initial_topmostness", false);
				Set(Ext("AutoSave"), "autosave_period", period);
				host.Run("SmartHelp3.SHAutoSave");          // on again; stored as it was on shutdown
			}
			finally
			{
				host.DisconnectAddIn();
			}
		}

		[Fact]
		public void Page_MapsFieldsInAndOut_AndOnlyAnEditOfAShownPageMarksItModified()
		{
			Host host = Host.Start(new Connect());
			try
			{
				SmartHelpExtension cast = Ext("Cast");
				Set(cast, "always_available", true);
				using(Options page = Page(cast))
				{
					CheckBox box = (CheckBox)Get(page, "always_available");
					// IN copies extension fields into the controls; the check box change it makes
					// does not set modified.
					MapFields(page, "IN");
					Assert.True(box.Checked);
					Assert.False((bool)Get(page, "modified"));

					// The page is given a tree node, as when it is shown; from then on an edit
					// sets modified and recolours the node's background.
					TreeView tree = new TreeView();
					TreeNode node = tree.Nodes.Add(page.PageName);
					Set(page, "node", node);
					box.Checked = false;
					Assert.True((bool)Get(page, "modified"));
					Assert.NotEqual(tree.BackColor, node.BackColor);

					// OUT copies the control back into the extension's field.
					MapFields(page, "OUT");
					Assert.False((bool)Get(cast, "always_available"));
				}

				// A MapTo that adds 1 shows the value one up and stores it back unchanged.
				SmartHelpExtension autosave = Ext("AutoSave");
				// Worked example: with a period of 5, Read gives 6, and writing 6 stores 5 again.
				Options.MapToAttribute add_1 = new Options.MapToAttribute("autosave_period", Options.OP.ADD_1);
				object period = Get(autosave, "autosave_period");
				Assert.Equal((int)period + 1, Call(add_1, "Read", autosave));
				Call(add_1, "Write", autosave, Call(add_1, "Read", autosave));
				Assert.Equal(period, Get(autosave, "autosave_period"));
			}
			finally
			{
				host.DisconnectAddIn();
			}
		}

		static TreeNode[] Statistics()
		{
			SmartHelpExtension statistics = Ext("Statistics");
			using(Options page = Page(statistics))
			{
				// The selected notice makes the page fill its stats tree; the nodes are copied out
				// before the page is disposed.
				statistics.PostUserNotify(Options.MSG_OPTIONS_PAGE_SELECTED, null, page);
				return ((TreeView)Get(page, "stats")).Nodes.Cast<TreeNode>().ToArray();
			}
		}

		static int Executions(string command)
		{
			// Follows Command executions, then SmallCommands, then the node whose text starts with
			// "name: ".
			string text = Node(Node(Node(Statistics(), "Command executions").Nodes, "SmallCommands").Nodes, command + ": ").Text;
			string count = text.Substring(command.Length + 2);
			// Worked example: "SHGarbageCollect: 3 times" leaves "3 times", which gives 3; the
			// words never, once and twice give 0, 1 and 2.
			return count == "never" ? 0 : count == "once" ? 1 : count == "twice" ? 2 : int.Parse(count.Replace(" times", ""));
		}

		[Fact]
		public void Statistics_CountCommandRunsAcrossSessions_AndTimeQueriesAndStartups()
		{
			// Read in the first session and reused in the second, so the persisted count can be
			// checked.
			int before;
			Host host = Host.Start(new Connect());
			try
			{
				// Counts carry over from earlier runs, so only the increase is asserted.
				before = Executions("SHGarbageCollect");
				host.Run("SmartHelp3.SHGarbageCollect");
				host.Run("SmartHelp3.SHGarbageCollect");
				Assert.Equal(before + 2, Executions("SHGarbageCollect"));

				TreeNode[] stats = Statistics();
				// Times are matched by pattern, since their values vary from run to run.
				Assert.Matches(@"^SHGarbageCollect: \d+ms$", Node(Node(Node(stats, "Query-command times").Nodes, "SmallCommands: ").Nodes, "SHGarbageCollect").Text);
				Assert.Matches(@"^SmallCommands: \d+ms$", Node(Node(stats, "Startup times").Nodes, "SmallCommands").Text);
			}
			finally
			{
				host.DisconnectAddIn();
			}

			host = Host.Start(new Connect());
			try
			{
				// The count after a restart is unchanged: the two runs were stored, and nothing
				// counted them again.
				Assert.Equal(before + 2, Executions("SHGarbageCollect"));
			}
			finally
			{
				host.DisconnectAddIn();
			}
		}

		[Fact]
		public void Troubleshooter_ListsTheProblemsExtensionsAnswer()
		{
			Host host = Host.Start(new Connect());
			// The value is deleted and the key closed in finally, whatever the result.
			RegistryKey vs = Registry.CurrentUser.CreateSubKey(host.Dte.RegistryRoot);
			try
			{
				SmartHelpExtension troubleshooter = Ext("Troubleshooter");
				using(Options page = Page(troubleshooter))
				{
					// With no KeyboardScheme value, KeyBinder reports a problem; the entry text
					// starts with two spaces.
					vs.DeleteValue("KeyboardScheme", false);
					troubleshooter.PostUserNotify(Options.MSG_OPTIONS_PAGE_BEFORE_SELECTED, null, page);
					Tuple<string, string> problem = Rows(page, "problems").Single(r => r.Item1 == "KeyBinder");
					Assert.StartsWith("  You won't be able to bind SmartHelp's commands", problem.Item2);

					vs.SetValue("KeyboardScheme", "Custom");
					// The notice is sent again so that the page rebuilds its list with the new
					// value.
					troubleshooter.PostUserNotify(Options.MSG_OPTIONS_PAGE_BEFORE_SELECTED, null, page);
					Assert.DoesNotContain(Rows(page, "problems"), r => r.Item1 == "KeyBinder");
				}
			}
			finally
			{
				vs.DeleteValue("KeyboardScheme", false);
				vs.Close();
				host.DisconnectAddIn();
			}
		}

		[Fact]
		public void WhatsNew_ListsTheVersionEntriesNewestFirst()
		{
			Host host = Host.Start(new Connect());
			try
			{
				using(Options page = Page(Ext("WhatsNew")))
				{
					Tuple<string, string>[] rows = Rows(page, "list");
					Assert.Equal(new[] { "3.04 (2002-07-21)", "3.03 (2002-06-21)", "3.02 (2002-05-05)", "3.01 (2002-04-21)", "3.00 (2002-04-08)" },
						rows.Select(r => r.Item1).Distinct());
					string[] v301 = rows.Where(r => r.Item1.StartsWith("3.01")).Select(r => r.Item2).ToArray();
					// Entries keep their order within a version.
					Assert.Equal("Second public beta.", v301[0]);
					Assert.Contains("Added AutoOpenHeader feature: an ability not to automatically open stdafx.cpp at the time stdafx.h is opened.", v301);
				}
			}
			finally
			{
				host.DisconnectAddIn();
			}
		}

		static Control Row(Options page, string command)
		{
			// Searches every key-binding group's rows for the one whose command has that name, and
			// returns null if none does.
			foreach(object group in (Array)Get(page, "keybindgroups"))
				foreach(Control row in (Array)Get(group, "keybinds"))
					if(((EnvDTE.Command)Get(row, "command")).Name == command)
						return row;
			return null;
		}

		[Fact]
		public void KeyBinder_AssignsEachEnabledKey_AndKeepsTheSavedKeysWhenThePageIsNotShown()
		{
			Host host = Host.Start(new Connect());
			try
			{
				SmartHelpExtension binder = Ext("KeyBinder");
				using(Options page = Page(binder))
				{
					// The before-selected notice fills the binding rows.
					binder.PostUserNotify(Options.MSG_OPTIONS_PAGE_BEFORE_SELECTED, null, page);
					eldanix.Hotkey2 hotkey = (eldanix.Hotkey2)Get(Row(page, "SmartHelp3.SHSortLines"), "hotkey");
					hotkey.value = "Ctrl+Q";
					// A read-only box ignores typed keys.
					hotkey.ReadOnly = true;
					// box_KeyDown is called directly with Ctrl+W; a read-only box leaves Ctrl+Q in
					// place.
					Call(hotkey, "box_KeyDown", null, new KeyEventArgs(Keys.Control | Keys.W));
					Assert.Equal("Ctrl+Q", hotkey.value);
					Call(page, "Cleanup", false);
				}
				// This page never gets the notice, so it is not shown; its Cleanup must leave the
				// saved Ctrl+Q alone.
				using(Options page = Page(binder))
					Call(page, "Cleanup", false);

				using(Options page = Page(binder))
				{
					binder.PostUserNotify(Options.MSG_OPTIONS_PAGE_BEFORE_SELECTED, null, page);
					// Assigns each enabled key: SortLines gets the saved Ctrl+Q, ClipboardExchange
					// gets Ctrl+Shift+C, and InsertGUID gets no binding.
					Call(page, "assign_all_Click", null, EventArgs.Empty);
					Assert.Equal(new object[] { "Global::Ctrl+Q" }, host.Command("SmartHelp3.SHSortLines").Bindings);
					Assert.Equal(new object[] { "Global::Ctrl+Shift+C" }, host.Command("SmartHelp3.SHClipboardExchange").Bindings);
					Assert.Empty((object[])host.Command("SmartHelp3.SHInsertGUID").Bindings);

					((eldanix.Hotkey2)Get(Row(page, "SmartHelp3.SHSortLines"), "hotkey")).value = "Shift+Alt+S";
					Call(page, "Cleanup", false);
				}
			}
			finally
			{
				host.DisconnectAddIn();
			}
		}

		[Fact]
		public void GetVersions_RunsItsManagedPartsThenNeedsWin32()
		{
			MethodInfo get = typeof(SmartHelp).Assembly.GetType("SmartHelp3.SpecialExtensions.AboutExtension.AboutPage").GetMethod("GetVersions", any);
			// Invoke wraps the method's exception in TargetInvocationException.
			TargetInvocationException e = Assert.Throws<TargetInvocationException>(() => get.Invoke(null, null));
			// Win32 is not here: Mono maps kernel32.dll onto itself, without these entries
			// (EntryPointNotFoundException), and has no version.dll (DllNotFoundException).
			TypeLoadException missing = Assert.IsAssignableFrom<TypeLoadException>(e.InnerException);
			// The lines before the host's come from .NET alone; the host's path is the first Win32 call.
			Assert.StartsWith("GetModuleFileNameA ", missing.Message);
			// Frame 1 of the failure's trace must be GetFileVersion, the method that made the
			// failing call.
			Assert.Equal("GetFileVersion", new StackTrace(missing).GetFrame(1).GetMethod().Name);
		}

		[Fact]
		public void VSAboutDialog_RewritesTheAboutBoxEntriesOfTheAddInsKey()
		{
			// The host is created unconnected so the key can be seeded with old values before
			// ConnectAddIn.
			Host host = new Host(new Connect());
			string path = host.Dte.RegistryRoot + @"\AddIns\SmartHelp3";
			using(RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
			{
				key.SetValue("AboutBoxDetails", "old");
				key.SetValue("AboutBoxIcon", new byte[] { 1 });
			}
			host.ConnectAddIn();
			try
			{
				Assembly sh = typeof(SmartHelp).Assembly;
				using(RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
				using(StreamReader about = new StreamReader(sh.GetManifestResourceStream("SmartHelp3.Resources.SmartHelp.about")))
				using(MemoryStream icon = new MemoryStream())
				{
					sh.GetManifestResourceStream("SmartHelp3.Resources.SmartHelp.ico").CopyTo(icon);
					// Both values must equal the assembly's embedded resources, not the old ones.
					Assert.Equal(about.ReadToEnd(), key.GetValue("AboutBoxDetails"));
					Assert.Equal(icon.ToArray(), key.GetValue("AboutBoxIcon"));
				}
			}
			finally
			{
				host.DisconnectAddIn();
				// The key tree is removed so later runs start without it.
				Registry.CurrentUser.DeleteSubKeyTree(path);
			}
		}
	}
}
