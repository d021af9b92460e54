using UnityEngine;

/// <summary>
/// Checkpoint to be used for Landing missions.
/// </summary>
public sealed class CheckpointLanding : Checkpoint
{
    //----------------------------------------------------------------------------------------------
    // Variables
    //----------------------------------------------------------------------------------------------

    // Visual props
    public const float HeightFromGroundScaleOne = 0.35f;
    private const float DissociateHeight = 200;
    private const float DissociateMinSpeed = 1;
    private const float DissociateMaxSpeed = 1000;
    private const float CargoTriggerMinHeight = 20;
    private const float CustomMessageTime = 40f;

    // References to inspector objects
    [Space(5)]
    public Transform[] Corners; // Corners of the landing pad (4, order not important)
    public PhysTypeSystem RestrictedTo = PhysTypeSystem.Aircraft; // Who can land here?
    public bool GroundOnly; // Restrict landing to ground only? If false and InWater is used, any water body is allowed, otherwise only the ocean is allowed
    [Space(5)]
    public float MaxSpeedToCollect = DissociateMinSpeed; // Max speed to collect this checkpoint (ignored unless full stop is not required)

    // Focus on this position instead of this object's (e.g. when landing on a moving object)
    [Space(5)]
    public Transform FocalTransform;
    public override Transform FocalTrans { get { return FocalTransform; } }

    // Message displayed when this is the current checkpoint or right after reaching it (only T target)
    [Space(5)]
    [TextArea(1, 3)]
    public string MessageBefore;
    [TextArea(1, 3)]
    public string MessageAfter;


    //----------------------------------------------------------------------------------------------
    // Properties
    //----------------------------------------------------------------------------------------------

    // Object Scale (width / depth / height), e.g. 1 = 1m, 10 = 10m, 0.25 = 25cm...
    public override float Scale { get { return Corners[0].localScale.x; } }

    // Is this requiring a full stop or not?
    public bool StopToCollect { get { return MaxSpeedToCollect <= DissociateMinSpeed; } }


    //----------------------------------------------------------------------------------------------
    // Functions
    //----------------------------------------------------------------------------------------------

    // Start
    protected override void Start()
    {
        // If None was given, Aircraft takes its place, since it's the default type
        if (RestrictedTo == PhysTypeSystem.None)
        {
            RestrictedTo = PhysTypeSystem.Aircraft;
        }

        // Let base element start
        base.Start();

        // Add this for cargo items checkpoint detection
        if (RestrictedTo == PhysTypeSystem.CargoItem)
        {
            BoxCollider box = gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(extents.x * 2, Mathf.Max(CargoTriggerMinHeight, extents.x * 0.5f), extents.z * 2);
        }
    }

    // Calculate space this checkpoint takes (width will be that of a sphere with given radius, height long as the flag will take)
    protected override void CalculateExtents()
    {
        // Useful shorter vectors
        Bounds size = Corners[0].GetComponent<MeshFilter>().sharedMesh.bounds;
        float dimY = size.size.y;
        float dimXZ = size.size.x;

        // Calculate effective extents
        float diffX = Mathf.Abs(Corners[1].localPosition.x - Corners[0].localPosition.x);
        float diffZ = Mathf.Abs(Corners[0].localPosition.z - Corners[2].localPosition.z);
        extents = new Vector3(diffX + (Scale * dimY), 0, diffZ + (Scale * dimXZ));
        extents *= 0.5f;

        // Max magnitude
        maxExtent = extents.magnitude;
        maxExtentSq = maxExtent * maxExtent;
    }


    //----------------------------------------------------------------------------------------------
    // Visual and animation
    //----------------------------------------------------------------------------------------------

    // State-dependant animation
    protected override void Update()
    {
        // Animation to go up and disappear
        if (CrtState == State.Disabled)
        {
            // Check current height
            float localY = Corners[0].localPosition.y;
            if (localY >= DissociateHeight)
            {
                CrtState = State.Inactive;
                ChangeVisibility(false);
            }

            // Move vertically
            else
            {
                // Animation taken from CheckpointFlag class
                float t = (localY / DissociateHeight);
                float frameSpeed = Mathf.Lerp(DissociateMinSpeed, DissociateMaxSpeed, t);
                float newY = localY + frameSpeed * Time.deltaTime;
                foreach (Transform tr in Corners)
                {
                    Useful.ChangeTransformLocalPos(tr, Useful.ElemName.Y, (newY));
                }
                Useful.ChangeTransformLocalPos(FocalTransform, Useful.ElemName.Y, (newY));
            }
        }
    }


    //----------------------------------------------------------------------------------------------
    // Collisions / Checkpoint checks
    //----------------------------------------------------------------------------------------------

    // Is this checkpoint usable by the player of the given aircraft?
    public override bool IsUsableBy(PhysTypeSystem physSystemType)
    {
        return (physSystemType & RestrictedTo) != PhysTypeSystem.None;
    }

    // Check states, returns true when state is changed
    public override Collected CheckCollected(PhysSystem[] physSystems, int layerMask)
    {
        // First check (active state)
        PhysSystem system = physSystems[0];
        if (IsCollected == Collected.TBD && IsUsableBy(system.TypeSystem))
        {
            // Check distance relative to the plane, using a progressively updated Wing extents variable instead of a dupled dimensions vector
            Vector3 sysPos = system.Position;
            Vector3 localPos = transform.position;
            Vector3 dir = transform.forward;

            // First part of check: check distance from plane nose and tail in that direction
            float dotProdRunway = Vector3.Dot(sysPos + (system.Forward * system.Dimensions.z) - localPos, dir);
            float dotSing = Mathf.Sign(dotProdRunway);
            bool withinZ;
            if (dotProdRunway * dotSing > extents.z)
            {
                dotProdRunway = extents.z * dotSing;
                withinZ = (Mathf.Abs(Vector3.Dot(sysPos - localPos, dir)) <= extents.z);
            }
            else
            {
                withinZ = true;
            }

            // Second part: check within width
            if (withinZ)
            {
                // Additional premise: in very low vertical speed and altitude (less than 1.5m, depending on the object)
                float alt, altMax;
                if (system.TypeSystem == PhysTypeSystem.Aircraft)
                {
                    alt = system.GroundDist;
                    altMax = 1.5f; // Fixed altitude for aircraft
                }
                else
                {
                    alt = sysPos.y - localPos.y;
                    altMax = Mathf.Clamp(maxExtent * 0.5f, 1.5f, 10); ; // Arbitrary maximum value, scales with landing pad size if applicable
                }
                if (alt < altMax && alt > -altMax)
                {
                    // Strict requirements of Landing Pad: stop the object near the landing pad (by default, full stop - no move)
                    if (Mathf.Abs(system.FwdAndBackSpeed) < MaxSpeedToCollect)
                    {
                        float dotProdWidth = Mathf.Abs(Vector3.Dot(sysPos - localPos, transform.right));
                        if (dotProdWidth <= extents.x)
                        {
                            IsCollected = Collected.Yes;
                        }
                    }

                    // Change mesh to show contemplating string, per object which can be rotated
                    if (FocalTransform.childCount > 0)
                    {
                        Transform tr = FocalTransform.GetChild(0);
                        if (tr != null)
                        {
                            MeshFilter mesh = tr.GetComponent<MeshFilter>();
                            if (mesh != null && mesh.sharedMesh != null)
                            {
                                MeshFilter sub = tr.FindChild("Text").GetComponent<MeshFilter>();
                                if (sub != null)
                                {
                                    sub.sharedMesh = mesh.sharedMesh;
                                    mesh.sharedMesh = null;
                                }
                            }
                        }
                    }
                }
            }

            // Change text position and rotation so it stays within this landing pad, with aircraft nose dimensions
            if (RestrictedTo != PhysTypeSystem.Person)
            {
                FocalTransform.position = localPos + (dir * dotProdRunway);
            }
        }

        // Return result
        return IsCollected;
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
            ResetCorners();
            ChangeVisibility(false);
        }
        else if (CrtState != State.Disabled)
        {
            CrtState = (State)((int)CrtState + 1);
        }
    }

    // Change visibility of this checkpoint
    public override void ChangeVisibility(bool trySetVisible)
    {
        // Update current state
        IsVisibleNow = trySetVisible;

        // Show / hide text string
        if (FocalTransform.childCount > 0)
        {
            Transform tr = FocalTransform.GetChild(0);
            if (tr != null)
            {
                tr.gameObject.SetActive(trySetVisible);
            }
        }

        // Force to not visible if editor disabled or active, to avoid incoherences
        trySetVisible &= Visible;

        // Indivual, whole set
        foreach (Transform tr in Corners)
        {
            tr.GetComponent<Renderer>().enabled = trySetVisible;
        }
    }

    // Get current message with optional seconds to remain (body size depends on these)
    public override float GetMessageText(bool after, out string title, out string msg)
    {
        // If after only, use string and seconds given
        string text = after ? MessageAfter : MessageBefore;
        if (!string.IsNullOrEmpty(text))
        {
            string[] data = text.Split(Useful.SeparatorSemicolon, System.StringSplitOptions.RemoveEmptyEntries);
            if (data.Length > 0)
            {
                title = data[0];
                msg = data.Length > 1 ? data[1] : null;

                if (data.Length > 2)
                {
                    return Useful.TryParseFloat(data[2]);
                }
                else
                {
                    return CustomMessageTime;
                }
            }
        }

        // Otherwise go for the specific landing event
        if (!GroundOnly)
        {
            if (!after)
            {
                title = "PREPARE FOR LANDING";
                msg = StopToCollect ? "Land and stop on the runway." : "Land and slow down on the runway.";
                return DissociateMaxSpeed;
            }
            else
            {
                title = msg = null;
                return 0;
            }
        }
        else
        {
            return base.GetMessageText(after, out title, out msg);
        }
    }


    //----------------------------------------------------------------------------------------------
    // Extra visual functions
    //----------------------------------------------------------------------------------------------

    // Set corners back to their base position and rotation
    private void ResetCorners()
    {
        foreach (Transform corner in Corners)
        {
            Useful.ChangeTransformLocalPos(corner, Useful.ElemName.Y, 0f);
        }
        FocalTransform.position = transform.position;
    }


    //----------------------------------------------------------------------------------------------
    // Triggers (used for cargo items)
    //----------------------------------------------------------------------------------------------

    // Collide with item
    private void OnTriggerEnter(Collider collider)
    {
        if (collider.gameObject.layer == Useful.CargoItemsLayer)
        {
            IsCollected = Collected.Yes;
        }
    }


    //----------------------------------------------------------------------------------------------
    // Special dynamic creation as an object
    //----------------------------------------------------------------------------------------------

    // Create this specific checkpoint and place it on the world
    public static CheckpointLanding Create(int id, Vector3 position, Quaternion rotation, Checkpoint prevCheckpoint, Mission mission, float scale, MissionsManager manager = null)
    {
        // If no manager is specified, get from mission (since all windows are initialized in the same prefab)
        if (manager == null)
        {
            manager = mission.MissionsMng;
        }

        // Create object
        GameObject newCheckpoint = (GameObject)GameObject.Instantiate(manager.PrefabCheckpointLanding, position, rotation);
        newCheckpoint.name = "Cp" + CheckType.Landing.ToString() + id.ToString("00");
        newCheckpoint.transform.parent = mission.transform;

        // Get component
        CheckpointLanding checkpoint = newCheckpoint.GetComponent<CheckpointLanding>();
        checkpoint.Id = id;
        checkpoint.TypeCheckpoint = CheckType.Landing;
        checkpoint.Previous = prevCheckpoint; // May get overwritten due to missions format

        // Change scale and height
        checkpoint.SetScale(scale, true);

        // Return it
        return checkpoint;
    }


    //----------------------------------------------------------------------------------------------
    // Corner set functions
    //----------------------------------------------------------------------------------------------

    // Get and set width (as X distance between corners 0 and 1)
    public float GetWidth()
    {
        return Corners[1].localPosition.x - Corners[0].localPosition.x;
    }
    public void SetWidth(float width)
    {
        float offset = width * 0.5f;
        Useful.ChangeTransformLocalPos(Corners[0], Useful.ElemName.X, -offset);
        Useful.ChangeTransformLocalPos(Corners[1], Useful.ElemName.X, offset);
        Useful.ChangeTransformLocalPos(Corners[2], Useful.ElemName.X, -offset);
        Useful.ChangeTransformLocalPos(Corners[3], Useful.ElemName.X, offset);
    }

    // Get and set length (as Z distance between corners 0 and 2)
    public float GetLength()
    {
        return Corners[0].localPosition.z - Corners[2].localPosition.z;
    }
    public void SetLength(float length)
    {
        float offset = length * 0.5f;
        Useful.ChangeTransformLocalPos(Corners[0], Useful.ElemName.Z, offset);
        Useful.ChangeTransformLocalPos(Corners[1], Useful.ElemName.Z, offset);
        Useful.ChangeTransformLocalPos(Corners[2], Useful.ElemName.Z, -offset);
        Useful.ChangeTransformLocalPos(Corners[3], Useful.ElemName.Z, -offset);
    }

    // Set new visible scale, but keep base checkpoint data intact (just change every size data)
    public void SetScale(float scale, bool newOne = false)
    {
        // Set new height whle keeping same distance from previous scale
        float height = (scale - (newOne ? 0f : Scale)) * HeightFromGroundScaleOne;

        // Change amg gameobject local scale in all corners and position
        foreach (Transform cornerObj in Corners)
        {
            cornerObj.localScale = Vector3.one * scale;
        }

        // Change stop pieces and main pvc height depending on ground distance (to avoid horrible clipping)
        Useful.ChangeTransformPos(transform, Useful.ElemName.Y, transform.position.y + height);
    }


    //----------------------------------------------------------------------------------------------
}
