/*
 * Adds aircraft-specific effects to the base floating behaviour. Each physics step it copies the
 * water state onto the AircraftPhysics. Every TimeCheck seconds it sends water damage for engines
 * at or below the water level and calls SinkWhenFloodDoorsOpen. TryApplyDamage extends floater
 * impacts: a hard hit on the Full floater breaks the landing gear when the gear is down, and a
 * destroyed Back floater triggers RuptureFloaters(0.3f).
 */
using UnityEngine;
public class AircraftFloatable : MechanicalFloatable {
    AircraftPhysics aircraft;
    [Space(5f)]
    public float MinSpeedBreakLandingGear = 90f;
    protected override void Awake() {
        base.Awake();
        aircraft = GetComponent<AircraftPhysics>();
        // The Inspector value is in km/h, and multiplying by 1/3.6 converts it to m/s, so 90
        // becomes 25. A second Awake call would scale it again.
        MinSpeedBreakLandingGear = (MinSpeedBreakLandingGear * 0.2777778f);
    }
    protected override void FixedUpdate() {
        base.FixedUpdate();
        if (InWater) {
            aircraft.InWater = true;
            if ((timerChecks <= 0f)) {
                for (int i = 0; (i < aircraft.Engines.Length); i = (i + 1)) {
                    // Engines whose malfunction value is negative are skipped.
                    if ((aircraft.GetMalfunction(Damageable.DamageType.Engine1, i) < 0f)) {
                        continue;
                    }
                    AircraftPhysics.EnginePropFan engine = aircraft.Engines[i];
                    Transform trans = engine.Trans;
                    if ((trans.position.y <= crtWaterY)) {
                        damageable.SendDamageEventMessage((Damageable.DamageType.Engine1 + i), Damageable.DamageMsgParam.an_engine, Damageable.DamageMsgParam.the_water, null);
                    }
                }
                this.SinkWhenFloodDoorsOpen();
                timerChecks = TimeCheck;
            } else {
                timerChecks = (timerChecks - Time.fixedDeltaTime);
            }
        } else {
            aircraft.InWater = false;
        }
    }
    protected override bool TryApplyDamage(Floatable.Floater floater, bool damaged, float vSpeed, float hSpeed) {
        bool destroyed = base.TryApplyDamage(floater, damaged, vSpeed, hSpeed);
        if ((floater.DamageType == Damageable.DamageType.Full)) {
            // Either vertical or horizontal speed alone reaching the threshold is enough.
            if (((vSpeed >= MinSpeedBreakLandingGear) || (hSpeed >= MinSpeedBreakLandingGear))) {
                if ((aircraft.GearStateByAnimation == 1)) {
                    damageable.ApplyDamageCategory(Damageable.DamageType.AllLandingGear, Damageable.DamageMsgParam.the_water);
                }
            }
        } else {
            if ((destroyed && (floater.DamageType == Damageable.DamageType.Back))) {
                this.RuptureFloaters(0.3f);
            }
        }
        return destroyed;
    }
}
