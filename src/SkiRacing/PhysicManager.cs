/*
 * Owns the race simulation on one track. The constructor builds a physics world with a fixed step
 * of about 1/30 second and loads track physics, the camera components, the start position, the
 * checkpoint times, the position map, the track curve and the flags, reporting any load failure to
 * the race state. CreateSkier then builds live and ghost skiers wired to that data, and StartRace
 * sets them going. Update runs once per frame: it turns frame time into whole fixed physics steps,
 * interpolates skier and camera poses between steps, switches ghosts on and off by distance to the
 * player and drives slow motion. FinishRace, Reset, Restart and FinishAll close out, clear or
 * destroy the skiers.
 */
#region

using System;
using System.Collections.Generic;
using b;
using Client.Screens;
using GameServer;
using Magic.Game.Common.User;
using Persistence;
using Protocols;
using StartMenu;
using UnityEngine;
using Object = UnityEngine.Object;

#endregion

namespace SkiRacing
{
    public class PhysicManager
    {
        protected const float FullScale = 100f;
        protected const float UnitScale = 1f;
        /// <summary>
        /// FeatureMap from the posMap0 object; CreateSkier refuses to build skiers while it is
        /// null.
        /// </summary>
        public FeatureMap PositionMap;
        /// <summary>
        /// Frame time summed since the race started; Update compares it with
        /// PhysicsWorld.GetElapsedTime to find how many fixed steps are due. Reset sets it to -1.
        /// </summary>
        public float AccumulatedTime = 0;
        /// <summary>
        /// Clamped frame time of the last running frame; before the start, Update passes this
        /// stored value to the skiers unchanged.
        /// </summary>
        public float FrameDeltaTime = 0;
        /// <summary>
        /// When set, Update runs exactly ten physics steps per frame however many are due.
        /// </summary>
        public bool FastForward = false;
        public GameObject CameraObject;
        public float StartPosition = 0;
        private SmoothFollowGame m_cameraFollow;
        private SmoothLookAtGame m_cameraLookAt;
        private FlagLoader m_flagLoader;
        /// <summary>
        /// Checkpoint times from the track definition; the same list object is handed to every
        /// skier as CheckpointTimes.
        /// </summary>
        public List<Single> Checkpoints = new List<Single>();
        private RaceGameState m_raceState = State.GetState<RaceGameState>();
        private GameObject m_trackRoot;
        private TrackCurveLoader m_trackCurve;
        /// <summary>
        /// Supplies a replacement frame time when a step is requested and tracks whether the
        /// slow-motion physics mode is active.
        /// </summary>
        private PhysicsTimeController m_timeController = new PhysicsTimeController();

        public PhysicsSkier PlayerSkier
        {
            get;
            protected set;
        }

        public bool IsStarted
        {
            get;
            protected set;
        }

        /// <summary>Whether the player's run has recorded input to replay.</summary>
        public bool HasData() { return PlayerSkier != null && PlayerSkier.RaceResult.KeyEvents.GetEventCount() > 0; }

        public List<Skier> Skiers
        {
            get;
            protected set;
        }

        public PhysicsWorld PhysicsWorld
        {
            get;
            protected set;
        }

        public TrackPhysics TrackPhysics
        {
            get;
            protected set;
        }

        /// <summary>
        /// Each load step that fails logs an error, calls OnTrackError and returns early, leaving
        /// the later fields null; CreateSkier checks for those nulls before wiring up a skier.
        /// </summary>
        public PhysicManager(GameObject trackRoot, string trackName)
        {
            m_trackRoot = trackRoot;
            FastForward = false;
            Skiers = new List<Skier>();
            PhysicsWorld = new UnityPhysicsWorld();
            PhysicsWorld.timeStep = 0.033333335f;
            AppLog.Log(LogCat.PHYSICS, "Initialized PhysicManager.", null);

            TrackPhysics = new TrackPhysics(PhysicsWorld, trackName);
            TrackPhysics.Load();
            AppLog.Log(LogCat.PHYSICS, "Initialized PhysicTrack.", null);
            CameraObject = trackRoot.transform.Find("Camera").gameObject;
            m_cameraFollow = CameraObject.GetComponent<SmoothFollowGame>();
            m_cameraLookAt = CameraObject.GetComponent<SmoothLookAtGame>();
            CameraObject.GetComponentInChildren<Camera>().enabled = true;
            StartPosition = 0f;
            XmlAppTrack track = State.GetState<EditionSettings>().Edition.GetTrack(trackName);
            // When the edition has no such track, the start position stays 0 and there are no
            // checkpoints.
            if (track != null)
            {
                this.StartPosition = track.SplineStartPos;
                for (int i = 0; i <= track.Checkpoints.Length - 1; i++)
                {
                    this.Checkpoints.Add(track.Checkpoints[i]);
                }
            }
            if (!InitCrashMap())
            {
                AppLog.Error("Init crash map failed.", null);
                this.m_raceState.OnTrackError();
                return;
            }
            m_trackCurve = new TrackCurveLoader(trackName);
            bool trackCurveOk = m_trackCurve.Load();
            if (!trackCurveOk)
            {
                AppLog.Error("Init track curve failed.", null);
                this.m_raceState.OnTrackError();
                return;
            }
            // Flags are loaded against the track curve, so the curve has to load first.
            m_flagLoader = new FlagLoader(trackName, m_trackCurve.Curve);
            bool flagOk = m_flagLoader.Load();
            if (!flagOk)
            {
                AppLog.Error("Init flags failed.", null);
                this.m_raceState.OnTrackError();
                return;
            }
        }

        /*
         * Create a live or ghost skier from the race result.
         */
        public void CreateSkier(IRaceResult result, bool ghost)
        {
            RaceGameState raceState = State.GetState<RaceGameState>();
            string trackName = raceState.GetTrackName();
            Weather weather = raceState.GetWeather();
            // With no track name set, the debug state's test track and weather are used instead.
            if (String.IsNullOrEmpty(trackName))
            {
                DebugDataState debugState = State.GetState<DebugDataState>();
                trackName = debugState.TestTrackName;
                weather = debugState.TestWeather;
            }
            SkierSettings settings = result.GetSettings();
            if (ghost)
            {
                // A ghost is built only when its settings match the current track and weather;
                // otherwise it is logged and dropped without being added.
                bool valid = settings.MatchesKey(trackName, weather);
                if (!valid)
                {
                    AppLog.Error("CreateSkier: ghost could not be created, invalid ski data: " + settings.Speed + "-" + settings.Jumps + "-" + settings.Turns, null);
                    return;
                }
            }
            string name = (ghost) ? "SkierGhost_" : "SkierLive_";
            // The suffix is the current skier count, so a third skier created as a ghost is named
            // "SkierGhost_2".
            name += this.Skiers.Count;
            XmlGameUserConfig config = (XmlGameUserConfig)State.GetState<UserConfigState>().Config();
            List<SoundGroupPair> soundVolumes = config.SoundVolumes;
            SoundGroupPair soundPair = soundVolumes.Find(pair => pair.Id == SoundManager.SoundGroup.AMBIENCE.ToString());
            // Ambience plays when no volume is saved for that group or when the saved volume is
            // exactly 1; any other value, such as 0.5, turns it off.
            bool playAmbience = soundPair == null || soundPair.Value == 1f;
            playAmbience = playAmbience && !ghost;   // do not play ambience sound for ghosts
            XmlAppTrack appTrack = State.GetState<EditionSettings>().Edition.GetTrack(trackName);
            XmlAppTrackAirfriction[] airfrictions = appTrack.Airfrictions;
            PhysicsSkier skier = new PhysicsSkier(name, "SkierModel", this.PhysicsWorld, result, weather, this, playAmbience, airfrictions);
            // Ghosts use the light model at LOW or MEDIUM quality; a live skier on LOW settings is
            // raised to MEDIUM, and other settings keep the skier's own quality.
            if (ghost)
            {
                skier.UseLightWeightModel = true;
                skier.Quality = (raceState.Quality == SkierQualityType.LOW) ? Skier.SkierQuality.LOW : Skier.SkierQuality.MEDIUM;
            }
            else if (raceState.Quality == SkierQualityType.LOW)
            {
                skier.Quality = Skier.SkierQuality.MEDIUM;
            }
            skier.InitializeAudio();
            // Hang all skiers (live and ghost) under the track root
            skier.SkierObject.transform.parent = this.m_trackRoot.transform;

            // If the constructor stopped early, the new skier is released and never added to
            // Skiers.
            if (m_trackCurve == null || m_flagLoader == null || this.PositionMap == null)
            {
                skier.Release();
                return;
            }

            skier.TrackSurface = m_trackCurve.Curve;
            skier.CheckpointTimes = this.Checkpoints;
            skier.Flags = m_flagLoader.Flags;
            skier.TrackColorMap = this.PositionMap;
            // Each skier is restarted and placed with interpolation 1 before it is added, so it
            // shows at its start pose straight away.
            skier.RestartRun();

            skier.UpdateTransform(0f, 1f);

            this.Skiers.Add(skier);

            // Each live skier becomes PlayerSkier, replacing any earlier one; the follow camera
            // snaps to it and runs, while the look-at camera stays paused until a crash.
            if (!ghost)
            {
                this.PlayerSkier = skier;
                if (m_cameraFollow != null)
                {
                    m_cameraFollow.Target = this.PlayerSkier.CameraRig;
                    m_cameraFollow.SetTracker(this.PlayerSkier.Tracker);
                    m_cameraFollow.SnapToTarget();

                    m_cameraFollow.Pause = false;
                    m_cameraFollow.ApplySmoothedPose(1.0f);

                    m_cameraLookAt.Target = this.PlayerSkier.CameraRig;
                    m_cameraLookAt.Pause = true;
                }
            }
        }

        /// <summary>
        /// Clears the skiers and resets the world through Reset, then removes every body from the
        /// physics world.
        /// </summary>
        public void Restart()
        {
            this.Reset();
            this.PhysicsWorld.RemoveAllBodies();
        }

        /// <summary>
        /// Points every ghost's alpha blenders at the player's object; this does nothing without a
        /// player or with only one skier.
        /// </summary>
        public void UpdateGhostAlpha()
        {
            AssignGhostTargets();
        }

        /// <summary>
        /// Destroys each skier's objects but leaves the skiers in the list; Reset later releases
        /// and clears them.
        /// </summary>
        public void FinishAll()
        {
            foreach (Skier skier in this.Skiers)
            {
                if (skier != null)
                {
                    skier.DestroySkier();
                }
            }
        }

        /// <summary>
        /// Releases and drops every skier, rewinds time to -1 and the step counter to 0, resets the
        /// world, reapplies the track collections, detaches the camera tracker and marks the race
        /// as not started.
        /// </summary>
        public void Reset()
        {
            foreach (Skier skier in this.Skiers)
            {
                skier.Release();
            }
            this.Skiers.Clear();
            this.PlayerSkier = null;
            this.AccumulatedTime = -1f;
            this.PhysicsWorld.stepCount = 0;
            this.PhysicsWorld.Reset();
            this.TrackPhysics.ApplyCollections();

            m_cameraFollow.SetTracker(null);
            this.IsStarted = false;
        }

        public void ResetAllSkiers()
        {
            foreach (Skier skier in this.Skiers)
            {
                skier.Reset();
            }
        }

        /// <summary>
        /// Passes the seed to the player's skier; without a player it does nothing.
        /// </summary>
        public void SetPlayerProgress(int seed)
        {
            if (this.PlayerSkier != null)
                this.PlayerSkier.SetRandomSeed(seed);
        }

        public void StartRace()
        {
            this.IsStarted = true;
            foreach (Skier skier in this.Skiers)
            {
                skier.Start();
            }
        }

        /// <summary>
        /// One fixed physics tick: every skier advances its replay, the step counter goes up, every
        /// skier records its camera rig, and the follow camera updates from its tracker by one time
        /// step.
        /// </summary>
        protected void FixedUpdateSkiers()
        {
            foreach (Skier skier in this.Skiers)
            {
                skier.UpdateReplay();
            }

            this.PhysicsWorld.stepCount++;
            foreach (Skier skier in this.Skiers)
            {
                skier.RecordCameraRig();
            }

            m_cameraFollow.UpdateFromTracker(this.PhysicsWorld.timeStep);
        }

        /// <summary>
        /// Stores the current step count in the player's RaceResult.Lap only when no positive value
        /// is there yet, so the first call wins. Update reads a ghost's Lap as the step at which it
        /// ended. PlayerSkier must be set.
        /// </summary>
        public void RecordStartTick()
        {
            if (this.PlayerSkier.RaceResult.Lap <= 0)
            {
                this.PlayerSkier.RaceResult.Lap = this.PhysicsWorld.stepCount;
            }
        }

        /// <summary>
        /// Stamps the finish step, detaches the camera tracker, stops stepping in Update and stops
        /// every skier's recording.
        /// </summary>
        public void FinishRace()
        {
            RecordStartTick();

            m_cameraFollow.SetTracker(null);
            this.IsStarted = false;

            foreach (Skier skier in this.Skiers)
            {
                skier.StopRecording();
            }
        }

        public void Update()
        {
            // Before the start no physics steps run; skiers only refresh their transforms at full
            // interpolation.
            if (!this.IsStarted)
            {
                foreach (Skier skier in Skiers)
                {
                    skier.UpdateTransform(FrameDeltaTime, 1f);
                }
                return;
            }

            this.FrameDeltaTime = Time.deltaTime;
            // When the time controller has a step requested, its time replaces Unity's frame time.
            if (m_timeController.StepRequested)
            {
                this.FrameDeltaTime = m_timeController.FinishPhysicsStep();
            }

            // Capping a frame at 0.1 seconds limits a long frame to at most three fixed steps.
            if (this.FrameDeltaTime > 0.1f)
            {
                this.FrameDeltaTime = 0.1f;
            }

            this.AccumulatedTime += this.FrameDeltaTime;
            float physicLeftover = AccumulatedTime - PhysicsWorld.GetElapsedTime();
            // Only whole steps run: a leftover of 0.075 seconds with a step of about 0.0333 gives
            // 2 steps, and the rest carries over to the next frame.
            int maxSteps = (int)(physicLeftover / PhysicsWorld.timeStep);

            if (FastForward)
            {
                maxSteps = 10;
            }
            for (int step = 0; step < maxSteps; step++)
            {
                FixedUpdateSkiers();
            }
            // Slow motion is checked only on frames that ran at least one step.
            if (maxSteps > 0)
            {
                UpdateSlowMotion();
            }

            // The fraction of a step not yet simulated, clamped to 0 through 1, used to blend
            // skier and camera poses between steps; 0.5 means halfway.
            float physicInterpolationAmount = (AccumulatedTime - PhysicsWorld.GetElapsedTime()) / PhysicsWorld.timeStep;
            physicInterpolationAmount = Mathf.Max(0, physicInterpolationAmount);
            physicInterpolationAmount = Mathf.Min(1, physicInterpolationAmount);

            foreach (Skier skier in Skiers)
            {
                // A ghost whose recorded end step has passed is enabled. Otherwise it is enabled
                // when farther than ProximityRange from the player and disabled when closer;
                // squared distances are compared, so a range of 5 gives a threshold of 25.
                if (skier != PlayerSkier && PlayerSkier != null)
                {
                    int ghostEndFrame = skier.RaceResult.Lap;
                    if (ghostEndFrame > 0 && ghostEndFrame < PhysicsWorld.stepCount)
                    {
                        if (!skier.Enabled)
                        {
                            skier.Enable();
                        }
                    }
                    else
                    {
                        Vector3 dist = skier.Body.GetPosition().ToVector3() - PlayerSkier.Body.GetPosition().ToVector3();
                        if (!skier.Enabled && dist.sqrMagnitude > skier.ProximityRange * skier.ProximityRange)
                        {
                            skier.Enable();
                        }
                        else if (skier.Enabled && dist.sqrMagnitude < skier.ProximityRange * skier.ProximityRange)
                        {
                            skier.Disable();
                        }
                    }
                }
                skier.UpdateTransform(FrameDeltaTime, physicInterpolationAmount);
            }

            this.UpdateCamera(physicInterpolationAmount);
        }

        public void StopReplay()
        {
            m_timeController.ResumeUnityPhysics();
        }

        /// <summary>
        /// When slow motion is off, a skier's request starts it only if that skier is disabled, and
        /// an enabled skier's request is cleared instead. While slow motion is on, each requesting
        /// skier has it applied, and it stops once no skier is airborne.
        /// </summary>
        private void UpdateSlowMotion()
        {
            int airborneCount = 0;
            foreach (Skier skier in Skiers)
            {
                if (!m_timeController.PhysicsActive && skier.SlowMotionRequested)
                {
                    bool startSlowMotion = true;
                    if (skier.Enabled)
                    {
                        startSlowMotion = false;
                        skier.SlowMotionRequested = false;
                    }
                    if (startSlowMotion)
                    {
                        m_timeController.StartPhysics();
                    }
                }
                if (m_timeController.PhysicsActive && skier.SlowMotionRequested)
                {
                    skier.ApplySlowMotion();
                }
                if (skier.IsAirborne())
                {
                    airborneCount++;
                }
            }
            if (m_timeController.PhysicsActive && airborneCount <= 0)
            {
                m_timeController.StopPhysics();
            }
        }

        /// <summary>
        /// Returns false when posMap0 or its FeatureMap is missing, which makes the constructor
        /// report a track error.
        /// </summary>
        private bool InitCrashMap()
        {
            GameObject posMap = GameObject.Find("posMap0");
            if (posMap == null)
            {
                AppLog.Error("posMap0 not found.", null);
                return false;
            }
            PositionMap = posMap.GetComponent<FeatureMap>();
            if (PositionMap == null)
            {
                AppLog.Error("could not find FeatureMap on posMap0 object", null);
                return false;
            }
            return true;
        }

        private void AssignGhostTargets()
        {
            if (this.PlayerSkier != null && this.Skiers.Count > 1)
            {
                foreach (Skier skier in this.Skiers)
                {
                    if (skier != this.PlayerSkier)
                    {
                        GhostAlphaBlender[] blenders = skier.SkierObject.GetComponentsInChildren<GhostAlphaBlender>();
                        if (blenders != null)
                        {
                            foreach (GhostAlphaBlender blender in blenders)
                            {
                                blender.Target = this.PlayerSkier.SkierObject.transform;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The frame time goes to both camera components before the player check, so they get it
        /// even with no player. Once physics is ready, the follow camera runs and snaps to the
        /// player. From CRASHING onward its position freezes. On CRASHING the look-at camera takes
        /// over. The final pose is blended by the interpolation amount.
        /// </summary>
        private void UpdateCamera(float physicInterpolationAmount)
        {
            m_cameraFollow.SetDeltaOverride(this.FrameDeltaTime);
            m_cameraLookAt.ManualDeltaTime = this.FrameDeltaTime;
            if (this.PlayerSkier == null)
            {
                return;
            }

            if (this.PlayerSkier.IsPhysicsReady)
            {
                if (!m_cameraLookAt.Pause)
                {
                    m_cameraLookAt.Pause = true;
                    m_cameraFollow.Pause = false;
                }
                m_cameraFollow.SnapToTarget();
                this.PlayerSkier.Body.UpdateCameraRig();
            }

            // This uses the enum's declared order, so CRASHING and every status declared after it
            // freeze the camera position.
            if (this.PlayerSkier.Status >= Skier.SkierStatus.CRASHING)
            {
                m_cameraFollow.FreezePosition = true;
            }

            if (this.PlayerSkier.Status == Skier.SkierStatus.CRASHING && m_cameraLookAt.Pause)
            {
                m_cameraLookAt.Pause = false;
                m_cameraFollow.Pause = true;
            }

            m_cameraFollow.ApplySmoothedPose(physicInterpolationAmount);
        }
    }
}
