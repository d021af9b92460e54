using UnityEngine;

/// <summary>
/// Checkpoint to be used almost exclusively for Landing missions, but can be universal by collecting data.
/// The trigger phases depend on the given state, and their collider bounds are always overriden since there's nothing to collide with (no visual info).
/// </summary>
public class CheckpointTrigger : Checkpoint
{
    //----------------------------------------------------------------------------------------------
    // Public enum
    //----------------------------------------------------------------------------------------------

    // Value that represents when this checkpoint is activated
    public enum TriggerType
    {
        // Must be zero everywhere
        None = 0,

        // Alight
        LandedAnywhere = 1, // When an aircraft is on the ground (about 1.5m from ground), stopped horizontally (less than 1 m/s)
        LandedWater = 2, // When on the water with less forward speed than 10 m/s

        // Person
        BoardAircraft = 10, // When a person player enters an aircraft
        BoardVehicle = 11, // When a person player enters a vehicle

        LoadedAircraft = 20, // When a person player takes a passenger onboard an aircraft
        LoadedVehicle = 21, // When a person player takes a passenger onboard a ground vehicle
        UnloadedAircraft = 22, // When a person player drops a passenger onboard an aircraft
        UnloadedVehicle = 23, // When a person player drops a passenger onboard a ground vehicle

        // External
        External = 200, // When an external script signals a positive / negative event
        ExternalReached = 201, // Set only for the last checkpoint
        ExternalMissed = 202, // Set only for the last checkpoint

        // Reserved
        MapMarker = 255, // Used only when Visible is true, this checkpoint is not a trigger but simply a marker
    }


    //----------------------------------------------------------------------------------------------
    // Public Fields
    //----------------------------------------------------------------------------------------------

    // Trigger type
    public TriggerType Trigger;


    //----------------------------------------------------------------------------------------------
    // Properties
    //----------------------------------------------------------------------------------------------

    // Scale doesn't exist in this checkpoint, always 1
    public override float Scale { get { return 1; } }

    // Used naturally for these checkpoints, even when visible. The ones that are not silent will show special options with a message / sound / whatever
    public override bool IsSilent
    {
        get
        {
            return (Trigger != TriggerType.BoardAircraft && Trigger != TriggerType.BoardVehicle && !Visible);
        }
    }


    //----------------------------------------------------------------------------------------------
    // Functions
    //----------------------------------------------------------------------------------------------

    // Calculate space this checkpoint takes (not width nor height, but rather extremums)
    protected override void CalculateExtents()
    {
        extents = Vector3.one;
        maxExtent = maxExtentSq = 1;
    }


    //----------------------------------------------------------------------------------------------
    // Visual and user interfaces
    //----------------------------------------------------------------------------------------------

    // Do state-dependant animations - visually this doesn't have animation at all, skip it quickly
    protected override void Update()
    {
        // Nothing, skip
    }


    //----------------------------------------------------------------------------------------------
    // Collisions / Checkpoint checks
    //----------------------------------------------------------------------------------------------

    // Is this checkpoint usable by the player of the given aircraft? Always true since it doesn't require any restrictions per se
    public override bool IsUsableBy(PhysTypeSystem physSystemType)
    {
        return true;
    }

    // Check states, returns true when state is changed
    public override Collected CheckCollected(PhysSystem[] physSystems, int layerMask)
    {
        // First check (active state)
        if (IsCollected == Collected.TBD)
        {
            PhysSystem physSys = physSystems[0];
            if (Trigger == TriggerType.LandedAnywhere)
            {
                for (int i = 0; ; )
                {
                    // Aircraft?
                    if (physSys.TypeSystem == PhysTypeSystem.Aircraft)
                    {
                        if (physSys.GroundDist < 1.5f && physSys.ForwardSpeed < 1)
                        {
                            IsCollected = Collected.Yes;
                        }
                        break;
                    }
                    else
                    {
                        i++;
                        if (i < physSystems.Length)
                        {
                            physSys = physSystems[i];
                            continue;
                        } 
                        else
                        {
                            break;
                        }
                    }
                }
            }
            else if (Trigger == TriggerType.LandedWater)
            {
                for (int i = 0; ; )
                {
                    // Aircraft?
                    if (physSys.TypeSystem == PhysTypeSystem.Aircraft)
                    {
                        if (physSys.InWater && physSys.ForwardSpeed < 10)
                        {
                            IsCollected = Collected.Yes;
                        }
                        break;
                    }
                    else
                    {
                        i++;
                        if (i < physSystems.Length)
                        {
                            physSys = physSystems[i];
                            continue;
                        } 
                        else
                        {
                            break;
                        }
                    }
                }
            }
            else if (Trigger == TriggerType.BoardAircraft)
            {
                if (physSys.TypeSystem == PhysTypeSystem.Aircraft)
                {
                    IsCollected = Collected.Yes;
                }
            }
            else if (Trigger == TriggerType.BoardVehicle)
            {
                if (physSys.TypeSystem == PhysTypeSystem.Vehicle)
                {
                    IsCollected = Collected.Yes;
                }
            }
            else if (Trigger == TriggerType.UnloadedVehicle)
            {
                // Only after the passenger left the vehicle, no need to handle the seat checks
                if (physSys.TypeSystem == PhysTypeSystem.Vehicle)
                {
                    // Cargo bay?
                    CargoBay bay = physSys.GetComponent<CargoBay>();
                    if (bay != null)
                    {
                        // Check cargo count
                        if (bay.Items.Count == 0)
                        {
                            IsCollected = Collected.Yes;
                        }
                    }

                    // Otherwise, no cargo bay: not collected
                    else
                    {
                        IsCollected = Collected.No;
                    }
                }
            }
            else if (Trigger == TriggerType.ExternalReached)
            {
                IsCollected = Collected.Yes;
            }
            else if (Trigger == TriggerType.ExternalMissed)
            {
                IsCollected = Collected.No;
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
        }
        else if (CrtState != State.Disabled)
        {
            CrtState = (State)((int)CrtState + 1);
        }
    }

    // Change visibility of this checkpoint
    public override void ChangeVisibility(bool trySetVisible)
    {
        if (!IsSilent)
        {
            // Update current state
            IsVisibleNow = trySetVisible;
        }
    }

    // Get current message with optional seconds to remain (body size depends on these)
    public override float GetMessageText(bool after, out string title, out string msg)
    {
        if (Trigger == TriggerType.LandedAnywhere)
        {
            if (!after)
            {
                title = "PREPARE FOR LANDING";
                msg = "Land anywhere and stop.";
                return 1000;
            }
            else
            {
                title = "LANDING SUCCESSFUL!";
                msg = "Landed safely.";
                return 20;
            }
        }
        else if (Trigger == TriggerType.LandedWater)
        {
            if (!after)
            {
                title = "PREPARE FOR WATER LANDING";
                msg = "Slow down to below regular landing speed, then perform an emergency landing on water.";
                return 1000;
            }
            else
            {
                title = "LANDING SUCCESSFUL!";
                msg = "Landed safely.";
                return 20;
            }
        }
        else
        {
            return base.GetMessageText(after, out title, out msg);
        }
    }


    //----------------------------------------------------------------------------------------------
}
