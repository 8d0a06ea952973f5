using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Runtime.InteropServices;

using eldanix;

namespace SmartHelp3 {
	/// <summary>
	/// Layout
	/// </summary>
	[ComVisible( false )]
	[Serializable()]
	public sealed class Layout {

		/********************************************************
		 * NOTES
		 * 
		 * Class Layout
		 * 
		 * internal class used to transform layout of MSDN into representable form.
		 * The aim is to represent the "path" of TreeView item throught the whole
		 * hierarchy, without loosing the information about where exactly we clicked
		 * on an item. This information is important for determining opening/closing.
		 * 
		 * It is used for Layout.ToString - represent the layout as a string.
		 * Layout.SetData - sets the Layout from layour string.
		 * 
		 * Layout is a very simple class, there is not much comments at all, although 
		 * it is global "format" for the SmartHelp.
		 * 
		 * 
		 * Documentation of functions:
		 * 
		 * [i].first or [i] = item position
		 * [i].second = item text
		 * 
		 *********************************************************/




		#region Definitions

		/// <summary>
		/// Item of the layout.
		/// </summary>
		[ComVisible( false )]
		public class IntStringPair {
			/// <summary>
			/// Position of the item among its siblings, counted from 0 once NextPos has run on a
			/// fresh level.
			/// </summary>
			public int first;
			/// <summary>
			/// Visible text of the tree item; when it is non-empty, Equals and GetHashCode compare
			/// by it instead of by position.
			/// </summary>
			public string second;
			public IntStringPair() { first = 0; second = ""; }
			public IntStringPair( int i, string s ) { first = i; second = s; }
			public static implicit operator int( IntStringPair p ) { return p.first; }
			public static implicit operator string( IntStringPair p ) { return p.second; }
		}

		#endregion



		/// <summary>
		/// Levels of the layout (IntStringPair items).
		/// </summary>
		private ArrayList l = new ArrayList();

		/// <summary>
		/// Regex for SetData method.
		/// </summary>
		static Regex regex = null;

		/// <summary>
		/// empty returns true if the layout is empty (levels <= 0).
		/// </summary>
		public bool empty {
			get {
				return l.Count == 0;
			}
		}

		/// <summary>
		/// Get the number of levels in the layout.
		/// </summary>
		public int levels {
			get {
				return l.Count;
			}
		}

		/// <summary>
		/// Get the last level of layout (useful if we want to increase layout levels).
		/// </summary>
		public IntStringPair last {
			get {
				// Throws when the layout is empty, because levels - 1 is then -1.
				return (IntStringPair) l[ levels - 1 ];
			}
			set {
				l[ levels - 1 ] = value;
			}
		}

		/// <summary>
		/// Gets one level of layout.
		/// Use levels to check the validity of index.
		/// </summary>
		/// <param name="element">Index of the level</param>
		/// <returns>IntStringPair of the level.</returns>
		public IntStringPair this[int element] {
			get {
				return l[ element ] as IntStringPair;
			}
		}

		/// <summary>
		/// Increments the last level position by 1.
		/// </summary>
		public void NextPos() { last.first++; }

		/// <summary>
		/// Sets the last level position to i
		/// </summary>
		/// <param name="i">The new value of the last level position.</param>
		public void SetPos( int i ) { last.first = i; }

		/// <summary>
		/// Creates a new layout level.
		/// </summary>
		public void NewLevel() { l.Add( new IntStringPair( -1, "" ) ); }

		/// <summary>
		/// Deletes the last layout level.
		/// </summary>
		public void RemoveLevel() { l.RemoveAt( levels - 1 );   }



		/// <summary>
		/// ctor()
		/// </summary>
		public Layout() { }

		/// <summary>
		/// Creates the layout object out of layout string
		/// </summary>
		/// <param name="data">Layout string representation.</param>
		public Layout( string data ) {
			SetData( data );
		}

		/// <summary>
		/// Transforms the layout object to the layout string representation.
		/// This method is used for saving the layout to the files.
		/// </summary>
		/// <returns>The layout string representation.</returns>
		public override string ToString() {
			// Each level is written as ".pos:base64", and the leading dot is stripped afterwards;
			// levels (0,"A") and (2,"B") give "0:<b64 A>.2:<b64 B>".
			StringBuilder str = new StringBuilder();
			foreach ( IntStringPair obj in l )
				str.AppendFormat( ".{0}:{1}", obj.first, StringToHex( obj.second ) );
			
			// An empty layout has no leading dot to strip and gives "".
			if ( str.Length > 0 )
				str.Remove( 0 , 1 );

			return str.ToString();
		}

		/// <summary>
		/// Parses the layout string and adds the corresponding levels.
		/// The Layout is cleared first.
		/// </summary>
		/// <param name="text">The layout data as layout string representation.</param>
		/// <returns>True if the parameter text has valid format.</returns>
		public bool SetData( string text ) {
			try {
				l.Clear();
				// The regex is built lazily into a shared static field and is never changed
				// afterwards.
				if ( regex == null )
					regex = new Regex( @"^(?:(?<g1>\d+):(?<g2>[0-9a-zA-Z+/=]*).?)+" );

				// Only the leading run of well-formed levels is read, so trailing junk is ignored
				// rather than rejected; text with no match yields an empty layout and still
				// returns true.
				GroupCollection gc = regex.Match( text ).Groups;
				// Taking the smaller capture count keeps positions and texts paired even if one
				// group captured fewer times.
				for ( int i=0; i < Math.Min( gc[1].Captures.Count, gc[2].Captures.Count );i++ ) {
					NewLevel();
					last.first = int.Parse( gc[1].Captures[i].Value );
					last.second = HexToString( gc[2].Captures[i].Value );
				}
			} catch { return false;  }
			return true;
		}

		/// <summary>
		/// Reverses the layout (used in MSDN.GetItem).
		/// </summary>
		public void Reverse() { l.Reverse(); }



		/// <summary>
		/// Transform the string representation of the title of layout to the
		/// format readable by the SmartHelp. This function is also called by
		/// Layout.ToString().
		/// </summary>
		/// <param name="input">String to convert.</param>
		/// <returns>Converted string.</returns>
		private static string StringToHex( string input ) {
			// The title is re-encoded from UTF-16 to UTF-7 and then base64-encoded, so the result
			// uses only characters the SetData regex accepts.
			return Convert.ToBase64String(
					Encoding.Convert( Encoding.Unicode, Encoding.UTF7,
					Utils.CharArrayToByteArray( input.ToCharArray() )
					)
				);
		}

		/// <summary>
		/// Converts the title string of the layout from the SmartHelp format
		/// back into the plain text.
		/// </summary>
		/// <param name="input">String to convert.</param>
		/// <returns>Converted string.</returns>
		private static string HexToString( string input ) {
			return new string( Utils.ByteArrayToCharArray( Encoding.Convert( Encoding.UTF7, Encoding.Unicode,
					Convert.FromBase64String( input )
					) ) );
		}



		/// <summary>
		/// Equals method.
		/// </summary>
		/// <param name="obj">Object with which we will compare us.</param>
		/// <returns>True if the obj is layout with same value as this object.</returns>
		public override bool Equals( object obj ) {

			if ( ! ( obj is Layout ) ) 
				return false;

			Layout l = (Layout) obj;

			if ( this.l.Count != l.l.Count ) 
				return false;

			int i = 0;
			foreach ( IntStringPair the in this.l ) {

				string his = l[ i++ ].second;

				// A level matches by text when both sides have text; if either text is empty, the
				// positions must match instead.
				if ( the.second != null && the.second.Length > 0 &&
					his !=null && his.Length > 0 ) {

					if ( ! the.second.Equals( his ) )
						return false;

				} else {

					if ( the.first != l[ i - 1 ].first )
						return false;
				
				}

			}

			return true;
		}

		/// <summary>
		/// GetHashCode method.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode() {

			// Equals matches a level by text, or by position when either text is empty, so a
			// level equals levels at other positions (same text) and with other texts (through
			// an empty one): only the number of levels is the same in all equal layouts.
			return l.Count;
		}

	}
}
