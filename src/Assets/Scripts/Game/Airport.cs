/*
 * Describes an airport inside an island grid. Start finds its grid object, initialises each runway
 * and records the farthest runway reach from the airport's position. Range checks add that reach
 * to the requested range and compare the square against the grid object's last squared distance.
 * RefreshLights adds one tower light plus each runway's lights. Stand locations are stored as
 * local X, Z and a yaw offset, and are turned into world poses on the tarmac. Start must run
 * before the range and light members are used.
 */
using UnityEngine;


public class Airport : MonoBehaviour
{
	/// <summary>
	/// Aircraft values sit below 100 and vehicle values start at 100; GetSpecialLocation splits on
	/// VehiclesStands, so new aircraft entries must stay under 100.
	/// </summary>
	public enum			SpecialLoc
	{
		AircraftStands	= 0,
		AircraftTerminal,
		AircraftHangar,

		VehiclesStands	= 100,
		VehiclesFireStation,
		VehiclesFuelDepot,
	}

	private const float	SizeTowerLights = 4f;
	
	[Space(5)]
	public string		NameAsIslandGrid;
	public string		UnlockId;
	[Space(5)]
	public float		LightsRange = 4000f;
	public Runway[]		Runways;
	[Space(5)]
	public Vector3		PosLightTower;
	[Space(5)]
	public Vector3[]	LocAircraftStandsXZRotY;
	[Space(5)]
	public Vector3		LocVehiclesStandsXZRotY;


	private static readonly Color ColorTowerLights = Color.red;


	/// <summary>
	/// maxExtent is the largest runway reach found in Start and widens every range test;
	/// lightsRangeSq is the squared sum of LightsRange and that reach.
	/// </summary>
	private float	maxExtent,
					lightsRangeSq;
	private IslandGrid island;
	private IslandGrid.GridObject gridObj;
	private int		useIdxLocAircraftStands;




	public float LightsCloseFactor
	{
		get
		{
			// Negative while the grid object's last squared distance is inside the widened lights
			// range, positive beyond it.
			return gridObj.LastSqDist - lightsRangeSq;
		}
	}
	public float TarmacHeight
	{
		get
		{
			// The tarmac is taken as 0.8 below the first runway's origin, so at least one runway
			// is required.
			return (Runways[0].transform.position + Vector3.down * 0.8f).y;
		}
	}



	private void Start()
	{
		island = GetComponentInParent<IslandGrid>();
		gridObj = island.FindGridObject(NameAsIslandGrid);

		Vector3			center = transform.position;
		
		foreach (Runway rw in Runways)
		{
			rw.OneTimeInit();

			// A runway with no back direction contributes 0 for that end.
			float	extent = rw.Length * 0.5f,
					extentMain = (rw.MainDir.FirstPoint.Position - center).magnitude,
					extentBack = rw.BackDir != null ? (rw.BackDir.FirstPoint.Position - center).magnitude : 0;
			
			maxExtent = Mathf.Max(
				maxExtent,
				extent,
				extentMain,
				extentBack);
		}

		// Example: LightsRange 4000 and maxExtent 1000 give 5000², which is 25,000,000.
		lightsRangeSq = (LightsRange + maxExtent) * (LightsRange + maxExtent);
	}
	
	public void RefreshLights(WorldContainer world)
	{
		// The tower light position is given relative to the world origin.
		world.AddSignalLight(transform.TransformPoint(PosLightTower) - world.Origin, SizeTowerLights, ColorTowerLights, ColorTowerLights);

		foreach (Runway rw in Runways)
		{
			rw.TurnLightsOn(world);
		}
	}

	public bool CheckInRange(float range)
	{
		float	checkRangeSq = (range + maxExtent) * (range + maxExtent);
		return gridObj.LastSqDist <= checkRangeSq;
	}

	public int GetTotalNumLights()
	{
		// Starts at 1 for the tower light that RefreshLights adds.
		int num = 1;
		
		foreach (Runway rw in Runways)
		{
			num += rw.NumTotalLights;
		}
		return num;
	}
	
	public void ResetSpecialLocationsIndices()
	{
		useIdxLocAircraftStands = 0;
	}

	// Aircraft get the stands in turn (until ResetSpecialLocationsIndices); vehicles share one location
	public void GetSpecialLocation(SpecialLoc loc, out Vector3 pos, out Vector3 eulers)
	{
		Vector3 xzRotY;
		if (loc < SpecialLoc.VehiclesStands)
		{
			// The index wraps, so with 3 stands the fourth call reuses stand 0.
			xzRotY = LocAircraftStandsXZRotY[useIdxLocAircraftStands % LocAircraftStandsXZRotY.Length];
			useIdxLocAircraftStands++;
		}
		else
		{
			xzRotY = LocVehiclesStandsXZRotY;
		}

		// The stored y is used as local Z, and the height is replaced by the tarmac height.
		pos = transform.TransformPoint(new Vector3(xzRotY.x, 0f, xzRotY.y));
		pos.y = TarmacHeight;
		// Yaw is the airport's yaw plus the stored offset in z.
		eulers = new Vector3(0f, transform.eulerAngles.y + xzRotY.z, 0f);
	}

	public int IsOwnRunway(Path runwayPath)
	{
		// Returns the index of the runway whose main or back direction is that path, otherwise -1.
		for (int i = 0; i != Runways.Length; i++)
		{
			if (Runways[i].MainDir == runwayPath || Runways[i].BackDir == runwayPath)
			{
				return i;
			}
		}
		return -1;
	}
}
