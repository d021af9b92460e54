using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The set-up the tests share: a start on a fresh PlayerPrefs folder, a mission started from the missions menu, commands run in
// turn, the values the screen prints, the controlled craft, and the start run as its own program on a touch device.
public static class Play
{
	// A new PlayerPrefs folder under the temp folder (not made yet).
	public static string NewPrefs() => System.IO.Path.Combine(System.IO.Path.GetTempPath(), "flightgame-test-" + Guid.NewGuid().ToString("N"));

	// A start of that variant on a fresh PlayerPrefs folder (or on PREFS, read again from its file), with what a previous run saved.
	public static Runner Start(string variant = "tg", Action saved = null, string prefs = null)
	{
		PlayerPrefs.Folder = prefs ?? NewPrefs();
		saved?.Invoke();
		PlayerPrefs.Save();
		return new Runner(variant);
	}

	// A tutorial started, flown as its plan says, from the runway threshold: full throttle, lift-off through its two rings, idle and
	// brakes to a stop on the runway; the end-of-mission menu.
	public static string Tutorial(Runner r) => Run(r, "axis Brakes 0", "axis Throttle 1", "run 14", "axis Pitch -1", "run 1.5", "axis Pitch 0",
		"run 1", "axis Throttle -1", "axis Brakes 1", "run 20", "click OnPause");

	// The tutorials won in turn from the main menu, T-02 and T-03 unlocked with their button, paid with the wings won.
	public static void Tutorials(Runner r)
	{
		Tutorial(StartMission(r, "T-01"));
		foreach (string code in new[] { "T-02", "T-03" })
		{
			Run(r, "click OnNextMission", "click OnMissionSelect " + code, "click OnUnlockSkipMission", "click OnStartMission");
			Tutorial(r);
		}
	}

	// The mission started from the missions menu as a user does.
	public static Runner StartMission(Runner r, string mission)
	{
		Run(r, "click OnActivateMissions", "click OnMissionSelect " + mission, "click OnStartMission");
		return r;
	}

	// Runs the commands in turn: what the last one printed.
	public static string Run(Runner r, params string[] commands)
	{
		string screen = "";
		foreach (string c in commands) screen = r.Execute(c);
		return screen;
	}

	// Runs SECONDS in quarter seconds, gathering what SEEN finds after each step: the distinct ones shown, in turn.
	public static string Watch(Runner r, float seconds, Func<IEnumerable<string>> seen)
	{
		var all = new List<string>();
		for (float t = 0f; t < seconds; t += 0.25f)
		{
			r.Execute("run 0.25");
			all.AddRange(seen());
		}
		return string.Join(" | ", all.Where(x => x.Length > 0).Distinct());
	}

	// The person turned: its rotate stick held at X, then let go; what the screen showed then.
	public static string Turn(Runner r, string x) => Run(r, "stick ReceiveRotateInput " + x + " 0", "stick ReceiveRotateInput 0 0");

	// A number the screen printed after a word, e.g. Value(state, "speed") on the craft line that "state" prints.
	public static float Value(string text, string word)
	{
		Match m = Regex.Match(text, word + @" (-?\d+)");
		Assert.True(m.Success, word + " not in: " + text);
		return float.Parse(m.Groups[1].Value);
	}

	// The controlled craft of the current mission, and its physics as an aircraft's.
	public static Controllable Craft(Runner r) => r.Manager.MissionsMng.CrtMission.CrtControllable;

	public static T Craft<T>(Runner r) where T : Component => Craft(r).GetComponent<T>();

	public static AircraftPhysics Plane(Runner r) => (AircraftPhysics)Craft(r).PhysSystem;

	// A component of the current mission's object described by NAME.
	public static T Obj<T>(Runner r, string name) where T : Component
	{
		foreach (Mission.MsObj o in r.Manager.MissionsMng.CrtMission.MissionObjects)
			if (o.Description == name) return o.GameObjReference.GetComponent<T>();
		return null;
	}

	// The start as its own program on a touch device (the platform is read once a program), on that PlayerPrefs folder: fed the
	// lines and "quit", what it printed.
	public static string Touch(string variant, string prefs, IEnumerable<string> lines)
	{
		var psi = new ProcessStartInfo("dotnet", "\"" + System.IO.Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" " + variant)
			{ RedirectStandardInput = true, RedirectStandardOutput = true };
		psi.Environment["FLIGHTGAME_PREFS"] = prefs;
		psi.Environment["FLIGHTGAME_PLATFORM"] = "Android";
		using Process p = Process.Start(psi);
		var output = p.StandardOutput.ReadToEndAsync();
		p.StandardInput.Write(string.Join("\n", lines) + "\nquit\n");
		p.StandardInput.Close();
		p.WaitForExit();
		return output.Result;
	}
}
