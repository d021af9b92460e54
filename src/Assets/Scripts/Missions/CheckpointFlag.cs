using UnityEngine;

/// <summary>
/// Checkpoint to be used for FreeFortress and DomainRace missions.
/// Functions implemented only to be used as a base class, but can be used as-is (no animation, no visual changes).
/// </summary>
public class CheckpointFlag : Checkpoint
{
    //----------------------------------------------------------------------------------------------
    // Constant / Readonly variables
    //----------------------------------------------------------------------------------------------

    // Visual constants
    private const float RingsRotateSpeed = 90; // Speed (in degrees per sec) for the rings rotation
    private const float AnimDissociateTimeInv = 0.5f; // Inverse (1/x) of time (in seconds) it takes to finish the dissociation animation
    private const float AnimDissociateSpeed = 250; // Speed (in m/s) regulating the distance each element moves in the final state
    private const float AnimDissociateSpeedAux = 800; // Speed (in m/s) added for the first flag
    private const float AnimDissociateSpeedAuxMax = 2000; // Speed (in m/s) added in final state

    // Size and collision constants
    public const float RadiusForScaleOne = 3.5f; // Radius used to be collected at 1 scale


    //----------------------------------------------------------------------------------------------
    // References to inspector objects
    //----------------------------------------------------------------------------------------------

    // General elements
    [Space(5)]
    public Transform Flag; // Flag piece (red cylinder)
    public Transform Ring1; // External ring
    public Transform Ring2; // Internal ring

    // Sectors of the flag (pieces of a ball when dissociated)
    public Transform[] Sectors;


    //----------------------------------------------------------------------------------------------
    // Private fields
    //----------------------------------------------------------------------------------------------

    // Active-to-Final state animation
    private float anim; // Percentage of animation done (0%-100%)
    private Vector3 speedEffect; // Last motion speed of the aircraft, to be applied to the elements when final state is reached


    //----------------------------------------------------------------------------------------------
    // Static fields
    //----------------------------------------------------------------------------------------------

    // Lines to avoid spamming methods with local variables per iteration
    private static float AngleRotation = 0;
    private static Quaternion Rotation = Quaternion.identity;


    //----------------------------------------------------------------------------------------------
    // Properties
    //----------------------------------------------------------------------------------------------

    // Object Scale (width / depth / height), e.g. 1 = 1m, 10 = 10m, 0.25 = 25cm...
    // Useful at runtime to consider when Active state is used, since current animation can be at any percentage
    // So this is the actual scale that must be considered at all times, never the full scale
    public override float Scale { get { return Flag.localScale.x; } }


    //----------------------------------------------------------------------------------------------
    // Functions
    //----------------------------------------------------------------------------------------------

    // Start
    protected override void Start()
    {
        // Let base element start
        base.Start();

        // Reset sectors to their base position
        ResetSectorsPos();
    }

    // Calculate space this checkpoint takes (width will be that of a sphere with given radius, height long as the flag will take)
    protected override void CalculateExtents()
    {
        maxExtent = RadiusForScaleOne * Scale;
        maxExtentSq = maxExtent * maxExtent;
        extents = new Vector3(maxExtent, maxExtent, maxExtent);
    }


    //----------------------------------------------------------------------------------------------
    // Visual and user interfaces
    //----------------------------------------------------------------------------------------------

    // Do state-dependant animations
    protected override void Update()
    {
        // Only in turning / active state
        if (CrtState == State.Active)
        {
            // Basic rotation animation
            RotateElements(Time.deltaTime * RingsRotateSpeed);
        }

        // Only in disabled state, and if total animation not reached yet
        else if (CrtState == State.Disabled && anim < 1)
        {
            // Get delta time and increase animation percentage
            float deltaTime = Time.deltaTime;
            float newAnim = anim + AnimDissociateTimeInv * deltaTime;

            // If still not at 100%, keep it there
            if (newAnim < 1)
            {
                // Set new % for the animation
                anim = newAnim;
            }
            // Otherwise, level percentage at 100%
            else
            {
                // Recalculate delta time and change state to trigger check
                deltaTime = (1 - anim) / 0.5f;
                anim = 1;
                CrtState = State.Inactive;
                ChangeVisibility(false);
            }

            // Calculate speed effect as a motion speed on top of current speed, but increasing over time linearly (more speed and up as time goes by)
            Vector3 speed;
            if (speedEffect != Vector3.zero)
            {
                speed = speedEffect + speedEffect.normalized * Mathf.Lerp(AnimDissociateSpeedAux, AnimDissociateSpeedAuxMax, anim);
            }
            else
            {
                speed = Vector3.zero;
            }

            // Dissociate in samll ball the indivitual pieces of our sphere (to hide it)
            DissociateSectors(AnimDissociateSpeed * deltaTime, speed * deltaTime);
        }
    }


    //----------------------------------------------------------------------------------------------
    // Collisions / Checkpoint checks
    //----------------------------------------------------------------------------------------------

    // Is this checkpoint usable by the player of the given aircraft?
    public override bool IsUsableBy(PhysTypeSystem physSystemType)
    {
        return physSystemType == PhysTypeSystem.Aircraft;
    }

    // Check states, returns true when state is changed
    public override Collected CheckCollected(PhysSystem[] physSystems, int layerMask = 0)
    {
        // First check (active state)
        if (IsCollected == Collected.TBD)
        {
            // Loop physical systems
            for (int i = 0; ; )
            {
                // Get box
                PhysSystem box = physSystems[i];

                // Aircraft?
                if (box.TypeSystem == PhysTypeSystem.Aircraft)
                {
                    // Distance to that box center must be less than ~5m sides sphere
                    float distThreshold = maxExtent + box.Dimensions.x * 0.5f;
                    Vector3 diffPos = transform.position - box.Position;
                    if (diffPos.sqrMagnitude <= distThreshold * distThreshold)
                    {
                        IsCollected = Collected.Yes;
                        SetCollectedData(box);
                    }
                    break;
                }
                else
                {
                    i++;
                    if (i < physSystems.Length)
                    {
                        box = physSystems[i];
                        continue;
                    } 
                    else
                    {
                        break;
                    }
                }
            }
        }

        // Return result
        return IsCollected;
    }

    // Save the data this checkpoint needs when it is being collected
    public override void SetCollectedData(PhysSystem physSystem)
    {
        speedEffect = physSystem.Velocity;
    }


    //----------------------------------------------------------------------------------------------
    // Visual functions
    //----------------------------------------------------------------------------------------------

    // Set sectors to their initial state
    public void ResetSectorsPos()
    {
        Flag.localPosition = Vector3.zero;
        for (int i = 0; i < 6; i++)
        {
            Sectors[i].localPosition = Vector3.zero;
        }
    }

    // Rotate each element (or not...)
    private void RotateElements(float ang)
    {
        if (ang != AngleRotation)
        {
            AngleRotation = ang;
            Rotation = Quaternion.AngleAxis(ang, Vector3.up);
        }
        Flag.rotation *= Rotation;
        Ring1.rotation *= Rotation;
        Ring2.rotation *= Rotation;
    }

    // Dissociate all sectors in their direction and given dist, plus base movement of gameobject itself,
    // for a more believable effect of "my speed made these sectors go away"
    private void DissociateSectors(float dist, Vector3 vec)
    {
        // Base movement
        Flag.position += vec;

        // Dissociate every sector
        foreach (Transform sector in Sectors)
        {
            sector.localPosition += dist * sector.up;
            sector.position += vec;
        }
    }


    //----------------------------------------------------------------------------------------------
    // State setting functions
    //----------------------------------------------------------------------------------------------

    // Set to next state in the process
    public override void SetNextState(bool reset)
    {
        if (reset)
        {
            CrtState = State.Inactive;
            IsCollected = Collected.TBD;
            anim = 0;
            speedEffect = Vector3.zero;
            ResetSectorsPos();
            ChangeVisibility(false);
        }
        else if (CrtState != State.Disabled)
        {
            CrtState = (State)((int)CrtState + 1);
            anim = 0;
        }
    }

    // Change visibility of this checkpoint
    public override void ChangeVisibility(bool trySetVisible)
    {
        // Force to not visible if editor disabled or active, to avoid incoherences
        trySetVisible &= Visible;

        // Indivual, whole set
        Flag.gameObject.SetActive(trySetVisible);
        foreach (Transform sector in Sectors)
        {
            sector.gameObject.SetActive(trySetVisible);
        }

        // Update current state
        IsVisibleNow = trySetVisible;
    }

    // Set new visible scale, but keep base checkpoint data intact (just change every size data)
    public virtual void SetScale(float scale, bool atRuntime = false)
    {
        // Create vector
        Vector3 localScale = Vector3.one * scale;

        // Set full scale
        Flag.localScale = localScale;

        // Change amg gameobject local scale in all sectors
        foreach (Transform sectorObj in Sectors)
        {
            sectorObj.localScale = localScale;
        }

        // Calculate checkpoint extents after changing, unless at runtime
        if (!atRuntime)
        {
            CalculateExtents();
        }
    }


    //----------------------------------------------------------------------------------------------
}
