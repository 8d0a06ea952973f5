/*
 * Runs a background thread for as long as the extension is connected: OnConnection starts it and
 * OnDisconnection aborts it, and its body is empty. EnumIEs is called once per window handle. It
 * climbs four parents from the window held in MS_param[1] and records each non-empty ancestor in
 * the windows table, so entries seen in the current pass carry the current generation number.
 */
namespace SmartHelp3.VerticalScrollbarExtension
{
    using System.Threading;
    using System.Collections;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using Extensibility;
    using eldanix;
    using EnvDTE;
    using Thread = System.Threading.Thread;
    using SmartHelpExtension = SmartHelp3.SmartHelpExtension;

    [DisableExtension]
    sealed class VerticalScrollbar : SmartHelpExtension
    {
        const int try_period = 1000; // ms

        Thread thread;
        /// <summary>
        /// Keyed by the HWND ancestor; each value is a HelpWindow record.
        /// </summary>
        Hashtable windows = new Hashtable();

        object[] MS_param = null;

        int generation = 1;

        VerticalScrollbar() {}

        protected internal override void OnConnection(ext_ConnectMode connect_mode)
        {
            thread = new Thread(VerticalScrollbarThread);
            thread.Name = "SmartHelpExtension_VerticalScrollbar";
            thread.Start();
        }

        protected internal override void OnDisconnection(ext_DisconnectMode remove_mode)
        {
            if (thread.IsAlive) {
                // Join waits at most 100 ms after the abort, so disconnection does not block on a
                // thread that is slow to end.
                thread.Abort();
                thread.Join(100);
            }
        }

        void VerticalScrollbarThread()
        {
        }

        bool EnumIEs(int hwnd, int param)
        {
            object param_bag = MS_param[3];

            // Holding MS_param_lock makes the push, the MatchStrings call and the pop one unit.
            // The finally block pops even when an early return or an exception leaves the body.
            lock(MSDN.MS_param_lock)
            try {
                MSDN.MS_param_stack.Push(MS_param);

                if (!MSDN.MatchStrings(hwnd, 0)) {
                    HWND window;

                    window = (HWND)MS_param[1];
                    for(int z = 0; z < 4; z++)
                        window = (HWND)Win32.GetParent((int)window);
                    if (window.empty)
                        return true; // abandoned window

                    // A window already in the table gets the current generation; a new one starts
                    // at 0.
                    if (windows.ContainsKey(window))
                        (windows[window] as HelpWindow).generation = generation;
                    else
                        windows.Add(window, new HelpWindow());
                }
            } finally {
                MSDN.MS_param_stack.Pop();
            }

            return true;
        }

        class HelpWindow
        {
            public int generation;
            public string last;
            public Hashtable positions = new Hashtable();

            public HelpWindow()
            {
                generation = 0;
                last = "";
            }
        }
    }
}
