// Stands in for the outside physics library: its vector and matrix, handed to Jitter2 as JVector, JMatrix and JQuaternion.
using Jitter2.LinearMath;

namespace Jitter
{
	/// <summary>
	/// A vector (x, y, z).
	/// </summary>
	public struct JVector
	{
		public float X, Y, Z;

		public JVector(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public static JVector operator +(JVector a, JVector b) { return new JVector(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
		public static JVector operator *(JVector a, float s) { return new JVector(a.X * s, a.Y * s, a.Z * s); }

		internal Jitter2.LinearMath.JVector J { get { return new Jitter2.LinearMath.JVector(X, Y, Z); } }
		internal static JVector From(Jitter2.LinearMath.JVector v) { return new JVector(v.X, v.Y, v.Z); }
	}

	/// <summary>
	/// A 3x3 matrix (a rotation or an inertia tensor); M12 is row 1, column 2.
	/// </summary>
	public struct JMatrix
	{
		public float M11, M12, M13, M21, M22, M23, M31, M32, M33;

		public static readonly JMatrix Identity = new JMatrix(1f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 1f);

		public JMatrix(float m11, float m12, float m13, float m21, float m22, float m23, float m31, float m32, float m33)
		{
			M11 = m11; M12 = m12; M13 = m13;
			M21 = m21; M22 = m22; M23 = m23;
			M31 = m31; M32 = m32; M33 = m33;
		}

		internal Jitter2.LinearMath.JMatrix M { get { return new Jitter2.LinearMath.JMatrix(M11, M12, M13, M21, M22, M23, M31, M32, M33); } }
		internal JQuaternion Q { get { return JQuaternion.CreateFromMatrix(M); } }

		internal static JMatrix From(JQuaternion q)
		{
			Jitter2.LinearMath.JMatrix m = Jitter2.LinearMath.JMatrix.CreateFromQuaternion(q);
			return new JMatrix(m.M11, m.M12, m.M13, m.M21, m.M22, m.M23, m.M31, m.M32, m.M33);
		}
	}
}
