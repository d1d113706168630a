// Stands in for the outside physics library: the callback of its ray cast.

namespace Jitter
{
	/// <summary>
	/// Tells whether a ray hit on body (with the surface normal and the fraction of the ray) counts.
	/// </summary>
	public delegate bool RaycastCallback(RigidBody body, JVector normal, float fraction);
}
