using UnityEngine;

public class FeatureMapModulator : MonoBehaviour {
	public Camera FeatureCam;
	public FeatureMapTexture FeatureMap;
	Color ColorAcc = new Color(1,1,1,1);
	
	// Use this for initialization
	public void Start () {
		GameObject obj = GameObject.Find("CameraFeatureMap");
		if(obj)
		{
			FeatureCam = obj.GetComponent<Camera>();
			FeatureMap = obj.GetComponent<FeatureMapTexture>();
		}
	}
	
	// Update is called once per frame
	public void Update () {
		if(FeatureCam == null || FeatureMap==null)
			return;
		FeatureCam.aspect = 1.0f;
		// determine size
		Texture2D bitmap = FeatureMap.FeatureMap;
		
		// sample feature color at screen position
		Vector3 viewport = FeatureCam.WorldToViewportPoint(transform.position);
		int px = (int)(viewport.x*bitmap.width);
		int py = (int)(viewport.y*bitmap.height);
		Color c = bitmap.GetPixel(px, py);
		
		// get shader, modulate strength position, and color from feature map color
		MaterialSwitcher ms = GetComponent<MaterialSwitcher>();
		if(ms != null)
		{
			Material mat = ms.GetActiveMaterial();
			if(mat.HasProperty("_Color"))
			{
				// white means that it is visible
				Color cVisible = new Color(c.a,c.a,c.a,1);
				ColorAcc = ColorAcc*0.5f + cVisible*0.5f;
				mat.SetColor("_Color", ColorAcc);
			}
		}
	}
}
