using UnityEngine;
using System.Collections.Generic;
using b;

public class MaterialSwitcher : MonoBehaviour {
	// indexes
	public enum EMaterial
	{
		OPAQUE,
		TRANSPARENT,
		TRANSPARENT_LEGACY,
		CUSTOMIZER,
	}
	
	// materials
	public Material[] Materials;
	public Material OriginalMaterial;
	public bool HasCubeMap;
	
	private bool renderersState;
	private int currentIndex = -1; // no material set!
	
	public void Awake()
	{
		// create isolated material instances out of assigned materials
		for(int i=0; i<Materials.Length; ++i)
		{
			if(Materials[i]!=null)
			{
				Materials[i] = new Material(Materials[i]);
			}
		}
	}
	
	public Material GetActiveMaterial()
	{
		if(currentIndex < 0)
			return OriginalMaterial;
		return Materials[currentIndex];
	}

	public void OnDestroy()
	{
		// destroy added material instances
		for(int i=0; i<Materials.Length; ++i)
		{
			if(Materials[i]!=null)
			{
				Destroy(Materials[i]);
				Materials[i] = null;
			}
		}
	}
	
	public void Start()
	{
		if(currentIndex == -1)
			SetMaterial(EMaterial.OPAQUE, true);
	}
	
	public void SetMaterial (EMaterial materialIndex, bool renderersStateOn)
	{
		// store local copies
		currentIndex = (int)materialIndex;
		if(currentIndex < 0 || currentIndex >= Materials.Length)
		{
			AppLog.Error(name + " is missing Materials. Trying to access at index " + currentIndex, gameObject);
			return;
		}
		// early exit if no changed appear
		if(OriginalMaterial == Materials[currentIndex] && renderersState == renderersStateOn)
			return;
		
		renderersState = renderersStateOn;
 
		// never do a recursion unless you have to!
		Stack<Transform> toBeProcessed = new Stack<Transform>();
		toBeProcessed.Push(transform);
		while(toBeProcessed.Count > 0)
		{
			Transform current = toBeProcessed.Pop();
			// add children of that transform
			for(int i = 0; i < current.GetChildCount(); i++)
				toBeProcessed.Push(current.GetChild(i));
			
			GameObject curGo = current.gameObject;
			if(curGo == null)
				continue;
			
			if(curGo.renderer)
			{
				// toggle the level of detail component of the parent along with the renderers
				if(curGo.transform.parent){
					GameObject parentObj = curGo.transform.parent.gameObject;
					Lod lod = parentObj.GetComponent<Lod>();
					if(lod){
						lod.enabled = renderersStateOn;
					}
				}
				curGo.renderer.enabled = renderersStateOn;
				if(curGo.renderer.sharedMaterial == OriginalMaterial)
					curGo.renderer.sharedMaterial = Materials[currentIndex];
				curGo.layer = (materialIndex == EMaterial.OPAQUE ||
					materialIndex == EMaterial.CUSTOMIZER)
					? 0
					: 1;
			}
		}
		
		OriginalMaterial = Materials[currentIndex];
	}
}
