/*
 * Turns a parameterless delegate that returns an enumerator into an IEnumerable; every
 * GetEnumerator call runs the delegate again.
 */
using System.Collections;


namespace eldanix
{
	#region class DeferredIEnumerable

	[System.Runtime.InteropServices.ComVisible( false )]
	public sealed class DeferredIEnumerable : IEnumerable
	{
		private GetEnumeratorDelegate func;

		public DeferredIEnumerable( GetEnumeratorDelegate func )
		{
			this.func = func;
		}

		public IEnumerator GetEnumerator( )
		{
			// A null delegate from the constructor fails here with NullReferenceException.
			return this.func.Invoke( );
		}

		[System.Runtime.InteropServices.ComVisible( false )]
		public delegate IEnumerator GetEnumeratorDelegate( );
	}

	#endregion
}
