// Stand-in for NGUI's panels and layout (UIPanel, UIRoot, UITable, UIDraggablePanel, UIDragPanelContents): values only, scrolling moves the panel.
using UnityEngine;

public partial class UIPanel : MonoBehaviour
{
	public float alpha = 1f;
	public Vector4 clipRange;

	public void SetAlphaRecursive(float val, bool rebuildList)
	{
		foreach (UIPanel p in GetComponentsInChildren<UIPanel>()) p.alpha = val;
	}
}

public partial class UIRoot : MonoBehaviour
{
	public int activeHeight = 720;
}

public partial class UITable : MonoBehaviour
{
}

public partial class UIDraggablePanel : MonoBehaviour
{
	UIPanel mPanel;

	public UIPanel panel { get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; } }

	public void Awake() { mPanel = GetComponent<UIPanel>(); }

	public void UpdateScrollbars(bool recalculateBounds) { }

	public void RestrictWithinBounds(bool instant) { }

	// Moves the contents by `relative`, the clip window the other way, as a drag does.
	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel p = panel;
		if (p == null) return;
		Vector4 cr = p.clipRange;
		cr.x -= relative.x;
		cr.y -= relative.y;
		p.clipRange = cr;
	}
}

public partial class UIDragPanelContents : MonoBehaviour
{
	public UIDraggablePanel draggablePanel;
}
