/*
 * Holds inspector-assigned transforms for the camera target, the skier mount point and three sound
 * sources.
 */
using UnityEngine;

[AddComponentMenu("Skier/Skier Base Setup")]
public class SkierBaseSetup : MonoBehaviour {
	public Transform CamTarget;
	public Transform SkierMountPoint;
	public Transform SoundCrashing;
	public Transform SoundLanding;
	public Transform SoundSki;
}
