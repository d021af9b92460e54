/*
 * Lets a person use paid or free mechanical interaction points. Start caches the nearest
 * InterOpLayer above the object as Interior. Each active-state update then swaps the seat and exit
 * button icons according to whether PricePerUse is zero.
 */
using UnityEngine;

// Base class for all types of gizmos that refer to mechanical interactions: driving vehicles, using lifts and opening doors
public abstract class PersonMechanicalInteract : PersonInteraction
{
    [Space(5)]
    public int PricePerUse = 0;
    public bool IsFreeUse => PricePerUse == 0;
    public InterOpLayer Interior { get; protected set; }
    protected override void Start()
    {
        base.Start();
        Interior = GetComponentInParent<InterOpLayer>();
    }
    protected override bool SpecificInteractionWithNewItem() { return true; }
    protected override void SpecificUpdateOfSelectedItem() { }
    protected override void UpdateActiveState(PersonInteraction.InteractiveItem activeItem)
    {
        base.UpdateActiveState(activeItem);
        int itemCateg = (int)activeItem.ItemCateg;
        // A paid item shows a money sprite on the seat slot, and a free item shows an image sprite
        // on the exit slot. Both sprite names are built from the item's numeric category, so
        // category 2 gives "UI_HexMoney_2_0".
        override_icons[VertSeatButtIndex] = IsFreeUse ? null : Resources.Load<Sprite>(string.Concat(Useful.GuiPath,"UI_HexMoney","_", itemCateg, "_0"));
        override_icons[VertExitButtIndex] = IsFreeUse ? Resources.Load<Sprite>(string.Concat(Useful.GuiPath,"UI_HexImages", "_", itemCateg, "_0" )) : null;
        Buttons[VertExitButtIndex].EnableDisableFrontSprites(true);

        RefreshLocButtGraphics();
    }
}
