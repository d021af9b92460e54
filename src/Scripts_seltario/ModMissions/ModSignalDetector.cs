/*
 * Runs a search mission where the player flies an aircraft toward a hidden signal object. Once
 * airborne, Update samples the horizontal distance to the target at an interval that shortens as
 * the aircraft nears it. Each sample says whether the aircraft is getting closer or moving
 * farther, and plays a beep pitched up or down with a short sprite flash. Coming within FoundRange
 * horizontally while above the target by less than FoundAltitude counts as found. After that, a 3
 * s wait precedes a successful mission end, with throttle overridden and only brakes left to the
 * player.
 */
using UnityEngine;

public class ModSignalDetector : ModMission
{
    // ===============================
    // Private
    // ===============================

    private Mission mission;
    /// <summary>
    /// Set only when mission data exists. Otherwise the component is disabled and Update never uses
    /// it.
    /// </summary>
    private AircraftPhysics aircraft;
    private Transform targetSignal;
    private PanelGame gamePanel;
    private GameObject detectorUI;
    private UILabel rangeLabel;
    private UISprite beepSprite;
    private AudioSource beepSource;
    /// <summary>
    /// Countdown to the next distance check. It is set to float.MaxValue once the target is found
    /// and serves as the finished flag.
    /// </summary>
    private float checkTimer;
    /// <summary>
    /// Length of the beep flash, or the delay before ending the mission once found.
    /// </summary>
    private float beepTimer;
    [Space(5)]
    public GameObject PrefabDetectorUI;
    public float TimeCheckRange = 2.0f;
    public float TimeCheckRangeClose = 0.4f;
    public float CloseRange = 4000.0f;
    public float FoundRange = 800.0f;
    public float FoundAltitude = 1600.0f;
    public string NameRangeLabel = "RangeLabel";
    public string NameBeepSprite = "BeepSprite";
    [Space(5)]
    public AudioClip BeepClip;
    [Range(0.0f, 1.0f)]
    public float BeepVolume = 0.5f;
    [Range(0.0f, 0.7f)]
    public float BeepPitchVariation = 0.2f;
    /// <summary>
    /// Starts at MaxValue so the first sample always reports getting closer.
    /// </summary>
    float lastDist = float.MaxValue;

    // ===============================
    // Methods
    // ===============================
    public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
    {
        //Store here the mission
        this.mission = mission;

        //Grab my mod prop
        int idxParam =
            mo.FindParam(Mission.MsTypeParam.ModMissionData);

        if (idxParam >= 0)
        {
            //Store reference of missions elements
            Mission.MsParam param = mo.Params[idxParam];
            int[] prms = param.ParseMultipleIntValues();
            aircraft = mission.GetComponentOfMissionObject
                <AircraftPhysics>(prms[0]);
            targetSignal = mission.GetMissionGameObject(prms[1]).transform;

            //Panel of the game to store my UI
            gamePanel = Useful.UseGamePanel;
            //Instantiate and parent my mod UI
            Transform detector = CreateCustomMissionUI(PrefabDetectorUI, gamePanel);
            detectorUI = detector.gameObject;
            // Child objects are looked up by the configured names, so the prefab must contain
            // both.
            rangeLabel = detector.FindChild(NameRangeLabel).GetComponent<UILabel>();
            beepSprite = detector.FindChild(NameBeepSprite).GetComponent<UISprite>();
            beepSource = Useful.AddSoundEffect(gameObject, BeepClip, false, BeepVolume);
        }
        else //if not in mission disable
        {
            enabled = false;
        }
    }

    void OnDestroy()
    {
        if (detectorUI != null) {
            Destroy(detectorUI);
            detectorUI = null;
        }
        // The beep source added in setup is released along with the UI.
        Useful.RemoveSoundSource(beepSource);
    }

    void Update() {
        //Check first if we're done
        if (checkTimer == float.MaxValue) {
            // In the found state only this delay runs, and it is reached because checkTimer was
            // set to float.MaxValue.
            beepTimer -= Time.deltaTime;
            if (beepTimer <= 0.0f) {
                //Finished correctly
                mission.MissionsMng.OnMissionOver(true, "S.O.S. signal source found!", false);
                //Override the throttle input and leave only the brakes to the player
                AircraftUserInput input = aircraft.GetComponent<AircraftUserInput>();
                input.ReceiveThrottleInput(new Vector2(0.0f, 1.0f));
                input.Limited = LimitedControl.AnyBrakes;
                //Stop
                enabled = false;
            }
            return;
        }
        //Wait until we are airborne
        if (!aircraft.IsAboveGndOrFast) {
            // TAKEOFF is shown only when the player controls this aircraft and it is nearly
            // stationary.
            if (mission.CrtControllable.PhysSystem == aircraft && aircraft.ForwardSpeed < 0.1f) {
                rangeLabel.text = "TAKEOFF";
            }
            return;
        }
        //Check distance
        checkTimer -= Time.deltaTime;
        if (checkTimer <= 0.0f) {

            //Calculate distance
            Vector3 vDirFromSignal = aircraft.Position - targetSignal.position;
            // Horizontal distance only, since height is tested separately against FoundAltitude.
            float rangeXZ = Useful.GetPlanarVector2D(vDirFromSignal, false).magnitude;

            //Decide
            if (rangeXZ < FoundRange && vDirFromSignal.y < FoundAltitude && vDirFromSignal.y > 0) {
                //Here we're close
                Color mostImportantColor = Useful.UseUIManager.ImportantColor;
                rangeLabel.text = "FOUND!";
                rangeLabel.color = mostImportantColor;
                beepSprite.color = mostImportantColor;
                beepSprite.enabled = true;
                checkTimer = float.MaxValue;
                beepTimer = 3.0f;
                gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.Success);

                //Enforce dumb followed camera to have clear look
                FollowCams missionCams = Useful.UseFollowCams;
                missionCams.SelectCamPivot(CamPivot.Flavour.Forward_Floating, false, CamPivot.Grouping.Any);
                missionCams.SetTrackOther(targetSignal, -20.0f);
            }
            else {
                //Here the distance remains, check if getting closer
                if (rangeXZ <= lastDist) {
                    Color mostImportantColor = Useful.UseUIManager.ImportantColor;
                    rangeLabel.text = "GETTING CLOSER";
                    rangeLabel.color = mostImportantColor;
                    beepSprite.color = mostImportantColor;
                    beepSource.pitch = 1.0f + BeepPitchVariation;
                } else {
                    rangeLabel.text = "MOVING FARTHER";
                    rangeLabel.color = Color.red;
                    beepSprite.color = Color.red;
                    beepSource.pitch = 1.0f - BeepPitchVariation;
                }
                beepSource.Play();
                beepSprite.enabled = true;
                lastDist = rangeXZ;

                //Calculate check interval
                float lerp = Mathf.InverseLerp(0.0f, CloseRange, rangeXZ);
                // With defaults, 2000 m gives lerp 0.5 and a 1.2 s interval, while 4000 m or more
                // clamps to 2.0 s and 0 m gives 0.4 s.
                checkTimer = Mathf.Lerp(TimeCheckRangeClose, TimeCheckRange, lerp);
                // The sprite stays visible for 0.2 s, counted down by the branch below between
                // checks.
                beepTimer = 0.2f;
            }
        }
        //Turn off beep sigal when expired
        else if (beepTimer > 0.0f) {
            beepTimer -= Time.deltaTime;
            if (beepTimer <= 0.0f) {
                beepSprite.enabled = false;
            }
        }
    }
}
