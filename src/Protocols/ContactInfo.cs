/*
 * Defines ContactInfo, a small record of a count and a depth, and PhysicsObject, the abstract base
 * for rigid bodies that an engine backend implements. Each PhysicsObject owns a StateBuffer.
 * UpdateState copies the engine's pose into the buffer while the body is awake. ApplyState pushes
 * any position or rotation marked dirty in the buffer back into the engine, then clears the marks.
 * UnityPhysicsWorld.Advance calls ApplyState on every body before a step and UpdateState after it,
 * so edits made through the buffer reach the simulation and the results come back out.
 */
using UnityEngine;
//物理学相关
using Jitter;

namespace Protocols
{
	/// <summary>
	/// 碰撞面片
	/// </summary>
	public class ContactInfo
	{
		/// <summary>
		/// 面片索引
		/// </summary>
		public int contactCount;
		/// <summary>
		/// 击中距离 0-1f
		/// </summary>
		public float contactDepth;

		/// <summary>
		/// Stores the values as given; no range check is made on the depth.
		/// </summary>
		public ContactInfo(int count,float depth){
			contactCount = count;
			contactDepth= depth;
        }
    }


    /// <summary>
    /// 刚体物理
    /// </summary>
    public abstract class PhysicsObject
    {
        public PhysicsShape shape;
        public StateBuffer stateBuffer;

        protected bool isActive = false;
        public bool GetIsActive() { return isActive; }

        private bool isKinematic = false;
        public bool GetIsKinematic() { return isKinematic; }
        private void SetIsKinematic(bool value) { isKinematic = value; }

        public long collisionGroup = 0xffffffff;	//碰撞体类型
        /// <summary>
        /// PhysicsWorld.PassesFilter rejects a body in a ray query when this mask shares no bit
        /// with the query mask; the default sets the low 32 bits.
        /// </summary>
        public long collisionMask = 0xffffffff;	//碰撞体分组

        /// <summary>
        /// Per-body contact info. UnityPhysicsWorld.Raycast reports it for a hit and falls back to
        /// the shape's shapeInfo when it is null.
        /// </summary>
        private ContactInfo contactInfo = null;
        public ContactInfo GetContactInfo() { return contactInfo; }
        private void AssignContactInfo(ContactInfo value) { contactInfo = value; }

        /// <summary>
        /// Kinematic bodies get a single-slot StateBuffer without interpolation; dynamic bodies get
        /// a two-slot buffer that also keeps the previous pose.
        /// </summary>
        protected PhysicsObject(PhysicsShape bodyShape, bool kinematic)
        {
            shape = bodyShape;
            SetIsKinematic(kinematic);
            stateBuffer = new StateBuffer(!kinematic);
        }

        public abstract void ClearForces();

		public abstract void AddForce(GameServer.PositionSample force);

        public abstract void AddForceAtPosition(GameServer.PositionSample force,GameServer.PositionSample position);

        public abstract GameServer.PositionSample GetVelocity( );

        public abstract GameServer.PositionSample GetPointVelocity(GameServer.PositionSample point);

        /// <summary>
        /// 获得位置
        /// </summary>
        protected abstract GameServer.PositionSample GetPosition();

        protected virtual void GetState(out GameServer.PositionSample position, out GameServer.Float4 rotation)
        {
            position = GetPosition();
            rotation = GetRotation();
        }

		/// <summary>
		/// 获得四元组
		/// </summary>
		protected abstract GameServer.Float4 GetRotation();

		public abstract GameServer.PositionSample GetInertia();

        public abstract bool IsAwake();

        /// <summary>
        /// 提交更新
        /// </summary>
        public virtual void UpdateState()
        {
            // Sleeping bodies leave the buffer untouched, so its current and previous slots keep
            // their last values.
            if (this.IsAwake())
                stateBuffer.SetState(GetPosition(), GetRotation());
        }

        public virtual void ApplyState()
        {
            if (stateBuffer.IsPositionDirty())
                SetPosition(stateBuffer.GetCurrentPosition());
            if (stateBuffer.IsRotationDirty())
                SetRotation(stateBuffer.GetCurrentRotation());
            // Because the marks are cleared after the push, a pose set through the buffer is sent
            // to the engine only once.
            stateBuffer.ClearDirty();
        }

        public abstract void SetStatic(bool value);

        public virtual void SetIsActive(bool value)
        {
            isActive = value;
        }

        public virtual void SetContactInfo(ContactInfo value)
        {
            AssignContactInfo(value);
        }

        public abstract void AddTorque(GameServer.PositionSample torque);

		public abstract void SetInertia(float inertia);
		
		public abstract void SetVelocity(GameServer.PositionSample velocity);

        protected virtual void SetState(GameServer.PositionSample position, GameServer.Float4 rotation)
        {
            SetPosition(position);
            SetRotation(rotation);
        }

        public abstract void SetDamping(float linear, float angular);

        public abstract void SetMassProperties(float mass, GameServer.PositionSample inertia);

        protected abstract void SetPosition(GameServer.PositionSample position);

        /// <summary>
        /// 质量
        /// </summary>
        public abstract void SetMass(float mass);

        protected abstract void SetRotation(GameServer.Float4 rotation);

        public abstract void SetAngularVelocity(GameServer.PositionSample velocity);

    }

}
