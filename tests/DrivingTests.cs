/*
 * Builds small driving scenes in code and checks how cars, AI drivers, splines and circuits behave
 * in them. The static helpers make a floor box, a four-wheeled car, a spline and a circuit; the
 * car and the circuit are set up while inactive and then activated, and each test combines them.
 * Each test then steps simulated time and checks positions, directions, inputs or fired events
 * against values worked out from the geometry. Tests create the floor before the car that stands
 * on it, and the spline before the circuit or follower that reads it.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// Tracks and driving: cars on their suspension, AI laps, splines, skid marks and circuits.
public class DrivingTests : EngineTest
{
	/// <summary>
	/// Car and the tank test both put only this layer's bit, 1 &lt;&lt; 8 = 256, into their floor
	/// masks. The circuit test puts its floor on layer 0 instead.
	/// </summary>
	private const int FloorLayer = 8;

	/// <summary>
	/// Setting parent before localPosition makes the offset relative to the parent, not to the
	/// world.
	/// </summary>
	private static Transform Child(Transform parent, string name, Vector3 localPosition)
	{
		Transform t = new GameObject(name).transform;
		t.parent = parent;
		t.localPosition = localPosition;
		return t;
	}

	/// <summary>
	/// A 1000 x 1 x 1000 box whose centre sits half a unit below top, so its upper face is exactly
	/// at top. For example, Floor(10f) centres the box at 9.5, and its surface is at 10.
	/// </summary>
	private static void Floor(float top, int layer = FloorLayer)
	{
		GameObject floor = new GameObject("Floor");
		floor.layer = layer;
		floor.AddComponent<BoxCollider>().size = new Vector3(1000f, 1f, 1000f);
		floor.transform.position = new Vector3(0f, top - 0.5f, 0f);
	}

	// A car on four wheels whose suspension rays look for the floor layer, built inactive and then
	// woken, as a scene load would.
	private static VehicleController Car(string name, Vector3 position)
	{
		GameObject car = new GameObject(name);
		// The car stays inactive while its components and fields are filled in, so their wake-up
		// code runs only on activation at the end, with every value already set.
		car.SetActive(false);
		car.transform.position = position;
		Transform root = Child(car.transform, "Root", Vector3.zero);
		car.AddComponent<Animator>();
		VehicleController controller = car.AddComponent<VehicleController>();
		controller.cog = Child(car.transform, "Cog", Vector3.zero);
		controller.root = root;
		controller.maskForFloor = 1 << FloorLayer;
		// With these suspension values, a car dropped at a height of 0.9 over a floor at 0 is
		// expected to settle within 0.05 of that height.
		controller.suspensionStiffnes = 20f;
		controller.suspensionDistance = 1f;
		controller.suspensionDamper = 3f;
		controller.engineForce = 10f;
		controller.longitudinalDrag = 0.05f;
		// The car has two gear entries and an acceleration curve that falls from 1 at 0 to 0 at 1.
		// The drift curve maps -2..2 linearly onto -1..1.
		controller.gears = new float[] { 10f, 20f };
		controller.accelerationCurve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0f));
		controller.driftAnimCurve = new AnimationCurve(new Keyframe(-2f, -1f), new Keyframe(2f, 1f));
		WheelsController wheels = car.AddComponent<WheelsController>();
		GameObject shadow = new GameObject("Shadow");
		shadow.AddComponent<SpriteRenderer>();
		// wheelShadow is a non-public instance field of WHEEL, so it is set through reflection.
		// All four wheels share the one shadow object.
		FieldInfo shadowField = typeof(WheelsController.WHEEL).GetField("wheelShadow", BindingFlags.Instance | BindingFlags.NonPublic);
		wheels.wheels = new WheelsController.WHEEL[4];
		for (int i = 0; i < 4; i++)
		{
			WheelsController.WHEEL wheel = new WheelsController.WHEEL();
			// Wheel i sits at x -1 for even i and x +1 for odd i, at z -1.5 for i 0 and 1 and z
			// +1.5 for i 2 and 3. Wheels 0 and 2 are therefore on the left, where the skid-mark
			// test looks for its marks.
			wheel.suspensionPoint = Child(root, "Wheel" + i, new Vector3(i % 2 == 0 ? -1f : 1f, 0f, i < 2 ? -1.5f : 1.5f));
			wheel.wheel = Child(wheel.suspensionPoint, "Tyre", Vector3.zero);
			shadowField.SetValue(wheel, shadow);
			wheels.wheels[i] = wheel;
		}
		car.SetActive(true);
		return controller;
	}

	/// <summary>
	/// The points are given relative to position: the square test lifts the spline by 1 and expects
	/// every circuit point 1 higher.
	/// </summary>
	private static BezierSplineComponent Spline(Vector3 position, params Vector3[] points)
	{
		BezierSplineComponent spline = new GameObject("Spline").AddComponent<BezierSplineComponent>();
		spline.transform.position = position;
		spline.Spline.points = points;
		return spline;
	}

	// A right-hand loop of radius r from the origin (see RaceScene.Loop).
	private static BezierSplineComponent Loop(float r, params float[] angles)
	{
		return Spline(Vector3.zero, RaceScene.Loop(r, angles));
	}

	/// <summary>
	/// Like Car, the circuit is built inactive, so that on activation it finds its one-spline
	/// array, the open/closed flag and divs already set. divs is 4 unless the caller passes another
	/// value.
	/// </summary>
	private static Circuit Circuit(BezierSplineComponent spline, bool isSegment, int divs = 4)
	{
		GameObject go = new GameObject("Circuit");
		go.SetActive(false);
		Circuit circuit = go.AddComponent<Circuit>();
		circuit.circuitSplines = new BezierSplineComponent[] { spline };
		circuit.isSegment = isSegment;
		circuit.divs = divs;
		go.SetActive(true);
		return circuit;
	}

	/// <summary>
	/// Compares the two vectors by Euclidean distance, with a tolerance of 0.01 unless given, and
	/// puts both values in the failure message.
	/// </summary>
	private static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
	{
		Assert.True((expected - actual).magnitude <= tolerance, "expected " + expected + ", got " + actual);
	}

	/// <summary>
	/// After the car settles, full Vertical input must carry it more than 5 units along +z in 1.5 s
	/// with no sideways drift. Full Horizontal input must then turn its nose past 30 degrees to the
	/// right, since forward.x &gt; 0.5 means sin(yaw) &gt; 0.5.
	/// </summary>
	[Fact]
	public void KeyboardThrottleDrivesTheCarForwardAndSteeringTurnsIt()
	{
		Floor(0f);
		VehicleController car = Car("Car", new Vector3(0f, 0.9f, 0f));
		car.gameObject.AddComponent<VehicleKeyboardInput>();
		Step(0.5f);
		Near(new Vector3(0f, 0.9f, 0f), car.transform.position, 0.05f);

		Input.SetAxis("Vertical", 1f);
		Step(1.5f);
		Assert.True(car.transform.position.z > 5f);
		Assert.True(Mathf.Abs(car.transform.position.x) < 0.01f);
		Assert.True(car.engineRPM > 0f);

		Input.SetAxis("Horizontal", 1f);
		Step(1f);
		Assert.True(car.transform.forward.x > 0.5f);
		Assert.True(car.transform.position.x > 0.5f);
		// The car must stay above 0.7 through the turn, no more than 0.2 below its resting height.
		Assert.True(car.transform.position.y > 0.7f);
	}

	[Fact]
	public void TheSpeedHackPullsTheCarDownByItsHeightAboveTheFloor()
	{
		// The floor top is at 10. LastFloorHitPoint must report that height, and the constant
		// force's y must be minus the car's height above the floor. forceBySpeed is flat at 1 and
		// forceMultiplier is 1, so nothing scales the force. A force above -1.5 therefore means
		// the car stays within 1.5 of the floor.
		Floor(10f);
		VehicleController car = Car("Car", new Vector3(0f, 10.9f, 0f));
		ConstantForce constant = car.gameObject.AddComponent<ConstantForce>();
		VehicleControlHacks hacks = car.gameObject.AddComponent<VehicleControlHacks>();
		hacks.forceMultiplier = 1f;
		hacks.forceBySpeed = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
		Step(1f);
		Assert.Equal(10f, car.LastFloorHitPoint.y, 3);
		Assert.Equal(-(car.transform.position.y - 10f), constant.force.y, 2);
		Assert.True(constant.force.y > -1.5f);
	}

	[Fact]
	public void AICarsLapTheirCircuitAndTheLapCounterRanksThem()
	{
		Floor(0f);
		// A closed loop of radius 20 through five angles. Both cars follow it and the lap counter
		// measures against it.
		Circuit circuit = Circuit(Loop(20f, 0f, 90f, 180f, 270f, 330f), false);
		LapCounter counter = new GameObject("Laps").AddComponent<LapCounter>();
		counter.circuit = circuit;
		List<string> laps = new List<string>();
		List<string> iaLaps = new List<string>();
		counter.onLapCompleted += (target, n) => laps.Add(target.target.name + " " + n);
		CarIA[] ias = new CarIA[2];
		for (int i = 0; i < 2; i++)
		{
			// The cars start 1.5 apart just past the origin and are named for their throttle: Fast
			// runs at full, Slow at half.
			VehicleController car = Car(i == 0 ? "Fast" : "Slow", new Vector3(i * 1.5f, 0.9f, 0.1f));
			CarIA ia = car.gameObject.AddComponent<CarIA>();
			ia.nextPointDist = 0.5f;
			ia.throttle = i == 0 ? 1f : 0.5f;
			ia.Initialize(car.gameObject, circuit);
			// The game hands the car its next circuit when it reaches the end of the path.
			ia.OnLap += _ia => { iaLaps.Add(_ia.name); _ia.SetNewCircuit(circuit); };
			counter.AddTarget(car.transform);
			ias[i] = ia;
		}
		// Reverse keyboard input is given to Fast. The AI is expected to disable this component,
		// so Fast still laps.
		VehicleKeyboardInput keyboard = ias[0].gameObject.AddComponent<VehicleKeyboardInput>();
		Input.SetAxis("Vertical", -1f);

		Step(7f);
		Assert.False(keyboard.enabled);
		// Halfway round, on the far side of the loop.
		Assert.True(ias[0].transform.position.x > 35f);
		Assert.Empty(iaLaps);

		// By 15 s only Fast has closed a lap. The AI's OnLap and the counter's onLapCompleted each
		// fire once for it, its target point has wrapped back below 4, and the counter ranks it 0,
		// ahead of Slow, with a circuitOffset under 5.
		Step(8f);
		Assert.Equal(new[] { "Fast" }, iaLaps);
		Assert.True(ias[0].TargetPoint < 4);
		Assert.Equal(new[] { "Fast 1" }, laps);
		Assert.Equal(0, counter.GetTargetData(ias[0].transform).GetPosition());
		Assert.Equal(1, counter.GetTargetData(ias[1].transform).GetPosition());
		Assert.True(counter.GetTargetData(ias[0].transform).circuitOffset < 5f);
	}

	[Fact]
	public void LapCounterWarnsOfTheWrongWayAndClearsItWhenTheRacerTurnsBack()
	{
		// There is no floor and no car here: the racer is a bare transform moved between segment
		// midpoints, with one 1/60 s step per move, so the counter sees every segment.
		Circuit circuit = Circuit(Loop(20f, 0f, 90f, 180f, 270f, 330f), false);
		LapCounter counter = new GameObject("Laps").AddComponent<LapCounter>();
		counter.circuit = circuit;
		List<bool> warnings = new List<bool>();
		counter.onWrongWayChanged += (target, value) => warnings.Add(value);
		Transform racer = new GameObject("Racer").transform;
		racer.position = Vector3.Lerp(circuit.GetPoint(0), circuit.GetPoint(1), 0.5f);
		counter.AddTarget(racer);
		// Visiting the midpoints of segments 1-2 through 4-5 in order moves the counter's
		// currentIdx up to 4.
		for (int i = 1; i <= 4; i++)
		{
			racer.position = Vector3.Lerp(circuit.GetPoint(i), circuit.GetPoint(i + 1), 0.5f);
			Step(1f / 60f);
		}
		Assert.Equal(4, counter.GetTargetData(racer).currentIdx);

		// Jumping back to the 2-3 midpoint raises no warning. Going back again to 1-2 turns the
		// warning on, and moving forward to 3-4 turns it off, so the log holds exactly one true
		// followed by one false.
		racer.position = Vector3.Lerp(circuit.GetPoint(2), circuit.GetPoint(3), 0.5f);
		Step(1f / 60f);
		Assert.Empty(warnings);
		racer.position = Vector3.Lerp(circuit.GetPoint(1), circuit.GetPoint(2), 0.5f);
		Step(1f / 60f);
		Assert.Equal(new[] { true }, warnings);
		Assert.False(counter.GetTargetData(racer).NoWrongWay());

		racer.position = Vector3.Lerp(circuit.GetPoint(3), circuit.GetPoint(4), 0.5f);
		Step(1f / 60f);
		Assert.Equal(new[] { true, false }, warnings);
	}

	[Fact]
	public void FollowSplineCarriesItsObjectAlongTheSplineInItsTimeFacingItsTarget()
	{
		// A quarter arc of radius 10 about (10, 2, 0), from (0, 2, 0) to (10, 2, 10).
		BezierSplineComponent path = Loop(10f, 0f, 90f);
		path.transform.position = new Vector3(0f, 2f, 0f);
		Transform target = new GameObject("Target").transform;
		target.position = new Vector3(10f, 2f, 60f);
		// The follower is built inactive so that playOnAwake and the path fields are in place when
		// it wakes.
		GameObject go = new GameObject("Camera");
		go.SetActive(false);
		FollowSpline follow = go.AddComponent<FollowSpline>();
		follow.moveBezierSpline = path;
		follow.lookAtTarget = target;
		follow.movementTime = 2f;
		follow.playOnAwake = true;
		follow.disableWhenFinish = true;
		follow.pathID = "intro";
		go.SetActive(true);
		List<string> halfway = new List<string>();
		List<string> finished = new List<string>();
		// The callback is registered with the fraction 0.5 and is expected to receive the path id
		// once, after 1 s of the 2 s movementTime.
		follow.Initialize(id => halfway.Add(id), 0.5f);
		follow.OnPathFinished += id => finished.Add(id);

		Step(1f);
		Assert.Equal(0.5f, follow.GetCurrentPathOffset(), 1);
		Assert.Equal(new[] { "intro" }, halfway);
		// Halfway along, the object is still on the arc, 10 from the arc's centre at (10, 2, 0).
		Assert.Equal(10f, (go.transform.position - new Vector3(10f, 2f, 0f)).magnitude, 1);
		Assert.Empty(finished);

		// After 2.1 s the object must have reached the end point and sent OnPathFinished once. It
		// must also have disabled itself, because disableWhenFinish is set, and must face the
		// target within 3 degrees.
		Step(1.1f);
		Near(new Vector3(10f, 2f, 10f), go.transform.position);
		Assert.Equal(new[] { "intro" }, finished);
		Assert.False(follow.enabled);
		Assert.True(Vector3.Angle(go.transform.forward, target.position - go.transform.position) < 3f);
	}

	[Fact]
	public void TankFollowSplineKeepsItsVehicleOnTheSplineAndOnTheGround()
	{
		// The floor top is at 3 while the spline lies at height 0, so the expected y of 3 comes
		// from the floor, not from the spline.
		Floor(3f);
		BezierSplineComponent path = Loop(10f, 0f, 90f);
		VehicleController tank = Car("Tank", Vector3.zero);
		// With physics disabled and a kinematic rigidbody, forces do not move the car; only the
		// follower places it.
		tank.disablePhysics = true;
		tank.rigidbody.isKinematic = true;
		TankFollowSpline follow = tank.gameObject.AddComponent<TankFollowSpline>();
		follow.moveBezierSpline = path;
		follow.movementSpeed = 5f;
		follow.checkCollisionAgainst = 1 << FloorLayer;
		follow.Initialize();

		Step(1f);
		// The arc's centre is at (10, 0, 0), so 0.5 rad along it lies at (10 - 10 cos 0.5, 3, 10
		// sin 0.5), about (1.22, 3, 4.79). The tangent there is (sin 0.5, 0, cos 0.5).
		Vector3 p = tank.transform.position;
		// 5 units along the arc of radius 10 is a turn of 0.5 radians.
		Near(new Vector3(10f - 10f * Mathf.Cos(0.5f), 3f, 10f * (float)System.Math.Sin(0.5f)), p, 0.05f);
		Assert.True(Vector3.Angle(tank.transform.forward, new Vector3((float)System.Math.Sin(0.5f), 0f, Mathf.Cos(0.5f))) < 2f);
		// CurrentSpeed is expected in the car's own frame: 5 forward and nothing sideways, even
		// though the car has turned.
		Assert.Equal(new Vector3(0f, 0f, 5f), tank.CurrentSpeed);
		Assert.Equal(3f, follow.LasFloorHitInfo.point.y, 3);
	}

	[Fact]
	public void ASlidingCarLaysSkidMarksUnderItsWheelsAndEndsThemWhenItGrips()
	{
		Floor(0f);
		VehicleController car = Car("Car", new Vector3(0f, 0.9f, 0f));
		Step(0.5f);
		// Once the car has settled facing +z, a velocity of 6 along x makes it slide sideways.
		car.rigidbody.velocity = new Vector3(6f, 0f, 0f);
		Step(0.5f);

		SkidMarksController skids = SkidMarksController.Instance;
		// Two marks are alive and none are free. The later checks put them under the left wheels,
		// at z -1.5 and z 1.5, which are wheels 0 and 2.
		Assert.Equal(2, skids.alives.Count);
		Assert.Empty(skids.free);
		foreach (VehicleSkidMark mark in skids.alives)
		{
			Assert.Equal(skids.rootParent, mark.transform.parent);
			Assert.True(mark.points.Count >= 2);
			// Laid 0.1 above the floor under a left wheel, trailing along the slide.
			Assert.Equal(0.1f, mark.points[0].y, 3);
			Assert.Equal(-1f, mark.points[0].x, 1);
			// The block stands in for the newest stretch, up to the wheel.
			Assert.True(mark.trBlock.localScale.x > 1f && mark.trBlock.position.x > mark.lastPos.x);
			// Every recorded point adds two vertices to the mark's mesh.
			Assert.Equal(mark.points.Count * 2, mark.mesh.vertexCount);
		}
		Assert.Equal(-1.5f, skids.alives[0].points[0].z, 1);
		Assert.Equal(1.5f, skids.alives[1].points[0].z, 1);

		// After 4 s the sideways speed has fallen below 1.2, and both marks have moved to the free
		// list.
		Step(4f);
		Assert.True(Mathf.Abs(car.CurrentSpeed.x) < 1.2f);
		Assert.Equal(2, skids.free.Count);
		// Clearing the road frees no mark twice.
		skids.RemoveAlives();
		Assert.Equal(2, skids.free.Count);
		Assert.False(skids.alives[0].gameObject.activeSelf);

		// DeleteTires is expected to destroy the root parent. Once a frame has passed, the
		// destroyed objects compare equal to null through Unity's overloaded ==, while the alive
		// list still holds the dead references.
		skids.DeleteTires();
		Step(1f / 60f);
		Assert.True(skids.rootParent == null);
		Assert.True(skids.alives[0] == null);
	}

	[Fact]
	public void NavigationSteersTowardItsDestinationAndEasesTheThrottleAlikeOnBothSides()
	{
		Floor(0f);
		VehicleController right = Car("Right", new Vector3(0f, 0.9f, 0f));
		VehicleController left = Car("Left", new Vector3(20f, 0.9f, 0f));
		// GetComponent finds a NavMeshAgent right after VehicleAINavigation is added, so adding
		// the navigation component is expected to bring the agent with it.
		right.gameObject.AddComponent<VehicleAINavigation>().GetComponent<NavMeshAgent>().SetDestination(new Vector3(10f, 0f, 10f));
		left.gameObject.AddComponent<VehicleAINavigation>().GetComponent<NavMeshAgent>().SetDestination(new Vector3(10f, 0f, 10f));
		// Both cars face +z. The destination (10, 0, 10) lies 45 degrees to the right of the car
		// at x 0 and 45 degrees to the left of the car at x 20, so steering is at +1 and -1 after
		// one step.
		Step(1f / 60f);
		Assert.Equal(1f, right.Steering, 2);
		Assert.Equal(-1f, left.Steering, 2);
		// 45 degrees off either way gives the same throttle, below full.
		Assert.Equal(0.733f, right.Throttle, 2);
		Assert.Equal(right.Throttle, left.Throttle, 3);

		Step(2f);
		Assert.True(right.transform.position.x > 0.5f);
		Assert.True(left.transform.position.x < 19.5f);
	}

	[Fact]
	public void CircuitReportsItsPointsDirectionsAndLengthsAndPlacesTheGrid()
	{
		// The floor is on layer 0, not FloorLayer; SetTransformOnGoalPos drops the grid onto this
		// one.
		Floor(0f, 0);
		Vector3 a = Vector3.zero, b = new Vector3(0f, 0f, 30f), c = new Vector3(30f, 0f, 30f), d = new Vector3(30f, 0f, 0f);
		// Three straight Bezier sides of a square, 1 up; the loop closes from the last corner to the first.
		BezierSplineComponent square = Spline(Vector3.up,
			a, a + (b - a) / 3f, a + (b - a) * 2f / 3f, b, b + (c - b) / 3f, b + (c - b) * 2f / 3f, c, c + (d - c) / 3f, c + (d - c) * 2f / 3f, d);
		// With divs 1, GetNPoints is expected to be 4, one point per corner. Point 2 is c, lifted
		// by the spline's 1-unit offset.
		Circuit circuit = Circuit(square, false, 1);

		Assert.Equal(4, circuit.GetNPoints());
		Near(c + Vector3.up, circuit.GetPoints()[2]);
		// Indices wrap around: 5 mod 4 is 1, so point 5 is b.
		Near(b + Vector3.up, circuit.GetPoint(5));
		Near(new Vector3(0f, 0f, 1f), circuit.GetDir(0));
		Near(new Vector3(-1f, 0f, 0f), circuit.GetDir(3));
		// The normal at a corner lies halfway between the incoming direction (-1, 0, 0) and the
		// outgoing direction (0, 0, 1).
		Near(new Vector3(-1f, 0f, 1f).normalized, circuit.GetNormal(0));
		Assert.Equal(30f, circuit.GetLength(3), 2);
		// Distances add up side lengths: point 2 is 60 along, point 5 is a full 120 lap plus 30,
		// and point -1 is 30 before the start.
		Assert.Equal(60f, circuit.GetDistance(2), 2);
		Assert.Equal(150f, circuit.GetDistance(5), 2);
		Assert.Equal(-30f, circuit.GetDistance(-1), 2);
		// A positive offset goes to the right of travel.
		Near(new Vector3(2f, 1f, 0f), circuit.GetPoint(0, 2f));

		Transform first = new GameObject("First").transform;
		Transform second = new GameObject("Second").transform;
		// Facing -x, "behind" means +x: slot 1 sits 1.5 further along +x than slot 0, the two
		// slots are 0.75 either side of z 0, and both are 0.1 above the floor.
		circuit.SetTransformOnGoalPos(first, 0);
		circuit.SetTransformOnGoalPos(second, 1);
		// On the start line and 1.5 behind it, facing the way the last side arrives, right and left of
		// the line, dropped onto the ground.
		Near(new Vector3(0f, 0.1f, 0.75f), first.position);
		Near(new Vector3(1.5f, 0.1f, -0.75f), second.position);
		Near(new Vector3(-1f, 0f, 0f), first.forward);
		Near(new Vector3(-1f, 0f, 0f), second.forward);

		// An open track's last point keeps its incoming direction, with no length.
		Circuit open = Circuit(square, true, 1);
		Near(new Vector3(0f, 0f, -1f), open.GetDir(3));
		Assert.Equal(0f, open.GetLength(3));
		// With no incoming side, the first point's normal is just its outgoing direction.
		Near(new Vector3(0f, 0f, 1f), open.GetNormal(0));
	}
}
