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
    /// Delay in milliseconds between passes over the command list.
    /// </summary>
    private const int try_period = 1000;

    private volatile bool exit_thread = false;
    private Thread thread;
    
    private EnvDTE.SolutionEvents solution_events;
    private EnvDTE.DTEEvents dte_events;

    [SaveInRegistry]
    internal volatile StartupPage.StartupCommand [] commands 
      = new StartupPage.StartupCommand [0];
    /// <summary>
    /// Guards every read and write of the ready and already_executed flags, shared between event
    /// handlers and the background thread.
    /// </summary>
    internal readonly object commands_lock = new object ();

    private Startup ()
    {
    }
   
    protected override object OnUserNotify (
      string name, SmartHelpExtension source, object param)
    {
      // On options restore, pending triggers are dropped so nothing queued earlier runs against
      // the restored command list.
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
    /// Runs forever, polling every try_period ms; it stops only when exit_thread is set and some
    /// command is ready to run, so with nothing pending the flag is not seen.
    /// </summary>
    private void StartupThread ()
    {
      while (true)
      {
	Command cmd;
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
	    
	    if (exit_thread) return;
	      
	    try 
            {
	      // Any exception from the lookup or the run is swallowed so the loop keeps going; the
	      // command is then handled as not executed.
	      cmd = Globals.app.Commands.Item (command.command, -1);	    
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
	  
	    // A command that was not run (unavailable, missing or threw) stays ready for another pass
	    // only when TRY is set; otherwise this trigger is dropped.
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
