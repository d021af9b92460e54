/*
 * Adds a compass rose turned by heading to the flight display. When the mission's next checkpoint
 * is a landing one usable by this system type, it also shows a runway guide, and otherwise hides
 * that guide.
 */
#region Using Statements
using UnityEngine;
#endregion

// ========================================================////

public class ScreenPFDCompass : ScreenPFD {
	public float PathDevPointsPerDeg	= 1f;
	public float MaxPathDevPoints		= 20f;

	[Space(5)]
	public Transform Compass;
	public Transform PathContainer;
	public Transform PathAlignment;
	public Transform PathDeviation;

	// ------

	protected override void UpdateHeadingDisplay() {
		// Update the aircraft heading
		Useful.ChangeTransformLocalEulers(Compass, Useful.ElemName.Z, physSystem.Heading);

		// Update the path to follow and the path alignment
		Checkpoint nextCP			= Useful.UseCrtMission.FirstCrtCheckpoint;
		if (nextCP != null && nextCP.TypeCheckpoint == Checkpoint.CheckType.Landing && nextCP.IsUsableBy(physSystem.TypeSystem)) {
			PathContainer.gameObject.SetActive(true);

			Vector3 rwyDir			= Useful.GetPlanarVector(nextCP.transform.forward);
			Vector3 curDir			= Useful.GetPlanarVector(physSystem.Forward);
			float angleFwdDir		= Vector3.Angle(curDir, rwyDir);
			// The signed angle between the flattened aircraft forward and the runway direction.
			// Within 0.1° of parallel or opposite the cross product is near zero, so the sign
			// defaults to 1.
			float sign				= angleFwdDir > 0.1f && angleFwdDir < 180f - 0.1f ? Mathf.Sign(Vector3.Cross(rwyDir, curDir).y) : 1f;

			Useful.ChangeTransformLocalEulers(PathContainer, Useful.ElemName.Z, angleFwdDir * sign);

			curDir					= Useful.GetPlanarVector(nextCP.transform.position - physSystem.Position);
			angleFwdDir				= Vector3.Angle(curDir, rwyDir);

			// Limit it between 0 - 90, and if it happens to be 180 degree difference, rotate 180
			if (angleFwdDir > 90f) {
				angleFwdDir			= 180f - angleFwdDir;
				Useful.ChangeTransformLocalEulers(PathAlignment, Useful.ElemName.Z, 180);
			} else {
				Useful.ChangeTransformLocalEulers(PathAlignment, Useful.ElemName.Z, 0);
			}
			sign					= angleFwdDir > 0.1f ? Mathf.Sign(Vector3.Cross(rwyDir, curDir).y) : 1f;

			// The deviation is capped: at 1 point per degree, 5° gives 5 points and 30° gives 20.
			float xOffset			= sign * Mathf.Min(angleFwdDir * PathDevPointsPerDeg, MaxPathDevPoints);
			Useful.ChangeTransformLocalPos(PathDeviation, Useful.ElemName.X, xOffset);

		} else {
			PathContainer.gameObject.SetActive(false);
		}
	}
}
