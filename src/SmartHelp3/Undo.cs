using System;
using System.Runtime.InteropServices;
using EnvDTE;

namespace SmartHelp3
{
	[ComVisible(false)]
	public sealed class Undo
	{
		public Undo()
		{
			opened = false;
		}

		/// <summary>
		/// Opens a context only when none is open. opened then records whether this instance owns
		/// it.
		/// </summary>
		public Undo Begin(string name)
		{
			if (!Globals.app.UndoContext.IsOpen)
				{
					Globals.app.UndoContext.Open(name, false);
					opened = Globals.app.UndoContext.IsOpen;
				}
			return this;
		}

		public void End()
		{
			// Closes only a context this instance opened, and forgets it, so a later Begin that
			// finds another owner's context open leaves it alone. Errors from Close are ignored.
			if (opened && Globals.app.UndoContext.IsOpen)
				{
					try
						{
							Globals.app.UndoContext.Close();
						}
					catch (Exception)
						{
						}
				}
			opened = false;
		}

		private bool opened;
	}
}
