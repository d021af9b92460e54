/*
 * Drives the aircraft part of the game UI: which control mode is shown, the HUD, the
 * velocity-vector and elevation icons, checkpoint arrow markers and a multipurpose drawer of
 * action shelves. LinkTo works out the mode from the kind of mechanism it gets and picks the
 * matching ModeParams. It caches the aircraft's input, cockpit and cargo components, then shows or
 * hides the UI containers and sub-modules to match. UpdateUI returns at once while no aircraft is
 * linked, consumes the refreshAfterLink flag that LinkTo sets, and tracks lastCheckpoint so that
 * at most one checkpoint has its arrow hidden. The mode buttons go through SwitchMode, which
 * relinks the current controllable through the game panel.
 */
using System;
using UnityEngine;

public class ModuleAircraftCommonUI : ModuleGameUI {
    [Serializable]
    public sealed class ModeParams {
        public PanelGame.UIMechanism UIMechanism;
        public bool ShowInPersonButton;
        public MultiDrawerShelves.ShelfType[] HideShelfTypes;

        /// <summary>
        /// True when shelfType is not listed in HideShelfTypes, so an empty array allows every
        /// shelf.
        /// </summary>
        public bool CanShowShelfType(MultiDrawerShelves.ShelfType shelfType) {
            return Array.FindIndex(this.HideShelfTypes, (MultiDrawerShelves.ShelfType st) => { return st == shelfType; }) < 0;
        }
    }

    [Space(5f)]
    public SubModuleUI[] SubModules;

    [Space(5f)]
    public ModeParams[] ModesParams;

    [Space(5f)]
    public HeadsUpDisplay HUD;

    [Space(5f)]
    public ButtonGeneric PilotModeButton, AutoPilotModeButton, SearchCamModeButton;

    [Space(5f)]
    public Transform VectorIcon;
    public UISprite VectorIconSprite;
    public Transform ElevationIcon;
    public UISprite ElevationIconSprite;

    [Space(5f)]
    public GameObject InPersonButton;

    public MultiDrawerShelves MultipurposeDrawer;

    [Space(5f)]
    public GameObject AIFlyingMessage;

    [Space(8f)]
    public UILabel DistLabel;	// - for debugging or debug gameplay

    protected AircraftPhysics aircraft;
    protected AircraftUserInput userInput;
    protected AircraftAIInput aiInput;
    protected AircraftCockpit cockpit;
    protected CargoBay cargoBay;

    /// <summary>
    /// Smoothed distance along the velocity direction at which the vector icon is placed;
    /// DirectionOverCheckpoint may change it through its ref parameter.
    /// </summary>
    protected float lastCheckDist;
    /// <summary>
    /// Checkpoint whose arrow is currently hidden because the flight vector points over it; its
    /// arrow is restored when another checkpoint is marked or the icon disappears.
    /// </summary>
    protected Checkpoint lastCheckpoint;
    /// <summary>
    /// Set on every successful LinkTo and cleared by the next UpdateUI, so the mode button sprites
    /// refresh once per link.
    /// </summary>
    protected bool refreshAfterLink;

    public AircraftPhysics AircraftPhys {
        get { return this.aircraft; }
    }

    public CargoBay AircraftCargoBay {
        get { return this.cargoBay; }
    }

    /// <summary>
    /// The mode comes from the mechanism's type. An AircraftPhysics means pilot mode. Anything else
    /// has its AircraftPhysics fetched from the same GameObject, giving autopilot for an
    /// AircraftAIInput and search camera otherwise. A null mechanism, or one without
    /// AircraftPhysics, unlinks the UI.
    /// </summary>
    public override void LinkTo(MonoBehaviour mechanism, bool missionOver = false) {
        ModeParams modePrms = null;
        AircraftPhysics prevAircraft = this.aircraft;
        this.aircraft = null;

        if (mechanism != null) {
            PanelGame.UIMechanism uiMechanism;
            this.aircraft = mechanism as AircraftPhysics;
            if (this.aircraft == null) {
                this.aircraft = mechanism.GetComponent<AircraftPhysics>();
                if (mechanism is AircraftAIInput) {
                    uiMechanism = PanelGame.UIMechanism.AircraftAutoPilot;
                }
                else {
                    uiMechanism = PanelGame.UIMechanism.AircraftSearchCam;
                }
            }
            else {
                uiMechanism = PanelGame.UIMechanism.AircraftPilot;
            }

            // normally this is always found
            modePrms = Array.Find(this.ModesParams, (ModeParams mp) => { return mp.UIMechanism == uiMechanism; });
        }

        if (this.aircraft != null) {
            this.refreshAfterLink = true;
            // Components are cached and sub-modules linked only when the aircraft itself changes;
            // relinking the same aircraft in another mode only rebuilds the drawer.
            if (this.aircraft != prevAircraft) {
                // Aircraft is back in usability, UpdateUI will take care of the original state such as AI on or just finished.
                foreach (var go in this.UIContainers) {
                    go.SetActive(true);
                }

                var mechGO = mechanism.gameObject;
                this.userInput = mechGO.GetComponent<AircraftUserInput>();
                this.aiInput = mechGO.GetComponent<AircraftAIInput>();
                this.cockpit = mechGO.GetComponent<AircraftCockpit>();
                this.cargoBay = mechGO.GetComponent<CargoBay>();

                foreach (SubModuleUI subModule in this.SubModules) {
                    subModule.SubLinkTo(this, true);
                }

                this.ConfigureMultipurposeDrawer(true, modePrms);
            }
            else {
                this.ConfigureMultipurposeDrawer(true, modePrms, true);
            }

            var userInputState = this.userInput.StateUI;
            // Only states ordered below SittingIdle are pushed to the panel; higher states leave
            // the panel's aircraft UI as it is.
            if (userInputState < ControlStatusUI.SittingIdle) {
                this.gamePanel.EnableDisableAircraftUI(userInputState);
            }

            // The "AI flying" message shows only while the AI has exclusive control; UpdateUI
            // hides it again when control is handed back.
            this.AIFlyingMessage.SetActive(userInputState == ControlStatusUI.ExclusiveAI);

            this.InPersonButton.SetActive(modePrms.ShowInPersonButton && this.gamePanel.FindControllablePhysSystem<PersonPhysics>() != null);
        }
        else {
            this.userInput = null;
            this.aiInput = null;
            this.cockpit = null;

            foreach (var go in this.UIContainers) {
                go.SetActive(false);
            }

            foreach (var aircraftSubModule in this.SubModules) {
                aircraftSubModule.SubLinkTo(this, false);
            }

            this.ConfigureMultipurposeDrawer(false);

            // At mission end the panel's aircraft UI is restored to Full and the checkpoint is
            // forgotten without restoring its arrow.
            if (missionOver) {
                this.gamePanel.EnableDisableAircraftUI(ControlStatusUI.Full);
                this.lastCheckpoint = null;
            }
        }

        // Runs in both branches, so the HUD receives null when unlinking.
        this.HUD.LinkToAircraft(this.aircraft);
    }

    public override void UpdateUI() {
        if (this.aircraft == null) {
            return;
        }

        if (this.refreshAfterLink) {
            // Highlights only the button whose mode matches the current UI mechanism.
            this.PilotModeButton.EnableDisableFrontSprites(this.IsCurrentUIMechanism(PanelGame.UIMechanism.AircraftPilot));
            this.AutoPilotModeButton.EnableDisableFrontSprites(this.IsCurrentUIMechanism(PanelGame.UIMechanism.AircraftAutoPilot));
            this.SearchCamModeButton.EnableDisableFrontSprites(this.IsCurrentUIMechanism(PanelGame.UIMechanism.AircraftSearchCam));

            this.refreshAfterLink = false;
        }

        // Follow-up from AutoPilot ended with success (CanOverrideNow)
        if (this.userInput.StateUI == ControlStatusUI.ExclusiveAI && this.aiInput.CanOverrideNow) {
            // Hands control back to the player: input becomes active, the UI goes to Full and the
            // AI message is hidden.
            this.userInput.State = ControlStatus.Active;
            this.userInput.StateUI = ControlStatusUI.Full;
            this.gamePanel.EnableDisableAircraftUI(ControlStatusUI.Full);
            this.AIFlyingMessage.SetActive(false);
        }
        // end check for AI control

        // Aircraft vector
        bool showVectorIcon = false;
        bool showElevationIcon = false;
        Checkpoint markedCheckpoint = null;

        MarkersDisplay markDisplay = this.gamePanel.MarkDisplay;
        if (this.aircraft.IsVectorVisible) {
            float lerpSpeed;
            // While the icon is visible, the distance eases 20% per call toward LastCheckedDist
            // (100 toward 200 gives 120). When the icon was hidden, it snaps to that value and is
            // placed with a lerp of 1.
            if (this.VectorIconSprite.enabled) {
                this.lastCheckDist = Mathf.Lerp(this.lastCheckDist, this.aircraft.LastCheckedDist, 0.2f);
                lerpSpeed = 0.3f; //to ensure a close limit for moving VectorIcon to its Transform.
            }
            else {
                this.lastCheckDist = this.aircraft.LastCheckedDist;
                lerpSpeed = 1f; //for jumpstart placement
            }

            Vector3 position = this.aircraft.Position;
            Vector3 vector = this.aircraft.VeloNorm;

            markedCheckpoint = this.gamePanel.Mission.DirectionOverCheckpoint(position, vector, ref this.lastCheckDist);
            if (markDisplay.RefreshExternalIndicator(this.VectorIcon, position + vector * this.lastCheckDist, this.aircraft.transform.right, lerpSpeed)) {
                // From here lerpSpeed holds the distance normalized over 50 to 1600, and the icon
                // scale runs from 1.2 when near to 0.4 when far. For example, 825 gives 0.5 and a
                // scale of 0.8.
                lerpSpeed = Mathf.InverseLerp(50, 1600, this.lastCheckDist);

                Vector3 iconLocalScale = Vector3.one * Mathf.Lerp(0.4f, 1.2f, 1f - lerpSpeed);
                this.VectorIcon.localScale = iconLocalScale;

                showVectorIcon = true;

                // The elevation icon shows only outside the TiltAndCircular pitch method and when
                // not possibly landing. Its direction is flat forward rotated about flat right by
                // the pitch elevation in degrees minus the in-flight offset, drawn at the same
                // distance.
                if (Useful.PitchOutputType != Useful.MobileControlMethod.TiltAndCircular && !this.aircraft.MightBeLanding) {
                    vector = Quaternion.AngleAxis(this.aircraft.PitchElevation * Mathf.Rad2Deg - this.aircraft.PitchAngleInFlightOffset, this.aircraft.FlatRight) * this.aircraft.FlatForward;
                    markDisplay.RefreshExternalIndicator(this.ElevationIcon, position + vector * this.lastCheckDist, this.aircraft.FlatRight, lerpSpeed);
                    this.ElevationIcon.localScale = iconLocalScale;

                    showElevationIcon = true;
                }
                else {
                    showElevationIcon = false;
                }
            }
        }

        this.VectorIconSprite.enabled = showVectorIcon;
        this.ElevationIconSprite.enabled = showElevationIcon;

        if (showVectorIcon) {
            // When the marked checkpoint changes, the previous one gets its arrow back and the new
            // one loses it, except Landing checkpoints, which keep theirs. lastCheckpoint is still
            // updated, even to null or a Landing checkpoint.
            if (markedCheckpoint != this.lastCheckpoint) {
                if (this.lastCheckpoint != null) {
                    markDisplay.RefreshMarkerVisual(this.lastCheckpoint, MarkersDisplay.VisualType.ShowArrow, true);
                }

                if (markedCheckpoint != null && markedCheckpoint.TypeCheckpoint != Checkpoint.CheckType.Landing) {
                    markDisplay.RefreshMarkerVisual(markedCheckpoint, MarkersDisplay.VisualType.ShowArrow, false);
                }

                this.lastCheckpoint = markedCheckpoint;
            }
        }
        else if (this.lastCheckpoint != null) {
            // With no vector icon, any hidden arrow is restored so no checkpoint stays without its
            // marker.
            markDisplay.RefreshMarkerVisual(this.lastCheckpoint, MarkersDisplay.VisualType.ShowArrow, true);
            this.lastCheckpoint = null;
        }

        // Sub-modules refresh last, after the control hand-back above.
        foreach (SubModuleUI subModule in this.SubModules) {
            subModule.UpdateUI();
        }
    }

    /// <summary>
    /// Debug odometer kept in DistLabel's text, which is parsed back and added to on each call. Key
    /// 0 resets it. With vertical speed under 0.5 and the aircraft grounded or within 2 units of
    /// the ground, it adds ForwardSpeed times deltaTime (speed 50 at 0.02 s adds 1.000). Climbing
    /// or sinking while more than 100 above ground resets it.
    /// </summary>
    private void UpdateDistInfo() {
        // - code for DistLabel, measures the distance run on the ground
        if (Input.GetKeyDown(KeyCode.Alpha0)) {
            this.DistLabel.text = "0";
        }

        if (Mathf.Abs(this.aircraft.Velocity.y) < 0.5f) {
            // On or near the ground with a small y velocity
            if (this.aircraft.IsGrounded || this.aircraft.GroundDist < 2f) {
                float distance = this.aircraft.ForwardSpeed * Time.deltaTime;
                float recordedDist = Useful.TryParseFloat(this.DistLabel.text);
                this.DistLabel.text = (recordedDist + distance).ToString("F3");
            }
        }
        else if (this.aircraft.GroundDist > 100f) {
            this.DistLabel.text = "0";
        }
    }

    public override void ResetOnLinkOrCamChanged() {
        if (this.lastCheckpoint != null) {
            // Restores the hidden arrow because the camera or link change makes the stored marking
            // stale.
            this.gamePanel.MarkDisplay.RefreshMarkerVisual(this.lastCheckpoint, MarkersDisplay.VisualType.ShowArrow, true);
            this.lastCheckpoint = null;
        }

        // The icon object stays active only while an aircraft is linked and the current camera
        // pivot allows the vector icon.
        this.VectorIcon.gameObject.SetActive(this.aircraft != null ? this.gamePanel.Cams.CrtCamPivot.CanShowVectorIcon : false);
        // Disabling the sprites makes the next UpdateUI snap the icon into place instead of easing
        // it from an old position.
        this.VectorIconSprite.enabled = false;
        this.ElevationIconSprite.enabled = false;
    }

    /// <summary>
    /// Shelves are added in the order hook, cargo, modes. Cargo needs a cargo bay and a mode that
    /// doesn't hide it. Autopilot, search camera and hook exist only in free flight, and each also
    /// needs its custom item and component on the aircraft. modePrms is read whenever populate is
    /// true.
    /// </summary>
    private void ConfigureMultipurposeDrawer(bool populate, ModeParams modePrms = null, bool extendModesDrawer = false) {
        if (populate) {
            bool hasCargoAction = this.cargoBay != null && modePrms.CanShowShelfType(MultiDrawerShelves.ShelfType.Cargo);
            bool hasAIAction = false;
            bool hasSearchCamAction = false;
            bool hasHookAction = false;
            if (this.gamePanel.Mission.TypeOfMission == Mission.TypeGameplay.FreeFlight) {
                hasAIAction = Useful.UseCustomItem(FFParamType.ItemAutoPilot) && this.aircraft.GetComponent<AircraftAIInput>() != null;
                hasSearchCamAction = Useful.UseCustomItem(FFParamType.ItemSearchCamera, this.aircraft.gameObject) && this.aircraft.GetComponent<AimController>() != null;
                hasHookAction = Useful.UseCustomItem(FFParamType.ItemCargoHook) && this.aircraft.GetComponent<CargoHook>() != null && modePrms.CanShowShelfType(MultiDrawerShelves.ShelfType.Hook);
            }

            ArrayR<MultiDrawerShelves.ShelfType> shelfTypes = new ArrayR<MultiDrawerShelves.ShelfType>(0, 2);
            ArrayR<ButtonGeneric> buttons = new ArrayR<ButtonGeneric>(0, 4); // pilot, ai, searchCam, inPerson
            if (hasHookAction) {
                shelfTypes.Add(MultiDrawerShelves.ShelfType.Hook);
            }
            if (hasCargoAction) {
                shelfTypes.Add(MultiDrawerShelves.ShelfType.Cargo);
            }
            if (hasAIAction || hasSearchCamAction) {
                shelfTypes.Add(MultiDrawerShelves.ShelfType.Modes);
            }

            // When no shelf qualifies, the drawer is left as it was rather than deactivated.
            if (shelfTypes.Count > 0) {
                this.MultipurposeDrawer.Step1ActivateShelves(shelfTypes);
                if (hasHookAction) {
                    this.MultipurposeDrawer.Step2PopulateShelf(MultiDrawerShelves.ShelfType.Hook, this.gameObject);
                }
                if (hasCargoAction) {
                    this.MultipurposeDrawer.Step2PopulateShelf(MultiDrawerShelves.ShelfType.Cargo, this.gameObject);
                }
                if (hasAIAction || hasSearchCamAction) {
                    // The Modes shelf always starts with the pilot button, then autopilot and
                    // search camera when available; the in-person button is not placed here.
                    buttons.ClearCount();
                    buttons.Add(this.PilotModeButton);
                    if (hasAIAction) {
                        buttons.Add(this.AutoPilotModeButton);
                    }
                    if (hasSearchCamAction) {
                        buttons.Add(this.SearchCamModeButton);
                    }
                    this.MultipurposeDrawer.Step2PopulateShelf(MultiDrawerShelves.ShelfType.Modes, this.gameObject, buttons);
                }
            }
        }
        else {
            this.MultipurposeDrawer.DeactivateAllShelves();
        }
    }

    /// <summary>
    /// Hands control from the aircraft to the person through the game panel, then plays the click
    /// sound.
    /// </summary>
    private void OnSwitchAircraftToInPerson() {
        this.gamePanel.SwitchToInPerson();
        Useful.PlayClickButtonSound();
    }

    private void OnSwitchToPilotMode() {
        this.SwitchMode(1);
    }

    private void OnSwitchToAutoPilotMode() {
        this.SwitchMode(2);
    }

    private void OnSwitchToSearchCamMode() {
        this.SwitchMode(3);
    }

    /// <summary>
    /// 1 is pilot, 2 autopilot, 3 search camera, and any other value does nothing. Each choice is
    /// ignored when already in that mode. For modes 2 and 3 the component type passed selects the
    /// mechanism, matching how LinkTo maps AircraftAIInput and other non-physics mechanisms.
    /// </summary>
    private void SwitchMode(int idxMode) {
        var mission = this.gamePanel.Mission;

        // Store before force unlink
        int controllableIndex = mission.IdxCrtControllable;
        if (idxMode == 1) {
            if (!this.IsCurrentUIMechanism(PanelGame.UIMechanism.AircraftPilot)) {
                mission.CrtControllable.State = ControlStatus.NoUserInput; // to break PhysReady, to be able to set a physics as user controlled
                this.gamePanel.LinkToControllable(controllableIndex);
                Useful.PlayClickButtonSound();
            }
        }
        else if (idxMode == 2) {
            if (!this.IsCurrentUIMechanism(PanelGame.UIMechanism.AircraftAutoPilot)) {
                this.gamePanel.LinkToControllable(controllableIndex, typeof(AircraftAIInput));
                Useful.PlayClickButtonSound();
            }
        }
        else if (idxMode == 3) {
            if (!this.IsCurrentUIMechanism(PanelGame.UIMechanism.AircraftSearchCam)) {
                this.gamePanel.LinkToControllable(controllableIndex, typeof(AimController));
                Useful.PlayClickButtonSound();
            }
        }
    }
}
