// Stand-in for Visual Studio's open documents (EnvDTE.Documents and EnvDTE.Document): not Visual
// Studio, a plain replacement so the add-in runs. A document is a file read from disk; its text
// (a TextDocument, TextEditor.cs) is what the host's editor pane shows and edits, and Save writes
// it back (DocumentSaved).
using System;
using System.Collections.Generic;
using System.IO;
using EnvDTE;

namespace VisualStudio
{
	[StandIn(typeof(EnvDTE.Documents))]
	public sealed class Documents
	{
		readonly Dte dte;
		readonly List<Document> list = new List<Document>();
		Document active;

		/// <summary>For the host: a document was opened, closed or activated.</summary>
		public event EventHandler Changed;

		internal Documents(Dte dte)
		{
			this.dte = dte;
		}

		/// <summary>For the host: the open documents in the order they were opened.</summary>
		public IList<Document> List { get { lock (list) return list.ToArray(); } }

		/// <summary>The last activated document still open, or null.</summary>
		public Document Active { get { return active; } }

		public int Count { get { lock (list) return list.Count; } }

		/// <summary>By 1-based position, or by name or full path (case-insensitive).</summary>
		public Document Item(object index)
		{
			lock (list)
			{
				if (index is int && (int)index >= 1 && (int)index <= list.Count)
					return list[(int)index - 1];
				if (index is string)
					foreach (Document d in list)
						if (string.Equals(d.Name, (string)index, StringComparison.OrdinalIgnoreCase) || string.Equals(d.FullName, (string)index, StringComparison.OrdinalIgnoreCase))
							return d;
			}
			throw new ArgumentException("No document " + index + ".", "index");
		}

		/// <summary>The open document of that path (a name without a folder: of that name), or null.</summary>
		internal Document Find(string path)
		{
			string full = Path.GetFullPath(path);
			lock (list)
				foreach (Document d in list)
					if (string.Equals(d.FullName, full, StringComparison.OrdinalIgnoreCase) || string.Equals(d.Name, path, StringComparison.OrdinalIgnoreCase))
						return d;
			return null;
		}

		/// <summary>
		/// For the host (File.OpenFile, File > Open): opens the file from disk, or returns it when
		/// it is open already (Find). Raises DocumentOpened. It does not activate it.
		/// </summary>
		public Document Open(string path)
		{
			Document doc = Find(path);
			if (doc != null)
				return doc;
			string full = Path.GetFullPath(path);
			doc = new Document(this, full, File.ReadAllText(full));
			lock (list)
				list.Add(doc);
			dte.Events.RaiseDocumentOpened(doc);
			OnChanged();
			return doc;
		}

		internal UndoContext UndoContext { get { return dte.UndoContext; } }
		internal Dte Dte { get { return dte; } }

		internal void Activate(Document d)
		{
			Document lost = active;
			active = d;
			OnChanged();
			if (lost != d)
				dte.Events.RaiseWindowActivated(d.Window, lost != null ? lost.Window : null);
		}

		internal void Close(Document d)
		{
			dte.Events.RaiseDocumentClosing(d);
			lock (list)
			{
				list.Remove(d);
				if (active == d)
					active = list.Count > 0 ? list[list.Count - 1] : null;
			}
			OnChanged();
		}

		void OnChanged()
		{
			EventHandler h = Changed;
			if (h != null)
				h(this, EventArgs.Empty);
		}
	}

	[StandIn(typeof(EnvDTE.Document))]
	public sealed class Document
	{
		readonly Documents owner;

		internal Document(Documents owner, string full_name, string text)
		{
			this.owner = owner;
			FullName = full_name;
			TextDocument = new TextDocument(this, text, owner.UndoContext);
			ProjectItem = new ProjectItem(this);
			Saved = true;
			ReadOnly = (File.GetAttributes(full_name) & FileAttributes.ReadOnly) != 0;
			Window = new Window("Document", Name, this);
			Windows = new Windows(Window);
		}

		public string FullName { get; private set; }
		public string Name { get { return System.IO.Path.GetFileName(FullName); } }
		/// <summary>The editor's read-only state (from the file's attribute when opened).</summary>
		public bool ReadOnly { get; set; }
		public bool Saved { get; set; }
		/// <summary>The document's window (Kind "Document").</summary>
		public Window Window { get; private set; }
		public Windows Windows { get; private set; }
		/// <summary>"Text": a document the text editor shows.</summary>
		public string Type { get { return "Text"; } }
		/// <summary>The text and the selection.</summary>
		public TextDocument TextDocument { get; private set; }
		/// <summary>The document as a project's item: its code model (CodeModel.cs).</summary>
		public ProjectItem ProjectItem { get; private set; }
		internal Documents Owner { get { return owner; } }
		public TextSelection Selection { get { return TextDocument.Selection; } }

		/// <summary>The document's automation object: its TextDocument ("TextDocument" or the default "").</summary>
		public object Object(string ModelKind)
		{
			return ModelKind == "TextDocument" || string.IsNullOrEmpty(ModelKind) ? TextDocument : null;
		}

		/// <summary>Takes back the last undo step; false when there is none.</summary>
		public bool Undo()
		{
			return TextDocument.Undo();
		}

		/// <summary>The language as Visual Studio names it, from the file's extension.</summary>
		public string Language
		{
			get
			{
				switch (System.IO.Path.GetExtension(FullName).ToLowerInvariant())
				{
				case ".c": case ".cpp": case ".cxx": case ".h": case ".hpp":
					return "C/C++";
				case ".cs":
					return "CSharp";
				case ".vb":
					return "Basic";
				case ".htm": case ".html": case ".xml":
					return "HTML/XML";
				default:
					return "PlainText";
				}
			}
		}

		/// <summary>For the host: the editor's text. Setting it makes the document unsaved.</summary>
		public string Text
		{
			get { return TextDocument.Text; }
			set { TextDocument.Text = value; }
		}

		/// <summary>Writes the text to FileName, or to the document's own file when it is empty.</summary>
		public vsSaveStatus Save(string FileName)
		{
			if (string.IsNullOrEmpty(FileName))
				FileName = FullName;
			File.WriteAllText(FileName, Text);
			if (string.Equals(System.IO.Path.GetFullPath(FileName), FullName, StringComparison.OrdinalIgnoreCase))
			{
				Saved = true;
				owner.Dte.Events.RaiseDocumentSaved(this);
			}
			return vsSaveStatus.vsSaveSucceeded;
		}

		/// <summary>Closes the document; vsSaveChangesYes saves it first (Prompt is taken as No).</summary>
		public void Close(vsSaveChanges Save)
		{
			if (Save == vsSaveChanges.vsSaveChangesYes && !Saved)
				this.Save("");
			owner.Close(this);
		}

		public void Activate()
		{
			owner.Activate(this);
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
