/*
 * Adapts a Jitter RigidBody to the game's PhysicsObject interface: each override converts
 * PositionSample vectors and Float4 quaternions through EngineConvert and forwards to engineBody.
 * The engine body is made in the constructor from the shape's built engine shape, and a kinematic
 * body is made static in the engine.
 */
using Jitter;
using GameServer;

namespace Protocols
{
	/// <summary>
	/// A body of the physics engine, engineBody. A shape that has built no engine shape gives no engine body.
	/// </summary>
	public class PhysicsBody : PhysicsObject
	{
		public RigidBody engineBody;

		public PhysicsBody(PhysicsShape shape, bool kinematic, World world) : base(shape, kinematic)
		{
			ShapeBuilder builder = shape as ShapeBuilder;
			// Only a ShapeBuilder whose engine shape is already built yields a body; otherwise
			// engineBody stays null.
			if (builder != null && builder.engineShape != null)
				engineBody = new RigidBody(builder.engineShape) { IsStatic = kinematic };
		}

		public override void ClearForces() { engineBody.ClearForces(); }
		public override void AddForce(PositionSample force) { engineBody.AddForce(EngineConvert.ToJVector(force)); }
		/// <summary>
		/// The position is passed as the point of application, so an off-centre force also adds
		/// torque.
		/// </summary>
		public override void AddForceAtPosition(PositionSample force, PositionSample position) { engineBody.AddForce(EngineConvert.ToJVector(force), EngineConvert.ToJVector(position)); }
		public override void AddTorque(PositionSample torque) { engineBody.AddTorque(EngineConvert.ToJVector(torque)); }
		public override PositionSample GetVelocity() { return EngineConvert.ToPositionSample(engineBody.LinearVelocity); }

		public override PositionSample GetPointVelocity(PositionSample point)
		{
			// Rigid-body point velocity v + ω × (p − x): v (1,0,0), ω (0,0,2) and p − x (1,0,0)
			// give (1,0,0) + (0,2,0) = (1,2,0).
			return GetVelocity() + PositionSample.Cross(EngineConvert.ToPositionSample(engineBody.AngularVelocity), point - GetPosition());
		}

		protected override PositionSample GetPosition() { return EngineConvert.ToPositionSample(engineBody.Position); }
		protected override Float4 GetRotation() { return EngineConvert.ToFloat4(engineBody.Orientation); }
		protected override void SetPosition(PositionSample position) { engineBody.Position = EngineConvert.ToJVector(position); }
		protected override void SetRotation(Float4 rotation) { engineBody.Orientation = EngineConvert.ToJMatrix(rotation); }
		public override void SetVelocity(PositionSample velocity) { engineBody.LinearVelocity = EngineConvert.ToJVector(velocity); }
		public override void SetAngularVelocity(PositionSample velocity) { engineBody.AngularVelocity = EngineConvert.ToJVector(velocity); }
		public override bool IsAwake() { return engineBody.IsActive; }
		public override void SetStatic(bool value) { engineBody.IsStatic = value; }
		public override void SetDamping(float linear, float angular) { engineBody.SetDamping(linear, angular); }
		public override void SetMass(float mass) { engineBody.Mass = mass; }
		/// <summary>
		/// The current mass is kept; the inertia is set the same on all three axes.
		/// </summary>
		public override void SetInertia(float inertia) { SetMassProperties(engineBody.Mass, new PositionSample(inertia, inertia, inertia)); }

		public override PositionSample GetInertia()
		{
			JMatrix inertia = engineBody.Inertia;
			// Only the diagonal of the inertia tensor is returned.
			return new PositionSample(inertia.M11, inertia.M22, inertia.M33);
		}

		public override void SetMassProperties(float mass, PositionSample inertia)
		{
			// The inertia becomes a diagonal tensor with the given principal moments.
			engineBody.SetMassProperties(new JMatrix(inertia.X, 0f, 0f, 0f, inertia.Y, 0f, 0f, 0f, inertia.Z), mass);
		}
	}
}
