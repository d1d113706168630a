// Stands in for the outside physics library: the triangle lists of its mesh shapes. Jitter2's dynamic tree
// sorts the triangles of a body, so neither the octree nor the grid partitions them here.
using System.Collections.Generic;

namespace App.AssetBundles
{
	/// <summary>
	/// The triangles of a triangle mesh shape (an octree in the library).
	/// </summary>
	public class BJ
	{
		internal readonly List<BM> vertices;
		internal readonly List<Bj> triangles;

		public BJ(List<BM> vertices, List<Bj> triangles)
		{
			this.vertices = vertices;
			this.triangles = triangles;
		}

		/// <summary>
		/// The vertex indices of a triangle, in clockwise order.
		/// </summary>
		public struct Bj
		{
			public int I0, I1, I2;

			public Bj(int i0, int i1, int i2)
			{
				I0 = i0;
				I1 = i1;
				I2 = i2;
			}
		}
	}

	/// <summary>
	/// The triangles of a grid mesh shape (a grid of boxes of the given size in the library).
	/// </summary>
	public class BH
	{
		internal readonly BM[] vertices;
		internal readonly BJ.Bj[] triangles;

		public BH(BM[] vertices, BJ.Bj[] triangles, float boxSize)
		{
			this.vertices = vertices;
			this.triangles = triangles;
		}
	}
}
