/*
 * Coordinates refuelling props. It initialises the placed fuel stations, runs a fixed pool of
 * air-tanker slots, and builds or removes the hoses drawn between a fuel station and its receiver.
 * AssignOrSpawnAirTanker reuses the nearest airborne tanker that has fuel, or spawns one into a
 * free slot. About once a second, Update despawns tankers that are lost, unusable or too far away.
 * Each hose is stored as an array whose first element is the station's own GameObject and whose
 * last is the procedural segment: DestroyHose finds an assembly by the first, and
 * DestroyHoseSections checks the last. Awake registers the instance with Useful and fills the
 * cross-section that hose building needs.
 */
using UnityEngine;
using System.Collections.Generic;


public class FuelingManager : MonoBehaviour
{
	[System.Serializable]
	public sealed class AirTankerData
	{
		public AircraftTanker AirTanker;
		public int MsObjUniqueId;
		public int MarkerUniqueId;
		public bool Assigned;


		public void CreateTanker(FuelingManager manager, Vector3 tankerPos, Vector3 tankerDir)
		{
			// Any tanker already in the slot is despawned first, so a slot never holds two.
			this.DestroyTanker();

			var missionObj = Useful.UseCrtMission.SpawnMissionObject(
				manager.NamePrefabAirTanker, tankerPos, tankerDir,
				manager.SpeedAirTankerKMH * 0.2777778f // KMH to MS
			);
			this.AirTanker = missionObj.GameObjReference.GetComponent<AircraftTanker>();
			this.MsObjUniqueId = missionObj.UniqueId;
			this.AssignTanker();
		}

		public void AssignTanker(bool addMarker = true)
		{
			this.Assigned = true;
			if (addMarker) {
				var markDisp = Useful.UseMarkDisplay;
				// The marker is labelled TANKER right after it is added.
				this.MarkerUniqueId = markDisp.AddMarker(this.AirTanker, 1);
				var marker = markDisp.GetMarker(this.MarkerUniqueId);
				marker.Label.text = "TANKER";
			}
		}

		public void DestroyTanker()
		{
			this.AirTanker = null;
			// Despawns only when an id is recorded. Unassigning afterwards also removes the
			// marker.
			if (this.MsObjUniqueId >= 0) {
				Useful.UseCrtMission.DestroyMissionObject(this.MsObjUniqueId);
				this.MsObjUniqueId = -1;
			}
			this.UnAssignTanker();
		}

		public void UnAssignTanker()
		{
			this.Assigned = false;
			this.Unmark();
		}


		/// <summary>
		/// Resets the slot without despawning the tanker or removing its marker;
		/// FuelingManager.Clear uses it.
		/// </summary>
		public void Clear()
		{
			this.AirTanker = null;
			this.MsObjUniqueId = -1;
			this.MarkerUniqueId = -1;
			this.Assigned = false;
		}

		private void Unmark()
		{
			if (this.MarkerUniqueId >= 0) {
				Useful.UseMarkDisplay.RemoveMarker(this.MarkerUniqueId);
				this.MarkerUniqueId = -1;
			}
		}
	}


	[System.Serializable]
	public sealed class SpecificHosePrefab
	{
		public GameObject Prefab;
		public string[] IdentifierNames;
	}


	/// <summary>
	/// Name given to the procedural hose segment so that DestroyHoseSections can recognise it.
	/// </summary>
	private static readonly string ProceduralSectionName = "P";


	public FuelStation[] FuelStations;
	public AirTankerData[] AirTankers;
	public Airport[] AirportsTankerGoesTo;

	[Space(5)]
	public GameObject HoseCurvedPrefab;
	public GameObject HoseCurvedTwist18Prefab;
	[Space(3)]
	public SpecificHosePrefab[] HosePrefabs;
	[Space(3)]
	public GameObject HoseProceduralPrefab;
	public Transform HoseProceduralSection;

	[Space(5)]
	public string NamePrefabAirTanker = "AI-KC-400";
	public float SpeedAirTankerKMH = 376f;
	public float AverageDistFlownWhenRefueling = 60000f;

	/// <summary>
	/// Ten-point ring forming the procedural hose cross-section, filled in Awake.
	/// </summary>
	private Vector3[] VertsSectionProceduralHose = new Vector3[10];
	private readonly Vector2 UVsProceduralHose = new Vector2(0.39f, 0.585f);

	/// <summary>
	/// Time accumulated toward the once-a-second tanker check.
	/// </summary>
	private float dtPile;

	/// <summary>
	/// One entry per built hose: the supplier's GameObject first and the procedural segment last.
	/// </summary>
	private List<ArrayR<GameObject>> hoses;


	private void Awake()
	{
		Useful.UseFuelingManager = this;

		this.hoses = new List<ArrayR<GameObject>>();

		// The points sit 36° apart, starting 18° off the top, at 18, 54 … 342 degrees and a radius
		// of 0.05 m.
		float angOffset = 18f;
		const float OuterRadius = 0.05f;  // in m
		Vector2 planarVector = Vector2.up;  // starting on top
		for (int i = 0; i < 10; i++) {
			Vector2 planarVector2 = Useful.RotateVector2D(planarVector, angOffset) * OuterRadius;
			this.VertsSectionProceduralHose[i] = new Vector3(planarVector2.x, planarVector2.y, 0f);
			angOffset += 36f;
		}

		for (int i = 0; i < this.FuelStations.Length; i++)
			this.FuelStations[i].ExplicitInit();
	}

	public void Clear()
	{
		for (int i = this.FuelStations.Length-1; i >= 0; i--)
			this.FuelStations[i].StopFuelTransfer(true);

		for (int i = this.AirTankers.Length-1; i >= 0; i--)
			this.AirTankers[i].Clear();

		for (int i = this.hoses.Count-1; i >= 0; i--)
			DestroyHoseSections(this.hoses[i]);

		this.hoses.Clear();
	}

	private void Update()
	{
		this.dtPile += Time.deltaTime;
		// Resetting to zero instead of subtracting drops the excess, so checks run slightly more
		// than a second apart.
		if (this.dtPile > 1f) {
			this.dtPile = 0f;

			for (int i = this.AirTankers.Length-1; i >= 0; i--) {
				var tankerData = this.AirTankers[i];
				if (tankerData.MsObjUniqueId < 0)
					continue;
				
				bool destroy = false;
				// A slot that has an id but no tanker reference is despawned.
				if (tankerData.AirTanker != null) {
					if (!tankerData.AirTanker.IsAbleToTransferFuel)
						destroy = true;
					else {
						var trFollowCam = Useful.UseFollowCams.transform;
						var crtControllable = Useful.UseCrtControllable;
						// Distance is measured from the controlled object, or from the follow
						// camera when nothing is controlled.
						var posReference = (crtControllable != null)? crtControllable.transform.position : trFollowCam.position;
						float distSqr = (posReference - tankerData.AirTanker.Position).sqrMagnitude;
						// An unassigned tanker is kept within 2000 m, kept from 2000 to 4000 m
						// only if it is ahead of the camera, and despawned beyond 4000 m. The dot
						// product uses an unnormalised offset, so 0.3 is a length along the
						// camera's forward axis. Assigned tankers are kept up to 10000 m.
						if (!tankerData.Assigned) {
							if (distSqr < (4000f*4000f)) {  // longer distance not usable for being fuel receiver
								if (distSqr > (2000f*2000f) &&
									Vector3.Dot(trFollowCam.forward, tankerData.AirTanker.Position - trFollowCam.position) < 0.3f  // player view angle too small
								)
									destroy = true;
							}
							else
								destroy = true;
						}
						else if (distSqr > (10000f*10000f))  // control limit distance for usable aircraft
							destroy = true;
					}
				}
				else
					destroy = true;

				if (destroy)
					tankerData.DestroyTanker();
			}
		}
	}

	/// <summary>
	/// Returns a slot with its tanker assigned and marked: either the nearest existing candidate or
	/// a newly spawned tanker.
	/// </summary>
	public AirTankerData AssignOrSpawnAirTanker(AircraftPhysics aircraftToRefuel)
	{
		var posAircraft = aircraftToRefuel.Position;

		AirTankerData resTanker = null;
		float shortestCombDist = float.MaxValue;
		// Slot to spawn into. Empty or freed slots overwrite it on every hit, so the lowest-index
		// one wins; a kept slot is used only when nothing else is known yet.
		int unassignedTankerDataIndex = -1;
		for (int i = this.AirTankers.Length-1; i >= 0; i--) {
			var tankerData = this.AirTankers[i];
			if (tankerData.AirTanker == null) {
				unassignedTankerDataIndex = i;
				continue;
			}

			// Token 1 makes the tanker a candidate, token 2 despawns it and frees its slot, and
			// token 0 leaves it untouched. A grounded tanker is never a candidate; past 1000 m it
			// is despawned unless it is ahead of the camera.
			int tokenTankerValidity = 0;
			float distSqr = (posAircraft - tankerData.AirTanker.Position).sqrMagnitude;
			if (distSqr > (4000f*4000f))  // distant tanker is as good as nonexistent
				tokenTankerValidity = 2;
			else {
				var tankerPhys = tankerData.AirTanker.AircraftPhys;
				if (!tankerData.AirTanker.IsAbleToTransferFuel)
					tokenTankerValidity = 2;
				else if (!tankerPhys.IsAirborne) {
					if (distSqr > (1000f*1000f)) {
						var trFollowCam = Useful.UseFollowCams.transform;
						if (Vector3.Dot(trFollowCam.forward, tankerPhys.Position - trFollowCam.position) < 0.3f)  // player view angle too small
							tokenTankerValidity = 2;
					}
				}
				else if (tankerData.AirTanker.HasEnoughFuel)
					tokenTankerValidity = 1;
				else
					tokenTankerValidity = 0;
			}

			if (tokenTankerValidity == 1 && shortestCombDist > distSqr) {
				shortestCombDist = distSqr;
				resTanker = tankerData;
			}
			else if (tokenTankerValidity == 2) {
				tankerData.DestroyTanker();
				unassignedTankerDataIndex = i;
			}
			else if (unassignedTankerDataIndex < 0)
				unassignedTankerDataIndex = i;
		}

		if (resTanker == null) {
			var dirToward = Vector3.zero;
			float shortestGuessDist = float.MaxValue;
			for (int i = 0; i < this.AirportsTankerGoesTo.Length; i++) {
				var dest = this.AirportsTankerGoesTo[i].transform.position;
				dest.y = posAircraft.y;
				var dirToDest = dest - posAircraft;
				float dist = dirToDest.magnitude;
				// Airports nearer than the average refuel distance are penalised. With the average
				// at 60000, an airport 20000 away scores 100000 and one 80000 away scores 80000,
				// so the farther airport is chosen.
				float guessDist = (dist > this.AverageDistFlownWhenRefueling)? dist : (2f*this.AverageDistFlownWhenRefueling - dist);
				if (shortestGuessDist > guessDist) {
					// The direction is flattened to the aircraft's height; an airport almost
					// directly below falls back to world forward.
					dirToward = (dist > 0.1f)? (dirToDest / dist) : Vector3.forward;
					shortestGuessDist = guessDist;
				}
			}

			var spawnPos = posAircraft;
			spawnPos.y = Useful.UseWorldContainer.SafePeakY;
			var scaledForward = aircraftToRefuel.FlatForward;
			// The sign tells on which side of the aircraft the chosen airport lies, so the tanker
			// spawns on that side.
			var tankerSideSign = Mathf.Sign(Vector3.Dot(aircraftToRefuel.FlatRight, dirToward));
			// The spawn point is the aircraft's horizontal position lifted to SafePeakY, moved
			// FlatForward * 500 and then FlatForward rotated 75° by that sign * 1500.
			spawnPos += scaledForward * 500f + Useful.RotateVectorInPlane(scaledForward, 75f * tankerSideSign) * 1500f;
			resTanker = this.AirTankers[unassignedTankerDataIndex];
			resTanker.CreateTanker(this, spawnPos, dirToward);
		}
		else
			resTanker.AssignTanker();

		return resTanker;
	}

	public void UnAssignAirTanker(FuelSupplier airTanker)
	{
		// Matches by reference and clears only the assigned flag and the marker, so the tanker
		// stays spawned and Update then judges it by the unassigned rules.
		for (int i = this.AirTankers.Length-1; i >= 0; i--) {
			var tankerData = this.AirTankers[i];
			if (tankerData.AirTanker == airTanker) {
				tankerData.UnAssignTanker();
				break;
			}
		}
	}


	public void ConstructHose(FuelStation supplier, FuelSystem receiver)
	{
		// Order matters: supplier object, drum segment, nozzle segment, return segment, then the
		// procedural segment last.
		var hoseAssembly = new ArrayR<GameObject>(0, 5);
		hoseAssembly.Add(supplier.gameObject);

		// Hose from pump to drum
		supplier.HoseFromDrum.SetActive(true);

		// Hose from drum
		var drumSection = supplier.HoseDrum.GetChild(0);
		var hoseSection = InstantiateHoseSegment(this.HoseCurvedPrefab, drumSection, supplier.HoseFromDrum.transform.GetChild(0), supplier.NormalHoseFrom);
		hoseAssembly.Add(hoseSection);

		// Nozzle + adjust location
        var nozzle = supplier.FuelNozzle;
        // The nozzle snaps onto the receiver's intake before the nozzle segment is attached to it.
        nozzle.rotation = receiver.Intake.rotation;
        nozzle.position = receiver.Intake.position;

		// Hose from nozzle
		var nozzleConnection = nozzle.GetChild(0);
		string prefabName = receiver.PhysSystem.InfoPrefabName;
		GameObject hosePrefab = null;
		// The first HosePrefabs entry with any identifier contained in the receiver's prefab name
		// is used.
		for (int i = 0; i < this.HosePrefabs.Length; i++) {
			var item = this.HosePrefabs[i];
			foreach (string identifierName in item.IdentifierNames)
				if (prefabName.Contains(identifierName)) {
					hosePrefab = item.Prefab;
					break;
				}
			if (hosePrefab != null)
				break;
		}
		var hoseSectionNozzle = InstantiateHoseSegment(hosePrefab, drumSection, nozzleConnection);
		hoseAssembly.Add(hoseSectionNozzle);

		// Hose to drum from receiver
		var hoseSectionTo = InstantiateHoseSegment(this.HoseCurvedPrefab, drumSection, hoseSectionNozzle.transform.GetChild(0), -supplier.NormalHoseTo);
		hoseAssembly.Add(hoseSectionTo);

		// Complete hose assembly
		var hoseStart = hoseSection.transform.GetChild(0);
		var hoseEnd = hoseSectionTo.transform.GetChild(0);
		// The procedural segment fills the gap between the end child of the drum segment and the
		// end child of the return segment.
		var hoseProcedural = InstantiateHoseSegment(this.HoseProceduralPrefab, drumSection, hoseStart);
		hoseProcedural.name = ProceduralSectionName;

		FillMeshProceduralHoseSegment(hoseProcedural, supplier, hoseEnd);

		hoseAssembly.Add(hoseProcedural);

		this.hoses.Add(hoseAssembly);
	}

	private GameObject InstantiateHoseSegment(GameObject prefab, Transform parent, Transform connection, Vector3 dirNorm = default(Vector3))
	{
		float hoseSectionDeviation = 0f;
		// A non-zero dirNorm snaps the segment's turn. Example: a 50° deviation gives a base of 36
		// with remainder 14, against |50 - 54| = 4, so the twisted 18° prefab is used at 36° or
		// 72° depending on side. At 40° the remainder 4 beats 14 and a plain 36° is kept.
		if (dirNorm != default(Vector3)) {
			hoseSectionDeviation = Vector3.Angle(Useful.GetPlanarVector(connection.up, true), dirNorm);
			float sideCoef = Mathf.Sign(Vector3.Dot(connection.right, dirNorm));
			float approxSectionDeviation = 36 * (int)(hoseSectionDeviation / 36f);  // Which segment type should be used?  36deg, 18deg or a tangent?
			float angRemainder = hoseSectionDeviation - approxSectionDeviation;
			float angMore18Remainder = Mathf.Abs(hoseSectionDeviation - (approxSectionDeviation + 18f));
			if (angRemainder <= angMore18Remainder)
				hoseSectionDeviation = approxSectionDeviation;
			else {
				hoseSectionDeviation = (sideCoef < 0f)? (approxSectionDeviation + 36f) : approxSectionDeviation;
				prefab = this.HoseCurvedTwist18Prefab;
			}
			hoseSectionDeviation *= -sideCoef;
		}

		// Instantiate the part.
		var hosePart = Object.Instantiate<GameObject>(prefab);
		hosePart.transform.parent = parent;
		hosePart.transform.localScale = Vector3.one;

		// Position it so that it seems to hold to the connection points.
		hosePart.transform.position = connection.position;
		hosePart.transform.rotation = connection.rotation;
		// The turn is about the connection's forward axis, so the segment stays attached at the
		// connection point.
		if (hoseSectionDeviation != 0f)
			hosePart.transform.RotateAround(connection.position, connection.forward, hoseSectionDeviation);

		return hosePart;
	}

	private void FillMeshProceduralHoseSegment(GameObject hoseProcedural, FuelStation supplier, Transform connectionTo)
	{
		// 4 rings of 10 vertices give 40 vertices; 3 gaps of 10 quads at 6 indices each give 180
		// indices.
		int prVertNum = 4;
		int numVerts = prVertNum * 10;
		int numIndices = (prVertNum-1) * 10 * 6;
		var verts = new Vector3[numVerts];
		var uvs = new Vector2[numVerts];
		var indices = new int[numIndices];

		var tr = hoseProcedural.transform;
		var worldToLocalMatrix = tr.worldToLocalMatrix;

		var trLocalPos = tr.position;
		var endPos = connectionTo.position;
		var fwdFrom = Useful.GetPlanarVector(tr.forward, true);
		var fwdTo = Useful.GetPlanarVector(connectionTo.forward, true) * -1f;
		// Inner control points are pushed out along the flattened directions by the station's hose
		// lengths.
		var crv2Pos = trLocalPos + fwdFrom * supplier.LengthHoseFrom;
		var crv3Pos = endPos - fwdTo * supplier.LengthHoseTo;
		RaycastHit hitInfo;
		// Casts down 30 m from 9 m above to settle the point 0.15 m over the environment, then
		// re-aims the end direction at it.
		if (Physics.Raycast(crv2Pos + Vector3.up * 9f, -Vector3.up, out hitInfo, 30f, Useful.MaskEnviro, QueryTriggerInteraction.Ignore)) {
			crv2Pos = hitInfo.point + Vector3.up * 0.15f;
			fwdFrom = (crv2Pos - trLocalPos).normalized;
		}
		if (Physics.Raycast(crv3Pos + Vector3.up * 9f, -Vector3.up, out hitInfo, 30f, Useful.MaskEnviro, QueryTriggerInteraction.Ignore)) {
			crv3Pos = hitInfo.point + Vector3.up * 0.15f;
			fwdTo = (endPos - crv3Pos).normalized;
		}
		var crv1to4Dir = (fwdFrom + crv3Pos - crv2Pos).normalized;
		var crv2to3Dir = (fwdTo + crv3Pos - crv2Pos).normalized;

		// HoseProceduralSection is a scratch transform moved to each ring's pose. The matrix maps
		// ring points from it into the procedural segment's local space; ring 0 uses the segment's
		// own pose.
		var transform = this.HoseProceduralSection;
		transform.position = trLocalPos;
		transform.rotation = tr.rotation;
		var matrix = worldToLocalMatrix * transform.localToWorldMatrix;
		int k = 0;
		int l = 0;
		while (k < prVertNum) {
            for (int j = 0; j < this.VertsSectionProceduralHose.Length; j++)
            {
                verts[l + j] = matrix.MultiplyPoint3x4(this.VertsSectionProceduralHose[j]);
                uvs[l + j] = this.UVsProceduralHose;
            }
            if (k == 0) {
                transform.position = crv2Pos;
                transform.forward = crv1to4Dir;
            }
            else if (k == 1) {
                transform.position = crv3Pos;
                transform.forward = crv2to3Dir;
            }
            else {
                transform.position = endPos;
                transform.rotation = connectionTo.rotation;
                // The last ring is turned 180° about the connection's up axis so it faces back
                // along the hose.
                transform.RotateAround(endPos, connectionTo.up, 180f);
            }
			matrix = worldToLocalMatrix * transform.localToWorldMatrix;
			k++;
			l += 10;
		}

		int ring = 1;
		int indexPos = 0;
		int vertIndex = 0;
		while (ring < prVertNum)
		{
			int ringStart = vertIndex;
			int segment = 0;
			while (segment < 9)
			{
				// Each quad joins a vertex, its neighbour and the matching pair in the next ring,
				// 10 indices ahead.
				indices[indexPos] = vertIndex;
				indices[indexPos + 1] = vertIndex + 10;
				indices[indexPos + 2] = vertIndex + 11;
				indices[indexPos + 3] = vertIndex;
				indices[indexPos + 4] = vertIndex + 11;
				indices[indexPos + 5] = vertIndex + 1;
				segment++;
				vertIndex++;
				indexPos += 6;
			}
			// The tenth quad wraps back to the ring's first vertex to close the tube.
			indices[indexPos] = vertIndex;
			indices[indexPos + 1] = vertIndex + 10;
			indices[indexPos + 2] = ringStart + 10;
			indices[indexPos + 3] = vertIndex;
			indices[indexPos + 4] = ringStart + 10;
			indices[indexPos + 5] = ringStart;
			ring++;
			indexPos += 6;
			vertIndex++;
		}
		// The mesh is created here, so DestroyHoseSections destroys it explicitly.
		var mesh = new Mesh();
		var meshFilter = hoseProcedural.GetComponent<MeshFilter>();
		meshFilter.mesh = mesh;
		mesh.vertices = verts;
		mesh.uv = uvs;
		mesh.triangles = indices;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}

	public void DestroyHose(FuelStation supplier, bool alsoResetParts = true)
	{
		if (alsoResetParts) {
			var hoseTransfer = supplier.HoseDrum.transform.GetChild(0);
			var nozzle = supplier.FuelNozzle;
			var nozzleHoseConnection = nozzle.GetChild(0);
			// The nozzle is briefly parented under its own connection, so moving the connection to
			// the drum carries the nozzle along; the original hierarchy is then restored.
			nozzleHoseConnection.parent = nozzle.parent;
			nozzle.parent = nozzleHoseConnection;
			nozzleHoseConnection.position = hoseTransfer.position;
			nozzleHoseConnection.rotation = hoseTransfer.rotation;
			nozzle.parent = nozzleHoseConnection.parent;
			nozzleHoseConnection.parent = nozzle;
			supplier.HoseFromDrum.SetActive(false);
		}

		// The assembly is found by its first element, the supplier's GameObject.
		int indexAssembly = this.hoses.FindIndex(hoseAssembly => {
			return (hoseAssembly[0] == supplier.gameObject);
		});
		if (indexAssembly >= 0) {
			this.DestroyHoseSections(this.hoses[indexAssembly]);
			this.hoses.RemoveAt(indexAssembly);
		}
	}

	private void DestroyHoseSections(ArrayR<GameObject> hoseAssembly)
	{
		var hoseProcedural = hoseAssembly.LastElement;
		// The mesh is destroyed only when the last element carries the procedural name.
		if (hoseProcedural.name == ProceduralSectionName) {
			var hoseMesh = hoseProcedural.GetComponent<MeshFilter>().sharedMesh;
			if (hoseMesh != null)
				Object.Destroy(hoseMesh);
		}
		else
			Debug.Log("Not the procedural hose?!");


		// Stops above index 0 because element 0 is the supplier's own object.
		for (int i = hoseAssembly.Count-1; i > 0; i--)
			Object.Destroy(hoseAssembly[i]);
	}
}
