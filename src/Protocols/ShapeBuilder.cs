using GameServer;
using UnityEngine;

namespace Protocols
{
	/// <summary>
	/// A shape that builds the physics engine's shape, VD.
	/// </summary>
	public abstract class Ed : PhysicsShape
	{
		public StartMenu.Shape VD;
	}

	/// <summary>Builds a point.</summary>
	public interface Em
	{
		void SetPoint(PositionSample point);
	}

	/// <summary>Builds a compound of shapes.</summary>
	public interface EN
	{
		void AddChild(PhysicsShape child, PositionSample position, Float4 rotation);
		void RemoveChild(PhysicsShape child);
		void Build();
	}

	/// <summary>Builds the convex hull of a mesh.</summary>
	public interface En
	{
		bool SetMesh(Mesh mesh, Transform transform);
	}

	/// <summary>Builds a sphere.</summary>
	public interface EO
	{
		void SetRadius(float radius);
	}

	/// <summary>Builds a triangle mesh of meshes.</summary>
	public interface Eo
	{
		bool SetMeshData(Mesh mesh, Transform transform);
		void Build();
	}
}
