using System;
using UnityEngine;
using Xunit;
using static Play;

// G5-G12: missions with mods and trainings, started from the missions menu and flown from the start's commands.
public class ModsTests
{
	static Runner Start(string mission, Action saved = null) => StartMission(Play.Start("tg", saved), mission);

	static string Screen(Runner r, params string[] commands) => Run(r, commands) + "\n" + r.Execute("show");

	static string Progress(Runner r) => string.Join(" | ", r.Manager.MissionsMng.GetMissionProgressInfo(3));

	// Gliding in 6 m over the runway: the distance to the field is shown; the craft lands, taxis on, and stops 404 m short
	// of the field, within the 500 m the second reward asks.
	[Fact]
	public void G5_EmergencyLandingNearTheField()
	{
		Runner r = Start("M-EMERG");
		Assert.Contains("  DISTANCE TO LOCATION\n  00:00\n  877 m\n", r.Execute("click OnPause"));
		r.Execute("click OnResume");

		string screen = Screen(r, "run 3", "axis Throttle 1", "run 6", "axis Throttle -1", "axis Brakes 1", "run 8");
		Assert.Contains("LEVEL COMPLETED\n  Landed safely.", screen);
		Assert.StartsWith("mission M-EMERG  wings 300", r.Execute("state"));
		Assert.Equal("404 m", r.Manager.MissionsMng.GetMissionProgressInfo(3)[1]);
	}

	// Braking at once stops the craft too far from the field for the second reward.
	[Fact]
	public void EmergencyLandingTooFarLosesTheDistanceReward()
	{
		Runner r = Start("M-EMERG");
		Assert.Contains("LEVEL COMPLETED", Screen(r, "axis Throttle -1", "axis Brakes 1", "run 12"));
		Assert.StartsWith("mission M-EMERG  wings 260", r.Execute("state"));
		Assert.Equal("622 m", r.Manager.MissionsMng.GetMissionProgressInfo(3)[1]);
	}

	// Set in flight 250 m behind the lead, which the AI flies along its 2 km route 600 m up: its marker tells the distance and
	// its speed; flown close all the way, the route's end completes the mission with both rewards.
	[Fact]
	public void G6_FollowsTheLeadToTheRoutesEnd()
	{
		Runner r = Start("M-FOLLOW");
		Assert.Contains("  0 km / [00FF00]305 km/h\n", Screen(r, "run 2"));
		Assert.Equal("00:02 | 10% | 10%", Progress(r));
		r.Execute("run 20");
		Assert.InRange(Obj<AircraftPhysics>(r, "Lead").Altitude, 590f, 610f);  // the AI holds the lead on its path

		string screen = Screen(r, "run 3");
		Assert.Contains("LEVEL COMPLETED\n  You managed to follow the other aircraft", screen);
		Assert.Equal("100% | 100%", string.Join(" | ", r.Manager.MissionsMng.GetMissionProgressInfo(3)[1..]));
		Assert.StartsWith("mission M-FOLLOW  wings 290", r.Execute("state"));
	}

	// Turning away from the lead: at the route's end it was followed close for too short a part of it.
	[Fact]
	public void FollowFailsWhenTheLeadIsLeft()
	{
		Runner r = Start("M-FOLLOW");
		string screen = Screen(r, "axis Roll 1", "run 1", "axis Roll 0", "axis Pitch -0.5", "run 24");
		Assert.Contains("LEVEL FAILED\n  CAUSE: Not flown close to the other aircraft for the minimum required length of the route", screen);
		Assert.Equal("100% | 50%", string.Join(" | ", r.Manager.MissionsMng.GetMissionProgressInfo(3)[1..]));
	}

	// Two series: pulled up slowly into the stall that the ring ahead leads to, then nose down along the recovery vector until
	// out of it; 3 s after the last, the mission is completed.
	[Fact]
	public void G7_StallTrainingSeriesBySeries()
	{
		Runner r = Start("M-STALL");
		Assert.Contains("INDUCE STALL\n  Aim at the checkpoint", Screen(r, "axis Throttle -1", "axis Pitch -0.4", "run 1"));
		Assert.Contains("RECOVER FROM STALL\n  Point the aircraft downward", Screen(r, "run 10"));
		Assert.Contains("INDUCE STALL", Screen(r, "axis Pitch 1", "run 18"));
		Assert.Contains("RECOVER FROM STALL", Screen(r, "axis Pitch -0.6", "run 23"));
		Assert.DoesNotContain("LEVEL COMPLETED", Screen(r, "axis Pitch 1", "run 21"));
		Assert.Contains("LEVEL COMPLETED", Screen(r, "run 4"));
		Assert.StartsWith("mission M-STALL  wings 250", r.Execute("state"));
	}

	// Taking off toward the S.O.S. beacon on a 200 m hilltop: it is passed below, then found once above it; 3 s later the
	// mission is completed and the engine cut.
	[Fact]
	public void G9_FindsTheSignalSource()
	{
		Runner r = Start("M-SOS");
		Assert.Contains("  TAKEOFF\n", Screen(r, "run 1"));
		Assert.Contains("  GETTING CLOSER\n", Screen(r, "axis Throttle 1", "run 14", "axis Pitch -1", "run 1.5", "axis Pitch 0", "run 19"));
		Assert.Contains("  MOVING FARTHER\n", Screen(r, "run 3"));
		Assert.Contains("  FOUND!\n", Screen(r, "run 2"));
		Assert.Equal(0, r.Manager.MissionsMng.MissionOver);
		Assert.Contains("LEVEL COMPLETED\n  S.O.S. signal source found!", Screen(r, "run 3"));
		Assert.StartsWith("mission M-SOS  wings 270", r.Execute("state"));
		Assert.Equal(LimitedControl.AnyBrakes, ((AircraftUserInput)Craft(r)).Limited);
	}

	// Through the ring on the runway's approach, the AI takes the craft over (its controls go), lands it and stops it at its
	// route's stop point, which reaches the last checkpoint.
	[Fact]
	public void G11_AIFliesTheRouteFromTheRingToAFullStop()
	{
		Runner r = Start("M-HANDOFF");
		Assert.Contains("<ReceiveBrakesInput>", r.Execute("show"));
		string screen = Screen(r, "run 4");
		Assert.Contains("CHECKPOINT REACHED!", screen);
		Assert.DoesNotContain("<ReceiveBrakesInput>", screen);
		Assert.Equal(ControlStatus.ExternalInput, Craft(r).State);

		Assert.Contains("LEVEL COMPLETED", Screen(r, "run 80"));
		Assert.StartsWith("mission M-HANDOFF  wings 240\ncraft Glider  speed 0 km/h  altitude 0 m", r.Execute("state"));
	}

	// The first ring turns about the flight path (half a turn in 2 s) and is flown through; then the rings of the low pass
	// keep to the craft's height as it glides down, and landing ends the mission.
	[Fact]
	public void G12_MovingAndGlideCheckpoints()
	{
		Runner r = Start("M-ANIM");
		Transform ring = r.Manager.MissionsMng.CrtMission.GetCheckpoint(1).transform;
		Vector3 before = ring.localPosition;
		r.Execute("run 2");
		Assert.Equal(-before.x, ring.localPosition.x, 1);
		Assert.Equal(12f, (ring.localPosition - before).magnitude, 1);   // across its 6 m circle
		Assert.Contains("LEVEL COMPLETED", Screen(r, "run 10"));
		Assert.Equal("2 / 2", r.Manager.MissionsMng.GetMissionProgressInfo(3)[1]);

		r = Start("M-GLIDE");
		Mission m = r.Manager.MissionsMng.CrtMission;
		Assert.Contains("CHECKPOINT REACHED!", Screen(r, "run 4"));
		Assert.Equal(m.CrtControllable.transform.position.y, m.GetCheckpoint(2).transform.position.y, 0);
		string screen = Screen(r, "run 3", "axis Throttle -1", "run 4", "axis Brakes 1", "run 10");
		Assert.Contains("LEVEL COMPLETED\n  Landed safely.", screen);
		Assert.Equal("2 / 3", r.Manager.MissionsMng.GetMissionProgressInfo(3)[1]);
		Checkpoint far = m.GetCheckpoint(3);
		Assert.Equal(far.MaxExtent, far.transform.position.y - Useful.UseOriginY, 1);   // its floor: its size above the ground
	}

	// On the runway: the first box slows time down until its button is pressed; each box's handler then frees the controls in
	// turn, for the take-off roll, the lift-off and the gear up; the finish button ends it, to its results.
	[Fact]
	public void G8_TaxiAndTakeoffTraining()
	{
		Runner r = Start("TR-TAXI");
		var input = (AircraftUserInput)Craft(r);
		Assert.Contains("Welcome aboard. Take off from the runway.\n  <OnButtonPress01>", Screen(r, "run 1"));
		Assert.Equal(0.2f, Time.timeScale);

		Assert.Contains("Line up on the runway.", r.Execute("click OnButtonPress01"));
		Assert.Equal(1f, Time.timeScale);
		Assert.Equal(Checkpoint.Collected.Yes, r.Manager.MissionsMng.CrtMission.GetCheckpoint(1).IsCollected);
		Assert.Contains("Full throttle.", Screen(r, "run 1"));
		Assert.Equal(LimitedControl.ThrottleRudderElev, input.Limited);
		Assert.Contains("Pull up at 200 km/h.", Screen(r, "axis Throttle 1", "run 2"));
		Assert.Equal(LimitedControl.None, input.Limited);
		Assert.Contains("Raise the landing gear.", Screen(r, "run 12", "axis Pitch -1", "run 1.5", "axis Pitch 0", "run 2"));
		Assert.Contains("Well done!\n  <OnButtonPressFinish>", Screen(r, "click ReceiveGearInput", "run 4"));

		string screen = r.Execute("click OnButtonPressFinish");
		Assert.Contains("== EndMissionMenu", screen);
		Assert.Contains("LEVEL COMPLETED", screen);
		Assert.StartsWith("mission TR-TAXI  wings 230", r.Execute("state"));
	}

	// On short final: the boxes follow the landing, idle and braking; stopping on the runway completes it.
	[Fact]
	public void G8_LandingTraining()
	{
		Runner r = Start("TR-LAND");
		Assert.Contains("Land on the runway ahead.", r.Execute("show"));
		string screen = Screen(r, "run 1");
		Assert.Contains("PREPARE FOR LANDING\n  Land and stop on the runway.", screen);
		Assert.Contains("Throttle to idle.", screen);
		Assert.Contains("Brake to a stop.", Screen(r, "axis Throttle -1", "run 3"));
		Assert.Contains("LEVEL COMPLETED", Screen(r, "axis Brakes 1", "run 8"));
		Assert.StartsWith("mission TR-LAND  wings 230", r.Execute("state"));
	}

	// On foot with 777 wings saved: closing the first box frees the interaction and buys the in-person free flight (500 wings);
	// the engine started from outside and the seat taken reach the two triggers.
	[Fact]
	public void G8_InPersonTrainingBuysTheInPersonFreeFlight()
	{
		Runner r = Start("TR-PERSON", () => { PlayerPrefs.SetInt("ValCurenta", 777); PlayerPrefs.SetInt("ValTotala", 900); });
		Assert.Contains("Walk to the glider, start its engine and board it.", r.Execute("show"));
		Assert.Contains("Start the engine from outside.", r.Execute("click OnButtonPress"));
		Assert.StartsWith("mission TR-PERSON  wings 277", r.Execute("state"));
		Assert.Equal(1, PlayerPrefs.GetInt("FREE-FLIGHT-IN-PERSON"));

		Turn(r, "-0.15");
		Run(r, "click Interact1", "run 3");
		Turn(r, "0.15");
		Assert.Contains("LEVEL COMPLETED", Screen(r, "click Interact2", "run 1"));
		Assert.StartsWith("mission TR-PERSON  wings 307\ncraft Glider", r.Execute("state"));
	}

	// Bought before: the boxes the mission data lists pass at once, the interaction is free, nothing is paid again.
	[Fact]
	public void InPersonTrainingSkipsItsBoxesOnceBought()
	{
		Runner r = Start("TR-PERSON", () => PlayerPrefs.SetInt("FREE-FLIGHT-IN-PERSON", 1));
		string screen = Screen(r, "run 1");
		Assert.DoesNotContain("Walk to the glider", screen);
		Assert.DoesNotContain("Start the engine from outside.", screen);
		Assert.Equal(1f, Time.timeScale);
		Turn(r, "-0.15");
		Assert.Contains("ENGINE", r.Execute("show"));
		Assert.StartsWith("mission TR-PERSON  wings 200", r.Execute("state"));
	}

	// In flight: imperial units chosen, the pitch sensitivity set on the box's slider, the controls freed in turn, two series of
	// rings set ahead of the craft flown through, and the finish button to the results.
	[Fact]
	public void G8_BasicControlsTraining()
	{
		Runner r = Start("TR-BASIC");
		var input = (AircraftUserInput)Craft(r);
		Assert.Equal(LimitedControl.Collective, input.Limited);
		Assert.Contains("<OnButtonPress03>", r.Execute("show"));
		string screen = r.Execute("click OnButtonPress03");
		Assert.Contains("Set the pitch sensitivity", screen);
		Assert.Contains("  mph\n", screen);
		Assert.Contains("Sensitivity = 0.40", screen);
		Assert.Equal(LimitedControl.Roll, input.Limited);

		r.Execute("slide Sensitivity 0.8");
		Assert.Equal(0.8f, r.Manager.ControlsMenu.GetCrtAverageSensitivity(), 2);
		Assert.Contains("Fly through the ring.", r.Execute("click OnButtonPress"));
		Assert.Equal(LimitedControl.None, input.Limited);
		screen = Screen(r, "run 2.5");
		Assert.Contains("CHECKPOINT REACHED!", screen);
		Assert.Contains("One more ring.", screen);
		Assert.Contains("Training complete.\n  <OnButtonPressFinish>", Screen(r, "run 2.5"));
		screen = r.Execute("click OnButtonPressFinish");
		Assert.Contains("== EndMissionMenu", screen);
		Assert.Contains("  2 / 2\n", screen);
	}

	// On a touch device (its own start, the platform read once a program), the box's mixed-controls button sets that preset.
	[Fact]
	public void BasicTrainingSetsTheMixedPresetOnATouchDevice()
	{
		string[] screens = Touch("tg", NewPrefs(), new[] { "click OnActivateMissions", "click OnMissionSelect TR-BASIC", "click OnStartMission",
			"click OnButtonPress03", "click OnButtonPress08" }).Split("== PanelGame");
		Assert.Contains("TILT ON  |  JOYSTICK OFF", screens[^2]);
		Assert.Contains("Fly through the ring.", screens[^1]);
		Assert.Contains("ROLL TILT  |  PITCH JOYSTICK", screens[^1]);
	}

	// The parked cargo plane: the loader truck drives its path round to the tail and waits for the flat door; once it is open,
	// the loader comes up, the two pallets move from its bay into the plane's, it leaves, and the operation's end completes
	// the mission.
	[Fact]
	public void G10_CargoOperationWithTheAILoader()
	{
		Runner r = Start("M-CARGO");
		Mission m = r.Manager.MissionsMng.CrtMission;
		CargoBay plane = m.GetComponentOfMissionObject<CargoBay>(0), loader = m.GetComponentOfMissionObject<CargoBay>(1);
		Assert.Equal(2, loader.Items.Count);
		Assert.Contains("OPEN CARGO DOOR\n  Open the airplane's cargo door / in the FLAT position.", Screen(r, "run 10"));
		Vector3 waiting = loader.transform.position;
		r.Execute("run 2");
		Assert.True((loader.transform.position - waiting).magnitude < 0.1f);   // at its path's wait point

		Assert.Contains("WAIT\n  Wait until the cargo operation is completed.", Screen(r, "click MiscButton2", "run 2"));
		Assert.Equal(Interior.DoorState.JammedOpen, plane.GetFlatDoorStatus().CrtDoorState);
		Assert.Contains("CARGO OPERATION COMPLETED\n  Close the cargo door.", Screen(r, "run 20"));
		Assert.Equal(2, plane.Items.Count);
		Assert.Empty(loader.Items);
		Assert.Equal(plane.Pivot, m.GetMissionGameObject(2).transform.parent);
		Assert.Equal(Interior.DoorState.Open, plane.GetFlatDoorStatus().CrtDoorState);
		Assert.Contains("LEVEL COMPLETED", Screen(r, "run 6"));
		Assert.StartsWith("mission M-CARGO  wings 280", r.Execute("state"));
	}
}
