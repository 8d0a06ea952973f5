/*
 * Connects DTE document and solution events to handlers on the SmallCommands extension, held in
 * flipper. It only subscribes and unsubscribes those handlers, offers an on/off command and an
 * options page, and reports a troubleshooter problem when flipper can't be found.
 */
namespace SmartHelp3.SmallCommandsExtension
{
	[
	Guide("...AutoOpenHeader.html"),
	CPP, MCPP,
	InitPriority(InitPriorityAttribute.RELATIVE.AFTER, typeof(SmallCommandsExtension.SmallCommands)),
	Done()
	]
sealed class AutoOpenHeader : SmartHelpExtension
	{
		/// <summary>
		/// Kept in fields because DTE event objects stop raising events once their wrapper is
		/// collected; OnDisconnection also detaches through them.
		/// </summary>
		EnvDTE.DocumentEvents document_events;
		EnvDTE.SolutionEvents solution_events;
		internal SmallCommandsExtension.SmallCommands flipper;
	
		#region Constructor
		private AutoOpenHeader()
		{
		}
		#endregion

		#region SmartHelpExtension overrides
		/// <summary>
		/// Finds flipper and hands it the document and solution events: opening a source opens its
		/// header (and the reverse), closing one closes the other, as its settings say.
		/// </summary>
		protected internal override void OnConnection(Extensibility.ext_ConnectMode connect_mode)
		{
			flipper = (SmallCommandsExtension.SmallCommands)FindExtension(typeof(SmallCommandsExtension.SmallCommands));
			// Without flipper nothing is subscribed, so both event fields stay null and
			// OnDisconnection skips both blocks.
			if (flipper == null)
				return;
			document_events = Globals.app.Events.get_DocumentEvents(null);
			document_events.DocumentOpened += new EnvDTE._dispDocumentEvents_DocumentOpenedEventHandler(flipper.OnDocumentOpened);
			document_events.DocumentClosing += new EnvDTE._dispDocumentEvents_DocumentClosingEventHandler(flipper.OnDocumentClosing);
			solution_events = Globals.app.Events.SolutionEvents;
			solution_events.Opened += new EnvDTE._dispSolutionEvents_OpenedEventHandler(flipper.OnSolutionOpened);
			solution_events.BeforeClosing += new EnvDTE._dispSolutionEvents_BeforeClosingEventHandler(flipper.OnSolutionBeforeClosing);
			solution_events.AfterClosing += new EnvDTE._dispSolutionEvents_AfterClosingEventHandler(flipper.OnSolutionAfterClosing);
		}
		protected internal override void OnDisconnection(Extensibility.ext_DisconnectMode remove_mode)
		{
			if (document_events != null)
			{
				// A new delegate over the same target and method equals the one that was added, so
				// -= removes it.
				document_events.DocumentOpened -= new EnvDTE._dispDocumentEvents_DocumentOpenedEventHandler(flipper.OnDocumentOpened);
				document_events.DocumentClosing -= new EnvDTE._dispDocumentEvents_DocumentClosingEventHandler(flipper.OnDocumentClosing);
				document_events = null;
			}
			if (solution_events != null)
			{
				solution_events.Opened -= new EnvDTE._dispSolutionEvents_OpenedEventHandler(flipper.OnSolutionOpened);
				solution_events.BeforeClosing -= new EnvDTE._dispSolutionEvents_BeforeClosingEventHandler(flipper.OnSolutionBeforeClosing);
				solution_events.AfterClosing -= new EnvDTE._dispSolutionEvents_AfterClosingEventHandler(flipper.OnSolutionAfterClosing);
				solution_events = null;
			}
		}
		protected internal override SHCommand[] GetCommands()
		{
			return new SHCommand[]
			{
				new SHOnOffCommand("SHAutoOpenHeader", "...AutoOpenHeader.bmp", "AutoOpenHeader", "Enable/disable the AutoOpenHeader feature"),
			};
		}
		protected internal override Options[] GetOptions()
		{
			return new Options[]
			{
				new AutoOpenHeaderPage(this),
			};
		}
		protected override object OnUserNotify(string name, SmartHelpExtension source, object param)
		{
			switch (name)
			{
				case "MsgTroubleshooter_GetProblems":
					// Reports only while the feature is enabled and flipper is missing; every
					// other message name returns null.
					return enabled && flipper == null ? "Internal error: flipper not found!" : null;
			}
			return null;
		}
		#endregion
	}
}
