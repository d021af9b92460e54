/*
 * Starts the game in each variant on a fresh PlayerPrefs folder through Play.Start, then drives
 * its menus with the runner's commands and checks what "state" and "show" print. Parallel runs are
 * turned off for the whole assembly, since every start sets the one static PlayerPrefs folder.
 */
using UnityEngine;
using Xunit;
using static Play;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// S1, S2: the game starts in each variant and goes between its menus, driven by the start's commands.
public class StartTests
{
	[Theory]
	[InlineData("tg")]
	[InlineData("gg")]
	public void S1_StartsOnTheMainMenuWithSavedWings(string variant)
	{
		// The saved action runs before PlayerPrefs.Save and before the Runner is built, so the
		// game starts on these values as a previous run's.
		Runner r = Start(variant, () =>
		{
			PlayerPrefs.SetInt("ValCurenta", 777);
			PlayerPrefs.SetInt("ValTotala", 900);
			// MENU, VIEWER, FREE-FLIGHT, T-01, T-02 (unlocked earlier), T-03 (still locked)
			PlayerPrefsX.SetByteArray("MissionsStats", new byte[] { 2, 2, 1, 2, 2, 1 });
		});

		Assert.StartsWith("mission MENU  wings 777", r.Execute("state"));
		string screen = r.Execute("show");
		Assert.Contains("== MainMenu", screen);
		Assert.Contains("[x] OnActivateMain", screen);
		Assert.Contains("  777", r.Execute("click OnActivateCoins"));     // the shop's wallet label
		// Only opening the shop leaves the saved wallet as it was.
		Assert.Equal(777, PlayerPrefs.GetInt("ValCurenta"));
		screen = r.Execute("click OnActivateMissions");                     // lock costs on the mission buttons
		Assert.DoesNotContain("-150", screen);
		Assert.Contains("-400", screen);
	}

	[Theory]
	[InlineData("tg")]
	[InlineData("gg")]
	public void S2_GoesToAMenuAndBack(string variant)
	{
		Runner r = Start(variant);
		UIManager m = r.Manager;
		// Read on the main menu, so that the settings menu's small back label can be checked
		// against it.
		Color backColor = m.BackLabelLarge.color;

		string screen = r.Execute("click OnActivateSettings");
		Assert.Contains("== SettingsMenu", screen);
		Assert.DoesNotContain("== MainMenu", screen);
		Assert.Contains("<OnBackToMenu>", screen);
		Assert.Contains("TO MAIN", screen);
		Assert.Equal(backColor, m.BackLabelSmall.color);

		screen = r.Execute("click OnBackToMenu");
		Assert.Contains("== MainMenu", screen);
		Assert.DoesNotContain("== SettingsMenu", screen);
		Assert.DoesNotContain("TO MAIN", screen);
		Assert.Contains("[x] OnActivateMain", screen);
	}

	[Fact]
	public void S2_TG_ViewerGroupAndBack()
	{
		Runner r = Start("tg");

		// The viewer is its own mission: "state" names VIEWER instead of MENU.
		string screen = r.Execute("click OnAircraftViewer");
		Assert.StartsWith("mission VIEWER", r.Execute("state"));
		Assert.Contains("== AircraftViewerMenu", screen);
		Assert.Contains("[x] OnActivateViewer", screen);
		Assert.Contains("A light glider.", screen);

		screen = r.Execute("click OnActivateSettings");
		Assert.Contains("== SettingsMenu", screen);
		Assert.Contains("TO VIEWER", screen);

		screen = r.Execute("click OnBackToMenu");
		Assert.Contains("== AircraftViewerMenu", screen);
		Assert.DoesNotContain("<OnBackToMenu>", screen);

		screen = r.Execute("click OnExitMission");
		Assert.StartsWith("mission MENU", r.Execute("state"));
		Assert.Contains("[x] OnActivateMain", screen);
		// The main menu's own viewer button is removed first, so any other viewer text left on the
		// screen fails the check.
		Assert.DoesNotContain("AircraftViewer", screen.Replace("<OnAircraftViewer>", ""));
	}
}
