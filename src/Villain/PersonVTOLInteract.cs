/// <summary>
/// Lets a walking person adjust a VTOLDemo's wings angle, blade length and blade pitch through the
/// game panel slider. Update clears the area and interaction while the camera is not on a person.
/// Otherwise it marks the area Outside, looks up PersonUserInput from the current camera pivot
/// once, and refreshes the interaction every frame. SetInteraction skips while
/// CanTrySetNewInteraction is false, records the previous item, and shows an empty panel when no
/// item is selected. A selected item of another type still returns true without updating the panel.
/// The slider callbacks named in the panel strings write back only if the selected item still has
/// the matching type.
/// </summary>
public class PersonVTOLInteract : PersonInteraction
{
    protected VTOLDemo vtolDemo;

	// Initialization
    protected override void Start()
	{
		base.Start();
        vtolDemo = GetComponent<VTOLDemo>();
	}

    // Method called every frame
	protected override void Update()
    {
        if (!cams.IsCrtPivotPerson) {
            // Player using some other vehicle
            if (areaType != TypeArea.Undefined) {
                areaType = TypeArea.Undefined;
                selectedItem = null;
                SetInteraction();
            }
        } else {
            // Player is inside and walking around person vehicule
            if (areaType == TypeArea.Undefined) {
                // Log area
                areaType = TypeArea.Outside;
                if (person == null) {
                    person = cams.CrtCamPivot.GetComponentInParent<PersonUserInput>(); // eg: doesnt find in asteroids
                }
            }
            SetInteraction();
        }
    }

    protected void SetInteraction()
    {
        // Dont update in case player is swapping items
        if (!CanTrySetNewInteraction()) {
            return;
        }
        prevSelectedItem = selectedItem;

        // Set subclass type interaction
        if (!SetInteractionSelectedItem()) {
            // Player can't interact with anything
            gamePanel.SetInteraction(null, -1f, new string[0]);
        }
    }

    protected virtual bool SetInteractionSelectedItem()
    {
        if (selectedItem != null) {
            if (selectedItem.ItemType == TypeItem.Wings) {
                gamePanel.SetInteraction(this, vtolDemo.CrtWingsAngRelative,
                    new string[] { "WINGS ANGLE", "OnWingsAngle" });
            } else if (selectedItem.ItemType == TypeItem.BladesLen) {
                gamePanel.SetInteraction(this, vtolDemo.CrtBladesExtRelative,
                    new string[] { "BLADES LENGTH", "OnBladesLength" });
            } else if (selectedItem.ItemType == TypeItem.BladesAng) {
                gamePanel.SetInteraction(this, vtolDemo.CrtBladesAngRelative,
                    new string[] { "BLADES PITCH", "OnBladesAngle" });
            }
            return true;
        } else {
            return false;
        }
    }

    private void OnWingsAngle(float sliderVal)
    {
        if (ValidateSelectedItemByType(TypeItem.Wings)) {
            vtolDemo.CrtWingsAngRelative = sliderVal;
        }
    }

    private void OnBladesLength(float sliderVal)
    {
        if (ValidateSelectedItemByType(TypeItem.BladesLen)) {
            vtolDemo.CrtBladesExtRelative = sliderVal;
        }
    }

    private void OnBladesAngle(float sliderVal)
    {
        if (ValidateSelectedItemByType(TypeItem.BladesAng)) {
            vtolDemo.CrtBladesAngRelative = sliderVal;
        }
    }
}
