using System.Linq;
using UnityEngine;

// GG's gunship (W3-W6): the plane with AI input, three side turrets (gatling, gun, cannon; the gatling turns forward as
// the air weapon), its fire control and aim views; the rounds; ground targets; the gunship and aim modules of the game panel.
public static partial class Scene
{
	// The rounds (speed in km/h, radius in mm) and the layers they hit; set before the manager wakes.
	static void Ammo(AmmoTargetsManager ammo)
	{
		ammo.AmmoTypes = new[] {
			new AmmoData { RoundType = RoundType.Bullet, Damage = 10f, ImpartedBlastImpulse = 20f, Speed = 3600f, Length = 0.3f, Radius = 25f,
				BlastEffectRadius = 1f, BlastEffectTime = 0.5f },
			new AmmoData { RoundType = RoundType.Shell, Damage = 60f, DamageRadius = 10f, ImpartedBlastImpulse = 500f, Speed = 2000f,
				Length = 0.6f, Radius = 105f, BlastEffectRadius = 8f, BlastEffectTime = 1f } };
		ammo.StationaryLayers = Useful.MaskEnviro;
		ammo.MovableLayers = LayerMask.GetMask(Useful.AircraftLayerName, Useful.VehiclesLayerName, Useful.WrecksLayerName);
	}

	// The gunship mission (GG): the gunship in flight at 1000 m, north; to its left, where its sight first looks, two trucks;
	// further north a bunker.
	static void GunshipMission(MissionsManager mng)
	{
		int first = mng.Prefabs.Length;
		mng.Prefabs = Append(mng.Prefabs,
			new MissionsManager.PrefabData { Name = "Gunship", AssetName = "Aircraft/Gunship", TypePrefab = MissionsManager.PrefabType.Aircraft },
			new MissionsManager.PrefabData { Name = "Target", AssetName = "Vehicles/Target", TypePrefab = MissionsManager.PrefabType.Vehicle },
			new MissionsManager.PrefabData { Name = "Bunker", AssetName = "Structures/Bunker", TypePrefab = MissionsManager.PrefabType.Misc });
		Prefab("Aircraft/Gunship", Gunship());
		Prefab("Vehicles/Target", Destructible(Vehicle("Target", 1.6f).gameObject));
		GameObject bunker = Obj("Bunker", null);
		bunker.layer = Useful.StructuresLayer;
		bunker.AddComponent<Rigidbody>().isKinematic = true;
		bunker.AddComponent<BoxCollider>().size = new Vector3(20f, 6f, 20f);
		Prefab("Structures/Bunker", Destructible(bunker));

		Mission m = NewMission(mng.transform, "G-01", "Gunship", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "100"));
		m.MissionObjects.Add(MsObject(0, "Gunship", first, "0; 1000; -3000 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.SetInFlight, "300"));
		m.MissionObjects.Add(MsObject(1, "Truck", first + 1, "-1728; 0; -2830 | 0; 0; 0"));
		m.MissionObjects.Add(MsObject(2, "Truck2", first + 1, "-1728; 0; -2818 | 0; 0; 0"));
		m.MissionObjects.Add(MsObject(3, "Bunker", first + 2, "-1730; 0; -2600 | 0; 0; 0"));
		mng.Missions = Append(mng.Missions, m);
	}

	static T[] Append<T>(T[] a, params T[] more)
	{
		return a.Concat(more).ToArray();
	}

	// A target the rounds destroy: its wreck type takes their damage on its box.
	static GameObject Destructible(GameObject g)
	{
		var dmg = g.AddComponent<Damageable>();
		dmg.WreckTypes = new[] { new Damageable.WreckDetails { DamageType = Damageable.DamageType.Full, Damage = 100f,
			ProjectileDamageCanTake = 100f, ImpactColliders = new Collider[] { g.GetComponent<BoxCollider>() } } };
		return g;
	}

	public static GameObject Gunship()
	{
		GameObject g = Plane("Gunship", Vector3.zero, 0f);
		Transform t = g.transform;
		var ai = g.AddComponent<AircraftAIInput>();
		ai.PathPivot = Obj("PathPivot", t).transform;
		ai.SpeedDecel = new[] { new Vector2(0f, -2f), new Vector2(600f, -5f) };
		ai.TurnRadSpeedDist = new[] { new Vector3(0f, 150f, 100f), new Vector3(1000f, 400f, 400f) };

		// the guns are the aircraft's (their rounds inherit its velocity), their muzzles on the turrets' barrels
		var anim = g.GetComponent<Animation>();
		Turret gatling = Turret(g.AddComponent<Gatling>(), "Gatling", new Vector3(-1.6f, -0.5f, 3f), RoundType.Bullet, 1500);
		Turret gun = Turret(g.AddComponent<Gun>(), "Gun", new Vector3(-1.6f, -0.5f, 0f), RoundType.Bullet, 400);
		Turret cannon = Turret(g.AddComponent<Cannon>(), "Cannon", new Vector3(-1.6f, -0.5f, -3f), RoundType.Shell, 40);
		var gatlingGun = (Gatling)gatling.CrtGun;
		gatlingGun.Barrels = Obj("Barrels", gatling.Barrel).transform;
		gatlingGun.SpinSpeed = 300f;
		gatlingGun.TimeBetweenSoundBursts = 0.5f;
		anim.AddClip(new AnimationClip { name = "Recoil", length = 0.5f }, "Recoil");
		((Cannon)cannon.CrtGun).RecoilAnimClip = "Recoil";
		gatling.MeshAmmoCurve = Obj("AmmoCurve", t).transform;

		// the gatling's mount turns forward, then its barrel aims as the forward gun
		Transform fwdBarrel = Obj("GatlingBarrel", gatling.Barrel).transform;
		gatlingGun.Muzzle.SetParent(fwdBarrel, false);
		var forward = gatling.Barrel.gameObject.AddComponent<Turret>();
		forward.Barrel = fwdBarrel;
		forward.Guns = new Gun[] { gatlingGun };
		anim.AddClip(new AnimationClip { name = "GunForward", length = 1.5f }, "GunForward");

		var views = g.GetComponent<CamViews>();
		CamPivot gunshipCam = Pivot("CamGunship", t, CamPivot.Flavour.Gunship_Camera, CamPivot.Category.Special, new Vector3(-1.8f, -1f, 0f), 40f);
		gunshipCam.Group = CamPivot.Grouping.AirGunship;
		CamPivot weaponCam = Pivot("CamWeapon", t, CamPivot.Flavour.Weapon_Near, CamPivot.Category.Special, new Vector3(0f, -1f, 7f), 50f);
		weaponCam.Group = CamPivot.Grouping.AirWeapon;
		views.Pivots = Append(views.Pivots, gunshipCam, weaponCam);

		var fire = g.AddComponent<GunshipFireCtrl>();
		fire.Modes = new[] {
			new AimController.Mode { Pivots = new[] { gunshipCam }, MinTraverseAngle = -160f, MaxTraverseAngle = -20f, DefaultTraverseAngle = -90f,
				MinElevationAngle = -85f, MaxElevationAngle = 30f, DefaultElevationAngle = -30f, MaxMagnification = 8f,
				MinZoomRotFactor = 60f, MaxZoomRotFactor = 10f },
			new AimController.Mode { Pivots = new[] { weaponCam }, MinTraverseAngle = -30f, MaxTraverseAngle = 30f,
				MinElevationAngle = -40f, MaxElevationAngle = 10f, DefaultElevationAngle = -10f, MaxMagnification = 4f,
				MinZoomRotFactor = 40f, MaxZoomRotFactor = 10f } };
		fire.AimPoint = Add<AimPoint>("AimPoint", t);
		fire.DistMaintainPoint = 0f;    // the fire control's own ray places the aim point, from the sight past the own colliders
		fire.Turrets = new[] { gatling, gun, cannon };
		fire.TurretsAimPoints = new[] { AimMark("AimGatling", t, AimPoint.TypeAim.Weapon01), AimMark("AimGun", t, AimPoint.TypeAim.Weapon02),
			AimMark("AimCannon", t, AimPoint.TypeAim.Weapon03) };
		fire.GunFwdTransition = new GunshipFireCtrl.GunForwardTransition { TurretNormal = gatling, TurretForward = forward,
			AnimClip = "GunForward", AnimLayer = 1, ToNormalTraverseAngle = -10f, SwapMeshCurvesAtTraverseAngle = -5f };
		fire.OrbitMarker = AimMark("OrbitMarker", t, AimPoint.TypeAim.Orbit);
		fire.OrbitParams = new APOrbitParams { GndDistMin = 100f, InnerRadius = 1500f };
		fire.IgnoreOwnColliders = new[] { g };
		return g;
	}

	static AimPoint AimMark(string name, Transform parent, AimPoint.TypeAim type)
	{
		var a = Add<AimPoint>(name, parent);
		a.TypeAimPoint = type;
		return a;
	}

	// A turret on the left side: its barrel, holding the gun's muzzle, looks out to the left and down.
	static Turret Turret(Gun gun, string name, Vector3 local, RoundType round, int ammo)
	{
		var tr = Add<Turret>(name + "Turret", gun.transform);
		tr.transform.localPosition = local;
		tr.Barrel = Obj(name + "Barrel", tr.transform).transform;
		tr.Barrel.localEulerAngles = new Vector3(30f, -90f, 0f);
		tr.Guns = new[] { gun };
		gun.RoundType = round;
		gun.AmmoCount = ammo;
		gun.Dispersion = 1f;
		gun.RateOfFire = round == RoundType.Shell ? 1f : 20f;
		gun.SoundClip = AudioClip.Make(name, 0.3f);
		gun.Muzzle = Obj("Muzzle", tr.Barrel).transform;
		gun.Muzzle.localPosition = new Vector3(0f, 0f, 2f);
		return tr;
	}

	// GG's game panel: the gunship sub-mode buttons, the flight controls with the gunship switches, the gunship's aim and
	// autopilot modules (the autopilot one first, so a gunship linked to both ends in its gunship mode), aim markers.
	static void GunshipPanel(PanelGame panel)
	{
		var g = (PanelMainGame)panel;
		Transform t = g.transform;
		string[] subs = { "One", "Two", "Three" };
		g.SubModeButtons = new PanelMainGame.SubModeButton[3];
		for (int i = 0; i < 3; i++)
			g.SubModeButtons[i] = new PanelMainGame.SubModeButton { Checkbox = Checkbox("OnSubModeButton" + subs[i], t, g.gameObject, t),
				Label = Label("SubMode" + subs[i], t) };

		var ctrls = Add<ModuleAimCtrlsUI>("AimCtrls", t);
		GameObject ui = Obj("GunshipCtrls", ctrls.transform);
		ctrls.UIContainers = new[] { ui };
		Button("OnSwitchAimCtrls", ui.transform, ctrls.gameObject);
		ctrls.AimCtrlsContainer = Obj("AimCtrls", ui.transform);
		ctrls.APCtrlsContainer = Obj("APCtrls", ui.transform);
		ctrls.ZoomCamJoystick = Joystick<AxJoystick>("ReceiveZoomCamInput", ui.transform);
		ctrls.ZoomCamJoystick.minValue.y = 0f;
		ctrls.ZoomCamJoystick.returnToCenter = false;
		Transform aimCtrls = ctrls.AimCtrlsContainer.transform;
		ctrls.FireButtons = new UIButtonMessage[3];
		ctrls.AmmoLabels = new UILabel[3];
		for (int i = 0; i < 3; i++)
		{
			ctrls.FireButtons[i] = Button("ReceiveFire0" + (i + 1) + "Input", aimCtrls, null);
			ctrls.FireButtons[i].trigger = UIButtonMessage.Trigger.OnPress;
			ctrls.AmmoLabels[i] = Label("Ammo", ctrls.FireButtons[i].transform);
		}
		ctrls.SetLinearButton = Button("ReceiveSetLinearInput", aimCtrls, null);
		ctrls.SetOrbitButton = Button("ReceiveSetOrbitInput", aimCtrls, null);
		Blanks(ctrls);

		var aim = Add<ModuleAimUI>("AimAutoPilot", ctrls.APCtrlsContainer.transform);
		aim.UIContainers = new GameObject[0];
		aim.ZoomCamJoystick = ctrls.ZoomCamJoystick;
		aim.AimModeLabel = Label("AimMode", aim.transform);
		Button("OnChangeAimMode", aim.transform, aim.gameObject);
		Button("OnAPHeadingToAimDir", aim.transform, aim.gameObject);
		Blanks(aim);

		g.Modules = Append(g.Modules, AircraftCtrlsGG(t), aim, ctrls);
		MarkersDisplay markers = g.MarkDisplay;
		while (markers.PrefabsTargetTypes.Length <= (int)AimPoint.TypeAim.Orbit)
			markers.PrefabsTargetTypes = Append(markers.PrefabsTargetTypes, Asset(Add<UISprite>("MarkerAim", null).gameObject));
	}

	// The on-screen flight controls (joysticks, buttons and labels inside the container they show), blank but for those;
	// the caller adds its variant's fields, then blanks the rest.
	public static T AircraftCtrls<T>(Transform parent) where T : ModuleAircraftCtrlsUI
	{
		var c = Add<T>("AircraftCtrls", parent);
		Transform ui = Obj("FlightCtrls", c.transform).transform;
		c.UIContainers = new[] { ui.gameObject };
		c.RollPitchJoystick = Joystick<AxJoystick>("ReceiveRollPitchInput", ui);
		c.YawJoystick = Joystick<AxJoystick>("ReceiveYawInput", ui);
		c.ThrottleJoysticks = new[] { Joystick<AxJoystick>("ReceiveThrottleInput", Obj("Throttle", ui).transform) };
		c.ThrottleJoysticks[0].drivenThumbs = new[] { new AxJoystick.DrivenThumb { Thumb = Obj("Engine", c.ThrottleJoysticks[0].transform).transform } };
		c.ThrustAngleJoystick = Joystick<AxJoystick>("ReceiveThrustAngleInput", Obj("ThrustAngle", ui).transform);
		c.GearButton = Button("ReceiveGearInput", ui, null);
		c.BrakesButton = Button("ReceiveBrakesInput", ui, null);
		c.BrakesButton.trigger = UIButtonMessage.Trigger.OnPress;
		c.AuxBrakesButton = Button("ReceiveBrakesInput", ui, null, "AuxBrakes");
		c.AutoBrakesButton = Button("ReceiveAutoBrakesInput", ui, null);
		c.ReversersButton = Button("ReceiveReverserInput", ui, null);
		c.FlapsContainer = Obj("Flaps", ui);
		c.FlapsDecreaseButton = Button("ReceiveFlapsDecreaseInput", c.FlapsContainer.transform, null);
		c.FlapsIncreaseButton = Button("ReceiveFlapsIncreaseInput", c.FlapsContainer.transform, null);
		c.FlapsDecreaseProps = c.FlapsDecreaseButton.GetComponent<UIButton>();
		c.FlapsIncreaseProps = c.FlapsIncreaseButton.GetComponent<UIButton>();
		c.VTOLThrustButton = Button("ReceiveVTOLThrustInput", ui, null);
		c.HideShowRollPitchLabel = Label("HideShowLabel", Button("OnHideShowJoystick", ui, c.gameObject).transform);
		foreach (string label in new[] { "ThrottleLabel", "FlapsLabel", "FlapsDecreaseLabel", "FlapsIncreaseLabel", "AutoBrakesLight", "VTOLThrustLight" })
			typeof(ModuleAircraftCtrlsUI).GetField(label).SetValue(c, Label(label, ui));
		return c;
	}

	// GG's flight controls: the gunship mode and forward gun switches, outside the controls they hide; the forward gun's fire
	// button and aim stick.
	static ModuleAircraftCtrlsUIGG AircraftCtrlsGG(Transform parent)
	{
		var c = AircraftCtrls<ModuleAircraftCtrlsUIGG>(parent);
		c.FwdGunFireButton = Button("ReceiveFire01Input", Obj("FwdGun", c.transform).transform, null);
		c.FwdGunFireButton.trigger = UIButtonMessage.Trigger.OnPress;
		c.FwdGunAmmoLabel = Label("FwdGunAmmo", c.FwdGunFireButton.transform);
		c.FwdGunAimJoystick = Joystick<AxJoystick>("ReceiveFwdGunAimInput", c.FwdGunFireButton.transform.parent);
		c.FwdGunAimJoystick.maxValue = Vector2.zero;    // it aims over the mode's angles from -1 to 0 (GunshipFireCtrl lerps by input + 1)
		c.FwdGunAimJoystick.returnToCenter = false;
		Button("OnSwitchModes", c.transform, c.gameObject);
		Button("OnSwitchFwdGun", c.transform, c.gameObject);
		Blanks(c);
		return c;
	}
}
