/*
 * Drives an aircraft's audio from its physics state: up to two looping engine sounds, a gear
 * sound, a ground-roll loop and one-shot tire skids, with the sources created on this GameObject
 * in ExplicitInit. Each frame Update first adjusts Doppler. It then walks the engine sources by
 * index through the overridable GetSoundParams until that returns null, setting pitch and volume
 * from the engine-active ratio and thrust. Last, it scales or fades the ground-roll loop.
 * EnableDisableDoppler and ToggleGroundRollSound set the state that Update reads.
 */
using System.Linq;
using UnityEngine;
using static Useful;


public class AircraftSounds : ExplicitInitBehaviour
{
    public AudioClip EngineClip;
    [Range(0.0f, 1.0f)]
    public float EngineVolume = 0.5f;
    public float EngineVolumeMinDist = 30.0f;
    public float EngineVolumeMaxDist = 1000.0f;
    public float EngineMinThrottlePitch = 0.5f;
    public float EngineMaxThrottlePitch = 1.0f;
    public float EngineIdleVolumeFraction = 0.2f;
    [Space(6.0f)]
    public AudioClip EngineClip2;
    [Range(0.0f, 1.0f)]
    public float EngineVolume2 = 0.5f;
    public float EngineVolumeMinDist2 = 30.0f;
    public float EngineVolumeMaxDist2 = 1000.0f;
    public float EngineMinThrottlePitch2 = 0.5f;
    public float EngineMaxThrottlePitch2 = 1.0f;
    public float EngineIdleVolumeFraction2 = 0.5f;
    [Space(6.0f)]
    public AudioClip GearClip;
    [Range(0.0f, 1.0f)]
    public float GearVolume = 0.5f;
    [Space(6.0f)]
    public AudioClip TireSkidClip;
    [Range(0.0f, 1.0f)]
    public float TireSkidVolume = 0.5f;
    public float TireSkidPitch = 1.0f;
    [Space(6.0f)]
    public AudioClip GroundRollClip;
    [Range(0.0f, 1.0f)]
    public float GroundRollVolume = 0.5f;
    [Space(6.0f)]
    public float GeneralVolumeMinDist = 30.0f;
    public float GeneralVolumeMaxDist = 100.0f;

    //

    private const float DopplerLevelEngines = 0.5f;
    /// <summary>
    /// Upper bound on the distance from which ExplicitInit derives the Doppler switching
    /// thresholds.
    /// </summary>
    private const float DopplerMaxDist = 1500.0f;

    protected AircraftPhysics aircraft;

    private AudioSource engineSoundSource;
    private AudioSource engineSoundSource2;
    private AudioSource gearSoundSource;
    private AudioSource groundRollSoundSource;
    /// <summary>
    /// Set by ToggleGroundRollSound; while true, Update fades the ground-roll loop instead of
    /// scaling it with speed.
    /// </summary>
    private bool fadeGroundRollSound;
    /// <summary>
    /// EnableDisableDoppler(true) stores 10, which UpdateDoppler counts down once per frame before
    /// settling on 1 or 2; 2 means Doppler is on.
    /// </summary>
    private int dopplerEnabled; // 0: gloablly disabled, not in range, not relevant; 1: not using doppler
    /// <summary>
    /// Squared camera distances. The enable threshold is below the disable one, so a camera near
    /// one boundary does not toggle Doppler every frame.
    /// </summary>
    private float dopplerEnableDistSq;
    private float dopplerDisableDistSq;

    //

    public override void ExplicitInit()
    {
        // The initialized flag makes repeat calls return early, such as the one from Awake after
        // an earlier explicit init, so no duplicate sources are added.
        if (initialized)
            return;

        //

        aircraft = GetComponent<AircraftPhysics>();
        // Update later overwrites engine and ground-roll pitch or volume, so the values passed
        // here are only starting values.
        engineSoundSource = AddSoundEffect(gameObject, EngineClip,
            true, 0.0f, 1.0f, false, -99.0f, 0.0f, EngineVolumeMinDist, EngineVolumeMaxDist);
        // The second engine source exists only when a clip is set; later code tests
        // engineSoundSource2 for null rather than the clip.
        if (EngineClip2 != null)
        {
            engineSoundSource2 = AddSoundEffect(gameObject, EngineClip2,
                true, 0.0f, 1.0f, false, -99.0f, 0.0f, EngineVolumeMinDist2, EngineVolumeMaxDist2);
        }
        gearSoundSource = AddSoundEffect(gameObject, GearClip,
            false, GearVolume, 1.0f, false, -99.0f, 0.0f, GeneralVolumeMinDist, GeneralVolumeMaxDist);
        groundRollSoundSource = AddSoundEffect(gameObject, GroundRollClip,
            true, 0.0f, 1.0f, false, -99.0f, 0.0f, GeneralVolumeMinDist, GeneralVolumeMaxDist);

        float distFrac = 0.5f, disDistFrac = 0.6f; //some half of audibility
        // Example: EngineVolumeMaxDist 1000 and EngineVolumeMaxDist2 1000 give 1000, below the
        // 1500 cap. The enable threshold is then 1000²·0.5 = 500000 (about 707 m) and the disable
        // one 600000 (about 775 m). EngineVolumeMaxDist2 counts even without a second clip.
        var dopplerMaxDist = Mathf.Min(DopplerMaxDist, Mathf.Max(EngineVolumeMaxDist, EngineVolumeMaxDist2));
        dopplerEnableDistSq = dopplerMaxDist * dopplerMaxDist * distFrac;
        dopplerDisableDistSq = dopplerMaxDist * dopplerMaxDist * disDistFrac;

        initialized = true;
    }

    protected virtual void Awake()
    {
        ExplicitInit();

        // Only the engine loops start here; PlayGearSound and ToggleGroundRollSound start gear and
        // ground-roll on demand.
        engineSoundSource.Play();
        if (engineSoundSource2 != null)
            engineSoundSource2.Play();
    }

    protected virtual void OnDestroy()
    {
        RemoveSoundSource(engineSoundSource);
        if (engineSoundSource2 != null)
            RemoveSoundSource(engineSoundSource2);
        RemoveSoundSource(gearSoundSource);
        RemoveSoundSource(groundRollSoundSource);
    }

    private void Update()
    {
        UpdateDoppler();

        // Its sign selects a branch below: positive uses thrust, exactly 0 uses the engines' idle
        // RPM fraction, and negative fades out. The clamped copy feeds the interpolations.
        float enginesActiveRatio = aircraft.EnginesActiveRatioWithShutdown;
        float enginesActiveRatioClamped = Mathf.Clamp01(enginesActiveRatio);
        // Example: ratio 0 gives 0.5, ratio 0.5 gives 0.75 and ratio 1 gives 1. Every engine
        // volume is multiplied by it.
        float globalVolCoef = Mathf.Lerp(DopplerLevelEngines, 1.0f, enginesActiveRatioClamped);

        float enginesIdleRPMFraction = enginesActiveRatio == 0.0f ? aircraft.GetEnginesIdleRPMFraction() : 0.0f;

        // Thrust relative to the maximum scaled by active engines, in 0..1. With the ratio at or
        // below 0, both bounds are 0 and Mathf.InverseLerp returns 0.
        float thrustIntensity = Mathf.InverseLerp(0.0f,
            enginesActiveRatioClamped * aircraft.MaxThrustAcc, aircraft.ThrustAcc);

        // GetSoundParams gives one source per index and the loop stops at the first null, so a
        // higher index is handled only while every lower one returns a source. The local
        // engineSoundSource hides the field of the same name.
        int idxSound = 0;
        float undecVol = 0.0f, undecMinPitch = 0.0f, undecMaxPitch = 0.0f, undecFraction = 0.0f;
        while (true)
        {
            var engineSoundSource = GetSoundParams(idxSound,
                ref undecVol, ref undecMinPitch, ref undecMaxPitch, ref undecFraction);
            if (engineSoundSource == null)
                break;

            undecVol *= globalVolCoef;

            if (enginesActiveRatio > 0.0f)
            {
                // Pitch follows thrust squared. Volume goes from vol·frac at no thrust to vol at
                // full thrust. Example: vol 0.5, frac 0.2 and thrust 0.5 give pitch Lerp(0.5, 1,
                // 0.25) = 0.625 and volume 0.5·(1 + 0.5·(−0.8)) = 0.3.
                engineSoundSource.pitch = Mathf.Lerp(undecMinPitch, undecMaxPitch, thrustIntensity * thrustIntensity);
                ChangeSoundSourceVolumeSelf(engineSoundSource,
                    undecVol * (1.0f + (1.0f - thrustIntensity) * (undecFraction - 1.0f)));
            }
            else if (enginesActiveRatio == 0.0f)
            {
                // Only the second source is shaped in this state; the first keeps the pitch and
                // volume it was last given.
                if (idxSound == 1)
                {
                    // disable second engine sound effect when ignition power is activated, so they sound as one
                    // schedule sin curve so engine sign starts in half (pi * 0.5) and it's maximum in one quoter pi
                    engineSoundSource.pitch = Mathf.Lerp(undecMinPitch, undecMaxPitch,
                        Mathf.Sin(Mathf.Clamp01(4.0f * enginesIdleRPMFraction) * Mathf.PI));
                    // Pitch is at min for idle fraction 0, at max for 0.125 and back at min from
                    // 0.25 on. Volume rises linearly and is full from 0.05.
                    undecVol *= Mathf.InverseLerp(0.0f, 0.05f, enginesIdleRPMFraction);
                    ChangeSoundSourceVolumeSelf(engineSoundSource, undecVol);
                }

                // Restarts a source that the shutdown branch stopped.
                if (!engineSoundSource.isPlaying)
                    engineSoundSource.Play();
            }
            else // enginesActiveRatio < 0.0f
            {
                if (engineSoundSource.isPlaying)
                {
                    engineSoundSource.pitch = Mathf.Lerp(undecMinPitch, undecMaxPitch, thrustIntensity * thrustIntensity);
                    // Fades from the source's current volume, not the configured one. Each frame
                    // keeps (1 − deltaTime) of it, so 0.5 becomes 0.49 at deltaTime 0.02, and the
                    // source stops below 0.01.
                    undecVol = GetSoundSourceVolumeSelf(engineSoundSource);
                    if (undecVol < 0.01f)
                        engineSoundSource.Stop();
                    else
                        ChangeSoundSourceVolumeSelf(engineSoundSource, Mathf.Lerp(undecVol, 0.0f, Time.deltaTime));
                }
            }

            idxSound++;
        }

        if (groundRollSoundSource.isPlaying)
        {
            // Fading and speed scaling apply only while the loop plays; ToggleGroundRollSound is
            // what starts it.
            if (fadeGroundRollSound)
            {
                FadeOutSoundSourceVolumeSelf(groundRollSoundSource, 0.1f);
            }
            else
            {
                // Volume grows linearly with forward speed and caps at GroundRollVolume at
                // TakeOffSpeed; half of TakeOffSpeed gives half volume.
                ChangeSoundSourceVolumeSelf(groundRollSoundSource, Mathf.Lerp(0.0f, GroundRollVolume,
                    Mathf.InverseLerp(0.0f, aircraft.TakeOffSpeed, aircraft.ForwardSpeed)));
            }
        }
    }

    /// <summary>
    /// Returns the source for idxSound and writes its configured volume, pitch range and idle
    /// volume fraction into the refs. A null return ends the loop in Update, and overrides extend
    /// the index range.
    /// </summary>
    protected virtual AudioSource GetSoundParams(int idxSound,
        ref float vol, ref float min, ref float max, ref float frac)
    {
        if (idxSound == 0)
        {
            vol = EngineVolume;
            min = EngineMinThrottlePitch;
            max = EngineMaxThrottlePitch;
            frac = EngineIdleVolumeFraction;
            return engineSoundSource;
        }
        else if (idxSound == 1)
        {
            // Without a second clip, index 1 returns null, which also ends the loop before any
            // higher index.
            if (engineSoundSource2 == null)
                return null;

            vol = EngineVolume2;
            min = EngineMinThrottlePitch2;
            max = EngineMaxThrottlePitch2;
            frac = EngineIdleVolumeFraction2;
            return engineSoundSource2;
        }

        return null;
    }

    //

    public void EnableDisableDoppler(bool enable)
    {
        // 10 starts a countdown in UpdateDoppler that decides on or off on the seventh call.
        if (enable)
            dopplerEnabled = 10;
        else
        {
            dopplerEnabled = 0;
            // Disabling zeroes the Doppler level at once, while enabling waits for the countdown.
            SetDoppler(false);
        }
    }

    /// <summary>
    /// Only the engine sources get a Doppler level.
    /// </summary>
    private void SetDoppler(bool on)
    {
        float dopplerLevel = on ? DopplerLevelEngines : 0.0f;
        if (engineSoundSource != null)
            engineSoundSource.dopplerLevel = dopplerLevel;
        if (engineSoundSource2 != null)
            engineSoundSource2.dopplerLevel = dopplerLevel;
    }

    private void UpdateDoppler()
    {
        if (dopplerEnabled > 0)
        {
            // Needs Camera.main. The distance stays squared to match the squared thresholds.
            var distToCam = (Camera.main.transform.position - transform.position).sqrMagnitude;

            if (dopplerEnabled > 2)
            {
                dopplerEnabled--;

                if (dopplerEnabled <= 3)
                {
                    dopplerEnabled = distToCam < dopplerEnableDistSq ? 2 : 1;
                    SetDoppler(dopplerEnabled == 2);
                }
            }
            else if (dopplerEnabled == 2) // using doppler
            {
                // Doppler turns off only beyond the larger disable distance and back on only
                // inside the smaller enable distance.
                if (distToCam > dopplerDisableDistSq)
                {
                    SetDoppler(false);
                    dopplerEnabled = 1;
                }
            }
            else // not using doppler
            {
                if (distToCam < dopplerEnableDistSq)
                {
                    SetDoppler(true);
                    dopplerEnabled = 2;
                }
            }
        }
    }

    private void PlayGearSound()
    {
        // Does nothing while the gear sound already plays, so repeated calls do not restart it.
        if (!gearSoundSource.isPlaying)
            gearSoundSource.Play();
    }

    private void PlayTireSkidSound(GameObject parentObj)
    {
        // No skid sound is played without a clip.
        if (TireSkidClip != null)
        {
            PlayOneSoundEffect(TireSkidClip, parentObj, Vector3.zero,
                TireSkidVolume, TireSkidPitch, -99.0f, 0.0f,
                GeneralVolumeMinDist, GeneralVolumeMaxDist, 0.0f);
        }
    }

    private void ToggleGroundRollSound(int numWheelsOnGround)
    {
        // With no wheel down or forward speed below 4, the loop is marked to fade, and exactly one
        // wheel changes nothing. With two or more wheels it starts if needed, and when leaving a
        // fade its volume is set from speed at once rather than on the next Update.
        if (numWheelsOnGround == 0 || aircraft.ForwardSpeed < 4.0f)
            fadeGroundRollSound = true;
        else if (numWheelsOnGround > 1) // one left, one right
        {
            if (!groundRollSoundSource.isPlaying)
                groundRollSoundSource.Play();
            if (fadeGroundRollSound)
            {
                fadeGroundRollSound = false;
                ChangeSoundSourceVolumeSelf(groundRollSoundSource, Mathf.Lerp(0.0f, GroundRollVolume,
                    Mathf.InverseLerp(0.0f, aircraft.TakeOffSpeed, aircraft.ForwardSpeed)));
            }
        }
    }


}
