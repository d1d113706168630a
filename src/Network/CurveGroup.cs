/*
 * Reduces several curves as one so that their keys stay aligned by index. Each curve first flags
 * keys by its own Reduce. A key is then kept in every curve if any curve kept it, and finally
 * every curve prunes. Because the flags end up identical, PruneFlagged removes the same indices
 * from each curve, including where its 254-removal limit applies.
 */
using System.Collections.Generic;
using System.Linq;


namespace Network
{
	// The CurveGroup takes a list of curves and reduces their keys according to the tolerance, keeping shared frames aligned
	public class CurveGroup
	{
		// curves to process:
		protected List<CurveBase> Curves = new List<CurveBase>();
		
		public CurveGroup(CurveBase curve)
		{
			Curves.Add(curve);
		}
		
		public CurveGroup(IEnumerable<CurveBase> curves)
		{
			Curves.AddRange(curves);
			
		}
		
		/// <summary>
		/// Accepts a sequence of FloatCurve directly and stores each one as a CurveBase.
		/// </summary>
		public CurveGroup(IEnumerable<FloatCurve> curves)
		{
			foreach (FloatCurve curve in curves)
			{
				Curves.Add(curve);
			}			
		}

		public void SimplifyCurves(List<CurveBase> curves, float tolerance)
		{
			foreach (var curve in curves)
			{
				curve.Reduce(tolerance);
			}
			// The loop bound comes from the first curve, so every curve is expected to have the
			// same key count.
			for (int i = 0; i < curves[0].KeyCount(); i++)
			{
				// Aggregate ORs "not flagged" across the curves, starting from false, so the
				// result is true when at least one curve keeps key i.
				bool keepFrame = curves.Aggregate(false, (bool havePotentialJump, CurveBase fc) => havePotentialJump || !fc.IsFlagged(i));
				if (keepFrame)
				{
					foreach (var curve in curves)
					{
						curve.SetFlagged(i, false);
					}
				}
			}
		}
		
		public void Simplify(float tolerance)
		{
			if (Curves.Count == 1)
			{
				// A single curve keeps its own Reduce flags with no merging.
				Curves[0].Reduce(tolerance);	// single stream
			}
			else
			{
				int frameCount = Curves[0].KeyCount();
				for (int i = 1; i < Curves.Count; i++)
				{
					// A key-count mismatch is only reported; merging still runs.
					if (frameCount != Curves[i].KeyCount())
					{
                        b.AppLog.Error("frame counts are not equal");
					}
				}
				SimplifyCurves(Curves, tolerance);
			}
			foreach (var fc in Curves)
			{
				fc.PruneFlagged();
			}
		}
		
        public void SimplifyRange(List<CurveBase> curves, int start, int end, float tolerance)
        {
            // Joint form of CurveBase.SimplifyRange: the largest error over all curves at any
            // interior index picks the split. A range within tolerance is flagged in every curve
            // at once, and ranges under two keys return unchanged.
            if (end - start < 2)
            {
                return;
            }
            bool withinTolerance = true;
            int split = 0;
            float maxError = 0f;
            for (int j = start + 1; j < end - 1; j++)
            {
                foreach(CurveBase fc in curves)
                {
                    float error = fc.MeasureError(start, end, j);
                    if (error > tolerance)
                    {
                        withinTolerance = false;
                        if (error > maxError)
                        {
                            maxError = error;
                            split = j;
                        }
                    }
                }
            }
            if (withinTolerance)
            {
                for (int k = start + 1; k < end - 1; k++)
                {
                    foreach (CurveBase fc in curves)
                    {
                        fc.SetFlagged(k, true);
                    }
                }
            }
            else
            {
                SimplifyRange(curves, start, split, tolerance);
                SimplifyRange(curves, split, end, tolerance);
            }
        }
		
	}
}
