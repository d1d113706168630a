/*
 * Rolls the camera around its view axis from the accelerometer's y reading on iPhone and Android,
 * smoothing the roll with Damping.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/Tilt Cam")]
public class MobileTiltCam : MonoBehaviour {
	public float Angle;
	public float Damping = 1f;
	
	private bool tiltEnabled;
	private bool tiltSupported;
	private Transform thisTransform;
	
	public bool Enabled {
		get { return tiltEnabled; }
		set
		{
			// only devices with an accelerometer may tilt
			if(!tiltSupported)
				return;
			// tiltSupported is only set in Start, so Enabled can't be switched on before Start
			// runs.
			tiltEnabled = value;
			if(!tiltEnabled && thisTransform != null)
			{
				thisTransform.localRotation = Quaternion.identity;
				Angle = 0f;
			}
		}
	}
	
	public void LateUpdate()
	{
		// early exit
		if(!Enabled)
			return;
		
		if(tiltSupported)
		{
			float tilt = Input.acceleration.y;
			// Angle follows the reading, so a value near plus or minus 1 maps to plus or minus 90
			// degrees of roll.
			if(Damping > 0f)
				Angle = Mathf.Lerp(Angle, tilt, Damping * Time.deltaTime);
			else
				Angle = tilt;
		}
		
		// roll the camera around its view axis
		thisTransform.localRotation = Quaternion.Euler(0f, 0f, Angle * 90f);
	}
	
	public void Start()
	{
		thisTransform = transform;
		tiltSupported = Application.platform == RuntimePlatform.IPhonePlayer
			|| Application.platform == RuntimePlatform.Android;
	}
}
