/*
 * Abstract factory for collision shapes, so callers can build points, spheres, convex and triangle
 * meshes and compounds without naming a physics backend. UnityPhysicsWorld supplies ShapeFactory,
 * whose shapes are Jitter-backed builders.
 */
using UnityEngine;
//物理学相关
using Jitter;

namespace Protocols
{
	/// <summary>
	/// 碰撞工厂
	/// </summary>
	public abstract class ShapeFactoryBase
	{


		public abstract PhysicsShape CreatePointShape(GameServer.PositionSample point);

		/// <summary>
		/// 创建Join碰撞体
		/// </summary>
		public abstract PhysicsShape CreateCompoundShape(PhysicsShape child,GameServer.PositionSample position,GameServer.Float4 rotation);

		/// <summary>
		/// 创建mesh碰撞体
		/// </summary>
		public abstract PhysicsShape CreateMeshShape(Mesh mesh,Transform transform);

		public abstract PhysicsShape CreateSphereShape(float radius);

		/// <summary> 
		/// 凹形碰撞体
		/// </summary>
		public abstract PhysicsShape CreateBodyMeshShape(Mesh mesh,Transform transform);
	}
}
