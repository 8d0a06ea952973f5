// Stand-in for Visual Studio's automation events (EnvDTE.Events, SolutionEvents, DocumentEvents,
// DTEEvents, WindowEvents, TextEditorEvents):
// not Visual Studio, a plain replacement so the add-in runs. The events are plain C# events,
// raised by the stand-in's Solution and Documents when they really open and close.
// DTEEvents: startup complete (raised by the start) and mode changed (by Dte.ChangeMode).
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

		public Events()
		{
			SolutionEvents = new SolutionEvents();
			DTEEvents = new DTEEvents();
		}

		public SolutionEvents SolutionEvents { get; private set; }
		public DTEEvents DTEEvents { get; private set; }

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

		internal void RaiseOpened(Document d) { Events.Raise(DocumentOpened, Proxy.Wrap(d)); }
		internal void RaiseClosing(Document d) { Events.Raise(DocumentClosing, Proxy.Wrap(d)); }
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
