/*
 * Main menu variant that hides the free flight lock at initialization when the free flight mission
 * exists and is past locked.
 */
using UnityEngine;

public sealed class MenuMainTG: MenuMain
{
	/// <summary>The free flight button and its lock</summary>
	[Space(5)]
	public UIButton FreeFlightBttn;
	public GameObject FreeFlightLock;
	/// <summary>
	/// Reads the lock's own active flag, not its parents'.
	/// </summary>
	public bool IsFreeFlightUnlocked { get { return (FreeFlightLock.activeSelf == false); } }

	public override void OneTimeInit(UIManager manager)
	{
		Mission ffMission = manager.MissionsMng.FindMission(Mission.UniqueIdFreeFlight);
		if (ffMission != null && ffMission.LockStatus > LockState.Locked)
		{
			UnlockFreeFlight();
		}
	}

	public void UnlockFreeFlight()
	{
		FreeFlightLock.SetActive(false);
	}
}
