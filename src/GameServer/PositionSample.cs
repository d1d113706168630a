using System;
using ProtoBuf;
using UnityEngine;

namespace GameServer
{
	/// <summary>
	/// A 3D vector of the simulation (x = oG, y = og, z = oH).
	/// </summary>
	[ProtoContract]
	public struct PositionSample
	{
		[ProtoMember(1)]
		public float oG;
		[ProtoMember(2)]
		public float og;
		[ProtoMember(3)]
		public float oH;

		public static readonly PositionSample oM = new PositionSample(0f, 0f, 0f);
		public static readonly PositionSample ol = new PositionSample(0f, 1f, 0f);
		public static readonly PositionSample oJ = new PositionSample(1f, 0f, 0f);

		public PositionSample(float x, float y, float z)
		{
			oG = x;
			og = y;
			oH = z;
		}

		public PositionSample(Vector3 v) : this(v.x, v.y, v.z)
		{
		}

		public float X { get { return oG; } }
		public float Z { get { return oH; } }

		/// <summary>Dot product.</summary>
		public static float B(PositionSample a, PositionSample b)
		{
			return a.oG * b.oG + a.og * b.og + a.oH * b.oH;
		}

		/// <summary>Cross product.</summary>
		public static PositionSample c(PositionSample a, PositionSample b)
		{
			return new PositionSample(a.og * b.oH - a.oH * b.og, a.oH * b.oG - a.oG * b.oH, a.oG * b.og - a.og * b.oG);
		}

		/// <summary>Normalises in place.</summary>
		public void c()
		{
			float length = d();
			if (length > 0f)
				this = this * (1f / length);
		}

		public float d()
		{
			return (float)Math.Sqrt(D());
		}

		public float D()
		{
			return B(this, this);
		}

		/// <summary>This vector rotated by angle (radians) about the unit axis.</summary>
		public PositionSample A(PositionSample axis, float angle)
		{
			Transform3D m = Transform3D.A(axis, angle);
			return new PositionSample(B(m.a(0), this), B(m.a(1), this), B(m.a(2), this));
		}

		public Vector3 ToVector3()
		{
			return new Vector3(oG, og, oH);
		}

		public static PositionSample operator +(PositionSample a, PositionSample b)
		{
			return new PositionSample(a.oG + b.oG, a.og + b.og, a.oH + b.oH);
		}

		public static PositionSample operator -(PositionSample a, PositionSample b)
		{
			return new PositionSample(a.oG - b.oG, a.og - b.og, a.oH - b.oH);
		}

		public static PositionSample operator *(PositionSample a, float s)
		{
			return new PositionSample(a.oG * s, a.og * s, a.oH * s);
		}

		public static PositionSample operator *(float s, PositionSample a)
		{
			return a * s;
		}

		public static bool operator ==(PositionSample a, PositionSample b)
		{
			return a.oG == b.oG && a.og == b.og && a.oH == b.oH;
		}

		public static bool operator !=(PositionSample a, PositionSample b)
		{
			return !(a == b);
		}

		public override string ToString()
		{
			return "(" + oG + ", " + og + ", " + oH + ")";
		}
	}
}
