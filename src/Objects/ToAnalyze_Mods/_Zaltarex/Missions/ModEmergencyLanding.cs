/*
 * Each frame publishes the horizontal distance from an aircraft to a destination checkpoint as
 * Param01Mission. The mod data lists the aircraft's object id first and the checkpoint id second.
 */
using UnityEngine;

public class ModEmergencyLanding : ModMission 
{	
	private Mission mission;
	private AircraftPhysics aircraft;
	private Checkpoint destCheckpoint;

	#region Mission Handling
	
	public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo) 
	{
		int idMissionParam = mo.FindParam(Mission.MsTypeParam.ModMissionData);
		if (idMissionParam >= 0)
		{
			this.mission = mission;
			
			Mission.MsParam mainMissionData = mo.Params[idMissionParam];
			int[] ids = mainMissionData.ParseMultipleIntValues(null);
			aircraft = mission.GetComponentOfMissionObject<AircraftPhysics>(ids[0]);
			destCheckpoint = mission.GetCheckpoint(ids[1]);
		}
		else
		{
			enabled = false;
		}
	}
	#endregion

	private void Update()
	{	
		Vector3 toDest = destCheckpoint.transform.position - aircraft.Position;
		// Zeroing y keeps only the ground-plane distance, e.g. an offset of (30, 50, 40) gives 50.
		toDest.y = 0;
		mission.MissionsMng.Param01Mission = toDest.magnitude;
	}
}
