/*
 * Builds polygons whose 2D map points and 3D points lie on one known plane, so results can be
 * checked against that plane exactly. The tests cover ProjectToWorld, which fits the plane and
 * places corners relative to the polygon's unit cell, and TryMerge, which joins shapes only when
 * they share a point inside one cell.
 */
using System.Collections.Generic;
using GameServer;
using UnityEngine;
using Xunit;

public class PolygonTests
{
  /// <summary>A plane in the world, as a function of the ad's map coordinates.</summary>
  static Vector3 World(float u, float v)
  {
    // An affine map, so any fitted plane through these points must reproduce it exactly. For
    // example, (u, v) = (1, 0) gives (3, 3, 1).
    return new Vector3(1f + 2f * u, 3f + v, u - 0.5f * v);
  }

  static PolygonShape Shape(params float[] uv)
  {
    var shape = new PolygonShape();
    for (int i = 0; i < uv.Length; i += 2)
    {
      shape.Points2D.Add(new Vector2(uv[i], uv[i + 1]));
      // Both lists get one entry per (u, v) pair, so Points2D[i] and Points3D[i] stay matched.
      shape.Points3D.Add(World(uv[i], uv[i + 1]));
    }
    return shape;
  }

  [Fact]
  public void ProjectToWorldFitsThePlaneThroughThePointsAndPlacesTheCornersInTheirCell()
  {
    PolygonShape shape = Shape(-2.2f, 0.5f, -1.4f, 0.5f, -1.4f, 1.5f, -2.2f, 1.5f, -1.8f, 1.2f);
    var corners = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f) };

    List<Vector3> world = shape.ProjectToWorld(corners);

    // the centre (-1.8, 1.04) lies in the cell (-2, 1): the corners are relative to it
    for (int i = 0; i < 4; i++)
      Assert.True(Vector3.Distance(World(corners[i].x - 2f, corners[i].y + 1f), world[i]) < 1e-4f, i + ": " + world[i]);
  }

  [Fact]
  public void ShapesMergeOnlyInOneCellAndWithACommonPoint()
  {
    PolygonShape shape = Shape(0.1f, 0.1f, 0.5f, 0.1f, 0.5f, 0.5f);
    PolygonShape touching = Shape(0.5f, 0.5f, 0.9f, 0.5f, 0.9f, 0.9f);
    PolygonShape apart = Shape(0.6f, 0.6f, 0.8f, 0.6f, 0.8f, 0.8f);
    PolygonShape otherCell = Shape(0.5f, 0.5f, 1.9f, 0.5f, 1.9f, 0.9f);

    // No point is shared, so the shapes can't merge.
    Assert.False(shape.TryMerge(ref apart));
    // This shape shares the point (0.5, 0.5) but reaches x = 1.9, outside the 0–1 cell.
    Assert.False(shape.TryMerge(ref otherCell));
    Assert.True(shape.TryMerge(ref touching));
    // 3 + 3 points: the shared point appears once from each shape. The last 3D point is the
    // touching shape's final corner.
    Assert.Equal(6, shape.Points2D.Count);
    Assert.Equal(World(0.9f, 0.9f), shape.Points3D[5]);
  }
}
