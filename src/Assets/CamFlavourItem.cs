/*
 * Shows a camera flavour name between up and down arrows. SetFlavour picks the colour, and Update
 * fades a just-moved highlight from the important colour back to white.
 */
using UnityEngine;

public class CamFlavourItem : MonoBehaviour
{
    public CamPivot.Flavour Flavour; // explicit parameterless

    [Space(5f)]
    public UILabel FlavourLabel;
    public UISprite UpBttnArrow;
    public UISprite DownBttnArrow;

    private const float AnimSpeed = 1f;
    private float anim;


    public void SetFlavour(UIManager manager, CamPivot.Flavour flavour, bool disabled, bool movedNow)
    {
        // Keeping Flavour lets other code read the current flavour without it being passed in.
        Flavour = flavour; // keep it temporary anyway so that can be used it as parameterless

        anim = 0f;

        if (flavour != CamPivot.Flavour.Invalid)
        {
            // Underscores in the enum name are shown as spaces.
            FlavourLabel.text = flavour.ToString().Replace('_', ' ');

            if (!disabled)
            {
                SetNewColor(movedNow ? manager.ImportantColor : Color.white);

                if (movedNow)
                {
                    // The fade starts at 1; at AnimSpeed 1 it reaches 0 after one second of
                    // Useful.RealDT.
                    anim = 1f;
                }
            }
            else
            {
                SetNewColor(manager.WarningColor);
            }
        }
        else
        {
            FlavourLabel.text = "- DISABLED -";
            SetNewColor(manager.WarningColor);
        }
    }

    private void Update()
    {
        if (anim > 0)
        {
            anim -= Useful.RealDT * AnimSpeed;
            SetNewColor(Color.Lerp(Color.white, Useful.UseUIManager.ImportantColor, anim));
        }
    }
    private void SetNewColor(Color color)
    {
        // taken for granted that they have all the same alpha
        float upArwAlpha = UpBttnArrow.alpha;
        float downArwAlpha = DownBttnArrow.alpha;

        UpBttnArrow.color = DownBttnArrow.color = FlavourLabel.color = color;

        UpBttnArrow.alpha = upArwAlpha;
        DownBttnArrow.alpha = downArwAlpha;
    }
}
