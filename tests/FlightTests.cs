/*
 * Drives the plane through a text-command runner: each test starts a mission, sends axis, click,
 * key, stick or tilt commands with "run N" steps, then checks the state text the runner returns
 * (read through Value) and the aircraft's own properties. Commands on one runner build on each
 * other, so every assertion depends on the state left by the commands before it. Some tests open a
 * fresh mission midway to check another scenario. TouchFly runs a separate touch program and keeps
 * only its "craft" lines, and Watch samples warnings and callouts while time advances.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static Play;

// A1-A5, A18, A19: flying the plane from the start: "A-01" puts it on the runway threshold, "A-02" sets it in flight
// at 300 km/h, 1 km up, 300 m behind another plane.
public class FlightTests
{
	/// <summary>
	/// Opens the "gg" program through Play.Start and starts the named mission in it; each call
	/// gives a new runner, so commands sent afterwards act only on that mission.
	/// </summary>
	static Runner Fly(string mission) => StartMission(Start("gg"), mission);

	// The start as its own program on a touch device (the platform is read once a program), the joystick preset chosen
	// in the controls menu or the default (tilt) one kept, in flight: the craft lines it prints.
	static string[] TouchFly(bool joystick, params string[] commands) =>
		Regex.Matches(Touch("gg", NewPrefs(), (joystick ? new[] { "click OnActivateControls", "click OnFullJoystickPreset" } : new string[0])
			.Concat(new[] { "click OnActivateMissions", "click OnMissionSelect A-02", "click OnStartMission" }).Concat(commands)), "craft .*")
			.Select(m => m.Value).ToArray();

	// Runs SECONDS in quarter seconds, gathering the warnings shown and the callouts played meanwhile.
	static string Watch(Runner r, float seconds)
	{
		// The display is fetched once, before time advances, and the lambda reads that same panel
		// at each quarter-second sample.
		WarningsDisplay display = r.Manager.GamePanel.WarnDisplay;
		// Newlines inside a label become " / ", which is why warning assertions such as "LANDING
		// GEAR SPEED WARNING! / (retract gear or slow down)" match on a single line; TempSFX
		// sources add the clip names of one-off callouts to the same text.
		return Play.Watch(r, seconds, () => display.MessageLabels.Select(l => l.text.Replace("\n", " / "))
			.Concat(display.GetComponentsInChildren<AudioSource>().Where(a => a.name == "TempSFX").Select(a => a.clip.name)));
	}

	[Fact]
	public void A1_FliesWithTheKeyboardAxesAndTheOnScreenSticks()
	{
		Runner r = Fly("A-02");
		// Baseline state one second in; the speed and altitude checks below compare against it.
		string s0 = r.Execute("run 1");

		string s = Run(r, "axis Throttle 1", "run 4", "axis Throttle 0");
		// Passing s as the message prints the whole state line if the check fails.
		Assert.True(Value(s, "speed") > Value(s0, "speed") + 40, s);

		Run(r, "axis Pitch -1", "run 1.5");
		// PitchAngle is in radians; a negative Pitch axis raises the nose, so the converted angle
		// must fall below -15 degrees.
		Assert.True(Plane(r).PitchAngle * Mathf.Rad2Deg < -15f);              // nose up
		s = Run(r, "axis Pitch 0", "run 3");
		Assert.True(Value(s, "altitude") > Value(s0, "altitude") + 80, s);

		Run(r, "axis Roll 1", "run 1");
		Assert.True(Plane(r).RollAngle * Mathf.Rad2Deg > 45f);
		s = Run(r, "axis Roll 0", "run 5");
		Assert.True(Value(s, "heading") >= 5, s);                              // the banked turn

		// The same manoeuvres as the keyboard run, done with the joystick preset's on-screen
		// sticks in the touch program.
		string[] c = TouchFly(true, "run 1", "stick ReceiveThrottleInput 0 1", "run 4", "stick ReceiveRollPitchInput 0 -1", "run 2",
			"stick ReceiveRollPitchInput 0 0", "stick ReceiveYawInput 1 0", "run 3");
		// c holds the craft lines in the order printed, so c[0], c[2], c[5] and c[7] are the
		// states after successive run steps.
		Assert.True(Value(c[2], "speed") > Value(c[0], "speed") + 40, c[2]);
		Assert.True(Value(c[5], "altitude") > Value(c[2], "altitude") + 40, c[5]);
		Assert.True(Value(c[7], "heading") >= 5, c[7]);

		// The default tilt preset: one device tilt both climbs and turns.
		c = TouchFly(false, "run 1", "tilt 0.6 -0.4 -0.69", "run 4");                 // tilted right and towards the user
		Assert.True(Value(c[2], "altitude") > Value(c[0], "altitude") + 30, c[2]);
		Assert.True(Value(c[2], "heading") >= 10, c[2]);
	}

	[Fact]
	public void A2_TaxiesTakesOffAndLandsBackOnTheRunway()
	{
		Runner r = Fly("A-01");
		AircraftPhysics ap = Plane(r);
		// After 14 s at full throttle the plane is past 200 km/h but still on its wheels, because
		// nothing has lifted the nose.
		string s = Run(r, "axis Throttle 1", "run 14");
		Assert.True(Value(s, "speed") > 200 && ap.IsGrounded, s);             // rolling on its wheels

		s = Run(r, "axis Pitch -1", "run 1.5", "axis Pitch 0", "run 1");
		Assert.False(ap.IsGrounded);
		Assert.True(Value(s, "altitude") >= 2, s);

		s = Run(r, "axis Throttle -1", "axis Brakes 1", "run 14");           // idle, spoilers, then wheel brakes
		Assert.Equal(0, Value(s, "speed"));
		// The ground hit proves the plane came to rest on the runway collider and not beside it.
		Assert.True(ap.SteerableWheel.GetGroundHit(out WheelHit hit));
		Assert.Equal("Runway", hit.collider.name);

		// A short throttle burst gets the plane rolling, then full yaw turns the steerable wheel.
		s = Run(r, "axis Brakes 0", "axis Throttle 1", "run 1", "axis Throttle 0", "axis Yaw 1", "run 4");
		Assert.True(ap.SteerableWheel.steerAngle > 1f);                    // limited with the speed
		Assert.InRange(Value(s, "heading"), 10, 60);
	}

	[Fact]
	public void A3_GearGoesUpAndDownOnItsClipEvents()
	{
		Runner r = Fly("A-02");
		AircraftPhysics ap = Plane(r);
		// GearLegs starts inactive, so the wheels are fetched with includeInactive set to true;
		// without it the array would be empty.
		GameObject legs = ap.transform.Find("GearLegs").gameObject;
		WheelCollider[] wheels = legs.GetComponentsInChildren<WheelCollider>(true);
		r.Execute("run 1");
		Assert.False(ap.GearDown);
		Assert.False(legs.activeSelf);                                        // GearRetractionComplete

		r.Execute("click ReceiveGearInput");
		Assert.Equal(-2, ap.GearStateByAnimation);                            // lowering
		Assert.True(legs.activeSelf);
		Assert.False(ap.GearDown);
		r.Execute("run 3");
		Assert.True(ap.GearDown);                                             // Gear(1)
		Assert.All(wheels, w => Assert.True(w.enabled));

		r.Execute("click ReceiveGearInput");                                  // Gear(0) 0.3 s into the retraction
		Assert.False(ap.GearDown);
		Assert.All(wheels, w => Assert.False(w.enabled));
		r.Execute("run 3");
		Assert.False(legs.activeSelf);

		// A full-throttle dive pushes the speed past 580 km/h so that the next gear request is
		// refused.
		string s = Run(r, "axis Throttle 1", "axis Pitch 1", "run 4", "axis Pitch 0", "run 6");
		Assert.True(Value(s, "speed") > 580, s);
		Assert.Contains("LANDING GEAR SPEED WARNING! / (slow down to deploy gear)", r.Execute("click ReceiveGearInput"));
		Assert.False(ap.GearDown);
	}

	[Fact]
	public void A4_EnginesReversersAutoBrakesFlapsAndFormation()
	{
		Runner r = Fly("A-01");
		AircraftPhysics ap = Plane(r);
		// The first Engine1 key press stops the engine; with it off, full throttle leaves the
		// plane at standstill.
		string s = Run(r, "key Engine1", "run 3", "axis Throttle 1", "run 2");
		Assert.True(ap.EnginesAllStopped);
		Assert.Equal(0, Value(s, "speed"));                                    // no thrust with the engine off
		// A second press restarts the engine, and six seconds are enough for it to run again.
		s = Run(r, "key Engine1", "run 6", "axis Throttle 0");
		Assert.Equal(1f, ap.EnginesActiveRatio);
		// The throttle must end below 0.9 because auto-brakes refuse to engage above 90%.
		Assert.True(Value(s, "speed") > 0 && ap.Throttle < 0.9f, s);

		Assert.Contains("TAXI", r.Execute("click ReceiveAutoBrakesInput"));   // speed hold on the ground
		Assert.Equal(80, Value(r.Execute("run 10"), "speed"));
		Assert.Contains("Reverse", r.Execute("click ReceiveReverserInput"));
		Assert.True(Value(r.Execute("run 5"), "speed") < 70);

		// A fresh in-flight mission; there the same auto-brakes button selects formation mode
		// instead of taxi.
		r = Fly("A-02");
		ap = Plane(r);
		Assert.Contains("FORM", r.Execute("click ReceiveAutoBrakesInput"));  // follows the plane ahead
		// The first flaps press turns auto flaps off, so the second one reaches "2 / 3".
		r.Execute("click ReceiveFlapsIncreaseInput");                         // auto flaps off
		Assert.Contains("2 / 3", r.Execute("click ReceiveFlapsIncreaseInput"));
		Assert.Contains("1 / 3", r.Execute("click ReceiveFlapsDecreaseInput"));
		s = Run(r, "axis Throttle 1", "run 10");
		// Controllables[1] is the plane ahead that formation mode follows.
		AircraftPhysics lead = r.Manager.MissionsMng.CrtMission.Controllables[1].PhysSystem as AircraftPhysics;
		// At full throttle, formation mode is expected to apply full brake intensity, hold the
		// speed near the lead's 300 km/h and keep the lead ahead (a positive dot product with the
		// plane's forward axis).
		Assert.Equal(1f, ap.BrakeIntensity);
		Assert.InRange(Value(s, "speed"), 300, 380);
		Assert.True(Vector3.Dot(lead.Position - ap.Position, ap.Forward) > 0f);
	}

	[Fact]
	public void A5_FlightWarningsAndCallouts()
	{
		Runner r = Fly("A-02");
		// The first quarter-second sample captures the screen before the idle-and-pull inputs that
		// lead to the stall.
		string seen = Watch(r, 0.25f) + Run(r, "axis Throttle -1", "axis Pitch -1") + Watch(r, 8);
		Assert.Contains("STALL!", seen);

		r = Fly("A-02");                                                      // rolled over, pulled into a dive, rolled upright
		seen = Run(r, "axis Roll 1") + Watch(r, 3) + Run(r, "axis Roll 0", "axis Throttle -1", "axis Pitch -1") + Watch(r, 5)
			+ Run(r, "axis Pitch 0", "axis Roll -1") + Watch(r, 2) + Run(r, "axis Roll 0") + Watch(r, 5);
		Assert.Contains("BANK ANGLE!", seen);
		Assert.Contains("SINK RATE!", seen);
		Assert.Contains("TERRAIN!", seen);

		r = Fly("A-02");
		// The gear gets 3.5 s to come down, then flaps are set and the plane dives at full
		// throttle to overspeed both; the minimums callouts must appear in descending order.
		Run(r, "run 1", "click ReceiveGearInput", "run 3.5", "click ReceiveFlapsIncreaseInput", "axis Throttle 1", "axis Pitch 1", "run 3", "axis Pitch 0");
		seen = Watch(r, 16);
		Assert.Contains("LANDING GEAR SPEED WARNING! / (retract gear or slow down)", seen);
		Assert.Contains("FLAPS SPEED WARNING! / (retract flaps or slow down)", seen);
		Assert.Contains("Minimums500 | Minimums400 | Minimums300 | Minimums200 | Minimums100", seen);
	}

	[Fact]
	public void A18_SpawnsInFlightAtItsSpeed()
	{
		Runner r = Fly("A-02");
		AircraftPhysics ap = Plane(r);
		string s = r.Execute("state");
		Assert.Contains("speed 300 km/h", s);
		Assert.InRange(Value(s, "altitude"), 990, 1000);
		s = r.Execute("run 5");
		Assert.InRange(Value(s, "speed"), 295, 305);                          // the throttle set for that speed
		Assert.False(ap.GearDown);
		Assert.False(ap.transform.Find("GearLegs").gameObject.activeSelf);
	}

	[Fact]
	public void A19_KeyboardAuxCommandsPressTheButtons()
	{
		Runner r = Fly("A-02");
		AircraftPhysics ap = Plane(r);
		Controllable.AuxCommand[] aux = Craft(r).AuxiliaryCommands;
		// Only the first three auxiliary commands are checked, each by the name of the button
		// object that receives it.
		Assert.Equal(new[] { "ReceiveGearInput", "ReceiveAutoBrakesInput", "ReceiveReverserInput" },
			aux.Take(3).Select(a => a.CommandReceiver.ReceiverObject.name));  // linked to the on-screen buttons
		Assert.Contains("FORM", Run(r, "key AutoBrakes", "show"));
		Run(r, "run 1", "key Gear");
		Assert.Equal(-2, ap.GearStateByAnimation);
		Assert.Contains("CAN'T USE THRUST REVERSERS! / (only usable on ground)", Run(r, "key Reversers", "show"));
		r.Execute("key Engine1");                                             // no engine button: straight to the plane
		Assert.True(ap.Engines[0].IsShuttingDown);
	}

	[Fact]
	public void MisusedControlsAreRefusedWithAWarning()
	{
		Runner r = Fly("A-01");
		Assert.Contains("CAN'T RETRACT/DEPLOY THE / LANDING GEAR ON GROUND", r.Execute("click ReceiveGearInput"));
		// At full throttle the auto-brakes request is refused and the flag stays off.
		Assert.Contains("CAN'T SET AUTO-BRAKES! / (requires throttle below 90%)", Run(r, "axis Throttle 1", "run 2", "click ReceiveAutoBrakesInput"));
		Assert.False(Plane(r).AutoBrakes);
		// The throttle is cut and then released to bring it under 90%, so auto-brakes engage; the
		// full throttle that follows switches them off.
		Run(r, "axis Throttle -1", "axis Throttle 0", "click ReceiveAutoBrakesInput");
		Assert.Contains("AUTO-BRAKES OFF / (due to throttle above 90%)", Run(r, "axis Throttle 1", "run 1", "show"));
		Assert.False(Plane(r).AutoBrakes);
		// The second Engine1 press, while the engine is still stopping, only shows the warning.
		Assert.Contains("ENGINE IS SHUTTING DOWN", Run(r, "key Engine1", "key Engine1", "show"));

		r = Fly("A-02");
		// A second gear click while the gear is still lowering is refused.
		Assert.Contains("LANDING GEAR IS DEPLOYING", Run(r, "run 1", "click ReceiveGearInput", "click ReceiveGearInput"));
		// The first flaps press only turns auto flaps off, as in A4, so the second press is the
		// one refused at this speed.
		Run(r, "axis Throttle 1", "axis Pitch 1", "run 4", "axis Pitch 0", "run 2", "click ReceiveFlapsIncreaseInput");
		Assert.Contains("FLAPS SPEED WARNING! / (slow down to deploy flaps)", r.Execute("click ReceiveFlapsIncreaseInput"));
		Assert.Equal(0, Plane(r).FlapsIndex);
	}
}
