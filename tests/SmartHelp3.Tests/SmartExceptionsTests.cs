/*
 * Tests the SmartExceptions feature through a simulated debugger. Each test writes a solution and
 * C# files into a new folder, starts a host, turns the feature on and calls
 * Debugger.ThrowException, whose result is true when the add-in continued and false when it broke.
 * Rules come from comments in the source (#continue_on_exception, #end_exception,
 * #end_last_exception, dont_log) or from the Setup tool window, and the History window lists each
 * exception with its action. Setup rules are kept with the solution and come back when it is
 * reopened.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SmartHelp3;
using VisualStudio;
using Xunit;
using static SmartHelp3.Tests.Shared;

namespace SmartHelp3.Tests
{
	public class SmartExceptionsTests
	{
		/// <summary>
		/// The exception most throws here raise, and the name Setup's tree is searched for.
		/// </summary>
		const string io = "System.IO.IOException";

		[Fact]
		public void RulesFromSourceComments_ContinueOnlyInsideTheirBlock()
		{
			string dir = NewFolder();
			string sln = Write(dir, "s.sln", "");
			string cs = Write(dir, "a.cs",
				"class Program\n" +
				"{\n" +
				"\tstatic void Main()\n" +
				"\t{\n" +
				"\t\tRead();\n" +
				"\t\t// #continue_on_exception System.IO.*\n" +
				"\t\tRead();\n" +
				"\t\t// #end_exception System.IO.*\n" +
				"\t\tRead();\n" +
				"\t\tRead();\n" +
				"// #continue_on_exception *\n" +
				"\t\tRead();\n" +
				"// #end_exception *\n" +
				"\t}\n" +
				"}\n");
			Host host = Host.Start(new Connect());
			try
			{
				TurnOn(host);
				host.Dte.Solution.Open(sln);
				host.Open(cs);
				VisualStudio.Debugger debugger = host.Dte.Debugger;

				Assert.True(Throw(debugger, cs, 7, io));
				Assert.True(Throw(debugger, cs, 7, "System.IO.FileNotFoundException"));
				Assert.False(Throw(debugger, cs, 5, io));
				Assert.False(Throw(debugger, cs, 9, io));
				// ArgumentException does not match System.IO.*, so it breaks even inside the
				// block.
				Assert.False(Throw(debugger, cs, 7, "System.ArgumentException"));
				// A block whose comments start their lines begins at the comment's line, not the one before.
				Assert.False(Throw(debugger, cs, 10, "System.ArgumentException"));
				Assert.True(Throw(debugger, cs, 12, "System.ArgumentException"));
			}
			finally
			{
				host.DisconnectAddIn();
			}
		}

		[Fact]
		public void CommentCommands_EndLastExceptionDontLogAndWildcards()
		{
			string dir = NewFolder();
			string sln = Write(dir, "s.sln", "");
			// The dont_log block is ended by #end_last_exception; the System.* block is ended by
			// its own name.
			string cs = Write(dir, "a.cs",
				"class Program\n" +
				"{\n" +
				"\t// #continue_on_exception *.IOException dont_log\n" +
				"\tvoid A() { }\n" +
				"\t// #end_last_exception\n" +
				"\t// #continue_on_exception System.*\n" +
				"\tvoid B() { }\n" +
				"\t// #end_exception System.*\n" +
				"}\n");
			Host host = Host.Start(new Connect());
			try
			{
				TurnOn(host);
				host.Dte.Solution.Open(sln);
				host.Open(cs);
				ListView history = Find<ListView>(host.Dte.Windows.List.Single(w => w.Caption == "SmartExceptions History"), "list");
				VisualStudio.Debugger debugger = host.Dte.Debugger;

				// The throw continues, but dont_log keeps it out of the history.
				Assert.True(Throw(debugger, cs, 4, io));
				Assert.Equal(0, history.Items.Count);
				// FileNotFoundException does not match "*.IOException", so it breaks.
				Assert.False(Throw(debugger, cs, 4, "System.IO.FileNotFoundException"));
				Assert.True(Throw(debugger, cs, 7, io));
				// "Access violation" has no "System." prefix, so System.* does not match it.
				Assert.False(Throw(debugger, cs, 7, "Access violation"));
				// Column 6 holds the action; the dont_log continuation is not among the three
				// entries.
				Assert.Equal(new[] { "broken", "continued", "broken" }, history.Items.Cast<ListViewItem>().Select(i => i.SubItems[6].Text));
			}
			finally
			{
				host.DisconnectAddIn();
			}
		}

		[Fact]
		public void History_ListsEachExceptionWithItsAction_ClearAndCopy()
		{
			string dir = NewFolder();
			string sln = Write(dir, "s.sln", "");
			string cs = Write(dir, "a.cs", "class Program\n{\n\t// #continue_on_exception System.IO.*\n\tstatic void Read() { }\n\t// #end_exception System.IO.*\n}\n");
			Host host = Host.Start(new Connect());
			try
			{
				TurnOn(host);
				host.Dte.Solution.Open(sln);
				host.Open(cs);
				Assert.True(Throw(host.Dte.Debugger, cs, 4, io));
				// In a frame without a function name, with a description.
				Assert.False(host.Dte.Debugger.ThrowException(cs, 6, "", "Common Language Runtime Exceptions", "System.ArgumentException", 0, "Bad", true));

				VisualStudio.Window window = Show(host, "SmartHelp3.SHSmartExceptionsHistory", "SmartExceptions History");
				ListView list = Find<ListView>(window, "list");
				// Columns 0, 1, 5, 6, 7 and 8 are joined by '|'; the second row has an empty
				// function column.
				Assert.Equal(new[] { "1.|System.IO.IOException (Common Language Runtime Exceptions)|yes|continued|Program.Main|line 4 in document a.cs",
					"2.|System.ArgumentException (Common Language Runtime Exceptions)|yes|broken||line 6 in document a.cs" },
					list.Items.Cast<ListViewItem>().Select(i => string.Join("|", new[] { 0, 1, 5, 6, 7, 8 }.Select(c => i.SubItems[c].Text))));

				foreach (ListViewItem item in list.Items)
					item.Selected = true;
				// Copies the selected rows as a text table: border, row, border, row, border, so
				// two rows give five lines.
				Menu(list.ContextMenu, "&Copy exceptions to clipboard").PerformClick();
				string[] table = Clipboard.GetText().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
				Assert.Equal(5, table.Length);
				Assert.StartsWith("+---", table[0]);
				Assert.Matches(@"^\| 1\. +\| System\.IO\.IOException \(Common Language Runtime Exceptions\) +\| 0 +\|.*\| continued +\| Program\.Main +\| line 4 in document a\.cs +\|", table[1]);
				// The description "Bad" appears in the last column of row 2.
				Assert.Matches(@"^\| 2\. +\|.*\| broken +\| +\| line 6 in document a\.cs +\| Bad +\|$", table[3]);

				// A double-click on a line jumps to its line: the caret at its start, the line selected.
				list.SelectedItems.Clear();
				list.Items[0].Selected = true;
				// OnDoubleClick is protected, so it is invoked through reflection.
				Call(list, "OnDoubleClick", EventArgs.Empty);
				Assert.Equal(4, host.Dte.ActiveDocument.Selection.ActivePoint.Line);
				Assert.Equal("\tstatic void Read() { }\n", host.Dte.ActiveDocument.Selection.Text);

				Menu(list.ContextMenu, "Clea&r list").PerformClick();
				Assert.Equal(0, list.Items.Count);
			}
			finally
			{
				host.DisconnectAddIn();
			}
		}

		[Fact]
		public void Setup_ShowsTheTreeItsRulesDecideAndTheSolutionKeepsThem()
		{
			string dir = NewFolder();
			string sln = Write(dir, "s.sln", "Project(\"{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\") = \"p\", \"p.csproj\", \"{6A1D4B2E-0000-0000-0000-000000000001}\"\nEndProject\n");
			// The project compiles a.cs and b.cs, which both declare classes in namespace N.
			Write(dir, "p.csproj", "<VisualStudioProject>\n<CSHARP>\n<Files>\n<Include>\n<File RelPath = \"a.cs\" BuildAction = \"Compile\" />\n<File RelPath = \"b.cs\" BuildAction = \"Compile\" />\n</Include>\n</Files>\n</CSHARP>\n</VisualStudioProject>\n");
			string a = Write(dir, "a.cs", "namespace N\n{\nclass Program\n{\n}\n}\n"), b = Write(dir, "b.cs", "namespace N\n{\nclass Other\n{\n}\n}\n");
			Host host = Host.Start(new Connect());
			try
			{
				TurnOn(host);
				host.Dte.Solution.Open(sln);
				VisualStudio.Window window = Show(host, "SmartHelp3.SHSmartExceptionsSetup", "SmartExceptions Setup");
				// Sized as a docked tool window is: Mono's list box cannot select in a list lower than an item.
				((Control)window.Object).Size = new System.Drawing.Size(640, 480);
				// Mono's registry keeps key names in lowercase.
				TreeView tree = Find<TreeView>(window, "exceptions_tree");
				Assert.Equal(new[] { "common language runtime exceptions", "win32 exceptions" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text.ToLower()).OrderBy(n => n));
				TreeNode clr = Node(tree.Nodes, "common language runtime exceptions");
				// Only groups for System and System.IO are expected under the runtime category.
				Assert.Equal(new[] { "system", "system.io" }, clr.Nodes.Cast<TreeNode>().Select(n => n.Text.ToLower()).OrderBy(n => n));

				// IOException breaks in Program.Read; a copy of that rule: it goes on in a.cs.
				tree.SelectedNode = Node(Node(clr.Nodes, "system.io").Nodes, io.ToLower());
				Menu(tree.ContextMenu, "&Add ->").PerformClick();
				Find<TextBox>(window, "exception_name").Text = io;
				// The class chooser lists the classes of the project's files, with their icons, under the namespace
				// they share; choosing one fills the class box.
				Find<RadioButton>(window, "in_class").Checked = true;
				Func<Exception> chosen = OnDialog("ChooseObject", form =>
				{
					TreeView classes = (TreeView)form.Controls.Find("tree", true).Single();
					Assert.Equal(80, classes.ImageList.Images.Count);
					TreeNode n = Node(classes.Nodes, "n");
					Assert.Equal(new[] { "Other", "Program" }, n.Nodes.Cast<TreeNode>().Select(c => c.Text).OrderBy(c => c));
					// The name is lowercase because Node compares it with each node's lowercased
					// text.
					classes.SelectedNode = Node(n.Nodes, "other");
					((Button)form.Controls.Find("select", true).Single()).PerformClick();
				});
				Find<Button>(window, "choose_class").PerformClick();
				Assert.Null(chosen());
				// Choosing a class fills the box with its namespace-qualified name.
				Assert.Equal("N.Other", Find<TextBox>(window, "classname").Text);
				Find<RadioButton>(window, "in_function").Checked = true;
				Find<TextBox>(window, "functionname").Text = "Program.Read";
				Find<ComboBox>(window, "break_or_continue").SelectedIndex = 0;
				// Adds the rule that breaks on IOException in Program.Read.
				Find<Button>(window, "add_exception").PerformClick();
				Find<RadioButton>(window, "in_file").Checked = true;
				// The file chooser (a form with no name on Mono) opens while the rule names no file yet.
				Func<Exception> browsed = OnDialog("", form => Assert.Equal("Select source file", form.Text));
				Find<Button>(window, "choose_file").PerformClick();
				Assert.Null(browsed());
				Find<TextBox>(window, "filename").Text = a;
				Find<ComboBox>(window, "break_or_continue").SelectedIndex = 1;
				CheckedListBox rules = Find<CheckedListBox>(window, "exceptions_list");
				string[] expected = { io + " - break in function Program.Read", io + " - continue in file " + a };
				// The added function rule comes first, followed by the file rule the later edits
				// made.
				Assert.Equal(expected, rules.Items.Cast<object>().Select(r => r.ToString()));

				VisualStudio.Debugger debugger = host.Dte.Debugger;
				// In a.cs IOException continues, but a throw in Program.Read breaks, and b.cs,
				// which has no rule, breaks.
				Assert.True(Throw(debugger, a, 2, io));
				Assert.False(ThrowIn(debugger, a, "Program.Read"));
				Assert.False(Throw(debugger, b, 2, io));

				host.Dte.ExecuteCommand("Debug.StopDebugging", "");
				host.Dte.Solution.Close(false);
				// Closing the solution empties the rule list; reopening it brings back both rules
				// in the same order.
				Assert.Equal(0, rules.Items.Count);
				host.Dte.Solution.Open(sln);
				Assert.Equal(expected, rules.Items.Cast<object>().Select(r => r.ToString()));
				ListView history = Find<ListView>(Show(host, "SmartHelp3.SHSmartExceptionsHistory", "SmartExceptions History"), "list");
				// The history still lists the three throws above: continued, broken, broken.
				Assert.Equal(new[] { "continued", "broken", "broken" }, history.Items.Cast<ListViewItem>().Select(i => i.SubItems[6].Text));
				Assert.True(Throw(debugger, a, 2, io));
				Assert.False(ThrowIn(debugger, a, "Program.Read"));

				// The file rule, turned off and selected, stays off when a file's block adds a selection rule
				// (rules are saved when a run starts).
				host.Dte.ExecuteCommand("Debug.StopDebugging", "");
				rules.SelectedIndex = 1;
				rules.SetItemChecked(1, false);
				host.Open(Write(dir, "c.cs", "// #continue_on_exception System.ArgumentException\n// #end_exception System.ArgumentException\n"));
				// The two rules above plus the ones read from c.cs's block make four.
				Assert.Equal(4, rules.Items.Count);
				// With the file rule unchecked, IOException in a.cs now breaks.
				Assert.False(Throw(debugger, a, 2, io));
			}
			finally
			{
				host.DisconnectAddIn();
			}
		}

		/// <summary>With its on/off command, unless it is on already (the setting is kept; Mono reads no first-run defaults).</summary>
		static void TurnOn(Host host)
		{
			// The state is kept between sessions, so running the command blindly could turn the
			// feature off.
			if (!host.IsLatched("SmartHelp3.SHSmartExceptions"))
				host.Run("SmartHelp3.SHSmartExceptions");
			Assert.True(host.IsLatched("SmartHelp3.SHSmartExceptions"));
		}

		/// <summary>The tool window its command shows (unless it is shown already: the setting is kept).</summary>
		static VisualStudio.Window Show(Host host, string command, string caption)
		{
			if (!host.IsLatched(command))
				host.Run(command);
			// Single throws unless exactly one window has that caption.
			VisualStudio.Window window = host.Dte.Windows.List.Single(w => w.Caption == caption);
			Assert.True(window.Visible);
			return window;
		}

		static bool Throw(VisualStudio.Debugger debugger, string file, int line, string name)
		{
			// Throws in Program.Main in the runtime category; true means the add-in continued.
			return debugger.ThrowException(file, line, "Program.Main", "Common Language Runtime Exceptions", name, 0, "", true);
		}

		static T Find<T>(VisualStudio.Window window, string name) where T : Control
		{
			// Searches nested controls too, and throws unless exactly one control has that name.
			return (T)((Control)window.Object).Controls.Find(name, true).Single();
		}

		static TreeNode Node(TreeNodeCollection nodes, string name)
		{
			// Text is lowercased before the comparison, so name must be given in lowercase.
			return nodes.Cast<TreeNode>().Single(n => n.Text.ToLower() == name);
		}

		static MenuItem Menu(Menu menu, string text)
		{
			// Text must match exactly, '&' mnemonic included.
			return menu.MenuItems.Cast<MenuItem>().Single(m => m.Text == text);
		}

		static bool ThrowIn(VisualStudio.Debugger debugger, string file, string function)
		{
			return debugger.ThrowException(file, 2, function, "Common Language Runtime Exceptions", io, 0, "", true);
		}
	}
}
