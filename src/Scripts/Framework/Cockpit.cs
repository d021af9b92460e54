using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Represents a personalized cockpit of the player's vehicle (the jetplane or helicopter),
/// containing various screens.
/// </summary>
public abstract class Cockpit : ExplicitInitBehaviour {

	#region nested types

	/// <summary>
	/// Type of pivot the current view HUD is attached to.
	/// </summary>
	public enum HUDPivot { None = 0, Captain = 1, Copilot = 2, OtherInterior = 3, Outside = 4 }

	public enum LeverMotion { AngularX, LinearZ }

	/// <summary>
	/// Defines a preset of the various cockpit screens applied to the slots of the current vehicle,
	/// depending from the current HUD pivot type.
	/// </summary>
	[Serializable]
	public sealed class ScreensPreset {
		/// <summary>
		/// Which type of pivot is attached to.
		/// </summary>
		public HUDPivot PivotType;
		/// <summary>
		/// For each screen slot, contains the index pointing to the prefab name to use.
		/// </summary>
		public int[] Indices;

		public bool InUse;
	}

	/// <summary>
	/// Defines a screen slot at one empty Transform representing a typical screen size.
	/// </summary>
	[Serializable]
	public sealed class SlotCockpitScreen {
		/// <summary>
		/// Pointer to a Transform anchored in the cockpit at the desired position and orientation for this screen.
		/// </summary>
		public Transform Pivot;
		/// <summary>
		/// Index to the prefab name allocated for this slot, or -1 if no screen.
		/// </summary>
		private int crtIndexPrefab ;

		/// <summary>
		/// Creates a screen of the optional prefab name indicated; if index is below 0, then the screen is removed.
		/// </summary>
		public void CreateScreen(PhysSystem physSystem, int indexPrefab, string[] screensPrefabsNames) {
			// if index is below 0, then the screen is removed (if exists)
			if (indexPrefab < 0) {
				DestroyScreen();
				return;
			}

			if (Pivot.childCount > 0) {
				// if we already have a screen of the same type, leave it as it is
				if (crtIndexPrefab == indexPrefab)
					return;
				// otherwise remove the current one and create a new one
				DestroyScreen();
			}
			// instantiate the new screen as a child of this Pivot
			crtIndexPrefab = indexPrefab;
			ScreenCockpit.CreateScreen(screensPrefabsNames[indexPrefab], Pivot, physSystem);
		}

		/// <summary>
		/// Removes any screen attached to this slot's pivot.
		/// </summary>
		public void DestroyScreen() {
			if (Pivot.childCount > 0) {
				var screen = Pivot.GetChild(0);
				UnityEngine.GameObject.Destroy(screen.gameObject);
				crtIndexPrefab = -1;
			}
		}
	} // end of SlotCockpitScreen


	/// <summary>
	/// Defines a slot for HUD canvas held on a hinged support (ex. for jetplanes).
	/// </summary>
	[Serializable]
	public sealed class SlotHUD {
		#region fields

		public HUDPivot TypePivot;
		/// <summary>
		/// Pointer to the parent Transform of the hinged support for the canvas, with main plane oriented horizontally.
		/// </summary>
		public Transform Pivot;
		/// <summary>
		/// The angle, on X-axis, of the deployed support over the reference, usually 0.
		/// </summary>
		[HideInInspector]
		public float DeployedAngleX;
		/// <summary>
		/// The angle, on X-axis, of the folded support over the reference.
		/// </summary>
		public float RetractedAngleX;
		[HideInInspector]
		public int CrtState; // negative: transitioning, 1: deployed, 0: retracted successively

		/// <summary>
		/// Current angle for HUD support on X-axis (=pitch).
		/// </summary>
		private float crtAngleX;
		#endregion fields


		#region properties

		/// <summary>
		/// Gets or sets whether this HUD is deployed and ready to use.
		/// </summary>
		public bool IsDeployed {
			get { return CrtState == 1; }
			set {
				if (value)
					CrtState = 1;
				else
					CrtState = (CrtState == 1)? -1: -2;
			}
		}
		/// <summary>
		/// Gets whether this HUD is transitioning to deployment or retraction.
		/// </summary>
		public bool IsTransitioning { get { return CrtState < 0; } }

		#endregion properties

		#region methods

		/// <summary>
		/// Initializes the HUD in deployed state.
		/// </summary>
		public void Init() {
			CrtState = 1;
			crtAngleX = Pivot.parent.localEulerAngles.x;
			// update with the current cockpit rotation on X
			DeployedAngleX = crtAngleX;
		}

		/// <summary>
		/// Updates the deployment or retraction transition of the HUD support with the indicated delta angle, if any.
		/// </summary>
		/// <param name="deltaAngle">the maximum angle change for this step.</param>
		/// <returns>whether the HUD has just become deployed.</returns>
		public bool UpdateDeployRetract(float deltaAngle) {
			if (CrtState >= 0)	// we aren't in transition
				return false;

			// determine target angle based on state
			float targetAngleX = (CrtState == -1) ? RetractedAngleX : DeployedAngleX;
			crtAngleX = Mathf.MoveTowardsAngle(crtAngleX, targetAngleX, deltaAngle);

			Pivot.parent.localEulerAngles = new Vector3(crtAngleX, 0, 0);

			if (Mathf.Approximately(crtAngleX, targetAngleX)) {
				if (targetAngleX == DeployedAngleX) {
					// equal to the deployed pitch, we can use it
					CrtState = 1;
					return true;
				}
				// equal to the retracted pitch
				CrtState = 0;
			}

			return false;
		}

		/// <summary>
		/// Triggers the toggle of the HUD angle deployment/retraction, properly setting its state (in/out of transition).
		/// </summary>
		public void Toggle() {
			if (CrtState >= 0)
				CrtState -= 2;
		}
		#endregion methods
	} // end of SlotHUD

	#endregion nested types


	#region fields

	[Space(8)]
	public Transform CockpitTransform;
	public GameObject VariousButtons;

	public SlotCockpitScreen[] SlotsCockpitScreens;

	/// <summary>
	/// Pointers to all instantiable screen prefabs, naming after the main unit they keep track of.
	/// </summary>
	public string[] ScreensPrefabsNames;

	/// <summary>
	/// Pointer to the prefab name allocated to a screen template used to display the 3d view of damage.
	/// </summary>
	public string UIScreenDMGPrefabName;

	[Space(8)]
	/// <summary>
	/// Name of the vehicle preparation parameter preset used to represent ScreensPreset instances actually used by the vehicle prefab.
	/// </summary>
	public string NamePrepPrmsUseScrPresets = "C-400";

	protected bool isInside;
	/// <summary>
	/// Tells what pivot is active, depending from current HUD.
	/// </summary>
	protected HUDPivot crtPivotType;
	protected PhysSystem physSystem;
	protected FuelSystem fuelSystem;
	#endregion fields

	protected Cockpit() { }


	#region properties

	public bool IsInside { get { return isInside; } }
	public virtual bool HasHUD { get { return false; } }
	public virtual int HUDCrtState { get { return 0; } }

	#endregion properties

	#region methods

	public override void ExplicitInit() {
		physSystem = GetComponent<PhysSystem>();
		fuelSystem = GetComponent<FuelSystem>();
	}

	/// <summary>
	/// Applies the current screens' preset for the indicated HUD pivot.
	/// If next is true, it gets the next preset, otherwise the current preset.
	/// </summary>
	public void UseScreensPreset(bool next = false) {
		ScreensPreset preset = null;
		// no screens preset to use if no HUD or outside view is requested
		if (crtPivotType != HUDPivot.None && crtPivotType != HUDPivot.Outside) {
			// search the prepration params
			MissionsManager.VehiclePrepPrms vehiclePresetPrms = Useful.UseMissionsMng.FindVehiclePrep(NamePrepPrmsUseScrPresets);
			if (vehiclePresetPrms != null) {
				// search the involved screens' preset
				preset = vehiclePresetPrms.GetCockpitScreenPreset(crtPivotType, next);
			}
		}

		if (preset != null) {
			// create the indicated screen prefabs over slots, or destroy any subsumed
			for (int i = 0; i < SlotsCockpitScreens.Length; ++i)
				SlotsCockpitScreens[i].CreateScreen(physSystem, preset.Indices[i], ScreensPrefabsNames);
		} else {
			// destroy any screens
			foreach (var cockpitScreen in SlotsCockpitScreens)
				cockpitScreen.DestroyScreen();
		}
	}

	public void GetUsedScreensPreset(out int crt, out int total) {
		if (crtPivotType != HUDPivot.None && crtPivotType != HUDPivot.Outside) {
			// search the prepration params
			MissionsManager.VehiclePrepPrms vehiclePresetPrms = Useful.UseMissionsMng.FindVehiclePrep(NamePrepPrmsUseScrPresets);
			if (vehiclePresetPrms != null) {
				vehiclePresetPrms.GetUsedCockpitScreenPreset(crtPivotType, out crt, out total);
				return;
			}
		}
		crt = total = 0;
	}

	/// <summary>
	/// Triggers the effect of a change in the view HUD: updates this Cockpit current pivot member
	/// and the current cockpit screens accordingly.
	/// </summary>
	public virtual void SwitchHUDAndScreens(HUDPivot pivotType) {
		crtPivotType = pivotType;
		// update the screens preset accordingly
		UseScreensPreset();
	}

	/// <summary>
	/// Triggers the effect of view change from or to inside cockpit.
	/// </summary>
	/// <param name="inside">If set to <c>true</c> inside.</param>
	public virtual void PrepareForInsideView(bool inside) {
		isInside = inside;
	}

	/// <summary>
	/// Determines what to do during Update call in every concrete subclass.
	/// </summary>
	protected abstract void Update();

	/// <summary>
	/// Relays a 3d view of damage event to all screens supporting it.
	/// </summary>
	/// <param name="dmgData">the damage data to display.</param>
	private void OnViewDamageEffect(Damageable.DamageData dmgData) {
		// relay this event to all screens supporting the effect
		foreach (var slot in SlotsCockpitScreens) {
			var screenDMG = slot.Pivot.GetComponentInChildren<ScreenDMG>();
			if (screenDMG != null)
				screenDMG.SetViewOfDamage(dmgData);
		}
	}

	/// <summary>
	/// Triggers an action when the HUD is toggled; subclasses may override it.
	/// </summary>
	protected virtual void OnToggleHUD() { }
	#endregion methods
} // end of Cockpit
