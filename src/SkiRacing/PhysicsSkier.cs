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
    public class PhysicsSkier : Skier
    {
		#region Algorithm constants
        private const float WINDQUALITY_TURBOGX = 1.5f;
        private const float WINDQUALITY_XC = 1.1f;
        protected const int InitialIndex = 0;
        protected const int StepIndex = 1;
        protected const float CarveSpeedFactor = 1.4f;
        protected const float SlopeFactor = 0.6f;
        protected const float SlowFrictionCoefficient = 3f;
        protected const float NormalFrictionCoefficient = 8f;
        protected const float BrakeFrictionCoefficient = 18f;
        protected const float StandingCarveRate = 0.1f;
        protected const float GlideCarveRate = 0.075f;
        protected const float CarveSmoothing = 0.05f;
        protected const int ReferenceIndexCount = 2;
        protected const float Gravity = 9.81f ;                       // [m/s²]
		protected const float UnitScale = 1f ;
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

        public List<float> CheckpointTimes;
        public float FinishTime;
        public FeatureMap TrackColorMap;
        public List<FlagGate> Flags;
        public bool DebugLogging;
        public TrackCurve TrackSurface;
        public bool IsPhysicsReady;
        protected float CarveFactor;
        private int mAirfrictionIndex;
        private XmlAppTrackAirfriction[] mAirfrictionSections;
        protected float CarveWidth;
        protected float CarveForce;
        protected float SpeedFrictionFactor;
        private bool mHasRecordedPositions;
        private XmlAppTrackAirfriction mCurrentAirfriction;
        protected int NextCheckpointIndex;
        protected int NextFlagIndex;
        protected int FlagWindowIndex;
        protected int NextTimeSplitIndex;
        protected float FrictionScale;
        protected float CarveScale;
        protected float CameraHeightOffset;
        private RayHit mRayHit;
        protected bool WasCarving;
        protected float PreviousRate;
        protected float VerticalOffset;
        protected PositionSample Heading;
        protected PositionSample SmoothedDriftDirection;
        protected PositionSample Velocity;
        protected PositionSample Position;
        protected PositionSample PreviousPosition;
        protected PhysicManager Settings;
        protected global::b.SpinLimiter RandomSource;
        private bool mHasMomentum;
        private float mAirfrictionFactor;
        private float mSteerInput;
        private float mThrottleInput;
        private bool mPlaySound;
        protected float PreviousDistance;
        protected float SteerAcceleration;
        protected float CrashTimer;
        protected float MissedFlagTimer;
        private bool mIsStopped;
        private bool mIsAirborne;
        private float mDistance;
        private float mSpeed;
        private float mTrackPosition;
        public List<TrackCurveDefaults> Events = new List<TrackCurveDefaults>();
        public List<TrackCurveDefaults> collisionEventQueue { get { return Events; } }
        public StateBuffer InterpolationState = new StateBuffer(true);
        protected PositionSample DriftDirection = PositionSample.oM;
        protected PositionSample GravityVector = new PositionSample(0f, -9.81f, 0f);
        protected PositionSample SurfaceNormal = new PositionSample(0f, 1f, 0f);
        protected PositionSample SurfacePoint = PositionSample.oM;
        protected PositionSample AirbornePoint = PositionSample.oM;

        public PhysicsSkier(string name, string resourcePath, PhysicsWorld physicsWorld, IRaceResult raceResult, Weather weather,
            PhysicManager physicManager, bool playSound, XmlAppTrackAirfriction[] airfrictionSections)
            : base(name, resourcePath, physicsWorld, raceResult, weather)
        {
            Settings = physicManager;
            mPlaySound = playSound;

            if (BF.KeyEvents.GetStates().Count > 0)
            {
                mHasRecordedPositions = true;
            }

            ResetPhysicsState();
            UpdateSkiParameters();

            RandomSource = new global::b.SpinLimiter(BF.Credit);

            SetStopped(false);

            mAirfrictionSections = airfrictionSections;
            mAirfrictionIndex = -1;
        }

		#region Methods

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsStopped()
        {
            return mIsStopped;
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected void SetStopped(bool value)
        {
            mIsStopped = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsAirborne()
        {
            return mIsAirborne;
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected void SetAirborne(bool value)
        {
            mIsAirborne = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public float GetDistance()
        {
            return mDistance;
        }

        [System.Runtime.CompilerServices.SpecialName]
        protected void SetDistance(float value)
        {
            mDistance = value;
        }

	    [System.Runtime.CompilerServices.SpecialName]
	    public PositionSample GetPosition()
		{
			return Position;
		}

	    [System.Runtime.CompilerServices.SpecialName]
	    public PositionSample GetPreviousPosition()
		{
			return PreviousPosition;
		}

	    [System.Runtime.CompilerServices.SpecialName]
	    public float GetSpeed()
	    {
	        return mSpeed;
	    }

	    [System.Runtime.CompilerServices.SpecialName]
	    protected void SetSpeed(float value)
	    {
	        mSpeed = value;
	    }

	    [System.Runtime.CompilerServices.SpecialName]
	    public float GetTrackPosition()
	    {
	        return mTrackPosition;
	    }

	    [System.Runtime.CompilerServices.SpecialName]
	    protected void SetTrackPosition(float value)
	    {
	        mTrackPosition = value;
	    }

        [System.Runtime.CompilerServices.SpecialName]
        protected bool IsCrashing()
        {
            return CrashTimer > 0.0f;
        }

	    public override void PrepareStart()
	    {
	        SetTrackPosition(CheckpointTimes[NextCheckpointIndex] - 5f);

            PreviousDistance = GetTrackPosition();

            SetSpeed(5f);
            
            FillDetails();
	    }

		public override void StepPhysics()
		{
		    UpdateTrackPreviousDistance();

		    PositionSample recordedPosition;

		    if (!mHasRecordedPositions)
            {
                if (BP.stepCount % 300 == 0)
                {
                    BF.KeyEvents.AddState(BP.stepCount, GetPosition());
                }
            }
            else
            {
		        if (BF.KeyEvents.ReadState(BP.stepCount, out recordedPosition))
                {
                    if (recordedPosition != GetPosition())
                    {
                        global::b.AppLog.A("Physic is asynchron! " + BP.stepCount, null);
                        global::b.AppLog.A(recordedPosition.ToString(), null);
                        global::b.AppLog.A(GetPosition().ToString(), null);
                    }
                }
            }

		    ApplyPose(false);

			Bg.Bz = VerticalOffset - mSteerInput;

            float result = VerticalOffset;

            if (GetSpeed() > 1f)
            {
                result += -mSteerInput;
            }

            Bg.Bz = result;
			Bg.BZ = IsAirborne();

            float simulatedThrottle = BP.GetElapsedTime() > 1.5f ? base.D() : -1.0f;
            if (MissedFlagTimer > 0.0f)
            {
                simulatedThrottle = mThrottleInput;
            }

            Bg.ba = simulatedThrottle;

            if (Bq != null)
            {
                PositionSample vector = SurfacePoint;
                vector.og = vector.og + 0.15f;
                Bq.SetSamples(vector, SurfaceNormal, CameraHeightOffset + CarveWidth);
            }

			base.StepPhysics();
		}

	    public override void UpdateTransform(float deltaTime, float interpolation)
        {
            IsPhysicsReady = BK.IsPositionDirty();
            if (IsPhysicsReady)
            {
                BK.ClearDirty();
                Bg.Reset();
                if (Bq != null)
                {
                    Bq.SetSamples(SurfacePoint, SurfaceNormal, 0.0f);
                    Bq.SetSamples(SurfacePoint, SurfaceNormal, 0.0f);
                }
            }

            BS.position = BK.GetInterpolatedPosition(interpolation).ToVector3();
            BS.rotation = BK.GetInterpolatedRotation(interpolation).A();

            base.UpdateTransform(deltaTime, interpolation);

            if (Bq != null)
            {
                Bq.UpdateManualBlob(interpolation);
            }
        }

		public override void InitializeAudio()
		{
			base.InitializeAudio ();

			if(mPlaySound)
			{
				Bj = new SkierAudio(this);
			}
		}

        public override void HandleCrashing()
        {
            if (IsCrashing())
            {
                Bd = false;
                return;
            }

            base.HandleCrashing();
        }

        public override void Start()
        {
            base.Start();
            BD = SkierStatus.STARTANIMATION;
        }

        public void A(PositionSample position, Float4 rotation) { ResetPose(position, rotation); }

        public void ResetPose(PositionSample position, Float4 rotation)
        {
            PositionSkierAt(position);
            BK.SetPosition(Position);
            BK.SetRotation(rotation);
        }

	    public void RestartRun()
        {
            SetTrackPosition(Settings.StartPosition);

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
			BF.Credit = seed;
			RandomSource = new global::b.SpinLimiter(seed);
		}

		/// <summary>
		/// Applies new skier settings and recalculates the ski parameters.
		/// </summary>
		/// <param name="skierSettings">The skier settings.</param>
		public void LoadSkierConfig(SkierSettings skierSettings)
		{
			BF.SetSettings(skierSettings);
			
            UpdateSkiParameters();
		}

	    private void PositionSkierAt(PositionSample destination)
        {
            RayHit raycastHit;
            PositionSample secondRaycastSoure = destination;
            secondRaycastSoure.og = 5000f;
            PositionSample secondRaycastShifted = secondRaycastSoure;
            secondRaycastShifted.og = -secondRaycastShifted.og;

            bool hasHit = BP.Raycast(out raycastHit, secondRaycastSoure, secondRaycastShifted);

            raycastHit.normal.c();

            if (hasHit) // copy from raycast
            {
                Position = raycastHit.position;
                PreviousPosition = Position;
                SurfacePoint = raycastHit.position;
                SurfaceNormal = raycastHit.normal;
                CameraHeightOffset = 0.0f;
            }
            
            SetAirborne(false);
        }

        private void FillDetails()
        {
            PositionSample trackPoint = TrackSurface.PositionAtLength(GetTrackPosition());
            trackPoint.og = 0f;
            PositionSkierAt(trackPoint);

            PositionSample nextTrackPoint = TrackSurface.PositionAtLength(GetTrackPosition() + 1f);
            nextTrackPoint.og = 0f;

            Heading = nextTrackPoint - trackPoint;
            Heading.c();
            Velocity = Heading * GetSpeed();
            MissedFlagTimer = 0f;

            ApplyPose(true);
        }

        private bool CheckCollisions()
        {
            if (mRayHit.contactInfo.contactCount == 1)
            {
                FinishTime = Velocity.d();
                JustCrash();
                return true;
            }

            if (GetSpeed() < -5f)
            {
                Velocity = PositionSample.oM;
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
            PositionSample rayStart = PreviousPosition + lift;
            float velocity = Velocity.d();
            PositionSample direction = velocity >= 1f ? Velocity : Heading;
            direction.c();

            float lookAheadRatio = velocity / 20f;
            lookAheadRatio = MathUtil.Min(1f, lookAheadRatio);
            lookAheadRatio = MathUtil.Max(0f, lookAheadRatio);
            float lookAhead = 1f + 4f * lookAheadRatio;

            PositionSample rayEnd = Position + direction * lookAhead;
            rayEnd += lift;

            Settings.TrackPhysics.Collections["trackColl"][0].SetIsActive(true);
            bool hasHit = BP.Raycast(out raycastHit, rayStart, rayEnd);
            Settings.TrackPhysics.Collections["trackColl"][0].SetIsActive(false);

            if (hasHit && raycastHit.contactInfo.contactCount == 1)
            {
                FinishTime = Velocity.d();
                JustCrash();
                return true;
            }

            return CheckFlagCollider();
        }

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
                            global::b.AppLog.a(LogCat.PHYSICS, "flag crashed2: " + NextFlagIndex, null);
                            JustCrash();
                            return true;
                    }
                }
            }

            return false;
        }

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
                            global::b.AppLog.a(LogCat.PHYSICS, "flag passed: " + NextFlagIndex, null);
                            NextFlagIndex++;
                            break;
                        case FlagGate.GateCrossing.Edge:
                        case FlagGate.GateCrossing.Parallel:
                            global::b.AppLog.a(LogCat.PHYSICS, "flag crashed: " + NextFlagIndex, null);
                            JustCrash();
                            return;
                        case FlagGate.GateCrossing.Behind:
                        case FlagGate.GateCrossing.Ahead:
                            global::b.AppLog.a(LogCat.PHYSICS, "flag missed: " + NextFlagIndex, null);
                            if (!base.C())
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
            var resultBool = BP.Raycast(out mRayHit, Position + heightToApply, Position - heightToApply);

            if (!resultBool)
            {
                return false;
            }

            if (mRayHit.contactInfo.contactCount != 0)
            {
                return true;
            }

            SurfacePoint = mRayHit.position;
            SurfaceNormal = mRayHit.normal;
            CameraHeightOffset = mRayHit.fraction * 2000f - 1000f;

            if (Position.og < SurfacePoint.og)
            {
                Position.og = SurfacePoint.og;
                Velocity = (Position - PreviousPosition) * (1.0f / BP.timeStep);

                var velocity = Velocity.d();
                SetSpeed(GetSpeed() >= 0f ? velocity : -velocity);

                if (velocity > 1.0f)
                {
                    Heading = Velocity * (1.0f / GetSpeed());
                }
                else if (mHasMomentum)
                {
                    var playerDirectionXZ = Heading;
                    playerDirectionXZ.og = 0.0f;
                    playerDirectionXZ.c();
                    var ra1 = MathUtil.Acos(PositionSample.B(playerDirectionXZ, PositionSample.oJ));

                    if (playerDirectionXZ.oH < 0.0f)
                    {
                        ra1 = 6.2831855f - ra1;
                    }

                    Transform3D resultQuaternion = Transform3D.A(SurfaceNormal, ra1);
                    Heading = resultQuaternion.a(0);
                }
            }

            UpdateAirState();

            return true;
        }

        private void JustCrash()
        {
            if (BD != SkierStatus.CRASHING)
            {
                global::b.AppLog.A(LogCat.PHYSICS, "crashing");
                BD = SkierStatus.CRASHING;
            }

            if (CrashTimer <= 0.0f && !base.C())
            {
                CrashEvent collisionRecord = new CrashEvent();

                Events.Add(collisionRecord);

                BF.Penalties = BF.Penalties + 1;

                CrashTimer = 3f;

                base.A(true, Velocity);
            }
        }

        private void ResetPhysicsState()
        {
            BF.CheckpointTimes.Clear();

            BF.Penalties = 0;
            BF.Distance = 0;
            BF.FinalTime = 0;

            BF.SetTopSpeed(0);
            ((RaceData)BF).SetTopSpeed(0);
        }

        private void SetRaceFinished()
        {
            Bk = true;

            if (BD < SkierStatus.CRASHING)
            {
                BD = SkierStatus.FINISHED;
            }
        }

        private bool SetTimeForNextTimepoint()
        {
            float goalPosition = CheckpointTimes[NextCheckpointIndex];

            if (GetTrackPosition() >= goalPosition)
            {
                float elapsedTime = BP.GetElapsedTime();
                float deltaPosZ = (goalPosition - PreviousDistance) / (GetTrackPosition() - PreviousDistance);
                float intermediateTime = elapsedTime + BP.timeStep * deltaPosZ;
                int racetimeInMilliSeconds = (int)(intermediateTime * 1000f);

                CheckpointEvent checkpointRecord = new CheckpointEvent(NextCheckpointIndex, racetimeInMilliSeconds, false);
                Events.Add(checkpointRecord);

                BF.CheckpointTimes.Add(racetimeInMilliSeconds);

                NextCheckpointIndex++;

                if (NextCheckpointIndex >= CheckpointTimes.Count)
                {
                    global::b.AppLog.A(LogCat.PHYSICS, "Finish, finaltime = " + racetimeInMilliSeconds);
                    BF.FinalTime = racetimeInMilliSeconds;
                    SetRaceFinished();
                }

                return true;
            }

            return false;
        }

        private void FakeImpulse()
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

        private void SetupResetState()
        {
            BD = SkierStatus.RACING;
            base.A(false, PositionSample.oM);

            FinishTime = 0f;

            SetTrackPosition(GetTrackPosition() - 20f);     // look back 20 m

            if (GetTrackPosition() < 0.0f)
            {
                SetTrackPosition(0.0f);
            }

            PreviousDistance = GetTrackPosition();

            SetSpeed(5f);

            FillDetails();
        }

        private void UpdateTrackPreviousDistance()
        {
            if (BF.Lap > 0 && BP.stepCount > BF.Lap)
            {
                return;
            }

            if (BD == SkierStatus.STARTANIMATION)
            {
                // skier controllable - start animation is over
                SetSpeed(5f);
                BD = SkierStatus.STARTING;
            }
            else if (BD == SkierStatus.STARTING && BP.GetElapsedTime() > 3f)
            {
                // after some seconds the skier is racing
                BD = SkierStatus.RACING;
            }

            float deltaTime = BP.timeStep;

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

            PreviousPosition = Position;
            Position += Velocity * deltaTime;

            if (DebugLogging)
            {
                LogVector("mPrevPosition", PreviousPosition);
                LogVector("mPosition", Position);
            }

            bool raycastDirectionHit = RaycastDirection();

            if (!raycastDirectionHit)
            {        
                JustCrash();
                Velocity = PositionSample.oM;
                SetSpeed(0f);
                return;
            }

            if (CheckCollisions())
            {
                return;
            }

            if (base.C())
            {
                return;
            }

            CheckPassedFlag();

            SetTime();
        }

        private void SetTime()
        {
            CalculateNewRaceState();
            FakeImpulse();

            while (NextCheckpointIndex < CheckpointTimes.Count)
            {
                if (!SetTimeForNextTimepoint())
                {
                    break;
                }
            }

            int jumpDistance;
            if (!IsAirborne() && WasCarving)
            {
                jumpDistance = (int)(GetDistance() * 1000f);
                if (jumpDistance > BF.GetTopSpeed())
                {
                    BF.SetTopSpeed(jumpDistance);
                }
            }

            int speed = (int)(GetSpeed() * 1000f);
            if (speed > ((RaceData)BF).GetTopSpeed())
            {
                ((RaceData)BF).SetTopSpeed(speed);
            }

            if (IsAirborne())
            {
                if (PreviousRate < 10f && GetDistance() >= 10f)
                {
                    FlagPassedEvent jumpRecord = new FlagPassedEvent(IsAirborne(), GetDistance());
                    Events.Add(jumpRecord);
                }
            }
            else if (WasCarving && PreviousRate >= 10f)
            {
                FlagPassedEvent landingRecord = new FlagPassedEvent(IsAirborne(), GetDistance());
                Events.Add(landingRecord);
            }
        }

        private void CalculateNewRaceState()
        {
            float movedDistance = (Position - PreviousPosition).d();
            float searchMargin = 2.0f * movedDistance;
            float minTrackPosition = GetTrackPosition() - searchMargin - 1.0f;
            float maxTrackPosition = GetTrackPosition() + searchMargin + 1.0f;

            minTrackPosition = MathUtil.Max(minTrackPosition, 0.0f);
            minTrackPosition = MathUtil.Min(minTrackPosition, TrackSurface.TotalLength());
            maxTrackPosition = MathUtil.Max(maxTrackPosition, 0.0f);
            maxTrackPosition = MathUtil.Min(maxTrackPosition, TrackSurface.TotalLength());
            PreviousDistance = GetTrackPosition();

            SetTrackPosition(TrackSurface.AdvanceLength(ref Position, minTrackPosition, maxTrackPosition, false));

            BF.Distance = (int)GetTrackPosition();
        }

        private void CreateSimualtedInput()
        {
            mThrottleInput = base.D();
            mSteerInput = base.d();

            if (DebugLogging)
            {
                global::b.AppLog.a(string.Format("InputThrottle={0,16:X} InputSteer={1,16:X}", BitConverter.DoubleToInt64Bits(base.D()), BitConverter.DoubleToInt64Bits(base.d())), null);
            }

            bool noAccel = BP.GetElapsedTime() <= 0.5f;
            bool doAccel = BP.GetElapsedTime() > 0.5f && BP.GetElapsedTime() <= 3.0f && !IsCrashing();

            if (BP.GetElapsedTime() <= 3.0f)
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
                LogValue("mPhysicsManager.Time", BP.GetElapsedTime());
                global::b.AppLog.a("noAccel=" + noAccel + " doAccel=" + doAccel, null);
                LogValue("mTimeoutMissedFlag", MissedFlagTimer);
                global::b.AppLog.a(string.Format("mSkierInputThrottle={0,16:X} mSkierInputSteer={1,16:X}", BitConverter.DoubleToInt64Bits(mThrottleInput), BitConverter.DoubleToInt64Bits(mSteerInput)), null);
            }

            var modificationSteerValue = CarveSmoothing;

            CarveFactor = 1f - mThrottleInput * StandingCarveRate;
            SteerAcceleration = mSteerInput * -1.0f * modificationSteerValue * SpeedFrictionFactor * CarveFactor;

            if (DebugLogging)
            {
                global::b.AppLog.a(string.Format("mAccelerateCarveFactor={0,16:X} mSteer={1,16:X}", BitConverter.DoubleToInt64Bits(CarveFactor), BitConverter.DoubleToInt64Bits(SteerAcceleration)), null);
            }

            if (base.E() == 1.0f)
            {
                PrepareStart();
            }
        }

        private void UpdateAirState()
        {
            WasCarving = IsAirborne();
            PreviousRate = GetDistance();

            if (!IsAirborne())
            {
                if (Position.og > SurfacePoint.og + 0.1f)
                {
                    SetAirborne(true);

                    AirbornePoint = Position;

                    SetDistance(0f);

                    SmoothedDriftDirection = Heading;
                }
            }
            else if (Position.og > SurfacePoint.og)
            {
                SetDistance((AirbornePoint - Position).d());

                PositionSample flightDirection = Velocity * (1.0f / GetSpeed());
                float resultForRate = BP.timeStep * CarveSmoothing;
                SmoothedDriftDirection = flightDirection * resultForRate + SmoothedDriftDirection * (1.0f - resultForRate);
            }
            else
            {
                SetAirborne(false);
                SetDistance((AirbornePoint - Position).d());
            }
        }

        private void ApplyPose(bool snap = false)
        {
            PositionSample forward = !IsAirborne() || snap ? Heading : SmoothedDriftDirection;
            forward.c();

            PositionSample right = PositionSample.c(PositionSample.ol, forward);
            right.c();
            PositionSample up = PositionSample.c(forward, right);

            Transform3D basis = new Transform3D(ref right, ref up, ref forward, false);
            Float4 rotation = Float4.A(basis);

            float balance = Bg == null ? 0.5f : Bg.A();
            CarveWidth = Mathf.Lerp(WINDQUALITY_TURBOGX, WINDQUALITY_XC, balance);

            PositionSample heightOffset = new PositionSample(0f, CarveWidth, 0f);
            PositionSample renderPosition = Position + heightOffset;

            if (snap)
            {
                BK.SetPosition(Position);
                BK.SetRotation(rotation);
                InterpolationState.SetPosition(renderPosition);
                InterpolationState.SetRotation(rotation);
                SmoothedDriftDirection = Heading;
            }
            else
            {
                BK.SetState(Position, rotation);
                InterpolationState.SetState(renderPosition, rotation);
            }
        }

        private void UpdateSkiParameters()
        {
            SkierSettings skierSettings = BF.GetSettings();
            float speed = skierSettings.Speed;
            float carve = 15f;
            float turns = skierSettings.Turns;

            mAirfrictionFactor = 1f;

            if (skierSettings.IsValid())
            {
                global::b.AppLog.A(LogCat.PHYSICS, "Beginner Ski!");
                float beginnerRatio = (speed - 50f) / 50f;
                mAirfrictionFactor += BeginnerAirfrictionBonus * beginnerRatio;
                global::b.AppLog.A(LogCat.PHYSICS, "ski airfriction factor: " + mAirfrictionFactor);
            }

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

            if (BT == Weather.ICE)
            {
                carveWeatherFactor = 0.7f;
            }
            else if (BT == Weather.SNOW)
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

        private void IntegrateMotion()
        {
            float deltaTime = BP.timeStep;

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

            airFriction *= trackFriction * mAirfrictionFactor;

            if (DebugLogging)
            {
                LogValue("airFriction", airFriction);
            }

            if (RandomSource != null)
            {
                float randomFactor = 1f + ((float)RandomSource.A() - 0.5f) * 2f * 0.01f;
                airFriction *= randomFactor;
            }

            if (DebugLogging)
            {
                LogValue("airFriction+random", airFriction);
            }

            if (!IsAirborne())
            {
                Heading = Heading.A(SurfaceNormal * -1f, SteerAcceleration);
                Heading.c();
            }

            if (DebugLogging)
            {
                LogVector("mPlayerDirection", Heading);
            }

            PositionSample flatNormal = SurfaceNormal;
            flatNormal.og = 0f;
            flatNormal.c();

            PositionSample slopeSide = PositionSample.c(flatNormal, SurfaceNormal);
            slopeSide.c();

            PositionSample downhill = PositionSample.c(SurfaceNormal, slopeSide);

            DriftDirection = Heading.A(SurfaceNormal, 1.5707964f);

            if (DebugLogging)
            {
                LogVector("mDriftDirection", DriftDirection);
            }

            float accelCos = PositionSample.B(downhill, Heading);
            float steepness = -downhill.og;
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

            float friction = GetSpeed() * GetSpeed() * airFriction * deltaTime / WeatherDistanceBase;
            friction += carveFriction;

            SetSpeed(GetSpeed() * cosCarve);
            SetSpeed(GetSpeed() + -friction * deltaTime);

            float acceleration = -friction;
            acceleration += forwardSteep * Gravity;

            if (BP.GetElapsedTime() > 3f && GetSpeed() >= 0f && GetSpeed() < 10f && mThrottleInput > 0f)
            {
                acceleration *= mThrottleInput * 5f;
            }

            if (DebugLogging)
            {
                LogValue("accel", acceleration);
            }

            SetSpeed(GetSpeed() + acceleration * deltaTime);

            Velocity = Heading * GetSpeed();
            Velocity += GravityVector * deltaTime;

            float lateralAcceleration;
            if (!IsAirborne())
            {
                VerticalOffset = -DriftDirection.og;
                lateralAcceleration = -DriftDirection.og * Gravity;
                lateralAcceleration += sinCarve * GetSpeed() * CarveScale;
                Velocity += DriftDirection * lateralAcceleration * deltaTime;
            }

            if (DebugLogging)
            {
                LogVector("mPlayerVelocity", Velocity);
            }

            float velocity = Velocity.d();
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

        private static void LogValue(string label, float value)
        {
            global::b.AppLog.a(string.Format(label + "={0,16:X}", BitConverter.DoubleToInt64Bits(value)), null);
        }

        private static void LogVector(string label, PositionSample value)
        {
            global::b.AppLog.a(string.Format(label + " X={0,16:X} Y={1,16:X} Z={2,16:X}",
                                             BitConverter.DoubleToInt64Bits(value.oG),
                                             BitConverter.DoubleToInt64Bits(value.og),
                                             BitConverter.DoubleToInt64Bits(value.oH)), null);
        }
        #endregion
    }
}
