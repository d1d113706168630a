using System.Collections.Generic;

namespace Protocols
{
	/// <summary>
	/// The gear table of a gearbox: the ratio of output to input speed of each gear, gear 0 being neutral (ratio 0).
	/// </summary>
	public class GearTable
	{
		public List<float> ratios = new List<float>();

		/// <summary>Ratio of the gear.</summary>
		public float GetRatio(int gear)
		{
			// Throws for a gear outside 0..TopGear().
			return ratios[gear];
		}

		/// <summary>Top gear.</summary>
		public int TopGear()
		{
			// An empty table gives -1.
			return ratios.Count - 1;
		}

		public class SteeringCurve
		{
		}
	}
}
