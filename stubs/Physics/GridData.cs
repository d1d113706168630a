// Stands in for the outside physics library: its grid mesh shape, which the game also stores in its track files.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Jitter2.Collision.Shapes;
using ProtoBuf;

namespace Jitter
{
	/// <summary>
	/// A grid mesh: the triangles of a track, which the game also serialises with protobuf.
	/// </summary>
	[ProtoContract]
	public class GridData : Shape
	{
		/// <summary>x, y, z of each vertex.</summary>
		[ProtoMember(1, IsPacked = true)]
		float[] vertices;

		/// <summary>The three vertex indices of each triangle, clockwise.</summary>
		[ProtoMember(2, IsPacked = true)]
		int[] triangles;

		GridData()
		{
		}

		public GridData(JGrid grid)
		{
			vertices = MemoryMarshal.Cast<JVector, float>(grid.vertices).ToArray();
			triangles = MemoryMarshal.Cast<Octree.TriangleVertexIndices, int>(grid.triangles).ToArray();
		}

		internal override IEnumerable<RigidBodyShape> Create()
		{
			return Triangles(MemoryMarshal.Cast<float, JVector>(vertices), MemoryMarshal.Cast<int, Octree.TriangleVertexIndices>(triangles));
		}
	}
}
