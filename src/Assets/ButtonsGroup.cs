/*
 * Shows or hides a group of buttons; showing it also checks its start checkbox, if one is set.
 */
using UnityEngine;

public class ButtonsGroup : MonoBehaviour
{
    public UICheckbox StartCheckbox;
    public MenuBase RelatedMenu;


    public bool ActiveSelf { get { return gameObject.activeSelf; } }


    public void SetActive(bool value)
    {
        gameObject.SetActive(value);

        if (value && (StartCheckbox != null))
        {
            StartCheckbox.isChecked = true;
        }
    }
}
