// Stands in for the outside physics library: its rigid body, which is a Jitter2 body while it is in a world.
using Jitter2.Dynamics;
using Jitter2.LinearMath;

namespace Jitter
{
	/// <summary>
	/// A rigid body of one shape. Out of a world it keeps its pose, motion and mass; mass 1 and unit inertia until they are set.
	/// </summary>
	public class RigidBody
	{
		readonly Shape shape;
		Jitter2.Dynamics.RigidBody body;
		JVector position, linearVelocity, angularVelocity;
		JMatrix orientation = JMatrix.Identity;
		JMatrix inertia = JMatrix.Identity;
		float mass = 1f;
		bool isStatic;
		(float, float) damping = (0.002f, 0.005f);	// Jitter2's own

		public RigidBody(Shape shape)
		{
			this.shape = shape;
		}

		public JVector Position
		{
			get { return body == null ? position : JVector.From(body.Position); }
			set { position = value; if (body != null) body.Position = value.J; }
		}

		public JMatrix Orientation
		{
			get { return body == null ? orientation : JMatrix.From(body.Orientation); }
			set { orientation = value; if (body != null) body.Orientation = value.Q; }
		}

		public JVector LinearVelocity
		{
			get { return body == null ? linearVelocity : JVector.From(body.Velocity); }
			set { linearVelocity = value; if (body != null) body.Velocity = value.J; }
		}

		public JVector AngularVelocity
		{
			get { return body == null ? angularVelocity : JVector.From(body.AngularVelocity); }
			set { angularVelocity = value; if (body != null) body.AngularVelocity = value.J; }
		}

		/// <summary>A static body does not move.</summary>
		public bool IsStatic
		{
			get { return isStatic; }
			set { isStatic = value; if (body != null) body.MotionType = value ? MotionType.Static : MotionType.Dynamic; }
		}

		/// <summary>False while the body sleeps or is in no world.</summary>
		public bool IsActive { get { return body != null && body.IsActive; } }

		/// <summary>Share of the linear and the angular velocity lost each step (0 to 1).</summary>
		public void SetDamping(float linear, float angular)
		{
			damping = (linear, angular);
			if (body != null) body.Damping = damping;
		}

		public float Mass
		{
			get { return mass; }
			set { SetMassProperties(Scale(inertia, value / mass), value); }
		}

		public JMatrix Inertia { get { return inertia; } }

		public void SetMassProperties(JMatrix inertia, float mass)
		{
			this.inertia = inertia;
			this.mass = mass;
			if (body != null) body.SetMassInertia(Symmetric(inertia), mass);
		}

		public void AddForce(JVector force)
		{
			// Out of a world the body is null, so this throws; the library's rigid body takes
			// forces whether or not it is in a world.
			body.AddForce(force.J);
		}

		public void AddForce(JVector force, JVector position)
		{
			body.AddForce(force.J, position.J);
		}

		public void AddTorque(JVector torque)
		{
			body.Torque += torque.J;
		}

		public void ClearForces()
		{
			body.Force = Jitter2.LinearMath.JVector.Zero;
			body.Torque = Jitter2.LinearMath.JVector.Zero;
		}

		internal void AddTo(Jitter2.World world)
		{
			body = world.CreateRigidBody();
			body.Tag = this;
			body.AddShapes(shape.Create(), MassInertiaUpdateMode.Preserve);
			body.SetMassInertia(Symmetric(inertia), mass);
			body.Damping = damping;
			Position = position;
			Orientation = orientation;
			LinearVelocity = linearVelocity;
			AngularVelocity = angularVelocity;
			IsStatic = isStatic;
		}

		internal void RemoveFrom(Jitter2.World world)
		{
			position = Position;
			orientation = Orientation;
			linearVelocity = LinearVelocity;
			angularVelocity = AngularVelocity;
			world.Remove(body);
			body = null;
		}

		static JMatrix Scale(JMatrix m, float s)
		{
			return new JMatrix(m.M11 * s, m.M12 * s, m.M13 * s, m.M21 * s, m.M22 * s, m.M23 * s, m.M31 * s, m.M32 * s, m.M33 * s);
		}

		static JSymmetricMatrix Symmetric(JMatrix m)
		{
			return new JSymmetricMatrix(m.M11, m.M12, m.M13, m.M22, m.M23, m.M33);
		}
	}
}
