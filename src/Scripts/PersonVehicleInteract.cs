using UnityEngine;

public class PersonVehicleInteract : PersonMechanicalInteract
{
    [Space(5)]
    public Transform[] ExitLocations;

    private VehiclePhysics vehicle;
    private CargoItem cargoItem;
    /// <summary>
    /// Turns vehicle, seat, control and door items into interaction buttons on the game panel, and
    /// handles the callbacks those buttons name. Start caches the physics system as VehiclePhysics
    /// and the optional CargoItem. SpecificInteractionWithNewItem picks the button labels and
    /// callbacks from the item's type, its category and whether the person is seated. The callbacks
    /// run only after ValidateSelectedItem passes. They then switch the panel into driving mode,
    /// place the person at a free exit location, or start a cargo drop.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        // This is null when physSystem is not a VehiclePhysics.
        vehicle = physSystem as VehiclePhysics;
        cargoItem = GetComponent<CargoItem>();
    }
    protected override void SpecificUpdateOfSelectedItem(){}

    // Sets up the interaction buttons for the selected item; always returns true
    protected override bool SpecificInteractionWithNewItem()
    {
        /////////////////// INTERACTION WITH VEHICLE
        var selectedItemLocal = selectedItem;
        int[] values = selectedItemLocal.Values;
        // Only tested against zero, to know whether the item carries any values.
        int numIdx = values.Length;
        if (selectedItemLocal.ItemType == PersonInteraction.TypeItem.Vehicle)
        {
            // Taking over the vehicle
            if (cargoItem == null || (cargoItem.InsideCargoBay == false))
            {
                gamePanel.SetInteraction(this, -1f, new string[] { "DRIVE", "OnDrive" });
                Buttons[0].EnableDisableFrontSprites(false);
            }
            else
            {
                string actionName = cargoItem.DroppableFromCargoBay ? "AIRDROP" : "JETTISON";
                gamePanel.SetInteraction(this, -1f, new string[] { "DRIVE", "OnDrive", actionName, "OnDrop" });
                Buttons[0].EnableDisableFrontSprites(false);
                Buttons[1].EnableDisableFrontSprites(false);
            }
        }
        else
        {
            bool isPersonSeated = person.InSeatedMode;
            /////////////////// INTERACTION WITH SEAT
            if (selectedItemLocal.ItemCateg == CategoryItem.Seat)
            {
                crtSeatedLabel = selectedItemLocal.ItemType == PersonInteraction.TypeItem.PassengerBed ? StrInBedLabel : StrOnSeatLabel;
                // User interaction if on seat and pilotable seat
                if ((numIdx > 0) && (selectedItemLocal.IsPilotingSeat))
                {
                    SetSeatInteraction(false, new string[] { "DRIVE", "OnSeatResumeDriving" });
                    Buttons[1].EnableDisableFrontSprites(false);
                }
                else 
                {
                    SetSeatInteraction(false, new string[0]);
                }
            }
            /////////////////// INTERACTION WITH OTHER
            else if (selectedItemLocal.ItemType == PersonInteraction.TypeItem.VehicleControls)
            {
                int vertButtIdx;
                const string seatedString = "DRIVE";
                const string actionDrive = "OnControlsDrive";
                const string exitString = "EXIT";
                const string actionExit = "OnExitVehicle";

                var gpInst = gamePanel;
                // When seated, the seat interaction takes the first button slot, so the drive/exit
                // pair starts at index 1 instead of 0.
                if (isPersonSeated)
                {
                    vertButtIdx = 1;
                    SetSeatInteraction(true, new string[] { seatedString, actionDrive, exitString, actionExit });
                }
                else
                {
                    vertButtIdx = 0;
                    gpInst.SetInteraction(this, -1f, new string[] { seatedString, actionDrive, exitString, actionExit });
                }
                // Non specific buttons should correspond to vertical slots
                Buttons[vertButtIdx].EnableDisableFrontSprites(false);
                Buttons[vertButtIdx+1].EnableDisableFrontSprites(false);
            }
            else if (selectedItemLocal.ItemCateg == CategoryItem.Door)
            {
                int vertButtIdx;
                const string doorOpenSeat = "OPENED";
                const string actionDoor = "OnDoorOpen";

                var gpInst = gamePanel;
                if (isPersonSeated)
                {
                    vertButtIdx = 1;
                    SetSeatInteraction(true, new string[] { doorOpenSeat, actionDoor });
                }
                else
                {
                    vertButtIdx = 0;
                    gpInst.SetInteraction(this, -1f, new string[] { doorOpenSeat, actionDoor });
                }

                // Non specific buttons should correspond to vertical slots
                var doorOperation = Interior.DoorsOperations[values[0]];
                doorOperation.AssignButton(Buttons[vertButtIdx], 1);

                // A removed door keeps its front sprite shown after AssignButton.
                if (doorOperation.CrtDoorState == global::Interior.DoorState.Removed)
                    Buttons[vertButtIdx].EnableDisableFrontSprites(true);
            }
        }
        return true;// it says the person may visit the new item
    }
    protected override void LeaveSeat(bool resetPersonPosNearSeat)
    {
        base.LeaveSeat(resetPersonPosNearSeat);
        // Only when the person is asked to be repositioned near the seat and the vehicle is
        // drivable is the person re-placed inside the vehicle.
        if (resetPersonPosNearSeat && vehicle.CanBeDrivenOnProxy)
        {
            (person.PhysSystem as PersonPhysics).ResetPosInside(vehicle, false);
        }
    }
    public Transform GetValidPersonExitLocation(PersonPhysics personPhys)
        => GetValidPersonExitLocation(0.24f, 1.3f, personPhys.CheckMask.value);
    protected Transform GetValidPersonExitLocation()
        => GetValidPersonExitLocation(0.24f, 1.3f, (person.PhysSystem as PersonPhysics).CheckMask.value);
    /// <summary>
    /// Tries ExitLocations in array order and returns the first spot clear of colliders in
    /// layerMask, or null when none is clear.
    /// </summary>
    protected Transform GetValidPersonExitLocation(float radiusPerson, float height, int layerMask)
    {
        const float k = 2.0f;

        foreach (Transform exitLoc in ExitLocations)
        {
            Vector3 exitPos = exitLoc.position;
            Vector3 exitFwd = exitLoc.forward;
            // The z scale of each exit transform is read as a bumper length ahead of the exit
            // point.
            float exitBumper = exitLoc.localScale.z;
            // The ray starts one bumper length in front of the exit and casts back past it by the
            // person's radius. The capsule then tests the standing volume. With the defaults
            // (radius 0.24, height 1.3) the sphere centres lie 0.24 and 0.82 above the exit, so
            // the capsule covers 0 to 1.06 above it.
            if ((Physics.Raycast(exitPos + exitFwd * exitBumper, -exitFwd, exitBumper + radiusPerson, layerMask) == false) && (Physics.CheckCapsule(exitPos + Vector3.up * radiusPerson, exitPos + Vector3.up * (height - k * radiusPerson), radiusPerson, layerMask) == false))
            {
                return exitLoc;
            }
        }
        return null;
    }

    ////////////////////////////////////////////////////// CALLBACKS

    // Behaviours
    void OnDrive()
    {
        if (ValidateSelectedItem(CategoryItem.Other, -1))
        {
            TryDriving();
        }
    }
    void OnControlsDrive()
    {
        if (ValidateSelectedItem(CategoryItem.Other, -1))
        {
            TryDriving(CamPivot.Flavour.Cockpit_Captain);
        }
    }
    void OnSeatResumeDriving()
    {
        if (ValidateSelectedItem(CategoryItem.Seat, 0))
        {
            TryDriving(CamPivot.Flavour.Cockpit_Captain);
        }
    }
    /// <summary>
    /// The default Invalid flavour is what OnDrive passes, while the cockpit callbacks request the
    /// captain camera.
    /// </summary>
    void TryDriving(CamPivot.Flavour camFlavour = CamPivot.Flavour.Invalid)// Requested by OnDrive, OnControlsDrive, OnSeatResumeDriving
    {
        // Two warnings are possible: CantDrive when the vehicle cannot be driven, and
        // CantExitCargoBay when it is drivable but still held in a bay.
        if (vehicle.CanBeDrivenOnProxy)
        {
            if (vehicle.CanExitCargoBay)// If the vehicle is out of the cargo bay
            {
                // The parachute is cleaned up before the panel coroutine switches control to the
                // vehicle.
                person.Parachute.DeflateCleanup(true);
                StartCoroutine(gamePanel.ChangeModeByPhysSystem(vehicle, camFlavour));
                Useful.PlayClickButtonSound();
            }
            else
            {// if in cargo bay: mention that it cann't go out
                gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.CantExitCargoBay);
            }
        }
        else
        {
            gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.CantDrive);
        }
    }
    void OnExitVehicle()
    {
        // The vehicle must also allow leaving at its current place and be drivable before any exit
        // spot is searched.
        if (ValidateSelectedItem(CategoryItem.Other, -1) && vehicle.CanBeLeftHere && vehicle.CanBeDrivenOnProxy)
        {
            Transform exitLoc = GetValidPersonExitLocation();
            if (exitLoc != null)// If at least one location outside is free, from where the character may enter
            {
                // Passing false here stops LeaveSeat from re-placing the person inside the vehicle
                // just before the move to the exit.
                if (person.InSeatedMode) { LeaveSeat(false); }

                (person.PhysSystem as PersonPhysics).ResetPos(exitLoc);
                Useful.PlayClickButtonSound();
            }
        }
    }
    void OnDrop()
    {
        if (ValidateSelectedItem(CategoryItem.Other, -1))
        {
            CargoBay cb = cargoItem.InsideCargoBay;
            // The click sound plays only when the bay accepts the drop.
            if ((cb != null) && cb.BeginCargoDrop(cargoItem)) Useful.PlayClickButtonSound();
        }
    }

}
