/*
 * Fills mission progress labels: descriptions once at init from GetMissionProgressInfo(1), then
 * values every frame from GetMissionProgressInfo(3). Both are written by index, so each label
 * array must be at least as long as the returned array.
 */
using UnityEngine;

public class ScreenLVL : ScreenCockpit
{
	public UILabel[] ProgressDescrLabels;
	public UILabel[] ProgressValLabels;
	
	override public void ExplicitInit(PhysSystem physSystem)
	{
		base.ExplicitInit(physSystem);
		missionsMng = Useful.UseMissionsMng;

		string[] missionInfo = missionsMng.GetMissionProgressInfo(1);
		for(int ii = 0, imax = missionInfo.Length; ii < imax; ii++)
		{
			ProgressDescrLabels[ii].text = missionInfo[ii];
		}
	}
	
	void Update()
	{
		string[] missionInfo = missionsMng.GetMissionProgressInfo(3);
		for(int ii = 0, imax = missionInfo.Length; ii < imax; ii++)
		{
			ProgressValLabels[ii].text = missionInfo[ii];
		}
	}
	
	MissionsManager missionsMng;
}
