using System;
using UnityEngine;
using Xunit;

// G1-G4, G14-G16: checkpoint missions started from the missions menu and flown, their failures, the in-mission HUD.
public class CheckpointTests
{
	static Runner Start(string mission)
	{
		PlayerPrefs.Folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "flightgame-test-" + Guid.NewGuid().ToString("N"));
		var r = new Runner("tg");
		r.Execute("click OnActivateMissions");
		r.Execute("click OnMissionSelect " + mission);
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
		Assert.Equal(new[] { "LEVEL TIME", "CHECKPOINTS REACHED", "CHECKPOINTS MISSED" }, (string[])mm.GetMissionProgressInfo(1).Clone());
		Assert.Equal(new[] { "4 / 6", "1" }, mm.GetMissionProgressInfo(3)[1..]);
		Assert.Equal(Checkpoint.Collected.TBD, m.GetCheckpoint(3).IsCollected);
		Assert.Equal(Checkpoint.Collected.No, m.GetCheckpoint(5).IsCollected);
		Assert.StartsWith("mission CP-ROUTE  wings 360", r.Execute("state"));   // 200 + completed 120 + in time 40, not all reached
		Assert.Equal(360, PlayerPrefs.GetInt("ValCurenta"));
		Assert.Equal(3 + 0b011, PlayerPrefsX.GetByteArray("MissionsStats")[mm.FindMissionIdx(m)]);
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

	// On final 12 m up: throttle idle, touch down on the runway, brake to a stop inside the landing checkpoint.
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

	// Ring 4 is a damage checkpoint: passing it fails the engine, the craft warns of the damage, the ring's message shows.
	[Fact]
	public void G4_DamageRingFailsTheEngineWithItsMessage()
	{
		Runner r = Start("CP-ROUTE");
		var craft = (AircraftPhysics)r.Manager.MissionsMng.CrtMission.CrtControllable.PhysSystem;
		Assert.True(craft.EnginesActiveRatio > 0f);

		string screen = Run(r, 7f);
		Assert.Contains("SYSTEMS DAMAGED!", screen);
		Assert.Contains("ENGINE FAILURE\n  Glide through the last checkpoints.", screen);
		Assert.True(craft.GetMalfunction(Damageable.DamageType.Engine1) < 0f);
		Assert.Equal(0f, craft.EnginesActiveRatio);
	}

	// Set in flight toward the locked northern island: its exclusion zone warns, then ends the mission, straight to its results.
	[Fact]
	public void G15_LockedIslandWarnsThenFailsTheMission()
	{
		Runner r = Start("CP-ZONE");
		MissionsManager mm = r.Manager.MissionsMng;

		Assert.Contains("TURN AWAY! RESTRICTED AREA! / (UNLOCK IT IN FREE-FLIGHT MENU)", Run(r, 1f));
		Assert.Equal(0, mm.MissionOver);
		string screen = Run(r, 4f);
		Assert.Equal(-1, mm.MissionOver);
		Assert.Contains("== EndMissionMenu", screen);
		Assert.Contains("LEVEL FAILED", screen);
		Assert.DoesNotContain("== PanelGame", screen);
	}

	// The island's unlock, bought before (saved), removes its exclusion zone.
	[Fact]
	public void UnlockedIslandHasNoExclusionZone()
	{
		PlayerPrefs.Folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "flightgame-test-" + Guid.NewGuid().ToString("N"));
		PlayerPrefs.SetInt("ISLAND-NORTH", 1);
		PlayerPrefs.Save();
		var r = new Runner("tg");
		r.Execute("click OnActivateMissions");
		r.Execute("click OnMissionSelect CP-ZONE");
		r.Execute("click OnStartMission");

		Assert.DoesNotContain("RESTRICTED AREA", Run(r, 5f));
		Assert.Equal(0, r.Manager.MissionsMng.MissionOver);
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

	// Stopped on the ground: landed anywhere, not on water, not on a pad beside; a cargo pad is only for cargo falling in.
	[Fact]
	public void LandingCheckpointRules()
	{
		Runner r = Start("CP-LAND");
		MissionsManager mm = r.Manager.MissionsMng;
		r.Execute("axis Throttle -1");
		r.Execute("axis Brakes 1");
		Assert.Contains("speed 0 km/h", r.Execute("run 10"));
		PhysSystem[] craft = { mm.CrtMission.CrtControllable.PhysSystem };
		Vector3 pos = craft[0].Position;

		var anywhere = UnityEngine.Object.Instantiate(mm.PrefabCheckpointTrigger).GetComponent<CheckpointTrigger>();
		anywhere.Trigger = CheckpointTrigger.TriggerType.LandedAnywhere;
		var water = UnityEngine.Object.Instantiate(mm.PrefabCheckpointTrigger).GetComponent<CheckpointTrigger>();
		water.Trigger = CheckpointTrigger.TriggerType.LandedWater;
		var beside = ((GameObject)UnityEngine.Object.Instantiate(mm.PrefabCheckpointLanding, new Vector3(100f, 0f, pos.z), Quaternion.identity)).GetComponent<CheckpointLanding>();
		var cargoPad = ((GameObject)UnityEngine.Object.Instantiate(mm.PrefabCheckpointLanding, new Vector3(pos.x, 0f, pos.z + 50f), Quaternion.identity)).GetComponent<CheckpointLanding>();
		cargoPad.RestrictedTo = PhysTypeSystem.CargoItem;
		cargoPad.SetWidth(20f);
		cargoPad.SetLength(20f);
		r.Execute("run 0.1");
		Assert.Equal(Checkpoint.Collected.Yes, anywhere.CheckCollected(craft, 0));
		Assert.Equal(Checkpoint.Collected.TBD, water.CheckCollected(craft, 0));
		Assert.Equal(Checkpoint.Collected.TBD, beside.CheckCollected(craft, 0));
		Assert.Equal(Checkpoint.Collected.TBD, cargoPad.CheckCollected(craft, 0));

		var cargo = new GameObject("Cargo");
		cargo.layer = Useful.CargoItemsLayer;
		cargo.transform.position = new Vector3(pos.x, 30f, pos.z + 50f);
		cargo.AddComponent<Rigidbody>();
		cargo.AddComponent<BoxCollider>();
		r.Execute("run 3");
		Assert.Equal(Checkpoint.Collected.Yes, cargoPad.IsCollected);
	}

	[Fact]
	public void ProbeX()
	{
		Runner r = Start(Environment.GetEnvironmentVariable("G8M") ?? "CP-ROUTE");
		Mission m = r.Manager.MissionsMng.CrtMission;
		Transform mk = r.Manager.GamePanel.MarkDisplay.transform;
		for (int i = 0; i < 12; i++)
		{
			r.Execute("run 0.5");
			PhysSystem ps = m.CrtControllable.PhysSystem;
			string s = "";
			foreach (Transform c in mk) s += c.name + " " + c.gameObject.activeSelf + " " + c.localPosition + " " + c.localEulerAngles + "; ";
			Console.Error.WriteLine($"G8 {i} pos {ps.Position} cam {Camera.main.transform.position} {s}");
		}
	}
}
