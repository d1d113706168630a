/*
 * Tests the curves used to store recorded motion. A curve is simplified within a tolerance,
 * written as a block of frame deltas followed by its values in a chosen stream type, and read
 * back. A CurveGroup simplifies its curves together, so a vector curve and a byte curve keep the
 * same key frames and can share one delta block. Ramp is made of three straight pieces, which is
 * why only a few keys survive.
 */
using System;
using GameServer;
using Network;
using Xunit;

public class CurveTests
{
	const int Frames = 300;

	static float Ramp(int frame)
	{
		// The value rises 0.01 per frame to 1 at frame 100, stays at 1 through frame 199, then
		// falls 0.005 per frame to 0.505 at frame 299.
		return frame < 100 ? frame * 0.01f : frame < 200 ? 1f : 1f - (frame - 200) * 0.005f;
	}

	[Fact]
	public void FloatCurveIsReducedWrittenAndReadBack()
	{
		var curve = new FloatCurve();
		// Keys are added from the last frame backwards, and the checks below still expect frames 0
		// to 299 in order.
		for (int frame = Frames - 1; frame >= 0; frame--)
			curve.AddKey(frame, Ramp(frame));
		new CurveGroup(curve).Simplify(0.001f);
		Assert.InRange(curve.KeyCount(), 3, 10);

		foreach (CurveBase.StreamType type in new[] { CurveBase.StreamType.ST_FLOAT, CurveBase.StreamType.ST_HALF })
		{
			// The size with the true flag covers the deltas as well as the values, matching
			// WriteDeltas followed by Write. The offset must end exactly at the buffer's end.
			var buffer = new byte[curve.GetSize(type, true)];
			int offset = 0;
			curve.WriteDeltas(ref buffer, ref offset);
			curve.Write(ref buffer, ref offset, type);
			Assert.Equal(buffer.Length, offset);

			var read = new FloatCurve();
			read.ReadStream(buffer, 0, curve.KeyCount(), curve.KeyCount(), type);
			Assert.Equal(curve.KeyCount(), read.KeyCount());
			Assert.Equal(Frames - 1, read.LastFrame());
			for (int frame = 0; frame < Frames; frame++)
			{
				// The read curve must match the written one within 0.001. The looser 0.02 against
				// Ramp allows for the keys that simplification dropped.
				Assert.Equal(curve.ValueAt(frame), read.ValueAt(frame), 0.001f);
				Assert.Equal(Ramp(frame), read.ValueAt(frame), 0.02f);
			}
			// Past the last key, the value holds at the last key's value.
			Assert.Equal(read.ValueAt(Frames - 1), read.ValueAt(Frames + 10));
		}

		var single = new FloatCurve();
		single.AddKey(5, 0.5f);
		new CurveGroup(single).Simplify(0.001f);
		// A curve with one key keeps it through simplification.
		Assert.Equal(1, single.KeyCount());
	}

	[Fact]
	public void FloatCurveTurnsIntoTheStepsFromKeyToKey()
	{
		var curve = new FloatCurve();
		foreach (float value in new[] { 1f, 3f, 6f, 10f })
			curve.AddKey(curve.KeyCount(), value);
		// Each value becomes its difference from the one before, and the first becomes 0. So 1, 3,
		// 6, 10 turns into 0, 2, 3, 4.
		curve.ToDeltas();
		Assert.Equal(new[] { 0f, 2f, 3f, 4f }, new[] { curve.Get(0), curve.Get(1), curve.Get(2), curve.Get(3) });
	}

	[Fact]
	public void VectorAndByteCurvesKeepTheirFramesAligned()
	{
		var rotation = new VectorCurve();
		var state = new ByteCurve();
		for (int frame = 0; frame < Frames; frame++)
		{
			float angle = Ramp(frame);
			// A turn by angle about the Y axis as a quaternion: Y is sin(angle / 2) and W is
			// cos(angle / 2).
			rotation.AddKey(frame, new Float4(0f, (float)Math.Sin(angle / 2), 0f, (float)Math.Cos(angle / 2)));
			state.AddKey(frame, (byte)(frame < 150 ? 1 : 2));
		}
		new CurveGroup(new CurveBase[] { rotation, state }).Simplify(0.001f);
		Assert.Equal(rotation.KeyCount(), state.KeyCount());
		// With 300 frames, fewer than 30 keys may remain.
		Assert.True(rotation.KeyCount() < Frames / 10);

		// Only the rotation writes the frame deltas. The byte curve uses the same frames, so its
		// size is taken without them.
		var buffer = new byte[rotation.GetSize(CurveBase.StreamType.ST_HALF, true) + state.GetSize(CurveBase.StreamType.ST_BYTE, false)];
		int offset = 0;
		rotation.WriteDeltas(ref buffer, ref offset);
		rotation.Write(ref buffer, ref offset, CurveBase.StreamType.ST_HALF);
		state.Write(ref buffer, ref offset, CurveBase.StreamType.ST_BYTE);
		Assert.Equal(buffer.Length, offset);

		int count = rotation.KeyCount();
		var readRotation = new VectorCurve();
		var readState = new ByteCurve();
		readRotation.ReadStream(buffer, 0, count, count, CurveBase.StreamType.ST_HALF);
		// The state values come after the rotation's deltas and values, so they are read from
		// offset count * 9. The same key count is passed to both reads because the group kept
		// their frames aligned.
		readState.ReadStream(buffer, 0, count * 9, count, CurveBase.StreamType.ST_BYTE);
		for (int frame = 1; frame < Frames; frame++)
		{
			float angle = Ramp(frame);
			Assert.Equal(rotation.ValueAt(frame).Y, readRotation.ValueAt(frame).Y, 0.001f);
			Assert.Equal((float)Math.Sin(angle / 2), readRotation.ValueAt(frame).Y, 0.02f);
			Assert.Equal(frame < 150 ? 1 : 2, readState.ValueAt(frame));
		}
		Assert.Equal(readRotation.ValueAt(Frames - 1).Y, readRotation.ValueAt(Frames + 10).Y);

		var singleRotation = new VectorCurve();
		var singleState = new ByteCurve();
		singleRotation.AddKey(5, new Float4(0f, 0f, 0f, 1f));
		singleState.AddKey(5, 1);
		new CurveGroup(new CurveBase[] { singleRotation, singleState }).Simplify(0.001f);
		Assert.Equal(1, singleRotation.KeyCount());
	}
}
