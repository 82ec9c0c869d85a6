/*
 * Equality comparer delegating to OctavedNote's == and hash, for dictionary keys.
 */
using System.Collections.Generic;

public class OctavedNoteComparer : IEqualityComparer<OctavedNote>
{
	public bool Equals(OctavedNote x, OctavedNote y)
	{
		return x == y;
	}

	public int GetHashCode(OctavedNote obj)
	{
		return obj.GetHashCode();
	}
}
