/*
 * Keeps every mission checkpoint at the aircraft's current height, but never below a clearance
 * measured once above the ground. The mission ends as a success once the aircraft is almost
 * stopped near the ground. The first aircraft-type controllable is taken as the aircraft, and
 * StationaryLayers selects what counts as ground.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModCheckpointsGlide : ModMission 
{	
	public LayerMask StationaryLayers;

	private Mission mission;
	private AircraftPhysics aircraft;
	private List<GlideCheckpoint> glideCps;
	private int layersMask;
	
	#region Mission Handling
	
	public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo) 
	{
		this.mission = mission;
		aircraft = mission.GetControllableOfPhysType(PhysTypeSystem.Aircraft).PhysSystem as AircraftPhysics;
		glideCps = new List<GlideCheckpoint>(mission.AllCheckpoints.Count);
		foreach (Checkpoint cp in mission.AllCheckpoints)
		{
			glideCps.Add(new GlideCheckpoint(cp));
		}
		layersMask = StationaryLayers.value;
	}
	
	#endregion

	private void Update()
	{
		// Ground distance below 1.5 and forward speed below 1 count as landed; disabling the
		// component makes this report only once.
		if (aircraft.GroundDist < 1.5f && aircraft.ForwardSpeed < 1)
		{
			mission.MissionsMng.OnMissionOver(true, "Landed safely.", true, false);
			enabled = false;
		}
		else
		{
			// The aircraft position is converted with ConvertToWorldCont before its y is used as
			// each checkpoint's local Y.
			float myHeight = Useful.UseWorldContainer.ConvertToWorldCont(aircraft.Position).y;
			for (int i = glideCps.Count - 1; i >= 0; --i)
			{
				if (!glideCps[i].Update(myHeight, layersMask))
				{
					glideCps.RemoveAt(i);
				}
			}
		}
	}
	
	private sealed class GlideCheckpoint 
	{
		/// <summary>
		/// Both the cast's start height above the origin and its maximum length.
		/// </summary>
		private const float VerticalDist = 5000f;

		public Checkpoint Checkpoint;
		/// <summary>
		/// -1 means not yet measured; it is measured on the first visible frame and kept after
		/// that.
		/// </summary>
		public float MinHeight;
		
		public GlideCheckpoint(Checkpoint checkpoint)
		{
			Checkpoint = checkpoint;
			MinHeight = -1;
		}
		
		public bool Update(float y, int layersMask)
		{
			if (Checkpoint.CrtState == global::Checkpoint.State.Disabled)
			{
				return false;
			}
			if (Checkpoint.IsVisibleNow)
			{
				if (MinHeight < 0)
				{
					float originY = Useful.UseOriginY;
					Vector3 cpPos = Checkpoint.transform.position;
					cpPos.y = originY + VerticalDist;
					RaycastHit hit;
					// Casts a sphere the size of the checkpoint's extent down onto the stationary
					// layers, ignoring triggers; e.g. a hit 120 above the origin with extent 10
					// gives 130, and no hit gives 0.
					if (Physics.SphereCast(cpPos, Checkpoint.MaxExtent, Vector3.down, out hit, VerticalDist, layersMask, QueryTriggerInteraction.Ignore))
					{
						MinHeight = Mathf.Max(0, hit.point.y - originY + Checkpoint.MaxExtent);
					}
					else
					{
						MinHeight = 0;
					}
				}
				
				// Follows the aircraft's height but never drops below the measured clearance.
				Useful.ChangeTransformLocalPos(Checkpoint.transform, Useful.ElemName.Y, 
					new []{ Mathf.Max(MinHeight, y)});
			}
			return true;
		}
	}
}
