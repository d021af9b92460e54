using UnityEngine;

public class SubModuleFuelUI : SubModuleUI
{
	/*
	Assumptions:
	- Added to the Vehicle or to the Aircraft that needs the fuel UI (required at indicating a single fuel nacelle within the respective fuel UI panel);
		- Theoretically there can be more FuelSystems on a physical agent, each with its own UI; use UIPanelController.SwitchFuelPanel mechanism).
	- Controls Mathf and similar stuff needs to be set in separate controllers such as the implementations of the ModuleGameUI.
	*/

	// Inspector controls and interface.
	public DrawerShelf FuelDrawer;
	public GameObject BarHUDSprite;
	[Space(5f)]
	public Transform FuelBar;
	public UISprite FuelRateArrow;
	public UISprite RefuelRateArrow;
	public float TopY;
	public float BottomY;
	[Space(5f)]
	public UILabel RefuelingBttnLabel;
	public UILabel RefuelingStatusLabel;
	public UILabel TransferringBttnLabel;
	public UILabel TransferringStatusLabel;
	[Space(5f)]
	public UILabel EstimatedRangeTitle;
	public UILabel EstimatedTimeTitle;
	public UILabel EstimatedRangeLabel;
	public UILabel EstimatedTimeLabel;
	public UILabel InfoEstimationLabel;


	// Private members.
	private ModuleGameUI moduleGameUI;
	private FuelSystem fuelSystem;
	private FuelSupplier fuelSupplier;
	private FuelSystem.RefuelState prevRefuelStatus;
	private FuelSystem.RefuelState prevTransferStatus;


	/// <override> 
	public override void SubLinkTo(ModuleGameUI module, bool enable = true)
	{
		if (enable)
		{
			PhysSystem physSystem = null;
			if (module is ModuleAircraftCommonUI)
				physSystem = (module as ModuleAircraftCommonUI).AircraftPhys;
			else if (module is ModuleVehicleUI)
				physSystem = (module as ModuleVehicleUI).VehiclePhys;

			fuelSystem = (physSystem != null) ? physSystem.GetComponent<FuelSystem>() : null;
			if (fuelSystem != null)
			{
				fuelSupplier = physSystem.GetComponent<FuelSupplier>();
				moduleGameUI = module;

				FuelDrawer.gameObject.SetActive(true);
				FuelDrawer.Reset(true);
				BarHUDSprite.SetActive(false);
				FuelRateArrow.enabled = false;
				RefuelRateArrow.enabled = false;
				RefuelingStatusLabel.alpha = TransferringStatusLabel.alpha = 0f;
				prevTransferStatus = prevRefuelStatus = FuelSystem.RefuelState.Unknown;
				if (physSystem.TypeSystem == PhysTypeSystem.Aircraft)
				{
					EstimatedRangeTitle.text = "ESTIMATED* FLIGHT RANGE";
					EstimatedTimeTitle.text = "ESTIMATED* FLIGHT TIME";
					InfoEstimationLabel.text = "*Estimated for 80% throttle and max altitude";
				}
				else
				{
					EstimatedRangeTitle.text = "ESTIMATED* DRIVE RANGE";
					EstimatedTimeTitle.text = "ESTIMATED* DRIVE TIME";
					InfoEstimationLabel.text = "*Estimated for 80% throttle";
				}

				// Take care of alternating refuel - transfer buttons.
				// The UI for transfer fuel, if there's a supplier system, occupies the right part.
				// We first use the RefuelingStatusLabel's parent so we have a starting reference.
				Transform relocatedButton = RefuelingStatusLabel.transform.parent;
				Transform refTransform = TransferringStatusLabel.transform.parent;
				if (fuelSupplier != null)
				{
					Useful.ChangeTransformLocalPos(relocatedButton, Useful.ElemName.X, -refTransform.localPosition.x);
					refTransform.gameObject.SetActive(true);
				}
				else
				{
					Useful.ChangeTransformLocalPos(relocatedButton, Useful.ElemName.X, 0f);
					refTransform.gameObject.SetActive(false);
				}
			}
			else
			{
				moduleGameUI = null;
				fuelSupplier = null;

				FuelDrawer.gameObject.SetActive(false);
				BarHUDSprite.SetActive(true);

				// The warning message if there's no FuelSystem is now set in UIPanelController by disabling UIGrid and activating UILabel.
			}
		}
		else if (moduleGameUI == module)
		{
			moduleGameUI = null;
			fuelSystem = null;
			fuelSupplier = null;

			FuelDrawer.gameObject.SetActive(false);
			BarHUDSprite.SetActive(true);
		}
	}


	public override void UpdateUI()
	{
		if (moduleGameUI == null)
			return;

		// Calculate fuel dispatcher level and arrows.
		Useful.ChangeTransformLocalScale(FuelBar, Useful.ElemName.Y, (TopY - BottomY) * fuelSystem.CrtQuantityNormalized);
		float consRate = fuelSystem.CrtConsRateNormalized;
		if (consRate >= 0f)
		{
			if (!FuelRateArrow.enabled)
			{
				FuelRateArrow.enabled = true;
				RefuelRateArrow.enabled = false;
			}
			Useful.ChangeTransformLocalPos(FuelRateArrow.transform, Useful.ElemName.Y, Mathf.Lerp(TopY, BottomY, consRate));
			FuelRateArrow.fillAmount = consRate;
		}
		else
		{
			if (!RefuelRateArrow.enabled)
			{
				FuelRateArrow.enabled = false;
				RefuelRateArrow.enabled = true;
			}
			RefuelRateArrow.alpha = Useful.FlickerAnim;
		}

		// Do these calculations only if the fuel panel is not retracted or about to be retracted.
		if (!FuelDrawer.IsRetracted)
		{
			// Refresh Refuel and Transfer buttons statu labels.
			FuelSystem.RefuelState refuelStatus = fuelSystem.RefuelStatus;
			if (refuelStatus != prevRefuelStatus)
			{
				if (refuelStatus <= FuelSystem.RefuelState.Destroyed)
				{
					RefuelingBttnLabel.text = "REQUEST REFUEL";
					RefuelingStatusLabel.alpha = 0f;
				}
				else
				{
					RefuelingBttnLabel.text = "REFUELING\nSTATUS";
					if (refuelStatus >= FuelSystem.RefuelState.AirPreparing)
					{
						if (refuelStatus == FuelSystem.RefuelState.AirPreparing || refuelStatus == FuelSystem.RefuelState.AirDisconnected)
							RefuelingStatusLabel.text = "Tanker Available";
						else if (refuelStatus == FuelSystem.RefuelState.AirTransferring)
							RefuelingStatusLabel.text = "Receiving Fuel";
						else
							RefuelingStatusLabel.text = "Finishing";
					}
					else
					{
						// refuelStatus == FuelSystem.RefuelState.InnerFlag_GndSupplier.
						if (refuelStatus == FuelSystem.RefuelState.GndPreparing)
							RefuelingStatusLabel.text = "Preparing";
						else if (refuelStatus == FuelSystem.RefuelState.GndTransferring)
							RefuelingStatusLabel.text = "Receiving Fuel";
						else
							RefuelingStatusLabel.text = "Finishing";
					}
				}
				prevRefuelStatus = refuelStatus;
			}
			if (fuelSystem.IsOccupied)
				RefuelingStatusLabel.alpha = Useful.FlickerOn ? 1f : 0.3f;

			if (fuelSupplier != null)
			{
				refuelStatus = fuelSupplier.RefuelStatus;
				if (refuelStatus != prevTransferStatus)
				{
					if (refuelStatus <= FuelSystem.RefuelState.Destroyed)
					{
						TransferringBttnLabel.text = "TRANSFER FUEL";
						TransferringStatusLabel.alpha = 0f;
					}
					else
					{
						TransferringBttnLabel.text = "FUEL TRANSFER\nSTATUS";
						if (refuelStatus >= FuelSystem.RefuelState.AirPreparing)
						{
							if (refuelStatus == FuelSystem.RefuelState.AirPreparing)
								TransferringStatusLabel.text = "Preparing";
							else if (refuelStatus == FuelSystem.RefuelState.AirTransferring)
								TransferringStatusLabel.text = "Transferring Fuel";
							else if (refuelStatus == FuelSystem.RefuelState.AirDisconnected)
								TransferringStatusLabel.text = "Disconnected";
							else
								TransferringStatusLabel.text = "Finishing";
						}
						else
						{
							// refuelStatus == FuelSystem.RefuelState.InnerFlag_GndSupplier.
							if (refuelStatus == FuelSystem.RefuelState.GndPreparing)
								TransferringStatusLabel.text = "Preparing";
							else if (refuelStatus == FuelSystem.RefuelState.GndTransferring)
								TransferringStatusLabel.text = "Transferring Fuel";
							else
								TransferringStatusLabel.text = "Finishing";
						}
					}
					prevTransferStatus = refuelStatus;
				}
				if (fuelSupplier.IsOccupied)
					TransferringStatusLabel.alpha = Useful.FlickerOn ? 1f : 0.3f;
			}

			// Calculate estimated time left and range and set them in the UI.
			float estTimeS = fuelSystem.GetEstimatedMovingTime();
			float estRangeKM = fuelSystem.GetEstimatedMovingRangeKM(estTimeS);
			EstimatedRangeLabel.text = string.Format("{0:F1} {1}", estRangeKM * Useful.GetDistanceConversionFromKM(), Useful.GetDistanceUnitString());
			float centralH = Mathf.Floor(estTimeS / (60f * 60f));
			float centralMin = Mathf.Floor((estTimeS - (centralH * 60f * 60f)) / 60f);
			EstimatedTimeLabel.text = string.Format("{0:F0} h {1:00} min", centralH, centralMin);
		}
	}


	/// <summary>
	/// Request the nearest Fuel Supplier Vehicle in order to refuel the physics system.
	/// </summary>
	private void OnRequestRefuel()
	{
		if (!fuelSystem.IsOccupied)
		{
			fuelSystem.RequestRefuelFromNearest();
		}
		else
		{
			fuelSystem.StopRefuel(false);
		}

		Useful.PlayClickButtonSound();
	}


	/// <summary>
	/// Transfer fuel to the nearest physics system with fuel to spare.
	/// </summary>
	private void OnTransferFuel()
	{
		if (fuelSupplier != null)
		{
			if (!fuelSupplier.IsOccupied)
			{
				fuelSupplier.PrepTransferFuelToNearest();
			}
			else
			{
				fuelSupplier.StopFuelTransfer(false);
			}

			Useful.PlayClickButtonSound();
		}
	}
}
