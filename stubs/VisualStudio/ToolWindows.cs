// Stand-in for Visual Studio's windows collections (EnvDTE.Windows: DTE.Windows, a document's
// Windows) and the tool windows an add-in makes with DTE.Windows.CreateToolWindow: not Visual
// Studio, a plain replacement so the add-in runs. DTE.Windows holds the tool windows, a document's
// Windows its one window. A tool window hosts a new object of the class the ProgId names (Visual
// Studio creates it through COM); the start program shows the visible ones in its tool pane.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE;

namespace VisualStudio
{
	[StandIn(typeof(EnvDTE.Windows))]
	public sealed class Windows
	{
		readonly List<Window> list = new List<Window>();

		/// <summary>For the host: a tool window was made, shown, hidden, activated or closed.</summary>
		public event EventHandler Changed;

		internal Windows(params Window[] windows)
		{
			list.AddRange(windows);
		}

		/// <summary>For the host: the windows in the order they were made.</summary>
		public IList<Window> List { get { lock (list) return list.ToArray(); } }

		public int Count { get { lock (list) return list.Count; } }

		/// <summary>By 1-based position.</summary>
		public Window Item(object index)
		{
			lock (list)
				return list[Convert.ToInt32(index) - 1];
		}

		/// <summary>
		/// A hidden tool window hosting a new object of the class whose ProgId is named, handed
		/// back in DocObj. The object is a control: its window is made at once, as Visual
		/// Studio's tool window frame makes it.
		/// </summary>
		public Window CreateToolWindow(AddIn AddInInst, string ProgID, string Caption, string GuidPosition, ref object DocObj)
		{
			Type type = FindProgId(ProgID);
			if (type == null)
				throw new COMException("Class not registered: " + ProgID + ".", unchecked((int)0x80040154));
			Control control = (Control)Activator.CreateInstance(type);
			Window w = new Window("Tool", Caption, null);
			w.Owner = this;
			w.Object = control;
			lock (list)
				list.Add(w);
			OnChanged();
			control.CreateControl();
			DocObj = control;
			return w;
		}

		static Type FindProgId(string progId)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try
				{
					types = a.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type t in types)
				{
					if (t == null)
						continue;
					ProgIdAttribute p = (ProgIdAttribute)Attribute.GetCustomAttribute(t, typeof(ProgIdAttribute), false);
					if (p != null && p.Value == progId)
						return t;
				}
			}
			return null;
		}

		internal void Close(Window w)
		{
			lock (list)
				list.Remove(w);
			OnChanged();
			((Control)w.Object).Dispose();
		}

		internal void OnChanged()
		{
			EventHandler h = Changed;
			if (h != null)
				h(this, EventArgs.Empty);
		}
	}
}
