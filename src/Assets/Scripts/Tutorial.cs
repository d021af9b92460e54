/*
 * Runs a scripted tutorial as an ordered list of boxes: each box opens when its enter conditions
 * hold and closes when its exit conditions hold, and then the next box becomes current. Init must
 * run first. It aligns the anchors, sets the controllable's UI to Managed, hides every box and
 * points each active event receiver at the training mode. Update then drives only the current box,
 * checking its condition lists against wait time, checkpoints, physics values and button presses,
 * until the index becomes -1. While a box that allows slowdown stays open, game time eases down
 * toward 0.2.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class Tutorial : MonoBehaviour {
	public static readonly string		NameInfoTextLabel		= "MessageLabel";

	public bool										IsOn						{ get; private set; }
	public int										CurrentBoxIdx		{ get { return crtBoxIdx; } }
	/// <summary>
	/// Null once the sequence has finished or was empty, because the index is then -1.
	/// </summary>
	public	TutorialBox							CurrentBox 			{ get { return crtBoxIdx >= 0 ? SequenceBoxes[crtBoxIdx] : null; }}
	public	int											TutorialIdx;
	public bool ForMobiles = true;
	public 	List<TutorialBox>				SequenceBoxes		= new List<TutorialBox>();

	/// <summary>
	/// Kept apart from the indexes 1 to 9 that the numbered buttons send to the mode.
	/// </summary>
	public 	const int								IdxBttnEventFinishTutorial	= 1000;

	private	const float							SlowedDownTimeScale					= 0.2f;
	private	const float							SlowedDownTimeScaleSpeed		= 2f;
	/// <summary>
	/// Activate sets SlowDown to 1 and Update adds real dt until it reaches 1.2, so slowing starts
	/// about 0.2 s after the box opens, e.g. after 12 frames at 60 fps.
	/// </summary>
	private	const float							SlowDownStartCountTime			= 1f;
	private	const float							SlowDownEndCountTime				= 1.2f;
	/// <summary>
	/// A box whose InteractionParam equals this value shows the success warning when it closes.
	/// </summary>
	private	const float							InteractParamPlaySound			= 1f;
	private	const float							MpsToKmh										= 3.6f;

	private int												crtBoxIdx;
	private bool											crtBoxOn;
	/// <summary>
	/// Seconds waited for the current box to open and, after it opens, to close; TimeWait_ms reads
	/// whichever timer matches the list being checked.
	/// </summary>
	private float											timeWaitEnter;
	private float											timeWaitExit;
	private ModTraining								mod;
	private PanelGame									gamePanel;
	private PhysSystem								physSystem;
	private Animation 								ownAnimation;
	private AnimationState						animState;
	/// <summary>
	/// Set by button messages and kept until another press replaces it.
	/// </summary>
	private GameObject  							lastButtonPressed;

	public void Init(ModTraining mod, PanelGame gamePanel, Controllable controllable) {
		this.mod 			= mod;
		this.gamePanel= gamePanel;
		physSystem		= controllable.PhysSystem;
		ownAnimation	= GetComponent<Animation>();
		
		// Copies the panel anchors' x positions so the tutorial's left and right anchors line up
		// with the game panel.
		var anchorLeft = transform.FindChild("Anchor-Left");
		if (anchorLeft != null) Useful.ChangeTransformLocalPos(anchorLeft, Useful.ElemName.X, gamePanel.AnchorLeft.localPosition.x);
		var anchorRight = transform.FindChild("Anchor-Right");
		if (anchorRight != null) Useful.ChangeTransformLocalPos(anchorRight, Useful.ElemName.X, gamePanel.AnchorRight.localPosition.x);

		controllable.StateUI = ControlStatusUI.Managed;
		IsOn = true;

		if (SequenceBoxes.Count > 0) {
			crtBoxIdx		= 0;
			crtBoxOn		=	false;
			timeWaitEnter=	0f;
			timeWaitExit=	0f;
			
			foreach (var box in SequenceBoxes) {
				box.Deactivate(this);

				// The receiver is read into a local, changed and written back, so the change lands
				// in the box whether EventReceivers is a struct or a class.
				var eventReceiver = box.EventReceiver;
				if (!eventReceiver.IsInactive) {
					eventReceiver.ReceiverObject = mod.gameObject;
					box.EventReceiver = eventReceiver;
				}
			}
		}
		else crtBoxIdx = -1;

		lastButtonPressed = null;
	}

	private void OnDestroy () {
		// Passing true shows again every UI block that a box had hidden.
		foreach (var box in SequenceBoxes) box.Deactivate(this, true);
	}

	void Update () {
		if (!IsOn || crtBoxIdx < 0) return;

		float timeScale = Time.timeScale;
		// A paused game freezes the tutorial, including its timers.
		if (timeScale <= 0f) return;

		float dt					=	Useful.RealDT;
		float timeScaleDt	=	1f;

		var box = SequenceBoxes[crtBoxIdx];
		if (!crtBoxOn) {
			timeWaitEnter += dt;
			if (EvaluateConditions(box, true)) {
				box.Activate(this);

				crtBoxOn = true;
				timeWaitExit = 0f;

				if (ownAnimation != null && box.MessageBox != null) animState = ownAnimation[ box.MessageBox.name ];
			}
			else if (EvaluateConditions(box, false)) {
				box.ShowHideUIBlocks(this, false);
				box.EventReceiver.SendMessage(null);
				// Moving past the last box sets -1, which makes later Update calls return early.
				crtBoxIdx = (crtBoxIdx < SequenceBoxes.Count - 1 ? crtBoxIdx + 1 : -1);
				timeWaitEnter = 0f;
			}
		}
		else {
			timeWaitExit += dt;
			if (EvaluateConditions(box, false)) {
				box.EventReceiver.SendMessage(box);
				box.Deactivate(this);
				
				if (box.InteractionParam == InteractParamPlaySound) {
					gamePanel.WarnDisplay.OnDisplayWarning(WarningsDisplay.WarnType.Success);
				}
				crtBoxOn = false;
				crtBoxIdx = (crtBoxIdx < SequenceBoxes.Count - 1 ? crtBoxIdx + 1 : -1);
				timeWaitExit = 0f;
				timeWaitEnter = 0f;

				if (animState != null) {
					ownAnimation.Stop(animState.name);
					animState = null;
				}
			}
			else if (box.SlowDown > 0f) {
				if (box.SlowDown < SlowDownEndCountTime)
					box.SlowDown += dt;
				else
					timeScaleDt = -1f;
			}

			if (animState != null) {
				if (!animState.enabled)
					ownAnimation.Play(animState.name);

				// AnimationState speed is multiplied by game time, so 1/timeScale keeps the
				// message animation at normal speed while time is slowed.
				animState.speed = 1f / timeScale;
			}
		}

		// resolve slow down
		bool changeTimeScale = false;
		// Slowing: e.g. at dt 0.016 the scale drops by 2 × 0.016 = 0.032 per frame, from 1 to
		// 0.968, and the clamp stops it at 0.2.
		if (timeScaleDt < 0f && timeScale > SlowedDownTimeScale) changeTimeScale = true;
		else if (timeScaleDt > 0f && timeScale < 1f) {
			// Restoring is immediate: the scale is set to 1, and the clamp keeps 1 + 2·dt at 1.
			timeScale = 1f;
			changeTimeScale = true;
		}

		if (changeTimeScale) Time.timeScale = Mathf.Clamp(timeScale + timeScaleDt * SlowedDownTimeScaleSpeed * dt, SlowedDownTimeScale, 1f);
	}

	/// <summary>
	/// Folds the list from left to right starting from true. Each condition joins the running
	/// result with the previous condition's ToNext; the first one uses And. An empty list yields
	/// true. Example: [A And, B Or, C] gives ((true &amp;&amp; A) &amp;&amp; B) || C.
	/// </summary>
	private bool EvaluateConditions (TutorialBox box, bool enter) {
		float time;
		List<Condition> conditions;
		if (enter) {
			time = timeWaitEnter;
			conditions = box.EnterConditions;
		}
		else {
			time = timeWaitExit;
			conditions = box.ExitConditions;
		}

		bool resultCondition = true;
		var operatorType = OperatorType.And;
		foreach (var cond in conditions) {
			bool isTrue = false;
			switch (cond.Type) {
				case ConditionType.Button:
					if (box.IsButtonPressed(lastButtonPressed, ForMobiles)) {
						// After the press, the button hides once and the box tweens. Or is then
						// used with isTrue false, so this condition leaves the result unchanged
						// and the other conditions decide when the box closes.
						if (box.Interaction == InteractionType.ContinueAndLinger) {
							if (lastButtonPressed != null && lastButtonPressed.activeSelf) {
								lastButtonPressed.SetActive(false);
								box.TryMove();
							}
							operatorType = OperatorType.Or;
						}
						else
							isTrue = true;
					}
					break;

				case ConditionType.TimeWait_ms:
					isTrue = cond.Evaluate( (int)(time * 1000) ); break;

				case	ConditionType.Checkpoint_id:
					// Takes the Id of the mode's current checkpoint.
					isTrue = cond.Evaluate(mod.CrtCheckpoint.Id); break;

				case ConditionType.Checkpoints_reached:
					isTrue = cond.Evaluate(mod.NumCheckpointsReached); break;

				// Physics
				case ConditionType.SpeedFwd_kmh:
					isTrue = cond.Evaluate( (int)(physSystem.ForwardSpeed * MpsToKmh) ); break;

				case ConditionType.Speed_kmh:
					isTrue = cond.Evaluate( (int)(physSystem.Velo * MpsToKmh) ); break;

				case ConditionType.Altitude_m:
					// This case and every control case below cast physSystem to AircraftPhysics,
					// so they throw InvalidCastException for any other physics system.
					isTrue = cond.Evaluate( (int)((AircraftPhysics)physSystem).Altitude ); break;

				case ConditionType.GndDist_m:
					isTrue = cond.Evaluate( (int)physSystem.GroundDist ); break;

				case ConditionType.Heading_deg:
				isTrue = cond.Evaluate( (int)physSystem.Heading ); break;

				case ConditionType.DistTraveled_mm:
					// Gives only this frame's distance in millimetres; with Countdown, which
					// subtracts each value from the condition's Value, it adds up distance across
					// frames.
					isTrue = cond.Evaluate( (int)(physSystem.Velo * Time.deltaTime * 1000) ); break;

						// Aircraft control
				case ConditionType.Throttle_percent:
					isTrue = cond.Evaluate( (int)(((AircraftPhysics)physSystem).Throttle * 100) ); break;

				case ConditionType.Gear_0_1:
					isTrue = cond.Evaluate( ((AircraftPhysics)physSystem).GearStateByAnimation ); break;

				case ConditionType.Brakes_0_1:
					// Brake input above 0.5 counts as 1.
					isTrue = cond.Evaluate( ((AircraftPhysics)physSystem).BrakesInput > 0.5f ? 1 : 0); break;

				case ConditionType.AutoBrakes_0_1:
					isTrue = cond.Evaluate( ((AircraftPhysics)physSystem).AutoBrakes ? 1 : 0); break;

				case ConditionType.Reversers_0_1:
					isTrue = cond.Evaluate( ((AircraftPhysics)physSystem).Reversers ? 1 : 0); break;
								
				case ConditionType.AllEnginesActive_0_1:
					// Truncating to int gives 1 only when the ratio reaches 1.
					isTrue = cond.Evaluate( (int)((AircraftPhysics)physSystem).EnginesActiveRatio ); break;

				case ConditionType.Pitch_angle:
					isTrue = cond.Evaluate( (int)(((AircraftPhysics)physSystem).PitchAngle * Mathf.Rad2Deg) ); break;

				case ConditionType.Roll_angle:
					isTrue = cond.Evaluate( (int)(((AircraftPhysics)physSystem).RollAngle * Mathf.Rad2Deg) ); break;

				case ConditionType.YawInput_percent:
					isTrue = cond.Evaluate( (int)(((AircraftPhysics)physSystem).YawInput * 100) ); break;

				case ConditionType.PitchInput_percent:
					isTrue = cond.Evaluate( (int)(((AircraftPhysics)physSystem).PitchInputRaw * 100) ); break;

				case ConditionType.RollInput_percent:
					isTrue = cond.Evaluate( (int)(((AircraftPhysics)physSystem).RollInputRaw * 100) ); break;
			}

			// Matches both Or and OrToAlways, since both enum values are 10 or more.
			if (operatorType >= OperatorType.Or)
				resultCondition = resultCondition || isTrue;
			else
				resultCondition = resultCondition && isTrue;

			operatorType = cond.ToNext;
		}

		return resultCondition;
	}

	/// <summary>
	/// UIButtonMessage components in an open box target this object, as set in Activate, so their
	/// presses arrive here.
	/// </summary>
	private void OnButtonPress(GameObject buttonPressed) {
		lastButtonPressed = buttonPressed;
		
		Useful.PlayClickButtonSound();
	}

	private void OnButtonPress01(GameObject buttonPressed) { ExecuteButtonPress(buttonPressed, 1); }
	private void OnButtonPress02(GameObject buttonPressed) { ExecuteButtonPress(buttonPressed, 2); }
	private void OnButtonPress03(GameObject buttonPressed) { ExecuteButtonPress(buttonPressed, 3); }
	private void OnButtonPress04(GameObject buttonPressed) { ExecuteButtonPress(buttonPressed, 4); }
	private void OnButtonPress05(GameObject buttonPressed) { ExecuteButtonPress(buttonPressed, 5); }
	private void OnButtonPress06(GameObject buttonPressed) { ExecuteButtonPress(buttonPressed, 6); }
	private void OnButtonPress07(GameObject buttonPressed) { ExecuteButtonPress(buttonPressed, 7); }
	private void OnButtonPress08(GameObject buttonPressed) { ExecuteButtonPress(buttonPressed, 8); }
	private void OnButtonPress09(GameObject buttonPressed) { ExecuteButtonPress(buttonPressed, 9); }

	/// <summary>
	/// Records the button but plays no click sound, unlike the numbered handlers.
	/// </summary>
	private void OnButtonPressFinish(GameObject buttonPressed) {
		lastButtonPressed = buttonPressed;
		mod.ExecuteButtonEvent(IdxBttnEventFinishTutorial);
	}

	private void ExecuteButtonPress(GameObject buttonPressed, int idxBttnEvent) {
		OnButtonPress(buttonPressed);
		mod.ExecuteButtonEvent(idxBttnEvent);
	}

	private void OnAnimationEvent(int idxAnimEvent) {
		// Guards against animation events that arrive before Init.
		if (mod != null) mod.ExecuteAnimationEvent(idxAnimEvent);
	}

	[Serializable]
	public sealed class Condition {
		public ConditionType	Type;
		public ComparisonType	Comp;
		public int						Value;
		public OperatorType		ToNext;

		/// <summary>
		/// Always returns true without comparing.
		/// </summary>
		public bool Evaluate (int valCompare) {
			if (Comp != ComparisonType.Always) {
				bool isTrue = false;
				if (Comp == ComparisonType.Smaller) isTrue = valCompare < Value;
				else if (Comp == ComparisonType.SmallerEqual) isTrue = valCompare <= Value;
				else if (Comp == ComparisonType.Equal) isTrue = valCompare == Value;
				else if (Comp == ComparisonType.BiggerEqual) isTrue = valCompare >= Value;
				else if (Comp == ComparisonType.Bigger) isTrue = valCompare > Value;
				else if (Comp == ComparisonType.Countdown) {
					// Countdown changes the stored Value. E.g. Value 5000 with 1000 per call
					// becomes true on the fifth call, and the condition keeps the spent value.
					Value -= valCompare;
					isTrue = Value <= 0;
				}

				// A ToAlways link switches the condition to Always after its first success, so it
				// stays true on later checks.
				if (isTrue && (ToNext == OperatorType.AndToAlways || ToNext == OperatorType.OrToAlways))
					Comp = ComparisonType.Always;

				return isTrue;
			}

			return true;
		}
	}
	// predefined constants
	public enum		ConditionType {
		// operator args
		Button						= 0,
		TimeWait_ms				= 20,
		// tutorial args
		Checkpoint_id			= 50,
		Checkpoints_reached,
		// physics args
		SpeedFwd_kmh			= 79,
		Speed_kmh,
		Altitude_m,
		GndDist_m,
		Heading_deg,
		DistTraveled_mm,
		// aricraft control args
		Throttle_percent	= 120,
		Gear_0_1,
		Brakes_0_1,
		AutoBrakes_0_1,
		Reversers_0_1,
		AllEnginesActive_0_1 = 140,
		Pitch_angle			= 160,
		Roll_angle,
		YawInput_percent,
		PitchInput_percent,
		RollInput_percent
	}

	public enum ComparisonType {
		Smaller			= -2,
		SmallerEqual= -1,
		Equal				= 0,
		BiggerEqual	= 1,
		Bigger			= 2,
		Countdown		= 3,
		Always			= 10
	}

	public enum OperatorType {
		And					=0,
		AndToAlways	=1,
		Or					=10,
		OrToAlways	=11
	}

	public enum InteractionType {
		NoSlowdown					=0,
		ContinueAndExit			=1,
		ContinueAndLinger		=2
	}

	[Serializable]
	public class TutorialBox {
		public	GameObject									MessageBox;
		public	InteractionType						Interaction;
		public	float												InteractionParam;
		public	Useful.EventReceivers				EventReceiver;
		public	List<PanelGame.UIBlock>				ShowHideCtrls;
		public	List<Condition>								EnterConditions;
		public	List<Condition>								ExitConditions;

		public	float													SlowDown;
		/// <summary>
		/// Once a press is seen it stays latched until Deactivate clears it, so later frames see
		/// the press without new input.
		/// </summary>
		private bool													buttonPressed = false;

		public TutorialBox () {
			ShowHideCtrls				= new List<PanelGame.UIBlock>();
			EnterConditions			= new List<Condition>();
			ExitConditions			= new List<Condition>();
		}

		public void Activate (Tutorial tutorial) {
			// Every interaction except NoSlowdown starts the slowdown counter.
			SlowDown = Interaction == InteractionType.NoSlowdown ? 0f : SlowDownStartCountTime;
			if (MessageBox != null) {
				MessageBox.SetActive(true);
				
				var buttons = MessageBox.GetComponentsInChildren<UIButtonMessage>();
				foreach (var but in buttons) but.target = tutorial.gameObject;
				
				var label = GetMessageLabel();
				// Rewrites the label text through Useful.ReplaceSpeedAndFarDist on each
				// activation.
				if (label != null) label.text = Useful.ReplaceSpeedAndFarDist(label.text);
			}

			ShowHideUIBlocks(tutorial);
		}

		public void Deactivate (Tutorial tutorial, bool resetCtrls = false) {
			if (MessageBox != null) MessageBox.SetActive(false);
			if (resetCtrls) ShowHideUIBlocks(tutorial, true);
			buttonPressed = false;
		}

		/// <summary>
		/// Swaps in a single Always condition so the box closes on its next Update.
		/// </summary>
		public void ForceExitConditions () {
			ExitConditions.Clear();
			ExitConditions.Add( new Condition() { Type=ConditionType.TimeWait_ms, Comp=ComparisonType.Always } );
		}

		/// <summary>
		/// A _Switch_ entry splits the list: blocks before it are shown and blocks after it are
		/// hidden. Reset shows every listed block again. Each block's enum value is used as an
		/// index into the panel's UIBlocks.
		/// </summary>
		public void ShowHideUIBlocks(Tutorial tutorial, bool reset = false) {
			if (!reset) {
				bool show = true;
				foreach (PanelGame.UIBlock block in ShowHideCtrls) {
					if (block == PanelGame.UIBlock._Switch_) show = false;
					else tutorial.gamePanel.UIBlocks[(int)block].SetActive(show);
				}
			}
			else {
				foreach (PanelGame.UIBlock block in ShowHideCtrls) {
					if (block != PanelGame.UIBlock._Switch_) tutorial.gamePanel.UIBlocks[(int)block].SetActive(true);
				}
			}
		}

		public bool IsButtonPressed(GameObject lastButtonPressed, bool forMobiles) {
			if (buttonPressed) return true;

			bool pressed = false;
			// Enter keys count only when ForMobiles is false; otherwise only a press on the
			// message box or a direct child of it counts.
			if (!forMobiles) {
				pressed = Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter);
			}
			if (!pressed) {
				if (lastButtonPressed == null || MessageBox == null) return false;
				pressed = lastButtonPressed.transform == MessageBox.transform || lastButtonPressed.transform.parent == MessageBox.transform;
			}
			
			if (pressed) {
				SlowDown = 0f;
				buttonPressed = true;
			}
			return pressed;
		}

		public void TryMove() {
			// Assumes MessageBox is set; a missing TweenPosition is skipped.
			var tween = MessageBox.GetComponent<TweenPosition>();
			if (tween != null) tween.Play(true);
		}

		public UILabel GetMessageLabel() {
			if (MessageBox == null) return null;
			var textReceiver = MessageBox.transform.FindChild(NameInfoTextLabel);
			if (textReceiver == null) return null;
			
			return textReceiver.GetComponent<UILabel>();
		}
	}
}
