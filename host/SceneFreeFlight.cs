/*
 * Fills TG's free-flight menu and the map's editing tools. FreeFlight first sets the trainer's
 * prep, adds unlocks with their costs, gives the Glider prefab a paintable body material, and adds
 * the glider and the pilot to the free-flight mission. It registers weather preset 9 on both the
 * missions manager and the TimeWeatherManager. It then builds the item lists, six parameter
 * containers, the custom items and the colour editor, and ends by calling MapEditing. FFItem,
 * Custom and WeatherDrag each create a button with a message and its lock or highlight. P and
 * AircraftParams build the parameter arrays that items carry.
 */
using UnityEngine;
using static MenuFreeFlight;

// TG's free flight: the menu's items (aircraft, the five vehicles, island, airport and northern island start, the time-of-day preset,
// the autopilot system, custom items), each a button with its highlight and lock; the parameters panel with a container per kind and the colour editor.
// Locked items have their unlock and price; the mission keeps the aircraft and the pilot in person; a weather preset the flight fills.
public static partial class Scene
{
	static void FreeFlight(UIManagerTG m, GameObject world)
	{
		MissionsManager mng = m.MissionsMng;
		MenuFreeFlight f = m.FreeFlightMenu;
		GameObject r = f.gameObject;
		Transform t = f.transform;

		MissionsManager.VehiclePrepPrms trainer = mng.FindVehiclePrep("Trainer");
		trainer.PivotAboveGnd = 1.8f;
		// Motion parameter for the trainer prep: the string "180".
		trainer.SetInMotionParams = "180";
		// The two arrays are parallel: vehicles[i] is the unlock id and names[i] its button text,
		// for example "Truck8x8" shows as "8X8".
		string[] vehicles = { "Truck", "Tractor", "APC", "Truck8x8", "Bowser" }, names = { "4X4 TRUCK", "TRACTOR", "APC", "8X8", "FUEL BOWSER" };
		// The ids must match the items: "Trainer" is the locked trainer's unlock id, and
		// "FF-AUTOPILOT" is the autopilot custom item's. Each vehicle is unlocked under its own
		// name for 250.
		mng.Unlocks = Append(mng.Unlocks, new UnlockAcquisition { Description = "Trainer", UniqueId = "Trainer", Cost = 400 },
			new UnlockAcquisition { Description = "Autopilot", UniqueId = "FF-AUTOPILOT", Cost = 150 });
		foreach (string v in vehicles) mng.Unlocks = Append(mng.Unlocks, new UnlockAcquisition { Description = v, UniqueId = v, Cost = 250 });
		GameObject glider = Resources.Load<GameObject>("Aircraft/Glider");    // its body is the part the custom colour paints
		// The Glider prefab must have a "Fuselage" child and a MatIllumOcc component. The new
		// renderer and its material are also added to the occluded parts.
		var body = glider.transform.Find("Fuselage").gameObject.AddComponent<MeshRenderer>();
		body.sharedMaterial = new Material { name = "GliderBody" };
		glider.GetComponent<MatIllumOcc>().OccludedParts.Add(new MatIllumOcc.Occluded { SharedMaterial = body.sharedMaterial, AffectedRenderers = new Renderer[] { body } });
		Mission ff = mng.FindMission(Mission.UniqueIdFreeFlight);
		// The glider starts 500 up, user controlled. The pilot is created only when the in-person
		// unlock is held.
		ff.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 500; 0 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0"));
		ff.MissionObjects.Add(MsObject(1, "Pilot", mng.FindPrefabIdx("Person"), "30; 0.2; -900 | 0; 0; 0", Mission.MsTypeParam.CreateIfUnlocked, mng.InPersonUnlockId, Mission.MsTypeParam.UserControlled, "1"));
		// The same id, 9, is set on the manager and on the new weather preset, which links the
		// two.
		mng.FreeFlightWeatherPresetId = 9;
		world.transform.Find("TimeWeatherManager").GetComponent<TimeWeatherManager>().WeatherPresets.Add(new TimeWeatherManager.WeatherPreset { Description = "Free flight", UniqueId = 9 });

		Transform ac = Obj("Aircraft", t).transform, vh = Obj("Vehicles", t).transform, loc = Obj("StartLocations", t).transform;
		// Each item gets its own array from AircraftParams. The glider is unlocked and the trainer
		// is locked.
		f.AircraftItems = new[] { FFItem<AircraftItem>("OnSelectAircraft", "GLIDER", "Glider", ac, r, false, AircraftParams()),
			FFItem<AircraftItem>("OnSelectAircraft", "TRAINER", "Trainer", ac, r, true, AircraftParams()) };
		f.AircraftItems[0].Stats = "A light glider. / Cruise 150 km/h";
		f.AircraftItems[1].Stats = "A two-seat trainer. / Cruise 180 km/h";
		f.MarkerStartAircraft = Label("MarkerStartAircraft", ac, "STARTS").transform;
		f.VehicleItems = new VehicleItem[5];
		// All five vehicles are locked and take only the default location parameter.
		for (int i = 0; i < 5; i++) f.VehicleItems[i] = FFItem<VehicleItem>("OnSelectVehicle", names[i], vehicles[i], vh, r, true, P(FFParamType.LocationDefault));
		f.InPersonNote = Label("InPersonNote", vh, "PLAY THE IN-PERSON MISSION TO USE VEHICLES").gameObject;
		// The island starts use an in-flight location with "999", the same value as the "ANY SIDE"
		// item. The airport uses runway "1", the same as "RUNWAY MAIN".
		f.StartLocItems = new[] { FFItem<StartLocItem>("OnSelectStartLoc", "ISLAND", "ISLAND", loc, r, false, P(FFParamType.LocationInFlight, "999")),
			FFItem<StartLocItem>("OnSelectStartLoc", "AIRPORT", "AIRPORT", loc, r, false, P(FFParamType.LocationRunway, "1")),
			FFItem<StartLocItem>("OnSelectStartLoc", "NORTH ISLAND", "ISLAND-NORTH", loc, r, true, P(FFParamType.LocationInFlight, "999")) };
		// Only the island and the north island are given the Island location type.
		f.StartLocItems[0].LocType = f.StartLocItems[2].LocType = StartLocType.Island;
		f.HighlightStartLoc = Label("HighlightStartLoc", loc, "CHOSEN").transform;
		// A single time-of-day item carrying wind strength, wind direction and lightning
		// frequency, the last set to "0".
		f.TimeOfDayItems = new[] { FFItem<TimeOfDayItem>("OnSelectTimeOfDay", "DAY", "", t, r, false,
			P(FFParamType.PresetWindStrength), P(FFParamType.PresetWindDirection), P(FFParamType.PresetLightningFrequency, "0")) };
		f.HighlightTimeOfDay = Label("HighlightTimeOfDay", t, "CHOSEN").transform;
		f.SystemItems = new[] { FFItem<ConfigurableItem>("OnSelectAutoSys", "AUTO SYSTEMS", "", t, r, false, P(FFParamType.ItemAutoPilot)) };

		f.ParamsCrtName = Label("ParamsCrtName", Obj("Params", t).transform);
		Transform p = f.ParamsCrtName.transform.parent;
		Button("OnCloseConfigurableParams", p, r);
		f.ParamsContainers = new ParamsContainer[6];
		// Container order sets the indices used below: 0 aircraft, 1 vehicle, 2 start location, 3
		// time, 4 colour, 5 systems.
		for (int i = 0; i < 6; i++)
			f.ParamsContainers[i] = new ParamsContainer { Container = Obj(new[] { "AircraftParams", "VehicleParams", "StartLocParams", "TimeParams", "ColorParams", "SystemParams" }[i], p) };
		Transform acP = f.ParamsContainers[0].Container.transform, vhP = f.ParamsContainers[1].Container.transform;
		Transform locP = f.ParamsContainers[2].Container.transform, timeP = f.ParamsContainers[3].Container.transform;
		f.ParamsContainers[0].StatsValues = Label("Stats", acP);
		f.ParamsContainers[1].StatsValues = Label("Stats", vhP);
		// The three aircraft-usage buttons share one handler and differ only in the text after it.
		// The vehicle-usage buttons work the same way.
		f.AircraftStartWith = Button("OnAircraftUsage", acP, r, "OnAircraftUsage START WITH").GetComponent<UIButton>();
		f.AircraftParked = Button("OnAircraftUsage", acP, r, "OnAircraftUsage PARKED").GetComponent<UIButton>();
		f.AircraftParkedLabel = Label("Label", f.AircraftParked.transform);
		f.AircraftNotUsed = Button("OnAircraftUsage", acP, r, "OnAircraftUsage NOT USED").GetComponent<UIButton>();
		f.HighlightAircraftUsage = Label("HighlightAircraftUsage", acP, "CHOSEN").transform;
		Button("OnModifyColor", acP, r);
		f.VehicleInsideAircraft = Button("OnVehicleUsage", vhP, r, "OnVehicleUsage INSIDE AIRCRAFT").GetComponent<UIButton>();
		f.VehicleParked = Button("OnVehicleUsage", vhP, r, "OnVehicleUsage PARKED").GetComponent<UIButton>();
		f.VehicleParkedLabel = Label("Label", f.VehicleParked.transform);
		f.VehicleNotUsed = Button("OnVehicleUsage", vhP, r, "OnVehicleUsage NOT USED").GetComponent<UIButton>();
		f.HighlightVehicleUsage = Label("HighlightVehicleUsage", vhP, "CHOSEN").transform;
		f.FirstRunwayBttnsContainer = Obj("Runways", locP).transform;
		f.EpilepsyNote = Label("EpilepsyNote", timeP, "LIGHTNING FLASHES ON SCREEN").gameObject;

		// Two shared highlights: one for the runway group and one for the in-flight group. Giving
		// an item a shared highlight also sets PreventUncheck, so one of each group stays chosen.
		GameObject onRunway = Label("Highlight", locP, "CHOSEN").gameObject, fromIsland = Label("Highlight", locP, "CHOSEN").gameObject;
		f.CustomItems = new[] {
			Custom("COLOR", "FF-COLOR", FFParamType.ItemColor, acP, r),
			Custom("SEARCH CAMERA", "FF-SEARCH-CAMERA", FFParamType.ItemSearchCamera, acP, r),
			Custom("CARGO HOOK", "FF-CARGO-HOOK", FFParamType.ItemCargoHook, acP, r),
			Custom("AUTOPILOT", "FF-AUTOPILOT", FFParamType.ItemAutoPilot, f.ParamsContainers[5].Container.transform, r, true),
			Custom("RUNWAY MAIN", "1", FFParamType.LocationRunway, f.FirstRunwayBttnsContainer, r, false, onRunway),
			Custom("RUNWAY BACK", "-1", FFParamType.LocationRunway, f.FirstRunwayBttnsContainer, r, false, onRunway),
			Custom("APPROACH MAIN", "10", FFParamType.LocationRunway, f.FirstRunwayBttnsContainer, r, false, onRunway),
			Custom("STANDS", "Stands", FFParamType.LocationRunway, locP, r, false, onRunway),
			Custom("HIGH ABOVE", "HighAbove", FFParamType.LocationRunway, locP, r, false, onRunway),
			Custom("FROM EAST", "90", FFParamType.LocationInFlight, locP, r, false, fromIsland),
			Custom("ANY SIDE", "999", FFParamType.LocationInFlight, locP, r, false, fromIsland),
			WeatherDrag("OnWindStrength", FFParamType.PresetWindStrength, timeP, r),
			WeatherDrag("OnWindDirection", FFParamType.PresetWindDirection, timeP, r),
			WeatherDrag("OnLightningFreq", FFParamType.PresetLightningFrequency, timeP, r) };
		// Index 0 is the colour item, so the custom colour is used by default. Reordering the list
		// moves this flag to another item.
		f.CustomItems[0].ToUseByDefault = true;

		Transform colorP = f.ParamsContainers[4].Container.transform;
		// The colour item carries no parameters. Its values come from the four sliders.
		f.ColorItem = new CustomColorItem { Name = "COLOR", Params = new FFParam[0] };
		f.ColorHueSlider = Slider("OnColorHueChange", colorP, r);
		f.ColorSatSlider = Slider("OnColorSatChange", colorP, r);
		f.ColorBrightSlider = Slider("OnColorBrightChange", colorP, r);
		f.ColorGlossSlider = Slider("OnColorGlossChange", colorP, r);
		f.ColorHueNumeric = Label("Hue", colorP);
		f.ColorSatNumeric = Label("Saturation", colorP);
		f.ColorBrightNumeric = Label("Brightness", colorP);
		f.ColorGlossNumeric = Label("Gloss", colorP);
		f.ColorPreview = Add<UISprite>("Preview", colorP);
		f.ColorGlossPreview = Add<UISprite>("GlossPreview", colorP);
		Button("OnBackFromModifyColor", colorP, r);
		Blanks(f);
		// The map tools are built last.
		MapEditing(m);
	}

	// The map's editing tools (MapInteract on the map of the map menu, opened from the free-flight pause): the marker, a landing
	// runway and free waypoints, each set by a tool checkbox then a tap on the map's drag area; the marker checkpoint and the prefabs.
	static void MapEditing(UIManagerTG m)
	{
		MissionsManager mng = m.MissionsMng;
		// Unlike CockpitPanel, which checks MarkerCP for null first, this call always adds a
		// marker.
		MarkerCP(mng);
		mng.PrefabCheckpointFree = Asset(Flag<CheckpointFree>("CheckpointFree").gameObject);
		mng.PrefabRouteFinishLandingSlow = Asset(Obj("RouteFinishLandingSlow", null));

		// The cast throws if the map menu is not a MenuMap.
		MapDisplay map = ((MenuMap)m.MapMenu).Map;
		GameObject g = map.gameObject;
		Transform t = map.transform;
		// The checkbox that opens the map sits on the free-flight pause buttons.
		Checkbox("OnActivateMap", m.PauseFreeFlightBttns.transform, m.gameObject, m.PauseFreeFlightBttns.transform);
		MapInteract mi = map.Interact = g.AddComponent<MapInteract>();
		mi.Map = map;
		// Two drag areas, one for panning the map and one for moving the current point. Both send
		// their handler name to the map object.
		Add<AxSimpleDrag>("OnPaning", t).Receiver = new Useful.EventReceivers { ReceiverObject = g, CallbackFunction = "OnPaning" };
		Add<AxSimpleDrag>("OnCrtPointPaning", t).Receiver = new Useful.EventReceivers { ReceiverObject = g, CallbackFunction = "OnCrtPointPaning" };
		mi.FocusPlayerLabel = Label("Label", Button("OnFocusControllable", t, g).transform);
		Button("OnFocusIsland", t, g);
		mi.FocusMarkerBttn = Button("OnFocusMarker", t, g).GetComponent<UIButton>();
		mi.FocusOtherBttn = Button("OnFocusOther", t, g).GetComponent<UIButton>();
		Transform tools = Obj("Tools", t).transform;
		Checkbox("OnSetMarker", tools, g, tools);
		// The landing-runway and add-point checkboxes each get a UIButton added, and that button
		// is what MapInteract keeps.
		mi.SetLndgRunwayBttn = Checkbox("OnSetLandingRunway", tools, g, tools).gameObject.AddComponent<UIButton>();
		mi.AddPointBttn = Checkbox("OnAddPoint", tools, g, tools).gameObject.AddComponent<UIButton>();
		mi.RemMarkerBttn = Button("OnRemoveMarker", t, g).GetComponent<UIButton>();
		mi.RemLndgRunwayBttn = Button("OnRemoveLandingRunway", t, g).GetComponent<UIButton>();
		mi.RemCrtPointBttn = Button("OnRemoveCrtPoint", t, g).GetComponent<UIButton>();
		mi.PrevCrtPointBttn = Button("OnPrevCrtPoint", t, g).GetComponent<UIButton>();
		mi.NextCrtPointBttn = Button("OnNextCrtPoint", t, g).GetComponent<UIButton>();
		mi.CrtPointLabel = Label("CrtPoint", t);
		mi.MoveCrtPointInfoLabel = Label("MoveCrtPointInfo", t, "DRAG TO MOVE THE POINT");
		map.Compass = Obj("Compass", map.ContainerMove).transform;
		map.Direction = Obj("Direction", map.Compass).transform;
		map.DirToMarker = Obj("DirToMarker", map.Compass).transform;
		map.DistScales = new Transform[6];
		// Six distance-scale objects, "DistScale0" to "DistScale5".
		for (int i = 0; i < 6; i++) map.DistScales[i] = Obj("DistScale" + i, t).transform;
		// Sets public MapDisplay fields by name through reflection. Substring(6) drops "Prefab",
		// so "PrefabVehicle" gets an asset named "MapVehicle". A name with no such public field
		// makes GetField return null and SetValue throw.
		foreach (string prefab in new[] { "PrefabVehicle", "PrefabPerson", "PrefabRunwayDir", "PrefabHighlight", "PrefabExclZone" })
			typeof(MapDisplay).GetField(prefab).SetValue(map, Asset(Add<UISprite>("Map" + prefab.Substring(6), null).gameObject));
	}

	static FFParam[] AircraftParams()
	{
		// A new array on every call, so no two items share one.
		return new[] { P(FFParamType.LocationDefault), P(FFParamType.ItemColor), P(FFParamType.ItemSearchCamera), P(FFParamType.ItemCargoHook) };
	}

	/// <summary>
	/// The value defaults to an empty string, as for location and item parameters that need none.
	/// </summary>
	static FFParam P(FFParamType type, string value = "")
	{
		return new FFParam { PType = type, PValue = value };
	}

	// A menu item: its button named after the handler and the item, a lock with its label, a highlight for the controllables in use.
	static T FFItem<T>(string handler, string name, string unlockId, Transform parent, GameObject menu, bool locked, params FFParam[] prms) where T : ConfigurableItem, new()
	{
		var item = new T { Name = name, UnlockId = unlockId, Params = prms };
		// The button's message is the handler, a space and the name, for example "OnSelectAircraft
		// GLIDER".
		item.Button = Button(handler, parent, menu, handler + " " + name);
		if (locked) item.Lock = Label("Lock", item.Button.transform, "LOCKED").gameObject;
		// Only ControllableItem types get the "IN USE" highlight.
		if (item is ControllableItem c)
		{
			c.Highlight = Obj("Highlight", item.Button.transform, false);
			Label("Text", c.Highlight.transform, "IN USE");
		}
		return item;
	}

	// A custom item: a checkable button with its own highlight, or one of a group sharing a highlight (one chosen at a time).
	static CustomItem Custom(string name, string unlockId, FFParamType type, Transform parent, GameObject menu, bool locked = false, GameObject shared = null)
	{
		// Items that share a highlight cannot be unchecked. Items without one get their own "ON"
		// label as their highlight.
		var c = new CustomItem { Name = name, UnlockId = unlockId, ItemType = type, PreventUncheck = shared != null };
		c.Button = Button("OnSelectCustomItem", parent, menu, "OnSelectCustomItem " + name);
		Label("Label", c.Button.transform, name);
		if (locked) c.Lock = Label("Lock", c.Button.transform, "LOCKED").gameObject;
		c.Highlight = shared ?? Label("Highlight", c.Button.transform, "ON").gameObject;
		return c;
	}

	// A weather control: a drag area sending its handler, its bar a sprite.
	static CustomItem WeatherDrag(string handler, FFParamType type, Transform parent, GameObject menu)
	{
		// The handler name doubles as the item's name, and there is no unlock id. The drag sends
		// that handler to the menu, and the bar sprite serves as the highlight.
		var c = new CustomItem { Name = handler, UnlockId = "", ItemType = type, ValueSlider = true };
		c.Button = Button("OnSelectCustomItem", parent, menu, handler);
		var drag = c.Button.gameObject.AddComponent<AxSimpleDrag>();
		drag.Receiver = new Useful.EventReceivers { ReceiverObject = menu, CallbackFunction = handler };
		c.Highlight = Add<UISprite>("Bar", c.Button.transform).gameObject;
		return c;
	}
}
