/*
 * Draws a 2D map of the current mission. ActivateDeactivate builds one MapItem per aircraft,
 * vehicle and person, plus the destination marker, the checkpoints and the island exclusion zones,
 * all created against ContainerMove; deactivation destroys them again. World positions reach the
 * map plane by subtracting world.Origin and multiplying X and Z by ScaleFactor, with world Z
 * becoming map Y, and Focus, ConvertToWS and the items share this mapping. Panning moves
 * ContainerMove and zooming scales ContainerZoom, so CrtZoom is read back from that transform.
 * Checkpoint edits bump static counters on MapItemCheckpoint, and a display without Interact polls
 * those counters to rebuild its own checkpoint items.
 */
using UnityEngine;
using System;

public class MapDisplay: MonoBehaviour {
      /// <summary>
      /// ContainerMove carries the pan offset in its local XY position and ContainerZoom carries
      /// the zoom in its X/Y local scale.
      /// </summary>
      public Transform ContainerZoom, ContainerMove;
      
      [Space(5)]
      public GameObject PrefabAircraft, PrefabVehicle, PrefabPerson,
                        PrefabCheckpoint, PrefabRunwayDir, PrefabHighlight,
                        PrefabExclZone;
      
      [NonSerialized]
      public float ScaleFactor = 0.0205f; // in order to be at an angle of attack, FOV 66, full zoom (6) of a vehicle
      
      /// <summary>
      /// ContainerZoom is scaled uniformly on X and Y by Zoom, Focus and ResetScalePos, so X alone
      /// gives the zoom; 1 is the unzoomed map.
      /// </summary>
      public float CrtZoom {
            get {
                  return ContainerZoom.localScale.x;
            }
      }
      
      [Space(5)]
      public MapInteract Interact;
      public Transform Compass;
      public Transform Direction;
      public Transform DirToMarker;
      public Transform[] DistScales;
      
      [Space(5)]
      public int widgetsDepthOffset;
      
      /// <summary>
      /// Fetched once on the first activation and kept across later activations.
      /// </summary>
      WorldContainer world;
      Mission mission;
      /// <summary>
      /// Every drawn element lives in this list; Update walks it each frame and removes items whose
      /// UpdatePos returns false.
      /// </summary>
      ArrayR<MapItem> items = new ArrayR<MapItem>(0,8);
      /// <summary>
      /// Kept so Update can hide the person marker whenever the controlled system is not a person.
      /// </summary>
      MapItemPhysSystem personItem;
      
      /// <summary>
      /// Used both as the sphere-cast radius when grounding a new checkpoint and as the first
      /// distance-scale length in Update.
      /// </summary>
      const float IntersectRadiusCheckpoint = 1000f;
      const float MinYAboveGndCheckpoint = 100f;
      /// <summary>
      /// Compared with the planar squared distance in ValidCPLocation, so checkpoints must lie at
      /// least 250 m apart in X/Z.
      /// </summary>
      const float MinSqDistBetweenCheckpoints = 62500f; // 250m
      
      MapItemCheckpoint markerItem;
      /// <summary>
      /// Id returned by markDisplay.AddMarker for the destination marker; -1 means no marker is
      /// registered.
      /// </summary>
      int markerUniqueId = -1;
      /// <summary>
      /// Distance from the compass to the destination marker in unzoomed local units; Update
      /// multiplies it by CrtZoom each frame.
      /// </summary>
      float dirToMarkerLength;
      MarkersDisplay markDisplay;
      
      /// <summary>
      /// Not cleared on deactivation, so a later activation can rebuild its marker from the stored
      /// PathPoint.
      /// </summary>
      MapItemPathPoint runwayDirItem;
      MapItem cpHighlightItem;
      
      /// <summary>
      /// Activation must come before any Update, because Update reads mission and world without
      /// null checks.
      /// </summary>
      public void ActivateDeactivate(bool activate) {
            if (activate) {
                  gameObject.SetActive(true);
                  // world and markDisplay are looked up only once, on the first activation.
                  if (world == null) {
                        world = Useful.UseWorldContainer;
                        markDisplay = Useful.UseMarkDisplay;
                  }
                  // A changed mission asks Update for one automatic focus on the controlled
                  // system; reopening the same mission keeps the current view.
                  if (mission != Useful.UseCrtMission) {
                        mission = Useful.UseCrtMission;
                        firstFocusOnNewMission = true;
                  } else
                        firstFocusOnNewMission = false;
                  
                  // all objects
                  int iMis = 0;
                  // Systems that are not aircraft, vehicles or persons get no item. iMis counts
                  // the items created here and is passed to Interact.Reset.
                  PhysSystem[] syss = mission.GetComponentsOfMissionObjects<PhysSystem>();
                  foreach (PhysSystem sys in syss) {
                        GameObject prefab;
                        if (sys.TypeSystem == PhysTypeSystem.Aircraft)
                              prefab = PrefabAircraft;
                        else if (sys.TypeSystem == PhysTypeSystem.Vehicle)
                              prefab = PrefabVehicle;
                        else if (sys.TypeSystem == PhysTypeSystem.Person)
                              prefab = PrefabPerson;
                        else {
                              prefab = null;
                              continue;
                        }
                        
                        MapItemPhysSystem item = new MapItemPhysSystem(sys, prefab, ContainerMove);
                        items.Add(item);
                        ++iMis;
                        
                        // Only the last person system found is remembered for the
                        // player-visibility toggle.
                        if (prefab == PrefabPerson)
                              personItem = item;
                  }
                  // Saved so Update adds items only for components created after this point.
                  prevLastUsedUniqueId = mission.LastUsedUniqueId;
                  
                  // marker
                  Checkpoint marker = mission.MissionsMng.MarkerCP;
                  // The marker checkpoint always gets an item, even when it is hidden.
                  markerItem = new MapItemCheckpoint(marker, PrefabCheckpoint, ContainerMove,
                                                     (marker.IsVisibleNow ? 1 : 0));
                  markerItem.Marker.color = Useful.UseUIManager.WarningColor;
                  markerItem.SetVisible = 10;
                  items.Add(markerItem);
                  
                  // checkpoints
                  if (Interact != null) {
                        // operations
                        if (mission.TypeOfMission == Mission.TypeGameplay.FreeFlight &&
                            mission.RemoveAllCollectedCheckpointInFreeFlightMission()) {
                              // The first call, with null prefab and container, removes the
                              // checkpoint items; the second adds them again. Each counter is
                              // bumped so a non-interactive display rebuilds too.
                              MapItemCheckpoint.Refresh(items, mission, null, null, 0.5f);
                              ++MapItemCheckpoint.OperationRefreshRemCP;
                              MapItemCheckpoint.Refresh(items, mission, PrefabCheckpoint, ContainerMove, 0.5f);
                              ++MapItemCheckpoint.OperationRefreshSetCP;
                        } else {
                              MapItemCheckpoint.Refresh(items, mission, PrefabCheckpoint, ContainerMove, 0.5f);
                        }
                        // Copied after the refresh so this display does not redo in Update the
                        // refresh it has just done.
                        prevOperationRefreshRemCP = MapItemCheckpoint.OperationRefreshRemCP;
                        prevOperationRefreshSetCP = MapItemCheckpoint.OperationRefreshSetCP;
                        
                        // compass
                        Controllable contr = mission.CrtControllable;
                        // Places the compass at the controlled system's map position (world X to
                        // map X, world Z to map Y) and rotates Direction by the negated heading.
                        Vector3 vecC = contr.transform.position - world.Origin;
                        Useful.ChangeTransformLocalPos(Compass, Useful.ElemName.XY, new float[] {
                              vecC.x * ScaleFactor,
                              vecC.z * ScaleFactor
                        });
                        Useful.ChangeTransformLocalEulers(Direction, Useful.ElemName.Z, new float[] {
                              -contr.PhysSystem.Heading
                        });
                        
                        // add destination marker, if any, when returning from history
                        if (marker.IsVisibleNow)
                              RefreshMarker(true);
                        
                        // runwayDirItem survives deactivation with a destroyed marker; its marker
                        // is rebuilt only while a landing checkpoint exists and IsCollected is
                        // still 0.
                        if (mission.TypeOfMission == Mission.TypeGameplay.FreeFlight && runwayDirItem != null) {
                              Checkpoint landing = mission.GetCheckpointByType(Checkpoint.CheckType.Landing, false);
                              if (landing != null && landing.IsCollected == 0) {
                                    runwayDirItem = new MapItemPathPoint(runwayDirItem.PathPoint,
                                                                         PrefabRunwayDir, ContainerMove);
                                    items.Add(runwayDirItem);
                              }
                        }
                        
                        // Interact receives the count of system items so it can enable or disable
                        // its "focus other" button.
                        Interact.Reset(mission, iMis);
                  } else {
                        MapItemCheckpoint.Refresh(items, mission, PrefabCheckpoint, ContainerMove, 0.5f);
                        prevOperationRefreshRemCP = MapItemCheckpoint.OperationRefreshRemCP;
                        prevOperationRefreshSetCP = MapItemCheckpoint.OperationRefreshSetCP;
                  }
                  
                  // exclusion zones
                  for (int i = 1; i < world.Islands.Length; ++i) {
                        // Islands are scanned from index 1 onward; each one with an exclusion zone
                        // gets a fixed item placed once at its centroid.
                        var island = world.Islands[i];
                        if (island.HasExclusionZone) {
                              var m = new MapItemFixed(island, PrefabExclZone, ContainerMove);
                              m.SetPosOnly(island.Centroid, ScaleFactor, world.Origin);
                              items.Add(m);
                        }
                  }
                  
                  // Shifts every marker created above by the same depth, which keeps their
                  // relative order.
                  if (widgetsDepthOffset != 0) {
                        foreach (var m in items)
                              m.Marker.depth += widgetsDepthOffset;
                  }
            } else {
                  // Markers are destroyed before the list is cleared, so no marker objects are
                  // left in the scene.
                  foreach (MapItem item in items) {
                        item.DestroyMarker();
                  }
                  items.Clear(true, true);
                  personItem = null;
                  gameObject.SetActive(false);
            }
      }
      
      void Update() {
            // check if there are new mission components
            if (prevLastUsedUniqueId < mission.LastUsedUniqueId) {
                  // LastUsedUniqueId only grows as components are added, so a larger value means
                  // new aircraft or vehicles need items.
                  MapItemPhysSystem.Refresh(items, mission, prevLastUsedUniqueId, PrefabAircraft, PrefabVehicle,
                                            ContainerMove);
                  prevLastUsedUniqueId = mission.LastUsedUniqueId;
            }
            
            // update everything
            float invZoom = 1f/CrtZoom;
            // Backwards iteration is required: ReplaceWithLast moves the last item into slot i,
            // and a forward loop would skip it.
            Vector3 orig = world.Origin;
            for (int i = items.Count - 1; i >= 0; --i) {
                  if (!items[i].UpdatePos(ScaleFactor, invZoom, orig)) {
                        items[i].DestroyMarker();
                        items.ReplaceWithLast(i);
                  }
            }
            
            // The person marker is enabled only while the controlled system is a person, which
            // hides a duplicate player icon while the player sits in a vehicle or aircraft.
            Controllable contr = mission.CrtControllable;
            PhysSystem sys = contr != null ? contr.PhysSystem : null;
            
            // toggle player visibility
            if (personItem != null && !personItem.IsDestroyed)
                  personItem.Marker.enabled = sys != null && sys.TypeSystem == PhysTypeSystem.Person;
            
            // Compass gets the inverse zoom, so it keeps a constant size on screen as
            // ContainerZoom grows.
            if (Interact != null) {
                  // scale down for future additions
                  Compass.localScale = new Vector3(invZoom, invZoom, invZoom);
                  
                  // dir to marker
                  if (dirToMarkerLength > 1f) {
                        // Re-applies the arrow length at the current zoom; the stored length is
                        // unzoomed, so the arrow stays attached to the marker while zooming.
                        Useful.ChangeTransformLocalScale(DirToMarker, Useful.ElemName.Y, new float[] {
                              dirToMarkerLength*CrtZoom
                        });
                  }
                  
                  // distance scale derived
                  float scalePerUnit = ScaleFactor*CrtZoom;
                  // Each scale bar is the on-map length of a real distance. At zoom 1,
                  // scalePerUnit is 0.0205, so the 1000 m bar is 20.5 units long and the
                  // nautical-mile bar is about 37.97.
                  const float NMile = 1852f;
                  const float Mile = 1609.3f;
                  for (int i = 0; i < 3; ++i) {
                        float d;
                        if (i == 0)
                              d = scalePerUnit*IntersectRadiusCheckpoint;
                        else if (i == 1)
                              d = scalePerUnit*NMile;
                        else
                              d = scalePerUnit*Mile;
                        
                        // DistScales holds three pairs; slot 2i shows one unit of distance and
                        // slot 2i+1 shows two, so DistScales needs at least six entries.
                        int ii = i+i;
                        Useful.ChangeTransformLocalScale(DistScales[ii], Useful.ElemName.X, new float[] {
                              d
                        });
                        Useful.ChangeTransformLocalScale(DistScales[ii+1], Useful.ElemName.X, new float[] {
                              d+d
                        });
                  }
                  
                  // Runs once after activation on a new mission; with no controlled system the
                  // flag is still cleared and no focus happens.
                  if (firstFocusOnNewMission) {
                        if (sys != null)
                              Focus(sys.Position, 1f);
                        firstFocusOnNewMission = false;
                  }
                  
                  Interact.UpdateMouseZoom();
            } else {
                  // Follow mode keeps the controlled system centred on the map.
                  if (sys != null) {
                        float newZoom;
                        // Mathf.Lerp clamps t to [0,1], so aircraft zoom falls from 4 at rest to 1
                        // at 400 km/h or more; at 200 km/h, t is 0.5 and the zoom is 2.5.
                        if (sys.TypeSystem == PhysTypeSystem.Aircraft) {
                              float speedKmph = sys.ForwardSpeed * 3.6f;
                              newZoom = Mathf.Lerp(4f, 1f, speedKmph/400f);
                        } else
                              newZoom = 6f;
                        // Passing -1 leaves the scale untouched when the zoom already matches.
                        Focus(sys.Position, CrtZoom == newZoom ? -1f : newZoom);
                  }
                  
                  // map part completely
                  if (prevOperationRefreshRemCP < MapItemCheckpoint.OperationRefreshRemCP) {
                        // Catches up with refreshes done by an interactive display through the
                        // shared static counters; removal is replayed before re-adding.
                        MapItemCheckpoint.Refresh(items, mission, null, null, 0.5f);
                        prevOperationRefreshRemCP = MapItemCheckpoint.OperationRefreshRemCP;
                  }
                  if (prevOperationRefreshSetCP < MapItemCheckpoint.OperationRefreshSetCP) {
                        MapItemCheckpoint.Refresh(items, mission, PrefabCheckpoint, ContainerMove, 1f);
                        prevOperationRefreshSetCP = MapItemCheckpoint.OperationRefreshSetCP;
                  }
            }
      }
      
      /// <summary>
      /// ox and oy come in as screen-relative coordinates (-1..1 vertically, aspect-scaled
      /// horizontally) and are first turned into local units at the current zoom. The pan is then
      /// adjusted so the point under the cursor stays in place. Example: pos.x 0, scaled ox 100,
      /// zoom 1 to 2 gives 100*0.5 + (0-100) = -50.
      /// </summary>
      public void Zoom(float ox, float oy, float crtZoom, float nextZoom) {
            Vector3 pos = ContainerMove.localPosition;
            float invScreenH = 0.5f*Useful.UseUIScreenHeight/crtZoom;
            ox *= invScreenH;
            oy *= invScreenH;
            // Reused to hold the zoom ratio, crtZoom/nextZoom.
            invScreenH = crtZoom/nextZoom;
            // ox, oy relative to center
            float dx = pos.x - ox, dy = pos.y - oy;
            Useful.ChangeTransformLocalPos(ContainerMove, Useful.ElemName.XY, new float[] {
                  ox*invScreenH + dx,
                  oy*invScreenH + dy
            });
            Useful.ChangeTransformLocalScale(ContainerZoom, Useful.ElemName.XY, new float[] {
                  nextZoom, nextZoom
            });
      }
      
      /// <summary>
      /// Multiplies the zoom by ratio, clamps it to [minZoom, maxZoom] and zooms around the given
      /// point; pinch gestures use this path.
      /// </summary>
      public void ZoomBy(float ox, float oy, float ratio, float minZoom, float maxZoom) {
            float crtZoom = CrtZoom;
            float nextZoom = Mathf.Clamp(crtZoom*ratio, minZoom, maxZoom);
            Zoom(ox, oy, crtZoom, nextZoom);
      }
      
      public void MoveWith(float dx, float dy) {
            // Uses the full screen height, not half as in Zoom. With a screen height of 720 and
            // zoom 2, dx 0.1 pans 36 units.
            float invScreenH = Useful.UseUIScreenHeight/CrtZoom;
            Vector3 pos = ContainerMove.localPosition;
            Useful.ChangeTransformLocalPos(ContainerMove, Useful.ElemName.XY, new float[] {
                  pos.x + dx*invScreenH,
                  pos.y + dy*invScreenH
            });
      }
      
      /// <summary>
      /// Restores zoom 1 and a zero pan, which centres world.Origin.
      /// </summary>
      public void ResetScalePos() {
            Useful.ChangeTransformLocalScale(ContainerZoom, Useful.ElemName.XY, new float[] {1f, 1f});
            Useful.ChangeTransformLocalPos(ContainerMove, Useful.ElemName.XY, new float[2]);
      }
      
      public void Focus(Vector3 posWS, float newZoom = -1) {
            // Negating the scaled offset moves the container so the target lands at the map
            // centre. Example: an offset of (1000, _, 2000) scales to (20.5, 41), so the container
            // goes to (-20.5, -41).
            Vector3 pos = (posWS - world.Origin)*ScaleFactor;
            Useful.ChangeTransformLocalPos(ContainerMove, Useful.ElemName.XY, new float[] {
                  -pos.x, -pos.z
            });
            
            // Any value of zero or below keeps the current zoom.
            if (newZoom > 0) {
                  Useful.ChangeTransformLocalScale(ContainerZoom, Useful.ElemName.XY, new float[] {
                        newZoom, newZoom
                  });
            }
      }
      
      /// <summary>
      /// Focuses on the given island at zoom 1, then advances the caller's index and wraps it past
      /// the last island, so repeated calls cycle through every island starting from index 0.
      /// </summary>
      public void FocusIsland(ref int idxIsland) {
            IslandGrid island = world.Islands[idxIsland];
            Focus(island.Centroid, 1f);
            
            ++idxIsland;
            idxIsland %= world.Islands.Length;
      }
      
      public void FocusMarker(float zoom) {
            Focus(markerItem.TargetTrans.position, zoom);
      }
      
      /// <summary>
      /// Counts the mechanical systems other than the controlled one, in list order, and focuses
      /// the idxOther-th of them, then advances idxOther.
      /// </summary>
      public void FocusOther(ref int idxOther, float zoom) {
            // Holds the list index of the first candidate, used as the fallback when idxOther is
            // past the end.
            int idxProspective = -1;
            int i = 0;
            for (int ii = 0; ii < items.Count; ++ii) {
                  if (items[ii] is MapItemPhysSystem) {
                        PhysSystem sys = ((MapItemPhysSystem)items[ii]).PhysSystem;
                        // Only mechanical systems are candidates, and the one currently controlled
                        // is skipped.
                        if (!sys.IsMechanical)
                              continue;
                        
                        Controllable contr = mission.CrtControllable;
                        if (contr != null && contr.PhysSystem == sys) // skip the controlled one
                              continue;
                        
                        // On a match the fallback is cancelled so only this item is focused.
                        if (idxOther == i) {
                              Focus(sys.Position, zoom);
                              ++idxOther;
                              idxProspective = -1;
                              break;
                        }
                        
                        if (idxProspective < 0)
                              idxProspective = ii;
                        ++i;
                  }
            }
            // Wrap-around case: focusing the first candidate and setting idxOther to 1 makes the
            // next call pick the second. With no candidates nothing happens.
            if (idxProspective >= 0) { // we've hit the end; return the first
                  Focus(items[idxProspective].TargetTrans.position, zoom);
                  idxOther = 1;
            }
      }
      
      ////////////////////////////////////////////////////////////////////////////////////////////////////
      
      Vector3 ConvertToWS(float scrX, float scrY, float raycastRad = -1) {
            // Inverse of the Focus mapping: scales screen-relative coordinates to local units at
            // the current zoom, removes the pan and divides by ScaleFactor to reach world X/Z. A
            // negative raycastRad leaves Y at the origin's height; zero or more grounds the point
            // through IntersectEnviro.
            float s = 0.5f*Useful.UseUIScreenHeight/CrtZoom;
            scrX *= s;
            scrY *= s;
            Vector3 lPos = ContainerMove.localPosition;
            s = 1f/ScaleFactor;
            Vector3 posWS = world.Origin + new Vector3((scrX - lPos.x)*s, 0f, (scrY - lPos.y)*s);
            return raycastRad >= 0 ? IntersectEnviro(posWS, raycastRad) : posWS;
      }
      
      Vector3 ConvertToWS(Vector3 posWS, float scrDeltaX, float scrDeltaY, float raycastRad = -1) {
            // Converts a screen-space drag delta into a world X/Z offset at the current zoom and
            // applies it to an existing world position.
            float s = 0.5f*Useful.UseUIScreenHeight/(CrtZoom*ScaleFactor);
            posWS.x += scrDeltaX*s;
            posWS.z += scrDeltaY*s;
            return raycastRad >= 0 ? IntersectEnviro(posWS, raycastRad) : posWS;
      }
      
      Vector3 IntersectEnviro(Vector3 posWS, float raycastRad) {
            // Casts from 5000 above the point down across 10000, so ground is found only within
            // ±5000 of the input height. On a miss Y is returned unchanged.
            const float dist = 5000f;
            Vector3 orig = posWS + Vector3.up*dist;
            Vector3 dir = Vector3.down;
            RaycastHit hit;
            // A radius of exactly 0 uses a thin ray; any other radius uses a sphere cast, whose
            // hit point is where the sphere first touches the ground.
            if (raycastRad == 0) {
                  if (Physics.Raycast(orig, dir, out hit, dist+dist, Useful.MaskEnviro))
                        posWS.y = hit.point.y;
            } else {
                  if (Physics.SphereCast(orig, raycastRad, dir, out hit, dist+dist, Useful.MaskEnviro))
                        posWS.y = hit.point.y;
            }
            return posWS;
      }
      
      ////////////////////////////////////////////////////////////////////////////////////////////////////
      
      public void RefreshMarker(bool visible, float scrX = float.MinValue, float scrY = float.MinValue) {
            // The visibility change comes first so the checkpoint state matches before any
            // indicators sync.
            Checkpoint marker = markerItem.Checkpoint;
            marker.ChangeVisibility(visible);
            // Drops a stale id when markDisplay no longer holds that marker, so a new one is added
            // below instead of being skipped.
            if (markerUniqueId != -1 && markDisplay.GetMarker(markerUniqueId) == null)
                  markerUniqueId = -1;
            
            // float.MinValue for scrX means no screen position was given; the marker keeps its
            // place and only the indicators are synced.
            if (visible) {
                  // only reset the marker's position the one coming from the UI;
                  // if returning from history, we don't change anything; we just sync all indicators
                  if (scrX > float.MinValue)
                        marker.transform.position = ConvertToWS(scrX, scrY, 0);
                  
                  // (have to call this manually, UpdatePos() is not yet reached in the items for-loop)
                  markerItem.UpdatePos(ScaleFactor, 1f, world.Origin);
                  
                  // dir to marker (this one is local to avoid managing parents, scales)
                  Vector3 vecC = markerItem.MarkerTrans.localPosition;
                  // Both positions are local to the same map space, so the vector is in unzoomed
                  // units that match dirToMarkerLength's use in Update.
                  vecC = vecC - Compass.localPosition;
                  dirToMarkerLength = vecC.magnitude;
                  // Within one unit of the compass the arrow is hidden, because its direction
                  // would be unreliable.
                  if (dirToMarkerLength > 1f) {
                        // Vector3.Angle is unsigned (0..180), so the angle is negated for markers
                        // to the right, turning the arrow clockwise about Z.
                        float angle = Vector3.Angle(Vector3.up, vecC/dirToMarkerLength);
                        if (vecC.x > 0)
                              angle = -angle;
                        DirToMarker.gameObject.SetActive(true);
                        DirToMarker.localEulerAngles = new Vector3(0, 0, angle);
                        Useful.ChangeTransformLocalScale(DirToMarker, Useful.ElemName.Y, new float[] {
                              dirToMarkerLength*CrtZoom
                        });
                  } else {
                        DirToMarker.gameObject.SetActive(false);
                  }
                  
                  // A marker is registered only when none is registered yet, so repeated
                  // placements do not add duplicates.
                  if (markerUniqueId == -1)
                        markerUniqueId = markDisplay.AddMarker(marker, 0);
            } else {
                  DirToMarker.gameObject.SetActive(false);
                  // The id is released together with its marker so the next visible refresh
                  // registers a fresh one.
                  if (markerUniqueId != -1) {
                        markDisplay.RemoveMarker(markerUniqueId);
                        markerUniqueId = -1;
                  }
            }
      }
      
      ////////////////////////////////////////////////////////////////////////////////////////////////////
      
      public bool RefreshLanding(bool set, float scrX = float.MinValue, float scrY = float.MinValue) {
            // remove and refresh Checkpoint-typed items nonetheless
            MapItemCheckpoint.Refresh(items, mission, null, null, 0.5f);
            // Existing checkpoint items are cleared first on both paths; the bumped counter tells
            // a non-interactive display to clear its items too.
            ++MapItemCheckpoint.OperationRefreshRemCP;
            
            markDisplay.RemoveAllMarkersOfType(MarkersDisplay.TargetType.Checkpoint);
            
            if (set) {
                  // Y is zeroed on the click point and on each threshold, so nearness is measured
                  // in the X/Z plane only.
                  Vector3 posWS = ConvertToWS(scrX, scrY);
                  posWS.y = 0;
                  
                  Runway crtRunway = null;
                  bool mainDir = false;
                  // 9e6 is 3000 squared, so only runway thresholds within 3000 m of the click can
                  // be chosen.
                  float sqDist = 9e6f; // a very big number
                  // Both ends of every runway are tested; mainDir records which end won, and the
                  // runway's direction of use follows from it.
                  foreach (Airport airport in world.Airports) {
                        foreach (Runway runway in airport.Runways) {
                              Vector3 p = runway.MainDir.FirstPoint.Position;
                              p.y = 0;
                              float sqd = (posWS - p).sqrMagnitude;
                              if (sqd < sqDist) {
                                    crtRunway = runway;
                                    mainDir = true;
                                    sqDist = sqd;
                              }
                              p = runway.BackDir.FirstPoint.Position;
                              p.y = 0;
                              sqd = (posWS - p).sqrMagnitude;
                              if (sqd < sqDist) {
                                    crtRunway = runway;
                                    mainDir = false;
                                    sqDist = sqd;
                              }
                        }
                  }
                  
                  // When no threshold is close enough, control falls through to the removal path
                  // below and false is returned.
                  if (crtRunway != null) {
                        mission.SetLandingInFreeFlightMission(crtRunway, mainDir);
                        
                        PathPoint pp = (mainDir ? crtRunway.MainDir.FirstPoint : crtRunway.BackDir.FirstPoint);
                        // The runway-direction item is reused when its marker is still alive,
                        // otherwise recreated.
                        if (runwayDirItem == null || runwayDirItem.IsDestroyed) {
                              runwayDirItem = new MapItemPathPoint(pp, PrefabRunwayDir, ContainerMove);
                              items.Add(runwayDirItem);
                        } else {
                              runwayDirItem.TargetTrans = pp.transform;
                              runwayDirItem.PathPoint = pp;
                        }
                        
                        // refresh destination immediately
                        MapItemCheckpoint.Refresh(items, mission, PrefabCheckpoint, ContainerMove);
                        // Signals the non-interactive display that checkpoint items were added
                        // again.
                        ++MapItemCheckpoint.OperationRefreshSetCP;
                        
                        return true;
                  }
            }
            
            // Reached on an explicit removal or a failed placement: the landing is removed from
            // the mission and the runway-direction item is dropped.
            mission.RemoveCheckpointInFreeFlightMission(-1);
            if (runwayDirItem != null) {
                  items.RemByValue(runwayDirItem, ArrayR<MapItem>.Occurence.FirstOnly);
                  runwayDirItem.DestroyMarker();
            }
            return false;
      }
      
      /// <summary>
      /// rem0Set1Mov2 picks the action: 0 removes checkpoint idxCP, 1 inserts one at idxCP from a
      /// screen position, 2 moves it by a screen delta. Returns false when the new spot fails the
      /// spacing rule; the mission is then left without changes.
      /// </summary>
      public bool RefreshCP(int idxCP, int rem0Set1Mov2, float scrX = float.MinValue, float scrY = float.MinValue) {
            bool isValid = true;
            // Remove and set rebuild the checkpoint items; a move only shifts the checkpoint's
            // transform.
            if (rem0Set1Mov2 < 2) { // remove or set
                  // remove and refresh Checkpoint-typed items nonetheless
                  MapItemCheckpoint.Refresh(items, mission, null, null, 0.5f);
                  ++MapItemCheckpoint.OperationRefreshRemCP;
                  
                  if (rem0Set1Mov2 == 0) {
                        markDisplay.RemoveAllMarkersOfType(MarkersDisplay.TargetType.Checkpoint);
                        mission.RemoveCheckpointInFreeFlightMission(idxCP);
                  } else {
                        Vector3 posWS = ConvertToWS(scrX, scrY);
                        if (ValidCPLocation(posWS)) {
                              // The point is grounded with a 1000-radius sphere cast, then raised
                              // 100 above the hit, so the checkpoint sits clear of nearby terrain.
                              posWS = IntersectEnviro(posWS, IntersectRadiusCheckpoint);
                              posWS.y += MinYAboveGndCheckpoint;
                              mission.AddCheckpointInFreeFlightMission(idxCP, posWS);
                        } else {
                              isValid = false;
                        }
                  }
                  
                  // refresh destination immediately
                  MapItemCheckpoint.Refresh(items, mission, PrefabCheckpoint, ContainerMove);
                  ++MapItemCheckpoint.OperationRefreshSetCP;
            } else { // move
                  // Moves start from the checkpoint's current world position, and the spacing
                  // check ignores that checkpoint itself.
                  Transform trans = mission.AllCheckpoints[idxCP].transform;
                  Vector3 posWS = ConvertToWS(trans.position, scrX, scrY);
                  if (ValidCPLocation(posWS, trans)) {
                        posWS = IntersectEnviro(posWS, IntersectRadiusCheckpoint);
                        posWS.y += MinYAboveGndCheckpoint;
                        trans.position = posWS;
                        var ch = mission.AllCheckpoints[idxCP] as CheckpointFree;
                        // The move path casts to CheckpointFree; MinLocalSpaceY is set to the new
                        // local height so it matches the dragged position.
                        ch.MinLocalSpaceY = trans.localPosition.y;
                  } else {
                        isValid = false;
                  }
            }
            
            return isValid;
      }
      
      /// <summary>
      /// Rejects a location closer than 250 m in X/Z to any checkpoint that is not collected.
      /// transCP names a checkpoint to ignore, which lets a moved checkpoint be checked against the
      /// others.
      /// </summary>
      bool ValidCPLocation(Vector3 loc, Transform transCP = null) {
            foreach (Checkpoint cp in mission.AllCheckpoints) {
                  if (cp.transform == transCP || cp.IsCollected != 0)
                        continue;
                  Vector2 d = Useful.GetPlanarVector2D(cp.transform.position - loc);
                  if (d.sqrMagnitude < MinSqDistBetweenCheckpoints)
                        return false;
            }
            return true;
      }
      
      /// <summary>
      /// A non-negative index shows the highlight on that checkpoint, reusing the existing item
      /// when its marker is alive; a negative index only destroys the marker and keeps the item for
      /// later reuse.
      /// </summary>
      public void RefreshCrtCPHighlight(int idxCP) {
            if (idxCP >= 0) {
                  Checkpoint cp = mission.AllCheckpoints[idxCP];
                  if (cpHighlightItem == null || cpHighlightItem.IsDestroyed) {
                        cpHighlightItem = new MapItem(cp, PrefabHighlight, ContainerMove);
                        items.Add(cpHighlightItem);
                  } else {
                        cpHighlightItem.TargetTrans = cp.transform;
                  }
            } else {
                  if (cpHighlightItem != null && !cpHighlightItem.IsDestroyed)
                        cpHighlightItem.DestroyMarker();
            }
      }
      
      /// <summary>
      /// Set on activation with a new mission and cleared by the first interactive Update.
      /// </summary>
      bool firstFocusOnNewMission;
      
      /// <summary>
      /// Highest mission unique id already turned into items.
      /// </summary>
      int prevLastUsedUniqueId;
      
      /// <summary>
      /// Last values of the static checkpoint refresh counters this display has applied; Update
      /// compares them to detect pending refreshes.
      /// </summary>
      int prevOperationRefreshRemCP;
      
      int prevOperationRefreshSetCP;
}
