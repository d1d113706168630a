// Stands in for the outside physics library: its collision system, whose ray cast Jitter2's dynamic tree does.
using Jitter2.Collision;
using Jitter2.Collision.Shapes;

namespace Jitter
{
	/// <summary>
	/// The collision system of a world.
	/// </summary>
	public abstract class CollisionSystem
	{
		internal Jitter2.World world;

		/// <summary>
		/// Casts the ray origin + fraction * direction (fraction from 0 on) and gives the nearest body hit
		/// that the callback accepts, with the surface normal there.
		/// </summary>
		public bool Raycast(JVector origin, JVector direction, RaycastCallback callback, out RigidBody body, out JVector normal, out float fraction)
		{
			bool hit = world.DynamicTree.RayCast(origin.J, direction.J, null,
				result => callback(BodyOf(result.Entity), JVector.From(result.Normal), result.Lambda),
				out IDynamicTreeProxy proxy, out Jitter2.LinearMath.JVector hitNormal, out fraction);
			body = hit ? BodyOf(proxy) : null;
			normal = JVector.From(hitNormal);
			return hit;
		}

		static RigidBody BodyOf(IDynamicTreeProxy proxy)
		{
			return (RigidBody)((RigidBodyShape)proxy).RigidBody.Tag;
		}
	}

	/// <summary>
	/// The collision system that the game uses.
	/// </summary>
	public class DefaultCollisionSystem : CollisionSystem
	{
	}
}
