/*
 * Holds one inspector-assigned Texture2D, which FeatureMapModulator samples every frame.
 */
using UnityEngine;

public class FeatureMapTexture : MonoBehaviour {
	public Texture2D FeatureMap;
	
	
}
