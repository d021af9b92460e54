/*
 * Extends the fuel system with mid-air refuelling from a tanker. When airborne,
 * RequestRefuelFromNearest goes to RequestMidAirRefueler. That method checks eligibility, gets a
 * tanker from the fueling manager, sets follow formation behind it, deploys the probe and sets
 * AirPreparing. Update watches the supplier, and StopRefuel reverses those steps; AirFinishing
 * falls back to None after 1.5 seconds. ExplicitInit must run first to cache the AircraftPhysics
 * and the probe animation state.
 */
using UnityEngine;
public class AircraftFuelSystem : FuelSystem {
    [Space(5f)]
    public Transform ProbeTip;
    [Space(5f)]
    public Animation Animation;
    public string ProbeAnimClipName;
    public int ProbeAnimLayer;
    [Space(5f)]
    public float RefuelRateMidAir = 80f;
    bool refuelableInMidAir;
    AircraftPhysics aircraftPhys;
    AnimationState probeAnimState;
    float finishTimer;
    public bool CanRefuelInMidAir {
        get {
            return this.refuelableInMidAir;
        }
        set {
            this.refuelableInMidAir = value;
            // Without a probe animation, enabling mid-air refuelling simply shows the probe tip;
            // with one, the tip is left to the animation.
            if ((value && !ProbeTip.gameObject.activeSelf && string.IsNullOrEmpty(ProbeAnimClipName))) {
                ProbeTip.gameObject.SetActive(true);
            }
        }
    }
    public int AircraftBodyLayer {
        get {
            // MainFuselageMeshes must be non-empty.
            return aircraftPhys.MainFuselageMeshes[0].gameObject.layer;
        }
    }
    public override void ExplicitInit() {
        base.ExplicitInit();
        aircraftPhys = (this.PhysSystem as AircraftPhysics);
        if (!string.IsNullOrEmpty(ProbeAnimClipName)) {
            probeAnimState = Animation[ProbeAnimClipName];
            probeAnimState.layer = ProbeAnimLayer;
        }
    }
    protected override void Update() {
        base.Update();
        // Only states at or above AirPreparing in RefuelState's order are handled here; lower
        // states are left to the base class.
        if ((this.refuelStatus >= FuelSystem.RefuelState.AirPreparing)) {
            if ((this.refuelStatus == FuelSystem.RefuelState.AirFinishing)) {
                finishTimer += Time.deltaTime;
                if ((finishTimer > 1.5f)) {
                    refuelStatus = FuelSystem.RefuelState.None;
                    finishTimer = 0f;
                }
            } else {
                if ((fuelSupplier != null)) {
                    if ((fuelSupplier.RefuelStatus == FuelSystem.RefuelState.AirDestroyed)) {
                        StopRefuel(true);
                    } else {
                        // When the tanker reports AirDisconnected, it is asked to prepare a
                        // transfer to this aircraft again, and this side takes the same status.
                        if ((fuelSupplier.RefuelStatus == FuelSystem.RefuelState.AirDisconnected)) {
                            fuelSupplier.PrepTransferFuelTo(this);
                            if ((refuelStatus != FuelSystem.RefuelState.AirDisconnected)) {
                                refuelStatus = FuelSystem.RefuelState.AirDisconnected;
                            }
                        }
                    }
                } else {
                    // A lost supplier ends refuelling immediately.
                    StopRefuel(true);
                }
            }
        }
    }
    public override void RequestRefuelFromNearest() {
        if (aircraftPhys.IsAirborne) {
            this.RequestMidAirRefueler();
        } else {
            base.RequestRefuelFromNearest();
        }
    }
    void RequestMidAirRefueler() {
        if (!refuelableInMidAir) {
            Useful.UseWarningMessage(WarningsDisplay.WarnType.CantRefuelInFlight);
            return;
        }
        // Refused when more than 99% full.
        if ((CrtQuantityNormalized > 0.99f)) {
            Useful.UseWarningMessage(WarningsDisplay.WarnType.NoNeedToRefuel);
            return;
        }
        if (aircraftPhys.IsMostlyDestroyed) {
            Useful.UseWarningMessage(WarningsDisplay.WarnType.CantRefuelInThisState);
            return;
        }
        // StopRefuel undoes these steps: it stops the transfer, unassigns the tanker, cancels the
        // formation and retracts the probe.
        AircraftTanker refueler = Useful.UseFuelingManager.AssignOrSpawnAirTanker(aircraftPhys).AirTanker;
        fuelSupplier = refueler;
        fuelSupplier.PrepTransferFuelToNearest();
        aircraftPhys.SetFormationAutoBrakes(refueler.AircraftPhys, AircraftPhysics.ModeFormation.Follow, 1);
        DeployRetractProbe(true);
        refuelStatus = FuelSystem.RefuelState.AirPreparing;
    }
    public override void StopRefuel(bool immediate = false) {
        if ((this.refuelStatus >= FuelSystem.RefuelState.AirPreparing)) {
            if ((fuelSupplier != null)) {
                fuelSupplier.StopFuelTransfer(false);
                Useful.UseFuelingManager.UnAssignAirTanker(fuelSupplier);
            }
            fuelSupplier = null;
            aircraftPhys.SetFormationToCancel();
            DeployRetractProbe(false);
            // Passing immediate skips the 1.5 s AirFinishing phase counted in Update.
            refuelStatus = (immediate ? FuelSystem.RefuelState.None : FuelSystem.RefuelState.AirFinishing);
        } else {
            base.StopRefuel(immediate);
        }
    }
    void DeployRetractProbe(bool deploy) {
        if ((probeAnimState == null)) {
            return;
        }
        // Playing from the current time lets an interrupted deploy reverse from where it stopped.
        // When retracting, a time of 0 is moved to the clip length so reverse playback starts from
        // the end.
        float time = probeAnimState.time;
        if (deploy) {
            probeAnimState.speed = 1f;
            probeAnimState.time = time;
        } else {
            probeAnimState.speed = -1f;
            probeAnimState.time = ((time == 0f) ? probeAnimState.length : time);
        }
        Animation.Play(ProbeAnimClipName);
    }
}
