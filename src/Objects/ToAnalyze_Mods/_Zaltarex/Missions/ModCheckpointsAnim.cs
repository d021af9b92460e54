/*
 * Spins configured checkpoints in a circle around a center point each frame. Each data line must
 * hold exactly eight values: checkpoint id, speed, center xyz and axis Euler angles. Checkpoints
 * that are missing or not Visible at setup are skipped. Update walks the list backwards, so
 * entries whose checkpoint becomes Disabled can be removed safely during the loop.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModCheckpointsAnim : ModMission 
{
	private List<MotionCheckpoint> motions;

	#region Mission Handling
	
	public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo) 
	{
		int idMissionParam = mo.FindParam(Mission.MsTypeParam.ModMissionData);
		if (idMissionParam < 0)
		{
			enabled = false;
			return;
		}

		Mission.MsParam mainMissionData = mo.Params[idMissionParam];
		List<string> missionData = mainMissionData.SplitMultilineValues();
		motions = new List<MotionCheckpoint>(missionData.Count);
		foreach (string prmData in missionData) 
		{	
			string[] prms = mainMissionData.SplitValues(prmData);
			int prmsCount = prms.Length;
			if (prmsCount != 8) // ID_Cp, Speed, Center x, y, z, Axis x, y, z
			{
				continue;
			}
			
			Checkpoint cp = mission.GetCheckpoint(Useful.TryParseInt(prms[0]));
			if (cp == null || !cp.Visible)
			{
				continue;
			}
			
			MotionCheckpoint motion = new MotionCheckpoint();
			motion.Checkpoint = cp;
			motion.Speed = Useful.TryParseFloat(prms[1]);
			Vector3 eulerAxis = new Vector3(Useful.TryParseFloat(prms[prmsCount - 3]), Useful.TryParseFloat(prms[prmsCount - 2]), Useful.TryParseFloat(prms[prmsCount - 1]));
			// The Euler angles turn the up vector into the rotation axis; (0, 0, 0) keeps it
			// vertical.
			motion.Axis = Quaternion.Euler(eulerAxis) * Vector3.up;
			// Compared with localPosition, so the center is in the checkpoint's parent space.
			motion.Center = new Vector3(Useful.TryParseFloat(prms[2]), Useful.TryParseFloat(prms[3]), Useful.TryParseFloat(prms[4]));
			motions.Add(motion);
		}
	}
	
	#endregion

	private void Update()
	{
		float dt = Time.deltaTime;
		for (int i = motions.Count - 1; i >= 0; --i)
		{
			if (!motions[i].Update(dt))
			{
				motions.RemoveAt(i);
			}
		}
	}

	private sealed class MotionCheckpoint
	{
		public Checkpoint Checkpoint;
		public Vector3 Center;
		public Vector3 Axis;
		public float Speed;
		
		/// <summary>
		/// Returns false once the checkpoint is Disabled so the caller drops it; a hidden
		/// checkpoint is kept but not moved.
		/// </summary>
		public bool Update(float dt)
		{
			if (Checkpoint.CrtState == global::Checkpoint.State.Disabled)
			{
				return false;
			}
			if (Checkpoint.IsVisibleNow)
			{
				Transform cpTransf = Checkpoint.transform;
				// Speed is in degrees per second, e.g. speed 30 with dt 0.1 turns 3 degrees about
				// the center.
				Vector3 vToCen = Quaternion.AngleAxis(Speed * dt, Axis) * (cpTransf.localPosition - Center);
				cpTransf.localPosition = Center + vToCen;
			}
			return true;
		}
	}
}
