using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SmartHelp3;
using VisualStudio;
using Xunit;
using static SmartHelp3.Tests.Shared;

namespace SmartHelp3.Tests
{
	public class CodeStructureTests
	{
		const string shapes =
@"using System;

namespace Shapes
{
	public enum Color
	{
		Red,
		Green
	}

	public abstract class Shape
	{
		protected Color color;
		public static int Count;

		public Shape(Color color)
		{
			this.color = color;
		}

		public Color Fill
		{
			get { return color; }
		}

		public virtual double Area()
		{
			return 0;
		}

		public virtual string Describe(string prefix, int width)
		{
			return prefix + color;
		}
	}

	public class Circle : Shape
	{
		double radius;

		public Circle(double radius) : base(Color.Red)
		{
			this.radius = radius;
		}

		public override double Area()
		{
			return Math.PI * radius * radius;
		}
	}
}
";

		/// <summary>Handles the window messages (the add-in's threads hand work to the tool window) until the condition holds.</summary>
		static void WaitFor(Host host, Func<bool> condition)
		{
			for (int i = 0; i < 200 && !condition(); i++)
				host.DoEvents(50);
			Assert.True(condition());
		}

		static TreeNode Node(TreeNodeCollection nodes, string path)
		{
			TreeNode n = null;
			foreach (string name in path.Split('.'))
			{
				n = nodes.Cast<TreeNode>().Single(x => x.Text == name);
				nodes = n.Nodes;
			}
			return n;
		}

		static void PressEnter(Control control)
		{
			typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyPressEventArgs('\r') });
		}

		static int LineOf(string text, string s)
		{
			return text.Substring(0, text.IndexOf(s)).Split('\n').Length;
		}

		[Fact]
		public void FileLayout_ShowsTheFileJumpsRefreshesAndKeepsExpandedNodes()
		{
			string dir = NewFolder();
			File.WriteAllText(Path.Combine(dir, "Shapes.cs"), shapes);
			File.WriteAllText(Path.Combine(dir, "Other.cs"), "class Other\n{\n\tint x;\n}\n");
			File.WriteAllText(Path.Combine(dir, "Shapes.sln"), "");
			Host host = Host.Start(new Connect());
			try
			{
				host.Dte.Solution.Open(Path.Combine(dir, "Shapes.sln"));
				VisualStudio.Document doc = host.Open(Path.Combine(dir, "Shapes.cs"));
				host.Run("SmartHelp3.SHShowFileLayout");
				VisualStudio.Window toolwnd = host.Dte.Windows.List.Single(w => w.Caption == "FileLayout");
				Assert.True(toolwnd.Visible);
				TreeView tree = (TreeView)((Control)toolwnd.Object).Controls[0].Controls[0];
				WaitFor(host, () => tree.Nodes.Count == 1 && tree.Nodes[0].Text == "Shapes");
				Assert.Equal(new[] { "Color", "Shape", "Circle" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));
				Assert.Equal(new[] { "color", "Count", "Shape", "Fill", "Area", "Describe" }, Node(tree.Nodes, "Shapes.Shape").Nodes.Cast<TreeNode>().Select(n => n.Text));
				Assert.False(Node(tree.Nodes, "Shapes.Color").IsExpanded);

				// Enter on a node puts the caret on its member's first line.
				tree.SelectedNode = Node(tree.Nodes, "Shapes.Circle.Area");
				PressEnter(tree);
				Assert.Equal(LineOf(doc.Text, "public override double Area"), doc.Selection.ActivePoint.Line);

				// An edit shows in the tree.
				doc.TextDocument.Text = doc.Text.Replace("double radius;", "double radius;\n\t\tpublic int Sides;");
				WaitFor(host, () => Node(tree.Nodes, "Shapes.Circle").Nodes.Cast<TreeNode>().Any(n => n.Text == "Sides"));

				// Nodes the user closed or opened stay so when the document comes back.
				Node(tree.Nodes, "Shapes.Shape").Collapse();
				Node(tree.Nodes, "Shapes.Color").Expand();
				host.Open(Path.Combine(dir, "Other.cs"));
				WaitFor(host, () => tree.Nodes.Count == 1 && tree.Nodes[0].Text == "Other");
				doc.Activate();
				WaitFor(host, () => tree.Nodes.Count == 1 && tree.Nodes[0].Text == "Shapes");
				Assert.False(Node(tree.Nodes, "Shapes.Shape").IsExpanded);
				Assert.True(Node(tree.Nodes, "Shapes.Color").IsExpanded);
				Assert.True(Node(tree.Nodes, "Shapes.Circle").IsExpanded);
			}
			finally
			{
				host.DisconnectAddIn();
			}
			Assert.Empty(host.Dte.Windows.List);
		}

		[Fact]
		public void FileLayout_TreeKeepsItsOwnMessageHandlers_AndAHandlerMayTakeTheWholeMessage()
		{
			// FileLayout's tree is scanned first; a tree of the same short name keeps its own handler.
			((Control)Activator.CreateInstance(typeof(Connect).Assembly.GetType("SmartHelp3.FileLayoutExtension.TreeView2"), true)).Dispose();
			using (Menus.TreeView2 tree = new Menus.TreeView2())
			{
				Message m = Message.Create(IntPtr.Zero, eldanix.Windows.WM_ENTERMENULOOP, IntPtr.Zero, IntPtr.Zero);
				new eldanix.Win32MsgDispatcher(tree).WndProcHandler(ref m);
				Assert.Equal(m, tree.got);
			}
		}

		[Fact]
		public void GotoMember_SelectsTheCaretsMemberAndJumpsToTheChosenOne()
		{
			string path = Path.Combine(NewFolder(), "Shapes.cs");
			File.WriteAllText(path, shapes);
			Host host = Host.Start(new Connect());
			try
			{
				VisualStudio.Document doc = host.Open(path);
				doc.Selection.MoveToLineAndOffset(LineOf(shapes, "return prefix"), 1, false);
				Func<Exception> done = OnDialog("FileLayoutDialog", form =>
				{
					TreeView tree = (TreeView)form.Controls[0].Controls[0];
					Assert.Equal("Describe", tree.SelectedNode.Text);
					tree.SelectedNode = Node(tree.Nodes, "Shapes.Shape.Fill");
					PressEnter(tree);
				});
				host.Run("SmartHelp3.SHGotoMember");
				Exception failure = done();
				if (failure != null)
					throw failure;
				Assert.Equal(LineOf(shapes, "public Color Fill"), doc.Selection.ActivePoint.Line);
			}
			finally
			{
				host.DisconnectAddIn();
			}
		}

		/// <summary>A refresh holds FileLayout's lock while it waits for the UI thread to show its walk (a slow walk
		/// ending just as Go to Member starts): Go to Member waits it out instead of hanging.</summary>
		[Fact]
		public void GotoMember_WaitsOutARefreshThatWaitsForTheUIThread()
		{
			string path = Path.Combine(NewFolder(), "Shapes.cs");
			File.WriteAllText(path, shapes);
			Host host = Host.Start(new Connect());
			try
			{
				host.Open(path);
				object layout = Globals.extensions.Cast<SmartHelpExtension>().Single(x => x.Name == "FileLayout");
				Control tree = ((Control)host.Dte.Windows.List.Single(w => w.Caption == "FileLayout").Object).Controls[0].Controls[0];
				var locked = new System.Threading.ManualResetEvent(false);
				new System.Threading.Thread(() =>
				{
					lock (layout)
					{
						locked.Set();
						System.Threading.Thread.Sleep(300);
						tree.EndInvoke(tree.BeginInvoke(new MethodInvoker(delegate { })));
					}
				}).Start();
				while (!locked.WaitOne(10))
					host.DoEvents();
				Func<Exception> done = OnDialog("FileLayoutDialog", form => { });
				host.Run("SmartHelp3.SHGotoMember");
				Assert.Null(done());
			}
			finally
			{
				host.DisconnectAddIn();
			}
		}

		[Fact]
		public void Override_ListsTheBaseMethodsAndAddsTheChosenOverride()
		{
			string path = Path.Combine(NewFolder(), "Shapes.cs");
			File.WriteAllText(path, shapes);
			Host host = Host.Start(new Connect());
			try
			{
				VisualStudio.Document doc = host.Open(path);
				doc.Selection.MoveToLineAndOffset(LineOf(shapes, "this.radius = radius"), 1, false);
				Func<Exception> done = OnDialog("OverrideDialog", form =>
				{
					ListView list = (ListView)form.Controls.Find("list", false)[0];
					Assert.Equal(new[] { "Shapes.Shape", "   double Area()   ", "   string Describe(string prefix, int width)" }, list.Items.Cast<ListViewItem>().Select(i => i.Text));
					Assert.True(list.Items[1].Font.Strikeout);
					list.Items[2].Selected = true;
					((Button)form.Controls.Find("_override", false)[0]).PerformClick();
				});
				host.Run("SmartHelp3.SHOverride");
				Exception failure = done();
				if (failure != null)
					throw failure;
				Assert.Contains(
@"			return Math.PI * radius * radius;
		}
		public override string Describe(string prefix, int width) {
			return base.Describe(prefix, width);
		}
	}", doc.Text);
			}
			finally
			{
				host.DisconnectAddIn();
			}
		}
	}
}

namespace SmartHelp3.Tests.Menus
{
	/// <summary>A tree with the short name of FileLayout's, whose menu-loop handler takes the whole message.</summary>
	class TreeView2 : TreeView
	{
		public Message got;

		[eldanix.Win32Msg(eldanix.Windows.WM_ENTERMENULOOP)]
		void OnEnterMenuLoop(Message m) { got = m; }
	}
}
