using System;

/// <summary>
/// Controls taken away from the user of a Controllable (flags).
/// The low byte's top bits (0xE0) mark an item busy in a cargo or fuel operation.
/// </summary>
[Flags]
public enum LimitedControl {
	None = 0,
	Unlimited = None,
	NoRoll = 0x0001,
	NoPitch = 0x0002,
	NoYaw = 0x0004,
	StraightUpOrFullPitchDown = 0x0008,
	StraightUpOrHoldPitchDown = 0x0010,
	CargoBay = 0x0020,				// cargo transfer through the cargo bay
	FuelTransferring = 0x0040,		// fuel supplier transferring
	ReceivingInFlight = 0x0080,		// receiving fuel
	Brakes = 0x0100,
	Wheels = 0x0200,
	ForceHalt = 0x0400,
	Throttle = 0x0800,				// throttle kept by the game (auto speed)

	// Combinations
	RollOnly = NoPitch | NoYaw,
	Roll = NoRoll | NoYaw,			// training: pitch given back first
	Pitch = NoYaw,				// training: then roll
	ThrottleRudderElev = NoRoll,
	Collective = NoRoll | NoPitch | NoYaw | Throttle,
	AnyBrakes = Collective,			// only the brakes left to the user
	ForceStopByCargo = Brakes | Wheels | ForceHalt,
}
