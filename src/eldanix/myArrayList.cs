using System;
using System.Collections;


namespace eldanix
{
	#region class myArrayList

	[System.Runtime.InteropServices.ComVisible( false )]
	public class myArrayList : ArrayList, ImySTLCollection
	{
		public myArrayList( )
			: base( )
		{
		}

		public myArrayList( ICollection col )
			: base( col )
		{
		}

		public myArrayList( int i )
			: base( i )
		{
		}

		public myArrayList( params object[] items )
			: base( items )
		{
		}

		#region Read-Only Properties (Convenient ones)

		/// <summary>
		/// The first element in the collection. Not protected.
		/// </summary>
		public object first
		{
			// Throws on an empty list, as does last.
			get { return this[0]; }
		}

		/// <summary>
		/// The last element in the collection. Not protected.
		/// </summary>
		public object last
		{
			get { return this[this.Count - 1]; }
		}

		/// <summary>
		/// The first element in the collection. Returns <c>null</c> if the collection is empty.
		/// </summary>
		public object first_safe
		{
			get
			{
				if( this.Count <= 0 )
					return null;

				return this.first;
			}
		}

		/// <summary>
		/// The last element in the collection. Returns <c>null</c> if the collection is empty.
		/// </summary>
		public object last_safe
		{
			get
			{
				if( this.Count <= 0 )
					return null;

				return this.last;
			}
		}

		/// <summary>
		/// Gets the enumerator enumerating from the beginning.
		/// </summary>
		public IEnumerator begin
		{
			get
			{
				return this.GetEnumerator( );
			}
		}
		/// <summary>
		/// Gets the enumerator enumerating from the end to the beginning.
		/// </summary>
		public IEnumerator rbegin
		{
			get
			{
				// Reverses a copy, so the list itself keeps its order; later changes to the list
				// are not seen.
				myArrayList rev_col = new myArrayList( ( ICollection )this );

				rev_col.Reverse( );

				return rev_col.begin;
			}
		}

		/// <summary>
		/// Whether the collection is empty.
		/// </summary>
		public bool empty
		{
			get
			{
				return this.Count == 0;
			}
		}

		#endregion
	}

	#endregion
}
