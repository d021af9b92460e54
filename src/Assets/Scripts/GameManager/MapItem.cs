/*
 * Places one map marker per world object and keeps it positioned. The static Create picks a
 * subclass by the target's runtime type. The constructor clones the prefab under the map parent
 * and binds its first UISprite. Each frame a caller uses one of two modes. UpdatePos maps world
 * X/Z around a world origin onto marker X/Y. UpdatePosRelative projects onto a reference's flat
 * right and forward axes. Both return false when the item should not be drawn (target gone,
 * checkpoint collected, system mostly destroyed). The subclasses' static Refresh methods add and
 * remove items in a shared ArrayR list.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapItem
{
    /// <summary>
    /// World transform the marker follows; MapItemCheckpoint swaps it for the checkpoint's focal
    /// transform.
    /// </summary>
    public Transform TargetTrans;
    public Transform MarkerTrans;
    public UISprite Marker;

    /*** Construction ***/

    public MapItem(MonoBehaviour target, GameObject prefab, Transform parent)
    {
        TargetTrans = target.transform;

        GameObject go = GameObject.Instantiate(prefab) as GameObject;
        MarkerTrans = go.transform;
        // Assigning Transform.parent keeps the world pose, so local position, rotation and scale
        // are reset explicitly afterwards.
        MarkerTrans.parent = parent;
        MarkerTrans.localPosition = Vector3.zero;
        MarkerTrans.localRotation = Quaternion.identity;
        MarkerTrans.localScale = prefab.transform.localScale;

        // Searches inactive children too and takes the first hit; a prefab without any UISprite
        // makes this index throw.
        Marker = go.GetComponentsInChildren<UISprite>(true)[0];
        // Only the clone's root and that sprite get the parent's layer; any objects between them
        // keep the prefab's layer.
        Marker.gameObject.layer = go.layer = parent.gameObject.layer;
    }

    // custom properties
    public bool IsDestroyed { get { return (Marker == null); } }

    /*** Initialization ***/

    public static MapItem Create(MonoBehaviour target, GameObject prefab, Transform parent, 
        float param = 0.5f // alpha for checkpoints, zoom for runways
    )
    {
        MapItem mapItem;

        // Silent checkpoints yield null instead of an item, so callers must check the result as
        // MapItemCheckpoint.Refresh does; unknown target types get a plain MapItem.
        if (target is Checkpoint)
        {
            Checkpoint checkpoint = target as Checkpoint;

            // don't create map item for silent checkpoints
            if (checkpoint.IsSilent)
                return null;

            mapItem = new MapItemCheckpoint(checkpoint, prefab, parent, param); // alpha
        }
        else if (target is PhysSystem)
            mapItem = new MapItemPhysSystem((target as PhysSystem), prefab, parent);
        else if (target is Runway)
            mapItem = new MapItemRunway((target as Runway), prefab, parent, param); // zoom
        else if (target is PathPoint)
            mapItem = new MapItemPathPoint((target as PathPoint), prefab, parent);
        else
            mapItem = new MapItem(target, prefab, parent);

        return mapItem;
    }

    /*** Drawing ***/

    public void DestroyMarker()
    {
        // one time
        if (MarkerTrans != null)
        {
            // Unity destroys at the end of the frame; clearing MarkerTrans makes later calls
            // no-ops, and once the object is gone Marker compares equal to null, so IsDestroyed
            // turns true.
            UnityEngine.Object.Destroy(MarkerTrans.gameObject);
            MarkerTrans = null; // for determination
        }
    }

    public void SetPosOnly(Vector3 posWS, float scaleFactor, Vector3 worldOrigin)
    {
        // Height is dropped and world Z becomes map Y, e.g. posWS (150,20,-50), origin (100,0,0),
        // scaleFactor 0.5 gives local (25,-25).
        Vector3 posOrigRef = posWS - worldOrigin;
        Useful.ChangeTransformLocalPos(MarkerTrans,
            Useful.ElemName.XY, posOrigRef.x * scaleFactor, posOrigRef.z * scaleFactor);
    }

    /// <summary>
    /// Same mapping as SetPosOnly, plus a uniform scale of zoomFactorInv on every update, e.g. 0.5
    /// halves the marker; returns false once the target transform is destroyed.
    /// </summary>
    public virtual bool UpdatePos(float scaleFactor, float zoomFactorInv, Vector3 worldOrigin)
    {
        if (TargetTrans == null)
            return false;

        Vector3 posOrigRef = TargetTrans.position - worldOrigin;
        Useful.ChangeTransformLocalPos(MarkerTrans,
            Useful.ElemName.XY, posOrigRef.x * scaleFactor, posOrigRef.z * scaleFactor);

        // zoom levels
        MarkerTrans.localScale = new Vector3(zoomFactorInv, zoomFactorInv, zoomFactorInv);

        return true;
    }

    public virtual bool UpdatePosRelative(Vector3 refPos, Vector3 refFlatFwd, Vector3 refFlatRight, 
        float refHeading, float scaleFactor, float offsetY)
    {
        if (TargetTrans == null)
            return false;

        Vector3 posRelative = TargetTrans.position - refPos;

        // Dot products give the target's coordinates in the reference's flat frame, e.g. right
        // (1,0,0), forward (0,0,1), offset (10,0,20), scaleFactor 2, offsetY 5 gives (20,45,0).
        float xComp = Vector3.Dot(posRelative, refFlatRight);
        float zComp = Vector3.Dot(posRelative, refFlatFwd);

        Vector3 posMap = new Vector3(xComp * scaleFactor, zComp * scaleFactor + offsetY, 0f);
        MarkerTrans.localPosition = posMap;

        // optional for aircraft
        if (refHeading != float.MinValue)
        {
            // float.MinValue is the sentinel that skips rotation; DeltaAngle takes the shortest
            // signed difference, e.g. target yaw 350 and refHeading 10 give 20.
            float relativeHeading = Mathf.DeltaAngle(TargetTrans.eulerAngles.y, refHeading);
            MarkerTrans.localEulerAngles = new Vector3(0f, 0f, relativeHeading);
        }

        return true;
    }
}

public sealed class MapItemCheckpoint : MapItem
{
    public Checkpoint Checkpoint;
    /// <summary>
    /// In this class 4 and 8 are only assigned while the value already exceeds 1, so the toggling
    /// mode starts only when something assigns a value above 1 to this public field.
    /// </summary>
    public int SetVisible; // 0 none, 1 permanent, 4+ to see

    public static int OperationRefreshRemCP;
    public static int OperationRefreshSetCP;

    /*** Construction ***/

    public MapItemCheckpoint(Checkpoint checkpoint, GameObject prefab, Transform parent
        , float alpha = 0.5f // otherwise Runways.MapAlpha
        ) 
        : base(checkpoint, prefab, parent)
    {
        Checkpoint = checkpoint;
        // Set after the base constructor, so positions track the focal point while layering still
        // comes from the checkpoint's parent.
        TargetTrans = Checkpoint.FocalTrans;

        MarkerTrans.localEulerAngles = prefab.transform.localEulerAngles; // only to keep curved arrows aligned correctly
        // An alpha of 0 keeps the marker hidden until UpdateVisibility finds the checkpoint
        // visible.
        Marker.alpha = alpha;

        SetVisible = 0;
    }

    /*** Drawing ***/

    public override bool UpdatePos(float scaleFactor, float zoomFactorInv, Vector3 worldOrigin)
    {
        if (!base.UpdatePos(scaleFactor, zoomFactorInv, worldOrigin))
            return false;

        return UpdateVisibility();
    }

    public override bool UpdatePosRelative(Vector3 refPos, Vector3 refFlatFwd, Vector3 refFlatRight, float refHeading, 
        float scaleFactor, float offsetY)
    {
        // Passes the sentinel so checkpoint markers never turn with the reference heading.
        if (!base.UpdatePosRelative(refPos, refFlatFwd, refFlatRight, float.MinValue, scaleFactor, offsetY))
            return false;

        return UpdateVisibility();
    }

    private bool UpdateVisibility()
    {
        // Only uncollected checkpoints are drawn; once collected this returns false, which callers
        // see the same way as a vanished target.
        if (Checkpoint.IsCollected == Checkpoint.Collected.TBD)
        {
            if (SetVisible == 0)
            {
                // First visibility moves state 0 to 1, and state 1 is never changed again here, so
                // the marker stays shown.
                if (Checkpoint.IsVisibleNow) // init disappeared
                {
                    Marker.alpha = 1f; // a bit faster than Marker.enabled=true;
                    SetVisible = 1; // permanent
                }
            }
            else if (SetVisible > 1)
            {
                if (Checkpoint.IsVisibleNow)
                {
                    if (SetVisible != 8)
                    {
                        Marker.alpha = 1f;
                        SetVisible = 8;
                    }
                }
                else
                {
                    if (SetVisible != 4)
                    {
                        Marker.alpha = 0f;
                        SetVisible = 4; // hidden - slightly faster than 0
                    }
                }
            }

            return true;
        }

        return false; // collected
    }

    /*** Initialization ***/

    public static void Refresh(ArrayR<MapItem> items, Mission mission,
        GameObject prefab = null, Transform parent = null, float alpha = 0.5f
    )
    {
        // remove all, but hack for marker cp
        if (prefab == null)
        {
            // all except marker cp
            for (int i = items.Count - 1; i >= 0; i--)
            {
                // Removal mode (null prefab): walks backwards because ReplaceWithLast moves the
                // last element into slot i, which has then already been checked; non-checkpoint
                // items and the mission's MarkerCP stay.
                if (items[i] is MapItemCheckpoint)
                {
                    Checkpoint boundCheckpoint = (items[i] as MapItemCheckpoint).Checkpoint;
                    if (boundCheckpoint != mission.MissionsMng.MarkerCP)
                    {
                        items[i].DestroyMarker();
                        items.ReplaceWithLast(i);
                    }
                }
            }
            return;
        }


        ArrayR<Checkpoint> checkpoints = mission.AllCheckpoints;

        // With inactive checkpoints hidden, every partly transparent marker starts fully
        // transparent and appears only when UpdateVisibility raises it to 1.
        if((alpha < 1f) && mission.MapHideInactiveCheckpoints)
            alpha = 0f;

        // add all
        foreach (Checkpoint checkpoint in checkpoints)
        {
            MapItem item = MapItem.Create(checkpoint, prefab, parent, alpha);
            if(item != null)
                items.Add(item);
        }
    }
}

public sealed class MapItemPhysSystem : MapItem
{
    public PhysSystem PhysSystem;

    /*** Construction ***/

    public MapItemPhysSystem(PhysSystem physSystem, GameObject prefab, Transform parent)
        : base(physSystem, prefab, parent)
    {
        PhysSystem = physSystem;
    }

    /*** Drawing ***/

    public override bool UpdatePos(float scaleFactor, float zoomFactorInv, Vector3 worldOrigin)
    {
        // A mostly destroyed system reports false just like a missing target; the marker turns by
        // the negated heading.
        if (!base.UpdatePos(scaleFactor, zoomFactorInv, worldOrigin) 
            || PhysSystem.IsMostlyDestroyed)
            return false;

        MarkerTrans.localEulerAngles = new Vector3(0f, 0f, -PhysSystem.Heading);

        return true;
    }

    public override bool UpdatePosRelative(Vector3 refPos, Vector3 refFlatFwd, Vector3 refFlatRight, 
        float refHeading, float scaleFactor, float offsetY)
    {
        if (!base.UpdatePosRelative(refPos, refFlatFwd, refFlatRight, refHeading, scaleFactor, offsetY) 
            || PhysSystem.IsMostlyDestroyed)
            return false;

        // The currently controlled system's own marker is hidden while all others stay opaque.
        Marker.alpha = (Useful.UseCrtControllable.PhysSystem == PhysSystem) ? 0 : 1;

        return true;
    }

    /*** Initialization ***/

    public static void Refresh(ArrayR<MapItem> items, Mission mission, int prevLastUsedUniqueId,
        GameObject prefabAircraft, GameObject prefabVehicle, Transform parent
    )
    {
        // regular add, because new ones are appended
        List<Mission.MsObj> missionObjects = mission.MissionObjects;

        // reverse iteration
        for (int i = missionObjects.Count - 1; i >= 0; i--)
        {
            Mission.MsObj msObj = missionObjects[i];
            // Relies on ids rising in list order with new objects appended: with prev 12 and ids
            // 11,12,13,14, items are made for 14 and 13, then the walk stops at 12.
            if (msObj.UniqueId <= prevLastUsedUniqueId)
                break;

            if (msObj.GameObjReference == null)
                continue;

            PhysSystem physSystem = msObj.GameObjReference.GetComponent<PhysSystem>();
            if (physSystem == null)
                continue;

            GameObject prefab;

            // Only aircraft and vehicles get items; objects without a PhysSystem or of other types
            // are skipped.
            if (physSystem.TypeSystem == PhysTypeSystem.Aircraft)
                prefab = prefabAircraft;
            else if (physSystem.TypeSystem == PhysTypeSystem.Vehicle)
                prefab = prefabVehicle;
            else
                continue;

            MapItemPhysSystem item = new MapItemPhysSystem(physSystem, prefab, parent);
            items.Add(item);
        }
    }
}

public sealed class MapItemRunway : MapItem
{
    public Runway Runway;

    /*** Construction ***/

    public MapItemRunway(Runway runway, GameObject prefab, Transform parent, 
        float scaleFactor // otherwise Runways.MapZoom
    )
        : base(runway, prefab, parent)
    {
        Runway = runway;

        // The constructor sets the yaw rotation only once; UpdatePos does not rotate, so it keeps
        // that angle unless UpdatePosRelative applies a heading.
        SetRunwayMarkerLength(scaleFactor);
        MarkerTrans.localEulerAngles = new Vector3(0f, 0f, -TargetTrans.eulerAngles.y);
    }

    /*** Drawing ***/

    public override bool UpdatePosRelative(Vector3 refPos, Vector3 refFlatFwd, Vector3 refFlatRight, float refHeading, 
        float scaleFactor, float offsetY)
    {
        if (!base.UpdatePosRelative(refPos, refFlatFwd, refFlatRight, refHeading, scaleFactor, offsetY))
            return false;

        // Recomputed on every relative update because scaleFactor can change between calls.
        SetRunwayMarkerLength(scaleFactor);

        return true;
    }

    private void SetRunwayMarkerLength(float scaleFactor)
    {
        // Scales the sprite's transform rather than MarkerTrans, so it combines with the uniform
        // zoom scale, e.g. length 2000 at 0.01 gives 20.
        float length = Runway.Length * scaleFactor;

        // hack: skip if already set 
        if (Marker.transform.localScale.y != length)
            Useful.ChangeTransformLocalScale(Marker.transform, Useful.ElemName.Y, length);
    }
}

public sealed class MapItemPathPoint : MapItem
{
    public PathPoint PathPoint;

    /*** Construction ***/

    public MapItemPathPoint(PathPoint pathPoint, GameObject prefab, Transform parent)
        : base(pathPoint, prefab, parent)
    {
        PathPoint = pathPoint;
    }

    /*** Drawing ***/

    public override bool UpdatePos(float scaleFactor, float zoomFactorInv, Vector3 worldOrigin)
    {
        // After the base placement the marker is turned to the negated yaw on every call.
        if (!base.UpdatePos(scaleFactor, zoomFactorInv, worldOrigin))
            return false;

        // slightly different drawing style - 180-degree difference
        MarkerTrans.localEulerAngles = new Vector3(0f, 0f, -TargetTrans.eulerAngles.y);

        return true;
    }
}

/// <summary>
/// UpdatePos leaves the marker where the constructor put it, at the parent's local origin, and
/// reports true even after the target is gone; UpdatePosRelative is inherited unchanged.
/// </summary>
public sealed class MapItemFixed : MapItem
{
    /*** Construction ***/

    public MapItemFixed(MonoBehaviour target, GameObject prefab, Transform parent)
        : base(target, prefab, parent)
    {
    }

    /*** Drawing ***/

    public override bool UpdatePos(float scaleFactor, float zoomFactorInv, Vector3 worldOrigin)
    {
        // fixed
        return true;
    }
}
