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
        public float    angularSpeed              = 0f;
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
            if ((throttle == 0f) && !isStalled)
            {
                angularSpeed = Persistence.MathUtil.b(angularSpeed, engineData.idleRpm);
                return this.ToAngularSpeed(angularSpeed);
            }
            for (int i = 0; i < 2; i++)
            {
                DriveNode child = vq[i];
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
                float blend = throttle;
                rpm = rpm * blend + angularSpeed * (1f - blend);
                if ((rpm > stallRpm) || (throttleInput == 0f))
                {
                    float duration = stallTime / 40f;
                    blend += (1f / duration * deltaTime);
                    throttle = blend;
                    if (1f <= blend)
                        isStalled = false;
                }
            }
            vS = total;
            angularSpeed = Persistence.MathUtil.b(rpm, engineData.idleRpm);
            vS = ToAngularSpeed(angularSpeed);
            return total;
        }
        public override bool A(VehicleController vehicle)
        {
            bool bound = base.A(vehicle);
            if (!bound)
            {
                return false;
            }
            engineData = vehicle.Parameters.Diff;//获得当前引擎数据
            if (engineData == null)
            {
                global::b.AppLog.A("Wheeled vehicle data has no engine part");
                return false;
            }
            return true;
        }
        public override void Reset()
        {
			throttleInput				= 0f;
            throttle = 0f;
            angularSpeed = 0f;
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
            if (angularSpeed * speedFactor < engineData.redlineRpm)
            {
                torque = ComputeEngineTorque(angularSpeed) * throttleInput;
            }
			EngineData data = engineData;
            float inverseInertia = 1f / data.inertia;
            float inverseClutchInertia = 1f / data.clutchInertia;
            float friction = data.friction;
            float acceleration = (torque - friction) * inverseInertia * inverseClutchInertia;
            float nextSpeed = angularSpeed + acceleration;
            if ((isStalled||isBraking) && angularSpeed * speedFactor > data.shiftRpm && throttleInput > 0f)
            {
                angularSpeed = data.shiftRpm;
                nextSpeed = data.shiftRpm;
            }
            if (nextSpeed < angularSpeed)
            {
                if (Persistence.MathUtil.d(this.c().SpeedKmh()) > 5f)
                {
                    vR = 0f - angularSpeed * data.brakeFactor;
                }
            }
            else
            {
                vR = !(friction > torque) ? torque : 1f;
            }
            if (throttle == 0d)
            {
                angularSpeed = nextSpeed;
                vS = this.ToAngularSpeed(angularSpeed);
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
			float rpm = speed * 60 / 6.2831855f;
			return rpm;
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
            float result = speed * 6.2831855f / 60f;
            return result;
        }
    }
}
