/*
 * These tests drive the game headlessly through a Runner, sending it text commands (click, axis,
 * stick, drag, key, show, state, run) and asserting on the screen text each command returns and on
 * the components of the mission's objects. Start gives every test its own empty preferences folder
 * and can start a mission through the missions menu. Obj looks up a named mission object's
 * component. Num reads an integer that follows a word in that text. Each test is one scenario: the
 * lifter's hook, airdrops, the jeep leaving the hold, a truck-to-truck transfer, the trailer,
 * ground and air refuelling, and the amphibian.
 */
using System;
using UnityEngine;
using Xunit;

// V6-V13 from the start: the lifter's hook in free flight, airdrop from the cargo plane, the jeep driven out of its hold, cargo
// moved between two trucks, the trailer towed, refuelling at the station and from the fuel truck, calling the air tanker, the
// amphibian and a floating truck in the sea.
public class CargoTests
{
	/// <summary>
	/// With a mission name it clicks through the missions menu to start it, then runs one second so
	/// the mission is live before the test reads CrtMission. Without a name it returns at the main
	/// menu.
	/// </summary>
	static Runner Start(string mission = null)
	{
		// The folder must be set before the Runner is built. A fresh GUID ("N" format: 32 hex
		// digits, no hyphens) gives every test a new temp folder, so nothing saved by an earlier
		// test or run leaks in.
		PlayerPrefs.Folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "flightgame-test-" + Guid.NewGuid().ToString("N"));
		var r = new Runner("tg");
		if (mission != null) Run(r, "click OnActivateMissions", "click OnMissionSelect " + mission, "click OnStartMission", "run 1");
		return r;
	}

	static string Run(Runner r, params string[] commands)
	{
		string s = "";
		foreach (string c in commands) s += r.Execute(c);
		return s;
	}

	/// <summary>
	/// A linear scan of the current mission's objects returns the first whose Description equals
	/// the name exactly. It needs a started mission, and gives null if no object matches.
	/// </summary>
	static T Obj<T>(Runner r, string name) where T : Component
	{
		foreach (Mission.MsObj o in r.Manager.MissionsMng.CrtMission.MissionObjects)
			if (o.Description == name) return o.GameObjReference.GetComponent<T>();
		return null;
	}

	/// <summary>
	/// Only the first match counts, and only its integer part, because the pattern stops at a dot:
	/// "speed 85 km/h" gives 85, and "altitude -0.4" gives -0. A missing word fails the test with
	/// the whole text shown.
	/// </summary>
	static float Num(string text, string word)
	{
		var m = System.Text.RegularExpressions.Regex.Match(text, word + @" (-?\d+)");
		Assert.True(m.Success, word + " not in: " + text);
		return float.Parse(m.Groups[1].Value);
	}

	// A free flight in the lifter (a tilt-wing with a hold and a hook) on the runway, heading south, its pallets loaded and its hook chosen.
	[Fact]
	public void V6_LifterDropsItsPalletsHooksOneCarriesItDropsItAndRetracts()
	{
		Runner r = Start();
		// Menu path for a free flight in the lifter, with both the hook and the pallets chosen,
		// starting on the runway facing back.
		Run(r, "click OnPlayFreeFlight", "click OnPlayFreeFlightAnyway", "click OnSelectAircraft LIFTER", "click OnSelectCustomItem CARGO HOOK",
			"click OnSelectCustomItem PALLETS", "click OnSelectStartLoc AIRPORT", "click OnSelectCustomItem RUNWAY BACK", "click OnStartFreeFlight", "run 1");
		Controllable lifter = r.Manager.MissionsMng.CrtMission.CrtControllable;
		var hook = lifter.GetComponent<CargoHook>();
		// Ten cargo items come from the PALLETS choice.
		Assert.Equal(10, lifter.GetComponent<CargoBay>().Items.Count);
		// Both messages are collected, so the refusal can come from either click.
		Assert.Contains("CAN'T DEPLOY HOOK WHILE LANDED!", Run(r, "click OnExtendRetractShelf Hook", "click OnPrepareHook"));
		Run(r, "stick ReceiveThrustAngleInput 0 -1", "run 4", "axis Throttle 1", "run 2", "click ReceiveVTOLThrustInput", "axis Throttle 0", "run 2");   // up, holding some 5 m
		// Airborne now, the hook is still refused while the bay holds pallets; the airdrop below
		// empties it first.
		Assert.Contains("CAN'T DEPLOY HOOK! / (cargo bay must be empty)", r.Execute("click OnPrepareHook"));
		Run(r, "axis Pitch -0.15", "axis Pitch 0", "run 2.5", "axis Pitch 0.15", "axis Pitch 0",    // nose up a little: it drifts back
			"click OnExtendRetractShelf Cargo", "click OnPrepareAirdrop", "run 2", "click OnAirdrop", "run 6", "click OnExtendRetractShelf Hook", "click OnPrepareHook", "run 3");
		Assert.Equal(2, hook.RopeExtendedState);
		Assert.Equal(Interior.DoorState.JammedOpen, lifter.GetComponent<Interior>().FindDoor("HOOK").CrtDoorState);
		Assert.Contains("HOOK TOO FAR FROM ANY ITEM!", r.Execute("click OnAttachDetachHook"));
		// Each press is one attempt, made while the lifter drifts. The cap of 40 makes the test
		// fail at the next assert instead of looping forever.
		for (int i = 0; i < 40 && !hook.HasHookedItem; i++) r.Execute("click OnAttachDetachHook");    // pressed again until over a pallet
		Assert.True(hook.HasHookedItem);
		// The pallet is reached through the first CharacterJoint in the scene, taken to be the
		// hook's joint to its load.
		CargoItem pallet = UnityEngine.Object.FindObjectOfType<CharacterJoint>().connectedBody.GetComponent<CargoItem>();
		Run(r, "click ReceiveVTOLThrustInput", "axis Throttle 1", "run 2", "click ReceiveVTOLThrustInput", "axis Throttle 0", "run 2");   // up with the load
		// Heights in this test are measured from the world container's origin y.
		float ground = Useful.UseWorldContainer.Origin.y;
		Assert.InRange(pallet.transform.position.y - ground, 2f, 10f);          // carried under the lifter
		// Compared to 2 decimals: 1 + 0.5 + 8 = 9.5 while a load hangs on the hook.
		Assert.Equal(1f + 0.5f + 8f, lifter.GetComponent<VTOLPhysics>().AdditionalDragFactor, 2);
		r.Execute("click OnAttachDetachHook");
		Assert.False(hook.HasHookedItem);
		r.Execute("run 1");
		// One second after release the pallet is within 1.5 m of the ground.
		Assert.InRange(pallet.transform.position.y - ground, 0f, 1.5f);
		r.Execute("click OnPrepareHook");
		Assert.Equal(-1, hook.RopeExtendedState);
		r.Execute("run 4");
		Assert.Equal(0, hook.RopeExtendedState);
		Assert.Equal(Interior.DoorState.Closed, lifter.GetComponent<Interior>().FindDoor("HOOK").CrtDoorState);
	}

	[Fact]
	public void V7_AirdropsPalletsThenTheJeepUnderParachutes()
	{
		Runner r = Start("V-07");
		var bay = Obj<CargoBay>(r, "CargoPlane");
		CargoItem[] pallets = { Obj<CargoItem>(r, "Pallet1"), Obj<CargoItem>(r, "Pallet2") };
		// All three items in the hold are selected to drop.
		Assert.Contains("3 / 3", r.Execute("click OnExtendRetractShelf Cargo"));
		// Dropping is refused until the flat door is set. OnPrepareAirdrop sets it, and two
		// seconds later it reads Open.
		Assert.Contains("(must set cargo door to flat)", r.Execute("click OnAirdrop"));
		r.Execute("click OnPrepareAirdrop");
		r.Execute("run 2");
		Assert.Equal(Interior.DoorState.Open, bay.GetFlatDoorStatus().CrtDoorState);
		// Dragging left cuts the selection to the two pallets.
		Assert.Contains("2 / 3", Run(r, "drag OnItemsToDrop -30 0", "show"));
		r.Execute("click OnAirdrop");
		// The door reads JammedOpen while the items leave, so it cannot be closed on them.
		Assert.Equal(Interior.DoorState.JammedOpen, bay.GetFlatDoorStatus().CrtDoorState);   // while they slide out
		r.Execute("run 4");
		Assert.Single(bay.Items);
		foreach (CargoItem p in pallets)
		{
			Assert.Null(p.InsideCargoBay);
			Assert.False(p.GetComponent<Rigidbody>().isKinematic);
			Assert.Equal(Parachute.State.Gliding, p.GetComponent<Parachute>().CrtState);
			// Under gliding canopies the pallets sink at 8 to 16 m/s.
			Assert.InRange(p.GetComponent<Rigidbody>().velocity.y, -16f, -8f);
		}
		// Dragging right selects the remaining jeep again.
		r.Execute("drag OnItemsToDrop 30 0");
		r.Execute("click OnAirdrop");
		r.Execute("run 3");
		var jeep = Obj<VehiclePhysics>(r, "Jeep");
		Assert.Empty(bay.Items);
		// Outside the hold it is a non-kinematic body that is not yet drivable, with a parachute
		// out.
		Assert.Equal(PhysSystem.MobilityState.Immobile, jeep.Mobility);          // out of the hold, a free body
		Assert.False(jeep.OwnRigid.isKinematic);
		Assert.NotEqual(Parachute.State.Idle, jeep.GetComponent<Parachute>().CrtState);
	}

	[Fact]
	public void V4_LoadmasterInTheHoldAirdropsTheJeepOnceTheFlatIsDown()
	{
		Runner r = Start("V-07");
		var jeep = Obj<VehiclePhysics>(r, "Jeep");
		// Switching to in-person in the hold lists AIRDROP, and the person's altitude matches the
		// plane's within 3 m.
		string s = Run(r, "click OnSwitchAircraftToInPerson", "run 0.5", "show");
		Assert.Contains("AIRDROP", s);
		Assert.InRange(Num(s, "altitude") - Obj<AircraftPhysics>(r, "CargoPlane").Altitude, -3f, 3f);   // the plane's height
		Assert.Contains("(must set cargo door to flat)", r.Execute("click Interact2"));
		// The flat is set from the plane's controls, then in-person is entered again and the drop
		// is made from the hold.
		Run(r, "click OnModeButtonOne", "click OnExtendRetractShelf Cargo", "click OnPrepareAirdrop", "run 2", "click OnSwitchAircraftToInPerson", "run 0.5",
			"click Interact2", "run 3");
		Assert.Null(jeep.InsideCargoBay);
		Assert.False(jeep.OwnRigid.isKinematic);
		Assert.NotEqual(Parachute.State.Idle, jeep.GetComponent<Parachute>().CrtState);
		// Nothing is left in the bay, so the pallets dropped as well.
		Assert.Empty(Obj<CargoBay>(r, "CargoPlane").Items);                   // the pallets behind it went first
	}

	[Fact]
	public void V8_JeepHeldInTheHoldIsDrivenOutOnceTheRampIsOpen()
	{
		Runner r = Start("V-08");
		var jeep = Obj<VehiclePhysics>(r, "Jeep");
		// While held in the hold the jeep is kinematic and Immobilized, and its InsideCargoBay
		// points at the plane's bay.
		Assert.Equal(PhysSystem.MobilityState.Immobilized, jeep.Mobility);
		Assert.True(jeep.OwnRigid.isKinematic);
		Assert.Equal(Obj<CargoBay>(r, "CargoPlane"), jeep.InsideCargoBay);
		string s = r.Execute("show");
		Assert.Contains("JEEP", s);
		Assert.Contains("JETTISON", s);
		// Jettison is refused on the ground, and the jeep cannot leave while the ramp is shut.
		Assert.Contains("(must be higher above ground)", r.Execute("click Interact2"));
		Assert.Contains("CAN'T EXIT CARGO BAY!", r.Execute("click Interact1"));
		// Looking aside brings the ramp into view, where the show output offers RAMP. The first
		// Interact1 opens it, and the three seconds let it finish.
		r.Execute("stick ReceiveRotateInput 0.12 0");
		Assert.Contains("RAMP", Run(r, "stick ReceiveRotateInput 0 0", "show"));
		r.Execute("click Interact1");
		r.Execute("run 3");
		// After looking back, Interact1 drives the jeep out, and state names it as the controlled
		// craft.
		r.Execute("stick ReceiveRotateInput -0.12 0");
		r.Execute("stick ReceiveRotateInput 0 0");
		Assert.Contains("craft Jeep", Run(r, "click Interact1", "state"));
		Assert.Equal(PhysSystem.MobilityState.Mobile, jeep.Mobility);
		Assert.Null(jeep.InsideCargoBay);
		r.Execute("axis Pitch 0.5");
		r.Execute("run 3");
		// With the throttle input forward for three seconds it ends up less than 580 m north of
		// the origin, down the ramp.
		Assert.True(jeep.transform.position.z - Useful.UseWorldContainer.Origin.z < 580f);   // down the ramp, behind the plane
	}

	[Fact]
	public void V9_TransfersThePalletsBetweenTheTrucksWithBothFlatsDown()
	{
		Runner r = Start("V-09");
		CargoBay hauler = Obj<CargoBay>(r, "Hauler"), loader = Obj<CargoBay>(r, "Loader");
		// Neither flat is down at first, so the transfer order is refused.
		Assert.Contains("(must set cargo door to flat)", r.Execute("click OnReceiveCargoTransferOrder"));
		// The hauler's flat is lowered, but the order is still refused until the loader's is too.
		// OnModeButtonTwo switches to the loader, and OnModeButtonOne switches back.
		r.Execute("click MiscButton2");
		r.Execute("run 3");
		Assert.Contains("(must set cargo door to flat)", r.Execute("click OnReceiveCargoTransferOrder"));   // the loader's is up
		r.Execute("click OnModeButtonTwo");
		r.Execute("click MiscButton2");
		r.Execute("run 2");
		r.Execute("click OnModeButtonOne");
		r.Execute("click OnReceiveCargoTransferOrder");
		// During the transfer the hauler's controls carry the CargoBay limit bit, and the loader's
		// flat reads JammedOpen.
		Assert.Equal(LimitedControl.CargoBay, hauler.GetComponent<Controllable>().Limited & LimitedControl.CargoBay);
		Assert.Equal(Interior.DoorState.JammedOpen, loader.GetFlatDoorStatus().CrtDoorState);
		r.Execute("run 3");
		Assert.Equal(3, hauler.Items.Count);
		Assert.Empty(loader.Items);
		Assert.Equal(hauler.Pivot, Obj<Transform>(r, "Pallet0").parent);
		// The pallets are re-parented under the hauler's bay pivot. Pallet0's local z is compared
		// at 2 decimals.
		Assert.Equal(-1f, Obj<Transform>(r, "Pallet0").localPosition.z, 2);   // mirrored into the hauler's bay
		// Once the transfer ends the limit clears and the flat reads Open again.
		Assert.Equal(LimitedControl.None, hauler.GetComponent<Controllable>().Limited);
		Assert.Equal(Interior.DoorState.Open, loader.GetFlatDoorStatus().CrtDoorState);
	}

	[Fact]
	public void V10_CouplesTowsBrakesAndUncouplesTheTrailer()
	{
		Runner r = Start("V-10");
		var trailer = Obj<TrailerPhysics>(r, "Trailer");
		var tractor = Obj<TrailerCoupling>(r, "Tractor");
		// Coupling links the trailer to the tractor's vehicle, folds its legs to 90 degrees and
		// disables its first support collider.
		r.Execute("click OnReceiveCouplingOrder");
		Assert.Equal(tractor.Vehicle, trailer.TractorVehicle);
		Assert.Equal(90f, trailer.Legs.localEulerAngles.x, 1);              // folded
		Assert.False(trailer.SupportColliders[0].enabled);
		float z = trailer.transform.position.z;
		r.Execute("axis Pitch 1");
		r.Execute("run 3");
		// Three seconds of throttle move the trailer 15 to 40 m, and its coupling pivot stays
		// within 5 cm of the tractor's.
		Assert.InRange(trailer.transform.position.z - z, 15f, 40f);
		Assert.InRange((trailer.PivotCoupling.position - tractor.PivotCoupling.position).magnitude, 0f, 0.05f);
		r.Execute("axis Pitch 0");
		r.Execute("axis Brakes 1");
		r.Execute("run 4");
		// Four seconds of braking bring it within 0.3 of zero speed.
		Assert.InRange(trailer.FwdAndBackSpeed, -0.3f, 0.3f);
		r.Execute("axis Brakes 0");
		// Uncoupling unfolds the legs and restores the support collider.
		r.Execute("click OnReceiveCouplingOrder");
		Assert.Null(trailer.TractorVehicle);
		Assert.Equal(0f, trailer.Legs.localEulerAngles.x, 1);
		Assert.True(trailer.SupportColliders[0].enabled);
		r.Execute("axis Pitch 1");
		r.Execute("axis Pitch 0");
		// Coupling is refused once the pin is out of line.
		Assert.Contains("NOT PROPERLY ALIGNED / WITH THE COUPLING PIN!", r.Execute("click OnReceiveCouplingOrder"));
	}

	[Fact]
	public void V11_RefuelsAtTheStationThenFromTheFuelTruckStoppingEachFromItsButton()
	{
		Runner r = Start("V-11");
		FuelSystem truck = Obj<FuelSystem>(r, "Truck"), bowser = Obj<FuelSystem>(r, "Bowser");
		// OnExtendRetract is clicked before each refuel or transfer request.
		r.Execute("click OnExtendRetract");
		string s = r.Execute("click OnRequestRefuel");
		Assert.Contains("REFUELING / STATUS", s);
		Assert.Contains("Preparing", s);
		Assert.Contains("Receiving Fuel", Run(r, "run 3", "show"));
		// After three seconds the state line's fuel reads 40 to 60.
		Assert.InRange(Num(r.Execute("state"), "fuel"), 40, 60);
		// While fuel flows the truck's rigidbody is frozen on every axis, and it is released once
		// refuelling stops.
		Assert.Equal(RigidbodyConstraints.FreezeAll, truck.PhysSystem.OwnRigid.constraints);
		r.Execute("click OnRequestRefuel");
		float stopped = truck.CrtQuantityNormalized;
		Assert.Contains("REQUEST REFUEL", Run(r, "run 3", "show"));
		// A second click stops the flow: the quantity holds to 2 decimals over three more seconds.
		Assert.Equal(stopped, truck.CrtQuantityNormalized, 2);
		Assert.Equal(RigidbodyConstraints.None, truck.PhysSystem.OwnRigid.constraints);

		// The second controllable, the bowser, is taken over and transfers fuel into the truck,
		// which must gain over 0.1 of its capacity.
		r.Execute("click OnModeButtonTwo");
		r.Execute("click OnExtendRetract");
		Assert.Contains("FUEL TRANSFER / STATUS", r.Execute("click OnTransferFuel"));
		r.Execute("run 3");
		Assert.True(truck.CrtQuantityNormalized > stopped + 0.1f);
		Assert.True(bowser.CrtQuantityNormalized < 0.99f);
		r.Execute("click OnTransferFuel");
		float transferred = truck.CrtQuantityNormalized;
		Assert.Contains("TRANSFER FUEL", Run(r, "run 3", "show"));
		Assert.Equal(transferred, truck.CrtQuantityNormalized, 2);
		Assert.Equal(FuelSystem.RefuelState.None, truck.RefuelStatus);
	}

	// A supplier busy with one receiver is not taken by another; a moving receiver is refused.
	[Fact]
	public void V11_ABusyStationIsNotTakenAndAMovingTruckIsRefused()
	{
		Runner r = Start("V-11");
		FuelSystem truck = Obj<FuelSystem>(r, "Truck"), bowser = Obj<FuelSystem>(r, "Bowser");
		r.Execute("click OnExtendRetract");
		r.Execute("click OnRequestRefuel");
		r.Execute("click OnModeButtonTwo");
		r.Execute("click OnExtendRetract");
		// The truck already holds the station, so the bowser finds no supplier and the truck stays
		// GndTransferring.
		Assert.Contains("NO USABLE FUEL SUPPLIER NEARBY!", r.Execute("click OnRequestRefuel"));
		Assert.Equal(FuelSystem.RefuelState.None, bowser.RefuelStatus);
		Assert.Equal(FuelSystem.RefuelState.GndTransferring, truck.RefuelStatus);
		r.Execute("axis Pitch 1");
		// With throttle input the truck is refused for moving on the ground.
		Assert.Contains("CAN'T REFUEL ON THE / GROUND WHILE MOVING!", r.Execute("click OnRequestRefuel"));
	}

	[Fact]
	public void V12_CallsATankerInFlightCancelsThenTheWingmanInTrailTakesFuelOnlyWithTheProbeItem()
	{
		Runner r = Start("V-12");
		var fuel = Obj<AircraftFuelSystem>(r, "Refueler");
		var plane = fuel.GetComponent<AircraftPhysics>();
		r.Execute("click OnExtendRetract");
		string s = r.Execute("click OnRequestRefuel");
		Assert.Contains("TANKER", s);                                           // its marker
		Assert.Contains("Tanker Available", s);
		AircraftTanker tanker = Obj<AircraftTanker>(r, "AI-KC-400");
		// Calling the tanker sets FORM auto-brakes and plays the probe animation forward.
		// Cancelling sets it back to -1 and clears the brakes.
		Assert.Equal(AircraftPhysics.ModeAutoBrakes.FORM, plane.AutoBrakesMode);  // following it
		Assert.Equal(1f, fuel.Animation["Probe"].speed);
		// The tanker starts 1000 to 2500 m away.
		Assert.InRange((tanker.transform.position - plane.transform.position).magnitude, 1000f, 2500f);
		r.Execute("run 4");
		Assert.Equal(FuelSystem.RefuelState.AirDisconnected, tanker.RefuelStatus);
		// After four seconds its first pod's drogue sits at (0, -3, -25).
		Assert.Equal(new Vector3(0f, -3f, -25f), tanker.Pods[0].Drogue.localPosition);   // the drogue out on its hose
		Assert.Equal(FuelSystem.RefuelState.AirDisconnected, fuel.RefuelStatus);
		Assert.Contains("Finishing", r.Execute("click OnRequestRefuel"));
		Assert.Equal(-1f, fuel.Animation["Probe"].speed);
		Assert.Equal(AircraftPhysics.ModeAutoBrakes.None, plane.AutoBrakesMode);
		r.Execute("run 3");
		// Three seconds after Finishing, both sides read None and the pod is stowed.
		Assert.Equal(FuelSystem.RefuelState.None, fuel.RefuelStatus);
		Assert.Equal(FuelSystem.RefuelState.None, tanker.RefuelStatus);
		Assert.True(tanker.Pods[0].IsStowed);
		var wing = Obj<AircraftFuelSystem>(r, "Wingman");                     // in trail behind the tanker's drogue, calls it again
		// The third controllable calls the same tanker and flies on at full throttle.
		Run(r, "click OnModeButtonThree", "click OnExtendRetract", "click OnRequestRefuel", "axis Throttle 1");
		// The same tanker instance is reused, not a new one.
		Assert.Equal(tanker, Obj<AircraftTanker>(r, "AI-KC-400"));
		Assert.Equal(FuelSystem.RefuelState.AirPreparing, tanker.RefuelStatus);
		// Contact arrives within six seconds, and two more seconds add over 0.1 of capacity.
		Assert.Contains("Receiving Fuel", Run(r, "run 6", "show"));            // closed up: the probe in the drogue
		Assert.Equal(FuelSystem.RefuelState.AirTransferring, tanker.RefuelStatus);
		float before = wing.CrtQuantityNormalized;
		r.Execute("run 2");
		Assert.True(wing.CrtQuantityNormalized > before + 0.1f);
		// Seven more seconds leave the wingman above 0.95, its refuelling ended and the pod stowed
		// again.
		r.Execute("run 7");                                                     // full: the drogue let go and stowed
		Assert.True(wing.CrtQuantityNormalized > 0.95f);
		Assert.Equal(FuelSystem.RefuelState.None, wing.RefuelStatus);
		Assert.True(tanker.Pods[0].IsStowed);
		r.Execute("click OnModeButtonTwo");
		r.Execute("click OnExtendRetract");
		// The second controllable is refused this time.
		Assert.Contains("CAN'T REFUEL NOW!", r.Execute("click OnRequestRefuel"));   // no probe fitted
	}

	[Fact]
	public void V13_AmphibianSwimsOnItsPropellerAndRudderTheFloatingTrucksEngineDrowns()
	{
		Runner r = Start("V-13");
		var amph = Obj<VehicleAmphibious>(r, "Amphibian");
		Transform prop = amph.transform.Find("Propeller"), rudder = amph.transform.Find("Rudder");
		Assert.False(amph.InWater);
		r.Execute("axis Pitch 1");
		r.Execute("run 2");
		Assert.True(amph.InWater);
		// Entering the water starts the EnterWater animation.
		Assert.True(amph.GetComponent<Animation>()["EnterWater"].time > 0f);   // the bow flap lowers
		float angle = prop.localEulerAngles.z;
		string s = r.Execute("run 3");
		// The propeller has turned after three seconds in the water, with speed 50 to 110 and
		// altitude between -1 and 0.
		Assert.NotEqual(angle, prop.localEulerAngles.z);
		Assert.InRange(Num(s, "speed"), 50, 110);
		Assert.InRange(Num(s, "altitude"), -1, 0);   // afloat, at sea level
		r.Execute("stick ReceiveSteerInput 0.8 0");
		s = r.Execute("run 2");
		// At 0.8 steer the rudder reads 340 degrees, which is -20 as an unwrapped angle, compared
		// to whole degrees.
		Assert.Equal(340f, rudder.localEulerAngles.y, 0);
		Assert.InRange(Num(s, "heading"), 120, 200);
		r.Execute("stick ReceiveSteerInput 0 0");
		r.Execute("axis Pitch 0");

		// The floating truck is the second controllable and is driven into the sea.
		var truck = Obj<VehiclePhysics>(r, "FloatTruck");
		r.Execute("click OnModeButtonTwo");
		r.Execute("axis Pitch 1");
		r.Execute("run 4");
		Assert.True(truck.InWater);
		// It floats 0.5 to 1 m below the origin height, and its engine state reads DEFECTIVE.
		Assert.InRange(truck.transform.position.y - Useful.UseWorldContainer.Origin.y, -1f, -0.5f);   // afloat, low
		Assert.Equal(VehiclePhysics.EngineState.DEFECTIVE, truck.CrtEngineState);
	}
}
