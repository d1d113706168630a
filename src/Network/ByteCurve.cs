/*
 * Stores byte-valued keys that hold their value until the next key, and reads and writes them in
 * the layout shared with the other curves: one delta byte per key, then one value byte per key.
 * Reduce only flags values that repeat. CurveBase.PruneFlagged then removes those keys before
 * WriteDeltas and Write emit the rest.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Network
{
	// byte values
	public class ByteCurve : CurveBase
	{
		protected class ByteKey : KeyFrame
		{
            public byte Value;
			public ByteKey(int frame, byte value) : base(frame)
			{
				this.Value = value;
			}
		}
		
		public ByteCurve()
		{
			this.Stride = 1;
			this.Keys = new List<KeyFrame>();
		}
		
		public override float MeasureError(int start, int end, int position)
		{
			return 0f;
		}
		
		public override void SampleAt(int start, int end, out int frame, out float value)
		{
			frame = 0;
			value = 0f;
		}
		
		public override void ReadStream(byte[] data, int deltaOffset, int valueOffset, int count, StreamType type)
		{
			int frame = 0;
			for (int k = 0; k < count; k++)
			{
                // Frames accumulate from the delta bytes, so the first delta is the absolute first
                // frame; deltas 3, 2, 4 give frames 3, 5, 9.
                frame += data[deltaOffset + k];
                byte value = data[valueOffset + k];
                ByteCurve.ByteKey item = new ByteCurve.ByteKey(frame, value);
                this.Keys.Add(item);
			}
		}

        /// <summary>
        /// Flags each interior key whose value equals the key before it, and never flags the first
        /// or last key. Values 5,5,5,7,7 flag indices 1 and 2, leaving 5,7,7, which ValueAt
        /// reproduces as steps.
        /// </summary>
        public override void Reduce(float tolerance)
		{
            // flag all frames equal to their predecessor for removal:
            for (int i = 1; i < this.Keys.Count-1; i++)
            {
                if (((ByteKey)this.Keys[i-1]).Value == ((ByteKey)this.Keys[i]).Value)
                {
                    this.Keys[i].Flagged = true;
                }
            }
        }       
		
		/// <summary>
		/// Writes one raw byte per key whatever the type; a non-byte type is only reported through
		/// AppLog.Error. Offset advances by the key count.
		/// </summary>
		public override void Write(ref byte[] buffer, ref int offset, StreamType type)
		{
			if (type != StreamType.ST_BYTE)
			{
                b.AppLog.Error("error: byte signal can only be encoded as byte", null);
			}
			for (int i = 0; i < this.Keys.Count; i++)
			{
                buffer[offset + i] = ((ByteKey)this.Keys[i]).Value;
			}
			offset += this.Keys.Count;
		}
		
		public override void WriteDeltas(ref byte[] buffer, ref int offset)
		{
            buffer[offset] = (byte)Keys[0].Frame;
            for (int i = 1; i < this.Keys.Count; i++)
            {
                int delta = Keys[i].Frame - Keys[i - 1].Frame;
                if (delta > 255)
                {
                    b.AppLog.Error("delta["+i+"] > 255 : "+delta, null);
                }
                buffer[offset + i] = (byte)delta;
            }
			offset += this.Keys.Count;
		}
		
		// add frameinfo:
		public void AddKey(int frame, byte value)
		{
			ByteCurve.ByteKey item = new ByteCurve.ByteKey(frame, value);
			// Keys that arrive in frame order are appended directly. Any other key goes before the
			// first key with a larger frame, so a duplicate frame lands after the existing one.
			if ((this.Keys.Count > 0 && this.Keys[this.Keys.Count - 1].Frame < frame) || this.Keys.Count == 0)
			{
				this.Keys.Add(item);
				return;
			}
			int i;
			for (i = 0; i < this.Keys.Count; i++)
			{
				if (this.Keys[i].Frame > frame)
				{
					break;
				}
			}
			this.Keys.Insert(i, item);
		}
		
		// get value at frame:
		public byte ValueAt(int frame)
		{
			// Step lookup: an exact frame returns its own value, otherwise the value of the key
			// before the first later key. Keys (0,5) and (3,7) give 5 at frame 2. Past the last
			// key the last value holds, and an empty curve gives 0.
			for (int i = 1; i < this.Keys.Count; i++)
			{
				if (this.Keys[i].Frame == frame)
				{
                    return ((ByteKey)this.Keys[i]).Value;
				}
				if (this.Keys[i].Frame > frame)
				{
					return ((ByteKey)this.Keys[i - 1]).Value;
				}
			}
			return this.Keys.Count > 0 ? ((ByteKey)this.Keys[this.Keys.Count - 1]).Value : (byte)0;
		}
	}
}
