/*
 * Installs a thread-level WH_GETMESSAGE hook that watches key messages sent to the text editor
 * window and turns a Tab typed right after an identifier character into a word-completion request.
 * On key down, the message is blanked and kill_tab is set, but only if no modifier is held,
 * nothing is selected, the caret isn't at the start of the line and the preceding character is a
 * letter, digit or underscore. The matching key up then runs Edit.CompleteWord; if the line and
 * caret stay unchanged and no completion window shows up, it inserts a literal tab as one undo
 * step instead. An Escape key-up can set gimme_real_tab so that the next Tab passes through
 * untouched. While the Visual Assist compatibility extension reports Visual Assist as active, the
 * hook does nothing and the command reports itself unsupported.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using eldanix;
using SmartHelp3.APIPatcher;
using stdole;
using SmartHelp3.SpecialExtensions.VAssistCompatibilityExtension;

namespace SmartHelp3.AutoCompleteOnTabExtension
{
	[SpecialVisualAssistHandling]
	[Done]
	[Guide("...AutoCompleteOnTab.html")]
	sealed class AutoCompleteOnTab : SmartHelpExtension
	{
		Chain chain;
		uint hook;

		/// <summary>
		/// Bound to the options page checkbox; volatile because the hook procedure reads it while
		/// the options page may change it.
		/// </summary>
		[MapTarget] volatile bool real_tab_after_esc;

		/// <summary>
		/// Set when a Tab key-down was swallowed; the matching key-up consumes it and runs the
		/// completion.
		/// </summary>
		bool kill_tab;
		/// <summary>
		/// Set by an Escape key-up so that the next Tab goes through as a plain tab. It is cleared
		/// by that Tab's key-up or by the key-down of any other key.
		/// </summary>
		bool gimme_real_tab;

		AutoCompleteOnTab()
		{
			real_tab_after_esc = true;

			kill_tab = false;
			gimme_real_tab = false;
		}

		protected internal override void OnConnection(Extensibility.ext_ConnectMode connect_mode)
		{
            // MessageHook(Ring) reads three entries from the ring: the hook code, wParam and
            // lParam.
            chain = new Chain(new PatchFunction(MessageHook), 3);
            // Module handle 0 with the current thread id limits the hook to messages pulled by
            // this UI thread.
            hook = Win32.SetWindowsHookEx(Win32.WH_GETMESSAGE, (int)chain.HookFn, 0, Win32.GetCurrentThreadId());
		}

		protected internal override void OnDisconnection(Extensibility.ext_DisconnectMode remove_mode)
		{
			// Unhooks before dismantling the chain so that Windows no longer calls into a
			// procedure that is being torn down.
			if(hook != 0)
			{
				Win32.UnhookWindowsHookEx(hook);
				hook = 0;
			}
			chain.Dismantle();
			chain = null;
		}

		protected internal override SHCommand[] GetCommands()
		{
			return new SHCommand[]
			{
				new SHOnOffCommand("SHAutoCompleteOnTab", "...AutoCompleteOnTab.bmp", "AutoCompleteOnTab", "Enable/disable the AutoCompleteOnTab feature")
			};
		}

		protected internal override Options[] GetOptions()
		{
			return new Options[]
			{
				new AutoCompleteOnTabPage(this)
			};
		}

		SmartHelp3.SpecialExtensions.VAssistCompatibilityExtension.VAssistCompatibility VisualAssist_detected_cache = null;
		/// <summary>
		/// Looks up the compatibility extension once and caches it. If the extension isn't found,
		/// the cache stays null, the lookup repeats on every call and the result is false.
		/// Detection itself is asked for afresh each time.
		/// </summary>
		bool VisualAssist_detected
		{
			get
			{
				if(VisualAssist_detected_cache == null)
					VisualAssist_detected_cache = FindExtension(typeof(SmartHelp3.SpecialExtensions.VAssistCompatibilityExtension.VAssistCompatibility)) as SmartHelp3.SpecialExtensions.VAssistCompatibilityExtension.VAssistCompatibility;
				return VisualAssist_detected_cache != null && VisualAssist_detected_cache.IsVisualAssistDetected(this);
			}
		}

		/// <summary>
		/// The default key binding is Alt+T. The troubleshooter text is returned only while the
		/// feature is enabled and Visual Assist is detected; any other name yields null.
		/// </summary>
		protected override object OnUserNotify(string name, SmartHelpExtension source, object param)
		{
			switch(name)
			{
				case "KeyBinder$GetKeyBindings":	// no translate
					return new ExtensionKeys
					(
						false,
						new KeyBindings
						(
							"SHAutoCompleteOnTab",
							Keys.Alt|Keys.T,
							"Toggle the AutoCompleteOnTab feature."
						)
					);

				case "SHAutoCompleteOnTab":
					return VisualAssist_detected ? EnvDTE.vsCommandStatus.vsCommandStatusUnsupported : EnvDTE.vsCommandStatus.vsCommandStatusEnabled|EnvDTE.vsCommandStatus.vsCommandStatusSupported;

				case "MsgTroubleshooter_GetProblems":
					if(enabled && VisualAssist_detected)
						return "This feature is currently disabled since it is also implemented by the Visual Assist add-in that is active at the moment. To have it enabled anyway, you should either disable the Visual Assist and restart Visual Studio or go to the Visual Assist compatibility page and disable a special Visual Assist handling.";
					break;
				case "Msg_VAssistCompatibility_GetDescription":
					return "This extension will be disabled while the Visual Assist is active since its functionality is provided by both the Visual Assist and the SmartHelp add-ins.";
			}
			return null;
		}

		protected internal override EnvDTE.vsCommandStatus OnQueryCommandStatus(SHCommand command)
		{
			switch(command.name)
			{
				case "SHAutoCompleteOnTab":
					return VisualAssist_detected ? EnvDTE.vsCommandStatus.vsCommandStatusUnsupported : EnvDTE.vsCommandStatus.vsCommandStatusEnabled|EnvDTE.vsCommandStatus.vsCommandStatusSupported;
			}
			return base.OnQueryCommandStatus(command);
		}

		/// <summary>
		/// Adapts the chain's calling form to the typed hook procedure below.
		/// </summary>
		int MessageHook(Ring ring)
		{
			return (int)MessageHook(ring[0], (uint)ring[1], (uint)ring[2]);
		}

		/// <summary>
		/// Returns 1 when it swallows the message itself; otherwise it always ends in
		/// CallNextHookEx, because the empty catch stops any exception from escaping the hook.
		/// </summary>
		unsafe uint MessageHook(int code, uint wparam, uint lparam)
		{
			try
			{
				// A negative code must go straight to the next hook. For WH_GETMESSAGE, lparam
				// points to the MSG about to be delivered, which is why it can be edited in place.
				if(!VisualAssist_detected && code >= 0 && lparam != 0)
				{
					MSG* msg = (MSG*)lparam;

					if(MSDN.Compare(msg->hwnd, Globals.VC_TEXT_EDITOR))
						switch(msg->message)
						{
							case Win32.WM_KEYDOWN:
								// Serializes access to kill_tab and gimme_real_tab, which the
								// key-down and key-up paths update together.
								lock(this)
								{
									if(msg->wparam == (int)Win32.VK_TAB && !IsSpecialKeyPressed())
									{
										// The Tab that follows an armed Escape is passed on
										// unchanged.
										if(gimme_real_tab)
											break;

										EnvDTE.TextDocument textdoc;
										if((textdoc = Globals.app.ActiveDocument.Object("TextDocument") as EnvDTE.TextDocument) == null)
											break;

										EnvDTE.TextSelection sel = textdoc.Selection;
										EnvDTE.EditPoint ep = sel.TopPoint.CreateEditPoint();

										if(ep.AbsoluteCharOffset != sel.BottomPoint.CreateEditPoint().AbsoluteCharOffset)
											break;	// something is selected => an ordinary tab shall be inserted

										if(ep.LineCharOffset == 1)
											break;	// we are at the beginning of a line => ordinary tab

										// Steps one character back so that the character before
										// the caret can be inspected. After "foo|" that is 'o', so
										// the Tab is swallowed; after "x |" it is a space, so an
										// ordinary tab is inserted.
										ep.CharLeft();

										char last = ep.GetText(1)[0];
										if(char.IsLetterOrDigit(last) ||
										   last == '_')
										{
											msg->message = 0;	// something endless loops if this message isn't eliminated
											kill_tab = true;	// doesn't work currently in C++ editor properly. I guess the editor itself is waiting for the WM_KEYUP event in OnChar or something
											// Returning here skips CallNextHookEx for the
											// swallowed key-down.
											return 1;
										}
									}
									else
									{
										// Any other key-down, or a Tab pressed with Shift, Ctrl or
										// Alt, disarms both pending states.
										gimme_real_tab = false;
										kill_tab = false;
									}
								}
								break;
							case Win32.WM_KEYUP:
								switch(msg->wparam)
								{
									case (int)Win32.VK_TAB:
										lock(this)
										{
											// Releasing the Tab that followed Escape ends that
											// state and lets the key-up through.
											if(gimme_real_tab)
											{
												gimme_real_tab = false;
												kill_tab = false;
												break;
											}

											if(kill_tab)
											{
												kill_tab = false;

												EnvDTE.TextDocument textdoc;
												if((textdoc = Globals.app.ActiveDocument.Object("TextDocument") as EnvDTE.TextDocument) == null)
													break;

												EnvDTE.EditPoint ep = textdoc.Selection.TopPoint.CreateEditPoint();

												// Keeps the caret offset and the full line text from
												// before completion so that they can be compared
												// afterwards.
												int cur_pos = ep.AbsoluteCharOffset;
												ep.StartOfLine();
												string old_line = ep.GetText(ep.LineLength);
												try
												{
													bool inserted = false;

													try
													{
														Globals.app.ExecuteCommand("Edit.CompleteWord", "");
														// Gives the completion command time to change the
														// text or open its list before the comparison.
														System.Threading.Thread.Sleep(200);

														EnvDTE.EditPoint ep_after = textdoc.Selection.TopPoint.CreateEditPoint();

														// ep still sits at the start of the line, so this
														// re-reads the whole line. If both the line and the
														// caret are unchanged and no completion window
														// exists, completion did nothing and a real tab is
														// inserted. An exception from the command also falls
														// back to a tab.
														if(old_line == ep.GetText(ep.LineLength) && cur_pos == ep_after.AbsoluteCharOffset)
														{
															HWND hwnd = MSDN.FindTopLevelWindow(Globals.VC_COMPLETOR);
															
															if(!hwnd)
																inserted = true;
														}
													}
													catch {inserted = true;}

													if(inserted)
													{
														// The inserted tab becomes a single undo step named
														// "Tab".
														Undo undo = new Undo().Begin("Tab");
														textdoc.Selection.TopPoint.CreateEditPoint().Insert("\t");
														undo.End();
													}
												}
												finally
												{
													// Blanks the key-up message even if the insertion
													// throws, before returning 1.
													msg->message = 0;
												}
												return 1;
											}
										}
										break;
									case (int)Win32.VK_ESCAPE:
										lock(this)
										{
											// Arming happens on the Escape key-up, after the
											// Escape key-down has already cleared the flags.
											if(real_tab_after_esc)
												gimme_real_tab = true;
										}
										break;
								}
								break;
						}
				}
			}
			catch {}

			return Win32.CallNextHookEx(hook, code, wparam, lparam);
		}

		/// <summary>
		/// The high bit (0x8000) of GetKeyState means the key is held down. Shift, Ctrl and Alt
		/// (Menu) are checked.
		/// </summary>
		static bool IsSpecialKeyPressed()
		{
			if((Win32.GetKeyState((int)Keys.ShiftKey) & 0x8000) != 0)	return true;
			if((Win32.GetKeyState((int)Keys.ControlKey) & 0x8000) != 0)	return true;
			if((Win32.GetKeyState((int)Keys.Menu) & 0x8000) != 0)		return true;

			return false;
		}
	}

	[OptionsIcon("...AutoCompleteOnTab.bmp")]
	class AutoCompleteOnTabPage : Options
	{
		/// <summary>
		/// Checked means real_tab_after_esc is true, so a Tab right after Escape stays a plain tab.
		/// </summary>
		[MapTo("real_tab_after_esc")] System.Windows.Forms.CheckBox dont_autocomplete_after_esc;

		System.ComponentModel.Container components = null;

		public AutoCompleteOnTabPage(SmartHelpExtension parent) : base(parent)
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null) components.Dispose();
			base.Dispose(disposing);
		}

		void InitializeComponent()
		{
			this.dont_autocomplete_after_esc = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// dont_autocomplete_after_esc
			// 
			this.dont_autocomplete_after_esc.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.dont_autocomplete_after_esc.Location = new System.Drawing.Point(8, 4);
			this.dont_autocomplete_after_esc.Name = "dont_autocomplete_after_esc";
			this.dont_autocomplete_after_esc.Size = new System.Drawing.Size(360, 24);
			this.dont_autocomplete_after_esc.TabIndex = 0;
			this.dont_autocomplete_after_esc.Text = "Don't autocomplete if 'tab' is preceded by the &ESC-key";
			this.dont_autocomplete_after_esc.CheckedChanged += new System.EventHandler(this.Modified);
			// 
			// AutoCompleteOnTabPage
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.dont_autocomplete_after_esc});
			this.Name = "AutoCompleteOnTabPage";
			this.Size = new System.Drawing.Size(376, 32);
			this.ResumeLayout(false);
		}

		public override string ToString()
		{
			return "Auto-complete on tab";
		}
	}
}
