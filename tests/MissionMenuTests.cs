using System;
using UnityEngine;
using Xunit;
using static Play;

// S3-S7: the mission chart, unlock and skip, saved progress, start / restart / return, pause and results.
public class MissionMenuTests
{
	// A start on a fresh PlayerPrefs folder, on the missions menu.
	static Runner OnMissionsMenu(string variant)
	{
		Runner r = Start(variant);
		r.Execute("click OnActivateMissions");
		return r;
	}

	// A new start on the same folder, its PlayerPrefs read again from the file.
	static Runner Restart(string variant) => Start(variant, prefs: PlayerPrefs.Folder);

	// Selects a mission on the missions menu as a user does; in GG the selection opens the briefing, the missions tab comes back to the list.
	static string Select(Runner r, string variant, string code)
	{
		string screen = r.Execute("click OnMissionSelect " + code);
		return variant == "gg" && screen.Contains("== BriefingMenu") ? r.Execute("click OnActivateMissions") : screen;
	}

	static string Block(string screen, string head)
	{
		int i = screen.IndexOf("== " + head + "\n", StringComparison.Ordinal);
		Assert.True(i >= 0, head + " not on the screen");
		int end = screen.IndexOf("\n== ", i + 3, StringComparison.Ordinal);
		return end < 0 ? screen.Substring(i) : screen.Substring(i, end - i);
	}

	[Fact]
	public void S3_TG_ChartShowsTheBriefingRewardsAndCosts()
	{
		Runner r = OnMissionsMenu("tg");

		string menu = Block(r.Execute("click OnMissionSelect T-02"), "MissionsMenu");
		Assert.Contains("Landing: fly as briefed.", menu);
		Assert.Contains("  Complete in 4 minutes\n", menu);
		Assert.Contains("  +75\n", menu);
		Assert.Contains("  UNLOCK\n  -150\n", menu);
		Assert.Contains("<OnStartMission (disabled)>", menu);

		menu = Block(r.Execute("click OnMissionSelect T-01"), "MissionsMenu");
		Assert.Contains("First Take-off: fly as briefed.", menu);
		Assert.Contains("  SKIP\n  -100\n", menu);
		Assert.Contains("<OnStartMission>", menu);
	}

	[Fact]
	public void S3_GG_SelectionOpensTheBriefing()
	{
		Runner r = OnMissionsMenu("gg");
		Assert.Contains("<OnStartMission>\n  <OnUnlockSkipMission>\n  T-02", r.Execute("click OnMissionSelect T-02"));

		string briefing = Block(r.Execute("click OnMissionSelect T-01"), "BriefingMenu");
		Assert.Contains("TUTORIAL T-01 - First Take-off", briefing);
		Assert.Contains("Complete In 03:00 or Less", briefing);
		Assert.Contains("+T-02", briefing);
		Assert.Contains("Visibility: Optimal, Day / Weather: Clear / Enemy Threat: None", briefing);
		Assert.Contains("[x] OnActivateBriefing", r.Execute("show"));
	}

	// T-03, not unlocked, doesn't start. T-01 skipped for 100 wings, once: T-02, which its reward unlocks, keeps its cost of 150,
	// too many wings for what is left.
	[Theory]
	[InlineData("tg")]
	[InlineData("gg")]
	public void S4_SkipsWithWingsOrOpensTheShop(string variant)
	{
		Runner r = OnMissionsMenu(variant);
		Select(r, variant, "T-03");
		r.Execute("click OnStartMission");
		Assert.StartsWith("mission MENU  wings 200", r.Execute("state"));   // not unlocked: not started
		Select(r, variant, "T-02");
		Select(r, variant, "T-01");
		string screen = r.Execute("click OnUnlockSkipMission");
		Assert.StartsWith("mission MENU  wings 100", r.Execute("state"));
		Assert.Equal(LockState.CanGoNext, r.Manager.MissionsMng.FindMission("T-01").LockStatus);
		Assert.Equal(LockState.Locked, r.Manager.MissionsMng.FindMission("T-02").LockStatus);
		if (variant == "tg") Assert.Contains("  SKIPPED\n", screen);
		r.Execute("click OnUnlockSkipMission");
		Assert.StartsWith("mission MENU  wings 100", r.Execute("state"));   // passed: not skipped again
		Assert.Equal(100, PlayerPrefs.GetInt("ValCurenta"));

		Select(r, variant, "T-02");
		screen = r.Execute("click OnUnlockSkipMission");
		Assert.Contains("== CoinsMenu", screen);
		Assert.Contains("NOT ENOUGH WINGS", screen);
		Assert.StartsWith("mission MENU  wings 100", r.Execute("state"));
	}

	// The win, the unlock and the wings are saved as they change, the last started mission when started: a new start finds them.
	[Fact]
	public void S5_ProgressAndWingsSurviveARestart()
	{
		Runner r = Start("tg");
		Tutorial(StartMission(r, "T-01"));
		Run(r, "click OnNextMission", "click OnMissionSelect T-02", "click OnUnlockSkipMission", "click OnStartMission");
		Assert.StartsWith("mission T-02  wings 250", r.Execute("state"));

		r = Restart("tg");
		Assert.StartsWith("mission MENU  wings 250", r.Execute("state"));
		string menu = Block(r.Execute("click OnActivateMissions"), "MissionsMenu");
		Assert.Contains("Landing: fly as briefed.", menu);   // the last played one is selected
		Assert.Contains("  SKIP\n  -100\n", menu);
		Assert.Contains("<OnMissionSelect T-01>\n  First Take-off\n  FULL\n", menu);
		Assert.Contains("<OnMissionSelect T-02>\n  Landing\n  +225\n", menu);
	}

	// T-01 started, restarted from the pause menu, won as its plan says; back on the chart T-02 shows its unlock cost, is unlocked
	// with the wings won and started; left for the menu mission.
	[Theory]
	[InlineData("tg")]
	[InlineData("gg")]
	public void S6_StartsRestartsAndReturnsToTheMenu(string variant)
	{
		Runner r = OnMissionsMenu(variant);
		Select(r, variant, "T-02");
		Select(r, variant, "T-01");
		Assert.Contains("== PanelGame", r.Execute("click OnStartMission"));
		Assert.StartsWith("mission T-01  wings 200\ncraft Glider  speed 39 km/h", Run(r, "axis Throttle 1", "run 3"));
		Assert.Contains("  00:03\n  0 / 3\n", Block(r.Execute("click OnPause"), "PauseMenu"));

		Assert.Contains("craft Glider  speed 0 km/h", Run(r, "axis Throttle 0", "click OnRestart", "state"));   // on the threshold again
		Assert.Contains("  3 / 3\n  0\n  +200\n", Block(Tutorial(r), "EndMissionMenu"));   // all rings and the runway reached
		Assert.Contains("<OnMissionSelect T-02>\n  -150\n", Block(r.Execute("click OnNextMission"), "MissionsMenu"));
		Select(r, variant, "T-02");
		if (variant == "tg") Assert.True(((MenuLevelsTG)r.Manager.MissionsMenu).UnlockArrow.activeSelf);
		r.Execute("click OnUnlockSkipMission");
		Assert.Contains("== PanelGame", r.Execute("click OnStartMission"));
		Assert.StartsWith("mission T-02  wings 250", r.Execute("state"));

		string screen = Run(r, "click OnPause", "click OnExitMission");
		Assert.Contains("[x] OnActivateMain", screen);
		Assert.DoesNotContain("== PanelGame", screen);
		Assert.StartsWith("mission MENU", r.Execute("state"));
	}

	// Back from free flight to its menu (UIManagerTG's next group), with the video ad owed on a return, which pays its wings.
	[Fact]
	public void S6_TG_FreeFlightReturnsToItsMenuWithAnAd()
	{
		Runner r = Start("tg", () => PlayerPrefs.SetInt("GDPRConsent", 3));     // ads fill once consent is given
		r.Execute("click OnPlayFreeFlight");
		r.Execute("click OnPlayFreeFlightAnyway");
		r.Execute("click OnStartFreeFlight");
		Assert.StartsWith("mission FREE-FLIGHT  wings 200", r.Execute("run 10"));
		Assert.Contains("[x] OnActivatePauseFreeFlight", r.Execute("click OnPause"));

		string screen = r.Execute("click OnGoToFreeFlight");
		Assert.Contains("[x] OnActivateFreeFlight", screen);
		Assert.Contains("== FreeFlightMenu", screen);
		Assert.StartsWith("mission MENU  wings 350", r.Execute("run 4"));   // the video ad's 150
	}

	// A flags mission paused, then flown to its end: the results show the outcome, progress and earnings; the next goes to the chart.
	[Theory]
	[InlineData("tg")]
	[InlineData("gg")]
	public void S7_PauseAndEndOfMissionResults(string variant)
	{
		Runner r = OnMissionsMenu(variant);
		Select(r, variant, "T-02");
		Select(r, variant, "CP-FLAGS");
		r.Execute("click OnStartMission");
		string pause = Block(r.Execute("click OnPause"), "PauseMenu");
		Assert.Contains("  Flags\n  Flags: fly as briefed.", pause);
		Assert.Contains("  Complete the mission\n", pause);
		Assert.Contains("  +80\n", pause);
		Assert.Contains("  LEVEL TIME\n  FLAGS COLLECTED\n  FLAGS REMAINING\n", pause);
		Assert.Contains("  0 / 3\n  3\n", pause);

		r.Execute("click OnResume");
		r.Execute("run 8");
		string end = Block(r.Execute("click OnPause"), "EndMissionMenu");
		Assert.Contains("  OUTCOME\n  LEVEL TIME\n  FLAGS COLLECTED\n  FLAGS REMAINING\n  EARNINGS\n  SUCCESS\n", end);
		Assert.Contains("  3 / 3\n  0\n  +80\n", end);
		Assert.Contains("LEVEL COMPLETED", end);

		r.Execute("click OnRestart");                 // won again: the rewards claimed pay nothing more
		r.Execute("run 8");
		Assert.Contains("  3 / 3\n  0\n  0\n", Block(r.Execute("click OnPause"), "EndMissionMenu"));
		string chart = Block(r.Execute("click OnNextMission"), "MissionsMenu");
		Assert.Matches("<OnMissionSelect CP-FLAGS>\n(  [^<].*\n)*  FULL\n", chart);   // all its rewards won
		Assert.StartsWith("mission MENU  wings 280", r.Execute("state"));
	}

	// Saved: T-01 passed with its rewards 1 and 3 won, T-02 unlocked, 60 wings: the pending reward shows, the skip fee is not affordable.
	[Fact]
	public void SavedRewardsDecodeAndTheSkipFeeIsChecked()
	{
		Runner r = Start("tg", () =>
		{
			PlayerPrefs.SetInt("ValCurenta", 60);
			PlayerPrefsX.SetByteArray("MissionsStats", new byte[] { 2, 2, 1, 3 + 0b101, 2, 1 });
		});
		string menu = Block(r.Execute("click OnActivateMissions"), "MissionsMenu");
		Assert.Contains("<OnMissionSelect T-01>\n  First Take-off\n  +50\n", menu);

		menu = Block(r.Execute("click OnMissionSelect T-01"), "MissionsMenu");
		Assert.Contains("  DONE\n  +50\n  DONE\n  PASSED\n", menu);
		Assert.Contains("<OnUnlockSkipMission (disabled)>", menu);

		Assert.Contains("  SKIP\n  -100\n", r.Execute("click OnMissionSelect T-02"));
		Assert.Contains("NOT ENOUGH WINGS", r.Execute("click OnUnlockSkipMission"));
		Assert.Equal(LockState.Unlocked, r.Manager.MissionsMng.FindMission("T-02").LockStatus);
		Assert.StartsWith("mission MENU  wings 60", r.Execute("state"));
	}
}
