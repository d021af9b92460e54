using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base class for vehicles that can be controlled by keyboard/gamepad or UI Touch inputs.
/// </summary>
public abstract class Controllable : ExplicitInitBehaviour {

	#region nested types

	[Serializable]
	public class AuxCommand {
		public string AxisName;
		public bool OnDownOnly;
		public Useful.EventReceivers CommandReceiver;
		[HideInInspector]
		public float InputValue;

		public void Process(bool useKeyboard, GameObject thisGameObject) {
			if (useKeyboard) {
				if (OnDownOnly)
					InputValue = Input.GetButtonDown(AxisName)? 1.0f: 0;
				else
					InputValue = Input.GetAxis(AxisName);
			}
			if (InputValue != 0)
				CommandReceiver.SendMessage(null, thisGameObject);
			InputValue = 0;
		}
	}
	#endregion nested types

	/// <summary>
	/// Attach aux commands to custom UI elements, as in sliders, buttons, etc. for customized use.
	/// </summary>
	public AuxCommand[] AuxiliaryCommands;

	protected ControlStatus state;

	#region properties

	public virtual LimitedControl Limited { get; set; }
	public PhysSystem PhysSystem { get; protected set; }
	public ControlStatusUI StateUI { get; set; }
	public abstract ControlStatus State { get; set; }
	public abstract Useful.EventReceivers[] WarningEventReceivers { get; }
	#endregion properties

	#region methods

	/// <summary>
	/// Triggers dispatching inputs for auxiliary commands.
	/// </summary>
	protected virtual void Update() {
		if (state == ControlStatus.Active) {
			// keyboard inputs are read only when touch controls are not used
			foreach (var aux in AuxiliaryCommands)
				aux.Process(!Useful.UseTouchControls, gameObject);
		}
	}

	/// <summary>
	/// Finds an aux command with the given nameAxis set in the inspector, and binds it to the given UI button,
	/// so the latter when is clicked triggers the aux command receiver without keyboard inputs.
	/// </summary>
	/// <returns><c>true</c>, if aux command to button was linked, <c>false</c> otherwise.</returns>
	/// <param name="axisName">Axis name set in the inspector.</param>
	/// <param name="button">Button to bind to.</param>
	/// <param name="buttonFunc">Button function name, by default "OnClick".</param>
	public bool LinkAuxCommandToButton(string axisName, GameObject button, string buttonFunc="OnClick") {
		var iAux = Array.FindIndex(AuxiliaryCommands, (AuxCommand cmd) => cmd.AxisName == axisName);
		if (iAux >= 0) {
			AuxiliaryCommands[iAux].CommandReceiver.SetObjectAndFunc(button, buttonFunc);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Triggers an action to disable any controllables of this gameobject when a mission ends.
	/// </summary>
	public virtual void DisableOnMissionEnded() {
		State = ControlStatus.NoUserInput;
	}
	#endregion methods
} // end of Controllable
