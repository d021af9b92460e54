/*
 * A Gun whose barrels spin while shooting and slow to a stop afterwards. Instead of one sound per
 * shot, it replays its clip at a fixed interval while firing with ammo.
 */
using UnityEngine;

public class Gatling : Gun
{
    [Space(6)]
    public Transform Barrels;
    public float SpinSpeed;
    public float TimeBetweenSoundBursts;

    float crtSpinSpeed;
    float burstsSoundTimer;

    #region MonoBehaviour

    public override void Start()
    {
        base.Start();

        // The factor 6 equals 360/60, so a value in revolutions per minute becomes the degrees per
        // second that Rotate expects.
        SpinSpeed = SpinSpeed * 6f;

        // Set after base.Start, which turns it on, so that Gun.Fire stays silent and the timed
        // bursts below supply the sound.
        playSoundDirectly = false;
    }

    protected override void Update()
    {
        base.Update();

        float dt = Time.deltaTime;

        if (Shooting)
        {
            crtSpinSpeed = SpinSpeed;

            if (this.AmmoCount > 0)
            {
                burstsSoundTimer -= dt;
                // The clip replays once less than three frames remain. The time still left,
                // babonus, is passed to PlayOneSoundEffect and added to the next interval.
                if (burstsSoundTimer < dt * 3f)
                {
                    float babonus = Mathf.Max(0f, burstsSoundTimer);

                    Useful.PlayOneSoundEffect(
                        this.SoundClip, this.Muzzle.gameObject, Vector3.zero, SoundVolume, SoundPitch, -99f, 0.1f, 
                        SoundMinDist, SoundMaxDist, babonus);

                    burstsSoundTimer = TimeBetweenSoundBursts + babonus;
                }
            }
        }
        else
        {
            // The spin slows linearly at SpinSpeed per second, so the barrels stop one second
            // after shooting ends.
            crtSpinSpeed = Mathf.MoveTowards(crtSpinSpeed, 0f, SpinSpeed * dt);
            if (burstsSoundTimer > 0f)
            {
                burstsSoundTimer -= dt;
            }
        }

        if (crtSpinSpeed > 0f)
        {
            Barrels.Rotate(new Vector3(0f, 0f, crtSpinSpeed * dt), Space.Self);
        }

    }

    #endregion // MonoBehaviour
}
