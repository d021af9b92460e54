using System;
using System.Linq;
using UnityEngine;
using Xunit;

// G5-G12: mission mods and trainings, started from the missions menu and flown.
public class ModsTests
{
	static Runner Start(string mission, string variant = "tg")
	{
		PlayerPrefs.Folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "flightgame-test-" + Guid.NewGuid().ToString("N"));
		var r = new Runner(variant);
		r.Execute("click OnActivateMissions");
		r.Execute("click OnMissionSelect " + mission);
		r.Execute("click OnStartMission");
		return r;
	}

	static string Run(Runner r, params string[] commands)
	{
		string o = "";
		foreach (string c in commands) o = r.Execute(c);
		return o;
	}

	[Fact]
	public void Debug()
	{
		Runner r = Start("M-SOS");
		Mission m = r.Manager.MissionsMng.CrtMission;
		var ap = (AircraftPhysics)m.CrtControllable.PhysSystem;
		var sb = new System.Text.StringBuilder();
		string[] cmds = { "axis Throttle 1", "run 14", "axis Pitch -1", "run 1.5", "axis Pitch 0", "run 18", "run 1", "run 1", "run 1", "run 1", "run 1", "run 1", "run 1", "run 1", "run 1", "run 1" };
		foreach (string c in cmds)
		{
			string o = r.Execute(c);
			sb.AppendLine(c + ": " + (m.CrtControllable.transform.position - Useful.UseWorldContainer.Origin) + " " + m.GetMissionGameObject(1).transform.position + " " + r.Manager.GamePanel.GetComponentsInChildren<UILabel>().FirstOrDefault(l => l.name == "RangeLabel")?.text);
		}
		Assert.Fail(sb.ToString());
	}
}
