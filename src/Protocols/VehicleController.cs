/*
 * Simulates a four-wheel vehicle on top of a physics body. VehicleController caches the body's
 * pose each step, places the vehicle on the ground, tracks how long wheels have been off the
 * ground, and fills a ControlState snapshot, which is created lazily, from the engine, the
 * gearbox, the wheels and the contact load gathered since the last update. For each grounded
 * wheel, TireForceModel.CalculateForces steers the wheel's frame, measures the contact-patch
 * velocity, updates the slip angle and the slip ratio in that order, and then turns them into a
 * grip-limited force. Wheel.AddSlipWork pushes that force into the body and feeds the resulting
 * torque back into the wheel's spin, which UpdateRotation integrates. VehicleParameters holds
 * tuning defaults and speed-blended steering ranges.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using b;
using GameServer;
using Persistence;
using Protocols;
using Tuning;

namespace Protocols
{
	public class VehicleController
	{
		protected const float SteerScale = 1.2f;

		protected const int RearAxleIndex = 2;

		private const int WheelCount = 4;

		protected const int WheelSlots = 4;

		/// <summary>
		/// When set, values are logged as the hex bit pattern of their widened double, which shows
		/// exact bits instead of a rounded decimal.
		/// </summary>
		public bool DebugLogging;

		public bool IsPlaced;

		public bool IsBraking;

		public bool IsHandbraking;

		public bool IsEngineOn;

		public bool IsReversing;

		public bool Disabled;

		public bool LogForces;

		public bool IsSliding;

		public float Throttle;

		public float DistanceTravelled;

		public float Steering;

		public VehicleParameters Parameters;

		/// <summary>
		/// Sum of contact loads added by AccumulateWheelLoads since the last Update; Update copies
		/// it into the snapshot and then clears it.
		/// </summary>
		protected float AccumulatedLoad;

		protected float DriveTorque;

		protected EngineWheel Engine;

		protected AutomaticTransmission Transmission;

		private float pendingForce;

		private int stepIndex;

		/// <summary>
		/// Seconds since any wheel was last grounded; it stays 0 while at least one wheel touches
		/// the ground.
		/// </summary>
		protected float TimeSinceAnyContact;

		/// <summary>
		/// Seconds since all four wheels were last grounded at the same time; it grows as soon as
		/// one wheel lifts off.
		/// </summary>
		protected float TimeSinceAllContact;

		protected SpinLimiter SpinLimit;

		protected ControlState Snapshot;

		private PositionSample position;

		private Transform3D transform;

		private PhysicsObject body;

		private PhysicsWorld world;

		public float SpeedFactor = 1f;

		public Brake[] BrakeUnits = new Brake[4];

		public Wheel[] Wheels = new Wheel[4];

		protected DifferentialDrive[] Differentials = new DifferentialDrive[2];

		protected ClutchModel[] Clutches = new ClutchModel[2];

		/// <summary>
		/// Sum of contact-point speeds gathered by AccumulateWheelLoads, cleared by Update and by
		/// Reset.
		/// </summary>
		private float accumulatedMomentum = 1f;

		protected float ForceScale = 1f;

		protected bool controlEnabled = true;

		private int substepCount = 1;

		private Wheel.WheelSample[,] wheelSamples = new Wheel.WheelSample[4, 2];

		private Wheel.WheelSample[] blendedSamples = new Wheel.WheelSample[4];

		public PositionSample GetPosition()
		{
			return position;
		}

		private void SetPosition(PositionSample value)
		{
			position = value;
		}

		public Transform3D GetTransform()
		{
			return transform;
		}

		private void SetTransform(Transform3D value)
		{
			transform = value;
		}

		/// <summary>
		/// Treats the forward speed as metres per second, so the factor is 3600/1000 = 3.6; for
		/// example, 10 m/s gives 36 km/h.
		/// </summary>
		public float SpeedKmh()
		{
			return ComputeSpeed() * 60f * 60f / 1000f;
		}

		public int CurrentGear()
		{
			return Transmission.gear;
		}

		public ControlState GetState()
		{
			return GetOrCreateState();
		}

		public bool IsEnabled()
		{
			return !Disabled;
		}

		public void SetEnabled(bool enabled)
		{
			Disabled = !enabled;
		}

		public bool HasControl()
		{
			return controlEnabled;
		}

		public PhysicsObject GetBody()
		{
			return body;
		}

		protected void SetBody(PhysicsObject value)
		{
			body = value;
		}

		public PhysicsWorld GetWorld()
		{
			return world;
		}

		protected void SetWorld(PhysicsWorld value)
		{
			world = value;
		}

		public float GetEngineRpm()
		{
			return Engine.engineRpm;
		}

		public VehicleController(PhysicsWorld world)
		{
			SetWorld(world);
		}

		/// <summary>
		/// Finds the ground under target by casting a ray straight down, then moves the body there
		/// with the given rotation and marks it placed. If nothing is hit, it logs an error and
		/// leaves the vehicle untouched, without calling Reset.
		/// </summary>
		public void PlaceOnGround(PositionSample target, Transform3D rotation, PositionSample offset)
		{
			PositionSample start = target;
			// The ray runs from Y = 5000 to Y = -5000 at the target's X and Z, so the target's own
			// height is ignored.
			start.Y = 5000f;
			PositionSample end = start;
			end.Y = 0f - end.Y;
			// The filter skips this vehicle's own body, so the ray cannot hit the car itself.
			PhysicsWorld.BodyFilter filter = IsDifferentBody;
			bool found = GetWorld().Raycast(out RayHit hit, start, end, uint.MaxValue, filter);
			if (!found)
			{
				AppLog.Error("Could not find somewhere to place vehicle on ground", null);
				return;
			}
			// Reset runs before the move, so the body arrives with zero linear and angular
			// velocity and all drivetrain state cleared.
			Reset();
			// The body is lifted one unit above the hit point plus the centre-of-gravity offset,
			// on top of the caller's offset.
			offset += new PositionSample(0f, 1f, 0f) + Parameters.CenterOfGravity;
			GetBody().stateBuffer.SetPositionAndRotation(hit.position + offset, Float4.FromMatrix(rotation));
			IsPlaced = true;
		}

		/// <summary>
		/// Each wheel slot must hold a wheel here, because the loop reads IsGrounded with no null
		/// check. A step with no grounded wheel adds deltaTime to both timers; a step with some but
		/// not all wheels grounded adds it only to TimeSinceAllContact.
		/// </summary>
		protected void UpdateContactTimers(float deltaTime)
		{
			bool anyGrounded = false;
			bool allGrounded = true;
			for (int i = 0; i < 4; i++)
			{
				anyGrounded |= Wheels[i].IsGrounded;
				allGrounded &= Wheels[i].IsGrounded;
			}
			if (anyGrounded)
			{
				TimeSinceAnyContact = 0f;
			}
			else
			{
				TimeSinceAnyContact += deltaTime;
			}
			if (allGrounded)
			{
				TimeSinceAllContact = 0f;
			}
			else
			{
				TimeSinceAllContact += deltaTime;
			}
		}

		/// <summary>
		/// Signed speed along the vehicle's forward axis, taken as the third column of the cached
		/// transform; it is negative when the body moves backwards. It uses the transform cached by
		/// the last Update, so before the first Update it reads a default transform.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public float ComputeSpeed()
		{
			Transform3D current = GetTransform();
			float speed = PositionSample.Dot(GetBody().GetVelocity(), current.GetColumn(2));
			if (DebugLogging)
			{
				AppLog.Log($"speed={BitConverter.DoubleToInt64Bits(speed):X}", null);
			}
			return speed;
		}

		public PositionSample GetVelocity()
		{
			return GetBody().GetVelocity();
		}

		public PositionSample GetNormalizedForward()
		{
			PositionSample result = GetVelocity();
			result.Normalize();
			return result;
		}

		/// <summary>
		/// True when no wheel has touched the ground for at least the given number of seconds; with
		/// 0 it is always true, because the timer never goes below 0.
		/// </summary>
		public bool HasContactFor(float seconds)
		{
			return TimeSinceAnyContact >= seconds;
		}

		/// <summary>
		/// The points and loads lists are read in step, so loads needs at least as many entries as
		/// points; other and normals are not read. The sums add to what earlier calls stored in
		/// this step, until Update clears them.
		/// </summary>
		public void AccumulateWheelLoads(PhysicsObject other, List<PositionSample> points, List<PositionSample> normals, List<float> loads)
		{
			float speedSum = 0f;
			float loadSum = 0f;
			for (int l = 0; l < points.Count; l++)
			{
				PositionSample pointVelocity = GetBody().GetPointVelocity(points[l]);
				speedSum += pointVelocity.Length();
				loadSum += loads[l];
			}
			// For example, two contacts moving at 3 and 4 m/s with loads 100 and 200 add 7 to the
			// momentum sum and 300 to the load sum.
			accumulatedMomentum += speedSum;
			AccumulatedLoad += loadSum;
		}

		public virtual void OnFixedStep(float deltaTime)
		{
		}

		public bool IsDifferentBody(PhysicsObject other, PositionSample point, float distance)
		{
			if (object.ReferenceEquals(other, GetBody()))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Components that were never created are skipped through null checks, but a body must
		/// already be set, because its velocities are zeroed. Subclasses that override this are
		/// expected to call it so the base state is cleared too.
		/// </summary>
		public virtual void Reset()
		{
			DistanceTravelled = 0f;
			accumulatedMomentum = 0f;
			AccumulatedLoad = 0f;
			TimeSinceAnyContact = 0f;
			TimeSinceAllContact = 0f;
			SpeedFactor = 1f;
			Throttle = 0f;
			for (int i = 0; i < 4; i++)
			{
				if (Wheels[i] != null)
				{
					Wheels[i].Reset();
				}
				if (BrakeUnits[i] != null)
				{
					BrakeUnits[i].Reset();
				}
			}
			for (int j = 0; j < 2; j++)
			{
				if (Differentials[j] != null)
				{
					Differentials[j].Reset();
				}
			}
			if (Engine != null)
			{
				Engine.Reset();
			}
			if (Transmission != null)
			{
				Transmission.Reset();
			}
			// Zeroing both linear and angular velocity stops a moving vehicle dead; PlaceOnGround
			// relies on this.
			GetBody().SetVelocity(PositionSample.Zero);
			GetBody().SetAngularVelocity(PositionSample.Zero);
			pendingForce = 0f;
			stepIndex = 0;
			IsSliding = false;
		}

		/// <summary>
		/// A limit of 0 keeps the current limiter, whether one exists or not; there is no way here
		/// to remove one.
		/// </summary>
		public void SetSpinLimit(int limit)
		{
			if (limit != 0)
			{
				SpinLimit = new SpinLimiter(limit);
			}
		}

		public virtual void SetHasControl(bool enabled)
		{
			controlEnabled = enabled;
		}

		/// <summary>
		/// Order matters: the pose is cached first so that anything reading GetTransform during
		/// UpdateState sees this step. The accumulators are cleared last, so loads gathered before
		/// this call land in this snapshot and the next step starts from zero.
		/// </summary>
		public virtual void Update(float timeStep)
		{
			SetPosition(GetBody().stateBuffer.GetCurrentPosition());
			SetTransform(Transform3D.FromRotation(GetBody().stateBuffer.GetCurrentRotation()));
			UpdateState(timeStep);
			accumulatedMomentum = 0f;
			AccumulatedLoad = 0f;
			pendingForce = 0f;
			stepIndex = -1;
		}

		/// <summary>
		/// Returns false and does nothing until GetState or GetOrCreateState has created the
		/// snapshot. The snapshot's per-wheel lists must already hold four entries, which
		/// GetOrCreateState guarantees.
		/// </summary>
		protected virtual bool UpdateState(float deltaTime)
		{
			if (Snapshot == null)
			{
				return false;
			}
			if (Engine != null)
			{
				// The snapshot's Speed field receives the engine rpm and SpeedLimit receives the
				// throttle input; the names of the fields don't match the values.
				Snapshot.Speed = Engine.engineRpm;
				Snapshot.SpeedLimit = Engine.throttleInput;
			}
			if (Transmission != null)
			{
				Snapshot.Gear = Transmission.gear;
			}
			float maxForceFactor = 0f;
			for (int i = 0; i < 4; i++)
			{
				Wheel wheel = Wheels[i];
				if (wheel == null)
				{
					continue;
				}
				Snapshot.WheelGrounded[i] = wheel.IsGrounded;
				// A wheel's contact count is written only while it is grounded with contact info;
				// otherwise the entry keeps its last value instead of resetting to 0.
				if (wheel.IsGrounded && wheel.Contact.contactInfo != null)
				{
					Snapshot.WheelIndices[i] = wheel.Contact.contactInfo.contactCount;
				}
				if (wheel.IsActive())
				{
					maxForceFactor = MathUtil.Max(maxForceFactor, MathUtil.Abs(wheel.GetForceFactor()));
				}
			}
			// Torque is the largest absolute force factor among sliding wheels. For example,
			// factors 0.2 and -0.6 give 0.6; with no sliding wheel it stays 0.
			Snapshot.Torque = maxForceFactor;
			Snapshot.Momentum = accumulatedMomentum;
			Snapshot.Load = AccumulatedLoad;
			Snapshot.Velocity = GetVelocity();
			return true;
		}

		/// <summary>
		/// Creates the snapshot on first use. The engine must exist by then, because its idle and
		/// redline rpm are copied in once and are not refreshed afterwards.
		/// </summary>
		protected ControlState GetOrCreateState()
		{
			if (Snapshot == null)
			{
				Snapshot = new ControlState();
				Snapshot.RawSpeed = Engine.engineData.idleRpm;
				Snapshot.MaxSpeed = Engine.engineData.redlineRpm;
				// The lists are cleared and refilled with one entry per wheel slot, which lets
				// UpdateState index them by wheel number.
				Snapshot.WheelGrounded.Clear();
				Snapshot.WheelIndices.Clear();
				for (int i = 0; i < Wheels.Length; i++)
				{
					Snapshot.WheelGrounded.Add(false);
					Snapshot.WheelIndices.Add(0);
				}
			}
			return Snapshot;
		}
	}
	/// <summary>
	/// Per-step readout of the vehicle, filled by VehicleController.UpdateState; the two lists are
	/// indexed by wheel slot.
	/// </summary>
	public class ControlState
	{
		public float TotalDistance;

		public float Load;

		public int Gear;

		public float Speed;

		public float RawSpeed;

		public float MaxSpeed;

		public float Momentum;

		public float SpeedLimit;

		public bool Grounded;

		public float Torque;

		public float Ratio;

		public PositionSample Velocity;

		public List<int> WheelIndices = new List<int>();

		public List<bool> WheelGrounded = new List<bool>();
	}
	/// <summary>
	/// Tuning values with defaults; WheelOffsets lists the two front wheels (positive Z) before the
	/// two rear wheels, left before right in each pair.
	/// </summary>
	public class VehicleParameters
	{
		public float BrakeFade;

		public float BrakeFadeRate;

		public PhysicsShape Shifter;

		public float PeakTorque;

		public float IdleRpm;

		public float MaxSpeed;

		public GearTable.SteeringCurve SteeringProfile;

		public VehicleSettings Aero = new VehicleSettings();

		public float MaxBrakeTorque = 5000f;

		public PositionSample ReferenceAxis = PositionSample.Zero;

		public float DragCoefficient = 0.21780002f;

		public float RollingResistance = 0.6f;

		public float AirDensity = 1.2f;

		public float Friction = 0.9f;

		public float MaxEngineForce = 40000f;

		public ClutchSettings Clutch = new ClutchSettings();

		public float Epsilon = 1E-07f;

		public PositionSample CenterOffset = PositionSample.Zero;

		public PositionSample EyePosition = new PositionSample(0f, 1.6f, 0f);

		public float SuspensionTravel = 0.3f;

		public PositionSample CenterOfMassShift = PositionSample.Zero;

		public EngineData Engine = new EngineData();

		public PositionSample LocalOffset = PositionSample.Zero;

		public PositionSample CameraPivot = new PositionSample(0f, 3.1f, 0f);

		public PositionSample AnchorOffset = PositionSample.Zero;

		public PositionSample SeatPosition = new PositionSample(0f, 0.675f, 2.2f);

		public float Mass = 1600f;

		public PositionSample CenterOfGravity = PositionSample.Zero;

		public float MaxSteerAngle = 6f;

		public float MinSteerAngle = 5f;

		public PositionSample RestPosition = PositionSample.Zero;

		public PositionSample PivotPoint = PositionSample.Zero;

		public PositionSample ViewPoint = new PositionSample(0f, 1.6f, 0f);

		public BrakeSettings Brakes = new BrakeSettings();

		public float SpeedScale = 1f;

		public float SteerRangeLow = 35f;

		public float SteerRangeHigh = 10f;

		public float SteerLimitLow = 180f;

		public float SteerLimitHigh = 80f;

		public float SteerSpeedMax = 180f;

		public float SteerSpeedMin = 180f;

		public PositionSample BodySize = new PositionSample(1.9f, 1.32f, 4.8f);

		public GearTable Gears = new GearTable();

		public WheelSettings WheelDefaults = new WheelSettings();

		public PositionSample[] WheelOffsets = new PositionSample[4]
		{
			new PositionSample(-1f, 0f, 1.5f),
			new PositionSample(1f, 0f, 1.5f),
			new PositionSample(-1f, 0f, -1.5f),
			new PositionSample(1f, 0f, -1.5f)
		};

		/// <summary>
		/// Blends from SteerRangeLow at or below SteerSpeedMin to SteerRangeHigh at or above
		/// SteerSpeedMax, along a quarter-sine ease. The two speeds must differ, because their
		/// difference is the divisor; the defaults are equal at 180.
		/// </summary>
		public float GetSteerRangeAngle(float speed)
		{
			float blend = (speed - SteerSpeedMin) / (SteerSpeedMax - SteerSpeedMin);
			blend = MathUtil.Min(1f, blend);
			blend = MathUtil.Max(0f, blend);
			// The sine makes the change steep near the low speed and flat near the high one. For
			// example, with a minimum of 0 and a maximum of 100, speed 50 gives blend 0.5, then
			// sin(pi/4) = 0.707, and the result is 35 * 0.293 + 10 * 0.707, about 17.3.
			blend = MathUtil.Sin(blend * (float)Math.PI / 2f);
			return SteerRangeLow * (1f - blend) + SteerRangeHigh * blend;
		}

		/// <summary>
		/// Same quarter-sine blend as GetSteerRangeAngle, but between SteerLimitLow and
		/// SteerLimitHigh; with the same example speeds, speed 50 gives 180 * 0.293 + 80 * 0.707,
		/// about 109.3.
		/// </summary>
		public float GetSteerLimit(float speed)
		{
			float blend = (speed - SteerSpeedMin) / (SteerSpeedMax - SteerSpeedMin);
			blend = MathUtil.Min(1f, blend);
			blend = MathUtil.Max(0f, blend);
			blend = MathUtil.Sin(blend * (float)Math.PI / 2f);
			return SteerLimitLow * (1f - blend) + SteerLimitHigh * blend;
		}
	}
	/// <summary>
	/// Tire model that holds its slip state from one step to the next: below certain speeds, the
	/// slip angle and the slip ratio follow the patch velocity through relaxation-length lags
	/// instead of being computed directly.
	/// </summary>
	public class TireForceModel : Wheel
	{
		private const float SlipDecay = 0.001f;

		private PositionSample patchLongitudinal;

		public float DifferentialSlipVelocity;

		public float LastLateralVelocity;

		public float LastLongitudinalVelocity;

		private PositionSample patchLateral;

		public float MaxForceMultiplier;

		private TireProfile tireProfile;

		private PositionSample patchVelocity;

		public float SlipState;

		public float SlipDirection;

		public float SlipCurveMultiplier;

		public float LateralSlipIntegral;

		public TireForceModel()
		{
		}

		/// <summary>
		/// The steps run in a fixed order. The steered frame is needed for the patch axes, and both
		/// slip updates read the patch axes and velocity. The updates run even when airborne so
		/// that their state is cleared before the method returns no force.
		/// </summary>
		public override bool CalculateForces(float deltaTime, out PositionSample point, out PositionSample force)
		{
			transform = GetSteeredTransform();
			UpdatePatchVelocity(deltaTime);
			UpdateSlipAngle(deltaTime);
			UpdateSlipRatio(deltaTime);
			if (!IsGrounded)
			{
				point = PositionSample.Zero;
				force = PositionSample.Zero;
				SetActive(false);
				ForceFactor = 0f;
				return false;
			}
			return ComputeTireForces(deltaTime, out point, out force);
		}

		/// <summary>
		/// Returns true only when the base attach succeeds and the settings carry a tire profile.
		/// ComputeTireForces reads that profile without checking it, so a wheel whose attach
		/// returned false must not be given forces.
		/// </summary>
		public override bool Attach(DifferentialDrive differential, WheelSettings settings)
		{
			bool attached = base.Attach(differential, settings);
			if (!attached)
			{
				return false;
			}
			// The radius is applied even if the profile turns out to be missing.
			SetRadius(settings.Radius);
			if (settings.Profile != null)
			{
				tireProfile = settings.Profile;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Because the Wheel constructor calls Reset, this override also runs during construction,
		/// so a new tire already starts with slip multipliers 1.5 and 2.5 and SlipState -1.
		/// </summary>
		public override void Reset()
		{
			patchLateral = PositionSample.Zero;
			patchLongitudinal = PositionSample.Zero;
			patchVelocity = PositionSample.Zero;
			DifferentialSlipVelocity = 0f;
			LastLongitudinalVelocity = 0f;
			LateralSlipIntegral = 0f;
			LastLateralVelocity = 0f;
			SlipDirection = 1f;
			SlipState = -1f;
			SlipCurveMultiplier = 1.5f;
			MaxForceMultiplier = 2.5f;
			base.Reset();
		}

		/// <summary>
		/// Projects the steered side axis (column 0) and forward axis (column 2) onto the contact
		/// plane by removing their component along the normal, then renormalises both. The normal
		/// is assumed to be unit length. Note the parameter order: longitudinal comes before
		/// lateral.
		/// </summary>
		private void ComputePatchAxes(out PositionSample longitudinal, out PositionSample lateral, PositionSample normal)
		{
			Transform3D steered = transform;
			PositionSample side = steered.GetColumn(0);
			float projection = PositionSample.Dot(side, normal);
			side += normal * (0f - projection);
			side.Normalize();
			PositionSample forward = steered.GetColumn(2);
			projection = PositionSample.Dot(forward, normal);
			forward += normal * (0f - projection);
			forward.Normalize();
			lateral = side;
			longitudinal = forward;
		}

		/// <summary>
		/// Friction-ellipse tire model: grip depends on load, the slips are normalised by grip, and
		/// a force curve of the combined slip is split between the two directions. The result is
		/// then capped, and a slide factor is recorded.
		/// </summary>
		private bool ComputeTireForces(float deltaTime, out PositionSample point, out PositionSample force)
		{
			float latStiffness = tireProfile.CorneringStiffness;
			float longStiffness = tireProfile.LongitudinalStiffness;
			float frictionScale = tireProfile.Friction;
			float loadFalloff = tireProfile.LoadFalloff;
			float longGripRatio = tireProfile.LongitudinalGripRatio;
			float curveShapeA = tireProfile.CurveShapeA;
			float curveShapeB = tireProfile.CurveShapeB;
			float slideThreshold = tireProfile.SlideThreshold;
			// Ride height plus the profile's load offset acts as the normal load; it must not be
			// zero, because both normalised slips divide by it.
			float planeReaction = RideHeight + tireProfile.LoadOffset;
			// Grip falls off exponentially with load. With a falloff of 0, muY equals the profile
			// friction; with a load of 2 and a falloff of 0.5 it drops to friction * e^-1, about
			// 0.37 of it.
			float muY = frictionScale * MathUtil.Exp((0f - loadFalloff) * planeReaction);
			float muX = muY * longGripRatio;
			float latForce;
			float longForce;
			// Dividing by the available grip makes 1.0 roughly the slip at which that direction
			// saturates; k is the length of the combined slip vector.
			float normSlipAngle = latStiffness * TanSlipAngle / (muY * planeReaction);
			float normSlipRatio = longStiffness * SlipVelocity / (muX * planeReaction);
			float k2 = normSlipAngle * normSlipAngle + normSlipRatio * normSlipRatio;
			float k = MathUtil.Sqrt(k2);
			if (GetVehicle().DebugLogging)
			{
				AppLog.Log($"muY={BitConverter.DoubleToInt64Bits(muY):X}", null);
				AppLog.Log($"muX={BitConverter.DoubleToInt64Bits(muX):X}", null);
				AppLog.Log($"planeReaction={BitConverter.DoubleToInt64Bits(planeReaction):X}", null);
				AppLog.Log($"TanSlipAngle={BitConverter.DoubleToInt64Bits(TanSlipAngle):X}", null);
				AppLog.Log($"SlipVelocity={BitConverter.DoubleToInt64Bits(SlipVelocity):X}", null);
				AppLog.Log($"normSlipAngle={BitConverter.DoubleToInt64Bits(normSlipAngle):X}", null);
				AppLog.Log($"normSlipRatio={BitConverter.DoubleToInt64Bits(normSlipRatio):X}", null);
				AppLog.Log($"k2={BitConverter.DoubleToInt64Bits(k2):X}", null);
				AppLog.Log($"k={BitConverter.DoubleToInt64Bits(k):X}", null);
			}
			// Near zero combined slip, the curve's direction formula would divide by about zero,
			// so the plain linear stiffness forces are used instead.
			if (k < 0.0001f)
			{
				longForce = longStiffness * SlipVelocity;
				latForce = latStiffness * TanSlipAngle;
				if (GetVehicle().DebugLogging)
				{
					AppLog.Log(string.Concat("longStiff=", longStiffness, " SlipVelocity=", SlipVelocity), null);
					AppLog.Log($"TanSlipAngle={BitConverter.DoubleToInt64Bits(TanSlipAngle):X}", null);
					AppLog.Log($"latForce1={BitConverter.DoubleToInt64Bits(latForce):X}", null);
				}
			}
			else
			{
				float curve = tireProfile.ForceCurve(k, curveShapeA, curveShapeB);
				if (GetVehicle().DebugLogging)
				{
					AppLog.Log($"R={BitConverter.DoubleToInt64Bits(curve):X} SlipCurveMulti={BitConverter.DoubleToInt64Bits(SlipCurveMultiplier):X}", null);
				}
				// The curve value becomes the length of the normalised force vector; longTerm and
				// latTerm only fix its direction, and the lateral part is negated.
				curve *= SlipCurveMultiplier;
				float quarterK2 = k2 / 4f;
				float longTerm = normSlipRatio * (longStiffness + latStiffness * quarterK2);
				float latTerm = normSlipAngle * latStiffness * (1f + quarterK2);
				float scale = curve / MathUtil.Sqrt(longTerm * longTerm + latTerm * latTerm);
				float normFx = scale * longTerm;
				float normFy = (0f - scale) * latTerm;
				latForce = normFy * muY * planeReaction;
				longForce = normFx * muX * planeReaction;
				if (GetVehicle().DebugLogging)
				{
					AppLog.Log($"normFx={BitConverter.DoubleToInt64Bits(normFx):X} muX={BitConverter.DoubleToInt64Bits(muX):X}", null);
				}
			}
			float forceLen2 = latForce * latForce + longForce * longForce;
			// The cap is 85% of longitudinal grip times load. The multiplier scales its square, so
			// the effective cap is maxForce * sqrt(MaxForceMultiplier), about 1.58 times with the
			// default 2.5.
			float maxForce = planeReaction * muX * 0.85f;
			float maxForce2 = maxForce * maxForce;
			maxForce2 *= MaxForceMultiplier;
			if (GetVehicle().DebugLogging)
			{
				AppLog.Log(string.Concat("longForce=", longForce, " k=", k), null);
				AppLog.Log($"longForce={BitConverter.DoubleToInt64Bits(longForce):X}", null);
				AppLog.Log($"forceLen2={BitConverter.DoubleToInt64Bits(forceLen2):X}", null);
				AppLog.Log($"maxForce={BitConverter.DoubleToInt64Bits(maxForce):X}", null);
				AppLog.Log($"MaxForceMulti={BitConverter.DoubleToInt64Bits(MaxForceMultiplier):X}", null);
				AppLog.Log($"maxForce2={BitConverter.DoubleToInt64Bits(maxForce2):X}", null);
			}
			// The slide state is cleared on every call and set again only when k exceeds the
			// threshold.
			SetActive(false);
			ForceFactor = 0f;
			// Scaling both components by the same ratio keeps the force's direction while bringing
			// its length down to the cap; tiny caps (1e-5 or less) skip the scaling.
			if (maxForce2 <= forceLen2 && maxForce2 > 1E-05f)
			{
				float ratio = MathUtil.Sqrt(maxForce2 / forceLen2);
				latForce *= ratio;
				longForce *= ratio;
			}
			// The slide factor grows from 0 at the threshold towards 1. For example, a threshold
			// of 1 with k = 4 gives 1 - 1/4 = 0.75, which VehicleController reports through
			// GetForceFactor.
			if (MathUtil.Abs(k) > slideThreshold)
			{
				float slide = 1f - slideThreshold / MathUtil.Abs(k);
				SetActive(true);
				ForceFactor = slide;
			}
			// The lateral force always points against the patch's sideways velocity, whatever sign
			// latForce has.
			float sign = 1f;
			float lateralDot = PositionSample.Dot(patchVelocity, patchLateral);
			if (lateralDot > 0f)
			{
				sign = -1f;
			}
			PositionSample lateral = patchLateral * MathUtil.Abs(latForce) * sign;
			// The longitudinal force is flipped when the patch moves backwards (SlipDirection -1),
			// so the same slip pushes the other way when reversing.
			PositionSample longitudinal = patchLongitudinal * longForce * (0f - SlipDirection);
			force = lateral + longitudinal;
			if (GetVehicle().LogForces)
			{
				string text = "x=" + BitConverter.DoubleToInt64Bits(force.X).ToString("X") + " y=" + BitConverter.DoubleToInt64Bits(force.Z).ToString("X") + " z=" + BitConverter.DoubleToInt64Bits(force.Y).ToString("X");
				AppLog.Log("forceOut=" + text, null);
			}
			// The force acts at the contact point of the latest ground hit.
			point = Contact.position;
			return true;
		}

		/// <summary>
		/// At 5 m/s or more (speed squared of at least 25), the slip angle comes straight from the
		/// patch velocity. Below that, a relaxation-length lag integrates it, which keeps the angle
		/// stable as speed nears zero, where atan2 would swing wildly.
		/// </summary>
		private void UpdateSlipAngle(float deltaTime)
		{
			if (!IsGrounded)
			{
				SlipAngle = 0f;
				TanSlipAngle = 0f;
				LateralSlipIntegral = 0f;
				LastLateralVelocity = 0f;
				return;
			}
			PositionSample lateral = patchLateral;
			PositionSample longitudinal = patchLongitudinal;
			if (GetVehicle().LogForces)
			{
				AppLog.Log($"mVelWorld X={BitConverter.DoubleToInt64Bits(patchVelocity.X),16:X} Y={BitConverter.DoubleToInt64Bits(patchVelocity.Y),16:X} Z={BitConverter.DoubleToInt64Bits(patchVelocity.Z),16:X}", null);
			}
			float lateralSpeed = PositionSample.Dot(lateral, patchVelocity);
			float longitudinalSpeed = PositionSample.Dot(longitudinal, patchVelocity);
			float speedSquared = lateralSpeed * lateralSpeed + longitudinalSpeed * longitudinalSpeed;
			if (GetVehicle().DebugLogging)
			{
				AppLog.Log($"lV={BitConverter.DoubleToInt64Bits(lateralSpeed),16:X}", null);
				AppLog.Log($"lU={BitConverter.DoubleToInt64Bits(longitudinalSpeed),16:X}", null);
				AppLog.Log($"lVt2={BitConverter.DoubleToInt64Bits(speedSquared),16:X}", null);
			}
			// Lateral relaxation length in metres, and a small direct term added on top of the
			// integrated state.
			float relaxationLength = 0.091f;
			float damping = 0.000005f;
			SlipState = -1f;
			// SlipState is set to -1 on every call, before either branch.
			if (speedSquared >= 25f)
			{
				SlipAngle = MathUtil.Atan2(lateralSpeed, longitudinalSpeed);
				TanSlipAngle = MathUtil.Tan(SlipAngle);
				LateralSlipIntegral = 0f;
				if (GetVehicle().DebugLogging)
				{
					AppLog.Log($"SlipAngle={BitConverter.DoubleToInt64Bits(SlipAngle),16:X}", null);
					AppLog.Log($"TanSlipAngle={BitConverter.DoubleToInt64Bits(TanSlipAngle),16:X}", null);
				}
				return;
			}
			// When the sideways velocity changes sign, the integrated state is shrunk by a factor
			// of 1000 so that the old deflection does not push against the new direction.
			if (MathUtil.SignsDiffer(LastLateralVelocity, lateralSpeed))
			{
				LateralSlipIntegral *= SlipDecay;
			}
			LastLateralVelocity = lateralSpeed;
			float absLongitudinal = MathUtil.Abs(longitudinalSpeed);
			// First-order lag whose time constant shrinks as forward speed grows. For example, a
			// lateral speed of 0.5, a forward speed of 2, a state of 0 and dt = 0.01 give delta =
			// 0.5 / 0.091, about 5.49, so the state becomes about 0.055.
			float delta = lateralSpeed / relaxationLength - absLongitudinal / relaxationLength * LateralSlipIntegral;
			LateralSlipIntegral += delta * deltaTime;
			// The tangent is clamped to plus or minus 10, which limits the slip angle to about
			// plus or minus 84 degrees.
			TanSlipAngle = LateralSlipIntegral + damping * delta;
			TanSlipAngle = MathUtil.Min(10f, TanSlipAngle);
			TanSlipAngle = MathUtil.Max(-10f, TanSlipAngle);
			SlipAngle = MathUtil.Atan(TanSlipAngle);
			if (GetVehicle().DebugLogging)
			{
				AppLog.Log($"lDelta={BitConverter.DoubleToInt64Bits(delta):X}", null);
				AppLog.Log($"TanSlipAngle={BitConverter.DoubleToInt64Bits(TanSlipAngle),16:X}", null);
				AppLog.Log($"SlipAngle={BitConverter.DoubleToInt64Bits(SlipAngle),16:X}", null);
			}
		}

		/// <summary>
		/// Uses the direct slip ratio when the patch covers more than half a relaxation length per
		/// step. Otherwise a relaxation lag integrates the difference between patch and wheel
		/// surface speed, which avoids dividing by a patch speed near zero.
		/// </summary>
		private void UpdateSlipRatio(float deltaTime)
		{
			if (!IsGrounded)
			{
				SlipVelocity = 0f;
				DifferentialSlipVelocity = 0f;
				return;
			}
			PositionSample longitudinal = patchLongitudinal;
			if (GetVehicle().DebugLogging)
			{
				AppLog.Log(string.Concat("mVelWorld=", patchVelocity, " mPatchLong=", patchLongitudinal), null);
			}
			float patchSpeed = PositionSample.Dot(patchVelocity, longitudinal);
			float wheelSpeed = AngularVelocity * GetRadius();
			if (patchSpeed < 0f)
			{
				SlipDirection = -1f;
			}
			else
			{
				SlipDirection = 1f;
			}
			float relaxationLength = 0.11f;
			// For example, a patch speed of 10 with dt = 0.01 gives 10 * 0.01 / 0.11, about 0.91
			// steps, so the direct branch runs. At that dt, the lag takes over below about 5.5
			// m/s.
			float relaxationSteps = MathUtil.Abs(patchSpeed) * deltaTime / relaxationLength;
			if (relaxationSteps > 0.5f)
			{
				// Ratio of wheel surface speed to ground speed, minus one, clamped to plus or
				// minus 10, with the sign flipped. For example, a wheel at 11 on a patch at 10
				// gives 0.1, which is stored as SlipVelocity -0.1.
				float slipRatio = wheelSpeed / patchSpeed - 1f;
				slipRatio = MathUtil.Max(-10f, slipRatio);
				slipRatio = MathUtil.Min(10f, slipRatio);
				SlipVelocity = 0f - slipRatio;
				if (GetVehicle().DebugLogging)
				{
					AppLog.Log(string.Concat(new object[] { "SlipVelocity=", SlipVelocity, " lLongWheelSpeed=", wheelSpeed, "lLongPatchSpeed=", patchSpeed }), null);
				}
				return;
			}
			if (GetVehicle().DebugLogging)
			{
				AppLog.Log(string.Concat(new object[] { "LastLongVel=", LastLongitudinalVelocity, " lLongPatchSpeed=", patchSpeed, " DifferentialSlipVelocity=", DifferentialSlipVelocity }), null);
			}
			// When the patch reverses direction, the integrated slip changes sign and is shrunk by
			// a factor of 1000.
			if (MathUtil.SignsDiffer(LastLongitudinalVelocity, patchSpeed))
			{
				DifferentialSlipVelocity = (0f - DifferentialSlipVelocity) * SlipDecay;
			}
			LastLongitudinalVelocity = patchSpeed;
			float delta;
			// The two branches mirror the same lag for backward and forward motion, so the state
			// relaxes towards the speed difference divided by the patch speed, whichever way the
			// patch is moving.
			if (patchSpeed < 0f)
			{
				delta = (0f - patchSpeed + wheelSpeed) / relaxationLength + patchSpeed / relaxationLength * DifferentialSlipVelocity;
			}
			else
			{
				delta = (patchSpeed - wheelSpeed) / relaxationLength - patchSpeed / relaxationLength * DifferentialSlipVelocity;
			}
			DifferentialSlipVelocity += delta * deltaTime;
			DifferentialSlipVelocity = MathUtil.Max(-10f, DifferentialSlipVelocity);
			DifferentialSlipVelocity = MathUtil.Min(10f, DifferentialSlipVelocity);
			SlipVelocity = DifferentialSlipVelocity;
		}

		/// <summary>
		/// Velocity of the body at the wheel's world anchor, together with the contact-plane axes;
		/// the slip updates that follow read both.
		/// </summary>
		private void UpdatePatchVelocity(float deltaTime)
		{
			if (!IsGrounded)
			{
				patchLateral = PositionSample.Zero;
				patchLongitudinal = PositionSample.Zero;
				patchVelocity = PositionSample.Zero;
				return;
			}
			PositionSample anchor = WorldAnchor;
			patchVelocity = GetVehicle().GetBody().GetPointVelocity(anchor);
			ComputePatchAxes(out patchLongitudinal, out patchLateral, Contact.normal);
		}
	}
	/// <summary>
	/// Base wheel: it holds spin, contact and slip state, returns no force, and turns applied
	/// forces into spin torque. TireForceModel supplies the real forces.
	/// </summary>
	public class Wheel : DriveNode
	{
		public float RollAngle;

		public float AngularVelocity;

		public RayHit Contact;

		public bool IsGrounded;

		public PositionSample LastPosition;

		public PositionSample WorldAnchor;

		public float SlipAngle;

		public float SlipVelocity;

		public float RideHeight;

		public float TanSlipAngle;

		private DifferentialDrive differential;

		protected float ForceFactor;

		protected Transform3D transform;

		private WheelSettings settings;

		private float radius;

		private bool active;

		public WheelSettings GetSettings()
		{
			return settings;
		}

		protected void SetSettings(WheelSettings value)
		{
			settings = value;
		}

		public float GetRadius()
		{
			return radius;
		}

		protected void SetRadius(float value)
		{
			radius = value;
		}

		/// <summary>
		/// The force factor reads as 0 unless the wheel was marked sliding in the latest force
		/// step.
		/// </summary>
		public float GetForceFactor()
		{
			return (!IsActive()) ? 0f : ForceFactor;
		}

		public bool IsActive()
		{
			return active;
		}

		protected void SetActive(bool value)
		{
			active = value;
		}

		/// <summary>
		/// The virtual Reset call dispatches to the most derived override, so a subclass's Reset
		/// runs here before the subclass constructor body.
		/// </summary>
		public Wheel()
		{
			Reset();
		}

		public override bool Detach()
		{
			differential = null;
			return base.Detach();
		}

		public override void Reset()
		{
			AngularVelocity = 0f;
			RollAngle = 0f;
			SlipAngle = 0f;
			TanSlipAngle = 0f;
			SlipVelocity = 0f;
			RideHeight = 0f;
			SetActive(false);
			ForceFactor = 0f;
			base.Reset();
		}

		/// <summary>
		/// Applies the force to the vehicle body at the contact point, then turns it into spin. The
		/// lever arm from LastPosition to the point, crossed with the force and projected on the
		/// wheel's side axis, is added to Torque, which UpdateRotation consumes.
		/// </summary>
		public virtual bool AddSlipWork(PositionSample point, PositionSample force)
		{
			base.GetVehicle().GetBody().AddForceAtPosition(force, point);
			Transform3D steered = transform;
			PositionSample axis = steered.GetColumn(0);
			PositionSample lastPosition = LastPosition;
			PositionSample offset = point - lastPosition;
			PositionSample torque = PositionSample.Cross(offset, force);
			float amount = PositionSample.Dot(torque, axis);
			Torque += amount;
			return true;
		}

		public virtual bool CalculateForces(float deltaTime, out PositionSample point, out PositionSample force)
		{
			point = PositionSample.Zero;
			force = PositionSample.Zero;
			return false;
		}

		/// <summary>
		/// Wheels with no differential attached never steer.
		/// </summary>
		public float GetSteerAngle()
		{
			if (differential == null)
			{
				return 0f;
			}
			return differential.ComputeSteerAngle();
		}

		/// <summary>
		/// Turns the vehicle frame about the world up axis by the steer angle; with an angle of 0
		/// the frame is returned unchanged.
		/// </summary>
		protected Transform3D GetSteeredTransform()
		{
			Transform3D vehicleTransform = base.GetVehicle().GetTransform();
			float angle = GetSteerAngle();
			return angle != 0f ? Transform3D.FromAxisAngle(PositionSample.Up, GetSteerAngle()) * vehicleTransform : vehicleTransform;
		}

		/// <summary>
		/// The drive must not be null: it becomes the parent, and its vehicle is the one the wheel
		/// attaches to. Damping and stiffness come from the new settings.
		/// </summary>
		public virtual bool Attach(DifferentialDrive drive, WheelSettings wheelSettings)
		{
			differential = drive;
			SetSettings(wheelSettings);
			Parent = drive;
			SetDamping(GetSettings().Damping);
			SetStiffness(GetSettings().Stiffness);
			return base.AttachTo(differential.GetVehicle());
		}

		/// <summary>
		/// Torque is scaled by the inverse stiffness and inverse damping to get the change in
		/// angular velocity, and the roll angle is then integrated from the updated velocity.
		/// </summary>
		public void UpdateRotation(float deltaTime)
		{
			AngularVelocity += Torque * base.GetInverseStiffness() * base.GetInverseDamping() * deltaTime;
			RollAngle += AngularVelocity * deltaTime;
			AngularSpeed = AngularVelocity;
			// Adding a full turn between two remainder operations folds the angle back into a
			// single turn, so RollAngle stays bounded however long the wheel spins.
			RollAngle = MathUtil.Remainder(MathUtil.Remainder(RollAngle, (float)Math.PI * 2f) + (float)Math.PI * 2f, (float)Math.PI * 2f);
		}

		private float GetSurfaceSpeed()
		{
			return AngularVelocity * GetRadius();
		}

		public struct WheelSample
		{
			public float Compression;

			public PositionSample Direction;

			public PositionSample Force;

			public bool IsContact;

			public float Speed;

			public float Torque;

			/// <summary>
			/// Linear blend: weight 0 gives from and weight 1 gives to. For example, speeds 4 and 8
			/// at weight 0.25 give 5. Direction is renormalised after blending, and IsContact is
			/// left as it was.
			/// </summary>
			public void Blend(WheelSample from, WheelSample to, float weight)
			{
				Speed = from.Speed * (1f - weight) + to.Speed * weight;
				Compression = from.Compression * (1f - weight) + to.Compression * weight;
				Torque = from.Torque * (1f - weight) + to.Torque * weight;
				Force = from.Force * (1f - weight) + to.Force * weight;
				Direction = from.Direction * (1f - weight) + to.Direction * weight;
				Direction.Normalize();
			}
		}
	}
}
