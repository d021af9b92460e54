using UnityEngine;
using Xunit;
using static Play;

// A10-A12, V14: the AI flies a route from the runway and lands; the free flight's autopilot panel; VTOL and tilt-wing; the paths
// the paths manager generates for them.
public class AITests
{
	static Vector3 Position(Runner r) => Craft(r).transform.position - Useful.UseWorldContainer.Origin;

	// A free flight in that aircraft from that start on the runway 36 (its approach: 700 m up, heading north), with the autopilot
	// bought (150 of the 200 wings), in autopilot mode.
	static Runner AutoPilot(string aircraft = "GLIDER", string start = "APPROACH MAIN")
	{
		Runner r = Start();
		Run(r, "click OnPlayFreeFlight", "click OnPlayFreeFlightAnyway", "click OnSelectAutoSys AUTO SYSTEMS", "click OnSelectCustomItem AUTOPILOT",
			"click OnUnlockFFItem", "click OnSelectAircraft " + aircraft, "click OnSelectStartLoc AIRPORT", "click OnSelectCustomItem " + start,
			"click OnStartFreeFlight", "run 1", "click OnExtendRetractShelf Modes", "click OnSwitchToAutoPilotMode");
		return r;
	}

	[Fact]
	public void A10_AIFliesItsCircuitFromTheRunwayLandsAndHandsBackControl()
	{
		Runner r = StartMission(Start(), "A-10");
		string screen = r.Execute("click OnModeButtonTwo");
		Assert.Contains("AUTOPILOT FLYING", screen);
		Assert.Contains("craft Trainee", r.Execute("state"));

		string s = r.Execute("run 45");                                         // took off south, climbing into its turn
		Assert.InRange(Value(s, "altitude"), 120f, 260f);
		Assert.InRange(Value(s, "heading"), 190f, 240f);
		s = r.Execute("run 55");                                                // back north, on the runway's final approach
		Assert.InRange(Value(s, "heading"), 0f, 20f);
		Assert.InRange(Position(r).z, -3800f, -2500f);

		screen = Run(r, "run 65", "show");                                      // landed, stopped at its route's stop point
		s = r.Execute("state");
		Assert.Contains("speed 0 km/h  altitude 0 m", s);
		Assert.InRange(Position(r).z, -200f, -170f);
		Assert.InRange(Position(r).x, -10f, 10f);
		Assert.DoesNotContain("AUTOPILOT FLYING", screen);                      // the control is the player's again
		Assert.Equal(ControlStatus.Active, Craft(r).State);
	}

	[Fact]
	public void A11_AutopilotHoldsTheSetAltitudeAndHeadingThenLandsAtTheNearestRunway()
	{
		Runner r = AutoPilot();
		string screen = r.Execute("show");
		Assert.Contains("  360\n  km/h\n  600\n  m\n  0\n  N\n", screen);     // stabilized: the speed, the altitude held, the heading

		screen = Run(r, "drag OnAPAltitude 0 15", "drag OnAPHeading 66 0", "drag OnAPSpeed 0 8", "show");
		Assert.Contains("  370\n  km/h\n  800\n  m\n  90\n  E\n", screen);
		string s = r.Execute("run 40");
		Assert.InRange(Value(s, "altitude"), 770f, 830f);
		Assert.InRange(Value(s, "heading"), 85f, 95f);
		Assert.InRange(Value(s, "speed"), 360f, 380f);

		Run(r, "click OnAPLandNear", "run 130");                               // back to the runway 36 approach, down it
		s = r.Execute("state");
		Assert.Contains("altitude 0 m  heading 0", s);
		Assert.InRange(Position(r).x, -10f, 10f);
		Assert.InRange(Position(r).z, -1500f, 1000f);
	}

	[Fact]
	public void A11_AutopilotIsNotUsableOnTheGround()
	{
		Runner r = AutoPilot(start: "RUNWAY MAIN");
		string screen = Run(r, "drag OnAPAltitude 0 15", "show");
		Assert.Contains("CAN'T USE WHILE ON THE GROUND!", screen);
		Assert.DoesNotContain("  800\n  m", screen);
		Assert.Contains("speed 0 km/h  altitude 0 m", r.Execute("run 3"));
	}

	[Fact]
	public void A11_FollowRouteFliesToTheWaypointSetOnTheMapAndCollectsIt()
	{
		Runner r = AutoPilot();
		MissionsManager mng = r.Manager.MissionsMng;
		Run(r, "click OnPause", "click OnActivateMap", "click OnAddPoint", "drag OnPaning 60 0", "run 1", "drag OnPaning 0 0", "click OnResume");
		Checkpoint waypoint = mng.CrtMission.AllCheckpoints[0];
		Assert.Equal(Checkpoint.CheckType.Free, waypoint.TypeCheckpoint);       // 3 km west, off the glider's way north
		Assert.True((waypoint.transform.position - Useful.UseWorldContainer.Origin).x < -2500f);

		Run(r, "click OnAPFollowRoute", "run 50");
		Assert.Equal(Checkpoint.Collected.Yes, waypoint.IsCollected);
		Assert.Equal(1, mng.NumCheckpointsReached);
		Assert.InRange(Value(r.Execute("state"), "heading"), 235f, 255f);         // then on, straight, as it came
	}

	// Free flight played anyway (its pilot there too); the auto return bought (50 wings): the glider left in flight, when the
	// player switches to the pilot on the ground, lands itself at the nearest airport.
	[Fact]
	public void A11_AutoReturnLandsTheAircraftLeftInFlight()
	{
		Runner r = Start();
		Run(r, "click OnPlayFreeFlight", "click OnPlayFreeFlightAnyway", "click OnSelectAutoSys AUTO SYSTEMS", "click OnSelectCustomItem AUTO RETURN", "click OnUnlockFFItem",
			"click OnSelectStartLoc AIRPORT", "click OnSelectCustomItem APPROACH MAIN", "click OnStartFreeFlight", "run 1");
		Assert.StartsWith("mission FREE-FLIGHT  wings 150", r.Execute("state"));
		Assert.Contains("craft Pilot", Run(r, "click OnModeButtonTwo", "state"));

		r.Execute("run 110");
		var glider = r.Manager.MissionsMng.CrtMission.Controllables[0].GetComponent<AircraftPhysics>();
		Vector3 pos = glider.transform.position - Useful.UseWorldContainer.Origin;
		Assert.True(glider.IsGrounded);                                         // down the runway 36
		Assert.InRange(pos.x, -10f, 10f);
		Assert.InRange(pos.z, -1700f, 1000f);
		Assert.InRange(glider.Heading, 0f, 2f);
	}

	[Fact]
	public void A12_TiltWingHoversHoldsItsAltitudeThenFliesOn()
	{
		Runner r = StartMission(Start(), "A-12");
		Run(r, "stick ReceiveThrustAngleInput 0 -1", "run 5");
		var tw = Craft<TiltWingPhysics>(r);
		Assert.Equal(270f, tw.WingAxles[0].localEulerAngles.x, 1);           // the wings tilted up, the blades out
		Assert.Equal(tw.BladesMaxExtension, tw.BladesPositiveExt[0].localPosition.x, 2);

		string s = Run(r, "axis Throttle 1", "run 12");                        // straight up
		Assert.InRange(Value(s, "altitude"), 50f, 150f);
		Assert.InRange(Value(s, "speed"), 0f, 40f);
		Assert.Contains("ALT. / HOLD", Run(r, "click ReceiveVTOLThrustInput", "axis Throttle 0", "show"));
		float held = Value(r.Execute("run 4"), "altitude");
		Assert.InRange(Value(r.Execute("run 8"), "altitude"), held - 20f, held + 20f);

		s = Run(r, "stick ReceiveThrustAngleInput 0 -0.5", "run 6", "stick ReceiveThrustAngleInput 0 0", "axis Pitch -0.3", "run 10");
		Assert.True(Value(s, "speed") > 300f, s);                               // on the wings: the nacelles forward, the blades in
		Assert.True(Value(s, "altitude") > 30f, s);
		Assert.Equal(0f, tw.WingAxles[0].localEulerAngles.x, 1);
		Assert.True(tw.NormalizedCrtBladesExt < 0.65f);
	}

	[Fact]
	public void A12_VTOLAutopilotHoversThenTransitionsToForwardFlight()
	{
		Runner r = AutoPilot("TILT-WING");
		string s = Run(r, "click OnAPToggleHover", "run 25");
		Assert.InRange(Value(s, "speed"), 0f, 5f);                              // hovering at the autopilot's altitude
		Assert.InRange(Value(s, "altitude"), 650f, 710f);
		var tw = Craft<TiltWingPhysics>(r);
		Assert.Equal(1f, tw.NormalizedCrtThrustAng, 2);

		s = Run(r, "click OnAPToggleHover", "run 15");                         // the nacelles come down as the speed builds
		Assert.True(Value(s, "speed") > 300f, s);
		Assert.Equal(0f, tw.NormalizedCrtThrustAng, 2);
		Assert.InRange(Value(s, "altitude"), 650f, 710f);
	}

	[Fact]
	public void A12_PersonSetsTheVTOLDemosWingsAndBladesWithTheSliders()
	{
		Runner r = StartMission(Start(), "A-12D");
		string screen = Run(r, "run 1", "show");
		Assert.Contains("WINGS ANGLE", screen);
		var demo = UnityEngine.Object.FindObjectOfType<VTOLDemo>();
		Run(r, "slide InteractSlider 0.8", "run 4");
		Assert.Equal(360f - 72f, demo.WingAxles[0].localEulerAngles.x, 1);

		Turn(r, "0.15");
		Assert.Contains("BLADES LENGTH", r.Execute("show"));
		Run(r, "slide InteractSlider 0.5", "run 2");
		Assert.Equal(0.6f, demo.BladesPositive[0].localPosition.x, 2);
		Assert.Equal(-0.6f, demo.BladesNegative[0].localPosition.x, 2);

		Turn(r, "-0.3");
		Assert.Contains("BLADES PITCH", r.Execute("show"));
		Run(r, "slide InteractSlider 1", "run 2");
		Assert.Equal(90f, demo.BladesPositive[0].parent.localEulerAngles.x, 1);
	}

	static Path TransitPath() => Useful.UsePathsManager.GetPathById(PathsManager.TransitPathsBaseId);

	[Fact]
	public void V14_AutopilotPathsTurnCircleAndLeadToTheRunwaysApproach()
	{
		Runner r = AutoPilot();
		Run(r, "drag OnAPHeading 66 0", "run 2");                               // a turn path: east, level, extended on its end
		PathSegment end = TransitPath().LastSegment;
		Assert.Equal(90f, Useful.GetVectorHeading(end.PointEnd.Forward), 0);
		Assert.Equal(0f, end.PointEnd.Forward.y, 2);
		Assert.Equal(5000f, end.PrmsExtendableDist());

		Vector3 centre = Position(r);
		Run(r, "click OnAPToggleLoiter", "run 1");                             // a loop around here, resumed at its end
		Path loiter = TransitPath();
		Assert.True(loiter.LastSegment.PrmsIsOfKind(PathSegment.ParamKind.ResumePath));
		r.Execute("run 125");
		Assert.True(loiter == null && TransitPath() != null);
		Vector3 offset = Position(r) - centre;
		Assert.InRange(new Vector2(offset.x, offset.z).magnitude, 0f, 1800f);

		Run(r, "click OnAPLandNear", "run 1");                                 // to the runway's approach, then its path
		Path landing = TransitPath();
		Assert.Equal(Scene.RunwayMainPathId, landing.LastSegment.PrmsChangePathId());
		Vector3 approach = Useful.UseWorldContainer.Airports[0].Runways[0].Approaches[0].Location;
		PathPoint entry = landing.LastSegment.PointStart.SegmentsIn[0].PointStart.SegmentsIn[0].PointStart;
		Assert.True((entry.Position - approach).magnitude < 1f);
	}

	// Heading west from the approach toward the 1200 m ridge 6 km off, 680 m up: too high to climb straight over, the autopilot
	// spirals up to the right, then resumes its way, crosses the ridge above its top and comes back down to its altitude.
	[Fact]
	public void V14_AutopilotSpiralsUpOverTheRidge()
	{
		Runner r = AutoPilot();
		Run(r, "drag OnAPHeading -66 0", "run 57");
		Path spiral = TransitPath();
		PathPoint start = spiral.FirstPoint, end = spiral.LastSegment.PointStart;
		Assert.Equal(270f, Useful.GetVectorHeading(start.Forward), 0);
		Assert.InRange(Useful.GetVectorHeading(end.Forward), 320f, 340f);      // turned off the ridge, climbing, then resumed
		Assert.True(end.Position.y - start.Position.y > 250f);
		Assert.True(spiral.LastSegment.PrmsIsOfKind(PathSegment.ParamKind.ResumePath));

		string s = r.Execute("run 28");
		Assert.True(Position(r).x < -6100f);                                   // past the ridge, over it
		Assert.InRange(Value(s, "altitude"), 1200f, 1300f);
		s = r.Execute("run 28");
		Assert.InRange(Value(s, "altitude"), 660f, 700f);
		Assert.InRange(Value(s, "heading"), 265f, 275f);
	}
}
