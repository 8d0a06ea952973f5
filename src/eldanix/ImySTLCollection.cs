using System;
using System.Collections;


namespace eldanix
{
	#region interface ImySTLCollection

	/// <summary>
	/// The STL-like accessors of the my* collections.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible( false )]
	public interface ImySTLCollection
	{
		/// <summary>
		/// The first element; throws on an empty collection.
		/// </summary>
		object first { get; }

		/// <summary>
		/// The last element; throws on an empty collection.
		/// </summary>
		object last { get; }

		/// <summary>
		/// The first element, or <c>null</c> if the collection is empty.
		/// </summary>
		object first_safe { get; }

		/// <summary>
		/// The last element, or <c>null</c> if the collection is empty.
		/// </summary>
		object last_safe { get; }

		/// <summary>
		/// Enumerates from the first element to the last.
		/// </summary>
		IEnumerator begin { get; }

		/// <summary>
		/// Enumerates from the last element to the first.
		/// </summary>
		IEnumerator rbegin { get; }

		bool empty { get; }
	}

	#endregion
}
