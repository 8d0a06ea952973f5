// Stand-in for what Visual Studio does with an add-in, without a window: not Visual Studio, a plain
// replacement so the add-in runs. It creates the add-in's AddIn object, connects the add-in
// (OnConnection, OnStartupComplete, DTEEvents.OnStartupComplete), runs its commands the way a
// button or a menu does (QueryStatus, then Exec), and disconnects it (OnBeginShutdown,
// OnDisconnection). While the add-in has tool windows, it handles their window messages before a
// command and before disconnecting, as Visual Studio's UI thread would. The start program uses
// it, and tests can use it directly.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using EnvDTE;
using Extensibility;

namespace VisualStudio
{
	public sealed class Host
	{
		bool connected;

		/// <summary>A new stand-in DTE with the add-in (its ProgId names its commands "ProgId.X").</summary>
		public Host(IDTExtensibility2 connect, string progId = "SmartHelp3") : this(new Dte(), connect, progId) {}

		public Host(Dte dte, IDTExtensibility2 connect, string progId = "SmartHelp3")
		{
			Dte = dte;
			Connect = connect;
			AddIn = new AddIn(progId, connect);
		}

		/// <summary>The plain stand-in DTE (real state: documents, commands, bars, ...).</summary>
		public Dte Dte { get; private set; }
		public AddIn AddIn { get; private set; }
		public IDTExtensibility2 Connect { get; private set; }
		/// <summary>The DTE as the add-in sees it.</summary>
		public DTE DTE { get { return Proxy.Wrap<DTE>(Dte); } }

		/// <summary>Creates a host and connects the add-in, as Visual Studio's start does.</summary>
		public static Host Start(IDTExtensibility2 connect, string progId = "SmartHelp3")
		{
			Host h = new Host(connect, progId);
			h.ConnectAddIn();
			return h;
		}

		/// <summary>OnConnection(DTE, ext_cm_Startup, AddIn), DTEEvents.OnStartupComplete and OnStartupComplete.</summary>
		public void ConnectAddIn()
		{
			Array custom = new object[0];
			Connect.OnConnection(DTE, ext_ConnectMode.ext_cm_Startup, Proxy.Wrap(AddIn), ref custom);
			connected = true;
			Dte.Events.DTEEvents.RaiseOnStartupComplete();
			Connect.OnStartupComplete(ref custom);
		}

		/// <summary>OnBeginShutdown and OnDisconnection(ext_dm_HostShutdown); once.</summary>
		public void DisconnectAddIn()
		{
			if (!connected)
				return;
			connected = false;
			Array custom = new object[0];
			// What the add-in's threads handed to its tool windows is done before they go.
			if (Dte.Windows.List.Count > 0)
				DoEvents(200);
			try
			{
				Connect.OnBeginShutdown(ref custom);
			}
			finally
			{
				Connect.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
			}
		}

		/// <summary>The command of that name; throws ArgumentException when there is none.</summary>
		public Command Command(string name)
		{
			Command c = Dte.Commands.Find(name);
			if (c == null)
				throw new ArgumentException("No command " + name + ".", "name");
			return c;
		}

		/// <summary>The commands the add-in registered, in order.</summary>
		public IList<Command> AddInCommands
		{
			get
			{
				List<Command> r = new List<Command>();
				foreach (Command c in Dte.Commands.List)
					if (c.AddIn == AddIn)
						r.Add(c);
				return r;
			}
		}

		/// <summary>Runs a command as a button or menu does: QueryStatus, then Exec (throws when not available).</summary>
		public object Run(string name, object args = null)
		{
			if (Dte.Windows.List.Count > 0)
				DoEvents();
			return Command(name).Run(args);
		}

		/// <summary>
		/// Handles the window messages waiting on this thread, as Visual Studio's UI thread does
		/// between commands: the work the add-in's threads hand to the tool windows made on it
		/// (Control.BeginInvoke). With ms, it goes on handling them for that long.
		/// </summary>
		public void DoEvents(int ms = 0)
		{
			DateTime end = DateTime.UtcNow.AddMilliseconds(ms);
			do
			{
				Application.DoEvents();
				if (ms > 0)
					System.Threading.Thread.Sleep(10);
			}
			while (DateTime.UtcNow < end);
		}

		/// <summary>What QueryStatus answers for the command.</summary>
		public vsCommandStatus Status(string name) { return Command(name).Status; }
		public bool IsEnabled(string name) { return Command(name).IsAvailable; }
		public bool IsLatched(string name) { return Command(name).Latched; }

		/// <summary>The command bar of that name, or null.</summary>
		public CommandBar Bar(string name) { return Dte.CommandBars.Find(name); }

		/// <summary>Opens a file as a document and activates it, as File > Open does.</summary>
		public Document Open(string path)
		{
			Document d = Dte.Documents.Open(path);
			d.Activate();
			return d;
		}
	}
}
