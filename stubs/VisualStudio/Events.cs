// Stand-in for Visual Studio's automation events (EnvDTE.Events, SolutionEvents, DocumentEvents,
// DTEEvents, WindowEvents, TextEditorEvents, CommandEvents, DebuggerEvents):
// not Visual Studio, a plain replacement so the add-in runs. The events are plain C# events,
// raised by the stand-in's Solution and Documents when they really open, close and save.
// DTEEvents: startup complete (raised by the start) and mode changed (by Dte.ChangeMode).
// CommandEvents: before a command runs (Command.Run); a handler may cancel it.
// DebuggerEvents: raised by the stand-in's Debugger (Debugger.cs).
using System;
using System.Collections.Generic;
using EnvDTE;

namespace VisualStudio
{
	[StandIn(typeof(EnvDTE.Events))]
	public sealed class Events
	{
		// The events of all documents, windows and text documents: the add-in asks for no single one's.
		readonly DocumentEvents document_events = new DocumentEvents();
		readonly WindowEvents window_events = new WindowEvents();
		readonly TextEditorEvents text_editor_events = new TextEditorEvents();
		// CommandEvents per command they are about.
		readonly List<CommandEvents> command_events = new List<CommandEvents>();

		public Events()
		{
			SolutionEvents = new SolutionEvents();
			DTEEvents = new DTEEvents();
			DebuggerEvents = new DebuggerEvents();
		}

		public SolutionEvents SolutionEvents { get; private set; }
		public DTEEvents DTEEvents { get; private set; }
		public DebuggerEvents DebuggerEvents { get; private set; }

		/// <summary>Events of the command with that GUID and ID.</summary>
		public CommandEvents get_CommandEvents(string Guid, int ID)
		{
			lock (command_events)
			{
				foreach (CommandEvents e in command_events)
					if (string.Equals(e.Guid, Guid, StringComparison.OrdinalIgnoreCase) && e.ID == ID)
						return e;
				CommandEvents n = new CommandEvents(Guid, ID);
				command_events.Add(n);
				return n;
			}
		}

		/// <summary>A command is about to run: BeforeExecute; true when a handler cancelled it.</summary>
		internal bool RaiseBeforeExecute(Command c, object custom_in, object custom_out)
		{
			List<CommandEvents> r = new List<CommandEvents>();
			lock (command_events)
				foreach (CommandEvents e in command_events)
					if (string.Equals(e.Guid, c.Guid, StringComparison.OrdinalIgnoreCase) && e.ID == c.ID)
						r.Add(e);
			object[] args = { c.Guid, c.ID, custom_in, custom_out, false };
			foreach (CommandEvents e in r)
				e.RaiseBeforeExecute(args);
			return (bool)args[4];
		}

		/// <summary>Events of all windows (the add-in passes a null WindowFilter).</summary>
		public WindowEvents get_WindowEvents(Window WindowFilter)
		{
			return window_events;
		}

		/// <summary>Events of all text documents (the add-in passes a null TextDocumentFilter).</summary>
		public TextEditorEvents get_TextEditorEvents(object TextDocumentFilter)
		{
			return text_editor_events;
		}

		/// <summary>The text of a document changed from start to end (the end of the new text).</summary>
		internal void RaiseLineChanged(TextDocument document, int start, int end, vsTextChanged hint)
		{
			text_editor_events.RaiseLineChanged(new TextPoint(document, start), new TextPoint(document, end), (int)hint);
		}

		/// <summary>A window got the focus (lost: the one that had it, or null).</summary>
		internal void RaiseWindowActivated(Window got, Window lost)
		{
			window_events.RaiseWindowActivated(got, lost);
		}

		/// <summary>Events of all documents (the add-in passes a null Document).</summary>
		public DocumentEvents get_DocumentEvents(Document Document)
		{
			return document_events;
		}

		internal void RaiseDocumentOpened(Document d) { document_events.RaiseOpened(d); }
		internal void RaiseDocumentClosing(Document d) { document_events.RaiseClosing(d); }
		internal void RaiseDocumentSaved(Document d) { document_events.RaiseSaved(d); }

		/// <summary>
		/// Calls each handler; one that throws is reported and the rest still run, as an event
		/// sink's failure stays in the add-in in Visual Studio.
		/// </summary>
		internal static void Raise(Delegate handlers, params object[] args)
		{
			if (handlers == null)
				return;
			foreach (Delegate d in handlers.GetInvocationList())
				try
				{
					d.DynamicInvoke(args);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("VisualStudio: an event handler threw " + (e.InnerException ?? e));
				}
		}
	}

	[StandIn(typeof(EnvDTE.SolutionEvents), typeof(_dispSolutionEvents_Event))]
	public sealed class SolutionEvents
	{
		public event _dispSolutionEvents_OpenedEventHandler Opened;
		public event _dispSolutionEvents_BeforeClosingEventHandler BeforeClosing;
		public event _dispSolutionEvents_AfterClosingEventHandler AfterClosing;
		public event _dispSolutionEvents_RenamedEventHandler Renamed;

		internal void RaiseOpened() { Events.Raise(Opened); }
		internal void RaiseBeforeClosing() { Events.Raise(BeforeClosing); }
		internal void RaiseAfterClosing() { Events.Raise(AfterClosing); }
		internal void RaiseRenamed(string old_name) { Events.Raise(Renamed, old_name); }
	}

	[StandIn(typeof(EnvDTE.DTEEvents), typeof(_dispDTEEvents_Event))]
	public sealed class DTEEvents
	{
		public event _dispDTEEvents_OnStartupCompleteEventHandler OnStartupComplete;
		public event _dispDTEEvents_ModeChangedEventHandler ModeChanged;

		internal void RaiseOnStartupComplete() { Events.Raise(OnStartupComplete); }
		internal void RaiseModeChanged(vsIDEMode last_mode) { Events.Raise(ModeChanged, last_mode); }
	}

	[StandIn(typeof(EnvDTE.DocumentEvents), typeof(_dispDocumentEvents_Event))]
	public sealed class DocumentEvents
	{
		public event _dispDocumentEvents_DocumentOpenedEventHandler DocumentOpened;
		public event _dispDocumentEvents_DocumentClosingEventHandler DocumentClosing;
		public event _dispDocumentEvents_DocumentSavedEventHandler DocumentSaved;

		internal void RaiseOpened(Document d) { Events.Raise(DocumentOpened, Proxy.Wrap(d)); }
		internal void RaiseClosing(Document d) { Events.Raise(DocumentClosing, Proxy.Wrap(d)); }
		internal void RaiseSaved(Document d) { Events.Raise(DocumentSaved, Proxy.Wrap(d)); }
	}

	[StandIn(typeof(EnvDTE.CommandEvents), typeof(_dispCommandEvents_Event))]
	public sealed class CommandEvents
	{
		internal CommandEvents(string guid, int id)
		{
			Guid = guid;
			ID = id;
		}

		/// <summary>For the host: the command these events are about.</summary>
		public string Guid { get; private set; }
		public int ID { get; private set; }

		public event _dispCommandEvents_BeforeExecuteEventHandler BeforeExecute;

		/// <summary>args: Guid, ID, CustomIn, CustomOut, CancelDefault (by reference: each handler sees the last one's).</summary>
		internal void RaiseBeforeExecute(object[] args) { Events.Raise(BeforeExecute, args); }
	}

	[StandIn(typeof(EnvDTE.DebuggerEvents), typeof(_dispDebuggerEvents_Event))]
	public sealed class DebuggerEvents
	{
		public event _dispDebuggerEvents_OnExceptionThrownEventHandler OnExceptionThrown;
		public event _dispDebuggerEvents_OnExceptionNotHandledEventHandler OnExceptionNotHandled;
		public event _dispDebuggerEvents_OnEnterBreakModeEventHandler OnEnterBreakMode;

		/// <summary>An exception was thrown (handled: the program catches it).</summary>
		internal void RaiseException(bool handled, string type, string name, int code, string description)
		{
			object[] args = { type, name, code, description, dbgExceptionAction.dbgExceptionActionDefault };
			Events.Raise(handled ? (Delegate)OnExceptionThrown : OnExceptionNotHandled, args);
		}

		/// <summary>The debugger broke; how the handlers say to go on.</summary>
		internal dbgExecutionAction RaiseEnterBreakMode(dbgEventReason reason)
		{
			object[] args = { reason, dbgExecutionAction.dbgExecutionActionDefault };
			Events.Raise(OnEnterBreakMode, args);
			return (dbgExecutionAction)args[1];
		}
	}

	[StandIn(typeof(EnvDTE.WindowEvents), typeof(_dispWindowEvents_Event))]
	public sealed class WindowEvents
	{
		public event _dispWindowEvents_WindowActivatedEventHandler WindowActivated;

		internal void RaiseWindowActivated(Window got, Window lost) { Events.Raise(WindowActivated, Proxy.Wrap(got), Proxy.Wrap(lost)); }
	}

	[StandIn(typeof(EnvDTE.TextEditorEvents), typeof(_dispTextEditorEvents_Event))]
	public sealed class TextEditorEvents
	{
		public event _dispTextEditorEvents_LineChangedEventHandler LineChanged;

		internal void RaiseLineChanged(object start, object end, int hint) { Events.Raise(LineChanged, Proxy.Wrap(start), Proxy.Wrap(end), hint); }
	}
}
