/*
 * Drives the autopilot panel for a linked aircraft AI. LinkTo accepts only an AircraftAIInput,
 * reparents the speed, altitude and button modules under their pivots, and seeds the UI from the
 * AI's current autopilot state. Drag and button handlers turn player input into speed, altitude
 * and heading targets on the AI, snapped to unit-dependent increments, and light the indicators
 * for the modes that are on. Altitude and heading changes do not rebuild the AI path at once; they
 * arm a countdown that UpdateUI runs down each frame before calling SetParametricPath or
 * RefreshPathAltitude, chosen by the recorded importance. UpdateUI also follows the airborne
 * state, restarting stabilize on takeoff and clearing every indicator when the aircraft stops
 * being airborne.
 */
using UnityEngine;

public class ModuleAutoPilotUI : ModuleGameUI
{
    [Space(5f)]
    public Transform SpeedModule;
    public Transform SpeedModulePivot;
    public UILabel SpeedValLabel;
    public UILabel SpeedUnitLabel;
    public UISprite SpeedLightOn;

    [Space(5f)]
    public Transform AltModule;
    public Transform AltModulePivot;
    public UILabel AltValLabel;
    public UILabel AltUnitLabel;
    public UISprite AltLightOn;


    [Space(5f)]
    public UILabel HeadingNumericLabel;
    public UILabel HeadingCardinalLabel;
    public UISprite HeadingLightOn;


    [Space(5f)]
    public Transform StabilizeButton;
    public Transform StabilizeButtonPivot;

    [Space(5f)]
    public Transform LoiterButton;
    public Transform LoiterButtonPivot;
    public UISprite LoiterLightOn;


    [Space(5f)]
    public Transform HoverButton;
    public UISprite HoverLightOn;

    [Space(5f)]
    public UISprite FollowRouteLightOn;

    public UISprite LandNearLightOn;


    [Space(5f)]
    public Color ActiveColor;
    public Color InactiveColor;


    // Routine control
    public float SpeedIncrementKMH = 10f;
    public float SpeedIncrementOther = 5f;
    public float SpeedDragDelta = 0.01f;

    /// <summary>
    /// Altitude step in meters for standard 0, otherwise in feet; AltDragDelta is the drag distance
    /// per step.
    /// </summary>
    public float AltIncrementM = 100f;
    public float AltIncrementFT = 300f;
    public float AltDragDelta = 0.01f;

    /// <summary>
    /// Lower bound, in internal units, for every altitude target set through RefreshAltitude or
    /// stabilize.
    /// </summary>
    public float MinAltitudeAllowed = 100f;

    /// <summary>
    /// Heading moves in these degree steps and is dragged on the horizontal axis with its own
    /// per-step distance.
    /// </summary>
    public float HeadingIncrement = 5f;
    public float HeadingDragDelta = 0.005f;


    /// <summary>
    /// Stays null while unlinked; IsInactive tests it, and UpdateUI and every event handler return
    /// early on it.
    /// </summary>
    protected AircraftAIInput aircraftAI = null;  // to access autopilot params
    protected AircraftPhysics aircraftPhys = null;
    /// <summary>
    /// Non-null only when the linked AI is a VTOL; it drives the hover button's visibility and the
    /// hover state queries.
    /// </summary>
    protected VTOLAIInput vtolAI = null;


    // Auto pilot usability control
    protected bool apUsable = false;


    // Helpers
    float speedCrtDragDelta = 0f;
    float altCrtDragDelta = 0f;
    float headingCrtDragDelta = 0f;

    /// <summary>
    /// Unrounded speed and altitude targets in internal units; the shown values are these truncated
    /// to a whole increment, so the fraction from small drags is not lost.
    /// </summary>
    float speedFloating = 0f;
    float altFloating = 0f;



    // Param path framerate control
    protected const float RefreshParametricPathTime = 0.8f;

    protected float refreshParametricPathTimer = 0f;
    /// <summary>
    /// A heading drag always sets 1, while an altitude drag sets 2 only when nothing is pending, so
    /// a pending heading change keeps the full rebuild.
    /// </summary>
    protected int refreshImportance = 0;    // 0 = none; 1 = max, avoid ground; 2 = average, reduce force


    protected bool IsInactive
    {
        get { return aircraftAI == null; }
    }


    public override void EnableDisableInput(bool enable, bool inMainMenu)
    {
        // Passing the AI's current targets as reset values re-snaps the labels to the increment
        // grid without changing by any steps.
        if (enable && !inMainMenu && aircraftAI != null)
        {
            RefreshSpeed(0, aircraftAI.APSpeed);
            RefreshAltitude(0, aircraftAI.APAltitude);
        }
    }


    public override void LinkTo(MonoBehaviour mechanism, bool missionOver)
    {
        // Any mechanism that is not an AircraftAIInput, including null, unlinks the panel.
        aircraftAI = (mechanism != null) ? (mechanism as AircraftAIInput) : null;
        if (aircraftAI != null)
        {
            SetCurrentUIMechanism(PanelGame.UIMechanism.AircraftAutoPilot);

            // Operations on link
            LinkOperations();
        }
        else
        {
            UnlinkOperations();
        }
    }


    /// <summary>
    /// aircraftPhys, apUsable and vtolAI are assigned before OnAPStabilize runs, because stabilize
    /// reads all three.
    /// </summary>
    protected void LinkOperations()
    {
        foreach (GameObject go in UIContainers)
        {
            go.SetActive(true);
        }

        // Reparenting and then zeroing the local position snaps each module onto its pivot.
        SpeedModule.parent = SpeedModulePivot;
        SpeedModule.localPosition = Vector3.zero;

        AltModule.parent = AltModulePivot;
        AltModule.localPosition = Vector3.zero;


        StabilizeButton.parent = StabilizeButtonPivot;
        StabilizeButton.localPosition = Vector3.zero;

        LoiterButton.parent = LoiterButtonPivot;
        LoiterButton.localPosition = Vector3.zero;



        aircraftPhys = aircraftAI.Aircraft;
        // If the aircraft is grounded now, UpdateUI sets this at takeoff and stabilizes then.
        apUsable = aircraftPhys.IsAirborne;

        vtolAI = aircraftAI as VTOLAIInput;
        HoverButton.gameObject.SetActive(vtolAI != null);


        if (!aircraftAI.AutoPilotMode)      // auto-pilot idle => start stabilizing and refresh values
        {
            // The null sender takes stabilize's internal branch: the altitude target is written
            // straight to the AI, and speed is held at the current forward speed.
            aircraftAI.AutoPilotMode = true;
            OnAPStabilize(null);            // sets UI only
        }
        else
        {
            // Take current states for UI
            if (FollowRouteLightOn != null)     // check if initialized
            {
                ShowFollowRouteActiveStatus(false);     // init all of them
                ShowLandNearActiveStatus(false);

                // A checkpoint path takes precedence over a landing path.
                if (aircraftAI.IsCheckpointPath)
                {
                    ShowFollowRouteActiveStatus(true);
                }
                else if (aircraftAI.IsLandingPath)
                {
                    ShowLandNearActiveStatus(true);
                }
            }
        }
    }


    protected void UnlinkOperations()
    {
        // LinkTo has already nulled aircraftAI, so IsInactive turns UpdateUI and every handler
        // into no-ops from here on.
        aircraftPhys = null;

        foreach (GameObject go in UIContainers)
        {
            go.SetActive(false);
        }
    }


    public override void UpdateUI()
    {
        if (IsInactive)
        {
            return;
        }

        // Edge detection on airborne: apUsable turns true at takeoff and false when no longer
        // airborne, so each transition's action runs once.
        if (aircraftPhys.IsAirborne)
        {
            if (!apUsable)      // restart APs when plane takes off again
            {
                apUsable = true;
                OnAPStabilize(null);
            }

            // Countdown and parametric path update
            if (refreshParametricPathTimer > 0f)
            {
                refreshParametricPathTimer -= Time.deltaTime;

                // Fires on the first frame the timer reaches zero or below. Example: a heading
                // drag sets the timer to 0.8 and importance to 1; after about 0.8 s with no
                // further drag, SetParametricPath runs once and importance returns to 0.
                if (refreshParametricPathTimer <= RefreshParametricPathTime && refreshParametricPathTimer <= 0f)
                {
                    // Importance 0 or 1 rebuilds the whole path; importance 2, set by
                    // altitude-only drags, only refreshes the altitude of the current path.
                    if (refreshImportance <= 1)
                    {
                        aircraftAI.SetParametricPath();
                    }
                    else
                    {
                        aircraftAI.RefreshPathAltitude();
                    }

                    refreshImportance = 0;
                }
            }
            else                                        // deactivates alt if forced by land path
            {
                // With no rebuild pending, an active landing path keeps the altitude indicator
                // off.
                if (aircraftAI.IsLandingPath && AltLightOn.enabled)
                {
                    ShowAltitudeActiveStatus(false);
                }
            }

            // Startup throttle
            if (aircraftAI.APSpeedActiveInUI != SpeedLightOn.enabled)
            {
                ShowSpeedActiveStatus(!SpeedLightOn.enabled);
            }

            // While heading hold is inactive, follow the current aircraft heading
            if (!HeadingLightOn.enabled)
            {
                // RefreshHeading also writes APHeading, so the AI's heading target tracks the
                // actual heading.
                RefreshHeading(aircraftPhys.Heading);
            }
        }
        else if (apUsable)     // it has crashed
        {
            apUsable = false;
            // Zeroing the timer also discards any pending path rebuild.
            refreshParametricPathTimer = 0f;        // deactivate active auto pilot
            ShowActiveStatus(false, false, false, false, false, false, false);
        }
    }


    #region APStateControl

    /// <summary>
    /// Sets all seven indicators in one call; the optional flags default to off, so callers passing
    /// only three also clear loiter, hover, route and land.
    /// </summary>
    protected virtual void ShowActiveStatus(bool speed, bool alt, bool heading, bool loiter = false, bool hover = false, 
                                            bool route = false, bool land = false)
    {
        ShowSpeedActiveStatus(speed);
        ShowAltitudeActiveStatus(alt);
        ShowHeadingActiveStatus(heading);
        ShowLoiterActiveStatus(loiter);
        ShowHoverActiveStatus(hover);
        ShowFollowRouteActiveStatus(route);
        ShowLandNearActiveStatus(land);
    }


    /// <summary>
    /// Speed, altitude and heading tint their labels with the active or inactive color as well as
    /// toggling their light; the other modes only toggle a light.
    /// </summary>
    protected void ShowSpeedActiveStatus(bool active)
    {
        Color newColor = (active) ? ActiveColor : InactiveColor;

        SpeedValLabel.color = newColor;
        SpeedUnitLabel.color = newColor;

        SpeedLightOn.enabled = active;
    }


    protected void ShowAltitudeActiveStatus(bool active)
    {
        Color newColor = (active) ? ActiveColor : InactiveColor;

        AltValLabel.color = newColor;
        AltUnitLabel.color = newColor;

        AltLightOn.enabled = active;
    }


    protected void ShowHeadingActiveStatus(bool active)
    {
        Color newColor = (active) ? ActiveColor : InactiveColor;

        HeadingNumericLabel.color = newColor;
        HeadingCardinalLabel.color = newColor;

        HeadingLightOn.enabled = active;
    }


    protected void ShowLoiterActiveStatus(bool active)
    {
        LoiterLightOn.enabled = active;
    }


    protected void ShowHoverActiveStatus(bool active)
    {
        HoverLightOn.enabled = active;
    }


    void ShowFollowRouteActiveStatus(bool active)
    {
        FollowRouteLightOn.enabled = active;
    }


    void ShowLandNearActiveStatus(bool active)
    {
        LandNearLightOn.enabled = active;
    }


    #endregion


    #region APIncrementSeq

    /// <summary>
    /// With a negative resetToSpeed (the default), the value moves by numIncrements display steps
    /// from speedFloating, clamped between full-lift and max speed in display units. Example, with
    /// a conversion factor of 3.6 and step 10: speedFloating 50 shows 180, +1 step gives 190,
    /// speedFloating becomes about 52.78, and APSpeed is set to 190/3.6.
    /// </summary>
    void RefreshSpeed(int numIncrements, float resetToSpeed = -1f)
    {
        float newSpeed;
        float lengthConversion = Useful.GetSpeedConversion();
        float speedIncrement = ((int)Useful.UnitsMeasureStandard == 0) ? SpeedIncrementKMH : SpeedIncrementOther;

        if (resetToSpeed < 0)
        {
            newSpeed = Mathf.Clamp(speedFloating * lengthConversion + numIncrements * speedIncrement,
                                   aircraftPhys.FullLiftSpeed * lengthConversion, aircraftPhys.MaxSpeed * lengthConversion);

            speedFloating = newSpeed / lengthConversion;
            // Truncation toward zero snaps the shown and commanded value down to the step grid,
            // e.g. 187 becomes 180, while speedFloating keeps the unrounded value.
            newSpeed = (int)(newSpeed / speedIncrement) * speedIncrement;
        }
        else        // this is done only when AP controls may get re-set for other reasons than player input
        {
            // Reset values are in internal units, so they are clamped against unconverted limits,
            // then converted and snapped, and speedFloating is taken from the snapped value.
            newSpeed = Mathf.Clamp(resetToSpeed, aircraftPhys.FullLiftSpeed, aircraftPhys.MaxSpeed);
            newSpeed = (int)(newSpeed * lengthConversion / speedIncrement) * speedIncrement;
            speedFloating = newSpeed / lengthConversion;
        }

        aircraftAI.APSpeed = newSpeed / lengthConversion;
       
        SpeedValLabel.text = newSpeed.ToString("F0");
        SpeedUnitLabel.text = Useful.GetSpeedUnitString(Useful.UnitsStandard.None);
    }


    // Used to change values safely when needed, or reset to other values
    void RefreshAltitude(int numIncrements, float resetToAlt = -1f, bool changeAIParam = true)
    {
        float newAlt;
        float lengthConversion = Useful.GetAltitudeConversion();
        float altIncrement = ((int)Useful.UnitsMeasureStandard == 0) ? AltIncrementM : AltIncrementFT;
        // The AI's offset altitude is added to both altFloating and APAltitude but not to the
        // label. Example with conversion 1: a shown 1000 and an offset of 50 give APAltitude 1050.
        float extraAlt = aircraftAI.APOffsetAltitude;

        if (resetToAlt < 0)
        {
            // Clamped in display units between MinAltitudeAllowed and the aircraft's max altitude,
            // then truncated to a multiple of the step.
            newAlt = Mathf.Clamp(altFloating * lengthConversion + numIncrements * altIncrement,
                                 MinAltitudeAllowed * lengthConversion, aircraftPhys.MaxAltitude * lengthConversion);

            altFloating = newAlt / lengthConversion + extraAlt;
            newAlt = (int)(newAlt / altIncrement) * altIncrement;
        }
        else
        {
            newAlt = Mathf.Clamp(resetToAlt, MinAltitudeAllowed, aircraftPhys.MaxAltitude);
            newAlt = (int)(newAlt * lengthConversion / altIncrement) * altIncrement;         // fine-tune value
            altFloating = newAlt / lengthConversion + extraAlt;
        }

        // When false, only the label and altFloating change; stabilize's internal branch uses this
        // after writing APAltitude itself.
        if (changeAIParam)      // the only exception, when AI object must NOT change
        {
            aircraftAI.APAltitude = newAlt / lengthConversion + extraAlt;
        }

        AltValLabel.text = newAlt.ToString("F0");
        AltUnitLabel.text = Useful.GetAltitudeUnitString();
    }


    /// <summary>
    /// The AI gets the unrounded heading, but the label shows it truncated to a HeadingIncrement
    /// multiple, e.g. 97.3 shows as 95.
    /// </summary>
    protected void RefreshHeading(float newHeading)
    {
        aircraftAI.APHeading = newHeading;

        HeadingNumericLabel.text = ((int)(newHeading / HeadingIncrement) * HeadingIncrement).ToString("F0");
        HeadingCardinalLabel.text = Useful.HeadingString(newHeading);
    }


    #endregion


    #region Events

    /// <summary>
    /// Speed drags apply at once through RefreshPathSpeed instead of through the delayed rebuild.
    /// </summary>
    private void OnAPSpeed(AxSimpleDrag.DragData dragData)
    {
        if (IsInactive)
        {
            return;
        }

        if (apUsable)
        {
            RefreshSpeed(Drag(dragData, SpeedDragDelta, ref speedCrtDragDelta));
            aircraftAI.RefreshPathSpeed();

            if (vtolAI != null)     // at HOVER, speed increase forcibly turns it off
            {
                ShowHoverActiveStatus(false);
            }
        }
        else
        {
            WarnNotUsable();
        }
    }


    private void OnAPAltitude(AxSimpleDrag.DragData dragData)
    {
        if (IsInactive)
        {
            return;
        }

        if (apUsable)
        {
            RefreshAltitude(Drag(dragData, AltDragDelta, ref altCrtDragDelta));
            refreshParametricPathTimer = RefreshParametricPathTime;
            // Only raised from 0, so a pending heading rebuild (1) keeps its higher priority.
            if (refreshImportance == 0)
            {
                refreshImportance = 2;      // reduce force, avoid ground is about to kick in
            }

            bool loiter = aircraftAI.IsLoiterPath;
            bool hover = (vtolAI != null) ? vtolAI.IsInHoverFlightMode : false;
            bool route = aircraftAI.IsCheckpointPath;

            // The heading indicator stays lit unless a loiter or route path owns the heading; the
            // land indicator is always cleared.
            ShowActiveStatus(true, true, !(loiter || route), loiter, hover, route, false);
        }
        else
        {
            WarnNotUsable();
        }
    }


    private void OnAPHeading(AxSimpleDrag.DragData dragData)
    {
        if (IsInactive)
        {
            return;
        }

        if (apUsable)
        {
            int incrementCount = Drag(dragData, HeadingDragDelta, ref headingCrtDragDelta, false);
            // Steps from the AI's current heading target, not from the shown value, before passing
            // the result through Useful.ClampAngle.
            RefreshHeading(Useful.ClampAngle(aircraftAI.APHeading + incrementCount * HeadingIncrement, 0f));

            refreshParametricPathTimer = RefreshParametricPathTime;
            // Overwrites any pending importance, since a heading change needs the full path
            // rebuild.
            refreshImportance = 1;                  // avoid ground important

            bool hover = (vtolAI != null) ? vtolAI.IsInHoverFlightMode : false;

            ShowActiveStatus(true, true, true, false, hover, false, false);
        }
        else
        {
            WarnNotUsable();
        }
    }


    /// <summary>
    /// Adds the drag's Y (or X) movement to crtDelta and returns the whole number of dragDelta
    /// steps, keeping the remainder. Example: dragDelta 0.01 and a move of 0.025 give 2 steps with
    /// 0.005 left; -0.015 gives -1 with -0.005 left. MouseDown clears the accumulator, and any
    /// other flag returns 0.
    /// </summary>
    int Drag(AxSimpleDrag.DragData dragData, float dragDelta, ref float crtDelta, bool vertical = true)
    {
        int numIncrements = 0;

        if (dragData.Flag == AxSimpleDrag.DragFlag.Normal)
        {
            crtDelta += (vertical) ? dragData.DeltaY : dragData.DeltaX;
            numIncrements = (int)(crtDelta / dragDelta);

            if (numIncrements != 0)     // whatever remains, stays for next move, gives smoothness
            {
                crtDelta -= numIncrements * dragDelta;
            }
        }
        else if (dragData.Flag == AxSimpleDrag.DragFlag.MouseDown)
        {
            crtDelta = 0f;
        }

        return numIncrements;
    }


    /// <summary>
    /// Targets the altitude 2.5 s ahead at the current vertical velocity, floored at
    /// MinAltitudeAllowed; e.g. altitude 1000 climbing at 20 per second gives 1050. A button press
    /// (non-null sender) routes altitude through RefreshAltitude, which adds the offset, and keeps
    /// the speed target. A null sender writes the altitude to the AI directly and sets speed from
    /// the current forward speed.
    /// </summary>
    private void OnAPStabilize(GameObject sender)
    {
        if (IsInactive)
        {
            return;
        }

        if (apUsable)
        {
            float desiredAlt = Mathf.Max(MinAltitudeAllowed, aircraftPhys.Altitude + aircraftPhys.Velocity.y * 2.5f);

            if (sender != null)
            {
                RefreshAltitude(0, desiredAlt);
                RefreshSpeed(0, aircraftAI.APSpeed);        // keep same desired speed
                Useful.PlayClickButtonSound();
            }
            else            // this branch is used when updating UI after auto-pilot plane crash
            {
                aircraftAI.APAltitude = desiredAlt;
                RefreshAltitude(0, desiredAlt, false);      // keep AP alt that aircraftAI is already using
                RefreshSpeed(0, aircraftPhys.ForwardSpeed); // reassign same desired speed to AP
            }

            RefreshHeading(aircraftPhys.Heading);
            // The path is rebuilt immediately, and the zeroed timer drops any delayed rebuild.
            aircraftAI.SetParametricPath();
            refreshParametricPathTimer = 0f;

            bool hover = (vtolAI != null) ? vtolAI.IsInHoverFlightMode : false;

            ShowActiveStatus(true, true, true, false, hover, false, false);     // currently, no way heading + stabilize could be active
        }
        else
        {
            // When not airborne, all indicators are cleared before warning.
            ShowActiveStatus(false, false, false, false, false, false, false);
            WarnNotUsable();
        }
    }


    /// <summary>
    /// Turning loiter on sets the loiter path and lights speed, altitude and loiter; turning it off
    /// falls back to stabilize with a null sender.
    /// </summary>
    private void OnAPToggleLoiter()
    {
        if (IsInactive)
        {
            return;
        }

        if (apUsable)
        {
            if (!aircraftAI.IsLoiterPath)
            {
                aircraftAI.SetLoiterPath(true);
                // Zeroing the timer cancels any delayed rebuild left from an earlier drag.
                refreshParametricPathTimer = 0f;
                ShowActiveStatus(true, true, false, true, false, false, false);
                Useful.PlayClickButtonSound();
            }
            else
            {
                // Stabilize is the same with Hover forcibly off
                OnAPStabilize(null);
                Useful.PlayClickButtonSound();
            }
        }
        else
        {
            WarnNotUsable();
        }
    }


    /// <summary>
    /// The hover button is only active when vtolAI exists (see LinkOperations). Turning hover on
    /// clears speed and lights altitude, heading and hover; turning it off changes only the hover
    /// light.
    /// </summary>
    private void OnAPToggleHover()
    {
        if (IsInactive)
        {
            return;
        }

        if (apUsable)
        {
            if (vtolAI.IsInHoverFlightMode == false)
            {
                vtolAI.IsInHoverFlightMode = true;       // set before! speed
                ShowActiveStatus(false, true, true, false, true, false, false);
                Useful.PlayClickButtonSound();
            }
            else
            {
                vtolAI.IsInHoverFlightMode = false;      // reset state
                ShowHoverActiveStatus(false);            // leave all as-is
                Useful.PlayClickButtonSound();
            }
        }
        else
        {
            WarnNotUsable();
        }
    }


    /// <summary>
    /// Opens the pause UI for route setting whether or not the aircraft is airborne.
    /// </summary>
    private void OnAPSetRoute()
    {
        if (IsInactive)
        {
            return;
        }

        Useful.UseUIManager.OnPause();
        Useful.PlayClickButtonSound();
    }


    /// <summary>
    /// Engages only when the mission has a current checkpoint; otherwise nothing happens and no
    /// sound plays. When already on a route, it falls back to stabilize.
    /// </summary>
    private void OnAPFollowRoute()
    {
        if (IsInactive)
        {
            return;
        }

        if (apUsable)
        {
            if (!aircraftAI.IsCheckpointPath)
            {
                Checkpoint nextCheckpoint = gamePanel.Mission.FirstCrtCheckpoint;
                if (nextCheckpoint != null)
                {
                    aircraftAI.SetCheckpointPath(nextCheckpoint);
                    refreshParametricPathTimer = 0f;
                    ShowActiveStatus(true, true, false, false, false, true, false);
                    Useful.PlayClickButtonSound();
                }
            }
            else
            {
                OnAPStabilize(null);
                Useful.PlayClickButtonSound();
            }
        }
        else
        {
            WarnNotUsable();
        }
    }


    /// <summary>
    /// Always (re)sets the nearest landing path and leaves only speed and land lit, since the path
    /// drives altitude and heading.
    /// </summary>
    private void OnAPLandNear()
    {
        if (IsInactive)
        {
            return;
        }

        if (apUsable)
        {
            aircraftAI.SetNearestLandingPath();
            refreshParametricPathTimer = 0f;
            ShowActiveStatus(true, false, false, false, false, false, true);
            Useful.PlayClickButtonSound();
        }
        else
        {
            WarnNotUsable();
        }
    }


    protected void WarnNotUsable()
    {
        // The same warning type is used for every refused input while the aircraft is not
        // airborne.
        gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.AutoPilotNotOnGround);
    }

    #endregion
}
