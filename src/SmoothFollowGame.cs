// These simple camera behaviours are supposed to be similar to what you can
// expect from TPS games.

using UnityEngine;
using GameServer;
using Protocols;

[AddComponentMenu("Camera-Control/Smooth Follow Game")]
public class SmoothFollowGame : MonoBehaviour {
	public bool FreezePosition;
	public bool Pause;
	public Transform Target;
	
	public float Distance = 10.0f;
	public float Height = 5.0f;
	public float HeightDamping = 2.0f;
	public float RotationDamping = 3.0f;
	private float deltaTime;
	
	private Transform myTransform;
	private StateBuffer tracker;
	/// <summary>
	/// Set by SetDeltaOverride so that the next LateUpdate uses the supplied step instead of
	/// Time.deltaTime; it is cleared after that one frame.
	/// </summary>
	private bool deferredUpdateRequested = false;
	private StateBuffer cameraState = new StateBuffer(true);
	/// <summary>
	/// True while no tracker is set, and then the camera moves its own transform in LateUpdate.
	/// With a tracker, poses go through cameraState and are written out only by ApplySmoothedPose.
	/// </summary>
	private bool applyStamp = true;
	
	public void SetDeltaOverride(float deltaTime)
	{
		this.deltaTime = deltaTime;
		deferredUpdateRequested = true;
	}
	
	public void LateUpdate ()
	{
		if(!applyStamp)
			return;
		DelayedUpdate(deferredUpdateRequested ? deltaTime : Time.deltaTime);
		deferredUpdateRequested = false;
	}
	public void ApplySmoothedPose (float deltaTime)
	{
		// early exit
		if(!Target || Pause)
			return;
		
		// Replays the pose that UpdateFromTracker or SnapToTarget stored in cameraState,
		// interpolated over deltaTime.
		myTransform.position = cameraState.GetInterpolatedPosition(deltaTime).ToVector3();
		myTransform.rotation = cameraState.GetInterpolatedRotation(deltaTime).ToQuaternion();
	}

	public void SnapToTarget ()
	{
		if(!Target)
			return;
		
		// Snapping also ends any freeze. It passes a zero delta with damping off, so the camera
		// lands exactly on its wanted spot.
		FreezePosition = false;
		if(applyStamp)
		{
			myTransform.position = GetCameraPos(Target.position, Target.rotation, 
				myTransform.position, myTransform.rotation, 0,false);
			myTransform.LookAt(Target);
			
			cameraState.SetPosition(new PositionSample(myTransform.position));
			cameraState.SetRotation(new Float4(myTransform.rotation));
		}
		else
		{
			Vector3 targetPos = tracker.GetCurrentPosition().ToVector3();
			Quaternion targetRot = tracker.GetCurrentRotation().ToQuaternion();
			Vector3 cameraPos = cameraState.GetCurrentPosition().ToVector3();
			Quaternion cameraRot = cameraState.GetCurrentRotation().ToQuaternion();
			
			// modify set rot/pos from the future
			cameraPos = GetCameraPos(targetPos, targetRot, 
				cameraPos, cameraRot, 0,false);
			Vector3 lookAtPos = targetPos - cameraPos;
			// The tracker path computes the look rotation itself because it writes into the buffer
			// instead of a Transform.
			cameraRot = Quaternion.LookRotation(lookAtPos, Vector3.up);
			cameraState.SetPosition(new PositionSample(cameraPos));
			cameraState.SetRotation(new Float4(cameraRot));
		}
	}
	public void SetTracker(StateBuffer tracker)
	{
		this.tracker = tracker;
		// A null tracker returns to direct transform mode, while a real one snaps the buffered
		// camera to the tracked target at once.
		applyStamp = (tracker==null);
		if(!applyStamp)
			SnapToTarget();
	}
	public void Start()
	{
		myTransform = transform;
	}
	public void UpdateFromTracker(float deltaTime)
	{
		// Needs a tracker from SetTracker, since there is no null check here.
		Vector3 targetPos = tracker.GetCurrentPosition().ToVector3();
		Quaternion targetRot = tracker.GetCurrentRotation().ToQuaternion();
		Vector3 cameraPos = cameraState.GetCurrentPosition().ToVector3();
		Quaternion cameraRot = cameraState.GetCurrentRotation().ToQuaternion();
		// When frozen, the position stays as buffered and only the rotation turns to face the
		// target.
		if(!FreezePosition)
			cameraPos = GetCameraPos(targetPos, targetRot, 
				cameraPos, cameraRot, deltaTime,true);
		Vector3 lookAtPos = targetPos - cameraPos;
		cameraRot = Quaternion.LookRotation(lookAtPos, Vector3.up);
		cameraState.SetState(new PositionSample(cameraPos),
			new Float4(cameraRot));
	}
	private void DelayedUpdate (float deltaTime)
	{
		// early exit
		if(!Target || Pause)
			return;
		if(FreezePosition)
				myTransform.LookAt(Target);
		else
		{
			myTransform.position = GetCameraPos(Target.position, Target.rotation, 
				myTransform.position, myTransform.rotation, deltaTime,true);
			myTransform.LookAt(Target);
		}
	}

	Vector3 GetCameraPos(Vector3 targetPos, Quaternion targetRot, 
		Vector3 cameraPos, Quaternion cameraRot, float deltaTime, bool damping)
	{
		float newRotationAngle;
		float newHeight;
		float currentRotationAngle;
		float currentHeight;
		// Calculate the current rotation angles
		float wantedRotationAngle = targetRot.eulerAngles.y;
		float wantedHeight = targetPos.y + Height;
		
		currentRotationAngle = cameraRot.eulerAngles.y;
		currentHeight = cameraPos.y;
		
		// The damping factors scale with deltaTime, so HeightDamping 2 at 0.1 s moves the height
		// 20% of the way toward target y plus Height.
		if(damping)
		{
			// Damp the rotation around the y-axis
			newRotationAngle = Mathf.LerpAngle (currentRotationAngle, 
				wantedRotationAngle, RotationDamping * deltaTime);
		
			// Damp the height
			newHeight = Mathf.Lerp(currentHeight, wantedHeight, HeightDamping * deltaTime);
		}
		else
		{
			newRotationAngle = wantedRotationAngle;
			newHeight = wantedHeight;
		}
		
		// Convert the angle into a rotation
		Quaternion currentRotation = Quaternion.Euler (0, newRotationAngle, 0);
		
		// Set the position of the camera on the x-z plane to:
		// distance meters behind the target
		cameraPos = targetPos;
		// Places the camera Distance behind the chosen yaw. At 90 degrees, forward becomes
		// (1,0,0), so with Distance 10 the camera sits 10 units toward negative x from the target.
		cameraPos -= currentRotation * Vector3.forward * Distance;
		
		// Set the height of the camera
		cameraPos.y = newHeight;
		return cameraPos;
	}
}
