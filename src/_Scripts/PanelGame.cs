/*
 * Base in-game HUD panel that connects a mission's controllables to a set of UI modules, the
 * camera rig and the warning, marker and message displays. OneTimeInit must run first: it
 * registers the panel, takes the shared follow cams, caches the typed modules and places the side
 * anchors. LinkToMission then calls LinkToControllable, which sets control states on the
 * controllables and passes either the physics system or a chosen mechanism component to every
 * module. While a mission is linked, Update refreshes the modules and the FPS label. Camera views
 * are remembered per system type in two stored flavours, one for vehicles and one for everything
 * else, and the controllable's state is saved when gameplay is paused so it can be restored.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;


public abstract class PanelGame : MenuBase
{
	/// <summary>
	/// EnableDisableGameUI depends on this order: the two end modes are found by comparing with
	/// EndFailure, and CutScene, which comes after them, hides both the sub panel and the end
	/// container.
	/// </summary>
	public enum UIMode
	{
		Play,
		EndSuccess,
		EndFailure,
		CutScene,
	}


	/// <summary>
	/// SetCurrentUIMechanism only ever raises CrtUIMechanism, so these numeric values rank the
	/// mechanisms; aircraft, vehicle and person groups start at 1, 11 and 21.
	/// </summary>
	public enum UIMechanism
	{
		None,

		AircraftPilot = 1,
		AircraftAutoPilot,
		AircraftSearchCam,
		AircraftAimWeapons,

		VehicleDrive = 11,

		PersonControl = 21,
	}


	public enum UIBlocksConfig
	{
		Full = 0,
		AircraftExclusiveAI,
		AircraftCargo,
	}


	/// <summary>
	/// Each value is used as an index into the UIBlocks array, so the array's order in the
	/// inspector has to follow these numbers.
	/// </summary>
	public enum UIBlock
	{
		// NOTE! Update array at the end of Config.cs when adding/removing items.

		RollPitch = 0,
		Yaw,
		Throttle,
		Brakes,
		AutoBrakes,
		Reverse,
		LandingGear,
		FlapsOrVTOL,

		Cams,
		Info,
		MiscItems,

		PaningArea,

		AuxBrakes,
		MultiDrawer,
		FuelBlock,

		Move,
		Rotate,
		InteractItems,

		Reserved5,
		Reserved6,
		Reserved7,
		Reserved8,

		VehicleThrottle,
		TransferCargo,

		_Switch_ = 255,
	}


	/// <summary>
	/// Seconds between FPS recalculations; 0.25 gives about four updates of the value per second.
	/// </summary>
	const float DefaultFPSRateInverted = 0.25f;


	public bool ShowMobileControls;
	public bool TestingWithKeysInput;

	[Space(5)]
	public UIPanel OwnUIPanel;
	public UIRoot Root;

	[Space(5)]
	public ModuleGameUI[] Modules;

	[Space(5)]
	public WarningsDisplay WarnDisplay;
	public MarkersDisplay MarkDisplay;
	public MessageDisplay MsgDisplay;

	public AxSimpleDrag PaningArea;

	[Space(5)]
	public GameObject SubPanel;
	public GameObject EndContainer;
	public UILabel FinishLabel;

	[Space(5)]
	public Transform AnchorLeft;
	public Transform AnchorRight;

	public Transform[] AnchoredBottomItems;

	[Space(5)]
	public Color ColorNormal;
	public Color ColorSelected;
	public Color ColorWarning;

	[Space(5)]
	public UILabel CamLabel;
	public UILabel FPSLabel;

	[Space(5)]
	public GameObject[] UIBlocks;

	[Space(5)]
	public UILabel DebugLabel;

	protected Mission mission;

	protected ControlStatus inputPrevState;

	protected FollowCams cams;
	protected CamPivot.Flavour storedCamFlavourAircraft;
	protected CamPivot.Flavour storedCamFlavourVehicle;

	/// <summary>
	/// The FPS counter state used by UpdateFPS: frames and real time are gathered until the
	/// interval passes.
	/// </summary>
	protected float updateRateInv = DefaultFPSRateInverted;
	protected int frameCount;
	protected float timePile;
	protected float fps;

	/// <summary>
	/// A new alpha is not applied when it is set; it waits for RefreshUIPanelsOpacity to be called
	/// with no parent.
	/// </summary>
	private float uiAlpha = 1f;
	private bool uiAlphaDirty;

	protected ModuleAircraftCtrlsUI moduleAircraftCtrls;
	protected ModuleAimCtrlsUI moduleAimCtrls;
	protected ModuleVehicleUI moduleVehicle;
	protected ModulePersonUI modulePerson;


	// ---- PROPERTIES ----

	// We use this exclusively for testing in-editor with the keys,
	// for a better experience of writing-instead-of-expected-flight-behaivior.
	public static float DisabledAlpha = 0.6f;


	public Mission Mission {
		get { return mission; }
	}

	public FollowCams Cams {
		get { return cams; }
	}

	public float UIAlpha {
		get { return uiAlpha; }
		set {
			uiAlpha = value;
			uiAlphaDirty = true;
		}
	}

	// The UI reflects the biggest control system available (independent of view cam or actually controlled asset)
	public UIMechanism CrtUIMechanism { get; protected set; }

	public ModuleVehicleUI ModuleVehicle {
		get { return moduleVehicle; }
	}

	/// <summary>
	/// Returns null when there is no aim module or when that module has no aim controller.
	/// </summary>
	public AimController InAimMode {
		get { return moduleAimCtrls != null ? moduleAimCtrls.AimCtrl : null; }
	}


	// ---- MAIN ----

	public virtual void OneTimeInit ()
	{
		// Only the vehicle flavour gets a starting value here; the aircraft flavour keeps its enum
		// default until SetStoredCamFlavour is called.
		Useful.UseGamePanel = this;
		cams = Useful.UseFollowCams;

		storedCamFlavourVehicle = CamPivot.Flavour.Forward_Floating;

		OneTimeAdjustAnchors();

		// Each module is initialized with this panel. The type checks run in a fixed order and
		// only the first match is used, so a later module of the same type replaces the one cached
		// before it.
		foreach (ModuleGameUI module in Modules) {
			module.OneTimeInit(this);
			if (module is ModuleAircraftCtrlsUI)
				moduleAircraftCtrls = module as ModuleAircraftCtrlsUI;
			else if (module is ModuleAimCtrlsUI)
				moduleAimCtrls = module as ModuleAimCtrlsUI;
			else if (module is ModuleVehicleUI)
				moduleVehicle = module as ModuleVehicleUI;
			else if (module is ModulePersonUI)
				modulePerson = module as ModulePersonUI;
		}
		WarnDisplay.OneTimeInit();
		MarkDisplay.OneTimeInit();
		MsgDisplay.OneTimeInit();
	}

	void OneTimeAdjustAnchors ()
	{
		float aspect = Useful.UseScreenAspect;
		// The half screen width in UI units is activeHeight * aspect / 2. For example, an
		// activeHeight of 720 at 16:9 gives 640, so the anchors sit at -640 and +640.
		float maxHalfWidth = Root.activeHeight * aspect * 0.5f;

		// Ultra wide aspect such as 2.38 - this starts to be like at the start
		// of portrait mode - element are overlapping.
		if (aspect > 2.1f) {
			// At an aspect of 2.38 with a height of 720, the half width is 856.8, which this
			// reduces to about 796.8, and the bottom items move up by 28.
			maxHalfWidth *= 0.93f;
			foreach (Transform t in AnchoredBottomItems) {
				Useful.ChangeTransformLocalPos(t, Useful.ElemName.Y,
					t.localPosition.y + 28f);
			}
		}

		Useful.ChangeTransformLocalPos(AnchorLeft, Useful.ElemName.X, -maxHalfWidth);
		Useful.ChangeTransformLocalPos(AnchorRight, Useful.ElemName.X, maxHalfWidth);
	}

	public override UICheckbox GetMenuCheckbox ()
	{
		return null;
	}


	public void EnableDisableGameUI (UIMode mode)
	{
		if (mode == UIMode.Play) {
			SubPanel.SetActive(true);
			EndContainer.SetActive(false);
			return;
		}

		SubPanel.SetActive(false);
		// Only EndSuccess and EndFailure pass this test here, because Play has already returned.
		if (mode <= UIMode.EndFailure) {
			EndContainer.SetActive(true);
			FinishLabel.color = mode == UIMode.EndSuccess ? ColorSelected : ColorWarning;
		} else {
			EndContainer.SetActive(false);
		}
	}


	// Enabling the first panel (which include most of the others), enables also the others
	// so we prefere the other option, of enabling the rest first, and at the end the first one.
	public void EnableDisableAircraftUI (ControlStatusUI stateUI)
	{
		// Only ControlStatusUI.Full shows the flight controls. The throttle thumb is reset only
		// when the throttle block goes from hidden to shown.
		bool fullState = stateUI == ControlStatusUI.Full;

		GameObject[] uiBlks = UIBlocks;
		GameObject _throttle = uiBlks[(int)UIBlock.Throttle];
		if (fullState && !_throttle.activeSelf)
			moduleAircraftCtrls.ResetThrottleThumbPos();

		// We usually cause the enabling of other elements here, and so the code changes remain here.
		_throttle.SetActive(fullState);
		uiBlks[(int)UIBlock.Yaw].SetActive(fullState);
		uiBlks[(int)UIBlock.Brakes].SetActive(fullState);
		uiBlks[(int)UIBlock.AutoBrakes].SetActive(fullState);
		uiBlks[(int)UIBlock.Reverse].SetActive(fullState);
		uiBlks[(int)UIBlock.LandingGear].SetActive(fullState);
		uiBlks[(int)UIBlock.FlapsOrVTOL].SetActive(fullState);
		uiBlks[(int)UIBlock.RollPitch].SetActive(fullState);

		uiBlks[(int)UIBlock.AuxBrakes].SetActive(fullState);
		uiBlks[(int)UIBlock.MultiDrawer].SetActive(fullState);


		// These elements are always available if an aircraft is in command.
		uiBlks[(int)UIBlock.FuelBlock].SetActive(true);
		uiBlks[(int)UIBlock.Info].SetActive(true);


		// ExclusiveAI keeps the cameras and hides the misc items, CargoCinematic does the reverse,
		// and every other state shows both.
		if (stateUI == ControlStatusUI.ExclusiveAI) {
			uiBlks[(int)UIBlock.Cams].SetActive(true);
			uiBlks[(int)UIBlock.MiscItems].SetActive(false);
		}
		else if (stateUI == ControlStatusUI.CargoCinematic) {
			uiBlks[(int)UIBlock.Cams].SetActive(false);
			uiBlks[(int)UIBlock.MiscItems].SetActive(true);
		}
		else {
			uiBlks[(int)UIBlock.Cams].SetActive(true);
			uiBlks[(int)UIBlock.MiscItems].SetActive(true);
		}
	}


	/// <summary>
	/// Disabling saves the controllable's state and sets Paused, or UISilent when in the main menu.
	/// Enabling restores the saved state, but a saved Paused becomes Active. With no mission, only
	/// the camera part runs.
	/// </summary>
	public void EnableDisableGameplay (bool enable, bool inMainMenu = false, bool adjustCamera = true)
	{
		if (mission != null) {
			if (enable) {
				RefreshUIPanelsOpacity();
			}

			Controllable crtConrollable = mission.CrtControllable;
			if (crtConrollable != null) {
				if (enable) {
					crtConrollable.State = (inputPrevState != ControlStatus.Paused 
						? inputPrevState : ControlStatus.Active);
				}
				else {
					inputPrevState = crtConrollable.State;
					crtConrollable.State = inMainMenu ? ControlStatus.UISilent : ControlStatus.Paused;
				}
			}

			foreach (ModuleGameUI module in Modules) {
				module.EnableDisableInput(enable, inMainMenu);
			}
		}

		if (adjustCamera) {
			// The camera pivot is changed only in the main menu or when the current pivot is
			// neither special nor inside. Enabling picks the stored flavour; disabling picks
			// Forward_Floating and starts auto-rotation.
			bool adjustSimpleCams = !cams.IsCrtPivotSpecial && !cams.IsCrtPivotInside;
			if (inMainMenu || adjustSimpleCams) {
				if (inMainMenu) {
					cams.ResetOutsideFOVParam();
				}

				cams.SelectCamPivot(
					enable ? GetStoredCamFlavour() : CamPivot.Flavour.Forward_Floating,
					inMainMenu, CamPivot.Grouping.Any);

				if (!enable) {
					cams.AutoRotateAroundTarget = true;
				}
			}
			// Auto-rotation is switched off on every enable, even when the pivot above was left as
			// it was.
			if (enable) {
				cams.AutoRotateAroundTarget = false;
				CamLabel.text = cams.CrtCamString;
			}
		}
	}

	/// <summary>
	/// Alpha is clamped to at least 0.002, so a UIAlpha of 0 applies as 0.002. Without a parent,
	/// the alpha is applied only when it is dirty, and the flag is then cleared. With a parent,
	/// every UIPanel found under it is set directly on each call, and the dirty flag is not
	/// touched.
	/// </summary>
	public void RefreshUIPanelsOpacity (Transform parent = null)
	{
		if (parent == null) {
			if (uiAlphaDirty) {
				OwnUIPanel.SetAlphaRecursive(Mathf.Max(0.002f, uiAlpha), true);
				uiAlphaDirty = false;
			}
		} else {
			// NOTE! It doesn't work on inactive panels.
			// Panels that remain inactive will have full alpha.
			float uiAlpha = Mathf.Max(0.002f, this.uiAlpha);
			var panels = parent.GetComponentsInChildren<UIPanel>(true);
			foreach (UIPanel panel in panels) {
				// Prefered to using SetAlphaRecursive as UIPanel are not supposed to be in hierarchies
				panel.alpha = uiAlpha;
			}
		}
	}

	public void LinkToMission (Mission mission)
	{
		// Passing -1 keeps the mission's current controllable. Modules get AfterLinkToMission only
		// when linking returns true, which does not happen for Menu or Viewer missions.
		if (mission != null) {
			this.mission = mission;
			if (LinkToControllable(-1) == true) {
				InitiateModesOnLinkToMission();
			}
		} else {
			this.mission = null;

			// Setting the saved state to Paused means the next enable makes the controllable
			// Active instead of bringing back a stale state.
			inputPrevState = ControlStatus.Paused;
			WarnDisplay.LinkToWarningsSource(null, true);
			MarkDisplay.RemoveAllMarkers();
			MsgDisplay.Clear();
			foreach (ModuleGameUI module in Modules) {
				module.LinkTo (null, true);
			}
		}
	}

	protected virtual void InitiateModesOnLinkToMission ()
	{
		foreach (ModuleGameUI module in Modules) {
			module.AfterLinkToMission();
		}
	}


	// A null mechanism type or an enum less than zero will select automatically
	// the installed system for the specified index.
	public bool LinkToControllable (int idxControllable, Type mechanismType = null)
	{
		// With a negative index, the current controllable stays. Otherwise the previous one loses
		// user input unless it is ExternalInput. With no mechanism type the new one becomes
		// Active, and if its State still reads ExternalInput after that, its UI is set to
		// ExclusiveAI. With a mechanism type it becomes ExternalInput, and the matching component,
		// or null if there is none, goes to the modules.
		CrtUIMechanism = UIMechanism.None;
		MonoBehaviour physSystemOrMechanism = null;

		Controllable controllable = mission.CrtControllable;
		if (idxControllable >= 0) {

			// Neutralize input for previous controllable
			if (controllable != null && controllable.State != ControlStatus.ExternalInput)
				controllable.State = ControlStatus.NoUserInput;

			controllable = mission.Controllables[idxControllable];

			if (mechanismType == null) {
				controllable.State = ControlStatus.Active;
				if (controllable.State == ControlStatus.ExternalInput)
					controllable.StateUI = ControlStatusUI.ExclusiveAI;
			}
			else
				controllable.State = ControlStatus.ExternalInput;

			mission.CrtControllable = controllable;
		}

		// Panning drags always go back to the camera rig here, replacing any receiver set by
		// ResetCamViewsAfterSpecialCameraSet.
		PaningArea.Receiver.ReceiverObject = cams.gameObject;

		if (controllable != null) {
			// Menu and Viewer missions only reset the camera views. The mission field is then
			// cleared, so Update stops, modules are not linked, and false is returned.
			if (mission.TypeOfMission == global::Mission.TypeGameplay.Menu
				|| mission.TypeOfMission == global::Mission.TypeGameplay.Viewer)
			{
				ResetCamViews(controllable, CamPivot.Flavour.Invalid, CamPivot.Grouping.Any);
				mission = null;
				return false;
			}

			if (mechanismType == null)
				physSystemOrMechanism = controllable.PhysSystem;
			else
				physSystemOrMechanism = controllable.GetComponent(mechanismType) as MonoBehaviour;
		}

		// When there is no controllable, every module is linked to null.
		foreach (ModuleGameUI module in Modules) {
			module.LinkTo (physSystemOrMechanism, false);
		}

		ResetOnLinkOrCamChanged ();

		return true;
	}


	public void SetCurrentUIMechanism (UIMechanism uiMechanism, bool useSpecialCamViews)
	{
		// A lower-ranked mechanism never replaces a higher one. LinkToControllable resets it to
		// None before linking.
		if (uiMechanism > CrtUIMechanism)
			CrtUIMechanism = uiMechanism;

		if (useSpecialCamViews == false) {
			// Without special views, the current controllable's camera views go back to its stored
			// flavour.
			ResetCamViews (mission.CrtControllable);
		}
	}


	/// <summary>
	/// Returns the first module in Modules order that is a T, or null when none is.
	/// </summary>
	public T GetModule<T> () where T : ModuleGameUI
	{
		foreach (ModuleGameUI module in Modules)
		{
			if (module is T)
				return module as T;
		}
		return null;
	}


	public void SetInteraction (PersonInteraction interaction, float sliderVal = -1f, params string[] labelsAndFunctions)
	{
		if (modulePerson != null) {
			modulePerson.SetInteraction(interaction, sliderVal, labelsAndFunctions);
		}
	}


	/// <summary>
	/// When there is no person module, both the distance and the id are -1.
	/// </summary>
	public int GetCrtInteractionItemId (out float dist)
	{
		if (modulePerson != null) {
			dist = modulePerson.CrtInteractItemDist;
			return modulePerson.CrtInteractItemUniqueId;
		}
		dist = -1f;
		return -1;
	}


	/// <summary>
	/// Finds the first controllable whose physics system is a T; null when none matches.
	/// </summary>
	public T FindControllablePhysSystem<T> () where T : MonoBehaviour
	{
		int idxControllable = mission.Controllables.FindByPredicate(c => c.PhysSystem is T);
		return idxControllable >= 0 ? mission.Controllables[idxControllable].PhysSystem as T : null;
	}


	/// <summary>
	/// A coroutine: it fades out, waits one frame and then switches. The flavour is stored only for
	/// mechanical systems. An aircraft whose AI autopilot is in use is linked through
	/// AircraftAIInput, which makes it ExternalInput. If no controllable owns the system, nothing
	/// is linked.
	/// </summary>
	public IEnumerator ChangeModeByPhysSystem (PhysSystem physSystem, CamPivot.Flavour camFlavour = CamPivot.Flavour.Invalid)
	{
		Useful.UseUIManager.FadeOut (false);
		yield return 0;

		if (camFlavour != CamPivot.Flavour.Invalid && physSystem.IsMechanical) {
			SetStoredCamFlavour (camFlavour, physSystem.TypeSystem);
		}

		for (int i = mission.Controllables.Count - 1; i >= 0; i--) {
			if (mission.Controllables[i].PhysSystem == physSystem)
			{
				Type mechanismType = null;
				if (physSystem.TypeSystem == PhysTypeSystem.Aircraft) {
					var aircraftAI = physSystem.GetComponent<AircraftAIInput>();
					if (aircraftAI != null && aircraftAI.AutoPilotModeInUse)
						mechanismType = typeof(AircraftAIInput);
				}

				ExecuteChangeModeByPhysSystem(i, mechanismType);
				break;
			}
		}
	}

	/// <summary>
	/// Subclasses override this to send the switch through their own UI instead of linking
	/// directly.
	/// </summary>
	protected virtual void ExecuteChangeModeByPhysSystem (int controllableIdx, Type mechanismType)
	{
		LinkToControllable(controllableIdx, mechanismType);
	}

	/// <summary>
	/// With no argument, the first controllable with PersonPhysics is used; if there is none,
	/// nothing happens.
	/// </summary>
	public void SwitchToInPerson (PersonPhysics personPhys = null)
	{
		if (personPhys == null)
			personPhys = FindControllablePhysSystem<PersonPhysics>();

		if (personPhys != null)
			StartCoroutine(ChangeModeByPhysSystem(personPhys, CamPivot.Flavour.Invalid));
	}


	protected virtual void Update ()
	{
		// Without a linked mission, modules and the FPS label are not updated.
		if (mission == null)
			return;

		if (!Useful.UseTouchControls) {
			if (Input.GetButtonDown("Camera"))
				OnNextCamera();
		}

		foreach (ModuleGameUI module in Modules) {
			module.UpdateUI();
		}

		UpdateFPS();
	}

	
	/// <summary>
	/// With the 0.25 s interval, 16 frames over 0.26 s give an fps of about 61.5, and the leftover
	/// 0.01 s counts toward the next window. The label is rewritten every frame, even between
	/// recalculations.
	/// </summary>
	protected void UpdateFPS ()
	{
		float dt = Useful.RealDT;

		frameCount++;
		timePile += dt;

		if (timePile > updateRateInv) {
			fps = frameCount /timePile;
			timePile -= updateRateInv;
			frameCount = 0;
		}

		FPSLabel.text = string.Format("{0:F0} FPS", fps);
	}


	public void ResetCamViews (Controllable crtControllable = null, 
		CamPivot.Flavour flavour = CamPivot.Flavour.Invalid, CamPivot.Grouping group = CamPivot.Grouping.Any)
	{
		// A null argument falls back to the mission's current controllable, so a mission must be
		// linked.
		if (crtControllable == null) {
			crtControllable = mission.CrtControllable;
		}

		CamViews camViews = crtControllable.GetComponent<CamViews>();
		if (camViews != null) {

			// Passing Invalid means that the current or last used flavour is used.
			if (flavour == CamPivot.Flavour.Invalid) {
				cams.ResetCamViews(camViews,
				                   GetStoredCamFlavour(crtControllable.PhysSystem.TypeSystem), CamPivot.Grouping.Any);
			} else {
				cams.ResetCamViews(camViews, flavour, group);
			}
		}
		CamLabel.text = cams.CrtCamString;
	}

	// Reset cam views handles two important cases: starting game which if default fly cam is set
	// could be out of rotation limits (set in CamRotater.cs) then when TAB is pressed could rotate unlimited.
	// Second case is when changing a controlled element - this should have not default but can still be wrong.
	// So we have other cases where we don't want to reset cam views. Things such as special cams:
	// for building control or missile camera are handled here.
	// We can check at specific case with CamPivot.IsSpecialCam or CamRotater.LimitRotation.
	public void ResetCamViewsAfterSpecialCameraSet (GameObject paningAreaReceiver = null)
	{
		// No views are reset here: only the camera label is refreshed, and the panning receiver is
		// changed if one is given.
		CamLabel.text = cams.CrtCamString;

		if (paningAreaReceiver != null)
			PaningArea.Receiver.ReceiverObject = paningAreaReceiver;
	}


	public void ChangeCamera (CamPivot.Flavour camFlavour = CamPivot.Flavour.Invalid)
	{
		// Invalid moves to the next pivot in the cycle. Special pivots are not stored, so the next
		// reset goes back to the last ordinary view.
		if (camFlavour == CamPivot.Flavour.Invalid) {
			camFlavour = cams.SelectNextCamPivot (false);
		} else {
			cams.SelectCamPivot(camFlavour, false, CamPivot.Grouping.Any);
		}

		if (!cams.IsCrtPivotSpecial) {
			SetStoredCamFlavour(camFlavour);
		}
		CamLabel.text = cams.CrtCamString;

		ResetOnLinkOrCamChanged();
	}

	public void SetStoredCamFlavour (CamPivot.Flavour camFlavour, 
		PhysTypeSystem physType = PhysTypeSystem.None)
	{
		// An unresolved type, or any type other than Vehicle, goes into the aircraft slot, and
		// GetStoredCamFlavour reads it back the same way.
		if (physType == PhysTypeSystem.None && mission != null && mission.CrtControllable != null) {
			physType = mission.CrtControllable.PhysSystem.TypeSystem;
		}

		if (physType == PhysTypeSystem.Vehicle) {
			storedCamFlavourVehicle = camFlavour;
		} else {
			storedCamFlavourAircraft = camFlavour;
		}
	}

	public CamPivot.Flavour GetStoredCamFlavour (
		PhysTypeSystem physType = PhysTypeSystem.None)
	{
		if (physType == PhysTypeSystem.None && mission != null && mission.CrtControllable != null) {
			physType = mission.CrtControllable.PhysSystem.TypeSystem;
		}

		return (physType == PhysTypeSystem.Vehicle ? storedCamFlavourVehicle : storedCamFlavourAircraft);
	}

	/// <summary>
	/// All children are activated before the tween, so the contents can be seen while the drawer
	/// opens.
	/// </summary>
	public void ToggleDrawer (UITweener drawer)
	{
		foreach (Transform t in drawer.transform) {
			t.gameObject.SetActive(true);
		}

		drawer.Toggle();
	}

	void OnDrawerTweenComplete (UITweener drawer)
	{
		// Once the drawer is fully closed, every child without a UIButton is hidden; the buttons
		// stay active.
		if (drawer.tweenFactor <= 0f) {
			foreach (Transform t in drawer.transform) {
				if (!t.GetComponent<UIButton>()) {
					t.gameObject.SetActive(false);
				}
			}
		}
	}


	// Repeating methods ---------------------------------------------------------------------

	public void OnNextCamera ()
	{
		ChangeCamera();
		Useful.PlayClickButtonSound();
	}


	/// <summary>
	/// Called after every controllable link and camera change, so each module can recalculate what
	/// depends on them.
	/// </summary>
	protected void ResetOnLinkOrCamChanged ()
	{
		foreach (ModuleGameUI module in Modules)
		{
			module.ResetOnLinkOrCamChanged();
		}
	}


	/// <summary>
	/// Switches the AircraftUserInput on the mission's object 0 between ExternalInput and Active.
	/// </summary>
	void OnTestAI ()
	{
		AircraftUserInput planeInput = mission.GetComponentOfMissionObject<AircraftUserInput>(0);
		if (planeInput != null)
		{
			if (planeInput.State != ControlStatus.ExternalInput) {
				planeInput.State = ControlStatus.ExternalInput;
			}
			else {
				planeInput.State = ControlStatus.Active;
			}
		}
	}
}
