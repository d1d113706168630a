/*
 * Turns keyboard or touch and tilt input into four numeric vehicle controls and writes them as
 * frame-stamped events into a game-server event stream. The constructor loads settings from the
 * profile config, and LoadSettings then calls Reset to lay out the screen regions for steering,
 * reverse and acceleration touches. Each Update reads the platform's input into currentValues. On
 * the first call it emits every control, and after that only the controls whose value differs from
 * the previous frame.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

namespace SkiRacing {
	public class VehicleInput {
		/// <summary>
		/// Each member's integer value is the control id passed to AddEvent and the index into the
		/// value arrays; QUANTITY is the array length, 4.
		/// </summary>
		public enum Controls {
			THROTTLE	= 0,
			STEERING	= 1,
			JUMP		= 2,
			QUICKCP		= 3,
			QUANTITY	= QUICKCP + 1
		};
		
		private const float		MAX_TILT_SENSITIVITY		= 4f;
		private const float		DEFAULT_TILT_SENSITIVITY	= 0.5f;
		private const int		MEDIAN_SAMPLE_COUNT			= 5;
		
		public const string		AutoThrottleKey		= "AutoThrottle";
		public const string		TiltCameraKey		= "TiltCamera";
		public const string		TiltSensitivityKey	= "TiltSensitivity";
		public const string		TiltSteeringKey		= "TiltSteering";
		
		public bool				IsSteering		= false;
		public bool				IsEnabled		= true;
		public Vector2			steerStartPosition		= Vector2.zero;
		public float			TouchMarginX;
		
		/// <summary>
		/// Once true, Update emits only the controls that changed since the previous frame.
		/// </summary>
		private bool			sentInitialState		= false; // if we did first update
		private bool			useMedianFilter;
		         
		private int 			medianIndex		= 0; // current medianThrottle index
		private float[] 		currentValues		= new float[ (int) Controls.QUANTITY ];
		private float[] 		previousValues		= new float[ (int) Controls.QUANTITY ];
        		
		private Rect			steerArea;
		private Rect			reverseArea;
		public	Vector2			steerPosition		= Vector2.zero;
		/// <summary>
		/// A finger id of -1 means no finger currently holds that role.
		/// </summary>
		private int				reverseFingerId		= -1;
		private int				steerFingerId		= -1;
		
		private int				accelFingerId		= -1;
		
		private float			tiltMultiplier		= 1f;
		private float			sensitivity		= DEFAULT_TILT_SENSITIVITY;
		
		/// <summary>
		/// Ring buffers of MEDIAN_SAMPLE_COUNT entries, filled only when useMedianFilter is set.
		/// </summary>
		private	float[]			steeringSamples		= new float[] { 0, 0, 0, 0, 0 };
		private	float[]			throttleSamples		= new float[] { 0, 0, 0, 0, 0 };
		
		/// <summary>
		/// Distance in pixels that Reset divides by the screen width to give calibrateWidth.
		/// </summary>
		private float			tiltCalibrateDistance	= 200f;
        		
        private RaceGameState 				raceState;
        
        public VehicleInput() {
        	useMedianFilter = false;
        	raceState = State.GetState<RaceGameState>();
        	LoadSettings();
        }
        
        public float GetSensitivity() {
			return sensitivity;
		}
		
		/// <summary>
		/// Maps sensitivity onto tiltMultiplier in two linear pieces: 0 to 0.5 gives 0.5 to 1, and
		/// 0.5 to 1 gives 1 to 4. For example, 0.25 gives 0.75 and 0.75 gives 2.5. Mathf.Lerp
		/// clamps t, so inputs outside 0 to 1 stay between 0.5 and 4.
		/// </summary>
		public void SetSensitivity( float value ) {
			sensitivity = value;
			
			if( value < 0.5f ) {
				float t = value / 0.5f;
				tiltMultiplier = Mathf.Lerp( 0.5f, 1f, t );
			} else {
				float t = ( value - 0.5f ) / ( 1f - 0.5f );
				tiltMultiplier = Mathf.Lerp( 1f, MAX_TILT_SENSITIVITY, t );
			}
		}
		
		private float		calibrateWidth;
		private Rect 		accelArea;
		private bool		autoThrottle;
		public bool GetAutoThrottle() {
			return autoThrottle;
		}
		protected void SetAutoThrottle( bool value ) {
			autoThrottle = value;
		}
		private bool		tiltCamera;
		public bool GetTiltCamera() {
			return tiltCamera;
		}
		protected void SetTiltCamera( bool value ) {
			tiltCamera = value;
		}
		private bool		tiltSteering;
		public bool GetTiltSteering() {
			return tiltSteering;
		}
		protected void SetTiltSteering( bool value ) {
			tiltSteering = value;
		}
        
        /// <summary>
        /// Any missing key defaults to true, or to 0.5 for sensitivity. Flags compare against
        /// true.ToString(), "True", so any other spelling reads as false. float.Parse throws if the
        /// stored sensitivity is not a number.
        /// </summary>
        public void LoadSettings() {
			XmlDictionary controls = State.GetState<global::Client.Screens.ProfileController>().Config().Controls;
			string val;
			
			if( controls.TryGetValue( AutoThrottleKey, out val ) )
				this.SetAutoThrottle( val == true.ToString() );
			else
				this.SetAutoThrottle( true );
			
			if( controls.TryGetValue( TiltSteeringKey, out val ) )
				this.SetTiltSteering( val == true.ToString() );
			else
				this.SetTiltSteering( true );
			
			if( controls.TryGetValue( TiltCameraKey, out val ) )
				this.SetTiltCamera( val == true.ToString() );
			else
				this.SetTiltCamera( true );
			
			if( controls.TryGetValue( TiltSensitivityKey, out val ) )
				this.SetSensitivity( float.Parse( val ) );
			else
				this.SetSensitivity( DEFAULT_TILT_SENSITIVITY );
			
			// The touch regions depend on the flags just set, so they are rebuilt afterwards.
			Reset();
		}
		
		/// <summary>
		/// A null stream returns before any input is read, so previousValues is not updated for
		/// that frame.
		/// </summary>
		public void Update ( ref global::GameServer.EventStream keyEvents, int frame ) {
			if( keyEvents == null )
				return;
			
			// After the player finishes, all controls are forced to 0, so release events still go
			// out once.
			if( raceState.CurrentTrack().PlayerSkier.HasFinished() ) {
				for( int i = 0; i < (int) Controls.QUANTITY; ++i )
					currentValues[ i ] = 0;
			} else {
				if( Application.platform == RuntimePlatform.IPhonePlayer ||
					Application.platform == RuntimePlatform.Android ) {
					ReadTouch();
				} else {
			    	ReadKeyboard();
				}
			}
			
			if( !sentInitialState ) {
				sentInitialState = true;
				
				for( int i = 0; i < (int) Controls.QUANTITY; ++i )
					keyEvents.AddEvent( frame, i, currentValues[ i ] );
			} else {
				for( int i = 0; i < (int) Controls.QUANTITY; ++i ) {
					if( currentValues[ i ] != previousValues[ i ] )
						keyEvents.AddEvent( frame, i, currentValues[ i ] );
				}
			}
			
			// previousValues is the baseline for the next frame's change check.
			currentValues.CopyTo( previousValues, 0 );
		}
		
		/// <summary>
		/// Up takes precedence over Down, and Left over Right, when both keys are held.
		/// </summary>
		protected void ReadKeyboard () {
			// forward/reverse
			currentValues[ (int) Controls.THROTTLE ] = ( Input.GetKey( KeyCode.UpArrow ) )
				? 1.0f
				: ( ( Input.GetKey( KeyCode.DownArrow ) )
					? -1.0f
					: 0.0f );
			
			// steering
			float steerVal = 0;
			if( Input.GetKey( KeyCode.LeftArrow ) )
				steerVal = -1;
			else if( Input.GetKey( KeyCode.RightArrow ) )
				steerVal = 1;
			currentValues[ (int) Controls.STEERING ] = steerVal;
			
			// jump
			currentValues[ (int) Controls.JUMP ] = ( Input.GetKey( KeyCode.Space ) )
				? 1.0f
				: 0.0f;
			
			// quickcp
			currentValues[ (int) Controls.QUICKCP ] = ( Input.GetKey( KeyCode.F5 ) )
				? 1.0f
				: 0.0f;
		}
		
		protected void ReadTouch () {
			float		throttleAxis	= 0.0f;
			float		steeringAxis	= 0.0f;
			
			// With auto throttle on, throttle is full forward unless a reverse finger is down.
			if( this.GetAutoThrottle() ) {
				throttleAxis = 1.0f;
			}
			
			for( int i = 0; i < Input.touchCount; ++i ) {
				Touch	touch			= Input.GetTouch( i );
				Vector2	pos				= touch.position;
				int		fingerId		= touch.fingerId;
				
				// remove finger that lifted off screen
				if( touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled ) {
					if( fingerId == steerFingerId ) {
						steerFingerId	= -1;
						IsSteering	= false;
						
						steerStartPosition	= Vector2.zero;
					} else if( fingerId == reverseFingerId )
						reverseFingerId	= -1;
					  else if( fingerId == accelFingerId )
						accelFingerId	= -1;
					
					continue; // don't need to process lifted-off touch point
				}
				
				// A finger keeps its role while it stays down. A new finger claims a role only in
				// the frame it begins inside that role's area, and reverse is checked before
				// accel.
				if( fingerId == reverseFingerId || ( touch.phase == TouchPhase.Began && reverseArea.Contains( pos ) ) )
					reverseFingerId	= touch.fingerId;
				else if( fingerId == accelFingerId || ( touch.phase == TouchPhase.Began && accelArea.Contains( pos ) ) )
					accelFingerId = fingerId;
				  	
				if( !this.GetTiltSteering() ) {
					if( fingerId == steerFingerId || ( touch.phase == TouchPhase.Began && steerArea.Contains( pos ) ) ) {
						// Override accel finger if finger began inside throttle/steering area
						steerFingerId	= fingerId;
						
						// Position is normalised to 0..1 of the screen size, so steering
						// deflection is measured as a fraction of screen width.
						steerPosition	= pos;
						steerPosition.x = steerPosition.x / Screen.width;
						steerPosition.y = steerPosition.y / Screen.height;
						
						// Keep finger inside throttle/steering area
						if( pos.x < TouchMarginX * 0.5f ) {
							pos.x = TouchMarginX * 0.5f;
						}
						
						// On the touch-down frame only the anchor is stored, so steeringAxis stays
						// 0 until the finger moves.
						if( touch.phase == TouchPhase.Began ) {
							steerStartPosition	= pos;
							steerStartPosition.x = steerStartPosition.x / Screen.width;
							steerStartPosition.y = steerStartPosition.y / Screen.height;
							
							IsSteering = true;
						} else {
							// Deflection is divided by half the calibrate width, shaped by power
							// 1.5 with its sign kept, and clamped to ±1. Example: on a
							// 1000-pixel-wide screen, calibrateLength is 0.1, so a 50-pixel drag
							// gives 0.5 and then about 0.354; drags of 100 pixels or more give ±1.
							float	calibrateLength	= calibrateWidth * 0.5f;
							float	length			= steerPosition.x - steerStartPosition.x;
							float	val				= length / calibrateLength;
							
							bool	sign			= val < 0;
							
							val *= ( sign ) ? -1 : 1;
							val = global::Persistence.MathUtil.Pow( val, 1.5f );
							val *= ( sign ) ? -1 : 1;
							
							val = ( val <=  1.0f )
								? val
								: 1.0f;
							val = ( val >= -1.0f )
								? val
								: -1.0f;
	
							steeringAxis = val;
						}
					}
				}
			}
			
			// Reverse overrides acceleration and auto throttle.
			if( reverseFingerId != -1 )
				throttleAxis = -1.0f;
			else if( accelFingerId != -1 )
				throttleAxis = 1.0f;
			
			if( this.GetTiltSteering() ) {
				// Scaling by sensitivity happens before the 0.1 dead zone, so a higher
				// tiltMultiplier shrinks the tilt angle that reads as zero. For example, with
				// acceleration.y = -0.1 and a multiplier of 1, the result is 0.2.
				steeringAxis = -Input.acceleration.y * 2.0f * tiltMultiplier;
				
				float steeringDeadZone = 0.1f;
				if( Math.Abs( steeringAxis ) < steeringDeadZone ) {
					steeringAxis = 0;
				}
				steeringAxis = Math.Min( steeringAxis, 1 );
				steeringAxis = Math.Max( steeringAxis, -1 );
			}
			
			if( !useMedianFilter ) {
				currentValues[ (int) Controls.THROTTLE ]	= throttleAxis;
				currentValues[ (int) Controls.STEERING ]	= steeringAxis;
			} else {
				// calculate median of throttle values over time to filter out hand jitters
				throttleSamples[ +medianIndex ] = throttleAxis;
				steeringSamples[ +medianIndex ] = steeringAxis;
				
				++medianIndex;
				if( medianIndex >= steeringSamples.Length )
					medianIndex = 0;
				
				float throttleMedian = 0;
				float steeringMedian = 0;
				for( int i = 0; i < steeringSamples.Length; ++i ) {
					throttleMedian	+= throttleSamples[ i ];
					steeringMedian	+= steeringSamples[ i ];
				}
				
				currentValues[ (int) Controls.THROTTLE ]	= throttleMedian / steeringSamples.Length;
				currentValues[ (int) Controls.STEERING ]	= steeringMedian / steeringSamples.Length;
			}
		}
		
		/// <summary>
		/// Areas are built from the current screen size. A zero-sized Rect takes no touches, which
		/// turns off that role's touch claim.
		/// </summary>
		private void Reset() {
			float uiY = Screen.height * 0.8f;
			
			// With tilt steering, the screen split is reverse and accel, or all reverse when auto
			// throttle is on. Without it, steering takes the left half and the right half holds
			// reverse, or reverse and accel stacked.
			if( this.GetTiltSteering() ) {
				steerArea = new Rect( 0, 0, 0, 0 );
				if( this.GetAutoThrottle() ) {
					reverseArea = new Rect( 0, 0, Screen.width, uiY );
					accelArea = new Rect( 0, 0, 0, 0 );
				} else {
					reverseArea = new Rect( 0, 0, Screen.width * 0.5f, uiY );
					accelArea = new Rect( Screen.width * 0.5f, 0, Screen.width * 0.5f, uiY );
				}
		    } else {
				steerArea = new Rect( 0, 0, Screen.width * 0.5f, uiY );
				calibrateWidth = tiltCalibrateDistance / Screen.width;
				
				if( this.GetAutoThrottle() ) {
					accelArea = new Rect( 0, 0, 0, 0 );
					reverseArea = new Rect( Screen.width * 0.5f, 0, Screen.width * 0.5f, uiY );
				} else {
					reverseArea = new Rect( Screen.width * 0.5f, uiY * 0.5f, Screen.width * 0.5f, uiY * 0.5f );
					accelArea = new Rect( Screen.width * 0.5f, 0, Screen.width * 0.5f, uiY * 0.5f );
				}
			}
		}
	}

}
