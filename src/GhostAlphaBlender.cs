/*
 * Fades an object's materials by its distance to Target each frame. Beyond MaxDistance the opaque
 * material is used at alpha 1; between the two distances a transparent one is used, with alpha
 * rising linearly; at or below MinDistance alpha is 0.
 */
using UnityEngine;
using b;

[RequireComponent (typeof(MaterialSwitcher))]
public class GhostAlphaBlender : MonoBehaviour {
	public float MaxDistance = 10;
	public float MinDistance =  3;
	public Transform Target;
	
	private Transform thisTransform;
	MaterialSwitcher[] _materialSwitchers;

	public void Start ()
	{		
		thisTransform = transform;
		_materialSwitchers = gameObject.GetComponents<MaterialSwitcher>();
	}
	
	public void Update ()
	{
		// early exit
		if(Target == null)
			return;
		
		if (_materialSwitchers.Length == 0)
			return;
		
		// determine distance between dress and local device camera
		float distance = Vector3.Distance(thisTransform.position, Target.position);
		float alpha = 0;
		MaterialSwitcher.EMaterial materialIndex = MaterialSwitcher.EMaterial.TRANSPARENT;
		
		if(distance > MaxDistance)
		{
			alpha = 1f;
			materialIndex = MaterialSwitcher.EMaterial.OPAQUE;
		}
		else if(distance > MinDistance)
		{
			// Example: MinDistance 3, MaxDistance 10 and distance 6.5 give alpha 3.5 / 7 = 0.5.
			alpha = (distance - MinDistance)/(MaxDistance-MinDistance);
		}
 
		foreach (MaterialSwitcher materialSwitcher in _materialSwitchers)
		{
			// setup material for guy
			MaterialSwitcher.EMaterial idx = materialIndex;
			// select correct transparent material
			if(idx == MaterialSwitcher.EMaterial.TRANSPARENT && SystemInfo.graphicsShaderLevel < 20 && materialSwitcher.Materials.Length > 2)
				idx = MaterialSwitcher.EMaterial.TRANSPARENT_LEGACY;
			
			bool turnOffRenderer = 
				(AppLog.GetPlatform() == MagicPlatform.MOBILE);
			
			// On mobile, alpha 0 also turns the renderers off.
			materialSwitcher.SetMaterial(idx, 
				alpha != 0f || !turnOffRenderer);

			if(idx != MaterialSwitcher.EMaterial.OPAQUE)
			{
				// The enum value is used as the index into Materials, so their order must match.
				int i=(int)idx;
				// get reference to skier color
				Color c0 = materialSwitcher.Materials[i].color;
				materialSwitcher.Materials[i].color = new Color(c0.r, c0.g, c0.b, alpha); // bleh...
			}
		}
	}
}
