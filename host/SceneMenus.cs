/*
 * Builds the menus' components when the scene is assembled. Each control is created under a parent
 * and given a handler name and a receiver object, so the menu scripts are reached by method name
 * rather than by reference. Menus is the entry point: it hands the settings and controls menus to
 * their own builders, wires the shop, privacy, info and game panel parts, and builds the fuel
 * drawer. Only a UIManagerTG goes on to get the map menu. Viewer and MessagesMission change a
 * MissionsManager's arrays and missions in place, so the manager must already list the glider at
 * prefab 0 and hold the viewer mission.
 */
using UnityEngine;
using M = Useful.MobileControlMethod;

// The menus' controls as their prefabs wire them: settings and controls sliders and checkboxes, the shop's ads, packs and
// developer switch, the privacy policy with its consent, the info menu, TG's map; the game panel's message and fuel drawer;
// the viewer's second aircraft with its liveries; a mission showing a timed message.
public static partial class Scene
{
	static void Menus(UIManager m)
	{
		GameObject r = m.gameObject;
		SettingsOptions(m.SettingsMenu);
		ControlsOptions(m.ControlsMenu);

		MenuCoins c = m.CoinsMenu;
		Transform ct = c.transform;
		GameObject ads = m.AdsSystem.gameObject;
		// The rewarded-ad button reports to the ads system's object, while the three pack buttons
		// below report to the UI manager's own object r.
		Button("OnWatchRewardedAd", ct, ads);
		c.ContainerAdsPacks = Obj("ContainerAdsPacks", ct);
		foreach (string pack in new[] { "OnAdsPackSmall", "OnAdsPackMedium", "OnAdsPackLarge" })
			Button(pack, c.ContainerAdsPacks.transform, r);
		c.ContainerRegulars = Obj("ContainerRegulars", ct);
		// The existing OnShowRegularAds child is moved under the new container with its local
		// offsets kept (worldPositionStays false), so the coins menu must already have that child.
		ct.Find("OnShowRegularAds").SetParent(c.ContainerRegulars.transform, false);
		c.RegularAdsLabel = Label("RegularAds", c.ContainerRegulars.transform);
		// DevContainer is not created here, so the coins menu must already reference it.
		c.DevSampleAds = Add<UISprite>("DevSampleAds", c.DevContainer.transform);
		var sw = Add<UISwitch>("SwitchSampleAds", c.DevContainer.transform);
		sw.LabelLeft = Label("Off", sw.transform, "OFF");
		sw.LabelRight = Label("On", sw.transform, "ON");
		// Only the right label is moved, 40 units along x, so the two labels do not share one
		// spot.
		sw.LabelRight.transform.localPosition = new Vector3(40f, 0f, 0f);
		sw.Thumb = Add<UISprite>("Thumb", sw.transform);
		// Flipping the switch calls OnDevUseSampleAdsNextTime on the coins menu itself, not on the
		// UI manager.
		sw.EventReceiver = new Useful.EventReceivers { ReceiverObject = c.gameObject, CallbackFunction = "OnDevUseSampleAdsNextTime" };

		// The cast throws an InvalidCastException unless PrivacyPolicyMenu really is a
		// MenuPrivacyPolicy.
		var privacy = (MenuPrivacyPolicy)m.PrivacyPolicyMenu;
		privacy.TextParent = Obj("Text", privacy.transform).transform;
		// This name must match the asset path registered on the next line.
		privacy.NamePrivacyPolicyPrefab = "PrivacyPolicy";
		Prefab("PrivacyPolicy", Obj("PrivacyPolicy", null)).AddComponent<UILabel>().text = "PRIVACY POLICY: the game keeps its progress on this device.";
		// Each consent button reports to the UI manager's object, not to the privacy menu.
		foreach (string consent in new[] { "OnGDPRConsentFull", "OnGDPRConsentPartial", "OnGDPRConsentNone" })
			Button(consent, privacy.transform, r);

		var info = (MenuInfo)m.InfoMenu;
		info.LogoSprite = Add<UISprite>("Logo", info.transform);
		// The sprite name comes from the menu's own NameProfileLogo field.
		info.LogoSprite.spriteName = info.NameProfileLogo;
		Button("OnNamePress", info.transform, info.gameObject);

		MessageDisplay msg = m.GamePanel.MsgDisplay;     // the message's widgets are shown and hidden with their container
		// worldPositionStays false keeps each widget's local offset when it moves into the
		// container.
		foreach (UIWidget w in new UIWidget[] { msg.Title, msg.Msg, msg.Back, msg.Frame, msg.Shadow })
			w.transform.SetParent(msg.Container.transform, false);
		// The container starts inactive, so no message shows until the display turns it on.
		msg.Container.SetActive(false);

		FuelDrawer(m.GamePanel);

		// Every other manager type stops here without a map menu.
		if (!(m is UIManagerTG)) return;
		var map = Menu<MenuMap>("MapMenu", m.MenusPanel.transform);     // TG's map, opened from the free flight's pause
		m.MapMenu = map;
		map.Map = Add<MapDisplay>("Map", map.transform, false);
		map.Map.ContainerZoom = Obj("Zoom", map.Map.transform).transform;
		// ContainerMove sits under ContainerZoom, so the zoom container's scale and position apply
		// to everything moved under it.
		map.Map.ContainerMove = Obj("Move", map.Map.ContainerZoom).transform;
		// The aircraft and checkpoint markers are made without a parent and kept as assets rather
		// than as children of the map.
		map.Map.PrefabAircraft = Asset(Add<UISprite>("MapAircraft", null).gameObject);
		map.Map.PrefabCheckpoint = Asset(Add<UISprite>("MapCheckpoint", null).gameObject);
		Blanks(map);
	}

	/// <summary>
	/// The function name is both the object's name and the callback name, so the receiver needs a
	/// handler with exactly that name.
	/// </summary>
	static UISlider Slider(string function, Transform parent, GameObject receiver)
	{
		var s = Add<UISlider>(function, parent);
		s.functionName = function;
		s.eventReceiver = receiver;
		return s;
	}

	static void SettingsOptions(MenuSettings s)
	{
		Transform t = s.transform;
		GameObject r = s.gameObject;
		s.MasterVolumeSlider = Slider("OnMasterVolumeChanged", t, r);
		s.AlarmsVolumeSlider = Slider("OnAlarmsVolumeChanged", t, r);
		s.CollisionWarnTimeSlider = Slider("OnCollisionWarnTimeChanged", t, r);
		s.UnitsMeasureSlider = Slider("OnUnitsMeasureChanged", t, r);
		s.UITransparencySlider = Slider("OnUITransparencyChange", t, r);
		s.UIHUDTransparencySlider = Slider("OnUIHUDTransparencyChange", t, r);
		s.HUDTransparencySlider = Slider("OnHUDTransparencyChange", t, r);
		s.HUDsColorSlider = Slider("OnHUDsColorChange", t, r);
		Transform fps = Obj("FPSLimit", t).transform;
		// Both FPS checkboxes take the FPSLimit object as their group parent. optionCanBeNone lets
		// both of them be unchecked.
		s.FPSLimit30Checkbox = Checkbox("OnFPSLimit30Checked", fps, r, fps);
		s.FPSLimit40Checkbox = Checkbox("OnFPSLimit40Checked", fps, r, fps);
		s.FPSLimit30Checkbox.optionCanBeNone = s.FPSLimit40Checkbox.optionCanBeNone = true;
		// These two checkboxes get no group parent, so each one toggles on its own.
		s.TerrainBumpCheckbox = Checkbox("OnTerrainBumpChecked", t, r);
		s.BlobShadowCheckbox = Checkbox("OnBlobShadowChecked", t, r);
		// GetComponentsInChildren(true) also counts inactive items. The index goes up only in the
		// second call, so both buttons of one item send the same number. For example, the third
		// item sends "OnCamFlavourMoveUp 2" and "OnCamFlavourMoveDown 2".
		int i = 0;
		foreach (CamFlavourItem item in s.CamFlavoursPanel.GetComponentsInChildren<CamFlavourItem>(true))
		{
			Button("OnCamFlavourMoveUp", item.transform, r, "OnCamFlavourMoveUp " + i);
			Button("OnCamFlavourMoveDown", item.transform, r, "OnCamFlavourMoveDown " + i++);
		}
	}

	// The desktop group (keyboard pitch) and the mobile one: presets, roll, pitch and steer options, sensitivities, graphs.
	static void ControlsOptions(MenuControls c)
	{
		GameObject r = c.gameObject;
		c.GroupDesktop = Obj("GroupDesktop", c.transform);
		Transform d = c.GroupDesktop.transform;
		c.KeyboardPitchInvertCheckbox = Checkbox("OnPitchInvertedKeyboard", d, r);
		// Each array holds a single label.
		c.KeyboardUpLabels = new[] { Label("KeyUp", d) };
		c.KeyboardDownLabels = new[] { Label("KeyDown", d) };

		c.GroupMobile = Obj("GroupMobile", c.transform);
		Transform t = c.GroupMobile.transform;
		Transform presets = Obj("Presets", t).transform;
		// There are six presets in this order: four with fixed values, then two custom ones that
		// carry only a checkbox and no values. For example, the mixed preset uses tilt roll with
		// circular output at 0.5, joystick pitch with tilt-and-circular output at 0.5, and
		// joystick steering at 0.5.
		c.Presets = new[] {
			Preset("OnBeginnerTiltPreset", presets, r, M.Tilt, M.Circular, 0.4f, 0.6f, M.Tilt, M.Circular, 0.4f, M.Tilt, 0.4f),
			Preset("OnFullTiltPreset", presets, r, M.Tilt, M.TiltAndCircular, 0.7f, 0.3f, M.Tilt, M.TiltAndCircular, 0.7f, M.Tilt, 0.7f),
			Preset("OnFullJoystickPreset", presets, r, M.Joystick, M.Circular, 0.6f, 0.4f, M.Joystick, M.Circular, 0.6f, M.Circular, 0.6f),
			Preset("OnMixedPreset", presets, r, M.Tilt, M.Circular, 0.5f, 0.5f, M.Joystick, M.TiltAndCircular, 0.5f, M.Joystick, 0.5f),
			new MenuControls.MobileControlPreset { Checkbox = PresetCheckbox("OnCustomPresetA", presets, r) },
			new MenuControls.MobileControlPreset { Checkbox = PresetCheckbox("OnCustomPresetB", presets, r) } };
		Button("OnSaveToPresetA", t, r);
		Button("OnSaveToPresetB", t, r);

		// Input and output get separate group parents, so one roll input and one roll output can
		// be checked at the same time.
		Transform roll = Obj("RollInput", t).transform, rollOut = Obj("RollOutput", t).transform;
		c.RollTiltCheckbox = Checkbox("OnRollTilt", roll, r, roll);
		c.RollJoystickCheckbox = Checkbox("OnRollJoystick", roll, r, roll);
		c.RollAngleCheckbox = Checkbox("OnRollAngle", rollOut, r, rollOut);
		c.RollAngSpeedCheckbox = Checkbox("OnRollAngSpeed", rollOut, r, rollOut);
		c.RollSenseSlider = Slider("OnRollSensitivity", t, r);
		c.RollSmoothSlider = Slider("OnRollSmoothness", t, r);
		c.RollGraphArea = Obj("RollGraph", t).transform;
		// This creates four dots named RollDot0 to RollDot3 under the graph area.
		c.RollGraphDots = Dots("RollDot", c.RollGraphArea, 4);

		Transform pitch = Obj("PitchInput", t).transform, pitchOut = Obj("PitchOutput", t).transform;
		c.PitchTiltCheckbox = Checkbox("OnPitchTilt", pitch, r, pitch);
		c.PitchJoystickInvertedCheckbox = Checkbox("OnPitchJoystickInverted", pitch, r, pitch);
		c.PitchJoystickDirectCheckbox = Checkbox("OnPitchJoystickDirect", pitch, r, pitch);
		c.PitchAngleCheckbox = Checkbox("OnPitchAngle", pitchOut, r, pitchOut);
		c.PitchAngSpeedCheckbox = Checkbox("OnPitchAngSpeed", pitchOut, r, pitchOut);
		c.PitchElevationCheckbox = Checkbox("OnPitchElevation", pitchOut, r, pitchOut);
		c.PitchSenseSlider = Slider("OnPitchSensitivity", t, r);
		c.PitchSmoothSlider = Slider("OnPitchSmoothness", t, r);
		c.PitchGraphArea = Obj("PitchGraph", t).transform;
		c.PitchGraphDots = Dots("PitchDot", c.PitchGraphArea, 4);

		Transform steer = Obj("SteerJoystick", t).transform;
		// SteerTilt is parented to the mobile group, not to the steer group, so it stays outside
		// the grouping of the X-axis and circular joystick options.
		c.SteerTiltCheckbox = Checkbox("OnSteerTilt", t, r);
		c.SteerJoystickXAxisCheckbox = Checkbox("OnSteerJoystickXAxis", steer, r, steer);
		c.SteerJoystickCircularCheckbox = Checkbox("OnSteerJoystickCircular", steer, r, steer);
		c.SteerDependCheckbox = Checkbox("OnSteerSpeedDepend", t, r);
		c.SteerSmoothCheckbox = Checkbox("OnSteerSmooth", t, r);
		c.SteerSenseSlider = Slider("OnSteerSensitivity", t, r);
		c.MoveSenseSlider = Slider("OnMoveSensitivity", t, r);
		c.RotateSenseSlider = Slider("OnRotateSensitivity", t, r);
	}

	// A preset's checkbox: a radio button that can be none (no preset matches the settings), disabled while it holds no values.
	static UICheckbox PresetCheckbox(string function, Transform parent, GameObject receiver)
	{
		// The parent doubles as the group, so all six preset checkboxes under Presets form one
		// group.
		UICheckbox cb = Checkbox(function, parent, receiver, parent);
		cb.optionCanBeNone = true;
		cb.gameObject.AddComponent<UIButton>();
		return cb;
	}

	static MenuControls.MobileControlPreset Preset(string function, Transform parent, GameObject receiver, M rollIn, M rollOut,
		float rollSense, float smooth, M pitchIn, M pitchOut, float pitchSense, M steerIn, float steerSense)
	{
		// One smoothness value serves both roll and pitch. Every fixed preset inverts pitch, makes
		// steering smooth and speed-dependent, and sets move and rotate sensitivity to 0.5.
		return new MenuControls.MobileControlPreset { Checkbox = PresetCheckbox(function, parent, receiver), RollInputType = rollIn,
			RollOutputType = rollOut, RollSensitivity = rollSense, RollSmoothness = smooth, PitchInputType = pitchIn, PitchOutputType = pitchOut,
			PitchInvert = true, PitchSensitivity = pitchSense, PitchSmoothness = smooth, SteerInputType = steerIn, SteerDependsOnSpeed = true,
			SteerSmooth = true, SteerSensitivity = steerSense, MoveSensitivity = 0.5f, RotateSensitivity = 0.5f };
	}

	static Transform[] Dots(string name, Transform parent, int count)
	{
		var a = new Transform[count];
		// Names run from name0 upward. A count of 0 gives an empty array.
		for (int i = 0; i < count; i++) a[i] = Obj(name + i, parent).transform;
		return a;
	}

	// A second aircraft in the viewer: its own stats and two liveries (blank materials loaded from Resources "Materials/<name>").
	static void Viewer(MenuAircraft viewer, MissionsManager missions)
	{
		GameObject g = Prefab("Aircraft/Trainer", Plane("Trainer", Vector3.zero, 0f));
		var ap = g.GetComponent<AircraftPhysics>();
		// The speeds are ordered stall 95 < landing 110 < take-off 120 < max 320 < critical 380.
		ap.MaxSpeed = 320f;
		ap.CriticalSpeed = 380f;
		ap.StallSpeed = 95f;
		ap.TakeOffSpeed = 120f;
		ap.LandingSpeed = 110f;
		ap.InfoLength = 8.9f;
		ap.InfoWidth = 10.2f;
		ap.InfoHeight = 2.9f;
		ap.InfoTakeoffDist = 310f;
		ap.InfoLandingDist = 260f;
		ap.MaxThrustAcc = 3.2f;
		string[] liveries = { "TrainerWhite", "TrainerRed" };
		// Each livery is registered under "Materials/<name>", the same path Load reads on the next
		// lines, so the body starts with TrainerWhite.
		foreach (string livery in liveries) Resources.Register("Materials/" + livery, new Material { name = livery });
		// The plane built above must have a child named Fuselage, or Find returns null.
		Renderer body = g.transform.Find("Fuselage").gameObject.AddComponent<MeshRenderer>();
		body.sharedMaterial = Resources.Load<Material>("Materials/" + liveries[0]);
		g.GetComponent<MatIllumOcc>().OccludedParts = new System.Collections.Generic.List<MatIllumOcc.Occluded> {
			new MatIllumOcc.Occluded { SharedMaterial = body.sharedMaterial, AffectedRenderers = new[] { body } } };

		// The length is read before the append, so it becomes the new entry's index. For example,
		// with one prefab listed, the trainer becomes Prefabs[1].
		int prefab = missions.Prefabs.Length;
		missions.Prefabs = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Append(missions.Prefabs,
			new MissionsManager.PrefabData { Name = "Trainer", AssetName = "Aircraft/Trainer", TypePrefab = MissionsManager.PrefabType.Aircraft }));
		missions.VehiclesPrep = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Append(missions.VehiclesPrep,
			new MissionsManager.VehiclePrepPrms { NamePrefabData = "Trainer", Liveries = liveries }));
		// The trainer stands 40 units along x from the viewer's glider, which sits at x 0.
		// FindMission must locate the viewer mission for Add to work.
		missions.FindMission(Mission.UniqueIdViewer).MissionObjects.Add(MsObject(1, "Trainer", prefab, "40; 1.8; 0 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "1"));
		ButtonGeneric select = Generic("OnSelectAircraft Trainer", viewer.gameObject, "OnSelectAircraft");
		// Data is rebuilt from the first existing entry plus the trainer, so any further entries
		// are dropped.
		viewer.Data = new[] { viewer.Data[0], new MenuAircraft.AircraftData { Name = "Trainer", Description = "A two-seat trainer.", Button = select } };
		for (int i = 0; i < viewer.Buttons.Length; i++)
		{
			ButtonGeneric b = viewer.Buttons[i];
			// Each button gets its back sprite at index 0 and its front at index 1. Only the
			// button at index 3 gets a label as its front.
			b.Sprites = new UIWidget[] { Add<UISprite>("Back", b.transform), i == 3 ? Label("Front", b.transform) : Add<UISprite>("Front", b.transform) };
			b.IdxFirstFrontSprite = 1;      // the state light, or the livery's name
		}
	}

	// A mission whose damage ring shows a short message (its time runs out, it fades), whose hidden damage ring fails the engine
	// silently, then whose last ring ends it.
	static void MessagesMission(MissionsManager mng)
	{
		Mission m = NewMission(mng.transform, "MSG", "Messages", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "20"));
		// The glider starts at height 300, already flying with SetInFlight 300.
		m.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 300; -250 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.SetInFlight, "300"));
		Transform cps = Obj("MSG", null).transform;
		// Glide's second argument spaces the three rings 0, 300 and 600 apart along the route.
		var cp1 = (CheckpointDamage)Cp(cps, mng.PrefabCheckpointDamage, 1, null, Glide(0f, 0f));
		// The message has three fields separated by semicolons.
		cp1.DamageMessage = "TURBULENCE;Hold the wings level.;3";
		var cp2 = (CheckpointDamage)Cp(cps, mng.PrefabCheckpointDamage, 2, cp1, Glide(0f, 300f));
		cp2.DamageType = Damageable.DamageType.Engine1;
		cp2.Visible = false;
		Cp(cps, mng.PrefabCheckpointNormal, 3, cp2, Glide(0f, 600f));
		// The checkpoint layout is registered under "Missions/" plus the mission code.
		Prefab("Missions/MSG", cps.gameObject);
		mng.Missions = Append(mng.Missions, m);
	}

	// The vehicle panel's fuel submodule: a drawer (sliding out with its tween, its button and arrow riding along) holding the fuel details.
	static void FuelDrawer(PanelGame panel)
	{
		// The search includes inactive children. Only the first module found gets the drawer, and
		// if none is found nothing is built.
		ModuleVehicleUI[] modules = panel.GetComponentsInChildren<ModuleVehicleUI>(true);
		if (modules.Length == 0) return;
		ModuleVehicleUI module = modules[0];
		// The submodule goes into the module's first UI container and is appended to its
		// SubModules.
		module.SubModules = Append(module.SubModules, FuelDrawer(module.UIContainers[0].transform));
	}

	// A fuel submodule under that parent, its refuel and transfer buttons beside their labels.
	static SubModuleFuelUI FuelDrawer(Transform parent)
	{
		var fuel = Add<SubModuleFuelUI>("FuelUI", parent);
		DrawerShelf d = fuel.FuelDrawer = Add<DrawerShelf>("FuelDrawer", fuel.transform);
		var tween = d.gameObject.AddComponent<TweenPosition>();
		tween.to = new Vector3(-220f, 0f, 0f);
		tween.duration = 0.3f;
		// The tween slides the drawer to x -220 over 0.3. It is left disabled so it does not start
		// on its own, and the drawer holds it as its Tweener.
		tween.enabled = false;
		d.Tweener = tween;
		// The extend/retract button reports to the drawer's own object.
		d.Arrows = new[] { Obj("Arrow", Button("OnExtendRetract", d.transform, d.gameObject).transform).transform };
		Transform details = Obj("Details", d.transform).transform;
		Transform refuel = Obj("Refuel", details).transform, transfer = Obj("Transfer", details).transform;
		fuel.RefuelingStatusLabel = Label("RefuelingStatus", refuel);
		fuel.RefuelingBttnLabel = Label("RefuelingBttn", refuel);
		fuel.TransferringStatusLabel = Label("TransferringStatus", transfer);
		fuel.TransferringBttnLabel = Label("TransferringBttn", transfer);
		Button("OnRequestRefuel", refuel, fuel.gameObject);
		Button("OnTransferFuel", transfer, fuel.gameObject);
		// These fields are set by reflection, so each string must exactly match a public field of
		// SubModuleFuelUI. For a mismatch GetField returns null and SetValue throws.
		foreach (string l in new[] { "EstimatedRangeTitle", "EstimatedTimeTitle", "EstimatedRangeLabel", "EstimatedTimeLabel", "InfoEstimationLabel" })
			typeof(SubModuleFuelUI).GetField(l).SetValue(fuel, Label(l, details));
		Blanks(fuel);
		return fuel;
	}
}
