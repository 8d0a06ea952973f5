namespace eldanix
{
	#region interface ImySTLCollection

	/// <summary>
	/// Marks the my* collections that have STL-like accessors (myArrayList).
	/// </summary>
	[System.Runtime.InteropServices.ComVisible( false )]
	public interface ImySTLCollection
	{
	}

	#endregion
}
