using System;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class CargoTests
{
	readonly ITestOutputHelper o;
	public CargoTests(ITestOutputHelper o) { this.o = o; }

	static Runner Start(string mission, string variant = "tg")
	{
		PlayerPrefs.Folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "flightgame-test-" + Guid.NewGuid().ToString("N"));
		var r = new Runner(variant);
		r.Execute("click OnActivateMissions");
		r.Execute("click OnMissionSelect " + mission);
		r.Execute("click OnStartMission");
		r.Execute("run 1");
		return r;
	}

	static T Obj<T>(Runner r, string name) where T : Component
	{
		foreach (Mission.MsObj m in r.Manager.MissionsMng.CrtMission.MissionObjects)
			if (m.Description == name) return m.GameObjReference.GetComponent<T>();
		return null;
	}

	[Fact]
	public void Explore()
	{
		Runner r = Start("V-08");
		var bay = Obj<CargoBay>(r, "CargoPlane"); var jeep = Obj<VehiclePhysics>(r, "Jeep");
		void P(string s) { o.WriteLine($"{s}: items {bay.Items.Count} plane {bay.transform.position.ToString("F1")} jeep {jeep.transform.position.ToString("F1")} {jeep.transform.eulerAngles.ToString("F0")} {jeep.Mobility} inbay {jeep.InsideCargoBay} pilot {Obj<Transform>(r, "Pilot").position.ToString("F1")}"); }
		P("start"); o.WriteLine(r.Execute("show"));
		o.WriteLine(r.Execute("click Interact1")); r.Execute("run 3"); P("ramp");
		o.WriteLine(r.Execute("show"));
	}
}
