/*
 * Points a camera pivot at a movable aim point and smooths its traverse, elevation and zoom.
 * SetCurrentAimMode picks a Mode by group, resets the follow cameras, seeds current and target
 * values from the mode's defaults and snaps the pivot into place. Each Update, while the follow
 * cameras stay in that group, SetCrtPivotAimZoom re-aims, clamps and eases the pivot and sets the
 * field of view, then RepositionAimPoint pushes the aim point ahead. Drag and zoom input only
 * change the targets, and a change of camera group ends the mode and drops its marker.
 */
using System;
using UnityEngine;

public class AimController : ExplicitInitBehaviour
{
	public enum AimType
	{
		Simple,
		MaintainDirection,
		MaintainPoint,
		MaintainObjectLock
	}

	[Serializable]
	public sealed class Mode
	{
		public CamPivot[] Pivots;
		public float MinTraverseAngle;
		public float MaxTraverseAngle;
		public float DefaultTraverseAngle;
		public float MinElevationAngle;
		public float MaxElevationAngle;
		public float DefaultElevationAngle;
		public float MaxMagnification;
		public float MinZoomRotFactor;
		public float MaxZoomRotFactor;
		public float DefaultZoomLevel;

		/// <summary>
		/// Needs at least one pivot; the mode's group is taken from the first.
		/// </summary>
		public CamPivot.Grouping Group
		{
		    get { return Pivots[0].Group; }
		}
		/// <summary>
		/// True when the span exceeds 359 degrees, e.g. -180 to 180; SetCrtPivotAimZoom then leaves
		/// traverse unclamped.
		/// </summary>
		public bool Is360
		{
			get { return MaxTraverseAngle - MinTraverseAngle > 359.0f; }
		}
	}

	[Space(5.0f)]
	public Mode[] Modes;
	[Space(5.0f)]
	public AimPoint AimPoint;
	public AimType AimMode = AimType.MaintainPoint;
	public float DistMaintainPoint = 10000.0f;
	public float ZoomRateMouse = 0.5f;

	protected Mode crtMode;
	protected CamViews views;
	protected FollowCams cams;
	protected MarkersDisplay markersDisplay;
	protected float crtZoomLevel;
	protected float nextZoomLevel;
	protected float crtTraverseAngle;
	protected float nextTraverseAngle;
	protected float crtElevationAngle;
	protected float nextElevationAngle;
	protected bool is360;


	public bool IsOn
	{
        get { return !(ReferenceEquals(crtMode, null)); }
	}

	public float NextZoomLevel
	{
		get { return nextZoomLevel; }
	}

	public float NextTraverseNormalized
	{
		get
		{
			if (!(ReferenceEquals(crtMode, null)))
			{
				// Maps the target into 0..1 over the mode's range, e.g. range -90..90 with target
				// 45 gives 0.75.
				return Mathf.InverseLerp(crtMode.MinTraverseAngle, crtMode.MaxTraverseAngle, nextTraverseAngle);
			}
			return 0.0f;
		}
	}

	public float NextElevationNormalized
	{
		get
		{
			if (!(ReferenceEquals(crtMode, null)))
			{
				return Mathf.InverseLerp(crtMode.MinElevationAngle, crtMode.MaxElevationAngle, nextElevationAngle);
			}
			return 0.0f;
		}
	}

	public override void ExplicitInit()
	{
		if (initialized)
		{
			return;
		}
		views = GetComponent<CamViews>();
		cams = Useful.UseFollowCams;
		// cams is only set here, and SetCurrentAimMode dereferences it, so this must run first.
		AimPoint.transform.parent = Useful.UseTempMissionTransform;
		initialized = true;
	}

	protected virtual void Start()
	{
		ExplicitInit();
	}

	protected virtual void OnDestroy()
	{
		RemoveAimPointMarkers();
	}

	public virtual void SetCurrentAimMode(CamPivot.Grouping modeGroup, MarkersDisplay markersDisplay)
	{
		FinishCurrentAimMode();
		// Array.Find returns the first mode of that group, or null, which leaves the controller
		// off.
		crtMode = Array.Find(Modes, delegate(Mode mode) { return mode.Group == modeGroup; });
		if (!(ReferenceEquals(crtMode, null)))
		{
			cams.ResetCamViews(views, crtMode.Pivots[0].Flavo, crtMode.Group);
			// Current and target start equal, so the first frames do not ease in from stale
			// values.
			crtTraverseAngle = nextTraverseAngle = crtMode.DefaultTraverseAngle;
			crtElevationAngle = nextElevationAngle = crtMode.DefaultElevationAngle;
			crtZoomLevel = nextZoomLevel = crtMode.DefaultZoomLevel;
			is360 = crtMode.Is360;
			SetCrtPivotAimZoom(reset: true);
			AddAimPointMarkers(markersDisplay);
		}
	}

	protected virtual void FinishCurrentAimMode()
	{
		RemoveAimPointMarkers();
		crtMode = null;
	}

	protected virtual void Update()
	{
		if (ReferenceEquals(crtMode, null))
		{
			return;
		}
		// Another camera group took over, so the marker is removed and nothing runs until a mode
		// is set again.
		if (cams.CrtCamGroup != crtMode.Group)
		{
			FinishCurrentAimMode();
		}
		else
		{
			SetCrtPivotAimZoom();
			RepositionAimPoint();
		}
	}

	protected virtual void SetCrtPivotAimZoom(bool reset = false)
	{
		CamPivot pivot = cams.CrtCamPivot;
		Transform aimTransf = AimPoint.transform;
		if (!reset)
		{
			Transform pivotTransf = pivot.transform;
			Transform parent = pivotTransf.parent;
			// Covers MaintainPoint and MaintainObjectLock. Subtracting the raised-camera offset
			// makes the camera, which sits at the raised position, look straight at the aim point.
			if (AimMode >= AimType.MaintainPoint)
			{
				Vector3 lookPos = aimTransf.position - (pivot.GetPositionWithDistHeight(false) - pivot.Position);
				pivotTransf.LookAt(lookPos, parent.up);
			}
			else
			{
				// Simple and MaintainDirection copy the aim point's direction instead of a
				// position.
				pivotTransf.rotation = Quaternion.LookRotation(aimTransf.forward, parent.up);
			}
			float traverseAngle = Useful.GetTraverseAngle(pivotTransf, parent);
			float elevationAngle = Useful.GetElevationAngle(pivotTransf, parent);
			if (!is360)
			{
				traverseAngle = Mathf.Clamp(traverseAngle, crtMode.MinTraverseAngle, crtMode.MaxTraverseAngle);
			}
			elevationAngle = Mathf.Clamp(elevationAngle, crtMode.MinElevationAngle, crtMode.MaxElevationAngle);
			// How far the measured angles drifted from those set last frame; that drift is carried
			// into the targets.
			float deltaTraverse = traverseAngle - crtTraverseAngle;
			float deltaElevation = elevationAngle - crtElevationAngle;
			if (!is360)
			{
				nextTraverseAngle = Mathf.Clamp(nextTraverseAngle + deltaTraverse, crtMode.MinTraverseAngle, crtMode.MaxTraverseAngle);
			}
			else
			{
				nextTraverseAngle += deltaTraverse;
			}
			nextElevationAngle = Mathf.Clamp(nextElevationAngle + deltaElevation, crtMode.MinElevationAngle, crtMode.MaxElevationAngle);
			// Frame-rate independent easing: 0.1 at 60 fps (deltaTime 1/60), about 0.19 at 30 fps.
			float lerpTime = 1.0f - Mathf.Pow(0.9f, Time.deltaTime * 60.0f);
			crtTraverseAngle = Mathf.Lerp(traverseAngle, nextTraverseAngle, lerpTime);
			crtElevationAngle = Mathf.Lerp(elevationAngle, nextElevationAngle, lerpTime);
			pivotTransf.localEulerAngles = new Vector3(-crtElevationAngle, crtTraverseAngle, 0.0f);
			if (!Useful.UseTouchControls)
			{
				float wheelInput = Input.GetAxis("Mouse ScrollWheel");
				nextZoomLevel = Mathf.Clamp01(nextZoomLevel + wheelInput * ZoomRateMouse);
			}
			crtZoomLevel = Mathf.Lerp(crtZoomLevel, nextZoomLevel, 0.1f);
			aimTransf.rotation = pivot.Rotation;
            // Aim point starts at the raised camera position; RepositionAimPoint moves it forward
            // in the same Update.
            aimTransf.position = pivot.GetPositionWithDistHeight(false);
		}
		else
		{
			pivot.transform.localEulerAngles = new Vector3(-crtElevationAngle, crtTraverseAngle, 0.0f);
			aimTransf.rotation = pivot.Rotation;
			// Snaps the pivot to the current angles and puts the aim point half a unit ahead.
			aimTransf.position = pivot.GetPositionWithDistHeight(false) + aimTransf.forward * 0.5f;
		}
		float fieldOfView = pivot.FieldOfView;
		// FOV is divided by a magnification eased by zoom squared: FOV 60, MaxMagnification 4,
		// zoom 0.5 gives 60 / 1.75 ≈ 34.3.
		cams.SetCamerasFOV(fieldOfView / Mathf.Lerp(1.0f, crtMode.MaxMagnification, crtZoomLevel * crtZoomLevel));
	}

	protected virtual void RepositionAimPoint()
	{
		Transform aimTransf = AimPoint.transform;
		float distAim = DistMaintainPoint;
		RaycastHit hitInfo;
		// Only MaintainPoint stops at the first environment hit; other modes always move the full
		// DistMaintainPoint.
		if (AimMode == AimType.MaintainPoint &&
			Physics.Raycast(aimTransf.position, aimTransf.forward, out hitInfo, distAim, Useful.MaskEnviro))
		{
			distAim = hitInfo.distance;
		}
		aimTransf.position += (aimTransf.forward * distAim);
	}

	protected virtual void AddAimPointMarkers(MarkersDisplay markersDisplay)
	{
		// Kept so RemoveAimPointMarkers unregisters from the same display.
		this.markersDisplay = markersDisplay;
		AimPoint.AddMarker(markersDisplay);
	}

	protected virtual void RemoveAimPointMarkers()
	{
		AimPoint.RemMarker(markersDisplay);
	}

	private void OnPaning(AxSimpleDrag.DragData dragData)
	{
		if (crtMode != null)
		{
			if (dragData.Flag == AxSimpleDrag.DragFlag.Normal)
			{
				// Sensitivity scales with zoom squared. Traverse is clamped here even in 360
				// modes.
				float zoomFactor = Mathf.Lerp(crtMode.MinZoomRotFactor, crtMode.MaxZoomRotFactor, crtZoomLevel * crtZoomLevel);
				nextTraverseAngle = Mathf.Clamp(nextTraverseAngle + zoomFactor * dragData.DeltaX, crtMode.MinTraverseAngle, crtMode.MaxTraverseAngle);
				nextElevationAngle = Mathf.Clamp(nextElevationAngle + zoomFactor * dragData.DeltaY, crtMode.MinElevationAngle, crtMode.MaxElevationAngle);
			}
			else if (dragData.Flag == AxSimpleDrag.DragFlag.EndedReset)
			{
				// Only the targets reset; the pivot eases back over the next frames.
				nextTraverseAngle = crtMode.DefaultTraverseAngle;
				nextElevationAngle = crtMode.DefaultElevationAngle;
			}
		}
	}

	private void ReceiveZoomCamInput(Vector2 input)
	{
		// Zoom target taken straight from input.y, unclamped.
		nextZoomLevel = input.y;
	}
}
