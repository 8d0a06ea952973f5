// Stand-in for Visual Studio's automation events (EnvDTE.Events, SolutionEvents, DocumentEvents):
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

		public Events()
		{
			SolutionEvents = new SolutionEvents();
			DTEEvents = new DTEEvents();
		}

		public SolutionEvents SolutionEvents { get; private set; }
		public DTEEvents DTEEvents { get; private set; }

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
}
