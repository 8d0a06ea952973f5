using System;
using System.Drawing;
using eldanix;

namespace SmartHelp3
{
	/// <summary>
	/// A helper class for encoding and decoding SmartHelp URLs.
	/// </summary>
	/// <remarks>
	/// URLs are just ordinary strings that encode a source to hyperlink to.
	/// They are different from real URLs but share a similar, easily
	/// recognizable format.  They are typically of form: "MSDN://TypeName/TypeArg(s)",
	/// where MSDN conveys the reference source (in this case, the whole MSDN), and
	/// where TypeName/TypeArgs are source-specific arguments.  URLs can form paths
	/// to articles that are placed into a custom root in the Smart Help tree.
	/// </remarks>
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(false)]
	public class URL
	{
		///<summary>The string containing the URL.</summary>
		protected string url;
		/// <summary>
		/// Constructs a URL.
		/// </summary>
		public URL()
		{
		}
		/// <summary>
		/// Constructs a URL.
		/// </summary>
		/// <param name="u">String to construct the URL from.</param>
		public URL(string u)
		{
			url = u;
		}
		/// <summary>
		/// Constructs a URL.
		/// </summary>
		/// <param name="u">URL to construct a copy of.</param>
		public URL(URL u)
		{
			// Goes through the implicit string conversion, so this keeps the other URL's string
			// and does not copy the object.
			url = u;
		}
		/// <summary>
		/// Converts a URL into a string.
		/// </summary>
		/// <param name="u">URL to convert into a string.</param>
		/// <returns>URL in form of a string.</returns>
		public static implicit operator string(URL u)
		{
			return u.url;
		}
		/// <summary>
		/// Constructs a URL.
		/// </summary>
		/// <param name="type">URL type.</param>
		/// <param name="name">Preferred name of the article in the Smart Help tree.</param>
		/// <param name="path">URL path.</param>
		/// <param name="expand">True if ToC is to be expanded in source (MSDN).</param>
		public URL(Types type, string name, string path, bool expand)
		{
			this.Construct(type, name, path, expand);
		}
		/// <summary>
		/// Returns the preferred name of a URL article.
		/// </summary>
		/// <returns>Preferred name of a URL article.</returns>
		public string GetName()
		{
			int n1 = url.IndexOf("//");
			int n2 = url.IndexOf("/", n1 + 2);
			// A missing "//" or a missing name separator gives an empty result, so callers treat
			// an empty name or path as malformed.
			if ( n1 == -1 || n2 == -1 || n1 == n2 )
				return "";
			return url.Substring(n1 + 2, n2 - n1 - 2).Replace("$$", "/");
		}
		/// <summary>
		/// Returns the URL path.
		/// </summary>
		/// <returns>URL path.</returns>
		public string GetPath()
		{
			int n1 = url.IndexOf("//");
			int n2 = url.IndexOf("/", n1 + 2);
			if ( n1 == -1 || n2 == -1 || n1 == n2 )
				return "";
			// Everything after the name separator is the path, so later slashes stay in it. "$$"
			// is turned back into "/", which Construct encoded.
			return url.Substring(n2 + 1).Replace("$$", "/");
		}
		/// <summary>
		/// Returns whether MSDN ToC expansion is desired.
		/// </summary>
		/// <returns>True if MSDN ToC expansion is required.</returns>
		public bool GetExpand()
		{
			// Only the "MSDN:e//" prefix means expansion, compared without regard to case. Other
			// types can never carry the flag because Construct rejects it for them.
			return String.Compare(url, 0, "MSDN:e//", 0, 8, true) == 0;
		}
		/// <summary>
		/// Enumerates all known URL types.
		/// </summary>
		[System.Runtime.InteropServices.ComVisible(false)]
		public enum Types
		{
			///<summary>A link to MSDN or MSDN Offline article.</summary>
			MSDN,
			///<summary>A link to HTML Help article.</summary>
			HTMLHELP,
			///<summary>A link to WinHelp article.</summary>
			WINHELP,
			///<summary>A link to a DOC file.</summary>
			DOC,
			///<summary>A link to a BSC file.</summary>
			BROWSE,
			///<summary>A link to a source code file.</summary>
			SOURCE,
			///<summary>A link that executes some command.</summary>
			TOOL,
			///<summary>A separator (not a reference!).</summary>
			SEPARATOR,
			///<summary>A folder (not a reference!).</summary>
			FOLDER,
			///<summary>Number of known URL types (for internal use by SAH only).</summary>
			__SIZEOF,
			///<summary>Last known URL type (for internal use by SAH only).</summary>
			__LAST = FOLDER,
			///<summary>An unknown URL type (returned by GetType method on failure).</summary>
			UNKNOWN = -1
		}
		/// <summary>
		/// Maps each URL type to its prefix string and icon index. Equals compares against a Types
		/// value, not against another TypeData.
		/// </summary>
		private class TypeData
		{
			public Types type;
			public string type_string;
			public uint icon;
			public TypeData(Types t, string ts, uint i)
			{
				type = t;
				type_string = ts;
				icon = i;
			}
			public override bool Equals(Object obj)
			{
				return type == (Types)obj;
			}
			public override int GetHashCode()
			{
				return base.GetHashCode();
			}
		};
		/// <summary>
		/// The order matters. GetType takes the first prefix that matches, so no prefix may begin
		/// with an earlier entry's prefix. UNKNOWN must stay last because FindTypeData falls back
		/// to the final element.
		/// </summary>
		private static TypeData[] types = new TypeData[] {
			new TypeData(Types.MSDN,	"MSDN"	,  0),
			new TypeData(Types.HTMLHELP,"HH"	,  1),
			new TypeData(Types.WINHELP,	"HLP"	,  2),
			new TypeData(Types.DOC,		"DOC"	,  3),
			new TypeData(Types.BROWSE,	"BSC"	,  4),
			new TypeData(Types.SOURCE,	"SRC"	,  5),
			new TypeData(Types.TOOL,	"TOOL"	,  6),
			new TypeData(Types.SEPARATOR,"SEP"	,  0),
			new TypeData(Types.FOLDER,	"FLD"	,  8),
			new TypeData(Types.UNKNOWN,	"?"		,  0),
		};
		/// <summary>
		/// Returns the URL type.
		/// </summary>
		/// <returns>URL type, or Types.UNKNOWN if type is unrecognized.</returns>
		public Types GetType()
		{
			if ( url.Length > 0 ) {
				foreach ( TypeData td in types )
					if ( String.Compare(
						url, 0, td.type_string, 0, td.type_string.Length, true) == 0 )
						return td.type;
			}
			return Types.UNKNOWN;
		}
		/// <summary>
		/// Takes an appropriate action, depending on the kind of URL in a string.
		/// </summary>
		public void Execute()
		{
			// An invalid URL does nothing. A separator counts as valid, but it falls through to a
			// case with no action.
			if ( !IsValid() )
				return;
			switch ( GetType() ) {
			case Types.MSDN:
			{
				MSDN msdn = new MSDN();
				msdn.ShowArticle(new Layout(GetPath()), GetExpand());
				msdn.BringMSDNToTop();
				break;
			}
			case Types.HTMLHELP:
				Win32.ShellExecute(0, "open", "hh", this.GetPath(), null, Win32.SW_MAXIMIZE);
				break;
			case Types.WINHELP:
				Win32.ShellExecute(0, "open", "winhlp32", this.GetPath(), null, 1);
				break;
			case Types.DOC:
				Win32.ShellExecute(0, "open", this.GetPath(), null, null, 1);
				break;
			case Types.BROWSE:
			case Types.SOURCE:
				// A missing file is ignored silently rather than passed to the editor's open
				// command.
				if ( System.IO.File.Exists(GetPath()) == false ) {
					break;
				}
				// The path is double-quoted so that paths containing spaces reach File.OpenFile as
				// a single argument.
				Globals.app.ExecuteCommand("File.OpenFile", Utils.DoubleQuoteString(GetPath()));
				break;
			case Types.TOOL:
			{
				string cmd = GetPath();
				string cur_dir = null;
				// The tool runs from its own folder. The trailing separator is normalised to
				// exactly one, so "C:\t\x.exe" gives "C:\t\".
				if ( cmd.Length > 0 ) {
					cur_dir = System.IO.Path.GetDirectoryName(cmd).TrimEnd(
						System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
				}
				Win32.ShellExecute(0, "open", cmd, null, cur_dir, 1);
				break;
			}
			case Types.SEPARATOR:
			case Types.FOLDER:
				break;
			}
		}
		/// <summary>
		/// Returns whether a URL is valid.
		/// </summary>
		/// <returns>True if URL is valid, false otherwise.</returns>
		public bool IsValid()
		{
			Types type = GetType();
			// The && binds tighter than ||, so a separator is valid whatever its contents. A
			// folder only needs a name, and every other type needs both a name and a path.
			return url.Length > 0 &&
				type != Types.UNKNOWN &&
				GetName().Length > 0 && (
					GetPath().Length > 0 ||
					type == Types.FOLDER
				) || type == Types.SEPARATOR;
		}
		/// <summary>
		/// Clears the previous contents and creates a new URL.
		/// </summary>
		/// <param name="type">URL type.</param>
		/// <param name="name">Preferred name of the article in the Smart Help tree.</param>
		/// <param name="path">URL path.</param>
		/// <param name="expand">True if ToC is to be expanded in source (MSDN).</param>
		/// <returns>True on success, false on failure.</returns>
		public bool Construct(Types type, string name, string path, bool expand)
		{
			// The URL is cleared first, so a failed call leaves it empty rather than holding the
			// old value.
			Clear();
			// Folders and separators may have an empty name or path. Only MSDN may request
			// expansion.
			if ( (name.Length == 0 || path.Length == 0) && (type != Types.SEPARATOR && type != Types.FOLDER) ||
				(type != Types.MSDN && expand != false) )
				return false;
			// "/" is the field separator, so slashes inside the name or path are encoded as "$$".
			// A literal "$$" in the input will therefore decode as "/".
			name = name.Replace("/", "$$");
			path = path.Replace("/", "$$");
			// A separator gets a fixed string whatever name or path was given.
			if ( type == Types.SEPARATOR )
				url = "SEP://<separator>/";
			else
				url = GetTypeString(type) + ':' + (expand ? "e" : "") + "//" + name + '/' + path;
			return true;
		}
		/// <summary>
		/// Clears the URL.
		/// </summary>
		public void Clear()
		{
			url = "";
		}
		///<summary>The actual string containing the URL.</summary>
		public string Url
		{
			get { return url; }
		}
		///<summary>Returns the string containing the URL.</summary>
		public override string ToString()
		{
			return url;
		}
		/// <summary>
		/// Returns the key color of the icon.
		/// </summary>
		/// <returns>Key color of the icon.</returns>
		public virtual Color GetMyIconColorKey()
		{
			return Color.FromArgb(255, 255, 255);
		}
		/// <summary>
		/// Returns the icon index of the URL type.
		/// </summary>
		/// <returns>The icon index.</returns>
		public virtual uint GetMyIcon()
		{
			return FindTypeData(GetType()).icon;
		}
		/// <summary>
		/// Returns the length of the URL type string.
		/// </summary>
		/// <param name="type">URL type.</param>
		/// <returns>Length of the URL type string.</returns>
		public static int GetTypeLen(Types type)
		{
			return GetTypeString(type).Length;
		}
		/// <summary>
		/// Returns the URL type string.
		/// </summary>
		/// <param name="type">URL type.</param>
		/// <returns>URL type string.</returns>
		public static string GetTypeString(Types type)
		{
			return FindTypeData(type).type_string;
		}
		private static TypeData FindTypeData(Types type)
		{
			foreach ( TypeData td in types )
				if ( td.Equals(type) )
					return td;
			// Unlisted types fall back to the UNKNOWN entry, whose prefix is "?" and whose icon is
			// 0.
			return types[types.Length - 1];
		}
	};
}
