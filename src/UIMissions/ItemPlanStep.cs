/*
 * Places one mission plan step row under a parent at a given Y, shows the step text and sizes its
 * frame and collider to the text height, returning that height so rows can be stacked.
 */
using UnityEngine;

public class ItemPlanStep : MonoBehaviour
{
    private const float AddedHeight = 20;
    private const float ZOffset = -1;
    private const float ColliderBorder = 10;

    public Transform Frame;
    public UILabel Label;
    public BoxCollider Box;

    //must be called imediately after Instantiate
    public float Init(Transform parent, Mission.PlanSteps step, float yPos) {
        Label.text = step.Text;
                
        transform.parent = parent;
        transform.localPosition = new Vector3(0, yPos, ZOffset);
        transform.localEulerAngles = Vector3.zero;
        transform.localScale = Vector3.one;

        // Example: relativeSize.y 2 at Y scale 18 gives 36 + 20 = 56; the collider is then centred
        // at -28 and is 66 tall.
        float height = Label.relativeSize.y * Label.transform.localScale.y + AddedHeight;

        Useful.ChangeTransformLocalScale(Frame, Useful.ElemName.Y, height);
        Box.center = Useful.ChangeVector3(Box.center, Useful.ElemName.Y, -height * 0.5f);
        Box.size = Useful.ChangeVector3(Box.size, Useful.ElemName.Y, height + ColliderBorder);

        return height;
    }
}
