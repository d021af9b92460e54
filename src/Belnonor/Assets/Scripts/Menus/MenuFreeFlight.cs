/*
 * Builds a free-flight session from the player's menu choices and turns them into placement data
 * for the mission. The choices cover up to two aircraft (one starting, one parked), vehicles and
 * where each one waits, a start location, a time-of-day and weather preset, custom items and a
 * paint colour. OneTimeInit must run before the first OnEnable, because OnEnable uses the manager,
 * the usedAircraft list and the cached highlight scales. Button handlers keep the selected items'
 * FFParam values, highlights and the parameters panel (ShowConfigurableParams) in step.
 * PrepareFreeFlightMission converts the choices into positions and rotations, decides which
 * vehicles ride in the cargo bay, and hands everything to the Mission.
 */
using zalnerel;
using zalnerel.Actions;
using zalnerel.FlightCore;
using UnityEngine;

public class MenuFreeFlight : MenuBaseMain {
    // Must match "VehicleItems" indices
    private const int Idx4x4 = 0;
    private const int IdxFlatbed = 1;
    private const int IdxAPC = 2;
    private const int Idx8x8 = 3;
    private const int IdxFuelTruck = 4;

    /// <summary>
    /// Both vehicle loops in PrepareFreeFlightMission index VehicleItems[0..4] directly, so the
    /// array needs at least this many entries.
    /// </summary>
    private const int TotalNumVehicles = 5;

    /// <summary>
    /// Start-location param values for airport stands with engines running and for a spawn high
    /// above the airport. Any other value that is not a runway number means stands with engines
    /// off.
    /// </summary>
    private static readonly string StartLocStandsEngON = "StandsEngON";
    private static readonly string StartLocHighAbove = "HighAbove";

    public UICheckbox MenuCheckbox;

    /// <summary>
    /// Height added above the first point of the approach path when the start is a runway approach.
    /// </summary>
    public float ApproachAddedAltitude = 400f;

    [Space(5)]
    public UILabel ParamsCrtName;

    public ParamsContainer[] ParamsContainers;

    /// Controllable
    [Space(5)]
    public AircraftItem[] AircraftItems;
    [Space(3)]
    public UIButton AircraftStartWith;
    public UIButton AircraftParked;
    public UILabel AircraftParkedLabel;
    public UIButton AircraftNotUsed;
    public Transform HighlightAircraftUsage;
    public Transform MarkerStartAircraft;

    [Space(5)]
    public VehicleItem[] VehicleItems;
    [Space(3)]
    public UIButton VehicleInsideAircraft;
    public UIButton VehicleParked;
    public UILabel VehicleParkedLabel;
    public UIButton VehicleNotUsed;
    public Transform HighlightVehicleUsage;

    /// Context
    [Space(5)]
    public StartLocItem[] StartLocItems;
    [Space(3)]
    public Transform HighlightStartLoc;
    public Transform FirstRunwayBttnsContainer;

    [Space(5)]
    public TimeOfDayItem[] TimeOfDayItems;
    [Space(3)]
    public Transform HighlightTimeOfDay;
    public UISprite WindVectors;
    public float WindVectorsBaseY;
    public float WindVectorsRegularLenInv;
    public float WindVectorsMaxLen;

    [Space(5)]
    public ConfigurableItem[] SystemItems;

    /// Custom attributes
    [Space(5)]
    public CustomItem[] CustomItems;

    [Space(5)]
    public CustomColorItem ColorItem;
    public UISlider ColorHueSlider;
    public UISlider ColorSatSlider;
    public UISlider ColorBrightSlider;
    public UISlider ColorGlossSlider;
    public UILabel ColorHueNumeric;
    public UILabel ColorSatNumeric;
    public UILabel ColorBrightNumeric;
    public UILabel ColorGlossNumeric;
    public UISprite ColorPreview;
    public UISprite ColorGlossPreview;
    public UISprite ColorSprite;
    public UISprite ColorGlossSprite;
    /// <summary>
    /// Hue, saturation, brightness and gloss in x, y, z and w, each in the 0..1 slider range. A
    /// single value is shared by every item that gets a colour, so the last edit carries over to
    /// the next item edited.
    /// </summary>
    private Vector4 colorHSBG = new Vector4(0.523677f, 0.16f, 0.46f, 0.5f);

    [Space(5)]
    public GameObject InPersonNote;
    public GameObject EpilepsyNote;

    /// <summary>
    /// Height added above the airport tarmac for the "HighAbove" start, and above the island
    /// centroid for island starts.
    /// </summary>
    public float HighAboveDistGnd = 2900f;

    /// <summary>
    /// Makes the population step in OnEnable run once, so closing and reopening the menu keeps the
    /// player's choices.
    /// </summary>
    private bool dataFilled;
    private MissionsManager missionsMng;
    private UIManager uiManager;

    private AircraftItem selectedAircraft;
    /// <summary>
    /// Index 0 is the aircraft flown at the start (LocationInFlight). Index 1, if present, is a
    /// parked extra. UseAircraft trims the list to two entries.
    /// </summary>
    private ArrayR<AircraftItem> usedAircraft;
    private VehicleItem selectedVehicle;
    private StartLocItem selectedStartLocation;
    private TimeOfDayItem selectedTimeOfDay;
    private ConfigurableItem selectedConfigurable;

    /// <summary>
    /// The locked item whose unlock prompt was shown last. UnlockCurrentItem consumes it and sets
    /// it back to null.
    /// </summary>
    private object crtItemForUnlock;

    /// <summary>
    /// ReliablePrefabName of the vehicle most recently sent inside the aircraft.
    /// PrepareFreeFlightMission compares the flatbed, 8x8 and fuel truck against it to pick the
    /// single one that rides.
    /// </summary>
    private string vehicleInCargo;

    /// <summary>
    /// Last param value chosen for each kind of start location, so switching between island and
    /// airport restores the previous runway or heading choice.
    /// </summary>
    private string prevPrmIslandStartLoc;
    private string prevPrmAirportStartLoc;

    private Vector3 highlightAircraftUsageLocalScale;
    private Vector3 highlightVehicleUsageLocalScale;
    private Vector3 highlightStartLocLocalScale;
    private Vector3 highlightTimeOfDayLocalScale;
    private Vector3 markerStartAircraftLocalPos;
    private Vector3 markerStartAircraftLocalScale;
    /// <summary>
    /// Set when a usage handler is called from code rather than by a click. The handler then skips
    /// its click sound and does not cycle the parked location, and clears the flag itself.
    /// </summary>
    private bool programmaticUsageCallback;
    /// <summary>
    /// Original X of the runway button container. It is restored for airports with more than one
    /// runway, after single-runway airports move it to X=0.
    /// </summary>
    private float firstRnwBttnsContXOffset;

    //---------------------------------------------------------------------------------------------

    public void OneTimeInit(UIManager manager) {
        missionsMng = manager.MissionsMng;
        uiManager = manager;

        // Starts empty with room for three, because UseAircraft can briefly hold three entries
        // before trimming to two.
        usedAircraft = new ArrayR<AircraftItem>(0, 3);

        highlightAircraftUsageLocalScale = HighlightAircraftUsage.localScale;
        highlightVehicleUsageLocalScale = HighlightVehicleUsage.localScale;
        highlightStartLocLocalScale = HighlightStartLoc.localScale;
        highlightTimeOfDayLocalScale = HighlightTimeOfDay.localScale;
        markerStartAircraftLocalPos = MarkerStartAircraft.localPosition;
        markerStartAircraftLocalScale = MarkerStartAircraft.localScale;

        firstRnwBttnsContXOffset = FirstRunwayBttnsContainer.localPosition.x;
    }

    private void OnEnable() {
        if (!dataFilled) {
            // Collects every configurable item so that default custom items below can write their
            // value into each param of the matching type, whatever item owns it.
            var ffItems = new ArrayR<ConfigurableItem>(0, 64);

            foreach (AircraftItem item in AircraftItems) {
                if (item.Lock != null && missionsMng.CheckSavedUnlockStatus(item.UnlockId, false) == ActionUnlock.Unlocked) {
                    item.RemoveLock();  // Items that we already unlocked and saved
                }

                ffItems.Add(item);
            }
            // The first aircraft becomes the starting one. UseAircraft inserts it at index 0 of
            // usedAircraft, marks it used and moves the start marker onto its button.
            selectedAircraft = AircraftItems[0];
            UseAircraft(FFParamType.LocationInFlight);

            foreach (VehicleItem item in VehicleItems) {
                if (item.Lock != null && missionsMng.CheckSavedUnlockStatus(item.UnlockId, false) == ActionUnlock.Unlocked) {
                    item.RemoveLock();  // Items that we already unlocked and saved
                }
                ffItems.Add(item);
            }

            var wc = Useful.UseWorldContainer;
            var arrayIslands = wc.Islands;
            var arrayAirports = wc.Airports;

            foreach (StartLocItem item in StartLocItems) {
                if (item.LocType == StartLocType.Island) {
                    // An island has no airport entry of its own. The island grid with the same
                    // UnlockId is found first, then the airport whose UnlockId equals that
                    // island's DefaultAirportUnlockId.
                    item.Airport = System.Array.Find(arrayAirports, ap => { return ap.UnlockId == System.Array.Find(arrayIslands, ig => { return ig.UnlockId == item.UnlockId; }).DefaultAirportUnlockId; });
                }
                else {
                    item.Airport = System.Array.Find(arrayAirports, ap => { return ap.UnlockId == item.UnlockId; });
                }

                // Items already unlocked in saved data lose their lock object, and a null Lock is
                // the test every handler uses to mean "unlocked".
                if (item.Lock != null && missionsMng.CheckSavedUnlockStatus(item.UnlockId, false) == ActionUnlock.Unlocked) {
                    item.RemoveLock();  // Items that we already unlocked and saved
                }

                ffItems.Add(item);
            }

            // NOTE: we need this cache for when we toggle between start loc types (e.g. Island / Airport)
            prevPrmIslandStartLoc = StartLocItems[0].Params[0].PValue;
            prevPrmAirportStartLoc = StartLocItems[1].Params[0].PValue;

            // Selecting the item at index 1 first means OnSelectStartLoc later saves its param
            // into prevPrmAirportStartLoc, which assumes this item is an airport.
            selectedStartLocation = StartLocItems[1]; // Depends on later order of elements in "StartLocItems" field
            SetHighlight(selectedStartLocation.Button.transform, HighlightStartLoc, highlightStartLocLocalScale);

            var twMng = Useful.UseTimeWeatherMng;
            foreach (TimeOfDayItem item in TimeOfDayItems) {
                // The preset's wind strength (normalized) and heading are written into the item's
                // params as four-decimal strings. RefreshWindVectors and the drag sliders then
                // read them like any edited value.
                var weatherPreset = twMng.GetWeatherPreset(item.WeatherUniqueId);
                foreach (var param in item.Params) {
                    if (param.PType == FFParamType.PresetWindStrength) {
                        param.PValue = weatherPreset.GetWindStrengthNormalized().ToString("F4");
                    }
                    else if (param.PType == FFParamType.PresetWindDirection) {
                        param.PValue = weatherPreset.GetWindHeading().ToString("F4");
                    }
                }

                if (item.Lock != null && missionsMng.CheckSavedUnlockStatus(item.UnlockId, false) == ActionUnlock.Unlocked) {
                    item.RemoveLock();  // Items that we already unlocked and saved
                }

                ffItems.Add(item);
            }
            selectedTimeOfDay = TimeOfDayItems[0];
            SetHighlight(selectedTimeOfDay.Button.transform, HighlightTimeOfDay, highlightTimeOfDayLocalScale);

            // System items carry no lock check; they are only added so default custom items can
            // reach their params.
            foreach (ConfigurableItem item in SystemItems) {
                ffItems.Add(item);
            }

            foreach (CustomItem item in CustomItems) {
                if (item.Lock != null && missionsMng.CheckSavedUnlockStatus(item.UnlockId, false) == ActionUnlock.Unlocked) {
                    item.RemoveLock();  // Items that we already unlocked and saved
                }

                // Use item by default, if applicable
                if (item.Lock == null && item.ToUseByDefault) {
                    item.IsUsed = 1;
                    foreach (ConfigurableItem controllable in ffItems) {
                        FFParam param = System.Array.Find(controllable.Params, p => { return p.PType == item.ItemType; });
                        if (param != null) {
                            if (param.PType != FFParamType.ItemColor) {
                                param.PValue = item.UnlockId;
                            }
                            else {
                                param.StoreColor(colorHSBG);
                            }
                        }
                    }
                }
                else {
                    item.IsUsed = 0;
                }
            }

            dataFilled = true;
        }

        // Handle specific case when we unlock more items at a later time
        if (InPersonNote != null && missionsMng.CheckSavedUnlockStatus(missionsMng.InPersonUnlockId, false) >= ActionUnlock.UnlockedNow) {
            Object.Destroy(InPersonNote);
            InPersonNote = null;
        }

        // Re-applies the location kinds each time the menu opens: the first used aircraft starts
        // in flight and any others are parked.
        usedAircraft[0].Params[0].PType = FFParamType.LocationInFlight;
        for (int i = 1; i < usedAircraft.Count; ++i) {
            usedAircraft[i].Params[0].PType = FFParamType.LocationAirport;
        }

        // Opens with the parameters panel hidden and no unlock pending.
        ShowConfigurableParams(null);
        crtItemForUnlock = null;
    }

    /// <summary>
    /// Resolves the chosen start location into pos and rot plus a location kind for the starting
    /// aircraft. Parked aircraft are then placed on stands, vehicles are either assigned to the
    /// cargo bay or spread over vehicle stands, airport slot counters are reset, and the data goes
    /// to the mission. Airport items' special-location indices are reset only at the end, after
    /// every GetSpecialLocation call has been made.
    /// </summary>
    public void PrepareFreeFlightMission(Mission freeFlight) {
        var startLocAp = selectedStartLocation.Airport;
        Vector3 pos, rot;
        FFParamType oldPtype;

        // For airports this is a runway code (see EncodeRunway), "StandsEngON", "HighAbove" or any
        // other value, which means stands with engines off. For islands it is a heading in
        // degrees, and anything above 360 means a random heading.
        string startLocPrm = selectedStartLocation.Params[0].PValue;
        if (selectedStartLocation.LocType == StartLocType.Airport) {
            bool runwayIsBackDir, runwayIsApproach;
            // For example, "-21" decodes to runway index 1, back direction, approach; "3" decodes
            // to runway index 2, main direction, on the runway.
            int runwayIdx = ExtractRunwayIndex(startLocPrm, out runwayIsBackDir, out runwayIsApproach);
            if (runwayIdx >= 0) {
                if (runwayIsApproach) {
                    oldPtype = FFParamType.LocationInFlight;
                    var rnw = startLocAp.Runways[runwayIdx];
                    var path = runwayIsBackDir ? rnw.BackDir : rnw.MainDir;

                    // Heading comes from the first segment of the runway path. Another incoming
                    // segment at that segment's end point is then followed backwards through
                    // SegmentsIn[0] until reaching a point with no incoming segments, which is
                    // where the approach begins.
                    var firstPathSe = path.FirstPoint.SegmentsOut[0];
                    rot = firstPathSe.transform.eulerAngles;

                    var firstPointEnd = firstPathSe.PointEnd;
                    foreach (var se in firstPointEnd.SegmentsIn) {
                        if (se != firstPathSe) {
                            firstPathSe = se;

                            while (firstPathSe.PointStart.SegmentsIn.Length > 0) {
                                firstPathSe = firstPathSe.PointStart.SegmentsIn[0];
                            }

                            break;
                        }
                    }

                    // If the end point has no other incoming segment, firstPathSe stays on the
                    // runway's first segment and the aircraft spawns above the runway start.
                    pos = firstPathSe.PointStart.Position + Vector3.up * ApproachAddedAltitude;
                }
                else {
                    oldPtype = FFParamType.LocationRunway;
                    var rnw = startLocAp.Runways[runwayIdx];
                    var path = runwayIsBackDir ? rnw.BackDir : rnw.MainDir;

                    var firstPathSe = path.FirstPoint.SegmentsOut[0];
                    rot = firstPathSe.transform.eulerAngles;

                    // Spawn at the point GetPosition returns for 0.1 on the first runway segment,
                    // lowered by 0.8.
                    pos = firstPathSe.GetPosition(0.1f) + Vector3.down * 0.8f;
                }
            }
            else if (startLocPrm == StartLocHighAbove) {
                oldPtype = FFParamType.LocationInFlight;
                pos = startLocAp.transform.position;
                pos.y = startLocAp.TarmacHeight + HighAboveDistGnd;

                // planarVector points from the airport back toward its parent's origin.
                // Vector3.Angle gives 0..180, so a negative x maps the angle to 360 minus it, and
                // ClampAngle180 wraps the result. The int Random.Range then adds between -90 and
                // 89 degrees.
                var planarVector = -Useful.GetPlanarVector(startLocAp.transform.localPosition, true);
                float angleBetween = Vector3.Angle(Vector3.forward, planarVector);
                angleBetween = Useful.ClampAngle180((planarVector.x >= 0f) ? angleBetween : 360f - angleBetween);

                rot = new Vector3(0f, angleBetween + Random.Range(-90, 90), 0f);
            }
            else {
                startLocAp.GetSpecialLocation(Airport.SpecialLoc.AircraftStands, out pos, out rot);

                if (startLocPrm == StartLocStandsEngON) {
                    oldPtype = FFParamType.LocationEngON;
                    // Engine-on starts turn the stand's rotation by 180 degrees on Y, while
                    // engine-off starts keep it as given.
                    rot = new Vector3(rot.x, rot.y + 180f, rot.z);
                }
                else {
                    oldPtype = FFParamType.LocationEngOFF;
                }
            }
        }
        else {
            oldPtype = FFParamType.LocationInFlight;
            // Island starts are always in flight, above the island's centroid.
            IslandGrid ig = System.Array.Find(Useful.UseWorldContainer.Islands, i => { return i.UnlockId == selectedStartLocation.UnlockId; });
            pos = ig.Centroid;
            pos.y += HighAboveDistGnd;

            float rotY = Useful.TryParseFloat(startLocPrm);
            if (rotY <= 360f) {
                // The heading is shifted by 180, and the start point is moved 20000 units back
                // along the resulting facing direction, so the flight begins outside the island
                // and heads toward its centroid.
                rot = new Vector3(0f, rotY - 180f, 0f);

                var forw = (Useful.RotateVectorInPlane(Vector3.forward, rot.y));
                pos -= forw * 20000f;
            }
            else {
                // The int overload of Random.Range gives a whole-degree heading from -180 to 179.
                rot = new Vector3(0f, Random.Range(-180, 180), 0f); // random rotation on Y
            }
        }

        // Only index 0 uses the pos, rot and kind computed above. Each later aircraft goes to an
        // aircraft stand at its ParkedLocationIndex airport, or at the start airport when that
        // index is -1.
        for (int i = 0; i < usedAircraft.Count; ++i) {
            AircraftItem ac = usedAircraft[i];
            if (i > 0) {
                oldPtype = FFParamType.LocationAirport;
                int parkedAcLocIdx = ac.ParkedLocationIndex;
                var acAp = (parkedAcLocIdx < 0) ? startLocAp : StartLocItems[parkedAcLocIdx].Airport;

                acAp.GetSpecialLocation(Airport.SpecialLoc.AircraftStands, out pos, out rot);
            }
            ac.Params[0].StoreLocation(oldPtype, pos, rot);
        }

        // Arrange backwards everyone attached to an aircraft:
        int vehicleInCargoCompatibility = 0;
        var acMountPrms = missionsMng.FindVehiclePrep(usedAircraft[0].ReliablePrefabName);
        for (int i = 0; i < TotalNumVehicles; ++i) {
            var vehicleItem = VehicleItems[i];
            var furiousParam = vehicleItem.Params[0];
            // Only used vehicles set to ride inside are considered, and one longer than the
            // starting aircraft's CargoSpace is skipped here.
            if (!vehicleItem.IsUsed || furiousParam.PType != FFParamType.LocationTransported) {
                continue;
            }

            string vhclUnlockId = vehicleItem.ReliablePrefabName;
            var vhclMountPrms = missionsMng.FindVehiclePrep(vhclUnlockId);
            // Half the vehicle length plus a 0.8 margin, used to keep the vehicle's centre inside
            // the bay ends. For example, length 4.2 gives 2.5, so with CargoMaxLongitude 6 the
            // stored value is "3.5".
            float vhclFrontBackGap = (vhclMountPrms.Length + 0.8f) * 0.5f;

            if (acMountPrms.CargoSpace < vhclMountPrms.Length) {
                continue;
            }

            if (i == Idx4x4) {
                var paraPrm = System.Array.Find(vehicleItem.Params, p => { return p.PType == FFParamType.Item4x4Parachute; });
                // With a parachute the 4x4 sits at the bay's minimum-longitude end (code -4);
                // without one it sits at the maximum end (code -3).
                if (paraPrm != null && paraPrm.HasValue) {  // Use a parachute
                    vehicleInCargoCompatibility = -4;
                    furiousParam.PValue = (acMountPrms.CargoMinLongitude + vhclFrontBackGap).ToString("F1");
                }
                else {
                    vehicleInCargoCompatibility = -3;
                    furiousParam.PValue = (acMountPrms.CargoMaxLongitude - vhclFrontBackGap).ToString("F1");
                }
            }
            else if (i == IdxFlatbed) {
                // The flatbed, 8x8 and fuel truck only ride if they were the vehicle most recently
                // sent inside. Each one then ends the scan and overrides any earlier code.
                if (vehicleInCargo == vhclUnlockId) {
                    vehicleInCargoCompatibility = 2;
                    break;
                }
            }
            else if (i == IdxAPC) {
                // The APC takes the opposite end from the 4x4: code 3 (4x4 at the max end) puts
                // the APC at the min end, and code 4 puts it at the max end.
                if (vehicleInCargoCompatibility < 0) {  // There already is a -3 or -4 option
                    vehicleInCargoCompatibility = -vehicleInCargoCompatibility;
                    if (vehicleInCargoCompatibility == 3) {
                        furiousParam.PValue = (acMountPrms.CargoMinLongitude + vhclFrontBackGap).ToString("F1");
                    }
                    else {
                        furiousParam.PValue = (acMountPrms.CargoMaxLongitude - vhclFrontBackGap).ToString("F1");
                    }
                }
                else {
                    vehicleInCargoCompatibility = 1;
                }
            }
            else if (i == Idx8x8) {
                if (vehicleInCargo == vhclUnlockId) {
                    vehicleInCargoCompatibility = 5;
                    break;
                }
            }
            else if (i == IdxFuelTruck) {
                if (vehicleInCargo == vhclUnlockId) {
                    vehicleInCargoCompatibility = 6;
                    break;
                }
            }
        }
        // A 4x4 with no APC partner rides alone as code 1.
        if (vehicleInCargoCompatibility < 0) {   // There already was a -3 or -4 option, but no vehicle is compatible with that specific one
            vehicleInCargoCompatibility = 1;
        }

        float hFreeIdx = 0f;
        for (int i = 0; i < TotalNumVehicles; ++i) {
            var vehicleItem = VehicleItems[i];
            if (!vehicleItem.IsUsed) {
                continue;
            }

            var vehicleParam = vehicleItem.Params[0];

            // Vehicles still marked as transported that do not match the final code are sent back
            // to an airport. Matching ones whose code means "no attachment" get their longitude
            // cleared. With codes 3 and 4 the 4x4 and APC keep the longitude strings written
            // above.
            if (vehicleParam.PType == FFParamType.LocationTransported) { // Not so flatbed or ac-attached after all :(
                if (vehicleInCargoCompatibility == 0) {
                    vehicleParam.PType = FFParamType.LocationAirport;
                }
                else if (i == Idx4x4 || i == IdxAPC) {
                    if (vehicleInCargoCompatibility == 1) {  // Not attached, can resume to normal location
                        vehicleParam.PValue = "";
                    }
                    else if (vehicleInCargoCompatibility == 2 || vehicleInCargoCompatibility == 5 || vehicleInCargoCompatibility == 6) {  // Need flatbed, so back to normal location here
                        vehicleParam.PType = FFParamType.LocationAirport;
                    }
                }
                else if (i == IdxFlatbed) {
                    if (vehicleInCargoCompatibility == 2) {  // Flatbed reverts to normal
                        vehicleParam.PValue = "";
                    }
                    else {  // Aircraft attached, but flatbed can only be placed at its normal location
                        vehicleParam.PType = FFParamType.LocationAirport;
                    }
                }
                else if (i == Idx8x8) {
                    if (vehicleInCargoCompatibility == 5) { // 8x8 goes back to normal
                        vehicleParam.PValue = "";
                    }
                    else { // Aircraft attached, but 8x8 can only be placed at its normal location
                        vehicleParam.PType = FFParamType.LocationAirport;
                    }
                }
                else if (i == IdxFuelTruck) {
                    if (vehicleInCargoCompatibility == 6) { // Fuel truck goes back to normal
                        vehicleParam.PValue = "";
                    }
                    else { // Aircraft attached, but fuel truck can only be placed at its normal location
                        vehicleParam.PType = FFParamType.LocationAirport;
                    }
                }
            }

            // The 8x8 is always given a vehicle-stand position, even when its param stays
            // transported.
            if (vehicleParam.PType == FFParamType.LocationAirport || i == Idx8x8) {
                int vehicleParkedIdx = vehicleItem.ParkedLocationIndex;
                var vehicleAp = (vehicleParkedIdx < 0) ? startLocAp : StartLocItems[vehicleParkedIdx].Airport;

                vehicleAp.GetSpecialLocation(Airport.SpecialLoc.VehiclesStands, out pos, out rot);

                // Spread them all on a straight line, so they don't overlap (in case only some are placed on the special location)
                Vector2 pk2 = Useful.RotateVector2D(Vector2.up, rot.y + 90f);
                pos.x += pk2.x * hFreeIdx;
                pos.z += pk2.y * hFreeIdx;
                hFreeIdx += 5f;

                vehicleParam.StoreLocation(pos, rot);
            }
        }

        // Reset used indices on all airports
        foreach (StartLocItem slocItem in StartLocItems) {
            slocItem.Airport.ResetSpecialLocationsIndices();
        }

        freeFlight.CustomizeFreeFlightMission(selectedTimeOfDay, usedAircraft, VehicleItems);
    }

    /// <summary>
    /// Without a controllable name, the result is the custom item's own state, and value-slider
    /// items (which report 2) count as in use. With a name, the aircraft and then the vehicles are
    /// searched, and the result is true only if that controllable's param of this type holds the
    /// custom item's UnlockId.
    /// </summary>
    public bool IsCustomItemInUse(FFParamType itemType, string controllableName) {
        var ffCustomItem = System.Array.Find(CustomItems, c => { return c.ItemType == itemType; });
        if (ffCustomItem == null) {
            return false;
        }

        if (!string.IsNullOrEmpty(controllableName)) {
            ControllableItem controllable = System.Array.Find((ControllableItem[]) AircraftItems, c => { return c.ReliablePrefabName == controllableName; });
            if (controllable == null) {
                controllable = System.Array.Find((ControllableItem[]) VehicleItems, c => { return c.ReliablePrefabName == controllableName; });
                if (controllable == null) {
                    return false;
                }
            }

            FFParam paramItem = System.Array.Find(controllable.Params, p => { return p.PType == itemType; });
            return (paramItem != null && paramItem.PValue == ffCustomItem.UnlockId);
        }

        return (ffCustomItem.IsUsed > 0);
    }

    /// Returns TRUE if item has become unlocked
    public bool UnlockCurrentItem() {
        if (crtItemForUnlock == null) {
            Debug.LogWarning("No item to unlock!?");
            return true;
        }

        bool hasUnlocked = false;

        if (crtItemForUnlock is BaseItem) {
            BaseItem item = (BaseItem)crtItemForUnlock;
            if (missionsMng.CheckSavedUnlockStatus(item.UnlockId, true) >= ActionUnlock.UnlockedNow) {
                item.RemoveLock();
                var sender = item.Button.gameObject;

                if (item is AircraftItem) {
                    OnSelectAircraft(sender);
                }
                else if (item is VehicleItem) {
                    OnSelectVehicle(sender);
                }
                else if (item is StartLocItem) {
                    OnSelectStartLoc(sender);
                }
                else if (item is TimeOfDayItem) {
                    OnSelectTimeOfDay(sender);
                }
                else if (item is CustomItem) {
                    OnSelectCustomItem(sender);
                }

                hasUnlocked = true;
            }
        }
        else {
            Debug.LogWarning("Unlock item not valid!");
            hasUnlocked = true;
        }

        crtItemForUnlock = null;
        return hasUnlocked;
    }

    /// <summary>
    /// A locked aircraft shows the unlock prompt with its price and hides the panel. An unused one
    /// becomes the starting aircraft through OnAircraftUsage, which stays silent because of the
    /// programmatic flag. A used one just moves the usage highlight to match its current location
    /// kind. Either way, only the single click sound at the end plays.
    /// </summary>
    private void OnSelectAircraft(GameObject sender) {
        var button = sender.GetComponent<UIButtonMessage>();
        AircraftItem item = System.Array.Find(AircraftItems, a => { return a.Button == button; });

        if (item != null) {
            if (item.Lock != null) {
                int crtPrice;
                missionsMng.FindUnlock(item.UnlockId, out crtPrice);
                uiManager.ShowMessageUnlock("AIRCRAFT", item.Name, crtPrice);
                crtItemForUnlock = item;
                ShowConfigurableParams(null);
            }
            else {
                selectedAircraft = item;
                if (!item.IsUsed) {
                    programmaticUsageCallback = true;
                    OnAircraftUsage(AircraftStartWith.gameObject);
                }
                else {
                    FFParam aircraftParam = selectedAircraft.Params[0];

                    UIButton matchedButton;
                    if (aircraftParam.PType == FFParamType.LocationInFlight) {
                        matchedButton = AircraftStartWith;
                    }
                    else if (aircraftParam.PType == FFParamType.LocationAirport) {
                        matchedButton = AircraftParked;
                    }
                    else {
                        matchedButton = AircraftNotUsed;
                    }

                    SetHighlight(matchedButton.transform, HighlightAircraftUsage, highlightAircraftUsageLocalScale);
                    ProcessLocationIndex(ref selectedAircraft.ParkedLocationIndex, AircraftParkedLabel, false);
                }

                ShowConfigurableParams(item);
            }

            Useful.PlayClickButtonSound();
        }
    }

    /// <summary>
    /// Choosing "Parked" again on an already parked aircraft, by a real click, steps its parked
    /// airport through the unlocked airports. The first switch to parked only refreshes the label.
    /// </summary>
    private void OnAircraftUsage(GameObject sender) {
        if (sender == AircraftStartWith.gameObject) {
            UseAircraft(FFParamType.LocationInFlight);
            ProcessLocationIndex(ref selectedAircraft.ParkedLocationIndex, AircraftParkedLabel, false);
        }
        else if (sender == AircraftParked.gameObject) {
            bool hasChangedToParked = UseAircraft(FFParamType.LocationAirport);
            ProcessLocationIndex(ref selectedAircraft.ParkedLocationIndex, AircraftParkedLabel, (!hasChangedToParked && !programmaticUsageCallback));
        }
        else {
            if (UseAircraft(FFParamType.LocationDefault)) {
                ShowConfigurableParams(null);   // Otherwise we'll need more checks later on (uneasy enabling / disabling of controls)
            }
        }

        SetHighlight(sender.transform, HighlightAircraftUsage, highlightAircraftUsageLocalScale);

        if (programmaticUsageCallback) {
            programmaticUsageCallback = false;
        }
        else {
            Useful.PlayClickButtonSound();
        }
    }

    /// <summary>
    /// Returns false, with no change, when the aircraft already has the requested usage. For
    /// example, with A in flight and B parked, choosing C to start inserts C at 0, demotes A to
    /// parked at 1, pushes B to 2, and the trim below then drops B.
    /// </summary>
    private bool UseAircraft(FFParamType usage) {
        AircraftItem item = selectedAircraft;
        FFParam param = item.Params[0];
        if (param.PType == usage) {
            return false;
        }

        if (usage == FFParamType.LocationDefault) {
            param.PType = FFParamType.LocationDefault;

            // Removing an aircraft promotes the next one to in-flight. AircraftNotUsed is disabled
            // while fewer than two aircraft are used, so this is never reached with only one used
            // aircraft from the UI.
            if (item.IsUsed) {
                item.IsUsed = false;

                usedAircraft.RemByValue(item, ArrayR<AircraftItem>.Occurence.FirstOnly);
                usedAircraft[0].Params[0].PType = FFParamType.LocationInFlight;
            }
        }
        else {
            if (usage == FFParamType.LocationInFlight) {
                if (usedAircraft.Count > 0) {
                    // Set current "in flight" to parked
                    usedAircraft[0].Params[0].PType = FFParamType.LocationAirport;
                }
                usedAircraft.Insert(item, 0);

                // Plane packages and vehicles in the bay exclude each other, so an aircraft that
                // carries packages sends transported vehicles back to an airport.
                if (HasCargoInItsBay(item)) {
                    RemoveAllVehiclesFromBay();
                }
            }
            else {
                // Re-inserting at 1 makes this the parked one. If it was the starting aircraft,
                // the next in line takes over index 0 as in-flight.
                usedAircraft.RemByValue(item, ArrayR<AircraftItem>.Occurence.FirstOnly);
                usedAircraft[0].Params[0].PType = FFParamType.LocationInFlight;

                usedAircraft.Insert(item, 1);
            }

            while (usedAircraft.Count > 2) {
                usedAircraft[2].IsUsed = false;
                usedAircraft[2].Params[0].PType = FFParamType.LocationDefault;
                usedAircraft.RemAt(2);
            }

            param.PType = usage;
            item.IsUsed = true;
        }

        // The start marker is reparented to the current starting aircraft's button, and its cached
        // local position and scale are re-applied.
        MarkerStartAircraft.parent = usedAircraft[0].Button.transform;
        MarkerStartAircraft.localPosition = markerStartAircraftLocalPos;
        MarkerStartAircraft.localScale = markerStartAircraftLocalScale;

        if (usedAircraft.Count > 1) {
            // Allow for a parked additional one ("AircraftStartWith" is always active)
            AircraftParked.isEnabled = true;
            AircraftNotUsed.isEnabled = true;
        }
        else {
            AircraftParked.isEnabled = false;
            AircraftNotUsed.isEnabled = false;
        }

        return true;
    }

    private void OnSelectVehicle(GameObject sender) {
        var button = sender.GetComponent<UIButtonMessage>();
        VehicleItem item = System.Array.Find(VehicleItems, v => { return v.Button == button; });

        if (item != null) {
            if (item.Lock != null) {
                // Vehicle unlocks are refused while the in-person note still exists, and the note
                // is destroyed once that unlock is reached.
                if (InPersonNote == null) {
                    int crtPrice;
                    missionsMng.FindUnlock(item.UnlockId, out crtPrice);
                    uiManager.ShowMessageUnlock("VEHICLE", item.Name, crtPrice);
                    crtItemForUnlock = item;
                    ShowConfigurableParams(null);
                }
                else {
                    uiManager.ShowMessageCantUnlock("To be able to unlock vehicles you must first play the 4-th mission called 'IN-PERSON'");
                }
            }
            else {
                selectedVehicle = item;
                // A newly chosen vehicle is marked used and parked by default through a
                // programmatic call.
                if (!item.IsUsed) {
                    item.IsUsed = true;

                    programmaticUsageCallback = true;
                    OnVehicleUsage(VehicleParked.gameObject);
                }
                else {
                    FFParam vehicleParam = selectedVehicle.Params[0];

                    UIButton matchedButton;
                    if (vehicleParam.PType == FFParamType.LocationTransported) {
                        matchedButton = VehicleInsideAircraft;
                    }
                    else if (vehicleParam.PType == FFParamType.LocationAirport) {
                        matchedButton = VehicleParked;
                    }
                    else {
                        matchedButton = VehicleNotUsed;
                    }

                    SetHighlight(matchedButton.transform, HighlightVehicleUsage, highlightVehicleUsageLocalScale);
                    ProcessLocationIndex(ref selectedVehicle.ParkedLocationIndex, VehicleParkedLabel, false);
                }

                ShowConfigurableParams(item);
            }

            Useful.PlayClickButtonSound();
        }
    }

    /// <summary>
    /// "Inside aircraft" also clears the starting aircraft's plane packages and records this
    /// vehicle as the last one sent in. "Parked" cycles the airport only when the vehicle was
    /// already parked and the call came from a click.
    /// </summary>
    private void OnVehicleUsage(GameObject sender) {
        FFParam vehicleParam = selectedVehicle.Params[0];

        if (sender == VehicleInsideAircraft.gameObject) {
            vehicleParam.PType = FFParamType.LocationTransported;
            ClearCargoForItem(selectedVehicle);
        }
        else if (sender == VehicleParked.gameObject) {
            if (vehicleParam.PType != FFParamType.LocationAirport) {
                vehicleParam.PType = FFParamType.LocationAirport;
                ProcessLocationIndex(ref selectedVehicle.ParkedLocationIndex, VehicleParkedLabel, false);
            }
            else {
                ProcessLocationIndex(ref selectedVehicle.ParkedLocationIndex, VehicleParkedLabel, !programmaticUsageCallback);
            }
        }
        else {
            vehicleParam.PType = FFParamType.LocationDefault;
            selectedVehicle.IsUsed = false;
            ShowConfigurableParams(null);
        }

        SetHighlight(sender.transform, HighlightVehicleUsage, highlightVehicleUsageLocalScale);

        if (programmaticUsageCallback) {
            programmaticUsageCallback = false;
        }
        else {
            Useful.PlayClickButtonSound();
        }
    }

    /// <summary>
    /// Advances to the next StartLocItems index that is an unlocked airport, and falls back to -1
    /// (the start location's airport) past the end. For example, with [Island, A, B locked, C], -1
    /// goes to 1, then skips 2 to 3, then wraps to -1.
    /// </summary>
    private void ProcessLocationIndex(ref int locIdx, UILabel label, bool cycleThrough) {
        if (cycleThrough) {
            do {
                locIdx++;
                if (locIdx >= StartLocItems.Length) {
                    locIdx = -1;
                    break;
                }
            }
            while (StartLocItems[locIdx].LocType != StartLocType.Airport || StartLocItems[locIdx].Lock != null);
        }

        if (locIdx >= 0) {
            label.text = StartLocItems[locIdx].Name;
        }
        else {
            label.text = "START LOC. AIRPORT";
        }
    }

    private void OnSelectStartLoc(GameObject sender) {
        var button = sender.GetComponent<UIButtonMessage>();
        StartLocItem item = System.Array.Find(StartLocItems, s => { return s.Button == button; });

        if (item != null) {
            // If the location depends on another unlock that is not yet unlocked, a message names
            // that location instead of offering the purchase.
            if (item.Lock != null) { // Unlock item is blocked until other required item is unlocked first
                int crtPrice;
                UnlockAcquisition unlockAcquisition = missionsMng.FindUnlock(item.UnlockId, out crtPrice);
                string otherUnlockId = unlockAcquisition.DependOnId;
                if (string.IsNullOrEmpty(otherUnlockId) || missionsMng.FindUnlock(otherUnlockId).LockStatus >= LockState.Unlocked) {
                    uiManager.ShowMessageUnlock("START LOCATION", item.Name, crtPrice);
                    crtItemForUnlock = item;
                    ShowConfigurableParams(null);
                }
                else {
                    unlockAcquisition = missionsMng.FindUnlock(otherUnlockId);
                    uiManager.ShowMessageCantUnlock(string.Format("You must first unlock the '{0}' start location", unlockAcquisition.Description));
                }
            }
            else {
                // The outgoing selection's param is saved by location kind before switching, so
                // the choice can be restored when that kind is picked again.
                StartLocItem startLoc = selectedStartLocation;
                if (startLoc.LocType == StartLocType.Airport) {
                    prevPrmAirportStartLoc = startLoc.Params[0].PValue;
                }
                else if (startLoc.LocType == StartLocType.Island) {
                    prevPrmIslandStartLoc = startLoc.Params[0].PValue;
                }

                selectedStartLocation = item;
                if (item.LocType == StartLocType.Airport) {
                    // Airport can have one or more runways or none at all
                    bool isBackDir, isApproach;
                    int runwayIdx = ExtractRunwayIndex(prevPrmAirportStartLoc, out isBackDir, out isApproach);

                    var airport = item.Airport;
                    // With a single runway, a previous runway choice is rewritten to runway 0
                    // while keeping its direction and approach flags, and the button container is
                    // centred at X=0. Non-runway values such as "HighAbove" are left alone.
                    if (airport.Runways.Length == 1) {  // X-centered on X=0 pseudo-invisible scroll view
                        if (runwayIdx >= 0) {
                            prevPrmAirportStartLoc = EncodeRunway(0, isBackDir, isApproach);  // Automatically select the only runway there is
                        }
                        Useful.ChangeTransformLocalPos(FirstRunwayBttnsContainer, Useful.ElemName.X, 0f);
                    }
                    else {
                        Useful.ChangeTransformLocalPos(FirstRunwayBttnsContainer, Useful.ElemName.X, firstRnwBttnsContXOffset);
                    }
                    selectedStartLocation.Params[0].PValue = prevPrmAirportStartLoc;
                }
                else if (item.LocType == StartLocType.Island) {
                    selectedStartLocation.Params[0].PValue = prevPrmIslandStartLoc;
                }

                SetHighlight(sender.transform, HighlightStartLoc, highlightStartLocLocalScale);
                ShowConfigurableParams(item);
            }

            Useful.PlayClickButtonSound();
        }
    }

    /// <summary>
    /// Decodes a one-based runway number in which a negative sign means back direction and a factor
    /// of ten means approach. "2" gives index 1; "-3" gives index 2, back; "10" gives index 0,
    /// approach; "-20" gives index 1, back, approach. Non-integers give -1, and so does "0".
    /// </summary>
    private int ExtractRunwayIndex(string prmValue, out bool isBackDir, out bool isApproach) {
        int runwayIdx;
        if (int.TryParse(prmValue, out runwayIdx)) {
            if (runwayIdx < 0) {
                isBackDir = true;
                runwayIdx = -runwayIdx;
            }
            else {
                isBackDir = false;
            }

            if (runwayIdx >= 10) {
                isApproach = true;
                runwayIdx /= 10;
            }
            else {
                isApproach = false;
            }

            return runwayIdx - 1;
        }
        else {
            isBackDir = isApproach = false;
            return -1;
        }
    }
    /// <summary>
    /// Inverse of ExtractRunwayIndex. For example, (0, back, approach) becomes 1, then 10, then
    /// "-10".
    /// </summary>
    private string EncodeRunway(int indexRunway, bool isBackDir, bool isApproach) {
        indexRunway++;  // Runway "0" == "1"
        if (isApproach) {
            indexRunway *= 10;
        }
        if (isBackDir) {
            indexRunway = -indexRunway;
        }
        return indexRunway.ToString();
    }

    private void OnSelectTimeOfDay(GameObject sender) {
        var button = sender.GetComponent<UIButtonMessage>();
        TimeOfDayItem item = System.Array.Find(TimeOfDayItems, t => { return t.Button == button; });

        if (item != null) {
            if (item.Lock != null) {
                int crtPrice;
                missionsMng.FindUnlock(item.UnlockId, out crtPrice);
                uiManager.ShowMessageUnlock("PRESET", item.Name, crtPrice);
                crtItemForUnlock = item;
                ShowConfigurableParams(null);
            }
            else {
                selectedTimeOfDay = item;

                SetHighlight(sender.transform, HighlightTimeOfDay, highlightTimeOfDayLocalScale);
                ShowConfigurableParams(item);
            }

            Useful.PlayClickButtonSound();
        }
    }

    private void OnSelectCustomItem(GameObject sender) {
        var button = sender.GetComponent<UIButtonMessage>();
        CustomItem item = System.Array.Find(CustomItems, c => { return c.Button == button; });

        if (item != null) {
            if (item.Lock != null) {
                int crtPrice;
                missionsMng.FindUnlock(item.UnlockId, out crtPrice);
                // Types ordered below ItemCameraStartunlocked get the "ITEM" label in the prompt;
                // the rest get an empty one.
                uiManager.ShowMessageUnlock((item.ItemType < FFParamType.ItemCameraStartunlocked ? "ITEM" : string.Empty), item.Name, crtPrice);
                crtItemForUnlock = item;
                Useful.PlayClickButtonSound();
            }
            else {
                // Only on/off items (state 0 or 1) toggle; value sliders report 2 and are skipped.
                // PreventUncheck items cannot go from 1 back to 0. The new value, either the
                // UnlockId or empty, goes into the param of the same type on the item shown in the
                // panel.
                int newStatus = item.IsUsed;
                if (newStatus < 2 && !(item.PreventUncheck && newStatus == 1)) {
                    newStatus = (newStatus == 0 ? 1 : 0);
                    item.IsUsed = newStatus;

                    var controllableParam = System.Array.Find(selectedConfigurable.Params, p => { return p.PType == item.ItemType; });

                    if (newStatus == 1) {
                        controllableParam.PValue = item.UnlockId;
                        // When the shown item is the starting aircraft, its packages value is
                        // already written, so ClearCargoForItem's bay check sees it and moves out
                        // any transported vehicles.
                        ClearCargoForItem(item);
                    }
                    else {
                        controllableParam.PValue = "";
                    }

                    Useful.PlayClickButtonSound();
                }
            }
        }
    }

    private void OnSelectAutoSys(GameObject sender) {
        var button = sender.GetComponent<UIButtonMessage>();
        ConfigurableItem item = System.Array.Find(SystemItems, c => { return c.Button == button; });

        if (item != null) {
            ShowConfigurableParams(item);
            Useful.PlayClickButtonSound();
        }
    }

    private void OnModifyColor() {
        // The colour panel remembers which item it edits, so going back and storing the colour
        // both target that item.
        ColorItem.ControllableParentItem = (ControllableItem)selectedConfigurable;
        ColorItem.Name = string.Format("'{0}' COLOR", selectedConfigurable.Name);
        ShowConfigurableParams(ColorItem);

        ColorHueSlider.sliderValue = colorHSBG.x;
        ColorSatSlider.sliderValue = colorHSBG.y;
        ColorBrightSlider.sliderValue = colorHSBG.z;
        ColorGlossSlider.sliderValue = colorHSBG.w;

        // Hue is shown as 0..359 and the rest as 0..100. For example, a slider value of 0.5 shows
        // 179 for hue and 50 for the others.
        ColorHueNumeric.text = Mathf.FloorToInt(colorHSBG.x * 359f).ToString();
        ColorSatNumeric.text = Mathf.FloorToInt(colorHSBG.y * 100f).ToString();
        ColorBrightNumeric.text = Mathf.FloorToInt(colorHSBG.z * 100f).ToString();
        ColorGlossNumeric.text = Mathf.FloorToInt(colorHSBG.w * 100f).ToString();

        RefreshColor();

        Useful.PlayClickButtonSound();
    }
    private void OnBackFromModifyColor() {
        ShowConfigurableParams(ColorItem.ControllableParentItem);
        Useful.PlayClickButtonSound();
    }

    private void OnColorHueChange(float sliderVal) {
        colorHSBG.x = sliderVal;
        ColorHueNumeric.text = Mathf.FloorToInt(sliderVal * 359f).ToString();
        RefreshColor();
    }
    private void OnColorSatChange(float sliderVal) {
        colorHSBG.y = sliderVal;
        ColorSatNumeric.text = Mathf.FloorToInt(sliderVal * 100f).ToString();
        RefreshColor();
    }
    private void OnColorBrightChange(float sliderVal) {
        colorHSBG.z = sliderVal;
        ColorBrightNumeric.text = Mathf.FloorToInt(sliderVal * 100f).ToString();
        RefreshColor();
    }
    private void OnColorGlossChange(float sliderVal) {
        colorHSBG.w = sliderVal;
        ColorGlossNumeric.text = Mathf.FloorToInt(sliderVal * 100f).ToString();
        RefreshColor();
    }

    /// <summary>
    /// Brightness is passed as HSL lightness. The gloss colour uses brightness squared, and its
    /// alpha fades as brightness rises past 0.5: brightness 0.8 and gloss 0.5 give 0.5 × 0.66 × 0.7
    /// = 0.231. With spritesPreviewOnly, only the small panel sprites change and nothing is stored.
    /// </summary>
    private void RefreshColor(bool spritesPreviewOnly = false) {
        var color = Useful.HSLToRGB(colorHSBG.x, colorHSBG.y, colorHSBG.z);
        var glossColor = Useful.HSLToRGB(colorHSBG.x, colorHSBG.y, colorHSBG.z * colorHSBG.z);
        glossColor.a = colorHSBG.w * 0.66f * Mathf.Min(1f, 1.5f - colorHSBG.z);

        if (spritesPreviewOnly) {
            ColorSprite.color = color;
            ColorGlossSprite.color = glossColor;
        }
        else {
            ColorPreview.color = color;
            ColorGlossPreview.color = glossColor;

            // Otherwise the colour is written into the edited item's ItemColor param, if it has
            // one.
            var param = System.Array.Find(ColorItem.ControllableParentItem.Params, p => { return p.PType == FFParamType.ItemColor; });
            if (param != null) {
                param.StoreColor(colorHSBG);
            }
        }
    }

    /// <summary>
    /// Moves the highlight under the given item while keeping its local offset. A zero scale (the
    /// default) keeps the scale the transform has after reparenting.
    /// </summary>
    private void SetHighlight(Transform itemTransform, Transform highlight, Vector3 highlightLocalScale = default(Vector3)) {
        Vector3 highlightLocalPos = highlight.localPosition;
        highlight.parent = itemTransform;
        highlight.localPosition = highlightLocalPos;
        if (highlightLocalScale != default(Vector3)) {
            highlight.localScale = highlightLocalScale;
        }
    }

    /// Pass null to hide the parameters panel
    private void ShowConfigurableParams(ConfigurableItem item) {
        // The in-person note is visible only while the panel is closed.
        if (InPersonNote != null) {
            InPersonNote.SetActive(item == null);
        }

        GameObject mainContainer = ParamsCrtName.transform.parent.gameObject;
        selectedConfigurable = item;

        if (item != null) {
            mainContainer.SetActive(true);

            int idx = -1;
            string name = null;
            string stats = null;

            // idx picks the ParamsContainer to show: 0 aircraft, 1 vehicle, 2 start location, 3
            // preset, 4 colour, and 5 plus the system-item index otherwise. The base
            // ConfigurableItem test comes last because every other type here also matches it.
            if (item is AircraftItem) {
                idx = 0;
                name = "AIRCRAFT";
                stats = Useful.ReplaceSpeedAndFarDist(((AircraftItem)item).Stats);
            }
            else if (item is VehicleItem) {
                idx = 1;
                name = "VEHICLE";
                stats = Useful.ReplaceSpeedAndFarDist(((VehicleItem)item).Stats);
            }
            else if (item is StartLocItem) {
                idx = 2;
                name = "START LOCATION";
            }
            else if (item is TimeOfDayItem) {
                idx = 3;
                name = "CONDITIONS PRESET";

                RefreshWindVectors();
                RefreshEpilepsyNote();
            }
            else if (item is CustomColorItem) {
                idx = 4;
            }
            else if (item is ConfigurableItem) {
                idx = 5 + System.Array.FindIndex(SystemItems, c => { return c == item; });
            }

            // All custom controls are hidden first, then only those whose type matches one of this
            // item's params are shown again.
            foreach (CustomItem citem in CustomItems) {
                citem.Show(false);
            }

            foreach (var param in item.Params) {
                CustomItem[] foundCustoms = System.Array.FindAll(CustomItems, c => { return c.ItemType == param.PType; });
                // If it has only one custom item associated, it does not matter if it will have an id
                // Otherwise, we have multiple controls associated, so we distinct them with this id
                if (foundCustoms.Length > 0) {
                    if (foundCustoms.Length == 1) {
                        foundCustoms[0].Show(true);
                        foundCustoms[0].DisplayParametricValue(param);

                        if (param.PType == FFParamType.ItemColor) {
                            RefreshColor(true);
                        }
                    }
                    else {
                        // For aircraft and vehicles, the control whose Name contains the item's
                        // Name is chosen among several of the same type.
                        if (idx <= 1) {
                            foreach (var c in foundCustoms) {
                                if (c.Name.Contains(item.Name)) {
                                    c.Show(true);
                                    c.DisplayParametricValue(param, true);
                                }
                            }
                        }
                        else if (idx == 2) {
                            StartLocItem sloc = item as StartLocItem;
                            if (sloc.LocType == StartLocType.Airport) {
                                // Some airports have 1 runway or none at all
                                Airport ap = sloc.Airport;
                                int numRunways = ap.Runways.Length;

                                foreach (var customItem in foundCustoms) {

                                    bool isBackDir, isApproach;
                                    int runwayIdx = ExtractRunwayIndex(customItem.UnlockId, out isBackDir, out isApproach);

                                    // Runway buttons beyond the airport's runway count stay
                                    // hidden. Non-runway entries decode to -1 and are always
                                    // shown. Runway buttons are relabelled "APPROACH" or "ON"
                                    // followed by that runway end's name.
                                    if (runwayIdx < numRunways) {
                                        customItem.Show(true);
                                        customItem.DisplayParametricValue(param, true);

                                        if (runwayIdx >= 0) {
                                            string preffix = isApproach ? "APPROACH\n" : "ON\n";
                                            string main = isBackDir ? ap.Runways[runwayIdx].BackName : ap.Runways[runwayIdx].MainName;

                                            UILabel[] labels = customItem.Button.GetComponentsInChildren<UILabel>(true);  // Force update label name
                                            labels[0].text = preffix + main;
                                        }
                                    }
                                }
                            }
                            else {
                                foreach (var custom in foundCustoms) {
                                    int intUnlockId;
                                    // For islands, only entries whose UnlockId is an integer of at
                                    // least 45 are shown.
                                    if (int.TryParse(custom.UnlockId, out intUnlockId) && intUnlockId >= 45) {
                                        custom.Show(true);
                                        custom.DisplayParametricValue(param, true);
                                    }
                                }
                            }
                        }
                        else {
                            foreach (CustomItem custom in foundCustoms) {
                                custom.Show(true);
                                custom.DisplayParametricValue(param, true);
                            }
                        }
                    }
                }
            }

            if (name != null) {
                ParamsCrtName.text = string.Format("'{0}' {1}", item.Name, name);
            }
            else {
                ParamsCrtName.text = item.Name;
            }

            for (int i = 0; i < ParamsContainers.Length; ++i) {
                ParamsContainers[i].Show(i == idx, stats);
            }
        }
        else {
            mainContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Keeps vehicles in the bay and plane packages exclusive of each other. Sending a vehicle
    /// inside clears the starting aircraft's package param and unchecks the packages item, while
    /// checking packages sends bay vehicles back to an airport.
    /// </summary>
    private void ClearCargoForItem(BaseItem item) {
        if (item is VehicleItem) {
            FFParam cargoPrm = System.Array.Find(usedAircraft[0].Params, p => { return p.PType == FFParamType.ItemPlanePackages; });
            if (cargoPrm != null) {
                cargoPrm.PValue = string.Empty;

                var cargoableVehicleItem = System.Array.Find(CustomItems, c => { return c.ItemType == FFParamType.ItemPlanePackages; });
                cargoableVehicleItem.IsUsed = 0;   // Also mark it off
            }
            vehicleInCargo = item.ReliablePrefabName;
        }
        else if (item is CustomItem && ((CustomItem)item).ItemType == FFParamType.ItemPlanePackages && HasCargoInItsBay(usedAircraft[0])) {
            RemoveAllVehiclesFromBay();
        }
    }

    /// <summary>
    /// Only the location kind changes; the vehicles stay used and keep their parked airport index.
    /// </summary>
    private void RemoveAllVehiclesFromBay() {
        foreach (var v in VehicleItems) {
            FFParam vhclPrm = v.Params[0];
            if (vhclPrm.PType == FFParamType.LocationTransported) {
                vhclPrm.PType = FFParamType.LocationAirport;
            }
        }
    }

    private bool HasCargoInItsBay(ControllableItem controllable) {
        // Plane or truck packages count as cargo when the param has a value.
        FFParam cargoPrm = System.Array.Find(controllable.Params, p => { return (p.PType == FFParamType.ItemPlanePackages || p.PType == FFParamType.ItemTruckPackages); });
        return (cargoPrm != null && cargoPrm.HasValue);
    }

    /// Wind strength control
    private void OnWindStrength(AxSimpleDrag.DragData dragData) {
        var param = OnWeatherSlider(FFParamType.PresetWindStrength, dragData.DeltaX);
        RefreshWindVectors(param.PValue);
    }
    private void RefreshWindVectors(string windStrengthParam = null) {
        if (windStrengthParam == null) {
            var param = System.Array.Find(selectedTimeOfDay.Params, p => { return p.PType == FFParamType.PresetWindStrength; });
            windStrengthParam = param.PValue;
        }

        // Normalized strength times WindVectorsMaxLen gives the arrow length, which both raises
        // the sprite and sets its fill. For example, 0.5 with a max length of 100 moves it up 50,
        // and with a regular-length inverse of 0.01 the fill is 0.5.
        float controlHeight = Useful.TryParseFloat(windStrengthParam) * WindVectorsMaxLen;

        Useful.ChangeTransformLocalPos(WindVectors.transform, Useful.ElemName.Y, WindVectorsBaseY + controlHeight);
        WindVectors.fillAmount = controlHeight * WindVectorsRegularLenInv;
    }

    /// Wind direction control
    private void OnWindDirection(AxSimpleDrag.DragData dragData) {
        OnWeatherSlider(FFParamType.PresetWindDirection, dragData.DeltaY, true);
    }

    /// Lightning control
    private void OnLightningFreq(AxSimpleDrag.DragData dragData) {
        var param = OnWeatherSlider(FFParamType.PresetLightningFrequency, dragData.DeltaX);
        RefreshEpilepsyNote(param);
    }
    /// <summary>
    /// Presets without a lightning param leave the note as it was.
    /// </summary>
    private void RefreshEpilepsyNote(FFParam lightningParam = null) {
        if (lightningParam == null) {
            lightningParam = System.Array.Find(selectedTimeOfDay.Params, p => { return p.PType == FFParamType.PresetLightningFrequency; });
            if (lightningParam == null) {
                return;
            }
        }

        EpilepsyNote.SetActive(Useful.TryParseFloat(lightningParam.PValue) > 0f);
    }

    /// Returns affected parameter
    private FFParam OnWeatherSlider(FFParamType prmType, float delta, bool circular = false) {
        var param = System.Array.Find(selectedTimeOfDay.Params, p => { return p.PType == prmType; });

        float val = Useful.TryParseFloat(param.PValue);
        val = circular ? Useful.ClampAngle(val + delta * 360f, 0f) : Mathf.Clamp01(val + delta * 3f);

        param.PValue = val.ToString("F4");

        var itemInvolved = System.Array.Find(CustomItems, c => { return c.ItemType == prmType; });
        itemInvolved.DisplayParametricValue(param);

        return param;
    }

    private void OnCloseConfigurableParams() {
        ShowConfigurableParams(null);
        Useful.PlayClickButtonSound();
    }

    //---------------------------------------------------------------------------------------------

    public override UICheckbox GetMenuCheckbox() {
        return MenuCheckbox;
    }

    public enum StartLocType {
        Airport,
        Island
    }

    [System.Serializable]
    public class BaseItem {
        public string Name;
        public string UnlockId;
        public UIButtonMessage Button;
        public GameObject Lock;

        /// <summary>
        /// UnlockId, or Name when UnlockId is empty. Vehicle cargo lookups and vehicleInCargo use
        /// it as the identity.
        /// </summary>
        public string ReliablePrefabName {
            get {
                return !string.IsNullOrEmpty(UnlockId) ? UnlockId : Name;
            }
        }

        /// <summary>
        /// Destroying and nulling Lock is what marks an item unlocked for every check in the menu.
        /// </summary>
        public virtual void RemoveLock() {
            if (Lock != null) {
                Object.Destroy(Lock);
                Lock = null;
            }
        }
    }

    [System.Serializable]
    public class ConfigurableItem : BaseItem {
        public FFParam[] Params;
    }

    [System.Serializable]
    public class ControllableItem : ConfigurableItem {
        [Space(5)]
        public GameObject Highlight;
        [TextArea(2, 7)]
        public string Stats;

        [Space(5)]
        public int ParkedLocationIndex = -1;

        /// <summary>
        /// Usage is stored only as the highlight object's active state; there is no separate flag.
        /// </summary>
        public bool IsUsed {
            get {
                return Highlight.activeSelf;
            }
            set {
                Highlight.SetActive(value);
            }
        }
    }

    [System.Serializable]
    public sealed class AircraftItem : ControllableItem {

    }

    [System.Serializable]
    public sealed class VehicleItem : ControllableItem {

    }

    [System.Serializable]
    public sealed class StartLocItem : ConfigurableItem {
        public StartLocType LocType;

        [HideInInspector]
        public Airport Airport;
    }

    [System.Serializable]
    public sealed class TimeOfDayItem : ConfigurableItem {
        public int TimeOfDayUniqueId;
        public int WeatherUniqueId;
    }

    [System.Serializable]
    public sealed class CustomColorItem : ConfigurableItem {
        [HideInInspector]
        public ControllableItem ControllableParentItem;
    }

    [System.Serializable]
    public sealed class CustomItem : BaseItem {
        public GameObject Highlight;
        public FFParamType ItemType;
        public bool PreventUncheck;
        public bool ValueSlider;

        public bool ToUseByDefault;

        /// <summary>
        /// Value sliders always report 2. On/off items report 1 only when the highlight is active
        /// and parented to this item's own button. Setting 1 reparents the highlight there, keeping
        /// its scale, and the setter does nothing for sliders.
        /// </summary>
        public int IsUsed {
            get {
                return (!ValueSlider ? (Highlight.activeSelf && Highlight.transform.parent == Button.transform) ? 1 : 0 : 2);
            }
            set {
                if (!ValueSlider) {
                    Highlight.SetActive(value == 1);
                    if (value == 1) {
                        Transform highlightTransf = Highlight.transform;
                        Vector3 lscale = highlightTransf.localScale;
                        highlightTransf.parent = Button.transform;
                        highlightTransf.localPosition = Vector3.zero;
                        highlightTransf.localScale = lscale;
                    }
                }
            }
        }

        /// <summary>
        /// Sliders switch from the button component to the AxSimpleDrag component once unlocked.
        /// </summary>
        public override void RemoveLock() {
            base.RemoveLock();

            if (ValueSlider) {
                var axSimpleDrag = Button.GetComponent<AxSimpleDrag>();

                Button.enabled = false;
                if (axSimpleDrag != null) {
                    axSimpleDrag.enabled = true;
                }
            }
        }

        public void Show(bool show) {
            Button.gameObject.SetActive(show);
        }

        /// <summary>
        /// For on/off items an empty param clears the check. A value sets it either always or, with
        /// checkId, only when it equals this UnlockId; a mismatch leaves the state as it was. For
        /// sliders, wind direction rotates the highlight by minus the value in degrees, and other
        /// types use the value as the sprite's fill.
        /// </summary>
        public void DisplayParametricValue(FFParam param, bool checkId = false) {
            if (!ValueSlider) {
                if (!param.HasValue) {
                    IsUsed = 0;
                }
                else if (!checkId || UnlockId == param.PValue) {
                    IsUsed = 1;
                }
            }
            else {
                float paramValue = Useful.TryParseFloat(param.PValue);
                if (ItemType == FFParamType.PresetWindDirection) {
                    Highlight.transform.localEulerAngles = new Vector3(0f, 0f, -paramValue);
                }
                else {
                    var sprite = Highlight.GetComponent<UISprite>();
                    sprite.fillAmount = paramValue;
                }
            }
        }
    }

    [System.Serializable]
    public sealed class ParamsContainer {
        public GameObject Container;
        public UILabel StatsValues;

        /// <summary>
        /// Stats text is only written when the container is shown and stats are given, so start
        /// locations, presets and system items leave the previous text.
        /// </summary>
        public void Show(bool show, string stats) {
            Container.SetActive(show);

            if (show && StatsValues != null && stats != null) {
                StatsValues.text = stats;
            }
        }
    }
}
