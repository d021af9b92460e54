/*
 * Adds a third looping engine sound to AircraftSounds by overriding the init, lifetime and
 * GetSoundParams hooks, so the base Update loop drives it at index 2 with the first engine's
 * distance range. Its volume is scaled by coefEngineVolume3. OnBladesLengthChanged sets that from
 * the normalized blade length only when SourceOfEffect is BladesExtended; otherwise it stays at
 * its default 0.
 */
using UnityEngine;
using static Useful;


public class AircraftSoundsPlus : AircraftSounds
{
    [Space(8.0f)]
    public AudioClip EngineClip3;
    [Range(0.0f, 1.0f)]
    public float EngineVolume3 = 1.0f;
    public float EngineMinThrottlePitch3 = 0.8f;
    public float EngineMaxThrottlePitch3 = 1.0f;
    public float EngineIdleVolumeFraction3 = 0.2f;
    public EffectSource SourceOfEffect;

    private AudioSource engineSoundSource3;

    private float coefEngineVolume3;

    //

    public enum EffectSource { ThurstAbove90 = 10, BladesExtended = 20 }

    //


    public override void ExplicitInit()
    {
        if (initialized)
            return;

        // base.ExplicitInit sets initialized, so the third source is created after it, and the
        // check above stops a repeat call from adding another.
        base.ExplicitInit();

        engineSoundSource3 = AddSoundEffect(gameObject, EngineClip3,
            true, 0.0f, 1.0f, false, -99.0f, 0.0f, EngineVolumeMinDist, EngineVolumeMaxDist);
    }

    protected override void Awake()
    {
        base.Awake();

        engineSoundSource3.Play();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        RemoveSoundSource(engineSoundSource3);
    }

    protected override AudioSource GetSoundParams(int idxSound,
        ref float vol, ref float min, ref float max, ref float frac)
    {
        // Update reaches index 2 only when index 1 returned a source, which needs EngineClip2.
        if (idxSound < 2)
            return base.GetSoundParams(idxSound, ref vol, ref min, ref max, ref frac);
        else if (idxSound == 2)
        {
            vol = EngineVolume3 * coefEngineVolume3;
            min = EngineMinThrottlePitch3;
            max = EngineMaxThrottlePitch3;
            frac = EngineIdleVolumeFraction3;
            return engineSoundSource3;
        }

        return null;
    }

    private void OnBladesLengthChanged(float normalizedBladesLength)
    {
        if (SourceOfEffect == EffectSource.BladesExtended)
            coefEngineVolume3 = normalizedBladesLength;
    }
}
