/*
 * Holds engine tuning values and a torque curve stored as two parallel lists. torqueCurveRpms is
 * scanned by FindSegment as rising rpm, and torqueCurve holds the torque at each of those points.
 * TorqueAt interpolates between the points in straight lines.
 */
using System.Collections.Generic;
using Jitter;
namespace Protocols
{
    public class EngineData
    {
		public float friction				= 160f;
		public List<float>	torqueCurveRpms		= new List<float>();
		public List<float>	torqueCurve		= new List<float>();			//N.M（扭矩）

		public float		inertia		= 4f;									//点火惯性比
		public float		brakeFactor		= 8.0E-002f;							//反向加速度比例
		public float		clutchInertia		= 1f;
		public float		idleRpm		= 500f;	//怠速						//最低转速
		public float		redlineRpm		= 6000f;									//最高转速
		public float		shiftRpm		= 4500f;

        public EngineData() { }
		/// <summary>
		/// Returns the rpm of the first point with the highest torque. An empty curve, or one with
		/// no positive torque, gives 0.
		/// </summary>
		public float PeakTorqueRpm()
		{
			float peakTorque = 0f;
			float peakRpm = 0f;
			int count = torqueCurveRpms.Count;
			for (int i = 0; i < count; i++)
			{

				if (peakTorque < torqueCurve[i])
				{
					peakTorque = torqueCurve[i];
					peakRpm = torqueCurveRpms[i];
				}
			}

			return peakRpm;
		}
		/// <summary>
		/// Example: with rpms [1000, 3000] and torques [200, 300], 2000 rpm gives t = 0.5 and a
		/// torque of 250. Below 1000 it returns 200 and above 3000 it returns 300. The curve needs
		/// at least one point.
		/// </summary>
		public float TorqueAt(float rpm){
			int lower;
			int upper;
			this.FindSegment(out lower,out upper, rpm);
			if (lower == upper)
			{
				return torqueCurve[lower];
			}
			lower = lower < torqueCurveRpms.Count ? lower : torqueCurveRpms.Count - 1;
			upper = upper < torqueCurveRpms.Count ? upper : torqueCurveRpms.Count - 1;
			float lowerRpm = torqueCurveRpms[lower];
			float upperRpm = torqueCurveRpms[upper];
			float lowerTorque = torqueCurve[lower];
			float upperTorque = torqueCurve[upper];
			float t;
			if (lowerRpm == upperRpm)
			{
				t = 0f;
			}
			else
			{
				t = (rpm - lowerRpm) / (upperRpm - lowerRpm);
				t = Persistence.MathUtil.Min(1f, t);
				t = Persistence.MathUtil.Max(0f, t);
			}
			return lowerTorque * (1f - t) + (upperTorque * t);
		}
		/// <summary>
		/// Finds the first point above rpm. lower and upper bracket rpm, or both name the first or
		/// last point when rpm lies outside the curve. Always returns true.
		/// </summary>
		public bool FindSegment(out int lower, out int upper, float rpm)
		{
			int i;
			int count = torqueCurveRpms.Count;
			for (i = 0; i < count; i++)
			{
				if (rpm < torqueCurveRpms[i])
				{
					break;
				}
			}
			if (i == 0)
			{
				lower = i;
				upper = i;
			}
			else if (i >= count)
			{
				lower = count - 1;
				upper = count - 1;
			}
			else
			{
				lower = i - 1;
				upper = i;
			}
			return true;
		}
	}  
}
