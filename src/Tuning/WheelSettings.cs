/*
 * Public wheel tuning fields with defaults; Inertia starts at zero, and each instance gets its own
 * new TireProfile.
 */
using Protocols;

namespace Tuning
{
	public class WheelSettings
	{
		public float Inertia;

		public float Damping = 15f;

		public float Radius = 0.3f;

		public float Stiffness = 1.5f;

		public TireProfile Profile = new TireProfile();

		public float SlipFactor = 0.3f;
	}
}
