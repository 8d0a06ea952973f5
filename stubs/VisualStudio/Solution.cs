// Stand-in for Visual Studio's solution (EnvDTE.Solution): not Visual Studio, a plain replacement
// so the add-in runs. A solution is a .sln file on disk; opening, closing and renaming it raise
// the SolutionEvents.
using System;
using System.IO;
using EnvDTE;

namespace VisualStudio
{
	[StandIn(typeof(EnvDTE.Solution), typeof(_Solution))]
	public sealed class Solution
	{
		readonly Dte dte;
		string full_name = "";

		internal Solution(Dte dte)
		{
			this.dte = dte;
		}

		public bool IsOpen { get { return full_name.Length != 0; } }
		/// <summary>The .sln file's full path, "" when no solution is open.</summary>
		public string FullName { get { return full_name; } }

		/// <summary>For the host: the solution was opened, closed or renamed.</summary>
		public event EventHandler Changed;

		/// <summary>Closes an open solution, then opens the file and raises Opened.</summary>
		public void Open(string FileName)
		{
			string full = Path.GetFullPath(FileName);
			if (!File.Exists(full))
				throw new FileNotFoundException("No solution file " + full + ".", full);
			if (IsOpen)
				Close(false);
			full_name = full;
			dte.Events.SolutionEvents.RaiseOpened();
			OnChanged();
		}

		/// <summary>Raises BeforeClosing and AfterClosing around closing the open solution.</summary>
		public void Close(bool SaveFirst)
		{
			if (!IsOpen)
				return;
			dte.Events.SolutionEvents.RaiseBeforeClosing();
			full_name = "";
			dte.Events.SolutionEvents.RaiseAfterClosing();
			OnChanged();
		}

		/// <summary>Writes the solution under a new name, which it then has; raises Renamed with the old one.</summary>
		public void SaveAs(string FileName)
		{
			if (!IsOpen)
				throw new InvalidOperationException("No solution is open.");
			string old_name = full_name;
			string full = Path.GetFullPath(FileName);
			if (!string.Equals(full, old_name, StringComparison.OrdinalIgnoreCase))
				File.Copy(old_name, full, true);
			full_name = full;
			dte.Events.SolutionEvents.RaiseRenamed(old_name);
			OnChanged();
		}

		void OnChanged()
		{
			EventHandler h = Changed;
			if (h != null)
				h(this, EventArgs.Empty);
		}
	}
}
