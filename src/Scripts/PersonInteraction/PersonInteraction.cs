using System;
using System.Collections.Generic;
using UnityEngine;

/**
 * Script to use on a vehicle's game object.
 * 
 * It casts rays from the main camera position in its forward direction to evaluate which item is in front,
 * required for interaction and mostly done through ray checks against their spheres (InteractiveItem).
 * 
 * @see PersonUserInput, InteractiveItem
 */
public abstract class PersonInteraction : ExplicitInitBehaviour {

    /** Type of area for each object in order for the player to interact with. */
    public enum TypeArea : byte {
        Undefined = 0,
        Outside = 1 << 0,
        Border = 1 << 1,
        Inside = 1 << 2,
        Cockpit = 1 << 3,
        CargoBay = 1 << 4
    }
    /** Categories of the interactive items. */
    public enum CategoryItem {
        Seat = 0,
        Door = 1,
        Flaps = 2,
        Engine = 3,
        Other = 4
    }
    /** Any other VehicleBase script that requires user interaction should add a distinct, large, value here,
     * instead of having a separate class for it (like PersonInteractionBoat). This is due to maintabilty and
     *  optimization concerns, as trying to cast to a number of VehicleBase inheritors would be a heavy task
     *  done too frequently. */
    public enum TypeItem {
        CaptainSeat = 1,// Optional params (ExitLeft = 0 | ExitRight = 1) [ | CamLocIdx]
        CopilotSeat = 2,// Optional params same as above, but OtherSeat.ExitRight = 1 is impossible (LoadGearMesh idx)
        JumpSeat = 3,   // Optional param (ExitLeftOrFirst = 0 | ExitRightOrLast = 1) here is used ExitRightOrLast
        
        FlightPanel = 6,    // EFB or Flight Plan
        VehicleControls = 151,
        
        Door = 10,  // In and out + Optional param (Door operations indices here and for Other)
        ParaDoor = 11,// In and out + Mandatory params optional are the same from above
        EmergencyDoor = 12,// For whom in PersonController has Others, those Door.IsFrontDoor == false
        CockpitDoor = 13,// Mandatory params optional are the same from above
        InnerDoor = 14,
        
        PassengerSeat = 20, // Optional params same as (Copilot) but GearMeshIdx is not required
        PassengerBed = 21,  // Optional params for ExitLeft = 0 | ExitRight = 1 are swapped (ExitRight == 0)
        
        CargoRamp = 25, // ON and OFF operations. One param is mandatory, the operation index.
        
        Wings = 28,
        Flaps = 30,
        Spoilers = 31,
        Ailerons = 32,
        Elevator = 33,
        Rudder = 34,
        
        Engine = 40,
        BladesAng = 42,
        BladesLen = 43,
        
        Gear = 45,
        
        RefuelingProbe = 55,
        Strobes = 50,
        
        CargoHookIn = 60,
        CargoHookOut = 61,
        
        Vehicle = 150,
        Cargo = 180
    }
    /** Colliders of this type and respective behaviour/mode/category. */
    [Serializable]
    public sealed class InteractiveItem {

        public string Params;
        public TypeItem ItemType;
        [HideInInspector]
        public CategoryItem ItemCateg;
        public TypeArea AreaType;
        public Transform Container;
        // These quaternions are composed with xyz storing local position and w being radius squared.
        // Exception: the first quaternion is a plane (xyz for local normal, w for local position).
        public Vector4[] Spheres;
        [HideInInspector]
        public int[] Values; // Value meaning is given by type or is part of an array meaning
        [HideInInspector]
        public int UniqueId;

        public bool IsPilotingSeat { get { return ItemType == TypeItem.CaptainSeat || ItemType == TypeItem.CopilotSeat; } }

        /** All items from scene should call this once, before everything, at PersonInteraction.ExplicitInit */
        public void Init () {
            bool isUndef = AreaType == TypeArea.Undefined;
            if (ItemType <= TypeItem.JumpSeat) {
                ItemCateg = CategoryItem.Seat;
                if (isUndef) AreaType = TypeArea.Cockpit;
            }
            else if (ItemType == TypeItem.FlightPanel || ItemType == TypeItem.VehicleControls) {
                ItemCateg = CategoryItem.Other;
                if (isUndef) AreaType = TypeArea.Cockpit;
            }
            else if (ItemType < TypeItem.EmergencyDoor) {
                ItemCateg = CategoryItem.Door;
                if (isUndef) AreaType = TypeArea.Border;
            }
            else if (ItemType <= TypeItem.PassengerBed) {
                ItemCateg = (ItemType <= TypeItem.InnerDoor) ? CategoryItem.Door : CategoryItem.Seat;
                if (isUndef) AreaType = TypeArea.Inside;
            }
            else if (ItemType == TypeItem.CargoRamp) {
                ItemCateg = CategoryItem.Door;
                if (isUndef) AreaType = TypeArea.Border;
            }
            else {
                if (isUndef) AreaType = TypeArea.Outside;
                if (ItemType == TypeItem.Flaps) ItemCateg = CategoryItem.Flaps;
                else if (ItemType == TypeItem.Engine) ItemCateg = CategoryItem.Engine;
                else {
                    ItemCateg = CategoryItem.Other;
                    if (ItemType == TypeItem.CargoHookIn && isUndef) AreaType = TypeArea.Inside;
                }
            }

            const char SeparatorChar = '_';
            string[] splittedValues = Params.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
            Params = splittedValues[0].Replace(SeparatorChar, ' ');
            int valsIdx = splittedValues.Length - 1;
            Values = new int[valsIdx];
            for (int i = 0; i < valsIdx; i++)
                Values[i] = Useful.TryParseInt(splittedValues[i + 1]);

            Vector4 tmpSphere;
            for (int i = 0; i < Spheres.Length; i++) {
                tmpSphere = Spheres[i];
                if (tmpSphere.w > 0.0f) {
                    tmpSphere.w *= tmpSphere.w;
                    Spheres[i] = tmpSphere;
                }
                else {
                    planarIntersection = true;
                    tmpSphere.x *= 0.5f;
                    tmpSphere.y *= 0.5f;
                    tmpSphere.z *= 0.5f;
                    Spheres[i] = tmpSphere;
                    break;
                }
            }
            UniqueId = NextUniqueId++;
        }
        /** Checks distance from a position to the direction, inside spheres. Return -1 for no intersection.
         * @param pos Ray's position
         * @param dir Ray's direction
         * @param areaType Where the player is located.
         * @param maxDist How far the player can reach for the spheres.
         * @return Distance for the closest intersection point. -1 for no intersection. */
        public float CheckRay(Vector3 pos, Vector3 dir, TypeArea areaType, float maxDist) {
            // If area types are incompatible then nothing would intersect (can avoid being wrong by return -1.0f)
            if ((areaType & AreaType) == 0) return -1.0f;

            if (!planarIntersection) {
                maxDist += (AreaType == TypeArea.Outside) ? MaxDistOutsidePadding : MaxDistInsidePadding;

                pos = Container.InverseTransformPoint(pos);
                dir = Container.InverseTransformDirection(dir);
                for (int i = 0; i < Spheres.Length; i++) {
                    Vector4 s = Spheres[i];
                    Vector3 spherePos = new Vector3(s.x, s.y, s.z);
                    float auxDist = Vector3.Dot(spherePos - pos, dir);
                    if (auxDist < 0.0f || auxDist > maxDist + s.w) continue;
                    if (Vector3.SqrMagnitude(pos + (dir * auxDist) - spherePos) < s.w) return auxDist;
                }
            }
            else {
                float normSide = Vector3.Dot(pos - Container.position, Container.forward);

                Vector4 plane = Spheres[0];
                plane.w = Mathf.Sign(normSide);
                float auxDist = Useful.IntersectPlane(pos, dir, Container, plane);
                if (auxDist <= maxDist) return auxDist;
            }
            return -1.0f;
        }
        bool planarIntersection;
    }


    public InteractiveItem[] Items;
    [HideInInspector]
    public List<ButtonGeneric> Buttons;
    [HideInInspector]
    public UISlider Slider;
    [HideInInspector]
    public GameObject Lines;
    // Hard-coded sprite names
    protected readonly string StrOnSeatLabel = "SEATED";
    protected readonly string StrInBedLabel = "RESTING";
    protected readonly string StrSeatedFunc = "OnSeatDown";

    protected PersonUserInput person;
    protected FollowCams cams;
    protected PanelGame gamePanel;

    protected const float MaxDistIntersect = 100.0f;
    // Should also be higher than max hand range
    protected const float MaxDistOutsidePadding = 1.5f;
    protected const float MaxDistInsidePadding = 0.2f;
    protected TypeArea areaType;
    protected InteractiveItem selectedItem;
    protected InteractiveItem prevSelectedItem;
    protected float distSelectedItem;
    protected string crtSeatedLabel;
    protected Useful.EventReceivers evReceiverCamMove;
    const float TimePile = 0.2f;// Rate at which we check which object in cockpit is pointed by the pilot
    const float TimePileTrySame = 1.1f;// If nothing near is found, retry same object for that number of seconds
    float dtPile;
    float dtPileTrySame;
    protected static float CrtMaxDistInters;// Maximum distance of a friendly intersection (inside/cockpit ray)
    protected static float LatestTimeInters;// ~ MaxDistInters has to be recalculated (for performance)

    //! METHODS

    protected abstract void Update ();

    protected static int NextUniqueId = 1;
    public string SelectedItemTitle {
        get {
            return (selectedItem != null) ? selectedItem.Params
                : person.InSeatedMode ? ((crtSeatedLabel == StrOnSeatLabel) ? "SEAT" : "BED")
                : string.Empty;
        }
    }
    public int SelectedItemUniqueId { get { return selectedItem != null ? selectedItem.UniqueId : person.InSeatedMode ? int.MaxValue : -1; } }
    public bool FreezeInteraction { set { dtPile = value ? float.MaxValue : 0.0f; } }
    public float DistSelectedItem { get { return distSelectedItem; } }

    public override void ExplicitInit () {
        if (initialized) return;

        cams = Useful.UseFollowCams;
        gamePanel = Useful.UseGamePanel;
        crtSeatedLabel = StrOnSeatLabel;
        foreach (InteractiveItem item in Items)
            item.Init();

        initialized = true;
    }
    protected virtual void Start () {
        ExplicitInit();

        evReceiverCamMove = cams.AddEventReceiver(1, gameObject, "OnMainCamMoved");
    }
    protected virtual void OnDestroy () {
        // Remove itself from the cams list when destroying the game object
        cams.RemoveEventReceiver(1, evReceiverCamMove);
    }
    // Calculates distaces, positions, directions, etc to find interactive items and act on them.
    protected void OnMainCamMoved (Camera mainCamera) {
        // No area detected yet
        if (areaType == TypeArea.Undefined) return;

        Vector3 camPos = cams.transform.position;
        Vector3 camDir = cams.transform.forward;

        // Just check max cockpit distance every 0.2 seconds
        const float secondsPile = 0.2f;
        if (Time.time - LatestTimeInters > secondsPile) {
            RaycastHit hitData;
            if (Physics.Raycast(camPos, camDir, out hitData, MaxDistIntersect, Useful.MaskProxyFullPerson))
                CrtMaxDistInters = hitData.distance;
            else
                CrtMaxDistInters = MaxDistIntersect;
            LatestTimeInters = Time.time;
        }

        DetectArea(camPos);
        // While seated in another physics system, no intersections are checked here
        bool isSeated = person.InSeatedMode;
        if (isSeated) {
            PhysSystem pSys = person.SeatedInPhysSystem;
            if (pSys != null && pSys.gameObject != gameObject) return;
        }

        dtPile -= Time.deltaTime;
        if (dtPile <= 0.0f) {
            InteractiveItem lastSelection = selectedItem;
            float lastDistSelection = -1.0f;
            // Check last selected item, besides the other ones to acknowledge less fps while not seated
            if (lastSelection != null && (!isSeated || lastSelection.ItemCateg != CategoryItem.Seat))
                lastDistSelection = lastSelection.CheckRay(camPos, camDir, areaType, MaxDistIntersect);

            selectedItem = null;
            distSelectedItem = float.MaxValue;
            foreach (InteractiveItem item in Items) {
                if (isSeated && item.ItemCateg == CategoryItem.Seat) continue;

                float dist = item != lastSelection ? item.CheckRay(camPos, camDir, areaType, CrtMaxDistInters): lastDistSelection;
                if (dist < 0.0f || dist > distSelectedItem) continue;
                selectedItem = item;
                distSelectedItem = dist;
                dtPileTrySame = TimePileTrySame;
            }
            if (selectedItem == null && lastDistSelection >= 0.0f) {
                dtPileTrySame = (lastDistSelection <= CrtMaxDistInters + MaxDistInsidePadding) ? TimePileTrySame : (dtPileTrySame - MaxDistInsidePadding);
                if (dtPileTrySame > 0.0f) {
                    selectedItem = lastSelection;
                    distSelectedItem = lastDistSelection;
                }
            }

            dtPile = TimePile;
        }
    }
    protected virtual void DetectArea (Vector3 camPos, bool reset = false) {
        areaType = TypeArea.Outside;
    }

    protected bool CanTrySetNewInteraction () {
        if (selectedItem != prevSelectedItem) return true;

        if (selectedItem == null) return false;

        float gameDist;
        int itemId = gamePanel.GetCrtInteractionItemId(out gameDist);
        if (itemId == selectedItem.UniqueId) return false;

        return gameDist < 0.0f || distSelectedItem < gameDist;
    }
    /** Returns true if the selected item is not null, if its category matches and if the value index is still in index bounds */
    protected bool ValidateSelectedItem (CategoryItem categ, int valIdx = -1) {
        return selectedItem != null && selectedItem.ItemCateg == categ && valIdx < selectedItem.Values.Length;
    }
    protected bool ValidateSelectedItemByType (TypeItem itemType) {
        return selectedItem != null && selectedItem.ItemType == itemType;
    }
}
