/*
 * Holds a half-precision float as its raw 16 bits, rounding from float when built and widening
 * back on the cast; bytes use BitConverter's byte order.
 */
using System;

namespace Network
{
	/// <summary>
	/// 16 bit float, stored as two bytes little-endian.
	/// </summary>
	public struct HalfFloat
	{
		ushort bits;

		public HalfFloat(float value)
		{
			// Floats past about ±65504 round to infinity.
			bits = BitConverter.HalfToUInt16Bits((Half)value);
		}

		public static HalfFloat FromBytes(byte[] data, int offset)
		{
			return new HalfFloat { bits = BitConverter.ToUInt16(data, offset) };
		}

		public static byte[] ToBytes(HalfFloat half)
		{
			return BitConverter.GetBytes(half.bits);
		}

		public static explicit operator float(HalfFloat half)
		{
			return (float)BitConverter.UInt16BitsToHalf(half.bits);
		}
	}
}
