/*
 * Models the engine as the root drive node. Update turns rpm and throttle input into a torque for
 * its children and advances rpm by a net acceleration. ComputeOutputSpeed pulls speed back up from
 * the children and converts it to engine rpm. throttle acts as a coupling: at 0 the engine runs
 * free and Update owns engineRpm; above 0, rpm follows the children's speed. A stall set by
 * ApplyStall blends the two and ramps throttle back to 1 before clearing itself.
 * AutomaticTransmission reads and sets throttle, throttleInput and isBraking here.
 */
using UnityEngine;
//物理学相关
using Jitter;
using Persistence;
using Protocols;
namespace Protocols
{
    public class EngineWheel : DriveNode
    {
        public float	throttle				= 0f;
		public bool		isHandbrake				= false;
		public float	throttleInput				= 0f;
        /// <summary>
        /// 当前速度
        /// </summary>
        public float    engineRpm              = 0f;
        /// <summary>
        /// Set by ApplyStall for stall recovery: stallRpm is the rpm the drivetrain has to exceed,
        /// and stallTime sets the length of the ramp.
        /// </summary>
        private float stallRpm = 0f;
        private float stallTime = 0f;
        private bool isStalled = false;
		public EngineData engineData = null;
        /// <summary>
        /// 是否倒车
        /// </summary>
        public bool isBraking=false;

        public EngineWheel() { }

        public bool IsStalled() { return isStalled; }

		/// <summary>
		/// 传动核心算法
		/// </summary>
        public override float ComputeOutputSpeed(float deltaTime)
		{
            float total = 0f;
            int count = 0;
            // When the engine is decoupled and not stalled, rpm is held at idle or above and the
            // children are not queried.
            if ((throttle == 0f) && !isStalled)
            {
                engineRpm = Persistence.MathUtil.Max(engineRpm, engineData.idleRpm);
                return this.ToAngularSpeed(engineRpm);
            }
            for (int i = 0; i < 2; i++)
            {
                DriveNode child = Children[i];
                if (child != null)
                {
                    total += child.ComputeOutputSpeed(deltaTime);
                    count++;
                }
            }
            total /= count;
            float rpm = this.ToRpm(total);
            if (isStalled)
            {
                // Blends drivetrain rpm and engine rpm by the current throttle. During recovery,
                // throttle rises by deltaTime divided by stallTime/40. For example, stallTime 4
                // gives a duration of 0.1, so deltaTime 0.02 adds 0.2 per call and the stall
                // clears after about five calls.
                float blend = throttle;
                rpm = rpm * blend + engineRpm * (1f - blend);
                if ((rpm > stallRpm) || (throttleInput == 0f))
                {
                    float duration = stallTime / 40f;
                    blend += (1f / duration * deltaTime);
                    throttle = blend;
                    if (1f <= blend)
                        isStalled = false;
                }
            }
            AngularSpeed = total;
            // Rpm never drops below idle, but the value returned is the unclamped average of the
            // children.
            engineRpm = Persistence.MathUtil.Max(rpm, engineData.idleRpm);
            AngularSpeed = ToAngularSpeed(engineRpm);
            return total;
        }
        public override bool AttachTo(VehicleController vehicle)
        {
            bool bound = base.AttachTo(vehicle);
            if (!bound)
            {
                return false;
            }
            engineData = vehicle.Parameters.Engine;//获得当前引擎数据
            if (engineData == null)
            {
                global::b.AppLog.Error("Wheeled vehicle data has no engine part");
                return false;
            }
            return true;
        }
        public override void Reset()
        {
			throttleInput				= 0f;
            throttle = 0f;
            engineRpm = 0f;
            isStalled = false;
            stallRpm = 0f;
            stallTime = 0f;
			isBraking				= false;
			isHandbrake				= false;
            base.Reset();
        }
        //提交更新，子类根据自己的物理特性附加新的特性
        public override void Update(float timeStep)
        {
            float torque = 0f;
            float speedFactor = 1f;
            if (isHandbrake)
            {
                speedFactor = 0.9f;
            }
            // Above redline the engine makes no torque; the handbrake lowers the rpm used for this
            // check by 10 percent.
            if (engineRpm * speedFactor < engineData.redlineRpm)
            {
                torque = ComputeEngineTorque(engineRpm) * throttleInput;
            }
			EngineData data = engineData;
            float inverseInertia = 1f / data.inertia;
            float inverseClutchInertia = 1f / data.clutchInertia;
            float friction = data.friction;
            // The net acceleration is added straight to rpm on each call. For example, torque 300,
            // friction 160, inertia 4 and clutchInertia 1 add 35 rpm.
            float acceleration = (torque - friction) * inverseInertia * inverseClutchInertia;
            float nextSpeed = engineRpm + acceleration;
            // While stalled or braking with throttle input, rpm above shiftRpm is pulled down to
            // shiftRpm.
            if ((isStalled||isBraking) && engineRpm * speedFactor > data.shiftRpm && throttleInput > 0f)
            {
                engineRpm = data.shiftRpm;
                nextSpeed = data.shiftRpm;
            }
            // When the engine is slowing and the vehicle is above 5 km/h, it applies engine
            // braking of rpm times brakeFactor, for example 3000 × 0.08 gives -240. Below that
            // speed, Torque keeps its previous value. Otherwise the output is the engine torque,
            // or 1 when friction is larger.
            if (nextSpeed < engineRpm)
            {
                if (Persistence.MathUtil.Abs(this.GetVehicle().SpeedKmh()) > 5f)
                {
                    Torque = 0f - engineRpm * data.brakeFactor;
                }
            }
            else
            {
                Torque = !(friction > torque) ? torque : 1f;
            }
            // Only a decoupled engine moves its own rpm here; with throttle above 0,
            // ComputeOutputSpeed sets engineRpm from the children.
            if (throttle == 0d)
            {
                engineRpm = nextSpeed;
                AngularSpeed = this.ToAngularSpeed(engineRpm);
            }
            base.Update(timeStep);
        }
        public void ResetStall()
        {
            isStalled = false;
            stallRpm = 0f;
            stallTime = 0f;
        }
		/// <summary>
		/// 获得转速
		/// </summary>
		public float ToRpm(float speed)
		{
			// Converts rad/s to rpm by multiplying by 60 and dividing by 2π, so 100 rad/s is about
			// 955 rpm.
			return speed * 60 / 6.2831855f;
		}
		/// <summary>
		/// 获得扭矩
		/// </summary>
		public float ComputeEngineTorque(float rpm)
        {
            EngineData data = engineData;
            if (data != null)
            {
                float torque = 1f;
                if (isHandbrake)
                {
                    rpm *= 0.9f;
                    torque = 2f;
                }
                torque *= data.TorqueAt(rpm);
                return torque;
            }
            return 0f;
        }
        /// <summary>
        /// Starts the stall recovery that ComputeOutputSpeed runs; until it clears, Update may also
        /// cap rpm at shiftRpm.
        /// </summary>
        public void ApplyStall(float rpm, float time)
        {
            isStalled = true;
            stallRpm = rpm;
            stallTime = time;
        }


        /// <summary>
        /// 车轮转化为角度速度
        /// </summary>
        /// <param name="speed">输入的车轮速度</param>
        /// <returns>车轮的角度速度</returns>
        private float ToAngularSpeed(float speed)
        {
            return speed * 6.2831855f / 60f;
        }
    }
}
