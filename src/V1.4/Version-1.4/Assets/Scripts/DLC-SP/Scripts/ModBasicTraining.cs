/*
 * Runs a guided flight lesson. PrepareBeforeMission takes the player's aircraft input and physics,
 * sets the input limit to Collective and a wanted speed, builds checkpoint series from the mission
 * data, and sets up the panel, the sensitivity slider and the controls menu. After that, button
 * events, animation events and the On… handlers change units, control presets, pitch inversion,
 * the input limit and the tutorial text, and they move checkpoint series in front of the aircraft.
 * Roll/pitch sensitivity is kept in two slots, and the slider shows whichever slot is active.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class ModBasicTraining : ModTraining
{
    /// <summary>
    /// Groups the mission checkpoints named by one line of mission data. The first two ids are
    /// stored as Silent1 and Silent2, and every id after them is a visible checkpoint.
    /// PrepareCheckpoints needs at least one visible checkpoint, so a line needs three or more ids.
    /// </summary>
    private sealed class SeriesOfCheckpoints
    {
        public SeriesOfCheckpoints(int[] checkpointsIds, Mission mission)
        {
            this.Silent1 = (mission.GetCheckpoint(checkpointsIds[0]) as CheckpointTrigger);
            this.Silent2 = (mission.GetCheckpoint(checkpointsIds[1]) as CheckpointTrigger);
            int num = checkpointsIds.Length - 2;
            this.Visibles = new Checkpoint[num];
            for (int i = 0; i < num; i++)
            {
                this.Visibles[i] = mission.GetCheckpoint(checkpointsIds[i + 2]);
            }
        }

        /// <summary>
        /// Moves the whole visible series in front of the aircraft and keeps its shape. Each
        /// visible checkpoint after the first has its position, forward and up stored in the first
        /// checkpoint's local space. The first checkpoint is then placed ahead of the aircraft, and
        /// the others are rebuilt from the stored local values.
        /// </summary>
        public void PrepareCheckpoints(Transform transform, float dist, float minAlt, float maxAlt)
        {
            // The silent checkpoints are only switched to the ExternalReached trigger type and are
            // not moved.
            this.Silent1.Trigger = CheckpointTrigger.TriggerType.ExternalReached;
            this.Silent2.Trigger = CheckpointTrigger.TriggerType.ExternalReached;
            Transform transform2 = this.Visibles[0].transform;
            Vector3[] array = new Vector3[(this.Visibles.Length - 1) * 3];
            for (int i = 1; i < this.Visibles.Length; i++)
            {
                int num = (i - 1) * 3;
                Transform transform3 = this.Visibles[i].transform;
                array[num] = transform2.InverseTransformPoint(transform3.position);
                array[num + 1] = transform2.InverseTransformDirection(transform3.forward);
                array[num + 2] = transform2.InverseTransformDirection(transform3.up);
            }
            Vector3 a = transform.position;
            Vector3 fwd = transform.forward;
            // When forward is nearly zero, up is used instead, so the planar direction comes from
            // a non-zero vector.
            if (fwd.sqrMagnitude < 1E-06f)
            {
                fwd = transform.up;
            }
            Vector3 planarVector = Useful.GetPlanarVector(fwd);
            fwd = (fwd + planarVector).normalized;
            planarVector.Normalize();
            float num2 = Useful.UseOriginY;
            // The altitude is clamped to the range above Useful.UseOriginY. Example with the
            // origin at 0: a.y 2000, a blended fwd.y of 0, dist 1000 and a minimum of 2500 give y
            // = 2500.
            float y = Mathf.Clamp(a.y + fwd.y * dist, minAlt + num2, maxAlt + num2);
            // Any climb or drop added by the clamp is added to the horizontal distance. In the
            // example the checkpoint ends up 1000 + 500 = 1500 units ahead along the planar
            // direction.
            a += planarVector * (dist + Mathf.Abs(a.y - y));
            a.y = y;
            transform2.position = a;
            transform2.rotation = Quaternion.LookRotation(planarVector);
            // Restores each follower from the stored local values, so the offsets and orientations
            // between checkpoints stay as they were in the scene.
            for (int j = 1; j < this.Visibles.Length; j++)
            {
                int num3 = (j - 1) * 3;
                Transform transform4 = this.Visibles[j].transform;
                transform4.position = transform2.TransformPoint(array[num3]);
                transform4.rotation = Quaternion.LookRotation(transform2.TransformDirection(array[num3 + 1]), transform2.TransformDirection(array[num3 + 2]));
            }
        }

        public CheckpointTrigger Silent1;

        public CheckpointTrigger Silent2;

        public Checkpoint[] Visibles;
    }

    public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
    {
        base.PrepareBeforeMission(mission, mo);
        this.userInput = (mission.CrtControllable as AircraftUserInput);
        this.userInput.Limited = LimitedControl.Collective;
        this.aircraft = (this.userInput.PhysSystem as AircraftPhysics);
        this.aircraft.SetWantedSpeed(this.AutoSpeed, 0.02f, true);
        // Each line of the ModMissionData parameter becomes one series in line order. If the
        // parameter is missing, seriesCheckpoints stays null.
        int num = mo.FindParam(Mission.MsTypeParam.ModMissionData);
        if (num >= 0)
        {
            Mission.MsParam msParam = mo.Params[num];
            List<string> list = msParam.SplitMultilineValues();
            this.seriesCheckpoints = new ModBasicTraining.SeriesOfCheckpoints[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                int[] indices = msParam.ParseMultipleIntValues(list[i]);
                this.seriesCheckpoints[i] = new ModBasicTraining.SeriesOfCheckpoints(indices, mission);
            }
        }
        this.gamePanel.SetStoredCamFlavour(CamPivot.Flavour.Forward_Floating, PhysTypeSystem.Aircraft);
        this.gamePanel.WarnDisplay.CustomYOffset = this.WarningMessagesYOffset;
        this.gamePanel.GetModule<ModuleCommonUI>().ScreensDisplay.PrepSwitchToScreen(1);
        // Only the first slider found, including inactive ones, is used. It sends its events to
        // this object, so OnSensitivity receives its value changes.
        UISlider[] componentsInChildren = this.tutorial.GetComponentsInChildren<UISlider>(true);
        if (componentsInChildren.Length > 0)
        {
            this.sensitivitySlider = componentsInChildren[0];
            this.sensitivitySlider.eventReceiver = base.gameObject;
        }
        // Slot 0 holds the sensitivity for preset 0 and slot 1 the sensitivity for preset 3, as
        // chosen in PreferredControlMethod and the handlers below.
        this.sensitivity = new float[2];
        this.controlsMenu = Useful.UseUIManager.ControlsMenu;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Undoes the warning offset that PrepareBeforeMission set on the shared game panel.
        this.gamePanel.WarnDisplay.CustomYOffset = 0f;
    }

    private void Update()
    {
        // A time scale near zero is treated as a pause, and the reset is flagged. On the first
        // unpaused frame, the active slot is reloaded from the controls menu's current average
        // sensitivity. This picks up changes made while paused.
        if (Time.timeScale > 1E-06f)
        {
            if (this.toResetSenseSlider && this.sensitivitySlider != null)
            {
                this.sensitivity[this.idxSensitivity] = this.controlsMenu.GetCrtAverageSensitivity();
                // With suppression on, the assignment to the slider does not reach
                // ChangeRollPitchSensitivityExternal through OnSensitivity.
                this.supressSenseSlider = true;
                this.sensitivitySlider.sliderValue = this.sensitivity[this.idxSensitivity];
                this.supressSenseSlider = false;
                this.toResetSenseSlider = false;
            }
        }
        else
        {
            this.toResetSenseSlider = true;
        }
    }

    public override void ExecuteButtonEvent(int idxBttnEvent)
    {
        switch (idxBttnEvent)
        {
            case 1:
                this.SetMeasurementSystem(0f);
                return;
            case 2:
                this.SetMeasurementSystem(0.5f);
                return;
            case 3:
                this.SetMeasurementSystem(1f);
                return;
            case 4:
                this.SetControlMethod(0, true);
                return;
            case 5:
                this.SetPitchInverted(true);
                return;
            case 6:
                this.SetPitchInverted(false);
                return;
            case 7:
                this.PreferredControlMethod(0);
                return;
            case 8:
                this.PreferredControlMethod(3);
                return;
            // Events other than 1–8 and 1000 are ignored. Event 1000 ends the mission through the
            // missions manager, passing true as the first argument.
            default:
                if (idxBttnEvent != 1000)
                {
                    return;
                }
                this.mission.MissionsMng.OnMissionOver(true, string.Empty, false, true);
                return;
        }
    }

    private void SetMeasurementSystem(float val)
    {
        Useful.UseUIManager.SetUnitsMeasure(val);
    }

    /// <summary>
    /// Does nothing without touch controls. When trySave is true, the current settings are offered
    /// to the menu to save as a preset before the new preset is applied.
    /// </summary>
    private void SetControlMethod(int idxPreset, bool trySave = false)
    {
        if (!Useful.UseTouchControls)
        {
            return;
        }
        if (trySave)
        {
            this.controlsMenu.TrySaveCurrentSettingsToPreset();
        }
        this.controlsMenu.SetPreset(idxPreset, false);
        Useful.UseGamePanel.EnableDisableGameplay(true, false, false);
    }

    private void PreferredControlMethod(int idxPreset)
    {
        this.SetControlMethod(idxPreset, false);
        if (this.sensitivitySlider != null)
        {
            // Preset 0 uses slot 0, and any other preset uses slot 1. The slider then shows that
            // slot's stored value without suppression, so OnSensitivity also applies it to the
            // controls menu.
            this.idxSensitivity = ((idxPreset == 0) ? 0 : 1);
            this.sensitivitySlider.sliderValue = this.sensitivity[this.idxSensitivity];
        }
    }

    private void OnSetMixedControlMethod()
    {
        this.SetControlMethod(3, false);
        this.OnEnableFullControl();
        if (this.sensitivitySlider != null)
        {
            this.idxSensitivity = 1;
            // Slot 1 is seeded from preset 3's average roll/pitch sensitivity before it is shown.
            this.sensitivity[1] = this.controlsMenu.Presets[3].AverageRollPitchSense;
            this.supressSenseSlider = true;
            this.sensitivitySlider.sliderValue = this.sensitivity[1];
            this.supressSenseSlider = false;
        }
    }

    private void OnEnablePitchControl()
    {
        // Tilt control is calibrated before the Roll limit is set. This handler also reveals the
        // slider's parent and makes slot 0, seeded from preset 0, the active slot.
        Useful.CalibrateTiltControl();
        this.userInput.Limited = LimitedControl.Roll;
        if (this.sensitivitySlider != null)
        {
            this.sensitivitySlider.transform.parent.gameObject.SetActive(true);
            this.idxSensitivity = 0;
            this.sensitivity[0] = this.controlsMenu.Presets[0].AverageRollPitchSense;
            this.supressSenseSlider = true;
            this.sensitivitySlider.sliderValue = this.sensitivity[0];
            this.supressSenseSlider = false;
        }
    }

    private void OnEnableRollControl()
    {
        this.userInput.Limited = LimitedControl.Pitch;
    }

    private void OnEnableYawControl()
    {
        this.userInput.Limited = LimitedControl.Throttle;
    }

    private void OnEnableFullControl()
    {
        this.userInput.Limited = LimitedControl.None;
    }

    private void OnDisableAllControls()
    {
        this.userInput.Limited = LimitedControl.Collective;
    }

    /// <summary>
    /// Applies a slider change to the controls menu and stores it in the active slot, except while
    /// code is setting the slider itself.
    /// </summary>
    private void OnSensitivity(float slider)
    {
        if (this.supressSenseSlider)
        {
            return;
        }
        this.controlsMenu.ChangeRollPitchSensitivityExternal(slider);
        this.sensitivity[this.idxSensitivity] = slider;
    }

    private void SetPitchInverted(bool val)
    {
        this.controlsMenu.SetPitchInvert(val, false, false);
    }

    public override void ExecuteAnimationEvent(int idxAnimEvent)
    {
        if (this.tutorial.CurrentBox == null)
        {
            return;
        }
        UILabel messageLabel = this.tutorial.CurrentBox.GetMessageLabel();
        if (messageLabel == null)
        {
            return;
        }
        string text = messageLabel.text;
        // Each marker "]1", "]2" and "]3" is located, and the position six characters before it is
        // the base. The characters at base+0, +1, +4 and +5 are overwritten.
        int index = text.IndexOf("]1") - 6;
        int index2 = text.IndexOf("]2") - 6;
        int index3 = text.IndexOf("]3") - 6;
        StringBuilder strBuilder = Useful.StrBuilder;
        strBuilder.Remove(0, strBuilder.Length);
        strBuilder.Append(text);
        char value2;
        char value3;
        char value4;
        // Event 1 writes '0' before marker 1 and 'F' before markers 2 and 3. Event 2 writes '0'
        // only before marker 2, and event 3 writes '0' only before marker 3. Any other value
        // writes 'F' before all three.
        if (idxAnimEvent == 1)
        {
            value2 = '0';
            value4 = (value3 = 'F');
        }
        else if (idxAnimEvent == 2)
        {
            value4 = (value2 = 'F');
            value3 = '0';
        }
        else if (idxAnimEvent == 3)
        {
            value2 = 'F';
            value4 = (value3 = '0');
        }
        else
        {
            value4 = (value2 = (value3 = 'F'));
        }
        strBuilder[index] = (strBuilder[index + 1] = (strBuilder[index + 4] = (strBuilder[index + 5] = value2)));
        strBuilder[index2] = (strBuilder[index2 + 1] = (strBuilder[index2 + 4] = (strBuilder[index2 + 5] = value3)));
        strBuilder[index3] = (strBuilder[index3 + 1] = (strBuilder[index3 + 4] = (strBuilder[index3 + 5] = value4)));
        messageLabel.text = strBuilder.ToString();
    }

    private void OnEnableCheckpoints()
    {
        this.EnableCheckpointsSeries(0);
    }

    private void OnEnableFinalCheckpoints()
    {
        this.EnableCheckpointsSeries(1);
    }

    /// <summary>
    /// Series 0 is prepared by OnEnableCheckpoints and series 1 by OnEnableFinalCheckpoints. Both
    /// use the aircraft's current transform.
    /// </summary>
    private void EnableCheckpointsSeries(int idxSeries)
    {
        this.seriesCheckpoints[idxSeries].PrepareCheckpoints(this.aircraft.transform, this.DistToCheckpoint, this.MinAltitude, this.MaxAltitude);
    }

    [Space(5f)]
    public float DistToCheckpoint = 1000f;

    /// <summary>
    /// MinAltitude and MaxAltitude are measured above Useful.UseOriginY.
    /// </summary>
    public float MinAltitude = 2500f;

    public float MaxAltitude = 6500f;

    public float AutoSpeed = 600f;

    [Space(5f)]
    public float WarningMessagesYOffset = -80f;

    private AircraftUserInput userInput;

    private AircraftPhysics aircraft;

    private ModBasicTraining.SeriesOfCheckpoints[] seriesCheckpoints;

    private MenuControls controlsMenu;

    private UISlider sensitivitySlider;

    /// <summary>
    /// Set only while code assigns the slider value, so OnSensitivity ignores those assignments.
    /// </summary>
    private bool supressSenseSlider;

    private bool toResetSenseSlider;

    private int idxSensitivity;

    private float[] sensitivity;
}
