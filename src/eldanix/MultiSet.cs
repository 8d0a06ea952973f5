/*
 * JoinedCollections presents several collections as one sequence, walking them in order and
 * summing their counts on demand. ICollectionWrapper gives any IEnumerable an ICollection face
 * whose Count comes from one full pass and is then cached. MultiSet is a bag kept in a Hashtable
 * from each element to its number of occurrences, with totals updated by every add and remove. Its
 * enumerator repeats each key as often as it is held, or once in unique mode, and set operations
 * return new MultiSets built from a copy of one operand.
 */
using System;
using System.Collections;
using System.Text;


namespace eldanix
{
	#region class JoinedCollections

	/// <summary>
	/// Joins several ICollection instances together.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible( false )]
	public class JoinedCollections : ICollection
	{
		#region protected class JoinedCollections_enumerator

		/// <summary>
		/// The enumerator for <see cref="JoinedCollections"/>.
		/// </summary>
		protected class JoinedCollections_enumerator : IEnumerator
		{
			/// <summary>
			/// The collections over which to enumerate.
			/// </summary>
			protected readonly ICollection[] cols;
			/// <summary>
			/// The current enumerator.
			/// </summary>
			protected IEnumerator current;
			/// <summary>
			/// The current index.
			/// </summary>
			protected int i;

			/// <summary>
			/// Creates a new <see cref="JoinedCollections_enumerator"/> instance.
			/// </summary>
			/// <param name="collections">The collections.</param>
			public JoinedCollections_enumerator( ICollection[] collections )
			{
				this.cols = collections;

				this.Reset( );
			}

			/// <summary>
			/// i is -1 before the start, and the next collection's enumerator is fetched only when
			/// the current one is spent, so empty collections are skipped. Example with [{a}, {},
			/// {b}]: call one fetches cols[0] and yields a; call two finds it spent, fetches the
			/// empty cols[1], loops, fetches cols[2] and yields b; call three pushes i to 3 and
			/// returns false.
			/// </summary>
			public bool MoveNext( )
			{
				if( this.cols.Length == 0 )
					return false;

				if( this.i >= this.cols.Length )
					return false;

				while( true )
				{
					// Short-circuiting matters: i is incremented only when there is no enumerator
					// yet or it is spent, never after a successful inner MoveNext.
					if( ( this.i == -1 || !this.current.MoveNext( ) ) && ( ++this.i < this.cols.Length ) )
						this.current = this.cols[this.i].GetEnumerator( );
					else if( this.i >= this.cols.Length )
						return false;
					else
						return true;
				}
			}

			public void Reset( )
			{
				this.current = null;
				this.i = -1;
			}

			public object Current
			{
				get
				{
					// i is -1 before the first MoveNext and equals cols.Length after the end; the
					// Utils.Between check on those bounds decides when to throw.
					if( !eldanix.Utils.Between( 0, this.i, this.cols.Length - 1 ) )
						throw new InvalidOperationException( "The enumerator is positioned before the first element of the collection or after the last element." );

					return this.current.Current;
				}
			}
		}

		#endregion

		/// <summary>
		/// The joined collections.
		/// </summary>
		protected readonly ICollection[] cols;

		/// <summary>
		/// Creates a new <see cref="JoinedCollections"/> instance.
		/// </summary>
		/// <param name="collections">The collections.</param>
		public JoinedCollections( params ICollection[] collections )
		{
			// Null entries become the shared read-only empty list, so enumeration and Count never
			// meet null; this writes into the caller's array when one was passed directly. A null
			// array gives zero collections.
			if( collections != null )
			{
				for( int i = 0; i < collections.Length; i++ )
					if( collections[i] == null )
						collections[i] = empty_arg;

				this.cols = collections;
			}
			else
				this.cols = new ICollection[0];
		}

		public IEnumerator GetEnumerator( )
		{
			return new JoinedCollections_enumerator( this.cols );
		}

		#region implementation of ICollection

		/// <summary>
		/// Whether this collection is synchronized or not.
		/// </summary>
		public bool IsSynchronized
		{
			get { return false; }
		}
		/// <summary>
		/// The root sync object.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				if( this._sync_root == null )
					this._sync_root = new object( );

				return this._sync_root;
			}
		}

		#endregion

		/// <summary>
		/// Writes from index onward with no capacity check in advance; Array.SetValue reports a
		/// target that is too short.
		/// </summary>
		public void CopyTo( Array array, int index )
		{
			foreach( object val in this )
				array.SetValue( val, index++ );
		}

		public int Count
		{
			get
			{
				// Recomputed on every read, so it follows changes to the joined collections.
				int sum = 0;

				foreach( ICollection col in this.cols )
					sum += col.Count;

				return sum;
			}
		}

		protected static readonly ArrayList empty_arg = ArrayList.ReadOnly( new ArrayList( ) );
		object _sync_root = null;
	}

	#endregion
	#region class ICollectionWrapper

	/// <summary>
	/// Wraps an ICollection-like behavior over any enumerable object.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible( false )]
	public sealed class ICollectionWrapper : ICollection
	{
		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="col">The enumerable object which to wrap.</param>
		public ICollectionWrapper( IEnumerable col )
		{
			if( col == null )
				throw new ArgumentNullException( "col" );

			this.col = col;
		}

		public IEnumerator GetEnumerator( )
		{
			return this.col.GetEnumerator( );
		}

		public void CopyTo( Array array, int index )
		{
			foreach( object val in this.col )
				array.SetValue( val, index++ );
		}

		public int Count
		{
			get
			{
				// -1 means not yet counted: the first read enumerates the source once and caches
				// the result. Example: wrapping a three-item list gives 3, and adding a fourth
				// item later still leaves 3.
				if( this.cached_count == -1 )
				{
					this.cached_count = 0;
					IEnumerator e = this.col.GetEnumerator( );

					while( e.MoveNext( ) )
						this.cached_count++;
				}

				return this.cached_count;
			}
		}

		public bool IsSynchronized
		{
			get { return false; }
		}
		public object SyncRoot
		{
			get
			{
				if( this._sync_root == null )
					this._sync_root = new object( );

				return this._sync_root;
			}
		}

		object _sync_root = null;

		private readonly IEnumerable col;
		private int cached_count = -1;
	}
	#endregion

	#region class MultiSet

	[Serializable]
	[System.Runtime.InteropServices.ComVisible( false )]
	public class MultiSet : ICollection
	{
		#region private sealed class Enumerator : IEnumerator

		/// <summary>
		/// Turns the Hashtable's DictionaryEntry enumerator into a sequence of keys. pos is -1 when
		/// the next MoveNext must advance to a new entry, -2 once the table is exhausted, and
		/// otherwise the repeat number within the current key's count.
		/// </summary>
		private sealed class Enumerator : System.Collections.IEnumerator
		{
			public Enumerator( IEnumerator enumerator, bool unique )
			{
				this.enumerator = enumerator;
				this.unique = unique;
				this.pos = -1;
			}

			#region IEnumerator Members

			public object Current
			{
				get
				{
					// Only the before-first state throws here; at -2 the read is passed on to the
					// Hashtable enumerator.
					if( this.pos == -1 )
						throw new InvalidOperationException( "The enumerator is positioned before the first element of the collection or after the last element." );

					return ( ( DictionaryEntry )this.enumerator.Current ).Key;
				}
			}

			/// <summary>
			/// Example, not unique, entries x:2 and y:1: call one moves to x with pos 0; call two
			/// raises pos to 1, below 2, so x again; call three reaches 2 and jumps to case -1,
			/// moving to y; call four reaches 1 for y, jumps back, the table ends, pos becomes -2
			/// and false is returned.
			/// </summary>
			public bool MoveNext( )
			{
				switch( this.pos )
				{
					case -1:
						bool b = this.enumerator.MoveNext( );

						this.pos = b ? 0 : -2;

						return b;
					case -2:
						return false;
					default:
						if( this.unique )
							goto case -1;

						if( ++this.pos >= ( int )( ( DictionaryEntry )this.enumerator.Current ).Value )
							goto case -1;

						return true;
				}
			}

			public void Reset( )
			{
				this.enumerator.Reset( );
				this.pos = -1;
			}

			#endregion

			private readonly IEnumerator enumerator;
			private int pos;
			private readonly bool unique;
		}

		#endregion

		/// <summary>
		/// Maps each element to its boxed occurrence count; count totals those counts and
		/// count_unique counts the keys.
		/// </summary>
		protected readonly Hashtable map;
		protected int count = 0;
		protected int count_unique = 0;

		#region Constructors

		public MultiSet( )
		{
			map = new Hashtable( );
		}
		public MultiSet( IHashCodeProvider hcp, IComparer comp )
		{
			map = new Hashtable( hcp, comp );
		}

		public MultiSet( ICollection col )
		{
			map = new Hashtable( col.Count );
			AddRange( col );
		}
		public MultiSet( ICollection col, IHashCodeProvider hcp, IComparer comp )
		{
			// Load factor 1.0, with the caller's hash provider and comparer deciding which keys
			// match.
			map = new Hashtable( col.Count, 1.0F, hcp, comp );
			AddRange( col );
		}

		public MultiSet( MultiSet parent )
		{
			// Copies the table with its hash provider and comparer, so the new set can change
			// without touching the parent.
			map = ( Hashtable )parent.map.Clone( );
			count = parent.count;
			count_unique = parent.count_unique;
		}

		#endregion
		#region public override bool Equals( object obj ) & public override int GetHashCode( )
		public override bool Equals( object obj )
		{
			MultiSet a = obj as MultiSet;

			// Different distinct-key counts settle it at once; a subclass instance can still equal
			// a plain MultiSet, since only the as-cast is checked.
			if( a == null || a.count_unique != count_unique )
				return false;

			// As many keys in both, and each of these held as many times in the other.
			foreach( DictionaryEntry de in map )
				if( a.HowMany( de.Key ) != ( int )de.Value )
					return false;

			return true;
		}

		public override int GetHashCode( )
		{
			// Equal sets hold the same total, whatever their tables.
			return count;
		}

		#endregion

		#region ICollection Properties
		public int Count
		{
			get { return this.count; }
		}

		public int CountUnique
		{
			get { return this.count_unique; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return this; }
		}

		#endregion

		#region ICollection CopyTo methods

		public virtual void CopyTo( Array array, int index )
		{
			CopyTo( array, index, false );
		}

		public virtual void CopyToUnique( Array array, int index )
		{
			CopyTo( array, index, true );
		}

		/// <summary>
		/// Shared body of CopyTo and CopyToUnique; the space needed is count or count_unique.
		/// Example: count 5 into an array of length 6 at index 2 needs 7 slots and throws before
		/// anything is written.
		/// </summary>
		private void CopyTo( Array array, int index, bool unique )
		{
			if( array == null )
				throw new ArgumentNullException( "array" );
			if( index < 0 )
				throw new ArgumentOutOfRangeException( "index" );
			if( array.Rank != 1 )
				throw new ArgumentException( "Array is multidimensional.", "array" );
			if( index > array.Length )
				throw new ArgumentException( "Index is greater than the length of array.", "index" );
			if( index + ( unique ? count_unique : count ) > array.Length )
				throw new ArgumentException( "The number of elements in the MultiSet is greater than the available space from index to the end of the destination array.", "array" );

			foreach( object val in unique ? this.GetUniqueIEnumerable( ) : this )
				array.SetValue( val, index++ );
		}

		#endregion

		#region Add methods
		public virtual void Add( object obj )
		{
			Add( obj, 1 );
		}
		/// <summary>
		/// The lookup is seeded with a boxed zero; count_unique grows only when GetTransparent
		/// returns false, and the stored count becomes the looked-up value plus quantity.
		/// </summary>
		protected void Add( object obj, int quantity )
		{
			object o = boxed_zero;

			if( !myHashtable.GetTransparent( this.map, obj, ref o ) )
				count_unique++;

			this.map[obj] = ( int )o + quantity;
			this.count += quantity;
		}

		public virtual void AddRange( ICollection col )
		{
			foreach( object o in col )
				this.Add( o );
		}
		#endregion
		#region ICollection Methods

		public virtual void Clear( )
		{
			this.map.Clear( );
			this.count = 0;
			this.count_unique = 0;
		}

		public virtual bool Contains( object obj )
		{
			return this.HowMany( obj ) != 0;
		}
		public virtual bool Contains( object obj, int quantity )
		{
			return this.HowMany( obj ) >= quantity;
		}

		public virtual int HowMany( object obj )
		{
			object o = boxed_zero;

			myHashtable.GetTransparent( this.map, obj, ref o );

			return ( int )o;
		}

		public virtual bool Remove( object obj )
		{
			return Remove( obj, 1 ) != 0;
		}
		/// <summary>
		/// Takes away up to quantity copies and returns how many went. Example: with 3 held,
		/// removing 5 drops the key, lowers count_unique and returns 3; removing 1 leaves 2. A
		/// missing key returns 0.
		/// </summary>
		private int Remove( object obj, int quantity )
		{
			//remove given quantity of a single instance of an object (not all)
			object v;

			if( myHashtable.Get( map, obj, out v ) )
			{
				if( ( int )v <= quantity )
				{
					map.Remove( obj );
					count_unique--;
				}
				else
					map[obj] = ( int )v - quantity;

				int removed = Math.Min( quantity, ( int )v );

				count -= removed;

				return removed;
			}

			return 0;
		}

		/// <summary>
		/// Drops the key and subtracts its whole count from the total; returns false when the key
		/// is absent.
		/// </summary>
		public virtual bool RemoveAll( object obj )
		{
			//remove all instances at once
			object v;

			if( myHashtable.Get( map, obj, out v ) )
			{
				map.Remove( obj );
				count_unique--;
				count -= ( int )v;

				return true;
			}

			return false;
		}

		public override string ToString( )
		{
			return ToString( false );
		}
		public virtual string ToStringUnique( )
		{
			return ToString( true );
		}
		/// <summary>
		/// Joins items with ", " and ends with a period, so a set holding a twice and b once gives
		/// "a, a, b." in Hashtable order; an empty set gives an empty string.
		/// </summary>
		private string ToString( bool unique )
		{
			StringBuilder sb = new StringBuilder( );

			foreach( object obj in unique ? GetUniqueIEnumerable( ) : this )
			{
				sb.Append( obj.ToString( ) );
				sb.Append( ", " );
			}

			if( sb.Length > 0 )
			{
				sb.Remove( sb.Length - 2, 2 );
				sb.Append( '.' );
			}

			return sb.ToString( );
		}

		public virtual object[] ToArray( )
		{
			object[] array = new object[count];

			this.CopyTo( array, 0 );

			return array;
		}
		public virtual Array ToArray( Type type )
		{
			if( type == null )
				throw new ArgumentNullException( "type" );

			Array arr = Array.CreateInstance( type, this.count );

			this.CopyTo( arr, 0 );

			return arr;
		}

		public virtual object[] ToArrayUnique( )
		{
			object[] array = new object[this.count_unique];

			this.CopyToUnique( array, 0 );

			return array;
		}
		public virtual Array ToArrayUnique( Type type )
		{
			if( type == null )
				throw new ArgumentNullException( "type" );

			Array arr = Array.CreateInstance( type, this.count_unique );

			this.CopyToUnique( arr, 0 );

			return arr;
		}
		#endregion
		#region GetEnumerator methods

		public virtual IEnumerator GetEnumerator( )
		{
			return new Enumerator( this.map.GetEnumerator( ), false );
		}
		public virtual IEnumerator GetUniqueEnumerator( )
		{
			return new Enumerator( this.map.GetEnumerator( ), true );
		}

		/// <summary>
		/// Wraps GetUniqueEnumerator in a DeferredIEnumerable, so each foreach pass gets a fresh
		/// unique enumerator.
		/// </summary>
		public IEnumerable GetUniqueIEnumerable( )
		{
			return new DeferredIEnumerable(
				new DeferredIEnumerable.GetEnumeratorDelegate( GetUniqueEnumerator )
				);
		}

		#endregion

		#region Operators

		public static MultiSet operator |( MultiSet left, MultiSet right )
		{
			return left.Union( right );
		}
		public static MultiSet operator &( MultiSet left, MultiSet right )
		{
			return left.Intersection( right );
		}
		public static MultiSet operator -( MultiSet left, MultiSet right )
		{
			return left.Difference( right );
		}

		#endregion
		#region Set methods

		/// <summary>
		/// Keeps the larger count of each key. Example: {a:2, b:1} with {a:3, c:1} adds 3-2 = 1
		/// more a and one c, giving {a:3, b:1, c:1}. The copy comes from the set with more distinct
		/// keys and takes its comparer.
		/// </summary>
		public virtual MultiSet Union( MultiSet right )
		{
			MultiSet left = this;
			/* put the smaller one in the right for efficiency */
			if( left.count_unique < right.count_unique )
			{
				Swap( ref left, ref right );
			}

			//create new object from the bigger one
			MultiSet ret = new MultiSet( left );

			foreach( DictionaryEntry de in right.map )
			{
				int quantity = ( int )de.Value - ret.HowMany( de.Key );

				if( quantity > 0 )
					ret.Add( de.Key, quantity );
			}

			return ret;
		}
		/// <summary>
		/// Keeps the smaller count of each key found in both. Example: {a:2, b:1} with {a:1, c:4}
		/// gives {a:1}, since b and c have minimum 0.
		/// </summary>
		public virtual MultiSet Intersection( MultiSet right )
		{
			MultiSet left = this;
			/* put the smaller one in the left for efficiency */
			if( left.count_unique > right.count_unique )
			{
				Swap( ref left, ref right );
			}

			// An emptied copy keeps the left set's hash provider and comparer.
			MultiSet ret = new MultiSet( left );
			ret.Clear( );

			foreach( DictionaryEntry de in left.map )
			{
				int q = Math.Min( right.HowMany( de.Key ), ( int )de.Value );

				if( q > 0 )
					ret.Add( de.Key, q );
			}

			return ret;
		}

		public virtual MultiSet IntersectionUnique( MultiSet right )
		{
			MultiSet left = this;
			/* put the smaller one in the left for efficiency */
			if( left.count_unique > right.count_unique )
			{
				Swap( ref left, ref right );
			}

			// An emptied copy keeps the left set's hash provider and comparer.
			MultiSet ret = new MultiSet( left );
			ret.Clear( );

			foreach( DictionaryEntry de in left.map )
				if( right.Contains( de.Key ) )
					ret.Add( de.Key );

			return ret;
		}

		/// <summary>
		/// Subtracts counts, never below zero. Example: {a:3, b:1} minus {a:1, b:2} gives {a:2}.
		/// </summary>
		public virtual MultiSet Difference( MultiSet right )
		{
			MultiSet ret = new MultiSet( this );

			foreach( DictionaryEntry de in right.map )
				ret.Remove( de.Key, ( int )de.Value );

			return ret;
		}

		public virtual MultiSet DifferenceUnique( MultiSet right )
		{
			MultiSet ret = new MultiSet( this );

			foreach( DictionaryEntry de in right.map )
				ret.RemoveAll( de.Key );

			return ret;
		}

		/// <summary>
		/// Example: {a:3, b:1} and {a:1, c:2} give the differences {a:2, b:1} and {c:2}, whose
		/// union is {a:2, b:1, c:2}.
		/// </summary>
		public virtual MultiSet SymmetricDifference( MultiSet right )
		{
			return this.Difference( right ).Union( right.Difference( this ) );
		}
		public virtual MultiSet SymmetricDifferenceUnique( MultiSet right )
		{
			return this.DifferenceUnique( right ).Union( right.DifferenceUnique( this ) );
		}

		public static void Swap( ref MultiSet first, ref MultiSet second )
		{
			MultiSet temp = first;
			first = second;
			second = temp;
		}

		#endregion

		/// <summary>
		/// One shared boxed zero seeds every lookup, so reads don't box a new zero each time.
		/// </summary>
		private static readonly object boxed_zero = 0;
	}

	#endregion
}
