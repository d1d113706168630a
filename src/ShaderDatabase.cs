/*
 * Builds a cube for each assigned shader as a child of this object, each with a new material on
 * that shader; ClearPreviews destroys the cubes and their materials.
 */
using UnityEngine;
using b;

public class ShaderDatabase : MonoBehaviour {
	public Shader[] Shaders;
	GameObject[] gos;
	
	public void ClearPreviews()
	{
		if(gos != null)
		{
			foreach(GameObject go in gos)
			{
				if(go)
					Destroy(go.renderer.sharedMaterial);
				Destroy(go);
			}
		}
	}
	
	public void CreatePreviews()
	{
		if(Shaders == null || Shaders.Length == 0)
			return;

		gos = new GameObject[Shaders.Length];
		for(int i=0; i < Shaders.Length; ++i)
		{
			if(Shaders[i] != null)
			{
				gos[i] = GameObject.CreatePrimitive(PrimitiveType.Cube);
				gos[i].transform.parent = transform;
				gos[i].transform.localPosition = Vector3.zero;
				Vector3 lp = gos[i].transform.localPosition;
				// Cubes line up along local z from 4 units out, 0.5 apart, so index 2 sits at 5.
				lp.z += (4f + i*0.5f);
				gos[i].transform.localPosition = lp;
				gos[i].renderer.material = new Material(Shaders[i]);
			}
			else
				AppLog.Warning("Shader database contains empty entries");
		}
	}
}
