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
		// DocumentEvents per document they are about (null key: all documents).
		readonly List<DocumentEvents> document_events = new List<DocumentEvents>();

		// WindowEvents and TextEditorEvents per window / text document they are about (null: all).
		readonly List<WindowEvents> window_events = new List<WindowEvents>();
		readonly List<TextEditorEvents> text_editor_events = new List<TextEditorEvents>();
		// CommandEvents per command they are about (null GUID: all commands).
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

		/// <summary>Events of the command with that GUID and ID, or of all commands when Guid is null.</summary>
		public CommandEvents get_CommandEvents(string Guid, int ID)
		{
			lock (command_events)
			{
				foreach (CommandEvents e in command_events)
					if (string.Equals(e.Guid, Guid, StringComparison.OrdinalIgnoreCase) && (Guid == null || e.ID == ID))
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
					if (e.Guid == null || string.Equals(e.Guid, c.Guid, StringComparison.OrdinalIgnoreCase) && e.ID == c.ID)
						r.Add(e);
			object[] args = { c.Guid, c.ID, custom_in, custom_out, false };
			foreach (CommandEvents e in r)
				e.RaiseBeforeExecute(args);
			return (bool)args[4];
		}

		/// <summary>Events of one window, or of all when WindowFilter is null.</summary>
		public WindowEvents get_WindowEvents(Window WindowFilter)
		{
			lock (window_events)
			{
				foreach (WindowEvents e in window_events)
					if (e.Window == WindowFilter)
						return e;
				WindowEvents n = new WindowEvents(WindowFilter);
				window_events.Add(n);
				return n;
			}
		}

		/// <summary>Events of one text document, or of all when TextDocumentFilter is null.</summary>
		public TextEditorEvents get_TextEditorEvents(object TextDocumentFilter)
		{
			lock (text_editor_events)
			{
				foreach (TextEditorEvents e in text_editor_events)
					if (e.TextDocument == TextDocumentFilter)
						return e;
				TextEditorEvents n = new TextEditorEvents(TextDocumentFilter);
				text_editor_events.Add(n);
				return n;
			}
		}

		/// <summary>The text of a document changed from start to end (the end of the new text).</summary>
		internal void RaiseLineChanged(TextDocument document, int start, int end, vsTextChanged hint)
		{
			List<TextEditorEvents> r = new List<TextEditorEvents>();
			lock (text_editor_events)
				foreach (TextEditorEvents e in text_editor_events)
					if (e.TextDocument == null || Proxy.Unwrap(e.TextDocument) == document)
						r.Add(e);
			foreach (TextEditorEvents e in r)
				e.RaiseLineChanged(new TextPoint(document, start), new TextPoint(document, end), (int)hint);
		}

		/// <summary>A window got the focus (lost: the one that had it, or null).</summary>
		internal void RaiseWindowActivated(Window got, Window lost)
		{
			List<WindowEvents> r = new List<WindowEvents>();
			lock (window_events)
				foreach (WindowEvents e in window_events)
					if (e.Window == null || e.Window == got || e.Window == lost)
						r.Add(e);
			foreach (WindowEvents e in r)
				e.RaiseWindowActivated(got, lost);
		}

		/// <summary>Events of one document, or of all when Document is null.</summary>
		public DocumentEvents get_DocumentEvents(Document Document)
		{
			lock (document_events)
			{
				foreach (DocumentEvents e in document_events)
					if (e.Document == Document)
						return e;
				DocumentEvents n = new DocumentEvents(Document);
				document_events.Add(n);
				return n;
			}
		}

		internal void RaiseDocumentOpened(Document d)
		{
			foreach (DocumentEvents e in For(d))
				e.RaiseOpened(d);
		}

		internal void RaiseDocumentClosing(Document d)
		{
			foreach (DocumentEvents e in For(d))
				e.RaiseClosing(d);
		}

		internal void RaiseDocumentSaved(Document d)
		{
			foreach (DocumentEvents e in For(d))
				e.RaiseSaved(d);
		}

		List<DocumentEvents> For(Document d)
		{
			List<DocumentEvents> r = new List<DocumentEvents>();
			lock (document_events)
				foreach (DocumentEvents e in document_events)
					if (e.Document == null || e.Document == d)
						r.Add(e);
			return r;
		}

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
		internal DocumentEvents(Document document)
		{
			Document = document;
		}

		/// <summary>For the host: the document these events are about (null: all).</summary>
		public Document Document { get; private set; }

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

		/// <summary>For the host: the command these events are about (null GUID: all).</summary>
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

		/// <summary>An exception was thrown (handled: the program catches it); what the handlers answered.</summary>
		internal dbgExceptionAction RaiseException(bool handled, string type, string name, int code, string description)
		{
			object[] args = { type, name, code, description, dbgExceptionAction.dbgExceptionActionDefault };
			Events.Raise(handled ? (Delegate)OnExceptionThrown : OnExceptionNotHandled, args);
			return (dbgExceptionAction)args[4];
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
		internal WindowEvents(Window window)
		{
			Window = window;
		}

		/// <summary>For the host: the window these events are about (null: all).</summary>
		public Window Window { get; private set; }

		public event _dispWindowEvents_WindowActivatedEventHandler WindowActivated;

		internal void RaiseWindowActivated(Window got, Window lost) { Events.Raise(WindowActivated, Proxy.Wrap(got), Proxy.Wrap(lost)); }
	}

	[StandIn(typeof(EnvDTE.TextEditorEvents), typeof(_dispTextEditorEvents_Event))]
	public sealed class TextEditorEvents
	{
		internal TextEditorEvents(object text_document)
		{
			TextDocument = text_document;
		}

		/// <summary>For the host: the text document these events are about (null: all).</summary>
		public object TextDocument { get; private set; }

		public event _dispTextEditorEvents_LineChangedEventHandler LineChanged;

		internal void RaiseLineChanged(object start, object end, int hint) { Events.Raise(LineChanged, Proxy.Wrap(start), Proxy.Wrap(end), hint); }
	}
}
