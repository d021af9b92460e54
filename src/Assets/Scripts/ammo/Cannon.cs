/*
 * Extends Gun so that each successful shot also plays a recoil animation, plays a reload animation
 * while rounds remain, and emits one muzzle-flash particle. Start runs Gun.Start first, then puts
 * the recoil clip and the optional reload clip on their configured animation layers.
 */
using UnityEngine;


public class Cannon : Gun
{
    [Space(6)]
    public string RecoilAnimClip;
    public string ReloadAnimClip;
    public int RecoilAnimLayer;
    public int ReloadAnimLayer;

    [Space(6)]
    public ParticleSystem MuzzleFlash;
    public float FlashFallBehindFactor = 0.2f;

    Animation ownAnimation;

    #region MonoBehaviour

    public override void Start()
    {
        base.Start();

        ownAnimation = GetComponent<Animation>();
        // Precondition: this object needs an Animation component containing the recoil clip.
        var aState = ownAnimation[this.RecoilAnimClip];
        aState.layer = RecoilAnimLayer;

        if (string.IsNullOrEmpty(ReloadAnimClip) == false)
        {
            aState = ownAnimation[this.ReloadAnimClip];
            aState.layer = ReloadAnimLayer;
        }
    }
    #endregion // MonoBehaviour

    #region Fire

    protected override bool Fire()
    {
        bool result = base.Fire();

        if (result)
        {
            // play animations
            ownAnimation.Play(RecoilAnimClip);

            // base.Fire has already decremented AmmoCount, so the last round plays no reload.
            if (this.AmmoCount > 0 && string.IsNullOrEmpty(ReloadAnimClip) == false)
            {
                ownAnimation.Play(ReloadAnimClip);
            }

            // muzzle flash
            if (MuzzleFlash != null)
            {
                Vector3 pos = Vector3.zero;
                Vector3 dir = Vector3.forward;
                float speed = MuzzleFlash.startSpeed;
                float size = MuzzleFlash.startSize;
                float lifetime = MuzzleFlash.startLifetime;
                Color32 color = MuzzleFlash.startColor;
                // A fraction of the gun's velocity, in the flash's local axes, is removed from the
                // particle's velocity. For example, with factor 0.2, moving at 100 along the
                // flash's forward axis cancels 20 of its forward speed.
                Vector3 veloOwn = MuzzleFlash.transform.InverseTransformDirection(RigidVelocity);

                MuzzleFlash.Emit(pos, dir * speed - veloOwn * FlashFallBehindFactor, size, lifetime, color);
            }
        }

        return result;
    }

    #endregion // Fire
}
