/*
 * Turns physics contacts and projectile hits on a rigidbody into staged damage. Each contact
 * becomes an impact velocity that is scored against every WreckDetails entry, and the best-scoring
 * entry is either torn apart or only reported. FixedUpdate caches the pre-step velocity in
 * prevVelo, which the collision callbacks, the projectile path and other Damageable instances
 * read. FixedUpdate also throttles stay contacts and fades the single scrape sound. Tearing a part
 * subtracts its Damage from DamageCanTake, turns its transforms into debris rigidbodies on the
 * wrecks layer and marks the entry applied, so the scoring and ApplyDamage paths skip it
 * afterwards. Every outcome is packed into a DamageData and sent to each DamageEventReceivers
 * entry.
 */
using UnityEngine;
using System;

[RequireComponent(typeof(Rigidbody))]
public class Damageable : MonoBehaviour
{
    /// <summary>
    /// Minimum spacing in seconds between two OnCollisionStay evaluations. While this countdown
    /// runs, FixedUpdate also skips the below-the-map check.
    /// </summary>
    public const float TimeEvaluateCollisions = 0.2f;
    /// <summary>
    /// Interval at which a playing scrape sound is faded once its initial one-second hold has
    /// passed.
    /// </summary>
    const float TimeRefreshScrapeSound = 0.15f;


    /// <summary>
    /// Used only as the divisor that turns DamageCanTake into the 0..1 health fraction carried by
    /// DamageData.
    /// </summary>
    public float InitialHealth = 100;
    /// <summary>
    /// Running health pool, lowered by each applied part's Damage. At zero or below, IsDestroyed is
    /// true and stay contacts are no longer evaluated.
    /// </summary>
    public float DamageCanTake = 100;

    /// <summary>
    /// Once the pool empties, the ImpactMinSpeed of every non-landing-gear part is capped at this
    /// value. Zero or less disables the cap.
    /// </summary>
    public float ImpactSpeedAfterDestroyed = 10;

    /// <summary>
    /// Size of the box collider added after a Full wreck. A zero vector means no box, and the field
    /// is zeroed after use, so at most one box is ever created.
    /// </summary>
    public Vector3 ColliderDimAfterDestroyed = new Vector3(4, 1, 6);

    /// <summary>
    /// Direct parent of this object's colliders. It decides which side of a contact point belongs
    /// to this Damageable, and it is the root whose colliders move to the wrecks layer on
    /// PartialButDead.
    /// </summary>
    public Transform ParentColliders;

    [Space(4)]
    public Useful.EventReceivers[] DamageEventReceivers;

    [Space(8)]
    public WreckDetails[] WreckTypes;
    [Space(8)]
    public Transform WreckPartCamTrack;

    // Using sfx 3rd-party has the advantage of not instantiating new prefabs each time - more light on performance.
    [Space(4)]
    public AudioClip ScrapeClip;
    [Range(0, 1)]
    public float VolumeScrape;
    /// <summary>
    /// Pitch at zero impact speed. PitchScrapeMaxSpeed is reached when the impact speed equals the
    /// hit part's ImpactUnsafeSpeed.
    /// </summary>
    public float PitchScrape;
    public float PitchScrapeMaxSpeed;
    /// <summary>
    /// Distance range handed to the scrape audio source when it is created in Awake.
    /// </summary>
    public float MinDistVolumeScrape = 20;
    public float MaxDistVolumeScrape = 200;


    Rigidbody ownRigid;

    /// <summary>
    /// Velocity captured at the start of each physics step. Collision callbacks run after the step,
    /// so this is the speed before the contact was resolved.
    /// </summary>
    Vector3 prevVelo;

    float timerEvaluateStayCollisions;

    AudioSource scrapeSoundSource;
    /// <summary>
    /// Set to 1 s whenever a scrape plays, so the sound holds before FixedUpdate starts fading it
    /// in 0.15 s steps.
    /// </summary>
    float timerRefreshScrapeSound;


    // == Properties ==

    public bool IsDestroyed { get { return DamageCanTake <= 0; } }
    /// <summary>
    /// Set only when the Full damage type is applied. IsDestroyed, in contrast, only means the
    /// health pool reached zero.
    /// </summary>
    public bool IsFullyDestroyed { get; private set; }


    // == Methods ==

    void Awake()
    {
        // Also read later in SetColliderReplacement and in the mass fallback of EvaluateCollision,
        // so the required Rigidbody must exist.
        ownRigid = GetComponent<Rigidbody>();

        // One audio source is created up front and reused for every scrape. Without a clip it
        // stays null, and every scrape branch checks for that.
        if(ScrapeClip != null)
        {
            scrapeSoundSource = Useful.AddSoundEffect(gameObject, ScrapeClip, true, 0, PitchScrape,
                                                      false, -99, 0, MinDistVolumeScrape, MaxDistVolumeScrape);
        }
    }

    void OnDestroy()
    {
        if(scrapeSoundSource != null)
        {
            // Releases the scrape source created in Awake.
            Useful.RemoveSoundSource(scrapeSoundSource, null);
        }
    }


    void FixedUpdate()
    {
        // Must run before the physics step of this frame, so contacts reported afterwards can
        // compare pre-impact velocities.
        prevVelo = ownRigid != null ? ownRigid.velocity : Vector3.zero;

        float delta = Time.fixedDeltaTime;

        // Evaluate damage from sum of all Collisions if collider remaining in contact for long enough
        if(timerEvaluateStayCollisions > 0)
        {
            timerEvaluateStayCollisions -= delta;
        }
        else if(transform.position.y < Useful.UseDamagedPartsMng.YBelowTheMap && !IsFullyDestroyed)
        {
            ApplyDamage(DamageType.Full, DamageMsgParam.the_ground);
        }


        if(timerRefreshScrapeSound > 0)
        {
            timerRefreshScrapeSound -= delta;
        }
        else
        {
            // Fade: the volume is multiplied by 0.7 per refresh and the sound stops below 0.05.
            // From 0.5 that gives 0.35, 0.245 … 0.041, so it stops on the eighth refresh, about
            // 1.2 s after the hold ends.
            if(scrapeSoundSource != null && scrapeSoundSource.isPlaying)
            {
                float volScrape = Useful.GetSoundSourceVolumeSelf(scrapeSoundSource);

                if (volScrape < 0.05f)
                {
                    scrapeSoundSource.Stop();
                }
                else
                {
                    Useful.ChangeSoundSourceVolumeSelf(scrapeSoundSource, volScrape * 0.7f);
                }
            }

            timerRefreshScrapeSound = TimeRefreshScrapeSound;
        }
    }


    void OnCollisionEnter(Collision collision)
    {
        // Entry contacts are always evaluated with weight 1, even after destruction, and without
        // the stay throttle.
        EvaluateCollision(collision, 1);
    }


    void OnCollisionStay(Collision collision)
    {
        // Stay contacts are sampled at most once per TimeEvaluateCollisions and are ignored once
        // the health pool is empty.
        if (IsDestroyed || timerEvaluateStayCollisions > 0) return;

        EvaluateCollision(collision, 0);
        timerEvaluateStayCollisions = TimeEvaluateCollisions;
    }


    void EvaluateCollision(Collision collision, int stay0Enter1)
    {
        ContactPoint[] contacts = collision.contacts;
        var otherRigid          = collision.rigidbody;
        // The other body's Damageable is looked up once per collision and shared by all its
        // contact points, so its cached prevVelo can be used.
        var otherDamageable     = otherRigid != null ? otherRigid.GetComponent<Damageable>() : null;

        foreach(var cp in contacts)
        {
            Collider ownCollider;
            Collider otherCollider;

            // check collider found belong to own (this Damageable)
            if(cp.thisCollider.transform.parent == ParentColliders)
            {
                ownCollider   = cp.thisCollider;
                otherCollider = cp.otherCollider;
            }
            else
            {
                ownCollider   = cp.otherCollider;
                otherCollider = cp.thisCollider;
            }

            // Each contact point is scored separately, so one collision touching several parts can
            // damage several of them.
            EvaluateCollision(ownCollider, otherCollider, stay0Enter1, otherRigid, otherDamageable);
        }
    }


    public void EvaluateCollision(Collider ownCollider, Collider otherCollider, int stay0Enter1,
                                  Rigidbody otherRigid = null, Damageable otherDamageable = null)
    {
        // Colliders turned off by an earlier wreck (CollidersDisable) no longer cause damage or
        // sound.
        if (!ownCollider.enabled) return;

        // Special case, for no damageable wreck parts falling near the player - nothing to evaluate
        int otherColliderLayer = otherCollider.gameObject.layer;
        if (otherColliderLayer == Useful.WrecksLayer && otherCollider.CompareTag(Useful.TagWreckNoDamageableCollisions))
        {
            return;
        }

        // Calculate impactVelocity
        Vector3 impactVelocity;

        // Against a moving body, only this object's share of the relative velocity counts: the
        // relative velocity times otherMass / (myMass + otherMass). For example, 1000 vs 3000 kg
        // at 20 m/s relative gives 15 m/s.
        if (otherRigid != null && !otherRigid.isKinematic)
        {
            // A mass encoded in the collider's tag overrides the rigidbody mass. A value of 0 or
            // below falls back to the body.
            float myMass = Useful.ExtractMassFromCollidersTag(ownCollider);
            if(myMass <= 0) myMass = ownRigid.mass;

            float otherMass = Useful.ExtractMassFromCollidersTag(otherCollider);
            if(otherMass <= 0) otherMass = otherRigid.mass;


            // A peer Damageable supplies its own pre-step velocity, so both sides use speeds from
            // before the contact. Other bodies supply their current velocity.
            Vector3 otherVel = otherDamageable != null ? otherDamageable.prevVelo : otherRigid.velocity;
            impactVelocity = (prevVelo - otherVel) * (1 - (myMass / (myMass + otherMass)));
        }
        else
        {
            // Direct Hit on ground? use own velocity
            impactVelocity = prevVelo;
        }
        float impactSpeed = impactVelocity.magnitude;

        // Local direction so that each part's ImpactSafeVector is compared in this object's own
        // frame.
        Vector3 impactVelLocal = transform.InverseTransformDirection(impactVelocity);
        int maxScore = 0;
        WreckDetails wreckApply = null;

        // Scores are 0 (not involved), 1 (any collider), 2 (listed collider), plus 10 when speed
        // rules say it breaks. The strictly highest score wins.
        foreach(var wd in WreckTypes)
        {
            int wsColl = wd.Check(impactSpeed, impactVelLocal, ownCollider);

            if(maxScore < wsColl)
            {
                maxScore = wsColl;
                wreckApply = wd;
            }


            // Score exactly 2 means a listed collider was touched without breaking, which is the
            // case that drives the scrape sound.
            if (wsColl == 2 && scrapeSoundSource != null)
            {
                int scrapeSfxType;

                // Type 2 is a hard entry hit above 3 m/s on a part other than gear or a wheel.
                // Type 1 is a sliding contact on Full or Back parts. Type 0 stays silent.
                if (stay0Enter1 == 1
                   && impactSpeed > 3
                   && wd.PartMsgParam != DamageMsgParam.the_landing_gear
                   && wd.PartMsgParam != DamageMsgParam.a_wheel)
                {
                    scrapeSfxType = 2;
                }
                else if(wd.DamageType == DamageType.Full || wd.DamageType == DamageType.Back)
                {
                    scrapeSfxType = 1;
                }
                else
                {
                    scrapeSfxType = 0;
                }

                if(scrapeSfxType > 0)
                {
                    // Example: ImpactUnsafeSpeed 20 at 5 m/s gives 0.25, so pitch sits a quarter
                    // of the way to max. Volume is 0.25 of VolumeScrape for type 1 and 0.4 of it
                    // for type 2, which has a floor.
                    float speedPerc = Mathf.InverseLerp(0, wd.ImpactUnsafeSpeed, impactSpeed);

                    scrapeSoundSource.pitch = Mathf.Lerp(PitchScrape, PitchScrapeMaxSpeed, speedPerc);
                    Useful.ChangeSoundSourceVolumeSelf(scrapeSoundSource, VolumeScrape * (
                      (scrapeSfxType == 1) ? speedPerc : Mathf.Max(speedPerc, 0.4f)
                    ));

                    if(!scrapeSoundSource.isPlaying)
                    {
                        scrapeSoundSource.Play();
                    }
                    // Holds the new volume for a second before FixedUpdate begins fading it.
                    timerRefreshScrapeSound = 1f;
                }
            }
        }

        if (wreckApply != null)
        {
            DamageMsgParam envMsgParam = GetMsgParamFromLayer(otherColliderLayer);

            // Only scores of 11 or 12 pass, meaning a speed rule fired. A 1 or 2 only sends a
            // warning message.
            if(maxScore > WreckDetails.ScoreApplyDamage)  // big explosion
            {
                ApplyDamage(wreckApply, envMsgParam, impactVelocity, Vector3.zero);
            }
            else
            {
                // If own collider is a wheel, send structural failure instead of complete damage - wheels don't break
                if(ownCollider is WheelCollider)
                {
                    // A wheel touching anything but the structures layer reports leaving the
                    // runway. On structures, a non-breaking wheel contact sends nothing.
                    if (otherColliderLayer != Useful.StructuresLayer)
                    {
                        SendDamageEventMessage(DamageType.OutRunway, DamageMsgParam.the_landing_gear, envMsgParam);
                    }
                }
                else
                {
                    // DamageType.None tells receivers the part was hit without being destroyed.
                    SendDamageEventMessage(DamageType.None, wreckApply.PartMsgParam, envMsgParam);
                }
            }
        }
    }


    public void EvaluateProjectileDamage(Collider ownCollider, float projectileDamage, Vector3 projectileImpulse = default(Vector3))
    {
        foreach(var wd in WreckTypes)
        {
            // Each matching part has its own projectile pool. Parts with an empty pool, or whose
            // collider list does not contain the hit collider, are skipped.
            float projectileDamageCanTake = wd.ProjectileDamageCanTake;
            if (projectileDamageCanTake > 0 && wd.Check(ownCollider) > 1)
            {
                projectileDamageCanTake = projectileDamageCanTake - projectileDamage;
                wd.ProjectileDamageCanTake = projectileDamageCanTake;

                if(projectileDamageCanTake <= 0)
                {
                    // The first part whose pool drops to zero or below is torn off with the
                    // projectile impulse, and the loop stops. Earlier matches keep their reduced
                    // pools. Example: pool 50 with 20 per hit survives at 30 and 10 and breaks on
                    // the third hit.
                    ApplyDamage(wd, DamageMsgParam.projectiles, prevVelo, projectileImpulse);

                    break;
                }
            }
        }

        if (ownRigid != null)
        {
            // The impulse pushes the whole body on every hit, whether or not a part broke.
            if(projectileImpulse != default(Vector3))
            {
                ownRigid.AddForce(projectileImpulse, ForceMode.Impulse);
            }
        }
    }


    public bool ApplyDamage(DamageType damageType, DamageMsgParam envMsgParam = DamageMsgParam.______, bool dependOnVelo = false)
    {
        // Only the first entry of this type is considered. Returns false when it is missing,
        // already applied or, with dependOnVelo, when the body moves no faster than
        // ImpactMinSpeed.
        var wreckApply = Array.Find(WreckTypes, (wd) => wd.DamageType == damageType);

        if (wreckApply != null && !wreckApply.IsAppliedAlready)
        {
            // Squared magnitudes are compared, so no square root is needed. Example:
            // ImpactMinSpeed 5 needs prevVelo above 5 m/s (sqrMagnitude > 25).
            if(!dependOnVelo || prevVelo.sqrMagnitude > wreckApply.ImpactMinSpeedSq)
            { 
                ApplyDamage(wreckApply, envMsgParam, prevVelo, Vector3.zero);
                return true;
            }
        }

        return false;
    }


    public void ApplyDamage(DamageType damageType, DamageMsgParam envMsgParam, Vector3 impulseForce)
    {
        // Uses the cached pre-step velocity as the debris velocity.
        ApplyDamage(damageType, envMsgParam, prevVelo, impulseForce);
    }

    public void ApplyDamage(DamageType damageType, DamageMsgParam envMsgParam, Vector3 sumVelo, Vector3 impulseForce)
    {
        // Unlike the bool overload, this one applies regardless of current speed and reports
        // nothing back.
        var wreckApply = Array.Find(WreckTypes, (wd) => wd.DamageType == damageType);

        if(wreckApply != null && !wreckApply.IsAppliedAlready)
        {
            ApplyDamage(wreckApply, envMsgParam, sumVelo, impulseForce);
        }
    }

    // Assuming the specified DamageCategory has Foremost/First Element and all successive
    public void ApplyDamageCategory(DamageType damageCategory, DamageMsgParam envMsgParam = DamageMsgParam.______)
    {
        DamageType dmgTypeFirst = DamageType.None;
        // Each category value sits above its members. AllEngines (22) selects types 14..21,
        // AllLandingGear (39) selects 32..38 and AllDoors (79) selects 60..78. Any other value
        // returns without doing anything.
        switch (damageCategory)
        {
            case DamageType.AllLandingGear:
                dmgTypeFirst = DamageType.NoseGear;
                break;
            case DamageType.AllEngines:
                dmgTypeFirst = DamageType.Engine1;
                break;
            case DamageType.AllDoors:
                dmgTypeFirst = DamageType.Door1;
                break;

            default:
                return;
        }

        // Category members are all entries with a type in [first member, category value).
        var wreckApplies = Array.FindAll(WreckTypes, (wd) => wd.DamageType >= dmgTypeFirst && wd.DamageType < damageCategory);

        foreach(var wa in wreckApplies)
        {
            if(wa != null && !wa.IsAppliedAlready)
            {
                ApplyDamage(wa, envMsgParam, prevVelo, Vector3.zero);
            }
        }
    }

    void ApplyDamage(WreckDetails wreckApply, DamageMsgParam envMsgParam, Vector3 sumVelo, Vector3 impulseForce)
    {
        DamageType damageType = wreckApply.DamageType;

        float damage = wreckApply.Damage;
        // Parts with zero or negative Damage tear off without touching the pool. Damage is
        // subtracted only while the pool is still positive.
        if (DamageCanTake > 0 && damage > 0)
        {
            DamageCanTake -= damage;

            // Make the rest of parts to destroy at relative low speed (consider destruction due to sequential collisions), as Damageable is half way destroyed
            if (DamageCanTake <= 0 && ImpactSpeedAfterDestroyed > 0 && damageType != DamageType.Back)
            {
                foreach (var wd in WreckTypes)
                {
                    // Values 32..39 are the landing gear block of DamageType, which keeps its
                    // thresholds.
                    if ((int)wd.DamageType < 32 || (int)wd.DamageType > 39)   // not landing gear
                    {
                        wd.ImpactMinSpeed = Mathf.Min(wd.ImpactMinSpeed, ImpactSpeedAfterDestroyed);
                        wd.ImpactSafeVector = Vector3.zero;
                    }
                }
            }
        }

        // Tearing runs even when no health was subtracted, and it marks the entry applied.
        wreckApply.TearApart(transform, sumVelo, impulseForce);

        if (damageType == DamageType.Full)
        {
            IsFullyDestroyed = true;
            // Full also swaps in the single replacement box so the wreck keeps a simple hull.
            SetColliderReplacement();
        }
        else if (damageType == DamageType.PartialButDead)
        {
            // PartialButDead moves every remaining own collider to the wrecks layer.
            SetRemainingCollidersOnWreck();
        }

        // Negative Damage suppresses the message. Zero still reports.
        if (damage >= 0)
        {
            SendDamageEventMessage(damageType, wreckApply.PartMsgParam, envMsgParam, wreckApply.GetDoorsRemovedIndices());
        }
    }


    void SetColliderReplacement()
    {
        // The zero check plus the reset below make this a one-shot operation.
        if (ColliderDimAfterDestroyed != Vector3.zero)
        {
            var newColliderGo = new GameObject("AfterDestroyedBox");
            newColliderGo.layer = Useful.IgnoreCtrlLayer;
            newColliderGo.transform.parent = transform;

            // The box sits 1 unit above the origin in local space, aligned with the body.
            newColliderGo.transform.localPosition = new Vector3(0, 1, 0);
            newColliderGo.transform.localRotation = Quaternion.identity;

            var newCollider = newColliderGo.AddComponent<BoxCollider>();
            newCollider.size = ColliderDimAfterDestroyed;

            ColliderDimAfterDestroyed = Vector3.zero;
            // The body now rests on one large box, and continuous detection is set for its
            // collisions.
            ownRigid.collisionDetectionMode = CollisionDetectionMode.Continuous;
        }
    }

    void SetRemainingCollidersOnWreck()
    {
        // Only active colliders are returned by this lookup, so inactive ones keep their layer.
        var colliders = ParentColliders.GetComponentsInChildren<Collider>();

        foreach(var coll in colliders)
        {
            coll.gameObject.layer = Useful.WrecksLayer;
        }
    }


    public float GetBellyLandingSpeed()
    {
        // Largest ImpactUnsafeSpeed among the Full entries. It is 0 if there are none or all of
        // them are negative.
        float bellyLandingSpeed = 0;

        for(int idxWT = WreckTypes.Length - 1; idxWT >= 0; idxWT--)
        {
            var wreckDetails = WreckTypes[idxWT];
            if (wreckDetails.DamageType == DamageType.Full)
            {
                bellyLandingSpeed = Mathf.Max(bellyLandingSpeed, wreckDetails.ImpactUnsafeSpeed);
            }
        }

        return bellyLandingSpeed;
    }



    DamageMsgParam GetMsgParamFromLayer(int layer)
    {
        DamageMsgParam partMsgParam;

        // Maps the struck layer to the environment noun in messages. Any unlisted layer is
        // reported as an object.
        if (layer == Useful.TerrainsLayer)
        {
            partMsgParam = DamageMsgParam.the_ground;
        }
        else if (layer == Useful.WaterLayer)
        {
            partMsgParam = DamageMsgParam.the_water;
        }
        else if (layer == Useful.StructuresLayer)
        {
            partMsgParam = DamageMsgParam.the_runway;
        }
        else
        {
            partMsgParam = DamageMsgParam.an_object;
        }

        return partMsgParam;
    }


    public void SendDamageEventMessage(DamageType dmgType, DamageMsgParam partMsgParam, DamageMsgParam envMsgParam, int[] idxDoorsRemoved = null)
    {
        // Example: 40 left of 100 gives 0.4. A negative pool clamps to 0.
        float hpPerc = Mathf.Clamp01(DamageCanTake / InitialHealth);
        var dmgData = new DamageData(dmgType, hpPerc, partMsgParam, envMsgParam, idxDoorsRemoved, this);


        // Every receiver gets the same DamageData instance.
        foreach(var der in DamageEventReceivers)
        {
            der.SendMessage(dmgData, gameObject);
        }
    }



    // == Others ==

    public enum DamageType
    {
        RemovePilotDoor = -20,  // + index of the door operation: removal of that door only

        None = 0,
        Full = 1,
        Partial = 2,
        PartialButDead = 3,

        OutRunway = 5,

        LeftWing = 10,
        RightWing = 11,
        LeftWingTip = 12,
        RightWingTip = 13,

        Engine1 = 14,
        Engine2 = 15,
        Engine3 = 16,
        Engine4 = 17,
        /// <summary>
        /// Category values leave a gap after their members so ApplyDamageCategory can select
        /// members by range.
        /// </summary>
        AllEngines = 22,
        OutOfFuel = 23,
        LeftSpoiler = 24,
        RightSpoiler = 25,
        BodyJet = 26,

        Back = 30,
        Tail = 31,

        /// <summary>
        /// NoseGear..AllLandingGear (32..39) is the range ApplyDamage exempts from post-destruction
        /// softening.
        /// </summary>
        NoseGear = 32,
        LeftGear = 33,
        RightGear = 34,
        AllLandingGear = 39,

        Wheel01 = 40,
        Wheel02 = 41,
        Wheel03 = 42,
        Wheel04 = 43,
        Wheel05 = 44,
        Wheel06 = 45,
        AllWheels = 59,

        Door1 = 60,
        Door2 = 61,
        Door3 = 62,
        Door4 = 63,
        Door5 = 64,
        Door6 = 65,
        AllDoors = 79,

        Weapon1 = 80,
        Weapon2 = 81,
        Weapon3 = 82,
        Weapon4 = 83,
        AllWeapons = 95,

        Misc = 99,
        Num = 100,
    }

    public enum DamageMsgParam
    {
        the_landing_gear = 10,
        a_wing = 20,
        an_engine = 25,
        the_back_fuselage = 30,
        the_fuselage = 40,
        the_tail = 50,
        the_body = 55,

        a_door = 60,
        a_wheel = 65,
        a_thing = 95,

        _malfunction_ = 97,
        _silent_ = 98,
        /// <summary>
        /// Default environment parameter for code-triggered damage. It produces the SystemsDamaged
        /// warning.
        /// </summary>
        ______ = 99,

        the_runway = 100,
        the_ground = 110,
        the_water = 120,
        an_object = 130,

        projectiles = 200,
    }



    [Serializable]
    public sealed class DamageData
    {
        public DamageType DamageType;
        public float HPRemaining;
        public DamageMsgParam PartMsgParam;
        public DamageMsgParam EnvMsgParam;
        public int[] IdxDoorsRemoved;
        public Damageable Dmgable;
        public WarningsDisplay.WarnType WarnType;

        public DamageData(DamageType damageType, float hpRemaining,
                          DamageMsgParam partMsgParam, DamageMsgParam envMsgParam,
                          int[] idxDoorsRemoved, Damageable Dmgable)
        {
            this.DamageType = damageType;
            this.HPRemaining = hpRemaining;
            this.PartMsgParam = partMsgParam;
            this.EnvMsgParam = envMsgParam;
            this.IdxDoorsRemoved = idxDoorsRemoved;
            this.Dmgable = Dmgable;

            // The environment parameter picks the warning: _silent_ gives none, _malfunction_
            // gives a malfunction, and anything else gives SystemsDamaged.
            if (envMsgParam == DamageMsgParam._silent_)
            {
                WarnType = WarningsDisplay.WarnType.None;
            }
            else if (envMsgParam == DamageMsgParam._malfunction_)
            {
                WarnType = WarningsDisplay.WarnType.Malfunction;
            }
            else
            {
                WarnType = WarningsDisplay.WarnType.SystemsDamaged;
            }
        }


        public bool IsAffectingOther(DamageType otherType)
        {
            return IsAffectingSecondary(DamageType, otherType);
        }

        public static bool IsAffectingSecondary(DamageType primary, DamageType secondary)
        {
            // Full affects every type, and each type affects itself. Otherwise only a wing affects
            // its own tip, and Back affects Tail. For example, LeftWing affects LeftWingTip but
            // not RightWingTip.
            if (primary == secondary || primary == DamageType.Full)
            {
                return true;
            }

            switch(primary)
            {
                case DamageType.LeftWing:
                   return secondary == DamageType.LeftWingTip;
                case DamageType.RightWing:
                    return secondary == DamageType.RightWingTip;
                case DamageType.Back:
                    return secondary == DamageType.Tail;
            }

            return false;
        }
    }


    [Serializable]
    public class WreckDetails
    {
        /// <summary>
        /// Added to a part's score when a speed rule says it breaks. EvaluateCollision applies
        /// damage only above this value.
        /// </summary>
        public const int ScoreApplyDamage = 10;
        public DamageType DamageType;

        public float Damage;
        /// <summary>
        /// Remaining projectile damage before this part breaks. It is decreased in place on each
        /// hit.
        /// </summary>
        public float ProjectileDamageCanTake;
        public float ImpactMinSpeed;
        public Vector3 ImpactSafeVector;
        /// <summary>
        /// The sign selects the rule in Check. Negative means its magnitude is a speed and dot
        /// threshold for the safe vector. Otherwise it is the speed above which the safe vector no
        /// longer protects.
        /// </summary>
        public float ImpactUnsafeSpeed;
        [Space(4)]
        public Collider[] ImpactColliders;
        public DamageMsgParam PartMsgParam;

        // After applying
        [Space(8)]
        public Transform PartParent;
        public Transform[] PartsChild;   // children of parent, so they go along
        public Transform[] PartsTear;    // no children, they make debris
        public Transform[] PartsHide;
        public Transform[] PartsShow;

        [Space(4)]
        public Collider[] CollidersDisable;
        public MonoBehaviour[] ScriptsDisable;

        [Space(8)]
        public Vector3 ExplosionPosLocal;
        public float ExplosionForce = 300;
        public float ExplosionRadius;
        public float ImpartedVelocity = 1;
        public float DragFactor = 5;

        [Space(4)]
        public float MassTotal;
        public float MassBigParts;
        public int NumBigParts;
        /// <summary>
        /// Indices of Doors (numbers) coincide with the order of the doors in the arrays:
        /// above, PartsHide, PartsChild, and PartsTear.
        /// </summary>
        [Space(4)]
        public string DoorsRemovedIndices;

        [Space(8)]
        public string CrashSFXParams;


        // == Properties ==

        public bool IsAppliedAlready { get; private set; }

        public float ImpactMinSpeedSq { get { return ImpactMinSpeed * ImpactMinSpeed; } }


        // == Methods ==

        public int Check(Collider ownCollider)
        {
            // Applied parts, and parts with negative Damage, never score, so they cannot be
            // reapplied through scoring.
            if (IsAppliedAlready || Damage < 0) return 0;

            // With a collider list, only listed colliders count and score 2. An empty list means
            // any own collider counts with score 1.
            if (ImpactColliders.Length > 0)
            {
                int idxColl = Array.FindIndex(ImpactColliders, (coll) => coll == ownCollider);

                if(idxColl < 0)
                    return 0;


                return 2;
            }

            return 1;
        }

        public int Check(float impactSpeed, Vector3 impactVelo, Collider ownCollider)
        {
            int score = Check(ownCollider);

            if (score == 0) return 0;

            if(ImpactUnsafeSpeed < 0)
            {
                // Negative mode: breaks above ImpactMinSpeed. Otherwise, when speed exceeds
                // |ImpactUnsafeSpeed|, it breaks if the dot of the local impact velocity with
                // ImpactSafeVector also exceeds |ImpactUnsafeSpeed|.
                if (impactSpeed > ImpactMinSpeed)
                {
                    score += ScoreApplyDamage;
                }
                else if(impactSpeed > -ImpactUnsafeSpeed && ImpactSafeVector != Vector3.zero)
                {
                    float cosDeltaSafeVector = Vector3.Dot(impactVelo, ImpactSafeVector);
                    if (cosDeltaSafeVector > -ImpactUnsafeSpeed)
                    {
                        score += ScoreApplyDamage;
                    }
                }
            }
            else if (impactSpeed > ImpactMinSpeed)
            {
                // Between ImpactMinSpeed and ImpactUnsafeSpeed, a non-zero safe vector protects
                // hits along it. With a unit vector (0,1,0), minimum 5 and speed 10: (0,8,6) gives
                // 100−64=36>25 and breaks, while (0,9,4.36) gives 19 and survives.
                if(ImpactSafeVector != Vector3.zero && impactSpeed < ImpactUnsafeSpeed)
                {
                    float cosDeltaSafeVector = Vector3.Dot(impactVelo, ImpactSafeVector);

                    // A zero or negative dot means the impact points against the safe direction,
                    // which always breaks.
                    if (cosDeltaSafeVector <= 0 ||
                        (impactSpeed * impactSpeed) - (cosDeltaSafeVector * cosDeltaSafeVector) > ImpactMinSpeedSq)
                    {
                        score += ScoreApplyDamage;
                    }
                }
                else
                {
                    // No safe vector, or speed at or above ImpactUnsafeSpeed, breaks on speed
                    // alone.
                    score += ScoreApplyDamage;
                }
            }

            return score;
        }


        public void TearApart(Transform ownTransform, Vector3 sumVelo, Vector3 impulseForce)
        {
            var useDmgedParts = Useful.UseDamagedPartsMng;
            // Captured before any part is detached. It is used at the end to stop new debris from
            // colliding with the body.
            var ownColliders = ownTransform.GetComponentsInChildren<Collider>();

            foreach(var t in PartsHide)
            {
                t.gameObject.SetActive(false);
            }

            foreach(var t in PartsShow)
            {
                var go = t.gameObject;
                // Parts tagged as starting off stay hidden even when listed to show.
                if (!go.CompareTag(Useful.TagStartsOff))
                {
                    t.gameObject.SetActive(true);
                }
            }

            foreach(var c in CollidersDisable)
            {
                c.enabled = false;
            }

            foreach(var s in ScriptsDisable)
            {
                s.enabled = false;
            }

            Vector3 debrisVelocity = sumVelo * ImpartedVelocity;
            float debrisDrag = DragFactor;
            Vector3 explosionPos = ownTransform.TransformPoint(ExplosionPosLocal);

            // make some pieces debris
            int layerWrecks = Useful.WrecksLayer;
            int numPiecesTear = 0;
            // Example: MassTotal 1000, MassBigParts 600, NumBigParts 2 and 5 tear parts give 300
            // kg per big piece and (1000−600)/3 ≈ 133 kg per small piece. Minimums of 1 and 0.5 kg
            // apply.
            float massBigEach = Mathf.Max(1, MassBigParts / Mathf.Max(1, NumBigParts));
            float massSmallEach = Mathf.Max(0.5f, (MassTotal - MassBigParts) / Mathf.Max(1, PartsTear.Length - NumBigParts));
            var partsColliders = new ArrayR<MeshCollider>(0, 1 + PartsTear.Length + PartsChild.Length);

            // Index −1 handles PartParent first when it is set, so the parent takes one of the
            // big-part slots.
            for(int i = PartParent != null ? -1 : 0; i < PartsTear.Length; i++)
            {
                Transform tImpact;
                float massEach;
                if (i < 0)
                {
                    tImpact = PartParent;
                    massEach = massBigEach;
                }
                else
                {
                    tImpact = PartsTear[i];
                    massEach = NumBigParts > 0 ? massBigEach : massSmallEach;
                }
                // The serialized count is consumed in place, including for parts skipped below.
                // With a parent and NumBigParts 2, the parent and PartsTear[0] are heavy and the
                // rest are light.
                NumBigParts--;

                GameObject goImpact = tImpact.gameObject;

                if (goImpact.layer == layerWrecks || goImpact.CompareTag(Useful.TagStartsOff)) continue;   // Special case, cleave new fragment parts layers from wrecks and make them 'damageable'


                // Parts can start inactive and are revealed as debris.
                if (!goImpact.activeSelf) goImpact.SetActive(true);
                goImpact.layer = layerWrecks;
                numPiecesTear++;



                var damagedPart = goImpact.GetComponent<DamagedPart>();
                AddPartMeshCollider(goImpact, damagedPart, partsColliders);


                bool damagedPartPreparesRigidbody = false;
                if (damagedPart != null)
                {
                    // A scripted part may set up its own rigidbody. When Prepare returns true, the
                    // generic rigidbody and explosion setup below is skipped.
                    damagedPartPreparesRigidbody = damagedPart.Prepare(massEach, ExplosionPosLocal, ExplosionForce);
                    useDmgedParts.AddDamagedPart(damagedPart);
                }
                else
                {
                    damagedPart = useDmgedParts.AddDamagedPart(goImpact);
                }


                // Also let others parts get involved in the shadowing
                var renderer = goImpact.GetComponent<Renderer>();
                if (renderer != null && renderer.shadowCastingMode == UnityEngine.Rendering.ShadowCastingMode.Off)
                {
                    renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                }


                // Generic debris body: inherits a scaled copy of the pre-impact velocity, uses
                // heavy drag and is pushed away from the explosion point.
                if (!damagedPartPreparesRigidbody)
                {
                    var newRigid = goImpact.AddComponent<Rigidbody>();
                    newRigid.isKinematic = false;
                    newRigid.useGravity = true;
                    newRigid.velocity = debrisVelocity;
                    newRigid.mass = massEach;
                    newRigid.drag = debrisDrag;
                    newRigid.interpolation = RigidbodyInterpolation.Interpolate;

                    Vector3 tImpactCenterOfMassPos = tImpact.TransformPoint(newRigid.centerOfMass);
                    Vector3 forceToHere = tImpactCenterOfMassPos - explosionPos;
                    float len = forceToHere.magnitude;
                    forceToHere = len > 0.001f ? forceToHere / len : Vector3.up;
                    // Linear falloff. With radius 10, a piece 4 units away gets 0.6 ×
                    // ExplosionForce, and anything at or beyond the radius gets none. A radius of
                    // 0 means full force everywhere.
                    float forceAmount = ExplosionRadius == 0 ? 1 : Mathf.Clamp01(1 - (len / ExplosionRadius));

                    // The push is applied one unit above the center of mass, so pieces also start
                    // tumbling.
                    newRigid.AddForceAtPosition(forceToHere * forceAmount * ExplosionForce + impulseForce,
                                                tImpactCenterOfMassPos + Vector3.up, ForceMode.Impulse);


                    // Children of the parent part come along with it
                    if (tImpact == PartParent)
                    {
                        foreach (Transform t in PartsChild)
                        {
                            GameObject goChild = t.gameObject;

                            if (goChild.layer == layerWrecks || goChild.CompareTag(Useful.TagStartsOff)) continue;

                            if (!goChild.activeSelf) goChild.SetActive(true);
                            goChild.layer = layerWrecks;


                            var damagedChild = goChild.GetComponent<DamagedPart>();
                            AddPartMeshCollider(goChild, damagedChild, partsColliders);


                            // Reparenting makes the child pieces follow the parent's rigidbody
                            // instead of falling on their own.
                            t.parent = PartParent;
                        }
                    }

                    // Parts scripted can have their children replaced too, for now, they're assumed to come along invariably
                    var damagedChildren = goImpact.GetComponentsInChildren<DamagedPart>();
                    // Nested scripted parts join the wreck layer and get colliders, but no bodies
                    // of their own.
                    foreach(var dp in damagedChildren)
                    {
                        if (dp != damagedPart)
                        {
                            dp.gameObject.layer = layerWrecks;
                            AddPartMeshCollider(dp.gameObject, dp, partsColliders);
                        }
                    }
                }


                // Avoid enemies to hit any 'non-debris' children (e.g. on external weapons)
                foreach (Transform t in tImpact)
                {
                    if(t.gameObject.layer != layerWrecks)
                    {
                        t.gameObject.layer = 0;
                    }
                }
            }


            // Debris pieces don't collide with the remaining own colliders
            foreach (var c in ownColliders)
            {
                if (!(c is WheelCollider) &&
                    c.gameObject.activeInHierarchy && c.enabled)
                {
                    foreach (var pc in partsColliders)
                    {
                        if (pc.gameObject.activeInHierarchy)
                        {
                            // Only colliders created in this call are paired. Parts that already
                            // had a collider are not in the list.
                            Physics.IgnoreCollision(pc, c);
                        }
                    }
                }
            }


            // The crash sound plays only when at least one piece actually became debris.
            if (numPiecesTear > 0)
            {
                PlayCrashSfx(ownTransform);
            }


            // Marks the entry as done, so Check and the ApplyDamage overloads skip it afterwards.
            IsAppliedAlready = true;
        }

        void AddPartMeshCollider(GameObject objPart, DamagedPart damagedPart, ArrayR<MeshCollider> partsColliders)
        {
            // Only parts without any collider get a generated mesh collider. The list then holds
            // just these new ones.
            if (objPart.GetComponent<Collider>() == null)   // non scripted don't include the collider in the prefab
            {
                var newCollider = objPart.AddComponent<MeshCollider>();

                if (damagedPart != null && damagedPart.CustomColliderMesh != null)
                {
                    newCollider.sharedMesh = damagedPart.CustomColliderMesh;
                }

                // Convex is required for a mesh collider on a non-kinematic rigidbody.
                newCollider.convex = true;

                partsColliders.Add(newCollider);
            }
        }

        public int[] GetDoorsRemovedIndices()
        {
            // An empty setting means no doors were removed, and receivers get null.
            if (DoorsRemovedIndices.Length == 0) return null;

            // Splits on the configured separator, drops empty entries and parses each piece in
            // reverse order into the same slot.
            string[] strIndices = DoorsRemovedIndices.Split(Useful.SeparatorSemicolon, StringSplitOptions.RemoveEmptyEntries);

            int[] indices = new int[strIndices.Length];

            for(int i = indices.Length - 1; i >= 0; i--)
            {
                indices[i] = Useful.TryParseInt(strIndices[i]);
            }

            return indices;
        }


        public void PlayCrashSfx(Transform ownTransform)
        {
            if(!string.IsNullOrEmpty(CrashSFXParams))
            {
                GameObject sfxOwnerGo;
                Vector3 sfxLocalPos;

                // The sound follows the detached parent piece from its origin when there is one.
                // Otherwise it plays on the body at the explosion point.
                if (PartParent != null)
                {
                    sfxOwnerGo = PartParent.gameObject;
                    sfxLocalPos = Vector3.zero;
                }
                else
                {
                    sfxOwnerGo = ownTransform.gameObject;
                    sfxLocalPos = ExplosionPosLocal;
                }


                Useful.UseSFXManager.PlaySoundEffect(CrashSFXParams, sfxOwnerGo, sfxLocalPos);
            }
        }
    }
}
