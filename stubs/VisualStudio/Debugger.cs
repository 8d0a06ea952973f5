// Stand-in for Visual Studio's debugger as an add-in sees it (EnvDTE.Debugger, Thread, StackFrame,
// Expressions, Expression, Breakpoint) and for the exception settings Visual Studio keeps under
// HKLM\<RegistryRoot>\AD7Metrics\Exception (written at start): not Visual Studio, a plain
// replacement so the add-in runs. There is no debugged program: the host says where the program
// throws an exception or hits a breakpoint (a line of a file, in a function), and the debugger does
// there what Visual Studio's does: debugging starts if it has not (DTE.Mode), an exception raises
// DebuggerEvents.OnExceptionThrown (or OnExceptionNotHandled), then the debugger breaks at that
// place (DebuggerEvents.OnEnterBreakMode) and the run goes on when a handler answers
// dbgExecutionActionGo. Debug.ShowNextStatement shows the place where it broke.
using System;
using System.Collections;
using System.IO;
using EnvDTE;
using Microsoft.Win32;

namespace VisualStudio
{
	[StandIn(typeof(EnvDTE.Debugger))]
	public sealed class Debugger
	{
		readonly Dte dte;
		int next_thread_id = 1;
		// Where the debugger broke (null: it is not in break mode).
		string break_file;
		int break_line;

		internal Debugger(Dte dte)
		{
			this.dte = dte;
			WriteExceptionSettings();
		}

		/// <summary>The debugged program's thread (null while not debugging).</summary>
		public DebuggerThread CurrentThread { get; private set; }
		/// <summary>The function where the debugger broke last (null while not debugging).</summary>
		public StackFrame CurrentStackFrame { get; private set; }
		public Breakpoint BreakpointLastHit { get; private set; }

		/// <summary>Debug.Start: debugging starts (its program on a new thread), or the run goes on from break mode.</summary>
		public void Start()
		{
			break_file = null;
			if (dte.Mode == vsIDEMode.vsIDEModeDebug)
				return;
			CurrentThread = new DebuggerThread(next_thread_id++);
			dte.ChangeMode(vsIDEMode.vsIDEModeDebug);
		}

		/// <summary>Debug.StopDebugging.</summary>
		public void Stop()
		{
			break_file = null;
			CurrentThread = null;
			CurrentStackFrame = null;
			BreakpointLastHit = null;
			dte.ChangeMode(vsIDEMode.vsIDEModeDesign);
		}

		/// <summary>
		/// For the host: the program (started, or going on from break mode) throws an exception at a
		/// line (1-based) of a file, in a function, with these locals. type is its kind ("Common
		/// Language Runtime Exceptions"), name the exception ("System.IO.IOException"); handled: the
		/// program catches it. True when the run went on, false when the debugger stays in break mode.
		/// </summary>
		public bool ThrowException(string file, int line, string function, string type, string name, int code, string description, bool handled, params Expression[] locals)
		{
			Start();
			CurrentStackFrame = new StackFrame(function, locals);
			dte.Events.DebuggerEvents.RaiseException(handled, type, name, code, description);
			return Break(file, line, handled ? dbgEventReason.dbgEventReasonExceptionThrown : dbgEventReason.dbgEventReasonExceptionNotHandled);
		}

		/// <summary>For the host: the program hits a breakpoint at a line of a file, in a function. True when the run went on.</summary>
		public bool HitBreakpoint(string file, int line, string function, params Expression[] locals)
		{
			Start();
			CurrentStackFrame = new StackFrame(function, locals);
			BreakpointLastHit = new Breakpoint(Path.GetFullPath(file), line);
			return Break(file, line, dbgEventReason.dbgEventReasonBreakpoint);
		}

		bool Break(string file, int line, dbgEventReason reason)
		{
			break_file = Path.GetFullPath(file);
			break_line = line;
			if (dte.Events.DebuggerEvents.RaiseEnterBreakMode(reason) == dbgExecutionAction.dbgExecutionActionGo)
				break_file = null;
			return break_file == null;
		}

		/// <summary>Debug.ShowNextStatement: the file where the debugger broke, active, the caret on that line.</summary>
		internal void ShowNextStatement()
		{
			if (break_file == null)
				throw new InvalidOperationException("The debugger is not in break mode.");
			Document d = dte.Documents.Open(break_file);
			d.Activate();
			d.Selection.MoveToLineAndOffset(break_line, 1, false);
		}

		/// <summary>
		/// The Exceptions dialog's tree: per debug engine, the kinds of exceptions and under them the
		/// exceptions, each with its Code and State (0: break whether the program handles it or
		/// not; 0x0C: as its parent says).
		/// </summary>
		void WriteExceptionSettings()
		{
			const string clr = @"{449EC4CC-30D2-4032-9256-EE18EB41B62B}\Common Language Runtime Exceptions";
			const string win32 = @"{3B476D35-A401-11D2-AAD4-00C04F990171}\Win32 Exceptions";
			using (RegistryKey root = Registry.LocalMachine.CreateSubKey(dte.RegistryRoot + @"\AD7Metrics\Exception"))
			{
				WriteException(root, clr, 0, 0);
				WriteException(root, clr + @"\System", 0, 0x0C);
				WriteException(root, clr + @"\System\System.ArgumentException", 0, 0x0C);
				WriteException(root, clr + @"\System\System.InvalidOperationException", 0, 0x0C);
				WriteException(root, clr + @"\System\System.NullReferenceException", 0, 0x0C);
				WriteException(root, clr + @"\System.IO", 0, 0x0C);
				WriteException(root, clr + @"\System.IO\System.IO.IOException", 0, 0x0C);
				WriteException(root, clr + @"\System.IO\System.IO.FileNotFoundException", 0, 0x0C);
				WriteException(root, win32, 0, 0);
				WriteException(root, win32 + @"\Access violation", unchecked((int)0xC0000005), 0x0C);
				WriteException(root, win32 + @"\Integer divide by zero", unchecked((int)0xC0000094), 0x0C);
			}
		}

		static void WriteException(RegistryKey root, string path, int code, int state)
		{
			using (RegistryKey key = root.CreateSubKey(path))
			{
				key.SetValue("Code", code);
				key.SetValue("State", state);
			}
		}
	}

	[StandIn(typeof(EnvDTE.Thread))]
	public sealed class DebuggerThread
	{
		internal DebuggerThread(int id)
		{
			ID = id;
		}

		public int ID { get; private set; }
		/// <summary>For the host: how many times it was frozen and not thawed (it runs at 0).</summary>
		public int SuspendCount { get; private set; }

		public void Freeze() { SuspendCount++; }

		public void Thaw()
		{
			if (SuspendCount > 0)
				SuspendCount--;
		}
	}

	[StandIn(typeof(EnvDTE.StackFrame))]
	public sealed class StackFrame
	{
		internal StackFrame(string function_name, Expression[] locals)
		{
			FunctionName = function_name;
			Locals = new Expressions(locals ?? new Expression[0]);
		}

		public string FunctionName { get; private set; }
		public Expressions Locals { get; private set; }
	}

	[StandIn(typeof(EnvDTE.Expressions))]
	public sealed class Expressions
	{
		readonly Expression[] list;

		internal Expressions(Expression[] list)
		{
			this.list = list;
		}

		public IEnumerator GetEnumerator()
		{
			return Proxy.WrapEach(list);
		}
	}

	/// <summary>A local variable: its value is valid when it is not null.</summary>
	[StandIn(typeof(EnvDTE.Expression))]
	public sealed class Expression
	{
		public Expression(string type, string name, string value)
		{
			Type = type;
			Name = name;
			Value = value;
		}

		public string Name { get; private set; }
		public string Type { get; private set; }
		public string Value { get; set; }
		public bool IsValidValue { get { return Value != null; } }
	}

	[StandIn(typeof(EnvDTE.Breakpoint))]
	public sealed class Breakpoint
	{
		internal Breakpoint(string file, int line)
		{
			File = file;
			FileLine = line;
		}

		public string File { get; private set; }
		public int FileLine { get; private set; }
	}
}
