using System;

namespace Persistence
{
	/// <summary>
	/// Float math helpers.
	/// </summary>
	public static class MathUtil
	{
		public static float Abs(float x) { return Math.Abs(x); }
		public static int Abs(int x) { return Math.Abs(x); }
		public static float Ceil(float x) { return (float)Math.Ceiling(x); }
		public static int Max(int x, int y) { return Math.Max(x, y); }

		/// <summary>Absolute value.</summary>
		public static float A(float x) { return Math.Abs(x); }
		public static float d(float x) { return Math.Abs(x); }
		/// <summary>Angle of the vector (x, y).</summary>
		public static float A(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float a(float x) { return (float)Math.Acos(x); }
		/// <summary>Remainder of x / m.</summary>
		public static float a(float x, float m) { return x % m; }
		public static float b(float x, float y) { return Math.Max(x, y); }
		public static float b(float x) { return (float)Math.Atan(x); }
		/// <summary>True when the signs of x and y differ.</summary>
		public static bool B(float x, float y) { return (x < 0f) != (y < 0f); }
		public static float C(float x, float y) { return Math.Min(x, y); }
		public static float c(float x) { return (float)Math.Cos(x); }
		public static float c(float x, float y) { return (float)Math.Pow(x, y); }
		public static float D(float x) { return (float)Math.Exp(x); }
		public static float e(float x) { return Math.Sign(x); }
		public static float f(float x) { return (float)Math.Sqrt(x); }
		public static float F(float x) { return (float)Math.Sin(x); }
		public static float G(float x) { return (float)Math.Tan(x); }
	}
}
