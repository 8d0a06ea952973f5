/*
 * Runs user-configured IDE commands when Visual Studio events occur. Handlers subscribed in
 * OnConnection mark enabled commands as ready, according to each command's activation flags. A
 * background thread checks the list every try_period milliseconds and executes ready commands that
 * the IDE reports as available. The commands' ready and execution flags are read and changed under
 * commands_lock. OnDisconnection unsubscribes the handlers and sets exit_thread, which the polling
 * thread checks in order to stop.
 */
using System.Threading;
using System.Windows.Forms;
using EnvDTE;
using Thread = System.Threading.Thread;
using Microsoft.Win32;
using eldanix; 

using Extensibility; 

using VS_TextPoint = EnvDTE.TextPoint;
 
namespace SmartHelp3.StartupExtension
{
  using Globals = SmartHelp3.Globals;
  [Done]
  [Guide ("...Startup.html")]
  internal sealed class Startup : SmartHelpExtension
  {
    /// <summary>
    /// Polling interval in milliseconds, and also the longest time OnConnection waits for a
    /// previous thread to end.
    /// </summary>
    private const int try_period = 1000;

    /// <summary>
    /// Written by the connecting thread and read by the polling thread without taking the lock.
    /// </summary>
    private volatile bool exit_thread = false;
    private Thread thread;
    
    private EnvDTE.SolutionEvents solution_events;
    private EnvDTE.DTEEvents dte_events;

    /// <summary>
    /// Within this class, the elements' flags are changed only while commands_lock is held.
    /// </summary>
    [SaveInRegistry]
    internal volatile StartupPage.StartupCommand [] commands 
      = new StartupPage.StartupCommand [0];
    internal readonly object commands_lock = new object ();

    private Startup ()
    {
    }

    protected internal override void OnConnection (ext_ConnectMode connect_mode)
    {
      solution_events = Globals.app.Events.SolutionEvents;
      solution_events.Opened += new _dispSolutionEvents_OpenedEventHandler (OnSolutionOpened);
      solution_events.AfterClosing += new _dispSolutionEvents_AfterClosingEventHandler (OnSolutionAfterClosing);
      dte_events = Globals.app.Events.DTEEvents;
      dte_events.OnStartupComplete += new _dispDTEEvents_OnStartupCompleteEventHandler (OnStartupComplete);
      dte_events.ModeChanged += new _dispDTEEvents_ModeChangedEventHandler (OnModeChanged);

      // A thread told to stop by OnDisconnection ends at its next check: within one try_period,
      // unless it is running a command then.
      if (thread != null) thread.Join (try_period);
      // Reset before the new thread starts, so a stop request left over from an earlier
      // disconnection does not end it at once.
      exit_thread = false;
      thread = new Thread (new ThreadStart (StartupThread));
      thread.Name = "SmartHelpExtension_Startup";
      thread.Start ();
    }

    protected internal override void OnDisconnection (ext_DisconnectMode remove_mode)
    {
      solution_events.Opened -= new _dispSolutionEvents_OpenedEventHandler (OnSolutionOpened);
      solution_events.AfterClosing -= new _dispSolutionEvents_AfterClosingEventHandler (OnSolutionAfterClosing);
      dte_events.OnStartupComplete -= new _dispDTEEvents_OnStartupCompleteEventHandler (OnStartupComplete);
      dte_events.ModeChanged -= new _dispDTEEvents_ModeChangedEventHandler (OnModeChanged);
      solution_events = null;
      dte_events = null;
      // Only signals the thread; it is not joined here, so it may still be sleeping or running a
      // command when this returns.
      exit_thread = true;
    }
   
    protected override object OnUserNotify (
      string name, SmartHelpExtension source, object param)
    {
      // Restoring options clears every pending ready flag, so activations that happened before the
      // restore do not run any command.
      if (name == "OptionsRestore")
      {
	lock (commands_lock) 
	{
	  foreach (StartupPage.StartupCommand command in commands) 
	  {
	    command.ready = false;
	  }
	}
      }
      return null;	
    }
    
    protected internal override Options [] GetOptions ()
    {
      return new Options [] {new StartupPage (this)};
    }

    protected internal override SHCommand [] GetCommands ()
    {
      return new SHCommand [] { 
      	new SHOnOffCommand ("SHStartup", "...Startup.bmp", "Startup", 
	  "Enable/disable the Startup feature")};      	  
    }

    private void OnSolutionOpened ()
    {  
      lock (commands_lock) 
      {
	foreach (StartupPage.StartupCommand command in commands) 
	{
	  if ((command.activation & StartupPage.ACTIVATION.SOLUTION_OPENED) != 0 &&
	    command.enabled) command.ready = true;
	}
      }        
    }

    private void OnSolutionAfterClosing ()
    {           
      lock (commands_lock) 
      {
	foreach (StartupPage.StartupCommand command in commands) 
	{
	  if ((command.activation & StartupPage.ACTIVATION.SOLUTION_CLOSED) != 0 &&
	    command.enabled) command.ready = true;
	}
      }
    }
    
    private void OnStartupComplete ()
    {      
      lock (commands_lock) 
      {
	foreach (StartupPage.StartupCommand command in commands) 
	{
	  if ((command.activation & StartupPage.ACTIVATION.VSNET_STARTUP) != 0 &&
	    command.enabled) command.ready = true;
	}
      }      
    }
    
    private void OnModeChanged (vsIDEMode last_mode)
    {
      lock (commands_lock) 
      {
	foreach (StartupPage.StartupCommand command in commands) 
	{
	  if (command.enabled)
	  switch (Globals.app.Mode) 
	  {
	  case vsIDEMode.vsIDEModeDebug:
	    if ((command.activation & StartupPage.ACTIVATION.MODE_CHANGE_DEBUG) != 0)
	      command.ready = true;
	    break;
	  case vsIDEMode.vsIDEModeDesign:
	    if ((command.activation & StartupPage.ACTIVATION.MODE_CHANGE_DESIGN) != 0)
	      command.ready = true;
	    break;                      
	  }
	}
      }      
    }
    
    /// <summary>
    /// Polls every try_period ms until exit_thread is set.
    /// </summary>
    private void StartupThread ()
    {
      while (!exit_thread)
      {
	Command cmd;
	// The lock is held for the whole pass, including command execution, so the event handlers wait
	// until the pass ends.
	lock (commands_lock) 
        {
	  foreach (StartupPage.StartupCommand command in commands) 
	  { 
	    // do not try to execute disabled commands
	    if (!command.ready || !command.enabled) continue;
	    // if repeated execution is not wanted, do not repeat
	    if (command.already_executed && (command.lifetime & StartupPage.LIFETIME.REPEAT) == 0)
	    {
	      command.ready = false;
	      continue;
	    }   
	    
	    // Checked before each attempt, so a stop request skips the remaining commands in this
	    // pass.
	    if (exit_thread) return;
	      
	    try 
            {
	      cmd = Globals.app.Commands.Item (command.command, -1);	    
	      // An exception from the lookup or the execution is swallowed, and the command is handled
	      // like one that is unavailable.
	      if (cmd != null && cmd.IsAvailable) 
	      {
	        Globals.app.ExecuteCommand (command.command, command.parameters);          
	        command.already_executed = true;
	        command.ready = false;
	        continue;
	      }
	    } 
	    catch 
	    {
	    }
	  
	    // With TRY, a command that could not run stays ready and is tried again after the next
	    // sleep; without TRY, this activation is dropped.
	    if ((command.lifetime & StartupPage.LIFETIME.TRY) == 0)
	    {
	      command.ready = false;
	    }
	  }
        }
	Thread.Sleep (try_period);
      }
    }
  }
}
