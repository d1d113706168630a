// Stands in for the outside physics library: its world, which a Jitter2 world steps.

namespace Jitter
{
	/// <summary>
	/// A world of bodies.
	/// </summary>
	public class World
	{
		readonly Jitter2.World world = new Jitter2.World();

		public World(CollisionSystem collisionSystem)
		{
			collisionSystem.world = world;
		}

		/// <summary>Jitter2's world holds unmanaged memory.</summary>
		~World()
		{
			world.Dispose();
		}

		/// <summary>Adds the body.</summary>
		public void AddBody(RigidBody body)
		{
			body.AddTo(world);
		}

		/// <summary>Removes the body.</summary>
		public void RemoveBody(RigidBody body)
		{
			body.RemoveFrom(world);
		}

		/// <summary>Steps the world by timeStep seconds.</summary>
		public void Step(float timeStep, bool multithread)
		{
			world.Step(timeStep, multithread);
		}

		/// <summary>The contact settings.</summary>
		public ContactSettings GetContactSettings()
		{
			return contactSettings;
		}

		readonly ContactSettings contactSettings = new ContactSettings();

		/// <summary>
		/// Contact settings. Jitter2 keeps its contact tolerances to itself, so a value set here changes nothing.
		/// </summary>
		public class ContactSettings
		{
			/// <summary>Sets a contact tolerance (the game sets 0.1).</summary>
			public void SetTolerance(float value)
			{
			}
		}
	}
}
