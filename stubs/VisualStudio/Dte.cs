// Stand-in for Visual Studio's DTE (the application object an add-in gets) and the small objects
// reached from it (AddIn, the Options pages' Properties and Property, Window, StatusBar,
// UndoContext; its Windows are in ToolWindows.cs, its Debugger in Debugger.cs): not Visual Studio,
// a plain replacement so the add-in runs.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE;

namespace VisualStudio
{
	[StandIn(typeof(EnvDTE._DTE), typeof(EnvDTE.DTE))]
	public sealed class Dte
	{
		public Dte()
		{
			Commands = new Commands(this);
			CommandBars = new CommandBars();
			Events = new Events();
			Solution = new Solution(this);
			Documents = new Documents(this);
			StatusBar = new StatusBar();
			UndoContext = new UndoContext();
			MainWindow = new Window("Tool", "Microsoft Development Environment", null);
			Windows = new Windows();
			Debugger = new Debugger(this);
		}

		public Commands Commands { get; private set; }
		/// <summary>DTE.CommandBars is typed object; the add-in casts it to CommandBars.</summary>
		public CommandBars CommandBars { get; private set; }
		public Events Events { get; private set; }
		public Solution Solution { get; private set; }
		public Documents Documents { get; private set; }
		public StatusBar StatusBar { get; private set; }
		public UndoContext UndoContext { get; private set; }
		public Window MainWindow { get; private set; }
		public Windows Windows { get; private set; }
		public Debugger Debugger { get; private set; }

		public Dte DTE { get { return this; } }
		public string RegistryRoot { get { return @"Software\Microsoft\VisualStudio\7.1"; } }
		public vsIDEMode Mode { get; private set; } = vsIDEMode.vsIDEModeDesign;

		/// <summary>For the host: debugging starts or ends; raises DTEEvents.ModeChanged with the last mode.</summary>
		internal void ChangeMode(vsIDEMode mode)
		{
			vsIDEMode last = Mode;
			if (last == mode)
				return;
			Mode = mode;
			Events.DTEEvents.RaiseModeChanged(last);
		}

		/// <summary>The host program's path (devenv.exe in Visual Studio).</summary>
		public string FullName
		{
			get
			{
				Assembly a = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
				return a.Location;
			}
		}

		public Document ActiveDocument { get { return Documents.Active; } }

		/// <summary>The active document's window, else the main window.</summary>
		public Window ActiveWindow
		{
			get
			{
				Document d = ActiveDocument;
				return d != null ? d.Window : MainWindow;
			}
		}

		public void ExecuteCommand(string CommandName, string CommandArgs)
		{
			Commands.Execute(CommandName, CommandArgs);
		}

		// The Options dialog's pages the add-in reads, with Visual Studio's default values.
		readonly Properties text_editor_plain_text = new Properties(new Property("TabSize", (short)4));
		readonly Properties environment_general = new Properties(new Property("ShowStatusBar", true), new Property("Animations", true));
		readonly Properties environment_help = new Properties(new Property("External", false));

		/// <summary>A page of the Options dialog's settings (Tools > Options), as Visual Studio keeps them.</summary>
		public Properties get_Properties(string Category, string Page)
		{
			switch (Category + "\\" + Page)
			{
			case "TextEditor\\PlainText": return text_editor_plain_text;
			case "Environment\\General": return environment_general;
			case "Environment\\Help": return environment_help;
			}
			throw new COMException("No options page " + Category + ", " + Page + ".", unchecked((int)0x80070057));
		}
	}

	/// <summary>The add-in as Visual Studio knows it: the object handed to OnConnection.</summary>
	[StandIn(typeof(EnvDTE.AddIn))]
	public sealed class AddIn
	{
		public AddIn(string progId, object addin)
		{
			ProgID = progId;
			Object = addin;
			Guid = "{" + System.Guid.NewGuid().ToString().ToUpper() + "}";
		}

		public string ProgID { get; private set; }
		public string Guid { get; private set; }
		/// <summary>The add-in's Connect object.</summary>
		public object Object { get; set; }
	}

	/// <summary>A page of settings: its properties by name.</summary>
	[StandIn(typeof(EnvDTE.Properties))]
	public sealed class Properties
	{
		readonly Property[] list;

		public Properties(params Property[] list)
		{
			this.list = list;
		}

		/// <summary>By name (case-insensitive) or 1-based position.</summary>
		public Property Item(object index)
		{
			if (index is int && (int)index >= 1 && (int)index <= list.Length)
				return list[(int)index - 1];
			foreach (Property p in list)
				if (string.Equals(p.Name, index as string, StringComparison.OrdinalIgnoreCase))
					return p;
			throw new ArgumentException("No property " + index + ".", "index");
		}
	}

	[StandIn(typeof(EnvDTE.Property))]
	public sealed class Property
	{
		public Property(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; private set; }
		public object Value { get; set; }
	}

	/// <summary>The main window, a document's window, or a tool window (Windows.CreateToolWindow).</summary>
	[StandIn(typeof(EnvDTE.Window))]
	public sealed class Window
	{
		Form form;
		IntPtr hwnd;

		public Window(string kind, string caption, Document document)
		{
			Kind = kind;
			Caption = caption;
			Document = document;
		}

		public string Kind { get; private set; }
		public string Caption { get; private set; }
		public Document Document { get; private set; }
		/// <summary>For a tool window: the collection that made it (else null).</summary>
		internal Windows Owner;
		/// <summary>For a tool window: the object it hosts (DocObj of CreateToolWindow).</summary>
		public object Object { get; internal set; }

		/// <summary>A document's window is shown while the document is open; a tool window when made visible.</summary>
		public bool Visible
		{
			get { return Owner == null || visible; }
			set
			{
				if (Owner == null)
					return;
				visible = value;
				Owner.OnChanged();
			}
		}
		bool visible;

		/// <summary>For a tool window: the picture its tab shows; the host's tool pane shows captions only.</summary>
		public void SetTabPicture(object Picture) {}

		/// <summary>For the host: the tool window asked to come to the front (Activate).</summary>
		public event EventHandler Activated;

		/// <summary>A document's window closes its document; a tool window goes, with the object it hosts.</summary>
		public void Close(vsSaveChanges SaveChanges)
		{
			if (Document != null)
				Document.Close(SaveChanges);
			else if (Owner != null)
				Owner.Close(this);
		}
		/// <summary>The host's form showing this window, if there is one.</summary>
		public Form Form
		{
			get { return form; }
			set
			{
				form = value;
				hwnd = value != null && value.IsHandleCreated ? value.Handle : IntPtr.Zero;
				if (value != null)
				{
					value.HandleCreated += delegate { hwnd = value.Handle; };
					value.HandleDestroyed += delegate { hwnd = IntPtr.Zero; };
				}
			}
		}

		/// <summary>The form's window handle (IntPtr.Zero without one).</summary>
		public IntPtr HWnd { get { return hwnd; } }

		public void Activate()
		{
			if (Document != null)
				Document.Activate();
			else if (Owner != null)
			{
				Visible = true;
				EventHandler h = Activated;
				if (h != null)
					h(this, EventArgs.Empty);
			}
		}
	}

	[StandIn(typeof(EnvDTE.StatusBar))]
	public sealed class StatusBar
	{
		string text = "";

		/// <summary>For the host: the text changed (raised on the thread that set it).</summary>
		public event EventHandler Changed;

		public string Text
		{
			get { return text; }
			set
			{
				text = value ?? "";
				EventHandler h = Changed;
				if (h != null)
					h(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>While it is open, the edits of the documents make one undo step (TextEditor.cs).</summary>
	[StandIn(typeof(EnvDTE.UndoContext))]
	public sealed class UndoContext
	{
		public bool IsOpen { get; private set; }
		public string Name { get; private set; }
		/// <summary>Counts the openings: the step the edits join while it is open.</summary>
		internal int Step { get; private set; }

		public void Open(string Name, bool Strict)
		{
			if (IsOpen)
				throw new InvalidOperationException("An undo context is already open.");
			this.Name = Name;
			IsOpen = true;
			Step++;
		}

		public void Close()
		{
			if (!IsOpen)
				throw new InvalidOperationException("No undo context is open.");
			IsOpen = false;
			Name = null;
		}
	}
}
