/*
 * Builds the aircraft cockpit, its HUD, the game panel's aircraft modules and the cockpit screen
 * prefabs in code. CockpitPanel is the entry point. It gets the flight-controls module (building
 * it when tg is set, otherwise taking the panel's own), then adds the common, mechanical and
 * screens modules and moves their controls into the panel's UI blocks. It then registers the
 * modules on the panel, sets the "Glider" screen presets and gives a PlaneCockpit to each aircraft
 * prefab that lacks a Cockpit. Last, it calls Screens. ScreenNames is shared by every cockpit and
 * the screens display, so preset indices point into one list.
 */
using System;
using System.Linq;
using UnityEngine;

// The aircraft's cockpit and HUD (A13-A16): the plane's cockpit (sticks, pedals, levers, its hinged HUD, screen slots), the cockpit
// screens in Resources, and the game panel's aircraft modules: flight controls (TG; GG's come with the gunship), the common aircraft
// module (HUD, modes drawer), the mechanical one (engine buttons, misc drawer, HUD toggle, screen presets), the screens display.
public static partial class Scene
{
	/// <summary>
	/// The order is what the screen preset indices refer to. For example, indices {5, 6} pick
	/// "Screens/GYRO" and "Screens/HSI", and {7, 0} pick "Screens/ECAM" and "Screens/PFD".
	/// Reordering this array changes which screens every preset shows.
	/// </summary>
	static readonly string[] ScreenNames = { "Screens/PFD", "Screens/PFDTape", "Screens/NAV", "Screens/MAP", "Screens/LVL",
		"Screens/GYRO", "Screens/HSI", "Screens/ECAM" };

	// An aircraft prefab's cockpit (the menu's own aircraft has none): its HUD folds on a hinge above the captain's view;
	// two screen slots take the presets of "Glider".
	static AircraftCockpit PlaneCockpit(GameObject g)
	{
		// Every moving part is created as a child of the one "Cockpit" object, and its transform
		// is kept so the cockpit can rotate it.
		var c = g.AddComponent<AircraftCockpit>();
		Transform ct = c.CockpitTransform = Obj("Cockpit", g.transform).transform;
		c.Sticks = new[] { Obj("Stick", ct).transform };
		c.Pedals = new[] { Obj("PedalLeft", ct).transform, Obj("PedalRight", ct).transform };
		c.ThrustLevers = new[] { Obj("ThrustLever", ct).transform };
		// Lever angles are about the local x axis. The thrust lever sweeps 60 degrees, from -20 in
		// reverse to 40 at full thrust.
		c.ThrustFullAngleX = 40f;
		c.ThrustReverseAngleX = -20f;
		c.EngineButtonLevers = new[] { Obj("EngineLever", ct).transform };
		c.EngineOnAngleX = 30f;
		c.GearLever = Obj("GearLever", ct).transform;
		// The gear lever moves through 60 degrees, from -30 when up to +30 when down.
		c.GearDownAngleX = 30f;
		c.GearUpAngleX = -30f;
		c.BrakesLever = Obj("BrakesLever", ct).transform;
		c.BrakesOnAngle = 60f;
		c.BrakesAngSpeed = 120f;
		c.FlapsLever = Obj("FlapsLever", ct).transform;
		c.FlapsFullAngleX = 30f;
		c.LeversAngSpeed = 90f;
		Blanks(c, ct);
		// Two screen slots, left and right, matching the two indices that each "Glider" preset
		// lists in CockpitPanel.
		c.SlotsCockpitScreens = new[] { new Cockpit.SlotCockpitScreen { Pivot = Obj("ScreenLeft", ct).transform },
			new Cockpit.SlotCockpitScreen { Pivot = Obj("ScreenRight", ct).transform } };
		c.ScreensPrefabsNames = ScreenNames;
		c.UIScreenDMGPrefabName = "Screens/DMG";
		// The screens presets this cockpit starts from are the ones CockpitPanel stores on the
		// "Glider" vehicle prep.
		c.NamePrepPrmsUseScrPresets = "Glider";
		// This HUD lives on the aircraft prefab itself. Its widgets hang under the "HUD" object in
		// the cockpit, which the captain's slot below folds on its hinge.
		c.HUD = g.AddComponent<HeadsUpDisplay>();
		c.HUD.HUDContainer = Obj("HUD", ct, false);
		HudWidgets(c.HUD, c.HUD.HUDContainer.transform);
		// The single HUD slot is the captain's. Its pivot sits under a separate "HUDHinge" object,
		// and RetractedAngleX gives the folded angle.
		c.SlotsHUDs = new[] { new Cockpit.SlotHUD { TypePivot = Cockpit.HUDPivot.Captain, RetractedAngleX = 80f,
			Pivot = Obj("HUDPivot", Obj("HUDHinge", ct).transform).transform } };
		// The prefab must already carry a Damageable, or the next line throws. Two receivers are
		// appended: one holding only a callback name, and one that sends "OnViewDamageEffect" to
		// the aircraft object.
		var dmg = g.GetComponent<Damageable>();
		dmg.DamageEventReceivers = Append(dmg.DamageEventReceivers, new Useful.EventReceivers { CallbackFunction = "_Reserved_PanelGame_" },
			new Useful.EventReceivers { ReceiverObject = g, CallbackFunction = "OnViewDamageEffect" });
		return c;
	}

	// The HUD's widgets under its container: short tapes, the pitch ladder and the icons turning with the bank on their own parents.
	static void HudWidgets(HeadsUpDisplay hud, Transform parent)
	{
		// Fills the same tape, icon and distance fields as PfdWidgets, but here the pitch icon is
		// a bare transform and the altitude tape text is "|".
		hud.AltTape = Label("AltTape", parent, "|");
		hud.GyroTape = Label("GyroTape", Obj("Gyro", parent).transform);
		hud.PitchAngIcon = Obj("PitchAngIcon", Obj("Pitch", parent).transform).transform;
		hud.DistGndItem = Obj("DistGnd", parent);
		hud.DistGndLabel = Label("DistGndLabel", hud.DistGndItem.transform);
		hud.SpeedTapeTextMidLineIdx = hud.AltTapeTextMidLineIdx = 2;
		hud.GyroTapeTextMidLineIdx = 1;
		hud.GyroSpaceEmptyLines = 0;
		Blanks(hud, parent);
	}

	/// <summary>
	/// The tg flag chooses whether the flight-controls module is built here and added to the
	/// panel's modules, or is already on the panel and only rearranged.
	/// </summary>
	static void CockpitPanel(PanelGame panel, FollowCams cams, MissionsManager missions, bool tg)
	{
		Transform t = panel.transform;
		GameObject p = panel.gameObject;
		// When tg is false, GetModule must find an existing ModuleAircraftCtrlsUI, because its
		// containers and controls are used throughout.
		ModuleAircraftCtrlsUI ctrls = tg ? AircraftCtrls<ModuleAircraftCtrlsUI>(t) : panel.GetModule<ModuleAircraftCtrlsUI>();
		if (tg) Blanks(ctrls);
		// a throttle for each count of engines (a thumb for each engine), the VTOL's thrust ones with an engine bar each
		Transform fc = ctrls.UIContainers[0].transform;
		ctrls.ThrustJoysticks = new AxJoystick[4];
		ctrls.EngineBars = new Transform[4];
		// The first throttle is kept from the module's existing array, which must hold at least
		// one element. Slots 1 to 3 are built in the loop.
		ctrls.ThrottleJoysticks = new[] { ctrls.ThrottleJoysticks[0], null, null, null };
		// i = 0 adds only "Thrust1". i = 2 adds "Throttle3" with thumbs Engine0 to Engine2,
		// "Thrust3", and "EngineBar2" beside it.
		for (int i = 0; i < 4; i++)
		{
			if (i > 0)
			{
				AxJoystick j = ctrls.ThrottleJoysticks[i] = Joystick<AxJoystick>("ReceiveThrottleInput", Obj("Throttle" + (i + 1), fc).transform);
				j.drivenThumbs = Enumerable.Range(0, i + 1).Select(e => new AxJoystick.DrivenThumb { Thumb = Obj("Engine" + e, j.transform).transform }).ToArray();
			}
			ctrls.ThrustJoysticks[i] = Joystick<AxJoystick>("ReceiveThrottleInput", Obj("Thrust" + (i + 1), fc).transform);
			// Each engine bar is a sibling of its thrust joystick, under the same parent, so it
			// moves with that joystick when the parent is put into the Throttle block.
			ctrls.EngineBars[i] = Obj("EngineBar" + i, ctrls.ThrustJoysticks[i].transform.parent).transform;
		}

		var common = Add<ModuleAircraftCommonUI>("AircraftCommon", t);
		Transform cu = Obj("AircraftCommonUI", common.transform).transform;
		common.UIContainers = new[] { cu.gameObject };
		// Only pilot mode shows the in-person button. Autopilot and search-cam modes hide it.
		common.ModesParams = new[] { Mode(PanelGame.UIMechanism.AircraftPilot, true), Mode(PanelGame.UIMechanism.AircraftAutoPilot, false),
			Mode(PanelGame.UIMechanism.AircraftSearchCam, false) };
		common.HUD = Add<HeadsUpDisplay>("HUD", cu);
		// This copy of the HUD is a panel UI object, not part of an aircraft, so it serves as its
		// own container and gets the same widgets as the cockpit HUD.
		common.HUD.IsAircraftComponent = false;
		common.HUD.HUDContainer = common.HUD.gameObject;
		HudWidgets(common.HUD, common.HUD.transform);
		// The follow cameras are given this panel HUD as their HUD UI item.
		cams.HUDItemsUI = new[] { common.HUD.gameObject };
		// All three mode buttons send their handlers to the common module's object. They are
		// reused later as the multipurpose drawer's generic buttons.
		common.PilotModeButton = Lit("OnSwitchToPilotMode", common.gameObject);
		common.AutoPilotModeButton = Lit("OnSwitchToAutoPilotMode", common.gameObject);
		common.SearchCamModeButton = Lit("OnSwitchToSearchCamMode", common.gameObject);
		common.VectorIconSprite = Add<UISprite>("VectorIcon", cu);
		common.VectorIcon = common.VectorIconSprite.transform;
		common.ElevationIconSprite = Add<UISprite>("ElevationIcon", cu);
		common.ElevationIcon = common.ElevationIconSprite.transform;
		common.InPersonButton = Button("OnSwitchAircraftToInPerson", cu, common.gameObject).gameObject;
		common.AIFlyingMessage = Label("AIFlyingMessage", cu, "AUTOPILOT FLYING").gameObject;

		var mech = Add<ModuleMechanicalCommonUI>("MechanicalCommon", t);
		Transform mu = Obj("MechanicalUI", mech.transform).transform;
		mech.UIContainers = new[] { mu.gameObject };
		// Misc buttons and engine buttons all start under this hidden parent rather than in the
		// visible mechanical UI.
		mech.HiddenMiscButtonsParent = Obj("HiddenMiscButtons", mech.transform, false).transform;
		mech.MiscButtons = new ButtonGeneric[4];
		for (int i = 0; i < 4; i++) mech.MiscButtons[i] = Lit("MiscButton" + i, mech.HiddenMiscButtonsParent.gameObject);
		mech.EnginesButtons = new UIButtonMessage[4];
		mech.EnginesLightsON = new UISprite[4];
		mech.EnginesLightsOFF = new UISprite[4];
		for (int i = 0; i < 4; i++)
		{
			// The handlers are named with 1 to 4 ("ReceiveEngine1Input" and so on), while the
			// array index runs from 0 to 3. Each button holds its own on and off lights.
			mech.EnginesButtons[i] = Button("ReceiveEngine" + (i + 1) + "Input", mech.HiddenMiscButtonsParent, null);
			mech.EnginesLightsON[i] = Add<UISprite>("EngineOn", mech.EnginesButtons[i].transform);
			mech.EnginesLightsOFF[i] = Add<UISprite>("EngineOff", mech.EnginesButtons[i].transform);
		}
		mech.ToggleHUDButton = Button("OnToggleHUD", mu, null);
		mech.ToggleHUDLight = Add<UISprite>("HUDLight", mech.ToggleHUDButton.transform);
		// The cycle-screens button sends its handler to the mechanical module, and its label sits
		// on the button.
		mech.CycleScreensButton = Button("OnCycleCockpitScreens", mu, mech.gameObject);
		mech.CycleScreensLabel = Label("CycleScreensLabel", mech.CycleScreensButton.transform);

		var screens = Add<ModuleCommonUI>("CommonScreens", t);
		Transform su = Obj("ScreensUI", screens.transform).transform;
		screens.UIContainers = new[] { su.gameObject };
		HUDScreensDisplay display = screens.ScreensDisplay = Add<HUDScreensDisplay>("ScreensDisplay", su);
		// Aircraft get the full screen list. Vehicles and people share a single one-element array
		// with only "Screens/LVL".
		display.AircraftScreensPrefabsNames = ScreenNames;
		display.VehicleScreensPrefabsNames = display.PersonScreensPrefabsNames = new[] { "Screens/LVL" };
		display.Pivot = Obj("ScreensPivot", display.transform).transform;
		display.ScreensLabel = Label("ScreensLabel", display.transform);
		Button("OnSwitchToNextScreen", display.transform, display.gameObject);

		// The panel's blocks the aircraft UI shows and hides, holding their controls.
		panel.UIBlocks = new GameObject[(int)PanelGame.UIBlock.TransferCargo + 1];
		// Every block except _Switch_ gets a "Block"+name object, so that slot stays null. Blocks
		// up to FlapsOrVTOL, plus AuxBrakes, go under the flight-controls container; the rest go
		// under the panel.
		foreach (PanelGame.UIBlock b in Enum.GetValues(typeof(PanelGame.UIBlock)))
			if (b != PanelGame.UIBlock._Switch_) panel.UIBlocks[(int)b] = Obj("Block" + b, b <= PanelGame.UIBlock.FlapsOrVTOL || b == PanelGame.UIBlock.AuxBrakes ? ctrls.UIContainers[0].transform : t);
		Block(panel, PanelGame.UIBlock.RollPitch, ctrls.RollPitchJoystick, ctrls.HideShowRollPitchLabel.transform.parent);
		Block(panel, PanelGame.UIBlock.Yaw, ctrls.YawJoystick);
		Block(panel, PanelGame.UIBlock.Throttle, ctrls.ThrottleLabel);
		// Moves the parent of every throttle and thrust joystick, the first kept throttle
		// included, so each stick goes with the objects beside it such as its engine bar.
		foreach (AxJoystick j in ctrls.ThrottleJoysticks.Concat(ctrls.ThrustJoysticks)) Block(panel, PanelGame.UIBlock.Throttle, j.transform.parent);
		Block(panel, PanelGame.UIBlock.Brakes, ctrls.BrakesButton);
		Block(panel, PanelGame.UIBlock.AutoBrakes, ctrls.AutoBrakesButton, ctrls.AutoBrakesLight);
		Block(panel, PanelGame.UIBlock.Reverse, ctrls.ReversersButton, ctrls.ReversersLight);
		Block(panel, PanelGame.UIBlock.LandingGear, ctrls.GearButton, ctrls.GearDownSprite, ctrls.GearUnlockSprite);
		Block(panel, PanelGame.UIBlock.FlapsOrVTOL, ctrls.FlapsContainer.transform, ctrls.VTOLThrustButton, ctrls.ThrustAngleJoystick.transform.parent);
		// After the flaps container and VTOL button move into their block, their labels and light
		// are put under their own buttons, so they show and hide with them.
		ctrls.FlapsLabel.transform.SetParent(ctrls.FlapsContainer.transform, false);
		ctrls.FlapsDecreaseLabel.transform.SetParent(ctrls.FlapsDecreaseButton.transform, false);
		ctrls.FlapsIncreaseLabel.transform.SetParent(ctrls.FlapsIncreaseButton.transform, false);
		ctrls.VTOLThrustLight.transform.SetParent(ctrls.VTOLThrustButton.transform, false);
		Block(panel, PanelGame.UIBlock.AuxBrakes, ctrls.AuxBrakesButton);
		Block(panel, PanelGame.UIBlock.Cams, Button("OnNextCamera", t, p), panel.CamLabel);

		// The misc items: engine buttons and the craft's misc buttons go on their panel, beside the drawer that extends it.
		Transform misc = panel.UIBlocks[(int)PanelGame.UIBlock.MiscItems].transform;
		// The drawer tween starts disabled and reports its end to the panel object through
		// "OnDrawerTweenComplete".
		mech.MiscDrawer = Add<TweenPosition>("MiscDrawer", misc);
		mech.MiscDrawer.enabled = false;
		mech.MiscDrawer.eventReceiver = p;
		mech.MiscDrawer.callWhenFinished = "OnDrawerTweenComplete";
		Button("OnExtendRetractMisc", mech.MiscDrawer.transform, mech.gameObject);
		// The draggable misc panel gets its own UIPanel on the same object.
		mech.MiscItemsPanel = Add<UIDraggablePanel>("MiscItems", misc);
		mech.MiscItemsPanel.gameObject.AddComponent<UIPanel>();
		Blanks(mech, mu);

		// The multipurpose drawer: shelves for cargo, modes and hook, each a drawer whose buttons show while it is extended.
		var drawer = Add<MultiDrawerShelves>("MultiDrawer", panel.UIBlocks[(int)PanelGame.UIBlock.MultiDrawer].transform);
		drawer.BackShadow = Obj("BackShadow", drawer.transform, false).transform;
		// Reuses the three mode buttons from the common module.
		drawer.GenericBttns = new[] { common.PilotModeButton, common.AutoPilotModeButton, common.SearchCamModeButton };
		// Builds three shelves, in the order Cargo, Modes, Hook.
		drawer.Shelves = Array.ConvertAll(new[] { MultiDrawerShelves.ShelfType.Cargo, MultiDrawerShelves.ShelfType.Modes, MultiDrawerShelves.ShelfType.Hook },
			type => Shelf(type, drawer));
		common.MultipurposeDrawer = drawer;
		Blanks(common, cu);

		// With tg, the flight-controls module built here is registered first. Otherwise it is
		// already among the panel's modules.
		panel.Modules = Append(panel.Modules, tg ? new ModuleGameUI[] { ctrls, common, mech, screens } : new ModuleGameUI[] { common, mech, screens });
		// Two captain presets for "Glider": GYRO and HSI, which is in use, and ECAM with PFD. The
		// indices refer to ScreenNames.
		missions.FindVehiclePrep("Glider").ScreensPresets = new[] {
			new Cockpit.ScreensPreset { PivotType = Cockpit.HUDPivot.Captain, Indices = new[] { 5, 6 }, InUse = true },
			new Cockpit.ScreensPreset { PivotType = Cockpit.HUDPivot.Captain, Indices = new[] { 7, 0 } } };
		foreach (MissionsManager.PrefabData d in missions.Prefabs)
		{
			// Only prefabs typed as Aircraft are loaded. One that already has a Cockpit keeps it,
			// and any other must carry CamViews, whose Cockpit is then set.
			var g = d.TypePrefab == MissionsManager.PrefabType.Aircraft ? Resources.Load<GameObject>(d.AssetName) : null;
			if (g != null && g.GetComponent<Cockpit>() == null) g.GetComponent<CamViews>().Cockpit = PlaneCockpit(g);
		}
		// The marker is added only when the manager has none yet.
		if (missions.MarkerCP == null) MarkerCP(missions);
		Screens();
	}

	static ModuleAircraftCommonUI.ModeParams Mode(PanelGame.UIMechanism mechanism, bool inPerson)
	{
		// HideShelfTypes is given an empty array rather than left null.
		return new ModuleAircraftCommonUI.ModeParams { UIMechanism = mechanism, ShowInPersonButton = inPerson, HideShelfTypes = new MultiDrawerShelves.ShelfType[0] };
	}

	// A generic button with a back sprite and a front lamp reading "ON" while lit.
	static ButtonGeneric Lit(string name, GameObject target)
	{
		// The name is sent as the message only when it starts with "On". For example,
		// "OnSwitchToPilotMode" is sent, while "MiscButton0" gets an empty message.
		ButtonGeneric b = Generic(name, target, name.StartsWith("On") ? name : "");
		UILabel lamp = Label("Lamp", b.transform, "ON");
		// The "ON" lamp starts disabled. As sprite index 1 it is the button's first front sprite,
		// after the back sprite at 0.
		lamp.enabled = false;
		b.Sprites = new UIWidget[] { Add<UISprite>("Back", b.transform), lamp };
		b.IdxFirstFrontSprite = 1;
		return b;
	}

	static void Block(PanelGame panel, PanelGame.UIBlock block, params Component[] items)
	{
		// worldPositionStays is false, so each item keeps its local position, rotation and scale
		// under its new block.
		foreach (Component c in items) c.transform.SetParent(panel.UIBlocks[(int)block].transform, false);
	}

	static MultiDrawerShelves.ShelfData Shelf(MultiDrawerShelves.ShelfType type, MultiDrawerShelves drawer)
	{
		var shelf = Add<DrawerShelf>("Shelf" + type, drawer.transform, false);
		shelf.Tweener = shelf.gameObject.AddComponent<TweenPosition>();
		shelf.Tweener.enabled = false;
		// The shelf's button carries its type in the message, for example "OnExtendRetractShelf
		// Cargo", and sends it to the drawer.
		Button("OnExtendRetractShelf", shelf.transform, drawer.gameObject, "OnExtendRetractShelf " + type);
		Transform buttons = Obj("Buttons", shelf.transform).transform;
		return new MultiDrawerShelves.ShelfData { TypeShelf = type, Drawer = shelf, ContainerBack = Obj("Back", buttons).transform,
			ContainerFrame = Obj("Frame", buttons).transform, FixedBttns = new ButtonGeneric[0] };
	}

	// GG's manager has no map marker of its own (TG's map editing makes it): the one the screens' maps show.
	static void MarkerCP(MissionsManager mng)
	{
		mng.MarkerCP = Add<CheckpointTrigger>("MarkerCP", mng.transform);
		// A trigger checkpoint of the map-marker kind under the manager's transform.
		mng.MarkerCP.TypeCheckpoint = Checkpoint.CheckType.Trigger;
		mng.MarkerCP.Trigger = CheckpointTrigger.TriggerType.MapMarker;
	}

	// The cockpit screens, registered in Resources under their names; every map mark is one sprite.
	static void Screens()
	{
		// One "ScreenMark" sprite asset serves every marker prefab slot on the NAV and MAP
		// screens.
		GameObject mark = Asset(Add<UISprite>("ScreenMark", null).gameObject);

		var pfd = Obj("PFD", null).AddComponent<ScreenPFDCompass>();
		PfdWidgets(pfd);
		// Every screen is registered under the same name that ScreenNames, or
		// UIScreenDMGPrefabName for "Screens/DMG", uses to find it.
		Prefab("Screens/PFD", pfd.gameObject);
		var tape = Obj("PFDTape", null).AddComponent<ScreenPFDTape>();
		tape.HeadingTape = Label("HeadingTape", Obj("Heading", tape.transform).transform);
		// Three heading value labels, created under the heading tape's parent.
		tape.HeadingValLabels = Labels("Heading", tape.HeadingTape.transform.parent, 3);
		PfdWidgets(tape);
		Prefab("Screens/PFDTape", tape.gameObject);

		var nav = Obj("NAV", null).AddComponent<ScreenNAV>();
		nav.HeadingValLabels = Labels("Heading", nav.transform, 3);
		nav.ItemsScale = 0.02f;
		nav.PrefabAircraft = nav.PrefabVehicle = nav.PrefabCheckpoint = nav.PrefabRunway = mark;
		Blanks(nav);
		Prefab("Screens/NAV", nav.gameObject);

		var map = Obj("MAP", null).AddComponent<ScreenMAP>();
		map.Map = Add<MapDisplay>("Map", map.transform, false);
		map.Map.ContainerZoom = Obj("Zoom", map.Map.transform).transform;
		map.Map.ContainerMove = Obj("Move", map.Map.ContainerZoom).transform;
		map.Map.PrefabAircraft = map.Map.PrefabVehicle = map.Map.PrefabPerson = map.Map.PrefabCheckpoint = map.Map.PrefabExclZone = mark;
		Prefab("Screens/MAP", map.gameObject);

		var lvl = Obj("LVL", null).AddComponent<ScreenLVL>();
		lvl.ProgressDescrLabels = Labels("ProgressDescr", lvl.transform, 3);
		lvl.ProgressValLabels = Labels("ProgressVal", lvl.transform, 3);
		Prefab("Screens/LVL", lvl.gameObject);

		var gyro = Obj("GYRO", null).AddComponent<ScreenGYRO>();
		gyro.GyroTape = Label("GyroTape", gyro.transform, "|");
		gyro.GyroTapeTextMidLineIdx = 1;
		Blanks(gyro);
		Prefab("Screens/GYRO", gyro.gameObject);

		var hsi = Obj("HSI", null).AddComponent<ScreenHSI>();
		Blanks(hsi);
		Prefab("Screens/HSI", hsi.gameObject);

		var ecam = Obj("ECAM", null).AddComponent<ScreenECAM>();
		Transform et = ecam.transform;
		// Engines 1 to 4 each get a power needle, label and dial, an NPRPM label, and a
		// temperature needle and label.
		ecam.EnginesDispPrms = Enumerable.Range(1, 4).Select(e => new ScreenECAM.EngineDisplayParams { PowerNeedle = Obj("PowerNeedle" + e, et).transform,
			PowerLabel = Label("Power" + e, et), PowerBackDial = Add<UISprite>("PowerDial" + e, et), NPRPMLabel = Label("NPRPM" + e, et),
			TempNeedle = Obj("TempNeedle" + e, et).transform, TempLabel = Label("Temperature" + e, et) }).ToArray();
		// Both needles run to -240 degrees at full power or maximum temperature.
		ecam.PowerNeedleFullAngle = -240f;
		ecam.TempNeedleMaxAngle = -240f;
		ecam.ONColor = Color.green;
		ecam.OFFColor = Color.white;
		Blanks(ecam);
		Prefab("Screens/ECAM", ecam.gameObject);

		var dmg = Obj("DMG", null).AddComponent<ScreenDMG>();
		// Four damage views, each a sprite named after its damage type, for example "LeftWing".
		dmg.ViewParts = Array.ConvertAll(new[] { Damageable.DamageType.Engine1, Damageable.DamageType.LeftWing, Damageable.DamageType.RightWing,
			Damageable.DamageType.Tail }, d => new ScreenDMG.ViewDamagedPart { DmgType = d, PartWidget = Add<UISprite>(d.ToString(), dmg.transform) });
		dmg.HealthyColor = Color.green;
		dmg.DamagedColor = Color.red;
		Prefab("Screens/DMG", dmg.gameObject);
	}

	static void PfdWidgets(ScreenPFD pfd)
	{
		// Fills the same fields as HudWidgets on a cockpit screen, but the altitude tape text is
		// "-" and the pitch icon is a sprite.
		pfd.AltTape = Label("AltTape", pfd.transform, "-");
		pfd.GyroTape = Label("GyroTape", Obj("Gyro", pfd.transform).transform);
		pfd.PitchAngIcon = Add<UISprite>("PitchAngIcon", Obj("Pitch", pfd.transform).transform);
		pfd.SpeedTapeTextMidLineIdx = pfd.AltTapeTextMidLineIdx = 2;
		pfd.GyroTapeTextMidLineIdx = 1;
		pfd.GyroSpaceEmptyLines = 0;
		Blanks(pfd);
	}
}
