/*
 * Provides a set of small editor commands for the Visual Studio automation model, plus automatic
 * source/header pairing. Each command is listed by name in GetCommands, enabled or disabled by
 * OnQueryCommandStatus and run by OnExecuteCommand, so the three must agree on the command
 * strings. Document-open, document-close and solution events feed the pairing logic. That logic
 * opens or closes the partner file found through the extension groups in flips. When a partner
 * open is postponed, its path waits in pending_documents until a short-lived thread or the next
 * event opens it. pending_documents also serves as the lock object, and bypass_recursion stops the
 * opens made here from re-entering OnDocumentOpened.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Specialized;
using System.Threading;  
using System.Runtime.InteropServices;
using EnvDTE;
using Thread = System.Threading.Thread;
using Microsoft.Win32;
using eldanix;


namespace SmartHelp3.SmallCommandsExtension {
#region SmallCommands
	[CPP]
	[Done]
	[MCPP]
	[MostlyLanguageIndependent]
	[NotDisableable]
	[NewFrontButtonGroup("SmallCommands")]
	[Guide("...SmallCommands.html")]
	/// <summary>
	/// Collects small commands implemented in SmartHelp.
	/// </summary>
	sealed class SmallCommands : SmartHelpExtension {

		#region Constructor
		/// <summary>
		/// Creates the extension and fills the bracket pairs used by Grapple.
		/// </summary>
		SmallCommands() {
			// Grapple_Stretch uses both maps. grapple_markers maps an opener to its expected
			// closer for forward scans, and grapple_markers_reverse maps a closer back to its
			// opener for backward scans.
			grapple_markers["("] = ")";
			grapple_markers["{"] = "}";
			grapple_markers["["] = "]";
			grapple_markers_reverse[")"] = "(";
			grapple_markers_reverse["}"] = "{";
			grapple_markers_reverse["]"] = "[";
		}
		#endregion


		#region Extension commands pipeline
		/// <summary>
		/// Returns the names of the commands defined in this extension.
		/// </summary>
		/// <returns></returns>
		override protected internal SHCommand[] GetCommands() {
			// Each name here must match a case in OnExecuteCommand and, where the command needs
			// one, a case in OnQueryCommandStatus. Names with no status case fall through to the
			// base implementation.
			return new SHCommand[] {
				new SHCommand("SHSortLines",		"...SortLines.bmp",		"Sort lines",		"Sort selected lines"),
				new SHCommand("SHReverseLines",		"...ReverseLines.bmp",		"Reverse lines",	"Reverse selected lines"),
				new SHCommand("SHFlipHeader",		"...FlipHeader.bmp",		"Flip header",		"Flip between a source and a header file"),
				new SHCommand("SHMaximizeVSNET",	(string)null,				"Maximize VS.NET",	"Maximize VS.NET's main window"),
				new SHCommand("SHToggleHelp",		"...ToggleHelp.bmp",		"Toggle help",		"Toggle between a help and a document view"),
				new SHCommand("SHGarbageCollect",	(string)null,				"Garbage collect",	"Collect garbage in VS.NET's managed heaps"),
				new SHCommand("SHRefreshVSNET",		(string)null,				"Refresh VS.NET",	"Unswap VS.NET's memory"),
				new SHCommand("SHOneTimeInclude",	"...OneTimeInclude.bmp",	"OneTimeInclude",	"Make header includeable only once by wrapping in the #if-#endif pair"),
				new SHCommand("SHGrapple",		"...Grapple.bmp",		"Grapple",		"Expand selection to the next parentheses level"),
				new SHCommand("SHInsertGUID",		"...InsertGUID.bmp",		"Insert GUID",		"Insert GUID into the current text file"),
				new SHCommand("SHClipboardExchange",	"...ClipboardExchange.bmp",	"Clipboard exchange",	"Exchange the current selection with a clipboard contents"),
				new SHCommand("SHToggleReadOnly",	"...ToggleReadOnly.bmp",	"Toggle Read-only",	"Toggle the read-only attribute of the current document"),
			};
		}

		/// <summary>
		/// Returns the option pages served by the extension.
		/// </summary>
		/// <returns></returns>
		override protected internal Options[] GetOptions() {
			return new Options[] {
				new SmallCommandsPage(this)
			};
		}

		/// <summary>
		/// Is called on a command execution.
		/// </summary>
		/// <param name="command"></param>
		/// <param name="param_in"></param>
		/// <param name="param_out"></param>
		override protected internal void OnExecuteCommand(SHCommand command, object param_in, ref object param_out) {
			// Unknown names are ignored silently rather than reported.
			switch(command.name) {
			case "SHSortLines":		ProcessSelectionLineByLine(new Utils.UnaryFunction(SortLines));		break;
			case "SHReverseLines":		ProcessSelectionLineByLine(new Utils.UnaryFunction(ReverseLines));	break;
			case "SHFlipHeader":		FlipHeader();								break;
			case "SHMaximizeVSNET":		MaximizeVS();								break;
			case "SHToggleHelp":		ToggleHelp();								break;
			case "SHGarbageCollect":	GarbageCollect();							break;
			case "SHRefreshVSNET":		RefreshVS();								break;
			case "SHOneTimeInclude":	OneTimeInclude();							break;
			case "SHGrapple":		Grapple_Stretch();							break;
			case "SHInsertGUID":		InsertGUID();								break;
			case "SHClipboardExchange":	ClipboardExchange();							break;
			case "SHToggleReadOnly":	ToggleReadOnly();							break;
			default:	break;
			}
		}

		/// <summary>
		/// Is called on SmartHelp's custom notification broadcast.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="source"></param>
		/// <param name="param"></param>
		/// <returns></returns>
		override protected object OnUserNotify(string name, SmartHelpExtension source, object param) {
			switch(name) {
			// Answers the key-binder broadcast with default shortcuts for seven of the twelve
			// commands. Every other notification name gets null.
			case "KeyBinder$GetKeyBindings":	// Keyboard shortcuts.
				return new ExtensionKeys(
					true,
					new KeyBindings[] {
						new KeyBindings("SHSortLines", Keys.S | Keys.Alt | Keys.Shift, "Sort selected lines."),
						new KeyBindings("SHReverseLines", Keys.R | Keys.Alt | Keys.Shift, "Reverse selected lines."),
						new KeyBindings("SHFlipHeader", Keys.H | Keys.Control, "Flip between a source and a header file."),
						new KeyBindings("SHToggleHelp", Keys.Oemtilde, "Toggle between a help and a document view."),
						new KeyBindings("SHGrapple", Keys.Oemplus | Keys.Alt, "Expand selection to the next parentheses level."),
						new KeyBindings(false, "SHInsertGUID", Keys.G | Keys.Alt, "Insert GUID into the current text file."),
						new KeyBindings("SHClipboardExchange", Keys.C | Keys.Control | Keys.Shift, "Exchange the current selection with a clipboard contents.")
					});
			}
			return null;
		}

		/// <summary>
		/// Is called on a command query.
		/// </summary>
		/// <param name="command"></param>
		/// <returns></returns>
		override protected internal EnvDTE.vsCommandStatus OnQueryCommandStatus(SHCommand command) {
			switch(command.name) {
			case "SHSortLines":
			case "SHReverseLines":
				// Any failure here falls to Unsupported. This includes the cast when the active
				// document's selection is not a TextSelection.
				try {
					if(!Object.ReferenceEquals(Globals.app.ActiveDocument, null)) {
						// Check whether a text document is active.
						TextSelection textSelection = (TextSelection)Globals.app.ActiveDocument.Selection;
						// A selection confined to one line gives nothing to reorder, so the
						// command is enabled only when the selection spans at least two lines.
						if(textSelection.TopPoint.Line != textSelection.BottomPoint.Line)
							return EnvDTE.vsCommandStatus.vsCommandStatusEnabled | EnvDTE.vsCommandStatus.vsCommandStatusSupported;
					}
				} catch {}
				return EnvDTE.vsCommandStatus.vsCommandStatusUnsupported;
			case "SHFlipHeader":
				if(IsLanguageSupported())
					try {
						string fileName = Globals.app.ActiveDocument.FullName;
						string fileExtension = Path.GetExtension(fileName).TrimStart('.');
						// The command is enabled only when a partner file actually exists on disk.
						// The lookup mirrors FlipHeader: an extension found in group i is paired
						// with group (i+1) modulo the group count. For example, "a.cpp" tries a.h,
						// a.hpp and a.hxx in turn.
						for(int i = 0; i < this.flips.Length; ++i) {
							string[] flip = this.flips[i];
							if(Contains(flip, fileExtension, false))
								foreach(string extension in this.flips[(i + 1) % this.flips.Length]) {
									fileName = Path.ChangeExtension(fileName, "." + extension);
									if(File.Exists(fileName))
										return EnvDTE.vsCommandStatus.vsCommandStatusEnabled | EnvDTE.vsCommandStatus.vsCommandStatusSupported;
								}
						}
					} catch {
					}
				return EnvDTE.vsCommandStatus.vsCommandStatusUnsupported;
			case "SHMaximizeVSNET":
				// Already maximized means there is nothing to do, so the command is hidden.
				if(Win32.IsWindowMaximized((int)new MSDN(true).GetVCWindow()))
					return EnvDTE.vsCommandStatus.vsCommandStatusUnsupported;
				return EnvDTE.vsCommandStatus.vsCommandStatusEnabled | EnvDTE.vsCommandStatus.vsCommandStatusSupported;
			case "SHOneTimeInclude":
				return IsLanguageSupported() ? (EnvDTE.vsCommandStatus.vsCommandStatusEnabled | EnvDTE.vsCommandStatus.vsCommandStatusSupported) : EnvDTE.vsCommandStatus.vsCommandStatusUnsupported;
			case "SHGrapple":
				try {
					if(Globals.app.ActiveWindow.Kind == "Document" && !Object.ReferenceEquals(Globals.app.ActiveDocument, null) && Globals.app.ActiveDocument.Object("TextDocument") is TextDocument)
						return EnvDTE.vsCommandStatus.vsCommandStatusEnabled | EnvDTE.vsCommandStatus.vsCommandStatusSupported;
				} catch {}
				return EnvDTE.vsCommandStatus.vsCommandStatusUnsupported;
			case "SHInsertGUID":
				return (Globals.app.ActiveWindow.Kind == "Document" && !Object.ReferenceEquals(Globals.app.ActiveDocument, null) && !Object.ReferenceEquals(Globals.app.ActiveDocument.Object("TextDocument"), null)) ? (EnvDTE.vsCommandStatus.vsCommandStatusEnabled | EnvDTE.vsCommandStatus.vsCommandStatusSupported) : EnvDTE.vsCommandStatus.vsCommandStatusUnsupported;
			case "SHClipboardExchange":
				if(Globals.app.ActiveWindow.Kind == "Document" && !Object.ReferenceEquals(Globals.app.ActiveDocument, null)) {
					TextDocument document = Globals.app.ActiveDocument.Object("TextDocument") as TextDocument;
					if(!Object.ReferenceEquals(document, null) && !Object.ReferenceEquals(document.Selection, null) && document.Selection.ActivePoint.AbsoluteCharOffset != document.Selection.AnchorPoint.AbsoluteCharOffset) {
						// Data format validation.
						System.Windows.Forms.IDataObject dataObject = System.Windows.Forms.Clipboard.GetDataObject();
						if(!Object.ReferenceEquals(dataObject, null) && dataObject.GetDataPresent(DataFormats.Text))
							return EnvDTE.vsCommandStatus.vsCommandStatusEnabled | EnvDTE.vsCommandStatus.vsCommandStatusSupported;
					}
				}
				return EnvDTE.vsCommandStatus.vsCommandStatusUnsupported;
			case "SHToggleReadOnly":
				// Latched makes the command show as checked while the document is read-only.
				return (Globals.app.ActiveWindow.Kind == "Document" && !Object.ReferenceEquals(Globals.app.ActiveDocument, null)) ? (EnvDTE.vsCommandStatus.vsCommandStatusEnabled | EnvDTE.vsCommandStatus.vsCommandStatusSupported | (Globals.app.ActiveDocument.ReadOnly ? EnvDTE.vsCommandStatus.vsCommandStatusLatched : 0)) : EnvDTE.vsCommandStatus.vsCommandStatusUnsupported;
			}
			return base.OnQueryCommandStatus(command);
		}
		#endregion


		#region Commands
		void ProcessSelectionLineByLine(Utils.UnaryFunction func) {
			// Finding a text document.
			TextDocument document = GetTextDocument();
			if(Object.ReferenceEquals(document, null))
				return;

			// Finding a document selection.
			TextSelection selection = document.Selection;
			if(Object.ReferenceEquals(selection, null))
				return;

			// Getting TextRanges.
			TextRanges ranges = selection.TextRanges;
			if(Object.ReferenceEquals(ranges, null))
				return;

			// Gathering individual lines.
			ArrayList selections = new ArrayList();
			ArrayList lines = new ArrayList();
			foreach(TextRange range in ranges) {
				// Only the start line is recorded, together with the start and end column offsets,
				// so each range is treated as lying on a single line.
				Selection sel = new Selection(range.StartPoint.Line, range.StartPoint.LineCharOffset, range.EndPoint.LineCharOffset);
				// Zero-width and whitespace-only ranges are dropped. Their slots are therefore
				// neither reordered nor rewritten.
				if(sel.start == sel.end)
					continue;
				// Just try to get the display text.
				string text = range.StartPoint.GetText(sel.distance);
				if(text.Trim().Length == 0)
					continue;
				selections.Add(sel);
				lines.Add(text);
			}
			func(lines);

			// Placing lines back.
			Undo undo = new Undo().Begin("Sort lines");
			try {
				EditPoint point = document.StartPoint.CreateEditPoint();
				for(int i = 0; i < selections.Count; ++i) {
					Selection sel = selections[i] as Selection;
					point.MoveToLineAndOffset(sel.line, sel.start);
					// Replaces exactly the original width of the slot. This keeps the column
					// positions recorded for other lines valid as the pass continues.
					point.ReplaceText(sel.distance, lines[i] as string, (int)vsEPReplaceTextOptions.vsEPReplaceTextKeepMarkers);
				}
			}
			finally {
				undo.End();
			}
		}

		/// <summary>
		/// Orders by TrimmedStringCompare rather than by raw text.
		/// </summary>
		void SortLines(object strings) {
			((ArrayList)strings).Sort(new TrimmedStringCompare());
		}

		void ReverseLines(object strings) {
			((ArrayList)strings).Reverse();
		}

		/// <summary>
		/// Returns null unless the active document exists and has type "Text". Callers treat null
		/// as "do nothing".
		/// </summary>
		TextDocument GetTextDocument() {
			EnvDTE.Document document;
			if((document = Globals.app.ActiveDocument) != null && document.Type == "Text")
				return document.Object("TextDocument") as TextDocument;
			return null;
		}

		/// <summary>
		/// Flips from the active document, opening its partner at once. Returns false when no
		/// document is active.
		/// </summary>
		bool FlipHeader() {
			EnvDTE.Document document = Globals.app.ActiveDocument;
			if(document == null)
				return false;
			return FlipHeader(document);
		}

		bool FlipHeader(EnvDTE.Document doc) {
			return FlipHeader(doc, false);
		}

		bool FlipHeader(EnvDTE.Document doc, bool postpone) {
			return FlipHeader(doc, postpone, false);
		}

		/// <summary>
		/// Tries every extension of the partner group and stops at the first file that exists. With
		/// postpone set, the path is queued in pending_documents instead of opened. With
		/// dont_flip_if_already_opened set, a partner already open in the IDE (compared
		/// case-insensitively) makes the method return false. Errors while checking open documents
		/// are ignored. An error while opening moves on to the next candidate extension.
		/// </summary>
		bool FlipHeader(EnvDTE.Document doc, bool postpone, bool dont_flip_if_already_opened) {
			string fileName = doc.FullName;
			string fileExtension = Path.GetExtension(fileName).TrimStart('.');
			for(int i = 0; i < this.flips.Length; ++i) {
				string[] flip = this.flips[i];
				if(Contains(flip, fileExtension, false))
					foreach(string extension in this.flips[(i + 1) % this.flips.Length]) {
						fileName = Path.ChangeExtension(fileName, "." + extension);
						if(File.Exists(fileName)) {
							try {
								// The DTE Documents collection is indexed from 1 to Count.
								if(dont_flip_if_already_opened)
									for(int j = 1; j <= Globals.app.Documents.Count; ++j)
										if(System.Collections.CaseInsensitiveComparer.Default.Compare(fileName, Globals.app.Documents.Item(j).FullName) == 0)
											return false;
							} catch {
							}
							try {
								if(postpone == false)
									SafeOpenFile(fileName);
								else
									lock(pending_documents) {
										pending_documents.Add(fileName);
									}
								return true;
							} catch {
							}
						}
					}
			}
			return false;
		}

		/// <summary>
		/// Opens every queued partner path, then empties the queue. A waiting auto-open thread
		/// other than the caller is aborted first, so each queued path is opened once. The join
		/// waits at most 100 ms.
		/// </summary>
		void DoPendingDocuments() {
			lock(pending_documents) {
				if(autoopenheader_thread != null && autoopenheader_thread != Thread.CurrentThread) {
					autoopenheader_thread.Abort();
					autoopenheader_thread.Join(100);
					autoopenheader_thread = null;
				}
				foreach(string path in pending_documents)
					try {
						// bypass_recursion makes OnDocumentOpened return at once for the opens
						// done here. The parameterless FlipHeader then flips from whatever
						// document is active after the open.
						bypass_recursion = true;
						SafeOpenFile(path);
						FlipHeader();
					} catch {
					} finally {
						bypass_recursion = false;
					}
				pending_documents.Clear();
			}
		}

		/// <summary>
		/// Runs for each document the IDE opens. It first flushes older pending partners, then
		/// decides how to pair the new document. A header opened while open_source_first is set
		/// gets its source opened immediately. Any other document has its partner queued, and a
		/// thread opens that partner about auto_open_delay ms later. Already-open partners are
		/// skipped in both paths.
		/// </summary>
		internal void OnDocumentOpened(Document document) {
			if(this.bypass_recursion)
				return;
			DoPendingDocuments();
			lock(pending_documents) {
				try {
					this.bypass_recursion = true;
					// Skip certain files...
					if(dont_open_stdafx_cpp && System.Collections.CaseInsensitiveComparer.Default.Compare(Path.GetFileName(document.FullName), "stdafx.h") == 0)
						return;
					// Flip between source and header.
					if(open_source_first && Contains(this.flips[1], Path.GetExtension(document.FullName).TrimStart('.'), false))
						FlipHeader(document, false, true);
					else {
						FlipHeader(document, true, true);
						// The thread is started even when FlipHeader queued nothing. In that case
						// it only sleeps and then finds an empty queue.
						this.autoopenheader_thread = new Thread(new ThreadStart(AutoOpenHeader_Thread));
						this.autoopenheader_thread.Name = "SmartHelpExtension_AutoOpenHeader";
						this.autoopenheader_thread.Start();
					}
				} finally {
					this.bypass_recursion = false;
				}
			}
		}

		/// <summary>
		/// Linear search. Without case_sensitive, the comparison ignores case, so "CPP" matches
		/// "cpp".
		/// </summary>
		static bool Contains(string[] collection, string value, bool case_sensitive) {
			foreach(string element in collection)
				if(case_sensitive) {
					if(element == value)
						return true;
				}
				else {
					if(System.Collections.CaseInsensitiveComparer.Default.Compare(element, value) == 0)
						return true;
				}
			return false;
		}

		internal void OnSolutionOpened() {
			DoPendingDocuments();
		}

		/// <summary>
		/// Sleeps for auto_open_delay ms so the document that triggered the open finishes loading
		/// first. It then opens the queued partners. DoPendingDocuments recognizes its own thread
		/// and does not abort it.
		/// </summary>
		void AutoOpenHeader_Thread() {
			Thread.Sleep(auto_open_delay);
			DoPendingDocuments();
		}

		/// <summary>
		/// Clearing the queue first means DoPendingDocuments opens nothing here. It only stops a
		/// waiting auto-open thread. solution_closing also makes OnDocumentClosing ignore the
		/// individual closes until OnSolutionAfterClosing resets it.
		/// </summary>
		internal void OnSolutionBeforeClosing() {
			this.solution_closing = true;
			lock(this.pending_documents) {
				this.pending_documents.Clear();
				DoPendingDocuments();
			}
		}

		internal void OnSolutionAfterClosing() {
			this.solution_closing = false;
		}

		/// <summary>
		/// When a source closes and drag_header_in_closing is set, the open header with the same
		/// directory and base name is closed too. When a header closes and drag_source_in_closing
		/// is set, the matching source is closed. Partner windows close with a save prompt. Every
		/// error is swallowed.
		/// </summary>
		internal void OnDocumentClosing(Document document) {
			try {
				// Ignore this notification due to extremely long run-time.
				if(this.solution_closing)
					return;
				if(this.close_in_pair) {
					string extension = Path.GetExtension(document.FullName).TrimStart('.');
					if(drag_header_in_closing && Contains(this.flips[0], extension, false)) {
						string sourceFileName = Path.GetFullPath(document.FullName);
						object sourceFileTicks = 0UL;
						// Looks up the last auto-close stamp for this file, starting from 0UL as
						// the default. Stamping the file now, and stamping the partner before
						// closing it, makes the partner's own closing event fail the period test.
						// Closing A closes B, but B's close does not try to close A again.
						eldanix.myHashtable.GetTransparent(prevent_autoclose_recursion, sourceFileName, ref sourceFileTicks);
						prevent_autoclose_recursion[sourceFileName] = eldanix.Utils.Ticks;
						// Acts only if at least min_autoclosing_period has passed since this file
						// was last stamped. With a stored stamp of 0 the test passes whenever the
						// current tick count exceeds 1000.
						if((ulong)sourceFileTicks + min_autoclosing_period < eldanix.Utils.Ticks) {
							// Find the paired header.
							StringCollection headerFileNames = new StringCollection();
							foreach(string ext in this.flips[1])
								headerFileNames.Add(Path.Combine(Path.GetDirectoryName(sourceFileName), Path.GetFileNameWithoutExtension(sourceFileName) + "." + ext));
							for(int i = 1; i <= Globals.app.Documents.Count; ++i) {
								EnvDTE.Document doc = Globals.app.Documents.Item(i);
								// Find a window.
								foreach(string headerFileName in headerFileNames) {
									string otherFileName = Path.GetFullPath(doc.FullName);
									if(System.Collections.CaseInsensitiveComparer.Default.Compare(otherFileName, headerFileName) == 0) {
										this.prevent_autoclose_recursion[otherFileName] = eldanix.Utils.Ticks;
										// Windows are copied into a separate list before closing,
										// so closing one does not shift the collection being
										// indexed. The method returns after the first matching
										// document.
										ArrayList windows = new ArrayList();
										for(int j = 1; j <= doc.Windows.Count; ++j)
											windows.Add(doc.Windows.Item(j));
										foreach(EnvDTE.Window window in windows)
											try {
												window.Close(vsSaveChanges.vsSaveChangesPrompt);
											} catch {
											}
										return;
									}
								}
							}
						}
					}
					else if(drag_source_in_closing && Contains(this.flips[1], extension, false)) {
						string headerFileName = Path.GetFullPath(document.FullName);
						object headerFileTicks = 0UL;
						eldanix.myHashtable.GetTransparent(prevent_autoclose_recursion, headerFileName, ref headerFileTicks);
						prevent_autoclose_recursion[headerFileName] = eldanix.Utils.Ticks;
						if((ulong)headerFileTicks + min_autoclosing_period < eldanix.Utils.Ticks) {
							// Find the paired source.
							StringCollection sourceFileNames = new StringCollection();
							foreach(string ext in this.flips[0])
								sourceFileNames.Add(Path.Combine(Path.GetDirectoryName(headerFileName), Path.GetFileNameWithoutExtension(headerFileName) + "." + ext));
							for(int i = 1; i <= Globals.app.Documents.Count; ++i) {
								EnvDTE.Document doc = Globals.app.Documents.Item(i);
								// Find a window.
								foreach(string sourceFileName in sourceFileNames) {
									string otherFileName = Path.GetFullPath(doc.FullName);
									if(System.Collections.CaseInsensitiveComparer.Default.Compare(otherFileName, sourceFileName) == 0) {
										this.prevent_autoclose_recursion[otherFileName] = eldanix.Utils.Ticks;
										ArrayList windows = new ArrayList();
										for(int j = 1; j <= doc.Windows.Count; ++j)
											windows.Add(doc.Windows.Item(j));
										foreach(EnvDTE.Window window in windows)
											try {
												window.Close(vsSaveChanges.vsSaveChangesPrompt);
											} catch {
											}
										return;
									}
								}
							}
						}
					}
				}
			} catch {
			}
		}

		/// <summary>
		/// Returns false for a null or missing path, or when the IDE command throws. The path is
		/// double-quoted so names with spaces reach File.OpenFile as one argument.
		/// </summary>
		static bool SafeOpenFile(string path) {
			if(!Object.ReferenceEquals(path, null) && File.Exists(path))
				try {
					Globals.app.ExecuteCommand("File.OpenFile", eldanix.Utils.DoubleQuoteString(path));
					return true;
				} catch {
				}
			return false;
		}

		/// <summary>
		/// Maximize VS.NET.
		/// </summary>
		static void MaximizeVS() {
			// Maximizes the top-level IDE window found through MSDN.GetVCWindow.
			Win32.ShowWindow((int)new MSDN(true).GetVCWindow(), Win32.SW_MAXIMIZE);
		}

		/// <summary>
		/// Toggles a help window with a document.
		/// </summary>
		internal void ToggleHelp() {
			// Find the help window.
			MSDN msdn = new MSDN(true);
			// Walks from the IDE window down to the MDI client and then to the MDI container. If
			// either window is missing, the command does nothing.
			HWND mdiclient = MSDN.FindChildWindow(msdn.GetVCWindow(), Globals.VC_MDI_CLIENT);
			if(mdiclient.empty)
				return;
			HWND parent = MSDN.FindChildWindow(mdiclient, Globals.VC_MDI_CONTAINER);
			if(parent.empty)
				return;

			// Get all MDI children that are neither MDI tabs nor MSDN.
			lock(th_lock) {
				th_hwnds.Clear();
				th_msdn.Clear();
				Win32.EnumChildWindows((int)parent, new Win32.WNDENUMPROC(ToggleHelp_enum_children), (int)parent);

				// Cycle the current MDI child if possible.
				if(th_hwnds.Count < 2 || th_msdn.Count != th_hwnds.Count)
					return;
				// If the current child is a help view, the first non-help child is raised. With
				// preserve_ctrl_tab_order, the next non-help child after it is raised first. The
				// target then ends on top with that child directly beneath it. Otherwise the first
				// help view after the current child is raised.
				if((bool)th_msdn[0]) {
					for(int i = 1; i < th_hwnds.Count; ++i)
						if(!(bool)th_msdn[i]) {
							// Preserve the Ctrl+Tab order.
							if(preserve_ctrl_tab_order) {
								for(int j = i + 1; j < th_hwnds.Count; ++j)
									if(!(bool)th_msdn[j]) {
										// Move the second MDI child to the top while preserving its relative z-order.
										Win32.SetWindowPos((int)th_hwnds[j], 0, 0, 0, 0, 0, Win32.SWP_SHOWWINDOW | Win32.SWP_NOMOVE | Win32.SWP_NOSIZE);
										break;
									}
							}
							Win32.SetWindowPos((int)th_hwnds[i], 0, 0, 0, 0, 0, Win32.SWP_SHOWWINDOW | Win32.SWP_NOMOVE | Win32.SWP_NOSIZE);
							break;
						}
				}
				else {
					for(int i = 1; i < th_hwnds.Count; ++i)
						if((bool)th_msdn[i]) {
							Win32.SetWindowPos((int)th_hwnds[i], 0, 0, 0, 0, 0, Win32.SWP_SHOWWINDOW | Win32.SWP_NOMOVE | Win32.SWP_NOSIZE);
							break;
						}
				}
			}
		}

		/// <summary>
		/// EnumChildWindows visits all descendants, so only direct children of parent are kept, and
		/// the tab strip is skipped. The flag records whether the child hosts an IE server window,
		/// which is how a help view is recognized. Returning true keeps the enumeration going.
		/// </summary>
		internal static bool ToggleHelp_enum_children(int hwnd, int parent) {
			if(Win32.GetParent(hwnd) != parent)
				return true;
			// Window tabs.
			if(MSDN.Compare(hwnd, Globals.VC_MDI_TABS))
				return true;
			th_hwnds.Add(hwnd);
			th_msdn.Add(!!MSDN.FindChildWindow((HWND)hwnd, Globals.VC_IE_SERVER));
			return true;
		}

		/// <summary>
		/// Handles of the MDI children in enumeration order. th_msdn holds a parallel bool per
		/// entry, and both lists are guarded by th_lock.
		/// </summary>
		static internal readonly System.Collections.ArrayList th_hwnds = new System.Collections.ArrayList();
		static internal readonly System.Collections.ArrayList th_msdn = new System.Collections.ArrayList();
		static internal readonly object th_lock = new object();

		/// <summary>
		/// OneTimeInclude.
		/// </summary>
		void OneTimeInclude() {
			EnvDTE.Document document = Globals.app.ActiveDocument;
			if(document == null)
				return;
			TextDocument text = document.Object("TextDocument") as TextDocument;
			if(text == null)
				return;
			// Generate the file's GUID-based protection code; every character that can't be in a
			// macro name (the dots, the GUID's hyphens, spaces in the file name) becomes '_'.
			string code = System.Text.RegularExpressions.Regex.Replace(document.Name + "__" + Guid.NewGuid().ToString() + "__INCLUDED_", "[^A-Za-z0-9_]", "_").ToUpper();
			Undo undo = new Undo().Begin("OneTimeInclude");
			try {
				EditPoint start = text.StartPoint.CreateEditPoint();
				// Inserts the guard at the very top of the file. Both inserts form one undo step.
				start.Insert("#if !defined(" + code + ")\n" + "#define " + code + "\n");
				EditPoint end = text.EndPoint.CreateEditPoint();
				// A last line that is already empty (column 1) gets no extra newline before the
				// #endif.
				end.Insert((end.LineCharOffset == 1 ? "" : "\n") + "#endif // !defined(" + code + ")\n");
			} finally {
				undo.End();
			}
		}

		/// <summary>
		/// Invokes the garbage collection.
		/// </summary>
		static void GarbageCollect() {
			// Forces two full collections in a row.
			GC.Collect();
			GC.Collect();
		}

		/// <summary>
		/// Unswaps VS.NET's memory: reads a byte of every page of each committed, readable region
		/// of the process, so the system brings the swapped-out pages back.
		/// </summary>
		unsafe static void RefreshVS() {
			// Handles and addresses are narrowed to 32 bits, so the walk covers a 32-bit address
			// space. Each region is read in steps of 0x1000 bytes, one 4 KB page.
			uint process = (uint)System.Diagnostics.Process.GetCurrentProcess().Handle.ToInt32();
			MEMORY_BASIC_INFORMATION info;
			uint address = 0;
			while(VirtualQueryEx(process, address, &info, (uint)sizeof(MEMORY_BASIC_INFORMATION)) != 0) {
				// Only committed regions whose protection exactly equals one of the four readable
				// values are touched. Protection with extra modifier bits fails the equality, and
				// those regions are skipped.
				if(info.State == MEM_COMMIT && (info.Protect == PAGE_READONLY || info.Protect == PAGE_READWRITE || info.Protect == PAGE_EXECUTE_READ || info.Protect == PAGE_EXECUTE_READWRITE))
					for(uint offset = 0; offset < info.RegionSize; offset += 0x1000)
						temp_int += *((byte*)info.BaseAddress + offset);
				// The last region ends at the top of the address space, where the next address wraps.
				uint next = (uint)info.BaseAddress + info.RegionSize;
				if(next <= address)
					break;
				address = next;
			}
		}

		/// <summary>
		/// Inserts a new GUID at the current selection.
		/// </summary>
		void InsertGUID() {
			try {
				TextDocument document = (TextDocument)Globals.app.ActiveDocument.Object("TextDocument");
				// Produces text such as "{xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}" including the
				// quote characters. ContainNewText leaves the inserted GUID selected. Any failure,
				// such as having no active text document, is ignored.
				string guid = "\"{" + Guid.NewGuid().ToString() + "}\"";
				if(capitalize_guid)
					guid = guid.ToUpper();
				document.Selection.Insert(guid, (int)vsInsertFlags.vsInsertFlagsContainNewText);
			} catch {
			}
		}

		/// <summary>
		/// Exchanges the current selection with the clipboard text.
		/// </summary>
		static void ClipboardExchange() {
			TextDocument document = Globals.app.ActiveDocument.Object("TextDocument") as TextDocument;
			if(Object.ReferenceEquals(document, null))
				return;
			TextSelection selection = document.Selection;
			if(Object.ReferenceEquals(selection, null) || selection.ActivePoint.AbsoluteCharOffset == selection.AnchorPoint.AbsoluteCharOffset)
				return;
			System.Windows.Forms.IDataObject dataObject = System.Windows.Forms.Clipboard.GetDataObject();
			if(Object.ReferenceEquals(dataObject, null) || !dataObject.GetDataPresent(DataFormats.Text))
				return;
			Undo undo = new Undo().Begin("Clipboard exchange");
			try {
				// The clipboard text is read before Cut, because Cut replaces the clipboard with
				// the selection. Cut and insert share one undo step, so one undo restores both the
				// selection and the old text.
				string text = (string)dataObject.GetData(DataFormats.Text);
				selection.Cut();
				selection.Insert(text, (int)vsInsertFlags.vsInsertFlagsContainNewText);
			} finally {
				undo.End();
			}
		}

		/// <summary>
		/// Toggles the read-only attribute of the current document.
		/// </summary>
		static void ToggleReadOnly() {
			EnvDTE.Document document = Globals.app.ActiveDocument;
			if(Object.ReferenceEquals(document, null))
				return;
			document.ReadOnly = !document.ReadOnly;
		}

		/// <summary>
		/// A selected part of a single line.
		/// </summary>
		class Selection {
			public int line;
			public int start;
			public int end;

			public Selection(int line, int start, int end) {
				this.line = line;
				this.start = start;
				this.end = end;
			}

			public int distance {
				get {
					return end - start;
				}
			}
		}
		#endregion


		#region Grapple
		const uint PAGE_READONLY = 0x02;
		const uint PAGE_READWRITE = 0x04;
		const uint PAGE_EXECUTE_READ = 0x20;
		const uint PAGE_EXECUTE_READWRITE = 0x40;
		const uint MEM_COMMIT = 0x1000;

		[DllImport("kernel32.dll")]
		unsafe static extern uint VirtualQueryEx(uint process, uint address, MEMORY_BASIC_INFORMATION * buffer, uint buffer_size);
		/// <summary>
		/// Uses uint sizes and field order that match the 32-bit form of the Win32 structure filled
		/// by VirtualQueryEx in RefreshVS.
		/// </summary>
		struct MEMORY_BASIC_INFORMATION {
			public unsafe void* BaseAddress;
			public unsafe void* AllocationBase;
			public uint AllocationProtect;
			public uint RegionSize;
			public uint State;
			public uint Protect;
			public uint Type;
		}


		readonly StringDictionary grapple_markers = new StringDictionary();
		readonly StringDictionary grapple_markers_reverse = new StringDictionary();
		[MapTarget]
		volatile int grapple_threshold = 500;
		int grapple_limit;

		/// <summary>
		/// Widens the selection one bracket level. "f(a, [b], c)" with b selected first becomes
		/// "[b]", because the brackets touch it. The next run finds the unmatched ")" ahead and "("
		/// behind, and selects "a, [b], c". Strings and comments are skipped while scanning.
		/// Hitting either end of the document, the line threshold, or a mismatched pair leaves the
		/// selection unchanged.
		/// </summary>
		void Grapple_Stretch() {	// Toggle selection.
			try {
				using(new eldanix.WaitingCursor()) {
					grapple_limit = 0;
					if(Globals.app.ActiveDocument == null)
						return;
					TextDocument document = Globals.app.ActiveDocument.Object("TextDocument") as TextDocument;
					if(document == null)
						return;
					TextSelection selection = document.Selection;
					EditPoint p1, p2;
					bool reverse;
					// p1 is always the earlier point and p2 the later one. Building the selection
					// from p2 and extending to p1 leaves the active end at the start. When the
					// original active end was the greater one, SwapAnchor moves it back to the
					// end.
					if(selection.IsActiveEndGreater) {
						p2 = selection.ActivePoint.CreateEditPoint();
						p1 = selection.AnchorPoint.CreateEditPoint();
						reverse = true;
					}
					else {
						p1 = selection.ActivePoint.CreateEditPoint();
						p2 = selection.AnchorPoint.CreateEditPoint();
						reverse = false;
					}

					// Selection lies right inside a bracket pair: include the brackets.
					string left = ReadPrevious(p1.CreateEditPoint()).ToString();
					// Peeks on copies of the points so nothing moves unless the touching
					// characters really are a matching pair.
					if(grapple_markers.ContainsKey(left) && grapple_markers[left] == ReadNext(p2.CreateEditPoint()).ToString()) {
						ReadPrevious(p1);
						ReadNext(p2);
						selection.MoveToLineAndOffset(p2.Line, p2.LineCharOffset, false);
						selection.MoveToLineAndOffset(p1.Line, p1.LineCharOffset, true);
						if(reverse)
							selection.SwapAnchor();
						return;
					}

					// Next point.
					StringCollection stack = new StringCollection();
					string ch;
					// The stack holds the closers expected for openers met along the way. The
					// first closer found with an empty stack is the one enclosing the selection. A
					// closer that disagrees with the top of the stack aborts the command.
					while(true) {
						ch = ReadNext(p2).ToString();
						// Open brackets.
						if(grapple_markers.ContainsKey(ch))
							stack.Add(grapple_markers[ch]);
						// Close brackets.
						else if(grapple_markers_reverse.ContainsKey(ch)) {
							if(stack.Count == 0)
								break;
							if(ch != stack[stack.Count - 1])
								return;
							stack.RemoveAt(stack.Count - 1);
						}
					}
					string close = ch;

					// Previous point.
					stack.Clear();
					// Mirrors the forward scan, holding expected openers. The first opener found
					// with an empty stack is the enclosing one.
					while(true) {
						ch = ReadPrevious(p1).ToString();
						// Close brackets.
						if(grapple_markers_reverse.ContainsKey(ch))
							stack.Add(grapple_markers_reverse[ch]);
						// Open brackets.
						else if(grapple_markers.ContainsKey(ch)) {
							if(stack.Count == 0)
								break;
							if(ch != stack[stack.Count - 1])
								return;
							stack.RemoveAt(stack.Count - 1);
						}
					}

					// Mismatch.
					string open = ch;
					if(grapple_markers[open] != close)
						return;

					// Selection.
					p1.CharRight();
					p2.CharLeft();
					selection.MoveToLineAndOffset(p2.Line, p2.LineCharOffset, false);
					selection.MoveToLineAndOffset(p1.Line, p1.LineCharOffset, true);
					if(reverse)
						selection.SwapAnchor();
				}
			} catch {
			}
		}

		char ReadPrevious(EditPoint pt) {
			while(true) {
				char ch = ReadPreviousLL(pt);
				switch(ch) {
				case '"':
					do {
					} while(ReadPreviousLL(pt) != '"');
					break;
				case '/':
					// Block comment end.
					if(ReadPreviousLL(pt.CreateEditPoint()) != '*')
						return ch;
					// Block comment.
					ReadPreviousLL(pt);
					do {
					} while(ReadPreviousLL(pt) != '*' || ReadPreviousLL(pt) != '/');
					break;
				default:
					return ch;
				}
			}
		}

		/// <summary>
		/// Steps back one character, crossing line starts. Each crossing counts toward
		/// grapple_threshold. Reaching the document start throws, which Grapple_Stretch catches.
		/// </summary>
		char ReadPreviousLL(EditPoint pt) {
			while(true) {
				if(pt.AtStartOfDocument)
					throw new Exception("SOD");
				if(pt.AtStartOfLine) {
					pt.LineUp();
					pt.EndOfLine();
					++grapple_limit;
					if(grapple_limit > grapple_threshold)
						throw new Exception("Grapple-exit threshold reached.");
					// On entering a line that contains "//", the point moves to the first '/'. For
					// "x = 1; // (" pos is 7, so offset 8 makes the next read return the space
					// before the comment, and the "(" is never seen.
					int pos = pt.GetLines(pt.Line, pt.Line + 1).IndexOf("//");
					if(pos != -1)
						pt.MoveToLineAndOffset(pt.Line, pos + 1);
				}
				else
					break;
			}
			pt.CharLeft();
			return pt.GetText(1)[0];
		}

		/// <summary>
		/// Forward counterpart of ReadPrevious. It skips string literals and block comments, and
		/// jumps to the line end on "//", so line comments are skipped as well.
		/// </summary>
		char ReadNext(EditPoint pt) {
			while(true) {
				char ch = ReadNextLL(pt);
				switch(ch) {
				case '"':
					do {
					} while(ReadNextLL(pt) != '"');
					break;
				case '/':
					switch(ReadNextLL(pt.CreateEditPoint())) {
					// Block comment start
					case '*':
						ReadNextLL(pt);
						do {
						} while(ReadNextLL(pt) != '*' || ReadNextLL(pt) != '/');
						break;
					// Line comment
					case '/':
						pt.EndOfLine();
						break;
					// Plain slash
					default:
						return ch;
					}
					break;
				default:
					return ch;
				}
			}
		}

		/// <summary>
		/// Returns the character at the point and then advances past it. Line ends are crossed by
		/// moving to column 1 of the next line. Each crossing counts toward grapple_threshold, and
		/// reaching the document end throws.
		/// </summary>
		char ReadNextLL(EditPoint pt) {
			while(true) {
				if(pt.AtEndOfDocument)
					throw new Exception("EOD");
				if(pt.AtEndOfLine) {
					pt.MoveToLineAndOffset(pt.Line + 1, 1);
					++grapple_limit;
					if(grapple_limit > grapple_threshold)
						throw new Exception("Grapple-exit threshold reached.");
				}
				else
					break;
			}
			char result = pt.GetText(1)[0];
			pt.CharRight();
			return result;
		}
		#endregion


		#region Registry variables
		/// <summary>
		/// Flip file extensions.
		/// </summary>
		static public readonly string[] default_source_extensions = new string[] { "c", "cpp", "cxx", "cc" };
		static public readonly string[] default_header_extensions = new string[] { "h", "hpp", "hxx" };
		/// <summary>
		/// flips[0] holds source extensions and flips[1] header extensions. FlipHeader pairs group
		/// i with group (i+1) modulo the group count. OnDocumentOpened and OnDocumentClosing use
		/// indexes 0 and 1 directly.
		/// </summary>
		[SaveInRegistry]
		internal string[][] flips = new string[][] { default_source_extensions, default_header_extensions };

		/// <summary>
		/// Open source.
		/// </summary>
		[SaveInRegistry]
		internal volatile bool open_source_first = true;

		/// <summary>
		/// Dont open stdafx.c/cpp.
		/// </summary>
		[SaveInRegistry]
		internal volatile bool dont_open_stdafx_cpp = true;

		/// <summary>
		/// Close in pair.
		/// </summary>
		[SaveInRegistry]
		internal volatile bool close_in_pair = true;

		/// <summary>
		/// Drag source in closing.
		/// </summary>
		[SaveInRegistry]
		internal volatile bool drag_source_in_closing = false;

		/// <summary>
		/// Drag header in closing.
		/// </summary>
		[SaveInRegistry]
		internal volatile bool drag_header_in_closing = true;

		/// <summary>
		/// Preserve Ctrl+Tab order.
		/// </summary>
		[MapTarget]
		volatile bool preserve_ctrl_tab_order = true;

		/// <summary>
		/// Capitalize GUID.
		/// </summary>
		[MapTarget]
		volatile bool capitalize_guid = false;
		#endregion


		#region Fields
		/// <summary>
		/// Auto-open delay in milliseconds.
		/// </summary>
		const int auto_open_delay = 250;

		/// <summary>
		/// Minimum autoclosing period expressed in milliseconds.
		/// </summary>
		const ulong min_autoclosing_period = 1000;

		/// <summary>
		/// The list of pending documents suitable for the Auto-Open Header mode.
		/// </summary>
		readonly StringCollection pending_documents = new StringCollection();

		/// <summary>
		/// The thread responsible just for a dynamic opening of the header file.
		/// </summary>
		Thread autoopenheader_thread = null;

		/// <summary>
		/// The flag to prevent recursive document openings.
		/// </summary>
		bool bypass_recursion = false;

		/// <summary>
		/// The flag to prevent autoclosing while the solution is closing.
		/// </summary>
		bool solution_closing = false;

		/// <summary>
		/// Recursion prevention for the autoclosing mechanism.
		/// </summary>
		readonly Hashtable prevent_autoclose_recursion = new eldanix.myCIHashtable();

		/// <summary>
		/// A temporary value used by different things in this class.
		/// </summary>
		static volatile int temp_int = 0;
		#endregion
	}
#endregion
}
