using UnityEngine;
using b;
using System.Collections.Generic;
using Magic.Game.Common.User;

[AddComponentMenu("Track-Settings/Weather Switcher")]
public class WeatherSwitcher : MonoBehaviour {
	public GameObject TrackGeo;
	public GameObject TrackCamera;
	public List<Weather> Weather;
	public List<Color> FogColor;
	public List<float> FogDensity;
	public List<Material> TrackMaterial;
	public List<Material> Skybox;
	public MeshRenderer TargetSkybox;
	public Camera[] ViewDistanceCams;
	
	public void ApplyWeather (Weather weather)
	{
		// find index of weather object
		int index = -1;
		// The first matching entry wins, so later duplicates are never used.
		for(int i=0; i < Weather.Count; ++i)
		{
			if(Weather[i] == weather)
			{
				index = i;
				break;
			}
		}
		// early exit if index could not be found
		if(index < 0)
		{
			AppLog.Error("WeatherSwitcher: weather not found: " + weather, null);
			return;
		}
		
		// setup sky color, fog color and fog density for selected weather
		RenderSettings.fog = true;
		RenderSettings.fogColor = FogColor[index];
		RenderSettings.fogDensity = FogDensity[index];

		// determine if a skybox should be used or not
		Camera targetCamera = TrackCamera.GetComponent<Camera>();
		bool useSkybox = Skybox[index] != null;
		// The background is set to the fog colour even when a skybox is used.
		targetCamera.backgroundColor = FogColor[index];
		if(useSkybox){
			targetCamera.clearFlags = CameraClearFlags.Depth;
		}else{
			targetCamera.clearFlags = CameraClearFlags.SolidColor;
			// overwrite distances for view distance cameras in custom build
			float maxViewDistance = RenderSettings.fogEndDistance;
			foreach(Camera cam in ViewDistanceCams)
				cam.farClipPlane = maxViewDistance;
		}
		// if no skybox is used, we can turn off the target skybox, to allow for the camera to
		// determine clipping dependent on the fogend and fogstart settings
		if(TargetSkybox){
			TargetSkybox.enabled = useSkybox;
			TargetSkybox.material = Skybox[index];
			// still, it is important to have this renderer around to activate skybox
			// creation in the editor window
		}

		
		// switch track and scenery materials
		// never do a recursion unless you have to!
		Stack<Transform> toBeProcessed = new Stack<Transform>();
		// Iterative walk over TrackGeo and all its descendants. Visiting order does not matter
		// because every renderer gets the same material. Setting sharedMaterial replaces only the
		// first material slot.
		toBeProcessed.Push(TrackGeo.transform);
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
				curGo.renderer.sharedMaterial = TrackMaterial[index];
			}
		}
	}
}
