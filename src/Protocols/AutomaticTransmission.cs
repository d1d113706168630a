/*
 * Places a gear stage between an engine node (its Parent) and up to two child nodes. Each Update
 * can run the automatic shift logic, which reads and writes the parent EngineWheel's throttle and
 * braking flags. Update then divides the parent's torque by the current gear ratio and multiplies
 * the parent's speed by it, using the vehicle's gear table. ComputeOutputSpeed works the other
 * way: it averages the children's speeds and divides by the ratio. AttachTo must succeed first,
 * because every ratio lookup goes through the gear table it stores.
 */
using UnityEngine;
using Jitter;
namespace Protocols
{
	/// <summary>
	/// 自动挡逻辑
	/// </summary>
    public class AutomaticTransmission : DriveNode
    {
		/// <summary>
		/// When false, Update skips UpdateAutoShift, and the gear changes only when it is set from
		/// outside.
		/// </summary>
		public bool			autoShift			= true;
		/// <summary>
		/// 当前档位
		/// </summary>
		public int			gear				= 0;
		/// <summary>
		/// Counts down after ShiftTo; while it is positive, UpdateAutoShift cuts the engine
		/// throttle.
		/// </summary>
		private float		shiftTimer			= 0f;
		private GearTable	gearModel		= null;
		private float		shiftDelay			= 0.1f;
		/// <summary>
		/// Set to ShiftHoldTime on an upshift and to 0.75 on a downshift; each UpdateAutoShift call
		/// lowers it by deltaTime while it is positive.
		/// </summary>
		private float		shiftCooldown		= 0f;
		private const float ShiftHoldTime		= 1.5f;
        public AutomaticTransmission() { }
		public override float ComputeOutputSpeed(float deltaTime){
            // Gear 0 is neutral: the output follows the parent's speed directly and no ratio is
            // applied.
            if (gear == 0)
            {
                return Parent.AngularSpeed;
            }
            float total = 0f;
            int count = 0;
			int i;
            for (i = 0; i < 2; i++)
            {
                DriveNode child = Children[i];
                if (child != null)
                {
                    total += child.ComputeOutputSpeed(deltaTime);
                    count++;
                }
            }
            total /= count;
            AngularSpeed = total;
            float ratio = gearModel.GetRatio(gear);

            // Example: if the children average 30 rad/s in a gear with ratio 3, the output toward
            // the engine is 10 rad/s.
            return total / ratio;
        }
        public override bool AttachTo(VehicleController vehicle)
        {
            bool bound = base.AttachTo(vehicle);
            if (bound)
            {
                gearModel = vehicle.Parameters.Gears;
                // Attachment fails when the vehicle parameters have no gear table, because Update
                // and the shift logic look up ratios in it.
                return gearModel != null;
            }
            return false;
        }
        public override void Reset()
        {
            gear = 0;
            shiftTimer = 0;
            shiftCooldown = 0;
        }
		/// <summary>
		/// 自动挡逻辑
		/// </summary>
        public override void Update(float timeStep)
        {
            if (Parent == null)
            {
                return;
            }
            if (autoShift)
            {
                this.UpdateAutoShift(timeStep);
            }
            // A zero ratio passes no torque and leaves AngularSpeed unchanged. Otherwise, a parent
            // torque of 300 at ratio 3 gives 100 here, while the parent speed is tripled.
            float ratio = gearModel.GetRatio(gear);
            if (ratio != 0f)
            {
                Torque = Parent.Torque / ratio;
                AngularSpeed = Parent.AngularSpeed * ratio;
            }
            else
            {
                Torque = 0f;
            }
            base.Update(timeStep);
        }
        /// <summary>
        /// Called only for the shift from neutral to first; it also starts the throttle cut through
        /// shiftTimer.
        /// </summary>
        private void ShiftTo(int newGear)
        {
            gear = newGear;
            shiftTimer = shiftDelay;
            shiftCooldown = ShiftHoldTime;
        }
        /// <summary>
        /// Estimates the torque the parent engine would make in targetGear at the current
        /// AngularSpeed. The speed is divided by that gear's ratio, turned into rpm and looked up
        /// on the engine curve. Returns 0 for a zero ratio or when the parent is not an
        /// EngineWheel.
        /// </summary>
        private float TorqueForGear(int targetGear)
        {
			float ratio = gearModel.GetRatio(targetGear);
            if (ratio == 0f)
            {
                return 0f;
            }
            if ((Parent == null) || !(Parent is EngineWheel))
            {
                return 0f;
            }
            EngineWheel engine = Parent as EngineWheel;
			float wheelSpeed = AngularSpeed / ratio;			
            return engine.ComputeEngineTorque(engine.ToRpm(wheelSpeed));
		}
        private void UpdateAutoShift(float deltaTime)
        {
			if ((Parent == null) || !(Parent is EngineWheel))
			{
				return;
			}
			EngineWheel engine = Parent as EngineWheel;
			EngineData data = engine.engineData;
			if (data == null)
			{
				return;
			}
			// A negative gear is treated as reverse: the engine is put in braking mode and no
			// automatic shifting happens.
			if (gear < 0)
			{
				engine.isBraking = true;
				return;
			}
			engine.isBraking = false;
			// Throttle cut after a shift. The timer drops by 1 per call, so with shiftDelay 0.1 it
			// goes to -0.9 on the first call. Throttle stays 0 for that call, and this branch is
			// not entered again.
			if (0f < shiftTimer)
			{
				engine.throttle = 0f;
				shiftTimer -= 1f;
				if (shiftTimer >= 0f)
				{
					engine.throttle = 1f;
				}
			}
			if (engine.IsStalled())
			{
				return;
			}
			if (shiftCooldown > 0f)
			{
				shiftCooldown -= deltaTime;
			}
			// Any throttle input while in neutral engages first gear and ends this call.
			if ((engine.throttleInput > 0f) && (gear == 0))
			{
                this.ShiftTo(1);
                return;
            }
            bool shifted = false;
            bool repeat;

            // Upshift check. It runs once per call because repeat is never set to true here, so at
            // most one gear is gained. It moves up when the next gear's estimated torque divided
            // by its ratio beats the current gear's, and the engine would stay at or above idle
            // rpm in that gear.
            do
            {
                repeat = false;
                if ((gear < gearModel.TopGear()) && (engine.throttleInput > 0f) && (Torque > 0f))
                {
                    int currentGear = gear;
                    int nextGear = currentGear + 1;
                    float nextTorque = this.TorqueForGear(nextGear);
                    float currentTorque = this.TorqueForGear(currentGear);
                    float nextSpeed = AngularSpeed / gearModel.GetRatio(nextGear);
                    float nextRpm = engine.ToRpm(nextSpeed);
                    nextTorque /= gearModel.GetRatio(nextGear);
                    currentTorque /= gearModel.GetRatio(currentGear);
                    if ((nextTorque > currentTorque) && (nextRpm >= data.idleRpm))
                    {
                        gear = nextGear;
                        shifted = true;
                        shiftCooldown = ShiftHoldTime;
                    }
                }
            }
            while (repeat);
            // Downshifts only when no upshift happened this call. It loops, so several gears can
            // be dropped at once while the lower gear gives more torque per ratio and keeps engine
            // rpm at or below shiftRpm. Gear 1 is the floor.
            if (!shifted)
            {
                do
                {
                    repeat = false;
                    if (gear > 1)
                    {
                        int currentGear = gear;
                        int lowerGear = currentGear - 1;
						float lowerTorque = this.TorqueForGear(lowerGear);
						float currentTorque = this.TorqueForGear(currentGear);
                        float lowerSpeed = AngularSpeed / gearModel.GetRatio(lowerGear);
                        float lowerRpm = engine.ToRpm(lowerSpeed);
                        lowerTorque /= gearModel.GetRatio(lowerGear);
                        currentTorque /= gearModel.GetRatio(currentGear);
                        if ((lowerTorque > currentTorque) && (lowerRpm <= data.shiftRpm))
                        {
                            gear = lowerGear;
                            repeat = true;
                            shiftCooldown = 0.75f;
                        }
                    }
                }
                while (repeat);
            }
        }
    }
}
