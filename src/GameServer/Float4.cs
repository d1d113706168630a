/*
 * Quaternion value type that protobuf-net serialises by member number and converts to and from
 * Unity's Quaternion. Its dot, scale, sum and difference feed Slerp, and FromMatrix reads a
 * Transform3D rotation back into a quaternion, the inverse of Transform3D.FromRotation.
 */
using System;
using ProtoBuf;
using UnityEngine;

namespace GameServer
{
	/// <summary>
	/// A quaternion of the simulation.
	/// </summary>
	[ProtoContract]
	public struct Float4
	{
		/// <summary>
		/// Member numbers 1 to 4 are the serialised identity of X, Y, Z and W; renumbering them
		/// makes earlier data load into different fields.
		/// </summary>
		[ProtoMember(1)]
		public float X;
		[ProtoMember(2)]
		public float Y;
		[ProtoMember(3)]
		public float Z;
		[ProtoMember(4)]
		public float W;

		public Float4(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public Float4(Quaternion q) : this(q.x, q.y, q.z, q.w)
		{
		}

		public Quaternion ToQuaternion()
		{
			return new Quaternion(X, Y, Z, W);
		}

		public static float Dot(Float4 a, Float4 b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z + a.W * b.W;
		}

		/// <summary>Length.</summary>
		public float Length()
		{
			return (float)Math.Sqrt(LengthSquared());
		}

		/// <summary>Squared length.</summary>
		public float LengthSquared()
		{
			return Dot(this, this);
		}

		/// <summary>Scales by s.</summary>
		public static Float4 Scale(Float4 v, float s)
		{
			return new Float4(v.X * s, v.Y * s, v.Z * s, v.W * s);
		}

		/// <summary>Spherical interpolation from a to b.</summary>
		public static Float4 Slerp(Float4 a, Float4 b, float t)
		{
			float cos = Dot(a, b);
			// q and -q are the same rotation, so a negative dot negates b to interpolate along the
			// shorter arc.
			if (cos < 0f)
			{
				b = Scale(b, -1f);
				cos = -cos;
			}
			float wa = 1f - t, wb = t;
			// Near-parallel inputs make sin(angle) close to zero, so at or above 0.9995 the linear
			// weights 1-t and t are kept. Example: cos 0 and t 0.5 give angle π/2 and both weights
			// sin(π/4)/1 ≈ 0.7071.
			if (cos < 0.9995f)
			{
				float angle = (float)Math.Acos(cos);
				float sin = (float)Math.Sin(angle);
				wa = (float)Math.Sin(wa * angle) / sin;
				wb = (float)Math.Sin(wb * angle) / sin;
			}
			return Scale(a, wa) + Scale(b, wb);
		}

		/// <summary>Rotation of the matrix.</summary>
		public static Float4 FromMatrix(Transform3D m)
		{
			float trace = m.M11 + m.M22 + m.M33;
			// The branch follows the largest of the trace and the diagonal terms so s stays well
			// away from zero. Example: identity has trace 3, s = 2·sqrt(4) = 4, giving (0, 0, 0,
			// 1).
			if (trace > 0f)
			{
				float s = (float)Math.Sqrt(trace + 1f) * 2f;
				return new Float4((m.M32 - m.M23) / s, (m.M13 - m.M31) / s, (m.M21 - m.M12) / s, 0.25f * s);
			}
			if (m.M11 > m.M22 && m.M11 > m.M33)
			{
				float s = (float)Math.Sqrt(1f + m.M11 - m.M22 - m.M33) * 2f;
				return new Float4(0.25f * s, (m.M12 + m.M21) / s, (m.M13 + m.M31) / s, (m.M32 - m.M23) / s);
			}
			if (m.M22 > m.M33)
			{
				float s = (float)Math.Sqrt(1f + m.M22 - m.M11 - m.M33) * 2f;
				return new Float4((m.M12 + m.M21) / s, 0.25f * s, (m.M23 + m.M32) / s, (m.M13 - m.M31) / s);
			}
			float s3 = (float)Math.Sqrt(1f + m.M33 - m.M11 - m.M22) * 2f;
			return new Float4((m.M13 + m.M31) / s3, (m.M23 + m.M32) / s3, 0.25f * s3, (m.M21 - m.M12) / s3);
		}

		public static Float4 operator +(Float4 a, Float4 b)
		{
			return new Float4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
		}

		public static Float4 operator -(Float4 a, Float4 b)
		{
			return new Float4(a.X - b.X, a.Y - b.Y, a.Z - b.Z, a.W - b.W);
		}
	}
}
