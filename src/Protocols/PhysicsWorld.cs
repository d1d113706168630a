/*
 * Abstract world that keeps the list of bodies, a fixed time step and a step counter, and leaves
 * body creation, stepping and ray casts to a backend. Ray queries filter candidates through
 * PassesFilter, which uses the collisionMask and bodyFilter that a concrete Raycast stores before
 * querying. UpdateBodies and FinalizeBodies let a subclass read poses out of every body and push
 * pending poses into every body around a step.
 */
using System.Collections.Generic;
using Jitter;

namespace Protocols
{
    /// <summary>
    /// 物理系统
    /// </summary>
    public abstract class PhysicsWorld
    {
        public ShapeFactoryBase shapeFactory;
        public int stepCount;
        public float timeStep = 1f/50f;
        /// <summary>
        /// Elapsed time is derived, not stored: 100 steps at the default 0.02 s give 2 s.
        /// SetElapsedTime truncates, so 0.05 s gives 2 steps.
        /// </summary>
        public float GetElapsedTime() { return stepCount * timeStep; }
        public void SetElapsedTime(float elapsed) { stepCount = (int)(elapsed / timeStep); }

        private readonly List<PhysicsObject> bodies = new List<PhysicsObject>();
        protected uint collisionMask;

        public delegate bool BodyFilter(PhysicsObject body, GameServer.PositionSample normal, float fraction);
        protected PhysicsWorld.BodyFilter bodyFilter;
       
        protected PhysicsWorld() { }
        public abstract PhysicsObject CreateBody(PhysicsShape shape,bool isKinematic);
        public virtual void AddBody(PhysicsObject body)
        {
            if (body != null)
                bodies.Add(body);
            else
                global::b.AppLog.Error("AddPhysicsObject: physicsObject = null");
        }
        /// <summary>
        /// Each body goes through OnBodyRemoved before the list is emptied, so a subclass can
        /// detach it from its engine.
        /// </summary>
        public virtual bool RemoveAllBodies()
        {
            foreach (PhysicsObject body in bodies)
                OnBodyRemoved(body);
            bodies.Clear();
            return true;
        }

        /// <summary>
        /// A body fails when its collisionMask shares no bit with the query mask; a null body skips
        /// that test. With no filter delegate, every remaining body passes.
        /// </summary>
        protected bool PassesFilter(PhysicsObject body, GameServer.PositionSample normal, float fraction)
        {
            if (body != null && ((body.collisionMask & collisionMask) == 0))
                return false;
            if (bodyFilter == null)
                return true;
            return bodyFilter(body, normal, fraction);
        }
        public abstract bool Raycast(out RayHit hit, GameServer.PositionSample start, GameServer.PositionSample end, uint mask, PhysicsWorld.BodyFilter filter);
        public virtual bool Initialize()
        {
            return true;
        }
      
        protected void UpdateBodies()
        {
            foreach (PhysicsObject body in bodies)
                body.UpdateState();
        }

        protected void FinalizeBodies()
        {
            foreach (PhysicsObject body in bodies)
                body.ApplyState();
        }
        public virtual void OnBodyRemoved(PhysicsObject body)
        {
            if (body != null)
            { }
            else
                global::b.AppLog.Error("RemovePhysicsObject: physicsObject = null");
        }
        public virtual bool Reset()
        {
            return true;
        }
        public virtual void Advance()
        {
            stepCount++;
        }

        public bool Raycast(out RayHit hit, GameServer.PositionSample start, GameServer.PositionSample end)
        {
            // Defaults to all mask bits and no filter.
            return Raycast(out hit, start, end, uint.MaxValue, null);
        }
        public bool Raycast(out RayHit hit, GameServer.PositionSample start, GameServer.PositionSample end, uint mask)
        {
            return Raycast(out hit, start, end, mask, null);
        }
    }

}
