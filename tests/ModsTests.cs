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
		Runner r = Start("M-STALL");
		Mission m = r.Manager.MissionsMng.CrtMission;
		var ap = (AircraftPhysics)m.CrtControllable.PhysSystem;
		var sb = new System.Text.StringBuilder();
		string[] cmds = { "axis Throttle -1", "axis Pitch -0.4", "run 11", "axis Pitch 1", "run 18", "axis Pitch -0.6", "run 3", "run 3", "run 3", "run 3", "run 3", "run 3", "run 3", "run 3", "run 3", "run 3" };
		foreach (string c in cmds)
		{
			r.Execute(c);
			sb.AppendLine(c + ": " + ap.ForwardSpeed * 3.6f + " aoa " + ap.AngleOfAttack + "/" + ap.AngleOfAttackMax + " defl " + ap.AngleDeflection + "/" + ap.AngleDeflectionMax + " stall " + ap.IsStalling + " pitch " + ap.PitchAngle * Mathf.Rad2Deg + " cp " + m.FirstCrtCheckpoint?.Id);
		}
		Assert.Fail(sb.ToString());
	}
}
