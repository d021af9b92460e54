/// <summary>
/// Who drives a Controllable now, and whether its input and physics update run.
/// </summary>
public enum ControlStatus {
	Inactive = 0,		// not in play: no input, no physics update by the input
	Off,				// same for vehicles: engine off, no update
	NoPhysicsUpdate,	// physics handled elsewhere
	NoUserInput,		// updated with neutral inputs (auto-stabilized)
	Active,				// user input
	ExternalInput,		// AI input
	Paused,				// game paused, input kept neutral
	UISilent,			// main menu shown over the game
}
