// Stand-in for Visual Studio's command table (EnvDTE.Commands and EnvDTE.Command): not Visual
// Studio, a plain replacement so the add-in runs. It holds the add-ins' named commands, which
// run through the add-in's IDTCommandTarget, and a few built-in Visual Studio commands. Before a
// command runs, its CommandEvents.BeforeExecute is raised; a handler may cancel it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using EnvDTE;

namespace VisualStudio
{
	[StandIn(typeof(EnvDTE.Commands))]
	public sealed class Commands
	{
		readonly Dte dte;
		readonly List<Command> list = new List<Command>();
		int next_id = 1;

		/// <summary>For the host: a command was added.</summary>
		public event EventHandler Changed;

		internal Commands(Dte dte)
		{
			this.dte = dte;
			// Built-in Visual Studio commands the add-in names. Those with no action are known by
			// name only: they are not available, so running them fails as a disabled command does.
			AddBuiltIn("File.OpenFile", delegate (string args) { dte.Documents.Open(Unquote(args)).Activate(); });
			AddBuiltIn("Debug.Start", delegate { dte.Debugger.Start(); });
			AddBuiltIn("Debug.StopDebugging", delegate { dte.Debugger.Stop(); });
			AddBuiltIn("Debug.ShowNextStatement", delegate { dte.Debugger.ShowNextStatement(); });
			foreach (string name in new string[] { "Help.Contents", "Help.SyncContents", "View.SolutionExplorer", "Debug.Locals", "Edit.ViewWhiteSpace", "Debug.Exceptions", "Debug.RunToCursor" })
				AddBuiltIn(name, null);
		}

		internal Dte Dte { get { return dte; } }

		/// <summary>For the host: the commands, built-in ones first.</summary>
		public IList<Command> List { get { lock (list) return list.ToArray(); } }

		/// <summary>A built-in command: action is what running it does (null: not available).</summary>
		void AddBuiltIn(string name, Action<string> action)
		{
			Add(new Command(this, name, "{5EFC7975-14BC-11CF-9B2B-00AA00573819}", null, action));
		}

		Command Add(Command c)
		{
			lock (list)
			{
				c.ID = next_id++;
				list.Add(c);
			}
			OnChanged();
			return c;
		}

		void OnChanged()
		{
			EventHandler h = Changed;
			if (h != null)
				h(this, EventArgs.Empty);
		}

		/// <summary>Registers "ProgID.Name"; the add-in's Connect runs it (IDTCommandTarget).</summary>
		public Command AddNamedCommand(AddIn AddInInstance, string Name, string ButtonText, string Tooltip, bool MSOButton, int Bitmap, ref object[] ContextUIGUIDs, int vsCommandDisabledFlagsValue)
		{
			if (AddInInstance == null)
				throw new ArgumentNullException("AddInInstance");
			string full = AddInInstance.ProgID + "." + Name;
			if (Find(full) != null)
				throw new ArgumentException("A command named \"" + full + "\" already exists.");
			Command c = new Command(this, full, AddInInstance.Guid, AddInInstance, null);
			c.ButtonText = ButtonText;
			c.Tooltip = Tooltip;
			return Add(c);
		}

		/// <summary>For the host: the command of that name (case-insensitive), or null.</summary>
		public Command Find(string name)
		{
			lock (list)
				foreach (Command c in list)
					if (string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase))
						return c;
			return null;
		}

		/// <summary>By name (the add-in asks with ID -1) or by 1-based position.</summary>
		public Command Item(object index, int ID)
		{
			Command found = null;
			if (index is int)
			{
				lock (list)
					if ((int)index >= 1 && (int)index <= list.Count)
						found = list[(int)index - 1];
			}
			else
				found = Find(index as string);
			if (found == null)
				throw new ArgumentException("The command " + index + " does not exist.", "index");
			return found;
		}

		public IEnumerator GetEnumerator()
		{
			return Proxy.WrapEach(List);
		}

		public CommandBar AddCommandBar(string Name, vsCommandBarType Type, object CommandBarParent, int Position)
		{
			return dte.CommandBars.Add(Name, Type);
		}

		public void RemoveCommandBar(CommandBar CommandBar)
		{
			CommandBar.Delete();
		}

		/// <summary>What DTE.ExecuteCommand does: runs the command if it is available.</summary>
		public void Execute(string name, string args)
		{
			Command c = Find(name);
			if (c == null)
				throw new ArgumentException("Command \"" + name + "\" is not valid.");
			c.Run(args);
		}

		static string Unquote(string s)
		{
			s = (s ?? "").Trim();
			if (s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"')
				s = s.Substring(1, s.Length - 2);
			return s;
		}
	}

	[StandIn(typeof(EnvDTE.Command))]
	public sealed class Command
	{
		readonly Commands owner;
		readonly Action<string> action;
		object[] bindings = new object[0];

		internal Command(Commands owner, string name, string guid, AddIn addin, Action<string> action)
		{
			this.owner = owner;
			Name = name;
			Guid = guid;
			AddIn = addin;
			this.action = action;
			ButtonText = name;
			Tooltip = name;
		}

		public string Name { get; private set; }
		public string Guid { get; private set; }
		public int ID { get; internal set; }
		/// <summary>For the host: the add-in that registered the command (null: built in).</summary>
		public AddIn AddIn { get; private set; }
		/// <summary>For the host: what AddNamedCommand gave.</summary>
		public string ButtonText { get; internal set; }
		public string Tooltip { get; internal set; }

		/// <summary>Key bindings: an array of "Scope::Keys" strings; the add-in sets a single one as a string.</summary>
		public object Bindings
		{
			get { lock (this) return bindings.Clone(); }
			set
			{
				string b = (string)value;
				lock (this)
					bindings = b.Length == 0 ? new object[0] : new object[] { b };
			}
		}

		public bool IsAvailable { get { return (Status & vsCommandStatus.vsCommandStatusEnabled) != 0; } }

		/// <summary>Puts a button for this command into the bar at a 1-based position.</summary>
		public CommandBarButton AddControl(CommandBar Owner, int Position)
		{
			CommandBarButton b = new CommandBarButton(this, ButtonText, Tooltip);
			Owner.Controls.Insert(b, Position);
			return b;
		}

		IDTCommandTarget Target { get { return AddIn == null ? null : AddIn.Object as IDTCommandTarget; } }

		/// <summary>For the host: the add-in's QueryStatus (built-in: enabled when it has an action).</summary>
		public vsCommandStatus Status
		{
			get
			{
				if (AddIn == null)
					return action != null ? vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled : vsCommandStatus.vsCommandStatusSupported;
				IDTCommandTarget t = Target;
				if (t == null)
					return vsCommandStatus.vsCommandStatusUnsupported;
				vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
				object text = null;
				try
				{
					t.QueryStatus(Name, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("VisualStudio: QueryStatus(" + Name + ") threw " + e);
					return vsCommandStatus.vsCommandStatusUnsupported;
				}
				return status;
			}
		}

		public bool Latched { get { return (Status & vsCommandStatus.vsCommandStatusLatched) != 0; } }

		/// <summary>For the host: what a button, a menu or ExecuteCommand does. QueryStatus, BeforeExecute, then Exec.</summary>
		public object Run(object args)
		{
			if (!IsAvailable)
				throw new COMException("Command \"" + Name + "\" is not available.");
			if (owner.Dte.Events.RaiseBeforeExecute(this, args, null))
				return null;
			if (AddIn == null)
			{
				action(args as string);
				return null;
			}
			object varIn = args, varOut = null;
			bool handled = false;
			Target.Exec(Name, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
			return varOut;
		}
	}
}
