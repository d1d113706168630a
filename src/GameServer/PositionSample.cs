/*
 * Three-float vector value type serialised by protobuf-net and convertible to Unity's Vector3,
 * with the usual arithmetic. Rotated turns it about an axis by building a Transform3D through
 * FromAxisAngle and dotting each of its rows with the vector.
 */
using System;
using ProtoBuf;
using UnityEngine;

namespace GameServer
{
	/// <summary>
	/// A 3D vector of the simulation.
	/// </summary>
	[ProtoContract]
	public struct PositionSample
	{
		[ProtoMember(1)]
		public float X;
		[ProtoMember(2)]
		public float Y;
		[ProtoMember(3)]
		public float Z;

		public static readonly PositionSample Zero = new PositionSample(0f, 0f, 0f);
		public static readonly PositionSample Up = new PositionSample(0f, 1f, 0f);
		public static readonly PositionSample Right = new PositionSample(1f, 0f, 0f);

		public PositionSample(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public PositionSample(Vector3 v) : this(v.x, v.y, v.z)
		{
		}

		/// <summary>Dot product.</summary>
		public static float Dot(PositionSample a, PositionSample b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		/// <summary>Cross product.</summary>
		public static PositionSample Cross(PositionSample a, PositionSample b)
		{
			return new PositionSample(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		/// <summary>Normalises in place.</summary>
		public void Normalize()
		{
			// A zero vector is left as is. As a struct method it changes only the variable it runs
			// on; called on a readonly field such as Zero, it works on a copy and the change is
			// lost.
			float length = Length();
			if (length > 0f)
				this = this * (1f / length);
		}

		public float Length()
		{
			return (float)Math.Sqrt(LengthSquared());
		}

		public float LengthSquared()
		{
			return Dot(this, this);
		}

		/// <summary>This vector rotated by angle (radians) about the unit axis.</summary>
		public PositionSample Rotated(PositionSample axis, float angle)
		{
			// The result is m times this vector as a column; the axis must be unit length or the
			// result is also scaled. Example: Right about Up by π/2 gives (0, 0, -1).
			Transform3D m = Transform3D.FromAxisAngle(axis, angle);
			return new PositionSample(Dot(m.GetRow(0), this), Dot(m.GetRow(1), this), Dot(m.GetRow(2), this));
		}

		public Vector3 ToVector3()
		{
			return new Vector3(X, Y, Z);
		}

		public static PositionSample operator +(PositionSample a, PositionSample b)
		{
			return new PositionSample(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static PositionSample operator -(PositionSample a, PositionSample b)
		{
			return new PositionSample(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static PositionSample operator *(PositionSample a, float s)
		{
			return new PositionSample(a.X * s, a.Y * s, a.Z * s);
		}

		public static PositionSample operator *(float s, PositionSample a)
		{
			return a * s;
		}

		public static bool operator ==(PositionSample a, PositionSample b)
		{
			// Exact float comparison: tiny rounding differences make vectors unequal, and a NaN
			// component never compares equal.
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		}

		public static bool operator !=(PositionSample a, PositionSample b)
		{
			return !(a == b);
		}

		public override string ToString()
		{
			// Number formatting follows the current culture.
			return "(" + X + ", " + Y + ", " + Z + ")";
		}
	}
}
