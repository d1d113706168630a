// Stands in for the outside physics library: its collision shapes. A body made of a shape gets the Jitter2 shapes that it creates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Jitter2.Collision.Shapes;

namespace Jitter
{
	/// <summary>
	/// The common base of the shapes.
	/// </summary>
	public abstract class Shape
	{
		internal abstract IEnumerable<RigidBodyShape> Create();

		/// <summary>Jitter2 triangles of a mesh: the library's triangles are clockwise, Jitter2's counter-clockwise.</summary>
		internal static IEnumerable<RigidBodyShape> Triangles(ReadOnlySpan<JVector> vertices, ReadOnlySpan<Octree.TriangleVertexIndices> triangles)
		{
			int[] indices = new int[triangles.Length * 3];
			for (int i = 0; i < triangles.Length; i++)
			{
				indices[3 * i] = triangles[i].I0;
				indices[3 * i + 1] = triangles[i].I2;
				indices[3 * i + 2] = triangles[i].I1;
			}
			return TriangleShape.CreateAllShapes(TriangleMesh.Create(vertices, indices, true));
		}
	}

	/// <summary>
	/// A point.
	/// </summary>
	public class PointShape : Shape
	{
		readonly JVector point;

		public PointShape(JVector point)
		{
			this.point = point;
		}

		internal override IEnumerable<RigidBodyShape> Create()
		{
			return new RigidBodyShape[] { new Jitter2PointShape(point.J) };
		}

		class Jitter2PointShape : RigidBodyShape
		{
			readonly Jitter2.LinearMath.JVector point;

			public Jitter2PointShape(Jitter2.LinearMath.JVector point)
			{
				this.point = point;
			}

			public override void SupportMap(in Jitter2.LinearMath.JVector direction, out Jitter2.LinearMath.JVector result) { result = point; }
			public override void GetCenter(out Jitter2.LinearMath.JVector center) { center = point; }
		}
	}

	/// <summary>
	/// A compound of shapes, each moved and turned.
	/// </summary>
	public class CompoundShape : Shape
	{
		readonly TransformedShape[] children;

		public CompoundShape(List<TransformedShape> children)
		{
			this.children = children.ToArray();
		}

		internal override IEnumerable<RigidBodyShape> Create()
		{
			// Children keep the positions given; the library's compound shape shifts them so that
			// its centre of mass lies at the origin.
			return children.SelectMany(child => child.GetShape().Create().Select(s => (RigidBodyShape)new Jitter2.Collision.Shapes.TransformedShape(s, child.position.J, child.orientation.M)));
		}

		/// <summary>
		/// A child shape turned by orientation and moved by position.
		/// </summary>
		public class TransformedShape
		{
			readonly Shape shape;
			internal readonly JMatrix orientation;
			internal readonly JVector position;

			public TransformedShape(Shape shape, JMatrix orientation, JVector position)
			{
				this.shape = shape;
				this.orientation = orientation;
				this.position = position;
			}

			public Shape GetShape() { return shape; }
		}
	}

	/// <summary>
	/// The convex hull of points.
	/// </summary>
	public class ConvexHullShape : Shape
	{
		readonly List<JVector> points;

		public ConvexHullShape(List<JVector> points)
		{
			this.points = points;
		}

		internal override IEnumerable<RigidBodyShape> Create()
		{
			return new RigidBodyShape[] { new PointCloudShape(points.Select(p => p.J)) };
		}
	}

	/// <summary>
	/// A sphere about the origin.
	/// </summary>
	public class SphereShape : Shape
	{
		readonly float radius;

		public SphereShape(float radius)
		{
			this.radius = radius;
		}

		internal override IEnumerable<RigidBodyShape> Create()
		{
			return new RigidBodyShape[] { new Jitter2.Collision.Shapes.SphereShape(radius) };
		}
	}

	/// <summary>
	/// A triangle mesh.
	/// </summary>
	public class TriangleMeshShape : Shape
	{
		readonly Octree mesh;

		public TriangleMeshShape(Octree mesh)
		{
			this.mesh = mesh;
		}

		internal override IEnumerable<RigidBodyShape> Create()
		{
			return Triangles(CollectionsMarshal.AsSpan(mesh.vertices), CollectionsMarshal.AsSpan(mesh.triangles));
		}
	}
}
