/*
 * Holds four-component GameServer.Float4 keys and interpolates between them with Slerp. Each key
 * is read and written as four consecutive halves or floats. Reduce mirrors FloatCurve's run
 * building applied to whole vectors. MeasureError and ValueAt both use Slerp, so the error seen by
 * CurveBase.SimplifyRange and CurveGroup is measured against the same curve that ValueAt
 * reproduces. Frames use the one-byte gap layout of the other curves, and Stride makes GetSize
 * count four components per key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Network
{

	// Vector4 data, i.e. rotation and translation
	public class VectorCurve : CurveBase
	{
		// quaternion
		protected class Vector4Key : CurveBase.KeyFrame
		{
            public GameServer.Float4 Value;
			
			public Vector4Key(int frame, GameServer.Float4 value) : base(frame)
			{
                Value = value;
			}
		}
		
		public VectorCurve()
		{
			// A stride of 4 makes GetSize and GetStride count four components per key.
			Stride = 4;
			Keys = new List<KeyFrame>();
		}
		
		
		public override float MeasureError(int start, int end, int position)
		{
			// Blends the start and end keys by how far position lies between them and returns the
			// length of the difference from the actual key; position 2 between start 0 and end 4
			// blends at 0.5.
			GameServer.Float4 interpolated = GameServer.Float4.Slerp(((Vector4Key)Keys[start]).Value, ((Vector4Key)Keys[end]).Value, (float)(position-start) / (float)(end-start));
			
			return ((((Vector4Key)Keys[position]).Value - interpolated)).Length();
		}
		

		public override void SampleAt(int start, int end, out int frame, out float value)
		{
			frame = 0;
			value = 0f;
		}
		
		// convert from bytes according to type:
		public override void ReadStream(byte[] data, int deltaOffset, int valueOffset, int count, StreamType type)
		{
            // Each key takes asize*4 bytes in X, Y, Z, W order. For halves key k starts at
            // valueOffset + 8k with components 2 bytes apart; for floats it starts at 16k with
            // components 4 bytes apart.
            int asize = ComponentCounts[(int)type];
			int frame = 0;
            GameServer.Float4 quat = new GameServer.Float4(0,0,0,0);
			for (int k = 0; k < count; k++)
			{
				// Frames accumulate from the delta bytes, as in the other curves.
				frame += data[deltaOffset+k];
                switch (type)
                {
                    case StreamType.ST_HALF:
                        quat.X = ReadHalf(data, valueOffset + k * asize * 4 + 0);
                        quat.Y = ReadHalf(data, valueOffset + k * asize * 4 + 2);
                        quat.Z = ReadHalf(data, valueOffset + k * asize * 4 + 4);
                        quat.W = ReadHalf(data, valueOffset + k * asize * 4 + 6);
                        break;
                        
                    case StreamType.ST_FLOAT:
                        quat.X = BitConverter.ToSingle(data, valueOffset + k * asize * 4 + 0);
                        quat.Y = BitConverter.ToSingle(data, valueOffset + k * asize * 4 + 4);
                        quat.Z = BitConverter.ToSingle(data, valueOffset + k * asize * 4 + 8);			
                        quat.W = BitConverter.ToSingle(data, valueOffset + k * asize * 4 + 12);
                        break;
                }
                
				Vector4Key item = new Vector4Key(frame, quat);
				Keys.Add(item); 
			}
		}

		/// <summary>
		/// Same run building as FloatCurve.Reduce, but predictions extrapolate every component
		/// linearly. Closeness compares the squared deviation length against tolerance squared,
		/// avoiding square roots, so tolerance 0.1 accepts a squared deviation below 0.01.
		/// </summary>
		public override void Reduce(float tolerance)
		{	
			// try to make as many identical frames between high/low as possible:
			GameServer.Float4 delta;
			int low = 0;
			int high = 1;
			GameServer.Float4 prediction;
			float maxerror = tolerance*tolerance;
			if (Keys.Count < 2)
			{
				return;
			}
			
			// The initial per-key slope comes from the first two keys.
			delta = GameServer.Float4.Scale(((Vector4Key)Keys[high]).Value - ((Vector4Key)Keys[low]).Value, 1 / (float)(high-low));			
			while (high < this.Keys.Count)
			{
                high++;
                
				prediction = ((Vector4Key)Keys[low]).Value + GameServer.Float4.Scale(delta, (float)(high-low));
                // The comparison is strict, so a squared deviation equal to maxerror ends the run.
                while (high < this.Keys.Count && (((Vector4Key)Keys[high]).Value - prediction).LengthSquared() < maxerror)
				{
					high++;
					prediction += delta;
				}
				if (high >= this.Keys.Count)
				{
					break;	// end oops
				}
				// The slope from low straight to the key that broke the run, tried as a
				// replacement for the current slope.
				GameServer.Float4 newdelta = GameServer.Float4.Scale(((Vector4Key)Keys[high]).Value - ((Vector4Key)Keys[low]).Value, 1 / (float)(high-low));
				
				bool allpredictionsclose = true;
				
				for (int i=low+1; i<high; i++)
				{
					GameServer.Float4 newPrediction = ((Vector4Key)Keys[low]).Value + GameServer.Float4.Scale(newdelta, (float)(i - low));
					float magnitude = (((Vector4Key)Keys[i]).Value - newPrediction).LengthSquared();
					if (magnitude >= maxerror)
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
                    // The replacement slope failed, so the keys strictly between the anchor and
                    // high are dropped and high starts the next run.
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
					delta = GameServer.Float4.Scale(((Vector4Key)Keys[high]).Value - ((Vector4Key)Keys[low]).Value, 1 / (float)(high-low));	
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

		// assuming that for now, all are containing the same typed stream (float/half/byte),
		// sometime in the future this could have different types per signal as well 
		// (half for translation but only byte for rotation)
		public override void Write(ref byte[] buffer, ref int offset, StreamType type)
		{
            int asize = ComponentCounts[(int)type];	// bytes per signal
            byte[] xb = new byte[asize];	// array of bytesize entries
            byte[] yb = new byte[asize];
            byte[] zb = new byte[asize];
            byte[] wb = new byte[asize];
            for (int i = 0; i < Keys.Count; i++)
            {
                Vector4Key fr = (Vector4Key)Keys[i];

                b.AppLog.Assert(fr != null, "frame is null");
                // compress quaternion signals, for now without quaternion flipping!
                
                switch (type)
                {
                    case StreamType.ST_HALF:
                        xb = this.WriteHalf(fr.Value.X);
                        yb = this.WriteHalf(fr.Value.Y);
                        zb = this.WriteHalf(fr.Value.Z);
                        wb = this.WriteHalf(fr.Value.W);
                        break;

                    case StreamType.ST_FLOAT:
                        xb = BitConverter.GetBytes(fr.Value.X);
                        yb = BitConverter.GetBytes(fr.Value.Y);
                        zb = BitConverter.GetBytes(fr.Value.Z);
                        wb = BitConverter.GetBytes(fr.Value.W);
                        break;
                        
                    // Only half and float have a vector encoding; any other type is reported here.
                    default:
                        b.AppLog.Error("no streamtype set", null);
                        break;
                }
                
                for (int j = 0; j < asize; j++)
                {
                    // Key i starts at offset + i*asize*4, with components asize bytes apart;
                    // halves for key 1 put X at offset+8, Y at +10, Z at +12 and W at +14. newpos
                    // is the W byte, the highest written for this j, and an overrun is only
                    // reported before the writes.
                    int newpos = offset + i * asize * 4 + j + asize*3;
                    if (newpos >= buffer.Length)
                    {
                        b.AppLog.Error("stream out of bounds, idx="+newpos+" length="+buffer.Length, null);
                    }
                    buffer[offset + i * asize * 4 + j + asize*0] = xb[j];
                    buffer[offset + i * asize * 4 + j + asize*1] = yb[j];
                    buffer[offset + i * asize * 4 + j + asize*2] = zb[j];
                    buffer[offset + i * asize * 4 + j + asize*3] = wb[j];
                }
            }
            offset += this.Keys.Count * asize*4;   // increase by: amount of signals per quaternion by type bytes
		}
		
		public override void WriteDeltas(ref byte[] buffer, ref int offset)
		{
			// Same layout as FloatCurve.WriteDeltas: the absolute first frame, then one-byte gaps,
			// so at least one key is needed.
			buffer[offset+0] = (byte)Keys[0].Frame;
            for (int i = 1; i < this.Keys.Count; i++)
            {
                int delta = Keys[i].Frame - Keys[i - 1].Frame;
                if (delta > 255)
                {
                    b.AppLog.Error("delta > 255 : " + delta, null);
                }
                buffer[offset + i] = (byte)delta;
            }
			offset += this.Keys.Count;	// still only one byte per time
		}
		
		
		// add frameinfo:
		public void AddKey(int frame, GameServer.Float4 value)
		{
			Vector4Key item = new Vector4Key(frame, value);
			// Keys that arrive in frame order are appended; any other key goes before the first
			// later frame.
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

        public GameServer.Float4 Get(int index)
        {
            return ((Vector4Key)Keys[index]).Value;
        }

		// get value at frame:
		public GameServer.Float4 ValueAt(int frame)
		{
			// Same scan and edge handling as FloatCurve.ValueAt, with the nearest end key returned
			// outside the range.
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
				return ((Vector4Key)Keys[exact]).Value;
			}
			
			// edge cases:
			if (before == after)
			{
				return ((Vector4Key)Keys[before]).Value;
			}
			
			// Slerps by frame fraction: keys at frames 10 and 20 blend at 0.5 for frame 15.
			return GameServer.Float4.Slerp(((Vector4Key)Keys[before]).Value, ((Vector4Key)Keys[after]).Value, (frame-Keys[before].Frame) /(float)(Keys[after].Frame-Keys[before].Frame));
		}

		public string FormatKey(int index)
		{
            Vector4Key fr = (Vector4Key)Keys[index];

            // The frame is followed by the four components, space separated, each to five
            // decimals, and points become commas.
            string result = Keys[index].Frame + " " + fr.Value.X.ToString("F5") + " " + fr.Value.Y.ToString("F5") + " " + fr.Value.Z.ToString("F5") + " " + fr.Value.W.ToString("F5");
            result = result.Replace('.', ',');
			return result;
		}
	}
	
	
}
