using GameServer;
using Magic.Game.Common.User;
using Protocols;
using UnityEngine;

namespace SkiRacing
{
    /// <summary>
    /// A skier of a race (RaceGame_client calls it PlayerController): its model, a copy of the scene's skier model,
    /// and its race result, whose input events it replays one fixed physics step at a time; PhysicsSkier adds the
    /// physics. The pose it keeps per step (BodyState) is what the model, the camera rig and the shadow follow.
    /// </summary>
    public abstract class Skier
    {
        /// <summary>The order matters: the code compares the states.</summary>
        public enum SkierStatus
        {
            BEFORE_START,
            STARTANIMATION,
            STARTING,
            RACING,
            CRASHING,
            FINISHED,
            FINISHANIMATION
        }

        public enum SkierQuality
        {
            LOW,
            MEDIUM,
            HIGH
        }

        /// <summary>A ghost nearer than this to the player is hidden (m), as near as GhostAlphaBlender fades it out.</summary>
        public float ProximityRange = 3f;

        public IRaceResult RaceResult;
        public SkierStatus Status;
        public GameObject SkierObject;
        public Transform CameraRig;
        public SkierBody Body;
        public StateBuffer Tracker = new StateBuffer(true);
        public bool Enabled = true;
        public bool SlowMotionRequested;
        public bool UseLightWeightModel;
        public SkierQuality Quality = SkierQuality.HIGH;
        public SkierBaseSetup BaseSetup;

        protected PhysicsWorld PhysicsWorld;
        protected Weather Weather;
        protected Transform ModelTransform;
        /// <summary>The skier stands (it is not lying after a crash).</summary>
        protected bool IsStanding = true;
        /// <summary>The skier passed the finish.</summary>
        protected bool PassedFinish;
        protected SkierAudio Audio;
        protected ShadowBlobCaster Shadow;
        protected StateBuffer BodyState = new StateBuffer(true);
        public SkierPose Pose = new SkierPose();

        /// <summary>
        /// Indexed by the key of each replayed input event, so a key must lie below
        /// Controls.QUANTITY. A control keeps its value until a later event changes it.
        /// </summary>
        private float[] inputs = new float[(int)VehicleInput.Controls.QUANTITY];
        private bool recording;

        protected Skier(string name, string resourcePath, PhysicsWorld physicsWorld, IRaceResult raceResult, Weather weather)
        {
            RaceResult = raceResult;
            PhysicsWorld = physicsWorld;
            Weather = weather;
            // Copies the scene object found under resourcePath. GameObject.Find only finds active
            // objects, and Instantiate fails if nothing is found.
            SkierObject = (GameObject)Object.Instantiate(GameObject.Find(resourcePath));
            SkierObject.name = name;
            ModelTransform = SkierObject.transform;
            BaseSetup = SkierObject.GetComponentInChildren<SkierBaseSetup>();
            Shadow = SkierObject.GetComponentInChildren<ShadowBlobCaster>();
            // The model must carry a SkierBaseSetup among its children, or this line throws.
            CameraRig = BaseSetup.CamTarget;
            Body = new SkierBody(this);
        }

        public abstract void PrepareStart();

        /// <summary>The run is over for this skier: it passed the finish.</summary>
        public bool HasFinished()
        {
            return PassedFinish;
        }

        protected float GetThrottle()
        {
            return inputs[(int)VehicleInput.Controls.THROTTLE];
        }

        protected float GetSteering()
        {
            return inputs[(int)VehicleInput.Controls.STEERING];
        }

        /// <summary>The quick-checkpoint key (back to the next checkpoint).</summary>
        protected float GetQuickCheckpoint()
        {
            return inputs[(int)VehicleInput.Controls.QUICKCP];
        }

        /// <summary>A crash (true) asks for the engine's physics to let the model fall; its end (false) does not.</summary>
        protected void RequestSlowMotion(bool crash, PositionSample velocity)
        {
            SlowMotionRequested = crash;
        }

        public bool IsAirborne()
        {
            return Pose.Airborne;
        }

        /// <summary>One fixed step: takes the input events of this step from the race result, then steps the physics.</summary>
        public void UpdateReplay()
        {
            int key;
            float value;
            // Every event stamped with the current step is applied before the physics runs, so a
            // step always sees its own inputs. Of several events for one key in the same step, the
            // last one wins.
            while (RaceResult.KeyEvents.ReadEvent(PhysicsWorld.stepCount, out key, out value))
            {
                inputs[key] = value;
            }
            StepPhysics();
        }

        public virtual void StepPhysics()
        {
            HandleCrashing();
        }

        public virtual void HandleCrashing()
        {
            // The base skier never stays down after a crash.
            IsStanding = true;
        }

        /// <summary>Once a frame, after the model was placed.</summary>
        public virtual void UpdateTransform(float deltaTime, float interpolation)
        {
            if (Audio != null)
            {
                Audio.Update();
            }
        }

        /// <summary>The base skier has no sound; PhysicsSkier adds it.</summary>
        public virtual void InitializeAudio()
        {
        }

        public virtual void Start()
        {
            // Camera rig recording runs from here until StopRecording; Reset leaves it as it is.
            recording = true;
        }

        public void Reset()
        {
            // Inputs are zeroed so a rerun starts from neutral controls, not from the last step's.
            // Pose and recording are left unchanged.
            Status = SkierStatus.BEFORE_START;
            PassedFinish = false;
            System.Array.Clear(inputs, 0, inputs.Length);
        }

        /// <summary>After each step of the race, the camera rig takes the skier's pose.</summary>
        public void RecordCameraRig()
        {
            // Only while recording; after StopRecording the rig keeps its last pose.
            if (recording)
            {
                Tracker.SetState(BodyState.GetCurrentPosition(), BodyState.GetCurrentRotation());
            }
        }

        public void StopRecording()
        {
            recording = false;
        }

        public void ApplySlowMotion()
        {
            // Consumes the request, so each request is acted on once.
            SlowMotionRequested = false;
        }

        public void Enable()
        {
            Enabled = true;
            // Acts on every child object of the skier as well.
            SkierObject.SetActiveRecursively(true);
        }

        public void Disable()
        {
            Enabled = false;
            SkierObject.SetActiveRecursively(false);
        }

        public void DestroySkier()
        {
            Object.Destroy(SkierObject);
        }

        public void Release()
        {
            if (Audio != null)
            {
                Audio.StopSkiSound();
            }
            DestroySkier();
        }

        /// <summary>The skier's body as the physics placed it last.</summary>
        public class SkierBody
        {
            private readonly Skier skier;

            public SkierBody(Skier skier)
            {
                this.skier = skier;
            }

            public PositionSample GetPosition()
            {
                return skier.BodyState.GetCurrentPosition();
            }

            /// <summary>Puts the camera rig at the body at once (after the physics placed the skier anew).</summary>
            public void UpdateCameraRig()
            {
                // Unlike RecordCameraRig, this runs whether or not recording is on.
                skier.Tracker.SetPositionAndRotation(skier.BodyState.GetCurrentPosition(), skier.BodyState.GetCurrentRotation());
            }
        }

        /// <summary>The pose the model's animation blends to: its lean, whether it is in the air, its throttle (-1 to 1).</summary>
        public class SkierPose
        {
            public float Lean;
            public bool Airborne;
            public float Throttle;
            /// <summary>The run ended as a win: the finish pose cheers.</summary>
            public bool Won;

            public void Reset()
            {
                // Won is left as it is.
                Lean = 0f;
                Airborne = false;
                Throttle = 0f;
            }

            /// <summary>How far the skier crouches: 0 upright (braking) to 1 tucked (full throttle).</summary>
            public float Crouch()
            {
                // Maps throttle -1..1 to 0..1: -1 gives 0, 0 gives 0.5 and 1 gives 1. Values
                // outside that range are clamped.
                return Mathf.Clamp01((Throttle + 1f) * 0.5f);
            }
        }
    }
}
