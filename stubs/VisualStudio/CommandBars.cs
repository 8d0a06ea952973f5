// Stand-in for Visual Studio's command bars (Microsoft.VisualStudio.CommandBars: CommandBars,
// CommandBar, CommandBarControls, CommandBarButton): not Visual Studio, a plain replacement so the
// add-in runs. The host's window shows them as toolbars.
using System;
using System.Collections.Generic;
using EnvDTE;
using Microsoft.VisualStudio.CommandBars;
using stdole;

namespace VisualStudio
{
	[StandIn(typeof(Microsoft.VisualStudio.CommandBars.CommandBars), typeof(_CommandBars))]
	public sealed class CommandBars
	{
		readonly List<CommandBar> list = new List<CommandBar>();

		/// <summary>For the host: a bar was added or deleted, or a bar or its buttons changed.</summary>
		public event EventHandler Changed;

		/// <summary>For the host: the bars.</summary>
		public IList<CommandBar> List { get { lock (list) return list.ToArray(); } }

		/// <summary>By name (case-insensitive) or 1-based position; throws when missing.</summary>
		public CommandBar get_Item(object Index)
		{
			CommandBar found = null;
			if (Index is int)
			{
				lock (list)
					if ((int)Index >= 1 && (int)Index <= list.Count)
						found = list[(int)Index - 1];
			}
			else
				found = Find(Index as string);
			if (found == null)
				throw new ArgumentException("No command bar " + Index + ".", "Index");
			return found;
		}

		/// <summary>For the host: the bar of that name, or null.</summary>
		public CommandBar Find(string name)
		{
			lock (list)
				foreach (CommandBar b in list)
					if (string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase))
						return b;
			return null;
		}

		internal CommandBar Add(string name, vsCommandBarType type)
		{
			if (Find(name) != null)
				throw new ArgumentException("A command bar named \"" + name + "\" already exists.");
			CommandBar b = new CommandBar(this, name, type);
			lock (list)
				list.Add(b);
			OnChanged();
			return b;
		}

		internal void Remove(CommandBar b)
		{
			lock (list)
				list.Remove(b);
			OnChanged();
		}

		internal void OnChanged()
		{
			EventHandler h = Changed;
			if (h != null)
				h(this, EventArgs.Empty);
		}
	}

	[StandIn(typeof(Microsoft.VisualStudio.CommandBars.CommandBar))]
	public sealed class CommandBar
	{
		readonly CommandBars owner;
		MsoBarPosition position = MsoBarPosition.msoBarTop;
		int row_index, top, left, width = 200;
		bool visible = true;

		internal CommandBar(CommandBars owner, string name, vsCommandBarType type)
		{
			this.owner = owner;
			Name = name;
			Type = type;
			Controls = new CommandBarControls(this);
		}

		public string Name { get; private set; }
		/// <summary>For the host: toolbar, menu or popup.</summary>
		public vsCommandBarType Type { get; private set; }
		public CommandBarControls Controls { get; private set; }

		public MsoBarPosition Position { get { return position; } set { position = value; Changed(); } }
		public int RowIndex { get { return row_index; } set { row_index = value; Changed(); } }
		public int Top { get { return top; } set { top = value; Changed(); } }
		public int Left { get { return left; } set { left = value; Changed(); } }
		public int Width { get { return width; } set { width = value; Changed(); } }
		public bool Visible { get { return visible; } set { visible = value; Changed(); } }

		public void Delete()
		{
			owner.Remove(this);
		}

		internal void Changed()
		{
			owner.OnChanged();
		}
	}

	[StandIn(typeof(Microsoft.VisualStudio.CommandBars.CommandBarControls))]
	public sealed class CommandBarControls
	{
		readonly CommandBar bar;
		readonly List<CommandBarButton> list = new List<CommandBarButton>();

		internal CommandBarControls(CommandBar bar)
		{
			this.bar = bar;
		}

		/// <summary>For the host: the buttons in order.</summary>
		public IList<CommandBarButton> List { get { lock (list) return list.ToArray(); } }

		public int Count { get { lock (list) return list.Count; } }

		internal void Insert(CommandBarButton b, int position)
		{
			lock (list)
			{
				int i = position < 1 || position > list.Count ? list.Count : position - 1;
				list.Insert(i, b);
				b.Parent = bar;
			}
			bar.Changed();
		}
	}

	[StandIn(typeof(Microsoft.VisualStudio.CommandBars.CommandBarButton), typeof(_CommandBarButton), typeof(CommandBarControl))]
	public sealed class CommandBarButton
	{
		bool begin_group;

		internal CommandBarButton(Command command, string caption, string tooltip)
		{
			Command = command;
			Caption = caption;
			TooltipText = tooltip;
		}

		/// <summary>For the host: the command the button runs.</summary>
		public Command Command { get; private set; }
		/// <summary>For the host: the bar holding the button.</summary>
		public CommandBar Parent { get; internal set; }

		public string Caption { get; private set; }
		public string TooltipText { get; private set; }
		public bool BeginGroup { get { return begin_group; } set { begin_group = value; Changed(); } }
		/// <summary>Kept as given; the host's toolbar shows captions only.</summary>
		public StdPicture Picture { get; set; }
		public StdPicture Mask { get; set; }

		void Changed()
		{
			if (Parent != null)
				Parent.Changed();
		}
	}
}
