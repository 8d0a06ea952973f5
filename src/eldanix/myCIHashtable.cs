/*
 * Wraps a Hashtable built with the case-insensitive hash provider and comparer, so keys differing
 * only in letter case share one entry.
 */
using System;
using System.Collections;


namespace eldanix
{
	[Serializable]
	[System.Runtime.InteropServices.ComVisible( false )]
	public class myCIHashtable
		// wrapper for a case-insensitive hashtable
	{
		protected Hashtable child;

		public myCIHashtable( )
			: base( )
		{
			this.child = new Hashtable( CaseInsensitiveHashCodeProvider.Default, CaseInsensitiveComparer.Default );
		}

		public myCIHashtable( IDictionary d )
		{
			// Entries of d whose keys differ only in case collide, and the Hashtable constructor
			// throws ArgumentException.
			this.child = new Hashtable( d, CaseInsensitiveHashCodeProvider.Default, CaseInsensitiveComparer.Default );
		}

		public myCIHashtable( int capacity )
		{
			this.child = new Hashtable( capacity, CaseInsensitiveHashCodeProvider.Default, CaseInsensitiveComparer.Default );
		}

		public myCIHashtable( IDictionary d, float load_factor )
		{
			this.child = new Hashtable( d, load_factor, CaseInsensitiveHashCodeProvider.Default, CaseInsensitiveComparer.Default );
		}

		public myCIHashtable( int capacity, float load_factor )
		{
			this.child = new Hashtable( capacity, load_factor, CaseInsensitiveHashCodeProvider.Default, CaseInsensitiveComparer.Default );
		}

		/// <summary>
		/// Hands out the inner table itself, so changes through it show in this wrapper; a null
		/// wrapper throws.
		/// </summary>
		public static implicit operator Hashtable( myCIHashtable parent )
		{
			return parent.child;
		}
	}
}
