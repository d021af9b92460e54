/// <summary>
/// Which aircraft controls the game panel shows for a Controllable.
/// The states below SittingIdle are applied to the panel when the aircraft is linked to it.
/// </summary>
public enum ControlStatusUI {
	Full = 0,					// every control
	Aircraft = Full,			// aircraft controls given back to the user
	ExclusiveAI,				// flown by the AI: cameras only
	CargoCinematic,				// cargo cinematic: no cameras
	Locked_Aircraft,			// controls locked
	Locked_Aircraft_Cargo,		// controls locked, cargo handled by the user
	SittingIdle,				// pilot seated, panel left as it is
	Managed,					// a tutorial manages the panel
}
