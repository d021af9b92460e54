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
		Runner r = Start("V-10");
		var tr = Obj<Transform>(r, "Tractor"); var tl = Obj<TrailerPhysics>(r, "Trailer");
		var c = tr.GetComponent<TrailerCoupling>();
		for (int i = 0; i < 4; i++) { o.WriteLine($"tractor {tr.position.ToString("F3")} trailer {tl.transform.position.ToString("F3")} {tl.transform.eulerAngles.ToString("F2")} pivots {c.PivotCoupling.position.ToString("F3")} {tl.PivotCoupling.position.ToString("F3")}"); foreach (var w in tl.Wheels) { WheelHit h; bool g = w.WCollider.GetGroundHit(out h); o.WriteLine($"  wheel {g} brake {w.WCollider.brakeTorque} motor {w.WCollider.motorTorque} force {h.force} vel {tl.OwnRigid.velocity.ToString("F3")} kin {tl.OwnRigid.isKinematic}"); } r.Execute("run 1"); }
		for (int i = 0; i < 5; i++) { r.Execute("run 0.02"); var rb = tl.OwnRigid; o.WriteLine($"f rot {tl.transform.rotation.x:F6} {tl.transform.rotation.w:F6} pos {tl.transform.position.ToString("F4")} vel {rb.velocity.ToString("F4")} ang {rb.angularVelocity.ToString("F4")} com {rb.centerOfMass} I {rb.inertiaTensor} m {rb.mass}"); }
		o.WriteLine(r.Execute("click OnReceiveCouplingOrder"));
		o.WriteLine($"trailer {c.Trailer}");
	}
}
