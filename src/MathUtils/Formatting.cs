/*
 * Rounds a float to a given number of significant digits and returns it as a string.
 */
namespace MathUtils
{
	using UnityEngine;
	using System;

	public static class Formatting
	{
		public static string FormatToSignificantDigits(float toRound, int digits)
		{
			if (Mathf.Abs(toRound) < float.Epsilon) {
				return toRound.ToString();
			}
			int digitCount = (Mathf.FloorToInt( Mathf.Log10(Mathf.Abs(toRound)) ) + 1);
			decimal numberSigFigs = (decimal)Mathf.Pow(10f, digitCount);
			// For 1234 with 2 digits: scale 10000, 0.1234 rounds to 0.12, giving 1200.
			return ((double)(numberSigFigs * Math.Round(((decimal)toRound) / numberSigFigs, digits, MidpointRounding.AwayFromZero))).ToString();
		}
	}
}
