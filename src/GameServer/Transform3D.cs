/*
 * 3×3 float rotation matrix whose fields are named by row, then column. It is built from axes as
 * columns, from a quaternion, or from an axis and angle; Float4.FromMatrix reads it back into a
 * quaternion and PositionSample.Rotated applies it by dotting each row with a vector.
 */
using System;

namespace GameServer
{
	/// <summary>
	/// A rotation matrix of the simulation; its columns are the side, up and forward axes.
	/// </summary>
	public struct Transform3D
	{
		public float M11, M12, M13;
		public float M21, M22, M23;
		public float M31, M32, M33;

		/// <summary>Matrix whose columns are the given axes.</summary>
		public Transform3D(ref PositionSample right, ref PositionSample up, ref PositionSample forward, bool unused)
		{
			M11 = right.X; M12 = up.X; M13 = forward.X;
			M21 = right.Y; M22 = up.Y; M23 = forward.Y;
			M31 = right.Z; M32 = up.Z; M33 = forward.Z;
		}

		/// <summary>Axis i (column): 0 side, 1 up, 2 forward.</summary>
		public PositionSample GetColumn(int i)
		{
			// Any index other than 0 or 1 returns column 2; GetRow does the same with rows.
			return i == 0 ? new PositionSample(M11, M21, M31) : i == 1 ? new PositionSample(M12, M22, M32) : new PositionSample(M13, M23, M33);
		}

		/// <summary>Row i.</summary>
		public PositionSample GetRow(int i)
		{
			return i == 0 ? new PositionSample(M11, M12, M13) : i == 1 ? new PositionSample(M21, M22, M23) : new PositionSample(M31, M32, M33);
		}

		/// <summary>Matrix of the rotation q.</summary>
		public static Transform3D FromRotation(Float4 q)
		{
			// Unit-quaternion formula; a non-unit q gives a matrix that is not a pure rotation.
			float x = q.X, y = q.Y, z = q.Z, w = q.W;
			return new Transform3D
			{
				M11 = 1f - 2f * (y * y + z * z), M12 = 2f * (x * y - z * w), M13 = 2f * (x * z + y * w),
				M21 = 2f * (x * y + z * w), M22 = 1f - 2f * (x * x + z * z), M23 = 2f * (y * z - x * w),
				M31 = 2f * (x * z - y * w), M32 = 2f * (y * z + x * w), M33 = 1f - 2f * (x * x + y * y)
			};
		}

		/// <summary>Rotation by angle (radians) about axis.</summary>
		public static Transform3D FromAxisAngle(PositionSample axis, float angle)
		{
			float s = (float)Math.Sin(angle / 2f);
			// Builds the quaternion (axis·sin(θ/2), cos(θ/2)), unit only when axis is. Example: Up
			// and π/2 give (0, 0.7071, 0, 0.7071).
			return FromRotation(new Float4(axis.X * s, axis.Y * s, axis.Z * s, (float)Math.Cos(angle / 2f)));
		}

		/// <summary>
		/// Row-by-column product l·r; applied to a column vector it applies r first, then l.
		/// </summary>
		public static Transform3D operator *(Transform3D l, Transform3D r)
		{
			return new Transform3D
			{
				M11 = l.M11 * r.M11 + l.M12 * r.M21 + l.M13 * r.M31,
				M12 = l.M11 * r.M12 + l.M12 * r.M22 + l.M13 * r.M32,
				M13 = l.M11 * r.M13 + l.M12 * r.M23 + l.M13 * r.M33,
				M21 = l.M21 * r.M11 + l.M22 * r.M21 + l.M23 * r.M31,
				M22 = l.M21 * r.M12 + l.M22 * r.M22 + l.M23 * r.M32,
				M23 = l.M21 * r.M13 + l.M22 * r.M23 + l.M23 * r.M33,
				M31 = l.M31 * r.M11 + l.M32 * r.M21 + l.M33 * r.M31,
				M32 = l.M31 * r.M12 + l.M32 * r.M22 + l.M33 * r.M32,
				M33 = l.M31 * r.M13 + l.M32 * r.M23 + l.M33 * r.M33
			};
		}
	}
}
