/*
 * Uppercases a string except S and P, which become lowercase; null gives empty.
 */
using UnityEngine;

public static class GeomancyUtil
{

	public static string GetDisplayString(this string ofString)
	{
		if (ofString == null)
		{
			return string.Empty;
		}
		ofString = ofString.ToUpper().Replace ('S', 's');
		return ofString.Replace('P', 'p');
	}
		
}
