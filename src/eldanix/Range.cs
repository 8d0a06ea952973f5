using System;
using System.Collections;


namespace eldanix
{
	#region struct Range

	/// <summary>
	/// A run of ints from start to end, both ends inclusive: Range(2, 4) holds 2, 3 and 4. A range
	/// whose end lies before its start is empty. Enumerating it gives its ints in ascending order.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible( false )]
	public struct Range : IEnumerable
	{
		public int start;
		public int end;

		public Range( int start, int end )
		{
			this.start = start;
			this.end = end;
		}

		/// <summary>
		/// The indexes of the array, 0 through Length - 1. A null array gives an empty range, so
		/// enumerating it does nothing.
		/// </summary>
		public Range( Array array )
		{
			this.start = 0;
			this.end = array != null ? array.Length - 1 : -1;
		}

		/// <summary>
		/// The number of ints in the range; 0 for an empty range.
		/// </summary>
		public int Count
		{
			get { return this.end < this.start ? 0 : this.end - this.start + 1; }
		}

		/// <summary>
		/// Clips the value to [left, right], as Utils.Saturate does.
		/// </summary>
		public static int Saturate( int left, int value, int right )
		{
			return Utils.Saturate( left, value, right );
		}

		public IEnumerator GetEnumerator( )
		{
			return new Enumerator( this.start, this.end );
		}

		#region private sealed class Enumerator

		private sealed class Enumerator : IEnumerator
		{
			private readonly int start;
			private readonly int end;
			/// <summary>
			/// One before start until the first MoveNext.
			/// </summary>
			private int current;

			public Enumerator( int start, int end )
			{
				this.start = start;
				this.end = end;
				this.current = start - 1;
			}

			public object Current
			{
				get { return this.current; }
			}

			public bool MoveNext( )
			{
				return ++this.current <= this.end;
			}

			public void Reset( )
			{
				this.current = this.start - 1;
			}
		}

		#endregion
	}

	#endregion
}
