/// <summary>
/// Result of an unlock request (MissionsManager.ChangeUnlockStatus, CheckSavedUnlockStatus).
/// From UnlockedNow up, the item is unlocked.
/// </summary>
public enum ActionUnlock
{
    Locked,
    LockedCantAfford,
    LockedFromAway,
    UnlockedNow,
    Unlocked,
    UnlockedForCost,
}
