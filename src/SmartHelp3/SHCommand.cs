/*
 * Describes the commands an extension offers to the host: a name, the assembly that holds its
 * button image, the image resource, the button text, the tooltip, and optional execute, status and
 * help delegates. When a delegate is null, the host's Exec and QueryStatus fall back to the parent
 * extension's OnExecuteCommand, OnQueryCommandStatus or OnCommandHelp. The host assigns parent
 * while it registers each command. SHBoolCommand adds a checked flag that each execution toggles
 * and that is reported as the latched state. SHOnOffCommand keeps that flag in the parent
 * extension's enabled property.
 */
using System.Runtime.InteropServices;
using System.Reflection;

namespace SmartHelp3
{
	/// <summary>
	/// A SmartHelp extension
	/// </summary>
	[ComVisible(false)]
	public abstract class SmartHelpRegistrationExtension : SmartHelpSpecialExtension
	{
		public abstract bool registered { get; set; }
	}

	/// <summary>Command</summary>
	[ComVisible(false)]
	public class SHCommand
	{
		public readonly string name;
		public readonly Assembly assembly;
		public readonly string resource, button, tooltip;
		public readonly SmartHelpExtension.ExecuteCommand execute;
		public readonly SmartHelpExtension.QueryCommandStatus query;
		public readonly SmartHelpExtension.CommandHelp help;
		/// <summary>
		/// Null until the host registers the command with the extension that returned it from
		/// GetCommands. The bool delegates below dereference it, so they throw if they run earlier.
		/// </summary>
		public SmartHelpExtension parent;

		/// <summary>
		/// Overloads without an assembly capture the assembly that calls the constructor, so the
		/// image resource is looked up there. Overloads without a button use the name as the button
		/// text.
		/// </summary>
		public SHCommand(string name, string resource, string tooltip) : this(name, Assembly.GetCallingAssembly(), resource, name, tooltip, null, null, null) {}
		public SHCommand(string name, Assembly assembly, string resource, string tooltip) : this(name, assembly, resource, name, tooltip, null, null, null) {}

		public SHCommand(string name, string resource, string button, string tooltip) : this(name, Assembly.GetCallingAssembly(), resource, button, tooltip, null, null, null) {}
		public SHCommand(string name, Assembly assembly, string resource, string button, string tooltip) : this(name, assembly, resource, button, tooltip, null, null, null) {}

		public SHCommand(string name, string resource, string button, string tooltip, SmartHelpExtension.ExecuteCommand execute) : this(name, Assembly.GetCallingAssembly(), resource, button, tooltip, execute, null, null) {}
		public SHCommand(string name, Assembly assembly, string resource, string button, string tooltip, SmartHelpExtension.ExecuteCommand execute) : this(name, assembly, resource, button, tooltip, execute, null, null) {}

		public SHCommand(string name, string resource, string button, string tooltip, SmartHelpExtension.ExecuteCommand execute, SmartHelpExtension.QueryCommandStatus query) : this(name, Assembly.GetCallingAssembly(), resource, button, tooltip, execute, query, null) {}
		public SHCommand(string name, Assembly assembly, string resource, string button, string tooltip, SmartHelpExtension.ExecuteCommand execute, SmartHelpExtension.QueryCommandStatus query) : this(name, assembly, resource, button, tooltip, execute, query, null) {}

		/// <summary>
		/// Every overload ends here. A null execute, query or help delegate means the host calls
		/// the parent extension's matching handler instead.
		/// </summary>
		public SHCommand(string name, Assembly assembly, string resource, string button, string tooltip, SmartHelpExtension.ExecuteCommand execute, SmartHelpExtension.QueryCommandStatus query, SmartHelpExtension.CommandHelp help)
		{
			this.name = name;
			this.assembly = assembly;
			this.resource = resource;
			this.button = button;
			this.tooltip = tooltip;
			this.execute = execute;
			this.query = query;
			this.help = help;
		}

		/// <summary>
		/// A shared zero-length array, for extensions that return no commands.
		/// </summary>
		public static readonly SHCommand[] empty = new SHCommand[]{};
	}
	/// <summary>Boolcommand</summary>
	[ComVisible(false)]
	public class SHBoolCommand : SHCommand
	{
		public SHBoolCommand(string name, string resource, string tooltip) : this(name, Assembly.GetCallingAssembly(), resource, name, tooltip) {}
		public SHBoolCommand(string name, Assembly assembly, string resource, string tooltip) : this(name, assembly, resource, name, tooltip) {}

		public SHBoolCommand(string name, string resource, string tooltip, bool initial) : this(name, Assembly.GetCallingAssembly(), resource, name, tooltip, initial) {}
		public SHBoolCommand(string name, Assembly assembly, string resource, string tooltip, bool initial) : this(name, assembly, resource, name, tooltip, initial) {}

		/// <summary>
		/// The initial state is assigned after the chained constructor has run, through the virtual
		/// checked property.
		/// </summary>
		public SHBoolCommand(string name, string resource, string button, string tooltip, bool initial) : this(name, Assembly.GetCallingAssembly(), resource, button, tooltip) { this.@checked = initial; }
		public SHBoolCommand(string name, Assembly assembly, string resource, string button, string tooltip, bool initial) : this(name, assembly, resource, button, tooltip) { this.@checked = initial; }

		/// <summary>
		/// Installs the static trampolines as the execute and status delegates. They cast the
		/// command back to SHBoolCommand and call the virtual instance methods, so subclasses can
		/// override the behaviour.
		/// </summary>
		public SHBoolCommand(string name, string resource, string button, string tooltip) : base(name, Assembly.GetCallingAssembly(), resource, button, tooltip, new SmartHelpExtension.ExecuteCommand(_boolExecuteCommand), new SmartHelpExtension.QueryCommandStatus(_boolQueryCommandStatus)) {}
		public SHBoolCommand(string name, Assembly assembly, string resource, string button, string tooltip) : base(name, assembly, resource, button, tooltip, new SmartHelpExtension.ExecuteCommand(_boolExecuteCommand), new SmartHelpExtension.QueryCommandStatus(_boolQueryCommandStatus)) {}

		private static void _boolExecuteCommand(SHCommand command, object param_in, ref object param_out) { ((SHBoolCommand)command).boolExecuteCommand(command, param_in, ref param_out); }
		protected virtual void boolExecuteCommand(SHCommand command, object param_in, ref object param_out)
		{
			// The flag flips before the parent is told, so the parent's OnExecuteCommand sees the
			// new state; for example, false becomes true and then the parent runs.
			@checked = !@checked;
			command.parent.OnExecuteCommand(command, param_in, ref param_out);
		}

		private static EnvDTE.vsCommandStatus _boolQueryCommandStatus(SHCommand command) { return ((SHBoolCommand)command).boolQueryCommandStatus(command); }
		protected virtual EnvDTE.vsCommandStatus boolQueryCommandStatus(SHCommand command)
		{
			// Starts from the parent's status, then forces only the latched bit: Supported|Enabled
			// with checked true becomes Supported|Enabled|Latched, and with checked false the bit
			// is cleared.
			EnvDTE.vsCommandStatus status = command.parent.OnQueryCommandStatus(command);
			if(@checked)
				status = status | EnvDTE.vsCommandStatus.vsCommandStatusLatched;
			else
				status = status & ~EnvDTE.vsCommandStatus.vsCommandStatusLatched;
			return status;
		}

		private bool _checked = false;
		public virtual bool @checked
		{
			get { return _checked; }
			set { _checked = value; }
		}
	}
	/// <summary>OnOffCommand</summary>
	[ComVisible(false)]
	public sealed class SHOnOffCommand : SHBoolCommand
	{
		/// <summary>
		/// With no button text given, the name is used as the button text.
		/// </summary>
		public SHOnOffCommand(string name, string resource, string tooltip) : this(name, Assembly.GetCallingAssembly(), resource, name, tooltip) {}
		public SHOnOffCommand(string name, Assembly assembly, string resource, string tooltip) : this(name, assembly, resource, name, tooltip) {}

		public SHOnOffCommand(string name, string resource, string button, string tooltip) : base(name, Assembly.GetCallingAssembly(), resource, button, tooltip) {}
		public SHOnOffCommand(string name, Assembly assembly, string resource, string button, string tooltip) : base(name, assembly, resource, button, tooltip) {}

		/// <summary>
		/// Has no state of its own: reading or toggling it reads or sets the parent extension's
		/// enabled flag, and it throws NullReferenceException while parent is unassigned.
		/// </summary>
		public override bool @checked { get { return parent.enabled; } set { parent.enabled = value; } }
	}
}
