/*
 * Places a shadow blob on the track below Source, tilted to the surface and shrunk with distance.
 * Each LateUpdate raycasts straight down against the track collider found in Start. In ManualMode
 * that raycast is skipped: callers feed samples through SetSamples and place the blob with
 * UpdateManualBlob, which interpolates between the last two samples by relT.
 */
using UnityEngine;
using GameServer;
using Protocols;

public class ShadowBlobCaster : MonoBehaviour {
	// source 
	public bool ManualMode = false;
	public Transform Source;
	public float DistanceMax = 10;
	public float DistanceMin = 0.5f;
	private float distanceLast, distance;
	private Vector3 scale;
	MeshCollider mc;
	Transform thisTrans;
	
	StateBuffer normalSamples = new StateBuffer(true);
	StateBuffer positionSamples = new StateBuffer(true);

	public void LateUpdate()
	{
		// EXIT!
		if(ManualMode || mc == null || Source == null)
			return;

		// raycast down
		Ray ray = new Ray(Source.position, new Vector3(0,-1,0));
		RaycastHit hit = new RaycastHit();
		if(mc.Raycast(ray, out hit, 100))
			UpdatePosition(hit.point, hit.normal, hit.distance);
	}
	
	// manually interpolates and places position and normal vectors
	public void UpdateManualBlob(float relT)
	{

		if(!ManualMode || mc == null || Source == null)
			return;
		
		Vector3 normal;
		Vector3 pos;
		float distance;
		
		PositionSample posSample = positionSamples.GetInterpolatedPosition(relT);
		pos = posSample.ToVector3();
		normal = normalSamples.GetInterpolatedPosition(relT).ToVector3();
		distance = Mathf.Lerp(distanceLast, this.distance, relT);

		UpdatePosition(pos, normal, distance);
	}
	
	// Use this for initialization
	public void Start() {
		GameObject track = GameObject.Find("trackColl_low");
		if(track != null)
			mc = track.GetComponent<MeshCollider>();
		
		thisTrans = transform;
		// This starting scale is the full-size base that UpdatePosition multiplies.
		scale = thisTrans.localScale;
		
	}
	
	public void SetSamples(PositionSample pos, PositionSample normal, float hitDistance)
	{
		// store new position and normal samples
		Float4 rotation = new Float4();
		// Only positions are read back from these buffers here, so an empty Float4 fills the
		// rotation slot.
		positionSamples.SetState(pos, rotation);
		normalSamples.SetState(normal, rotation);
		// store new distance and keep the previous one
		distanceLast = distance;
		distance = hitDistance;
		
	}
	private void UpdatePosition (Vector3 pos, Vector3 normal, float hitDistance)
	{
		Quaternion cameraRot = Quaternion.AngleAxis(Source.rotation.eulerAngles.y, normal);
		// First turns local up onto the normal, then spins about the normal by Source's yaw.
		thisTrans.rotation = cameraRot * Quaternion.FromToRotation(new Vector3(0, 1, 0), normal);
		
		Vector3 hitPos = pos + new Vector3(0,0.1f,0);
		thisTrans.position = hitPos;
		
		// scale shadow according to distance
		float a = Mathf.Lerp (+1, 0, (hitDistance-DistanceMin) / (DistanceMax-DistanceMin));
		thisTrans.localScale = scale * a;
	}
}
