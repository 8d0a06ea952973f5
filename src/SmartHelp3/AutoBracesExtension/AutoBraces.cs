/*
 * Pairs brackets typed in the Visual Studio text editor. A thread message hook catches each typed
 * opening bracket, inserts its closer and pushes the pair on a per-document stack; a later
 * matching closer is stepped over instead of typed. BeforeExecute handlers on delete, backspace,
 * caret-move, line-up and line-end commands, plus LineChanged, pop or clear pairs as the caret
 * leaves them or edits break them. Commands the extension runs itself are marked in a per-document
 * ignore set, so its handlers let them pass once. Pending closers show as a status-bar animation,
 * and handlers stand down while Visual Assist is reported active.
 */
using System;
using System.Collections;
using System.Text;

using eldanix;
using EnvDTE;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using SmartHelp3.APIPatcher;
using stdole;
namespace SmartHelp3.AutoBracesExtension 
{
	[ Guide(@"...AutoBraces.html") ]
	[ Done ]
	[ Comment(@"Fix tray animation.") ] 
	[ Java ] [ CS ] [ VB ] [ MCPP ] [ CPP ]
	[ SpecialVisualAssistHandling ]
	sealed class AutoBraces : SmartHelpExtension
	{
		protected internal override SHCommand[] GetCommands()
		{
			return new SHCommand [] {
				new SHOnOffCommand("SHAutoBraces", "...AutoBraces.bmp", "AutoBraces", "Enable/disable the AutoBraces feature"),
			};
		}

		protected internal override Options[] GetOptions()
		{
			return new Options [] {
				new AutoBracesPage(this), 
			} ;
		}

		protected internal override vsCommandStatus OnQueryCommandStatus(SHCommand command)
		{
			switch(command.name)
			{
			case "SHAutoBraces":
				// While Visual Assist is reported active the toggle shows as unsupported, which
				// matches the early returns in the handlers below.
				return VisualAssist_detected ? vsCommandStatus.vsCommandStatusUnsupported : vsCommandStatus.vsCommandStatusSupported | vsCommandStatus.vsCommandStatusEnabled;
			}
			return base.OnQueryCommandStatus (command);
		}

		/// <summary>
		/// When set, ExecuteAction ends every action with Abort, so no pair is remembered and
		/// closing braces are never skipped.
		/// </summary>
		[MapTarget] volatile bool autoskip_disabled = false;
		/// <summary>
		/// Adds a space after an inserted '(' only; '[' and '{' are unaffected.
		/// </summary>
		[MapTarget] volatile bool space_after_brace = false;
		/// <summary>
		/// For '{', puts the closer on a new line indented like the current one and leaves the
		/// caret after '{'; SkipBrace then also looks past whitespace and line breaks for a pending
		/// '}'.
		/// </summary>
		[MapTarget] volatile bool new_line_curly = true;
		/// <summary>
		/// Turns off the status-bar view of pending closers; UpdateAnimation then stops any running
		/// animation.
		/// </summary>
		[MapTarget] volatile bool disable_animation = false;
		/// <summary>
		/// Escape in the editor clears the pending pairs, unless a completion window is found.
		/// </summary>
		[MapTarget] volatile bool flush_on_esc = true;

		/// <summary>
		/// Each handle_ flag gates both the insert and the skip of its bracket kind in
		/// ExecuteAction.
		/// </summary>
		[MapTarget] volatile bool handle_round = true;
		[MapTarget] volatile bool handle_curly = true;
		[MapTarget] volatile bool handle_square = true;

		protected override object OnUserNotify(string name, SmartHelpExtension source, object param)
		{
			switch(name)
			{
			// Options may have changed the animation flag or the pairs it shows, so the status bar
			// is redrawn.
			case "OptionsApplyAfter":
				UpdateAnimation();
				break;
			case "MsgTroubleshooter_GetProblems":
				// Only an enabled extension reports problems; the status-bar checks below matter
				// only while the animation view is in use.
				if (!enabled)
					break;
				if (VisualAssist_detected)
					return "This feature is currently disabled since it is also implemented by the Visual Assist add-in that is active at the moment. To have it enabled anyway, you should either disable the Visual Assist and restart Visual Studio or go to the Visual Assist compatibility page and disable a special Visual Assist handling.";
				if (disable_animation)
					break;
				if (!(bool) Globals.app.DTE.get_Properties("Environment", "General").Item("ShowStatusBar").Value)
					return "You have selected a status-bar view of the current AutoBraces buffer state, but you won't be able to see it since VS.NET' status-bar is disabled. If you'd like to resolve this, select 'Options...' from the Tools menu, go to the 'Environment/General' page and check the 'Show status bar' checkbox.";
				if (!(bool) Globals.app.DTE.get_Properties("Environment", "General").Item("Animations").Value)
					return "You have selected a status-bar view of the current AutoBraces buffer state, but you won't be able to see it since VS.NET' status-bar animations are disabled. If you'd like to resolve this, select 'Options...' from the Tools menu, go to the 'Environment/General' page and check the 'Animate environment tools' checkbox. You can also consider moving a slider just below the checkbox fully to the right to stop having such a lethargic appearance of yours auto-hide dialogs."; 
				break;
			case "KeyBinder$GetKeyBindings":
				// Default binding for the toggle command is Alt+A.
				return new ExtensionKeys(false, 
					new KeyBindings("SHAutoBraces", System.Windows.Forms.Keys.A|System.Windows.Forms.Keys.Alt, "Toggle the AutoBraces feature."));
			case "Msg_VAssistCompatibility_GetDescription":
				return "This extension will be disabled while the Visual Assist is active since its functionality is provided by both the Visual Assist and the SmartHelp add-ins.";
			}
			return null;
		}

		/// <summary>
		/// Handle from SetWindowsHookEx; zero means no hook is installed.
		/// </summary>
		uint hook;
		Chain chain;
		EnvDTE.DocumentEvents document_events;
		EnvDTE.TextEditorEvents text_editor_events;
		/// <summary>
		/// Keeps each CommandEvents object that got a handler, so OnDisconnection detaches the same
		/// ones.
		/// </summary>
		myArrayList command_events = new myArrayList();

		protected internal override void OnConnection(Extensibility.ext_ConnectMode connect_mode)
		{
			// The editor commands that stand for the actions; each event gets the guid and id of
			// its command, so the guid and id BeforeExecute reports find it.
			string[] names = { "Edit.Delete", "Edit.DeleteBackwards", "Edit.CharLeft", "Edit.CharRight", "Edit.WordPrevious", "Edit.WordNext",
								 "Edit.LineUp", "Edit.LineEnd" };
			// Edit.LineUp and Edit.LineEnd map to ABORT; InsertBrace runs both itself and marks
			// them in ignore_commands first so they do not abort its own pair.
			Action[] actions = { Action.DELETE, Action.DELETE_BACKWARD, Action.CHAR_LEFT, Action.CHAR_RIGHT, Action.WORD_LEFT, Action.WORD_RIGHT,
								   Action.ABORT, Action.ABORT };
			Command[] commands = new Command[names.Length];
			for (int i = 0; i < names.Length; i++)
				commands[i] = Globals.app.Commands.Item(names[i], -1);
			for (int i = 0; i < names.Length; i++)
			{
				Event event_ = new Event(names[i]);
				event_.guid = commands[i].Guid;
				event_.id = commands[i].ID;
				// Maps each command Event to its Action; OnBeforeExecute later looks these up by
				// guid and id.
				events[event_] = actions[i];
			}
			// Registered by name, the events are put under their guid and id now.
			Event.id_guid_index.Rehash();
			// One CommandEvents object per command, all routed to the same OnBeforeExecute
			// handler.
			foreach (Command command in commands)
			{
				CommandEvents command_event = Globals.app.Events.get_CommandEvents(command.Guid, command.ID);
				command_event.BeforeExecute += new _dispCommandEvents_BeforeExecuteEventHandler(OnBeforeExecute);
				command_events.Add(command_event);
			}
			document_events = Globals.app.Events.get_DocumentEvents(null);
			document_events.DocumentClosing += new _dispDocumentEvents_DocumentClosingEventHandler(OnDocumentClosing);
			text_editor_events = Globals.app.Events.get_TextEditorEvents(null);
			text_editor_events.LineChanged += new _dispTextEditorEvents_LineChangedEventHandler(OnLineChanged);

			// The braces are typed as WM_CHAR messages this thread's editor takes from its queue.
			chain = new Chain(new PatchFunction(MessageHook), 3);
			// Installed for the current thread only, so the hook sees just the messages this
			// thread takes from its queue.
			hook = eldanix.Win32.SetWindowsHookEx(eldanix.Win32.WH_GETMESSAGE, (int) chain.HookFn, 0, eldanix.Win32.GetCurrentThreadId());
		}

		protected internal override void OnDisconnection(Extensibility.ext_DisconnectMode remove_mode)
		{
			// Unhooked before the chain goes, so no message reaches a dismantled chain.
			if (hook != 0)
			{
				eldanix.Win32.UnhookWindowsHookEx(hook);
				hook = 0;
			}
			if (chain != null)
			{
				chain.Dismantle();
				chain = null;
			}
			if (text_editor_events != null)
			{
				text_editor_events.LineChanged -= new _dispTextEditorEvents_LineChangedEventHandler(OnLineChanged);
				text_editor_events = null;
			}
			if (document_events != null)
			{
				document_events.DocumentClosing -= new _dispDocumentEvents_DocumentClosingEventHandler(OnDocumentClosing);
				document_events = null;
			}
			foreach (CommandEvents command_event in command_events)
				command_event.BeforeExecute -= new _dispCommandEvents_BeforeExecuteEventHandler(OnBeforeExecute);
			command_events.Clear();
			// The events table and the static index are emptied so a later OnConnection rebuilds
			// them without stale guid keys.
			events.Clear();
			Event.id_guid_index.Clear();
		}

		/// <summary>
		/// Looks up the command with a probe Event holding only guid and id. The index holds each
		/// named event under itself, so GetTransparent swaps the probe for the named instance,
		/// whose name is checked against ignore_commands. A name found there was run by this
		/// extension: one entry is removed and the command passes. Otherwise the mapped action
		/// runs; every action mapped here returns false, so cancel stays false and the command
		/// still runs.
		/// </summary>
		void OnBeforeExecute(string guid, int id, object custom_in, object custom_out, ref bool cancel)
		{
			if (VisualAssist_detected)
				return ;
			try
			{
				object action;
				object e = new Event(guid, id);
				if (events.Get(e, out action))
				{
					if (Event.id_guid_index.GetTransparent(e, ref e))
					{
						Data data = GetData();
						if (data.ignore_commands.Contains((e as Event).name))
						{
							data.ignore_commands.Remove((e as Event).name);
							cancel = false;
							return ;
						}
					}
					cancel = ExecuteAction((Action) action);
				}
				else
					cancel = false;
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Drops the closing document's Data so the table does not hold it; a document never used
		/// has no entry.
		/// </summary>
		void OnDocumentClosing(Document document)
		{
			try
			{
				if (documents.ContainsKey(document))
					documents.Remove(document);
			}
			catch (Exception) { }
		}

		/// <summary>
		/// A line change marked by an OnLineChanged entry in ignore_commands is the extension's
		/// own; Remove consumes one entry and the handler stops. Any other change clears the pairs
		/// through ABORT.
		/// </summary>
		void OnLineChanged(TextPoint start, TextPoint end, int hint)
		{
			if (VisualAssist_detected)
				return ;
			try
			{
				Data data = GetData();
				if (data.ignore_commands.Remove("OnLineChanged"))
					return ;
				ExecuteAction(Action.ABORT);
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Unpacks the hook's code, wparam and lparam from the first three ring slots.
		/// </summary>
		private int MessageHook(SmartHelp3.APIPatcher.Ring ring)
		{
			return (int) MessageHook(ring[0], (uint) ring[1],  (uint) ring[2]);
		}
		/// <summary>
		/// Acts only on messages being removed from the queue (PM_REMOVE), so a message merely
		/// peeked is not handled. For a bracket WM_CHAR aimed at the text editor window the
		/// matching action runs; when it handled the key, the message is blanked and the next hook
		/// is not called, so the editor never types the character. Everything else goes on to
		/// CallNextHookEx.
		/// </summary>
		private uint MessageHook(int code, uint wparam, uint lparam)
		{
			if (code == eldanix.Win32.HC_ACTION && wparam == eldanix.Win32.PM_REMOVE && !VisualAssist_detected)
			{
				unsafe
				{
					eldanix.MSG* message = (eldanix.MSG*) lparam;
					if (message->message == eldanix.Win32.WM_CHAR || message->message == eldanix.Win32.WM_KEYDOWN)
						if (MSDN.Compare(message->hwnd, Globals.VC_TEXT_EDITOR))
						{
							if (message->message == eldanix.Win32.WM_KEYDOWN)
							{
								// Escape aborts only when no completion window is found, so
								// dismissing a completion list keeps the pairs.
								if (flush_on_esc && message->wparam == eldanix.Win32.VK_ESCAPE && !MSDN.FindTopLevelWindow(Globals.VC_COMPLETOR))
									ExecuteAction(Action.ABORT);
							}
							else
							{
								bool process = false;
								switch(message->wparam)
								{
								case '(':
									process = ExecuteAction(Action.OPEN_BRACE);
									break;
								case '[':
									process = ExecuteAction(Action.OPEN_BRACE_SQUARE);
									break;
								case '{':
									process = ExecuteAction(Action.OPEN_BRACE_CURLY);
									break;
								case ')':
									process = ExecuteAction(Action.CLOSE_BRACE);
									break;
								case ']':
									process = ExecuteAction(Action.CLOSE_BRACE_SQUARE);
									break;
								case '}':
									process = ExecuteAction(Action.CLOSE_BRACE_CURLY);
									break;
								// Backslash and bar leave process false, so they reach the editor
								// unchanged.
								case '\\':
									break;
								case '|':
									break;
								}
								if (process)
								{
									// Message 0 is WM_NULL, which does nothing, so the bracket the
									// extension already inserted or skipped is not typed again.
									message->message = 0;
									return 0;
								}				
							}
					}
				}
			}
			return eldanix.Win32.CallNextHookEx(hook, code, wparam, lparam);
		}

		/// <summary>
		/// ABORT clears the stack and the ignore set of the active document.
		/// </summary>
		enum Action { ABORT, DELETE, DELETE_BACKWARD, CARRY_ON, OPEN_BRACE, OPEN_BRACE_CURLY, OPEN_BRACE_SQUARE, CLOSE_BRACE, CLOSE_BRACE_CURLY, CLOSE_BRACE_SQUARE, CHAR_LEFT, CHAR_RIGHT, WORD_LEFT, WORD_RIGHT }
		
		/// <summary>
		/// Returns true only when InsertBrace or SkipBrace did the work, telling the hook to
		/// swallow the typed character; other actions return false. The finally part runs even when
		/// an action throws: with autoskip_disabled the pairs are cleared after every action, and
		/// the animation follows the new stack.
		/// </summary>
		bool ExecuteAction(AutoBraces.Action action)
		{
			if (VisualAssist_detected)
				return false;
			if (!IsLanguageSupported())
				return false;
			try
			{
				switch(action)
				{
				case Action.ABORT:
					GetData().Abort();
					break;
				case Action.DELETE:
					DeleteChar(false);
					break;
				case Action.DELETE_BACKWARD:
					DeleteChar(true);
					break;
				case Action.OPEN_BRACE:
					return handle_round && InsertBrace("(", ")");
				case Action.OPEN_BRACE_CURLY:
					return handle_curly && InsertBrace("{", "}");
				case Action.OPEN_BRACE_SQUARE:
					return handle_square && InsertBrace("[", "]");
				case Action.CLOSE_BRACE:
					return handle_round && SkipBrace(")");
				case Action.CLOSE_BRACE_CURLY:
					return handle_curly && SkipBrace("}");
				case Action.CLOSE_BRACE_SQUARE:
					return handle_square && SkipBrace("]");
				case Action.CHAR_LEFT:
					MoveCursor(false, true);
					break;
				case Action.CHAR_RIGHT:
					MoveCursor(false, false);
					break;
				case Action.WORD_LEFT:
					MoveCursor(true, true);
					break;
				case Action.WORD_RIGHT:
					MoveCursor(true, false);
					break;
				}
			}
			finally
			{
				if (autoskip_disabled)
					GetData().Abort();
				UpdateAnimation();
			}
			return false;
		}
		/// <summary>
		/// Types both brackets itself: close goes in at the caret, the edit point steps back before
		/// it and open goes in front. Edit.CharLeft then moves the caret back one place, and is
		/// marked in ignore_commands first so OnBeforeExecute lets it through instead of treating
		/// it as a user move. The pair is pushed last, so a step that throws leaves the stack
		/// unchanged.
		/// </summary>
		bool InsertBrace(string open, string close)
		{
			TextDocument text_document = Globals.app.ActiveDocument.Object("TextDocument") as TextDocument;
			if (text_document == null)
				return false;
			TextSelection text_selection = text_document.Selection;
			EditPoint edit_point = text_selection.TopPoint.CreateEditPoint();
			Undo undo = new Undo().Begin("AutoBrace " + open + close);
			try
			{
				// A selection is replaced: it is deleted before the braces go in.
				if (!text_selection.IsEmpty)
					text_selection.Delete(1);
				// Caret shown at column one of the point but with the anchor further right: the
				// line is padded to the anchor column and the edit point moved to the line end, so
				// the braces land where the caret appears.
				if (edit_point.DisplayColumn == 1 && text_selection.AnchorColumn != 1)
				{
					text_selection.PadToColumn(text_selection.AnchorColumn);
					text_selection.EndOfLine();
					edit_point = text_selection.TopPoint.CreateEditPoint();
				}
				edit_point.Insert(close);
				edit_point.CharLeft();
				edit_point.Insert(open);
				Data data = GetData();
				if (open == "{" && new_line_curly)
				{
					// Copies the current line's leading whitespace so the '}' line gets the same
					// indent; '    if (x) {' is followed by a line of four spaces then '}'.
					StringBuilder stuff = new StringBuilder();
					EditPoint stuffer = edit_point.CreateEditPoint();
					stuffer.StartOfLine();
					while (Char.IsWhiteSpace(stuffer.GetText(1)[0]))
					{
						stuff.Append(stuffer.GetText(1));
						stuffer.CharRight();
					}
					edit_point.Insert(Environment.NewLine + stuff);
					// LineUp and LineEnd take the caret back to the end of the '{' line; both
					// commands and the LineChanged they cause are marked so none of them aborts
					// the new pair.
					data.ignore_commands.AddRange(new string[] { "Edit.LineUp", "Edit.LineEnd", "OnLineChanged" });
					Globals.app.ExecuteCommand("Edit.LineUp", "");
					Globals.app.ExecuteCommand("Edit.LineEnd", "");
				}
				else
				{
					// With space_after_brace, '(' yields '( )' instead of '()'.
					if (space_after_brace && open == "(")
						edit_point.Insert(" ");
					data.ignore_commands.Add("Edit.CharLeft");
					Globals.app.ExecuteCommand("Edit.CharLeft", "");
				}
				data.stack.Push(new string[] { open, close });
			}
			finally
			{
				// End always runs, closing the undo unit opened above even when insertion throws.
				undo.End();
			}
			return true;			
		}
		/// <summary>
		/// Returns true when the typed closer matched a pending one and the caret moved over it, so
		/// the hook drops the keystroke. A selection aborts all pairs and the closer is typed
		/// normally; with an empty stack it is simply typed.
		/// </summary>
		bool SkipBrace(string close)
		{
			TextDocument text_document = Globals.app.ActiveDocument.Object("TextDocument") as TextDocument;
			if (text_document == null)
				return false;
			TextSelection text_selection = text_document.Selection;
			if (!text_selection.IsEmpty)
				return ExecuteAction(Action.ABORT);
			Data data = GetData();
			if (data.stack.Count == 0)
				return false;
			// For '}' under new_line_curly the closer may sit on a later line: whitespace and line
			// breaks after the caret are scanned, and if '}' follows, the gap is deleted and the
			// caret steps past it. E.g. '{', newline, four spaces, '}' with the caret after '{'
			// becomes '{}' with the caret after '}'. Any other character ends the scan and the
			// plain check below runs.
			if (new_line_curly && close == "}")
			{
				EditPoint edit_point = text_selection.TopPoint.CreateEditPoint();
				EditPoint edit_pointier = edit_point.CreateEditPoint();
				bool skipping = true;
				while (skipping)
					switch(edit_pointier.GetText(1)[0])
					{
					case '\t':
					case '\n':
					case '\v':
					case '\f':
					case '\r':
					case ' ':
						edit_pointier.CharRight();
						break;
					case '}':
						// Deleting the gap changes lines, so the LineChanged it causes is marked
						// to be ignored.
						data.ignore_commands.Add("OnLineChanged");
						edit_point.Delete(edit_pointier.AbsoluteCharOffset - edit_point.AbsoluteCharOffset);
						data.stack.Pop();
						data.ignore_commands.Add("Edit.CharRight");
						Globals.app.ExecuteCommand("Edit.CharRight", "");
						return true;
					default:
						skipping = false;
						break;
					}
			}
			// Plain case: the typed closer, the top pair's closer and the character under the
			// caret are compared; on a match the pair is popped and the caret moves right instead
			// of the key being typed.
			if (Utils.Equals(close, (data.stack.Peek() as string[])[1], text_selection.TopPoint.CreateEditPoint().GetText(1)))
			{
				data.stack.Pop();
				data.ignore_commands.Add("Edit.CharRight");
				Globals.app.ExecuteCommand("Edit.CharRight", "");
				return true;
			}
			return false;
		}
		/// <summary>
		/// Keeps the stack in step with Delete and Backspace without cancelling them, so the editor
		/// still removes its own character afterwards. A selection containing any bracket clears
		/// all pairs; Delete on the top pair's closer pops that pair.
		/// </summary>
		void DeleteChar(bool backward)
		{
			TextDocument text_document = Globals.app.ActiveDocument.Object("TextDocument") as TextDocument;
			if (text_document == null)
				return ;
			TextSelection text_selection = text_document.Selection;
			Data data = GetData();
			if (data.stack.Count == 0)
				return ;
			if (!text_selection.IsEmpty && text_selection.Text.IndexOfAny(new char[] { '(', ')', '{', '}', '[', ']' }) != -1)
			{
				ExecuteAction(Action.ABORT);
				return ;
			}
			EditPoint edit_pointier = text_selection.TopPoint.CreateEditPoint();
			if (backward)
			{
				// Backspace over the top pair's opener pops the pair, then steps right at most
				// eleven times, stopping at the first non-whitespace character. If that is the
				// matching closer, whitespace around it and the closer are deleted: for '( )' with
				// the caret after '(', ' )' goes here and '(' goes by the Backspace itself.
				edit_pointier.CharLeft();
				string[] brace = data.stack.Peek() as string[];
				if (brace[0] == edit_pointier.GetText(1))
				{
					data.stack.Pop();
					int i = 10;
					do
						edit_pointier.CharRight();
					while (--i >= 0 && Char.IsWhiteSpace(edit_pointier.GetText(1)[0]));
					if (brace[1] == edit_pointier.GetText(1))
					{
						edit_pointier.DeleteWhitespace();
						edit_pointier.Delete(1);
						return ;
					}
				}
				else
				{
					// Backspace over any other character: the line change it causes is marked so
					// OnLineChanged keeps the pairs.
					data.ignore_commands.Add("OnLineChanged");
					return;
				}
			}
			else
				if ((data.stack.Peek() as string[])[1] == edit_pointier.GetText(1))
					data.stack.Pop();
		}
		/// <summary>
		/// Measures the text a caret move would cross: from the selection top leftward or from its
		/// bottom rightward, by one character or one word. Crossing just the top pair's closer pops
		/// that pair; crossing any other bracket aborts all pairs; moves over plain text keep them.
		/// The command itself is never cancelled.
		/// </summary>
		void MoveCursor(bool word, bool left)
		{
			TextDocument text_document = Globals.app.ActiveDocument.Object("TextDocument") as TextDocument;
			if (text_document == null)
				return ;
			TextSelection text_selection = text_document.Selection;
			Data data = GetData();
			if (data.stack.Count == 0)
				return ;
			if (!text_selection.IsEmpty && text_selection.Text.IndexOfAny(new char[] { '(', ')', '{', '}', '[', ']' }) != -1)
			{
				ExecuteAction(Action.ABORT);
				return ;
			}
			EditPoint edit_pointier = (left ? text_selection.TopPoint : text_selection.BottomPoint).CreateEditPoint(), edit_pointier2 = edit_pointier.CreateEditPoint();
			if (left)
				if (word)
					edit_pointier.WordLeft(1);
				else
					edit_pointier.CharLeft(1);
			else
				if (word)
					edit_pointier2.WordRight(1);
				else
					edit_pointier2.CharRight(1);
			int selection_length = edit_pointier2.AbsoluteCharOffset - edit_pointier.AbsoluteCharOffset;
			// A zero length means the move crosses nothing, as at a document edge.
			if (selection_length <= 0)
				return ;
			if (selection_length == 1 && edit_pointier.GetText(selection_length) == (data.stack.Peek() as string[])[1])
			{
				data.stack.Pop();
				return ;
			}
			if (edit_pointier.GetText(selection_length).IndexOfAny(new char[] { '(', ')', '{', '}', '[', ']' }) != -1)
			{
				ExecuteAction(Action.ABORT);
				return ;
			}
		}

		/// <summary>
		/// Per-document Data keyed by the Document object, filled lazily by GetData and trimmed by
		/// OnDocumentClosing.
		/// </summary>
		Hashtable documents = new Hashtable();
		/// <summary>
		/// State for one document: stack holds string[2] pairs {open, close} with the innermost on
		/// top; ignore_commands holds self-issued command names and the OnLineChanged marker, each
		/// consumed once.
		/// </summary>
		sealed class Data
		{
			public System.Collections.Stack stack = new System.Collections.Stack();
			public MultiSet ignore_commands = new MultiSet();
			public void Abort()
			{
				stack.Clear();
				ignore_commands.Clear();
			}
		}

		/// <summary>
		/// Creates the active document's Data on first use and returns the stored one afterwards.
		/// </summary>
		Data GetData()
		{
			object res;
			if (!myHashtable.Get(documents, Globals.app.ActiveDocument, out res))
			{
				res = new Data();
				documents[Globals.app.ActiveDocument] = res;
			}
			return (Data) res;
		}

		/// <summary>
		/// Status-bar animations keyed by one or two closing brackets, filled in the constructor.
		/// </summary>
		Hashtable icons = new Hashtable();

		/// <summary>
		/// Key for an editor command. Built by name, it files itself in id_guid_index while guid is
		/// still null, so it hashes by name; once guid and id are set its hash changes, so
		/// OnConnection rehashes the index. Two events compare by guid and id when both carry a
		/// guid, else by name.
		/// </summary>
		private sealed class Event
		{
			public Event(string name)
			{
				this.name = name;
				id_guid_index[this] = this;
			}
			/// <summary>
			/// Probe built from BeforeExecute's arguments; it carries a guid, so against stored
			/// events, which also have one, it matches by guid and id only.
			/// </summary>
			public Event(string guid, int id)
			{
				this.name = "?!";
				this.guid = guid;
				this.id = id;
			}
			public override bool Equals(object obj)
			{
				Event event_ = obj as Event;
				if (event_ == null)
					return false;
				if (guid != null && event_.guid != null)
					return id == event_.id && guid == event_.guid;
				else
					return name == event_.name;
			}
			public override int GetHashCode()
			{
				if (guid != null)
					return guid.GetHashCode() ^ id.GetHashCode();
				else
					return name.GetHashCode();
			}
			public static myHashtable id_guid_index = new myHashtable();
			public string name;
			public string  guid;
			public int id;
		}
		/// <summary>
		/// Maps each command Event to the Action it triggers.
		/// </summary>
		myHashtable events = new myHashtable();

		/// <summary>
		/// Loads all twelve icons up front: each single closer and each ordered pair of two, keyed
		/// the way UpdateAnimation builds its keys.
		/// </summary>
		private AutoBraces()
		{
			icons["}"] = CreateAnimation("...ClosedC.bmp");
			icons["}}"] = CreateAnimation(@"...ClosedCC.bmp");
			icons["})"] = CreateAnimation(@"...ClosedCR.bmp");
			icons["}]"] = CreateAnimation(@"...ClosedCS.bmp");
			icons[")"] = CreateAnimation(@"...ClosedR.bmp");
			icons[")}"] = CreateAnimation(@"...ClosedRC.bmp");
			icons["))"] = CreateAnimation(@"...ClosedRR.bmp");
			icons[")]"] = CreateAnimation(@"...ClosedRS.bmp");
			icons["]"] = CreateAnimation(@"...ClosedS.bmp");
			icons["]}"] = CreateAnimation(@"...ClosedSC.bmp");
			icons["])"] = CreateAnimation(@"...ClosedSR.bmp");
			icons["]]"] = CreateAnimation(@"...ClosedSS.bmp");
		}

		/// <summary>
		/// Shows the icon for the innermost pending closers: none for an empty stack, the top
		/// closer for one pair, the top then the next closer for more. E.g. typing '(' then '{'
		/// gives key '})'. The animation is only switched when the icon changes, and failures are
		/// swallowed.
		/// </summary>
		void UpdateAnimation()
		{
			if (disable_animation)
			{
				if (current_anim != null)
				{
					Globals.app.StatusBar.Animate(false, current_anim);
					current_anim = null;
				}
				return ;
			}
			try
			{
				object anim = null;
				Data data = GetData();
				switch(data.stack.Count)
				{
				case 1:
					myHashtable.GetTransparent(icons, (data.stack.Peek() as string[])[1], ref anim);
					break;
				case 0:
					break;
				default:
					// ToArray lists the stack from the top down, so braces[0] is the innermost
					// pair.
					object[] braces = data.stack.ToArray();
					myHashtable.GetTransparent(icons, (braces[0] as string[])[1] + (braces[1] as string[])[1], ref anim);
					break;
				}
				IPictureDisp anim2 = anim as IPictureDisp;
				if (current_anim != anim2)
				{
					if (current_anim != null)
						Globals.app.StatusBar.Animate(false, current_anim);
					if (anim2 != null)
						Globals.app.StatusBar.Animate(true, anim2);
					current_anim = anim2;
				}
			}
			catch
			{}
		}
		IPictureDisp current_anim;

		/// <summary>
		/// Resolves a name beginning with '...' against the manifest resources by suffix, loads the
		/// bitmap with Bitmap(Type, string) and converts it to the IPictureDisp the status bar
		/// takes.
		/// </summary>
		static IPictureDisp CreateAnimation(string resource_name)
		{
			if (resource_name.StartsWith("..."))
			{
				// Dropping two characters keeps one leading dot, so a match must start at a
				// dot-separated segment of the resource name.
				resource_name = resource_name.Substring(2);
					foreach (string name in SmartHelp.GetManifestResourceNames(null))
						if (name.EndsWith(resource_name))
						{
							// The first dot-separated segment is cut from the found name before it
							// is handed to Bitmap.
							resource_name = name.Substring(name.IndexOf('.') + 1);
							break ;
						}
			}
			using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(typeof(SmartHelp), resource_name))
			{
				// AxHost's protected static GetIPictureDispFromPicture is reached through this
				// subclass.
				ImageToIPictureDispConverter axhost = new ImageToIPictureDispConverter();
				return axhost.GetIPictureDispFromImage(bmp);
			}
		}
		#region Image -> IpictureDisp
		/// <summary>
		/// Converts an Image to an IPictureDisp so it can be used in an AxHost control
		/// </summary>
		[ComVisible(false)]
		public class ImageToIPictureDispConverter : System.Windows.Forms.AxHost
		{
			public ImageToIPictureDispConverter() : base("D3E34B21-9D75-101A-8C3D-00AA001A1652") { }
			public IPictureDisp GetIPictureDispFromImage(System.Drawing.Image image)
			{
				return (IPictureDisp)System.Windows.Forms.AxHost.GetIPictureDispFromPicture(image);
			}
		}
		#endregion

		/// <summary>
		/// Cached compatibility extension; only a found one is cached, so the search repeats while
		/// none is found.
		/// </summary>
		SmartHelp3.SpecialExtensions.VAssistCompatibilityExtension.VAssistCompatibility VisualAssist_detected_cache = null;
		/// <summary>
		/// False when no compatibility extension exists; otherwise it is asked on every read, so
		/// the result follows its current answer.
		/// </summary>
		bool VisualAssist_detected
		{
			get
			{
				if (VisualAssist_detected_cache == null)
					VisualAssist_detected_cache = FindExtension(typeof(SmartHelp3.SpecialExtensions.VAssistCompatibilityExtension.VAssistCompatibility)) as SmartHelp3.SpecialExtensions.VAssistCompatibilityExtension.VAssistCompatibility;
				return VisualAssist_detected_cache != null && VisualAssist_detected_cache.IsVisualAssistDetected(this);
			}
		}
	}
}
