/*
 * Base weapon. While Shooting is set, Update fires at RateOfFire through the manager in
 * Useful.UseAmmoTargetsMng, carrying leftover frame time so that several rounds can leave in one
 * frame. Fire spends ammo, plays the shot sound unless playSoundDirectly is off, and reports
 * whether a round left. Cannon and Gatling override Start, Update and Fire and call these base
 * versions.
 */
using UnityEngine;
using Rnd = UnityEngine.Random;


public class Gun : MonoBehaviour
{
    public Transform Muzzle;
    public RoundType RoundType;
    public float MaxRange = 6000f;
    public float Dispersion = 10f;
    public float RateOfFire = 10.0f;
    public int AmmoCount = 100;
    public int AmmoConsumptionDecrement = 1;

    [Space(6)]
    public AudioClip SoundClip;
    public float SoundVolume = 1f;
    public float SoundPitch = 1f;
    public float SoundMinDist = 100f;
    public float SoundMaxDist = 1500f;

    [Space(6)]
    public bool Shooting;

    protected Rigidbody ownRigid;

    protected float fireTime;
    protected float fireTimer;

    protected bool playSoundDirectly;

    public float ProjectileSpeed { get; private set; }

    /// <summary>
    /// Rounds inherit this velocity. Without a Rigidbody they inherit none.
    /// </summary>
    public Vector3 RigidVelocity { get { return ownRigid != null ? ownRigid.velocity : Vector3.zero; } }

    #region MonoBehaviour

    public virtual void Start()
    {
        // fireTime serves as an initialized flag, so a repeated Start only resets
        // playSoundDirectly. RateOfFire 10 gives 0.1 s between shots.
        if (fireTime == 0f)
        {
            this.fireTime = 1f / RateOfFire;

            // Relies on the manager's Awake having registered itself. A missing ammo type leaves
            // ProjectileSpeed at 0.
            var roundData = Useful.UseAmmoTargetsMng.GetAmmoData(this.RoundType);
            if (roundData != null)
            {
                this.ProjectileSpeed = roundData.Speed;
            }

            ownRigid = GetComponent<Rigidbody>();
        }

        playSoundDirectly = true;
    }

    protected virtual void Update()
    {
        float dt = Time.deltaTime;

        if (Shooting)
        {
            // Each shot adds fireTime back, and the loop keeps subtracting the frame time still
            // left. For example, with fireTime 0.1, fireTimer 0.02 and a 0.25 s frame, shots fire
            // at overshoots of 0.23, 0.13 and 0.03, leaving 0.07 for the next frame.
            while (true)
            {
                fireTimer -= dt;
                if (fireTimer < 0f)
                {
                    if (this.Fire())
                    {
                        dt = -fireTimer;
                        fireTimer = fireTime;
                    }
                    else
                    {
                        // With no ammo the timer stays negative, so a shot fires on the first
                        // frame that ammo is available again.
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
        }
        else if (fireTimer > 0f)
        {
            // While idle, the timer runs down to 0 but not below. The next trigger fires at once,
            // without adding shots for the idle time.
            fireTimer = Mathf.Max(0f, fireTimer - dt);
        }
    }

    #endregion // MonoBehaviour

    #region Fire

    protected virtual bool Fire()
    {
        // The round leaves along Muzzle.forward carrying the shooter's velocity. AmmoCount is
        // clamped at 0 when the decrement exceeds what is left.
        if (AmmoCount > 0)
        {
            // launch a projectile
            Useful.UseAmmoTargetsMng.FireProjectile(
                this.RoundType, Muzzle.position, Muzzle.forward, RigidVelocity, MaxRange, Dispersion);

            // decrement the bullets/rounds count
            this.AmmoCount = Mathf.Max(0, this.AmmoCount - this.AmmoConsumptionDecrement);

            if (playSoundDirectly)
            {
                Useful.PlayOneSoundEffect(
                    this.SoundClip, this.Muzzle.gameObject, Vector3.zero, SoundVolume, SoundPitch, -99f, 0.1f, 
                    SoundMinDist, SoundMaxDist, 0f);
            }

            return true;
        }

        return false;
    }

    #endregion // Fire
}
