/*
 * Common base for the items of a path, points and segments. It gives them a shared switch for
 * showing gizmos, a gizmo color that depends on the edit-mode selection, transform shortcuts, and
 * a link check that accepts only items under the same parent path.
 */
using UnityEngine;

public abstract class PathItem : MonoBehaviour
{
    /// <summary>
    /// Stamp that is compared with a caller's marker so that one traversal adds each item only
    /// once. AddSegmentsToList shows it in use.
    /// </summary>
    [HideInInspector] public int OperationMarker;
    public static bool DrawGizmosAlways;

    public abstract Path PathParent { get; }
    protected abstract Color SelectedGizmoColor { get; }
    protected abstract Color NormalGizmoColor { get; }

    public static PathItem CrtSelectedInEditMode = null;

    public Vector3 Position { get { return transform.position; } }
    public Vector3 LocalPosition { get { return transform.localPosition; } }
    public Vector3 Forward { get { return transform.forward; } }

    protected bool CanDrawGizmo() { return DrawGizmosAlways; }
    public Color GetCurrentGizmoColor()
    {
        return this == CrtSelectedInEditMode ? SelectedGizmoColor : NormalGizmoColor;
    }

    public virtual bool CanLinkTo(PathItem other)
    {
        return other != null && PathParent == other.PathParent;
    }
}
