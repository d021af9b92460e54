using System.Collections.Generic;
using UnityEngine;

/** 
 * An abstract class for mechanical interaction with PhysSystems. This class only checks for instersections on the
 * closest InteractiveItem in distance, and lets the derived class interact with specific mechanics implemented inside.
 * 
 * @see PersonInteraction.ExplicitInit
 */
public abstract class PersonMechanicalInteract : PersonInteraction {

	[Space(6)]
	public Interior Interior;
	public Useful.Area InteriorArea;
	[Space(6)]
	public bool CockpitHasOuterDoors;
	public Cockpit Cockpit;
	public Useful.Area CockpitArea;

    protected PhysSystem physSystem;

    //! METHODS

    // Specific mechanical interactions are performed to the new item (use prevSelectedItem for nulls)
    protected abstract bool SpecificInteractionWithNewItem ();
	// Continous update, only called if selectedItem != null and is not a seat category.
	protected abstract void SpecificUpdateOfSelectedItem ();
	[Space(8)]
	// For now player is not allowed to be outside while using weapons, blindfire SFX is only attenuated when
	// person is inside a vehicle. Whenever player is out there is no self-created sounds attenuation
	[RangeAttribute(0.7f, 1.0f)]
	public float DoorsOpenAtten = 0.90f;
	[RangeAttribute(0.7f, 1.0f)]
	public float InteriorAtten = 0.97f;
	[RangeAttribute(0.7f, 1.0f)]
	public float CockpitAtten = 1.0f;

	protected override void Start () {
        base.Start();

        physSystem = GetComponent<PhysSystem>();

        Useful.EventReceivers ev = new Useful.EventReceivers();
		ev.SetObjectAndFunc(gameObject, "OnInteriorChanged");
		// The person's listener is added to this Bulkhead's List of listeners
		Interior.DoorsStatesChangedReceivers.Add(ev);
    }
    protected override void Update() {
        // Stop interacting when controlling another movable (before and after actually look for selected one)
        if (!cams.IsCrtPivotPerson) {
            EndInteraction();
            return;
        }

        // Stop controlling boat (i.e player can be free to look around after bodyDestroyed)
        if (physSystem.IsBodyDestroyed) {
            EndInteraction();
            physSystem.DisableProxyColliders();
            return;
        }

        if (areaType == TypeArea.Undefined) {
            // This is the only time it is allowed to call DetectArea + such things in Update and not in MoveCam
            DetectArea(cams.transform.position, true);

            if (person == null) person = cams.CrtCamPivot.GetComponentInParent<PersonUserInput>();
        }

        // Show inside and/or cockpit if necessary
        Interior.ChangeInnerObjectsVisibility((areaType & TypeArea.Inside) != 0);
        ShowCockpit((areaType & TypeArea.Cockpit) != 0);

        bool isSeated = person.InSeatedMode;
        SetInteraction(isSeated);

        if (selectedItem != null && selectedItem.ItemCateg != CategoryItem.Seat) SpecificUpdateOfSelectedItem();
    }

    void SetInteraction (bool isSeated = false) {
        if (!CanTrySetNewInteraction()) return;

        // Update buttons of latest item, if there is one
        if (prevSelectedItem != null) {
            // Actions affected by mechanical item operations
            int[] vals = prevSelectedItem.Values;
            int valsLen = vals.Length;
            if (prevSelectedItem.ItemCateg == CategoryItem.Door) {
                // Door operation buttons
                for (int j = 0; j < valsLen; j++)
                    Interior.DoorsOperations[vals[j]].AssignButton(Buttons[j], -1);
            }
        }
        prevSelectedItem = selectedItem;
        // Update panel with new item, if there is one

        if (selectedItem != null) {
            // Do interention with selected item
            if (!SpecificInteractionWithNewItem()) {
                // Nothing was performed, clear interaction
                selectedItem = null;
                if (isSeated) SetSeatInteraction(true);
                else gamePanel.SetInteraction(null);
            }
        }
        else {// Nothing selected yet
            if (isSeated) SetSeatInteraction(true);
            else gamePanel.SetInteraction(null);
        }
    }
    protected void SetSeatInteraction (bool isSeatedNow, params string[] otherLabelsAndFunctions) {
        if (otherLabelsAndFunctions.Length > 1) {
            if (otherLabelsAndFunctions.Length == 4) {
                gamePanel.SetInteraction(this, -1.0f, crtSeatedLabel, StrSeatedFunc, otherLabelsAndFunctions[0], otherLabelsAndFunctions[1],
                    otherLabelsAndFunctions[2], otherLabelsAndFunctions[3]);
            }
            else {
                gamePanel.SetInteraction(this, -1.0f, crtSeatedLabel, StrSeatedFunc, otherLabelsAndFunctions[0], otherLabelsAndFunctions[1]);
            }
        }
        else {
            gamePanel.SetInteraction(this, -1.0f, crtSeatedLabel, StrSeatedFunc);
            if (isSeatedNow) Lines.SetActive(false);
        }

        // Enable front images if loaded
        Buttons[0].EnableDisableFrontSprites(isSeatedNow);
    }
    void EndInteraction() {
        // End interaction everywhere
        if (areaType != TypeArea.Undefined) {
            areaType = TypeArea.Undefined;
            Interior.ChangeInnerObjectsVisibility(false);
            selectedItem = null;
            SetInteraction();
        }
    }

    protected override void DetectArea(Vector3 camPos, bool reset = false) {
        float doorsAtten;
        float dragPadding = reset ? 0.0f : MaxDistOutsidePadding;

        if (InteriorArea.CheckInside(camPos)) {
            areaType = TypeArea.Inside;

            if (CheckInsideCockpitArea(camPos)) {
                // Pilot is inside cockpit
                areaType |= TypeArea.Cockpit;

                if (CockpitHasOuterDoors) {
                    areaType |= TypeArea.Border;
                    doorsAtten = Interior.CheckAllDoorsClosed() ? CockpitAtten : DoorsOpenAtten;
                }
                else {
                    doorsAtten = CockpitAtten;
                }
            }
            else {
                // Pilot is only in the interior main part (outside cockpit)
                areaType |= TypeArea.Border;
                doorsAtten = Interior.CheckAllDoorsClosed() ? InteriorAtten : DoorsOpenAtten;
            }
        }
        else {
            areaType = TypeArea.Outside | TypeArea.Border;
            doorsAtten = 0.0f;
        }
        Useful.UseSFXManager.TrySetInsideAttenuation(doorsAtten, dragPadding);
    }
    protected virtual bool CheckInsideCockpitArea(Vector3 camPos) {
        return CockpitArea.CheckInside(camPos);
    }

    protected void ShowCockpit(bool show) {
        // Cockpit already in state
        if (Cockpit.IsInside == show) return;
        Cockpit.PrepareForInsideView(show);

        Cockpit.HUDPivot state = show ? Cockpit.HUDPivot.OtherInterior : Cockpit.HUDPivot.None;
        Cockpit.SwitchHUDAndScreens(state);
    }
    protected virtual void LeaveSeat (bool resetPersonPosNearSeat) {
        person.ToggleSeated(cams);
        physSystem.GetComponent<CamViews>().ChangeNearObjects(false);
        gamePanel.SetInteraction(null);
    }
    protected void OnSeatDown() {
        // The only way to select an item of categ seat while being seated, is to call OnSeatDown
        if (ValidateSelectedItem(CategoryItem.Seat)) {
            InteractiveItem seatObj = selectedItem;

            // Determine exit tranform and location from selected item
            int exitIdx = 0, crtCamLocIdx = 0;
            int valsIdxUp = seatObj.IsPilotingSeat ? 1 : 0;
            if (seatObj.Values.Length > valsIdxUp) {
                exitIdx = seatObj.Values[valsIdxUp];
                if (seatObj.Values.Length > valsIdxUp + 1) crtCamLocIdx = seatObj.Values[valsIdxUp + 1];
            }
            bool isSeated = person.ToggleSeated(cams, physSystem, seatObj.Container, exitIdx, crtCamLocIdx);

            // While in seated mode, avoid objects from being taken too close
            physSystem.GetComponent<CamViews>().ChangeNearObjects(isSeated);
            Useful.PlayClickButtonSound();
        }
        // Person sit up from seat (any seat possible, not just boat's seats)
        else if (person.InSeatedMode) {
            LeaveSeat(true);
            Useful.PlayClickButtonSound();
        }
    }
    protected void OnDoorOpen() {
        if (ValidateSelectedItem(CategoryItem.Door, 0)) {
            InteractiveItem doorObj = selectedItem;
            Interior.DoorOperationToggle(doorObj.Values[0], true);
        }
    }
    protected void OnDoorOpenAlt() {
        if (ValidateSelectedItem(CategoryItem.Door, 1)) {
            InteractiveItem doorObj = selectedItem;
            Interior.DoorOperationToggle(doorObj.Values[1], true);
        }
    }

    void OnInteriorChanged (int cam1Doors2) {
        // Evaluate only when player is inside THIS physyscs system (could cause problems with multi person)
        if (cams.IsCrtPivotInside && cams.CrtCamPhysSystem == physSystem) {
            float doorsAtten;
            if (cam1Doors2 == 1 || CheckInsideCockpitArea(cams.transform.position)) {
                doorsAtten = CockpitHasOuterDoors ? (Interior.CheckAllDoorsClosed() ? CockpitAtten : DoorsOpenAtten) : CockpitAtten;
            }
            else {
                doorsAtten = Interior.CheckAllDoorsClosed() ? InteriorAtten : DoorsOpenAtten;
            }
            // Set to play all SFX from person attenuated
            if (Useful.UseCrtControllable.PhysSystem == physSystem)
                Useful.UseSFXManager.TrySetInsideAttenuation(doorsAtten, 0.0f);
        }
    }
}
