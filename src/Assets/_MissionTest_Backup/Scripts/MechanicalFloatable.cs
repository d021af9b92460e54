/*
 * Extends Floatable by showing the waterline mask only while the follow camera is inside
 * AreaInside, and by adding each flood door's sink rate while that interior door is open.
 */
using System;
using UnityEngine;

public class MechanicalFloatable : Floatable
{
    [Space(5f)]
    public FloodDoor[] FloodDoors;
    public Useful.Area AreaInside;
    protected Interior interior;
    protected float timerChecks;
    protected float timerWaterline;
    protected float TimeCheck = 1.5f;
    protected float TimeWaterline = 0.2f;

    protected override void Awake()
    {
        base.Awake();
        interior = GetComponent<Interior>();
    }

    /// <summary>
    /// The camera check runs at most once per TimeWaterline seconds; the base refresh runs every
    /// call.
    /// </summary>
    protected override void RefreshWaterlineMask(float dt)
    {
        if (timerWaterline <= 0)
        {
            Vector3 camPos = Useful.UseFollowCams.transform.position;
            WaterlineMask.gameObject.SetActive(AreaInside.CheckInside(camPos));
            timerWaterline = TimeWaterline;
        }
        else
        {
            timerWaterline -= dt;
        }

        base.RefreshWaterlineMask(dt);
    }

    /// <summary>
    /// The sign of SinkRate records whether a door's rate is already counted. On opening, a
    /// positive rate is added and stored negated; on closing, it is restored and subtracted,
    /// clamped at 0. Example: rate 0.3 takes additionalSinkRate from 0 to 0.3 and back to 0. The
    /// struct is a copy, so it is written back into the array.
    /// </summary>
    protected void SinkWhenFloodDoorsOpen()
    {
        if (interior == null)
        {
            return;
        }
        for (int i = 0; i < FloodDoors.Length; i++)
        {
            FloodDoor floodDoor = FloodDoors[i];
            Interior.DoorOperation doorOp = interior.DoorsOperations[floodDoor.IdxDoor];
            if (floodDoor.SinkRate > 0) // Positive means it only have sinking effect when opening the door, not closing
            {
                if (doorOp.IsOpenOrOpening)
                {
                    additionalSinkRate += floodDoor.SinkRate;
                    floodDoor.SinkRate = -floodDoor.SinkRate;
                    FloodDoors[i] = floodDoor;
                }
            }
            else
            {
                if (doorOp.IsClosedOrClosing)
                {
                    floodDoor.SinkRate = -floodDoor.SinkRate;
                    additionalSinkRate = Mathf.Max(0, additionalSinkRate - floodDoor.SinkRate);
                    FloodDoors[i] = floodDoor;
                }
            }
        }
    }

    [Serializable]
    public struct FloodDoor
    {
        public int IdxDoor;
        public float SinkRate;
    }
}
