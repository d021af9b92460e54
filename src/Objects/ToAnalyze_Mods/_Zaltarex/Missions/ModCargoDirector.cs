/*
 * Runs a scripted cargo transfer between the aircraft's cargo bay (main) and ground vehicles, set
 * up from the mission object's multiline mod data. PrepareBeforeMission turns the data lines into
 * vehicles, trigger ids and an ordered list of item transfers, then registers a checkpoint
 * listener. When the start checkpoint is collected, the listener locks the aircraft controls and
 * moves the phase off NotStarted. From then on, Update runs a phase machine each frame, driven
 * either by the player (UpdateHandledByUser) or by an AI loader whose route events call back into
 * this component. Transfers are taken from the front of itemTransfers in batches, and operation
 * checkpoints are fired in list order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModCargoDirector : ModMission 
{
	/// <summary>
	/// In AI mode this path is placed at the aircraft when the cargo starts, and every LoaderPoints
	/// entry is given its PathId.
	/// </summary>
	public Path SpiderPath;
	public ChasePoint.RoutePoint[] LoaderPoints;
	[Space(5)]
	public Path LeavePath;
	/// <summary>
	/// Seconds spent in LeaveLoader in AI mode before the operation ends and the remaining triggers
	/// fire.
	/// </summary>
	public float LeaveTimeFollow = 5f;

	private Mission mission;

	private CargoVehicle main;
	private CargoVehicle[] loaders;
	/// <summary>
	/// The front entry always belongs to the batch being handled; finished batches are removed from
	/// the front.
	/// </summary>
	private List<CargoTransfer> itemTransfers;

	private int triggerStartCargoId;
	/// <summary>
	/// Operation checkpoints; player mode fires and removes them one at a time, AI mode fires all
	/// that remain at the end.
	/// </summary>
	private List<int> triggerOperationIds;

	/// <summary>
	/// Container-space point, converted to world space when LeavePath is aimed.
	/// </summary>
	private Vector3 leaveDestination;

	/// <summary>
	/// TransferItem0 + k means entry k of itemTransfers is moving, so a batch is covered by the
	/// range checks only up to index 40 (TransferItemN).
	/// </summary>
	private enum Phase {
		NotStarted		= 0,
		
		SendLoader		= 10,
		WaitArrive		= 40,
		WaitOpen		= 80,
		WaitStartTransfer	= 110,

		TransferItem0 	= 120,
		TransferItemN 	= 160,

		LeaveLoader 	= 200,
		Ended 			= 250,
	}
	private Phase phase;
	/// <summary>
	/// Shared per-phase value: a prompt-step marker in player mode, a countdown before a transfer
	/// starts in AI mode, and a timer in LeaveLoader.
	/// </summary>
	private float phaseAnim;
	/// <summary>
	/// When set, AI mode leaves the flat door jammed and gives no next-action text at the end.
	/// </summary>
	private bool isFinal;
	/// <summary>
	/// Must be set by a "Player" line that comes before the "Loader" line, because Loader reads it
	/// to choose AI or user vehicles.
	/// </summary>
	private bool isHandledByUser;

	/// <summary>
	/// A start longitude or latitude of 999 or more means the item is not placed into the start
	/// bay.
	/// </summary>
	private const float DontAddCargoParam = 999f;
	/// <summary>
	/// Sentinel passed to ExecuteTransfer in place of a distance step, meaning "begin" rather than
	/// "advance".
	/// </summary>
	private const float StartTransferFlag = -1000f;

	private PanelGame gamePanel;
	
	#region Mission Handling

	public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo) 
	{
		this.mission = mission;
		gamePanel = Useful.UseGamePanel;

		// With no mod data the component disables itself, so Update never runs and the listener is
		// never added.
		int idMissionParam = mo.FindParam(Mission.MsTypeParam.ModMissionData);
		if (idMissionParam < 0)
		{
			enabled = false;
			return;
		}

		Mission.MsParam mainMissionData = mo.Params[idMissionParam];
		List<string> missionData = mainMissionData.SplitMultilineValues();
		
		itemTransfers = new List<CargoTransfer>();
		
		foreach (string prmData in missionData) 
		{	
			// prms[0] is the keyword, compared without regard to case; the rest are its arguments.
			string[] prms = mainMissionData.SplitValues(prmData);
			string prmStart = prms[0];

			if (string.Compare(prmStart, "Final", true) == 0)	// => Final
			{				
				isFinal = true;
			}
			else if (string.Compare(prmStart, "Player", true) == 0)	// => Player
			{				
				isHandledByUser = true;
			}
			else if (string.Compare(prmStart, "Loader", true) == 0)	// => Loader, ID_1 [,ID_2]
			{				
				// Read at this point, so any Player line later in the data no longer affects these
				// loaders.
				bool aiDriven = !isHandledByUser;
				int loadersCount = prms.Length - 1;
				loaders = new CargoVehicle[loadersCount];
				for (int i = 1; i <= loadersCount; i++)
				{
					// Each value after the keyword is a vehicle id, e.g. "Loader, 12, 13" creates
					// two loaders.
					loaders[i-1] = CargoVehicle.CreateCargoVehicle(mission, Useful.TryParseInt(prms[i]), -1, aiDriven);
				}
			}
			else if (string.Compare(prmStart, "Trailer", true) == 0)	// => Trailer, ID_Trailer, ID_Tractor
			{				
				if (prms.Length == 3)
				{
					// Replaces any loaders with a single trailer, whose input comes from the
					// tractor id.
					loaders = new CargoVehicle[1];
					loaders[0] = CargoVehicle.CreateCargoVehicle(mission, Useful.TryParseInt(prms[1]), Useful.TryParseInt(prms[2]));
				}
				else
				{
					Debug.LogFormat("Invalid platform prms ModCargoDir {0}", mo.UniqueId);
				}
			}
			else if (string.Compare(prmStart, "Leave", true) == 0)	// => Leave, [x, y, z]
			{				
				if (prms.Length == 4)
				{
					leaveDestination = new Vector3(Useful.TryParseFloat(prms[1]), Useful.TryParseFloat(prms[2]), Useful.TryParseFloat(prms[3]));
				}
				else
				{
					Debug.LogFormat("Invalid leave dest prms ModCargoDir {0}", mo.UniqueId);
				}
			}
			else
			{
				// Main, Trigger and Item all take an id in prms[1].
				int id = Useful.TryParseInt(prms[1]);
				if (string.Compare(prmStart, "Main", true) == 0)	// => Main, ID
				{				
					main = CargoVehicle.CreateCargoVehicle(mission, id);
				}
				else if (string.Compare(prmStart, "Trigger", true) == 0)	// => Trigger, ID_Operation_Start, ID_Operation_End
				{				
					triggerStartCargoId = id;
					// E.g. "Trigger, 5, 6, 7" waits for checkpoint 5 and queues operation ids 6
					// then 7.
					int triggerEndCargoCount = prms.Length - 2;
					triggerOperationIds = new List<int>(triggerEndCargoCount);
					for (int i = 0; i < triggerEndCargoCount; i++)
					{
						triggerOperationIds.Add(Useful.TryParseInt(prms[i+2]));
					}
				}	
				else if (string.Compare(prmStart, "Item", true) == 0)	// => Item, ID
				{				
					// An item needs its id, a start vehicle id and a destination vehicle id;
					// CargoTransfer looks these up in main and loaders, so Main and Loader/Trailer
					// lines must come first.
					if (prms.Length >= 4)
					{
						itemTransfers.Add(new CargoTransfer(id, prms, this));
					}
					else
					{
						Debug.LogFormat("Invalid item prms ModCargoDir {0}", mo.UniqueId);
					}
				}	
				// skip all others
			}
		}
		
		mission.AddCheckpointListener(ChangedChekpointNotification);
	}

	private bool suppressDestroyOnAppQuit;
	/// <summary>
	/// Set so OnDestroy skips its cleanup while the application is shutting down.
	/// </summary>
	private void OnApplicationQuit()
	{
		suppressDestroyOnAppQuit = true;
	}
	
	private void OnDestroy()
	{
		if (suppressDestroyOnAppQuit)
		{
			return;
		}
		
		// onDestroy true skips the full stop and camera work and only restores the aircraft status
		// UI.
		EnableDisableAircraftControls(true, true);
		mission.RemoveCheckpointListener(ChangedChekpointNotification);

		Useful.UsePathsManager.RegisterUnregisterPrefabPath(SpiderPath, false);
		Useful.UsePathsManager.RegisterUnregisterPrefabPath(LeavePath, false);
	}
	#endregion

	#region Update
	
	private void Update()
	{
		if (phase == Phase.NotStarted || phase == Phase.Ended)
		{
			return;
		}
		if (isHandledByUser)
		{
			UpdateHandledByUser();
		}
		else
		{
			UpdateWithAI();
		}
	}
	
	/// <summary>
	/// In WaitArrive, phaseAnim records the prompt step: 1 board, 3 couple, 5 position; 4 and 6
	/// mean the player left the truck during step 3 or 5, so boarding again does not re-fire that
	/// step's trigger.
	/// </summary>
	private void UpdateHandledByUser()
	{
		if (phase == Phase.WaitOpen)
		{
			Interior.DoorOperation doorData = main.CargoBay.GetFlatDoorStatus();
			if (doorData.CrtDoorState == Interior.DoorState.Open)
			{
				// Jamming the door keeps it flat while the truck approaches and cargo moves.
				doorData.CrtDoorState = Interior.DoorState.JammedOpen;
				// A value of 1 means the prompt was shown, so the sound plays only when the door
				// had to be opened, not when it was already flat.
				if (phaseAnim == 1f)
				{
					PlaySuccessSound();
				}

				NextTriggerInHandledUpdate();
				phaseAnim = 0;
				// Back to WaitArrive with phaseAnim 0, so the boarding prompt appears next frame.
				phase = Phase.WaitArrive;
			}
			else if (phaseAnim == 0)
			{
				// The ramp door state only picks the wording: "open" if it is closed or closing,
				// otherwise "set".
				doorData = main.CargoBay.GetRampDoorStatus();
				if (doorData.CrtDoorState == Interior.DoorState.Closed || doorData.CrtDoorState == Interior.DoorState.Closing)
				{
					ShowMessage("OPEN CARGO DOOR", "Open the airplane's cargo door\nin the FLAT position.");
				}
				else
				{
					ShowMessage("SET CARGO DOOR", "Set the airplane's cargo door\nin the FLAT position.");
				}
				phaseAnim = 1;
			}
		}
		else if (phase == Phase.WaitArrive)
		{
			// The first pending transfer's non-aircraft vehicle is the truck the player must
			// drive.
			CargoVehicle cargoVeh = itemTransfers[0].MovingVehicle;
			if (cargoVeh.UserInput != mission.CrtControllable)
			{
				if (phaseAnim != 1)
				{
					ShowMessage("DRIVE THE TRUCK", "Board and drive the truck.");
					if (phaseAnim == 0)
					{
						phaseAnim = 1;
					}
					else if (phaseAnim == 3)
					{
						phaseAnim = 4;
					}
					else if (phaseAnim == 5)
					{
						phaseAnim = 6;
					}
				}
			}
			else if (cargoVeh.Trailer != null && cargoVeh.Trailer.TractorVehicle == null && phaseAnim < 5)
			{
				if (phaseAnim != 3)
				{
					if (phaseAnim < 3)
					{
						// Fires only on first entry from the boarding step (phaseAnim 0 or 1), not
						// when re-entering from 4.
						NextTriggerInHandledUpdate();
					}

					gamePanel.ModuleVehicle.EnableDisableTrailerCouplingBlinking(true);
					ShowMessage("COUPLE WITH THE TRAILER", "Align the truck's coupling plate with\nthe trailer's pin and couple them.");
					phaseAnim = 3;
				}
			}
			else 
			{
				if (phaseAnim != 5)
				{
					if (phaseAnim < 5)
					{
						NextTriggerInHandledUpdate();
					}
					if (cargoVeh.Trailer != null)
					{
						gamePanel.ModuleVehicle.EnableDisableTrailerCouplingBlinking(false);
						ShowMessage("POSITION THE TRAILER", "Align the back of the trailer with\nthe airplane's cargo bay door.");
					}
					else
					{
						ShowMessage("POSITION THE TRUCK", "Align the back of the truck with\nthe airplane's cargo bay door.");
					}
					phaseAnim = 5;
				}
				if (cargoVeh.CargoBay.CheckAlignedWith(main.CargoBay, 1))
				{
					ShowMessage("TRANSFER CARGO", "Start transfering the cargo.");
					PlaySuccessSound();
					// Holds the truck in place until its batch completes, where the limit is
					// lifted.
					cargoVeh.UserInput.Limited = LimitedControl.ForceStopByCargo;

					NextTriggerInHandledUpdate();
					phase = Phase.WaitStartTransfer;
				}
			}
		}
		else if (phase == Phase.WaitStartTransfer)
		{
			GameObject panelCargoTransferVeh = gamePanel.UIBlocks[(int) PanelGame.UIBlock.TransferCargo];
			if (!panelCargoTransferVeh.activeSelf)
			{
				gamePanel.ModuleVehicle.RefreshCargoTransferButton(true);
			}
			
			CargoBay otherVehCargoBay = itemTransfers[0].MovingVehicle.CargoBay;
			if (otherVehCargoBay.IsTransferOrdered)
			{
				ShowMessage("WAIT", "Wait until the cargo operation is completed.");
				gamePanel.ModuleVehicle.RefreshCargoTransferButton(false);
				phase = Phase.TransferItem0;
				// The phase is set to TransferItem0 first, because CompleteBatchItemsTransfer
				// derives the item index from it.
				BeginBatchItemsTransfer();
			}
		}
		else if (phase >= Phase.TransferItem0 && phase <= Phase.TransferItemN)
		{
			CargoVehicle result = CompleteBatchItemsTransfer();
			if (result != null)
			{
				PlaySuccessSound();
				result.UserInput.Limited = LimitedControl.Unlimited;

				// More transfers remain for another truck, so LeaveLoader waits for the player to
				// get out on foot.
				if (itemTransfers.Count > 0)
				{
					ShowMessage("REPEAT", "Drive the truck away from the cargo door\nand repeat the operation with the other truck.");
					phase = Phase.LeaveLoader;
				}
				else
				{
					NextTriggerInHandledUpdate();
					ShowMessage("CARGO OPERATION COMPLETED", string.Empty, 5f);
					EnableDisableAircraftControls(true);
					
					Interior.DoorOperation doorData = main.CargoBay.GetFlatDoorStatus();
					// Releases the jammed flat door back to plain Open.
					doorData.CrtDoorState = Interior.DoorState.Open;

					phase = Phase.Ended;
				}
			}
		}
		else if (phase == Phase.LeaveLoader)
		{
			Controllable myself = mission.CrtControllable;
			// A person controllable means the player has left the truck.
			if (myself is PersonUserInput)
			{
				NextTriggerInHandledUpdate();
				phaseAnim = 0;
				phase = Phase.WaitArrive;
			}
		}
	}
	
	/// <summary>
	/// Fires and consumes the front id, e.g. [6, 7] fires 6 and leaves [7]; an empty list does
	/// nothing, and the id is removed even if it is not a CheckpointTrigger.
	/// </summary>
	private void NextTriggerInHandledUpdate()
	{
		if (triggerOperationIds.Count == 0)
		{
			return;
		}
		
		CheckpointTrigger checkPoint = mission.GetCheckpoint(triggerOperationIds[0]) as CheckpointTrigger;
		if (checkPoint != null)
		{
			checkPoint.Trigger = CheckpointTrigger.TriggerType.ExternalReached;
		}
		else
		{
			Debug.LogWarning("Invalid operation cargo trigger.");
		}
		triggerOperationIds.RemoveAt(0);
	}
	
	private void UpdateWithAI()
	{
		if (phase == Phase.SendLoader)
		{
			// Rebuilds the AI route from LoaderPoints tagged with SpiderPath, which the checkpoint
			// callback has just registered.
			VehicleAIInput aiInput = itemTransfers[0].MovingVehicle.AIInput;
			if (aiInput != null)
			{
				List<ChasePoint.RoutePoint> route = aiInput.Route;
				route.Clear();
				foreach (ChasePoint.RoutePoint routePoint in LoaderPoints)
				{
					routePoint.PathId = SpiderPath.PathId;	
					route.Add(routePoint);	
				}
				
				// This gameObject becomes the route events receiver, so the AI input can call
				// OnLoaderStopWait and OnLoaderArrived.
				aiInput.SetRouteEventsReceiver(gameObject);
				aiInput.ResetRouteAndPath();
				
				ShowMessage("OPEN CARGO DOOR", "Open the airplane's cargo door\nin the FLAT position.");
			}
			
			// Moves on even without an AI input.
			phase = Phase.WaitArrive;
		}
		else if (phase == Phase.WaitArrive)
		{
			return; // waiting for OnLoaderArrived()
		}
		else if (phase == Phase.WaitOpen)
		{
			Interior.DoorOperation doorData = main.CargoBay.GetFlatDoorStatus();
			if (doorData.CrtDoorState == Interior.DoorState.Open)
			{
				doorData.CrtDoorState = Interior.DoorState.JammedOpen;
				ShowMessage("WAIT", "Wait until the cargo operation is completed.");
				PlaySuccessSound();

				VehicleAIInput aiInput = itemTransfers[0].MovingVehicle.AIInput;
				if (aiInput != null)
				{
					// Lets the loader continue its route once the door is flat.
					aiInput.ResumeAfterWait();
				}
				
				phase = Phase.WaitArrive; // waiting for OnLoaderArrived()
			}
		}
		else if (phase >= Phase.TransferItem0 && phase <= Phase.TransferItemN)
		{
			// OnLoaderArrived sets a 2 s countdown; when it runs out the batch starts, and from
			// then on values of 0 or less mean a transfer is in progress.
			if (phaseAnim <= 0)
			{
				CargoVehicle result = CompleteBatchItemsTransfer();
				if (result != null)
				{
					VehicleAIInput aiInput = result.AIInput;
					if (aiInput != null) {
						// A negative PathId means LeavePath is not set up yet; its id is the
						// loader id plus 8000, e.g. loader 3 gives 8003.
						if (LeavePath.PathId < 0)
						{
							Vector3 cargoVehPos = main.Trans.position;
							Vector3 leaveDestinationAbs = Useful.GetPlanarVector(Useful.UseWorldContainer.ConvertToWorldSpace(leaveDestination) - cargoVehPos);

							LeavePath.PathId = 8000 + result.Id;
							LeavePath.transform.position = cargoVehPos;
							// The path faces the planar direction from the aircraft to the
							// converted leave destination.
							LeavePath.transform.rotation = Quaternion.LookRotation(leaveDestinationAbs);
							LeavePath.gameObject.SetActive(true);

							Useful.UsePathsManager.RegisterUnregisterPrefabPath(LeavePath, true);
						}

						aiInput.Route.Clear();
						aiInput.OnForwardReverse(1);
						aiInput.SetNewPath(LeavePath);
					}

					string nextActionMsg;
					if (!isFinal)
					{
						// Unless this is the final operation, the flat door is returned to Open so
						// the player can close it.
						Interior.DoorOperation doorData = main.CargoBay.GetFlatDoorStatus();
						doorData.CrtDoorState = Interior.DoorState.Open;
						nextActionMsg = "Close the cargo door.";
					}
					else
					{
						nextActionMsg = string.Empty;
					}
					ShowMessage("CARGO OPERATION COMPLETED", nextActionMsg);
					PlaySuccessSound();

					phase = Phase.LeaveLoader;
					phaseAnim = 0;
				}
			}
			else
			{
				phaseAnim -= Time.deltaTime;
				if (phaseAnim <= 0)
				{
					BeginBatchItemsTransfer();
				}
			}
		}
		else if (phase == Phase.LeaveLoader)
		{
			// Counts up from the 0 set when LeaveLoader was entered.
			phaseAnim += Time.deltaTime;
			if (phaseAnim > LeaveTimeFollow)
			{
				ShowMessage(null);
				EnableDisableAircraftControls(true);
				
				// Fires every remaining trigger at once; the list is not emptied.
				foreach (int checkPointId in triggerOperationIds)
				{
					CheckpointTrigger checkPoint = mission.GetCheckpoint(checkPointId) as CheckpointTrigger;
					if (checkPoint != null)
					{
						checkPoint.Trigger = CheckpointTrigger.TriggerType.ExternalReached;
					}
					else
					{
						Debug.LogWarning("Invalid end cargo trigger.");
					}
				}

				phase = Phase.Ended;
			}
		}
	}
	
	/// <summary>
	/// Only the first transfer of a batch is started here; later ones are started from
	/// CompleteBatchItemsTransfer.
	/// </summary>
	private void BeginBatchItemsTransfer()
	{
		itemTransfers[0].ExecuteTransfer(StartTransferFlag);
	}

	/// <summary>
	/// Advances the current item by 3 units per second; when it lands, the next item starts only if
	/// it shares both vehicles. E.g. A and B share vehicles but C does not: A lands, phase 121
	/// starts B; B lands, C differs, so entries A and B are removed and A's moving vehicle is
	/// returned.
	/// </summary>
	private CargoVehicle CompleteBatchItemsTransfer()
	{
		bool complete = false;
		int idTransfer = (int) (phase - Phase.TransferItem0);
		if (itemTransfers[idTransfer].ExecuteTransfer(3f * Time.deltaTime))
		{
			++idTransfer;
			
			if (idTransfer < itemTransfers.Count)
			{
				if (itemTransfers[idTransfer].CheckSameTransferVehicles(itemTransfers[idTransfer-1]))
				{
					phase = Phase.TransferItem0 + idTransfer;
					itemTransfers[idTransfer].ExecuteTransfer(StartTransferFlag);
				}
				else
				{
					complete = true;
				}
			}
			else
			{
				complete = true;
			}
		}
		
		if (complete)
		{
			// Read before RemoveRange, which deletes this entry.
			CargoVehicle retVeh = itemTransfers[0].MovingVehicle;
			itemTransfers.RemoveRange(0, idTransfer);
			return retVeh;
		}
		return null;
	}
	#endregion

	#region Callbacks

	private void ChangedChekpointNotification(Checkpoint cp)
	{
		// Only the configured start checkpoint starts the operation, and only once it is
		// collected.
		if (cp.Id == triggerStartCargoId && cp.IsCollected == Checkpoint.Collected.Yes)
		{
			if (!isHandledByUser)
			{
				Transform mainTransfrom = main.Trans;
				// SpiderPath is placed on the aircraft with the first loader's id plus 6000 as its
				// PathId.
				SpiderPath.PathId = 6000 + loaders[0].Id;
				SpiderPath.transform.position = mainTransfrom.position;
				SpiderPath.transform.rotation = mainTransfrom.rotation;
				SpiderPath.gameObject.SetActive(true);
				
				Useful.UsePathsManager.RegisterUnregisterPrefabPath(SpiderPath, true);
				
				phase = Phase.SendLoader;
			}
			else
			{
				phase = Phase.WaitOpen; 
				// Player mode skips SendLoader and goes straight to waiting for the door.
				phaseAnim = 0; // show msg in next wait-handling frame
			}
			// In AI mode this moves the camera onto itemTransfers[0], so at least one Item line is
			// needed.
			EnableDisableAircraftControls(false);
		}
	}

	/// <summary>
	/// Route event from the AI loader; switches to WaitOpen so the door check runs.
	/// </summary>
	private void OnLoaderStopWait()
	{
		phase = Phase.WaitOpen;
	}

	/// <summary>
	/// Gives a 2 s pause before the first item moves.
	/// </summary>
	private void OnLoaderArrived()
	{
		phaseAnim = 2f;
		phase = Phase.TransferItem0;
	}
	#endregion
	#region UIManipulation
	/// <summary>
	/// enable false locks the aircraft; in AI mode it also moves the cargo-load camera pivot onto
	/// the loader, keeping its local offset, and tracks the aircraft. The status UI becomes
	/// Aircraft when enabled, Locked_Aircraft_Cargo for the player mode and Locked_Aircraft
	/// otherwise.
	/// </summary>
	private void EnableDisableAircraftControls(bool enable, bool onDestroy = false)
	{
		if (!onDestroy)
		{
            AircraftUserInput userInput = main.UserInput as AircraftUserInput;
			userInput.FullStop(!enable);
		
			if (!isHandledByUser)
			{
				if (!enable)
				{
					CamViews camViews = main.GetComponent<CamViews>();
					CamPivot camPivot = camViews.FindCamPivotByFlavour(CamPivot.Flavour.Cargo_Load);
					Vector3 localPos = camPivot.transform.localPosition;
					
					CargoVehicle cargoVeh = itemTransfers[0].MovingVehicle;
					camPivot.transform.parent = cargoVeh.Trans;
					camPivot.transform.localPosition = localPos;
					
					gamePanel.Cams.ResetCamViews(camViews, CamPivot.Flavour.Cargo_Load, CamPivot.Grouping.AirCargoTransfer);
					gamePanel.Cams.SetTrackOther(main.Trans, 0, true);
				}
				else
				{
					gamePanel.ResetCamViews(null, CamPivot.Flavour.Invalid, CamPivot.Grouping.Any);
				}
			}
		}
		
		ControlStatusUI statusUI = enable ? ControlStatusUI.Aircraft : (isHandledByUser ? ControlStatusUI.Locked_Aircraft_Cargo : ControlStatusUI.Locked_Aircraft);
		main.UserInput.StateUI = statusUI;
		gamePanel.EnableDisableAircraftUI(statusUI);
	}
	
	/// <summary>
	/// A null title hides the current message; other messages last 100 by default.
	/// </summary>
	private void ShowMessage(string title, string msg, float time = 100)
	{
		if (title == null)
		{
			gamePanel.MsgDisplay.HideMessage(true);
		}
		else
		{
			gamePanel.MsgDisplay.ShowMessage(title, msg, time);
		}
	}
	
	private void ShowMessage(string title)
	{
		ShowMessage(title, null);
	}
	
	private void PlaySuccessSound()
	{
		gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.Success);
	}
	#endregion
	#region CargoVehicle
	/// <summary>
	/// Wraps a mission object that has a cargo bay; the base returns null for user input, trailer
	/// and AI input, and each subclass supplies the ones it has.
	/// </summary>
	private abstract class CargoVehicle
	{	
		public int Id;
		public CargoBay CargoBay;

		#region Utility
		public abstract Transform Trans { get; }
		public abstract T GetComponent<T>() where T : MonoBehaviour;
		
		public virtual Controllable UserInput
		{
			get { return null; }
		}
		public virtual TrailerPhysics Trailer
		{
			get { return null; }
		}
		public virtual VehicleAIInput AIInput
		{
			get { return null; }
		}
		#endregion
		#region Create
		/// <summary>
		/// A tractor id of 0 or more gives a trailer (always user-driven); otherwise aiDriven picks
		/// between AI and user.
		/// </summary>
		public static CargoVehicle CreateCargoVehicle(Mission mission, int idCargoVehicle, int idTractor = -1, bool aiDriven = false)
		{
			if (idTractor < 0)
			{
				if (!aiDriven)
				{
					return new CargoVehicleUser(idCargoVehicle, mission);
				}
				return new CargoVehicleAI(idCargoVehicle, mission);
			}
			return new CargoVehicleTrailer(idCargoVehicle, idTractor, mission);
		}

		#endregion
	}
	private class CargoVehicleUser : CargoVehicle
	{
		protected Controllable userInput;

		public CargoVehicleUser(int id, Mission mission)
		{
			Id = id;
			CargoBay = mission.GetComponentOfMissionObject<CargoBay>(id);
			// Puts the bay's transfers under this director's control.
			CargoBay.HandleTransfer = global::CargoBay.TransferMode.CargoDirector;
			userInput = CargoBay.GetComponent<Controllable>();
		}
		
		public override Controllable UserInput 
		{ 
			get { return userInput; }
		}
		public override Transform Trans
		{
			get { return userInput.transform; }
		}

		public override T GetComponent<T>()
		{
			return userInput.GetComponent<T>();
		}
	}
	/// <summary>
	/// The bay and trailer physics come from the trailer object, but the input, transform and
	/// components come from the tractor.
	/// </summary>
	private sealed class CargoVehicleTrailer : CargoVehicleUser
	{
		private TrailerPhysics trailer;

		public CargoVehicleTrailer(int idTrailer, int idTractor, Mission mission) : 
			base (idTrailer, mission)
		{
			// Overwrites the input the base constructor took from the trailer's bay.
			userInput = mission.GetComponentOfMissionObject<Controllable>(idTractor);
			trailer = mission.GetComponentOfMissionObject<TrailerPhysics>(idTrailer);
		}
		
		public override TrailerPhysics Trailer 
		{ 
			get { return trailer; }
		}
	}
	private sealed class CargoVehicleAI : CargoVehicle
	{
		private VehicleAIInput aiInput;
			
		public CargoVehicleAI(int id, Mission mission)
		{
			Id = id;
			CargoBay = mission.GetComponentOfMissionObject<CargoBay>(id);
			CargoBay.HandleTransfer = global::CargoBay.TransferMode.CargoDirector;
			aiInput = CargoBay.GetComponent<VehicleAIInput>();
		}
		
		public override VehicleAIInput AIInput 
		{ 
			get { return aiInput; }
		}
		
		public override Transform Trans
		{
			get { return aiInput.transform; }
		}
		
		public override T GetComponent<T>()
		{
			return aiInput.GetComponent<T>();
		}
	}
	#endregion
	#region CargoTransfer
	/// <summary>
	/// One item moving between two vehicles. The line reads Item, id, start, dest, then optionally
	/// startLng, startLat, fallHeight, destLng, destLat. MovingVehicle is whichever side is not
	/// main; if both are non-main, the destination wins because it is assigned second.
	/// </summary>
	private sealed class CargoTransfer
	{
		public CargoItem CargoItem;
		public CargoVehicle StartVehicle;
		public CargoVehicle DestVehicle;
		public CargoVehicle MovingVehicle;
		public float DestLongitude;
		public float DestLatitude;

		public CargoTransfer(int id, string[] prms, ModCargoDirector director)
		{
			CargoItem = director.mission.GetComponentOfMissionObject<CargoItem>(id);

			int idStartVehicle = Useful.TryParseInt(prms[2]);
			int idDestVehicle = Useful.TryParseInt(prms[3]);
			
			float startLng = 0;
			float startLat = 0;
			// -1 is also the fall height used when the item is added to the destination.
			float fallHeight = -1f;
			float destLng = 0;
			float destLat = 0;
			if (prms.Length >= 6)
			{
				startLng = Useful.TryParseFloat(prms[4]);
				startLat = Useful.TryParseFloat(prms[5]);
				if (prms.Length >= 7)
				{
					fallHeight = Useful.TryParseFloat(prms[6]);
				}
				if (prms.Length >= 9)
				{
					destLng = Useful.TryParseFloat(prms[7]);
					destLat = Useful.TryParseFloat(prms[8]);
				}
			}
			for (int i = 0; i < 2; ++i)
			{
				int idVehicle = i == 0 ? idStartVehicle : idDestVehicle;
				
				CargoVehicle veh;
				if (director.main.Id == idVehicle)
				{
					veh = director.main;
				}
				else
				{
					veh = Array.Find(director.loaders, cv => cv.Id == idVehicle);
				}
				
				if (veh != null)
				{
					if (i == 0)
					{
						StartVehicle = veh;
						// E.g. startLng 999 leaves the item out of the start bay.
						if (startLng < DontAddCargoParam && startLat < DontAddCargoParam)
						{
							veh.CargoBay.AddCargoItem(CargoItem, startLng, startLat, fallHeight);
						}
					}
					else
					{
						DestVehicle = veh;
						DestLongitude = destLng;
						DestLatitude = destLat;
					}
	
					if (veh != director.main)
					{
						MovingVehicle = veh;
					}
				}
				else
				{
					Debug.LogFormat("Invalid item {0} prms ModCargoDir", id);
				}
			}
		}

		/// <summary>
		/// With the sentinel it removes the item from the start bay, aims it at the destination
		/// slot in world space and returns false. Otherwise it steps the item by maxDistDelta and,
		/// once it arrives, adds it to the destination bay and returns true.
		/// </summary>
		public bool ExecuteTransfer(float maxDistDelta)
		{
			if (maxDistDelta == StartTransferFlag)
			{
				StartVehicle.CargoBay.RemoveCargoItem(CargoItem);

				CargoBay destCargoBay = DestVehicle.CargoBay;
				CargoItem.StartTransfer(destCargoBay.GetInsideBayPositionWS(DestLongitude, DestLatitude), 
				                        destCargoBay.GetInsideBayDirection(CargoItem));
			}
			else
			{
				if (CargoItem.UpdateTransfer(maxDistDelta))
				{
					DestVehicle.CargoBay.AddCargoItem(CargoItem, DestLongitude, DestLatitude, -1f);
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Decides whether two consecutive transfers belong to the same batch.
		/// </summary>
		public bool CheckSameTransferVehicles(CargoTransfer otherTransfer)
		{
			return (StartVehicle == otherTransfer.StartVehicle) && (DestVehicle == otherTransfer.DestVehicle);
		}
	}
	#endregion
}
