/*
 * Maps a world position on the horizontal plane to a color from a texture laid over a mesh's
 * footprint. Awake transforms every mesh vertex to world space and keeps the smallest and largest
 * x and z as bounds, so it must run before any lookup. GetFeature scales a position inside those
 * bounds to texel indices, can mirror them, and reads one texel or blends four. The y of a Vector2
 * position stands for world z.
 */
using UnityEngine;
using b;
using GameServer;
using Persistence;

public class FeatureMap : MonoBehaviour {
	/*
	 * FeatureMap samples texture assigned to gameObject by performing an uv lookup
	 * and returns the sampled color.
	 */
	public Texture2D Bitmap;
	public bool FlipHorizontal=true;
	public bool FlipVertical=true;
	protected Color emptyColor = new Color(-1,-1,-1);
	protected int bitmapHeight;
	protected Vector2 gridOrigin;
	protected int bitmapWidth;
	protected Vector2 maxCorner;
	protected Vector2 minCorner;
	protected Vector2 cellSize;
	protected Vector2 cellsPerUnit;
	protected int sampleCountCache;
	protected float extentX;
	protected float extentY;
	
    public void Awake()
    {
		GameObject mapObject = gameObject;
		// setup bitmap and bitmap size
		if(Bitmap == null)
		{
			AppLog.Error("FeatureMap: Bitmap is missing");
			return;
		}
		
		// setup bitmap and map info
		bitmapWidth = Bitmap.width;
		bitmapHeight = Bitmap.height;
		
		MeshFilter mf = mapObject.GetComponent<MeshFilter>();
		if(mf == null)
		{
			AppLog.Error("FeatureMap: mapObject doesn't contain a MeshFilter");
			return;
		}
		
        // sample the first vertice
        Vector3 worldSpaceVert = mapObject.transform.TransformPoint(mf.sharedMesh.vertices[0]);
        minCorner.x = maxCorner.x = worldSpaceVert.x;
        minCorner.y = maxCorner.y = worldSpaceVert.z;

		// sample from the following vertices and determine the minimum and maximum dimension values
        for (var i = 1; i < mf.sharedMesh.vertices.Length; i++)
        {
            worldSpaceVert = mapObject.transform.TransformPoint(mf.sharedMesh.vertices[i]);
            if (worldSpaceVert.x > maxCorner.x) maxCorner.x = worldSpaceVert.x;
            if (worldSpaceVert.x < minCorner.x) minCorner.x = worldSpaceVert.x;
            if (worldSpaceVert.z > maxCorner.y) maxCorner.y = worldSpaceVert.z;
            if (worldSpaceVert.z < minCorner.y) minCorner.y = worldSpaceVert.z;
        }
	
		// store relevant data
		gridOrigin = minCorner;
		cellSize.x = (maxCorner.x - minCorner.x) / Bitmap.width;
		cellSize.y = (maxCorner.y - minCorner.y) / Bitmap.height;
		cellsPerUnit.x = 1f / cellSize.x;
		cellsPerUnit.y = 1f / cellSize.y;
		extentX = maxCorner.x-minCorner.x;
		extentY = maxCorner.y-minCorner.y;
    }
	public bool GetFeature(PositionSample pos, out Color result, bool linearInterpolation = false)
	{
		return GetFeature(new Vector2(pos.X,pos.Z),out result,linearInterpolation);
	}
	public bool GetFeature(Vector2 pos, out Color result, bool linearInterpolation = false)
	{
		// With ForceDressFeature set and no bitmap, every position counts as a white hit, before
		// any bounds test.
		if(AppLog.ForceDressFeature && Bitmap == null)
		{
			result = Color.white;
			return true;
		}
		result = new Color();
        // Bounds are half-open: a position exactly on the maximum edge counts as outside.
        if (pos.x < minCorner.x  || pos.x >= maxCorner.x
			|| pos.y < minCorner.y || pos.y >= maxCorner.y)
        {
			// position is out of bounds of bitmap
            return false;
        }
      
        // Example: minCorner.x -50, extentX 100, width 256 and pos.x 0 give posInU 128 and u 128;
        // with FlipHorizontal, u becomes 255 - 128 = 127.
        float posInU = (pos.x - minCorner.x)/extentX * bitmapWidth;
		float posInV = (pos.y - minCorner.y)/extentY * bitmapHeight;
        int u = (int)posInU;
        int v = (int)posInV;
		if(FlipHorizontal)
		{
			u = (int)MathUtil.Abs(u - (Bitmap.width-1));
		}
		if(FlipVertical)
		{
			v = (int)MathUtil.Abs(v - (Bitmap.height-1));
		}
		if(u < 0 || u >= bitmapWidth || v < 0 || v >= bitmapHeight)
		{
			AppLog.Error("FeatureMap::GetFeature() bad coords", null);
			return false;
		}
		
		if(linearInterpolation)
		{
			Color[,] sample = new Color[2,2];
			sample[0,0] = Bitmap.GetPixel(u,v);
			if(u < bitmapWidth-1)
				sample[1,0] = Bitmap.GetPixel(u+1, v);
			else
				sample[1,0] = sample[0,0];
			// At the last column or row the missing neighbours repeat the nearer sample, so edge
			// texels blend only with themselves along that axis.
			if(u < bitmapWidth-1 && v < bitmapHeight-1)
				sample[1,1] = Bitmap.GetPixel(u+1, v+1);
			else
				sample[1,1] = sample[1,0];
			if(v < bitmapHeight-1)
				sample[0,1] = Bitmap.GetPixel(u, v+1);
			else
				sample[0,1] = sample[0,0];
			// blend by the position within the texel, mirrored where the bitmap is flipped
			float fu = FlipHorizontal ? 1f - (posInU - (int)posInU) : posInU - (int)posInU;
			float fv = FlipVertical ? 1f - (posInV - (int)posInV) : posInV - (int)posInV;
			// Row v mixes [0,0] and [1,0] by fu, row v+1 mixes [0,1] and [1,1], and fv weights the
			// two rows; fu 0.25 and fv 0 give 75% of [0,0] plus 25% of [1,0].
			result = (sample[0,0] * (1f - fu) + sample[1,0] * fu) * (1f - fv) + (sample[0,1] * (1f - fu) + sample[1,1] * fu) * fv;
		}
		else
		{
			// get nearest neigbour color from texture
			result = Bitmap.GetPixel(u,v);
		}

		return true;
	}
}
