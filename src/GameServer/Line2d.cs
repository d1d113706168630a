namespace GameServer
{
	/// <summary>
	/// A 2D vector on the ground plane.
	/// </summary>
	public struct Line2d
	{
		public float X, Y;

		public Line2d(float x, float y)
		{
			X = x;
			Y = y;
		}

		/// <summary>Dot product.</summary>
		public static float Dot(Line2d a, Line2d b)
		{
			// Positive when the two vectors point less than 90 degrees apart.
			return a.X * b.X + a.Y * b.Y;
		}
	}
}
