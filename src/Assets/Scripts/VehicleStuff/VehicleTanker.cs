/*
 * Fuel station mounted on a vehicle that deploys a hose from a rotating drum toward a receiver's
 * intake. Transfer is allowed only while the carrying vehicle is not mostly destroyed and not
 * resting on a proxy. ChooseHoseDirections picks the drum side facing the intake and splits the
 * planar path into two straight hose segments around curved pieces; AnimateDeployHose then turns
 * the drum from its initial angle toward the chosen side.
 */
using UnityEngine;

public sealed class VehicleTanker : FuelStation
{
    public float AngleDrumUp = 0;
    public float AngleDrumLeft = 90;
    public float AngleDrumRight = -90;
    private float angleDrum;
    /// <summary>
    /// Captured in ExplicitInit; only z is animated.
    /// </summary>
    private Vector3 initialAnglesDrum;

    public override bool DeployHoseAnim { get { return true; } }
    
    public override bool IsAbleToTransferFuel
    {
        get
        {
            if (FuelSystem.PhysSystem.IsMostlyDestroyed)
            {
                return false;
            }

            return FuelSystem.PhysSystem.CheckOnProxy() == null;
        }
    }

    public override void ExplicitInit()
    {
        base.ExplicitInit();
        initialAnglesDrum = HoseDrum.localEulerAngles;
    }

    protected override bool ChooseHoseDirections()
    {
        Vector3 diff = fuelReceiver.Intake.position - HoseDrum.position;
        // Intake lies to the vehicle's left.
        if (Vector3.Dot(transform.right, diff) < 0)
        {
            angleDrum = AngleDrumLeft;
            HoseFromDrum.transform.localEulerAngles = new Vector3(0, 0, 180);
        }
        else
        {
            angleDrum = AngleDrumRight;
            HoseFromDrum.transform.localEulerAngles = Vector3.zero;
        }

        Transform HFDend = HoseFromDrum.transform.GetChild(0);
        Transform receptorTrans = fuelReceiver.transform;

        // Planar vector from hose to selected intake
        Vector3 xzHFDend = Useful.GetPlanarVector(HFDend.position);
        Vector3 xzRecepIntake = Useful.GetPlanarVector(fuelReceiver.Intake.position);
        
        Vector3 normDiff = xzRecepIntake - xzHFDend;
        // A hose is laid only when the intake is more than 2 m away horizontally.
        if (normDiff.sqrMagnitude > 4)
        {
            float pitch = Mathf.Sign(Vector3.Dot(receptorTrans.right, normDiff));

            // For intake close to crosswise to the vehicle
            if (pitch != Mathf.Sign(fuelReceiver.Intake.localPosition.x))
            {
                // Straight approach: both segments share one direction, each 35% of the distance
                // minus a curved piece; 10 m with CurvedHoseLength 1 gives 2.5 m each.
                LengthHoseTo = normDiff.magnitude;
                normDiff /= LengthHoseTo;
                NormalHoseFrom = NormalHoseTo = normDiff;
                LengthHoseFrom = LengthHoseTo = LengthHoseTo * 0.35f - CurvedHoseLength;
            }
            else
            {
                // Side approach: the last segment leaves the receiver sideways at 1.5× the
                // intake's lateral offset; the first covers half the remaining path.
                float xLocRecep = fuelReceiver.Intake.localPosition.x;
                float sXLocRecep = Mathf.Sign(xLocRecep);
                NormalHoseTo = Useful.GetPlanarVector(sXLocRecep * receptorTrans.right);
                LengthHoseTo = sXLocRecep * xLocRecep * 1.5f - CurvedHoseLength;
                Vector3 intakeToBase = xzRecepIntake - NormalHoseTo * (LengthHoseTo + CurvedHoseLength);
                NormalHoseFrom = intakeToBase - xzHFDend;
                LengthHoseFrom = NormalHoseFrom.magnitude;
                NormalHoseFrom /= LengthHoseFrom;
                LengthHoseFrom = (LengthHoseFrom - CurvedHoseLength) * 0.5f;
            }
            
            return true;
        }
        
        return false;
    }

    public override void AnimateDeployHose(float f)
    {
        Vector3 iAngles = initialAnglesDrum;
        iAngles.z = Mathf.LerpAngle(iAngles.z, angleDrum, f);
        HoseDrum.localEulerAngles = iAngles;
    }
}
