/*
 * Rotates a compass by the system heading. When the current mission's first checkpoint is a
 * landing one usable by this system, it also shows a runway guide. The guide's container turns by
 * the signed angle between the aircraft and runway headings. A deviation marker slides sideways by
 * the angle between the runway axis and the bearing to the runway. Otherwise the guide is hidden.
 */
using UnityEngine;

public class ScreenHSI : ScreenCockpit
{
	void Update()
	{
		Useful.ChangeTransformLocalEulers(Compass, Useful.ElemName.Z, physSystem.Heading);

		Checkpoint checkpoint = Useful.UseCrtMission.FirstCrtCheckpoint;
		if((checkpoint != null) && (checkpoint.TypeCheckpoint == Checkpoint.CheckType.Landing) &&
		   checkpoint.IsUsableBy(physSystem.TypeSystem))
		{
			PathContainer.gameObject.SetActive(true);
			
			// Align the runway direction.
			Vector3 checkpointDir = Useful.GetPlanarVector(checkpoint.transform.forward);
			Vector3 physSysDir = Useful.GetPlanarVector(physSystem.Forward);
			float angleToRotate = Vector3.Angle(physSysDir, checkpointDir);
			// Near 0 or 180 degrees the cross product is too small to give a reliable side, so the
			// sign defaults to 1 there.
			float rightTurn = (((angleToRotate > 0.1f) && (angleToRotate < 179.9f))
								? Mathf.Sign(Vector3.Cross(checkpointDir, physSysDir).y): 1.0f);
			Useful.ChangeTransformLocalEulers(PathContainer, Useful.ElemName.Z, angleToRotate * rightTurn);
			
			// Also consider the direction from where we might be approaching the runway.
			physSysDir = Useful.GetPlanarVector(checkpoint.transform.position - physSystem.Position);
			angleToRotate = Vector3.Angle(physSysDir, checkpointDir);
			
			// Check the angle of approach, >90 degress need to rotate the arrow completely to indicate this.
			if(angleToRotate > 90.0f)
			{
				angleToRotate = 180.0f - angleToRotate;
				Useful.ChangeTransformLocalEulers(PathAlignment, Useful.ElemName.Z, 180.0f);
			}
			else
			{
				Useful.ChangeTransformLocalEulers(PathAlignment, Useful.ElemName.Z, 0.0f);
			}
			rightTurn = (angleToRotate > 0.1f)? Mathf.Sign(Vector3.Cross(checkpointDir, physSysDir).y): 1.0f;
			
			// Dispaly the deviation.
			float deviation = rightTurn * Mathf.Min(angleToRotate * PathDevPointsPerDeg, MaxPathDevPoints);
			Useful.ChangeTransformLocalPos(PathDeviation, Useful.ElemName.X, deviation);
		}
		else
		{
			PathContainer.gameObject.SetActive(false);
		}
	}
	
	[Space(5)]
	public Transform Compass;
	public Transform PathContainer;
	public Transform PathAlignment;
	public Transform PathDeviation;
	public float PathDevPointsPerDeg = 3.0f;
	public float MaxPathDevPoints = 60;
}
