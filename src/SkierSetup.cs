/*
 * Holds inspector-assigned transforms for the camera target root, both feet, the meshes, the
 * animation root and the rig.
 */
using UnityEngine;

[AddComponentMenu("Skier/Skier Setup")]
public class SkierSetup : MonoBehaviour {
	public Transform CamTargetRoot, LeftFoot, MeshesRoot, RightFoot, SkierAnimationRoot, SkierRig;
}
