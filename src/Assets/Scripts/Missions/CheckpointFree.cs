using UnityEngine;

/// <summary>
/// Flag that lets you fly through it by height, so it stays window-relative at all times.
/// It can be collected only if above its height and in the vertical width of the flag.
/// </summary>
public class CheckpointFree : CheckpointFlag
{
    //----------------------------------------------------------------------------------------------
    // Public fields
    //----------------------------------------------------------------------------------------------

    // Lowest height this flag can have (at least relatively to base height)
    public float MinLocalSpaceY; // In meter, readonly after load from Mission JSON file


    //----------------------------------------------------------------------------------------------
    // Helper Properties
    //----------------------------------------------------------------------------------------------

    // Lowest height this flag can have in world space
    public float MinWorldSpaceY
    {
        get
        {
            return MinLocalSpaceY + (transform.position.y - transform.localPosition.y);
        }
    }


    //----------------------------------------------------------------------------------------------
    // Collisions / Checkpoint checks
    //----------------------------------------------------------------------------------------------

    // Check states, returns true when state is changed
    public override Collected CheckCollected(PhysSystem[] physSystems, int layerMask = 0)
    {
        // First check (active state)
        if (IsCollected == Collected.TBD && Time.deltaTime > 0)
        {
            // Loop physical systems
            for (int i = 0; ; )
            {
                // Get box
                PhysSystem box = physSystems[i];

                // Aircraft?
                if (box.TypeSystem == PhysTypeSystem.Aircraft)
                {
                    // Useful short vectors
                    Vector3 boxPos = box.Position;
                    Vector3 localPos = Useful.GetPlanarVector(transform.position - boxPos);

                    // Distance to that box center must be less than XYZ extents of checkpoint (that in this particular case will be just circle extent at X=Z)
                    float distThreshold = maxExtent + maxExtent + box.Dimensions.x * 0.5f;
                    float sqDist = localPos.sqrMagnitude;
                    if (sqDist <= distThreshold * distThreshold)
                    {
                        IsCollected = Collected.Yes;
                        SetCollectedData(box);
                    }

                    // Move with speed dependant on falling speed, but never above fixed height
                    else
                    {
                        // Useful shorter vectors and values
                        AircraftPhysics plane = box as AircraftPhysics;
                        Vector3 values = plane.VeloNorm;
                        float horizontalDot = Vector3.Dot(values, plane.FlatForward);

                        // Smooth movement towards the target height
                        float finalHeight = horizontalDot > 0.01f ? (values.y * localPos.magnitude) / horizontalDot : 0f;
                        float newHeight = Mathf.Lerp(transform.position.y, Mathf.Max(MinWorldSpaceY, boxPos.y + finalHeight), 0.1f);
                        Useful.ChangeTransformPos(transform, Useful.ElemName.Y, newHeight);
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


    //----------------------------------------------------------------------------------------------
    // Visual and user interfaces
    //----------------------------------------------------------------------------------------------

    // State-dependant visible-only-when-active property
    public override void ChangeVisibility(bool trySetVisible)
    {
        if (!trySetVisible || CrtState == State.Active)
        {
            base.ChangeVisibility(trySetVisible);
        }
    }


    //----------------------------------------------------------------------------------------------
    // Special dynamic creation as an object
    //----------------------------------------------------------------------------------------------

    // Create this specific checkpoint and place it on the world
    public static CheckpointFree Create(int id, Vector3 position, Quaternion rotation, Checkpoint prevCheckpoint, Mission mission, float scale, MissionsManager manager = null)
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
        GameObject prefab = manager.PrefabCheckpointFree;
        GameObject newCheckpoint = (GameObject)GameObject.Instantiate(prefab, position, rotation);
        newCheckpoint.name = "Cp" + CheckType.Free.ToString() + id.ToString("00");
        newCheckpoint.transform.parent = mission.transform;

        // Get component
        CheckpointFree checkpoint = newCheckpoint.GetComponent<CheckpointFree>();
        checkpoint.Id = id;
        checkpoint.TypeCheckpoint = CheckType.Free;
        checkpoint.Previous = prevCheckpoint; // May get overwritten due to missions format

        // Change scale and extents if at runtime
        checkpoint.SetScale(scale, runtime);
        checkpoint.MinLocalSpaceY = newCheckpoint.transform.localPosition.y; // Appropriately set at runtime

        // Return it
        return checkpoint;
    }


    //----------------------------------------------------------------------------------------------
}
