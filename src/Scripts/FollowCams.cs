/*
 * Positions this camera just before it culls, according to the current CamPivot: a chase view
 * (which can auto-rotate or aim at another transform), a cockpit interior with spring shake and
 * drag-to-look, an attached view with pan offsets, a free orbit, a person view, or a static pose.
 * ResetCamViews must supply a CamViews first; SelectCamPivot and SelectNextCamPivot then go
 * through SetCamPivot, which sets up the per-kind state, field of view and clip planes that
 * OnPreCull later reads. OnPaning receives drag and pinch gestures but only writes state fields
 * (offsets, orbit deltas, FOV), which OnPreCull uses on the next frame. Once the camera moves past
 * RepositionThreshold from the origin, registered transforms, world-space particles and receivers
 * are shifted back by the camera position. FixedUpdate sets the wind loop's pitch and volume from
 * the physics speed and then runs any registered fixed-step callbacks.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using static Useful;

/// <summary>
/// Logics of the cameras for helicopter view, chase, static, orbit, etc...
/// </summary>
[RequireComponent(typeof(Camera))]
public class FollowCams : MonoBehaviour
{
    /// <summary>
    /// Interior pivots map PrmElasticity 0..1 onto elastCoef, from MaxElastCoef down to
    /// MinElastCoef. ApplyShaking does nothing at MaxElastCoef or above. MinElastCoef is also
    /// reused as a plain 0.1 factor in ResetOrbitPos and in the floating pan height limit.
    /// </summary>
    private const float MinElastCoef = 0.1f;
    private const float MaxElastCoef = 5;
    /// <summary>
    /// Length of the window after a world shift during which ComputeFollow extrapolates the chase
    /// height instead of using the smoothed height.
    /// </summary>
    private const float ReposDuration = 0.2f;

    /// <summary>
    /// Narrowest FOV that zooming can reach. Zoom is clamped between this and the pivot's own FOV,
    /// and every zoom method does nothing unless the pivot FOV is above it.
    /// </summary>
    private const float InsideLowLimitFOV = 20;
    private const float OutsideLowLimitFOV = 20;

    /// <summary>
    /// Always gets the same FOV as MainCamera. Enabling it removes NearRenderLayer from the main
    /// camera's culling mask, and person clip planes then take a different branch.
    /// </summary>
    public Camera NearCamera;
    [Range(0, 1)]
    public float WindVolume = 0.15f;
    public float WindMinPitch = 0.2f;
    public float WindMaxPitch = 0.7f;
    /// <summary>
    /// Physics speed at which wind pitch reaches WindMaxPitch and volume reaches WindVolume.
    /// WindMaxSpeedPerson replaces it while a person pivot is active.
    /// </summary>
    public float WindMaxSpeed = 100;
    public float WindMaxSpeedPerson = 10;

    [Space(4)]
    public CamPivot.Flavour[] CamFlavours;

    [Space(8)]
    public List<EventReceivers> CamPosReceivers;    // Called after setting the camera position and rotation with the MainCamera data

    [Space(8)]
    public AudioListener AudioListener;
    public AudioClip WindClip;
    [Space(8)]
    public float ShakeSpringCoefInterior = 1200;
    public float ShakeSpringCoefExterior = 40;
    public float ShakeDamperCoef = 8;
    public LayerMask PersonNearCheckLayers;
    [Space(8)]
    public float PersonNearPlaneMin = 0.1f;
    public float PersonNearPlaneMed = 0.4f;
    [Space(8)]
    public float SeatedNearPlaneMin = 0.5f;
    [Space(8)]
    public float RepositionThreshold = 1000;
    public List<Transform> RepositionObjects;                       // Objects moved for repositioning the world back to 0, 0, 0
    public List<ParticleSystem> RepositionParticles;
    public List<EventReceivers> RepositionReceivers;                // Each position reset calls this, for use with custom made systems placed within the environment

    public GameObject[] HUDItemsUI;

    [Range(0.5f, 4)]
    [Space(8)]
    public float PanSensitivity = 2.5f;
    /// <summary>
    /// Interior look limits: pitch is clamped to LimitViewAngleUp..LimitViewAngleDn and yaw to plus
    /// or minus LimitViewAngleSide, all in degrees relative to the pivot's parent.
    /// </summary>
    public float LimitViewAngleSide = 170;
    public float LimitViewAngleUp = -45;
    public float LimitViewAngleDn = 60;
    public float InsideZoomRateMouse = 1000;
    public float InsideZoomRatePinch = 100;

    [Range(0, 0.1f)]
    [Space(8)]
    public float HeightLerp = 0.04f;
    [Range(0.01f, 0.1f)]
    public float RotationLerp = 0.015f;
    [Space(5)]
    public int SmoothVersion = 1;                               // chased cam only

    [Space(5)]
    public float AutoRotateAngularSpeed = 10;
    /// <summary>
    /// trackTransitionAnim drops from PI to 0 at PI times this value per second, so 0.5 gives a
    /// two-second blend to a new tracking target.
    /// </summary>
    public float ChangeTrackingSpeed = 0.5f;

    [Range(0.4f, 1)]
    public float ReducedDistFactor = 1;
    [Range(0.4f, 1)]
    public float ReducedHeightFactor = 1;
    public float FloatPanSensitivity = 200;
    public float FloatPanHeightMultip = 10;
    /// <summary>
    /// Largest number of degrees one drag event may add to the pan offsets, per second: it is
    /// multiplied by deltaTime for each event.
    /// </summary>
    public float FloatPanLimitDeltaAng = 200;
    public float OutsideZoomRateMouse = 1000;
    public float OutsideZoomRatePinch = 100;

    [Space(8)]
    public float MaxDistance = 100;
    public float MinDistance = 3;
    public float XSpeed = 10;
    public float YSpeed = 10;
    /// <summary>
    /// Orbit pitch limits, in degrees, applied to yDeg.
    /// </summary>
    public int YMinLimit = 0;
    public int YMaxLimit = 70;
    public float ZoomRateMouse = 60;
    public float ZoomRatePinch = 6;
    public float ZoomDampening = 5;
    /// <summary>
    /// Fraction by which leftover horizontal orbit drag decays each frame, so yaw keeps coasting;
    /// vertical drag is cleared after a single use.
    /// </summary>
    public float InertiaLerpFactor = 0.5f;

    [Space(8)]
    public Transform CalibrateHUDGyro;

    /// <summary>
    /// Number of inspector-assigned RepositionObjects, captured by the first AddReposObject or
    /// ClearAndDestroyReposObjects call; -1 means it has not been captured yet.
    /// </summary>
    private int numDefaultReposObjects = -1;

    /// <summary>
    /// Invoked at the end of every FixedUpdate; filled by AddFixedUpdateCallback.
    /// </summary>
    private event SimpleEventHandler fixedUpdates;

    public Camera MainCamera { get; private set; }
    /// <summary>
    /// Turning auto-rotation off sets trackTransitionAnim to PI. The next tracking frame then pins
    /// the current forward and blends from it, instead of snapping to the target.
    /// </summary>
    public bool AutoRotateAroundTarget
    {
        get => autoRotate;
        set
        {
            autoRotate = value;
            if (!value)
                trackTransitionAnim = Mathf.PI;
        }
    }
    public CamPivot CrtCamPivot => crtPivot;
    /// <summary>
    /// Undefined when no pivot is selected; CrtCamGroup returns Any in that case.
    /// </summary>
    public CamPivot.Category CrtCamGategory => crtPivot != null ? crtPivot.Categ : CamPivot.Category.Undefined;
    public CamPivot.Grouping CrtCamGroup => crtPivot != null ? crtPivot.Group : CamPivot.Grouping.Any;
    /// <summary>
    /// Relies on enum order: true for Cinematic and for any category declared after it.
    /// </summary>
    public bool IsCrtPivotSpecial => crtPivot != null ? crtPivot.Categ >= CamPivot.Category.Cinematic : false;
    public bool IsCrtPivotInside => crtPivot != null ? crtPivot.Categ == CamPivot.Category.Interior : false;
    public bool IsCrtPivotPerson => crtPivot != null ? crtPivot.Flavo == CamPivot.Flavour.Person_Attached : false;
    public bool IsCrtPivotHorizontal => crtPivot == null ? false : crtPivot.IsFloating || crtPivot.Categ == CamPivot.Category.Cinematic;
    /// <summary>
    /// In Any grouping, gives the position within the active part of CamFlavours; otherwise
    /// CamViews gives the index within the group. For example, index 2 of 12 shows "03/12" and
    /// index 2 of 5 shows "3 / 5"; "-" appears when there is no valid position.
    /// </summary>
    public string CrtCamString
    {
        get
        {
            int num, max;
            if (groupPivots == CamPivot.Grouping.Any)
            {
                num = crtFlavourIdx;
                max = NumActiveFlavours;
                if (num >= max)
                    return "-";
            }
            else if (crtPivot != null && views != null)
            {
                num = views.FindCamPivotIdxInGroup(crtPivot.Flavo, groupPivots);
                max = views.GetNumPivotsFromGroup(groupPivots);
            }
            else
                return "-";

            return max >= 10 ? string.Format("{0:00}/{1:00}", num + 1, max) : string.Format("{0} / {1}", num + 1, max);
        }
    }
    /// <summary>
    /// 0 at the pivot's full FOV and 1 at InsideLowLimitFOV. For example, a limit of 60 and a
    /// current FOV of 40 give InverseLerp(60, 20, 40) = 0.5, the same scale FOVSliderPersonZoom
    /// uses.
    /// </summary>
    public float CrtRelativeFOVPerson => Mathf.InverseLerp(insideLimitFOV, InsideLowLimitFOV, insideCurrentFOV);
    public PhysSystem CrtCamPhysSystem => views != null ? views.PhysSystem : null;
    /// <summary>
    /// Set by SetFlavours to the index of the last Invalid entry it receives. Until then it stays
    /// 0, and flavour cycling in Any grouping tries nothing.
    /// </summary>
    public int NumActiveFlavours { get; private set; } = 0;
    /// <summary>
    /// The far plane captured in Awake, not the camera's current far plane.
    /// </summary>
    public float MaxViewingDistance => defaultFarPlane;
    private float HeightReduced => height * ReducedHeightFactor;
    private float DistanceReduced => distance * ReducedDistFactor;

    CamViews views;
    CamPivot crtPivot;
    CamPivot.Grouping groupPivots;
    int crtFlavourIdx;
    /// <summary>
    /// The camera's own clip planes, captured in Awake and restored whenever variable clip planes
    /// are off.
    /// </summary>
    float defaultNearPlane, defaultFarPlane;
    int personNearCheckMask;
    /// <summary>
    /// Person probe geometry: two spheres of radius 0.75 × Med, placed 0.7 × Med ahead and 0.4 ×
    /// Med to each side. With Med 0.4 that is radius 0.3, 0.28 ahead and 0.16 sideways.
    /// </summary>
    float personNearX, personNearZ, personNearRad;
    /// <summary>
    /// Seconds left to keep the small near plane after the last probe hit, so the plane does not
    /// jump back on the frame the probe stops hitting.
    /// </summary>
    float variableClipPlanesTimer;
    AudioSource windSoundSource;
    // repositioning
    float repositionThresholdSq;
    ParticleSystem.Particle[] tempReposParticles;
    /// <summary>
    /// float.MinValue means no reposition check has run yet, so OnPreCull runs the first one. After
    /// that FixedUpdate checks, and a positive value is the time left in the post-shift window.
    /// </summary>
    float reposTimer;
    /// <summary>
    /// Chase camera height above its target and the rate at which it changes. Both are recorded on
    /// normal frames and extrapolated during the post-shift window.
    /// </summary>
    float reposCameraHeightDiff;
    float reposCameraHeightDelta;
    // interior values
    Vector3 viewEulerDefault, viewEulerNow, viewEulerPrev;
    /// <summary>
    /// Sideways eye shift reached when looking fully to the side; its sign picks which side
    /// produces the shift.
    /// </summary>
    float lateralTurnDeviation;
    Vector3 shakeSpeed, shakeOffset;
    float eulerAngleXOffset, eulerAngleYOffset;
    /// <summary>
    /// Interior pivots use MinElastCoef..MaxElastCoef. Attached pivots use raw PrmElasticity, whose
    /// sign picks the mode in ComputeAttached: positive shakes, zero is rigid with pan offsets,
    /// negative re-aims elastically.
    /// </summary>
    float elastCoef;
    float insideCurrentFOV, insideLimitFOV;
    // floating values
    float height, distance;
    Transform trackOther;
    /// <summary>
    /// trackTransitionAnim runs from PI to 0 during a target change; trackVerticalAngleOffset is in
    /// degrees and raises the aim point.
    /// </summary>
    float trackTransitionAnim, trackVerticalAngleOffset;
    /// <summary>
    /// Camera forward captured on the first frame of a tracking transition; the blend starts from
    /// it.
    /// </summary>
    Vector3 pinnedDirection;
    /// <summary>
    /// When true, the first tracking pass in OnPreCull is skipped, so the tracked pose is computed
    /// only after CamPosReceivers have run.
    /// </summary>
    bool delayedTracking;
    bool autoRotate;
    // exterior values
    float outsideCurrentFOV, outsideLimitFOV;
    float mouseX, mouseY;
    /// <summary>
    /// Orbit yaw and pitch in degrees. currentDistance eases toward desiredDistance, which zoom
    /// input sets.
    /// </summary>
    float xDeg, yDeg, currentDistance, desiredDistance;

    // Unity methods -----------------------------------------------------------

    void Awake()
    {
        // Inspector values are captured here, so later changes to clip planes, PersonNearPlaneMed
        // or RepositionThreshold are not picked up.
        MainCamera = GetComponent<Camera>();

        defaultNearPlane = MainCamera.nearClipPlane;
        defaultFarPlane = MainCamera.farClipPlane;
        personNearCheckMask = PersonNearCheckLayers.value;
        personNearX = PersonNearPlaneMed * 0.4f;
        personNearZ = PersonNearPlaneMed * 0.7f;
        personNearRad = PersonNearPlaneMed * 0.75f;

        // Publishes this instance through Useful's static member so other scripts can reach the
        // camera controller.
        UseFollowCams = this;
        repositionThresholdSq = RepositionThreshold * RepositionThreshold;
        // With MinValue, FixedUpdate skips the check until OnPreCull has run it once.
        reposTimer = float.MinValue;   // to update at least once

        // Dynamic mode computes the listener velocity in the frame update, which matches a camera
        // that is moved in OnPreCull rather than in physics steps.
        AudioListener.velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;
    }

    void Start()
    {
        // The wind loop starts at zero volume; FixedUpdate sets its pitch and volume on every
        // physics step once views is set.
        windSoundSource = AddSoundEffect(gameObject, WindClip, true, 0, 1, false, -99, 99, 1, 500);
        windSoundSource.outputAudioMixerGroup = UseSFXManager.InsideMixerGroup;
        windSoundSource.Play();
    }

    void OnDestroy()
    {
        RemoveSoundSource(windSoundSource, null);
    }

    void FixedUpdate()
    {
        // reposition the whole scene
        if (reposTimer != float.MinValue)
            ComputeReposition();

        // update sound effect
        if (views != null)
        {
            // Example: WindMaxSpeed 100 and a speed of 50 give frac 0.5 and pitch Lerp(0.2, 0.7,
            // 0.5) = 0.45. Volume is 0.5 × 0.15 = 0.075, or 0.0375 inside, because only the volume
            // is halved.
            var maxSpeed = IsCrtPivotPerson ? WindMaxSpeedPerson : WindMaxSpeed;
            var frac = Mathf.InverseLerp(0, maxSpeed, views.PhysSystem.Velo);
            windSoundSource.pitch = Mathf.Lerp(WindMinPitch, WindMaxPitch, frac);
            if (crtPivot.Categ == CamPivot.Category.Interior)
                frac *= 0.5f;
            ChangeSoundSourceVolumeSelf(windSoundSource, frac * WindVolume);
        }

        // fixed update callbacks
        if (fixedUpdates != null)
            fixedUpdates();
    }

    void OnPreCull()
    {
        // Runs after all Update and LateUpdate movement, so the camera follows the final pose of
        // its target for the frame.
        if (IsRenderingInTexture || crtPivot == null)
            return;

        // posiciona o mundo de volta na origem
        if (reposTimer == float.MinValue)
            ComputeReposition();

        // update camera
        if (crtPivot.IsFloating)
        {
            // Priority for floating pivots is auto-rotate, then tracking, then plain follow.
            // Delayed tracking returns true here without moving the camera, so follow is skipped
            // and the second pass sets the pose.
            if (!ComputeAutoRotate() && !ComputeTracking(true))
                ComputeFollow();
        }
        else if (crtPivot.Categ == CamPivot.Category.Interior)
            ComputeInterior();
        else if (crtPivot.Categ == CamPivot.Category.Cinematic)
        {
            if (crtPivot.Flavo == CamPivot.Flavour.Free_Orbit)
                ComputeOrbit();
        }
        else if (crtPivot.IsAttached)
            ComputeAttached();
        else if (crtPivot.Flavo == CamPivot.Flavour.Person_Attached)
            ComputePerson();
        else
        {
            // Static pivots: a fixed pose at the pivot's distance and height, with probe-driven
            // clip planes when the pivot asks for them.
            transform.position = crtPivot.GetPositionWithDistHeight(true);
            transform.rotation = crtPivot.Rotation;
            if (crtPivot.VariableClipPlanes)
                SetClipPlanes(2, true);
        }

        // notify motion
        foreach (var item in CamPosReceivers)
            item.SendMessage(MainCamera, null);

        // Runs tracking again after the receivers. For delayed tracking this is the only pass that
        // moves the camera; otherwise it repeats the first pass with updated positions, and it
        // also overrides an auto-rotate pose when a target is set.
        if (crtPivot.IsFloating)
            ComputeTracking(false);

        // get new audio source distances
        UseSFXManager.RefreshInsideAttenuation();
    }

    // Camera Moving methods --------------------------------------------------

    void ComputeAttached()
    {
        // position
        Vector3 camPos = crtPivot.Position;
        Quaternion camRot = crtPivot.Rotation;

        // The sign of elastCoef, taken from PrmElasticity, selects one of three attached
        // behaviours.
        if (elastCoef > 0)
        {
            // Rotation stays rigid and only the position shakes. ApplyShaking returns the position
            // unchanged once elastCoef reaches MaxElastCoef.
            transform.position = ApplyShaking(camPos, false);
            transform.rotation = camRot;
        }
        else if (elastCoef == 0)
        {
            transform.position = camPos;
            // Rigid pose with pan offsets applied in the pivot's own frame: yaw first, then pitch.
            transform.rotation = camRot * Quaternion.Euler(new Vector3(-eulerAngleXOffset, eulerAngleYOffset, 0));
        }
        else // camera must reposition exteriorly the rotation for attached cams
        {
            float dt = Time.deltaTime;

            // Blend is 0 for yaw offsets up to 90 degrees and 1 from 140 degrees, where the view
            // snaps to the target. Below 90 degrees it is 1 - (1 + elastCoef)^(dt × 60); for
            // example, -0.1 at 60 fps gives 0.1 per frame, and 0.19 per frame at 30 fps.
            float blendFactor = Mathf.InverseLerp(90, 140, Mathf.Abs(eulerAngleYOffset));
            blendFactor = Mathf.Lerp(1 - Mathf.Pow(1 + elastCoef, dt * 60), 1, blendFactor);

            Vector3 forward, up;
            Vector3 pivFwd = crtPivot.transform.forward;
            // dist is the depth, along the pivot's forward, from the pivot to the views object.
            // fixedPos is the point at that depth on the pivot's forward line, and the camera
            // pivots around it.
            float dist = Vector3.Dot(pivFwd, views.transform.position - camPos);
            Vector3 fixedPos = camPos + pivFwd * dist;
            // Vector from the camera's current position to the point it should aim at.
            Vector3 posError = fixedPos - transform.position;

            if (eulerAngleXOffset != 0 || eulerAngleYOffset != 0)
            {
                // avoid any crazy stuff (note: eulerAngleXOffset already negative)
                camRot = Quaternion.AngleAxis(eulerAngleYOffset, views.transform.up) * Quaternion.AngleAxis(-eulerAngleXOffset, views.transform.right) * camRot;
                pivFwd = camRot * Vector3.forward;
                forward = pivFwd;
                up = camRot * Vector3.up;
            }
            else
            {
                forward = pivFwd;
                up = crtPivot.transform.up;
            }

            // The look direction is rebuilt from the error's parts along forward and up; the
            // sideways part is dropped. Up blends ten times faster, because Slerp clamps its
            // factor at 1.
            float dRot = Vector3.Dot(pivFwd, posError);
            float dUp = Vector3.Dot(up, posError);
            forward = forward * dRot + up * dUp;
            up = Vector3.Slerp(transform.up, up, blendFactor * 10);
            transform.rotation = Quaternion.Slerp(Quaternion.LookRotation(forward, up), camRot, blendFactor);
            // Placing the camera dist back along its new forward keeps fixedPos at the same depth
            // in front of it.
            transform.position = fixedPos - transform.forward * dist;
        }

        // extra logics
        FOVKeyboardZoom(OutsideZoomRateMouse, ref outsideCurrentFOV, OutsideLowLimitFOV, outsideLimitFOV);
    }

    void ComputePerson()
    {
        transform.position = crtPivot.Position;
        transform.rotation = crtPivot.Rotation;
        // Mode 1 runs the probe spheres on every frame so the near plane can shrink against close
        // geometry.
        SetClipPlanes(1, true);
        FOVKeyboardZoom(InsideZoomRateMouse, ref insideCurrentFOV, InsideLowLimitFOV, insideLimitFOV);
    }

    void ComputeInterior()
    {
        // A negative Prev.z, set when a drag ends with reset, eases the view 5% per rendered frame
        // toward the default. Prev x and y follow, so a new drag starts from the current view.
        if (viewEulerPrev.z < 0)
        {
            viewEulerNow = Vector3.Lerp(viewEulerNow, viewEulerDefault, 0.05f);
            viewEulerPrev.x = viewEulerNow.x;
            viewEulerPrev.y = viewEulerNow.y;
        }

        // decrease lateral turn amplitude going to the sides
        float lateralSign = Mathf.Sign(lateralTurnDeviation);
        // last fractions are close to zero: even if eulerAngles limit is ok, the angle is then shifted to the opposite side
        float yEulerFrac = Mathf.InverseLerp(lateralSign * 10, lateralSign * LimitViewAngleSide, viewEulerNow.y);
        Vector3 camPos = crtPivot.Position + crtPivot.LateralAxis * lateralTurnDeviation * yEulerFrac;

        // Cockpit shake uses the interior spring stiffness.
        transform.position = ApplyShaking(camPos, true);
        // The rotation is built on the pivot's parent, so looking around stays relative to the
        // vehicle.
        transform.rotation = crtPivot.ParentRotation * Quaternion.Euler(viewEulerNow);
        FOVKeyboardZoom(InsideZoomRateMouse, ref insideCurrentFOV, InsideLowLimitFOV, insideLimitFOV);
    }

    void ComputeFollow()
    {
        float dt = Time.deltaTime;

        // get target values
        float ryDeviation = crtPivot.EulerAngles.y + eulerAngleYOffset;
        float camHeight = crtPivot.Position.y + HeightReduced;
        // get current values
        float cameraRotY = transform.eulerAngles.y;
        float cameraHeight = transform.position.y;

        if (SmoothVersion == 0)
        {
            // Lerp current to target values
            cameraRotY = Mathf.LerpAngle(cameraRotY, ryDeviation, RotationLerp * dt * 60);
            cameraHeight = Mathf.Lerp(cameraHeight, camHeight, HeightLerp * dt * 60);
        }
        else // version 1 makes it independent from the framerate (note: MoveTowards is always linear)
        {
            // With RotationLerp 0.015, a 30 fps frame gives 1 - 0.985² ≈ 0.0298, matching two 60
            // fps steps. Version 0 would give 0.03.
            cameraRotY = Mathf.LerpAngle(cameraRotY, ryDeviation, 1 - Mathf.Pow(1 - RotationLerp, dt * 60));
            cameraHeight = Mathf.Lerp(cameraHeight, camHeight, 1 - Mathf.Pow(1 - HeightLerp, dt * 60));
        }

        // Set the position of the camera on the x-z plane to:
        // distance meters away from the target
        Quaternion rotation = Quaternion.Euler(0, cameraRotY, 0);
        // Horizontal placement only: DistanceReduced behind the pivot along the smoothed yaw. The
        // height is replaced below.
        Vector3 finalCamPos = crtPivot.Position - rotation * Vector3.forward * DistanceReduced;

        // reposicionando a Ychase
        if (reposTimer <= 0)
        {
            // Normal frames use the smoothed height and record the offset above the target and its
            // rate, which the post-shift branch needs.
            finalCamPos.y = cameraHeight;
            float currentDiff = cameraHeight - camHeight;
            // Guards against division by zero when no time passed, for example while paused.
            reposCameraHeightDelta = dt > 0.000001f ? (currentDiff - reposCameraHeightDiff) / dt : 0;
            reposCameraHeightDiff = currentDiff;
        }
        else
        {
            reposCameraHeightDiff += reposCameraHeightDelta * dt;
            // The weight reposTimer / ReposDuration starts at 1 right after a shift and falls to
            // 0. For example, at 0.1 of 0.2 s the height is halfway between the extrapolated
            // offset and the smoothed height.
            finalCamPos.y = Mathf.Lerp(cameraHeight, camHeight + reposCameraHeightDiff, reposTimer / ReposDuration);
        }

        // Apply new posiiton of camera and make it look at the target
        transform.position = finalCamPos;
        // Aims at the pivot's transform; the position above used crtPivot.Position.
        transform.LookAt(crtPivot.transform);

        // extra logics
        FOVKeyboardZoom(OutsideZoomRateMouse, ref outsideCurrentFOV, OutsideLowLimitFOV, outsideLimitFOV);
    }

    /// <summary>
    /// Returns false only when nothing is tracked. It returns true without moving the camera when
    /// tracking is delayed and skipIfDelayed is set.
    /// </summary>
    bool ComputeTracking(bool skipIfDelayed)
    {
        // has other target to look at?
        if (trackOther == null)
            return false;

        if (delayedTracking && skipIfDelayed)
            return true;

        float dt = Time.deltaTime;

        // tracking (position is as in the Floating method)
        Vector3 targetPos = trackOther.position;
        float verticalAngleOffset = trackVerticalAngleOffset;
        // The camera anchor sits above the pivot at the same reduced height the follow camera
        // uses.
        Vector3 camPos = crtPivot.Position + Vector3.up * HeightReduced;
        Vector3 direct = targetPos - camPos;
        float distSqr = direct.magnitude;
        // apply angle either to obj position or transition direction offset
        float vertCorrection = distSqr * Mathf.Tan(verticalAngleOffset * Mathf.Deg2Rad);
        targetPos += Vector3.up * vertCorrection;
        direct = targetPos - camPos;
        direct.Normalize();
        if (trackTransitionAnim > 0)
        {
            // The first frame of a transition is still at exactly PI and captures the current
            // forward as the starting direction.
            if (trackTransitionAnim == Mathf.PI)
                pinnedDirection = transform.forward;
            trackTransitionAnim = Mathf.Clamp(trackTransitionAnim - Mathf.PI * ChangeTrackingSpeed * dt, 0, Mathf.PI);
            if (trackTransitionAnim > 0)
                direct = Vector3.Slerp(pinnedDirection, direct, (Mathf.Cos(trackTransitionAnim) + 1) / 2);
        }

        // The camera sits DistanceReduced behind the anchor along the aim direction, so both the
        // pivot and the target stay on its view line.
        transform.position = camPos - direct * DistanceReduced;
        transform.rotation = Quaternion.LookRotation(direct);

        // extra logics
        FOVKeyboardZoom(OutsideZoomRateMouse, ref outsideCurrentFOV, OutsideLowLimitFOV, outsideLimitFOV);
        return true;
    }

    bool ComputeAutoRotate()
    {
        if (!autoRotate)
            return false;

        Vector3 pivotPos = crtPivot.Position;
        float dist = DistanceReduced;
        // Rotates the current forward about world up by AutoRotateAngularSpeed × RealDT degrees,
        // for example 10 × 0.1 s = 1 degree, then places the camera behind the pivot and re-aims
        // it.
        transform.position = pivotPos - Quaternion.Euler(0, AutoRotateAngularSpeed * RealDT, 0) * transform.forward * dist;
        transform.LookAt(crtPivot.transform);
        return true;
    }

    void ComputeOrbit()
    {
        float dt = Time.deltaTime;
        bool mouseMoved = false;

        // if there is movement from mouse or touch pinch
        if (mouseX != 0 || mouseY != 0)
        {
            mouseMoved = true;
            xDeg += mouseX * XSpeed;
            yDeg -= mouseY * YSpeed;
            yDeg = ClampAngle(yDeg, YMinLimit, YMaxLimit);
            mouseX = Mathf.Lerp(mouseX, 0, InertiaLerpFactor);
            mouseY = 0;
        }

        if (!UseTouchControls)
        {
            // Get the mouse scroll wheel input
            float inputAxis = Input.GetAxis("Mouse ScrollWheel");
            if (inputAxis != 0)
            {
                //scroll in and out (depending on the sign) by desired amount
                //change scrollspeed based on how big the desired distance is
                desiredDistance -= inputAxis * dt * ZoomRateMouse * Mathf.Abs(desiredDistance);

                //stop the desired distance from going into an inverse scroll
                desiredDistance = Mathf.Clamp(desiredDistance, MinDistance, MaxDistance);
            }
        }

        // Current distance eases toward the desired distance; with ZoomDampening 5 at 60 fps that
        // is about 8% per frame.
        currentDistance = Mathf.Lerp(currentDistance, desiredDistance, dt * ZoomDampening);
        SetOrbitPosRot(crtPivot.Position, mouseMoved);
    }

    void SetOrbitPosRot(Vector3 pivotPos, bool setRotation)
    {
        // Without new input the rotation is kept, but the position is always recomputed from the
        // current forward and distance.
        if (setRotation) // only when needed, lookat when x Deg, y Deg changed
            transform.rotation = Quaternion.Euler(yDeg, xDeg, 0);
        transform.position = pivotPos - transform.forward * currentDistance;
    }

    void ResetOrbitPos(Vector3 pivotPos)
    {
        // Runs only while currentDistance is 0, so returning to the orbit keeps its last framing.
        // With defaults it starts at Lerp(3, 100, 0.1) = 12.7 and eases out toward 51.5.
        if (currentDistance == 0)
        {
            currentDistance = Mathf.Lerp(MinDistance, MaxDistance, MinElastCoef);
            desiredDistance = Mathf.Lerp(MinDistance, MaxDistance, 0.5f);

            transform.LookAt(pivotPos, Vector3.up);

            // Recovers a signed yaw from the cross product and the pitch as the unsigned angle
            // between up vectors, for later Euler(yDeg, xDeg) rotations.
            float sign = Vector3.Cross(Vector3.right, transform.right).y > 0 ? 1 : -1;
            xDeg = sign * Vector3.Angle(Vector3.right, transform.right);
            yDeg = Vector3.Angle(Vector3.up, transform.up);
        }
    }

    // Other Methods ----------------------------------------------------------

    bool ComputeReposition()
    {
        // The camera's position is the displacement that gets removed. Returns true only on frames
        // where a shift happened.
        Vector3 displacement = transform.position;

        if (displacement.sqrMagnitude < repositionThresholdSq)
        {
            // get the repos timer if its operating
            if (reposTimer > 0)
                reposTimer -= Time.deltaTime;
            return false;
        }
        reposTimer = ReposDuration;

        // Each listed transform moves by minus the camera position.
        foreach (var item in RepositionObjects)
            item.position -= displacement;

        // Goes backwards so removing destroyed systems does not skip entries; Unity's null check
        // also catches destroyed objects.
        for (int i = RepositionParticles.Count - 1; i >= 0; --i)
        {
            var ps = RepositionParticles[i];
            if (ps == null)
                RepositionParticles.RemoveAt(i);
            else if (ps.simulationSpace == ParticleSystemSimulationSpace.World)
            {
                // One shared buffer, grown to the largest maxParticles seen and reused across
                // systems.
                if (tempReposParticles == null || tempReposParticles.Length < ps.maxParticles)
                    tempReposParticles = new ParticleSystem.Particle[ps.maxParticles];
                int count = ps.GetParticles(tempReposParticles);
                for (int j = count - 1; j >= 0; --j)
                    tempReposParticles[j].position -= displacement;
                // Only the live particles that GetParticles returned are written back.
                ps.SetParticles(tempReposParticles, count);
            }
        }

        // Custom systems receive the displacement vector and must shift themselves.
        foreach (var item in RepositionReceivers)
            item.SendMessage(displacement, null);

        return true;
    }

    public int[] GetFlavours()
    {
        // Copies CamFlavours as ints in the same order, in the form SetFlavours takes back.
        int[] data = new int[CamFlavours.Length];
        for (int i = data.Length - 1; i >= 0; --i)
            data[i] = (int)CamFlavours[i];
        return data;
    }

    public void SetFlavours(int[] vals, bool atStart = false)
    {
        // The current flavour is read before overwriting, so crtFlavourIdx can follow it to its
        // new slot. If it no longer appears, the old index is kept.
        var crtFlav = crtFlavourIdx >= 0 ? CamFlavours[crtFlavourIdx] : CamPivot.Flavour.Invalid;
        for (int i = 0; i < vals.Length; ++i)
        {
            var flavor = (CamPivot.Flavour)vals[i];
            // vals may not be longer than CamFlavours, or the array write goes out of range.
            CamFlavours[i] = flavor;
            if (flavor == CamPivot.Flavour.Invalid)
                NumActiveFlavours = i;
            else if (flavor == crtFlav)
                crtFlavourIdx = i;
        }
        if (atStart)
            crtFlavourIdx = 0;
    }

    // flavours manually selectable in game
    public void ResetCamViews(CamViews views, CamPivot.Flavour resetToFlavour = CamPivot.Flavour.Invalid, CamPivot.Grouping group = CamPivot.Grouping.Any)
    {
        // The previous CamViews is unloaded only when a different one replaces it.
        if (this.views != null && this.views != views)
            this.views.UnloadCamViews(this);

        this.views = views;
        // Without an explicit group, one is chosen from the physics system type; with no views,
        // AircraftDefault is used.
        if (group == CamPivot.Grouping.Any)
        {
            if (views != null)
            {
                var typeSys = views.PhysSystem.TypeSystem;
                if (typeSys == PhysTypeSystem.Aircraft)
                    group = CamPivot.Grouping.AircraftDefault;
                else if (typeSys == PhysTypeSystem.Vehicle)
                    group = CamPivot.Grouping.VehicleBase;
                else // human or animal
                    group = CamPivot.Grouping.PersonBase;
            }
            else // still in other scene that has no CamViews
                group = CamPivot.Grouping.AircraftDefault;
        }
        groupPivots = group;
        trackOther = null; // for Ychase or continued cameras
        // Runtime zoom factors are reset so a new view starts at full distance and height.
        ReducedDistFactor = ReducedHeightFactor = 1; // for runtime zooms

        if (views != null)
        {
            bool followGroup = false;
            // Order: an explicit flavour in any group, then the current flavour within the group,
            // then the next pivot in the group.
            if (resetToFlavour != CamPivot.Flavour.Invalid)
                followGroup = SelectCamPivot(resetToFlavour, true);
            else if (crtFlavourIdx >= 0)
                followGroup = SelectCamPivot(CamFlavours[crtFlavourIdx], true, groupPivots);

            if (!followGroup)
                SelectNextCamPivot(true);
        }
        else
            crtPivot = null;
    }

    public bool SelectCamPivot(CamPivot.Flavour flavour, bool setDefaultPos = false, CamPivot.Grouping useGroup = CamPivot.Grouping.Any)
    {
        var pivot = views.FindCamPivotByFlavour(flavour);
        // && binds tighter than ||, so this fails when the pivot is missing, or when a specific
        // group is required and the pivot belongs to another group.
        if (pivot == null || useGroup != CamPivot.Grouping.Any && pivot.Group != useGroup)
            return false;
        SetCamPivot(pivot, setDefaultPos);
        return true;
    }

    public CamPivot.Flavour SelectNextCamPivot(bool setDefaultFollowPos = false)
    {
        int firstFoundIdx = -1;

        // Any grouping tries each active slot once, in a cycle starting after the current one. For
        // example, with 4 active and current 3 it tries 0, 1, 2, 3.
        if (groupPivots == CamPivot.Grouping.Any)
        {
            // select next available
            for (int attempt = NumActiveFlavours - 1; attempt >= 0; --attempt)
            {
                crtFlavourIdx = crtFlavourIdx + 1 < NumActiveFlavours ? crtFlavourIdx + 1 : 0;
                var flavor = CamFlavours[crtFlavourIdx];
                if (SelectCamPivot(flavor, setDefaultFollowPos, CamPivot.Grouping.Any))
                    return flavor;
            }
        }
        else
        {
            // select next in group
            var crtFlavor = crtPivot != null ? crtPivot.Flavo : CamPivot.Flavour.Invalid;
            bool foundCrt = false;
            for (int i = 0; i< views.Pivots.Length; ++i)
            {
                var otherPivot = views.Pivots[i];
                if (otherPivot.Group == groupPivots)
                {
                    if (foundCrt)
                    {
                        SetCamPivot(otherPivot, setDefaultFollowPos);
                        return otherPivot.Flavo;
                    }
                    else if (otherPivot.Flavo == crtFlavor)
                        foundCrt = true;
                    if (firstFoundIdx < 0)
                        firstFoundIdx = i;
                }
            }
        }

        // select first found
        if (views.Pivots.Length > 0)
        {
            // Fallback: the group's first pivot, or Pivots[0] when none matched (Max of 0 and -1).
            // Default follow placement is not applied here.
            SetCamPivot(views.Pivots[Mathf.Max(0, firstFoundIdx)], false);
            return crtPivot.Flavo;
        }

        // nothing found
        crtPivot = null;
        return CamPivot.Flavour.Invalid;
    }

    void SetCamPivot(CamPivot nextPivot, bool setDefaultPos = false)
    {
        // local
        Vector3 prevPos = nextPivot.Position;
        bool isInside = false;
        bool isPerson = nextPivot.Flavo == CamPivot.Flavour.Person_Attached;

        // init cam specific stuff
        if (nextPivot.IsFloating)
        {
            distance = nextPivot.PrmDistance;
            height = nextPivot.PrmHeight;
            eulerAngleYOffset = 0;

            // The camera is put at the rest pose behind the pivot at its yaw and height, looking
            // at it, so follow smoothing starts from there.
            if (setDefaultPos)
            {
                // reset cam position
                Vector3 euler = nextPivot.EulerAngles;
                float ry = euler.y;
                float cameraHeight = prevPos.y + HeightReduced;
                Quaternion rotation = Quaternion.Euler(0, ry, 0);
                transform.position = prevPos;
                transform.position -= rotation * Vector3.forward * DistanceReduced;
                ChangeTransformPos(transform, ElemName.Y, cameraHeight);
                transform.LookAt(prevPos);
            }

            // Clears the post-shift height extrapolation so values from the previous pivot are not
            // carried over.
            reposCameraHeightDiff = 0;
            reposCameraHeightDelta = 0;
        }
        else
        {
            // Non-floating views drop any tracking target.
            if (trackOther != null)
                trackOther = null;

            if (nextPivot.Categ == CamPivot.Category.Interior)
            {
                isInside = true;
                // Example: PrmElasticity 0 gives 5 (no shake), 1 gives 0.1, and 0.5 gives 2.55.
                elastCoef = Mathf.Lerp(MaxElastCoef, MinElastCoef, nextPivot.PrmElasticity);
                shakeSpeed = shakeOffset = Vector3.zero;

                Vector3 euler = nextPivot.transform.localEulerAngles;
                // Angles are converted to -180..180 so the signed clamps in OnPaning and the ease
                // back to default work as expected.
                if (euler.x > 180)
                    euler.x -= 360;
                if (euler.y > 180)
                    euler.y -= 360;
                euler.z = 0;    // removes rolling effects, otherwise it messes the derived rotation
                viewEulerDefault = viewEulerPrev = viewEulerNow = euler;
                lateralTurnDeviation = nextPivot.PrmLateralTurnDev;
            }
            else if (nextPivot.IsAttached)
            {
                transform.position = nextPivot.Position;
                transform.rotation = nextPivot.Rotation;
                // Raw elasticity is kept, so its sign chooses the attached mode.
                elastCoef = nextPivot.PrmElasticity;
                shakeSpeed = shakeOffset = Vector3.zero;
                eulerAngleXOffset = 0;
                eulerAngleYOffset = 0;
            }
            else if (nextPivot.Flavo == CamPivot.Flavour.Free_Orbit)
            {
                // The first orbit gets its default framing, then the pose is applied at once
                // rather than waiting for input.
                ResetOrbitPos(prevPos);
                SetOrbitPosRot(prevPos, true);
            }
        }

        // init zoom
        float fov = nextPivot.FieldOfView;
        if (nextPivot.IsZoomable)
        {
            if (isInside || isPerson)
            {
                insideLimitFOV = fov;
                if (insideCurrentFOV == 0 || insideCurrentFOV > insideLimitFOV)
                    insideCurrentFOV = fov;
                else
                    fov = insideCurrentFOV;
            }
            else
            {
                outsideLimitFOV = fov;
                if (outsideCurrentFOV == 0 || outsideCurrentFOV > outsideLimitFOV)
                    outsideCurrentFOV = fov;
                else
                    fov = outsideCurrentFOV;
            }
        }
        else
        {
            // A limit of 0 makes every zoom method do nothing, since each needs the limit to be
            // above the low limit.
            if (isInside)
                insideLimitFOV = 0;
            else
                outsideLimitFOV = 0;
        }
        SetCamerasFOV(fov);

        // update inside attenuation depending if inside cockpit
        if (!isInside)
            UseSFXManager.TrySetInsideAttenuation(false);

        // send some info to better support the transition
        var prevPivot = crtPivot;

        // check flavours
        crtFlavourIdx = Array.FindIndex<CamPivot.Flavour>(CamFlavours, f => f == nextPivot.Flavo);

        crtPivot = nextPivot;
        // crtPivot is assigned first, so CamViews receives both the new and the previous pivot.
        views.PrepareSwitchToNewCamPivot(nextPivot, prevPivot, this);

        // This first call passes false for intersectCloseEnv. Mode 2 then takes the default
        // planes, and mode 1 without the near camera takes the minimum plane with a one-second
        // hold.
        if (nextPivot.VariableClipPlanes)
            SetClipPlanes(isPerson ? 1 : 2, false);
        else if (isInside)
            SetClipPlanes(1, true);
        else
            SetClipPlanes(0, false);
    }

    /// Called by the zoom slider to zoom in and out the field of view.
    public void FOVSliderPersonZoom(float sliderVal)
    {
        // The slider runs from 0 at the pivot's FOV to 1 at the low limit; for example, a 60 limit
        // at 0.5 gives 40.
        if (insideLimitFOV > InsideLowLimitFOV)
        {
            insideCurrentFOV = Mathf.Lerp(insideLimitFOV, InsideLowLimitFOV, sliderVal);
            SetCamerasFOV(insideCurrentFOV);
        }
    }
    void FOVPinchZoom(AxSimpleDrag.DragData dragData, float zoomRate, ref float crtFOV, float lowLimitFOV, float maxLimitFOV)
    {
        if (maxLimitFOV > lowLimitFOV)
        {
            // delta will be negative when pinching inside our outside
            float delta = dragData.DeltaY - dragData.DeltaX;
            // Positive delta narrows the FOV (zooms in), and the result stays within the low and
            // pivot limits.
            crtFOV = Mathf.Clamp(crtFOV - delta * zoomRate, lowLimitFOV, maxLimitFOV);
            SetCamerasFOV(crtFOV);
        }
    }
    void FOVKeyboardZoom(float zoomRate, ref float crtFOV, float lowLimitFOV, float maxLimitFOV)
    {
        if (!UseTouchControls && maxLimitFOV > lowLimitFOV)
        {
            // Get the mouse scroll wheel input
            float inputAxis = Input.GetAxis("Mouse ScrollWheel");
            if (inputAxis != 0)
            {
                // A positive wheel value narrows the FOV. For example, axis 0.1, dt 1/60 and rate
                // 1000 narrow it by about 1.67 degrees.
                crtFOV = Mathf.Clamp(crtFOV - inputAxis * Time.deltaTime * zoomRate, lowLimitFOV, maxLimitFOV);
                SetCamerasFOV(crtFOV);
            }
        }
    }

    public void SetCamerasFOV(float fov)
    {
        // Both cameras always share one FOV, so near and far layers line up.
        MainCamera.fieldOfView = NearCamera.fieldOfView = fov;
    }

    public void EnableDisableNearCamera(bool enable)
    {
        NearCamera.enabled = enable;
        // Exactly one of the two cameras draws NearRenderLayer at any time.
        if (enable)
            MainCamera.cullingMask &= ~(1 << NearRenderLayer);
        else
            MainCamera.cullingMask |= 1 << NearRenderLayer;
    }

    public void SetClipPlanes(float nearPlane, float farPlane = 0)
    {
        MainCamera.nearClipPlane = nearPlane;
        // The far plane defaults to 20000 × near; for example, near 0.1 gives far 2000.
        MainCamera.farClipPlane = farPlane > 0 ? farPlane : nearPlane * 20000;
    }

    public void SetClipPlanes(int off0Person1Other2, bool intersectCloseEnv)
    {
        // Mode 0 restores the default planes, mode 1 handles person views, and mode 2 handles
        // other variable-plane views.
        switch (off0Person1Other2)
        {
            case 2: // other
                float newNearPlane;
                if (intersectCloseEnv)
                {
                    // The sphere has radius 0.75 × default near and its centre sits that far
                    // ahead, so it reaches back to the camera position. A hit shrinks the near
                    // plane and holds it for one second.
                    if (CheckEnvSpheresForClipPlane(defaultNearPlane * 0.75f))
                    {
                        newNearPlane = PersonNearPlaneMin;
                        variableClipPlanesTimer = 1;
                    }
                    else if (variableClipPlanesTimer > 0)
                    {
                        newNearPlane = PersonNearPlaneMin;
                        variableClipPlanesTimer -= RealDT;
                    }
                    else
                    {
                        newNearPlane = defaultNearPlane;
                    }
                }
                else
                {
                    newNearPlane = defaultNearPlane;
                    variableClipPlanesTimer = 0;
                }
                // update planes
                if (MainCamera.nearClipPlane != newNearPlane)
                {
                    // Far returns to the default only with the default near plane; otherwise it is
                    // 20000 × near.
                    float newFarPlane = newNearPlane == defaultNearPlane ? defaultFarPlane : newNearPlane * 20000;
                    SetClipPlanes(newNearPlane, newFarPlane);
                }
                break;
            case 1: // Person - smaller planes
                // if not using near camera
                if (!NearCamera.enabled)
                {
                    if (intersectCloseEnv)
                    {
                        if (CheckNearSpheresForClipPlane())
                        {
                            newNearPlane = PersonNearPlaneMin;
                            variableClipPlanesTimer = 1;
                        }
                        else if (variableClipPlanesTimer > 0)
                        {
                            newNearPlane = PersonNearPlaneMin;
                            variableClipPlanesTimer -= RealDT;
                        }
                        else
                        {
                            newNearPlane = PersonNearPlaneMed;
                        }
                    }
                    else
                    {
                        newNearPlane = PersonNearPlaneMin;
                        variableClipPlanesTimer = 1;
                    }
                    // update planes
                    if (MainCamera.nearClipPlane != newNearPlane)
                    {
                        SetClipPlanes(newNearPlane, 0);
                    }
                }
                // using near camera
                else if (views.IsSeatingCloseToEnv && intersectCloseEnv)
                {
                    // With the near camera on and a seat close to the environment, the seated near
                    // plane is used with a 20000 × far plane.
                    if (MainCamera.nearClipPlane != SeatedNearPlaneMin)
                    {
                        SetClipPlanes(SeatedNearPlaneMin, 0);
                    }
                }
                else
                    SetClipPlanes(defaultNearPlane, defaultFarPlane);
                break;
            default:
                SetClipPlanes(defaultNearPlane, defaultFarPlane);
                break;
        }
    }

    // checks if a sphere in front of the camera intersects any environment object
    bool CheckEnvSpheresForClipPlane(float radius)
    {
        // Only environment layers are checked and triggers are ignored.
        var pos = transform.position + transform.forward * radius;
        return Physics.CheckSphere(pos, radius, Useful.MaskEnviro, QueryTriggerInteraction.Ignore);
    }

    bool CheckNearSpheresForClipPlane()
    {
        // The spheres sit ahead and to each side of the camera; the geometry comes from Awake.
        var pos = transform.position + transform.forward * personNearZ;
        Vector3 shift = transform.right * personNearX;
        // checking two at each instance to avoid accumulating errors due to symmetry
        if (Physics.CheckSphere(pos - shift, personNearRad, personNearCheckMask, QueryTriggerInteraction.Ignore) ||
            Physics.CheckSphere(pos + shift, personNearRad, personNearCheckMask, QueryTriggerInteraction.Ignore))
            return true;
        return false;
    }

    /// <summary>
    /// Coroutine, so it only runs through StartCoroutine. A time of 0 or less leaves the factors
    /// unchanged. Otherwise the fraction time / initialTime goes from 1 to 0, ending exactly at the
    /// new values; for example, with time 1, after 0.25 s a quarter of the change is done.
    /// </summary>
    public IEnumerator SetReducedDistHeightFactor(float newDistFactor, float newHeightFactor, float time = 1)
    {
        float initialDistFactor = ReducedDistFactor;
        float initialHeightFactor = ReducedHeightFactor;
        float initialTime = time;
        while (time > 0)
        {
            time -= RealDT;
            ReducedDistFactor = Mathf.Lerp(newDistFactor, initialDistFactor, time / initialTime);
            ReducedHeightFactor = Mathf.Lerp(newHeightFactor, initialHeightFactor, time / initialTime);
            yield return 0;
        }
    }

    // this is for after the camera is loaded from ResetCamViews (in replays)
    public void SetOrbit(float dist, float xDeg, float yDeg)
    {
        // Only the desired distance is set, so currentDistance eases there. The position follows
        // on the next ComputeOrbit.
        desiredDistance = dist;

        this.xDeg = xDeg;
        this.yDeg = yDeg;

        transform.rotation = Quaternion.Euler(yDeg, xDeg, 0);
    }

    // Cam shaking routine, it is like if the camera was a rigidbody tied by a spring
    Vector3 ApplyShaking(Vector3 unshakenPos, bool interior)
    {
        // No shake at MaxElastCoef or above, and none at 0 or below.
        if (elastCoef >= MaxElastCoef || elastCoef <= 0)
            return unshakenPos;

        // The step is capped at 0.05 s so a long frame cannot throw the spring far.
        float dt = Mathf.Min(Time.deltaTime, 0.05f);    // to avoid edgy jumps

        // chase cam damping is now handled per individual cam (in the obj attached)
        float chaseCamFactor = 1 - Mathf.Pow(0.98f, Time.deltaTime * 60);

        // camera acceleration is the total acceleration bias
        Vector3 acceleration = -views.PhysSystem.Acceleration;
        // spring acceleration plus a cheap axis difference for static cam
        Vector3 offsetDir = shakeOffset.sqrMagnitude < 0.00001f ? Vector3.zero : shakeOffset.normalized;
        float springCoef = interior ? ShakeSpringCoefInterior : ShakeSpringCoefExterior;
        // Semi-implicit Euler: speed first, then offset. The spring term is per axis dir ×
        // |offset|; for example, offset (0.3, 0, 0.4) gives (0.18, 0, 0.32). Damping scales with
        // speed × elastCoef.
        shakeSpeed = (acceleration - springCoef * elastCoef * Vector3.Scale(offsetDir, Vector3.Max(shakeOffset, -shakeOffset))
            // damping - chase cam damping is now handled per individual cam (in the obj attached)
            - ShakeDamperCoef * elastCoef * shakeSpeed) * dt + shakeSpeed;

        // modify offset
        shakeOffset = Vector3.Lerp(shakeOffset, shakeOffset + shakeSpeed * dt, chaseCamFactor);

        // return shaken camera position
        return unshakenPos + shakeOffset;
    }

    // ENDS Cam shaking routine

    // API methods

    public void AddReposObject(Transform objTransform)
    {
        // The inspector count is captured before the first runtime addition.
        if (numDefaultReposObjects < 0)
            numDefaultReposObjects = RepositionObjects.Count;
        RepositionObjects.Add(objTransform);
    }

    public void RemReposObject(Transform objTransform)
    {
        RepositionObjects.Remove(objTransform);
    }

    public void ClearAndDestroyReposObjects()
    {
        if (numDefaultReposObjects < 0)
            numDefaultReposObjects = RepositionObjects.Count;
        // Only runtime-added entries are removed and destroyed, from the end; inspector entries
        // stay.
        for (int i = RepositionObjects.Count - 1; i >= numDefaultReposObjects; --i)
        {
            var go = RepositionObjects[i].gameObject;
            RepositionObjects.RemoveAt(i);
            DestroyImmediate(go);
        }
    }

    public void AddReposParticles(ParticleSystem particleSys)
    {
        // Null or already listed systems are rejected with a warning.
        if (particleSys != null && RepositionParticles.Find(ps => ps == particleSys) == null)
            RepositionParticles.Add(particleSys);
        else
            Debug.LogWarning("Add Repos Particles");
    }

    public void RemoveReposParticles(ParticleSystem particleSys)
    {
        // Removes the first match, or warns if the system is not listed.
        int index = RepositionParticles.FindIndex(ps => ps == particleSys);
        if (index >= 0)
            RepositionParticles.RemoveAt(index);
        else
            Debug.LogWarning("Remove Repos Particles");
    }

    public EventReceivers AddEventReceiver(int pos1Repos2, GameObject receiver, string func)
    {
        // 1 selects CamPosReceivers (called every OnPreCull with the camera); any other value
        // selects RepositionReceivers (called with the displacement).
        List<EventReceivers> list = pos1Repos2 == 1 ? CamPosReceivers : RepositionReceivers;
        var obj = new EventReceivers();
        obj.SetObjectAndFunc(receiver, func);
        list.Add(obj);
        return obj;
    }

    public void RemoveEventReceiver(int pos1Repos2, EventReceivers evReceiver)
    {
        List<EventReceivers> list = pos1Repos2 == 1 ? CamPosReceivers : RepositionReceivers;
        list.Remove(evReceiver);
    }

    public void AddFixedUpdateCallback(SimpleEventHandler eventHandler)
    {
        // Handlers run at the end of every FixedUpdate until removed.
        fixedUpdates += eventHandler;
    }

    public void RemFixedUpdateCallback(SimpleEventHandler eventHandler)
    {
        fixedUpdates -= eventHandler;
    }
    
    /// <summary>
    /// Null stops tracking. A transition restarts the blend at PI, and a floating pivot's height
    /// returns to its default, which undoes any panning.
    /// </summary>
    public void SetTrackOther(Transform trackOther, float trackVerticalAngleOffset = 0, bool transition = true)
    {
        this.trackOther = trackOther;
        this.trackVerticalAngleOffset = trackVerticalAngleOffset;
        trackTransitionAnim = transition ? Mathf.PI : 0;
        if (crtPivot != null && crtPivot.IsFloating)
            height = crtPivot.PrmHeight;
        // store if target camera can be changed by detecting any special receiver marked to this object
        delayedTracking = false;
        // Tracking is delayed when any camera-position receiver belongs to the tracked object.
        if (trackOther != null)
            foreach (var item in CamPosReceivers)
                if (item.ReceiverObject == trackOther.gameObject)
                {
                    delayedTracking = true;
                    break;
                }
    }

    public void SetTrackOtherIfCloser(Transform trackOther, float trackVerticalAngleOffset = 0, bool transition = true)
    {
        // Repeating the same target does nothing. With two targets, the current one stays if it is
        // no farther from the camera. Passing null while tracking clears the target.
        if (this.trackOther == trackOther)
            return;
        if (this.trackOther != null && trackOther != null)
        {
            var camPos = transform.position;
            if ((camPos - this.trackOther.position).sqrMagnitude <= (camPos - trackOther.position).sqrMagnitude)
                return;
        }
        SetTrackOther(trackOther, trackVerticalAngleOffset, transition);
    }

    public bool IsTrackOtherThis(Transform checkTrackOther)
    {
        return trackOther == checkTrackOther;
    }

    public void ResetOutsideFOVParam()
    {
        // 0 makes the next zoomable outside pivot start at its own FOV.
        outsideCurrentFOV = 0;
    }


    // handler for pinch and dragging gestures

    void OnPaning(AxSimpleDrag.DragData dragData)
    {
        // Gesture handler; reads crtPivot without a null check, so a pivot must already be
        // selected.
        if (crtPivot.Categ == CamPivot.Category.Interior)
        {
            if (dragData.Flag == AxSimpleDrag.DragFlag.Normal)
            {
                float viewFacFOV = MainCamera.fieldOfView * PanSensitivity;
                float dy = -dragData.OffsetY * viewFacFOV;
                float dx = dragData.OffsetX * viewFacFOV;
                // Offsets apply to the angles saved at drag start, so each event sets an absolute
                // look. Setting z to 0 cancels any ease back to default.
                viewEulerNow.x = Mathf.Clamp(viewEulerPrev.x + dy, LimitViewAngleUp, LimitViewAngleDn);
                viewEulerNow.y = Mathf.Clamp(viewEulerPrev.y + dx, -LimitViewAngleSide, LimitViewAngleSide);
                viewEulerPrev.z = 0;
            }
            else if (dragData.Flag == AxSimpleDrag.DragFlag.Pinch)
            {
                FOVPinchZoom(dragData, InsideZoomRatePinch, ref insideCurrentFOV, InsideLowLimitFOV, insideLimitFOV);
            }
            else if (dragData.Flag == AxSimpleDrag.DragFlag.EndedReset)
            {
                // Starts the ease back to default and restores the pivot's FOV on both cameras.
                viewEulerPrev.z = -1;
                SetCamerasFOV(crtPivot.FieldOfView);
            }
            else
            {
                // Other flags commit the current look as the base for the next drag.
                viewEulerPrev = viewEulerNow;
            }
        }
        else if (crtPivot.IsFloating)
        {
            if (trackOther == null)
            {
                if (dragData.Flag == AxSimpleDrag.DragFlag.Normal)
                {
                    // height
                    float minHei = (crtPivot.PrmHeight * 0.9f + crtPivot.PrmDistance * MinElastCoef) * FloatPanHeightMultip;
                    height = Mathf.Clamp(height - dragData.DeltaY * FloatPanSensitivity, -minHei, minHei);
                    // Each event's yaw step is capped; 200 at 60 fps is about 3.33 degrees.
                    float limitDeltaAng = FloatPanLimitDeltaAng * Time.deltaTime;
                    // lateral distortion
                    float pan = Mathf.Clamp(dragData.DeltaX * FloatPanSensitivity * 2f, -limitDeltaAng, limitDeltaAng);
                    eulerAngleYOffset = ClampAngle(eulerAngleYOffset + pan, -360f);
                }
                else if (dragData.Flag == AxSimpleDrag.DragFlag.EndedReset)
                {
                    height = crtPivot.PrmHeight;
                    eulerAngleYOffset = 0;
                }
            }

            // Pinch zoom works for floating views even while tracking, unlike height and yaw
            // panning.
            if (dragData.Flag == AxSimpleDrag.DragFlag.Pinch)
            {
                FOVPinchZoom(dragData, OutsideZoomRatePinch, ref outsideCurrentFOV, OutsideLowLimitFOV, outsideLimitFOV);
            }
        }
        else if (crtPivot.IsAttached)
        {
            if (dragData.Flag == AxSimpleDrag.DragFlag.Normal)
            {
                float limitDeltaAng = FloatPanLimitDeltaAng * Time.deltaTime;

                // eulerAngleXOffset -80 to 80, 0 is front
                float pan = Mathf.Clamp(dragData.DeltaY * FloatPanSensitivity * 2f, -limitDeltaAng, limitDeltaAng);
                eulerAngleXOffset = ClampAngle(eulerAngleXOffset + pan, -80f, 80f);

                // eulerAngleYOffset -360 to 360, 0 is center
                pan = Mathf.Clamp(dragData.DeltaX * FloatPanSensitivity * 2f, -limitDeltaAng, limitDeltaAng);
                eulerAngleYOffset = ClampAngle(eulerAngleYOffset + pan, -360f);
            }
            else if (dragData.Flag == AxSimpleDrag.DragFlag.Pinch)
            {
                FOVPinchZoom(dragData, OutsideZoomRatePinch, ref outsideCurrentFOV, OutsideLowLimitFOV, outsideLimitFOV);
            }
            else if (dragData.Flag == AxSimpleDrag.DragFlag.EndedReset)
            {
                eulerAngleXOffset = 0;
                eulerAngleYOffset = 0;
            }
        }
        else if (crtPivot.Flavo == CamPivot.Flavour.Free_Orbit)
        {
            if (dragData.Flag != AxSimpleDrag.DragFlag.Pinch)
            {
                // A zero DeltaX keeps decaying the previous value, so yaw inertia survives pauses
                // in the drag.
                mouseX = dragData.DeltaX != 0 ? dragData.DeltaX : Mathf.Lerp(mouseX, 0, InertiaLerpFactor);
                mouseY = dragData.DeltaY;
            }
            else
            {
                // delta will be negative when pinching inside our outside
                float delta = dragData.DeltaY - dragData.DeltaX;
                // Pinch zoom scales with the current distance and stays within
                // MinDistance..MaxDistance.
                desiredDistance -= delta * ZoomRatePinch * Mathf.Abs(desiredDistance);
                desiredDistance = Mathf.Clamp(desiredDistance, MinDistance, MaxDistance);
            }
        }
        else if (crtPivot.Flavo == CamPivot.Flavour.Person_Attached)
        {
            if (dragData.Flag == AxSimpleDrag.DragFlag.Pinch)
            {
                // Person views only support pinch zoom here; their look direction comes from the
                // pivot.
                FOVPinchZoom(dragData, InsideZoomRatePinch, ref insideCurrentFOV, InsideLowLimitFOV, insideLimitFOV);
            }
        }
    }
}
