using App.AssetBundles;
using GameServer;

namespace Protocols
{
	/// <summary>
	/// A body of the physics engine, VC. A shape that has built no engine shape gives no engine body.
	/// </summary>
	public class ED : PhysicsObject
	{
		public Bd VC;

		public ED(PhysicsShape shape, bool kinematic, Bo world) : base(shape, kinematic)
		{
			Ed builder = shape as Ed;
			if (builder != null && builder.VD != null)
				VC = new Bd(builder.VD) { IsStatic = kinematic };
		}

		public override void ClearForces() { VC.ClearForces(); }
		public override void AddForce(PositionSample force) { VC.AddForce(EE.A(force)); }
		public override void AddForceAtPosition(PositionSample force, PositionSample position) { VC.AddForce(EE.A(force), EE.A(position)); }
		public override void AddTorque(PositionSample torque) { VC.AddTorque(EE.A(torque)); }
		public override PositionSample GetVelocity() { return EE.a(VC.LinearVelocity); }

		public override PositionSample GetPointVelocity(PositionSample point)
		{
			return GetVelocity() + PositionSample.Cross(EE.a(VC.AngularVelocity), point - GetPosition());
		}

		protected override PositionSample GetPosition() { return EE.a(VC.Position); }
		protected override Float4 GetRotation() { return EE.A(VC.Orientation); }
		protected override void SetPosition(PositionSample position) { VC.Position = EE.A(position); }
		protected override void SetRotation(Float4 rotation) { VC.Orientation = EE.a(rotation); }
		public override void SetVelocity(PositionSample velocity) { VC.LinearVelocity = EE.A(velocity); }
		public override void SetAngularVelocity(PositionSample velocity) { VC.AngularVelocity = EE.A(velocity); }
		public override bool IsAwake() { return VC.IsActive; }
		public override void SetStatic(bool value) { VC.IsStatic = value; }
		public override void SetDamping(float linear, float angular) { VC.SetDamping(linear, angular); }
		public override void SetMass(float mass) { VC.Mass = mass; }
		public override void SetInertia(float inertia) { SetMassProperties(VC.Mass, new PositionSample(inertia, inertia, inertia)); }

		public override PositionSample GetInertia()
		{
			Bi inertia = VC.Inertia;
			return new PositionSample(inertia.M11, inertia.M22, inertia.M33);
		}

		public override void SetMassProperties(float mass, PositionSample inertia)
		{
			VC.SetMassProperties(new Bi(inertia.X, 0f, 0f, 0f, inertia.Y, 0f, 0f, 0f, inertia.Z), mass);
		}
	}
}
