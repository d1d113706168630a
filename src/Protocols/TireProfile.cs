using Persistence;

namespace Protocols
{
	/// <summary>
	/// The grip of a tyre (combined slip, brush model). Loads are in newtons.
	/// </summary>
	public class TireProfile
	{
		/// <summary>Cornering stiffness (N per unit of tan slip angle).</summary>
		public float CorneringStiffness = 60000f;
		/// <summary>Longitudinal stiffness (N per unit of slip ratio).</summary>
		public float LongitudinalStiffness = 80000f;
		/// <summary>Friction coefficient at no load.</summary>
		public float Friction = 1.1f;
		/// <summary>Fall of the friction with the load: friction = Friction * exp(-LoadFalloff * load).</summary>
		public float LoadFalloff = 0.00001f;
		/// <summary>Longitudinal friction as a share of the lateral.</summary>
		public float LongitudinalGripRatio = 1f;
		/// <summary>Shape of the force curve: see ForceCurve.</summary>
		public float CurveShapeA = 1f / 3f;
		/// <summary>
		/// With a = 1/3 and b = 1/27, the curve k − k²/3 + k³/27 rises steadily and reaches 1 at k
		/// = 3 (3 − 3 + 1), which matches SlideThreshold.
		/// </summary>
		public float CurveShapeB = 1f / 27f;
		/// <summary>Combined slip past which the tyre slides.</summary>
		public float SlideThreshold = 3f;
		/// <summary>Load added to the wheel's own.</summary>
		public float LoadOffset = 0f;

		/// <summary>Force at the combined slip k as a share of the grip: k - a k² + b k³, at most 1.</summary>
		public float ForceCurve(float k, float a, float b)
		{
			// Capped from above only. Past k = 3 the cubic would exceed 1, and a negative k gives
			// a negative value.
			return MathUtil.Min(1f, k - a * k * k + b * k * k * k);
		}
	}
}
