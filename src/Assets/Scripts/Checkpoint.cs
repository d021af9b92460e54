/*
 * Checkpoints that a physics system must pass, each with an id, a type, a link to Previous and a
 * collection result that starts as TBD and is settled by CheckCollected. Start calls
 * CalculateExtents, so extents, maxExtent and maxExtentSq are filled before the collection and ray
 * tests read them. Subclasses supply scale, state changes and visibility.
 */
using UnityEngine;

public abstract class Checkpoint : MonoBehaviour {
    public enum CheckType {
        Normal = 0,
        Landing = 100,
        Trigger = 110,
        Damage = 111,
        Free = 112,
        Flag = 150
    }

    public enum State {
        Inactive,
        Active,
        Disabled
    }

    /// <summary>
    /// Once the result is Yes or No, CheckCollected returns it without testing again.
    /// </summary>
    public enum Collected {
        TBD = 0,
        Yes = 1,
        No = 2
    }


    public static readonly string MarkerObjName = "F";

    protected static Color GizmoColor = new Color(0f, 1f, 0f);
    protected static Color GizmoLinkColor = new Color(1f, 0.5f, 0f);

    public int Id;
    public CheckType TypeCheckpoint;
    public bool MultiDirectional;
    [Space(5f)] public Checkpoint Previous;

    public Vector3 Position { get { return transform.position; } }
    public State CrtState { get; protected set; }
    public Collected IsCollected { get; set; }
    public bool Visible = true;
    public bool IsVisibleNow { get; protected set; }
    public virtual Transform FocalTrans { get { return transform; } }
    public virtual bool IsSilent { get { return false; } }
    public float MaxExtent { get { return maxExtent; } }

    protected Vector3 extents;
    /// <summary>
    /// Filled by subclasses in CalculateExtents; maxExtentSq is compared with squared distances.
    /// </summary>
    protected float maxExtent, maxExtentSq;

    public abstract float Scale { get; }

    protected virtual void Start() { CalculateExtents(); } 
    protected abstract void CalculateExtents();
    protected abstract void Update();
    public abstract bool IsUsableBy(PhysTypeSystem physSystemType);
    public abstract void SetNextState(bool reset = false);
    public abstract void ChangeVisibility(bool trySetVisible);

    public void SetMarkerObject(GameObject prefab) {
        var markerObj = (GameObject)Instantiate(prefab);
        markerObj.name = MarkerObjName;
        var markerTrans = markerObj.transform;
        markerTrans.parent = FocalTrans;
        markerTrans.localEulerAngles = Vector3.zero;
        markerTrans.localScale = Vector3.one * Scale;
        // A Landing marker sits twice the scale above the focal point, e.g. 3 units up at scale
        // 1.5.
        markerTrans.localPosition = (TypeCheckpoint == CheckType.Landing)
            ? new Vector3(0f, Scale * 2f, 0f) : Vector3.zero;
    }

    /// <summary>
    /// Only the first system that is not a Person is tested, since the loop breaks after it. A
    /// capsule cast runs only when the system is close to the checkpoint's plane (or past it) and
    /// within maxExtent plus the plane radius of the centre.
    /// </summary>
    public virtual Collected CheckCollected(PhysSystem[] physSystems, int layerMask = 0) {
        if (IsCollected != Collected.TBD) return IsCollected;
        for (int i = 0; i < physSystems.Length; i++) {
            var physSys = physSystems[i];
            if (physSys.TypeSystem == PhysTypeSystem.Person) continue;
            var planeRadius = physSys.Dimensions.x * 0.5f;
            var posCheck = transform.position;
            var forwardVec = transform.forward;
            var diff = posCheck - physSys.Position;

            // Positive while the checkpoint is still ahead of the system along its forward axis.
            var crossIt = Vector3.Dot(forwardVec, diff);
            if (crossIt < planeRadius + extents.z) {
                var maxDist = maxExtent + planeRadius;
                if (diff.sqrMagnitude < maxDist * maxDist) {
                    float cExt, oExt;
                    // The capsule runs along the longer face axis with 1.2 times the shorter
                    // extent as radius, e.g. extents x 10, y 4 give radius 4.8 and ends 6 units
                    // either side along right.
                    if (extents.x > extents.y) { cExt = extents.y * 1.2f; oExt = extents.x - extents.y; forwardVec = transform.right; }
                    else { cExt = extents.x * 1.2f; oExt = extents.y - extents.x; forwardVec = transform.up; }

                    // A zero mask falls back to the system's own layer.
                    if (layerMask == 0) layerMask = 1 << physSys.gameObject.layer;
                    var hits = Physics.CapsuleCastAll(posCheck + forwardVec * oExt, posCheck - forwardVec * oExt, cExt,
                        Vector3.up, 0f, layerMask, QueryTriggerInteraction.Ignore);

                    if (hits.Length > 0) {
                        foreach (var hit in hits) {
                            if (hit.collider.GetComponentInParent<Rigidbody>() != physSys.OwnRigid) continue;
                            IsCollected = Collected.Yes;
                            SetCollectedData(physSys);
                            break;
                        }
                    }
                }

                // A one-way checkpoint is marked missed once the system is fully past the plane
                // without a hit. MultiDirectional ones stay TBD.
                if (IsCollected != Collected.Yes && !MultiDirectional && crossIt < -(planeRadius + extents.z))  
                    IsCollected = Collected.No;
            }
            break;
        }
        return IsCollected;
    }

    public virtual void SetCollectedData(PhysSystem physSystem) { }

    public virtual float GetMessageText(bool after, out string title, out string msg) {
        title = msg = null; return -1f;
    }

    /// <summary>
    /// Hits only when the checkpoint is ahead along the ray, within minDist plus maxExtent but not
    /// within maxExtent of origin, and the ray passes within maxExtent of its centre. minDist then
    /// shrinks to the hit distance, so repeated calls keep the nearest hit. t is a distance only
    /// for a unit vectorNormal.
    /// </summary>
    public bool DirectionIntersectApprox(Vector3 origin, Vector3 vectorNormal, ref float minDist) {
        var posCheck = transform.position;
        var diff = posCheck - origin;
        var sqrD = diff.sqrMagnitude;
        if (sqrD > (minDist + maxExtent) * (minDist + maxExtent) || sqrD < maxExtentSq) return false;
        var t = Vector3.Dot(diff, vectorNormal);
        if (t <= 0f) return false;
        var closestPoint = origin + vectorNormal * t;
        if (Vector3.SqrMagnitude(closestPoint - posCheck) >= maxExtentSq) return false;
        minDist = t;
        return true;
    }


    public virtual void OnDrawGizmos() {
        Gizmos.color = GizmoColor;
        var pos = transform.position;
        var scale = Scale;
        Gizmos.DrawCube(pos, Vector3.one * scale * 3f);
        Gizmos.DrawLine(pos, pos + transform.forward * scale * 20f);
        if (Previous != null) {
            Gizmos.color = GizmoLinkColor;
            Gizmos.DrawLine(pos, Previous.transform.position);
        }
    }

}
