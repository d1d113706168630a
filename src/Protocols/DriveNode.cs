namespace Protocols
{
	/// <summary>
	/// A node of a vehicle's drivetrain (engine, gearbox, differential, wheel): it passes torque down to its children
	/// and takes their speed back up.
	/// </summary>
	public abstract class DriveNode
	{
		/// <summary>
		/// Two slots. Empty slots stay null and are skipped by Update.
		/// </summary>
		public DriveNode[] Children = new DriveNode[2];
		public DriveNode Parent;
		public float Torque;
		public float AngularSpeed;
		/// <summary>Share of the parent's torque (two children share it).</summary>
		public float TorqueShare = 0.5f;

		private VehicleController vehicle;
		private float damping = 1f;
		private float stiffness = 1f;

		public virtual float ComputeOutputSpeed(float deltaTime)
		{
			return AngularSpeed;
		}

		/// <summary>Updates the children.</summary>
		public virtual void Update(float timeStep)
		{
			// Recurses through the whole subtree.
			foreach (DriveNode child in Children)
				if (child != null)
					child.Update(timeStep);
		}

		public virtual void Reset()
		{
			Torque = 0f;
			AngularSpeed = 0f;
		}

		/// <summary>
		/// Clears the parent and vehicle links only; the node stays in its parent's Children array.
		/// </summary>
		public virtual bool Detach()
		{
			Parent = null;
			vehicle = null;
			return true;
		}

		/// <summary>Binds the node to the vehicle.</summary>
		public virtual bool AttachTo(VehicleController vehicle)
		{
			this.vehicle = vehicle;
			// The vehicle is stored even when it is null, but the call then returns false.
			return vehicle != null;
		}

		/// <summary>Sets child index.</summary>
		public void SetChild(int index, DriveNode child)
		{
			// With the default array, index must be 0 or 1; other values throw.
			Children[index] = child;
		}

		/// <summary>The vehicle.</summary>
		public VehicleController GetVehicle()
		{
			return vehicle;
		}

		/// <summary>Inverse stiffness: a factor of the spin gain, as an inverse inertia is.</summary>
		public float GetInverseStiffness() { return 1f / stiffness; }
		/// <summary>
		/// A value of 0 makes GetInverseStiffness, and likewise GetInverseDamping, return infinity.
		/// </summary>
		public void SetStiffness(float value) { stiffness = value; }

		/// <summary>Inverse damping: the other factor of the spin gain.</summary>
		public float GetInverseDamping() { return 1f / damping; }
		public void SetDamping(float value) { damping = value; }
	}
}
