/*
 * Ease picks a curve by its Equations value, either calling the matching function or computing the
 * quartic inline. Linear, and any value not listed, returns t unchanged.
 */
using System;

namespace MathUtils
{
	/// <summary>
	/// Penner's easing curves on normalised time: t from 0 to 1 gives 0 to 1.
	/// </summary>
	public static class Easer
	{
		public enum Equations
		{
			Linear,
			QuadEaseOut,
			QuadEaseInOut,
			CubicEaseIn,
			CubicEaseOut,
			QuartEaseIn,
			CircEaseIn,
			CircEaseOut
		}

		public static double Ease(Equations equation, double t)
		{
			switch (equation) {
				case Equations.QuadEaseOut: return QuadEaseOut(t);
				case Equations.QuadEaseInOut: return QuadEaseInOut(t);
				case Equations.CubicEaseIn: return CubicEaseIn(t);
				case Equations.CubicEaseOut: return CubicEaseOut(t);
				case Equations.QuartEaseIn: return t * t * t * t;
				case Equations.CircEaseIn: return CircEaseIn(t);
				case Equations.CircEaseOut: return CircEaseOut(t);
				default: return t;
			}
		}

		public static double QuadEaseOut(double t)
		{
			return -t * (t - 2);
		}

		public static double QuadEaseInOut(double t)
		{
			// Both halves give 0.5 at t = 0.5 (2·0.25, and −0.5 + 2 − 1), so the curve has no jump
			// where they meet.
			return t < 0.5 ? 2 * t * t : -2 * t * t + 4 * t - 1;
		}

		public static double CubicEaseIn(double t)
		{
			return t * t * t;
		}

		public static double CubicEaseOut(double t)
		{
			// Shifting t down by one mirrors the cubic into an ease-out: t = 0.5 becomes −0.5,
			// giving −0.125 + 1 = 0.875.
			t -= 1;
			return t * t * t + 1;
		}

		// The circle curves stay at their end value past 0..1 rather than giving NaN.
		public static double CircEaseIn(double t)
		{
			return 1 - Math.Sqrt(Math.Max(0, 1 - t * t));
		}

		public static double CircEaseOut(double t)
		{
			t -= 1;
			return Math.Sqrt(Math.Max(0, 1 - t * t));
		}
	}
}
