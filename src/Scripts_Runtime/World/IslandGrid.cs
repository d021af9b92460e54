using UnityEngine;
using System.Collections.Generic;


public class IslandGrid : MonoBehaviour {

  // ***********************************   Nested Classes   ***********************************

  [System.Serializable]
  public sealed class GridObject {

    public string Params;
    public GameObject[] LODVersions;

    public Vector3 CenterLocalPos;

    // Distances to each LOD version (from 2nd onwards)
    private float[] sqDistances;

    // A non-null objDetail indicates that only one version is going to be shown
    private ObjectDetail objDetail;


    // Squared distance of the last call to UseLOD
    public float LastSqDist { get; private set; }


    // Returns the true center in world coords
    public Vector3 Init(Transform gridTransform) {
      // Get the center position from the renderer of the first version that has one
      if (CenterLocalPos.x == 0f && CenterLocalPos.z == 0f) {
        Vector3 vCenter = default(Vector3);
        foreach (GameObject objVersion in LODVersions) {
          MeshRenderer objRenderer = objVersion.GetComponent<MeshRenderer>();
          if (objRenderer != null) {
            vCenter = objRenderer.bounds.center;
            break;
          }
	}
        // Check if the object had any renderers and try to get the position from the first version
        if (vCenter == default(Vector3))
          vCenter = LODVersions[0].transform.position;
        // Use the predefined Y coordinate if it is given
        if (CenterLocalPos.y != 0f)
          vCenter.y = CenterLocalPos.y;
        CenterLocalPos = gridTransform.InverseTransformPoint(vCenter);
      }

      // Parse the Params and initialize 'objDetail' or 'sqDistances' accordingly
      string[] strValues = Params.Split(Useful.SeparatorChars, System.StringSplitOptions.RemoveEmptyEntries);
      int numValues = strValues.Length - 1;  // The first number is the name
      if (numValues > 0) {
        if (strValues[1] == ObjectDetailStrMarker)
          objDetail = LODVersions[0].GetComponent<ObjectDetail>();
        else {
          sqDistances = new float[Mathf.Max(numValues, LODVersions.Length)];

          // Several distances can be given at the start; Ignore the rest by using max values
          int i = 0;
          for ( ; i < numValues; i++) {
            float parsedDist = Useful.TryParseFloat(strValues[i+1]);
            sqDistances[i] = parsedDist * parsedDist;
          }
          for ( ; i < LODVersions.Length; i++)
            sqDistances[i] = float.MaxValue;
        }
      }

      return CenterLocalPos;
    }

    // Intended for ExternalContent
    public string ExtractName() {
      string[] strValues = Params.Split(Useful.SeparatorChars, System.StringSplitOptions.RemoveEmptyEntries);
      return strValues[0];
    }

    // levelLOD == 0 or 1 means update enabling; levelLOD == 2 means update disabling;
    // levelLOD < 0 means force update according to the squared distance of the last call to UseLOD
    public void UseLOD(int levelLOD, IslandGrid island) {
      int numObjVersions = LODVersions.Length;
      // Case of only one version
      if (sqDistances == null) {
        // Some objects must be turned on and off only when the camera leaves the active grid cells area
        if (!island.IsDistForceUpdated) {
	  // If we are in this point, 'island.IsDistForceUpdated' is guaranteed to be false
	  if (objDetail == null) {
	    // If the object has more than one version and we're moving along the Y axis, enable or disable versions accordingly
	    if (numObjVersions > 1) {
	      for (int i = 0; i < numObjVersions; i++)
	        LODVersions[i].SetActive(i == levelLOD);
	    }
	    else  // The object has only 1 version => just enable it and forget it
	      LODVersions[0].SetActive(true);
	  }
	  else  // Management to be done by the component ObjectDetail
	    objDetail.UseLOD(levelLOD);
	}
        return;
      }

      // *** MULTIPLE VERSIONS => SELECT THE APPROPRIATE ***
      GameObject selectedObj = null;
      Vector3 vDist = CenterLocalPos - island.LocalCamPos;
      float sqDist = Vector3.SqrMagnitude(vDist);
      if (levelLOD == 2) {
        // Disable the third version if it exists, possibly replacing it by the second version
        if (numObjVersions > 2) {
	  if (sqDist < sqDistances[2]) {
	    selectedObj = LODVersions[2];
	    selectedObj.SetActive(true);
	  }
	  else
	    LODVersions[2].SetActive(false);
        }
        // Disable the second version only if it was not the last displayed
        // Note that in this case the third version cannot be displayed, because it has been disabled above
	if (numObjVersions > 1 && LODVersions[1] != selectedObj)
	  LODVersions[1].SetActive(false);
        // Now disable the first version
        LODVersions[0].SetActive(false);
      }
      // Here levelLOD < 2 so all versions except EITHER the first OR one of the others will be disabled
      else {
        // Check the first distance
        if (sqDist < sqDistances[0]) {
          selectedObj = LODVersions[0];
	  selectedObj.SetActive(true);
        }
        // Not the first distance, check the second one
	else if (numObjVersions > 1) {
	  if (sqDist < sqDistances[1]) {
	    selectedObj = LODVersions[1];
	    selectedObj.SetActive(true);
	  }
	  // Not the second distance, check the third one
	  else if (numObjVersions > 2 && sqDist < sqDistances[2]) {
	    selectedObj = LODVersions[2];
	    selectedObj.SetActive(true);
	  }
        }
	foreach (GameObject objVersion in LODVersions) {
	  if (objVersion != selectedObj)
	    objVersion.SetActive(false);
	}
      }  // levelLOD is either 0 or 1

      // Store the last squared distance in the (x,z)-plane, to be used on a Hide
      LastSqDist = Vector2.SqrMagnitude(new Vector2(vDist.x, vDist.z));
    }  // UseLOD
    

    // Turns everything off
    public void Hide() {
      if (objDetail == null) {
	foreach (GameObject objVersion in LODVersions)
	  objVersion.SetActive(false);
      }
      else
        objDetail.Hide();
      LastSqDist = float.MaxValue;
    }


    // Returns the approximated center and the distance to be used as gizmo
    public float EditorGetGizmoPrms(Transform gridTransform, int levelLOD, ref Vector3 center) {
      string[] strValues = Params.Split(Useful.SeparatorChars, System.StringSplitOptions.RemoveEmptyEntries);
      int numValues = strValues.Length - 1;  // The first number is the name
      if (levelLOD >= numValues)
        return 0f;

      float distToUse = Useful.TryParseFloat(strValues[levelLOD + 1]);

      // Get the approximated center as well, because the actual one could be not initialized yet
      center = CenterLocalPos;
      if (center.x == 0f && center.z == 0f) {
        // Get the center position from the renderer of the first version found
        foreach (GameObject objVersion in LODVersions) {
          MeshRenderer objRenderer = objVersion.GetComponent<MeshRenderer>();
          if (objRenderer != null) {
            center = objRenderer.bounds.center;
            break;
          }
        }
        if (CenterLocalPos.y != 0f)
          center.y = CenterLocalPos.y;
      }
      else  // Given center => transform it to world coords, because DrawSphere works in world coords
        center = gridTransform.TransformPoint(CenterLocalPos);

      return distToUse;
    }  // EditorGetGizmoPrms

  }  // GridObject



  [System.Serializable]
  public sealed class GridCell {

    public int Ix;
    public int Iz;

    // Objects
    public Vector3 LocalCenter;
    public List<GridObject> GridObjects;

    // Internal use for LOD management
    private int updateMarker;
    private int crtLevelLOD;


    public GridCell(int ix, int iz, float size) {
      Ix = ix;
      Iz = iz;
      LocalCenter = new Vector3((size * 0.5f) + (ix * size), 0f, (size * 0.5f) + (iz * size));
      GridObjects = new List<GridObject>();
    }

    /* When updateMarker is different, this grid cell will enter in action
       The expected values of levelLOD are: 0, 1 and 2 => that means child updating enabling and disabling calls
       levelLOD < 0 means to force updating but still using the LOD (just distance-based LOD if LOD is global) */
    public void UseLOD(int levelLOD, int updateMarker, IslandGrid island) {

      // Do nothing if UseLOD was already called in this frame
      // One action done by multiple ivGridCells is an example of this case
      if (this.updateMarker == updateMarker)
        return;

      // Update the internal level of detail if it has a valid value
      if (levelLOD >= 0)
        crtLevelLOD = levelLOD;

      // Check the LOD of all grid objects assigned to this grid cell
      foreach (GridObject gridObj in GridObjects)
        gridObj.UseLOD(crtLevelLOD, island);

      // Store the control variable that guarantees to update the objects assigned
      // to this grid cell just once in this frame, even through multiple pairs
      this.updateMarker = updateMarker;

    }  // UseLOD

  }  // GridCell


  private struct CoordsCell {
    // Coordinates in x
    public int Ix0, Ix1, Ix2;
    // Coordinates in z
    public int Iz0, Iz1, Iz2;

    public CoordsCell(int ix0, int iz0, int ix1, int iz1, int ix2, int iz2) {
      Ix0 = ix0;
      Iz0 = iz0;
      Ix1 = ix1;
      Iz1 = iz1;
      Ix2 = ix2;
      Iz2 = iz2;
    }

    public static bool operator ==(CoordsCell c1, CoordsCell c2) {
      return c1.Ix0 == c2.Ix0 && c1.Iz0 == c2.Iz0 && c1.Ix1 == c2.Ix1 && c1.Iz1 == c2.Iz1 && c1.Ix2 == c2.Ix2 && c1.Iz2 == c2.Iz2;
    }

    public static bool operator !=(CoordsCell c1, CoordsCell c2) {
      return c1.Ix0 != c2.Ix0 || c1.Iz0 != c2.Iz0 || c1.Ix1 != c2.Ix1 || c1.Iz1 != c2.Iz1 || c1.Ix2 != c2.Ix2 || c1.Iz2 != c2.Iz2;
    }
  }



  // ***********************************  Static Constants  ***********************************

  private static readonly string ObjectDetailStrMarker = "OD";

  private static readonly string BumpSuffix = "Bump";
  private static readonly string DiffuseSuffix = "Diffuse";



  // **********************************   Instance Fields   **********************************

  // Grid
  public string UnlockId;
  public string DefaultAirportUnlockId;
  [Space(5)]
  public float SizeGridCell = 5000f;  // This size should really be used only in the editor; internal functions use SizeGridCellInv
  [HideInInspector]
  public double SizeGridCellInv;
  public int NumDivGrid = 6;
  [HideInInspector]
  public int NumDivGridOver2;
  [Range(0.1f, 0.45f)]
  public float AreaFactor = 0.3f;  // Closer to 0.5 will load a wider area of grid cells

  // Forced update
  public float DistForceUpdateLowAlt = 500f;  // Distance to force update the grid
  public float DistForceUpdateHighAlt = 1000f;  // Distance to force update the grid

  // Centroid
  [Space(5)]
  public Vector3 CentroidOffset;
  public float ApproxTotalRadius;

  // References
  [Space(5)]
  public Camera MainCamera;

  // Objects
  [Space(5)]
  public GridObject[]   GridObjects;

  // Materials (quality)
  [Space(5)]
  public string NameBaseTerrainMaterial;
  // If null, we assume that there are no LODs and TerrainPipeline will take care of the quality
  public GameObject[] TerrainObjects;

  // LOD handling
  [Space(5)]
  public float LOD0BelowAltitude = 3000f;
  public float LOD1BelowAltitude = 5000f;

  // Editor-specific - Center Gizmos
  [Range(0, 3), Space(8)]
  public int EditorShowDistSpheres;
  private static readonly Color[] GizmoDistColors = {
    new Color(1f, 0.1f, 0.1f, 0.2f), new Color(1f, 1f, 0.1f, 0.2f), new Color(0.1f, 1f, 0.3f, 0.2f)
  };



  // Dynamic data
  private GridCell[] gridCells;
  private int numGridCells;
  private CoordsCell crtCoordsCell;
  private int crtLODAltitude;
  private float crtDistPile;  // Accumulated distance of the camera since the last update
  private int crtUpdateMarker;  // Just counter to control updates
  private bool isShown;  // To toggle visibility when the grid is not close enough
  private float sqRadiusForHide, sqRadiusForShow;  // Both variables include the UseMaxViewingDistance constant
  private float sqRadiusExclStop, sqRadiusExclWarn;  // Radii to control the exclusion zone in mission start situations

  // Very initial values
  private int toSetNumSplats;
  private bool toSetBump;
  private int toSetSeason;



  public Vector3 Centroid {
    get { return base.transform.position + CentroidOffset; }
  }


  public bool HasExclusionZone {
    get { return sqRadiusExclStop > 0f;  // When 'sqRadiusExclStop' is -1, the exclusion zone has been removed
  }}


  public bool IsInitialized {
    get { return gridCells != null; }
  }

  // We store it in order to calculate the distance between two consecutive camera positions
  // When it is necessary to restore previous positions of objects this must be affected, so it is public (shader fading is an example of this)
  public Vector3 LocalCamPos { get; private set; }

  // When forced update, shader fading won't be used
  public bool IsDistForceUpdated { get; private set; }



  // *******************************************************************************************
  // *******************************   Init and Update Methods   *******************************
  // *******************************************************************************************

  private void Awake() {
    // The editor, and therefore this script, ensures that the number of divisions is even
    // However, the grid cannot be processed if this is not forced in this point
    if (Useful.IsOdd(NumDivGrid))
      NumDivGrid++;

    SizeGridCellInv = 1.0 / SizeGridCell;
    NumDivGridOver2 = NumDivGrid / 2;
    numGridCells = NumDivGrid * NumDivGrid;

    crtCoordsCell = new CoordsCell(int.MinValue, int.MinValue, 0, 0, 0, 0);

    crtUpdateMarker = 1;
    isShown = true;
  }


  // Not done upon awake to save memory and time while isn't needed (e.g. main menu)
  // Note that updating child positions is not enough, because 'base.transform.position' has been not initialized yet
  private void OneTimeInit() {
    if (IsInitialized)
      return;

    // Compute the squared distance limits
    sqRadiusForHide = Mathf.Pow(Useful.UseMaxViewingDistance + ApproxTotalRadius + 1000f, 2);
    sqRadiusForShow = Mathf.Pow(Useful.UseMaxViewingDistance + ApproxTotalRadius, 2);

    // Create all grid cells, ordered by z and then by x
    gridCells = new GridCell[numGridCells];
    int i = 0;
    for (int z = -NumDivGridOver2; z < NumDivGridOver2; z++) {
      for (int x = -NumDivGridOver2; x < NumDivGridOver2; x++)
        gridCells[i++] = new GridCell(x, z, SizeGridCell);
    }

    // Assign all objects to the proper grid cell and initialize them
    foreach (GridObject gridObj in GridObjects) {
      Vector3 vCenter = gridObj.Init(base.transform);
      int idxCell = GetGridCellIndex(vCenter);
      gridCells[idxCell].GridObjects.Add(gridObj);
    }

    // Apply the materials quality that may have been requested before initialization
    SetMaterialsQuality(toSetBump, toSetNumSplats, toSetSeason);
  }


  // Obtains the related UnlockStatus and set to zero the radius that indicates the exclusion zone -- Call this method before activating this object, because 'sqRadiusExclStop' has to be initialized
  public void InitOnMissionStart() {
    // When zero it has means the exclusion zone has been applied by scripts, without using Unity inspector
    // When initialized, an external script can set back it to zero
    if (sqRadiusExclStop >= 0f) {

      ActionUnlock statusCurrent = Useful.UseMissionsMng.CheckSavedUnlockStatus(UnlockId, false);
      if (statusCurrent == ActionUnlock.Unlocked) {
        // Unlocked; Remove the exclusion zone
        sqRadiusExclStop = -1f;
        sqRadiusExclWarn = -1f;
      }
      else {
        if (sqRadiusExclStop == 0f) {
	  // We assume a perfect circle as an approximation of the island's hull => we don't want the mission to end if the aircraft is too close to the island
	  sqRadiusExclStop = ApproxTotalRadius * ApproxTotalRadius;
	  sqRadiusExclWarn = (ApproxTotalRadius+2000f) * (ApproxTotalRadius+2000f);
	}
      }
    }
  }  // InitOnMissionStart


  // Update is maybe the simplest way to manage this type of grids, because objects don't move, but versions do
  private void Update() {

    OneTimeInit();

    // Update the squared distance between the camera and the center and return as soon as there are changes in the grid position - Store many values for later
    Vector3 vLocalCamPos = base.transform.InverseTransformPoint(MainCamera.transform.position);
    float sqDist = Vector3.SqrMagnitude(vLocalCamPos - CentroidOffset);
    if (isShown) {
      // Reset the flag that must switch the grid off when it is far and everything is hidden
      if (sqDist > sqRadiusForHide) {
	isShown = false;
	foreach (GridObject gridObj in GridObjects)
	  gridObj.Hide();
	LocalCamPos = vLocalCamPos;
	return;
      }
    }
    else {
      if (sqDist < sqRadiusForShow) {
        isShown = true;
        // Force a full refresh of the grid
        crtLODAltitude = -1;
      }
      else {
	LocalCamPos = vLocalCamPos;
	return;
      }
    }

    // Check if the grid whose contents are displayed has to be changed
    CoordsCell rgCellTmp = GetRelativeCoords(vLocalCamPos);

    // Check the camera's altitude to decide what level of detail will be used
    int lodAltTmp = vLocalCamPos.y < LOD0BelowAltitude ? 0 : (vLocalCamPos.y < LOD1BelowAltitude ? 1 : 2);

    // Update the camera distance accumulation - MUST BE DONE JUST BEFORE any return call
    crtDistPile += Vector3.Distance(LocalCamPos, vLocalCamPos);
    LocalCamPos = vLocalCamPos;

    if (rgCellTmp != crtCoordsCell || lodAltTmp != crtLODAltitude) {

      IsDistForceUpdated = false;

      // Calls to UseLOD start here

      // First version all grid cells - In this case the objects that are given directly those cells enable their FIRST version; Other cells' objects use LOD 2 (use another version or not display)
      if (lodAltTmp == 0) {
        for (int iz = rgCellTmp.Iz1; iz <= rgCellTmp.Iz2; iz++) {
          for (int ix = rgCellTmp.Ix1; ix <= rgCellTmp.Ix2; ix++) {
            if (AreRelativeCoordsValid(ix, iz)) {
              int idxCell = GetGridCellIndex(ix, iz);
              gridCells[idxCell].UseLOD(0, crtUpdateMarker, this);
            }
          }
        }
      }

      // From the second version onwards, select active grid cells: the current active ones and the neighbors - In this case the objects that are given directly those cells enable their SECOND version; Other cells' objects use LOD 2 (use another version or not display)
      if (lodAltTmp <= 1) {

        for (int idzShift = -1; idzShift <= 1; idzShift++) {
          for (int idxShift = -1; idxShift <= 1; idxShift++) {
            int ix = rgCellTmp.Ix0 + idxShift;
            int iz = rgCellTmp.Iz0 + idzShift;
            if (AreRelativeCoordsValid(ix, iz)) {
	      int idxCell = GetGridCellIndex(ix, iz);
	      gridCells[idxCell].UseLOD(1, crtUpdateMarker, this);
            }
	  }
        }
      }

      // Third version all rest - In this case the objects that are given directly those cells enable their THIRD version; Other cells' objects use LOD 2 (use another version or not display)
      foreach (GridCell gridCell in gridCells) {
        gridCell.UseLOD(2, crtUpdateMarker, this);
      }

      crtCoordsCell = rgCellTmp;
      crtLODAltitude = lodAltTmp;
      crtDistPile = 0f;
      crtUpdateMarker++;

    }  // grid must be refreshed
    // Check the forced update - This may be useful because to LOD correctly it is better NOT TO use a really large Radius and on the other hand, the camera may move very fast
    // Thus, objects far away from the camera may end with the fardest LOD version => Check the camera movement manually to force an update in this case
    // There are two different distances: one for LODs 0 and 1 and another for LOD 2
    // The is no reason to set a too low value, because in these cases the fardest LOD version use is probably not visible!
    else if (crtDistPile > DistForceUpdateHighAlt || (crtDistPile > DistForceUpdateLowAlt && lodAltTmp < 2)) {

      IsDistForceUpdated = true;

      for (int idzShift = -1; idzShift <= 1; idzShift++) {
        for (int idxShift = -1; idxShift <= 1; idxShift++) {
          int ix = rgCellTmp.Ix0 + idxShift;
          int iz = rgCellTmp.Iz0 + idzShift;
          if (AreRelativeCoordsValid(ix, iz)) {
	    int idxCell = GetGridCellIndex(ix, iz);
	    gridCells[idxCell].UseLOD(-1, crtUpdateMarker, this);
          }
        }
      }

      crtDistPile = 0f;
      crtUpdateMarker++;
    }  // distance must be checked

    // Check the exclusion zone - Note that it has already been known that the island is close to the camera; So the arithmetic is not applied to the whole world at all
    CheckInsideExclusionZone(sqDist);
  }


  // The update frequency is lower, since objects escape really fast
  private void CheckInsideExclusionZone(float sqDist) {
    // Include the external warning zone
    if (sqDist < sqRadiusExclWarn)
      Useful.UseMissionsMng.OnEnteringExclusionZone(Centroid, sqRadiusExclWarn, sqRadiusExclStop);
  }



  // ***********************************   Index Methods   ***********************************

  private int GetGridCellIndex(Vector3 localPos) {
    int ix, iz;
    GetRelativeCoords(localPos, out ix, out iz);
    return GetGridCellIndex(ix, iz);
  }


  private int GetGridCellIndex(int ix, int iz) {
    // Start from the most negative coordinates, so ix = -NumDivGridOver2 becomes ix = 0
    ix += NumDivGridOver2;
    iz += NumDivGridOver2;
    return ix + (iz * NumDivGrid);
  }


  // For a vector single-coordinate index
  private void GetRelativeCoords(Vector3 localPos, out int ix, out int iz) {
    // Round down, because x goes from 0 to 1, *not* from -0.5 to 0.5
    ix = (int)Mathf.Floor((float)(localPos.x * SizeGridCellInv));
    iz = (int)Mathf.Floor((float)(localPos.z * SizeGridCellInv));
  }


  // For slightly greater grid cells depending on AreaFactor
  private CoordsCell GetRelativeCoords(Vector3 localPos) {
    float fx = (float)(localPos.x * SizeGridCellInv);
    float fz = (float)(localPos.z * SizeGridCellInv);
    CoordsCell res = new CoordsCell((int)Mathf.Floor(fx), (int)Mathf.Floor(fz),
                                    (int)Mathf.Floor(fx - AreaFactor), (int)Mathf.Floor(fz - AreaFactor),
                                    (int)Mathf.Floor(fx + AreaFactor), (int)Mathf.Floor(fz + AreaFactor));
    return res;
  }


  // Only for single-coordinate index
  private bool AreRelativeCoordsValid(int ix, int iz) {
    return ix >= -NumDivGridOver2 && ix < NumDivGridOver2 && iz >= -NumDivGridOver2 && iz < NumDivGridOver2;
  }
  
  
  private bool IsCellIndexValid(int cellIdx) {
    return cellIdx >= 0 && cellIdx < numGridCells;
  }



  // ********************************   Other Public methods   ********************************

  // Quality setter
  public void SetMaterialsQuality(bool bump, int numSplats, int season) {
    if (!IsInitialized) {
      // Let OneTimeInit do this job later
      toSetBump = bump;
      toSetNumSplats = numSplats;
      toSetSeason = season;
      return;
    }

    string name = string.Format("{0}_{1}_{2}_{3}", NameBaseTerrainMaterial,
                                                   season, numSplats,
                                                   bump ? BumpSuffix : DiffuseSuffix);
    if (TerrainObjects[0].GetComponent<Renderer>().sharedMaterial.name != name) {
      // On the one hand the following instructions take time, but on the other check if they are really necessary could take longer
      Material newMaterial = Resources.Load<Material>("Materials/" + name);
      if (newMaterial != null) {
        foreach (GameObject terrainObj in TerrainObjects) {
	  // LODs are internal GameObjects, so we have to look for the first version of each GridObject
	  GridObject gridObj = System.Array.Find(GridObjects, go => go.LODVersions[0] == terrainObj);
	  if (gridObj != null) {
	    foreach (GameObject obj in gridObj.LODVersions)
	      obj.GetComponent<Renderer>().sharedMaterial = newMaterial;
	  }
	  else
	    terrainObj.GetComponent<Renderer>().sharedMaterial = newMaterial;
	}
      }
    }
  }
  

  // Intended for ExternalContent
  public GridObject FindGridObject(string nameGridObj) {
    return System.Array.Find(GridObjects, gridObj => gridObj.ExtractName() == nameGridObj);
  }

  
  // Editor-specific
  public void OnDrawGizmos() {
    if (EditorShowDistSpheres == 0)
      return;
    int distLevelLOD = EditorShowDistSpheres - 1;
    Gizmos.color = GizmoDistColors[distLevelLOD];
    Vector3 vCenterDist = Vector3.zero;
    foreach (GridObject gridObj in GridObjects) {
      float distToUse = gridObj.EditorGetGizmoPrms(base.transform, distLevelLOD, ref vCenterDist);
      if (distToUse > 0f)
        Gizmos.DrawSphere(vCenterDist, distToUse);
    }
  }
}
