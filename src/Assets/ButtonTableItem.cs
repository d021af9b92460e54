/*
 * Sets up one entry in a table of buttons. Init puts it under a parent with a reset local
 * transform and wires up its message target and the drag panel above it. SetLocalPosition places
 * items in a grid, row by row.
 */
using UnityEngine;

public class ButtonTableItem : MonoBehaviour
{
    public UILabel Label;
    public UISprite Image;
    public UIButtonMessage BttnMessage;
    [Space(5f)]
    public UIButtonTween BttnTween;
    public Transform Expandable;    // when the the collapsable button is pressed, the table gets expanded
    [Space(5f)]
    public UIDragPanelContents Drag;
    [HideInInspector]
    public MonoBehaviour Attachement;


    /// <summary>
    /// A null name, target or function name keeps the value already on the prefab.
    /// </summary>
    public void Init(string name, MonoBehaviour attachement, Transform parent, GameObject targetMessage = null, string funcName = null)
    {
        if (name != null)
        {
            Label.text = name;
        }
        if (targetMessage != null)
        {
            BttnMessage.target = targetMessage;
        }
        if (funcName != null)
        {
            BttnMessage.functionName = funcName;
        }

        Attachement = attachement;
        // The transform is reset after reparenting so the item sits at the parent's origin with
        // unit scale.
        transform.parent = parent;
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
        transform.localScale = Vector3.one;
        Drag.draggablePanel = parent.GetComponentInParent<UIDraggablePanel>();
    }
    /// <summary>
    /// pos and idxInRow are a cursor the caller keeps across calls. For example, with 3 per row and
    /// a size of (100,50) starting at (0,0), items go to (0,0), (100,0) and (200,0), and the cursor
    /// then wraps to (0,-50).
    /// </summary>
    public void SetLocalPosition(ref Vector2 pos, Vector2 size, ref int idxInRow, int numPerRow)
    {
        transform.localPosition = new Vector3(pos.x, pos.y);

        ++idxInRow;
        if (idxInRow < numPerRow)
        {
            pos.x += size.x;
        }
        else
        {
            idxInRow = 0;
            pos.x -= size.x * (numPerRow - 1);
            pos.y -= size.y;
        }
    }
    public void SetImage(string spriteName, bool pixelPerfect = true)
    {
        Image.spriteName = spriteName;
        if (pixelPerfect)
        {
            Image.MakePixelPerfect();
        }
    }
}
