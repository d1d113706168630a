// Stands in for the engine-side spline script of a track scene (the "TrackCurve" object, a spline through
// its child nodes): a plain member set, a polyline through the nodes in their order, t from 0 to 1.
using System.Collections.Generic;
using GameServer;
using UnityEngine;

public class DSplineController : MonoBehaviour
{
	public DSplineInterpolator SplineInterp;

	public void Start()
	{
		List<PositionSample> nodes = new List<PositionSample>();
		foreach (Transform node in transform)
			nodes.Add(new PositionSample(node.position));
		SplineInterp = new DSplineInterpolator(nodes);
	}
}

public class DSplineInterpolator
{
	private readonly List<PositionSample> nodes;

	public DSplineInterpolator(List<PositionSample> nodes)
	{
		this.nodes = nodes;
	}

	/// <summary>Position and rotation (facing along the spline) at t.</summary>
	public void GetPositionAndRotation(float t, ref PositionSample position, ref Float4 rotation)
	{
		int segment = Segment(t);
		float s = Mathf.Clamp01(t) * (nodes.Count - 1) - segment;
		position = nodes[segment] * (1f - s) + nodes[segment + 1] * s;
		rotation = new Float4(Quaternion.LookRotation(GetTangent(t).ToVector3()));
	}

	/// <summary>Direction at t.</summary>
	public PositionSample GetTangent(float t)
	{
		int segment = Segment(t);
		PositionSample tangent = nodes[segment + 1] - nodes[segment];
		tangent.Normalize();
		return tangent;
	}

	/// <summary>Length.</summary>
	public float GetLength()
	{
		float length = 0f;
		for (int i = 1; i < nodes.Count; i++)
			length += (nodes[i] - nodes[i - 1]).Length();
		return length;
	}

	/// <summary>Node i.</summary>
	public PositionSample GetNode(int i)
	{
		return nodes[i];
	}

	private int Segment(float t)
	{
		return Mathf.Min((int)(Mathf.Clamp01(t) * (nodes.Count - 1)), nodes.Count - 2);
	}
}
