/*
 * Base for keyed curves: it holds the frame-numbered keys with their removal flags, does the size
 * arithmetic of the byte layout and runs the flag-and-prune machinery. Subclasses supply error
 * measurement, decoding, reduction and encoding. A typical pass flags keys through Reduce or
 * SimplifyRange and removes them with PruneFlagged. It then sizes a buffer with GetSize and fills
 * it through WriteDeltas and Write, each advancing the same offset. Frames travel as one-byte
 * gaps, and the pruning limit is arranged around that.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Network
{
	// Basic stream with functionality:
	// - has a list of frames, that have a removal flag
	// - can remove/not remove frames based on that flag
	// - has a function to return the error between two positions
	// - has a function to write it's data to a byte buffer.
	public abstract class CurveBase
	{
		// calculate defect between two positions:
		public abstract float MeasureError(int start, int end, int position);
		
		// return float value at position:
		public abstract void SampleAt(int start, int end, out int frame, out float value);
		/// <summary>
		/// Incremented once per MeasureError call made by SimplifyRange and never reset here.
		/// </summary>
		public int Evaluations = 0; 

		/// <summary>
		/// StreamType's numeric values are used as indices into this array, so the two must stay in
		/// the same order.
		/// </summary>
		public static readonly int[] ComponentCounts = new int[]{4, 2, 1};   // bytes per type, to be used with indexer: CurveBase.ComponentCounts[(int)StreamType.ST_FLOAT]

		public enum StreamType{
                ST_FLOAT=0,
                ST_HALF=1,
                ST_BYTE=2
		}
		
		protected int Stride = 4;	// amount of components per key, vector = 4, single value = 1
		protected List<KeyFrame> Keys;
		
		protected class KeyFrame
		{
			public bool Flagged;
			public int Frame;
			public KeyFrame(int frame)
			{
				Frame = frame;
				Flagged = false;
			}
		}

		/// <summary>
		/// Tests only the midpoint of the range: it returns the midpoint when its error exceeds
		/// tolerance, else -1. A range too narrow to have a distinct midpoint, such as start 4 and
		/// end 5, also gives -1.
		/// </summary>
		protected int FindSplit(int first, int last, int start, int end, float tolerance)
		{
			int middle = (start + end)/2;
            if (middle == start || middle == end)
            {
                return -1;
            }
            float error = this.MeasureError(start, end, middle);
			if (error > tolerance)
			{
				return middle;
			}
			return -1;
		}

		public void PruneFlagged()
		{
			// Removes flagged keys in place, but after 254 removals in a row it keeps the next key
			// even if flagged and restarts the count. With keys one frame apart at frames 0..300
			// and 1..299 flagged, frames 0, 255 and 300 survive, so no gap exceeds 255, the
			// largest one-byte delta.
			int index = 0;
			int removed = 0;
			while (index < this.KeyCount())
			{
				if (removed < 254)
				{
					if (this.IsFlagged(index))
					{
						this.RemoveKeyAt(index);
						removed++;
					}
					else
					{
						index++;
						removed = 0;
					}
				}
				else
				{
					index++;
					removed = 0;
				}
			}
		}

		public void ClearKeys()
		{
			this.Keys.Clear();
		}

		public int GetSize(StreamType type, bool withDeltas)
		{
			// Value bytes are components per key times bytes per component times keys, plus one
			// delta byte per key when requested. A four-component half curve with 10 keys needs
			// 4*2*10 = 80 bytes, or 90 with deltas.
			int size = this.Stride * ComponentCounts[(int)type] * this.Keys.Count;
			if (withDeltas)
			{
				size += this.Keys.Count;
			}
			return size;
		}

		public int GetStride(int count, StreamType type)
		{
			// The same product for an arbitrary key count: the byte length of that many keys'
			// values.
			return this.Stride * ComponentCounts[(int)type] * count;
		}


		public int FirstFrame()
		{
			// -1 marks an empty curve here and in LastFrame.
			if (this.Keys.Count == 0)
			{
				return -1;
			}
			return this.Keys[0].Frame;
		}

		public int KeyCount()
		{
			return this.Keys.Count;
		}

		public int LastFrame()
		{
			if (this.Keys.Count == 0)
			{
				return -1;
			}
			return this.Keys[this.Keys.Count - 1].Frame;
		}

		protected float ReadHalf(byte[] data, int offset)
		{
			HalfFloat half = HalfFloat.FromBytes(data, offset);
			return (float)half;
		}
		

		protected byte[] WriteHalf(float value)
		{
			HalfFloat half = new HalfFloat(value);
			return HalfFloat.ToBytes(half);
		}

		// returns whether the key is flagged for removal:
		public bool IsFlagged(int index)
		{
            return this.Keys[index].Flagged;
		}

		public abstract void ReadStream(byte[] data, int deltaOffset, int valueOffset, int count, StreamType type);
		
		// to be called when ready:
		public abstract void Reduce(float tolerance);
		
		public abstract void Write(ref byte[] buffer, ref int offset, StreamType type);
		
		public abstract void WriteDeltas(ref byte[] buffer, ref int offset);
				
		public void SetTolerance(float tolerance)
		{
		}
		
		// set a range with a maximum amount, this is recursive:
		public void SimplifyRange(int start, int end, float tolerance)
		{
            // Bad bounds are reported through AppLog.Error and nothing is flagged.
            if (start < 0)
            {
                b.AppLog.Error("start < 0");
                return;
            }
            if (end > this.KeyCount())
            {
                b.AppLog.Error("end > maximum framecount");
                return;
            }
            // Ranges of fewer than 10 keys are collapsed without measuring: every key from start+1
            // up to end-2 is flagged.
            if (end - start < 10)
            {
                for (int i = start + 1; i < end - 1; i++)
                {
                    this.SetFlagged(i, true);
                }
                return;
            }
            bool withinTolerance = true;
            int split = 0;
            float maxError = 0f;
            // Measures each interior key against the start-to-end interpolation and keeps the
            // worst one above tolerance as the split.
            for (int i = start + 1; i < end - 1; i++)
            {
                Evaluations++;
                float error = this.MeasureError(start, end, i);
                if (error > tolerance)
                {
                    withinTolerance = false;
                    if (error > maxError)
                    {
                        maxError = error;
                        split = i;
                    }
                }
            }
            if (withinTolerance)
            {
                for (int i = start + 1; i < end - 1; i++)
                {
                    this.SetFlagged(i, true);
                }
            }
            else
            {
                // The two halves share split as an endpoint, and it falls outside both calls'
                // flagging ranges, so it stays unflagged by them.
                this.SimplifyRange(start, split, tolerance);
                this.SimplifyRange(split, end, tolerance);
            }
		}

		public void RemoveKeyAt(int index)
		{
			this.Keys.RemoveAt(index);
		}
		
		public void SetFlagged(int index, bool flagged)
		{
            this.Keys[index].Flagged = flagged;
		}
	}
}
