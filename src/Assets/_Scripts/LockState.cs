// Lock state of a mission or an unlockable item.
// NotSet, Locked and Unlocked (0..2) are saved as they are (Mission.EncodeMissionStatus); CanGoNext is saved as 3 plus won rewards.
// States up to Locked can't be played.
public enum LockState
{
	CannotUnlock = -2,	// not available yet
	CanUnlock = -1,		// locked, but can be bought now
	NotSet = 0,
	Locked = 1,
	Unlocked = 2,
	CanGoNext = 3,		// passed: the next mission is open
}
