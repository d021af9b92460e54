/*
 * Couples a vehicle to a trailer or uncouples it, depending on whether a trailer is already held.
 * ExecuteCoupling returns 1 when attached, 0 when detached, and -1 on failure, after showing a
 * warning. Attaching and detaching both call TrailerPhysics.AttachDetach (with this coupling or
 * with null) and then Vehicle.ResetRigidbodyParams. Full or Back damage detaches the trailer.
 */
using UnityEngine;

public class TrailerCoupling : MonoBehaviour, IDamageReceiver
{
    //Dummy of where the attachment (or attachments) point is
    public Transform PivotCoupling;
    public float SearchTrailerRad = 3.0f;
    public float ToleranceSquared = 0.01f;
    public VehiclePhysics Vehicle;

    private TrailerPhysics trailer;

    public TrailerPhysics Trailer { get { return trailer; } }

    //1 == successfully attached, 0 == successfully detached, -1 == fail
    public int ExecuteCoupling ()
    {
        if (trailer == null) {
            bool warn = false;
            // Finds only colliders on the vehicles layer within SearchTrailerRad of the pivot; the
            // trailer is looked up on a parent, so several colliders can return the same trailer.
            Collider[] collids = Physics.OverlapSphere(PivotCoupling.position, SearchTrailerRad, 1 << Useful.VehiclesLayer);
            for (int i = collids.Length - 1; i >= 0; --i) {
                TrailerPhysics currTrailer = collids[i].GetComponentInParent<TrailerPhysics>();
                if (currTrailer != null && !currTrailer.IsMostlyDestroyed) {
                    // Set once any intact trailer is in range, so the failure warning can tell "no
                    // trailer" apart from "not close enough".
                    warn = true;
                    // Squared distance avoids a square root; the default 0.01 accepts pivots up to
                    // 0.1 units apart.
                    if (Vector3.SqrMagnitude(PivotCoupling.position - currTrailer.PivotCoupling.position) <= ToleranceSquared) {
                        //Success in finding the trailer:
                        trailer = currTrailer;
                        trailer.AttachDetach(this);
                        Vehicle.ResetRigidbodyParams();
                        return 1;
                    }
                }
            }
            if (!warn) {
                Useful.UseWarningMessage(WarningsDisplay.WarnType.CantCoupleNoTrailer);
            } else {
                Useful.UseWarningMessage(WarningsDisplay.WarnType.CantCoupleNotClose);
            }
        } else {
            if (trailer.CanBeLeftHere) {
                Detach();
                return 0;
            } else {
                Useful.UseWarningMessage(WarningsDisplay.WarnType.CantDecoupleHere);
            }
        }
        return -1;
    }

    public void Detach ()
    {
        // The null guard makes a second call, for example from damage after a manual detach, do
        // nothing.
        if (trailer != null) {
            trailer.AttachDetach(null);
            trailer = null;
            Vehicle.ResetRigidbodyParams();
        }
    }

    public void OnApplyDamageEffect (Damageable.DamageData dmgData) 
    {
        //Car hit the trailer from behind, also the original car could have been destroyed, remove trailer:
        if (dmgData.DamageType == Damageable.DamageType.Full || dmgData.DamageType == Damageable.DamageType.Back) {
            Detach();
        }
    }
}
