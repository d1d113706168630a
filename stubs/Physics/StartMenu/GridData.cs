// Stands in for the outside physics library: its grid mesh shape, which the game also stores in its track files.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using App.AssetBundles;
using Jitter2.Collision.Shapes;
using ProtoBuf;

namespace StartMenu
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

		public GridData(BH grid)
		{
			vertices = MemoryMarshal.Cast<BM, float>(grid.vertices).ToArray();
			triangles = MemoryMarshal.Cast<BJ.Bj, int>(grid.triangles).ToArray();
		}

		internal override IEnumerable<RigidBodyShape> Create()
		{
			return Triangles(MemoryMarshal.Cast<float, BM>(vertices), MemoryMarshal.Cast<int, BJ.Bj>(triangles));
		}
	}
}
