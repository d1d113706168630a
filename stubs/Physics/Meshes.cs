// Stands in for the outside physics library: the triangle lists of its mesh shapes. Jitter2's dynamic tree
// sorts the triangles of a body, so neither the octree nor the grid partitions them here.
using System.Collections.Generic;

namespace Jitter
{
	/// <summary>
	/// The octree of a triangle mesh shape: here only its triangles.
	/// </summary>
	public class Octree
	{
		internal readonly List<JVector> vertices;
		internal readonly List<TriangleVertexIndices> triangles;

		public Octree(List<JVector> vertices, List<TriangleVertexIndices> triangles)
		{
			this.vertices = vertices;
			this.triangles = triangles;
		}

		/// <summary>
		/// The vertex indices of a triangle, in clockwise order.
		/// </summary>
		public struct TriangleVertexIndices
		{
			public int I0, I1, I2;

			public TriangleVertexIndices(int i0, int i1, int i2)
			{
				I0 = i0;
				I1 = i1;
				I2 = i2;
			}
		}
	}

	/// <summary>
	/// The grid of a grid mesh shape (boxes of the given size in the library): here only its triangles.
	/// </summary>
	public class JGrid
	{
		internal readonly JVector[] vertices;
		internal readonly Octree.TriangleVertexIndices[] triangles;

		public JGrid(JVector[] vertices, Octree.TriangleVertexIndices[] triangles, float boxSize)
		{
			this.vertices = vertices;
			this.triangles = triangles;
		}
	}
}
