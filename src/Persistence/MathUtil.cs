/*
 * Float and int shortcuts over System.Math: each double result is cast back to float, so callers
 * stay in single precision without casts of their own.
 */
using System;

namespace Persistence
{
	/// <summary>
	/// Float math helpers.
	/// </summary>
	public static class MathUtil
	{
		public static float Abs(float x) { return Math.Abs(x); }
		/// <summary>
		/// Math.Abs throws OverflowException for int.MinValue, whose magnitude no int can hold.
		/// </summary>
		public static int Abs(int x) { return Math.Abs(x); }
		public static float Ceil(float x) { return (float)Math.Ceiling(x); }
		public static int Max(int x, int y) { return Math.Max(x, y); }

		/// <summary>Angle of the vector (x, y).</summary>
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		/// <summary>
		/// Returns NaN outside [-1, 1]; a cosine that rounds to 1.0000001f already gives NaN.
		/// </summary>
		public static float Acos(float x) { return (float)Math.Acos(x); }
		/// <summary>Remainder of x / m.</summary>
		public static float Remainder(float x, float m) { return x % m; }
		public static float Max(float x, float y) { return Math.Max(x, y); }
		public static float Atan(float x) { return (float)Math.Atan(x); }
		/// <summary>True when the signs of x and y differ.</summary>
		public static bool SignsDiffer(float x, float y) { return (x < 0f) != (y < 0f); }
		public static float Min(float x, float y) { return Math.Min(x, y); }
		public static float Cos(float x) { return (float)Math.Cos(x); }
		public static float Pow(float x, float y) { return (float)Math.Pow(x, y); }
		public static float Exp(float x) { return (float)Math.Exp(x); }
		/// <summary>
		/// Math.Sign gives -1, 0 or 1 as an int, widened to float; a NaN input throws
		/// ArithmeticException.
		/// </summary>
		public static float Sign(float x) { return Math.Sign(x); }
		/// <summary>
		/// A negative input gives NaN, not an exception.
		/// </summary>
		public static float Sqrt(float x) { return (float)Math.Sqrt(x); }
		public static float Sin(float x) { return (float)Math.Sin(x); }
		public static float Tan(float x) { return (float)Math.Tan(x); }
	}
}
