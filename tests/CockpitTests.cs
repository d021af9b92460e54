using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

// A13-A16: the cockpit (its levers and hinged HUD), the HUD, the cockpit screens and the on-screen flight controls, from the start.
public class CockpitTests
{
	static Runner Start(string variant, string mission) => StartMission(Play.Start(variant), mission);

	static float Angle(float euler) => Mathf.DeltaAngle(0f, euler);

	// A-01 starts on the runway in the captain's view (the game's default view): the cockpit moves its stick, pedals and levers
	// with the inputs, its HUD stands on the captain's hinge; the HUD toggle folds it; outside, the HUD is put away.
	[Fact]
	public void A13_CockpitLeversFollowTheInputsAndItsHUDFolds()
	{
		Runner r = Start("tg", "A-01");
		AircraftPhysics ap = Plane(r);
		var cockpit = ap.GetComponent<AircraftCockpit>();
		Transform hud = cockpit.HUD.HUDContainer.transform, ct = cockpit.CockpitTransform;
		Assert.True(cockpit.IsInside);
		Assert.Same(cockpit.SlotsHUDs[0].Pivot, hud.parent);
		Assert.True(hud.gameObject.activeSelf);

		Run(r, "axis Throttle 1", "axis Roll 1", "axis Yaw 1", "run 1.5");
		Assert.Equal(-12f, Angle(ct.Find("Stick").localEulerAngles.z), 1);
		Assert.Equal(-0.07f, ct.Find("PedalLeft").localPosition.z, 3);
		Assert.Equal(0.07f, ct.Find("PedalRight").localPosition.z, 3);
		Assert.InRange(Angle(ct.Find("ThrustLever").localEulerAngles.x), 10f, 40f);
		Assert.Equal(30f, Angle(ct.Find("GearLever").localEulerAngles.x), 1);
		Assert.True(cockpit.GearDownLight.enabled);
		Assert.Equal((ap.FwdAndBackSpeed * 3.6f).ToString("F0"), cockpit.HUD.SpeedLabel.text);

		Assert.Contains("<OnToggleHUD>", r.Execute("show"));
		r.Execute("click OnToggleHUD");
		Assert.False(hud.gameObject.activeSelf);
		r.Execute("run 1");
		Assert.Equal(0, cockpit.HUDCrtState);
		Assert.Equal(80f, Angle(ct.Find("HUDHinge").localEulerAngles.x), 1);
		Run(r, "click OnToggleHUD", "run 1");
		Assert.Equal(1, cockpit.HUDCrtState);
		Assert.True(hud.gameObject.activeSelf);

		r.Execute("key Camera");
		Assert.False(cockpit.IsInside);
		Assert.Same(ct, hud.parent);
		Assert.DoesNotContain("<OnToggleHUD>", r.Execute("show"));
	}

	// The game panel's HUD, outside: speed, altitude, ground distance and G from the craft; the ladder turns with the bank on a level
	// camera; the compass and the runway alignment on the landing checkpoint follow the heading. The storm's wind shows its arrow.
	[Fact]
	public void A14_HUDShowsTheCraftsValuesAndTheRunwayAlignment()
	{
		Runner r = Start("tg", "CP-LAND");
		AircraftPhysics ap = Plane(r);
		HeadsUpDisplay hud = r.Manager.GamePanel.GetModule<ModuleAircraftCommonUI>().HUD;
		Assert.False(hud.HUDContainer.activeInHierarchy);           // the captain's view has the cockpit's own
		Run(r, "key Camera", "axis Roll 1", "run 0.5");
		string screen = r.Execute("show");
		foreach (string value in new[] { (ap.FwdAndBackSpeed * 3.6f).ToString("F0"), ap.Altitude.ToString("F0"), Mathf.Max(0f, ap.GroundDist).ToString("F0") })
			Assert.Contains("\n  " + value + "\n", screen);
		Assert.Contains(string.Format("  G +{0:F2}\n", ap.GFactor), screen);
		Assert.Contains("||||||||||", hud.GyroTape.text);           // the horizon line of the ladder
		Assert.InRange(ap.RollAngle * Mathf.Rad2Deg, 5f, 90f);
		Assert.Equal(-ap.RollAngle * Mathf.Rad2Deg, Angle(hud.PitchAngIcon.parent.localEulerAngles.z), 1);
		Assert.Equal(ap.Heading, hud.Compass.localEulerAngles.z, 1);
		Assert.True(hud.PathContainer.gameObject.activeSelf);
		Assert.Equal(Angle(ap.Heading), Angle(hud.PathContainer.localEulerAngles.z), 1);
		Assert.False(hud.WindContainer.gameObject.activeSelf);

		r = Start("tg", "W-01");
		hud = r.Manager.GamePanel.GetModule<ModuleAircraftCommonUI>().HUD;
		Run(r, "key Camera", "run 0.5");
		Assert.True(hud.WindContainer.gameObject.activeSelf);
		Assert.Equal(-45f, Angle(hud.WindContainer.localEulerAngles.z), 1);   // heading north, the wind from the north-east
	}

	// The screens display cycles its screens (the aircraft's list, then DMG); a warned damage shows DMG for 3 s. The captain's
	// cockpit has the first preset's screens in its slots, all made from their Resources prefabs.
	[Fact]
	public void A15_ScreensCycleAndAWarnedDamageShowsDMGFor3Seconds()
	{
		Runner r = Start("tg", "CP-ROUTE");
		AircraftPhysics ap = Plane(r);
		var cockpit = ap.GetComponent<AircraftCockpit>();
		Assert.NotNull(cockpit.SlotsCockpitScreens[0].Pivot.GetComponentInChildren<ScreenGYRO>());
		Assert.NotNull(cockpit.SlotsCockpitScreens[1].Pivot.GetComponentInChildren<ScreenHSI>());
		Assert.Contains("  " + (ap.FwdAndBackSpeed * 3.6f).ToString("F0") + "\n  km/h\n", r.Execute("show"));   // the PFD
		string screen = r.Execute("click OnSwitchToNextScreen");
		Assert.Contains("  35\n  00\n  01\n", screen);                 // the PFD's heading tape, north
		Assert.Contains("  2 / 9\n", screen);

		screen = Run(r, "run 7", "show");                                // through the damage ring: the engine fails
		Assert.Contains("SYSTEMS DAMAGED!", screen);
		Assert.Contains("  9 / 9\n", screen);
		ScreenDMG dmg = r.Manager.GamePanel.GetComponentInChildren<ScreenDMG>();
		Assert.Equal(new[] { Color.red, Color.green, Color.green, Color.green }, dmg.ViewParts.Select(p => p.PartWidget.color));
		r.Execute("run 3");
		Assert.Contains("  2 / 9\n", r.Execute("show"));
	}

	// The flight controls follow the craft: their targets, gear light, throttle, reversers; the engine button on the misc panel
	// stops the engine; the screen presets button puts the next preset's screens in the cockpit's slots.
	[Fact]
	public void A16_FlightControlsEngineButtonAndScreenPresets()
	{
		Runner r = Start("tg", "A-01");
		AircraftPhysics ap = Plane(r);
		var ctrls = r.Manager.GamePanel.GetModule<ModuleAircraftCtrlsUI>();
		Assert.Same(ap.gameObject, ctrls.ThrottleJoysticks[0].eventReceiver);
		Assert.Same(ap.gameObject, ctrls.GearButton.target);
		Assert.True(ctrls.GearDownSprite.enabled);
		Assert.DoesNotContain("OnExtendRetractShelf Modes", r.Execute("show"));     // no modes outside free flight
		Run(r, "axis Throttle 1", "run 1", "axis Throttle 0");
		Assert.Contains(string.Format("  {0:F0}%\n", ap.Throttle * 100f), r.Execute("show"));
		Assert.Contains("  Reverse\n", r.Execute("click ReceiveReverserInput"));

		r.Execute("click ReceiveEngine1Input");
		Assert.Contains("  - - - -\n", r.Execute("show"));
		Assert.True(ap.Engines[0].IsShutDown);
		Assert.Equal(0f, r.Manager.GamePanel.GetModule<ModuleMechanicalCommonUI>().EnginesLightsON[0].alpha);

		Assert.Contains("  2 / 2\n", r.Execute("click OnCycleCockpitScreens"));
		var cockpit = ap.GetComponent<AircraftCockpit>();
		Assert.NotNull(cockpit.SlotsCockpitScreens[0].Pivot.GetComponentInChildren<ScreenECAM>());
		Assert.NotNull(cockpit.SlotsCockpitScreens[1].Pivot.GetComponentInChildren<ScreenPFD>());
	}

	// In free flight the modes drawer offers the autopilot only once its item is chosen; the autopilot mode puts away the flight
	// controls and the in-person button (its own module lights its lamp), the pilot mode brings them back.
	[Fact]
	public void ModesDrawerOnlyInFreeFlightWithTheAutopilotItem()
	{
		Runner r = Play.Start("tg");
		Assert.DoesNotContain("OnExtendRetractShelf Modes", Run(r, "click OnPlayFreeFlight", "click OnPlayFreeFlightAnyway", "click OnStartFreeFlight", "run 1", "show"));

		r = Play.Start("tg", () => PlayerPrefs.SetInt("FF-AUTOPILOT", 1));
		string screen = Run(r, "click OnPlayFreeFlight", "click OnPlayFreeFlightAnyway", "click OnSelectAutoSys AUTO SYSTEMS", "click OnSelectCustomItem AUTOPILOT",
			"click OnStartFreeFlight", "run 1", "click OnExtendRetractShelf Modes");
		Assert.Contains("  <OnSwitchToPilotMode>\n  ON\n  <OnSwitchToAutoPilotMode>", screen);
		Assert.Contains("<OnSwitchAircraftToInPerson>", screen);
		screen = r.Execute("click OnSwitchToAutoPilotMode");
		Assert.DoesNotContain("<ReceiveGearInput>", screen);
		Assert.DoesNotContain("<OnSwitchAircraftToInPerson>", screen);
		Assert.Contains("  <OnSwitchToAutoPilotMode>\n  ON\n", r.Execute("click OnExtendRetractShelf Modes"));
		screen = r.Execute("click OnSwitchToPilotMode");
		Assert.Contains("<ReceiveGearInput>", screen);
		Assert.Contains("<OnSwitchAircraftToInPerson>", screen);
	}

	// MSG's hidden damage ring fails the engine silently: the DMG screen shows it, the shown screen stays.
	[Fact]
	public void SilentDamageUpdatesDMGWithoutShowingIt()
	{
		Runner r = Start("gg", "MSG");
		Assert.Contains("  1 / 9\n", Run(r, "run 7.5", "show"));
		ScreenDMG dmg = r.Manager.GamePanel.GetComponentsInChildren<ScreenDMG>(true)[0];
		Assert.Equal(Color.red, dmg.ViewParts.Single(p => p.DmgType == Damageable.DamageType.Engine1).PartWidget.color);
	}

	// Cycling past the last screens preset empties the cockpit's slots; the next cycle starts over.
	[Fact]
	public void CyclingPastTheLastPresetEmptiesTheSlotsThenStartsOver()
	{
		Runner r = Start("tg", "A-01");
		Transform slot = Plane(r).GetComponent<AircraftCockpit>().SlotsCockpitScreens[0].Pivot;
		Assert.Contains("  0 / 2\n", Run(r, "click OnCycleCockpitScreens", "click OnCycleCockpitScreens"));
		Assert.Equal(0, slot.childCount);
		Assert.Contains("  1 / 2\n", r.Execute("click OnCycleCockpitScreens"));
		Assert.NotNull(slot.GetComponentInChildren<ScreenGYRO>());
	}
}
