using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

// A6-A9, A17: crashes (into the ground, the sea, below the map), ditching a seaplane low on fuel off the east coast ("A-07"),
// the sounds of a touchdown on the runway ("A-09") and of a tilt-wing's rotor, a jump with the parachute over the airport ("A-17").
public class DamageTests
{
	static Runner Start(string mission) => StartMission(Play.Start("gg"), mission);

	static bool Broken(AircraftPhysics ap, Damageable.DamageType part) => ap.GetMalfunction(part) < 0f;

	// Runs SECONDS in quarter seconds, gathering the warnings shown meanwhile.
	static string Watch(Runner r, float seconds) => Play.Watch(r, seconds, () => r.Manager.GamePanel.WarnDisplay.MessageLabels.Select(l => l.text));

	// Stick forward into the ground: the wings and tail come off as debris kept by the damaged parts manager, the engine stops.
	[Fact]
	public void A6_CrashTearsOffTheWingsAndTail()
	{
		Runner r = Start("A-02");
		AircraftPhysics ap = Plane(r);
		Assert.Contains("LEVEL FAILED", Run(r, "axis Pitch 1", "run 14", "show"));

		Transform wrecks = UnityEngine.Object.FindObjectOfType<DamagedPartsManager>().WrecksParent;
		Assert.Equal(new[] { "LeftWing", "RightWing", "Tail" }, wrecks.Cast<Transform>().Select(p => p.name));
		Assert.Equal(new[] { 500f, 500f, 500f }, wrecks.Cast<Transform>().Select(p => p.GetComponent<Rigidbody>().mass));
		foreach (Transform part in wrecks)
		{
			Assert.Equal(Useful.WrecksLayer, part.gameObject.layer);
			Assert.NotNull(part.GetComponent<MeshCollider>());
			Assert.False(part.GetComponent<Rigidbody>().isKinematic);
			Assert.True(part.GetComponent<DamagedPart>().TimeAlive > 100f);
		}
		Assert.True(ap.IsFullyDestroyed);
		Assert.Equal(0f, ap.EnginesActiveRatio);
		Assert.True(Broken(ap, Damageable.DamageType.Engine1) && Broken(ap, Damageable.DamageType.LeftWing));
	}

	// Gear down, engine at idle: the seaplane ditches, breaks its gear, floats; its door opened, it floods and sinks, drowning the engine.
	[Fact]
	public void A7_DitchesFloatsThenSinksWithTheDoorOpen()
	{
		Runner r = Start("A-07");
		AircraftPhysics ap = Plane(r);
		var hull = ap.GetComponent<AircraftFloatable>();
		Run(r, "run 1", "click ReceiveGearInput", "axis Throttle -1");
		Assert.Contains("SYSTEMS DAMAGED!", Watch(r, 20f));
		Assert.True(hull.InWater);
		Assert.True(Broken(ap, Damageable.DamageType.NoseGear) && Broken(ap, Damageable.DamageType.RightGear));
		float afloat = ap.Altitude;
		r.Execute("run 3");
		Assert.InRange(ap.Altitude - afloat, -0.3f, 0.3f);
		Assert.False(Broken(ap, Damageable.DamageType.Engine1));

		Run(r, "click OnExtendRetractMisc", "click MiscButton0");
		Assert.Contains("SYSTEMS DAMAGED!", Watch(r, 12f));
		Assert.True(ap.Altitude < afloat - 3f);
		Assert.True(Broken(ap, Damageable.DamageType.Engine1));
		Assert.Equal(0f, ap.EnginesActiveRatio);
	}

	// Full throttle on the last litre: the tank runs dry, the engine stops and the craft warns.
	[Fact]
	public void A8_FuelRunsOutAndStopsTheEngine()
	{
		Runner r = Start("A-07");
		AircraftPhysics ap = Plane(r);
		Assert.Contains("fuel 1%", r.Execute("state"));
		r.Execute("axis Throttle 1");
		Assert.Contains("OUT OF FUEL!", Watch(r, 6f));
		Assert.Contains("fuel 0%", r.Execute("state"));
		Assert.Equal(0f, ap.GetComponent<FuelSystem>().CrtQuantityNormalized);
		Assert.True(Broken(ap, Damageable.DamageType.OutOfFuel));
		Assert.Equal(0f, ap.EnginesActiveRatio);
	}

	// The gear motor runs while the gear lowers; the tyres skid at the touchdown, the ground roll follows the speed,
	// the engine's pitch and volume follow the thrust; all scaled by the master volume the settings set.
	[Fact]
	public void A9_GearTyresGroundRollAndEngineSound()
	{
		Runner r = Start("A-09");
		AircraftPhysics ap = Plane(r);
		AudioSource Source(string clip) => ap.GetComponents<AudioSource>().Single(a => a.clip.name == clip);
		Run(r, "run 1", "click ReceiveGearInput");
		Assert.True(Source("GearMotor").isPlaying);

		var skids = new List<string>();
		for (int i = 0; i < 32 && !skids.Contains("TireSkid"); i++)
		{
			r.Execute("run 0.25");
			skids.AddRange(ap.GetComponentsInChildren<AudioSource>().Where(a => a.name == "TempSFX").Select(a => a.clip.name));
		}
		Assert.Contains("TireSkid", skids);
		Assert.False(Broken(ap, Damageable.DamageType.LeftGear));
		AudioSource roll = Source("GroundRoll");
		Assert.True(roll.isPlaying);
		Assert.InRange(roll.volume, 0.01f, 0.5f * Useful.SoundMasterVolume);

		AudioSource engine = Source("Engine");
		float pitch = engine.pitch, volume = engine.volume;
		Run(r, "axis Throttle 1", "run 2");
		Assert.True(engine.pitch > pitch && engine.volume > volume);
		Assert.Equal(0.5f * Useful.SoundMasterVolume, engine.volume, 3);
	}

	// Falling from the sky, the parachute button shows; the canopy deploys, glides down slowly and deflates on landing.
	[Fact]
	public void A17_PersonJumpsWithTheParachute()
	{
		Runner r = Start("A-17");
		Controllable person = Craft(r);
		Parachute para = person.GetComponent<PersonUserInput>().Parachute;
		Assert.Contains("<ReceiveParaInput>", Run(r, "run 1", "show"));
		Run(r, "click ReceiveParaInput", "run 2");
		Assert.Equal(Parachute.State.Gliding, para.CrtState);
		Assert.True(para.ParaContainer.gameObject.activeInHierarchy);
		Assert.InRange(person.GetComponent<Rigidbody>().velocity.y, -16f, -12f);     // free fall would be near 40 m/s by now

		string screen = Run(r, "run 6", "show");
		Assert.Equal(Parachute.State.Idle, para.CrtState);
		Assert.False(para.ParaContainer.gameObject.activeInHierarchy);
		Assert.Contains("<ReceiveJumpInput>", screen);
		Assert.Contains("altitude 0 m", r.Execute("state"));
	}

	// A tilt-wing's rotor sound: silent with its blades retracted, as loud as they are long once they extend on the roll.
	[Fact]
	public void TiltWingRotorSoundFollowsItsBladesLength()
	{
		Runner r = Start("A-12");
		var tiltWing = (TiltWingPhysics)Plane(r);
		AudioSource rotor = tiltWing.GetComponents<AudioSource>().Single(a => a.clip.name == "Rotor");
		Assert.Equal(0f, rotor.volume);
		Run(r, "axis Throttle 1", "run 3");
		Assert.True(tiltWing.NormalizedCrtBladesExt > 0.5f);
		Assert.Equal(tiltWing.NormalizedCrtBladesExt * Useful.SoundMasterVolume, rotor.volume, 3);
	}

	// Ditching nose first, faster than the hull takes: the seaplane breaks up in the water and the mission fails.
	[Fact]
	public void DivingIntoTheSeaDestroysTheSeaplane()
	{
		Runner r = Start("A-07");
		Assert.Contains("LEVEL FAILED", Run(r, "axis Pitch 1", "run 6", "show"));
		Assert.True(Plane(r).IsFullyDestroyed);
		Assert.True(Plane(r).GetComponent<AircraftFloatable>().Floaters[0].Disabled);
	}

	// Below the world's origin by more than 100 m (sunk, or fallen off the map), a craft counts as fully destroyed.
	[Fact]
	public void FallingBelowTheMapIsAFullCrash()
	{
		Runner r = Start("A-02");
		AircraftPhysics ap = Plane(r);
		ap.transform.position = new Vector3(ap.transform.position.x, Useful.UseOriginY - 150f, ap.transform.position.z);
		Assert.Contains("LEVEL FAILED", Run(r, "run 1", "show"));
		Assert.True(ap.GetComponent<Damageable>().IsFullyDestroyed);
	}
}
