/*
 * Drives the animated controls of an aircraft cockpit from the aircraft's physics state. While the
 * view is inside, Update eases the stick or yoke, pedals, thrust and engine levers, gear lever and
 * lights, brakes lever and flaps lever toward targets read from the AircraftPhysics. ExplicitInit
 * must run before Update, PrepareForInsideView or the HUD methods, because it caches that physics
 * reference, the HUD container and the HUD's own gyro tape settings. SwitchHUDAndScreens reparents
 * the HUD container onto the slot pivot that matches the view. HUDCrtState and OnToggleHUD find
 * the current slot by comparing the container's parent with each pivot.
 */
using UnityEngine;
public class AircraftCockpit : Cockpit {
    [Space(8f)]
    public HeadsUpDisplay HUD;
    public Cockpit.SlotHUD[] SlotsHUDs;
    public float HUDsAngSpeed = 90f;
    /// <summary>
    /// Gyro tape settings passed to HUD.SetGyroParams when the HUD sits on the Outside pivot; the
    /// inside equivalents are copied from the HUD itself in ExplicitInit.
    /// </summary>
    public float OutsideHUDMaxMoveIntervals = 3f;
    public int OutsideHUDValPerInterval = 10;
    public int OutsideHUDTextMidLineIdx = 5;
    [Space(8f)]
    public AircraftCockpit.RollPitchHandle RollPitchHandleType;
    public Transform[] Sticks;
    public float StickMaxAngleX = 12f;
    public float StickMaxAngleZ = 12f;
    public float StickAngSpeedX = 80f;
    public float StickAngSpeedZ = 80f;
    [Space(5f)]
    public Transform[] Pedals;
    public float PedalsMaxDistZ = 0.07f;
    public float PedalsSpeed = 0.05f;
    [Space(5f)]
    public Transform[] ThrustLevers;
    public Cockpit.LeverMotion ThrustLeversMotion;
    public float ThrustIdleAngleX;
    public float ThrustFullAngleX;
    public float ThrustReverseAngleX;
    [Space(5f)]
    public Transform[] EngineButtonLevers;
    public float EngineOffAngleX;
    public float EngineOnAngleX;
    public bool EngineConditionLever;
    [Space(5f)]
    public Transform GearLever;
    public float GearDownAngleX;
    public float GearUpAngleX;
    public UISprite GearDownLight;
    public UISprite GearUnlockLight;
    [Space(5f)]
    public Transform BrakesLever;
    /// <summary>
    /// When easing, the current angle is read from Y only for Y; any other value reads the X angle.
    /// </summary>
    public Useful.ElemName BrakesAngleType = Useful.ElemName.Y;
    public float BrakesOffAngle;
    public float BrakesOnAngle;
    public float BrakesAngSpeed;
    [Space(5f)]
    public Transform FlapsLever;
    public float FlapsNoneAngleX;
    public float FlapsFullAngleX;
    public bool UseFlapsLeverThurstVectoring;
    [Space(5f)]
    public float LeversAngSpeed;
    public float LeversLinearSpeed;
    AircraftPhysics aircraft;
    VTOLPhysics vtol;
    Transform hudContainer;
    float insideHUDMaxMoveIntervals;
    int insideHUDValPerInterval;
    int insideHUDTextMidLineIdx;
    float defaultPedalsZPos;
    bool singleThrustLever;
    public override bool HasHUD {
        get { return (HUD != null); }
    }
    /// <summary>
    /// Returns the CrtState of the slot whose pivot currently parents the HUD container. It returns
    /// 0 when there is no HUD or when the container sits under no slot pivot, such as after being
    /// parked under CockpitTransform.
    /// </summary>
    public override int HUDCrtState {
        get {
            if ((hudContainer != null)) {
                foreach (Cockpit.SlotHUD slotHud in SlotsHUDs) {
                    if ((hudContainer.parent == slotHud.Pivot)) {
                        return slotHud.CrtState;
                    }
                }
            }
            return 0;
        }
    }
    public override void ExplicitInit() {
        base.ExplicitInit();
        aircraft = (physSystem as AircraftPhysics);
        if (UseFlapsLeverThurstVectoring) {
            vtol = (physSystem as VTOLPhysics);
        }
        if ((HUD != null)) {
            hudContainer = HUD.HUDContainer.transform;
            foreach (Cockpit.SlotHUD slotHud in SlotsHUDs) {
                slotHud.Init();
            }
            insideHUDMaxMoveIntervals = HUD.GyroTapeMaxMoveIntervals;
            insideHUDValPerInterval = HUD.GyroTapeValPerInterval;
            insideHUDTextMidLineIdx = HUD.GyroTapeTextMidLineIdx;
        }
        // True only when one lever serves several engines; with one engine and one lever, the
        // per-engine path is used. Pedals must be non-empty for the next line.
        singleThrustLever = ((ThrustLevers.Length == 1) && (aircraft.Engines.Length > 1));
        defaultPedalsZPos = Pedals[0].localPosition.z;
    }
    protected override void Update() {
        // Nothing animates while outside; PrepareForInsideView snaps the engine and gear levers
        // when the view enters.
        if (!isInside) {
            return;
        }
        float dt = Time.deltaTime;
        float motionAngRange = (LeversAngSpeed * dt);
        float motionLinRange = (LeversLinearSpeed * dt);
        // Pitch input maps to X, and roll input is negated onto Z. For example, PitchInputRaw 0.5
        // with StickMaxAngleX 12 gives a 6 degree target.
        float rollAngleX = (aircraft.PitchInputRaw * StickMaxAngleX);
        float rollAngleZ = (0f - (aircraft.RollInputRaw * StickMaxAngleZ));
        // MoveTowardsAngle limits each frame's change to StickAngSpeedX*dt and wraps across 0/360,
        // matching localEulerAngles' 0..360 range. The current angle is read from the first stick
        // and written to all of them.
        rollAngleX = Mathf.MoveTowardsAngle(Sticks[0].localEulerAngles.x, rollAngleX, (StickAngSpeedX * dt));
        if ((RollPitchHandleType == AircraftCockpit.RollPitchHandle.Stick)) {
            rollAngleZ = Mathf.MoveTowardsAngle(Sticks[0].localEulerAngles.z, rollAngleZ, (StickAngSpeedZ * dt));
            foreach (Transform stickT in Sticks) {
                Useful.ChangeTransformLocalEulers(stickT, Useful.ElemName.XZ, rollAngleX, rollAngleZ);
            }
        } else {
            // In yoke mode the current roll is read from Sticks[1], the first roll transform.
            rollAngleZ = Mathf.MoveTowardsAngle(Sticks[1].localEulerAngles.z, rollAngleZ, (StickAngSpeedZ * dt));
            for (int i = 0; (i < Sticks.Length); i = (i + 2)) {
                Useful.ChangeTransformLocalEulers(Sticks[i], Useful.ElemName.X, rollAngleX);
                Useful.ChangeTransformLocalEulers(Sticks[(i + 1)], Useful.ElemName.Z, rollAngleZ);
            }
        }
        // The sign flips after each pedal, so pedal 0 targets rest - YawInput*PedalsMaxDistZ and
        // pedal 1 the opposite. For example, YawInput 1 with 0.07 puts pedal 0 at rest-0.07 and
        // pedal 1 at rest+0.07.
        float pedalsDistZ = (0f - (aircraft.YawInput * PedalsMaxDistZ));
        for (int j = 0; (j < 2); j = (j + 1)) {
            Useful.ChangeTransformLocalPos(Pedals[j], Useful.ElemName.Z, Mathf.MoveTowards(Pedals[j].localPosition.z, (defaultPedalsZPos + pedalsDistZ), (PedalsSpeed * dt)));
            pedalsDistZ = (0f - pedalsDistZ);
        }
        float idleRPM = aircraft.EngineIdleRPM;
        float fullRPM = aircraft.EngineFullRPM;
        // With reversers on, spool-up is measured against the reverser RPM instead of full RPM.
        float refRpmMax = (!aircraft.Reversers ? fullRPM : aircraft.EngineReverserRPM);
        for (int k = (aircraft.Engines.Length - 1); (k >= 0); k = (k - 1)) {
            AircraftPhysics.EnginePropFan engine = aircraft.Engines[k];
            float engineRpm = engine.RPM;
            if (!singleThrustLever) {
                float leverAngleX;
                if (!engine.IsShutDown) {
                    // The lever shows the smaller of spool-up fraction and commanded throttle, so
                    // it lags a spooling engine; throttle is read inverted with reversers. For
                    // example, idle 1000, full 3000 and RPM 2000 give 0.5, so with Throttle 0.8
                    // the lever sits halfway from idle to full.
                    float throttleLerp = Mathf.InverseLerp(idleRPM, refRpmMax, engineRpm);
                    if (!aircraft.Reversers) {
                        leverAngleX = Mathf.LerpAngle(ThrustIdleAngleX, ThrustFullAngleX, Mathf.Min(throttleLerp, aircraft.Throttle));
                    } else {
                        leverAngleX = Mathf.LerpAngle(ThrustIdleAngleX, ThrustReverseAngleX, Mathf.Min(throttleLerp, (1f - aircraft.Throttle)));
                    }
                } else {
                    // A shut-down engine's lever returns to idle whatever the throttle.
                    leverAngleX = ThrustIdleAngleX;
                }
                if ((ThrustLeversMotion == Cockpit.LeverMotion.AngularX)) {
                    Useful.ChangeTransformLocalEulers(ThrustLevers[k], Useful.ElemName.X, Mathf.MoveTowardsAngle(ThrustLevers[k].localEulerAngles.x, leverAngleX, motionAngRange));
                } else {
                    Useful.ChangeTransformLocalPos(ThrustLevers[k], Useful.ElemName.Z, Mathf.MoveTowards(ThrustLevers[k].localPosition.z, leverAngleX, motionLinRange));
                }
            }
            float buttonAngleX = 0f;
            // The condition lever has four stops: Off at RPM up to 0.01, On up to idle RPM, one
            // step past On below full RPM, and two steps past at or above full. With Off 0 and On
            // 10, these are 0, 10, 20 and 30 degrees.
            if (EngineConditionLever) {
                if ((!(engineRpm <= 0.01f))) {
                    if ((engineRpm <= idleRPM)) {
                        buttonAngleX = EngineOnAngleX;
                    } else {
                        if ((engineRpm < fullRPM)) {
                            buttonAngleX = (EngineOnAngleX + (EngineOnAngleX - EngineOffAngleX));
                        } else {
                            buttonAngleX = (EngineOnAngleX + (2f * (EngineOnAngleX - EngineOffAngleX)));
                        }
                    }
                } else {
                    buttonAngleX = EngineOffAngleX;
                }
            } else {
                // Otherwise the lever is a plain on/off switch, On whenever RPM is above zero.
                buttonAngleX = ((engineRpm <= 0f) ? EngineOffAngleX : EngineOnAngleX);
            }
            Useful.ChangeTransformLocalEulers(EngineButtonLevers[k], Useful.ElemName.X, Mathf.MoveTowardsAngle(EngineButtonLevers[k].localEulerAngles.x, buttonAngleX, motionAngRange));
        }
        // The single lever is set straight to the throttle position each frame, without
        // MoveTowards easing and without the per-engine RPM limit.
        if (singleThrustLever) {
            float leverAngle;
            if (!aircraft.Reversers) {
                leverAngle = Mathf.LerpAngle(ThrustIdleAngleX, ThrustFullAngleX, aircraft.Throttle);
            } else {
                leverAngle = Mathf.LerpAngle(ThrustIdleAngleX, ThrustReverseAngleX, (1f - aircraft.Throttle));
            }
            if ((ThrustLeversMotion == Cockpit.LeverMotion.AngularX)) {
                Useful.ChangeTransformLocalEulers(ThrustLevers[0], Useful.ElemName.X, leverAngle);
            } else {
                Useful.ChangeTransformLocalPos(ThrustLevers[0], Useful.ElemName.Z, leverAngle);
            }
        }
        // Gear state 1 lights the down lamp and any negative state lights the unlock lamp. The
        // lever points down for 1 or -2.
        int gearState = aircraft.GearStateByAnimation;
        GearDownLight.enabled = (gearState == 1);
        GearUnlockLight.enabled = (gearState < 0);
        Useful.ChangeTransformLocalEulers(GearLever, Useful.ElemName.X, Mathf.MoveTowardsAngle(GearLever.localEulerAngles.x, (this.IsGearLeverDown(gearState) ? GearDownAngleX : GearUpAngleX), motionAngRange));
        float startBrkAngle = ((BrakesAngleType == Useful.ElemName.Y) ? BrakesLever.localEulerAngles.y : BrakesLever.localEulerAngles.x);
        float brakesLerp;
        // ParkingBrakes above 1 forces full travel; otherwise pedal input reaches only 75% of
        // travel, and AutoBrakes holds at least half. For example, BrakesInput 0.4 gives 0.3,
        // raised to 0.5 with AutoBrakes.
        if ((aircraft.ParkingBrakes > 1)) {
            brakesLerp = 1f;
        } else {
            brakesLerp = (aircraft.AutoBrakes ? Mathf.Max(0.5f, (0.75f * aircraft.BrakesInput)) : (0.75f * aircraft.BrakesInput));
        }
        Useful.ChangeTransformLocalEulers(BrakesLever, BrakesAngleType, Mathf.MoveTowardsAngle(startBrkAngle, Mathf.LerpAngle(BrakesOffAngle, BrakesOnAngle, brakesLerp), (BrakesAngSpeed * dt)));
        if ((FlapsLever != null)) {
            float leverAngle = FlapsLever.localEulerAngles.x;
            // In thrust-vectoring mode the lever follows vtol.NormalizedTgtThrustAng. vtol is set
            // in ExplicitInit only when this flag is on, and the physics system must then be a
            // VTOLPhysics.
            if (!UseFlapsLeverThurstVectoring) {
                Useful.ChangeTransformLocalEulers(FlapsLever, Useful.ElemName.X, Mathf.MoveTowardsAngle(leverAngle, Mathf.LerpAngle(FlapsNoneAngleX, FlapsFullAngleX, aircraft.FlapsPosition), motionAngRange));
            } else {
                Useful.ChangeTransformLocalEulers(FlapsLever, Useful.ElemName.X, Mathf.MoveTowardsAngle(leverAngle, Mathf.LerpAngle(FlapsNoneAngleX, FlapsFullAngleX, vtol.NormalizedTgtThrustAng), motionAngRange));
            }
        }
        // Every slot advances its deploy/retract motion. When UpdateDeployRetract returns true for
        // the slot currently holding the HUD, the container is shown again after OnToggleHUD hid
        // it.
        float posAngDelta = (HUDsAngSpeed * dt);
        foreach (Cockpit.SlotHUD slotHud in SlotsHUDs) {
            if ((slotHud.UpdateDeployRetract(posAngDelta) && (hudContainer.parent == slotHud.Pivot))) {
                HUD.HUDContainer.SetActive(true);
            }
        }
    }
    public override void SwitchHUDAndScreens(Cockpit.HUDPivot pivotType) {
        if ((HUD != null)) {
            // None and OtherInterior hide the HUD and park its container under CockpitTransform,
            // which also makes HUDCrtState return 0.
            if (((pivotType == Cockpit.HUDPivot.None) || (pivotType == Cockpit.HUDPivot.OtherInterior))) {
                HUD.HUDContainer.SetActive(false);
                if ((hudContainer != null)) {
                    hudContainer.parent = CockpitTransform;
                }
            } else {
                // Outside uses the outside gyro tape settings with a last argument of 2; inside
                // pivots restore the HUD's own settings with 1.
                if ((pivotType == Cockpit.HUDPivot.Outside)) {
                    HUD.SetGyroParams(OutsideHUDMaxMoveIntervals, OutsideHUDValPerInterval, OutsideHUDTextMidLineIdx, 2f);
                } else {
                    HUD.SetGyroParams(insideHUDMaxMoveIntervals, insideHUDValPerInterval, insideHUDTextMidLineIdx, 1f);
                }
                foreach (Cockpit.SlotHUD slotHud in SlotsHUDs) {
                    // Only the first slot with a matching pivot type takes the HUD. The container
                    // is zeroed on that pivot and shown only if the slot is deployed; if no slot
                    // matches, it keeps its previous parent.
                    if ((slotHud.TypePivot == pivotType)) {
                        hudContainer.parent = slotHud.Pivot;
                        hudContainer.localPosition = Vector3.zero;
                        hudContainer.localEulerAngles = Vector3.zero;
                        HUD.HUDContainer.SetActive(slotHud.IsDeployed);
                        break;
                    }
                }
            }
        }
        // The base implementation runs for every pivot type, including when there is no HUD.
        base.SwitchHUDAndScreens(pivotType);
    }
    public override void PrepareForInsideView(bool inside) {
        base.PrepareForInsideView(inside);
        // Levers are snapped to their targets rather than eased, because Update skips animation
        // while outside. Thrust levers are reset to idle only for shut-down engines; running
        // engines' levers are left for Update.
        if (inside) {
            for (int i = (aircraft.Engines.Length - 1); (i >= 0); i = (i - 1)) {
                AircraftPhysics.EnginePropFan engine = aircraft.Engines[i];
                if ((engine.IsShutDown && !singleThrustLever)) {
                    if ((ThrustLeversMotion == Cockpit.LeverMotion.AngularX)) {
                        Useful.ChangeTransformLocalEulers(ThrustLevers[i], Useful.ElemName.X, ThrustIdleAngleX);
                    } else {
                        Useful.ChangeTransformLocalPos(ThrustLevers[i], Useful.ElemName.Z, ThrustIdleAngleX);
                    }
                }
                // Here the plain on/off rule applies even with EngineConditionLever set; Update
                // then eases the lever to its condition stop.
                Useful.ChangeTransformLocalEulers(EngineButtonLevers[i], Useful.ElemName.X, ((engine.RPM > 0f) ? EngineOnAngleX : EngineOffAngleX));
            }
            int gearState = aircraft.GearStateByAnimation;
            Useful.ChangeTransformLocalEulers(GearLever, Useful.ElemName.X, (this.IsGearLeverDown(gearState) ? GearDownAngleX : GearUpAngleX));
        }
        if ((VariousButtons != null)) {
            VariousButtons.SetActive(inside);
        }
    }
    /// <summary>
    /// Gear states 1 and -2 show the lever down; every other value, including other negatives that
    /// light the unlock lamp, shows it up.
    /// </summary>
    bool IsGearLeverDown(int gearState) {
        return ((gearState == 1) || (gearState == -2));
    }
    /// <summary>
    /// Toggles only the slot holding the HUD and hides the container until Update sees that slot's
    /// UpdateDeployRetract return true. The click sound plays even if no slot matched.
    /// </summary>
    protected override void OnToggleHUD() {
        foreach (Cockpit.SlotHUD slotHud in SlotsHUDs) {
            if ((hudContainer.parent == slotHud.Pivot)) {
                slotHud.Toggle();
                HUD.HUDContainer.SetActive(false);
                break;
            }
        }
        Useful.PlayClickButtonSound();
    }
    public enum RollPitchHandle {
        Stick,
        Yoke,
    }
}
