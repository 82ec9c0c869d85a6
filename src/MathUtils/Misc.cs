/*
 * Picks a random value from those declared by enum T.
 */
using System;

namespace MathUtils
{
	public static class Misc
	{
		public static T RandomEnum<T>()
		{
			T[] vals = (T[])Enum.GetValues(typeof(T));
			return vals[UnityEngine.Random.Range(0, vals.Length)];
		}
	}
}
