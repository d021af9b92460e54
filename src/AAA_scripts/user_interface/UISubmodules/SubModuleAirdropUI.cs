using UnityEngine;

public sealed class SubModuleAirdropUI : SubModuleUI
{
	public UISprite PrepLightON;
	public UILabel ItemsDropLabel;
	public UIButton DropButton;

	public float DragDelta = 0.025f;

	// Private members.
	private ModuleAircraftCommonUI moduleAircraft;
	private int numTotalItems;
	private Interior.DoorState airdropPrep;
	private float crtDragDelta;


	/// <override> 
	public override void SubLinkTo(ModuleGameUI module, bool enable = true)
	{
		if (enable)
		{
			moduleAircraft = module as ModuleAircraftCommonUI;
			if (moduleAircraft != null)
			{
				CargoBay cargoBay = moduleAircraft.AircraftCargoBay;
				if (cargoBay != null)
				{
					cargoBay.RefreshNumItemsCanDrop(int.MinValue);
					airdropPrep = Interior.DoorState.Closed;
					crtDragDelta = 0f;
					PrepLightON.alpha = 0f;
					DropButton.isEnabled = false;
					RefreshNumItemsLabel(cargoBay);
				}
				else
					moduleAircraft = null;
			}
		}
		else
			moduleAircraft = null;
	}


	public override void UpdateUI()
	{
		if (moduleAircraft == null)
			return;

		if (airdropPrep != Interior.DoorState.Closed)
		{
			CargoBay cargoBay = moduleAircraft.AircraftCargoBay;
			Interior.DoorOperation flatDoor = cargoBay.GetFlatDoorStatus();
			if (airdropPrep == Interior.DoorState.Opening)
			{
				if (flatDoor.CrtDoorState == Interior.DoorState.Open)
				{
					airdropPrep = Interior.DoorState.Open;
					PrepLightON.alpha = 1f;
				}
				else
					PrepLightON.alpha = Useful.FlickerAnim;
			}
			else if (airdropPrep == Interior.DoorState.Closing)
			{
				if (flatDoor.CrtDoorState == Interior.DoorState.Closed)
					airdropPrep = Interior.DoorState.Closed;
				PrepLightON.alpha = 0f;
			}
			else if (airdropPrep == Interior.DoorState.Open)
			{
				if (cargoBay.IsRampOrFlatDoorOpen(true, false, true))
					RefreshNumItemsLabel(cargoBay, true);
				else
					OnPrepareAirdrop(null);
			}
		}
	}


	/// <summary>
	/// Updates the UILabel ItemsDropLabel's text.
	/// </summary>
	/// <param name='cargoBay'>The involved <see cref="CargoBay"/>.</param>
	/// <param name='onlyIfNumTotalItemsChanged'>Only refresh if the number of total cargo items has changed.</param>
	private void RefreshNumItemsLabel(CargoBay cargoBay, bool onlyIfNumTotalItemsChanged = false)
	{
		int numTotalItemsNow = cargoBay.Items.Count;
		if (numTotalItems != numTotalItemsNow)
			numTotalItems = numTotalItemsNow;
		else if (onlyIfNumTotalItemsChanged)
			return;

		ItemsDropLabel.text = string.Format("{0} / {1}", cargoBay.NumItemsToDrop, numTotalItemsNow);
	}


	/// <summary>
	/// Prepares the cargo bay for airdrop by toggling the flat door and the airdrop cameras.
	/// </summary>
	/// <param name='sender'>GameObject which initiated the call.</param>
	private void OnPrepareAirdrop(GameObject sender)
	{
		CargoBay cargoBay = moduleAircraft.AircraftCargoBay;
		Interior.DoorOperation flatDoor = cargoBay.GetFlatDoorStatus();
		if (airdropPrep == Interior.DoorState.Closed || airdropPrep == Interior.DoorState.Closing)
		{
			airdropPrep = Interior.DoorState.Opening;
			flatDoor.OpenClose(true, false);
			DropButton.isEnabled = true;
			moduleAircraft.ResetCamViews(CamPivot.Flavour.Cargo_Drop_Behind, CamPivot.Grouping.AirCargoAirdrop);
		}
		else if (flatDoor.IsUsableNow)
		{
			airdropPrep = Interior.DoorState.Closing;
			flatDoor.OpenClose(false, false);
			DropButton.isEnabled = false;
			moduleAircraft.ResetCamViews(CamPivot.Flavour.Invalid, CamPivot.Grouping.Any);
		}
		else
			return;

		if (sender != null)
			Useful.PlayClickButtonSound();
	}


	/// <summary>
	/// Called while dragging the corresponding UI control.
	/// Updates the number of items to drop based on the dragging interval specified via DragDelta.
	/// </summary>
	/// <param name='dragData'>Involved drag data.</param>
	private void OnItemsToDrop(AxSimpleDrag.DragData dragData)
	{
		if (dragData.Flag == AxSimpleDrag.DragFlag.Normal)
		{
			crtDragDelta += dragData.DeltaX;
			int deltaChange = (int)(crtDragDelta / DragDelta);
			if (deltaChange != 0)
				crtDragDelta -= deltaChange * DragDelta;

			CargoBay cargo = moduleAircraft.AircraftCargoBay;
			deltaChange = cargo.NumItemsToDrop + deltaChange;
			cargo.RefreshNumItemsCanDrop(deltaChange);
			RefreshNumItemsLabel(cargo);
		}
		else if (dragData.Flag == AxSimpleDrag.DragFlag.Starting)
			crtDragDelta = 0f;
	}


	/// <summary>
	/// Initiates cargo drop in air.
	/// </summary>
	private void OnAirdrop()
	{
		CargoBay cargoBay = moduleAircraft.AircraftCargoBay;
		if (cargoBay.BeginCargoDrop(null))
		{
			RefreshNumItemsLabel(cargoBay);

			// Get the first item dropped and use this as target for airdrop cam tracking.
			foreach (CargoItem item in cargoBay.Items)
			{
				if (item.InDropOut)
				{
					FollowCams followCams = Useful.UseFollowCams;
					followCams.SetTrackOther(item.transform, 0f);
					break;
				}
			}

			Useful.PlayClickButtonSound();
		}
	}
}
