using GameServer;
using UnityEngine;

namespace Protocols
{
	/// <summary>
	/// A shape that builds the physics engine's shape, engineShape.
	/// </summary>
	public abstract class ShapeBuilder : PhysicsShape
	{
		/// <summary>
		/// PhysicsBody creates an engine body only when this is set.
		/// </summary>
		public Jitter.Shape engineShape;
	}

	/// <summary>Builds a point.</summary>
	public interface IPointShapeBuilder
	{
		void SetPoint(PositionSample point);
	}

	/// <summary>Builds a compound of shapes.</summary>
	public interface ICompoundShapeBuilder
	{
		void AddChild(PhysicsShape child, PositionSample position, Float4 rotation);
		void RemoveChild(PhysicsShape child);
		void Build();
	}

	/// <summary>Builds the convex hull of a mesh.</summary>
	public interface IMeshShapeBuilder
	{
		bool SetMesh(Mesh mesh, Transform transform);
	}

	/// <summary>Builds a sphere.</summary>
	public interface ISphereShapeBuilder
	{
		void SetRadius(float radius);
	}

	/// <summary>Builds a triangle mesh of meshes.</summary>
	public interface IMeshBodyBuilder
	{
		bool SetMeshData(Mesh mesh, Transform transform);
		void Build();
	}
}
