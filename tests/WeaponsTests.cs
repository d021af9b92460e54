using UnityEngine;
using Xunit;
using static Play;

// W3-W6: GG's gunship ("G-01": in flight at 1 km, its side sight first looking at two trucks): its guns, orbit,
// forward gun and sight, from the start.
public class WeaponsTests
{
	static Runner Gunship(bool gunshipMode = true)
	{
		Runner r = StartMission(Start("gg"), "G-01");
		r.Execute("run 1");
		if (gunshipMode) r.Execute("click OnSwitchModes");
		return r;
	}

	static GunshipFireCtrl Fire(Runner r) => Craft<GunshipFireCtrl>(r);

	static Damageable Truck(Runner r, string name) => Obj<Damageable>(r, name);

	static float Taken(Damageable d) => 100f - d.WreckTypes[0].ProjectileDamageCanTake;

	[Fact]
	public void W3_GunshipFiresEachGunAndItsShellsHitTheTrucks()
	{
		Runner r = Gunship();
		string screen = r.Execute("show");
		Assert.Contains("<ReceiveFire03Input>\n  40", screen.Replace("\r", ""));

		screen = Run(r, "axis Fire 1", "run 1", "axis Fire 0", "show");       // the gatling, the first gun
		Assert.DoesNotContain("1500", screen);
		Assert.Contains("  400\n", screen.Replace("\r", ""));

		Run(r, "key NextWeapon", "key NextWeapon", "axis Fire 1", "run 2.5", "axis Fire 0", "run 4");
		Assert.True(Fire(r).WeaponsData[2].Gun.AmmoCount <= 37);
		Assert.Contains("  " + Fire(r).WeaponsData[2].Gun.AmmoCount + "\n", r.Execute("show").Replace("\r", ""));
		Assert.True(Taken(Truck(r, "Truck")) + Taken(Truck(r, "Truck2")) > 20f);    // the shells' blasts
	}

	[Fact]
	public void W4_GunshipOrbitsTheAimedPointThenFliesStraight()
	{
		Runner r = Gunship();
		GunshipFireCtrl fire = Fire(r);
		var ctrls = r.Manager.GamePanel.GetModule<ModuleAimCtrlsUI>();
		Run(r, "click ReceiveSetOrbitInput", "run 60");
		Assert.True(fire.IsInOrbit);
		Assert.False(ctrls.InLineLight.enabled);
		Vector3 offset = fire.transform.position - fire.OrbitMarker.transform.position;
		Assert.InRange(new Vector2(offset.x, offset.z).magnitude, 1400f, 1650f);    // the inner radius, 1.5 km
		Assert.InRange(offset.y, 900f, 1100f);

		Run(r, "click ReceiveSetLinearInput");
		Assert.False(fire.IsInOrbit);
		Assert.True(ctrls.InLineLight.enabled);
		float heading = fire.GetComponent<AircraftPhysics>().Heading;
		r.Execute("run 10");
		Assert.InRange(Mathf.DeltaAngle(heading, fire.GetComponent<AircraftPhysics>().Heading), -5f, 5f);
	}

	[Fact]
	public void W5_ForwardGunTurnsForwardAimsAndFires()
	{
		Runner r = Gunship(false);
		GunshipFireCtrl.GunForwardTransition fwd = Fire(r).GunFwdTransition;
		Run(r, "click OnSwitchFwdGun", "run 4");
		Assert.Equal(GunshipFireCtrl.GunTransitionState.Forward, fwd.State);
		Assert.Equal("CamWeapon", r.Manager.MissionsMng.Cams.CrtCamPivot.name);
		Assert.NotNull(fwd.TurretForward.MeshAmmoCurve);

		Run(r, "drag OnPaning 200 -100", "run 1");
		Assert.True(fwd.TurretForward.CrtTraverseAngle > 5f && fwd.TurretForward.CrtElevationAngle < -12f);
		Run(r, "stick ReceiveFwdGunAimInput -1 0", "run 1");                   // its stick's corner: the left and top ends
		Assert.True(fwd.TurretForward.CrtTraverseAngle < -25f && fwd.TurretForward.CrtElevationAngle > 5f);
		string screen = Run(r, "axis Fire 1", "run 1", "axis Fire 0", "show");
		Assert.Contains("<ReceiveFire01Input>\n  14", screen.Replace("\r", ""));        // its ammo label, from 1500

		Run(r, "click OnSwitchFwdGun", "run 4");
		Assert.Equal(GunshipFireCtrl.GunTransitionState.Normal, fwd.State);
		Assert.NotNull(fwd.TurretNormal.MeshAmmoCurve);
	}

	[Fact]
	public void W6_SightZoomsChangesAimModeAndSetsTheHeadingToIt()
	{
		Runner r = Gunship();
		Camera cam = r.Manager.MissionsMng.Cams.GetComponent<Camera>();
		Run(r, "click OnSwitchAimCtrls", "stick ReceiveZoomCamInput 0 0.8", "run 1");
		Assert.InRange(cam.fieldOfView, 5f, 10f);                                 // 40 degrees magnified up to 8 times

		Assert.Contains("AIM DIR.", Run(r, "click OnChangeAimMode"));
		Assert.Equal(AimController.AimType.MaintainDirection, Fire(r).AimMode);
		Assert.Contains("AIM POINT", Run(r, "click OnChangeAimMode"));

		string screen = Run(r, "click OnAPHeadingToAimDir");                      // the sight looks west
		Assert.Contains("\n  W", screen.Replace("\r", ""));
		Assert.InRange(Fire(r).GetComponent<AircraftAIInput>().APHeading, 260f, 280f);
		string state = r.Execute("run 25");
		Assert.Matches("heading (2[5-8]\\d)", state);
	}

	// The fire buttons fire their gun while pressed; the keyboard's Fire and NextWeapon drive the current gun only.
	[Fact]
	public void FireButtonsHoldTheirGunAndTheKeyboardTheCurrentOne()
	{
		Runner r = Gunship();
		GunshipFireCtrl fire = Fire(r);
		Run(r, "hold ReceiveFire03Input 2.5", "run 2");
		Assert.InRange(fire.WeaponsData[2].Gun.AmmoCount, 37, 38);

		Run(r, "key NextWeapon", "axis Fire 1", "run 0.5", "axis Fire 0");
		Assert.Equal(1500, fire.WeaponsData[0].Gun.AmmoCount);
		Assert.True(fire.WeaponsData[1].Gun.AmmoCount < 400);
	}

	// Orbiting needs a ground point under the sight, within the guns' range.
	[Fact]
	public void NoOrbitWhileTheSightLooksAtTheHorizon()
	{
		Runner r = Gunship();
		Run(r, "drag OnPaning 0 1000", "run 2", "click ReceiveSetOrbitInput");
		Assert.False(Fire(r).CanOrbit);
		Assert.False(Fire(r).IsInOrbit);
	}

	// The forward gun's stick spans the mode's angles over its travel, from -1 to 0; it is ignored while the gun turns forward.
	[Fact]
	public void ForwardGunStickSpansTheModesAnglesOnceTheGunIsForward()
	{
		Runner r = Gunship(false);
		GunshipFireCtrl fire = Fire(r);
		Run(r, "click OnSwitchFwdGun", "stick ReceiveFwdGunAimInput -1 0");
		Assert.Equal(0.5f, fire.NextTraverseNormalized, 3);                     // still the default, straight ahead
		Run(r, "run 4", "stick ReceiveFwdGunAimInput -0.25 -0.5");
		Assert.Equal(0.75f, fire.NextTraverseNormalized, 3);
		Assert.Equal(0.5f, fire.NextElevationNormalized, 3);
	}
}
