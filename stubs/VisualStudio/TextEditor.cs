// Stand-in for Visual Studio's text editor as an add-in sees it (EnvDTE.TextDocument,
// TextSelection, TextPoint, EditPoint, VirtualPoint, TextRanges, TextRange): not Visual Studio, a
// plain replacement so the add-in runs. A TextDocument holds a document's text; a point is a
// position in it that edits move along; the selection is two such points, the anchor and the
// active end. Lines, line offsets and absolute offsets are 1-based as Visual Studio's, and a line
// break ("\r\n", "\n" or "\r") counts as one character. The edits made while the DTE's
// UndoContext is open make one undo step; any other edit makes a step of its own. Each edit raises
// TextEditorEvents.LineChanged; a point's code element comes from the code model (CodeModel.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using EnvDTE;

namespace VisualStudio
{
	[StandIn(typeof(EnvDTE.TextDocument))]
	public sealed class TextDocument
	{
		readonly UndoContext undo_context;
		// The live points, which edits move.
		readonly List<WeakReference> points = new List<WeakReference>();
		readonly Stack<Snapshot> history = new Stack<Snapshot>();
		// The UndoContext opening whose step the last edit joined (0: none).
		int undo_step;
		string text;
		// Per line (0-based): index in text of its first character, of its end (its line break or
		// the end of the text), and its absolute offset (0-based, line breaks counted as one).
		int[] line_starts, line_ends, line_absolute;

		internal TextDocument(Document parent, string text, UndoContext undo_context)
		{
			Parent = parent;
			this.undo_context = undo_context;
			SetText(text);
			Selection = new TextSelection(this);
		}

		public Document Parent { get; private set; }
		public TextSelection Selection { get; private set; }
		public TextPoint StartPoint { get { return new TextPoint(this, 0); } }
		public TextPoint EndPoint { get { return new TextPoint(this, text.Length); } }

		/// <summary>For the host: counts the changes of the text and of the selection.</summary>
		public int Version { get; private set; }

		/// <summary>
		/// For the host: the text. Setting it is an edit of the part that changed (one undo step;
		/// points before and after it stay with their text).
		/// </summary>
		public string Text
		{
			get { return text; }
			set
			{
				value = value ?? "";
				int start = 0, end = text.Length, new_end = value.Length;
				while (start < end && start < new_end && text[start] == value[start])
					start++;
				while (end > start && new_end > start && text[end - 1] == value[new_end - 1])
				{
					end--;
					new_end--;
				}
				if (start != end || start != new_end)
					Replace(start, end, value.Substring(start, new_end - start), null);
			}
		}

		/// <summary>For the host: takes back the last undo step; false when there is none.</summary>
		public bool Undo()
		{
			if (history.Count == 0)
				return false;
			Snapshot s = history.Pop();
			SetText(s.Text);
			foreach (TextPoint p in LivePoints())
				p.pos = Math.Min(p.pos, text.Length);
			Selection.Select(s.Anchor, s.Active);
			undo_step = 0;
			Parent.Saved = false;
			return true;
		}

		void SetText(string value)
		{
			text = value ?? "";
			List<int> starts = new List<int>(), ends = new List<int>();
			starts.Add(0);
			for (int i = 0; i < text.Length; i++)
				if (text[i] == '\n' || text[i] == '\r')
				{
					ends.Add(i);
					if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
						i++;
					starts.Add(i + 1);
				}
			ends.Add(text.Length);
			line_starts = starts.ToArray();
			line_ends = ends.ToArray();
			line_absolute = new int[line_starts.Length];
			for (int l = 1; l < line_starts.Length; l++)
				line_absolute[l] = line_absolute[l - 1] + line_ends[l - 1] - line_starts[l - 1] + 1;
			Version++;
		}

		internal int LineCount { get { return line_starts.Length; } }

		/// <summary>The 0-based line of a position.</summary>
		internal int LineIndex(int pos)
		{
			int l = Array.BinarySearch(line_starts, pos);
			return l >= 0 ? l : ~l - 1;
		}

		internal int LineStart(int line_index) { return line_starts[line_index]; }
		internal int LineEnd(int line_index) { return line_ends[line_index]; }
		internal int AbsoluteOffset(int pos) { int l = LineIndex(pos); return line_absolute[l] + pos - line_starts[l] + 1; }

		/// <summary>The position of a 1-based line and 1-based offset in it.</summary>
		internal int Position(int line, int offset)
		{
			if (line < 1 || line > LineCount)
				throw new ArgumentException("The line " + line + " is not in the document.", "Line");
			if (offset < 1 || offset > line_ends[line - 1] - line_starts[line - 1] + 1)
				throw new ArgumentException("The offset " + offset + " is not in line " + line + ".", "Offset");
			return line_starts[line - 1] + offset - 1;
		}

		/// <summary>The position count characters on (back when negative), a line break one character; stops at the ends.</summary>
		internal int Move(int pos, int count)
		{
			for (; count > 0 && pos < text.Length; count--)
			{
				int l = LineIndex(pos);
				pos = pos == line_ends[l] ? line_starts[l + 1] : pos + 1;
			}
			for (; count < 0 && pos > 0; count++)
			{
				int l = LineIndex(pos);
				pos = pos == line_starts[l] ? line_ends[l - 1] : pos - 1;
			}
			return pos;
		}

		/// <summary>The position count lines down (up when negative, within the text), at the same offset or the line's end.</summary>
		internal int MoveLines(int pos, int count)
		{
			int l = LineIndex(pos), to = Math.Max(0, Math.Min(l + count, LineCount - 1));
			return Math.Min(line_starts[to] + pos - line_starts[l], line_ends[to]);
		}

		/// <summary>A position given as a point (EnvDTE's PointOrCount) or as a count of characters from pos.</summary>
		internal int Resolve(int pos, object point_or_count)
		{
			TextPoint p = Proxy.Unwrap(point_or_count) as TextPoint;
			return p != null ? p.pos : Move(pos, Convert.ToInt32(point_or_count));
		}

		internal string GetText(int a, int b)
		{
			return text.Substring(Math.Min(a, b), Math.Abs(b - a));
		}

		/// <summary>
		/// Replaces the text between two positions. Points after it move along with their text,
		/// points inside it go to its start; mover (the point that inserts) goes after the new
		/// text.
		/// </summary>
		internal void Replace(int start, int end, string s, TextPoint mover)
		{
			if (start > end)
			{
				int swap = start;
				start = end;
				end = swap;
			}
			int step = undo_context.IsOpen ? undo_context.Step : 0;
			if (step == 0 || step != undo_step)
				history.Push(new Snapshot(text, Selection.AnchorPoint.pos, Selection.ActivePoint.pos));
			undo_step = step;
			bool multi_line = GetText(start, end).IndexOfAny(new char[] { '\r', '\n' }) != -1 || s.IndexOfAny(new char[] { '\r', '\n' }) != -1;
			SetText(text.Substring(0, start) + s + text.Substring(end));
			foreach (TextPoint p in LivePoints())
				if (p == mover)
					p.pos = start + s.Length;
				else if (p.pos >= end && p.pos > start)
					p.pos += s.Length - (end - start);
				else if (p.pos > start)
					p.pos = start;
			Parent.Saved = false;
			Parent.Owner.Dte.Events.RaiseLineChanged(this, start, start + s.Length, multi_line ? vsTextChanged.vsTextChangedMultiLine : 0);
		}

		/// <summary>The position of a 1-based absolute offset (a line break one character).</summary>
		internal int PositionOfAbsolute(int offset)
		{
			int l = Array.BinarySearch(line_absolute, offset - 1);
			l = l >= 0 ? l : ~l - 1;
			return Math.Min(line_starts[l] + offset - 1 - line_absolute[l], line_ends[l]);
		}

		/// <summary>The editor's tab size (Tools > Options, Text Editor).</summary>
		internal int TabSize { get { return (short)Parent.Owner.Dte.get_Properties("TextEditor", "PlainText").Item("TabSize").Value; } }

		/// <summary>The 1-based column a position shows at, tabs reaching the next tab stop.</summary>
		internal int DisplayColumn(int pos)
		{
			int column = 1;
			for (int i = LineStart(LineIndex(pos)); i < pos; i++)
				column = text[i] == '\t' ? (column - 1) / TabSize * TabSize + TabSize + 1 : column + 1;
			return column;
		}

		internal void Add(TextPoint p)
		{
			lock (points)
				points.Add(new WeakReference(p));
		}

		List<TextPoint> LivePoints()
		{
			List<TextPoint> live = new List<TextPoint>();
			lock (points)
			{
				points.RemoveAll(w => !w.IsAlive);
				foreach (WeakReference w in points)
				{
					TextPoint p = w.Target as TextPoint;
					if (p != null)
						live.Add(p);
				}
			}
			return live;
		}

		internal void SelectionChanged()
		{
			Version++;
		}

		sealed class Snapshot
		{
			public readonly string Text;
			public readonly int Anchor, Active;
			public Snapshot(string text, int anchor, int active) { Text = text; Anchor = anchor; Active = active; }
		}
	}

	/// <summary>A position in a TextDocument; edits move it along with its text.</summary>
	[StandIn(typeof(EnvDTE.TextPoint))]
	public class TextPoint
	{
		/// <summary>The index in the document's text.</summary>
		internal int pos;

		internal TextPoint(TextDocument parent, int pos)
		{
			Parent = parent;
			this.pos = pos;
			parent.Add(this);
		}

		public TextDocument Parent { get; private set; }
		public int Line { get { return Parent.LineIndex(pos) + 1; } }
		public int LineCharOffset { get { return pos - Parent.LineStart(Parent.LineIndex(pos)) + 1; } }
		public int AbsoluteCharOffset { get { return Parent.AbsoluteOffset(pos); } }
		public bool AtStartOfDocument { get { return pos == 0; } }
		public bool AtEndOfDocument { get { return pos == Parent.Text.Length; } }
		public bool AtStartOfLine { get { return pos == Parent.LineStart(Parent.LineIndex(pos)); } }
		public bool AtEndOfLine { get { return pos == Parent.LineEnd(Parent.LineIndex(pos)); } }
		public int DisplayColumn { get { return Parent.DisplayColumn(pos); } }
		public int LineLength { get { int l = Parent.LineIndex(pos); return Parent.LineEnd(l) - Parent.LineStart(l); } }

		/// <summary>The innermost code element of that kind here (CodeModel.cs), or null.</summary>
		public CodeElementBase get_CodeElement(vsCMElement Scope)
		{
			FileCodeModel code_model = Parent.Parent.ProjectItem.FileCodeModel;
			return code_model != null ? code_model.ElementAt(pos, Scope) : null;
		}

		public EditPoint CreateEditPoint()
		{
			return new EditPoint(Parent, pos);
		}
	}

	/// <summary>An end of the selection.</summary>
	[StandIn(typeof(EnvDTE.VirtualPoint))]
	public sealed class VirtualPoint : TextPoint
	{
		internal VirtualPoint(TextDocument parent, int pos) : base(parent, pos) {}
	}

	/// <summary>A point that moves and edits.</summary>
	[StandIn(typeof(EnvDTE.EditPoint))]
	public sealed class EditPoint : TextPoint
	{
		internal EditPoint(TextDocument parent, int pos) : base(parent, pos) {}

		public void CharLeft(int Count) { pos = Parent.Move(pos, -Count); }
		public void CharRight(int Count) { pos = Parent.Move(pos, Count); }
		public void StartOfLine() { pos = Parent.LineStart(Parent.LineIndex(pos)); }
		public void EndOfLine() { pos = Parent.LineEnd(Parent.LineIndex(pos)); }

		/// <summary>Up Count lines (to the first at most), at the same offset or the line's end.</summary>
		public void LineUp(int Count)
		{
			pos = Parent.MoveLines(pos, -Count);
		}

		public void MoveToLineAndOffset(int Line, int Offset)
		{
			pos = Parent.Position(Line, Offset);
		}

		/// <summary>Down Count lines (to the last at most), at the same offset or the line's end.</summary>
		public void LineDown(int Count)
		{
			pos = Parent.MoveLines(pos, Count);
		}

		/// <summary>
		/// To the start of the Count-th next word: past a run of word characters (letters, digits,
		/// '_') or of other signs, or past a line break, and then past blanks.
		/// </summary>
		public void WordRight(int Count)
		{
			string text = Parent.Text;
			for (; Count > 0 && pos < text.Length; Count--)
			{
				if (AtEndOfLine)
					pos = Parent.Move(pos, 1);
				else
				{
					int kind = WordKind(text[pos]);
					while (pos < text.Length && !AtEndOfLine && WordKind(text[pos]) == kind)
						pos++;
				}
				while (pos < text.Length && (text[pos] == ' ' || text[pos] == '\t'))
					pos++;
			}
		}

		static int WordKind(char c)
		{
			return char.IsLetterOrDigit(c) || c == '_' ? 0 : c == ' ' || c == '\t' ? 1 : 2;
		}

		/// <summary>Inserts tabs, then spaces, up to the display column (none when it is there already).</summary>
		public void PadToColumn(int Column)
		{
			int column = DisplayColumn, tab = Parent.TabSize;
			string pad = "";
			for (int next = (column - 1) / tab * tab + tab + 1; next <= Column; next += tab)
			{
				pad += "\t";
				column = next;
			}
			Insert(pad + new string(' ', Math.Max(Column - column, 0)));
		}

		/// <summary>The text between this point and another point, or count characters on (back when negative).</summary>
		public string GetText(object PointOrCount)
		{
			return Parent.GetText(pos, Parent.Resolve(pos, PointOrCount));
		}

		/// <summary>The lines from Start up to ExclusiveEnd, without the last one's line break.</summary>
		public string GetLines(int Start, int ExclusiveEnd)
		{
			if (ExclusiveEnd <= Start)
				throw new ArgumentException("ExclusiveEnd must be after Start.", "ExclusiveEnd");
			return Parent.GetText(Parent.Position(Start, 1), Parent.LineEnd(Parent.LineIndex(Parent.Position(ExclusiveEnd - 1, 1))));
		}

		/// <summary>Inserts the text here; the point goes after it.</summary>
		public void Insert(string Text)
		{
			Parent.Replace(pos, pos, Text ?? "", this);
		}

		public void Delete(object PointOrCount)
		{
			Parent.Replace(pos, Parent.Resolve(pos, PointOrCount), "", null);
		}

		/// <summary>Replaces the text between this point and another point, or count characters on.</summary>
		public void ReplaceText(object PointOrCount, string Text, int Flags)
		{
			Parent.Replace(pos, Parent.Resolve(pos, PointOrCount), Text ?? "", null);
		}
	}

	/// <summary>The document's selection: from the anchor to the active end (the caret).</summary>
	[StandIn(typeof(EnvDTE.TextSelection))]
	public sealed class TextSelection
	{
		readonly VirtualPoint anchor, active;

		internal TextSelection(TextDocument parent)
		{
			Parent = parent;
			anchor = new VirtualPoint(parent, 0);
			active = new VirtualPoint(parent, 0);
		}

		public TextDocument Parent { get; private set; }
		public VirtualPoint AnchorPoint { get { return anchor; } }
		public VirtualPoint ActivePoint { get { return active; } }
		public VirtualPoint TopPoint { get { return active.pos < anchor.pos ? active : anchor; } }
		public VirtualPoint BottomPoint { get { return active.pos < anchor.pos ? anchor : active; } }
		public bool IsActiveEndGreater { get { return active.pos > anchor.pos; } }
		public bool IsEmpty { get { return active.pos == anchor.pos; } }

		/// <summary>For the host: selects from the anchor to the active end (indexes in the text).</summary>
		public void Select(int anchor, int active)
		{
			int length = Parent.Text.Length;
			this.anchor.pos = Math.Max(0, Math.Min(anchor, length));
			this.active.pos = Math.Max(0, Math.Min(active, length));
			Parent.SelectionChanged();
		}

		/// <summary>The selected text; setting it replaces the selection, which then ends after it.</summary>
		public string Text
		{
			get { return Parent.GetText(anchor.pos, active.pos); }
			set { Insert(value, (int)vsInsertFlags.vsInsertFlagsCollapseToEnd); }
		}

		/// <summary>One range for each line or part of a line the selection covers.</summary>
		public TextRanges TextRanges
		{
			get
			{
				int top = TopPoint.pos, bottom = BottomPoint.pos;
				TextRanges ranges = new TextRanges();
				for (int l = Parent.LineIndex(top); l <= Parent.LineIndex(bottom); l++)
					ranges.List.Add(new TextRange(new EditPoint(Parent, Math.Max(top, Parent.LineStart(l))), new EditPoint(Parent, Math.Min(bottom, Parent.LineEnd(l)))));
				return ranges;
			}
		}

		/// <summary>Replaces the selection with the text; the flags say what is selected then.</summary>
		public void Insert(string Text, int vsInsertFlagsCollapseToEndValue)
		{
			int start = TopPoint.pos;
			bool forward = !IsActiveEndGreater;
			Parent.Replace(start, BottomPoint.pos, Text ?? "", null);
			int end = start + (Text ?? "").Length;
			vsInsertFlags flags = (vsInsertFlags)vsInsertFlagsCollapseToEndValue;
			if ((flags & vsInsertFlags.vsInsertFlagsContainNewText) != 0)
				Select(forward ? end : start, forward ? start : end);
			else if ((flags & vsInsertFlags.vsInsertFlagsCollapseToStart) != 0)
				Select(start, start);
			else
				Select(end, end);
		}

		/// <summary>Moves the selected text to the clipboard.</summary>
		public void Cut()
		{
			if (IsEmpty)
				return;
			Clipboard.SetText(Text);
			Parent.Replace(anchor.pos, active.pos, "", null);
		}

		/// <summary>The caret to a position; the anchor goes with it unless the selection is extended.</summary>
		void MoveTo(int pos, bool extend)
		{
			Select(extend ? anchor.pos : pos, pos);
		}

		public void MoveToLineAndOffset(int Line, int Offset, bool Extend)
		{
			MoveTo(Parent.Position(Line, Offset), Extend);
		}

		/// <summary>The caret to the start of the 1-based line; with Select, the whole line and its line break selected.</summary>
		public void GotoLine(int Line, bool Select)
		{
			int start = Parent.Position(Line, 1);
			this.Select(Select ? Parent.Move(Parent.LineEnd(Line - 1), 1) : start, start);
		}

		/// <summary>To the 1-based absolute offset (a line break one character).</summary>
		public void MoveToAbsoluteOffset(int Offset, bool Extend)
		{
			MoveTo(Parent.PositionOfAbsolute(Offset), Extend);
		}

		/// <summary>The caret to the line's first column, or to its first text.</summary>
		public void StartOfLine(vsStartOfLineOptions Where, bool Extend)
		{
			int l = Parent.LineIndex(active.pos), pos = Parent.LineStart(l);
			if (Where == vsStartOfLineOptions.vsStartOfLineOptionsFirstText)
				while (pos < Parent.LineEnd(l) && (Parent.Text[pos] == ' ' || Parent.Text[pos] == '\t'))
					pos++;
			MoveTo(pos, Extend);
		}

		public void EndOfLine(bool Extend)
		{
			MoveTo(Parent.LineEnd(Parent.LineIndex(active.pos)), Extend);
		}

		/// <summary>The caret down Count lines (to the last at most), at the same offset or the line's end.</summary>
		public void LineDown(bool Extend, int Count)
		{
			MoveTo(Parent.MoveLines(active.pos, Count), Extend);
		}

		/// <summary>
		/// Replaces each match of the pattern in the selection; with vsFindOptionsRegularExpression
		/// the pattern is in Visual Studio's syntax, of whose shorthands the add-in sends :i (an
		/// identifier), &lt; (a word's start) and ~(X) (no match where X follows). No tagged
		/// expressions are given back.
		/// </summary>
		public bool ReplacePattern(string Pattern, string Replace, int vsFindOptionsValue, ref TextRanges Tags)
		{
			vsFindOptions options = (vsFindOptions)vsFindOptionsValue;
			string pattern = (options & vsFindOptions.vsFindOptionsRegularExpression) != 0
				? Pattern.Replace(":i", "[a-zA-Z_$][a-zA-Z0-9_$]*").Replace("<", @"\b").Replace("~(", "(?!") : Regex.Escape(Pattern);
			RegexOptions regex_options = (options & vsFindOptions.vsFindOptionsMatchCase) != 0 ? RegexOptions.None : RegexOptions.IgnoreCase;
			int top = TopPoint.pos, bottom = BottomPoint.pos;
			MatchCollection matches = Regex.Matches(Parent.GetText(top, bottom), pattern, regex_options);
			for (int i = matches.Count - 1; i >= 0; i--)
				Parent.Replace(top + matches[i].Index, top + matches[i].Index + matches[i].Length, Replace, null);
			Tags = null;
			return matches.Count > 0;
		}

		public void SwapAnchor()
		{
			Select(active.pos, anchor.pos);
		}
	}

	[StandIn(typeof(EnvDTE.TextRanges))]
	public sealed class TextRanges
	{
		internal readonly List<TextRange> List = new List<TextRange>();

		public IEnumerator GetEnumerator()
		{
			return Proxy.WrapEach(List);
		}
	}

	[StandIn(typeof(EnvDTE.TextRange))]
	public sealed class TextRange
	{
		internal TextRange(EditPoint start, EditPoint end)
		{
			StartPoint = start;
			EndPoint = end;
		}

		public EditPoint StartPoint { get; private set; }
		public EditPoint EndPoint { get; private set; }
	}
}
