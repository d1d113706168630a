/*
 * Drives a UnityPhysicsWorld through its public calls: a ball settling on a ground mesh, bodies
 * re-added after Reset, raycasts narrowed by a filter or a collision mask, a mesh shape placed by
 * its transform, and a feature map's texel lookup. A nested Car builds a full drivetrain over a
 * sphere body and is stepped by hand, so the tests can check car speed, wheel spin and tyre force
 * against numbers derived from its parameters. Each test builds its own world, and worlds share no
 * state.
 */
using System;
using System.Reflection;
using GameServer;
using Protocols;
using StartMenu;
using UnityEngine;
using Xunit;

public class PhysicsTests
{
	/// <summary>A world whose ground is a 40 m square at y = 1, built from a Unity mesh (Unity winding).</summary>
	static UnityPhysicsWorld WorldWithGround(bool useGrid, out PhysicsObject ground)
	{
		// The mesh quad lies at y = 0 and the transform lifts it to y = 1, so the ground surface
		// sits at y = 1.
		var world = new UnityPhysicsWorld();
		world.Initialize();
		var mesh = new Mesh
		{
			vertices = new[] { new Vector3(-20, 0, -20), new Vector3(-20, 0, 20), new Vector3(20, 0, 20), new Vector3(20, 0, -20) },
			triangles = new[] { 0, 1, 2, 0, 2, 3 }
		};
		var transform = new GameObject("ground").transform;
		transform.position = new Vector3(0, 1, 0);
		var builder = (MeshBodyBuilder)world.shapeFactory.CreateBodyMeshShape(mesh, transform);
		// useGrid is private, so reflection sets it. It must be set before Build, because Build
		// produces the shape the body uses.
		typeof(MeshBodyBuilder).GetField("useGrid", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(builder, useGrid);
		builder.Build();
		ground = world.CreateBody(builder, true);
		world.AddBody(ground);
		return world;
	}

	static PhysicsObject Ball(PhysicsWorld world, PositionSample position)
	{
		// Every ball has a radius of 0.5 m, so a ball resting on the ground has its centre at 1 +
		// 0.5 = 1.5.
		var ball = world.CreateBody(world.shapeFactory.CreateSphereShape(0.5f), false);
		ball.stateBuffer.SetPosition(position);
		world.AddBody(ball);
		return ball;
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void BallDroppedOnGroundMeshComesToRestOnIt(bool useGrid)
	{
		var world = WorldWithGround(useGrid, out _);
		var ball = Ball(world, new PositionSample(1, 5, 2));

		for (int i = 0; i < 100; i++)
			world.Advance();

		var position = ball.stateBuffer.GetCurrentPosition();
		Assert.Equal(100, world.stepCount);
		// 1.5 is the ground height of 1 plus the ball's radius of 0.5, checked to one decimal. X
		// and Z must stay at the drop point, so the ball can't have rolled off.
		Assert.Equal(1.5f, position.Y, 1);
		Assert.Equal(1f, position.X, 2);
		Assert.Equal(2f, position.Z, 2);
	}

	[Fact]
	public void BodiesAddedAgainAfterAResetKeepTheirState()
	{
		var world = WorldWithGround(true, out var ground);
		var ball = Ball(world, new PositionSample(1, 5, 2));
		for (int i = 0; i < 100; i++)
			world.Advance();

		// Reset clears the world but not the body objects. Re-adding them must keep the ball's
		// rested position, so it stays at 1.5 over the next ten steps.
		world.Reset();
		world.AddBody(ground);
		world.AddBody(ball);
		for (int i = 0; i < 10; i++)
			world.Advance();
		Assert.Equal(1.5f, ball.stateBuffer.GetCurrentPosition().Y, 1);
		// The ray at x = 3, z = 4 passes about 2.8 m from the ball's centre at (1, 2), more than
		// its 0.5 m radius, so it must reach the ground.
		Assert.True(world.Raycast(out RayHit hit, new PositionSample(3, 11, 4), new PositionSample(3, -9, 4)));
		Assert.Same(ground, hit.body);
	}

	[Fact]
	public void RaycastSkipsBodiesThatTheFilterOrTheMaskRejects()
	{
		var world = WorldWithGround(true, out var ground);
		var ball = Ball(world, new PositionSample(2, 3, -1));
		world.Advance();
		var start = new PositionSample(2, 11, -1);
		var end = new PositionSample(2, -9, -1);

		// The ray runs straight down through the ball's centre, so the ball at y = 3 is met before
		// the ground at y = 1.
		Assert.True(world.Raycast(out RayHit hit, start, end));
		Assert.Same(ball, hit.body);
		// The filter returns false for the ball, so the ray goes on to the ground below it.
		Assert.True(world.Raycast(out hit, start, end, uint.MaxValue, (body, normal, fraction) => body != ball));
		Assert.Same(ground, hit.body);

		ball.collisionMask = 2;
		// The ball's mask 2 shares no bit with the ray's mask 1, so the ball is skipped and the
		// ground is hit.
		Assert.True(world.Raycast(out hit, start, end, 1));
		Assert.Same(ground, hit.body);
		ground.collisionMask = 1;
		Assert.True(world.Raycast(out hit, start, end, 2));
		Assert.Same(ball, hit.body);
		// Mask 4 shares no bit with the ball's 2 or the ground's 1, so nothing is hit and Raycast
		// returns false.
		Assert.False(world.Raycast(out hit, start, end, 4));
	}

	/// <summary>
	/// A car as its controller would make it: engine, gearbox, two differentials and four wheels, each wheel held up
	/// by its share of the weight where a ray down from it meets the ground.
	/// </summary>
	class Car : VehicleController
	{
		public float EngineSpeed, StrongestTyreForce;

		/// <summary>
		/// Builds the tree engine → automatic transmission → one differential per axle → two wheels
		/// each. Each link is set from both ends (SetChild, then Parent). Wheel index 2 * axle +
		/// side gives wheels 0 and 1 on the first differential and 2 and 3 on the second.
		/// </summary>
		public Car(PhysicsWorld world, PhysicsObject body) : base(world)
		{
			SetBody(body);
			Parameters = new VehicleParameters();
			Parameters.Engine.torqueCurveRpms.AddRange(new[] { 0f, 2000f, 4000f, 6000f });
			Parameters.Engine.torqueCurve.AddRange(new[] { 150f, 300f, 350f, 250f });
			Parameters.Gears.ratios.AddRange(new[] { 0f, 0.3f, 0.5f, 0.7f, 0.9f });
			Engine = new EngineWheel();
			Transmission = new AutomaticTransmission();
			Engine.AttachTo(this);
			Transmission.AttachTo(this);
			Engine.SetChild(0, Transmission);
			Transmission.Parent = Engine;
			for (int axle = 0; axle < 2; axle++)
			{
				var differential = Differentials[axle] = new DifferentialDrive { Parent = Transmission };
				differential.AttachTo(this);
				Transmission.SetChild(axle, differential);
				for (int side = 0; side < 2; side++)
				{
					Wheels[2 * axle + side] = new TireForceModel();
					Wheels[2 * axle + side].Attach(differential, Parameters.WheelDefaults);
				}
				differential.SetWheels(Wheels[2 * axle], Wheels[2 * axle + 1]);
			}
		}

		/// <summary>
		/// Each step feeds the throttle to the engine. Then, for every wheel, it casts a 2 m ray
		/// down from the wheel mount, ignoring the car's own body. It pushes the body up at the
		/// contact with a quarter of the weight, applies the tyre force when CalculateForces
		/// reports one, and spins the wheel. Clearing Torque after UpdateRotation means each step
		/// starts the wheel from zero torque.
		/// </summary>
		public override void OnFixedStep(float deltaTime)
		{
			Engine.throttleInput = Throttle;
			Engine.Update(deltaTime);
			float load = Parameters.Mass * 9.81f / 4f;
			for (int i = 0; i < 4; i++)
			{
				Wheel wheel = Wheels[i];
				PositionSample mount = GetPosition() + Parameters.WheelOffsets[i];
				// IsDifferentBody as the filter keeps the ray from hitting the car's own sphere,
				// which would otherwise sit under every mount.
				wheel.IsGrounded = GetWorld().Raycast(out wheel.Contact, mount, mount - new PositionSample(0, 2, 0), uint.MaxValue, IsDifferentBody);
				wheel.RideHeight = load;
				wheel.WorldAnchor = wheel.Contact.position;
				wheel.LastPosition = wheel.Contact.position + new PositionSample(0, wheel.GetRadius(), 0);
				GetBody().AddForceAtPosition(new PositionSample(0, load, 0), wheel.Contact.position);
				if (wheel.CalculateForces(deltaTime, out PositionSample point, out PositionSample force))
					wheel.AddSlipWork(point, force);
				// The force is read even when CalculateForces returns false, so StrongestTyreForce
				// tracks the largest magnitude over every wheel and step.
				StrongestTyreForce = Math.Max(StrongestTyreForce, force.Length());
				wheel.UpdateRotation(deltaTime);
				wheel.Torque = 0f;
			}
			EngineSpeed = Engine.ComputeOutputSpeed(deltaTime);
		}
	}

	/// <summary>
	/// A 1600 kg sphere with the inertia of a 1.9 × 1.32 × 4.8 box carries the car. One Advance and
	/// Update come before the throttle is set, so the controller starts from a placed, settled
	/// body. Each of the 50 steps then runs the controller, the world and the car's Update, in that
	/// order.
	/// </summary>
	static float DriveFor(float throttle, out Car car)
	{
		var world = WorldWithGround(true, out _);
		var body = world.CreateBody(world.shapeFactory.CreateSphereShape(0.5f), false);
		body.SetMassProperties(1600f, PhysicsConvert.ComputeInertia(new PositionSample(1.9f, 1.32f, 4.8f), 1600f));
		world.AddBody(body);
		car = new Car(world, body);
		car.PlaceOnGround(new PositionSample(0.3f, 0, 0.7f), Transform3D.FromRotation(new Float4(0, 0, 0, 1)), PositionSample.Zero);
		world.Advance();
		car.Update(world.timeStep);
		car.Throttle = throttle;
		for (int i = 0; i < 50; i++)
		{
			car.OnFixedStep(world.timeStep);
			world.Advance();
			car.Update(world.timeStep);
		}
		return car.SpeedKmh();
	}

	[Fact]
	public void CarAcceleratesUnderThrottleAndStandsWithout()
	{
		// held at their grip, the tyres let the wheels spin up ahead of the car in first gear
		float speed = DriveFor(1f, out Car car);
		// 3.6 km/h is 1 m/s after 50 steps.
		Assert.Equal(3.6f, speed, 1);
		// Wheel surface speed is ω·r in m/s, times 3.6 for km/h. It must be two to three times the
		// car's speed, so the tyres are slipping.
		Assert.InRange(car.Wheels[0].AngularVelocity * car.Wheels[0].GetRadius() * 3.6f, speed * 2, speed * 3);
		Assert.Equal(1, car.CurrentGear());
		Assert.True(car.GetEngineRpm() > car.Parameters.Engine.idleRpm);
		// the strongest tyre force is the grip of a quarter of the car's weight
		float load = car.Parameters.Mass * 9.81f / 4f;
		TireProfile tyre = car.Parameters.WheelDefaults.Profile;
		// The peak force is the quarter load times the friction coefficient, damped by
		// exp(-LoadFalloff · load), times the longitudinal grip ratio, 0.85 and √2.5. It is
		// checked to the nearest whole unit.
		Assert.Equal(load * tyre.Friction * (float)Math.Exp(-tyre.LoadFalloff * load) * tyre.LongitudinalGripRatio * 0.85f * (float)Math.Sqrt(2.5), car.StrongestTyreForce, 0);
		Assert.Equal(0f, DriveFor(0f, out car), 1);
		Assert.Equal(0, car.CurrentGear());
		// At zero throttle the engine sits at idle: rpm × 2π / 60 in rad/s. An idle of 800 rpm,
		// for example, gives about 83.8 rad/s.
		Assert.Equal(car.Parameters.Engine.idleRpm * 2 * (float)Math.PI / 60, car.EngineSpeed, 2);
	}

	[Fact]
	public void AMeshShapeStandsWhereItsTransformPutsIt()
	{
		var world = new UnityPhysicsWorld();
		world.Initialize();
		// Eight corners of a 2 m cube around the origin. Placed at x = 5 by its transform, it
		// spans x 4 to 6 and y -1 to 1.
		var mesh = new Mesh { vertices = new[] { new Vector3(-1, -1, -1), new Vector3(1, -1, -1), new Vector3(-1, 1, -1), new Vector3(1, 1, -1), new Vector3(-1, -1, 1), new Vector3(1, -1, 1), new Vector3(-1, 1, 1), new Vector3(1, 1, 1) } };
		var transform = new GameObject("box").transform;
		transform.position = new Vector3(5, 0, 0);
		world.AddBody(world.CreateBody(world.shapeFactory.CreateMeshShape(mesh, transform), true));
		world.Advance();

		Assert.True(world.Raycast(out RayHit hit, new PositionSample(5, 10, 0), new PositionSample(5, -10, 0)));
		Assert.Equal(1f, hit.position.Y, 2);
		// x = 9 lies outside the cube's span of 4 to 6, so the ray misses.
		Assert.False(world.Raycast(out hit, new PositionSample(9, 10, 0), new PositionSample(9, -10, 0)));
	}

	[Fact]
	public void TheFeatureMapBlendsNeighbouringTexelsWhenAskedTo()
	{
		// The object is inactive while the mesh and bitmap are attached, and Unity defers a
		// component's Awake until its object is active. So FeatureMap only starts once Bitmap is
		// set.
		var map = new GameObject("map") { active = false };
		// The two vertices span 4 m in x and 1 m in z, matching the 4 × 1 bitmap: one texel per
		// metre.
		map.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(0, 0, 0), new Vector3(4, 0, 1) } };
		var bitmap = new Texture2D(4, 1);
		for (int x = 0; x < 4; x++)
			bitmap.SetPixel(x, 0, new Color(x / 3f, 0, 0));
		map.AddComponent<FeatureMap>().Bitmap = bitmap;
		map.active = true;

		// 1.25 m lies in the second texel from the left, which the flipped bitmap keeps in its third column
		Assert.True(map.GetComponent<FeatureMap>().GetFeature(new Vector2(1.25f, 0.5f), out Color color));
		Assert.Equal(2 / 3f, color.r, 3);
		Assert.True(map.GetComponent<FeatureMap>().GetFeature(new Vector2(1.25f, 0.5f), out color, true));
		// Blending weights the third column by 0.25 and the fourth by 0.75: 2/3 × 0.25 + 1 × 0.75
		// ≈ 0.917.
		Assert.Equal(2 / 3f * 0.25f + 0.75f, color.r, 3);
		Assert.Equal(1f, color.a, 3);
	}
}
