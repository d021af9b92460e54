using System;
using System.Linq;
using UnityEngine;
using Xunit;

// S8-S10, G13: TG's free flight set up on its menu, its items bought with wings, the soft lock, and the flight itself with its map.
public class FreeFlightTests
{
	static Runner Start(Action saved = null)
	{
		PlayerPrefs.Folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "flightgame-test-" + Guid.NewGuid().ToString("N"));
		saved?.Invoke();
		PlayerPrefs.Save();
		return new Runner("tg");
	}

	// Free flight unlocked by earlier play: the menu opens at once.
	static void Unlocked()
	{
		PlayerPrefsX.SetByteArray("MissionsStats", Enumerable.Repeat((byte)2, 64).ToArray());
	}

	static string Run(Runner r, params string[] commands)
	{
		string screen = "";
		foreach (string c in commands) screen = r.Execute(c);
		return screen;
	}

	static Mission.MsObj Object(Runner r, int idx) => r.Manager.MissionsMng.FindMission(Mission.UniqueIdFreeFlight).MissionObjects[idx];

	static string Param(Mission.MsObj o, Mission.MsTypeParam type) => o.Params.Find(p => p.TypeParam == type).Value;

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

		r = Start(Unlocked);
		Assert.Contains("== FreeFlightMenu", r.Execute("click OnPlayFreeFlight"));
	}

	[Fact]
	public void S8_SetsUpAndStartsAFreeFlight()
	{
		Runner r = Start(Unlocked);
		string screen = Run(r, "click OnPlayFreeFlight", "click OnSelectAircraft GLIDER", "click OnSelectCustomItem SEARCH CAMERA",
			"click OnModifyColor", "slide OnColorHueChange 0.25");
		Assert.Contains("'GLIDER' COLOR", screen);
		screen = Run(r, "click OnSelectStartLoc AIRPORT", "click OnSelectCustomItem APPROACH MAIN");
		Assert.Contains("APPROACH / 36", screen);
		Run(r, "click OnSelectTimeOfDay DAY", "drag OnWindStrength 72 0");

		screen = Run(r, "click OnStartFreeFlight", "run 1");
		Assert.StartsWith("mission FREE-FLIGHT", screen);
		Assert.Contains("craft Glider  speed 150 km/h  altitude 70", screen);  // 400 m over the approach's start, 300 m up
		Mission.MsObj glider = Object(r, 0);
		Assert.Equal("150", Param(glider, Mission.MsTypeParam.SetInFlight));
		Assert.Equal("0.25 0.16 0.46 0.50", Param(glider, Mission.MsTypeParam.CustomColor));
		Assert.True(r.Manager.UseCustomItem(FFParamType.ItemSearchCamera, "Glider"));
		Assert.Equal(1f + 0.3f * 9f, Useful.UseTimeWeatherMng.GetWeatherPreset(9).WindForce.magnitude, 2);
	}

	// A second aircraft parks at the airport's stands; the island start is 20 km out on the chosen side, 2900 m up;
	// a restart prepares the same flight again.
	[Fact]
	public void S8_ParkedAircraftAndIslandStart()
	{
		Runner r = Start(() => { Unlocked(); PlayerPrefs.SetInt("Trainer", 1); });
		string screen = Run(r, "click OnPlayFreeFlight", "click OnSelectAircraft TRAINER");
		Assert.Contains("<OnSelectAircraft TRAINER>\n  IN USE\n  STARTS", screen);
		Assert.Contains("<OnAircraftUsage PARKED>", screen);
		screen = Run(r, "click OnAircraftUsage PARKED", "click OnAircraftUsage PARKED");
		Assert.Contains("<OnSelectAircraft GLIDER>\n  IN USE\n  STARTS", screen);
		Assert.Contains("<OnAircraftUsage PARKED>\n  AIRPORT\n  CHOSEN", screen);   // parked at the airport item's airport
		Run(r, "click OnSelectStartLoc ISLAND", "click OnSelectCustomItem FROM EAST");

		screen = Run(r, "click OnStartFreeFlight", "run 1");
		Assert.Contains("craft Glider", screen);
		Assert.Contains("altitude 290", screen);
		Assert.Contains("heading 270", screen);
		Vector3 origin = Useful.UseWorldContainer.Origin;                  // the world may have moved under a far camera
		Assert.InRange((r.Manager.MissionsMng.CrtMission.CrtControllable.transform.position - origin).x, 17800f, 18000f);
		Transform trainer = Object(r, 2).GameObjReference.transform;
		Assert.True(Vector3.Distance(new Vector3(80f, 1.8f, -300f), trainer.position - origin) < 1f);
		Assert.Equal(270f, trainer.eulerAngles.y, 0);

		Run(r, "click OnPause", "click OnRestart", "run 1");
		Assert.Equal(3, r.Manager.MissionsMng.CrtMission.MissionObjects.Count);
		Assert.Contains("altitude 290", r.Execute("state"));
	}

	[Fact]
	public void S9_BuysAnItemWithWingsAndKeepsIt()
	{
		Runner r = Start(Unlocked);
		string screen = Run(r, "click OnPlayFreeFlight", "click OnSelectAutoSys AUTO SYSTEMS", "click OnSelectCustomItem AUTOPILOT");
		Assert.Contains("UNLOCK ITEM", screen);
		Assert.Contains("-150", screen);
		Run(r, "click OnUnlockFFItem");
		Assert.StartsWith("mission MENU  wings 50", r.Execute("state"));
		Assert.Equal(1, PlayerPrefs.GetInt("FF-AUTOPILOT"));
		Assert.True(r.Manager.UseCustomItem(FFParamType.ItemAutoPilot, null));   // bought, then chosen

		r = new Runner("tg");                                                     // a restart keeps it bought
		Run(r, "click OnPlayFreeFlight", "click OnSelectAutoSys AUTO SYSTEMS");
		screen = r.Execute("click OnSelectCustomItem AUTOPILOT");
		Assert.DoesNotContain("UNLOCK ITEM", screen);
		Assert.Contains("<OnSelectCustomItem AUTOPILOT>\n  AUTOPILOT\n  ON", screen);   // no lock; chosen
		Assert.StartsWith("mission MENU  wings 50", r.Execute("state"));
	}

	[Fact]
	public void S9_TooFewWingsOpenTheShopAndVehiclesNeedTheInPersonUnlock()
	{
		Runner r = Start(Unlocked);
		string screen = Run(r, "click OnPlayFreeFlight", "click OnSelectVehicle APC");
		Assert.Contains("you must first play the 4-th mission called 'IN-PERSON'", screen);

		screen = Run(r, "click OnCloseMessage", "click OnSelectAircraft TRAINER");
		Assert.Contains("UNLOCK AIRCRAFT", screen);
		Assert.Contains("-400", screen);
		screen = r.Execute("click OnUnlockFFItem");
		Assert.Contains("== CoinsMenu", screen);
		Assert.StartsWith("mission MENU  wings 200", r.Execute("state"));
		Assert.False(PlayerPrefs.HasKey("Trainer"));

		r = Start(() => { Unlocked(); PlayerPrefs.SetInt("FREE-FLIGHT-IN-PERSON", 1); });
		screen = Run(r, "click OnPlayFreeFlight", "click OnSelectVehicle APC");
		Assert.DoesNotContain("IN-PERSON MISSION", screen);
		Assert.Contains("UNLOCK VEHICLE", screen);
	}
}
