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
                DriveNode child = vq[i];
                if (child != null)
                {
                    total += child.vS;
                    count++;
                }
            }

            total /= count;//两个轮子求得平均值
            vS = total;
			float output = total / gearRatio;
			
			return output;
		}
		public override void Update(float timeStep){
			vR = vQ.vR / gearRatio;
			vS = vQ.vS * gearRatio;
			for (int i = 0; i < 2;i++)
			{
				DriveNode child = vq[i];
				if ((child != null) && (child is Wheel))
				{
					Wheel wheel = child as Wheel;
					float torque = vR * wheel.vr;
					wheel.vR += torque;
				}
			}
        }
		public float ComputeSteerAngle()
		{
			float angle = this.c().DistanceTravelled * 0.017453292f * ratio;
			return angle;
		}
		public void SetWheels(Wheel left, Wheel right)
        {
			this.A(0, left);
			this.A(1, right);
		}


    }
}
