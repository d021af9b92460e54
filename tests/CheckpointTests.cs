using System;
using UnityEngine;
using Xunit;
using static Play;

// G1-G4, G14-G16: checkpoint missions started from the missions menu and flown, their failures, the in-mission HUD.
public class CheckpointTests
{
	// The mission started from the missions menu on a fresh PlayerPrefs folder, with what a previous run saved.
	static Runner Start(string mission, Action saved = null, bool unlock = false)
	{
		Runner r = Play.Start("tg", saved);
		Play.Run(r, "click OnActivateMissions", "click OnMissionSelect " + mission);
		if (unlock) r.Execute("click OnUnlockSkipMission");
		r.Execute("click OnStartMission");
		return r;
	}

	static string Run(Runner r, float seconds)
	{
		r.Execute("run " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
		return r.Execute("show");
	}

	// Set in flight toward ring 1; ring 2 and the far ring 3 branch off it; 4 (a damage ring) follows 2, 5 is passed beside, 6 ends.
	[Fact]
	public void G1_FliesTheRingRouteAndEarnsTheRewardsWon()
	{
		Runner r = Start("CP-ROUTE");
		MissionsManager mm = r.Manager.MissionsMng;
		Mission m = mm.CrtMission;

		Assert.Contains("CHECKPOINT REACHED!", Run(r, 4f));
		Assert.Equal(Checkpoint.Collected.Yes, m.GetCheckpoint(1).IsCollected);

		string screen = Run(r, 7f);
		Assert.Contains("LEVEL COMPLETED", screen);
		Assert.Equal(new[] { "LEVEL TIME", "CHECKPOINTS REACHED", "CHECKPOINTS MISSED" }, mm.GetMissionProgressInfo(1));
		Assert.Equal(new[] { "4 / 6", "1" }, mm.GetMissionProgressInfo(3)[1..]);
		Assert.Equal(Checkpoint.Collected.TBD, m.GetCheckpoint(3).IsCollected);
		Assert.Equal(Checkpoint.Collected.No, m.GetCheckpoint(5).IsCollected);
		Assert.StartsWith("mission CP-ROUTE  wings 360", r.Execute("state"));   // 200 + completed 120 + in time 40, not all reached
		Assert.Equal(360, PlayerPrefs.GetInt("ValCurenta"));
		byte[] saved = PlayerPrefsX.GetByteArray("MissionsStats");
		Assert.Equal(3 + 0b011, saved[mm.FindMissionIdx(m)]);
		Assert.Equal((byte)LockState.Unlocked, saved[mm.FindMissionIdx(mm.FindMission("CP-ZONE"))]);   // the level the reward unlocks
	}

	// Flags 1, 2, 3 lie on the way in reverse order: collected as the craft comes by each.
	[Fact]
	public void G2_CollectsTheFlagsInAnyOrder()
	{
		Runner r = Start("CP-FLAGS");
		MissionsManager mm = r.Manager.MissionsMng;
		Mission m = mm.CrtMission;

		Assert.Contains("CHECKPOINT REACHED!", Run(r, 4f));
		Assert.Equal(Checkpoint.Collected.Yes, m.GetCheckpoint(3).IsCollected);
		Assert.Equal(Checkpoint.Collected.TBD, m.GetCheckpoint(1).IsCollected);
		Assert.Equal(new[] { "1 / 3", "2" }, mm.GetMissionProgressInfo(3)[1..]);

		Assert.Contains("LEVEL COMPLETED", Run(r, 4f));
		Assert.StartsWith("mission CP-FLAGS  wings 280", r.Execute("state"));
	}

	// On short final 5 m up: throttle idle, touch down on the runway, brake to a stop inside the landing checkpoint.
	[Fact]
	public void G3_LandsAndStopsOnTheRunway()
	{
		Runner r = Start("CP-LAND");
		Mission m = r.Manager.MissionsMng.CrtMission;

		r.Execute("axis Throttle -1");
		Assert.DoesNotContain("speed 0 km/h", r.Execute("run 3"));
		Assert.Equal(Checkpoint.Collected.TBD, m.GetCheckpoint(1).IsCollected);   // rolling: too fast to collect
		r.Execute("axis Brakes 1");
		Assert.Contains("LEVEL COMPLETED", Run(r, 8f));
		Assert.Contains("speed 0 km/h", r.Execute("state"));
		Assert.StartsWith("mission CP-LAND  wings 300", r.Execute("state"));
	}

	// Ditching, engine at idle: on the water, still faster than 10 m/s, it has not landed yet; slowed down, it has.
	[Fact]
	public void G3_LandsOnTheWater()
	{
		Runner r = Start("A-07");
		r.Execute("axis Throttle -1");
		Assert.DoesNotContain("LEVEL COMPLETED", Run(r, 20f));
		Assert.True(Plane(r).InWater && Plane(r).ForwardSpeed > 10f);
		Assert.Contains("LEVEL COMPLETED\n  Landed safely.", Run(r, 5f));
	}

	// The tilt-wing stopped 50 m short of the small pad has not landed on it; up, holding its height, it drifts north
	// over the pad, comes down and brakes on it.
	[Fact]
	public void G3_HopsOntoTheSmallPad()
	{
		Runner r = Start("A-12");
		r.Execute("run 1");
		Assert.Equal(Checkpoint.Collected.TBD, r.Manager.MissionsMng.CrtMission.GetCheckpoint(1).IsCollected);
		Play.Run(r, "stick ReceiveThrustAngleInput 0 -1", "run 5", "axis Throttle 1", "run 4", "click ReceiveVTOLThrustInput", "axis Throttle 0", "run 12",
			"click ReceiveVTOLThrustInput", "axis Throttle -1", "axis Brakes 1");
		Assert.Contains("LEVEL COMPLETED", Run(r, 6f));
	}

	// Two pallets airdropped (V-07) 200 m short of the drop zone fall onto its pad under their parachutes: the drop is done.
	[Fact]
	public void G3_AirdropsTheCargoOntoThePad()
	{
		Runner r = Start("V-07");
		Play.Run(r, "run 1", "click OnExtendRetractShelf Cargo", "click OnPrepareAirdrop", "run 2", "drag OnItemsToDrop -30 0", "click OnAirdrop");
		Assert.DoesNotContain("LEVEL COMPLETED", Run(r, 25f));                  // still under their canopies
		Assert.Contains("LEVEL COMPLETED", Run(r, 8f));
	}

	// Ring 4 is a damage checkpoint: passing it fails the engine, the craft warns of the damage, the ring's message shows.
	[Fact]
	public void G4_DamageRingFailsTheEngineWithItsMessage()
	{
		Runner r = Start("CP-ROUTE");
		var craft = Plane(r);
		Assert.True(craft.EnginesActiveRatio > 0f);

		string screen = Run(r, 7f);
		Assert.Contains("SYSTEMS DAMAGED!", screen);
		Assert.Contains("ENGINE FAILURE\n  Glide through the last checkpoints.", screen);
		Assert.True(craft.GetMalfunction(Damageable.DamageType.Engine1) < 0f);
		Assert.Equal(0f, craft.EnginesActiveRatio);
	}

	// Stick forward into the ground: the craft is destroyed, the mission fails and the camera floats over the wreck, closing in.
	[Fact]
	public void G14_CrashingTheCraftFailsTheMission()
	{
		Runner r = Start("CP-ROUTE");
		MissionsManager mm = r.Manager.MissionsMng;
		Assert.Equal(CamPivot.Category.Interior, mm.Cams.CrtCamGategory);

		r.Execute("axis Pitch 1");
		string screen = Run(r, 10f);
		Assert.Equal(-1, mm.MissionOver);
		Assert.Contains("LEVEL FAILED\n  CAUSE: Aircraft destroyed", screen);
		Assert.True(mm.CrtMission.CrtControllable.GetComponent<Damageable>().IsFullyDestroyed);
		Assert.Equal(CamPivot.Category.Floating, mm.Cams.CrtCamGategory);
		Assert.True(mm.Cams.ReducedDistFactor < 0.5f);
	}

	// Set in flight toward the locked northern island: its exclusion zone warns, then ends the mission, straight to its results.
	[Fact]
	public void G15_LockedIslandWarnsThenFailsTheMission()
	{
		Runner r = Start("CP-ZONE", null, true);   // a level no reward has unlocked yet: unlocked for 0 wings
		MissionsManager mm = r.Manager.MissionsMng;

		Assert.Contains("TURN AWAY! RESTRICTED AREA! / (UNLOCK IT IN FREE-FLIGHT MENU)", Run(r, 1f));
		Assert.Equal(0, mm.MissionOver);
		string screen = Run(r, 4f);
		Assert.Equal(-1, mm.MissionOver);
		Assert.Contains("== EndMissionMenu", screen);
		Assert.Contains("LEVEL FAILED", screen);
		Assert.DoesNotContain("== PanelGame", screen);
	}

	// The island, bought as the warning says with the wings T-01 won, has no exclusion zone: a free flight starts above it and flies on.
	[Fact]
	public void G15_BoughtIslandHasNoExclusionZone()
	{
		Runner r = Play.StartMission(Play.Start(), "T-01");
		Tutorial(r);
		string screen = Play.Run(r, "click OnExitMission", "click OnPlayFreeFlight", "click OnPlayFreeFlightAnyway", "click OnSelectStartLoc NORTH ISLAND");
		Assert.Contains("UNLOCK START LOCATION\n  NORTH ISLAND\n  -300\n", screen);
		Play.Run(r, "click OnUnlockFFItem", "click OnStartFreeFlight");
		Assert.StartsWith("mission FREE-FLIGHT  wings 100", r.Execute("state"));

		Assert.DoesNotContain("RESTRICTED AREA", Run(r, 10f));
		Assert.Equal(0, r.Manager.MissionsMng.MissionOver);
		Vector3 north = Useful.UseWorldContainer.Islands[1].Centroid - Craft(r).transform.position;
		Assert.InRange(new Vector2(north.x, north.z).magnitude, 0f, 2000f);   // over the island
	}

	// In a mission: a warning shows with its sound, the arrow to the ring off the way follows the camera (the ring ahead has
	// the flight vector instead), the map and progress screens, the next camera, and the other craft taken over.
	[Fact]
	public void G16_MissionHud()
	{
		Runner r = Start("CP-ROUTE");
		PanelGame panel = r.Manager.GamePanel;
		FollowCams cams = r.Manager.MissionsMng.Cams;

		Assert.Contains("CHECKPOINT REACHED!", Run(r, 3f));
		Assert.Contains(panel.WarnDisplay.GetComponents<AudioSource>(), s => s.clip != null && s.clip.name == "CheckpointCollected" && s.isPlaying);
		Transform arrows = panel.MarkDisplay.transform;
		Assert.Equal(2, arrows.childCount);   // rings 2 and 3 branch off ring 1
		Assert.False(arrows.GetChild(0).gameObject.activeSelf);
		Vector3 arrow = arrows.GetChild(1).localPosition;

		r.Execute("run 0.5");
		Assert.NotEqual(arrow, arrows.GetChild(1).localPosition);

		for (int i = 0; i < 3; i++) r.Execute("click OnSwitchToNextScreen");
		Transform mapItems = panel.GetComponentsInChildren<ScreenMAP>(true)[0].Map.ContainerMove;
		Assert.True(mapItems.GetChild(0).localPosition.y > mapItems.GetChild(1).localPosition.y + 15f);   // the craft 1 km north of the trainer
		string screen = r.Execute("click OnSwitchToNextScreen");
		Assert.Contains("  CHECKPOINTS REACHED\n  CHECKPOINTS MISSED\n  00:05\n  2 / 6\n  0", screen);

		Assert.Equal(CamPivot.Category.Interior, cams.CrtCamGategory);
		r.Execute("key Camera");
		Assert.Equal(CamPivot.Category.Floating, cams.CrtCamGategory);
		Assert.Contains("[x] OnModeButtonTwo", r.Execute("click OnModeButtonTwo"));
		Assert.Contains("craft Trainer  speed 0 km/h", r.Execute("state"));
	}

	// A restart: the run's checkpoints are destroyed with it, the new run loads them again from the prefab "Missions/CP-ROUTE".
	[Fact]
	public void RestartLoadsTheCheckpointsAgain()
	{
		Runner r = Start("CP-ROUTE");
		MissionsManager mm = r.Manager.MissionsMng;
		Run(r, 3f);
		r.Execute("click OnPause");
		r.Execute("click OnRestart");

		Assert.Equal(6, mm.CrtMission.transform.childCount);
		Assert.Equal(Checkpoint.Collected.TBD, mm.CrtMission.GetCheckpoint(1).IsCollected);
		Assert.Contains("CHECKPOINT REACHED!", Run(r, 3f));
		Assert.Equal("1 / 6", mm.GetMissionProgressInfo(3)[1]);
	}

	// Rewards: a time limit passed loses its reward; reaching every checkpoint wins its own.
	[Fact]
	public void RewardsWonByTimeAndCheckpoints()
	{
		Runner r = Start("CP-ROUTE");
		Mission m = r.Manager.MissionsMng.CrtMission;

		m.CheckRewardsWon(61f, m.NumCheckpoints);
		Assert.Equal(new[] { true, false, true }, Array.ConvertAll(m.Rewards, w => w.IsWon));
	}

	// A multidirectional ring passed beside is not missed: the route waits at it.
	[Fact]
	public void RingPassedBesideIsMissedUnlessMultidirectional()
	{
		Runner r = Start("CP-ROUTE");
		MissionsManager mm = r.Manager.MissionsMng;
		mm.CrtMission.GetCheckpoint(5).MultiDirectional = true;

		Run(r, 11f);
		Assert.Equal(Checkpoint.Collected.TBD, mm.CrtMission.GetCheckpoint(5).IsCollected);
		Assert.Equal(0, mm.MissionOver);
		Assert.Equal(new[] { "3 / 6", "0" }, mm.GetMissionProgressInfo(3)[1..]);
	}
}
