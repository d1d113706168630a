// These simple camera behaviours are supposed to be similar to what you can
// expect from TPS games.

using UnityEngine;

[AddComponentMenu("Camera-Control/Smooth Look At Game")]
public class SmoothLookAtGame : MonoBehaviour {
	public float ManualDeltaTime;
	public bool Pause;
	public Transform Target;
	
	public float Damping = 6.0f;
	public float Distance = 10.0f;
	public float Height = 5.0f;
	public float HeightDamping = 2.0f;
	public bool Smooth = true;
	
	private Transform thisTransform;

	public void LateUpdate()
	{
		// EXIT if target is NULL or game is paused
		if(!Target || Pause)
			return;
		
		float delta = ManualDeltaTime;
		
		if(Smooth)
		{
			// Look at and dampen the rotation
			Quaternion rotation = Quaternion.LookRotation(Target.position - thisTransform.position);
			thisTransform.rotation = Quaternion.Slerp(thisTransform.rotation, rotation, delta * Damping);
		}
		else
		{
			// Just lookat
			thisTransform.LookAt(Target);
		}
	
		// Damp the height
		float wantedHeight = Target.position.y + Height;
		float currentHeight = thisTransform.position.y;
		currentHeight = Mathf.Lerp (currentHeight, wantedHeight, HeightDamping * delta);
		
		// Set the position of the camera on the x-z plane to:
		// distance meters behind the target
		Vector3 newPos = Target.position ;
		newPos -= thisTransform.rotation * Vector3.forward * Distance;

		// Set the height of the camera
		newPos.y = currentHeight;
		thisTransform.position = newPos;
	}
	
	public void Start()
	{
		if(rigidbody) rigidbody.freezeRotation = true;
		thisTransform = transform;
	}
}
