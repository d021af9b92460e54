/*
 * Handles input for the interactive map and forwards it to MapDisplay. MapDisplay calls Reset on
 * activation to set the focus label and enable the buttons, and it calls UpdateMouseZoom each
 * frame. Toggles store a placement mode in setItem; a brief tap then places a marker, a landing
 * runway or a new checkpoint at the tap. Drags pan, pinches zoom, and a separate drag moves the
 * selected checkpoint. crtIdxCP tracks the selected checkpoint, and RefreshCrtPointElements keeps
 * the buttons, the label and the map highlight in step with it.
 */
using UnityEngine;

[RequireComponent(typeof(MapDisplay))]
public class MapInteract: MonoBehaviour {
      [Space(5)]
      public MapDisplay Map;
      
      [Space(5)]
      public UILabel FocusPlayerLabel;
      public UIButton FocusMarkerBttn;
      public UIButton FocusOtherBttn;
      
      [Space(5)]
      public UIButton RemMarkerBttn;
      public UIButton SetLndgRunwayBttn;
      public UIButton RemLndgRunwayBttn;
      public UIButton AddPointBttn;
      public UIButton RemCrtPointBttn;
      public UIButton PrevCrtPointBttn;
      public UIButton NextCrtPointBttn;
      public UILabel CrtPointLabel;
      public UILabel MoveCrtPointInfoLabel;
      
      /// <summary>
      /// Zoom bounds for mouse and pinch zoom; MaxZoom is also the focus zoom for a person.
      /// </summary>
      public float MinZoom = 0.5f;
      public float MaxZoom = 8f;
      public float FocusZoom = 4f;
      public float ZoomRate = 100f;
      
      Mission mission;
      /// <summary>
      /// Only a brief tap (EndedBrief in OnPaning) acts on this mode.
      /// </summary>
      int setItem; // 0: none, 1: marker, 2: landing runway, 3: point
      /// <summary>
      /// Index into mission.AllCheckpoints of the selected checkpoint; -1 when none is selected.
      /// </summary>
      int crtIdxCP;
      int idxFocusIsland;
      /// <summary>
      /// Cycling indices passed by ref to MapDisplay, which advances them on each focus.
      /// </summary>
      int idxFocusOther;
      
      static readonly string FocusOn = "FOCUS ON\n";
      static readonly string FocusAircraft = "AIRCRAFT";
      static readonly string FocusVehicle = "VEHICLE";
      static readonly string FocusPerson = "PLAYER";
      
      // -----------------------------------------------------------------
      
      public void Reset(Mission mission, int numOther) {
            // The focus cycles restart from the beginning on every activation.
            this.mission = mission;
            idxFocusIsland = 0;
            idxFocusOther = 0;
            
            // focus player
            Controllable ctl = mission.CrtControllable;
            string s = FocusOn;
            PhysSystem sys = ctl.PhysSystem;
            // A controlled aircraft or vehicle is also counted among the systems but is skipped by
            // FocusOther, so it is taken off the count.
            if (sys.TypeSystem != PhysTypeSystem.Person) {
                  if (sys.TypeSystem == PhysTypeSystem.Aircraft)
                        s += FocusAircraft;
                  else
                        s += FocusVehicle;
                  --numOther;
            } else
                  s += FocusPerson;
            FocusPlayerLabel.text = s;
            
            // The button is enabled only when at least one other system is left.
            FocusOtherBttn.isEnabled = numOther > 0;
            
            // operations
            if (mission.TypeOfMission == Mission.TypeGameplay.FreeFlight) {
                  SetLndgRunwayBttn.isEnabled = true;
                  RemLndgRunwayBttn.isEnabled = (mission.GetCheckpointByType(Checkpoint.CheckType.Landing, false) !=
                                                 null);
                  AddPointBttn.isEnabled = true;
                  RefreshCrtPointElements(true);
            } else {
                  // Outside free flight the placement toggles are unchecked before their buttons
                  // are disabled, so no toggle is left checked on a disabled button.
                  UICheckbox cb = SetLndgRunwayBttn.GetComponent<UICheckbox>();
                  if (cb.isChecked)
                        cb.isChecked = false;
                  cb = AddPointBttn.GetComponent<UICheckbox>();
                  if (cb.isChecked)
                        cb.isChecked = false;
                  
                  SetLndgRunwayBttn.isEnabled = false;
                  RemLndgRunwayBttn.isEnabled = false;
                  AddPointBttn.isEnabled = false;
                  RemCrtPointBttn.isEnabled = false;
                  PrevCrtPointBttn.isEnabled = false;
                  NextCrtPointBttn.isEnabled = false;
                  CrtPointLabel.enabled = false;
                  MoveCrtPointInfoLabel.enabled = false;
            }
      }
      
      public void UpdateMouseZoom() {
            // touch controls use pinch that is already computed in a better way
            if (!Useful.UseTouchControls) {
                  // Touch devices zoom through pinch in OnPaning instead.
                  float mouseScroll = Input.GetAxis("Mouse ScrollWheel");
                  if (mouseScroll != 0) {
                        float crtZoom = Map.CrtZoom;
                        // The zoom changes additively and frame-rate independently: scroll 0.1, a
                        // frame time of 0.02 s and ZoomRate 100 add 0.2 to the zoom.
                        float nextZoom = Mathf.Clamp(crtZoom + mouseScroll*Useful.RealDT*ZoomRate,
                                                     MinZoom, MaxZoom);
                        
                        Vector3 mp = Input.mousePosition;
                        // The mouse is mapped to -1..1 vertically, with X scaled by the aspect
                        // ratio, which is the coordinate form Zoom expects.
                        Map.Zoom( (2f*mp.x/Screen.width - 1f)*Useful.UseScreenAspect, 2f*mp.y/Screen.height - 1f,
                                  crtZoom, nextZoom);
                  }
            }
      }
      
      // focus
      
      void OnFocusControllable() {
            Controllable contr = mission.CrtControllable;
            if (contr != null) {
                  float zoom;
                  PhysSystem sys = contr.PhysSystem;
                  // Mechanical systems use FocusZoom; anything else, such as a person, uses
                  // MaxZoom for a closer view.
                  if (sys.IsMechanical)
                        zoom = FocusZoom;
                  else
                        zoom = MaxZoom;
                  Map.Focus(sys.Position, zoom);
                  
                  Useful.PlayClickButtonSound();
            }
      }
      
      void OnFocusIsland() {
            Map.FocusIsland(ref idxFocusIsland);
            Useful.PlayClickButtonSound();
      }
      
      void OnFocusMarker() {
            Map.FocusMarker(FocusZoom);
            Useful.PlayClickButtonSound();
      }
      
      void OnFocusOther() {
            Map.FocusOther(ref idxFocusOther, FocusZoom);
            Useful.PlayClickButtonSound();
      }
      
      // operations
      
      void OnSetMarker(int val) {
            // Only a value of magnitude 2 acts: a positive one selects marker placement and a
            // negative one clears the mode. The other two toggles follow the same rule.
            if (Mathf.Abs(val) == 2) {
                  setItem = (val > 0 ? 1 : 0);
                  Useful.PlayClickButtonSound();
            }
      }
      
      /// <summary>
      /// Hides the destination marker, unregisters it from the marker display and disables the
      /// buttons that depend on it.
      /// </summary>
      void OnRemoveMarker() {
            Map.RefreshMarker(false);
            RemMarkerBttn.isEnabled = false;
            FocusMarkerBttn.isEnabled = false;
            
            Useful.PlayClickButtonSound();
      }
      
      void OnSetLandingRunway(int val) {
            if (Mathf.Abs(val) == 2) {
                  setItem = (val > 0 ? 2 : 0);
                  Useful.PlayClickButtonSound();
            }
      }
      
      /// <summary>
      /// Removes the landing from the mission and the runway-direction item from the map.
      /// </summary>
      void OnRemoveLandingRunway() {
            Map.RefreshLanding(false);
            RemLndgRunwayBttn.isEnabled = false;
            
            Useful.PlayClickButtonSound();
      }
      
      void OnAddPoint(int val) {
            if (Mathf.Abs(val) == 2) {
                  setItem = (val > 0 ? 3 : 0);
                  Useful.PlayClickButtonSound();
            }
      }
      
      /// <summary>
      /// After removal, RefreshCrtPointElements clamps the index into the new, smaller count.
      /// </summary>
      void OnRemoveCrtPoint() {
            if (crtIdxCP >= 0) {
                  Map.RefreshCP(crtIdxCP, 0);
                  RefreshCrtPointElements();
                  
                  Useful.PlayClickButtonSound();
            }
      }
      
      /// <summary>
      /// The index may go out of range here; RefreshCrtPointElements clamps it and updates the
      /// buttons.
      /// </summary>
      void OnPrevCrtPoint() {
            --crtIdxCP;
            RefreshCrtPointElements();
            
            Useful.PlayClickButtonSound();
      }
      
      void OnNextCrtPoint() {
            ++crtIdxCP;
            RefreshCrtPointElements();
            
            Useful.PlayClickButtonSound();
      }
      
      /// <summary>
      /// A drag on the checkpoint control moves the selected checkpoint by the drag delta; the hint
      /// label shows when a drag begins and hides once movement starts.
      /// </summary>
      void OnCrtPointPaning(AxSimpleDrag.DragData dragData) {
            if (crtIdxCP < 0)
                  return;
            
            if (dragData.Flag == AxSimpleDrag.DragFlag.Normal) {
                  if (MoveCrtPointInfoLabel.enabled)
                        MoveCrtPointInfoLabel.enabled = false;
                  Map.RefreshCP(crtIdxCP, 2, dragData.DeltaX, dragData.DeltaY);
            } else if (dragData.Flag == AxSimpleDrag.DragFlag.Began)
                  MoveCrtPointInfoLabel.enabled = true;
      }
      
      void RefreshCrtPointElements(bool reset = false) {
            // num excludes the landing checkpoint, so crtIdxCP runs from 0 to num-1 over the other
            // checkpoints.
            int num = mission.NumCheckpointsNoLanding;
            bool has = num > 0;
            RemCrtPointBttn.isEnabled = has;
            
            // counter
            if (reset) {
                  // Reset selects the first uncollected checkpoint, falling back to the last one.
                  // Example: num 3 with collected flags 1,1,0 selects index 2; when all are
                  // collected the loop still stops at 2.
                  if (has) {
                        crtIdxCP = 0;
                        while (crtIdxCP < num - 1) {
                              if (mission.AllCheckpoints[crtIdxCP].IsCollected == 0)
                                    break;
                              ++crtIdxCP;
                        }
                        
                        PrevCrtPointBttn.isEnabled = crtIdxCP > 0;
                        NextCrtPointBttn.isEnabled = crtIdxCP < num - 1;
                  } else {
                        crtIdxCP = -1;
                        PrevCrtPointBttn.isEnabled = false;
                        NextCrtPointBttn.isEnabled = false;
                  }
            } else {
                  // With num 0 the clamp range is -1..-1, so the selection becomes -1 and the
                  // highlight is removed.
                  crtIdxCP = Mathf.Clamp(crtIdxCP, -1, num - 1);
                  PrevCrtPointBttn.isEnabled = (crtIdxCP > 0);
                  NextCrtPointBttn.isEnabled = (crtIdxCP < num - 1);
            }
            
            CrtPointLabel.enabled = has;
            if (has)
                  CrtPointLabel.text = string.Format("{0} / {1}", crtIdxCP + 1, num);
            MoveCrtPointInfoLabel.enabled = has;
            
            // Must come after the index is settled, because a negative index removes the
            // highlight.
            Map.RefreshCrtCPHighlight(crtIdxCP);
      }
      
      // common paning
      
      void OnPaning(AxSimpleDrag.DragData dragData) {
            // A brief tap places the item for the current mode; a reset gesture restores zoom and
            // pan; a normal drag pans; a pinch zooms by the ratio DeltaY/DeltaX around the pinch
            // offset.
            if (dragData.Flag == AxSimpleDrag.DragFlag.EndedBrief) {
                  if (setItem == 1) {
                        Map.RefreshMarker(true, dragData.OffsetX, dragData.OffsetY);
                        RemMarkerBttn.isEnabled = true;
                        FocusMarkerBttn.isEnabled = true;
                        
                        Useful.PlayClickButtonSound();
                  } else if (setItem == 2) {
                        // The remove button is enabled only when a runway threshold was found near
                        // the tap.
                        if (Map.RefreshLanding(true, dragData.OffsetX, dragData.OffsetY)) {
                              RemLndgRunwayBttn.isEnabled = true;
                              Useful.PlayClickButtonSound();
                        } else
                              RemLndgRunwayBttn.isEnabled = false;
                  } else if (setItem == 3) {
                        // The new checkpoint is inserted just after the selected one and becomes
                        // the selection when placement passes the 250 m spacing rule.
                        if (Map.RefreshCP(crtIdxCP+1, 1, dragData.OffsetX, dragData.OffsetY)) {
                              ++crtIdxCP;
                              RefreshCrtPointElements();
                              
                              Useful.PlayClickButtonSound();
                        }
                  }
            } else if (dragData.Flag == AxSimpleDrag.DragFlag.EndedReset)
                  Map.ResetScalePos();
            else if (dragData.Flag == AxSimpleDrag.DragFlag.Normal)
                  Map.MoveWith(dragData.DeltaX, dragData.DeltaY);
            else if (dragData.Flag == AxSimpleDrag.DragFlag.Pinch)
                  Map.ZoomBy(dragData.OffsetX, dragData.OffsetY, dragData.DeltaY/dragData.DeltaX,
                                                                 MinZoom, MaxZoom);
      }
}
