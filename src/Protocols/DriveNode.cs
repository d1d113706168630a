namespace Protocols
{
	/// <summary>
	/// A node of a vehicle's drivetrain (engine, gearbox, differential, wheel): it passes torque down to its children
	/// and takes their speed back up.
	/// </summary>
	public abstract class DriveNode
	{
		/// <summary>Children.</summary>
		public DriveNode[] vq = new DriveNode[2];
		/// <summary>Parent.</summary>
		public DriveNode vQ;
		/// <summary>Torque.</summary>
		public float vR;
		/// <summary>Angular speed.</summary>
		public float vS;
		/// <summary>Share of the parent's torque (two children share it).</summary>
		public float vr = 0.5f;

		private VehicleController vehicle;
		private float damping = 1f;
		private float stiffness = 1f;

		public virtual float ComputeOutputSpeed(float deltaTime)
		{
			return vS;
		}

		/// <summary>Updates the children.</summary>
		public virtual void Update(float timeStep)
		{
			foreach (DriveNode child in vq)
				if (child != null)
					child.Update(timeStep);
		}

		public virtual void Reset()
		{
			vR = 0f;
			vS = 0f;
		}

		public virtual bool Detach()
		{
			vQ = null;
			vehicle = null;
			return true;
		}

		/// <summary>Binds the node to the vehicle.</summary>
		public virtual bool A(VehicleController vehicle)
		{
			this.vehicle = vehicle;
			return vehicle != null;
		}

		/// <summary>Sets child index.</summary>
		public void A(int index, DriveNode child)
		{
			vq[index] = child;
		}

		/// <summary>The vehicle.</summary>
		public VehicleController c()
		{
			return vehicle;
		}

		/// <summary>Inverse stiffness: a factor of the spin gain, as an inverse inertia is.</summary>
		public float a() { return 1f / stiffness; }
		public void C(float value) { stiffness = value; }

		/// <summary>Inverse damping: the other factor of the spin gain.</summary>
		public float B() { return 1f / damping; }
		public void b(float value) { damping = value; }
	}
}
