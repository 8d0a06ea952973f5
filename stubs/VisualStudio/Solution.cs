// Stand-in for Visual Studio's solution (EnvDTE.Solution): not Visual Studio, a plain replacement
// so the add-in runs. A solution is a .sln file on disk; opening, closing and renaming it raise
// the SolutionEvents.
// Its projects (EnvDTE.Projects, EnvDTE.Project): the project files the .sln names, read from disk;
// a project's items (EnvDTE.ProjectItems) are the files its project file names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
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
			Projects = new Projects(dte);
		}

		public Projects Projects { get; private set; }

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
			Projects.Load(full);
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
			Projects.Load(null);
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

	[StandIn(typeof(EnvDTE.Projects))]
	public sealed class Projects
	{
		// Project("{type}") = "Name", "relative\path.vcproj", "{guid}"
		static readonly Regex project_line = new Regex(@"^Project\(""[^""]*""\)\s*=\s*""([^""]*)""\s*,\s*""([^""]*)""");
		readonly Dte dte;
		readonly List<Project> list = new List<Project>();

		internal Projects(Dte dte)
		{
			this.dte = dte;
		}

		/// <summary>For the host: the open solution's projects.</summary>
		public IList<Project> List { get { lock (list) return list.ToArray(); } }

		/// <summary>The projects the solution file names whose files exist (none for null).</summary>
		internal void Load(string solution)
		{
			List<Project> loaded = new List<Project>();
			if (solution != null)
				foreach (string line in File.ReadAllLines(solution))
				{
					Match m = project_line.Match(line.Trim());
					if (!m.Success)
						continue;
					string path = Path.Combine(Path.GetDirectoryName(solution), m.Groups[2].Value.Replace('\\', Path.DirectorySeparatorChar));
					if (File.Exists(path))
						loaded.Add(new Project(dte, m.Groups[1].Value, Path.GetFullPath(path)));
				}
			lock (list)
			{
				list.Clear();
				list.AddRange(loaded);
			}
		}

		public IEnumerator GetEnumerator()
		{
			return Proxy.WrapEach(List);
		}
	}

	/// <summary>A project file read from disk; Save writes it back.</summary>
	[StandIn(typeof(EnvDTE.Project))]
	public sealed class Project
	{
		readonly string text;

		internal Project(Dte dte, string name, string full_name)
		{
			Name = name;
			FullName = full_name;
			text = File.ReadAllText(full_name);
			Saved = true;
			ProjectItems = new ProjectItems(dte.Documents, full_name, text);
		}

		public string Name { get; private set; }
		public string FullName { get; private set; }
		public ProjectItems ProjectItems { get; private set; }
		/// <summary>False once the host changes the project (a setting, an added file).</summary>
		public bool Saved { get; set; }

		/// <summary>Writes the project to FileName, or to its own file when it is empty.</summary>
		public void Save(string FileName)
		{
			if (string.IsNullOrEmpty(FileName))
				FileName = FullName;
			File.WriteAllText(FileName, text);
			if (string.Equals(Path.GetFullPath(FileName), FullName, StringComparison.OrdinalIgnoreCase))
				Saved = true;
		}
	}

	/// <summary>
	/// The files a project file names (a .csproj's File RelPath, a .vcproj's File RelativePath),
	/// relative to its folder: an open file as its document, another as read from disk now.
	/// </summary>
	[StandIn(typeof(EnvDTE.ProjectItems))]
	public sealed class ProjectItems
	{
		static readonly Regex file_element = new Regex(@"<File\b[^>]*?\bRel(?:ative)?Path\s*=\s*""([^""]*)""");
		readonly Documents documents;
		readonly List<string> files = new List<string>();

		internal ProjectItems(Documents documents, string project, string text)
		{
			this.documents = documents;
			foreach (Match m in file_element.Matches(text))
				files.Add(Path.GetFullPath(Path.Combine(Path.GetDirectoryName(project), m.Groups[1].Value.Replace('\\', Path.DirectorySeparatorChar))));
		}

		public IEnumerator GetEnumerator()
		{
			List<ProjectItem> items = new List<ProjectItem>();
			foreach (string file in files)
			{
				Document open = documents.Find(file);
				if (open != null)
					items.Add(open.ProjectItem);
				else if (File.Exists(file))
					items.Add(new Document(documents, file, File.ReadAllText(file)).ProjectItem);
			}
			return Proxy.WrapEach(items);
		}
	}
}
