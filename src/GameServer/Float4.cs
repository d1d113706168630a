using System;
using ProtoBuf;
using UnityEngine;

namespace GameServer
{
	/// <summary>
	/// A quaternion of the simulation (x = Ox, y = OY, z = Oy, w = OX).
	/// </summary>
	[ProtoContract]
	public struct Float4
	{
		[ProtoMember(1)]
		public float Ox;
		[ProtoMember(2)]
		public float OY;
		[ProtoMember(3)]
		public float Oy;
		[ProtoMember(4)]
		public float OX;

		public Float4(float x, float y, float z, float w)
		{
			Ox = x;
			OY = y;
			Oy = z;
			OX = w;
		}

		public Float4(Quaternion q) : this(q.x, q.y, q.z, q.w)
		{
		}

		public Quaternion ToQuaternion()
		{
			return new Quaternion(Ox, OY, Oy, OX);
		}

		public Quaternion A() { return ToQuaternion(); }

		public static float Dot(Float4 a, Float4 b)
		{
			return a.Ox * b.Ox + a.OY * b.OY + a.Oy * b.Oy + a.OX * b.OX;
		}

		/// <summary>Length.</summary>
		public float B()
		{
			return (float)Math.Sqrt(b());
		}

		/// <summary>Squared length.</summary>
		public float b()
		{
			return Dot(this, this);
		}

		/// <summary>Scales by s.</summary>
		public static Float4 A(Float4 v, float s)
		{
			return new Float4(v.Ox * s, v.OY * s, v.Oy * s, v.OX * s);
		}

		/// <summary>Spherical interpolation from a to b.</summary>
		public static Float4 A(Float4 a, Float4 b, float t)
		{
			float cos = Dot(a, b);
			if (cos < 0f)
			{
				b = A(b, -1f);
				cos = -cos;
			}
			float wa = 1f - t, wb = t;
			if (cos < 0.9995f)
			{
				float angle = (float)Math.Acos(cos);
				float sin = (float)Math.Sin(angle);
				wa = (float)Math.Sin(wa * angle) / sin;
				wb = (float)Math.Sin(wb * angle) / sin;
			}
			return A(a, wa) + A(b, wb);
		}

		/// <summary>Rotation of the matrix.</summary>
		public static Float4 A(Transform3D m)
		{
			float trace = m.M11 + m.M22 + m.M33;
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
			return new Float4(a.Ox + b.Ox, a.OY + b.OY, a.Oy + b.Oy, a.OX + b.OX);
		}

		public static Float4 operator -(Float4 a, Float4 b)
		{
			return new Float4(a.Ox - b.Ox, a.OY - b.OY, a.Oy - b.Oy, a.OX - b.OX);
		}
	}
}
