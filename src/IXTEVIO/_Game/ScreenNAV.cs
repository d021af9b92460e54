#region Using Statements
using UnityEngine;
#endregion

// ========================================================////

public class ScreenNAV : ScreenCockpit {
	private const float AngleMultipleOf			= 10f;				// every value in the map displays is a multiple of 10
	private const float AngleMultipleOfInv		= 1f / AngleMultipleOf;

	public float HeadingScaleMaxMoveIntervals	= 1f;
	public int HeadingScaleValPerInterval		= 1;

	[Space(5)]
	public Transform HeadingScale;
	public Transform HeadingDashedLines;
	public UILabel[] HeadingValLabels;

	[Space(5)]
	public UILabel CrtHeadingLabel;

	[Space(5)]
	public float ItemsScale;
	public float ItemsOffsetY;

	public GameObject PrefabAircraft;
	public GameObject PrefabVehicle;
	public GameObject PrefabCheckpoint;
	public GameObject PrefabRunway;

	private AircraftPhysics aircraft;

	private float maxValHeadingTape;
	private float factorHeadingTape;

	private float crtZoom			= 1f;

	private Mission mission;
	private ArrayR<MapItem> items;

	private int prevLastUsedUniqueId;

	private int prevOperationRefreshRemCP;
	private int prevOperationRefreshSetCP;

	// ------

	#region Unity Lifecycle
	
	// ---

	public override void ExplicitInit(PhysSystem physSystem) {
		base.ExplicitInit(physSystem);

		aircraft				= physSystem as AircraftPhysics;

		maxValHeadingTape		= HeadingScaleValPerInterval * HeadingScaleMaxMoveIntervals;
		factorHeadingTape		= AngleMultipleOf * HeadingScaleValPerInterval * HeadingScaleMaxMoveIntervals / maxValHeadingTape;

		mission					= Useful.UseCrtMission;
		items					= new ArrayR<MapItem>(0, 8);
	}

	protected override void ExecuteOnEnable() {
		// Instantiate the markers for the PhysSystems
		PhysSystem[] physSys	= mission.GetComponentsOfMissionObjects<PhysSystem>();
		foreach (PhysSystem ps in physSys) {
			GameObject prefab;
			if (ps.TypeSystem == PhysTypeSystem.Aircraft) {
				prefab			= PrefabAircraft;

			} else if (ps.TypeSystem == PhysTypeSystem.Vehicle) {
				prefab			= PrefabVehicle;

			} else {
				prefab			= null;
				continue;
			}

			items.Add(MapItem.Create(ps, prefab, transform, 0.5f));
		}

		prevLastUsedUniqueId	= mission.LastUsedUniqueId;

		// Instantiate the markers for the checkpoints
		MapItemCheckpoint.Refresh(items, mission, PrefabCheckpoint, transform, 0.5f);

		prevOperationRefreshRemCP	= MapItemCheckpoint.OperationRefreshRemCP;
		prevOperationRefreshSetCP	= MapItemCheckpoint.OperationRefreshSetCP;

		// Instantiate the marker for the crt showcased checkpoint
		Checkpoint markerCP			= mission.MissionsMng.MarkerCP;
		MapItemCheckpoint markerMap	= new MapItemCheckpoint(markerCP, PrefabCheckpoint, transform, markerCP.IsVisibleNow ? 1 : 0);
		markerMap.Marker.color		= Useful.UseUIManager.WarningColor;
		markerMap.SetVisible		= 10;
		items.Add(markerMap);

		// Instantiate the markers for the airport runways
		WorldContainer worldCont	= Useful.UseWorldContainer;
		foreach (Airport airport in worldCont.Airports) {
			foreach (Runway rw in airport.Runways) {
				items.Add(new MapItemRunway(rw, PrefabRunway, transform, ItemsScale));
			}
		}

		// Update the values now, in case they are needed by an external system, at the first update
		UpdateHeading();
		UpdateItems();
	}

	protected override void ExecuteOnDisable() {
		foreach (MapItem item in items) {
			item.DestroyMarker();
		}
		items.Clear(true, true);
	}

	// ---

	private void Update() {
		UpdateHeading();
		UpdateItems();
	}
	
	#endregion

	private void UpdateHeading() {
		float crtVal		= aircraft.Heading;
		CrtHeadingLabel.text= crtVal.ToString("F1");

		crtVal				*= AngleMultipleOfInv;
		float remainder		= crtVal % maxValHeadingTape;
		float tapeAngV		= remainder * factorHeadingTape;

		Useful.ChangeTransformLocalEulers(HeadingScale, Useful.ElemName.Z, tapeAngV);

		int curLabelV		= (int) (crtVal - remainder);
		int i				= 0;
		int l				= HeadingValLabels.Length;
		int half			= l / 2;

		for (; i < l; i++) {
			int crtV		= curLabelV + (i - half) * HeadingScaleValPerInterval;

			if (crtV < 0) {
				crtV		+= 36;
			} else if (crtV >= 36) {
				crtV		-= 36;	
			}

			HeadingValLabels[i].text = crtV.ToString("00");
		}
	}

	private void UpdateItems() {
		// Add new items if values have changed
		if (prevLastUsedUniqueId < mission.LastUsedUniqueId) {
			MapItemPhysSystem.Refresh(items, mission, prevLastUsedUniqueId, PrefabAircraft, PrefabVehicle, transform);
			prevLastUsedUniqueId	= mission.LastUsedUniqueId;
		}

		// Remove entires if needed
		if (prevOperationRefreshRemCP < MapItemCheckpoint.OperationRefreshRemCP) {
			MapItemCheckpoint.Refresh(items, mission, null, null, 0.5f);
			prevOperationRefreshRemCP = MapItemCheckpoint.OperationRefreshRemCP;
		}

		// Add new items if needed
		if (prevOperationRefreshSetCP < MapItemCheckpoint.OperationRefreshSetCP) {
			MapItemCheckpoint.Refresh(items, mission, PrefabCheckpoint, transform, 1f);
			prevOperationRefreshSetCP = MapItemCheckpoint.OperationRefreshSetCP;
		}

		// Return if the camera is looking up
		Vector3 crtUp		= aircraft.FlatForward;
		if (crtUp.y > 0.5f) {
			return;
		}

		// Get the transform values of the aircraft
		Vector3 crtRight	= aircraft.FlatRight;
		Vector3 crtPos		= aircraft.Position;
		float camHeading	= aircraft.Heading;

		// Compute the new zoom factor and item scale
		float differentZoom;
		float crtSpeedKPH	= aircraft.ForwardSpeed * 3.6f;

		if (crtSpeedKPH < 100f) {
			differentZoom	= 4f;
		} else if (crtSpeedKPH < 200f) {
			differentZoom	= 2f;
		} else if (crtSpeedKPH < 300f) {
			differentZoom	= 4f / 3f;
		} else {
			differentZoom	= 1f;
		}

		// Rescale the heading dashed lines and the item distance to the aircraft
		if (crtZoom != differentZoom) {
			crtZoom				= differentZoom;
			HeadingDashedLines.localScale = new Vector3(differentZoom, differentZoom, differentZoom);

			// Hide the dashed lines at the closest zoom
			HeadingDashedLines.gameObject.SetActive(differentZoom != 4f);
		}
		float finalScale		= crtZoom * ItemsScale;

		// Update each item relative position to the aircraft and remove them from the list if needed
		for (int i = items.Count - 1; i >= 0; i--) {
			if (!items[i].UpdatePosRelative(crtPos, crtUp, crtRight, camHeading, finalScale, ItemsOffsetY)) {
				items[i].DestroyMarker();
				items.ReplaceWithLast(i);
			}
		}
	}
}
