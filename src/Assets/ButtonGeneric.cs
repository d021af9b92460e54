using UnityEngine;

public class ButtonGeneric : MonoBehaviour
{
    public UILabel Label;
    public UIWidget[] Sprites;
    public UIButtonMessage BttnMessage;
    public BoxCollider BttnCollider;
    public int IdxFirstFrontSprite = -1;


    public Vector3 BttnSize { get { return Sprites[0].transform.localScale; } }


    public void EnableDisableButton(bool enable)
    {
        GetComponent<UIButton>().isEnabled = enable;
    }
    public void EnableDisableFrontSprites(bool enable)
    {
        if (IdxFirstFrontSprite >= 0)
        {
            for (int i = IdxFirstFrontSprite; i < Sprites.Length; ++i)
            {
                Sprites[i].enabled = enable;
            }
        }
    }
    public bool AreFrontSpritesEnabled()
    {
        return (IdxFirstFrontSprite >= 0) && (IdxFirstFrontSprite < Sprites.Length) ? Sprites[IdxFirstFrontSprite].enabled : false;
    }
    public void SetFrontTextValue(string text)
    {
        if (IdxFirstFrontSprite >= 0)
        {
            UILabel frontLabel = Sprites[IdxFirstFrontSprite] as UILabel;

            if (frontLabel != null)
            {
                frontLabel.text = text;
            }
        }
    }
    public void SetInteraction(GameObject target, string funcMame = "", string title = "")
    {
        if (target != null)
        {
            gameObject.SetActive(true);
            BttnMessage.target = target;

            if (!string.IsNullOrEmpty(funcMame))
            {
                BttnMessage.functionName = funcMame;
            }
            if (!string.IsNullOrEmpty(title))
            {
                Label.text = title;
            }
        }
        else
        {
            BttnMessage.target = null;
            gameObject.SetActive(false);
        }
    }
    public void SetDepths(int backDepth)
    {
        Sprites[0].depth = backDepth;

        int frontDepth = backDepth + 1;

        for (int i = 1; i < IdxFirstFrontSprite; ++i)
        {
            Sprites[i].depth = frontDepth++;
        }

        Label.depth = frontDepth;

        for (int i = IdxFirstFrontSprite; i < Sprites.Length; ++i)
        {
            Sprites[i].depth = frontDepth;
        }
    }
    public void SetNewPosAndHeight(float xPos, float yPos, float height)
    {
        Useful.ChangeTransformLocalPos(transform, Useful.ElemName.XY, xPos, yPos);

        if (height > 0)
        {
            float deltaH = height - BttnSize.y;

            // the label is not enlarged because it is going to use the Dynamic overflow so if one line
            // of text is added it will just expand at that level and new lines will be added towards
            // the negative Y axis, bur move it a little bit to align it better
            Transform t = Label.transform;
            float posY = t.localPosition.y;
            Useful.ChangeTransformLocalPos(t, Useful.ElemName.Y, posY + Mathf.Sign(posY) * deltaH * 0.2f);

            int idxLast = IdxFirstFrontSprite >= 0 ? IdxFirstFrontSprite : Sprites.Length;

            // the back sprites get scaled
            for (int i = 0; i < idxLast; ++i)
            {
                t = Sprites[i].transform;
                Useful.ChangeTransformLocalScale(t, Useful.ElemName.Y, t.localScale.y + deltaH);
            }

            // the front sprites get shifted in opposite directionn to its related back sprite
            for (int i = idxLast; i < Sprites.Length; ++i)
            {
                t = Sprites[i].transform;
                posY = t.localPosition.y;
                Useful.ChangeTransformLocalPos(t, Useful.ElemName.Y, posY + Mathf.Sign(posY) * deltaH * 0.5f);
            }

            BttnCollider.size = BttnSize;
        }
    }
}
