using UnityEngine;
using System;

public class MarkersDisplay : MonoBehaviour
{
    // dynamic kind of map - same as MapItem for unification
    [Serializable]
    public sealed class Marker
    {
        public int UniqueId;
        public MonoBehaviour Target; // source navpoint, etc.
        public Transform FocalTrans; // Target's transform or FocalTarget's

        public TargetType TargetType; // enemy, ally, aircraft, etc.
        public Relation Relation;

        public GameObject InstArrow;
        public GameObject InstTarget;
        public UILabel Label;

        public VisualType Visual; // current setup

        /*** Support ***/

        public bool GetVisualFlag(VisualType visualFlag)
        {
            return (Visual & visualFlag) != 0;
        }

        public void SetVisualFlag(VisualType visualFlag, bool on = true, bool alterUIItems = false)
        {
            if (on) Visual |= visualFlag;
            else Visual &= ~visualFlag;

            if (alterUIItems)
            {
                switch (visualFlag)
                {
                case VisualType.ShowArrow:
                    if (InstArrow != null) InstArrow.SetActive(on);
                    break;

                case VisualType.ShowTarget:
                    if (InstTarget != null) InstTarget.SetActive(on);
                    break;

                case VisualType.ShowLabel:
                    if (Label != null) Label.enabled = on;
                    break;
                }
            }
        }

        public void AlterUIItems()
        {
            if (InstArrow != null) InstArrow.SetActive((Visual & VisualType.ShowArrow) != 0);
            if (InstTarget != null) InstTarget.SetActive((Visual & VisualType.ShowTarget) != 0);
            if (Label != null) Label.enabled = (Visual & VisualType.ShowLabel) != 0;
        }

        public void DestroyInstances()
        {
            if (InstArrow != null) GameObject.Destroy(InstArrow);
            if (InstTarget != null) GameObject.Destroy(InstTarget);
        }
    }

    public enum TargetType
    {
        Checkpoint = 0,
        Aircraft = 1, // most common
        Missile = 2,
        Vehicle = 3,
        Person = 4,

        Runway = 7,
        AimPoint = 10,

        // special
        MapMarker = 20, // instance, from checkpoint marker map in animator
    }

    [Flags]
    public enum VisualType : byte
    {
        ShowArrow = 0x01, // 1
        ShowTarget = 0x02, // 2
        ShowAllBasic = 0x03, // 3

        ShowLabel = 0x04, // 4

        AdjustLabelPos = 0x08, // 8

        ScaleAtDistance = 0x20, // 32
        ScaleWhenTilted = 0x40, // 64
        DrawWhenOutside = 0x80, // 128
    }

    public enum Relation
    {
        Neutral = 0,
        Enemy = 1,
        Ally = 2,
        Own = 3,
    }

    public Transform ParentMarkers; // this

    [Space(5f)]
    public GameObject PrefabArrow; // ShowArrow

    public GameObject[] PrefabsTargetTypes; // updated to Enum TargetType

    [Space(5f)]
    public Vector2 LabelOffset; // determined by view size (aspect)

    // applied from std to close when: scaleAtDistance, scaleWhenTilted, adjustLabelPos
    // close - std - choice for OnScopeMode AI higher difficulties
    public Vector4[] ScaleFactors; // updated to Enum TargetType

    [Space(5f)]
    public Color[] ColorsRelation; // updated to Enum Relation

    ArrayR<Marker> markers;
    // camera
    Camera cam;
    float aspect; // width/height, (calculated)
    float hOver2, wOver2; // cam.h/2, cam.w/2

    int nextUniqueId;

    float messageTimer;

    /*** Construction ***/

    public void OneTimeInit()
    {
        markers = new ArrayR<Marker>(0, 4);
    }

    /*** Support ***/

    public int AddMarker(MonoBehaviour target, int variant = 0)
    {
        int prefabTypeIndex = -1; // 0 - checkpoint, 2 - ally, etc.
        bool makeArrow = false;

        Marker marker = new Marker();
        marker.UniqueId = nextUniqueId++;
        marker.Target = target;
        marker.FocalTrans = target.transform;
        marker.Visual = VisualType.ShowAllBasic;
        marker.Relation = Relation.Own; // change later if AI plane or AI other type, or (neutral) checkpoint

        if (target is Checkpoint)
        {
            Checkpoint checkpoint = target as Checkpoint;

            marker.TargetType = TargetType.Checkpoint;
            marker.FocalTrans = checkpoint.FocalTrans;
            marker.SetVisualFlag(VisualType.DrawWhenOutside, true);

            if (checkpoint.TypeCheckpoint == Checkpoint.CheckType.Flag)
            {
                prefabTypeIndex = 0;
                marker.SetVisualFlag(VisualType.ScaleAtDistance);
            }
            else // any other type
            {
                makeArrow = true;
                // also check for Interact category
                if(checkpoint.TypeCheckpoint == Checkpoint.CheckType.Trigger)
                {
                    CheckpointTrigger checkpointTrigger = (CheckpointTrigger  )checkpoint;
                    // not outside - only porous information about flag higher on the map
                    if (checkpointTrigger.Trigger == CheckpointTrigger.TriggerType.MapMarker)
                    {
                        marker.TargetType = TargetType.MapMarker; // special target type
                        marker.Relation = Relation.Neutral;
                    }
                }
            }
        }
        else if (target is AimPoint)
        {
            marker.TargetType = TargetType.AimPoint;

            AimPoint.TypeAim aimType = (target as AimPoint).TypeAimPoint;
            marker.SetVisualFlag(VisualType.DrawWhenOutside, aimType != AimPoint.TypeAim.Orbit);
            if(aimType == AimPoint.TypeAim.Orbit)
                marker.SetVisualFlag(VisualType.ScaleWhenTilted); // fall back

            prefabTypeIndex = (int)aimType;
        }
        else if (target is AircraftPhysics)
        {
            marker.TargetType = TargetType.Aircraft;
            marker.SetVisualFlag(VisualType.ShowLabel);
            marker.SetVisualFlag(VisualType.AdjustLabelPos);
            marker.SetVisualFlag(VisualType.DrawWhenOutside);

            if (variant == 0)
                prefabTypeIndex = 7;
            else // 1 + maybe more singleton instances in future
            {
                prefabTypeIndex = 8;
                makeArrow = true;
            }
        }
        else if (target is AircraftTanker)
        {
            marker.TargetType = TargetType.Aircraft;
            marker.SetVisualFlag(VisualType.ShowLabel);
            marker.SetVisualFlag(VisualType.DrawWhenOutside);

            prefabTypeIndex = 7;
        }

        // create additional instances now
        Color color = ColorsRelation[(int)marker.Relation];

        for (int i = 0; i < 2; i++)
        {
            GameObject prefab = null;

            // target arrow
            if (i == 0)
            {
                if (makeArrow == true)
                    prefab = PrefabArrow;
            }
            // target type
            else
            {
                if (prefabTypeIndex >= 0)
                    prefab = PrefabsTargetTypes[prefabTypeIndex];
            }

            if (prefab != null)
            {
                GameObject go = Instantiate(prefab) as GameObject;
                if (i == 0) marker.InstArrow = go;
                else marker.InstTarget = go;

                Transform t = go.transform;
                t.parent = ParentMarkers;
                t.localPosition = prefab.transform.localPosition;
                t.localRotation = prefab.transform.localRotation;
                t.localScale = prefab.transform.localScale;

                // colorize
                UISprite[] widgets = go.GetComponentsInChildren<UISprite>(true);
                foreach (UISprite widget in widgets)
                { float alpha = widget.alpha; widget.color = color; widget.alpha = alpha; } // preserve original transparency

                // only labels
                UILabel[] labels = go.GetComponentsInChildren<UILabel>(true);
                if (labels.Length > 0)
                {
                    marker.Label = labels[0]; // [0] text, [1] shadow

                    foreach (UILabel label in labels)
                        label.color = color; // no disable here
                }
            }
        }

        // sync UI states with current flags
        marker.AlterUIItems();

        // add at the end, may be used immediately

        markers.Add(marker);

        return marker.UniqueId;
    }

    // customized search removal
    public bool RemoveMarker(MonoBehaviour target)
    {

        int i = markers.FindByPredicate(m => m.Target == target);
        if (i >= 0)
        { markers[i].DestroyInstances(); markers.RemAt(i); return true; }
        return false;
    }

    public bool RemoveMarker(int uniqueId)
    {
        int i = markers.FindByPredicate(m => m.UniqueId == uniqueId);
        if (i >= 0)
        { markers[i].DestroyInstances(); markers.RemAt(i); return true; }
        return false;
    }

    // variable removal
    public void RemoveAllMarkersOfType(TargetType targetType)
    {
        for (int i = markers.Count - 1; i >= 0; i--) // process in reverse
            if (markers[i].TargetType == targetType)
            { markers[i].DestroyInstances(); markers.RemAt(i); }
    }

    public void RemoveAllMarkers() // all except MapMarker
    {
        // ignore list, because special single concept works fine with one marker at a time
        Marker autoInstance = null;
        for (int i = markers.Count - 1; i >= 0; i--)
        {
            if (markers[i].TargetType == TargetType.MapMarker) autoInstance = markers[i];
            else markers[i].DestroyInstances();
        }

        // destroyInstances on all regardless clearAndDestroy = true
        markers.Clear(true, true);

        if (autoInstance != null)
            markers.Add(autoInstance);
    }

    public Marker GetMarker(int uniqueId)
    {
        int i = markers.FindByPredicate(m => m.UniqueId == uniqueId);
        return (i >= 0) ? markers[i] : null;
    }

    public void RefreshMarkerVisual(MonoBehaviour target, VisualType visualFlag, bool flagOn)
    {
        int i = markers.FindByPredicate(m => m.Target == target);
        if (i >= 0)
        {
            Marker marker = markers[i];
            marker.SetVisualFlag(visualFlag, flagOn, true);
        }
    }

    /*** Adjust according to camera ***/

    // dedicated finish, instead of general
    public bool RefreshExternalIndicator(Transform indicator, Vector3 worldPoint, Vector3 worldRightDir, float lerp = 0.3f)
    {
        if (cam == null)
            return false;

        Vector3 indicatorPosBeforeMove = indicator.position;

        // rotate and clip to screen bounds
        Vector3 viewportPoint = cam.WorldToViewportPoint(worldPoint);

        if (ClipIndicatorInsideScreen(indicator, viewportPoint, false, false))
        {
            Vector3 viewportDir = (cam.WorldToViewportPoint(worldPoint + worldRightDir) - viewportPoint) * 1000f;
            viewportDir.z = 0f;

            if (viewportDir.sqrMagnitude > 0.01f)
            {
                viewportDir.Normalize();
                float angle = Vector3.Angle(Vector3.right, viewportDir);
                if (viewportDir.y < 0) // bottom direction
                    angle = -angle;

                Useful.ChangeTransformLocalEulers(indicator, Useful.ElemName.Z, angle);
            }

            indicator.position = Vector3.Lerp(indicatorPosBeforeMove, indicator.position, lerp);

            return true;
        }

        return false;
    }

    void UpdateOnCameraMoved(Camera mainCamera)
    {
        if (cam == null)
        {
            cam = mainCamera;
            aspect = Useful.UseScreenAspect; // ~1.77
            hOver2 = Useful.UseUIScreenHeight * 0.5f; // usually 540
            wOver2 = hOver2 * aspect; // usually 960, but w8 on how video resolution actually affects Useful.UseScreenRes
        }

        // move markers, update position and scale by distance
        foreach (Marker marker in markers)
        {
            // can be destroyed at run-time (e.g. waypoint recreation, but not ammo in current version)
            // ignore released or custom textures here
            if (marker.Target == null)
                continue;

            // output
            Vector3 viewportPoint = cam.WorldToViewportPoint(marker.FocalTrans.position);

            if (marker.InstArrow != null && marker.GetVisualFlag(VisualType.ShowArrow))
                ClipIndicatorInsideScreen(marker.InstArrow.transform, viewportPoint, true, true);

            if (marker.InstTarget != null && marker.GetVisualFlag(VisualType.ShowTarget))
            {
                Transform trans = marker.InstTarget.transform;
                ClipIndicatorInsideScreen(trans, viewportPoint, marker.GetVisualFlag(VisualType.DrawWhenOutside), false);

                if (marker.GetVisualFlag(VisualType.ScaleAtDistance))
                {
                    Vector4 scaleFactor = ScaleFactors[(int)marker.TargetType];

                    float factor = (viewportPoint.z > 0)
                        ? Mathf.Lerp(scaleFactor.z, scaleFactor.w, Mathf.InverseLerp(scaleFactor.x, scaleFactor.y, viewportPoint.z))
                        : scaleFactor.w; // w - close

                    Useful.ChangeTransformLocalScale(trans, Useful.ElemName.XY, factor, factor);
                }
                else if (marker.GetVisualFlag(VisualType.ScaleWhenTilted)) // cockpit - cam under object: show full disc
                {
                    float std = trans.localScale.x;

                    float adjust = Vector3.Dot(-cam.transform.forward, marker.FocalTrans.up) * std;

                    Useful.ChangeTransformLocalScale(trans, Useful.ElemName.Y, adjust);
                }
                else if (marker.GetVisualFlag(VisualType.AdjustLabelPos))
                {
                    float sdiX = -Mathf.Sign(trans.localPosition.x) * LabelOffset.x;
                    float sdiY = -Mathf.Sign(trans.localPosition.y) * LabelOffset.y;

                    // label and shadow
                    Useful.ChangeTransformLocalPos(marker.Label.transform, Useful.ElemName.XY, sdiX, sdiY);
                }
            }
        }
    }
    bool ClipIndicatorInsideScreen(Transform indicator, Vector3 viewportPoint, bool drawWhenOutside, bool rotate)
    {
        viewportPoint.x = viewportPoint.x * 2f - 1f;
        viewportPoint.y = viewportPoint.y * 2f - 1f; // -1..1

        float sign = Mathf.Sign(viewportPoint.z);    // 1/-1

        // be forgiving when aiming directly at the target - still show clipped target
        float xp = viewportPoint.x * wOver2;
        float yp = viewportPoint.y * hOver2;

        float ratio = (yp < 0.1f && yp > -0.1f) ? float.MaxValue : Mathf.Abs(xp / yp);

        // true means that the indicator is beyond the clip area or behind the camera
        bool contains = false;

        if (ratio > aspect) // x is more dominant
        {
            float sdiX = Mathf.Sign(xp);
            if (sign < 0 || sdiX * xp >= wOver2) // to clip: beyond X border or entering behind cam
            {
                contains = true;

                // normal or fancy style
                if (drawWhenOutside)
                    Useful.ChangeTransformLocalPos(indicator, Useful.ElemName.XY, sdiX * sign * wOver2, Mathf.Sign(yp) * sign * wOver2 / ratio);
            }
        }
        else
        {
            float sdiY = Mathf.Sign(yp);
            if (sign < 0 || sdiY * yp >= hOver2) // to clip: beyond Y border or entering behind cam
            {
                contains = true;

                // normal or fancy style
                if (drawWhenOutside)
                    Useful.ChangeTransformLocalPos(indicator, Useful.ElemName.XY, Mathf.Sign(xp) * sign * hOver2 * ratio, sdiY * sign * hOver2);
            }
        }

        // arrows pointing towards out-of-display checkpoint
        if (rotate)
        {
            Vector3 angles = indicator.localEulerAngles;
            angles.z = -Vector2.Angle(Vector2.up, new Vector2(sign * xp, sign * yp)) * Mathf.Sign(sign * xp);
            indicator.localEulerAngles = angles;
        }

        // move directly only if inside the screen
        if (!contains)
        {
            Useful.ChangeTransformLocalPos(indicator, Useful.ElemName.XY, xp, yp);
            return true; // inside screen
        }

        // collapse this marker completely only in targets - original position on map can remain
        if (!drawWhenOutside)
            Useful.ChangeTransformLocalPos(indicator, Useful.ElemName.XY, wOver2 + wOver2, 0f);

        return false;
    }
}
