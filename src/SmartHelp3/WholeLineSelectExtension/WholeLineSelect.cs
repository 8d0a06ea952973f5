/*
 * Turns a triple left click in the code editor into a whole-line selection, and can turn a triple
 * click in a help browser window into a help toggle. A mouse hook on the current thread, installed
 * on connection, watches button messages. A double-click stores its time and point, and a
 * left-button press within the system double-click time afterwards counts as the third click. When
 * the hook handles a click it returns 1 to swallow the message; otherwise it passes the message on
 * with CallNextHookEx. An options page binds two check boxes to the extension's option fields.
 */
namespace SmartHelp3.WholeLineSelectExtension
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using Microsoft.Win32;
    using Extensibility;
    using eldanix;
    using EnvDTE;
    using SmartHelpExtension = SmartHelp3.SmartHelpExtension;
    using SmallCommands = SmartHelp3.SmallCommandsExtension.SmallCommands;
    using Globals = SmartHelp3.Globals;

    [Done]
    [InitPriority(InitPriorityAttribute.RELATIVE.AFTER, typeof(SmallCommands))]
    [Guide("...WholeLineSelect.html")]
    sealed class WholeLineSelect : SmartHelpExtension
    {
        /// <summary>
        /// Largest vertical distance, in pixels, between the double-click and the third press for
        /// both to count as the same line.
        /// </summary>
        const int    vertical_sensitivity = 16;
        uint         hook;
        APIPatcher.Chain chain;
        /// <summary>
        /// Tick count of the last double-click, or 0 when no triple click is pending.
        /// </summary>
        ulong        lmbticks;
        Point        mousept;

        [MapTarget] volatile bool toggle_help_on_triple_click;
        [MapTarget] volatile bool include_eol_in_selection;

        protected internal override void OnConnection(ext_ConnectMode connect_mode)
        {
            // The chain wraps MouseHook(Ring) as a native callback with three arguments; the hook
            // is bound to the current thread only.
            chain = new APIPatcher.Chain(MouseHook, 3);
            hook = Win32.SetWindowsHookEx((int)Hook.MOUSE, (int)chain.HookFn, 0, Win32.GetCurrentThreadId());
        }

        protected internal override void OnDisconnection(ext_DisconnectMode remove_mode)
        {
            // Unhooked before the chain goes, so no message reaches a dismantled chain.
            if (hook != 0) {
                Win32.UnhookWindowsHookEx(hook);
                hook = 0;
            }
            if (chain != null) {
                chain.Dismantle();
                chain = null;
            }
        }

        protected internal override Options[] GetOptions()
        {
            return new Options[] { new WholeLineSelectPage(this) };
        }

        protected internal override SHCommand[] GetCommands()
        {
            return new SHCommand[] { new SHOnOffCommand("SHWholeLineSelect", "...WholeLineSelect.bmp", "WholeLineSelect", "Enable/Disable the WholeLineSelect feature") };
        }

        /// <summary>
        /// Unpacks the three raw hook arguments from the ring: code, wParam and lParam.
        /// </summary>
        unsafe int MouseHook(APIPatcher.Ring ring) { return (int)MouseHook(ring[0], (uint)ring[1], (uint)ring[2]); }
        unsafe uint MouseHook(int code, uint wparam, uint lparam)
        {
            // Only HC_ACTION notifications are examined, and lock(this) serializes access to the
            // click state.
            if (code == Win32.HC_ACTION)
            lock (this) {
                MOUSEHOOKSTRUCT* p = (MOUSEHOOKSTRUCT*)(UIntPtr)lparam;
                switch (wparam) {
                case (uint)Win32.Message.WM_LBUTTONDBLCLK:
                    lmbticks = Utils.Ticks;
                    mousept = (Point)p->pt;
                    break;

                case (uint)Win32.Message.WM_LBUTTONDOWN:
                    // Ticks is compared with the double-click time, so it is read as milliseconds.
                    // Example: a double-click at 10000 with a 500 ms limit makes a press at 10300
                    // a triple click, since 10500 >= 10300.
                    if (lmbticks + Win32.GetDoubleClickTime() >= Utils.Ticks) {
                        // Cleared so that a fourth press is not taken as another triple click.
                        lmbticks = 0;
                        int hwnd = p->hwnd;
                        if (MSDN.Compare(hwnd, Globals.VC_TEXT_EDITOR)) {
                            // Triple-click in the Editor
                            if (Math.Abs(p->pt.y - mousept.Y) < vertical_sensitivity && Select(hwnd))
                                return 1;
                            // Eat the message
                        } else if (MSDN.Compare(hwnd, Globals.VC_IE_SERVER) && toggle_help_on_triple_click) {
                            SmallCommands sc = FindExtension(typeof(SmallCommands)) as SmallCommands;
                            if (sc != null)
                                sc.ToggleHelp();
                            return 1;
                            // Eat the message
                        }
                    }
                    break;

                case (uint)Win32.Message.WM_RBUTTONDOWN:
                case (uint)Win32.Message.WM_MBUTTONDOWN:
                case (uint)Win32.Message.WM_XBUTTONDOWN:
                    // Any other button press breaks the click sequence.
                    lmbticks = 0;
                    break;

                case (uint)Win32.Message.WM_LBUTTONUP:
                case (uint)Win32.Message.WM_RBUTTONUP:
                case (uint)Win32.Message.WM_RBUTTONDBLCLK:
                    break;
                }
            }

            return Win32.CallNextHookEx(hook, code, wparam, lparam);
        }
        
        /// <summary>
        /// Acts only when the selection lies within one line. Any automation failure returns false,
        /// so the click passes through to the editor.
        /// </summary>
        bool Select(int hwnd)
        {
            try {
                TextSelection s = (TextSelection)Globals.app.ActiveDocument.Selection;
                if (s.TopLine != s.BottomLine)
                    return false;
                if (include_eol_in_selection)
                    s.SelectLine();
                else {
                    s.StartOfLine();
                    // Passing true extends from the line start instead of moving the caret, so the
                    // selection stops before the end-of-line.
                    s.EndOfLine(true);
                }
            } catch {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Laid out to match the Win32 mouse hook structure that lParam points to.
        /// </summary>
        struct MOUSEHOOKSTRUCT
        {
            public POINT pt;
            public int hwnd;
            public uint HitTestCode;
            public int ExtraInfo;
        }
    }


    [OptionsIcon("...WholeLineSelect.bmp")]
    class WholeLineSelectPage : Options
    {
        /// <summary>
        /// MapTo names the option field of WholeLineSelect that each box is tied to.
        /// </summary>
        [MapTo("toggle_help_on_triple_click")] CheckBox toggle_help;
        [MapTo("include_eol_in_selection")] CheckBox include_eol;
        ToolTip tooltip;
        System.ComponentModel.IContainer components;

        public WholeLineSelectPage(SmartHelpExtension parent) :
          base(parent) { InitializeComponent(); }

        protected override void Dispose(bool disposing)
        {
            if( disposing && (components != null) ) {  components.Dispose();  }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toggle_help = new System.Windows.Forms.CheckBox();
            this.include_eol = new System.Windows.Forms.CheckBox();
            this.tooltip = new System.Windows.Forms.ToolTip(this.components);

            this.SuspendLayout();
            this.toggle_help.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.toggle_help.Location = new System.Drawing.Point(8, 4);
            this.toggle_help.Name = "toggle_help";
            this.toggle_help.Size = new System.Drawing.Size(196, 24);
            this.toggle_help.TabIndex = 0;
            this.toggle_help.Text = "&Toggle help on triple-click";
            this.tooltip.SetToolTip(this.toggle_help, "If checked, triple-click on help window will switch you to the last used document" +
                    ".");
            this.toggle_help.CheckedChanged += new System.EventHandler(Modified);

            this.include_eol.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.include_eol.Location = new System.Drawing.Point(8, 28);
            this.include_eol.Name = "include_eol";
            this.include_eol.Size = new System.Drawing.Size(176, 24);
            this.include_eol.TabIndex = 1;
            this.include_eol.Text = "Include &EOL in selection";
            this.tooltip.SetToolTip(this.include_eol, "If checked, selection will end right at the beginning of the next line.");
            this.include_eol.CheckedChanged += new System.EventHandler(Modified);

            this.Controls.AddRange(new Control[] { toggle_help, include_eol });
            this.Name = "WholeLineSelectPage";
            this.Size = new Size(212, 56);
            this.ResumeLayout(false);
        }

        public override string ToString()
        {
            return "Whole line select";
        }
    }
}
