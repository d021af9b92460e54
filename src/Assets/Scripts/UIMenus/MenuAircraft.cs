/*
 * Runs an aircraft showcase menu. On enable, each Data entry is bound to the mission object with
 * the same array position, and then one aircraft is shown at a time. The shown aircraft fills the
 * spec labels with metric and aviation/imperial conversions and resets the cameras. OneTimeInit
 * routes the gear, doors, interior and livery buttons to their handlers by method name, and it
 * must run before the menu is enabled because OnEnable reads the manager. Every frame, Update
 * mirrors gear and door states onto the button sprites. On the first frame after the manager's
 * deep fade-out, it also hides every aircraft except the selected one.
 */
using UnityEngine;
using System;
using Constants;
using UnityEngineX;



/// <summary>
/// Scripts on menu Aircraft in Unity.
/// </summary>
public class MenuAircraft : MenuBaseMain {

  #region Inspector parameters

  public UICheckbox MenuCheckbox;

  [Space(5)]
  public AircraftData[] Data;

  [Space(5)]
  public UILabel Name;
  public UILabel Description;
  public UILabel Length;
  public UILabel Width;
  public UILabel Height;
  public UILabel MaxSpeed;
  public UILabel CriticalSpeed;
  public UILabel StallSpeed;
  public UILabel TakeoffSpeed;
  public UILabel LandingSpeed;
  public UILabel TakeoffDist;
  public UILabel LandingDist;
  public UILabel GLimits;
  public UILabel TWRatio;

  /// <summary>
  /// Indexed by the IdxLndGearBttn to IdxLiveryBttn constants below, so at least four entries are
  /// needed.
  /// </summary>
  public ButtonGeneric[] Buttons;
  #endregion

  public UILabel LandingGearTitle;


  #region Private fields

  [Space(5)]
  public float DefaultCamDist = 61f;
  public float DefaultCamXDeg = 135f;
  public float DefaultCamYDeg = 13f;
  public float DefaultCamFOV = 40f;


  private UIManager manager;
  private MissionsManager missionsMng;

  /// <summary>
  /// -1 means no selection. It is reset to -1 on both enable and disable, and Update returns early
  /// while it is negative.
  /// </summary>
  int idxSelectedAircraft = -1;

  /// <summary>
  /// True from OnEnable until the first Update after the fade-out, unless some aircraft's object
  /// was inactive when filled. While it is true, SelectAircraft leaves unselected aircraft active
  /// and applies the default orbit.
  /// </summary>
  bool atStart;

  #endregion

  #region Constants

  private const int IdxLndGearBttn = 0;
  private const int IdxDoorsBttn = 1;
  private const int IdxInteriorBttn = 2;
  private const int IdxLiveryBttn = 3;

  #endregion



  #region Common methods

  /// <summary>
  /// Sets the method name each button sends as its message, which reaches the OnLandingGear,
  /// OnDoors, OnInterior and OnLivery handlers below. Renaming those methods means changing these
  /// strings too.
  /// </summary>
  public void OneTimeInit(UIManager manager) {
    this.manager = manager;
    missionsMng = manager.MissionsMng;

    Buttons[IdxLndGearBttn].BttnMessage.functionName = "OnLandingGear";

    Buttons[IdxDoorsBttn].BttnMessage.functionName = "OnDoors";

    Buttons[IdxInteriorBttn].BttnMessage.functionName = "OnInterior";

    Buttons[IdxLiveryBttn].BttnMessage.functionName = "OnLivery";
  }

  void OnEnable() {
    atStart = true;

    // The running index is the mission object ID. If any one aircraft is inactive, atStart is
    // cleared, which skips both the deferred hide pass and the default orbit.
    int idx = 0;
    foreach(AircraftData data in Data) {
      if(!data.Fill(manager.MissionsMng.CrtMission, idx++))
        atStart = false;
    }
    
    idxSelectedAircraft = -1;
    SelectAircraft(0);
  }

  /// <summary>
  /// Drops the component references so they are fetched again from the current mission the next
  /// time the menu opens.
  /// </summary>
  void OnDisable() {
    foreach(AircraftData data in Data) {
      data.Release();
    }

    idxSelectedAircraft = -1;
  }

  #endregion


  #region Per-frame methods

  void Update() {
    if(idxSelectedAircraft < 0)
      return;

    // Flickering lights wont match among aircrafts: we'll simply have each one flicker by themselves
    int gearState = Data[idxSelectedAircraft].Aircraft.GearStateByAnimation;
    // A negative gear state is treated as mid-animation, so the button flickers. A state of 1
    // lights it, and any other value turns it off.
    if(gearState < 0)
      Buttons[IdxLndGearBttn].EnableDisableFrontSprites(Useful.FlickerOn);
    else
      Buttons[IdxLndGearBttn].EnableDisableFrontSprites(gearState==1);

    // Doorsflickering as well, but with three possibilities
    Interior.DoorState ds = GetDoorsStates();
    // ToOpen here is the mixed-state marker returned by GetDoorsStates, which falls to the flicker
    // branch.
    if(ds == Interior.DoorState.Open)
      Buttons[IdxDoorsBttn].EnableDisableFrontSprites(true);
    else if(ds == Interior.DoorState.Closed)
      Buttons[IdxDoorsBttn].EnableDisableFrontSprites(false);
    else
      Buttons[IdxDoorsBttn].EnableDisableFrontSprites(Useful.FlickerOn);


    // On 1st run after opening, de-activate all except for the selected one
    if(atStart && !manager.IsDeepFadeOut) {
      // Waits until the deep fade-out ends so that all aircraft stay active until then. It runs
      // only once because atStart is cleared right after.
      for(int idx=0; idx<Data.Length; idx++) {
        if(idx != idxSelectedAircraft)
          Data[idx].Aircraft.gameObject.SetActive(false);
      }

      atStart = false;
    }
  }


  /// <summary>
  /// Uses entry 0's state as the reference and returns it if every other counted door matches; any
  /// mismatch returns ToOpen. Entries whose IdxTwinOperation is not below their own index, or whose
  /// Removable is 1, are not compared. Example: three doors with twin index -1 and states Open,
  /// Open, Closed give ToOpen.
  /// </summary>
  Interior.DoorState GetDoorsStates() {
    Interior.DoorOperation[] doorOps = Data[idxSelectedAircraft].AircraftInterior.DoorsOperations;
    Interior.DoorState ds = doorOps[0].CrtDoorState;
    for(int i=1; i<doorOps.Length; i++) {
      Interior.DoorOperation doorOp = doorOps[i];
      if(doorOp.IdxTwinOperation >= i)
        continue;

      if(doorOps[i].Removable == 1)
        continue;     // If the door is supposed to be removed, skip it completely

      if(doorOp.CrtDoorState != ds) {
        return Interior.DoorState.ToOpen;
      }
    }

    return ds;
  }

  #endregion


  #region On message methods

  /// <summary>
  /// Finds the entry that owns the sending button. An unknown sender, or reselecting the current
  /// aircraft, does nothing and plays no sound.
  /// </summary>
  void OnSelectAircraft(GameObject buttonSender) {
    int idx = Array.FindIndex(Data, data => data.Button.gameObject == buttonSender);
    if(idx >= 0 && idx != idxSelectedAircraft) {
      SelectAircraft(idx);
      Useful.PlayClickButtonSound();
    }
  }

  /// <summary>
  /// Activates and lights the chosen entry and fills the labels, livery button and camera state
  /// from it. The other entries get their buttons dimmed and, outside the opening pass, their
  /// objects hidden.
  /// </summary>
  void SelectAircraft(int idx) {
    idxSelectedAircraft = idx;

    for(int i=0; i<Data.Length; i++) {
      AircraftData data = Data[i];
      if(i == idx) {
        data.Aircraft.gameObject.SetActive(true);
        data.Button.EnableDisableFrontSprites(true);

        Name.text = data.Name;
        Description.text = data.Description;
        Length.text = GetDistString(data.Aircraft.InfoLength);
        Width.text = GetDistString(data.Aircraft.InfoWidth);
        Height.text = GetDistString(data.Aircraft.InfoHeight);
        MaxSpeed.text = GetSpeedString(data.Aircraft.MaxSpeed);
        CriticalSpeed.text = GetSpeedString(data.Aircraft.CriticalSpeed);
        // Example: limits of 7.5 and -3 are shown as "+7.5  / -3.0".
        GLimits.text = string.Format("+{0:F1}  / {1:F1}", data.Aircraft.GLimitPositive, data.Aircraft.GLimitNegative);
        SetVariableInfo(data.Aircraft);

        // Livery, additional logic in next lines
        ButtonGeneric bttnLivery = Buttons[IdxLiveryBttn];
        // Liveries are looked up from the mission manager's vehicle preparation by the entry's
        // Name, so Name must match that record.
        string[] liveries = missionsMng.FindVehiclePrep(data.Name).Liveries;
        if(liveries.Length > 0) {
          bttnLivery.EnableDisableButton(true);      // enable livery change
          string crtLivery = data.AircraftMat.GetLiveryMaterial().name;
          // If the current material name is not in the list, idxCrt is -1 and is passed as is to
          // GetLiveryName.
          int idxCrt = Array.FindIndex(liveries, s => s == crtLivery);
          bttnLivery.SetFrontTextValue( CommonMatManager.GetLiveryName( idxCrt, liveries.Length ) );
        } else {
          bttnLivery.EnableDisableButton(false);     // no livery for change
          bttnLivery.SetFrontTextValue(string.Empty);
        }

        FollowCams cams = manager.Cams;
        cams.ResetCamViews(data.AircraftCamViews);       // in combination, resetting common camera configuration

        if(atStart)
          cams.SetOrbit(DefaultCamDist, DefaultCamXDeg, DefaultCamYDeg);

        cams.SetCamerasFOV(DefaultCamFOV);

        // Common to all aircrafts: close off opened doors by default when switching to them
        foreach(Interior.DoorOperation operation in data.AircraftInterior.DoorsOperations) {
          // Runs on every selection, including the automatic one when the menu is enabled.
          operation.CloseIfStartsOpenInViewerMenu();
        }
      } else {

        if(!atStart) 
          data.Aircraft.gameObject.SetActive(false);     // will be active at 1st frame since Update()
        data.Button.EnableDisableFrontSprites(false);
      }
    }

    // Re-set initial buttons states
    Buttons[IdxInteriorBttn].EnableDisableFrontSprites(false); // start with interior camera off
  }

  /// <summary>
  /// Fixed-wing aircraft, and VTOLs with the gear up, show their conventional speeds, distances and
  /// thrust ratio. A VTOL with the gear down or lowering shows zeros tagged (VTOL), and a tilt-wing
  /// uses its full thrust acceleration instead.
  /// </summary>
  void SetVariableInfo(AircraftPhysics aircraft, bool refreshLndGearLabel = true) {
    VTOLPhysics vtol = aircraft as VTOLPhysics;
    if(vtol == null || !vtol.GearDownOrLowering) {
      StallSpeed.text = GetSpeedString(aircraft.StallSpeed);
      TakeoffSpeed.text = GetSpeedString(aircraft.TakeOffSpeed);
      LandingSpeed.text = GetSpeedString(aircraft.LandingSpeed);
      TakeoffDist.text = GetDistString(aircraft.InfoTakeoffDist, false);
      LandingDist.text = GetDistString(aircraft.InfoLandingDist, false);
      // Example: a MaxThrustAcc of 12 is shown as 1.20.
      TWRatio.text = (aircraft.MaxThrustAcc * 0.1f).ToString("F2"); // 1/10 of g

    } else {
     
      StallSpeed.text = "0  (VTOL)";
      TakeoffSpeed.text = "0  (VTOL)";
      LandingSpeed.text = "0  (VTOL)";
      TakeoffDist.text = "0  (VTOL)";
      LandingDist.text = "0  (VTOL)";

      TiltWingPhysics tw = aircraft as TiltWingPhysics;
      float thrAcc = tw != null ? tw.MaxThrustAccFull : vtol.MaxThrustAcc;
      TWRatio.text = string.Format("{0:F2}  (VTOL)", thrAcc*0.1f); // 1/10 of g
    }
    // VTOLs pair the gear with wings and other aircraft with flaps, matching what OnLandingGear
    // moves along with the gear.
    LandingGearTitle.text = (vtol==null
      ? "LND.GEAR\n& FLAPS"
      : "LND.GEAR\n& WINGS"
    );
  }


  /// <summary>
  /// Converts metres to feet at 3.28084 per metre. The short form keeps one decimal on one line,
  /// and the long form rounds to whole numbers on two lines. Example: 10 m in short form gives 10.0
  /// and 32.8.
  /// </summary>
  string GetDistString(float distM, bool shortDist = true) {
    float distFeet = distM * 3.28084f;

    if(shortDist)
      return string.Format("{0:F1} {1}   {2:F1} {3}",
        distM, Useful.GetDistanceUnitString(true, Useful.UnitsStandard.Metric),
        distFeet, Useful.GetDistanceUnitString(true, Useful.UnitsStandard.Aviation)
      );

    return string.Format("{0:F0} {1}\n{2:F0} {3}",
      distM, Useful.GetDistanceUnitString(true, Useful.UnitsStandard.Metric),
      distFeet, Useful.GetDistanceUnitString(true, Useful.UnitsStandard.Aviation)
    );
  }

  /// <summary>
  /// Converts m/s to km/h, knots and mph, with km/h on the first line. Example: 100 m/s gives 360,
  /// 194 and 224.
  /// </summary>
  string GetSpeedString(float speedMS) {
    float speedKmh = speedMS * 3.6f;
    float speedKts = speedMS * 1.94384f;
    float speedMph = speedMS * 2.23694f;
    return string.Format("{0:F0} {1}\n{2:F0} {3}   {4:F0} {5}",
      speedKmh, Useful.GetSpeedUnitString(Useful.UnitsStandard.Metric),
      speedKts, Useful.GetSpeedUnitString(Useful.UnitsStandard.Aviation),
      speedMph, Useful.GetSpeedUnitString(Useful.UnitsStandard.Imperial)
    );
  }


  /// <summary>
  /// Continues only when ToggleLandingGear(true) reports success. The gear state is read after the
  /// toggle. A VTOL then sets thrust angle input Y to -1 when the gear is going down or 0
  /// otherwise, and refreshes its gear-dependent labels. Any other aircraft sets its flaps to 1 or
  /// 0 instead.
  /// </summary>
  void OnLandingGear() {
    if(idxSelectedAircraft < 0) 
      return;

    AircraftPhysics aircraft = Data[idxSelectedAircraft].Aircraft;
    if(!aircraft.ToggleLandingGear(true))
      return;

    bool landingStateNow = aircraft.GearDownOrLowering;

    VTOLPhysics vtol = aircraft as VTOLPhysics;
    if(vtol != null) {
      vtol.ReceiveThrustAngleInput(new Vector2(0f, landingStateNow ? -1f : 0f));
      SetVariableInfo(vtol, false);

    } else {
      aircraft.ChangeFlapsState(landingStateNow ? 1f : 0f);
    }

    Useful.PlayClickButtonSound();
  }


  /// <summary>
  /// Acts only when all counted doors agree, so a press during a transition is ignored. Each door
  /// is toggled by index, using the same skip rules as GetDoorsStates.
  /// </summary>
  void OnDoors() {
    Interior.DoorState ds = GetDoorsStates();

    if(ds == Interior.DoorState.Open || ds == Interior.DoorState.Closed) {
      Interior interior = Data[idxSelectedAircraft].AircraftInterior;
      Interior.DoorOperation[] doorOps = interior.DoorsOperations;
      for(int i=0; i<doorOps.Length; i++) {
        if(doorOps[i].IdxTwinOperation >= i)
          continue;

        if(doorOps[i].Removable == 1)
          continue;     // If the door is supposed to be removed, skip it completely
        
        interior.DoorOperationToggle(i);
      }

      Useful.PlayClickButtonSound();
    }
  }

  /// <summary>
  /// The button's lit state is the source of truth: it is inverted, and the new value drives both
  /// the near objects and the near camera.
  /// </summary>
  void OnInterior() {
    ButtonGeneric bttnInt = Buttons[IdxInteriorBttn];
    bool show = !bttnInt.AreFrontSpritesEnabled();
    bttnInt.EnableDisableFrontSprites(show);
    Data[idxSelectedAircraft].AircraftCamViews.ChangeNearObjects(show);
    manager.Cams.EnableDisableNearCamera(show);
    Useful.PlayClickButtonSound();
  }

  void OnLivery() {
    AircraftData data = Data[idxSelectedAircraft];
    MatIllumOcc mat = data.AircraftMat;

    string[] liveries = missionsMng.FindVehiclePrep(data.Name).Liveries;
    string crtLivery = mat.GetLiveryMaterial().name;
    int idx = Array.FindIndex(liveries, s => s == crtLivery);
    // Wraps to the first livery after the last one. A current livery missing from the list (-1)
    // moves to index 0.
    idx = (idx+1)%liveries.Length;     // next iteration
    mat.SetNewLiveryMaterial(liveries[idx]);
    Buttons[IdxLiveryBttn].SetFrontTextValue( CommonMatManager.GetLiveryName(idx, liveries.Length) );
    Useful.PlayClickButtonSound();
  }

  #endregion


  #region Overriden base methods

  public override UICheckbox GetMenuCheckbox() {
    return MenuCheckbox;
  }

  #endregion


  // Auxiliar serializable class for each Aircraft data
  [Serializable]
  public sealed class AircraftData {
    /// <summary>
    /// Shown as the aircraft title and used as the key for the vehicle's livery list.
    /// </summary>
    public string Name;
    public string Description;
    public ButtonGeneric Button;

    #region Aircraft components not to be filled at inspector
    [HideInInspector] 
    public AircraftPhysics Aircraft;
    [HideInInspector] 
    public CamViews AircraftCamViews;
    [HideInInspector] 
    public Interior AircraftInterior;
    [HideInInspector] 
    public MatIllumOcc AircraftMat;
    #endregion

    /// <summary>
    /// Uses a mission to retrieve each aircraft from the level.
    /// The order to be fetched from the mission must be the same of 
    /// this.Data array from the current script, so it's proper to use
    /// the referece to this.Data for this.
    /// </summary>
    /// <param name="crtMission">Mission where to get the aircraft from.</param>
    /// <param name="id">Object ID to use from the current Mission to retrieve the aircraft</param>
    /// <returns>Whether the aircraft is active or not in the level.</returns>
    public bool Fill(Mission crtMission, int id) {
      // The other components are all reached from the aircraft: camera views on the same object,
      // the interior through those views, and the livery material component.
      Aircraft = crtMission.GetComponentOfMissionObject<AircraftPhysics>(id);
      AircraftCamViews = Aircraft.GetComponent<CamViews>();
      AircraftInterior = AircraftCamViews.Interior;
      AircraftInterior.ChangeInnerObjectsVisibility(true, 3);  // kept shown (lights and pilots), as for a person inside
      AircraftMat = Aircraft.GetComponent<MatIllumOcc>();
      Aircraft.ShowcasedInViewer = true;

      // Returned so that OnEnable can tell whether any aircraft started inactive.
      return Aircraft.gameObject.activeSelf;
    }

    public void Release() {
      Aircraft = null;
      AircraftCamViews = null;
      AircraftInterior = null;
      AircraftMat = null;
    }
  }

}
