using System;
using UnityEngine;

public class Runway : MonoBehaviour {

  // ***********************************   Nested Classes   ***********************************

  public enum ApproachType {
    EntryLim,
    Entry,
    StartFF
  }

  [Serializable]
  public sealed class Approach {
    public ApproachType TypeApproach;
    public PathSegment Segment;
    public float RelativeLocation;
    public float Parameter;

    public Vector3 Location { get { return Segment.GetPosition(RelativeLocation); } }
    public Vector3 Direction { get { return Segment.GetApproxNormalDirection(RelativeLocation); } }
    
    public bool IsValidApproachFor(Vector3 posAircraft, Vector3 dirAircraft) {
      if (TypeApproach == ApproachType.Entry)
	return true;
      if (TypeApproach == ApproachType.EntryLim) {
        Vector3 approachDir = Direction;
        return Vector3.Angle(approachDir, dirAircraft) <= Parameter &&
               Vector3.Angle(approachDir, Location - posAircraft) <= Parameter;
      }
      return false;
    }
  }  // Approach



  // ***********************************   Constants   ***********************************
  public const float DistToTouchDownLoc = 310f;

  // All of these constants give a number of divisions greater or equal to 1
  private const float SizeLightsEdge = 1.5f;
  private const float SizeLightsCenter = 1.4f;
  private const float SizeLightsEnds = 1f;

  private const float SpacingLightsEdge = 60f;
  private const float SpacingLightsCenter = 30f;
  private const float SpacingLightsEnds = 3f;

  private const int NumLightsEnds = 4;
  
  private static readonly Color ColorLights = Color.white;
  private static readonly Color BackColorLights = Useful.ChangeColorElements(ColorLights, Useful.ColorElemName.A, 0.3f);
  private static readonly Color BackCenterColorLights = Useful.ChangeColorElements(ColorLights, Useful.ColorElemName.A, 0.1f);
  private static readonly Color ColorLightsEnds = Color.green;
  private static readonly Color BackColorLightsEnds = Useful.ChangeColorElements(ColorLightsEnds, Useful.ColorElemName.A, 0.3f);



  // ********************************   Instance Fields   ********************************

  public string MainName;
  public string BackName;
  public Path   MainDir;
  public Path   BackDir;

  // Approach points are stored here; Don't use 'runwayPaths' for that - takes care, because some cases are not initialized
  [Space(5)]
  public Approach[] Approaches;


  // Compute total length at initialization
  [Space(5)]
  public float Length;

  public float HalfWidth;
  public float LightYOffset = -0.6f;
  

  // Number of lights relative to both and each edge, including both ends
  public int NumTotalLights { get { return 2 * (NumDivEdgeLights + 1) + (NumDivCenterLights + 1) + (4 * NumLightsEnds); }}
  public int NumDivEdgeLights { get { return Mathf.CeilToInt(Length / SpacingLightsEdge); }}
  public int NumDivCenterLights { get { return Mathf.CeilToInt(Length / SpacingLightsCenter); }}



  public void OneTimeInit() {

    // Calculate the total length, in case it was not specified in the Unity inspector
    if (Length <= 0f) {
      // Take the length of the first directed segment/subpath
      PathSegment firstSeg = MainDir.FirstPoint.SegmentsOut[0];
      Length = firstSeg.TotalLength;
      // Add the length of the first segment/subpath that comes after firstSeg
      Length += firstSeg.PointEnd.SegmentsOut[0].TotalLength;
    }
  }


  // This function returns the runway segment giving far away to the new aircraft;
  // 'dist' has two meanings: - Input: Distance to go away
  //                          - Output: Distance to the new aircraft
  public PathSegment GetFartherApproachSegment(bool mainDir, ref float dist) {

    // Avoid all computations
    Path mainOrBackDir = mainDir ? MainDir : BackDir;
    if (mainOrBackDir == null)
      return null;
    PathSegment resultSeg = mainOrBackDir.FirstPoint.SegmentsOut[0];

    // 1st) Expression resultSeg.PointEnd.SegmentsIn can only have 2 length (WORLD CONTAINER ENSURES IT)
    // 2nd) Attention here, because this kind of runway paths have two subpaths and 3 path points: 'FirstPoint', 'mid point' and 'LastPoint'.
    foreach (PathSegment segIn in resultSeg.PointEnd.SegmentsIn) {
      if (segIn != resultSeg) {
	resultSeg = segIn;
	while (true) {
          dist -= resultSeg.TotalLength;
          if (dist <= 0f)
            break;
	  if (resultSeg.PointStart.SegmentsIn.Length > 0)
            resultSeg = resultSeg.PointStart.SegmentsIn[0];
          else
  	    break;
	}
	break;
      }
    }
    dist = Mathf.Max(0f, -dist);
    return resultSeg;
  }


  public void TurnLightsOn(WorldContainer world) {
    PathPoint first = MainDir.FirstPoint;
    Vector3 originLights = first.Position + (Vector3.up * LightYOffset) - world.Origin;
    Vector3 forward = first.SegmentsOut[0].Forward;
    Vector3 right = first.SegmentsOut[0].transform.right;
    int numDivs = NumDivEdgeLights;
    float divSize = Length / numDivs;
    for (int i = 0; i <= numDivs; i++) {
      Vector3 center = originLights + forward * (i * divSize);
      world.AddSignalLight(center + right * HalfWidth, SizeLightsEdge, ColorLights, BackColorLights);
      world.AddSignalLight(center - right * HalfWidth, SizeLightsEdge, ColorLights, BackColorLights);
    }
    numDivs = NumDivCenterLights;
    divSize = Length / numDivs;
    for (int i = 0; i <= numDivs; i++) {
      Vector3 center = originLights + forward * (i * divSize);
      world.AddSignalLight(center, SizeLightsCenter, ColorLights, BackCenterColorLights);
    }

    // Runway ends
    for (int n = 0; n < NumLightsEnds; n++) {
      divSize = HalfWidth - (n * SpacingLightsEnds);
      // There should be 4 pairs of lights at (- something) from both ends
      Vector3 center = originLights - forward * SpacingLightsEnds;
      world.AddSignalLight(center + right * divSize, SizeLightsEnds, ColorLightsEnds, BackColorLightsEnds);
      world.AddSignalLight(center - right * divSize, SizeLightsEnds, ColorLightsEnds, BackColorLightsEnds);
      // From the other end
      center = originLights + forward * (Length + SpacingLightsEnds);
      world.AddSignalLight(center + right * divSize, SizeLightsEnds, ColorLightsEnds, BackColorLightsEnds);
      world.AddSignalLight(center - right * divSize, SizeLightsEnds, ColorLightsEnds, BackColorLightsEnds);
    }
  }

}  // Runway
