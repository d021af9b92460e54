/*
 * Drives aiming and firing for an aircraft with several turrets across two aim modes, chosen
 * through SetCurrentAimMode. In the AirGunship mode the aircraft is held in a fixed roll and a
 * raycast places the shared aim point. Each turret then gets a marker where its barrel line passes
 * that point, and a hit point can become an orbit pivot handed to the AI input. In the AirWeapon
 * mode the nested GunForwardTransition first swings a turret into a forward pose through a state
 * machine of turret rotation and an animation clip. Only once it reports Forward does the forward
 * turret aim and fire, and Update drives both modes every frame after ExplicitInit has run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public sealed class GunshipFireCtrl : AimController
{
	/// <summary>
	/// Wraps one gun so that WeaponsData holds each gun once, even when several turrets share it.
	/// </summary>
	public sealed class WeaponData
	{
		public Gun Gun;

		public WeaponData(Gun gun)
		{ this.Gun = gun; }
	}

	[Serializable]
	public sealed class GunForwardTransition
	{
		public Turret TurretNormal;
		public Turret TurretForward;

		[Space(5f)] 
		public float ToForwardTraverseAngle = 0f;
		public float ToForwardElevationAngle = 0f;

		[Space(5f)] 
		public float ToNormalTraverseAngle = 0f;
		public float ToNormalElevationAngle = 0f;

		[Space(5f)] 
		public string AnimClip;
		public int AnimLayer;

		[Space(5f)] 
		public float SwapMeshCurvesAtTraverseAngle = 0f; // For better performance

		public GunTransitionState State {get; private set;}

		private Animation ownAnimation;
		private AnimationState animState;

		public void Init(Animation ownAnimation)
		{
			if(!string.IsNullOrEmpty(this.AnimClip))
			{
				this.ownAnimation = ownAnimation;
				this.animState = ownAnimation[this.AnimClip];

				this.animState.layer = this.AnimLayer;
			}
			
			// The forward turret starts out aimed wherever the normal turret is aimed.
			this.TurretForward.CrtTarget = this.TurretNormal.CrtTarget;
		}

		/// <summary>
		/// A request in the direction already running or reached is ignored. Reversing while the
		/// clip plays sends the state to the animation step, so the clip turns round from its
		/// current time. Reversing before the clip has started stops it and sets the wait phase, so
		/// the next UpdateTransition finds it stopped and settles on Forward or Normal at once.
		/// </summary>
		public void StartTransition(bool toForward)
		{
			if(toForward)
			{
				// States 1 to 4 are Forward and the three steps leading to it; this check relies
				// on the enum order.
				if(this.State >= GunTransitionState.Forward && this.State <= GunTransitionState.ToForward)
				{ return; }

				if(this.State == GunTransitionState.Normal)
				{ this.State = GunTransitionState.PrepAnglesToForward; }
				else if(this.State == GunTransitionState.ToNormal)
				{ this.State = GunTransitionState.PrepAnimToForward; }
				else
				{
					this.ownAnimation.Stop(this.AnimClip);
					this.State = GunTransitionState.ToForward;
				}
			}
			else
			{
				// States 5 to 7 are the steps leading to Normal.
				if(this.State == GunTransitionState.Normal || this.State >= GunTransitionState.PrepAnglesToNormal)
				{ return; }

				if(this.State == GunTransitionState.Forward)
				{ this.State = GunTransitionState.PrepAnglesToNormal; }
				else if(this.State == GunTransitionState.ToForward)
				{ this.State = GunTransitionState.PrepAnimToNormal; }
				else
				{
					this.ownAnimation.Stop(this.AnimClip);
					this.State = GunTransitionState.ToNormal;
				}
			}
		}

		/// <summary>
		/// Advances at most one phase per call, with dt used for turret rotation. In Forward the
		/// wait branch runs but leaves the state unchanged.
		/// </summary>
		public void UpdateTransition(float dt)
		{
			if(this.State <= GunTransitionState.Normal)
			{ return; }
			
			if(this.State <= GunTransitionState.ToForward)
			{
				if(this.State == GunTransitionState.PrepAnglesToForward)
				{
					// RotateTurretToward returning true means the angles are reached, which moves
					// the state on to starting the clip.
					if(this.TurretNormal.RotateTurretToward(this.ToForwardTraverseAngle, this.ToForwardElevationAngle, dt))
					{ this.State = GunTransitionState.PrepAnimToForward; }
				}
				else if(this.State == GunTransitionState.PrepAnimToForward)
				{
					float crtTime = this.animState.time;
					this.animState.speed = 1f; // Should go forwards
					// This lets a clip that was turned round mid-play continue from the same frame
					// instead of restarting.
					this.animState.time = crtTime; // Ensure animState.time is not modified
					this.ownAnimation.Play(this.AnimClip);
					this.State = GunTransitionState.ToForward;
				}
				else
				{
					if(this.ownAnimation.IsPlaying(this.AnimClip) == false)
					{ this.State = GunTransitionState.Forward; }
					else if(this.TurretForward.MeshAmmoCurve == null && this.TurretNormal.CrtTraverseAngle >= this.SwapMeshCurvesAtTraverseAngle)
					{
						this.TurretForward.MeshAmmoCurve = this.TurretNormal.MeshAmmoCurve;
						this.TurretNormal.MeshAmmoCurve = null;
					}
				}
			}
			else
			{
				if(this.State == GunTransitionState.PrepAnglesToNormal)
				{
					if(this.TurretForward.RotateTurretToward(this.ToNormalTraverseAngle, this.ToNormalElevationAngle, dt))
					{ this.State = GunTransitionState.PrepAnimToNormal; }
				}
				else if(this.State == GunTransitionState.PrepAnimToNormal)
				{
					float crtTime = this.animState.time;
					this.animState.speed = -1f; // Should go backwards
					// A time of 0 would leave nothing to play backwards, so playback starts from
					// the clip's length; a mid-clip time left by a reversal is kept.
					this.animState.time = crtTime == 0f? this.animState.length : crtTime;
					this.ownAnimation.Play(this.AnimClip);
					this.State = GunTransitionState.ToNormal;
				}
				else
				{
					if(this.ownAnimation.IsPlaying(this.AnimClip) == false)
					{ this.State = GunTransitionState.Normal; }
					else if(this.TurretNormal.MeshAmmoCurve == null && this.TurretForward.CrtTraverseAngle <= this.SwapMeshCurvesAtTraverseAngle)
					{
						this.TurretNormal.MeshAmmoCurve = this.TurretForward.MeshAmmoCurve;
						this.TurretForward.MeshAmmoCurve = null;
					}
				}
			}
		}
	}

	/// <summary>
	/// The values are ordered so that range checks can tell direction: 2 to 4 lead to Forward and 5
	/// to 7 lead to Normal.
	/// </summary>
	public enum GunTransitionState
	{
		Normal,
		Forward,
		PrepAnglesToForward = 2,
		PrepAnimToForward,
		ToForward,
		PrepAnglesToNormal,
		PrepAnimToNormal,
		ToNormal
	}

	public bool IsInOrbit
	{ get { return this.currentOrbitPivotWC != null; } }

	public bool CanOrbit
	{ get { return this.possibleOrbitPivotWC != null; } }

	/// <summary>
	/// True for every preparing or animating state, 2 to 7.
	/// </summary>
	public bool IsGunFwdInTransition
	{ get { return this.GunFwdTransition.State > GunTransitionState.Forward; } }


	[Space(5f)] public Turret[] Turrets;
	public AimPoint[] TurretsAimPoints;
	public GunForwardTransition GunFwdTransition;

	[Space(5f)] public AimPoint OrbitMarker;
	public APOrbitParams OrbitParams;
	/// <summary>
	/// These objects are moved to the Ignore Raycast layer during the gunship aim raycast so that
	/// the ray does not stop on the aircraft itself.
	/// </summary>
	public GameObject[] IgnoreOwnColliders;

	public float RollAngleInOrbit = -24f;

	[Space(5f)]
	public float DistClearOwnColliders = 10f;

	[HideInInspector]
	public List<WeaponData> WeaponsData;
	private int crtWeaponIdx;

	private AircraftAIInput aiInput;
	private AmmoTargetsManager ammoTargetsMng;

	/// <summary>
	/// Both pivots are in world-container coordinates and are converted to world space only when
	/// handed to the AI input or the marker. currentOrbitPivotWC is set only by
	/// ReceiveSetOrbitInput and cleared by CancelOrbit.
	/// </summary>
	private Vector3? currentOrbitPivotWC;
	private Vector3? possibleOrbitPivotWC;

	/// <summary>
	/// The largest MaxRange among the guns, set in ExplicitInit and used as the length of both
	/// raycasts.
	/// </summary>
	private float maxRaycastDistance;


	public override void ExplicitInit()
	{
		if(this.initialized)
		{ return; }
		

		base.ExplicitInit();

		this.WeaponsData = new List<WeaponData>();
		foreach(Turret tr in this.Turrets)
		{
			foreach(Gun gun in tr.Guns)
			{
				// A gun mounted on more than one turret is added only once.
				if(this.WeaponsData.Find((wd) => wd.Gun == gun) != null)
				{ continue; }

				this.WeaponsData.Add(new WeaponData(gun));

				if(this.maxRaycastDistance < gun.MaxRange)
				{ this.maxRaycastDistance = gun.MaxRange; }
			}

			// Every turret aims at the shared AimPoint. GunFwdTransition.Init runs after this
			// loop, so when TurretNormal is in Turrets, the target it copies is already the aim
			// point.
			tr.CrtTarget = this.AimPoint.transform;
		}

		this.GunFwdTransition.Init(this.GetComponent<Animation>());

		this.aiInput = this.GetComponent<AircraftAIInput>();
		this.ammoTargetsMng = Useful.UseAmmoTargetsMng;

		this.OrbitMarker.transform.parent = Useful.UseTempMissionTransform;
		this.OrbitMarker.transform.localEulerAngles = Vector3.zero;
	}

	protected override void OnDestroy()
	{ base.OnDestroy(); } // No tenemos nada que liberar pero lo dejamos por convención de método virtual

	// ------------------------------------------------------------------------------- //

	public override void SetCurrentAimMode(CamPivot.Grouping modeGroup, MarkersDisplay markersDisplay)
	{
		base.SetCurrentAimMode(modeGroup, markersDisplay);
		if(this.crtMode == null)
		{ return; }

		// The gunship mode holds the aircraft in a fixed roll, while the weapon mode starts
		// swinging the gun forward, which Update then advances.
		if(this.crtMode.Group == CamPivot.Grouping.AirGunship)
		{ this.aiInput.ForceRollAngle = this.RollAngleInOrbit; }
		else if(this.crtMode.Group == CamPivot.Grouping.AirWeapon)
		{ this.GunFwdTransition.StartTransition(true); }
	}

	protected override void FinishCurrentAimMode()
	{
		if(this.crtMode != null)
		{
			if(this.crtMode.Group == CamPivot.Grouping.AirGunship)
			{
				this.WeaponsData[this.crtWeaponIdx].Gun.Shooting = false;
				this.aiInput.ForceRollAngle = 0f;
				this.CancelOrbit();
			}
			else if(this.crtMode.Group == CamPivot.Grouping.AirWeapon)
			{
				// Only settled angles are stored as the mode's defaults, so leaving the mode
				// mid-transition keeps the earlier defaults.
				if(this.IsGunFwdInTransition == false)
				{
					this.crtMode.DefaultElevationAngle = this.crtElevationAngle;
					this.crtMode.DefaultTraverseAngle = this.crtTraverseAngle;
				}
				this.GunFwdTransition.StartTransition(false);
				this.GunFwdTransition.TurretForward.CrtGun.Shooting = false;
			}
		}

		base.FinishCurrentAimMode();
	}

	// ------------------------------------------------------------------------------- //

	protected override void Update()
	{
		base.Update();

		// Solo estamos pensando el caso en el que nos pasan un valor
		if(this.crtMode == null)
		{
			// With no aim mode the transition back to Normal must still advance, so a gun swung
			// forward returns after its mode ends.
			if(this.GunFwdTransition.State != GunTransitionState.Normal)
			{ this.GunFwdTransition.UpdateTransition(Time.deltaTime); }

			return;
		}


		float dt = Time.deltaTime;
		if(this.crtMode.Group == CamPivot.Grouping.AirGunship)
		{
			if(Useful.UseTouchControls == false)
			{
				if(Input.GetButtonDown("NextWeapon"))
				{
					this.WeaponsData[this.crtWeaponIdx].Gun.Shooting = false;
					// Cycles through the weapons; with 3 weapons, index 2 wraps to 0. The old gun
					// is stopped first so it does not keep firing.
					this.crtWeaponIdx = (this.crtWeaponIdx+1) % this.WeaponsData.Count;
				}
				this.WeaponsData[this.crtWeaponIdx].Gun.Shooting = Input.GetAxis("Fire") != 0f;
			}
			

			// --------------------------------- //
			// Decide AimPoint position
			
			Transform aimPointTrans = this.AimPoint.transform;

			// Own colliders sit on layer 2 only for the raycast and return to the aircraft layer
			// right after it.
			foreach(GameObject go in this.IgnoreOwnColliders)
			{ go.layer = 2; } // Ignore Raycast

			RaycastHit hitInfo;
			float raycastDistance = this.maxRaycastDistance;
			// The ray starts DistClearOwnColliders ahead, so that distance is added back to
			// measure from the aim point. With no hit, the aim point moves the full maximum range.
			if(Physics.Raycast(aimPointTrans.position + (aimPointTrans.forward*this.DistClearOwnColliders), aimPointTrans.forward, out hitInfo, raycastDistance, this.ammoTargetsMng.HitLayersMask))
			{ raycastDistance = hitInfo.distance + this.DistClearOwnColliders; }

			foreach(GameObject go in this.IgnoreOwnColliders)
			{ go.layer = Useful.AircraftLayer; }

			aimPointTrans.position += aimPointTrans.forward * raycastDistance;
			Vector3 aimPointWC = aimPointTrans.position;


			// --------------------------------- //
			// Decide turrets rotations

			int startI = 0;
			// While the forward transition runs, turret index 0 is left out of the loop and is not
			// aimed here.
			if(this.GunFwdTransition.State != GunTransitionState.Normal)
			{
				startI = 1;
				this.GunFwdTransition.UpdateTransition(dt);
			}

			for(int i=startI; i<this.Turrets.Length; i++)
			{
				Turret turret = this.Turrets[i];
				turret.ExplicitUpdate();

				Vector3 cannonPos = turret.Barrel.position + turret.OwnSpeedOffset;
				Vector3 cannonFwd = turret.Barrel.forward;
				// Projects the aim point onto the barrel line, so the marker shows where this
				// barrel points at that depth. A barrel at the origin facing +Z with the aim point
				// at (3,0,10) puts the marker at (0,0,10).
				float distToAimPointForwardVector = Vector3.Dot(cannonFwd, aimPointWC - cannonPos);
				this.TurretsAimPoints[i].transform.position = cannonPos + (cannonFwd*distToAimPointForwardVector);
			}
			
			// Only a ray that hit something gives an orbit pivot, which is stored in
			// world-container coordinates.
			this.possibleOrbitPivotWC = (raycastDistance >= this.maxRaycastDistance)? null : (Vector3?)Useful.UseWorldContainer.ConvertToWorldCont(aimPointWC);
		}
		else if(this.crtMode.Group == CamPivot.Grouping.AirWeapon)
		{
			// Aiming and firing wait until the gun has fully reached Forward.
			if(this.GunFwdTransition.State != GunTransitionState.Forward)
			{ this.GunFwdTransition.UpdateTransition(dt); return; }

			Turret turret = this.GunFwdTransition.TurretForward;
			if(Useful.UseTouchControls == false)
			{ turret.CrtGun.Shooting = Input.GetAxis("Fire") != 0f; }


			// --------------------------------- //
			// Decie AimPoint position
			
			Transform aimPointTrans = this.AimPoint.transform;

			RaycastHit hitInfo;
			float raycastDistance = this.maxRaycastDistance;
			// Unlike in the gunship mode, this ray starts at the aim point itself, with no
			// clearance offset.
			if(Physics.Raycast(aimPointTrans.position, aimPointTrans.forward, out hitInfo, raycastDistance, this.ammoTargetsMng.HitLayersMask))
			{ raycastDistance = hitInfo.distance; }

			aimPointTrans.position += aimPointTrans.forward * raycastDistance;


			// --------------------------------- //
			// Decide turret rotation

			turret.ExplicitUpdate();
			Vector3 cannonPos = turret.Barrel.position + turret.OwnSpeedOffset;
			Vector3 cannonFwd = turret.Barrel.forward;
			float distToAimPointForwardVector = Vector3.Dot(cannonFwd, aimPointTrans.position - cannonPos);
			this.TurretsAimPoints[0].transform.position = cannonPos + (cannonFwd*distToAimPointForwardVector);
		}
	}

	protected override void SetCrtPivotAimZoom(bool reset = false)
	{
		if(this.crtMode.Group != CamPivot.Grouping.AirWeapon)
		{
			base.SetCrtPivotAimZoom(reset);
			return;
		}


		// Gives frame-rate independent smoothing: 0.1 of the remaining gap per frame at 60 fps,
		// and 0.19 at 30 fps (1 - 0.9^2).
		float lerpT = 1f - Mathf.Pow(0.9f, Time.deltaTime*60f);
		this.crtTraverseAngle = Mathf.Lerp(this.crtTraverseAngle, this.nextTraverseAngle, lerpT);
		this.crtElevationAngle = Mathf.Lerp(this.crtElevationAngle, this.nextElevationAngle, lerpT);

		// Elevation is negated because a positive X rotation in Unity pitches the forward axis
		// downward.
		Vector3 localEulerOrientation = new Vector3(-this.crtElevationAngle, this.crtTraverseAngle, 0f);
		CamPivot crtCamPivot = this.cams.CrtCamPivot;
		if(crtCamPivot.Flavo == CamPivot.Flavour.Weapon_Near)
		{
			crtCamPivot.transform.localEulerAngles = localEulerOrientation;

			this.AimPoint.transform.rotation = crtCamPivot.Rotation;
			this.AimPoint.transform.position = crtCamPivot.GetPositionWithDistHeight();
		}
		else
		{
			if(crtCamPivot.Flavo == CamPivot.Flavour.Weapon_Top)
			{
				// En estas vistas también giramos el árbol junto con el cañon
				Useful.ChangeTransformLocalEulers(crtCamPivot.transform, Useful.ElemName.Y, this.crtTraverseAngle*0.5f);
			}

			// The other views orient the aim point from the aircraft's rotation plus the smoothed
			// angles, and place it at the pivot.
			this.AimPoint.transform.rotation = this.transform.rotation * Quaternion.Euler(localEulerOrientation);
			this.AimPoint.transform.position = crtCamPivot.Position;
		}
	}

	protected override void AddAimPointMarkers(MarkersDisplay markersDisplay)
	{
		if(this.crtMode.Group == CamPivot.Grouping.AirGunship)
		{
			base.AddAimPointMarkers(markersDisplay);
			foreach(AimPoint marker in this.TurretsAimPoints)
			{ marker.AddMarker(markersDisplay); }
		}
		else if(this.crtMode.Group == CamPivot.Grouping.AirWeapon)
		{
			// The weapon mode skips the base call, so the display is stored here; later marker
			// removal and the orbit marker need it.
			this.markersDisplay = markersDisplay;
			this.TurretsAimPoints[0].AddMarker(markersDisplay);
		}
	}

	protected override void RemoveAimPointMarkers()
	{
		// Removes every turret marker and the orbit marker, whichever mode added them.
		base.RemoveAimPointMarkers();
		foreach(AimPoint marker in this.TurretsAimPoints)
		{ marker.RemMarker(this.markersDisplay); }

		this.OrbitMarker.RemMarker(this.markersDisplay);
	}

	// ------------------------------------------------------------------------------- //

	private void ReceiveFire01Input(GameObject buttonObject)
	{ this.ReceiveFireInput(0, buttonObject); }

	private void ReceiveFire02Input(GameObject buttonObject)
	{ this.ReceiveFireInput(1, buttonObject); }

	private void ReceiveFire03Input(GameObject buttonObject)
	{ this.ReceiveFireInput(2, buttonObject); }

	/// <summary>
	/// idxInput picks a WeaponsData entry. A press starts firing, any other recorded trigger stops
	/// it, and Unknown is ignored.
	/// </summary>
	private void ReceiveFireInput(int idxInput, GameObject buttonObject)
	{
		UIButtonMessage.Trigger lastOperation = UIButtonMessage.LatestRecordedOperation.GetLastOperation(buttonObject);
		if(lastOperation != UIButtonMessage.Trigger.Unknown)
		{ this.WeaponsData[idxInput].Gun.Shooting = lastOperation == UIButtonMessage.Trigger.OnPress; }
	}

	private void ReceiveFwdGunAimInput(Vector2 input)
	{
		if(this.crtMode == null || this.crtMode.Group != CamPivot.Grouping.AirWeapon)
		{ return; }

		if(this.IsGunFwdInTransition)
		{ return; }
		
		// Mathf.Lerp clamps its factor to 0..1, so an input.x of -1 gives MinTraverseAngle, -0.5
		// gives the midpoint, and 0 or more gives MaxTraverseAngle. Elevation maps input.y the
		// same way.
		this.nextTraverseAngle = Mathf.Lerp(this.crtMode.MinTraverseAngle, this.crtMode.MaxTraverseAngle, input.x+1f);
		this.nextElevationAngle = Mathf.Lerp(this.crtMode.MinElevationAngle, this.crtMode.MaxElevationAngle, input.y+1f);
	}

	private void ReceiveSetLinearInput()
	{
		if(this.IsInOrbit == true)
		{
			this.CancelOrbit();
			Useful.PlayClickButtonSound();
		}
	}

	private void ReceiveSetOrbitInput()
	{
		if(this.CanOrbit == true)
		{
			// The stored pivot is in world-container coordinates and is converted to world space
			// for the AI path and the marker.
			Vector3 newOrbitPivotWC = this.possibleOrbitPivotWC.Value;
			this.currentOrbitPivotWC = newOrbitPivotWC;
			newOrbitPivotWC = Useful.UseWorldContainer.ConvertToWorldSpace(newOrbitPivotWC);
			this.aiInput.SetOrbitPath(newOrbitPivotWC, this.OrbitParams);

			this.OrbitMarker.transform.position = newOrbitPivotWC;
			this.OrbitMarker.AddMarker(this.markersDisplay);

			Useful.PlayClickButtonSound();
		}
	}

	/// <summary>
	/// Clears the pivot, hides the marker and gives the AI input a null path.
	/// </summary>
	private void CancelOrbit()
	{
		this.currentOrbitPivotWC = null;
		this.OrbitMarker.RemMarker(this.markersDisplay);
		this.aiInput.SetNewPath(null);
	}
}
