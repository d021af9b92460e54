/*
 * Runs the common panel for mechanical systems. Linking lays out engine, light and interior
 * buttons in a scrollable drawer, parks unused ones under a hidden holder, and aims the engine and
 * HUD buttons at the linked object. UpdateUI shows each aircraft engine's state through ON/OFF
 * light alpha and reflects the cockpit HUD state, while ResetOnLinkOrCamChanged picks the HUD and
 * screen-cycling buttons by camera flavour. The layout is rebuilt only when the linked system
 * changes.
 */
using UnityEngine;

public class ModuleMechanicalCommonUI : ModuleGameUI
{
    [Space(5f)]
    public TweenPosition MiscDrawer;            // extends it to the left, covers everything
    public Transform[] MiscArrows;              // turns it up-down
    public UIDraggablePanel MiscItemsPanel;     // to refresh layout as needed
    /// <summary>
    /// ObjectLights, then Interior, claim buttons from the front of this array; only the claimed
    /// count is shown.
    /// </summary>
    public ButtonGeneric[] MiscButtons;         // as many as it's normally covered by all role modules
    public UIButtonMessage[] EnginesButtons;
    /// <summary>
    /// Indexed by engine index in UpdateUI, so they need at least as many entries as the aircraft
    /// has engines.
    /// </summary>
    public UISprite[] EnginesLightsON;
    public UISprite[] EnginesLightsOFF;

    public Transform HiddenMiscButtonsParent;   // hierarchy lock


    [Space(5f)]
    public UIButtonMessage ToggleHUDButton;
    public UISprite ToggleHUDLight;

    public UIButtonMessage CycleScreensButton;
    public UILabel CycleScreensLabel;


    /// <summary>
    /// Horizontal layout: the first shown button sits at -160 and each next one is 90 further.
    /// Example: two engine buttons at -160 and -70 leave the next light button at 20.
    /// </summary>
    public float FirstMiscBttnXPos = -160f;
    public float MiscBttnsXDist = 90f;

    protected PhysSystem mechanicalPhys;            // includes mechas too
    protected AircraftPhysics aircraftPhys;
    protected Cockpit cockpit;


    public override void OneTimeInit(PanelGame gamePanel)
    {
        base.OneTimeInit(gamePanel);

        // The drawer tweens upward by 98 from its placed Y, at x 0.
        float bottomY = MiscDrawer.transform.localPosition.y;
        MiscDrawer.from = new Vector3(0f, bottomY, 0f);
        MiscDrawer.to = new Vector3(0f, bottomY + 98f, 0f);
    }

    public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false)
    {
        GameObject mechanismGO = null;
        // Compared below, so relinking the same system skips the layout rebuild.
        PhysSystem formerMechanicalPhys = mechanicalPhys;

        if (mechanism != null)
        {
            PhysSystem physSys = mechanism as PhysSystem;
            if (physSys == null)
            {
                physSys = mechanism.GetComponent<PhysSystem>();
            }

            // Non-mechanical systems are treated as unlinked.
            mechanicalPhys = ((physSys != null) && physSys.IsMechanical) ? physSys : null;
        }
        else
        {
            mechanicalPhys = null;
        }

        if (mechanicalPhys != null)
        {
            mechanismGO = mechanism.gameObject;
            // Null for non-aircraft mechanisms, in which case UpdateUI skips the engine lights.
            aircraftPhys = mechanicalPhys as AircraftPhysics;

            if (mechanicalPhys != formerMechanicalPhys)
            {
                foreach (GameObject go in UIContainers)
                {
                    go.SetActive(true);
                }

                // UpdateUI and ResetOnLinkOrCamChanged read the HUD and screen presets from this
                // cockpit.
                cockpit = mechanismGO.GetComponent<Cockpit>();

                int misclButtonsReceiveCount = 0;
                float crtMiscPosX = FirstMiscBttnXPos;

                // Link engine buttons, if available. Docking may have more panels for it
                Controllable controllable = mechanismGO.GetComponent<Controllable>();
                if (controllable != null)
                {
                    for (int i = 0; i < EnginesButtons.Length; ++i)
                    {
                        Transform engineBtnTR = EnginesButtons[i].transform;
                        // Buttons are named Engine1, Engine2 and so on; those the controllable
                        // accepts are placed at the running X, and the rest are parked under the
                        // hidden parent.
                        string engineButtonName = "Engine" + (i + 1).ToString();
                        if (controllable.LinkAuxCommandToButton(engineButtonName, engineBtnTR.gameObject, "OnClick"))
                        {
                            engineBtnTR.parent = MiscItemsPanel.transform;
                            Useful.ChangeTransformLocalPos(engineBtnTR, Useful.ElemName.XY, new float[] { crtMiscPosX, 0f });
                            crtMiscPosX += MiscBttnsXDist;
                        }
                        else
                        {
                            engineBtnTR.parent = HiddenMiscButtonsParent;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < EnginesButtons.Length; ++i)
                    {
                        EnginesButtons[i].transform.parent = HiddenMiscButtonsParent;
                    }
                }

                ObjectLights objLights = mechanismGO.GetComponent<ObjectLights>();
                if (objLights != null)
                {
                    // Position and count are passed by ref, so Interior continues the layout right
                    // after the light buttons.
                    objLights.AssignButtons(MiscButtons, ref misclButtonsReceiveCount, ref crtMiscPosX, 0f, MiscBttnsXDist);
                }

                Interior interior = mechanismGO.GetComponent<Interior>();
                if (interior != null)
                {
                    interior.AssignButtons(MiscButtons, ref misclButtonsReceiveCount, ref crtMiscPosX, 0f, MiscBttnsXDist);
                }

                // Put them in the frame / hierarchically lock the rest for clinging
                for (int i = 0; i < MiscButtons.Length; ++i)
                {
                    Transform miscBtnTR = MiscButtons[i].transform;
                    // Claimed buttons move into the panel while keeping the positions
                    // AssignButtons gave them; unclaimed ones are parked.
                    if (i < misclButtonsReceiveCount)
                    {
                        Vector3 btnPos = miscBtnTR.localPosition;
                        miscBtnTR.parent = MiscItemsPanel.transform;
                        miscBtnTR.localPosition = btnPos;       // for malfunction L-J-L-J button re-parenting
                    }
                    else
                    {
                        miscBtnTR.parent = HiddenMiscButtonsParent;
                    }
                }

                // Refresh pan layout with new buttons (if any)
                bool hasToEnableInBetween = false;
                // An inactive drawer parent is briefly turned on so the bounds and scrollbar
                // updates below run on an active panel, then restored.
                if (!MiscItemsPanel.transform.parent.gameObject.activeSelf)
                {
                    MiscItemsPanel.Awake();     // refresh bounds
                    MiscItemsPanel.transform.parent.gameObject.SetActive(true);     // MiscItemsPanel must be enabled always
                    hasToEnableInBetween = true;
                }

                MiscItemsPanel.UpdateScrollbars(true);
                MiscItemsPanel.RestrictWithinBounds(true);

                if (hasToEnableInBetween)       // revert initial state
                {
                    MiscItemsPanel.transform.parent.gameObject.SetActive(false);
                }

                // Handle extended state refresh (it could stay extended)
                if (MiscDrawer.tweenFactor == 1f)
                {
                    OnExtendRetractMisc();
                }
            }
        }
        else
        {
            // Misc buttons lose their message target but keep their parents; cockpit is left as it
            // was.
            aircraftPhys = null;

            foreach (GameObject go in UIContainers)
            {
                go.SetActive(false);
            }

            foreach (ButtonGeneric btn in MiscButtons)
            {
                btn.BttnMessage.target = null;      // unlink only
            }
        }

        // Involved controls are regardless of initial mechanism availability
        foreach (UIButtonMessage btn in EnginesButtons)
        {
            btn.target = mechanismGO;
        }

        ToggleHUDButton.target = mechanismGO;
    }


    public override void UpdateUI()
    {
        if (mechanicalPhys == null)         // sanity test
        {
            return;
        }

        if (aircraftPhys != null)
        {
            // Engines
            for (int i = (aircraftPhys.Engines.Length - 1); i >= 0; --i)
            {
                AircraftPhysics.EnginePropFan engine = aircraftPhys.Engines[i];

                // A negative malfunction value shows a steady OFF. Otherwise a turning engine
                // shows ON, flickering while starting up to idle RPM, and a stopped engine shows
                // OFF flickering while shutting down, or no light at all.
                if (aircraftPhys.GetMalfunction(Damageable.DamageType.Engine1, i) < 0f)
                {
                    EnginesLightsOFF[i].alpha = 1f;     // because UIToggle may get edit right before hovering causing issues
                    EnginesLightsON[i].alpha = 0f;
                }
                else
                {
                    if (engine.RPM > 0f)
                    {
                        EnginesLightsOFF[i].alpha = 0f;
                        EnginesLightsON[i].alpha = (engine.IsStarting(aircraftPhys.EngineIdleRPM)) ? Useful.FlickerAnim : 1f;
                    }
                    else
                    {
                        EnginesLightsOFF[i].alpha = (engine.IsShuttingDown) ? Useful.FlickerAnim : 0f;
                        EnginesLightsON[i].alpha = 0f;
                    }
                }
            }
        }

        // Only updated while the HUD button is visible: state 1 is on, 0 is off, and any other
        // value flickers.
        if (ToggleHUDButton.gameObject.activeSelf)
        {
            // HUD
            int currHUDState = cockpit.HUDCrtState;
            if (currHUDState == 1)
            {
                ToggleHUDLight.enabled = true;  // HUD ON
            }
            else if (currHUDState == 0)
            {
                ToggleHUDLight.enabled = false; // HUD OFF
            }
            else
            {
                ToggleHUDLight.enabled = Useful.FlickerOn;  // HUD changing
            }
        }
    }


    // 2 cases: a) camera flavor has changed, need to manage extra buttons activation
    // b) a new mechanism has been linked, still same camera flavor (ex: rotation from plane to plane)
    public override void ResetOnLinkOrCamChanged()
    {
        if (mechanicalPhys != null)
        {
            // Captain and copilot cockpit views show the HUD button if the cockpit has a HUD, plus
            // screen cycling; center and instrument views get cycling only; all other views hide
            // both.
            CamPivot crtCamPivot = gamePanel.Cams.CrtCamPivot;
            CamPivot.Flavour currFlavour = crtCamPivot.Flavo;

            if (currFlavour == CamPivot.Flavour.Cockpit_Captain || currFlavour == CamPivot.Flavour.Cockpit_Close_Captain ||
                currFlavour == CamPivot.Flavour.Cockpit_Copilot || currFlavour == CamPivot.Flavour.Cockpit_Close_Copilot)
            {
                ToggleHUDButton.gameObject.SetActive(cockpit.HasHUD);
                CycleScreensButton.gameObject.SetActive(true);
                RefreshCycleScreensLabel();
            }
            else
            {
                ToggleHUDButton.gameObject.SetActive(false);

                if (currFlavour == CamPivot.Flavour.Cockpit_Center ||
                    currFlavour == CamPivot.Flavour.Cockpit_Instruments)
                {
                    CycleScreensButton.gameObject.SetActive(true);
                    RefreshCycleScreensLabel();
                }
                else
                {
                    CycleScreensButton.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            ToggleHUDButton.gameObject.SetActive(false);
            CycleScreensButton.gameObject.SetActive(false);
        }
    }


    #region Events

    // Useful for multi-crew planes
    private void OnCycleCockpitScreens()
    {
        // The preset advances first so the label shows the new index.
        cockpit.UseScreensPreset(true);

        RefreshCycleScreensLabel();
        Useful.PlayClickButtonSound();
    }


    private void RefreshCycleScreensLabel()
    {
        int crtSetIdx;
        int setsCount;

        cockpit.GetUsedScreensPreset(out crtSetIdx, out setsCount);
        // Shows the index and count exactly as the cockpit returns them.
        CycleScreensLabel.text = string.Format("{0} / {1}", crtSetIdx, setsCount);
    }


    private void OnExtendRetractMisc()
    {
        gamePanel.ToggleDrawer(MiscDrawer);

        // Read after the toggle: the arrows face 180 while the drawer is going forward and 0
        // otherwise.
        float arrowDesiredRot = (MiscDrawer.direction == AnimationOrTween.Direction.Forward) ? 180 : 0;
        foreach (Transform arr in MiscArrows)
        {
            Useful.ChangeTransformLocalEulers(arr, Useful.ElemName.Z, new float[] { arrowDesiredRot });
        }

        Useful.PlayClickButtonSound();
    }

    #endregion
}
