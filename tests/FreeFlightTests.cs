using UnityEngine;
using Xunit;
using static Play;

// S8-S10, G13: TG's free flight set up on its menu, its items bought with wings, the soft lock, and the flight itself with its map.
public class FreeFlightTests
{
	static Mission.MsObj Object(Runner r, int idx) => r.Manager.MissionsMng.FindMission(Mission.UniqueIdFreeFlight).MissionObjects[idx];

	static string Param(Mission.MsObj o, Mission.MsTypeParam type) => o.Params.Find(p => p.TypeParam == type).Value;

	// Locked, free flight asks first and can be played anyway; the tutorials won (T-03's reward unlocks it), it opens straight away,
	// and after a restart too.
	[Fact]
	public void S10_LockedFreeFlightAsksFirst()
	{
		Runner r = Start();
		string screen = r.Execute("click OnPlayFreeFlight");
		Assert.Contains("FREE-FLIGHT IS LOCKED", screen);
		Assert.DoesNotContain("== FreeFlightMenu", screen);

		screen = r.Execute("click OnPlayFreeFlightAnyway");
		Assert.DoesNotContain("FREE-FLIGHT IS LOCKED", screen);
		Assert.Contains("== FreeFlightMenu", screen);
		Assert.Contains("[x] OnActivateFreeFlight", screen);

		r = Start();
		Tutorials(r);
		screen = Run(r, "click OnExitMission", "click OnPlayFreeFlight");
		Assert.DoesNotContain("FREE-FLIGHT IS LOCKED", screen);
		Assert.Contains("== FreeFlightMenu", screen);
		Assert.StartsWith("mission MENU  wings 275", r.Execute("state"));   // 200 + 200 - 150 + 225 - 400 + 200
		Assert.Contains("== FreeFlightMenu", new Runner("tg").Execute("click OnPlayFreeFlight"));
	}

	[Fact]
	public void S8_SetsUpAndStartsAFreeFlight()
	{
		Runner r = Start();
		string screen = Run(r, "click OnPlayFreeFlight", "click OnPlayFreeFlightAnyway", "click OnSelectAircraft GLIDER", "click OnSelectCustomItem SEARCH CAMERA",
			"click OnModifyColor", "slide OnColorHueChange 0.25");
		Assert.Contains("'GLIDER' COLOR", screen);
		screen = Run(r, "click OnSelectStartLoc AIRPORT", "click OnSelectCustomItem APPROACH MAIN");
		Assert.Contains("APPROACH / 36", screen);
		Run(r, "click OnSelectTimeOfDay DAY", "drag OnWindStrength 72 0");

		screen = Run(r, "click OnStartFreeFlight", "run 1");
		Assert.StartsWith("mission FREE-FLIGHT", screen);
		Assert.Contains("craft Glider", screen);
		Assert.InRange(Value(screen, "altitude"), 680f, 701f);                 // 400 m over the approach's start, 300 m up
		Assert.Equal(0f, Value(screen, "heading"));
		Mission.MsObj glider = Object(r, 0);
		Assert.Equal("250", Param(glider, Mission.MsTypeParam.SetInFlight));
		Assert.Equal("0.25 0.16 0.46 0.50", Param(glider, Mission.MsTypeParam.CustomColor));
		Assert.True(r.Manager.UseCustomItem(FFParamType.ItemSearchCamera, "Glider"));
		Assert.Equal(1f + 0.3f * 9f, Useful.UseTimeWeatherMng.GetWeatherPreset(9).WindForce.magnitude, 2);
	}

	// A second aircraft parks at the airport's stands; the island start is 20 km out on the chosen side, 2900 m up;
	// a restart prepares the same flight again.
	[Fact]
	public void S8_ParkedAircraftAndIslandStart()
	{
		Runner r = Start(saved: () => PlayerPrefs.SetInt("Trainer", 1));
		string screen = Run(r, "click OnPlayFreeFlight", "click OnPlayFreeFlightAnyway", "click OnSelectAircraft TRAINER");
		Assert.Contains("<OnSelectAircraft TRAINER>\n  IN USE\n  STARTS", screen);
		Assert.Contains("<OnAircraftUsage PARKED>", screen);
		screen = Run(r, "click OnAircraftUsage PARKED", "click OnAircraftUsage PARKED");
		Assert.Contains("<OnSelectAircraft GLIDER>\n  IN USE\n  STARTS", screen);
		Assert.Contains("<OnAircraftUsage PARKED>\n  AIRPORT\n  CHOSEN", screen);   // parked at the airport item's airport
		Run(r, "click OnSelectStartLoc ISLAND", "click OnSelectCustomItem FROM EAST");

		screen = Run(r, "click OnStartFreeFlight", "run 1");
		Assert.Contains("craft Glider", screen);
		Assert.InRange(Value(screen, "altitude"), 2880f, 2901f);
		Assert.Equal(270f, Value(screen, "heading"));
		Vector3 origin = Useful.UseWorldContainer.Origin;                  // the world may have moved under a far camera
		Assert.InRange((Craft(r).transform.position - origin).x, 17800f, 18000f);
		Assert.Equal("80.00; 1.80; -300.00 | 0.00; 270.00; 0.00", Object(r, 2).LocationString);   // the airport's first stand

		Run(r, "click OnPause", "click OnRestart", "run 1");
		Assert.Equal(3, r.Manager.MissionsMng.CrtMission.MissionObjects.Count);
		Assert.InRange(Value(r.Execute("state"), "altitude"), 2880f, 2901f);
	}

	// On the map, paused: a landing runway (a tap near the runway 36 threshold, 4 km north), a waypoint back south, the marker;
	// the flight goes through the waypoint without ending, shows its time and distance, and ends on a crash.
	[Fact]
	public void G13_FreeFlightWithMapEditing()
	{
		Runner r = Start();
		MissionsManager mng = r.Manager.MissionsMng;
		Run(r, "click OnPlayFreeFlight", "click OnPlayFreeFlightAnyway", "click OnSelectStartLoc AIRPORT", "click OnSelectCustomItem APPROACH MAIN", "click OnStartFreeFlight", "run 10");
		string[] progress = mng.GetMissionProgressInfo(3);
		Assert.Equal("00:10", progress[0]);
		Assert.Equal("0.7 km", progress[1]);

		Run(r, "click OnPause", "click OnActivateMap", "click OnSetLandingRunway", "drag OnPaning 0 -82", "drag OnPaning 0 0");
		Checkpoint landing = mng.CrtMission.AllCheckpoints.LastElement;
		Assert.Equal(Checkpoint.CheckType.Landing, landing.TypeCheckpoint);
		Vector3 land = landing.transform.position - Useful.UseWorldContainer.Origin;                    // mid-runway, past touchdown
		Assert.Equal(new Vector2(0f, 155f), new Vector2(land.x, land.z));
		string screen = Run(r, "click OnAddPoint", "drag OnPaning 0 70", "run 1", "drag OnPaning 0 0", "show");
		Assert.Contains("<OnRemoveLandingRunway>", screen);
		Assert.Contains("1 / 1", screen);
		Assert.Equal(Checkpoint.CheckType.Free, mng.CrtMission.AllCheckpoints[0].TypeCheckpoint);
		Run(r, "click OnSetMarker", "run 1", "drag OnPaning 0 0");
		Assert.True(mng.MarkerCP.IsVisibleNow);

		Run(r, "click OnResume", "run 15");
		Assert.Equal(1, mng.NumCheckpointsReached);
		Assert.Equal(0, mng.MissionOver);
		screen = Run(r, "axis Pitch 1", "run 20", "show");
		Assert.Equal(-1, mng.MissionOver);
		Assert.Contains("FREE-FLIGHT ENDED", screen);
		Assert.Contains("CAUSE: Aircraft destroyed while being in it", screen);
	}

	[Fact]
	public void S9_BuysAnItemWithWingsAndKeepsIt()
	{
		Runner r = Start();
		string screen = Run(r, "click OnPlayFreeFlight", "click OnPlayFreeFlightAnyway", "click OnSelectAutoSys AUTO SYSTEMS", "click OnSelectCustomItem AUTOPILOT");
		Assert.Contains("UNLOCK ITEM", screen);
		Assert.Contains("-150", screen);
		Run(r, "click OnUnlockFFItem");
		Assert.StartsWith("mission MENU  wings 50", r.Execute("state"));
		Assert.Equal(1, PlayerPrefs.GetInt("FF-AUTOPILOT"));
		Assert.True(r.Manager.UseCustomItem(FFParamType.ItemAutoPilot, null));   // bought, then chosen

		r = new Runner("tg");                                                     // a restart keeps it bought
		Run(r, "click OnPlayFreeFlight", "click OnPlayFreeFlightAnyway", "click OnSelectAutoSys AUTO SYSTEMS");
		screen = r.Execute("click OnSelectCustomItem AUTOPILOT");
		Assert.DoesNotContain("UNLOCK ITEM", screen);
		Assert.Contains("<OnSelectCustomItem AUTOPILOT>\n  AUTOPILOT\n  ON", screen);   // no lock; chosen
		Assert.StartsWith("mission MENU  wings 50", r.Execute("state"));
		screen = Run(r, "click OnStartFreeFlight", "run 1", "click OnExtendRetractShelf Modes");   // chosen, it shows in flight
		Assert.Contains("<OnSwitchToAutoPilotMode>", screen);
	}

	[Fact]
	public void S9_TooFewWingsOpenTheShopAndVehiclesNeedTheInPersonUnlock()
	{
		Runner r = Start();
		string screen = Run(r, "click OnPlayFreeFlight", "click OnPlayFreeFlightAnyway", "click OnSelectVehicle APC");
		Assert.Contains("you must first play the 4-th mission called 'IN-PERSON'", screen);

		screen = Run(r, "click OnCloseMessage", "click OnSelectAircraft TRAINER");
		Assert.Contains("UNLOCK AIRCRAFT", screen);
		Assert.Contains("-400", screen);
		screen = r.Execute("click OnUnlockFFItem");
		Assert.Contains("== CoinsMenu", screen);
		Assert.StartsWith("mission MENU  wings 200", r.Execute("state"));
		Assert.False(PlayerPrefs.HasKey("Trainer"));

		r = Start(saved: () => PlayerPrefs.SetInt("FREE-FLIGHT-IN-PERSON", 1));
		screen = Run(r, "click OnPlayFreeFlight", "click OnPlayFreeFlightAnyway", "click OnSelectVehicle APC");
		Assert.DoesNotContain("IN-PERSON MISSION", screen);
		Assert.Contains("UNLOCK VEHICLE", screen);
	}
}
