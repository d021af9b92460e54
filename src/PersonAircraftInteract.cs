/*
 * Adds aircraft-specific items to mechanical interaction, holding the physics system as
 * AircraftPhysics from Start. When an item is newly selected, SpecificInteractionWithNewItem sets
 * the panel buttons and names their callbacks by string, going through the seat menu when seated
 * and the game panel otherwise. While the item stays selected, SpecificUpdateOfSelectedItem keeps
 * button sprites in step with engine and hook state. Each callback first checks that the selected
 * item still has the expected category or type, and several play a click only when the aircraft
 * accepted the action.
 */
using UnityEngine;

//! Handles person interactions with aircraft items (seats, flight panel, doors, engines, flaps, wings and cargo hook).
public class PersonAircraftInteract: PersonMechanicalInteract {
	/// <summary>
	/// A second cockpit volume. CheckInsideCockpitArea accepts a camera position inside either this
	/// area or the inherited CockpitArea.
	/// </summary>
	public Useful.Area CockpitArea2;

	AircraftPhysics aircraft;

	//! */ Inherited overloaded methods.

	protected override void Start()
	{
		base.Start();
		// Cast with as, so the field is null when the physics system is of another type.
		aircraft = physSystem as AircraftPhysics;
	}

	//! To be called by its respective Update if (the item is selected during that frame and) something else changed that requires from-the-start interaction refresh.
	protected override void SpecificUpdateOfSelectedItem()
	{
		PersonInteraction.InteractiveItem itm = selectedItem;
		if( itm.ItemCateg == PersonInteraction.CategoryItem.Engine ) {
			// re-start engine if needed.
			bool enginableState;
			AircraftPhysics.EnginePropFan engine = aircraft.Engines[itm.Values[0]];
			// A stopped engine shows an unlit button. Its slider is usable unless props are
			// interlinked and not every engine has stopped.
			if( engine.IsStopped ) {
				enginableState = false;
				Slider.enabled = !aircraft.PropsInterlinked || aircraft.EnginesAllStopped;
			}
			else {
				// A running engine below idle RPM follows Useful.FlickerOn; at or above idle it is
				// lit. While any engine runs, its blade slider is reset to 0 and disabled.
				enginableState = engine.RPM < aircraft.EngineIdleRPM ?
					Useful.FlickerOn : true;
				if( Slider.enabled ) {
					Slider.sliderValue = 0f;
					Slider.enabled = false;
				}
			}

			Buttons[0].EnableDisableFrontSprites( enginableState );
		}
		else if( itm.ItemType == PersonInteraction.TypeItem.CargoHookIn ) {
			CargoHook hook = aircraft.GetComponent<CargoHook>();
			if( hook != null ) {
				bool hookableState;
				// Rope state 0 shows unlit, 2 shows lit, and any other value follows the flicker.
				switch( hook.RopeExtendedState ) {
				case 0: hookableState = false; break;
				case 2: hookableState = true; break;
				default: hookableState = Useful.FlickerOn; break;
				}

				Buttons[0].EnableDisableFrontSprites( hookableState );
			}
		}
	}

	//! Defines this subsystem's buttons from a new item in interaction with.
	//! Returns whether must display something by default.
	protected override bool SpecificInteractionWithNewItem()
	{
		PersonInteraction.InteractiveItem itm = selectedItem;
		int[] indices = itm.Values;
		int numIndices = indices.Length;
		// Seated mode sends buttons through SetSeatInteraction, where the item's first button is
		// index 1. Otherwise they go straight to the game panel, starting at index 0.
		bool insideMenu = person.InSeatedMode;

		if( itm.ItemCateg == PersonInteraction.CategoryItem.Seat ) {
			crtSeatedLabel = itm.ItemType == PersonInteraction.TypeItem.PassengerBed ?
				StrInBedLabel : StrOnSeatLabel;
			// numIndices > 0 is required because OnSeatResumePiloting reads Values[0].
			if( numIndices > 0 && itm.IsPilotingSeat ) {
				// check captain or copilot seat
				SetSeatInteraction( false, new string[] { "PILOT",
					"OnSeatResumePiloting" });
				Buttons[1].EnableDisableFrontSprites( false );
			}
			else {
				// seat only
				SetSeatInteraction( false, new string[] { } );
			}
		}
		else if( itm.ItemType == PersonInteraction.TypeItem.FlightPanel ) {
			const string label = "PILOT", cbLabel = "OnFlightPanelPiloting";
			int btnIndex;
			if( insideMenu ) {
				btnIndex = 1;
				SetSeatInteraction( true, label, cbLabel );
			}
			else {
				btnIndex = 0;
				gamePanel.SetInteraction( this, -1f, label, cbLabel );
			}

			// always interactable.
			Buttons[btnIndex].EnableDisableFrontSprites( false );
		}
		else if( itm.ItemCateg == PersonInteraction.CategoryItem.Door ) {
			// One index means one door. Removable 0 gives a single OPENED button, 1 a single
			// EJECTED button, and 2 or more an OPENED button plus an EJECTED one wired to
			// OnDoorEject.
			if( numIndices == 1 ) {
				Interior.DoorOperation op = Interior.DoorsOperations[indices[ 0 ]];
				int removeable = op.Removable;
				int baseBtn;
				string lbl = removeable == 1 ? "EJECTED" : "OPENED";
				string cbk = "OnDoorOpen";
				if( insideMenu ) {
					baseBtn = 1;
					if( removeable < 2 )
						SetSeatInteraction( true, lbl, cbk );
					else
						SetSeatInteraction( true, lbl, cbk, "EJECTED", "OnDoorEject" );
				}
				else {
					baseBtn = 0;
					if( removeable < 2 )
						gamePanel.SetInteraction( this, -1f, lbl, cbk );
					else
						gamePanel.SetInteraction( this, -1f, lbl, cbk, "EJECTED", "OnDoorEject" );
				}
				op.AssignButton( Buttons[baseBtn], 1 );
				// The eject button shows lit once the door state is Removed.
				if( removeable == 2 ) {
					Buttons[baseBtn+1].EnableDisableFrontSprites(
						op.CrtDoorState == Interior.DoorState.Removed );
				}
			}
			else {
				// Several indices are shown as a ramp with two buttons, and door i is assigned to
				// button i.
				gamePanel.SetInteraction( this, -1f, "RAMP", "OnDoorOpen", "FLAT", "OnDoorOpenAlt" );
				for( int i = 0; i < numIndices; i++ )
					Interior.DoorsOperations[ indices[i] ].AssignButton( Buttons[i], 1 );
			}
		}
		else if( !insideMenu ) {
			if( itm.ItemCateg == PersonInteraction.CategoryItem.Engine ) {
				float bAngle = aircraft.Engines[indices[0]].BladesAngle;
				// The slider starts at the blade angle as a fraction of BladeAngleReverse;
				// OnBladesAngle multiplies it back.
				gamePanel.SetInteraction( this, bAngle/aircraft.BladeAngleReverse,
					"STARTED", "OnStartEngine", "BLADES PITCH", "OnBladesAngle" );
			}
			else if( itm.ItemCateg == PersonInteraction.CategoryItem.Flaps ) {
				// The slider starts at the current flaps index over the full index, so index 2 of
				// 4 gives 0.5.
				gamePanel.SetInteraction( this,
					(float)aircraft.FlapsIndex/(float)aircraft.IdxFlapsFull,
					"FLAPS POSITION", "OnFlapsPosition" );
			}
			else if( itm.ItemType == PersonInteraction.TypeItem.Wings ) {
				TiltWingPhysics tw = aircraft as TiltWingPhysics;
				if( tw != null ) {
					gamePanel.SetInteraction( this, tw.NormalizedTgtThrustAng,
						"WINGS ANGLE", "OnWingsTilt" );
				}
				else {
					// A Wings item on an aircraft that is not TiltWingPhysics offers nothing.
					return false;
				}
			}
			else if( itm.ItemType == PersonInteraction.TypeItem.CargoHookIn ) {
				gamePanel.SetInteraction( this, -1f, "ACTIVE", "OnCargoHook" );
			}
		}
		else {
			return false;
		}

		// Also reached outside the menu when no branch matched, and it still returns true.
		return true;
	}

	//! Additional clause about which character check camPos.
	protected override bool CheckInsideCockpitArea( Vector3 camPos )
	{
		// CockpitArea2 is only checked when the inherited area misses.
		return CockpitArea.CheckInside( camPos ) ||
			CockpitArea2.CheckInside( camPos );
	}

	//! */ Callback methods.

	void OnSeatResumePiloting()
	{
		if( ValidateSelectedItem( PersonInteraction.CategoryItem.Seat, 0 ) ) {
			// SeatPosition #0 = pilot captain seat; #1 = pilot copilot seat
			CamPivot.Flavour flav = selectedItem.Values[0] == 1 ?
				CamPivot.Flavour.Cockpit_Copilot :
				CamPivot.Flavour.Cockpit_Captain;
			StartCoroutine( gamePanel.ChangeModeByPhysSystem( aircraft, flav ) );
			Useful.PlayClickButtonSound();
		}
	}

	void OnFlightPanelPiloting()
	{
		if( ValidateSelectedItem( PersonInteraction.CategoryItem.Other, -1 ) ) {
			CamPivot.Flavour flav = CamPivot.Flavour.Invalid;
			// Get seat.
			if( person.InSeatedMode ) {
				// Current pivot container is seat container!
				Transform containerSeat = person.CamPivotTransform.parent;
				// Get interaction item associated with seat container.
				PersonInteraction.InteractiveItem iiSeat =
					System.Array.Find( Items,
						itm => itm.Container == containerSeat );
				// The seat item is found through the camera pivot's parent. With no match or
				// another seat type, flav stays Invalid and is still passed on.
				if( iiSeat != null ) {
					if( iiSeat.ItemType == PersonInteraction.TypeItem.CaptainSeat )
						flav = CamPivot.Flavour.Cockpit_Captain;
					else if( iiSeat.ItemType == PersonInteraction.TypeItem.CopilotSeat )
						flav = CamPivot.Flavour.Cockpit_Copilot;
					else if( iiSeat.ItemType == PersonInteraction.TypeItem.JumpSeat )
						flav = CamPivot.Flavour.Cockpit_Center;
				}
			}

			StartCoroutine( gamePanel.ChangeModeByPhysSystem( aircraft, flav ) );
			Useful.PlayClickButtonSound();
		}
	}

	void OnDoorEject()
	{
		if( ValidateSelectedItem( PersonInteraction.CategoryItem.Door, 0 ) ) {
			Interior.DoorOperation op =
				Interior.DoorsOperations[ selectedItem.Values[0] ];
			// On a successful eject the second button lights, matching the sprite rule set for
			// removable doors.
			if( op.RemoveEject( true, false ) ) {
				Buttons[1].EnableDisableFrontSprites( true );
				Useful.PlayClickButtonSound();
			}
		}
	}

	void OnStartEngine()
	{
		if( ValidateSelectedItem( PersonInteraction.CategoryItem.Engine, 0 )&&
		   aircraft.ToggleEngineState( selectedItem.Values[0], true ) ) {
			Useful.PlayClickButtonSound();
		}
	}

	void OnBladesAngle( float sliderVal )
	{
		if( ValidateSelectedItem( PersonInteraction.CategoryItem.Engine, 0 ) ) {
			AircraftPhysics.EnginePropFan engine = aircraft.Engines[ selectedItem.Values[0] ];
			// The blade angle changes only while stopped: this engine alone when props are
			// independent, or every engine when they are interlinked. The slider value is scaled
			// back by BladeAngleReverse.
			if( !aircraft.PropsInterlinked ) {
				if( engine.IsStopped )
					engine.ChangeBladesAngle( sliderVal*aircraft.BladeAngleReverse, 1f );
			}
			else {
				if( aircraft.EnginesAllStopped )
					engine.ChangeBladesAngle( sliderVal*aircraft.BladeAngleReverse, 1f );
			}
		}
	}

	void OnFlapsPosition( float sliderVal )
	{
		if( ValidateSelectedItem( PersonInteraction.CategoryItem.Flaps, -1 ) ) {
			// The slider value is applied first. At exactly 0, the bool overload is also called
			// with false.
			aircraft.ChangeFlapsState( sliderVal, true );
			if( sliderVal == 0f )
				aircraft.ChangeFlapsState( false, true );
		}
	}

	void OnWingsTilt( float sliderVal )
	{
		if( ValidateSelectedItemByType( PersonInteraction.TypeItem.Wings ) ) {
			TiltWingPhysics tw = aircraft as TiltWingPhysics;
			// The slider value is passed negated as the y of the thrust-angle input, with x at
			// zero.
			if( tw != null )
				tw.ReceiveThrustAngleInput( new Vector2( 0, -sliderVal ) );
		}
	}

	void OnCargoHook()
	{
		if( ValidateSelectedItemByType( PersonInteraction.TypeItem.CargoHookIn ) ) {
			CargoHook hook = aircraft.GetComponent<CargoHook>();
			// Plays the click only when a hook exists and ExtendRetractHook reports success.
			if( hook != null && hook.ExtendRetractHook() ) {
				Useful.PlayClickButtonSound();
			}
		}
	}

}
