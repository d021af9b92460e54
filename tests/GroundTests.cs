/*
 * Tests for the ground vehicles and the person on foot, in missions V-01 and V-02. Each test
 * builds its own Runner and drives it with text commands: click, axis, stick, slide and run to
 * act, and state or show to read the screen. Readings come from two places: the returned screen
 * text, parsed with Value, and the live objects fetched by name with Obj. An axis or stick value
 * stays held until it is set again, so throttle, brakes and steering are always released
 * explicitly.
 */
using System;
using UnityEngine;
using Xunit;
using static Play;

// V1-V5 from the start: the truck driven, the AI pickup on its road, persons walking and riding, person interaction with
// the truck and a parked glider, doors, ramp and flat.
public class GroundTests
{
	/// <summary>
	/// Every test starts with variant "tg" and mission V-01 unless it asks otherwise, and has
	/// already run one step into the mission before its first assertion.
	/// </summary>
	static Runner Start(string variant = "tg", string mission = "V-01")
	{
		Runner r = StartMission(Play.Start(variant), mission);
		r.Execute("run 1");
		return r;
	}

	[Fact]
	public void V1_DrivesTheTruckWithAxesAndScreenControls()
	{
		Runner r = Start();
		// The two screens are joined, so the check passes whether the click's screen or the state
		// screen names the truck.
		Assert.Contains("craft Truck", r.Execute("click OnModeButtonTwo") + r.Execute("state"));
		Assert.Equal(VehiclePhysics.EngineState.ON, Obj<VehiclePhysics>(r, "Truck").CrtEngineState);   // parked, then handed over
		r.Execute("axis Pitch 1");
		string s = r.Execute("run 3");
		Assert.InRange(Value(s, "speed"), 60, 90);
		Assert.InRange(Value(s, "fuel"), 80, 97);
		// A heading divisible by 360 means the truck still points straight ahead, since nothing
		// has steered yet.
		Assert.Equal(0, Value(s, "heading") % 360);
		r.Execute("stick ReceiveSteerInput 0.6 0");
		s = r.Execute("run 2");
		// A positive steer of 0.6 held for two runs must raise the heading by 10 to 90 degrees.
		Assert.InRange(Value(s, "heading"), 10, 90);
		r.Execute("stick ReceiveSteerInput 0 0");
		r.Execute("axis Pitch 0");
		r.Execute("axis Brakes 1");
		Assert.InRange(Value(r.Execute("run 4"), "speed"), 0, 5);
		r.Execute("axis Brakes 0");
		// Reverse is toggled by a click, and throttle then drives backwards; a speed below -3
		// proves real backward motion rather than a mere stop.
		r.Execute("click ReceiveReverseInput");
		r.Execute("axis Pitch 1");
		r.Execute("run 2");
		Assert.True(Obj<VehiclePhysics>(r, "Truck").FwdAndBackSpeed < -3f);
	}

	[Fact]
	public void V1_EngineStopsWithoutFuelAndTheTruckCoasts()
	{
		Runner r = Start();
		r.Execute("click OnModeButtonTwo");
		var truck = Obj<VehiclePhysics>(r, "Truck");
		// Fuel is nearly empty here, so two runs at full throttle exhaust it and the engine drops
		// to NOFUEL while the truck rolls below 1.
		Obj<FuelSystem>(r, "Truck").CrtQuantityNormalized = 0.001f;
		r.Execute("axis Pitch 1");
		r.Execute("run 2");
		Assert.Equal(VehiclePhysics.EngineState.NOFUEL, truck.CrtEngineState);
		Assert.True(truck.FwdAndBackSpeed < 1f);
		// Pitch is still held at 1, so refuelling alone restarts the engine, and the speed passes
		// 5 with no further command.
		Obj<FuelSystem>(r, "Truck").CrtQuantityNormalized = 0.5f;
		r.Execute("run 2");
		Assert.Equal(VehiclePhysics.EngineState.ON, truck.CrtEngineState);
		Assert.True(truck.FwdAndBackSpeed > 5f);
	}

	[Fact]
	public void V2_PickupFollowsTheRoadSlowsInTheBendStopsAtItsStopAndTheEnd()
	{
		Runner r = Start();
		var pickup = Obj<VehiclePhysics>(r, "Pickup");
		// Each call advances one run and converts the pickup's speed with a factor of 3.6; for
		// example, 11.1 becomes 40 km/h.
		float kmh() { r.Execute("run 1"); return pickup.FwdAndBackSpeed * 3.6f; }
		float straight = 0f, bend = 99f;
		// Twelve samples are taken. Those with z below 30 feed the straight maximum, and those
		// with yaw between 20 and 70 feed the bend minimum. Any other sample is ignored, and a
		// bend left at 99 fails the range check.
		for (int i = 0; i < 12; i++)
		{
			float v = kmh(), z = pickup.transform.position.z;
			if (z < 30f) straight = Mathf.Max(straight, v);
			else if (pickup.transform.eulerAngles.y > 20f && pickup.transform.eulerAngles.y < 70f) bend = Mathf.Min(bend, v);
		}
		Assert.InRange(straight, 37f, 42f);   // the street's 40 km/h
		Assert.InRange(bend, 15f, 30f);
		int stopped = 0;
		// The next ten samples count how many show the pickup standing still, below 0.5 km/h.
		for (int i = 0; i < 10; i++) if (kmh() < 0.5f) stopped++;
		Assert.InRange(stopped, 3, 8);        // the stop point's wait
		Assert.InRange(pickup.transform.position.x, 125f, 137f);
		// Fifteen more runs take the pickup to where it stops for good.
		r.Execute("run 15");
		Assert.InRange(pickup.transform.position.x, 155f, 160f);   // the road's end
		Assert.True(Mathf.Abs(pickup.FwdAndBackSpeed) < 0.1f);
	}

	[Fact]
	public void V3_PersonTurnsWalksJumpsAndRidesTheMovingDeck()
	{
		Runner r = Start();
		Assert.Equal(59, Value(r.Execute("state"), "heading"));
		// The rotate stick's effect shows in the same command's screen: a stick of -0.2 takes the
		// heading from 59 to 25.
		string s = r.Execute("stick ReceiveRotateInput -0.2 0");
		Assert.Equal(25, Value(s, "heading"));
		r.Execute("stick ReceiveRotateInput 0 0");
		Vector3 from = Obj<Transform>(r, "Pilot").position;
		// Walking is measured between the press and the release of Pitch, with no run in between.
		s = r.Execute("axis Pitch 1");
		Assert.Equal(20, Value(s, "speed"));
		r.Execute("axis Pitch 0");
		Vector3 walked = Obj<Transform>(r, "Pilot").position - from;
		Assert.InRange(walked.magnitude, 2f, 4f);
		// A heading of 25 degrees, measured from +z towards +x, gives the direction (sin 25, 0,
		// cos 25), about (0.42, 0, 0.91); the walk must lie within 3 degrees of it.
		Assert.InRange(Vector3.Angle(walked, new Vector3(Mathf.Sin(25f * Mathf.Deg2Rad), 0f, Mathf.Cos(25f * Mathf.Deg2Rad))), 0f, 3f);
		r.Execute("click ReceiveJumpInput");
		// The jump lifts the person at once, and two runs bring it back near the ground.
		Assert.InRange(Obj<Transform>(r, "Pilot").position.y, 1.2f, 2f);
		r.Execute("run 2");
		Assert.InRange(Obj<Transform>(r, "Pilot").position.y, 0.1f, 0.3f);

		// Positions are taken in the deck's local space, so the pickup's own travel cancels out
		// and only the walk on the deck remains.
		Transform deck = Obj<VehiclePhysics>(r, "Pickup").ProxyColl.transform, passenger = Obj<Transform>(r, "Passenger");
		s = r.Execute("click OnModeButtonThree") + r.Execute("run 1");
		Assert.Contains("craft Passenger", s);
		// The passenger's screen speed must match the pickup's, converted to km/h, within 1.
		Assert.InRange(Value(s, "speed") - Obj<VehiclePhysics>(r, "Pickup").FwdAndBackSpeed * 3.6f, -1f, 1f);   // carried at the pickup's speed
		Vector3 onDeck = deck.InverseTransformPoint(passenger.position);
		r.Execute("axis Pitch 1");
		r.Execute("axis Pitch 0");
		r.Execute("run 3");
		Vector3 moved = deck.InverseTransformPoint(passenger.position) - onDeck;
		Assert.InRange(moved.z, 2f, 3f);             // walked forward on the deck while it drove 40 m
		Assert.InRange(passenger.position.y, 1.3f, 1.5f);
		// After walking and three runs the passenger still stands on the pickup's proxy collider.
		Assert.Equal(Obj<VehiclePhysics>(r, "Pickup").ProxyColl, Obj<PersonPhysics>(r, "Passenger").IsOnProxyCollider);
	}

	[Fact]
	public void V4_PersonLooksAtTheTruckDrivesItAndGetsOut()
	{
		Runner r = Start();
		string s = r.Execute("show");
		Assert.Contains("TRUCK", s);
		// Carriage returns are removed so the newline in the expected text matches whichever line
		// endings the screen uses.
		Assert.Contains("<Interact1>\n  DRIVE", s.Replace("\r", ""));
		s = r.Execute("click Interact1");
		// Once in the truck, the screen offers the button that switches back to the person.
		Assert.Contains("<OnSwitchVehicleToInPerson>", s);
		Assert.Contains("craft Truck", r.Execute("state"));
		r.Execute("axis Pitch 1");
		r.Execute("run 2");
		r.Execute("axis Pitch 0");
		r.Execute("axis Brakes 1");
		r.Execute("run 4");
		r.Execute("axis Brakes 0");
		Transform truck = Obj<Transform>(r, "Truck");
		// The truck has to move some distance forward before the exit, so the exit position below
		// is not simply the starting spot.
		Assert.True(truck.position.z > 15f);
		s = r.Execute("click OnSwitchVehicleToInPerson") + r.Execute("state");
		Assert.Contains("craft Pilot", s);
		Assert.Contains("<ReceiveJumpInput>", s);
		Vector3 atExit = truck.InverseTransformPoint(Obj<Transform>(r, "Pilot").position);
		Assert.InRange(atExit.x, -2.4f, -2f);       // by the driver's door, facing out
		// The person faces the truck's left after getting out; for example, a truck yaw of 10
		// gives 280.
		Assert.Equal(Math.Round(truck.eulerAngles.y + 270.0) % 360, Value(s, "heading"));
	}

	[Fact]
	public void V4_PersonDrivesFromTheSeatOrSitsAndDrivesFromTheControlsOrGetsOut()
	{
		Runner r = Start();
		// The turn of 0.18 aims the person at the driver seat, which the next show must name.
		Turn(r, "0.18");
		string s = r.Execute("show");
		Assert.Contains("DRIVER SEAT", s);
		s = r.Execute("click Interact2") + r.Execute("state");    // DRIVE from the seat, in the cockpit view
		Assert.Contains("craft Truck", s);
		Assert.Equal(CamPivot.Flavour.Cockpit_Captain, Useful.UseFollowCams.CrtCamPivot.Flavo);
		r.Execute("click OnModeButtonOne");
		s = r.Execute("click Interact1");                      // SEATED: the view moves to the seat, the cab's controls are in sight
		Assert.Contains("CONTROLS", s);
		Assert.Contains("<Interact3>\n  EXIT", s);
		Assert.Equal(Obj<Transform>(r, "Truck").Find("CamCockpit"), Useful.UseFollowCams.CrtCamPivot.transform.parent);
		s = r.Execute("click Interact3") + r.Execute("state");
		Assert.Contains("craft Pilot", s);
		// The exit puts the person within 0.1 of (57.8, 0.25, 1), facing 270.
		Assert.InRange((Obj<Transform>(r, "Pilot").position - new Vector3(57.8f, 0.25f, 1f)).magnitude, 0f, 0.1f);   // the exit location
		Assert.Equal(270, Value(s, "heading"));

		// Two turns bring the view back onto the seat for the second path, which drives from the
		// controls.
		Turn(r, "-1");                                          // back to the seat
		Turn(r, "-0.06");
		Assert.Contains("DRIVER SEAT", r.Execute("show"));
		r.Execute("click Interact1");
		s = r.Execute("click Interact2") + r.Execute("state");    // DRIVE from the controls, in the cockpit view
		Assert.Contains("craft Truck", s);
		Assert.Equal(CamPivot.Flavour.Cockpit_Captain, Useful.UseFollowCams.CrtCamPivot.Flavo);
	}

	[Fact]
	public void V4_PersonStartsTheGlidersEngineAndPilotsItFromTheSeatOrTheFlightPanel()
	{
		Runner r = Start(mission: "V-02");
		var glider = Obj<AircraftPhysics>(r, "Glider");
		Assert.Contains("PILOT SEAT", r.Execute("show"));
		Turn(r, "-0.15");
		Assert.Contains("BLADES PITCH", r.Execute("slide InteractSlider 0.5"));
		// With the engine stopped, the slider at 0.5 sets the blade angle to half of
		// BladeAngleReverse, checked to two decimals.
		Assert.Equal(0.5f * glider.BladeAngleReverse, glider.Engines[0].BladesAngle, 2);   // set while the engine is stopped
		r.Execute("click Interact1");                             // STARTED
		r.Execute("run 3");
		Assert.False(glider.Engines[0].IsStopped);
		Assert.True(glider.Engines[0].RPM > 0f);

		Turn(r, "0.15");
		string s = r.Execute("click Interact2") + r.Execute("state"); // PILOT from the seat, in the captain's view
		Assert.Contains("craft Glider", s);
		Assert.Equal(CamPivot.Flavour.Cockpit_Captain, Useful.UseFollowCams.CrtCamPivot.Flavo);
		Assert.Contains("craft Pilot", r.Execute("click OnSwitchAircraftToInPerson") + r.Execute("state"));
		// A turn of 0.1 from the seat brings the flight panel into view, and its first button
		// takes the glider over.
		Assert.Contains("FLIGHT PANEL", Turn(r, "0.1") + r.Execute("show"));
		Assert.Contains("craft Glider", r.Execute("click Interact1") + r.Execute("state"));
	}

	[Fact]
	public void V5_PersonOpensAndClosesTheTrucksDoor()
	{
		Runner r = Start();
		Turn(r, "0.34");
		Assert.Contains("DOOR", r.Execute("show"));
		// Door 0 is the one the show offers here; the test then follows it through Opening, Open,
		// Closing and Closed.
		Interior.DoorOperation door = Obj<Interior>(r, "Truck").DoorsOperations[0];
		r.Execute("click Interact1");                             // OPENED
		Assert.Equal(Interior.DoorState.Opening, door.CrtDoorState);
		r.Execute("run 1.5");
		Assert.Equal(Interior.DoorState.Open, door.CrtDoorState);
		Assert.Contains("OPENED\n  ON", r.Execute("show"));     // its lamp lit
		r.Execute("click Interact1");
		Assert.Equal(Interior.DoorState.Closing, door.CrtDoorState);
		r.Execute("run 1.5");
		Assert.Equal(Interior.DoorState.Closed, door.CrtDoorState);
		// With the door closed, its lamp no longer reads ON.
		Assert.DoesNotContain("ON", r.Execute("show").Replace("OnPause", "").Replace("OnMode", ""));
	}

	[Fact]
	public void V5_DriversRampAndFlatAreTwinsShowTheInteriorAndRefuseSpeed()
	{
		Runner r = Start();
		// Index 1 is the ramp and index 2 is the flat; both belong to the truck's Interior.
		Interior.DoorOperation[] doors = Obj<Interior>(r, "Truck").DoorsOperations;
		GameObject inside = Obj<Transform>(r, "Truck").Find("CargoInterior").gameObject;
		Assert.Contains("<MiscButton1>\n  RAMP", r.Execute("click OnModeButtonTwo"));   // the truck's door buttons
		r.Execute("click MiscButton1");
		r.Execute("run 3");
		Assert.Equal(Interior.DoorState.Open, doors[1].CrtDoorState);
		Assert.True(inside.activeSelf);
		r.Execute("click MiscButton2");                          // the flat waits for its twin ramp to close
		// The flat only queues as ToOpen while its twin ramp closes, and it opens once the ramp is
		// Closed.
		Assert.Equal(Interior.DoorState.ToOpen, doors[2].CrtDoorState);
		Assert.Equal(Interior.DoorState.Closing, doors[1].CrtDoorState);
		r.Execute("run 3");
		Assert.Equal(Interior.DoorState.Closed, doors[1].CrtDoorState);
		r.Execute("run 2");
		Assert.Equal(Interior.DoorState.Open, doors[2].CrtDoorState);

		// Full throttle alone, before any run, already starts the open flat closing.
		r.Execute("axis Pitch 1");                               // over 10 km/h the open flat closes by itself
		Assert.Equal(Interior.DoorState.Closing, doors[2].CrtDoorState);
		r.Execute("run 3");
		Assert.Equal(Interior.DoorState.Closed, doors[2].CrtDoorState);
		Assert.False(inside.activeSelf);
		// A ramp request at speed is refused with a message and leaves the ramp Closed.
		Assert.Contains("CAN'T DEPLOY RAMP / AT THIS SPEED!", r.Execute("click MiscButton1"));
		Assert.Equal(Interior.DoorState.Closed, doors[1].CrtDoorState);
	}
}
