using System;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// A10-A12, V14: the AI flies a route from the runway and lands; the free flight's autopilot panel; VTOL and tilt-wing; the paths
// the paths manager generates for them.
public class AITests
{
	static Runner Start(string variant = "tg")
	{
		PlayerPrefs.Folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "flightgame-test-" + Guid.NewGuid().ToString("N"));
		return new Runner(variant);
	}

	static string Run(Runner r, params string[] commands)
	{
		string o = "";
		foreach (string c in commands) o = r.Execute(c);
		return o;
	}

	static float Read(string state, string key) => float.Parse(Regex.Match(state, key + " (-?\\d+)").Groups[1].Value);

	static Vector3 Position(Runner r) => r.Manager.MissionsMng.CrtMission.CrtControllable.transform.position - Useful.UseWorldContainer.Origin;

	// A free flight from the runway 36 approach, 700 m up, with the autopilot bought (150 of the 200 wings), in autopilot mode.
	static Runner AutoPilot()
	{
		Runner r = Start();
		Run(r, "click OnPlayFreeFlight", "click OnPlayFreeFlightAnyway", "click OnSelectAutoSys AUTO SYSTEMS", "click OnSelectCustomItem AUTOPILOT",
			"click OnUnlockFFItem", "click OnSelectStartLoc AIRPORT", "click OnSelectCustomItem APPROACH MAIN", "click OnStartFreeFlight", "run 1",
			"click OnExtendRetractShelf Modes", "click OnSwitchToAutoPilotMode");
		return r;
	}

	[Fact]
	public void A10_AIFliesItsCircuitFromTheRunwayLandsAndHandsBackControl()
	{
		Runner r = Start();
		Run(r, "click OnActivateMissions", "click OnMissionSelect A-10", "click OnStartMission");
		string screen = r.Execute("click OnModeButtonTwo");
		Assert.Contains("AUTOPILOT FLYING", screen);
		Assert.Contains("craft Trainee", r.Execute("state"));

		string s = r.Execute("run 45");                                         // took off south, climbing into its turn
		Assert.InRange(Read(s, "altitude"), 120f, 260f);
		Assert.InRange(Read(s, "heading"), 190f, 240f);
		s = r.Execute("run 55");                                                // back north, on the runway's final approach
		Assert.InRange(Read(s, "heading"), 0f, 20f);
		Assert.InRange(Position(r).z, -3800f, -2500f);

		screen = Run(r, "run 65", "show");                                      // landed, stopped at its route's stop point
		s = r.Execute("state");
		Assert.Contains("speed 0 km/h  altitude 0 m", s);
		Assert.InRange(Position(r).z, -200f, -170f);
		Assert.InRange(Position(r).x, -10f, 10f);
		Assert.DoesNotContain("AUTOPILOT FLYING", screen);                      // the control is the player's again
		Assert.Equal(ControlStatus.Active, r.Manager.MissionsMng.CrtMission.CrtControllable.State);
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
		Assert.InRange(Read(s, "altitude"), 770f, 830f);
		Assert.InRange(Read(s, "heading"), 85f, 95f);
		Assert.InRange(Read(s, "speed"), 360f, 380f);

		Run(r, "click OnAPLandNear", "run 130");                               // back to the runway 36 approach, down it
		s = r.Execute("state");
		Assert.Contains("altitude 0 m  heading 0", s);
		Assert.InRange(Position(r).x, -10f, 10f);
		Assert.InRange(Position(r).z, -1500f, 1000f);
	}
}
