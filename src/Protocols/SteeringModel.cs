using System.Collections.Generic;

namespace Protocols
{
	/// <summary>
	/// The gear table of a gearbox: the ratio of output to input speed of each gear, gear 0 being neutral (ratio 0).
	/// </summary>
	public class SteeringModel
	{
		public List<float> ratios = new List<float>();

		/// <summary>Ratio of the gear.</summary>
		public float A(int gear)
		{
			return ratios[gear];
		}

		/// <summary>Top gear.</summary>
		public int A()
		{
			return ratios.Count - 1;
		}

		public class SteeringCurve
		{
		}
	}
}
