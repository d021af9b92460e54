/*
 * Tracks the cargo items inside a vehicle's bay and drives their airdrop and their transfer to
 * another bay. Items stay sorted by falling longitude along the Pivot transform, so the last entry
 * is the one nearest the rear exit. ExplicitInit must run first (Awake calls it) because it
 * creates the Items list and may take the Pivot from proxy colliders. Each LateUpdate advances
 * items already dropping, pushes out the items behind them in the same row, and sets the flat door
 * from the result. A transfer order either raises a flag that a director reads once through
 * IsTransferOrdered, or searches nearby bays and starts a coroutine that moves every item from the
 * fuller bay to the emptier one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CargoBay : ExplicitInitBehaviour {

	public enum Entrance {
		Front,
		Back,
		Both
	}

	public enum TransferMode {
		Unplanned,
		UnplannedNow,
		/// <summary>
		/// In this mode a transfer order only raises the flag read by IsTransferOrdered.
		/// UnplannedNow is set while the transfer coroutine runs, and LateUpdate skips drop
		/// processing during it.
		/// </summary>
		CargoDirector = 10
	}

	/// <summary>
	/// Multiplied by Time.deltaTime each frame to give the distance each transferring item moves;
	/// at 60 frames per second that is 0.05 m per frame.
	/// </summary>
	public const float SpeedTransfer = 3.0f; // m/s

	public Transform Pivot;
	public float DistFront;
	public float DistBack;
	public float Width;
	public float LengthRamp;
	public float LengthFlat;
	public Entrance Entry;

	[Space (5f)]
	public TransferMode HandleTransfer;

	[Space (5f)]
	public PhysSystem PhysSystem;
	public Interior Interior;

	[Space (5f)]
	public List<CargoItem> Items;

	public float DistTotal { get { return DistFront + DistBack; } }

	public string RouteFlag {
		get { return Entry == Entrance.Back ? "Reverse" : "Forward"; }
	}
	public Vector3 DropOutFullVelocity {
		// The bay's velocity minus a fixed speed along the Pivot's forward axis, which points the
		// extra speed out of the rear.
		get { return PhysSystem.Velocity - Pivot.forward * 8.333334f; }
	}

	public int NumItemsToDrop { get { return numItemsToDrop; } }
	/// <summary>
	/// -1 means no count has been chosen yet; RefreshNumItemsCanDrop then replaces it with
	/// Items.Count.
	/// </summary>
	private int numItemsToDrop = -1;
	/// <summary>
	/// 0 means idle, -1 means ResetRigidbodyParams runs on the next LateUpdate, and 1 means the
	/// Pivot came from proxy colliders and its GameObject follows interior visibility. In state 1,
	/// adding or removing items never requests a reset.
	/// </summary>
	private int cleanRigidParams = 0;
	/// <summary>
	/// Sentinel stored in a float row variable, meaning no dropping item has been seen yet in this
	/// frame's scan.
	/// </summary>
	private const int FlagUnknownRowDrop = 10;
	private const float DelayBetweenDrops = 0.4f; // seconds

	public WarningsDisplay.WarnType ExternallyDenied { get; set; }

	private bool transferOrder;
	/// <summary>
	/// Reading this property clears the flag, so each order is reported only once.
	/// </summary>
	public bool IsTransferOrdered {
		get {
			if (transferOrder) {
				transferOrder = false;
				return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Guarded so that repeated calls, from Awake or elsewhere, do not wipe an Items list that is
	/// already filled.
	/// </summary>
	public override void ExplicitInit() {
		if (initialized) {
			return;
		}
		if (Pivot == null) {
			ProxyColliders proxy = PhysSystem.ProxyColl;
			if (proxy != null) {
				Pivot = proxy.FindExtraPivot(ProxyColliders.ExtraPivotType.CargoBay);
				cleanRigidParams = 1;
			}
		}
		Items = new List<CargoItem>();
		ExternallyDenied = WarningsDisplay.WarnType.None;
		initialized = true;
	}

	private void Awake () {
		ExplicitInit();
	}
	private void LateUpdate () {
		if (PhysSystem.IsMostlyDestroyed) {
			// Iterates backwards so items that remove themselves from the list while notified do
			// not shift unvisited indices.
			for (int i = Items.Count - 1; i >= 0; --i) {
				Items[i].NotifiedCargoBayMostlyDestroyed(this);
			}
			return;
		}
		if (cleanRigidParams < 0) {
			PhysSystem.ResetRigidbodyParams();
			cleanRigidParams = 0;
		}
		else if (cleanRigidParams == 1) {
			bool insideVisible = Interior.IsInteriorVisible;
			if (insideVisible != Pivot.gameObject.activeSelf) {
				Pivot.gameObject.SetActive(insideVisible);
			}
		}
		// Items are visited from the highest longitude down. unkRow holds the row shared by the
		// dropping items seen so far, or 0 when they differ. A later resting item in that row, or
		// any item once a central row-0 item is reached, starts dropping at once. Example: A in
		// row 1 dropping, then B in row 1 and C in row -1 resting; B starts and C stays.
		if (HandleTransfer != TransferMode.UnplannedNow){
			float dt = Time.deltaTime;
			int dropping = 0;
			float unkRow = FlagUnknownRowDrop;
			for (int i = 0; i < Items.Count; ++i) {
				CargoItem item = Items[i];
				if (item.InDropOut) {
					// dropping becomes 1 while every update returns true and is forced to 2 by any
					// false return; 2 then stays.
					dropping = item.UpdateDropOut(dt, -Pivot.forward) ? Mathf.Max(1, dropping) : 2;
					float row = item.CrtRow;
					if (unkRow == FlagUnknownRowDrop) {
						unkRow = row;
					}
					else if (unkRow != row) {
						unkRow = 0;
					}
				}
				else if (unkRow != FlagUnknownRowDrop) {
					float row = item.CrtRow;
					if (row == 0f) {
						unkRow = 0;
					}
					if (row == unkRow || unkRow == 0) {
						item.StartDropOut(0f);
						dropping = item.UpdateDropOut(dt, -Pivot.forward) ? Mathf.Max(1, dropping) : 2;
					}
				}
			}
			// A dropping value of 1 opens the flat door, and 2 jams it open.
			if (dropping > 0) {
				Interior.DoorOperation doorOp = GetFlatDoorStatus();
				if (dropping == 1) {
					doorOp.CrtDoorState = Interior.DoorState.Open;
				}
				else if (doorOp.CrtDoorState != Interior.DoorState.JammedOpen) {
					doorOp.CrtDoorState = Interior.DoorState.JammedOpen;
				}
			}
		}
	}

	/// <summary>
	/// Inserts before the first item whose longitude is lower or equal, which keeps the list in
	/// falling longitude; on a tie the new item goes ahead of the existing one.
	/// </summary>
	private void SetCargoItemInside (CargoItem item, float longitude, float latitude, bool asChild) {
		item.InsideCargoBay = this;
		item.CrtLongitude = longitude;
		item.CrtLatitude = latitude;
		int i = 0;
		int num = Items.Count;
		for (; i < num; ++i) {
			if (longitude >= Items[i].CrtLongitude) {
				Items.Insert(i, item);
				break;
			}
		}
		if (i == num) {
			Items.Add(item);
		}
		if (asChild) {
			item.transform.parent = Pivot;
			// Local x holds the latitude and local z the longitude, matching
			// GetInsideBayPositionWS.
			item.transform.localPosition = new Vector3(latitude, 0f, longitude);
		}
	}

	public void AddCargoItem (CargoItem item, float longitude, float latitude, float direction = -1) {
		SetCargoItemInside(item, longitude, latitude, true);
		// A negative direction snaps the item to 0 or 180 degrees, whichever side of the Pivot's
		// forward it already faces.
		if (direction < 0) {
			if (Vector3.Dot(item.transform.forward, Pivot.forward) > 0) {
				item.transform.localEulerAngles = Vector3.zero;
			}
			else {
				item.transform.localEulerAngles = new Vector3(0f, 180f, 0f);
			}
		}
		else {
			item.transform.localEulerAngles = new Vector3(0f, direction, 0f);
		}
		// Requests a rigidbody reset only from the idle state, so it never overrides state 1.
		if (cleanRigidParams == 0) {
			cleanRigidParams = -1;
		}
	}

	/// <summary>
	/// Vehicles are placed by projecting their proxy centre onto the Pivot's forward and right
	/// axes, and they are not parented.
	/// </summary>
	public void AddCargoItem (CargoItemVehicle item) {
		Vector3 itemCentre = item.Vehicle.GetPosOnProxy(true);
		Vector3 relPos = itemCentre - Pivot.position;
		SetCargoItemInside(item, Vector3.Dot(Pivot.forward, relPos), Vector3.Dot(Pivot.right, relPos), false);
	}

	public void RemoveCargoItem (CargoItem item) {
		if (Items.Remove(item)) {
			if (item.transform.parent == Pivot) {
				item.transform.parent = Useful.UseTempMissionTransform;
			}
			item.InsideCargoBay = null;
		}
		// The reset is requested even when the item was not in the list.
		if (cleanRigidParams == 0) {
			cleanRigidParams = -1;
		}
	}

	public Vector3 GetInsideBayPositionWS (float longitude, float latitude) {
		return Pivot.TransformPoint(latitude, 0f, longitude);
	}

	public Vector3 GetInsideBayDirection (CargoItem item) {
		Vector3 forward = Pivot.forward;
		return Vector3.Dot(item.transform.forward, forward) > 0f ? forward : -forward;
	}

	public float GetDropOutDistance (CargoItem item) {
		// Example: longitude 2, DistBack 5 and LengthFlat 3 give 10.
		return item.CrtLongitude + DistBack + LengthFlat;
	}

	public float GetTotalItemsLength () {
		int count = Items.Count;
		if (count == 0) {
			return 0f;
		}
		CargoItem extremeFront = Items[0];
		CargoItem extremeBack = Items[0];
		// Finds the extremes by scanning rather than relying on the sort order; index 0 is skipped
		// because it seeds both extremes. Example: longitudes 4 and -2 with half lengths 1 and 1.5
		// give 1 + 1.5 + 6 = 8.5.
		for (int i = count - 1; i > 0; --i) {
			float lon = Items[i].CrtLongitude;
			if (lon < extremeFront.CrtLongitude) {
				extremeFront = Items[i];
			}
			else if (lon > extremeBack.CrtLongitude) {
				extremeBack = Items[i];
			}
		}
		return extremeFront.HalfLength + extremeBack.HalfLength + (extremeBack.CrtLongitude - extremeFront.CrtLongitude);
	}

	public Interior.DoorOperation GetFlatDoorStatus () {
		return Interior != null ? Interior.FindDoor(Interior.StandardFlatDoorName) : null;
	}

	public Interior.DoorOperation GetRampDoorStatus () {
		return Interior != null ? Interior.FindDoor(Interior.StandardRampDoorName) : null;
	}

	public Interior.DoorOperation GetHookDoorStatus () {
		return Interior != null ? Interior.FindDoor(Interior.StandardHookDoorName) : null;
	}

	public bool IsRampOrFlatDoorOpen (bool includeOpeningNow, bool checkRamp = true, bool checkFlat = true) {
		// A bay with no flat door counts as open, while a missing ramp door counts as closed. When
		// the flat door is open, the ramp is not checked.
		if (checkFlat) {
			Interior.DoorOperation doorOp = GetFlatDoorStatus();
			if (doorOp == null || doorOp.CrtDoorState == Interior.DoorState.Open || doorOp.CrtDoorState == Interior.DoorState.JammedOpen ||
				includeOpeningNow && doorOp.CrtDoorState == Interior.DoorState.Opening) {
				return true;
			}
		}
		if (checkRamp) {
			Interior.DoorOperation doorOp = GetRampDoorStatus();
			if (doorOp == null) {
				return false;
			}
			return doorOp.CrtDoorState == Interior.DoorState.Open || doorOp.CrtDoorState == Interior.DoorState.JammedOpen ||
				includeOpeningNow && doorOp.CrtDoorState == Interior.DoorState.Opening;
		}
		return false;
	}

	public bool CheckObstructingEntrance (PhysSystem physSystem) {
		// assume not long&wide enough to be inside the entrance, roughly check within bounding box
		Vector3 itemCentre = physSystem.Position;
		float halfLength = 0.5f * physSystem.Dimensions.z;
		float latitude = Mathf.Abs(Vector3.Dot(Pivot.right, itemCentre - Pivot.position));
		if (latitude - halfLength > Width * 0.5f) {
			return false;
		}
		// Negated so that distances behind the Pivot are positive. The object obstructs when its
		// half length overlaps the span from DistBack to DistBack + LengthRamp.
		float longitude = -Vector3.Dot(Pivot.forward, itemCentre - Pivot.position);
		if (longitude + halfLength < DistBack || longitude - halfLength > DistBack + LengthRamp) {
			return false;
		}
		return true;
	}

	private IEnumerator ExecuteUnplannedTransfer (CargoBay otherCargoBay) {
		// Both controllables are limited and both flat doors are jammed open until every item has
		// arrived.
		HandleTransfer = TransferMode.UnplannedNow;
		Controllable thisControllable = GetRelatedControllable();
		Controllable otherControllable = otherCargoBay.GetRelatedControllable();
		if (thisControllable != null) {
			thisControllable.Limited |= LimitedControl.CargoBay;
		}
		if (otherControllable != null) {
			otherControllable.Limited |= LimitedControl.CargoBay;
		}
		Interior.DoorOperation doorOpThis = GetFlatDoorStatus();
		if (doorOpThis != null) {
			doorOpThis.CrtDoorState = Interior.DoorState.JammedOpen;
		}
		Interior.DoorOperation doorOpOther = otherCargoBay.GetFlatDoorStatus();
		if (doorOpOther != null) {
			doorOpOther.CrtDoorState = Interior.DoorState.JammedOpen;
		}
		CargoBay fromCargoBay;
		CargoBay toCargoBay;
		// The bay holding more items gives them up; on a tie, the other bay gives them to this
		// one.
		if (Items.Count > otherCargoBay.Items.Count) {
			fromCargoBay = this;
			toCargoBay = otherCargoBay;
		}
		else {
			fromCargoBay = otherCargoBay;
			toCargoBay = this;
		}
		List<CargoItem> transferItems = new List<CargoItem>(fromCargoBay.Items.Count);
		for (int i = fromCargoBay.Items.Count - 1; i >= 0; --i) {
			CargoItem item = fromCargoBay.Items[i];
			fromCargoBay.RemoveCargoItem(item);
			// Longitude and latitude are negated because the two bays face each other, so a point
			// ahead in one bay lies behind in the other.
			item.StartTransfer(toCargoBay.GetInsideBayPositionWS(-item.CrtLongitude, -item.CrtLatitude), toCargoBay.GetInsideBayDirection(item));
			transferItems.Add(item);
		}
		// Yields first, so items start moving on the next frame; each item that reports arrival
		// joins the target bay and leaves the pending list.
		do {
			yield return 0;
			float distDelta = SpeedTransfer * Time.deltaTime;
			for (int i = transferItems.Count - 1; i >= 0; --i) {
				CargoItem item = transferItems[i];
				if (item.UpdateTransfer(distDelta)) {
					toCargoBay.AddCargoItem(item, -item.CrtLongitude, -item.CrtLatitude, -1f);
					transferItems.RemoveAt(i);
				}
			}
		} while (transferItems.Count > 0);
		// int.MaxValue is clamped to Items.Count and then to the droppable count, and only on this
		// bay.
		RefreshNumItemsCanDrop(int.MaxValue);
		if (doorOpThis != null) {
			doorOpThis.CrtDoorState = Interior.DoorState.Open;
		}
		if (doorOpOther != null) {
			doorOpOther.CrtDoorState = Interior.DoorState.Open;
		}
		if (thisControllable != null) {
			thisControllable.Limited &= ~LimitedControl.CargoBay;
		}
		if (otherControllable != null) {
			otherControllable.Limited &= ~LimitedControl.CargoBay;
		}
		HandleTransfer = TransferMode.Unplanned;
	}

	private Controllable GetRelatedControllable () {
		Controllable controllable = GetComponent<Controllable>();
		// A trailer with no Controllable of its own borrows its tractor's.
		if (controllable == null && PhysSystem.TypeSystem == PhysTypeSystem.Trailer) {
			VehiclePhysics tractor = ((TrailerPhysics) PhysSystem).TractorVehicle;
			if (tractor != null) {
				controllable = tractor.GetComponent<Controllable>();
			}
		}
		return controllable;
	}

	/// <summary>
	/// The lateral offset must lie within plus or minus deviationLimit. Along this bay's forward,
	/// the other Pivot must be between 0 and totalLength + 0.2 behind. Along the other's forward,
	/// it must be at least totalLength - 0.2 ahead. Example: with totalLength 10, the second check
	/// allows 0 to 10.2 and the third needs at least 9.8.
	/// </summary>
	public bool CheckAlignedWith (CargoBay otherCargoBay, float deviationLimit = 1) {
		Vector3 relPos = Pivot.position - otherCargoBay.Pivot.position;
		float latitude = Vector3.Dot(Pivot.right, relPos);
		if (latitude < -deviationLimit || latitude > deviationLimit) {
			return false;
		}
		float totalLength = DistBack + LengthFlat + otherCargoBay.DistBack + otherCargoBay.LengthFlat;
		float longitude = Vector3.Dot(Pivot.forward, relPos);
		if (longitude < 0f || longitude > totalLength + 0.2f) {
			return false;
		}
		longitude = Vector3.Dot(otherCargoBay.Pivot.forward, relPos);
		if (longitude > -totalLength + 0.2f) {
			return false;
		}
		return true;
	}

	private void OnReceiveCargoTransferOrder () {
		if (HandleTransfer == TransferMode.CargoDirector) {
			transferOrder = true;
			Useful.PlayClickButtonSound();
		}
		else if (HandleTransfer == TransferMode.Unplanned) {
			if (ExternallyDenied != WarningsDisplay.WarnType.None) {
				Useful.UseWarningMessage(ExternallyDenied);
				return;
			}
			if (PhysSystem.IsMostlyDestroyed) {
				Useful.UseWarningMessage(WarningsDisplay.WarnType.Malfunction);
				return;
			}
			WarningsDisplay.WarnType warn = WarningsDisplay.WarnType.CantTransferNoOther;
			if (IsRampOrFlatDoorOpen(false, false, true)) {
				bool foundCargoBay = false;
				// Searches a 10 m sphere centred DistBack + LengthFlat behind the Pivot, on the
				// aircraft and vehicle layers only; several colliders of one bay may visit it more
				// than once.
				Collider[] colliders = Physics.OverlapSphere(Pivot.position - Pivot.forward * (DistBack + LengthFlat), 10f, (1 << Useful.AircraftLayer) | (1 << Useful.VehiclesLayer));
				for (int i = colliders.Length - 1; i >= 0; --i) {
					CargoBay otherCargoBay = colliders[i].GetComponentInParent<CargoBay>();
					if (otherCargoBay == null || otherCargoBay == this) {
						continue;
					}
					foundCargoBay = true;
					// A transfer needs exactly one of the two bays to hold cargo, with no vehicle
					// items, and a total length that fits the receiving bay's DistTotal.
					if (Items.Count > 0) {
						if (otherCargoBay.Items.Count > 0 || Items.Find((CargoItem item) => item is CargoItemVehicle) != null || GetTotalItemsLength() > otherCargoBay.DistTotal) {
							warn = WarningsDisplay.WarnType.CantTransferNoSpace;
							continue;
						}
					}
					else if (otherCargoBay.Items.Count > 0) {
						if (otherCargoBay.Items.Find((CargoItem item) => item is CargoItemVehicle) != null || otherCargoBay.GetTotalItemsLength() > DistTotal) {
							warn = WarningsDisplay.WarnType.CantTransferNoSpace;
							continue;
						}
					}
					else {
						continue;
					}
					if (CheckAlignedWith(otherCargoBay)) {
						// The two false arguments skip the ramp, so only the other bay's flat door
						// is tested.
						if (otherCargoBay.IsRampOrFlatDoorOpen(false, false)) {
							Useful.PlayClickButtonSound();
							StartCoroutine(ExecuteUnplannedTransfer(otherCargoBay));
							return;
						}
						warn = WarningsDisplay.WarnType.CantTransferFlatClosed;
					}
					else {
						warn = WarningsDisplay.WarnType.CantTransferNotAligned;
					}
				}
				// Bays were found but none had cargo on either side, so nothing could be moved.
				if (foundCargoBay && warn == WarningsDisplay.WarnType.CantTransferNoOther) {
					warn = WarningsDisplay.WarnType.CantTransferNothing;
				}
			}
			else {
				warn = WarningsDisplay.WarnType.CantTransferFlatClosed;
			}
			Useful.UseWarningMessage(warn);
		}
	}

	public void RefreshNumItemsCanDrop (int preferredNumItems = Int32.MinValue) {
		// Int32.MinValue keeps the current preference. Example: a preference of 5 with 3 items, of
		// which 2 can drop, clamps to 3 and then settles at 2.
		if (preferredNumItems != Int32.MinValue) {
			numItemsToDrop = Mathf.Clamp(preferredNumItems, 0, Items.Count);
		}
		else if (numItemsToDrop < 0) {
			numItemsToDrop = Items.Count;
		}
		int numItemsCanDrop = 0;
		for (int i = 0; i < Items.Count; ++i) {
			CargoItem item = Items[i];
			if (!item.CanBeAirdropped || item.InDropOut || item.InTransfer) {
				continue;
			}
			++numItemsCanDrop;
		}
		numItemsToDrop = Mathf.Min(numItemsToDrop, numItemsCanDrop);
	}

	public bool BeginCargoDrop (CargoItem specificItem = null) {
		// in this function row 0 is short for central row (on same longitude)
		if (specificItem == null) {
			if (PhysSystem.GroundDist < 2) {
				Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropOnGround);
				return false;
			}
			if (!IsRampOrFlatDoorOpen(false, false, true)) {
				Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropNotFlat);
				return false;
			}
			float time = 0f;
			int itemsDropping = 0;
			bool canDropPort = true;
			bool canDropStarboard = true;
			// Scans from the rearmost item. A non-droppable item in row 0 blocks everything;
			// elsewhere it blocks only its own side. A droppable central item then stops the scan
			// if either side is blocked. Started drops are staggered 0, 0.4 and 0.8 seconds, and
			// the scan stops once numItemsToDrop have started.
			for (int i = Items.Count - 1; i >= 0 && itemsDropping < numItemsToDrop; --i) {
				CargoItem item = Items[i];
				if (item.InDropOut) {
					continue;
				}
				float row = item.CrtRow;
				if (!item.CanBeAirdropped) {
					if (row == 0) {
						canDropPort = false;
						canDropStarboard = false;
						break;
					}
					if (row < 0) {
						canDropPort = false;
					}
					else {
						canDropStarboard = false;
					}
					continue;
				}
				if (row == 0 && (!canDropPort || !canDropStarboard)) {
					break;
				}
				if (row < 0 && !canDropPort ||
					row > 0 && !canDropStarboard) {
					continue;
				}
				item.StartDropOut(time);
				time += DelayBetweenDrops;
				++itemsDropping;
			}
			// Returns false silently when the requested count is zero.
			if (itemsDropping == 0) {
				if (numItemsToDrop > 0) {
					Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropObstruct);
				}
				return false;
			}
			RefreshNumItemsCanDrop();
		}
		else { // drop specific item linked to gui button
			if (!CanItemBeDroppedNow(specificItem)) {
				return false;
			}
			float time = 0f;
			float specifiedRow = specificItem.CrtRow;
			// Items behind the chosen one, either in its row or in every row when its row is 0,
			// start first with growing delays. The chosen item starts last at the final delay.
			for (int i = Items.Count - 1; i >= 0; i--) {
				CargoItem item = Items[i];
				if (item == specificItem) {
					item.StartDropOut(time);
					break;
				}
				if (item.InDropOut) {
					continue;
				}
				float row = item.CrtRow;
				if (specifiedRow != 0f && row != specifiedRow) {
					continue;
				}
				item.StartDropOut(time);
				time += DelayBetweenDrops;
			}
		}
		return true;
	}

	public bool CanItemBeDroppedNow (CargoItem itemToDrop) {
		if (PhysSystem.GroundDist < 2) {
			Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropOnGround);
			return false;
		}
		if (!IsRampOrFlatDoorOpen(false, false, true)) {
			Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropNotFlat);
			return false;
		}
		bool canDropPort = true;
		bool canDropStarboard = true;
		// Only items behind the target are checked, and those already dropping never block. A
		// central item needs both sides clear.
		for (int i = Items.Count - 1; i >= 0; i--) {
			CargoItem item = Items[i];
			if (item == itemToDrop) {
				break;
			}
			if (item.CanBeAirdropped || item.InDropOut) {
				continue;
			}
			float row = item.CrtRow;
			if (row == 0) {
				canDropPort = false;
				canDropStarboard = false;
				break;
			}
			if (row < 0) {
				canDropPort = false;
			}
			else {
				canDropStarboard = false;
			}
		}
		bool canDrop;
		float itemRow = itemToDrop.CrtRow;
		if (itemRow == 0f) {
			canDrop = canDropPort && canDropStarboard;
		}
		else if (itemRow < 0f) {
			canDrop = canDropPort;
		}
		else {
			canDrop = canDropStarboard;
		}
		if (!canDrop) {
			Useful.UseWarningMessage(WarningsDisplay.WarnType.CantAirdropObstruct);
		}
		return canDrop;
	}
}
