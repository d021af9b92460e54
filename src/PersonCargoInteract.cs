using UnityEngine;

//! Handles person interactions with a cargo item (airdrop from the cargo bay).
public class PersonCargoInteract: PersonInteraction {
	protected CargoItem cargoItem;

	//! */ Inherited overloaded methods.

	protected override void Start()
	{
		base.Start();
		cargoItem = GetComponent<CargoItem>();
	}

	protected override void Update() 
	{
		if( !cams.IsCrtPivotPerson ) {
			if( areaType != TypeArea.Undefined ) {
				areaType = TypeArea.Undefined;
				selectedItem = null;
				SetInteraction();
			}
			return;
		}

		if( areaType == TypeArea.Undefined ) {
			areaType = TypeArea.Outside;
			if( person == null )
				person = cams.CrtCamPivot.GetComponentInParent<PersonUserInput>();
		}

		SetInteraction();
	}

	//! */ Methods.

	protected void SetInteraction()
	{
		if( !CanTrySetNewInteraction() )
			return;

		prevSelectedItem = selectedItem;

		// Else interact with selected item depending on its type and areatype:
		if( !SetInteractionSelectedItem() ) {
			gamePanel.SetInteraction( null, -1f ); // Normal panel with targetreticle only.
		}
	}

	//! Offers the airdrop interaction for droppable cargo; returns false when nothing is offered.
	protected virtual bool SetInteractionSelectedItem()
	{
		if( selectedItem != null && selectedItem.ItemType == PersonInteraction.TypeItem.Cargo &&
		   cargoItem.DroppableFromCargoBay ) {
			gamePanel.SetInteraction( this, -1f, "AIRDROP", "OnDrop" );
			Buttons[0].EnableDisableFrontSprites( false );
			return true;
		}

		return false;
	}

	//! UNIQUE INTERACTION CALLBACKS FUNCTIONS
	protected void OnDrop()
	{
		if( ValidateSelectedItem( PersonInteraction.CategoryItem.Other, -1 ) ) {
			CargoBay bay = cargoItem.InsideCargoBay;
			if( bay != null && bay.BeginCargoDrop( cargoItem ) )
				Useful.PlayClickButtonSound();
		}
	}
}
