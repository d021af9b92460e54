/*
 * Drives a vehicle's doors and interior: it animates each door open or closed, keeps door
 * colliders, extra drag, sounds and control buttons in step with the door state, and shows or
 * hides inner objects and lights. ExplicitInit runs once (from Awake) and must precede everything
 * else, since it binds each DoorOperation to this Interior and its Animation. Each frame Update
 * ticks every DoorOperation, and these call back into the Interior to change visibility, drag,
 * parenting and sound. Buttons, keyboard or AI reach a door through OnDoorOperation or
 * DoorOperationToggle, and damage reaches it through OnApplyDamageEffect, which may eject doors.
 */
using UnityEngine;
using Object = UnityEngine.Object;
using System;

[RequireComponent(typeof(PhysSystem), typeof(Animation))]
public class Interior : ExplicitInitBehaviour, IDamageReceiver
{
    [Space(5)]
    public GameObject[] InnerObjects;
    [Space(5)]
    public Light[] InteriorLights;

    [Space(5)]
    public AudioClip DoorSoundAudioClip;
    [Space(5)]
    public float LightsDayIntens = 0.5f;
    public float LightsNightIntens = 1.5f;
    [Space(5)]
    public float DoorSoundVolume = 0.5f;
    public bool DoorSoundLooped = true;
    [Space(5)]
    public DoorOperation[] DoorsOperations;
    /// <summary>
    /// Operations at this index or above are flagged IsInnner in Init; they get no button and do
    /// not count toward interior visibility or the open/closed checks.
    /// </summary>
    public int IdxFirstInnerDoorOp = 100;
    public static readonly string StandardFlatDoorName = "FLAT";
    public static readonly string StandardRampDoorName = "RAMP";
    public static readonly string StandardHookDoorName = "HOOK";

    // Lastly, request to toggle graphic elements with certain doors
    [Space(5)]
    public System.Collections.Generic.List<Useful.EventReceivers> DoorsStatesChangedReceivers;

    // Full damage door removal: parts moved to another parent when the door opens.
    [Space(5)]
    public Reparenting[] Reparentings;



    /// <summary>
    /// The inner objects count as visible while any one of the three sources (camera, outer doors,
    /// person) holds its flag.
    /// </summary>
    public bool IsInteriorVisible {
        get { return interiorVisibleByCam || interiorVisibleByDoors || interiorVisibleByPerson; }
    }

    private PhysSystem physSystem;
    private Animation ownAnimation;

    public int IdxLastInnerUseChildren = -1;

    // Light data
    private bool interiorVisibleByCam;
    private bool interiorVisibleByDoors;
    private bool interiorVisibleByPerson;

    // Door colliders data
    private float dtPileRefreshDoorColliders = 0;       // Used to time slightly the collider refreshments
    /// <summary>
    /// Set by RefreshDoorCollider during a frame, so that Update resets the rigidbody parameters
    /// once, even if several doors moved their colliders.
    /// </summary>
    private bool colliderHasBeenRefreshed;
    /// <summary>
    /// Shared by all instances; 0 means not yet built, so the first instance to initialize builds
    /// the mask from the named layers.
    /// </summary>
    protected static int MaskCheckDoorAnimLimit = 0;    // mask check used to position animation of doors

    public override void ExplicitInit()
    {
        // Init scales SpeedLimit on every call, so the guard keeps a second call from converting
        // it twice.
        if (initialized)
        {
            return;
        }

        physSystem = GetComponent<PhysSystem>();
        ownAnimation = GetComponent<Animation>();


        // Each door clip gets its own layer, starting at 1, so several doors can animate at the
        // same time without one clip replacing another.
        int layer = 1;
        for (int idx = 0; idx < DoorsOperations.Length; ++idx)
        {
            DoorsOperations[idx].Init(idx, this, ownAnimation, layer++);
        }

        TimeWeatherManager twMng = Useful.UseTimeWeatherMng;
        if (twMng != null)
        {
            // Blends from the night intensity to the day one; with the defaults 1.5 and 0.5 and a
            // perceived light of 0.5, every interior light gets 1.0.
            var intens = Mathf.Lerp(LightsNightIntens, LightsDayIntens, twMng.PerceivedLightIntens);
            foreach (var intLight in InteriorLights)
            {
                intLight.intensity = intens;
            }
        }

        if (MaskCheckDoorAnimLimit == 0)
        {
            MaskCheckDoorAnimLimit = LayerMask.GetMask(Useful.DefaultLayerName, Useful.TerrainsLayerName,
                Useful.StructuresLayerName, Useful.ProxyCollidersLayerName, Useful.ProxyCollPersOnlyLayerName);
        }

        initialized = true;
    }


    void Awake()
    {
        ExplicitInit();
    }

    private void OnDestroy()
    {
        foreach (var dOp in DoorsOperations)
        {
            StopDoorSound(dOp);
        }
    }

    private void Update()
    {
        // This shared countdown throttles collider syncing: while it is above zero, the doors skip
        // their non-urgent collider refreshes.
        dtPileRefreshDoorColliders -= Time.deltaTime;
        foreach (var dOp in DoorsOperations)
        {
            dOp.Update();
        }

        // Runs after all doors have updated, so any collider moved in this frame is followed by
        // one rigidbody reset in the same frame.
        if (colliderHasBeenRefreshed)
        {
            physSystem.ResetRigidbodyParams();
            colliderHasBeenRefreshed = false;
        }
        // Re-armed only after every door had its chance at the expired timer, so all doors refresh
        // together about every 0.2 s.
        if (dtPileRefreshDoorColliders <= 0) dtPileRefreshDoorColliders = 0.2f;
    }

    /// <summary>
    /// Takes buttons one after another from idxStart, placing each xDist further along x; both ref
    /// values are left past the last button used, so the caller can go on placing buttons. The
    /// array must hold one free button for each door that qualifies.
    /// </summary>
    public void AssignButtons(ButtonGeneric[] buttons, ref int idxStart, ref float x, float y, float xDist)
    {
        for (int idx = 0; idx < DoorsOperations.Length; ++idx)
        {
            var dop = DoorsOperations[idx];
            // Fully removable, inner and not-implemented operations are skipped and use up no
            // button.
            if (dop.Removable == 1 || dop.IsInnner || dop.IsNotImplemented)
            {   // Not meant to have a button control
                continue;
            }

            var buttonObj = buttons[idxStart];
            buttonObj.SetNewPosAndHeight(x, y, -1f);
            buttonObj.BttnMessage.target = gameObject;
            // A press then sends the button's GameObject to OnDoorOperation, which finds the door
            // by that object.
            buttonObj.BttnMessage.functionName = "OnDoorOperation";

            dop.AssignButton(buttonObj);
            ++idxStart;
            x += xDist;
        }
    }

    /// <summary>
    /// Each source owns one flag. A call returns early when its flag did not change, or when
    /// another flag still holds visibility up, because the objects are then already in the right
    /// state. The objects and lights are switched only when the result flips. Example: camera true,
    /// then doors true: nothing changes; camera false afterwards: still visible, because the doors
    /// flag holds.
    /// </summary>
    public void ChangeInnerObjectsVisibility(bool visible, int cam1Doors2Person3 = 1)
    {
        if (cam1Doors2Person3 == 1)
        {   // From Camera

            // Set light on if some door(s) opened earlier.
            if (physSystem.IsMostlyDestroyed && interiorVisibleByCam)
            {
                interiorVisibleByDoors = true;
            }

            // Flag set independantly of lights, because of doors that would be removed by damage (hence not at close anyway)
            foreach (var ev in DoorsStatesChangedReceivers)
            {
                ev.SendMessage((int)CrewDoorOpType.closed, null);
            }
            if (interiorVisibleByCam != visible)
            {
                interiorVisibleByCam = visible;
                if (interiorVisibleByDoors || interiorVisibleByPerson)
                {
                    return;
                }
            }
            else
            {
                return;
            }
        }
        else if (cam1Doors2Person3 == 2)
        {   // From Doors

            // Flag set independantly of lights, because of doors that would be removed by damage (hence not at close anyway)
            foreach (var ev in DoorsStatesChangedReceivers)
            {
                ev.SendMessage((int)CrewDoorOpType.opened, null);
            }

            // A request to hide is overridden while any outer door is neither closed nor jammed
            // closed: if the doors flag is already set, nothing changes, and otherwise the flag is
            // raised instead of cleared.
            if (!visible)
            {
                // Look for some non-innner door that is not closed
                foreach (var dOp in DoorsOperations)
                {
                    if (!dOp.IsInnner && dOp.CrtDoorState != DoorState.Closed && dOp.CrtDoorState != DoorState.JammedClosed)
                    {
                        if (interiorVisibleByDoors)
                        {
                            return;
                        }
                        visible = true;   // Search must end at first door and would be alone
                        break;
                    }
                }
            }

            if (interiorVisibleByDoors != visible)
            {
                interiorVisibleByDoors = visible;
                if (interiorVisibleByCam || interiorVisibleByPerson)
                {
                    return;
                }
            }
            else
            {
                return;
            }
        }
        else
        {   // From Person
            if (interiorVisibleByPerson != visible)
            {
                interiorVisibleByPerson = visible;
                if (interiorVisibleByCam || interiorVisibleByDoors)
                {
                    return;
                }
            }
            else
            {
                return;
            }
        }

        foreach (var innerObj in InnerObjects)
        {
            innerObj.SetActive(visible);
        }
        foreach (var iLight in InteriorLights)
        {
            iLight.enabled = visible;
        }
    }

    public void ChangePartParent(int idxReparenting)
    {
        // A negative index (the -1 of IdxReparenting) means the door moves no parts.
        if (idxReparenting >= 0)
        {
            Reparentings[idxReparenting].ExecuteReparenting();
        }
    }


    /// <summary>
    /// The sign of drag records whether it is applied: positive means not applied, negative means
    /// applied. Adding only acts on a positive value and subtracting only on a negative one, so
    /// repeated calls do nothing. Example: 0.3 on open gives +0.3 to the factor and stores -0.3; on
    /// close it restores 0.3 and takes 0.3 off the factor.
    /// </summary>
    public void AddSubtractDrag(bool add, ref float drag)
    {
        if (add)
        {
            if (drag > 0)
            {
                physSystem.AdditionalDragFactor += drag;
                drag = -drag;
            }
        }
        else
        {
            if (drag < 0)
            {
                drag = -drag;
                physSystem.AdditionalDragFactor -= drag;
            }
        }

    }

    public void PlayDoorSound(DoorOperation doorOp)
    {
        // A pitch of zero or less turns the sound off for that door.
        if (DoorSoundAudioClip == null || doorOp.SoundPitch <= 0)
        {
            return;
        }

        // Any earlier source is stopped first, so a door holds at most one sound source at a time.
        StopDoorSound(doorOp);
        var auSrc = Useful.AddSoundEffect(doorOp.Door.gameObject, DoorSoundAudioClip, DoorSoundLooped, DoorSoundVolume, doorOp.SoundPitch);
        auSrc.Play();
        doorOp.CrtAudioSource = auSrc;
    }

    public void StopDoorSound(DoorOperation doorOp)
    {
        var auSrc = doorOp.CrtAudioSource;
        if (auSrc != null)
        {
            auSrc.Stop();
            Useful.RemoveSoundSource(auSrc);
            doorOp.CrtAudioSource = null;
        }
    }

    /// <summary>
    /// Only outer doors count. With ignoreEjected, fully removable doors and Removed doors do not
    /// count as open, though IsOpenOrOpening counts Removed as open.
    /// </summary>
    public bool CheckAnyDoorOpen(bool ignoreEjected = false)
    {
        foreach (var dOp in DoorsOperations)
        {
            if (dOp.IsOpenOrOpening && !dOp.IsInnner)
            {
                if (!ignoreEjected || (dOp.Removable != 1 && dOp.CrtDoorState != DoorState.Removed))
                {
                    return true;
                }
            }
        }
        return false;
    }


    /// <summary>
    /// Only outer doors count. Closing already counts as closed here, and with ignoreEjected a
    /// Removed door does not count against the result.
    /// </summary>
    public bool CheckAllDoorsClosed(bool ignoreEjected = false)
    {
        foreach (var dOp in DoorsOperations)
        {
            if (!dOp.IsInnner && dOp.CrtDoorState != DoorState.Closed && dOp.CrtDoorState != DoorState.Closing && dOp.CrtDoorState != DoorState.JammedClosed)
            {   // Hooks, flats, ejectibles
                if (!ignoreEjected || dOp.CrtDoorState != DoorState.Removed)
                {
                    return false;
                }
            }
        }
        return true;
    }

    public DoorOperation FindDoor(string identifier)     // Flat, Ramp, Hook
    {
        // Returns the first operation whose label contains the identifier, compared by exact case,
        // or null if none does; the Standard*DoorName constants are the identifiers meant for
        // this.
        var dop = Array.Find(DoorsOperations, dOp => dOp.TextLabel.Contains(identifier));
        return dop;
    }

    // Toggles a door operation (from controller, kb, AI) if it is usable now.
    public void DoorOperationToggle(int idxDoorOp, bool playSound = true)
    {
        // The click sound plays only when Toggle reports that the press did something.
        if (DoorsOperations[idxDoorOp].Toggle())
        {
            if (playSound) Useful.PlayClickButtonSound();
        }

    }

    // Callback of button press
    private void OnDoorOperation(GameObject buttonSender)
    {
        var dop = Array.Find(DoorsOperations, dOp => dOp.BttnGameObject == buttonSender);
        if (dop != null)
        {
            if (dop.Toggle())
            {
                Useful.PlayClickButtonSound();
            }
        }
    }

    // Side effect of damage: door can be removed or trigger additionnal effect.
    public void OnApplyDamageEffect(Damageable.DamageData dmgData)
    {
        var dmgTyp = dmgData.DamageType;
        // Damage types from RemovePilotDoor up to, but not including, None map in order to door
        // operation indices; for example RemovePilotDoor + 2 ejects DoorsOperations[2]. Ejection
        // here passes applyDamage false, so no further damage is sent.
        if (dmgTyp >= Damageable.DamageType.RemovePilotDoor && dmgTyp < Damageable.DamageType.None)
        {
            var idxOper = (int)dmgTyp - (int)Damageable.DamageType.RemovePilotDoor;
            DoorsOperations[idxOper].RemoveEject(false, true);
        }
        else
        {
            var removedDoors = dmgData.IdxDoorsRemoved;
            if (removedDoors != null)
            {
                foreach (var idxDoor in removedDoors)
                {
                    DoorsOperations[idxDoor].RemoveEject(false, true);
                }
            }
            // After full or fatal damage the interior is shown through the doors source, whatever
            // state the doors are in.
            if (dmgTyp == Damageable.DamageType.Full || dmgTyp == Damageable.DamageType.PartialButDead)
            {
                ChangeInnerObjectsVisibility(true, 2);
            }
        }
    }

    // Structure

    [Serializable]
    public sealed class DoorOperation
    {
        /// <summary>
        /// Times within the door clip: the fallback stop time used when an opening is blocked
        /// early, and a value larger than any clip length that means no stop limit.
        /// </summary>
        private const float AnimTimeSlightlyOpen = 0.15f;
        private const float AnimTimeFullyOpen = 55.0f;    

        public string TextLabel;
        public int NumWordsSecondLine;
        public Transform Door;
        public Collider DoorCollider;
        public string AnimClipName;
        public bool AnimStartsOpen;
        public Transform[] AnimLimitCapsules;
        public int IdxTwinOperation;
        public int IdxReparenting; // -1 if not
        /// <summary>
        /// Removable 1 doors are ejected when they finish opening; Removable 2 doors can be ejected
        /// only while Closed.
        /// </summary>
        public int Removable;   // 0 = no, 1 = full, 2 = only when closed
        public float AddedDrag;
        public float SpeedLimit;
        public float SoundPitch;


        public int IdxOperation { get; private set; }
        public DoorState CrtDoorState
        {
            get { return crtDoorState; }
            set { crtDoorState = value; }
        }
        public bool IsOpenOrOpening {
            // ToOpen is not counted as open; Removed is counted, both through the >= JammedOpen
            // test and by name.
            get { return crtDoorState == DoorState.Open || crtDoorState == DoorState.Opening ||
                        crtDoorState >= DoorState.JammedOpen || crtDoorState == DoorState.Removed; }
        }
        public bool IsClosedOrClosing {
            get { return crtDoorState == DoorState.Closed || crtDoorState == DoorState.Closing || crtDoorState == DoorState.JammedClosed; }
        }

        public bool IsUsableNow {
            // Relies on the enum order: every state below JammedClosed (Closed, Closing, Open,
            // Opening, ToOpen) can be operated; jammed and removed doors cannot.
            get { return crtDoorState < DoorState.JammedClosed; }
        }

        public bool IsInnner { get; private set; }  // Start index assigned

        [HideInInspector]
        public AudioSource CrtAudioSource;

        private bool IsRamp {
            get { return AnimClipName.Contains("Ramp"); }
        }
        public bool IsNotImplemented {
            get { return NumWordsSecondLine == (int)DoorOpBttnType.NotImplemented; }
        }
        private Interior interior;
        private AnimationState animState;
        public GameObject BttnGameObject {
            get { return bttnAttached != null? bttnAttached.gameObject: null; }
        }
        private ButtonGeneric bttnAttached;

        private DoorState crtDoorState;
        private float crtAnimTimeLimit;

        public void Init(int idxOp, Interior interior, Animation animation, int animLayer)
        {
            this.interior = interior;
            IdxOperation = idxOp;
            // Inner status comes only from the position in the array, compared with the Interior's
            // IdxFirstInnerDoorOp.
            IsInnner = (idxOp >= interior.IdxFirstInnerDoorOp);

            animState = animation[AnimClipName];
            animState.layer = animLayer;
            if (AnimStartsOpen)
            {
                crtDoorState = DoorState.Open;
                // A door that starts open is placed at the clip's end, so a later close plays it
                // backwards from the full length.
                animState.time = animState.length;
            }
            else
            {
                crtDoorState = DoorState.Closed;
            }
            crtAnimTimeLimit = AnimTimeFullyOpen;
            // SpeedLimit is set in km/h and kept in the units of Useful.KMHtoMS afterwards;
            // IsOverSpeeding compares it with the physics velocity.
            SpeedLimit *= Useful.KMHtoMS;
        }

        /// <summary>
        /// With temporary 0 the button is labelled and kept. With the Remove value a button
        /// borrowed earlier is detached, if it is the one attached. Any other value attaches the
        /// button without relabelling. In every case the sprites are then set to match the open
        /// state.
        /// </summary>
        public void AssignButton(ButtonGeneric button, int temporary = 0)
        {
            if (temporary == 0)
            {
                string[] words = TextLabel.Split(Useful.SeparatorSpace, StringSplitOptions.RemoveEmptyEntries);
                int wordIdx = 0;
                string label = words[wordIdx++];
                // The last NumWordsSecondLine words go to a second line. Example with words split
                // on Useful.SeparatorSpace: "LEFT CARGO DOOR" with 1 gives "LEFT CARGO" then
                // "\nDOOR"; with 0 everything stays on one line.
                for (int breakWord = words.Length - NumWordsSecondLine; wordIdx < breakWord; ++wordIdx)
                {
                    label = string.Format("{0} {1}", label, words[wordIdx]);
                }
                if (NumWordsSecondLine > 0)
                {   // WordIdx must be valid: NSL<=NW
                    label += ("\n" + words[wordIdx]);
                    for (++wordIdx; wordIdx < words.Length; ++wordIdx)
                    {
                        label = string.Format("{0} {1}", label, words[wordIdx]);
                    }
                }
                button.gameObject.SetActive(true);
                bttnAttached = button;
                bttnAttached.Label.text = label;
            }
            else
            {
                if (temporary == (int)DoorOpBttnType.Remove)
                {
                    if (bttnAttached == button)
                    {
                        bttnAttached = null;
                    }
                }
                else
                {
                    bttnAttached = button;
                }
            }

            EnableDisableButtonSprites(crtDoorState == DoorState.Open || crtDoorState >= DoorState.JammedOpen);
        }

        private DoorOperation GetTwinOperation()
        {
            // A negative IdxTwinOperation means the door has no interlocked twin.
            return IdxTwinOperation < 0 ? null : interior.DoorsOperations[IdxTwinOperation];
        }

        private bool IsOverSpeeding()
        {
            return SpeedLimit > 0 && interior.physSystem.Velo > SpeedLimit;
        }

        private void SendOverSpeedWarning()
        {
            interior.physSystem.SendWarningEventMessage(IsRamp ? WarningsDisplay.WarnType.RampOverSpeed : WarningsDisplay.WarnType.DoorOverSpeed);
        }

        private void EnableDisableButtonSprites(bool enable)
        {
            // Only buttons wired to this Interior are changed, so a button whose message goes to
            // another object keeps its sprites.
            if (bttnAttached != null && bttnAttached.BttnMessage.target == interior.gameObject)
            {
                bttnAttached.EnableDisableFrontSprites(enable);
            }
        }

        public void ForceSetOpen()
        {
            // Jumps to 80% of the clip in the Opening state; Update then finishes the opening
            // through its normal end-of-animation path (drag, collider, Open or removal).
            crtDoorState = DoorState.Opening;
            animState.speed = 1;
            animState.time = animState.length * 0.8f;
            if (!IsInnner)
            {
                interior.ChangeInnerObjectsVisibility(true, 2);
            }
            interior.ChangePartParent(IdxReparenting);
            interior.ownAnimation.Play(AnimClipName);
        }



        /// <summary>
        /// Returns true when the press had an effect, which the callers use to play the click. A
        /// door waiting in ToOpen is cancelled back to Closed. A door in Closed or Closing is asked
        /// to open, and one in Open or Opening to close.
        /// </summary>
        public bool Toggle()
        {
            // No action?
            if (!IsUsableNow)
            {
                return false;
            }

            // Interlock?
            var twinOper = GetTwinOperation();
            if (twinOper != null && !twinOper.IsUsableNow)
            {
                return false;
            }

            // Void operations
            if (crtDoorState == DoorState.ToOpen)
            {   // Already not busy?
                crtDoorState = DoorState.Closed;    // Not relevant but updates buttons w/msg
                EnableDisableButtonSprites(false);
                return true;    // "hasClicked"
            }
            else if (crtDoorState == DoorState.Closing && twinOper != null && twinOper.crtDoorState == DoorState.ToOpen)
            {   // Cannot want to close while the twin waits to open
                return false;

            }
            else
            {
                return OpenClose(crtDoorState <= DoorState.Closing);
            }
        }

        /// <summary>
        /// Without forced, an open request is acted on only from Closed or Closing: it is refused
        /// with a warning when over speed, starts at once when there is no twin or the twin is
        /// Closed, and otherwise waits in ToOpen while the twin is asked to close. A close request
        /// acts only from Open or later. Forced plays in the given direction from the current time.
        /// Returns true even when nothing plays, except for the over-speed refusal.
        /// </summary>
        public bool OpenClose(bool open, bool forced = false)
        {
            // Compute anim params
            float animSpeed = 0;
            if (!forced)
            {
                if (open)
                {
                    if (crtDoorState <= DoorState.Closing)
                    {
                        // Speed limit for abrutto operation
                        if (!IsOverSpeeding())
                        {
                            var twinOper = GetTwinOperation();
                            if (twinOper == null || twinOper.crtDoorState == DoorState.Closed)
                            {
                                animSpeed = 1;
                            }
                            else
                            {   // Trigger the animation only after the ramp has fully closed: auto-interlock
                                crtDoorState = DoorState.ToOpen;
                                // Update later sees the twin Closed and starts this door with a
                                // forced open, after checking the speed again.
                                twinOper.OpenClose(false);  // Interlock
                            }
                        }
                        else
                        {
                            // Inform player that it needs to reduce speed.
                            SendOverSpeedWarning();
                            return false;
                        }
                    }
                }
                else
                {   // Close
                    if (crtDoorState >= DoorState.Open)
                    {
                        animSpeed = -1;
                    }
                }
            }
            else
            {   // Play anyway, from current time
                animSpeed = open? 1: -1;
            }

            if (animSpeed != 0)
            {
                // The current time is kept, so a door reversed while moving continues from where
                // it is instead of jumping.
                var startCrTime = animState.time;
                animState.speed = animSpeed;
                if (animSpeed > 0)
                {
                    animState.time = startCrTime;
                    crtDoorState = DoorState.Opening;
                    if (!IsInnner)
                    {
                        interior.ChangeInnerObjectsVisibility(true, 2);
                    }
                    interior.ChangePartParent(IdxReparenting);
                    // The stop limit is worked out again at each opening, because the obstacles
                    // near the door may have changed.
                    ComputeAnimTimeLimit();
                }
                else
                {
                    // A time of 0 is taken as the door resting after a finished or stopped
                    // opening, so playback restarts from the stop point, or from the clip's end
                    // when no limit applied.
                    animState.time = (startCrTime == 0) ? ShouldStartClosingAnimAt(animState.length) : startCrTime;
                    crtDoorState = DoorState.Closing;
                }
                interior.ownAnimation.Play(AnimClipName);

                // Fully removable doors play no sound, since they are ejected once the opening
                // ends.
                if (Removable != 1)
                {
                    interior.PlayDoorSound(this);
                }
            }
            return true;
        }

        // Full damage door removal
        public bool RemoveEject(bool applyDamage = true, bool runEndOfOpenAnim = false)     // called on eject effects.
        {
            // A repeat call on a door already Removed returns false at once, so the removal steps
            // below run only once per door.
            if (Removable == 0 || crtDoorState == DoorState.Removed)
            {   // No door or already removed.
                return false;
            }

            if (Removable == 2 && crtDoorState != DoorState.Closed)
            {   // Frontal hatch
                return false;
            }


            // Marks the door Removed, shows the interior, takes away any open-door drag, lights
            // the button, disables the door collider and tells the proxy colliders that the door
            // is gone.
            crtDoorState = DoorState.Removed;
            interior.ChangeInnerObjectsVisibility(true, 2);
            interior.AddSubtractDrag(false, ref AddedDrag);
            EnableDisableButtonSprites(true);
            RefreshDoorCollider(true, true);

            var proxyColliders = interior.physSystem.ProxyColl;
            if (proxyColliders != null)
            {
                proxyColliders.FindProxyLink(Door, true);
            }

            if (applyDamage)
            {
                var damageabe = interior.GetComponent<Damageable>();
                if (damageabe != null)
                {
                    // The damage type is RemovePilotDoor plus this door's index, the same mapping
                    // OnApplyDamageEffect reads back. Without a Damageable the door object is only
                    // deactivated.
                    damageabe.ApplyDamage(Damageable.DamageType.RemovePilotDoor + IdxOperation);
                }
                else
                {
                    Door.gameObject.SetActive(false);
                }
            }

            if (runEndOfOpenAnim)
            {
                animState.speed = 1;
                // Plays the last 5% of the opening clip so the door ends at its open pose.
                animState.normalizedTime = 0.95f;
                interior.ownAnimation.Play(AnimClipName);
            }

            return true;
        }


        // Logics of progressive door stopage in operation independant of animation 
        public void Update()
        {
            int newButtonState = -1;

            if (crtDoorState == DoorState.ToOpen)
            {   // If twin has closed, open now
                newButtonState = (int)DoorOpBttnType.Busy;
                // A twin always exists here, because ToOpen is only set in OpenClose after a
                // non-null twin was found.
                if (GetTwinOperation().crtDoorState == DoorState.Closed)
                {
                    if (IsOverSpeeding())
                    {
                        crtDoorState = DoorState.Closed;
                        SendOverSpeedWarning();
                        newButtonState = (int)DoorOpBttnType.Closed;
                    }

                    else
                    {
                        OpenClose(true, true);
                    }
                }
            }
            else if (crtDoorState == DoorState.Closing)
            {
                // Closing ends when the clip's time reaches 0. The interior is then hidden through
                // the doors source, which keeps it visible if any other outer door is still open.
                if (animState.time == 0)
                {
                    crtDoorState = DoorState.Closed;

                    if (!IsInnner)
                    {
                        interior.ChangeInnerObjectsVisibility(false, 2);
                    }
                    interior.AddSubtractDrag(false, ref AddedDrag);
                    RefreshDoorCollider(true);

                    interior.StopDoorSound(this);
                    newButtonState = (int)DoorOpBttnType.Closed;
                }
                else
                {
                    RefreshDoorCollider();
                    newButtonState = (int)DoorOpBttnType.Busy;
                }
            }
            else if (crtDoorState == DoorState.Opening)
            {
                // Opening ends when the clip has stopped, whether it played to its end or was
                // stopped at the limit below. Fully removable doors are ejected at this point
                // instead of being marked Open.
                if (!interior.ownAnimation.IsPlaying(AnimClipName))
                {
                    if (Removable != 1)
                    {
                        crtDoorState = DoorState.Open;
                        interior.AddSubtractDrag(true, ref AddedDrag);
                        RefreshDoorCollider(true);
                    }
                    else
                    {
                        RemoveEject();  // Full removal in effect now
                    }

                    interior.StopDoorSound(this);
                    newButtonState = (int)DoorOpBttnType.Open;
                }
                else
                {
                    if (ShouldStopOpenAnim(animState.time))
                    {
                        interior.ownAnimation.Stop(AnimClipName);
                    }
                    RefreshDoorCollider();
                    newButtonState = (int)DoorOpBttnType.Busy;
                }
            }
            else if (crtDoorState == DoorState.Open && IsOverSpeeding())
            {
                OpenClose(false);
            }

            if (newButtonState >= 0)
            {
                if (newButtonState == (int)DoorOpBttnType.Busy)
                {
                    // While the door is busy, the button sprites follow Useful.FlickerOn, which
                    // makes them flicker.
                    EnableDisableButtonSprites(Useful.FlickerOn);
                }
                else
                {
                    EnableDisableButtonSprites(newButtonState == (int)DoorOpBttnType.Open);
                }
            }
        }


        private bool ShouldStopOpenAnim(float crtAnimTime)
        {
            // True only when ComputeAnimTimeLimit set a real limit, below the fully-open value,
            // and the clip has reached it.
            return crtAnimTimeLimit < AnimTimeFullyOpen && crtAnimTime >= crtAnimTimeLimit;
        }

        private float ShouldStartClosingAnimAt(float animLength)
        {
            return (crtAnimTimeLimit >= AnimTimeFullyOpen) ? animLength : crtAnimTimeLimit;
        }

        // Computes when door hits something while opening (and should thrn stop animation), or not hit (should go on) AnimTimeFullyOpen,
        // default (internal operation in Update only). in time of animation state
        private void ComputeAnimTimeLimit()
        {
            // With no capsules the limit is left as it is; Init sets it to the fully-open value.
            if (AnimLimitCapsules.Length == 0) {
                return;
            }

            float valueBelowViableTimes = AnimTimeSlightlyOpen;
            crtAnimTimeLimit = valueBelowViableTimes;
            for (int idxCapsule = 0; idxCapsule < AnimLimitCapsules.Length; ++idxCapsule)
            {
                var limCaps = AnimLimitCapsules[idxCapsule];
                Vector3 capPos = limCaps.position;
                // Each capsule's transform describes a test capsule: radius is half its x scale,
                // height its y scale, and the two sphere centres lie height minus radius along its
                // up axis on each side of its position.
                float capRad = 0.5f * limCaps.localScale.x;
                float capHei = limCaps.localScale.y;
                Vector3 tipOffset = limCaps.up * (capHei - capRad);

                // The capsule's local y rotation holds the clip time at which the door reaches
                // that capsule.
                float valueViableTime = limCaps.localEulerAngles.y;

                // Capsules are tried in order, and the limit advances to each free capsule's time
                // until the first blocked one. Example with times 0.5, 1.0, 1.5: if only the third
                // is blocked, the door stops at 1.0; if the first is blocked, it stops at 0.15; if
                // none is blocked, it stops at 1.5.
                if (Physics.CheckCapsule(capPos - tipOffset, capPos + tipOffset, capRad, MaskCheckDoorAnimLimit, QueryTriggerInteraction.Ignore))
                {
                    // A blocked capsule that shares its time with the free one before it takes
                    // that time back, so the limit falls back to the previous value.
                    if (crtAnimTimeLimit == valueViableTime) {
                        // Restore, "ignore this".
                        crtAnimTimeLimit = valueBelowViableTimes;
                    }
                    break;
                }
                else if (crtAnimTimeLimit != valueViableTime)
                {
                    // Incr
                    valueBelowViableTimes = crtAnimTimeLimit;

                    crtAnimTimeLimit = valueViableTime;
                }
            }
        }

        private void RefreshDoorCollider(bool refreshNow = false, bool remove = false)
        {
            if (Door != null && DoorCollider != null)
            {
                // Between timer expiries the collider is synced only when refreshNow is set, as at
                // the end of a movement or on removal.
                if (refreshNow || interior.dtPileRefreshDoorColliders <= 0)
                {
                    // Disabled colliders are left alone, so once a removal has disabled one, later
                    // calls no longer move it or ask for a rigidbody reset.
                    if (DoorCollider.enabled)
                    {   // Refresh door collider 
                        if (!remove)
                        {
                            DoorCollider.transform.position = Door.position;
                            DoorCollider.transform.rotation = Door.rotation;
                        }
                        else
                        {   // Remove 
                            DoorCollider.enabled = false;
                        }
                        interior.colliderHasBeenRefreshed = true;
                    }
                }
            }
        }

        public void CloseIfStartsOpenInViewerMenu()
        {
            if (AnimStartsOpen)
            {
                // Plays the clip backwards from 0.1 s so the door shows as closed, and clears
                // AnimStartsOpen so a second call does nothing.
                animState.speed = -1;
                animState.time = 0.1f;
                interior.ownAnimation.Play(AnimClipName);
                crtDoorState = DoorState.Closed;
                AnimStartsOpen = false;
            }
        }

    }

    [Serializable]
    public struct Reparenting
    {
        public Transform Child;
        public Transform Parent;

        public void ExecuteReparenting()
        {
            Child.parent = Parent;
        }

    }

    /// <summary>
    /// The numeric gaps matter: code compares states by range, so Closed and Closing are below
    /// Open, the usable states are below JammedClosed, and JammedOpen and Removed are at or above
    /// JammedOpen.
    /// </summary>
    public enum DoorState
    {
        Closed = 0,
        Closing = 1,
        Open = 10,
        Opening = 11,
        ToOpen = 12,
        // Jammeds
        JammedClosed = 20,
        JammedOpen = 21,
        Removed = 30
    }

}
