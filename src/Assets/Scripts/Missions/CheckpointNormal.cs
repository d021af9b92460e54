using UnityEngine;

/// <summary>
/// Checkpoint to be used for Flyby and Cargo missions.
/// Functions implemented only to be used as a base class, but can be used as-is (no animation, no visual changes).
/// </summary>
public class CheckpointNormal : Checkpoint
{
    //----------------------------------------------------------------------------------------------
    // Constant / Readonly variables
    //----------------------------------------------------------------------------------------------

    // Extent (distance from border) for pieces and collision check (taking into account that pieces have 0.2m backed-in faces,
    // so those are the ones considered when collision check is applied)
    protected const float Indent = 0.2f;

    // Visual constants
    protected const float AnimRotateTimeInv = 1.25f;// Inverse (1/x) of time (in seconds) it takes to finish the rotation animation
    protected const float AnimRotateSpeed = 225; // Speed (in degrees per sec) for the rotation icon from active to final state
    protected const float AnimDissociateTimeInv = 0.5f; // Inverse (1/x) of time (in seconds) it takes to finish the dissociation animation
    protected const float AnimDissociateSpeed = 150; // Speed (in m/s) regulating the distance each element moves in the final state
    protected const float AnimDissociateSpeedAux = 800; // Speed (in m/s) added for the first flag
    protected const float AnimDissociateSpeedAuxMax = 2000; // Speed (in m/s) added in final state

    // Size and collision constants
    public const float SizeForScaleOne = 12; // Length in meters that Checkpoint will have at 1 scale (always the same side, it doesn't mind which one)
    public const float HalfHeightScaleOne = 4; // Distance from ground when cargo stop is being used in 1 scale


    //----------------------------------------------------------------------------------------------
    // References to inspector objects
    //----------------------------------------------------------------------------------------------

    // Visual and vertex data, to be set via inspector because of the animation
    [Space(5)]
    public Transform[] Pieces;


    //----------------------------------------------------------------------------------------------
    // Private fields
    //----------------------------------------------------------------------------------------------

    // Active-to-Final state animation
    protected float anim; // Percentage of animation done (0%-100%)
    protected Vector3 speedEffect; // Last motion speed of the aircraft, to be applied to the elements when final state is reached


    //----------------------------------------------------------------------------------------------
    // Properties
    //----------------------------------------------------------------------------------------------

    // Object Scale (width / depth / height), e.g. 1 = 1m, 10 = 10m, 0.25 = 25cm...
    // Useful at runtime to consider when Active state is used, since current animation can be at any percentage
    // So this is the actual scale that must be considered at all times, never the full scale
    public override float Scale { get { return Pieces[0].localScale.x; } }


    //----------------------------------------------------------------------------------------------
    // Functions
    //----------------------------------------------------------------------------------------------

    // Start
    protected override void Start()
    {
        // Let base element start
        base.Start();

        // Reset pieces to their active base position
        ResetPiecesPos();
    }

    // Calculate space this checkpoint takes (width will be that of a sphere with given radius, height long as the flag will take)
    protected override void CalculateExtents()
    {
        Bounds size = Pieces[0].GetComponent<MeshFilter>().sharedMesh.bounds;
        extents = new Vector3(size.size.x + Indent, size.size.y + Indent, size.extents.z);
        extents *= Scale;
        maxExtent = extents.magnitude;
        maxExtentSq = maxExtent * maxExtent;
    }

    // Destroy necessary elements
    private void OnDestroy()
    {
        Useful.UseMissionsMng.SetCheckpointHighlight(this, false);
    }


    //----------------------------------------------------------------------------------------------
    // Visual and animation
    //----------------------------------------------------------------------------------------------

    // Do state-dependant animations
    protected override void Update()
    {
        // Only in turning / active state
        if (CrtState == State.Active)
        {
            // Only until animation finished
            if (anim < 1)
            {
                // Get delta time and increase animation percentage
                float deltaTime = Time.deltaTime;
                float newAnim = anim + AnimRotateTimeInv * deltaTime;

                // If still not at 100%, keep it there
                if (newAnim < 1)
                {
                    // Set new % for the animation
                    anim = newAnim;
                }
                // Otherwise, level percentage at 100% and this checkpoint finally as NEW
                else
                {
                    // Recalculate delta time and set rotated pieces
                    deltaTime = (1 - anim) / AnimRotateTimeInv;
                    anim = 1;
                    if (IsVisibleNow) {
                        Useful.UseMissionsMng.SetCheckpointHighlight(this, true);
                    }
                }

                // Basic rotation animation
                RotatePieces(AnimRotateSpeed * deltaTime);
            }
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
                deltaTime = (1 - anim) / AnimDissociateTimeInv;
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

            // Dissociate in samll ball the indivitual pieces of our current shape (to hide it)
            DissociatePieces(AnimDissociateSpeed * deltaTime, speed * deltaTime);
        }
    }


    //----------------------------------------------------------------------------------------------
    // Collisions / Checkpoint checks
    //----------------------------------------------------------------------------------------------

    // Is this checkpoint usable by the player of the given aircraft?
    public override bool IsUsableBy(PhysTypeSystem physSystemType)
    {
        return physSystemType == PhysTypeSystem.Aircraft || physSystemType == PhysTypeSystem.Vehicle;
    }

    // Save the data this checkpoint needs when it is being collected
    public override void SetCollectedData(PhysSystem physSystem)
    {
        speedEffect = transform.InverseTransformVector(physSystem.Velocity);
    }


    //----------------------------------------------------------------------------------------------
    // Visual functions
    //----------------------------------------------------------------------------------------------

    // Set pieces back to their initial state, plus half-phased values if necessary
    public void ResetPiecesPos(bool activePos = false)
    {
        // Setting pieces on their base position (full flat box)
        int nd = 0;
        for (int j = -1; j <= 1; j += 2)
        {
            for (int k = -1; k <= 1; k += 2)
            {
                Pieces[nd].localPosition = Vector3.right * j * (extents.x * 0.5f) + Vector3.up * k * (extents.y * 0.5f);
                Pieces[nd].localEulerAngles = new Vector3((k + 1) * 90, (j + 1) * 90, 0); // Special case, because 360 is the same as zero
                nd++;
            }
        }

        // Rotate to the active position if requested
        if (activePos)
        {
            RotatePieces(180);
        }
    }

    // Rotate each element (or not...)
    private void RotatePieces(float ang)
    {
        // Useful vectors
        Vector3 up = transform.up;

        // Rotate each piece to be ordered in a box
        int nd = 0;
        for (int j = -1; j <= 1; j += 2)
        {
            for (int k = -1; k <= 1; k += 2)
            {
                Transform rom = Pieces[nd];
                Vector3 pos = rom.position;
                rom.RotateAround(pos, up, ang * j);
                rom.RotateAround(pos, rom.right, ang * (k * j));
                nd++;
            }
        }
    }

    // Dissociate pieces in their base directions and given dist, plus base movement of gameobject itself,
    // for a more believable effect of "my speed made these pieces go away"
    private void DissociatePieces(float dist, Vector3 vec)
    {
        int np = 0;
        for (int j = -1; j <= 1; j += 2)
        {
            for (int k = -1; k <= 1; k += 2)
            {
                Transform rom = Pieces[np];
                Vector3 locPos = rom.localPosition;
                locPos += dist * (Vector3.up * k + Vector3.right * j) + vec;
                rom.localPosition = locPos;
                np++;
            }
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
            ResetPiecesPos();
            ChangeVisibility(false);
        }
        else if (CrtState != State.Disabled)
        {
            CrtState = (State)((int)CrtState + 1);
            if (CrtState == State.Disabled) {
                Useful.UseMissionsMng.SetCheckpointHighlight(this, false);
            }
            anim = 0;
        }
    }

    // Change visibility of this checkpoint
    public override void ChangeVisibility(bool trySetVisible)
    {
        // Show / hide bottom ring
        if (transform.childCount > 4)
        {
            Transform tr = transform.FindChild(Checkpoint.MarkerObjName);
            // Some checkpoints may not have a ring
            if (tr != null) {
                tr.gameObject.SetActive(trySetVisible);
            }
        }

        // Force to not visible if editor disabled or active, to avoid incoherences
        trySetVisible &= Visible;

        // Indivual, whole set
        foreach (Transform tr in Pieces)
        {
            tr.GetComponent<Renderer>().enabled = trySetVisible;
        }

        // Update current state
        IsVisibleNow = trySetVisible;
    }


    //----------------------------------------------------------------------------------------------
    // Special dynamic creation as an object
    //----------------------------------------------------------------------------------------------

    // Create this specific checkpoint and place it on the world
    public static CheckpointNormal Create(int id, Vector3 position, Quaternion rotation, Checkpoint prevCheckpoint, Mission mission, float scale, MissionsManager manager = null)
    {
        // Choose which manager to use
        bool runtime;
        if (manager == null)
        {
            manager = mission.MissionsMng;
            runtime = true;
        }
        else
        {
            runtime = false;
        }

        // Create object
        GameObject prefab = manager.PrefabCheckpointNormal;
        GameObject newCheckpoint = (GameObject)GameObject.Instantiate(prefab, position, rotation);
        newCheckpoint.name = "Cp" + CheckType.Normal.ToString() + id.ToString("00");
        newCheckpoint.transform.parent = mission.transform;

        // Get component
        CheckpointNormal checkpoint = newCheckpoint.GetComponent<CheckpointNormal>();
        checkpoint.Id = id;
        checkpoint.TypeCheckpoint = CheckType.Normal;
        checkpoint.Previous = prevCheckpoint; // May get overwritten due to missions format

        // Change scale and extents if at runtime
        checkpoint.SetScale(scale, runtime);

        // Return it
        return checkpoint;
    }

    // Set new visible scale, but keep base checkpoint data intact (just change every size data)
    public virtual void SetScale(float scale, bool atRuntime = false)
    {
        // Change amg gameobject local scale in all sectors
        foreach (Transform pieceObj in Pieces)
        {
            pieceObj.localScale = new Vector3(scale, scale, scale);
        }

        // Calculate checkpoint extents after changing, unless at runtime
        if (!atRuntime)
        {
            CalculateExtents();
            ResetPiecesPos(true);
        }
    }


    //----------------------------------------------------------------------------------------------
}
