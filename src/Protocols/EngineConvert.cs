using Jitter;
using GameServer;
using UnityEngine;

namespace Protocols
{
	/// <summary>
	/// Converts between the game's vectors and rotations and the physics engine's.
	/// </summary>
	public static class EngineConvert
	{
		public static JVector ToJVector(PositionSample v)
		{
			return new JVector(v.X, v.Y, v.Z);
		}

		public static JVector ToJVector(Vector3 v)
		{
			return new JVector(v.x, v.y, v.z);
		}

		public static PositionSample ToPositionSample(JVector v)
		{
			return new PositionSample(v.X, v.Y, v.Z);
		}

		/// <summary>Rotation matrix of the quaternion.</summary>
		public static JMatrix ToJMatrix(Float4 rotation)
		{
			// Builds a full transform from the quaternion and keeps only its 3x3 rotation part,
			// row by row.
			Transform3D m = Transform3D.FromRotation(rotation);
			return new JMatrix(m.M11, m.M12, m.M13, m.M21, m.M22, m.M23, m.M31, m.M32, m.M33);
		}

		/// <summary>Quaternion of the rotation matrix.</summary>
		public static Float4 ToFloat4(JMatrix m)
		{
			// Only the rotation part is filled; every other Transform3D member keeps its default
			// value.
			return Float4.FromMatrix(new Transform3D { M11 = m.M11, M12 = m.M12, M13 = m.M13, M21 = m.M21, M22 = m.M22, M23 = m.M23, M31 = m.M31, M32 = m.M32, M33 = m.M33 });
		}
	}
}
