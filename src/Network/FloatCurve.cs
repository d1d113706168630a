/*
 * Holds scalar float keys with linear interpolation between them. Each value is encoded as one
 * byte, a half or a full float, and the keys are reduced by growing straight-line runs. Keys come
 * in frame order through AddKey or are decoded by ReadStream. Reduce or CurveBase.SimplifyRange
 * then flags removable keys and PruneFlagged removes them. WriteDeltas and Write produce the bytes
 * that ReadStream reads back, and ValueAt interpolates between the keys that survive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Network
{
	// single float values
	public class FloatCurve : CurveBase
	{
		protected class FloatKey : KeyFrame
		{
			public float Value;
			public FloatKey(int frame, float value) : base(frame)
			{
				this.Value = value;
			}
		}
		
		public FloatCurve()
		{
			this.Stride = 1;
			this.Keys = new List<KeyFrame>();
		}
		/// <summary>
		/// Returns the absolute distance between the key at position and the straight line from
		/// start to end. With 1 at start 0 and 5 at end 4 the line gives 2 at position 1, so a
		/// value of 3 there has error 1. Out-of-range arguments are reported and give 0.
		/// </summary>
		public override float MeasureError(int start, int end, int position)
		{
			if (position < start || position > end)
			{
                b.AppLog.Error("position out of range");
				return 0f;
			}
			if (end >= Keys.Count)
			{
                b.AppLog.Error("end " + end + "> framecount " + Keys.Count);
				return 0f;
			}
			float interpolated = ((FloatKey)Keys[start]).Value + (((FloatKey)Keys[end]).Value - ((FloatKey)Keys[start]).Value) * ((float)(position - start) / (float)(end - start));
			return Math.Abs(((FloatKey)Keys[position]).Value - interpolated);
		}
		
		public override void SampleAt(int start, int end, out int frame, out float value)
		{
			frame = 0;
			value = 0f;
		}
		
		public override void ReadStream(byte[] data, int deltaOffset, int valueOffset, int count, StreamType type)
		{
			// asize is the byte width of one value, used to step through the value block.
			int asize = ComponentCounts[(int)type];
			int frame = 0;
			float value = 0f;
			for (int k = 0; k < count; k++)
			{
				// The first delta byte is the absolute first frame, matching WriteDeltas.
				frame += data[deltaOffset + k];
				switch(type)
				{
                    case StreamType.ST_BYTE:
                        // Bytes 0..255 map onto 0..1, the inverse of Write's scaling.
                        value = data[valueOffset + k] / 255f;
                        break;
                    case StreamType.ST_HALF:
                        value = ReadHalf(data, valueOffset + k*asize);
                        break;
                    case StreamType.ST_FLOAT:
                        value = BitConverter.ToSingle(data, valueOffset + k * asize);	
                        break;
				}
				FloatKey item = new FloatKey(frame, value);
	
				// Decoded keys are appended to any existing ones rather than replacing them.
				Keys.Add(item); 
			}
		}

		/// <summary>
		/// Greedy run building: low anchors a run and delta is its slope per key. High advances
		/// while each key stays within tolerance of the extrapolated line. At the first key that
		/// does not fit, the slope from low to that key is tried, and if every key inside still
		/// fits it becomes the run's slope and the run continues. Otherwise the keys strictly
		/// between low and high are flagged and high becomes the new anchor. Values 0,1,2,3,4 at
		/// tolerance 0.1 form one run, keeping only the first and last key.
		/// </summary>
		public override void Reduce(float tolerance)
		{
			float delta = 0f;
			int low = 0;
			int high = 1;
			float prediction = 0;
			if (Keys.Count < 2)
			{
				return;
			}
			
			// delta between high and low:
			delta = (((FloatKey)Keys[high]).Value - ((FloatKey)Keys[low]).Value) / (float)(high-low);
			
			while (high < Keys.Count)
			{
                high++;
				prediction = ((FloatKey)Keys[low]).Value + delta * (high-low);
				// The comparison is strict, so a deviation exactly equal to tolerance ends the
				// run.
				while (high < this.Keys.Count && Mathf.Abs(((FloatKey)Keys[high]).Value - prediction) < tolerance)
				{
					high++;
					prediction += delta;
				}
				if (high >= this.Keys.Count)
				{
					break;	// end oops
				}
				float newdelta = (((FloatKey)Keys[high]).Value - ((FloatKey)Keys[low]).Value) / (float)(high-low);
				
				bool allpredictionsclose = true;
				
				for (int i=low+1; i<high; i++)
				{
					float newPrediction = ((FloatKey)Keys[low]).Value + newdelta * (i-low);
					if (Mathf.Abs(((FloatKey)Keys[i]).Value - newPrediction) >= tolerance)
					{
						allpredictionsclose = false;
					}
				}
				if (allpredictionsclose)
				{
					delta = newdelta;
				}
				else
				{
                    for (int i = low + 1; i < high; i++)
                    {
                        Keys[i].Flagged = true;
                    }

					low = high;
					high++;
					if (high >= this.Keys.Count)
					{
						break;
					}
					delta = (((FloatKey)Keys[high]).Value - ((FloatKey)Keys[low]).Value) / (float)(high-low);	
				}
			}
			
			// flag everything after low:
            for (int i = low + 1; i < this.Keys.Count-1; i++)
            {
                Keys[i].Flagged = true;
            }
		}
		
		
		// output:
		
		public override string ToString()
		{
			string text = string.Empty;
			for (int i = 0; i < this.Keys.Count; i++)
			{
				text += this.FormatKey(i) + "\n";
			}
			return text;
		}
		
		public override void Write(ref byte[] buffer, ref int offset, StreamType type)
		{
			int asize = ComponentCounts[(int)type];
			byte[] smallbytes = new byte[asize];	// array of bytesize entries
			
			for (int i = 0; i < Keys.Count; i++)
			{
				switch (type)
				{
                    case StreamType.ST_BYTE:
                        // Scales 0..1 to 0..255 and clamps; the cast truncates, so 0.5 becomes
                        // 127.
                        smallbytes[0] = (byte)Mathf.Clamp(((FloatKey)Keys[i]).Value*255f, 0, 255);
                        break;
                    case StreamType.ST_HALF:
                        smallbytes = this.WriteHalf(((FloatKey)Keys[i]).Value);	// to half
                        break;
                    case StreamType.ST_FLOAT:
                        smallbytes = BitConverter.GetBytes(((FloatKey)Keys[i]).Value);
                        break;
				}
				for (int j = 0; j < asize; j++)
				{
					buffer[offset + i * asize + j] = smallbytes[j];
				}
					
			}
			offset += this.Keys.Count * asize;   // increase by: amount of keys by type bytes
		}
		
		public override void WriteDeltas(ref byte[] buffer, ref int offset)
		{
			// The first byte is the first key's absolute frame, so at least one key is required;
			// the rest are frame gaps. Frames 3, 5, 9 give 3, 2, 4. A gap above 255 is reported,
			// and the cast keeps only its low 8 bits.
			buffer[offset + 0] = (byte)Keys[0].Frame;
            for (int i = 1; i < this.Keys.Count; i++)
            {
                int delta = Keys[i].Frame - Keys[i - 1].Frame;
                if (delta > 255)
                {
                    b.AppLog.Error("delta["+i+"] > 255 : "+delta, null);
                }
                buffer[offset + i] = (byte)delta;
            }
			offset += this.Keys.Count;	// still only one byte per time
		}
		
		// add frameinfo:
		public void AddKey(int frame, float value)
		{
			FloatKey item = new FloatKey(frame, value);
			// Same ordering rule as the other curves: append in frame order, else insert before
			// the first larger frame.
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

		public void ToDeltas()
		{
			// Runs backwards so each subtraction still sees the unmodified previous value; 1, 3, 6
			// become 0, 2, 3.
			for (int i = this.Keys.Count - 1; i > 0; i--)
			{
				((FloatKey)Keys[i]).Value -= ((FloatKey)Keys[i - 1]).Value;
			}
			((FloatKey)Keys[0]).Value = 0f;
		}

        public float Get(int index)
        {
            return ((FloatKey)Keys[index]).Value;
        }

		// get value at frame:
		public float ValueAt(int frame)
		{
			// Scans for an exact frame, the last earlier key (before) and the first later key
			// (after). A frame before every key leaves both at 0, and one after every key leaves
			// both at the last index, so the edge check returns the nearest end value.
			int before = 0;
			int after = this.Keys.Count - 1;
			int exact = -1;
			int i;
			for (i = 0; i < this.Keys.Count; i++)
			{
				if (this.Keys[i].Frame == frame)
				{
					exact = i;
					break;
				}
				else if (this.Keys[i].Frame < frame)
				{
					before = i;
					continue;
				}
				else
				{			
					after = i;
					break;
				}
			}
	
			if (exact > -1)
			{
				return ((FloatKey)Keys[exact]).Value;
			}
			
			// edge cases:
			if (before == after)
			{
				return ((FloatKey)Keys[before]).Value;
			}
			
			// Interpolates by frame distance, not index: keys (10, 2) and (20, 4) give 3 at frame
			// 15.
			return ((FloatKey)Keys[before]).Value + (((FloatKey)Keys[after]).Value - ((FloatKey)Keys[before]).Value) * ((frame-Keys[before].Frame) /(float)(Keys[after].Frame-Keys[before].Frame));
		}

        public void InvertValues()
        {
            foreach(FloatKey fr in Keys)
            {
                // Magnitudes below 0.1 become 0.1 before the reciprocal, so results stay within
                // ±100; 0.05 gives 100 and 2 gives 5.
                if (Mathf.Abs(fr.Value) < 0.1f)
                {
                    fr.Value = 0.1f;                    
                }
                fr.Value = 10f / fr.Value;
            }
        }

		public string FormatKey(int index)
		{
			string result = Keys[index].Frame + " " + ((FloatKey)Keys[index]).Value.ToString("F5");
			// Decimal points become commas, so frame 12 with value 0.5 formats as "12 0,50000".
			result = result.Replace('.', ',');
			return result;
		}
	}
}
