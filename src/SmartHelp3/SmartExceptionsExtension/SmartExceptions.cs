/*
 * Watches the debugger inside Visual Studio, logs each exception and breakpoint stop in a history
 * panel, and decides whether the debugger stays broken or runs on. While the setup panel is
 * enabled, ProcessException adds a history row and leaves it in pending_exception. The next
 * OnEnterBreakMode fills in that row's source position and locals, then asks GetAction, which
 * checks the saved user rules and then the per-exception state table. Per-solution data is loaded
 * in OnSolutionOpened and written by Save through SaveFile chunks; a global chunk holds the
 * default "disable all" setting. Source files are scanned for "// #" comment commands whenever
 * they are opened or saved, and a background thread installs the registry patch once sdm2.dll is
 * loaded.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Collections;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;

using eldanix;

using EnvDTE;
using Extensibility;
using SmartHelp3;

namespace SmartHelp3.SmartExceptionsExtension {
	[Guide("...SmartExceptions.html")]

	[Experimental          ]
	[NewFrontButtonGroup   ("SmartExceptions")]

	sealed partial class SmartExceptions: SmartHelpExtension {
		/// <summary>
		/// Per-solution chunk holding the history rows, the row counter, the exception state table,
		/// the user rules, the parsed comment blocks and the disabled flag.
		/// </summary>
		[Serializable]
		private class SaveFile_SmartExceptionsExtension: Chunk {
			/// <summary>
			/// Starts as an empty array rather than null, so the history loop in OnSolutionOpened
			/// works on a chunk that was just created.
			/// </summary>
			public SmartExceptionsHistory.HistoryLine[] history = new SmartExceptionsHistory.HistoryLine[0];
			public int last_no = 0;
			/// <summary>
			/// Keyed by exception name + "$" + code in lowercase hex. Each int value packs the
			/// handled and unhandled states in its high word; GetAction shows how they are read.
			/// </summary>
			public Hashtable exceptions_state = null;
			/// <summary>
			/// Null means there are no user rules, and GetAction then goes straight to the state
			/// table.
			/// </summary>
			public SmartExceptionsSetup.ExceptionData2[] exceptions = null;
			/// <summary>
			/// Replaced on each parse, so it holds the blocks last stored. OnDocumentOpened hands
			/// this list to the setup panel as the old list, next to the new one.
			/// </summary>
			public ExceptionBlock[] exception_blocks = null;
			public bool disabled = false;

			/// <summary>
			/// A new chunk starts with the global "disable by default" setting. If reading the
			/// global chunk fails, disabled stays false.
			/// </summary>
			private SaveFile_SmartExceptionsExtension() {
				try {
					using(SaveFile sf= new SaveFile(true)) {
						SaveFile_Global_SmartExceptionsExtension s= sf.GetChunk(typeof(SaveFile_Global_SmartExceptionsExtension)) as SaveFile_Global_SmartExceptionsExtension;

						disabled = s.disable_by_default;
					}
				}
				catch(Exception) {
				}
			}
		}
		/// <summary>
		/// Not tied to a solution. OnSolutionOpened writes it; solution closing and the
		/// per-solution chunk's constructor read it.
		/// </summary>
		[Serializable]
		private class SaveFile_Global_SmartExceptionsExtension: Chunk {
			public bool disable_by_default = false;

			private SaveFile_Global_SmartExceptionsExtension() {
			}
		}

		protected internal override Options[] GetOptions() {
			return new Options[] { new SmartExceptionsPage(this) };
		}

		/// <summary>
		/// Answers the troubleshooter only when the feature is on, a solution is open and the patch
		/// thread has not yet finished patching. Any other query, or any other state, gives null.
		/// </summary>
		protected override object OnUserNotify(string name, SmartHelpExtension source, object param) {
			switch(name) {
				case "MsgTroubleshooter_GetProblems":
					if (enabled && Globals.app.Solution != null && Globals.app.Solution.IsOpen && !fully_patched) {
						return
							"At this point, all patches should already be completely installed. Please reload solution or VS.NET. If this problem persists, " +
							"please contact me.";
					}

					break;
			}

			return null;
		}

// SmartExceptions' commands
		protected internal override SHCommand[] GetCommands() {
			// Loads the [SaveInRegistry] fields first, so history_visible and setup_visible
			// already hold their saved values when they become the commands' initial checked
			// states below.
			RegistryStore.Restore(this);

			return new SHCommand[] {
				/*0*/ new SHOnOffCommand("SHSmartExceptions", "...SmartExceptions.bmp", "SmartExceptions", "Enable/disable the SmartExceptions feature"),
				/*1*/ new SHBoolCommand("SHSmartExceptionsHistory", "...SmartExceptionsHistory.bmp", "SmartExceptions History", "Show/hide the SmartExceptions's history tool window", history_visible),
				/*2*/ new SHBoolCommand("SHSmartExceptionsSetup", "...SmartExceptionsSetup.bmp", "SmartExceptions Setup", "Show/hide the SmartExceptions' setup tool window", setup_visible)
			};
		}

		/// <summary>
		/// Copies the command's checked state into the registry-saved field and applies it to the
		/// matching tool window.
		/// </summary>
		protected internal override void OnExecuteCommand(SHCommand command, object param_in, ref object param_out) {
			switch(command.name) {
				case "SHSmartExceptionsHistory":		//	history command
					history_visible= ((SHBoolCommand)command).@checked;
					toolwnd_history.Visible= history_visible;
					break;
				case "SHSmartExceptionsSetup":		//	setup command
					setup_visible= ((SHBoolCommand)command).@checked;
					toolwnd_setup.Visible= setup_visible;
					break;
			}
		}

		/// <summary>
		/// While the feature is off, both window commands report Unsupported. Every other command
		/// is left to the base class.
		/// </summary>
		protected internal override vsCommandStatus OnQueryCommandStatus(SHCommand command) {
			switch(command.name) {
				case "SHSmartExceptionsHistory":		//	history command
				case "SHSmartExceptionsSetup":		//	setup command
					return enabled? vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported: vsCommandStatus.vsCommandStatusUnsupported;
			}

			return base.OnQueryCommandStatus(command);
		}

		/// <summary>Where Visual Studio keeps the tool windows' place and size.</summary>
		private const string history_guid= "{86A07482-31A8-4B69-A306-38AC7E1C653F}";
		private const string setup_guid= "{8FF3BDB4-2848-4587-8779-726C0FF64ACE}";

		/// <summary>
		/// A picture that cannot be made leaves its tool window's tab without an icon.
		/// </summary>
		private SmartExceptions() {
			// Hooks three IDE commands before they run. Debug.Exceptions is replaced by the setup
			// panel, Debug.Start clears the run-to position, and Debug.RunToCursor records it.
			events= new Event[] {
				new Event("Debug.Exceptions", new _dispCommandEvents_BeforeExecuteEventHandler(OnDebugExceptions)),
				new Event("Debug.Start", new _dispCommandEvents_BeforeExecuteEventHandler(ClearRunToInformation)),
				new Event("Debug.RunToCursor", new _dispCommandEvents_BeforeExecuteEventHandler(SetRunToInformation))
			};

			// Each icon is loaded in its own try block, so a failure with one icon does not cost
			// the other.
			try {
				using(System.Drawing.Bitmap bmp= SmartHelp.LoadBitmap(null, "...SmartExceptionsHistory.bmp"))
					history_icon= SmartHelp.CreatePicture(bmp);
			}
			catch(Exception) {
			}
			try {
				using(System.Drawing.Bitmap bmp= SmartHelp.LoadBitmap(null, "...SmartExceptionsSetup.bmp"))
					setup_icon= SmartHelp.CreatePicture(bmp);
			}
			catch(Exception) {
			}
		}

		/// <summary>
		/// Hosts the history and setup panels in tool windows, follows the IDE's, the debugger's and
		/// the commands' events and starts the thread that patches the debugger. At Visual Studio's
		/// start the windows are shown once the start is complete; connected later, at once, and a
		/// solution already open is loaded.
		/// </summary>
		protected internal override void OnConnection(ext_ConnectMode connect_mode) {
			object docobj= null;
			// CreateToolWindow creates the host control and returns it through docobj; the panel
			// is then placed inside that host.
			toolwnd_history= Globals.app.Windows.CreateToolWindow(Globals.addin, "SmartHelp3.ToolWindowHost", "SmartExceptions History", history_guid, ref docobj);
			toolobj_history= (ToolWindowHost)docobj;
			seh= new SmartExceptionsHistory();
			toolobj_history.HostControl(seh);
			if (history_icon != null)
				toolwnd_history.SetTabPicture(history_icon);

			// Reset before the second CreateToolWindow call, so its result is not confused with
			// the first window's host.
			docobj= null;
			toolwnd_setup= Globals.app.Windows.CreateToolWindow(Globals.addin, "SmartHelp3.ToolWindowHost", "SmartExceptions Setup", setup_guid, ref docobj);
			toolobj_setup= (ToolWindowHost)docobj;
			ses= new SmartExceptionsSetup(this);
			toolobj_setup.HostControl(ses);
			if (setup_icon != null)
				toolwnd_setup.SetTabPicture(setup_icon);

			// Each command is looked up by name, and its CommandEvents object is kept in e._event.
			// That keeps the event source referenced while the handler is attached and lets
			// OnDisconnection detach it.
			foreach(Event e in events) {
				Command command= Globals.app.Commands.Item(e.name, -1);
				e._event= Globals.app.Events.get_CommandEvents(command.Guid, command.ID);
				e._event.BeforeExecute+= e.func;
			}

			dte_events= Globals.app.Events.DTEEvents;
			dte_events.OnStartupComplete+= new _dispDTEEvents_OnStartupCompleteEventHandler(OnStartupComplete);
			dte_events.ModeChanged+= new _dispDTEEvents_ModeChangedEventHandler(OnModeChanged);
			solution_events= Globals.app.Events.SolutionEvents;
			solution_events.Opened+= new _dispSolutionEvents_OpenedEventHandler(OnSolutionOpened);
			solution_events.BeforeClosing+= new _dispSolutionEvents_BeforeClosingEventHandler(OnSolutionBeforeClosing);
			debugger_events= Globals.app.Events.DebuggerEvents;
			debugger_events.OnExceptionThrown+= new _dispDebuggerEvents_OnExceptionThrownEventHandler(OnExceptionThrown);
			debugger_events.OnExceptionNotHandled+= new _dispDebuggerEvents_OnExceptionNotHandledEventHandler(OnExceptionNotHandled);
			debugger_events.OnEnterBreakMode+= new _dispDebuggerEvents_OnEnterBreakModeEventHandler(OnEnterBreakMode);
			document_events= Globals.app.Events.get_DocumentEvents(null);
			document_events.DocumentOpened+= new _dispDocumentEvents_DocumentOpenedEventHandler(OnDocumentOpened);
			document_events.DocumentSaved+= new _dispDocumentEvents_DocumentSavedEventHandler(OnDocumentSaved);

			// The Opened event does not fire for a solution that is already open when the add-in
			// connects, so it is loaded here.
			if (Globals.app.Solution.IsOpen)
				OnSolutionOpened();
			// When loaded at IDE startup, the windows wait for the OnStartupComplete event;
			// otherwise their saved visibility is applied at once.
			if (connect_mode != ext_ConnectMode.ext_cm_Startup)
				OnStartupComplete();

			thread= new System.Threading.Thread(new ThreadStart(SmartExceptions_thread));
			thread.Name= "SmartHelpExtension_SmartExceptions";
			// As a background thread it does not keep the process alive if sdm2.dll never loads.
			thread.IsBackground= true;
			thread.Start();
		}

		/// <summary>
		/// Stops the patch thread if it still waits for the debugger, takes the patch back, keeps
		/// the open solution's state and the panels' settings, and closes the tool windows.
		/// </summary>
		protected internal override void OnDisconnection(ext_DisconnectMode remove_mode) {
			// Copied to a local because the patch thread sets the field to null itself once it has
			// patched.
			System.Threading.Thread t= thread;
			if (t != null) {
				t.Abort();
				// Waits at most 100 ms for the aborted thread to end.
				t.Join(100);
				thread= null;
			}
			if (fully_patched) {
				// Removed with the same module, import and function that SmartExceptions_thread
				// patched.
				APIPatcher.APIChain.Unpatch("sdm2.dll", "advapi32.dll", "RegQueryValueExA", new APIPatcher.PatchFunction(patchedRegQueryValueExA));
				fully_patched= false;
			}

			if (document_events != null) {
				document_events.DocumentSaved-= new _dispDocumentEvents_DocumentSavedEventHandler(OnDocumentSaved);
				document_events.DocumentOpened-= new _dispDocumentEvents_DocumentOpenedEventHandler(OnDocumentOpened);
				document_events= null;
			}
			if (debugger_events != null) {
				debugger_events.OnEnterBreakMode-= new _dispDebuggerEvents_OnEnterBreakModeEventHandler(OnEnterBreakMode);
				debugger_events.OnExceptionNotHandled-= new _dispDebuggerEvents_OnExceptionNotHandledEventHandler(OnExceptionNotHandled);
				debugger_events.OnExceptionThrown-= new _dispDebuggerEvents_OnExceptionThrownEventHandler(OnExceptionThrown);
				debugger_events= null;
			}
			if (solution_events != null) {
				solution_events.BeforeClosing-= new _dispSolutionEvents_BeforeClosingEventHandler(OnSolutionBeforeClosing);
				solution_events.Opened-= new _dispSolutionEvents_OpenedEventHandler(OnSolutionOpened);
				solution_events= null;
			}
			if (dte_events != null) {
				dte_events.ModeChanged-= new _dispDTEEvents_ModeChangedEventHandler(OnModeChanged);
				dte_events.OnStartupComplete-= new _dispDTEEvents_OnStartupCompleteEventHandler(OnStartupComplete);
				dte_events= null;
			}
			foreach(Event e in events) {
				if (e._event != null) {
					e._event.BeforeExecute-= e.func;
					e._event= null;
				}
			}

			// Saves before the panels are cleaned up, because Save reads the history list and the
			// setup panel.
			if (solution_loaded) {
				Save(false);
				solution_loaded= false;
			}
			if (ses != null)
				ses.Cleanup();
			if (seh != null)
				seh.Cleanup();

			if (toolwnd_history != null)
				toolwnd_history.Close(vsSaveChanges.vsSaveChangesNo);
			if (toolwnd_setup != null)
				toolwnd_setup.Close(vsSaveChanges.vsSaveChangesNo);
			toolwnd_history= toolwnd_setup= null;
			toolobj_history= toolobj_setup= null;
			seh= null;
			ses= null;
		}

		//	restore windows state
		private void OnStartupComplete() {
			// Visibility is applied only when both windows exist. Exceptions thrown while showing
			// them are ignored.
			try {
				if (toolwnd_history != null && toolwnd_setup != null) {
					toolwnd_history.Visible= history_visible;
					toolwnd_setup.Visible= setup_visible;
				}
			}
			catch(Exception) {
			}
		}

		/// <summary>
		/// On entering debug mode, clears the history if the panel asks for that, and saves on
		/// every mode change while a solution is loaded. Any failure, for example a panel that is
		/// not created yet, is swallowed.
		/// </summary>
		private void OnModeChanged(vsIDEMode last_mode) {
			try {
				if (seh.clear_on_run && Globals.app.Mode == vsIDEMode.vsIDEModeDebug) {
					seh.menu_clear_Click(this, null);
				}

				if (solution_loaded) {
					Save(false);
				}
			}
			catch(Exception) {
			}
		}

		private void OnSolutionOpened() {
			try {
				// store DISABLE_ALL STATE AS GLOBAL (AKA FOR NEW SOLUTIONS) STATE
				using(SaveFile sf= new SaveFile()) {
					SaveFile_Global_SmartExceptionsExtension s= sf.GetChunk(typeof(SaveFile_Global_SmartExceptionsExtension)) as SaveFile_Global_SmartExceptionsExtension;

					s.disable_by_default= ses.disable_all.Checked;
				}

				seh.Enabled= true;
				ses.Enabled= true;

				// Clears the list before the saved rows are added, so rows from an earlier
				// solution do not stay.
				seh.menu_clear_Click(this, null);

				// open solution for existing (AKA RESTORE FROM FILE) state
				using(SaveFile sf= new SaveFile(SmartHelp.GetSaveFile(), true)) {
					SaveFile_SmartExceptionsExtension s= sf.GetChunk(typeof(SaveFile_SmartExceptionsExtension)) as SaveFile_SmartExceptionsExtension;

					// history
					if (seh.persist) {
						foreach(SmartExceptionsHistory.HistoryLine line in s.history) {
							ListViewItem item= new ListViewItem(line.history);
							item.Tag= line;

							seh.list.Items.Add(item);
						}

						seh.last_no= s.last_no;
					}

					// setup
					ses.SetExceptionsState(s.exceptions_state);
					// A deep copy, so edits made in the setup panel do not change the arrays held
					// in the chunk.
					ses.ReplaceExceptions(Utils.DeepArrayCopy(s.exceptions) as SmartExceptionsSetup.ExceptionData2[]);
					seh.Enabled= !s.disabled;
					ses.Enabled= !s.disabled;
					ses.disable_all.Checked= s.disabled;
				}

				// Set only after the whole load succeeds. Mode changes and disconnection save only
				// while this flag is true.
				solution_loaded= true;
			}
			catch(Exception) {
			}
		}

		/// <summary>
		/// The flag is cleared first, then the solution is saved while the lists still hold its
		/// data, and only then are the lists cleared and the panels disabled.
		/// </summary>
		private void OnSolutionBeforeClosing() {
			try {
				solution_loaded= false;

				// save data for current solution
				Save(true);

				// clear lists
				seh.menu_clear_Click(this, null);
				seh.Enabled= false;

				// clear exceptions state
				ses.ResetExceptionsState();
				ses.Enabled= false;

				// restore global data
				using(SaveFile sf= new SaveFile(true)) {
					SaveFile_Global_SmartExceptionsExtension s= sf.GetChunk(typeof(SaveFile_Global_SmartExceptionsExtension)) as SaveFile_Global_SmartExceptionsExtension;

					ses.disable_all.Checked= s.disable_by_default;
				}
			}
			catch(Exception) {
			}
		}

		/// <summary>
		/// Writes the history rows, the counter, the state table and the disabled flag into the
		/// solution's chunk. The rules stored are whatever ReplaceExceptions returns: closing
		/// passes null, and every other save passes DONT_REPLACE_EXCEPTIONS.
		/// </summary>
		private void Save(bool clear_exceptions) {
			// save history list, last_no and exceptions state
			try {
				using(SaveFile sf= new SaveFile(SmartHelp.GetSaveFile())) {
					SaveFile_SmartExceptionsExtension s= sf.GetChunk(typeof(SaveFile_SmartExceptionsExtension)) as SaveFile_SmartExceptionsExtension;

					// save main list box
					s.history= new SmartExceptionsHistory.HistoryLine[seh.list.Items.Count];
					for (int i= 0; i < seh.list.Items.Count; i++) {
						ListViewItem item= seh.list.Items[i];

						// The row's own HistoryLine is stored, with its text refreshed from the
						// row's current sub-items.
						s.history[i]			= (SmartExceptionsHistory.HistoryLine)item.Tag;
						s.history[i].history	= new string[item.SubItems.Count];

						for (int j= 0; j < item.SubItems.Count; j++)
							s.history[i].history[j]= item.SubItems[j].Text;
					}

					s.last_no= seh.last_no;

					// save exceptions state
					s.exceptions_state= ses.GetExceptionsState();
					s.exceptions= ses.ReplaceExceptions(clear_exceptions? null: SmartExceptionsSetup.DONT_REPLACE_EXCEPTIONS);

					// disabled state
					s.disabled= !ses.Enabled;
				}
			}
			catch(Exception) {
			}
		}

		/// <summary>
		/// Thrown exceptions are passed on as handled = true.
		/// </summary>
		private void OnExceptionThrown(string exception_type, string name, int code, string description, ref dbgExceptionAction action) {
			ProcessException(exception_type, name, code, description, true, ref action);
		}

		/// <summary>
		/// Unhandled exceptions are passed on as handled = false.
		/// </summary>
		private void OnExceptionNotHandled(string exception_type, string name, int code, string description, ref dbgExceptionAction action) {
			ProcessException(exception_type, name, code, description, false, ref action);
		}

		/// <summary>
		/// When the setup panel is disabled, returns without changing action, so the debugger's own
		/// choice stands.
		/// </summary>
		private void ProcessException(string exception_type, string name, int code, string description, bool handled, ref dbgExceptionAction action) {
			if (!ses.Enabled)
				return;

			try {
			// Process exception
				// shorten long .net exception type name
				Object desc= exception_type;
				// desc is passed by reference and may come back as a shorter form of the type
				// name, which is used in the row's caption.
				short_exception_type.GetTransparent(desc, ref desc);

				// history
				pending_exception= seh.AddItem(name + " (" + desc.ToString() + ")", code, Globals.app.Debugger.CurrentThread.ID, handled? "yes": "no", "default", Globals.app.Debugger.CurrentStackFrame.FunctionName, "?", description.Replace("\n", " ").Replace("  ", " "));
				pending_exception.Tag= new SmartExceptionsHistory.HistoryLine(name, code, handled);
				(pending_exception.Tag as SmartExceptionsHistory.HistoryLine).function_name= Globals.app.Debugger.CurrentStackFrame.FunctionName;
			}
			catch(Exception) {
			}
			finally {
				// Set in finally, so the debugger gets Continue here even if logging fails.
				// Whether it stays broken is settled later in OnEnterBreakMode.
				action= dbgExceptionAction.dbgExceptionActionContinue;
			}
		}

		/// <summary>
		/// Completes the pending row: freezes the current thread, finds the source line, gets the
		/// action, removes the row if the rule asks, captures locals, then writes the outcome into
		/// the row's command cell.
		/// </summary>
		private void OnEnterBreakMode(dbgEventReason reason, ref dbgExecutionAction action) {
			if (!ses.Enabled)
				return;

			// IDE break was exterior to the debugged application (e.g. user clicked on a break-all button)
			action= dbgExecutionAction.dbgExecutionActionDefault;

			// break due to a breakpoint
			if (pending_exception == null && Globals.app.Debugger.BreakpointLastHit != null) {
				Breakpoint breakpoint= Globals.app.Debugger.BreakpointLastHit;

				pending_exception= seh.AddItem("Breakpoint", 0, Globals.app.Debugger.CurrentThread.ID, "-", "broken", Globals.app.Debugger.CurrentStackFrame.FunctionName, "line " + breakpoint.FileLine + " in document " + Path.GetFileName(breakpoint.File), "-");

				SmartExceptionsHistory.HistoryLine line= new SmartExceptionsHistory.HistoryLine("BreakPoint", 0, true);
				pending_exception.Tag= line;

				line.function_name= Globals.app.Debugger.CurrentStackFrame.FunctionName;
				line.breakpoint= true;
				line.filename= breakpoint.File;
				line.line= breakpoint.FileLine;
			}

			SmartExceptionsHistory.HistoryLine pending_history_line;
			ListViewItem.ListViewSubItem pending_command;
			try {
				pending_history_line= null;
				pending_command= null;

				// the one's who broke inside the debugged application
				if (pending_exception != null) {
					pending_history_line= pending_exception.Tag as SmartExceptionsHistory.HistoryLine;
					// Kept so the chosen action can be written into this cell after the thread is
					// released.
					pending_command= pending_exception.SubItems[6];

				// get the info from the debugger
					try {
					// freeze the current thread
						Globals.app.Debugger.CurrentThread.Freeze();

					// find source at breaking point
						if (pending_history_line == null || !pending_history_line.breakpoint) {
							// Debug.ShowNextStatement makes the editor show the stop point, so the
							// active document and its selection give the file and the 1-based
							// line.
							try {
								// jump to where the debugger says i broke
								Globals.app.ExecuteCommand("Debug.ShowNextStatement", "");

								// get position info
								int line= (Globals.app.ActiveDocument.Object("TextDocument") as TextDocument).Selection.TopPoint.CreateEditPoint().Line;
								string filename= Globals.app.ActiveDocument.Name;

								// show position
								pending_exception.SubItems[8].Text= "line " + line + " in document " + filename;

								// continue with history
								if (pending_history_line != null) {
									pending_history_line.filename= filename;
									pending_history_line.line= line;
								}
							}
							catch(Exception) {
							}
						}

					// decide what action to take and read capture variables flag and log to history list
						bool capture_vars= true, dont_log= false;
						// capture_vars and dont_log start as true and false; GetAction changes
						// them only when a rule matches.
						action= GetAction(pending_history_line, ref capture_vars, ref dont_log);

					// delete history line if so needed
						if (dont_log) {
							// A row that is not logged has no locals captured. It is removed as
							// the last row in the list, and its number is given back to the
							// counter.
							capture_vars= false;

							seh.list.Items.RemoveAt(seh.list.Items.Count - 1);
							seh.last_no--;
						}

					// get state of variables
						try{
							if (capture_vars) {
								ArrayList vars= new ArrayList();
								// Each local is stored as "Type Name = Value", with "?" when the
								// debugger reports the value as not valid.
								foreach (Expression var in Globals.app.Debugger.CurrentStackFrame.Locals) {
									vars.Add(var.Type + " " + var.Name + " = " + (var.IsValidValue? var.Value: "?"));
								}
								if (pending_history_line != null) {
									pending_history_line.vars= vars.ToArray(typeof(string)) as string[];
								}
							}
						}
						catch(Exception) {
						}
					}
					catch(Exception) {
					}
					finally {
						// release the current thread
						pending_exception= null;
						// The pending row is cleared in finally, so the next break never reuses
						// it, and the frozen thread is thawed even if a step above failed.
						Globals.app.Debugger.CurrentThread.Thaw();
					}
				}
			//	{pending_exception != null}

			// display the action history's command
				if (pending_command != null) {
					// Only Default and Go are shown, as "broken" and "continued"; any other action
					// leaves the cell unchanged.
					switch(action) {
						case dbgExecutionAction.dbgExecutionActionDefault:
							pending_command.Text= "broken";
							break;
						case dbgExecutionAction.dbgExecutionActionGo:
							pending_command.Text= "continued";
							break;
					}
				}
			}
			catch(Exception) {
			}

			// clear "run to here" flag from previous time
			if (action == dbgExecutionAction.dbgExecutionActionGo && runto != null) {
				// Continuing clears a recorded run-to position.
				runto= null;
			}
		}

// "RUN TO HERE" EVENTS
		private void ClearRunToInformation(string guid, int id, object custom_in, object custom_out, ref bool cancel) {
			// A new debug start drops any recorded run-to position.
			runto= null;
		}

		private void SetRunToInformation(string guid, int id, object custom_in, object custom_out, ref bool cancel) {
			try {
				// Cleared first, so a failed lookup leaves no stale position.
				runto= null;

				// Records the active text document's name and the 1-based line at the top of its
				// selection. A document that is not a text document records nothing.
				TextDocument ds= Globals.app.ActiveDocument.Object("TextDocument") as TextDocument;
				if (ds != null)
					runto= new RunTo(ds.Parent.Name, ds.Selection.TopPoint.CreateEditPoint().Line);
			}
			catch(Exception) {
			}
		}

		/// <summary>
		/// Saving reparses the document the same way opening does, so edited comment commands take
		/// effect.
		/// </summary>
		private void OnDocumentSaved(Document document) {
			try {
				OnDocumentOpened(document);
			}
			catch(Exception) {}
		}

		/// <summary>
		/// Reads the whole text, parses the "// #" commands, stamps each block with the document
		/// name and sorts the blocks by start line. It then gives the setup panel the stored and
		/// the new lists and stores the new list in the solution's chunk.
		/// </summary>
		private void OnDocumentOpened(Document document) {
			try {
				TextDocument text= document.Object("TextDocument") as TextDocument;

				if (text != null) {
					// a) get text
					string source= text.StartPoint.CreateEditPoint().GetText(text.EndPoint);

					// b) get a 'parser' ;)
					ExceptionBlock[] block= ParseForSECommands(source);

					// c) set file name for blocks
					foreach (ExceptionBlock b in block)
						b.filename= document.Name;

					// d) sort blocks
					Array.Sort(block, new ExceptionBlock.StartLineComparer());

					// e) update blocks
					using(SaveFile sf= new SaveFile(SmartHelp.GetSaveFile())) {
						SaveFile_SmartExceptionsExtension s= sf.GetChunk(typeof(SaveFile_SmartExceptionsExtension)) as SaveFile_SmartExceptionsExtension;

						// 1) classify
						ses.SubmitSelectionExceptionsChanges(document.Name, s.exception_blocks, block);

						// 2) update
						s.exception_blocks= block;
					}
				}
			}
			catch(Exception) {		// we don't need hard error support here, just protect against 'text.StartPoint...' unusual states
			}
		}

		/// <summary>
		/// With no solution loaded, the checkbox state is recorded as the default. The return value
		/// tells the caller whether a solution is loaded.
		/// </summary>
		internal bool Process_disable_all_CheckedChanged(bool state) {
			// only set "disable all" state per global memory at runtime. when solution loads it will update according to its own saved sub-state
			if (!solution_loaded) {
				disable_by_default= state;
			}

			return solution_loaded;
		}

		/// <summary>
		/// Finds "// #" command comments and pairs openers with closers. An end command closes the
		/// open block that lies the given depth back, counting from the innermost. A command's line
		/// is the 1-based number of the line it is on (as the editor's): the count of line starts up
		/// to and including its first character.
		/// </summary>
		private ExceptionBlock[] ParseForSECommands(string source) {
			// start offsets of the lines
			ArrayList line_starts= new ArrayList(source.Length / 30);
			line_starts.Add(0);
			for (int pos= 0; pos < source.Length; pos++) {
				if (source[pos] == '\n')
					line_starts.Add(pos + 1);
			}

			// Each match is one command; the named groups say which command it is and hold its
			// pattern, attributes and depth.
			MatchCollection matches= smart_exceptions_commands_parser.Matches(source);
			ArrayList open_blocks= new ArrayList();
			ArrayList closed_blocks= new ArrayList();

			foreach (Match match in matches) {
				if (!match.Success)
					continue;

				// Each command is handled in its own try block, so a depth too large for int.Parse
				// skips only that command.
				try {
					string command= match.Groups["command"].Value;

					switch(command) {
						case "break_on_exception":
						case "continue_on_exception": {
							ExceptionBlock.TYPE type= command == "break_on_exception"? ExceptionBlock.TYPE.BREAK: ExceptionBlock.TYPE.CONTINUE;
							bool dont_log= false, capture_vars= true;

							// Attributes may appear in any order and may repeat; each one only
							// sets its flag.
							foreach (Capture attribute in match.Groups["begin_attribute"].Captures) {
								switch(attribute.Value) {
									case "don't_log":
									case "dont_log":
										dont_log= true;
										break;
									case "don't_capture_vars":
									case "dont_capture_vars":
										capture_vars= false;
										break;
								}
							}

							open_blocks.Add(new ExceptionBlock(type, match.Groups["begin_pattern"].Value, dont_log, capture_vars, Utils.lower_bound_index(line_starts, match.Index + 1)));
							break;
						}
						// Depth N closes the Nth open block counting back from the innermost. With
						// open [A, B, C], "-2" picks index 3 - 2 = 1, so B closes and [A, C] stay
						// open. A depth of 0, or one beyond the open count, does nothing.
						case "end_last_exception": {
							int depth= 1;
							CaptureCollection depths= match.Groups["end_depth"].Captures;
							if (depths.Count == 1)
								depth= int.Parse(depths[0].Value);

							if (depth >= 1 && depth <= open_blocks.Count) {
								ExceptionBlock block= open_blocks[open_blocks.Count - depth] as ExceptionBlock;
								block.end_line= Utils.lower_bound_index(line_starts, match.Index + 1);
								closed_blocks.Add(block);
								open_blocks.RemoveAt(open_blocks.Count - depth);
							}
							break;
						}
						// Counts back only over open blocks whose pattern text is exactly the
						// same. With open [X, Y, X], "-2 X" passes the inner X, then closes the
						// outer X at index 0. With no such block, or depth 0, nothing closes.
						case "end_exception": {
							int depth= 1;
							CaptureCollection depths= match.Groups["end_depth2"].Captures;
							if (depths.Count == 1)
								depth= int.Parse(depths[0].Value);

							string pattern= match.Groups["end_pattern"].Value;
							if (depth >= 1) {
								for (int k= open_blocks.Count - 1; k >= 0; k--) {
									ExceptionBlock block= open_blocks[k] as ExceptionBlock;
									if (block.pattern == pattern && --depth == 0) {
										block.end_line= Utils.lower_bound_index(line_starts, match.Index + 1);
										closed_blocks.Add(block);
										open_blocks.RemoveAt(k);
										break;
									}
								}
							}
							break;
						}
					}
				}
				catch(Exception) {
				}
			}

			// blocks left open run to the end of the file
			closed_blocks.AddRange(open_blocks);
			// Blocks that were never closed keep the end_line of 0 set by their constructor.
			return closed_blocks.ToArray(typeof(ExceptionBlock)) as ExceptionBlock[];
		}

		/// <summary>
		/// Breakpoints and lines without a HistoryLine stay broken. Otherwise it reads the saved
		/// chunk, not the live panel: the first enabled rule that matches gives the action, then
		/// the state table is tried, and when nothing applies the debugger stays broken.
		/// </summary>
		private dbgExecutionAction GetAction(SmartExceptionsHistory.HistoryLine line, ref bool capture_vars, ref bool dont_log) {
			if (line == null)
				return dbgExecutionAction.dbgExecutionActionDefault;

			if (line.breakpoint)
				return dbgExecutionAction.dbgExecutionActionDefault;

			using(SaveFile sf= new SaveFile(SmartHelp.GetSaveFile(), true)) {
				SaveFile_SmartExceptionsExtension s= sf.GetChunk(typeof(SaveFile_SmartExceptionsExtension)) as SaveFile_SmartExceptionsExtension;

				if (s == null)
					return dbgExecutionAction.dbgExecutionActionDefault;

				// user defined exceptions
				if (s.exceptions != null) {
					// Each rule examined sets capture_vars and dont_log. These are put back if no
					// rule matches, so only a matching rule's flags reach the caller.
					bool old_capture_vars= capture_vars, old_dont_log= dont_log;

					for (int i= 0; i < s.exceptions.Length; i++) {
						SmartExceptionsSetup.ExceptionData2 data= s.exceptions[i];

						if (data == null || !data.enabled)
							continue;

						capture_vars= data.capture_vars;
						dont_log= data.dont_log;

						switch(data.scope) {
							case SmartExceptionsSetup.SCOPE.FILE: {
								// Compares only the file name part, case-insensitively. A rule
								// with an empty file name never matches.
								string file= Path.GetFileName(data.scope_file);
								if (file.Length > 0 && CaseInsensitiveComparer.Default.Compare(file, line.filename) == 0 && IsPatternMatched(line.exception_name, data.wildcarded_name))
									return (dbgExecutionAction)data;
								break;
							}
							case SmartExceptionsSetup.SCOPE.CLASS:
								if (data.scope_class.Length > 0) {
									string function= line.function_name;
									// The class is the function name up to its last dot, compared
									// case-sensitively: "A.B.F" gives "A.B". A name with no dot
									// never matches.
									int dot= function.LastIndexOf('.');
									if (dot != -1 && function.Substring(0, dot) == data.scope_class && IsPatternMatched(line.exception_name, data.wildcarded_name))
										return (dbgExecutionAction)data;
								}
								break;
							case SmartExceptionsSetup.SCOPE.FUNCTION:
								if (data.scope_function.Length > 0 && line.function_name == data.scope_function && IsPatternMatched(line.exception_name, data.wildcarded_name))
									return (dbgExecutionAction)data;
								break;
							case SmartExceptionsSetup.SCOPE.SELECTION:
								// Uses the selection's own file, lines and pattern rather than the
								// rule's wildcarded name.
								if (CaseInsensitiveComparer.Default.Compare(data.selection.filename, line.filename) == 0 && Utils.Between(data.selection.start_line, line.line, data.selection.end_line) && IsPatternMatched(line.exception_name, data.selection.pattern))
									return (dbgExecutionAction)data;
								break;
						}
					}

					capture_vars= old_capture_vars;
					dont_log= old_dont_log;
				}

				// exceptions state
				if (s.exceptions_state != null) {
					object value;
					// For name "Foo" and code 26, the key is "Foo$1a".
					if (myHashtable.Get(s.exceptions_state, line.exception_name + "$" + line.exception_code.ToString("x"), out value)) {
						int state= (int)value;

						// Handled exceptions read the low byte of the high word, and unhandled
						// ones the high byte. For state 0x02010000 the high word is 0x0201, so
						// handled reads 0x01 and unhandled reads 0x02. Values other than BREAK and
						// CONTINUE fall through to the final default.
						switch((SmartExceptionsSetup.ExceptionData.STATE)(line.handled? Utils.LOBYTE(Utils.HIWORD(state)): Utils.HIBYTE(Utils.HIWORD(state)))) {
							case SmartExceptionsSetup.ExceptionData.STATE.BREAK:
								return dbgExecutionAction.dbgExecutionActionDefault;
							case SmartExceptionsSetup.ExceptionData.STATE.CONTINUE:
								return dbgExecutionAction.dbgExecutionActionGo;
						}
					}
				}

				return dbgExecutionAction.dbgExecutionActionDefault;
			}
		}

		/// <summary>
		/// Matches whole dot-separated segments, case-sensitively; a leading "*." and a trailing
		/// ".*" each stand for any number of segments, zero included. "*.IO.*" matches
		/// "System.IO.IOException" at segment 1, and "System.*" matches "System" itself.
		/// </summary>
		private static bool IsPatternMatched(string name, string wildcard) {
			if (wildcard == "*")
				return true;

			bool any_prefix= wildcard.StartsWith("*.");
			bool any_suffix= wildcard.EndsWith(".*");

			if (any_prefix)
				wildcard= wildcard.Substring(2);
			if (any_suffix)
				wildcard= wildcard.Substring(0, wildcard.Length - 2);

			string[] path= name.Split('.');
			string[] pattern= wildcard.Split('.');

			// Picks the case from the two flags: 0 for none, 1 for a prefix, 2 for a suffix, 3 for
			// both.
			switch((any_prefix? 1: 0) + (any_suffix? 2: 0)) {
				case 0:		// exact name
					if (path.Length == pattern.Length) {
						for (int i= 0; i < path.Length; i++) {
							if (path[i] != pattern[i])
								return false;
						}
						return true;
					}
					break;
				case 1:		// *.name
					if (pattern.Length <= path.Length) {
						// Compares from the last segment backwards, so "*.Exception" matches
						// "System.Exception" and also "Exception" on its own.
						for (int i= pattern.Length - 1, j= path.Length - 1; i >= 0; i--, j--) {
							if (path[j] != pattern[i])
								return false;
						}
						return true;
					}
					break;
				case 2:		// name.*
					if (pattern.Length <= path.Length) {
						for (int i= 0; i < pattern.Length; i++) {
							if (path[i] != pattern[i])
								return false;
						}
						return true;
					}
					break;
				case 3:		// *.name.*
					if (pattern.Length <= path.Length) {
						// Tries each start segment where the whole pattern still fits.
						for (int start= 0; start <= path.Length - pattern.Length; start++) {
							bool matched= true;
							for (int i= 0; i < pattern.Length && matched; i++)
								matched= path[start + i] == pattern[i];

							if (matched)
								return true;
						}
					}
					break;
			}

			return false;
		}

		/// <summary>
		/// Polls every 50 ms until sdm2.dll is loaded, then patches its RegQueryValueExA import. It
		/// marks the patch as installed and clears the thread field, so disconnection neither
		/// aborts it nor unpatches twice.
		/// </summary>
		private void SmartExceptions_thread() {
			while(true) {
				if (Win32.GetModuleHandle("sdm2.dll") != 0) {
					APIPatcher.APIChain.Patch("sdm2.dll", "advapi32.dll", "RegQueryValueExA", new APIPatcher.PatchFunction(patchedRegQueryValueExA), 6);

					fully_patched= true;
					thread= null;

					break;
				}
				else {
					System.Threading.Thread.Sleep(50);
				}
			}
		}

		/// <summary>
		/// While the setup panel is enabled, this replaces the IDE's Exceptions dialog. It shows
		/// the info dialog unless that was turned off, then brings up the setup panel. cancel is
		/// set in finally, so the IDE's own dialog stays closed even if showing the panel fails.
		/// </summary>
		private void OnDebugExceptions(string guid, int id, object custom_in, object custom_out, ref bool cancel) {
			if (ses != null && ses.Enabled) {
				try {
					if (!dont_show_DebugExceptionsInfo) {
						using(DebugExceptionsInfo info= new DebugExceptionsInfo()) {
							info.ShowDialog();
							dont_show_DebugExceptionsInfo= info.never_show_again.Checked;
						}
					}

					ses.Visible= true;
					ses.exceptions_tree.Focus();
				}
				finally {
					cancel= true;
				}
			}
		}

		/// <summary>
		/// Pairs an IDE command name with its BeforeExecute handler; _event holds the command's
		/// event source only while the handler is attached.
		/// </summary>
		private class Event {
			public readonly string name;
			public readonly _dispCommandEvents_BeforeExecuteEventHandler func;
			public CommandEvents _event;

			public Event(string name, _dispCommandEvents_BeforeExecuteEventHandler func) {
				this.name= name;
				this.func= func;

				_event= null;
			}
		}

		/// <summary>
		/// Marked serializable so it can be stored in the solution's chunk. Lines are 1-based, and
		/// end_line stays 0 until a closing command is found.
		/// </summary>
		[Serializable]
		internal class ExceptionBlock {
			[ComVisible(false)]
			public enum TYPE {
				BREAK,
				CONTINUE,
			}

			public readonly TYPE type;
			public readonly string pattern;
			public readonly bool dont_log;
			public readonly bool capture_vars;
			public readonly int start_line;
			public int end_line;
			public string filename;		// name[.extension]

			public ExceptionBlock(TYPE type, string pattern, bool dont_log, bool capture_vars, int start_line) {
				this.type= type;
				this.pattern= pattern;
				this.dont_log= dont_log;
				this.capture_vars= capture_vars;
				this.start_line= start_line;
				this.end_line= 0;
			}

			public override string ToString() {
				return "file " + filename + ", lines " + start_line + " - " + end_line;
			}

			[ComVisible(false)]
			public class StartLineComparer: IComparer {
				public int Compare(object x, object y) {
					ExceptionBlock ex= x as ExceptionBlock;
					ExceptionBlock ey= y as ExceptionBlock;

					if (ex == null) {
						throw new ArgumentException("Wrong type on the left", "x");
					}

					if (ey == null) {
						throw new ArgumentException("Wrong type on the right", "y");
					}

					return ex.start_line - ey.start_line;
				}
			}
		}
		public const bool log_breakpoints= true;

		/// <summary>
		/// Matches "//", optional spaces, "#" and then the command with no space before it, for
		/// example "// #break_on_exception *.IOException dont_log" or "// #end_exception -2
		/// System.*". A pattern is either "*" alone or dotted words with an optional "*." prefix
		/// and ".*" suffix.
		/// </summary>
		private static readonly Regex smart_exceptions_commands_parser= new Regex(
			@"//\s*#" +
			@"(?:" +
				@"(?:" +
					@"(?<command>break_on_exception|continue_on_exception)" +
					@"\s+" +
					@"(?<begin_pattern>" +
						@"(?:" +
							@"(?:\*\.)?" +
							@"\w+" +
							@"(?:\.\w+)*" +
							@"(?:\.\*)?" +
						@")" +
					@"|" +
						@"(?:\*)" +
					@")" +
					@"(?:" +
						@"\s+" +
						@"(?<begin_attribute>don't_log|dont_log|don't_capture_vars|dont_capture_vars)" +
					@")*" +
				@")" +
			@"|" +
				@"(?:" +
					@"(?<command>end_last_exception)" +
					@"(?:" +
						@"\s+-" +
						@"(?<end_depth>\d+)" +
					@")?" +
				@")" +
			@"|" +
				@"(?:" +
					@"(?<command>end_exception)" +
					@"(?:" +
						@"\s+-" +
						@"(?<end_depth2>\d+)" +
					@")?" +
					@"\s+" +
					@"(?<end_pattern>" +
						@"(?:" +
							@"(?:\*\.)?" +
							@"\w+" +
							@"(?:\.\w+)*" +
							@"(?:\.\*)?" +
						@")" +
					@"|" +
						@"(?:\*)" +
					@")" +
				@")" +
			@")",
			RegexOptions.Compiled);

		private readonly Event[] events;

		private EnvDTE.DTEEvents dte_events= null;
		private EnvDTE.SolutionEvents solution_events= null;
		private EnvDTE.DebuggerEvents debugger_events= null;
		private EnvDTE.DocumentEvents document_events= null;

		private System.Threading.Thread thread= null;
		/// <summary>
		/// Set by the patch thread and read on the IDE's thread by the troubleshooter query and by
		/// disconnection.
		/// </summary>
		private bool fully_patched= false;

		private Window toolwnd_history= null;
		private ToolWindowHost toolobj_history= null;
		internal SmartExceptionsHistory seh;

		private Window toolwnd_setup= null;
		private ToolWindowHost toolobj_setup= null;
		SmartExceptionsSetup ses;

		/// <summary>
		/// True only between a completed OnSolutionOpened and the start of the solution's closing.
		/// </summary>
		private bool solution_loaded= false;

		private bool disable_by_default= false;

		private readonly eldanix.myHashtable short_exception_type= new eldanix.myHashtable(0x1000, null);

		/// <summary>
		/// The row made by ProcessException, or for a breakpoint, that waits for the next
		/// OnEnterBreakMode, which clears it.
		/// </summary>
		private ListViewItem pending_exception= null;
		private RunTo runto= null;

		/// <summary>
		/// A file name and 1-based line taken from the editor's selection when Run To Cursor runs.
		/// </summary>
		private class RunTo {
			public readonly string filename;
			public readonly int line;

			public RunTo(string filename, int line) {
				this.filename= filename;
				this.line= line;
			}
		}

		// REGISTRY-SAVED PARAMETERS

		[SaveInRegistry] bool dont_show_DebugExceptionsInfo= false;

		private readonly stdole.IPictureDisp history_icon;
		/// <summary>
		/// Saved in the registry and restored in GetCommands; applied once startup completes.
		/// </summary>
		[SaveInRegistry]
		private bool history_visible= false;

		private readonly stdole.IPictureDisp setup_icon;
		[SaveInRegistry]
			private bool setup_visible= false;
	}
}
