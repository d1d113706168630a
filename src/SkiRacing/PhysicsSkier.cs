/*
 * Simulates a skier sliding down a spline-defined track in fixed physics steps, and scores
 * checkpoints, gates, crashes, jumps and top speed into the race result. StepPhysics drives each
 * step through UpdateTrackPreviousDistance. That method derives the inputs, integrates speed and
 * heading on the slope surface, moves the position and snaps it to the ground with a vertical
 * raycast, then checks collisions, gates and checkpoint timing in that order. Several fields are
 * shared between these stages: mRayHit from the ground raycast feeds the collision check, and
 * Heading, Velocity and speed are rewritten by both integration and ground snapping. When the race
 * result already holds recorded states, each step compares the live position with them; otherwise
 * positions are recorded. Body, interpolation and shadow state are then updated from the physics
 * for rendering.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Magic.Game.Common.User;

using Client.Screens;
using GameServer;
using Persistence;
using Protocols;

namespace SkiRacing
{
    /// <summary>
    /// Status moves from STARTANIMATION to STARTING to RACING, then to CRASHING or FINISHED.
    /// SetRaceFinished and SkierAudio compare statuses by their enum order.
    /// </summary>
    public class PhysicsSkier : Skier
    {
		#region Algorithm constants
        /// <summary>
        /// Standing and fully crouched body heights; ApplyPose lerps between them by Pose.Crouch().
        /// </summary>
        private const float UprightHeight = 1.5f;
        private const float TuckedHeight = 1.1f;
        protected const int InitialIndex = 0;
        protected const int StepIndex = 1;
        protected const float CarveSpeedFactor = 1.4f;
        protected const float SlopeFactor = 0.6f;
        /// <summary>
        /// Air-friction coefficients for accelerating, gliding and braking; IntegrateMotion divides
        /// the chosen one by FrictionScale.
        /// </summary>
        protected const float SlowFrictionCoefficient = 3f;
        protected const float NormalFrictionCoefficient = 8f;
        protected const float BrakeFrictionCoefficient = 18f;
        /// <summary>
        /// Carve-friction rates. StandingCarveRate also sets how much throttle weakens CarveFactor,
        /// and CarveSmoothing serves as the braking carve rate, the steering scale and the
        /// in-flight drift smoothing rate.
        /// </summary>
        protected const float StandingCarveRate = 0.1f;
        protected const float GlideCarveRate = 0.075f;
        protected const float CarveSmoothing = 0.05f;
        protected const int ReferenceIndexCount = 2;
        protected const float Gravity = 9.81f ;                       // [m/s²]
		protected const float UnitScale = 1f ;
		/// <summary>
		/// Serves both as the distance ahead of a checkpoint at which its hint is announced and as
		/// the divisor of the speed-squared friction term.
		/// </summary>
		protected const float WeatherDistanceBase = 100f ;
		protected const float BeginnerAirfrictionBonus = 0.25f ;
		protected const int MinRecordedSpeed = 10;
		protected const int MaxFlagDistance = 100;
		protected const int MaxFallDistance = 15;
		protected const float MinRandomRatio = 0.33f;
		protected const float SlowSpeedThreshold = 3.0f;
		protected const float HalfTime = 0.5f;
		protected const int AnimationStartSpeed = 5;
		#endregion

        /// <summary>
        /// Track lengths, not times, of each checkpoint in race order, compared against the track
        /// position; the last entry is the finish.
        /// </summary>
        public List<float> CheckpointTimes;
        public float ImpactSpeed;
        /// <summary>
        /// When set, a position whose feature colour is missing or not white counts as off-track
        /// and crashes the skier.
        /// </summary>
        public FeatureMap TrackColorMap;
        /// <summary>
        /// Gates in ascending SplinePosition order; the window search in CheckFlagCollider relies
        /// on that order and reads two neighbouring entries, so at least two are needed.
        /// </summary>
        public List<FlagGate> Flags;
        /// <summary>
        /// Writes per-step inputs and intermediate values to the log as raw bit patterns.
        /// </summary>
        public bool DebugLogging;
        public TrackCurve TrackSurface;
        public bool IsPhysicsReady;
        protected float CarveFactor;
        /// <summary>
        /// Stays -1 until the track position reaches the first air-friction section's Position;
        /// afterwards it indexes the active section.
        /// </summary>
        private int mAirfrictionIndex;
        private XmlAppTrackAirfriction[] mAirfrictionSections;
        protected float BodyHeight;
        protected float CarveForce;
        protected float SpeedFrictionFactor;
        private bool mHasRecordedPositions;
        private XmlAppTrackAirfriction mCurrentAirfriction;
        protected int NextCheckpointIndex;
        protected int NextFlagIndex;
        /// <summary>
        /// Lower index of the two-gate window that CheckFlagCollider tests for side hits;
        /// NextFlagIndex is the gate that must be passed next.
        /// </summary>
        protected int FlagWindowIndex;
        protected int NextTimeSplitIndex;
        protected float FrictionScale;
        protected float CarveScale;
        /// <summary>
        /// Signed height of Position above the ground hit, set by RaycastDirection.
        /// </summary>
        protected float HeightAboveSurface;
        /// <summary>
        /// Result of the last vertical ground raycast; CheckCollisions reads its contact count, so
        /// RaycastDirection must run first in each step.
        /// </summary>
        private RayHit mRayHit;
        protected bool WasAirborne;
        protected float PreviousJumpDistance;
        /// <summary>
        /// Negated vertical part of DriftDirection while grounded; StepPhysics feeds it into
        /// Pose.Lean.
        /// </summary>
        protected float VerticalOffset;
        protected PositionSample Heading;
        /// <summary>
        /// Flight direction blended slowly from velocity while airborne, used as the model's
        /// forward direction in the air.
        /// </summary>
        protected PositionSample SmoothedDriftDirection;
        protected PositionSample Velocity;
        protected PositionSample Position;
        protected PositionSample PreviousPosition;
        protected PhysicManager Manager;
        /// <summary>
        /// Seeded from RaceResult.Credit and queried once per step in IntegrateMotion for the
        /// air-friction jitter.
        /// </summary>
        protected global::b.SpinLimiter RandomSource;
        /// <summary>
        /// True when the last integrated speed exceeded 2; lets RaycastDirection rebuild the
        /// heading at low ground speed.
        /// </summary>
        private bool mHasMomentum;
        private float mAirfrictionFactor;
        private float mSteerInput;
        private float mThrottleInput;
        private bool mPlaySound;
        protected float PreviousDistance;
        protected float SteerAcceleration;
        /// <summary>
        /// Seconds left of the crash pause. While it is positive the skier counts as crashing and
        /// the physics only counts it down.
        /// </summary>
        protected float CrashTimer;
        /// <summary>
        /// Seconds left of the missed-gate slowdown. While it is positive the throttle is forced to
        /// -0.5 and the pose shows that forced throttle.
        /// </summary>
        protected float MissedFlagTimer;
        private bool mIsStopped;
        private bool mIsAirborne;
        private float mDistance;
        private float mSpeed;
        private float mTrackPosition;
        public List<TrackCurveDefaults> Events = new List<TrackCurveDefaults>();
        /// <summary>
        /// Render-side state, lifted by the body height; BodyState holds the ground position
        /// itself.
        /// </summary>
        public StateBuffer InterpolationState = new StateBuffer(true);
        protected PositionSample DriftDirection = PositionSample.Zero;
        protected PositionSample GravityVector = new PositionSample(0f, -Gravity, 0f);
        protected PositionSample SurfaceNormal = new PositionSample(0f, 1f, 0f);
        protected PositionSample SurfacePoint = PositionSample.Zero;
        protected PositionSample AirbornePoint = PositionSample.Zero;

        /// <summary>
        /// Order matters: the race result is cleared before the ski parameters are read from its
        /// settings and before the random source is seeded from its Credit.
        /// </summary>
        public PhysicsSkier(string name, string resourcePath, PhysicsWorld physicsWorld, IRaceResult raceResult, Weather weather,
            PhysicManager physicManager, bool playSound, XmlAppTrackAirfriction[] airfrictionSections)
            : base(name, resourcePath, physicsWorld, raceResult, weather)
        {
            Manager = physicManager;
            mPlaySound = playSound;

            // Key states that already exist mean a replay: StepPhysics then checks positions
            // against them instead of recording new ones.
            if (RaceResult.KeyEvents.GetStates().Count > 0)
            {
                mHasRecordedPositions = true;
            }

            ResetPhysicsState();
            UpdateSkiParameters();

            RandomSource = new global::b.SpinLimiter(RaceResult.Credit);

            SetStopped(false);

            mAirfrictionSections = airfrictionSections;
            // -1 marks that no air-friction section has been entered yet.
            mAirfrictionIndex = -1;
        }

		#region Methods

        public bool IsStopped()
        {
            return mIsStopped;
        }

        protected void SetStopped(bool value)
        {
            mIsStopped = value;
        }

        public bool IsAirborne()
        {
            return mIsAirborne;
        }

        protected void SetAirborne(bool value)
        {
            mIsAirborne = value;
        }

        public float GetDistance()
        {
            return mDistance;
        }

        protected void SetDistance(float value)
        {
            mDistance = value;
        }

	    public PositionSample GetPosition()
		{
			return Position;
		}

	    public PositionSample GetPreviousPosition()
		{
			return PreviousPosition;
		}

	    public float GetSpeed()
	    {
	        return mSpeed;
	    }

	    protected void SetSpeed(float value)
	    {
	        mSpeed = value;
	    }

	    public float GetTrackPosition()
	    {
	        return mTrackPosition;
	    }

	    protected void SetTrackPosition(float value)
	    {
	        mTrackPosition = value;
	    }

        /// <summary>
        /// Crash state is keyed to CrashTimer, not Status, so it ends exactly when the timer runs
        /// out.
        /// </summary>
        protected bool IsCrashing()
        {
            return CrashTimer > 0.0f;
        }

	    /// <summary>
	    /// Places the skier 5 before the next checkpoint at speed 5; for example, with the next
	    /// checkpoint at 400 the run resumes at track length 395. PreviousDistance is set equal, so
	    /// the next split interpolation starts from there.
	    /// </summary>
	    public override void PrepareStart()
	    {
	        SetTrackPosition(CheckpointTimes[NextCheckpointIndex] - 5f);

            PreviousDistance = GetTrackPosition();

            SetSpeed(5f);
            
            FillDetails();
	    }

		/// <summary>
		/// Runs the simulation step first, then records or verifies the position, then updates
		/// lean, throttle and shadow before the base step.
		/// </summary>
		public override void StepPhysics()
		{
		    UpdateTrackPreviousDistance();

		    PositionSample recordedPosition;

		    // Recording mode stores the position every 300 steps. Replay mode compares the
		    // position at each step that has a recorded state and logs both values on a mismatch.
		    if (!mHasRecordedPositions)
            {
                if (PhysicsWorld.stepCount % 300 == 0)
                {
                    RaceResult.KeyEvents.AddState(PhysicsWorld.stepCount, GetPosition());
                }
            }
            else
            {
		        if (RaceResult.KeyEvents.ReadState(PhysicsWorld.stepCount, out recordedPosition))
                {
                    if (recordedPosition != GetPosition())
                    {
                        global::b.AppLog.Error("Physic is asynchron! " + PhysicsWorld.stepCount, null);
                        global::b.AppLog.Error(recordedPosition.ToString(), null);
                        global::b.AppLog.Error(GetPosition().ToString(), null);
                    }
                }
            }

		    ApplyPose(false);

			Pose.Lean = VerticalOffset - mSteerInput;

            // Steering only leans the body when speed exceeds 1.
            float result = VerticalOffset;

            if (GetSpeed() > 1f)
            {
                result += -mSteerInput;
            }

            Pose.Lean = result;
			Pose.Airborne = IsAirborne();

            // For display only: -1 during the first 1.5 s of elapsed time, otherwise the base
            // throttle. While the missed-gate timer runs it is replaced by mThrottleInput, which
            // is the forced -0.5.
            float simulatedThrottle = PhysicsWorld.GetElapsedTime() > 1.5f ? base.GetThrottle() : -1.0f;
            if (MissedFlagTimer > 0.0f)
            {
                simulatedThrottle = mThrottleInput;
            }

            Pose.Throttle = simulatedThrottle;

            if (Shadow != null)
            {
                // The shadow sits 0.15 above the ground hit; its height argument is the height
                // above ground plus the body height.
                PositionSample vector = SurfacePoint;
                vector.Y = vector.Y + 0.15f;
                Shadow.SetSamples(vector, SurfaceNormal, HeightAboveSurface + BodyHeight);
            }

			base.StepPhysics();
		}

	    public override void UpdateTransform(float deltaTime, float interpolation)
        {
            // When BodyState reports a dirty position, the flag is cleared, the pose is reset and
            // the shadow is re-seeded flat on the ground before the model is placed.
            IsPhysicsReady = BodyState.IsPositionDirty();
            if (IsPhysicsReady)
            {
                BodyState.ClearDirty();
                Pose.Reset();
                if (Shadow != null)
                {
                    Shadow.SetSamples(SurfacePoint, SurfaceNormal, 0.0f);
                    Shadow.SetSamples(SurfacePoint, SurfaceNormal, 0.0f);
                }
            }

            // The model follows BodyState, interpolated by the factor the caller passes.
            ModelTransform.position = BodyState.GetInterpolatedPosition(interpolation).ToVector3();
            ModelTransform.rotation = BodyState.GetInterpolatedRotation(interpolation).ToQuaternion();

            base.UpdateTransform(deltaTime, interpolation);

            if (Shadow != null)
            {
                Shadow.UpdateManualBlob(interpolation);
            }
        }

		/// <summary>
		/// Audio is only created when the constructor received playSound true.
		/// </summary>
		public override void InitializeAudio()
		{
			base.InitializeAudio ();

			if(mPlaySound)
			{
				Audio = new SkierAudio(this);
			}
		}

        /// <summary>
        /// While CrashTimer runs, the skier is forced off its feet and the base crash handling is
        /// skipped.
        /// </summary>
        public override void HandleCrashing()
        {
            if (IsCrashing())
            {
                IsStanding = false;
                return;
            }

            base.HandleCrashing();
        }

        /// <summary>
        /// STARTANIMATION lasts one physics step: the next UpdateTrackPreviousDistance sets speed 5
        /// and moves the status to STARTING.
        /// </summary>
        public override void Start()
        {
            base.Start();
            Status = SkierStatus.STARTANIMATION;
        }

        /// <summary>
        /// Drops the given position vertically onto the ground, then overrides the body state with
        /// that ground position and the given rotation.
        /// </summary>
        public void ResetPose(PositionSample position, Float4 rotation)
        {
            PositionSkierAt(position);
            BodyState.SetPosition(Position);
            BodyState.SetRotation(rotation);
        }

	    /// <summary>
	    /// Moves the skier back to Manager.StartPosition at rest; FillDetails rebuilds the heading
	    /// and snaps the pose.
	    /// </summary>
	    public void RestartRun()
        {
            SetTrackPosition(Manager.StartPosition);

            PreviousDistance = GetTrackPosition() ;

            SetSpeed(0.0f);
            
            FillDetails();
        }

		/// <summary>
		/// Stores the seed and restarts the random source with it.
		/// </summary>
		/// <param name="seed"></param>
		public void SetRandomSeed(int seed)
		{
			// Keeping Credit in sync means a later skier built on the same result seeds its random
			// source with the same value.
			RaceResult.Credit = seed;
			RandomSource = new global::b.SpinLimiter(seed);
		}

		/// <summary>
		/// Applies new skier settings and recalculates the ski parameters.
		/// </summary>
		/// <param name="skierSettings">The skier settings.</param>
		public void LoadSkierConfig(SkierSettings skierSettings)
		{
			RaceResult.SetSettings(skierSettings);
			
            UpdateSkiParameters();
		}

	    /// <summary>
	    /// Casts from Y 5000 down to Y -5000 over the destination's X and Z, so the destination's
	    /// own height is ignored. On a hit the skier is placed on the surface with its previous
	    /// position equal to its current one. On a miss the position is left as it was, but
	    /// airborne is still cleared.
	    /// </summary>
	    private void PositionSkierAt(PositionSample destination)
        {
            RayHit raycastHit;
            PositionSample secondRaycastSoure = destination;
            secondRaycastSoure.Y = 5000f;
            PositionSample secondRaycastShifted = secondRaycastSoure;
            secondRaycastShifted.Y = -secondRaycastShifted.Y;

            bool hasHit = PhysicsWorld.Raycast(out raycastHit, secondRaycastSoure, secondRaycastShifted);

            raycastHit.normal.Normalize();

            if (hasHit) // copy from raycast
            {
                Position = raycastHit.position;
                PreviousPosition = Position;
                SurfacePoint = raycastHit.position;
                SurfaceNormal = raycastHit.normal;
                HeightAboveSurface = 0.0f;
            }
            
            SetAirborne(false);
        }

        /// <summary>
        /// Rebuilds the skier at the current track length. The position comes from the spline,
        /// flattened and dropped onto the ground. The heading follows the horizontal chord to the
        /// point 1 further along, and velocity runs along that heading at the current speed. It
        /// also ends any missed-gate slowdown and snaps the pose with ApplyPose(true).
        /// </summary>
        private void FillDetails()
        {
            PositionSample trackPoint = TrackSurface.PositionAtLength(GetTrackPosition());
            trackPoint.Y = 0f;
            PositionSkierAt(trackPoint);

            PositionSample nextTrackPoint = TrackSurface.PositionAtLength(GetTrackPosition() + 1f);
            nextTrackPoint.Y = 0f;

            Heading = nextTrackPoint - trackPoint;
            Heading.Normalize();
            Velocity = Heading * GetSpeed();
            MissedFlagTimer = 0f;

            ApplyPose(true);
        }

        /// <summary>
        /// Returns true when the step ends in a crash. Checks run in order: contact from the ground
        /// raycast, reverse speed below -5, off-track colour, a forward ray, then gate sides.
        /// </summary>
        private bool CheckCollisions()
        {
            if (mRayHit.contactInfo.contactCount == 1)
            {
                ImpactSpeed = Velocity.Length();
                JustCrash();
                return true;
            }

            if (GetSpeed() < -5f)
            {
                Velocity = PositionSample.Zero;
                JustCrash();
                return true;
            }

            if (TrackColorMap != null)
            {
                Color trackColor;
                bool hasColor = TrackColorMap.GetFeature(Position, out trackColor, false);
                if (!hasColor || trackColor != Color.white)
                {
                    JustCrash();
                    return true;
                }
            }

            RayHit raycastHit;
            PositionSample lift = new PositionSample(0f, 0.5f, 0f);
            // The forward ray starts at the previous position and ends ahead of the new one, both
            // lifted 0.5. It runs along velocity, or along heading below speed 1. Look-ahead grows
            // linearly from 1 at rest to 5 at speed 20 and above; for example, speed 10 gives
            // ratio 0.5 and 1 + 4 × 0.5 = 3.
            PositionSample rayStart = PreviousPosition + lift;
            float velocity = Velocity.Length();
            PositionSample direction = velocity >= 1f ? Velocity : Heading;
            direction.Normalize();

            float lookAheadRatio = velocity / 20f;
            lookAheadRatio = MathUtil.Min(1f, lookAheadRatio);
            lookAheadRatio = MathUtil.Max(0f, lookAheadRatio);
            float lookAhead = 1f + 4f * lookAheadRatio;

            PositionSample rayEnd = Position + direction * lookAhead;
            rayEnd += lift;

            // The track collision object is enabled only for the duration of this raycast and
            // disabled again right after.
            Manager.TrackPhysics.Collections["trackColl"][0].SetIsActive(true);
            bool hasHit = PhysicsWorld.Raycast(out raycastHit, rayStart, rayEnd);
            Manager.TrackPhysics.Collections["trackColl"][0].SetIsActive(false);

            if (hasHit && raycastHit.contactInfo.contactCount == 1)
            {
                ImpactSpeed = Velocity.Length();
                JustCrash();
                return true;
            }

            return CheckFlagCollider();
        }

        /// <summary>
        /// Slides FlagWindowIndex to the gate at or just behind the track position, then tests that
        /// gate and the next for a side or parallel hit. Example: gates at 50, 100 and 150 with
        /// position 120 move the window from 0 to 1 and test gates 100 and 150. The forward loop
        /// stops at Count - 2 so that index + 1 stays valid. A skier who is already crashing counts
        /// as a hit without moving the window.
        /// </summary>
        private bool CheckFlagCollider()
        {
            if (IsCrashing())
            {
                return true;
            }

            var checkpointIndex = FlagWindowIndex;

            while (checkpointIndex < Flags.Count - 2 && Flags[checkpointIndex + 1].SplinePosition < GetTrackPosition())
            {
                checkpointIndex++;
            }

            while (checkpointIndex > 0 && Flags[checkpointIndex].SplinePosition > GetTrackPosition())
            {
                checkpointIndex--;
            }

            FlagWindowIndex = checkpointIndex;

            for (int i = 0; i < 2; i++)
            {
                FlagGate flag = Flags[FlagWindowIndex + i];
                FlagGate.GateCrossing crossing;
                if (flag.Intersect(this, out crossing))
                {
                    switch (crossing)
                    {
                        case FlagGate.GateCrossing.Edge:
                        case FlagGate.GateCrossing.Parallel:
                            global::b.AppLog.Log(LogCat.PHYSICS, "flag crashed2: " + NextFlagIndex, null);
                            JustCrash();
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Only the next expected gate is tested. Passing within it advances NextFlagIndex, and
        /// hitting its side or running parallel crashes. Passing ahead of or behind it before
        /// finishing records a missed-gate event, advances to the next gate, starts a 1.5 s
        /// slowdown and marks the skier stopped.
        /// </summary>
        private void CheckPassedFlag()
        {
            if (NextFlagIndex < Flags.Count)
            {
                var checkpoint = Flags[NextFlagIndex];

                FlagGate.GateCrossing crossing;
                if (checkpoint.Intersect(this, out crossing))
                {
                    switch (crossing)
                    {
                        case FlagGate.GateCrossing.Within:
                            global::b.AppLog.Log(LogCat.PHYSICS, "flag passed: " + NextFlagIndex, null);
                            NextFlagIndex++;
                            break;
                        case FlagGate.GateCrossing.Edge:
                        case FlagGate.GateCrossing.Parallel:
                            global::b.AppLog.Log(LogCat.PHYSICS, "flag crashed: " + NextFlagIndex, null);
                            JustCrash();
                            return;
                        case FlagGate.GateCrossing.Behind:
                        case FlagGate.GateCrossing.Ahead:
                            global::b.AppLog.Log(LogCat.PHYSICS, "flag missed: " + NextFlagIndex, null);
                            if (!base.HasFinished())
                            {
                            	FlagMissedEvent missedRecord = new FlagMissedEvent(NextFlagIndex, crossing == FlagGate.GateCrossing.Behind);
                                Events.Add(missedRecord);
                                NextFlagIndex++;
                                MissedFlagTimer = 1.5f;
                                SetStopped(true);
                            }
                            break;
                        case FlagGate.GateCrossing.NoHit:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Prepares a vertical raycast through the current position (y-axis +/- 1000 m) and takes over the track contact.
        /// </summary>
        /// <returns>True if line-track ray intersection was found.</returns>
        private bool RaycastDirection()
        {
            var heightToApply = new PositionSample(0f, 1000f, 0f); 
            var resultBool = PhysicsWorld.Raycast(out mRayHit, Position + heightToApply, Position - heightToApply);

            if (!resultBool)
            {
                return false;
            }

            // A contact leaves the ground data untouched and still reports a hit; CheckCollisions
            // reads the same contact count afterwards.
            if (mRayHit.contactInfo.contactCount != 0)
            {
                return true;
            }

            SurfacePoint = mRayHit.position;
            SurfaceNormal = mRayHit.normal;
            // The ray runs 2000 from Y + 1000 to Y - 1000, so with fraction measured from the
            // start this is Position.Y minus the ground height; for example, fraction 0.5005 gives
            // 1001 - 1000 = 1 above ground.
            HeightAboveSurface = mRayHit.fraction * 2000f - 1000f;

            // Below ground, the skier is pushed up onto the surface and velocity is recomputed
            // from this step's actual displacement, keeping the sign of the speed.
            if (Position.Y < SurfacePoint.Y)
            {
                Position.Y = SurfacePoint.Y;
                Velocity = (Position - PreviousPosition) * (1.0f / PhysicsWorld.timeStep);

                var velocity = Velocity.Length();
                SetSpeed(GetSpeed() >= 0f ? velocity : -velocity);

                // Above speed 1 the heading follows the corrected velocity. When slower but still
                // carrying momentum from the last integration, the heading is rebuilt from its
                // horizontal yaw as a rotation about the surface normal.
                if (velocity > 1.0f)
                {
                    Heading = Velocity * (1.0f / GetSpeed());
                }
                else if (mHasMomentum)
                {
                    var playerDirectionXZ = Heading;
                    playerDirectionXZ.Y = 0.0f;
                    playerDirectionXZ.Normalize();
                    // Acos only yields 0 to π, so headings with negative Z are mirrored to 2π
                    // minus the angle to cover the full turn.
                    var yaw = MathUtil.Acos(PositionSample.Dot(playerDirectionXZ, PositionSample.Right));

                    if (playerDirectionXZ.Z < 0.0f)
                    {
                        yaw = 6.2831855f - yaw;
                    }

                    Transform3D resultQuaternion = Transform3D.FromAxisAngle(SurfaceNormal, yaw);
                    Heading = resultQuaternion.GetRow(0);
                }
            }

            // Runs only after the ground data and any correction, so takeoff and landing compare
            // against this step's surface.
            UpdateAirState();

            return true;
        }

        /// <summary>
        /// Status switches to CRASHING on every call. The crash event, penalty, 3 s timer and
        /// slow-motion request happen only once per crash and never after finishing, because
        /// CrashTimer is still positive on repeat calls.
        /// </summary>
        private void JustCrash()
        {
            if (Status != SkierStatus.CRASHING)
            {
                global::b.AppLog.Error(LogCat.PHYSICS, "crashing");
                Status = SkierStatus.CRASHING;
            }

            if (CrashTimer <= 0.0f && !base.HasFinished())
            {
                CrashEvent collisionRecord = new CrashEvent();

                Events.Add(collisionRecord);

                RaceResult.Penalties = RaceResult.Penalties + 1;

                CrashTimer = 3f;

                base.RequestSlowMotion(true, Velocity);
            }
        }

        /// <summary>
        /// Zeros the race result so the skier starts with empty splits, penalties, distance, time,
        /// top jump and top speed.
        /// </summary>
        private void ResetPhysicsState()
        {
            RaceResult.CheckpointTimes.Clear();

            RaceResult.Penalties = 0;
            RaceResult.Distance = 0;
            RaceResult.FinalTime = 0;

            RaceResult.SetTopJump(0);
            RaceResult.SetTopSpeed(0);
        }

        /// <summary>
        /// Only statuses ordered before CRASHING become FINISHED; a crashing skier keeps CRASHING
        /// even though PassedFinish is set.
        /// </summary>
        private void SetRaceFinished()
        {
            PassedFinish = true;

            if (Status < SkierStatus.CRASHING)
            {
                Status = SkierStatus.FINISHED;
            }
        }

        /// <summary>
        /// Interpolates the crossing time linearly between this step's start and end positions.
        /// Example: previous 95, current 105 and goal 100 give fraction 0.5; with elapsed time 12.0
        /// and step 0.02 the split is 12.01 s, stored as 12010 ms. Reaching the last entry records
        /// the final time and finishes the race.
        /// </summary>
        private bool SetTimeForNextTimepoint()
        {
            float goalPosition = CheckpointTimes[NextCheckpointIndex];

            if (GetTrackPosition() >= goalPosition)
            {
                float elapsedTime = PhysicsWorld.GetElapsedTime();
                float deltaPosZ = (goalPosition - PreviousDistance) / (GetTrackPosition() - PreviousDistance);
                float intermediateTime = elapsedTime + PhysicsWorld.timeStep * deltaPosZ;
                int racetimeInMilliSeconds = (int)(intermediateTime * 1000f);

                CheckpointEvent checkpointRecord = new CheckpointEvent(NextCheckpointIndex, racetimeInMilliSeconds, false);
                Events.Add(checkpointRecord);

                RaceResult.CheckpointTimes.Add(racetimeInMilliSeconds);

                NextCheckpointIndex++;

                if (NextCheckpointIndex >= CheckpointTimes.Count)
                {
                    global::b.AppLog.Error(LogCat.PHYSICS, "Finish, finaltime = " + racetimeInMilliSeconds);
                    RaceResult.FinalTime = racetimeInMilliSeconds;
                    SetRaceFinished();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds a hint event, with time 0 and the hint flag set, once the track position is within
        /// WeatherDistanceBase of the checkpoint at NextTimeSplitIndex, for example at 300 for a
        /// checkpoint at 400; each index is announced once.
        /// </summary>
        private void AnnounceNextCheckpoint()
        {
            if (NextTimeSplitIndex >= CheckpointTimes.Count && NextTimeSplitIndex > NextCheckpointIndex)
            {
                return;
            }

            float hintPosition = CheckpointTimes[NextTimeSplitIndex] - WeatherDistanceBase;

            if (GetTrackPosition() >= hintPosition)
            {
                CheckpointEvent toAdd = new CheckpointEvent(NextCheckpointIndex, 0, true);
                Events.Add(toAdd);

                NextTimeSplitIndex++;
            }
        }

        /// <summary>
        /// Runs when the crash timer expires. It returns the skier to RACING, turns slow motion
        /// off, and places the skier 20 back along the track, clamped at 0, at speed 5 with the
        /// timing reference moved along.
        /// </summary>
        private void SetupResetState()
        {
            Status = SkierStatus.RACING;
            base.RequestSlowMotion(false, PositionSample.Zero);

            ImpactSpeed = 0f;

            SetTrackPosition(GetTrackPosition() - 20f);     // look back 20 m

            if (GetTrackPosition() < 0.0f)
            {
                SetTrackPosition(0.0f);
            }

            PreviousDistance = GetTrackPosition();

            SetSpeed(5f);

            FillDetails();
        }

        /// <summary>
        /// Body of each physics step. A positive RaceResult.Lap acts as a step limit beyond which
        /// nothing moves. While a crash runs, only the timer counts down. Otherwise input,
        /// integration, movement, ground snap, collisions, gates and timing run in this order, each
        /// stage using state from the ones before.
        /// </summary>
        private void UpdateTrackPreviousDistance()
        {
            if (RaceResult.Lap > 0 && PhysicsWorld.stepCount > RaceResult.Lap)
            {
                return;
            }

            if (Status == SkierStatus.STARTANIMATION)
            {
                // skier controllable - start animation is over
                SetSpeed(AnimationStartSpeed);
                Status = SkierStatus.STARTING;
            }
            else if (Status == SkierStatus.STARTING && PhysicsWorld.GetElapsedTime() > 3f)
            {
                // after some seconds the skier is racing
                Status = SkierStatus.RACING;
            }

            float deltaTime = PhysicsWorld.timeStep;

            if (CrashTimer > 0.0f)
            {
                CrashTimer -= deltaTime;

                if (CrashTimer <= 0.0f)
                {
                    SetupResetState();
                }
                return;
            }

            if (MissedFlagTimer > 0.0f)
            {
                MissedFlagTimer -= deltaTime;
            }

            CreateSimualtedInput();
            IntegrateMotion();

            // Explicit Euler move. PreviousPosition keeps the start of the step for the forward
            // ray, the velocity correction in RaycastDirection and the track search.
            PreviousPosition = Position;
            Position += Velocity * deltaTime;

            if (DebugLogging)
            {
                LogVector("mPrevPosition", PreviousPosition);
                LogVector("mPosition", Position);
            }

            bool raycastDirectionHit = RaycastDirection();

            // No ground found along the vertical ray: the skier crashes and all motion is zeroed.
            if (!raycastDirectionHit)
            {        
                JustCrash();
                Velocity = PositionSample.Zero;
                SetSpeed(0f);
                return;
            }

            if (CheckCollisions())
            {
                return;
            }

            // After finishing, gates and timing are no longer evaluated.
            if (base.HasFinished())
            {
                return;
            }

            CheckPassedFlag();

            SetTime();
        }

        private void SetTime()
        {
            // The track position is updated first because hints, splits and distance all read it.
            // The loop below can record several checkpoints in one step if they lie close
            // together.
            CalculateNewRaceState();
            AnnounceNextCheckpoint();

            while (NextCheckpointIndex < CheckpointTimes.Count)
            {
                if (!SetTimeForNextTimepoint())
                {
                    break;
                }
            }

            int jumpDistance;
            if (!IsAirborne() && WasAirborne)
            {
                // Jump distance and speed are stored as integers in thousandths; for example,
                // 12.3456 becomes 12345.
                jumpDistance = (int)(GetDistance() * 1000f);
                if (jumpDistance > RaceResult.GetTopJump())
                {
                    RaceResult.SetTopJump(jumpDistance);
                }
            }

            int speed = (int)(GetSpeed() * 1000f);
            if (speed > RaceResult.GetTopSpeed())
            {
                RaceResult.SetTopSpeed(speed);
            }

            // A jump event is added when the flight distance first reaches 10, and a landing event
            // when a jump of at least 10 ends; shorter hops add none.
            if (IsAirborne())
            {
                if (PreviousJumpDistance < 10f && GetDistance() >= 10f)
                {
                    FlagPassedEvent jumpRecord = new FlagPassedEvent(IsAirborne(), GetDistance());
                    Events.Add(jumpRecord);
                }
            }
            else if (WasAirborne && PreviousJumpDistance >= 10f)
            {
                FlagPassedEvent landingRecord = new FlagPassedEvent(IsAirborne(), GetDistance());
                Events.Add(landingRecord);
            }
        }

        /// <summary>
        /// Searches the spline only near the old track position: the window spans twice this step's
        /// travel plus 1 on each side, clamped to the track. Example: moving 0.5 at track position
        /// 200 searches 198 to 202. AdvanceLength receives Position by reference and returns the
        /// new track length, which also becomes the integer RaceResult.Distance.
        /// </summary>
        private void CalculateNewRaceState()
        {
            float movedDistance = (Position - PreviousPosition).Length();
            float searchMargin = 2.0f * movedDistance;
            float minTrackPosition = GetTrackPosition() - searchMargin - 1.0f;
            float maxTrackPosition = GetTrackPosition() + searchMargin + 1.0f;

            minTrackPosition = MathUtil.Max(minTrackPosition, 0.0f);
            minTrackPosition = MathUtil.Min(minTrackPosition, TrackSurface.TotalLength());
            maxTrackPosition = MathUtil.Max(maxTrackPosition, 0.0f);
            maxTrackPosition = MathUtil.Min(maxTrackPosition, TrackSurface.TotalLength());
            PreviousDistance = GetTrackPosition();

            SetTrackPosition(TrackSurface.AdvanceLength(ref Position, minTrackPosition, maxTrackPosition, false));

            RaceResult.Distance = (int)GetTrackPosition();
        }

        private void CreateSimualtedInput()
        {
            mThrottleInput = base.GetThrottle();
            mSteerInput = base.GetSteering();

            if (DebugLogging)
            {
                global::b.AppLog.Log(string.Format("InputThrottle={0,16:X} InputSteer={1,16:X}", BitConverter.DoubleToInt64Bits(base.GetThrottle()), BitConverter.DoubleToInt64Bits(base.GetSteering())), null);
            }

            // Inputs are overridden by elapsed time. Steering is ignored for the first 3 s.
            // Throttle is 0 up to 0.5 s and forced to 1 from 0.5 s to 3 s unless crashing. A
            // running missed-gate timer forces -0.5 over all of these.
            bool noAccel = PhysicsWorld.GetElapsedTime() <= 0.5f;
            bool doAccel = PhysicsWorld.GetElapsedTime() > 0.5f && PhysicsWorld.GetElapsedTime() <= 3.0f && !IsCrashing();

            if (PhysicsWorld.GetElapsedTime() <= 3.0f)
            {
                mSteerInput = 0.0f;
            }

            if (noAccel)
            {
                mThrottleInput = 0.0f;
            }
            else if (doAccel)
            {
                mThrottleInput = 1.0f;
            }

            if (MissedFlagTimer > 0.0f)
            {
                mThrottleInput = -0.5f;
            }

            if (DebugLogging)
            {
                LogValue("mPhysicsManager.Time", PhysicsWorld.GetElapsedTime());
                global::b.AppLog.Log("noAccel=" + noAccel + " doAccel=" + doAccel, null);
                LogValue("mTimeoutMissedFlag", MissedFlagTimer);
                global::b.AppLog.Log(string.Format("mSkierInputThrottle={0,16:X} mSkierInputSteer={1,16:X}", BitConverter.DoubleToInt64Bits(mThrottleInput), BitConverter.DoubleToInt64Bits(mSteerInput)), null);
            }

            // Throttle slightly weakens steering: throttle 1 gives CarveFactor 0.9 and -0.5 gives
            // 1.05. With steer 1 and SpeedFrictionFactor 1 at full throttle, the heading turns by
            // -0.045 radians per step.
            CarveFactor = 1f - mThrottleInput * StandingCarveRate;
            SteerAcceleration = mSteerInput * -1.0f * CarveSmoothing * SpeedFrictionFactor * CarveFactor;

            if (DebugLogging)
            {
                global::b.AppLog.Log(string.Format("mAccelerateCarveFactor={0,16:X} mSteer={1,16:X}", BitConverter.DoubleToInt64Bits(CarveFactor), BitConverter.DoubleToInt64Bits(SteerAcceleration)), null);
            }

            // A quick-checkpoint value of exactly 1 jumps the skier to 5 before the next
            // checkpoint.
            if (base.GetQuickCheckpoint() == 1.0f)
            {
                PrepareStart();
            }
        }

        /// <summary>
        /// Keeps the previous airborne flag and distance for edge detection in SetTime. Takeoff
        /// needs more than 0.1 above ground and measures jump distance from the takeoff point. In
        /// flight, distance is the straight line from that point, and the drift direction eases
        /// toward the flight direction at rate timeStep × 0.05. Reaching or passing the ground ends
        /// the flight.
        /// </summary>
        private void UpdateAirState()
        {
            WasAirborne = IsAirborne();
            PreviousJumpDistance = GetDistance();

            if (!IsAirborne())
            {
                if (Position.Y > SurfacePoint.Y + 0.1f)
                {
                    SetAirborne(true);

                    AirbornePoint = Position;

                    SetDistance(0f);

                    SmoothedDriftDirection = Heading;
                }
            }
            else if (Position.Y > SurfacePoint.Y)
            {
                SetDistance((AirbornePoint - Position).Length());

                PositionSample flightDirection = Velocity * (1.0f / GetSpeed());
                float resultForRate = PhysicsWorld.timeStep * CarveSmoothing;
                SmoothedDriftDirection = flightDirection * resultForRate + SmoothedDriftDirection * (1.0f - resultForRate);
            }
            else
            {
                SetAirborne(false);
                SetDistance((AirbornePoint - Position).Length());
            }
        }

        /// <summary>
        /// Builds an orthonormal basis whose forward axis is the heading, or the smoothed drift
        /// direction in flight unless snapping, and whose right axis is world up crossed with
        /// forward. Body height lerps from 1.5 to 1.1 by Pose.Crouch(), using 0.5 (height 1.3)
        /// before a pose exists. Snapping sets body and render state directly and aligns the drift
        /// direction with the heading.
        /// </summary>
        private void ApplyPose(bool snap = false)
        {
            PositionSample forward = !IsAirborne() || snap ? Heading : SmoothedDriftDirection;
            forward.Normalize();

            PositionSample right = PositionSample.Cross(PositionSample.Up, forward);
            right.Normalize();
            PositionSample up = PositionSample.Cross(forward, right);

            Transform3D basis = new Transform3D(ref right, ref up, ref forward, false);
            Float4 rotation = Float4.FromMatrix(basis);

            float balance = Pose == null ? 0.5f : Pose.Crouch();
            BodyHeight = Mathf.Lerp(UprightHeight, TuckedHeight, balance);

            PositionSample heightOffset = new PositionSample(0f, BodyHeight, 0f);
            PositionSample renderPosition = Position + heightOffset;

            if (snap)
            {
                BodyState.SetPosition(Position);
                BodyState.SetRotation(rotation);
                InterpolationState.SetPosition(renderPosition);
                InterpolationState.SetRotation(rotation);
                SmoothedDriftDirection = Heading;
            }
            else
            {
                BodyState.SetState(Position, rotation);
                InterpolationState.SetState(renderPosition, rotation);
            }
        }

        /// <summary>
        /// Turns the settings into squared multipliers around 1, then applies weather. Speed 40
        /// gives 1 + (-20)/200 = 0.9, squared 0.81, or 0.9315 in snow. Carve is fixed at 15: 1 -
        /// 70/800 = 0.9125, squared about 0.833, or about 0.583 on ice. Turns of 100 give
        /// FrictionScale 1.
        /// </summary>
        private void UpdateSkiParameters()
        {
            SkierSettings skierSettings = RaceResult.GetSettings();
            float speed = skierSettings.Speed;
            float carve = 15f;
            float turns = skierSettings.Turns;

            mAirfrictionFactor = 1f;

            if (skierSettings.IsBeginnerSki())
            {
                global::b.AppLog.Error(LogCat.PHYSICS, "Beginner Ski!");
                // Uses the uncapped speed: 40 gives ratio -0.2 and factor 1 + 0.25 × -0.2 = 0.95,
                // while 50 leaves 1.
                float beginnerRatio = (speed - 50f) / 50f;
                mAirfrictionFactor += BeginnerAirfrictionBonus * beginnerRatio;
                global::b.AppLog.Error(LogCat.PHYSICS, "ski airfriction factor: " + mAirfrictionFactor);
            }

            // Capping after the beginner check means only speeds below 50 lower
            // SpeedFrictionFactor.
            speed = speed > 50f ? 50f : speed;

            float scaleDivisor = 800f;

            SpeedFrictionFactor = (speed - 50f) * 2f;
            SpeedFrictionFactor = 1f + SpeedFrictionFactor / 200f;
            CarveScale = (carve - 50f) * 2f;
            CarveScale = 1f + CarveScale / scaleDivisor;
            FrictionScale = (turns - 100f) * 2f;
            FrictionScale = 1f + FrictionScale / scaleDivisor;

            float carveWeatherFactor = 1f;
            float speedWeatherFactor = 1f;
            float frictionWeatherFactor = 1f;

            if (Weather == Weather.ICE)
            {
                carveWeatherFactor = 0.7f;
            }
            else if (Weather == Weather.SNOW)
            {
                frictionWeatherFactor = 0.85f;
                speedWeatherFactor = 1.15f;
            }

            SpeedFrictionFactor *= SpeedFrictionFactor;
            CarveScale *= CarveScale;
            FrictionScale *= FrictionScale;

            FrictionScale *= frictionWeatherFactor;
            CarveScale *= carveWeatherFactor;
            SpeedFrictionFactor *= speedWeatherFactor;
        }

        /// <summary>
        /// Advances speed, heading and velocity by one time step from throttle, steering, slope,
        /// friction and gravity. Throttle selects accelerating or braking only while speed is not
        /// negative; reverse speed always uses the gliding rates.
        /// </summary>
        private void IntegrateMotion()
        {
            float deltaTime = PhysicsWorld.timeStep;

            bool accelerating = false;
            bool braking = false;

            if (GetSpeed() >= 0f)
            {
                accelerating = mThrottleInput > 0f;
                braking = mThrottleInput < 0f;
            }

            if (DebugLogging)
            {
                LogValue("Speed", GetSpeed());
            }

            float trackFriction = 1f;

            // Air-friction sections are entered when the track position reaches the next section's
            // Position; the index only moves forward, at most one section per check.
            if (mAirfrictionSections != null)
            {
                if (mAirfrictionIndex >= 0)
                {
                    mCurrentAirfriction = mAirfrictionSections[mAirfrictionIndex];
                }

                if (mAirfrictionIndex + 1 < mAirfrictionSections.Length)
                {
                    XmlAppTrackAirfriction nextSection = mAirfrictionSections[mAirfrictionIndex + 1];
                    if (nextSection != null && GetTrackPosition() >= nextSection.Position)
                    {
                        mCurrentAirfriction = nextSection;
                        mAirfrictionIndex++;
                    }
                }

                if (mCurrentAirfriction != null)
                {
                    trackFriction = mCurrentAirfriction.Friction;
                }
            }

            if (mAirfrictionSections != null && mCurrentAirfriction != null)
            {
                if (mAirfrictionIndex + 1 < mAirfrictionSections.Length)
                {
                    XmlAppTrackAirfriction followingSection = mAirfrictionSections[mAirfrictionIndex + 1];
                    if (followingSection != null && GetTrackPosition() >= followingSection.Position)
                    {
                        mCurrentAirfriction = followingSection;
                        mAirfrictionIndex++;
                    }
                }

                trackFriction = mCurrentAirfriction.Friction;
            }

            float airFriction;
            if (accelerating)
            {
                airFriction = SlowFrictionCoefficient / FrictionScale;
            }
            else if (!braking)
            {
                airFriction = NormalFrictionCoefficient / FrictionScale;
            }
            else
            {
                airFriction = BrakeFrictionCoefficient / FrictionScale;
            }

            // The coefficient 3, 8 or 18 divided by FrictionScale is scaled here by the section
            // friction and the beginner factor.
            airFriction *= trackFriction * mAirfrictionFactor;

            if (DebugLogging)
            {
                LogValue("airFriction", airFriction);
            }

            if (RandomSource != null)
            {
                // Multiplies by 1 + (r - 0.5) × 0.02, so an r from 0 to 1 gives a factor between
                // 0.99 and 1.01.
                float randomFactor = 1f + ((float)RandomSource.NextFloat() - 0.5f) * 2f * 0.01f;
                airFriction *= randomFactor;
            }

            if (DebugLogging)
            {
                LogValue("airFriction+random", airFriction);
            }

            // Steering only turns the heading on the ground, about the inverted surface normal.
            if (!IsAirborne())
            {
                Heading = Heading.Rotated(SurfaceNormal * -1f, SteerAcceleration);
                Heading.Normalize();
            }

            if (DebugLogging)
            {
                LogVector("mPlayerDirection", Heading);
            }

            // Slope frame: flatNormal is the horizontal part of the normal, slopeSide = flatNormal
            // × normal runs horizontally across the slope, and downhill = normal × slopeSide lies
            // in the surface. Steepness is taken as -downhill.Y, and forwardSteep is its share
            // along the heading.
            PositionSample flatNormal = SurfaceNormal;
            flatNormal.Y = 0f;
            flatNormal.Normalize();

            PositionSample slopeSide = PositionSample.Cross(flatNormal, SurfaceNormal);
            slopeSide.Normalize();

            PositionSample downhill = PositionSample.Cross(SurfaceNormal, slopeSide);

            // Drift is the heading turned a quarter turn (π/2) about the surface normal, which
            // points it sideways within the surface.
            DriftDirection = Heading.Rotated(SurfaceNormal, 1.5707964f);

            if (DebugLogging)
            {
                LogVector("mDriftDirection", DriftDirection);
            }

            float accelCos = PositionSample.Dot(downhill, Heading);
            float steepness = -downhill.Y;
            float forwardSteep = accelCos * steepness;
            float sinCarve = MathUtil.Sin(SteerAcceleration);
            float cosCarve = MathUtil.Cos(SteerAcceleration);

            CarveForce = forwardSteep * sinCarve;

            if (DebugLogging)
            {
                LogValue("accelCos", accelCos);
                LogValue("steepness", steepness);
                LogValue("forwardSteep", forwardSteep);
                LogValue("sinCarve", sinCarve);
                LogValue("cosCarve", cosCarve);
                LogValue("mCarve", CarveForce);
            }

            // Carve friction grows with the slope along the heading and with the steering angle,
            // at rate 0.1, 0.075 or 0.05 for accelerating, gliding or braking.
            float carveFriction;
            if (accelerating)
            {
                carveFriction = CarveForce * StandingCarveRate;
            }
            else if (!braking)
            {
                carveFriction = CarveForce * GlideCarveRate;
            }
            else
            {
                carveFriction = CarveForce * CarveSmoothing;
            }

            if (DebugLogging)
            {
                LogValue("carveFriction", carveFriction);
            }

            // Quadratic drag: speed 20, friction 8 and step 0.02 give 400 × 8 × 0.02 / 100 = 0.64.
            float friction = GetSpeed() * GetSpeed() * airFriction * deltaTime / WeatherDistanceBase;
            friction += carveFriction;

            // Speed is first scaled by the cosine of the turn, then reduced by friction × step.
            // The net acceleration (gravity along the heading minus the same friction) is added
            // afterwards.
            SetSpeed(GetSpeed() * cosCarve);
            SetSpeed(GetSpeed() + -friction * deltaTime);

            float acceleration = -friction;
            acceleration += forwardSteep * Gravity;

            // After 3 s, a slow skier (speed 0 to 10) with positive throttle has the net
            // acceleration scaled by throttle × 5.
            if (PhysicsWorld.GetElapsedTime() > 3f && GetSpeed() >= 0f && GetSpeed() < 10f && mThrottleInput > 0f)
            {
                acceleration *= mThrottleInput * 5f;
            }

            if (DebugLogging)
            {
                LogValue("accel", acceleration);
            }

            SetSpeed(GetSpeed() + acceleration * deltaTime);

            // Velocity is rebuilt from heading and speed plus one step of gravity. On the ground,
            // a sideways push from the slope and the carve is added along DriftDirection.
            Velocity = Heading * GetSpeed();
            Velocity += GravityVector * deltaTime;

            float lateralAcceleration;
            if (!IsAirborne())
            {
                VerticalOffset = -DriftDirection.Y;
                lateralAcceleration = -DriftDirection.Y * Gravity;
                lateralAcceleration += sinCarve * GetSpeed() * CarveScale;
                Velocity += DriftDirection * lateralAcceleration * deltaTime;
            }

            if (DebugLogging)
            {
                LogVector("mPlayerVelocity", Velocity);
            }

            float velocity = Velocity.Length();
            // Speed takes the new velocity length while keeping its sign; above 2 the heading
            // follows the velocity.
            SetSpeed(GetSpeed() >= 0f ? velocity : -velocity);

            mHasMomentum = velocity > 2f;

            if (mHasMomentum)
            {
                Heading = Velocity * (1f / GetSpeed());
            }

            if (DebugLogging)
            {
                LogVector("mPlayerDirection2", Heading);
            }
        }

        /// <summary>
        /// Logs the exact bit pattern of the value, widened to double, as 16 hex digits so runs can
        /// be compared bit for bit.
        /// </summary>
        private static void LogValue(string label, float value)
        {
            global::b.AppLog.Log(string.Format(label + "={0,16:X}", BitConverter.DoubleToInt64Bits(value)), null);
        }

        private static void LogVector(string label, PositionSample value)
        {
            global::b.AppLog.Log(string.Format(label + " X={0,16:X} Y={1,16:X} Z={2,16:X}",
                                             BitConverter.DoubleToInt64Bits(value.X),
                                             BitConverter.DoubleToInt64Bits(value.Y),
                                             BitConverter.DoubleToInt64Bits(value.Z)), null);
        }
        #endregion
    }
}
