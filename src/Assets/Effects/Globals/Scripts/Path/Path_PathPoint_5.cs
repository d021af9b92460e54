/*
 * Draws each point as a cube gizmo, in the full color when it is the edit-mode selection and in a
 * paler tint otherwise, using a shared size that can be rescaled.
 */
using UnityEngine;

public sealed partial class PathPoint : PathItem
{
    public static readonly Color C1 = new Color(0.8f, 0f, 0.8f);
    public static readonly Color C2 = Color.Lerp(C1, Color.white, 0.5f);

    protected override Color SelectedGizmoColor { get { return C1; } }
    protected override Color NormalGizmoColor { get { return C2; } }

    private static Vector3 GizmoSize = Vector3.one * HeightFromGround * 2f;

    public void OnDrawGizmos()
    {
        if (!CanDrawGizmo()) return;
        Gizmos.color = GetCurrentGizmoColor();
        Gizmos.DrawCube(Position, GizmoSize);
    }

    public static void RefreshGizmosScale(float scaleXZ, float scaleY = 1)
    {
        // Starts from the base size on each call, so scales replace each other instead of
        // compounding. For example, scaleXZ 2 gives 3.2 by 1.6 by 3.2.
        GizmoSize = Vector3.one * HeightFromGround * 2f;
        GizmoSize.x *= scaleXZ;
        GizmoSize.y *= scaleY;
        GizmoSize.z *= scaleXZ;
    }
}
