using System;
using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;
using static Play;

// S11-S16: the aircraft viewer, settings, controls, the wallet and its ads, the privacy / map / info menus, messages and drawers.
public class MenusTests
{
	// The start itself as its own program on a touch device (the platform is read once per program): the screen after each command.
	static string[] TouchStart(string prefs, params string[] commands)
	{
		string output = Touch("tg", prefs, commands.SelectMany(c => new[] { c, "state" }));
		PlayerPrefs.Folder = prefs;     // re-read what it saved
		return output.Split("mission MENU  wings ");
	}

	// The consent chosen on the privacy menu, the ads given time to load, then the shop: its screen.
	static string ShopAfterConsent(Runner r, string consent) =>
		Run(r, "click OnActivatePrivacyPolicy", "click " + consent, "run 10", "click OnActivateCoins");

	// The info menu's sequence that shows the developer's options: the name pressed nine times.
	static void DeveloperSequence(Runner r)
	{
		r.Execute("click OnActivateInfo");
		for (int i = 0; i < 9; i++) r.Execute("click OnNamePress");
	}

	[Fact]
	public void S11_ViewerShowsEachAircraftAndActsOnIt()
	{
		Runner r = Start();
		var viewer = ((UIManagerTG)r.Manager).AircraftViewerMenu;
		r.Execute("click OnAircraftViewer");

		string screen = r.Execute("click OnSelectAircraft Trainer");
		Assert.Contains("8.9 m   29.2 ft", screen);
		Assert.Contains("320 km/h / 173 kn   199 mph", screen);
		Assert.Contains("DEFAULT", screen);
		MenuAircraft.AircraftData trainer = viewer.Data[1];
		Assert.Contains("ALTERNATE", r.Execute("click OnLivery"));
		Assert.Equal("TrainerRed", trainer.AircraftMat.GetLiveryMaterial().name);

		Run(r, "click OnLandingGear", "run 4");
		Assert.Equal(0, trainer.Aircraft.GearStateByAnimation);
		Assert.False(viewer.Buttons[0].AreFrontSpritesEnabled());
		Run(r, "click OnDoors", "run 3");
		Assert.Equal(Interior.DoorState.Open, trainer.AircraftInterior.DoorsOperations[0].CrtDoorState);
		r.Execute("click OnInterior");
		Assert.True(r.Manager.Cams.NearCamera.enabled);

		screen = r.Execute("click OnSelectAircraft Glider");
		Assert.Contains("780 km/h / 421 kn   485 mph", screen);
		Assert.False(viewer.Buttons[2].AreFrontSpritesEnabled());
	}

	[Fact]
	public void S12_SettingsTakeEffectAndStayAfterARestart()
	{
		string prefs = NewPrefs();
		Runner r = Start(prefs: prefs);
		MenuSettings s = r.Manager.SettingsMenu;
		string screen = Run(r, "click OnActivateSettings", "slide OnMasterVolumeChanged 0.3", "slide OnAlarmsVolumeChanged 0.2",
			"slide OnCollisionWarnTimeChanged 0.5", "slide OnUnitsMeasureChanged 0.5", "slide OnUITransparencyChange 0.6",
			"slide OnUIHUDTransparencyChange 0.4", "slide OnHUDTransparencyChange 1", "slide OnHUDsColorChange 0.75",
			"click OnFPSLimit40Checked", "click OnTerrainBumpChecked", "click OnBlobShadowChecked", "click OnCamFlavourMoveDown 0");
		Assert.Contains("AVIATION STANDARD", screen);
		Assert.Contains("knots  [kn]", screen);
		Assert.Equal(0.3f, Useful.SoundMasterVolume);
		Assert.Equal(0.2f, r.Manager.GamePanel.WarnDisplay.MasterWarningsVolume);
		Assert.Equal(4f, Useful.CollisionWarnTime);
		Assert.Equal(0.6f, r.Manager.GamePanel.UIAlpha);
		Assert.Equal(new Color(0f, 1f, 1f, 0.4f), s.UIHUDGlasses[0].color);
		Assert.Equal(new Color(0f, 1f, 1f, 0.7f), s.HUDMaterial.color);
		Assert.Equal(40, Application.targetFrameRate);
		Assert.False(Useful.TerrainBump);
		Assert.False(Useful.BlobSahdows);
		Assert.Equal(new[] { CamPivot.Flavour.Rearward_Floating, CamPivot.Flavour.Forward_Floating }, r.Manager.Cams.CamFlavours[..2]);

		r = Start(prefs: prefs);
		screen = r.Execute("click OnActivateSettings");
		Assert.Contains("OnMasterVolumeChanged = 0.30", screen);
		Assert.Contains("OnHUDsColorChange = 0.75", screen);
		Assert.Contains("AVIATION STANDARD", screen);
		Assert.Contains("[x] OnFPSLimit40Checked", screen);
		Assert.Contains("[ ] OnBlobShadowChecked", screen);
		Assert.Equal(0.3f, Useful.SoundMasterVolume);
		Assert.Equal(new Color(0f, 1f, 1f, 0.7f), r.Manager.SettingsMenu.HUDMaterial.color);
		Assert.Equal(CamPivot.Flavour.Rearward_Floating, r.Manager.Cams.CamFlavours[0]);
	}

	// Older saves are mended at start: the HUD transparency of versions without a HUD colour is halved, the UI is
	// kept half visible at least, a zero FPS limit means none, and the saved camera order keeps only cameras that exist.
	[Fact]
	public void S12_SavedSettingsAreMendedAtStart()
	{
		Runner r = Start(saved: () =>
		{
			PlayerPrefs.SetFloat("HUDTransp", 0.8f);
			PlayerPrefs.SetFloat("UITransp", 0.2f);
			PlayerPrefs.SetInt("FPSLimit", 0);
			PlayerPrefsX.SetIntArray("CamFlavours", new[] { 60, 255, 999, 255 });
		});
		string screen = r.Execute("click OnActivateSettings");
		Assert.Contains("OnHUDTransparencyChange = 0.40", screen);
		Assert.Contains("OnUITransparencyChange = 0.50", screen);
		Assert.Equal(-1, Application.targetFrameRate);
		Assert.Contains("[ ] OnFPSLimit30Checked", screen);
		Assert.Equal(new[] { 60, 255, 0, 1 }, PlayerPrefsX.GetIntArray("CamFlavours"));
		Assert.Matches("Cockpit Captain.*\\n.*\\n.*\\n  - DISABLED -.*\\n.*\\n.*\\n  Forward Floating", screen);
	}

	[Fact]
	public void S13_ControlsPresetsAndCustomPresetStayAfterARestart()
	{
		string prefs = NewPrefs();
		string screen = TouchStart(prefs, "click OnActivateControls", "click OnFullJoystickPreset", "slide OnRollSensitivity 0.9",
			"click OnSaveToPresetA")[3];
		Assert.Contains("[x] OnRollJoystick", screen);
		Assert.Contains("[x] OnSteerJoystickCircular", screen);
		Assert.Contains("OnRollSensitivity = 0.90", screen);
		Assert.Equal(0.9f, PlayerPrefs.GetFloat("RollSense"));
		Assert.Equal(new[] { 0f, 2f, 0.4f, 0.9f, 0f, 2f, 1f, 0.4f, 0.6f, 2f, 1f, 1f, 0.6f, 0.5f, 0.5f },
			PlayerPrefsX.GetFloatArray("CustomPresetA", 0f, 15));

		screen = TouchStart(prefs, "click OnActivateControls")[0];
		Assert.Contains("[x] OnCustomPresetA", screen);
		Assert.Contains("[ ] OnFullJoystickPreset", screen);
		Assert.Contains("[x] OnRollJoystick", screen);
		Assert.Contains("OnRollSensitivity = 0.90", screen);
	}

	// Saves from before 1.06 get tilt steering without sensitivity; before 1.08 a stronger pitch and a weaker rotation;
	// the custom presets are mended alike. A trailing letter of the version is ignored.
	[Theory]
	[InlineData("1.05", 0f, 1f)]
	[InlineData("1.07b", 0.5f, 0f)]
	public void S13_OldVersionsSettingsAreMigrated(string version, float steerSense, float steerInput)
	{
		string prefs = NewPrefs();
		PlayerPrefs.Folder = prefs;
		PlayerPrefs.SetString("GameVersion", version);
		PlayerPrefs.SetFloat("PitchSense", 0.2f);
		PlayerPrefs.SetFloat("RotateSense", 0.6f);
		PlayerPrefs.SetFloat("SteerSense", 0.5f);
		PlayerPrefs.SetInt("SteerInput", 0);
		PlayerPrefsX.SetFloatArray("CustomPresetA", new[] { 0f, 2f, 0.5f, 0.5f, 0f, 2f, 1f, 0.5f, 0.2f, 0f, 1f, 1f, 0.5f, 0.5f, 0.6f });
		string screen = TouchStart(prefs, "click OnActivateControls")[0];

		Assert.Contains("OnPitchSensitivity = 0.70", screen);
		Assert.Contains("OnRotateSensitivity = 0.50", screen);
		Assert.Equal(steerSense, PlayerPrefs.GetFloat("SteerSense"));
		Assert.Equal((int)steerInput, PlayerPrefs.GetInt("SteerInput"));
		float[] a = PlayerPrefsX.GetFloatArray("CustomPresetA", 0f, 15);
		Assert.Equal(new[] { 0.7f, steerInput, steerSense, 0.5f }, new[] { a[8], a[9], a[12], a[14] }, new Near());
	}

	sealed class Near : System.Collections.Generic.IEqualityComparer<float>
	{
		public bool Equals(float a, float b) => Math.Abs(a - b) < 1e-5f;
		public int GetHashCode(float f) => 0;
	}

	// Steering's tilt and its joystick kind combine; a change away from every preset unchecks them all, coming back
	// checks the one matched.
	[Fact]
	public void S13_SteerCombinesAndPresetsFollowTheSettings()
	{
		string[] screens = TouchStart(NewPrefs(), "click OnActivateControls", "click OnFullJoystickPreset", "click OnSteerTilt",
			"click OnSteerJoystickXAxis", "click OnSteerTilt", "click OnFullTiltPreset", "slide OnRollSensitivity 0.33",
			"slide OnRollSensitivity 0.7");
		Assert.Contains("[x] OnSteerJoystickCircular\n  [x] OnSteerTilt", screens[2]);
		Assert.Contains("[x] OnSteerJoystickXAxis\n  [ ] OnSteerJoystickCircular\n  [x] OnSteerTilt", screens[3]);
		Assert.Contains("[x] OnSteerJoystickXAxis\n  [ ] OnSteerJoystickCircular\n  [ ] OnSteerTilt", screens[4]);
		Assert.Contains("[x] OnFullTiltPreset", screens[5]);
		string presets = screens[6].Substring(screens[6].IndexOf("== ControlsMenu"));
		Assert.DoesNotContain("[x] On", presets.Substring(0, presets.IndexOf("OnSaveToPresetA")));
		Assert.Contains("[x] OnFullTiltPreset", screens[7]);
	}

	// On a desktop the controls menu offers the keyboard's pitch direction only.
	[Fact]
	public void S13_DesktopKeyboardPitchInvertStays()
	{
		string prefs = NewPrefs();
		Runner r = Start(prefs: prefs);
		string screen = r.Execute("click OnActivateControls");
		Assert.Contains("[x] OnPitchInvertedKeyboard\n  Pitch / Down\n  Pitch / Up", screen);
		Assert.DoesNotContain("OnFullTiltPreset", screen);
		Assert.Contains("[ ] OnPitchInvertedKeyboard\n  Pitch / Up\n  Pitch / Down", r.Execute("click OnPitchInvertedKeyboard"));
		Assert.False(Useful.PitchInvert);
		Assert.Equal(0, PlayerPrefs.GetInt("PitchInvert"));

		screen = Start(prefs: prefs).Execute("click OnActivateControls");
		Assert.Contains("[ ] OnPitchInvertedKeyboard\n  Pitch / Up\n  Pitch / Down", screen);
	}

	[Fact]
	public void S14_AdsEarnWings()
	{
		string prefs = NewPrefs();
		Runner r = Start(prefs: prefs);
		string screen = ShopAfterConsent(r, "OnGDPRConsentFull");
		Assert.Contains("ENABLED", screen);
		Assert.Contains("  200", screen);
		Assert.Contains("  250", Run(r, "click OnWatchStaticAd", "run 4", "show"));
		Assert.Contains("  500", Run(r, "click OnWatchRewardedAd", "run 4", "show"));
		Assert.Contains("  650", Run(r, "click OnWatchVideoAd", "run 4", "show"));
		Assert.Equal(650, PlayerPrefs.GetInt("ValCurenta"));
		Assert.Equal(650, PlayerPrefs.GetInt("ValTotala"));
		Assert.Equal(3, PlayerPrefs.GetInt("GDPRConsent"));
		Assert.Contains("DISABLED", r.Execute("click OnShowRegularAds"));
		Assert.Equal(0, PlayerPrefs.GetInt("RegularAds"));

		r = Start(prefs: prefs);
		Assert.StartsWith("mission MENU  wings 650", r.Execute("state"));
		Assert.Contains("DISABLED", r.Execute("click OnActivateCoins"));
		Assert.False(r.Manager.AdsSystem.CanShowRegularAds);
	}

	// Without consent no ad is cached (and the shop warns of it); a network failing to fill caches none either;
	// a failed ad earns nothing and says why.
	[Theory]
	[InlineData("OnGDPRConsentNone", false)]
	[InlineData("OnGDPRConsentFull", true)]
	public void S14_NoAdNoWings(string consent, bool networkFails)
	{
		Runner r = Start();
		MobileAds.FailRequests = networkFails;
		try
		{
			string screen = ShopAfterConsent(r, consent);
			Assert.Equal(!networkFails, screen.Contains("WARNING! There might be fewer ads"));
			Assert.False(r.Manager.AdsSystem.IsAnyMobAdReady);
			Assert.False(r.Manager.RewardedAdBttn.isEnabled);
			Assert.Contains("Could not show static ad!", Run(r, "click OnWatchStaticAd", "run 4", "show"));
			Assert.Contains("Could not show rewarded video ad!", Run(r, "click OnWatchRewardedAd", "run 4", "show"));
			Assert.StartsWith("mission MENU  wings 200", r.Execute("state"));
		}
		finally { MobileAds.FailRequests = false; }
	}

	// A pack credits its wings at once and hides the packs and regular ads; then its videos are owed: they pay nothing
	// and pay the debt back, which a restart keeps; a video right after another waits its cool-off.
	[Fact]
	public void S14_AdsPackCreditsThenOwesVideos()
	{
		string prefs = NewPrefs();
		Runner r = Start(prefs: prefs);
		ShopAfterConsent(r, "OnGDPRConsentFull");
		string screen = r.Execute("click OnAdsPackSmall");
		Assert.Contains("  700", screen);
		Assert.DoesNotContain("OnAdsPackMedium", screen);
		Assert.DoesNotContain("OnShowRegularAds", screen);
		Assert.Equal(4, PlayerPrefs.GetInt("NumRamase"));
		Run(r, "click OnWatchVideoAd", "run 4");
		Assert.StartsWith("mission MENU  wings 700", r.Execute("state"));
		Assert.Equal(3, PlayerPrefs.GetInt("NumRamase"));
		Run(r, "run 2", "click OnWatchVideoAd", "run 4");
		Assert.Equal(3, PlayerPrefs.GetInt("NumRamase"));

		r = Start(prefs: prefs);
		Assert.Equal(3, r.Manager.AdsSystem.SelPackCrtNumAds);
		Assert.Equal(500, r.Manager.AdsSystem.SelPackNumWings);
		Assert.DoesNotContain("OnAdsPackSmall", r.Execute("click OnActivateCoins"));
	}

	[Fact]
	public void S15_PrivacyPolicyMapAndInfoMenus()
	{
		Runner r = Start();
		var privacy = (MenuPrivacyPolicy)r.Manager.PrivacyPolicyMenu;
		Assert.Contains("PRIVACY POLICY: the game keeps its progress", r.Execute("click OnActivatePrivacyPolicy"));
		Assert.DoesNotContain("PRIVACY POLICY", r.Execute("click OnActivateMain"));
		Assert.Equal(0, privacy.TextParent.childCount);

		var info = (MenuInfo)r.Manager.InfoMenu;
		DeveloperSequence(r);
		Assert.Equal("ProfilePic", info.LogoSprite.spriteName);
		Assert.True(r.Manager.CoinsMenu.DevContainer.activeSelf);

		MapDisplay map = ((MenuMap)r.Manager.MapMenu).Map;
		Run(r, "click OnActivateMain", "click OnPlayFreeFlight", "click OnPlayFreeFlightAnyway", "click OnStartFreeFlight", "run 1",
			"click OnPause", "click OnActivateMap");
		Assert.True(map.gameObject.activeInHierarchy);
		int markers = map.ContainerMove.childCount;
		r.Execute("click OnActivatePauseFreeFlight");
		Assert.False(map.gameObject.activeSelf);
		Assert.True(map.ContainerMove.childCount < markers);
	}

	// The developer's switch (shown by the info menu's sequence) sends its state to the sample-ads option.
	[Fact]
	public void S16_SwitchSendsItsState()
	{
		Runner r = Start();
		MenuCoins coins = r.Manager.CoinsMenu;
		DeveloperSequence(r);
		r.Execute("click OnActivateCoins");
		var sw = coins.DevContainer.GetComponentInChildren<UISwitch>();
		Assert.Equal(sw.LabelRight.transform.localPosition.x, sw.Thumb.transform.localPosition.x);

		r.Execute("click SwitchSampleAds");
		Assert.True(sw.State);
		Assert.Equal(sw.LabelLeft.transform.localPosition.x, sw.Thumb.transform.localPosition.x);
		Assert.True(coins.DevSampleAds.enabled);
		Assert.Equal(1, PlayerPrefs.GetInt("SampleAds"));
		r.Execute("click SwitchSampleAds");
		Assert.False(coins.DevSampleAds.enabled);
		Assert.Equal(0, PlayerPrefs.GetInt("SampleAds"));
	}

	// A damage ring's message shows for its 3 s, fades in its last second and hides; the mission's end stays on screen
	// (its time is past 10000 s) until the mission is left.
	[Fact]
	public void S16_MessagesShowFadeAndClear()
	{
		Runner r = Start("gg");
		MessageDisplay msg = r.Manager.GamePanel.MsgDisplay;
		Run(r, "click OnActivateMissions", "click OnMissionSelect MSG", "click OnActivateMissions", "click OnStartMission");
		string screen = Run(r, "run 3", "show");
		Assert.Contains("  TURBULENCE\n  Hold the wings level.", screen);
		Assert.Equal(1f, msg.Title.alpha);
		r.Execute("run 1.5");
		Assert.InRange(msg.Msg.alpha, 0.01f, 0.99f);
		Assert.DoesNotContain("TURBULENCE", Run(r, "run 1", "show"));
		Assert.DoesNotContain("LEVEL COMPLETED", r.Execute("show"));

		Assert.Contains("LEVEL COMPLETED", Run(r, "run 5", "show"));
		Assert.Contains("LEVEL COMPLETED", Run(r, "run 30", "show"));
		Assert.Equal(1f, msg.Title.alpha);
		Run(r, "click OnPause", "click OnExitMission");
		Assert.False(msg.Container.activeSelf);
	}

	// The truck's fuel drawer comes retracted; its button slides it out (its details shown, its arrow turned) and back in.
	[Fact]
	public void S16_FuelDrawerExtendsAndRetracts()
	{
		Runner r = Start();
		StartMission(r, "V-01");
		string screen = r.Execute("click OnModeButtonTwo");
		Assert.Contains("<OnExtendRetract>", screen);
		Assert.DoesNotContain("ESTIMATED* DRIVE RANGE", screen);
		DrawerShelf drawer = r.Find("FuelDrawer").GetComponent<DrawerShelf>();
		Assert.True(drawer.IsRetracted);

		screen = Run(r, "click OnExtendRetract", "run 0.5", "show");
		Assert.Contains("ESTIMATED* DRIVE RANGE", screen);
		Assert.True(drawer.IsExtended);
		Assert.Equal(new Vector3(-220f, 0f, 0f), drawer.transform.localPosition);
		Assert.Equal(270f, drawer.Arrows[0].localEulerAngles.z, 3);

		Assert.DoesNotContain("ESTIMATED* DRIVE RANGE", Run(r, "click OnExtendRetract", "run 0.5", "show"));
		Assert.True(drawer.IsRetracted);
		Assert.Equal(Vector3.zero, drawer.transform.localPosition);
		Assert.Equal(90f, drawer.Arrows[0].localEulerAngles.z, 3);
	}
}
