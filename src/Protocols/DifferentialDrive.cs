/*
 * Splits the torque coming from its parent between up to two child wheels and reports their
 * averaged speed back up, scaled by gearRatio.
 */
using UnityEngine;
using Jitter;
namespace Protocols
{
	/// <summary>
	/// 差速器
	/// </summary>
    public class DifferentialDrive : DriveNode
    {
		public float				ratio					= 0f;
		/// <summary>
		/// 差速器
		/// </summary>
		public float				gearRatio					= 1f;

		public bool					lockedFront					= false;

		public bool					lockedRear					= false;

        public DifferentialDrive() { }
		public override float ComputeOutputSpeed(float deltaTime){
            float total = 0f;
            int count = 0;
			int i;
            for (i = 0; i < 2; i++)
            {
                DriveNode child = Children[i];
                if (child != null)
                {
                    // Reads each child's current AngularSpeed instead of asking the child to
                    // compute it, so wheel speeds must already be up to date.
                    total += child.AngularSpeed;
                    count++;
                }
            }

            total /= count;//两个轮子求得平均值
            AngularSpeed = total;
			return total / gearRatio;
		}
		/// <summary>
		/// Torque is divided and speed multiplied by gearRatio. Each Wheel child then gets Torque
		/// times its TorqueShare added to the torque it already holds; for example, 400 with shares
		/// of 0.5 adds 200 to each wheel.
		/// </summary>
		public override void Update(float timeStep){
			Torque = Parent.Torque / gearRatio;
			AngularSpeed = Parent.AngularSpeed * gearRatio;
			for (int i = 0; i < 2;i++)
			{
				DriveNode child = Children[i];
				if ((child != null) && (child is Wheel))
				{
					Wheel wheel = child as Wheel;
					float torque = Torque * wheel.TorqueShare;
					wheel.Torque += torque;
				}
			}
        }
		public float ComputeSteerAngle()
		{
			// While ratio keeps its default of 0, the result is always 0.
			return this.GetVehicle().DistanceTravelled * Mathf.Deg2Rad * ratio;
		}
		public void SetWheels(Wheel left, Wheel right)
        {
			this.SetChild(0, left);
			this.SetChild(1, right);
		}


    }
}
