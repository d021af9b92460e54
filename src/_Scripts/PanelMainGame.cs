/*
 * Main HUD that adds a modes drawer and a controls drawer to the base panel. Up to three mode
 * buttons each stand for a controllable. Selecting one shows a sub-mode button for alternative
 * mechanisms such as GunshipFireCtrl, and a click (state 2) links that controllable or mechanism.
 * Mode changes requested from code are applied by checking the matching mode button. Control
 * groups carry nine-character masks, and showing a group hides any other visible group that
 * overlaps it.
 */
using UnityEngine;
using System;


public class PanelMainGame : PanelGame
{
	[Serializable]
	public class ModeButton
	{
		public UICheckbox Checkbox;
		public UILabel Label;


		public virtual void SetActive (bool active, string text = "")
		{
			Checkbox.gameObject.SetActive(active);
			Label.text = text;
		}
	}

	[Serializable]
	public sealed class SubModeButton : ModeButton
	{
		[HideInInspector]
		public int IdxParentModeButton;

		[HideInInspector]
		public Type MechanismType;


		/// <summary>
		/// Hiding a sub button resets its parent index to -1, so OnModeButton no longer counts it
		/// as belonging to any mode.
		/// </summary>
		public override void SetActive (bool active, string text = "")
		{
			base.SetActive (active, text);
			if (active == false)
				IdxParentModeButton = -1;
		}

		public void SetData (int idxParentModeButton, Type mechanismType)
		{
			IdxParentModeButton = idxParentModeButton;
			MechanismType = mechanismType;
		}
	}


	[Serializable]
	public sealed class CtrlsGroup
	{
		public UICheckbox Checkbox;
		public GameObject Container;
		public string MaskLocation;
	}


	[Space(20)]
	public TweenPosition ModesDrawer;
	public Transform[] ModesArrows;
	public ModeButton[] ModeButtons;
	public SubModeButton[] SubModeButtons;

	[Space(5)]
	public TweenPosition CtrlsDrawer;
	public Transform[] CtrlsArrows;
	public CtrlsGroup[] CtrlsGroups;


	public override void OneTimeInit ()
	{
		base.OneTimeInit();

		foreach (ModeButton mb in ModeButtons) {
			mb.Checkbox.ForceAwakeAndStart();
		}
	}

	protected override void InitiateModesOnLinkToMission ()
	{
		base.InitiateModesOnLinkToMission();

		foreach (SubModeButton smb in SubModeButtons) {
			smb.SetActive(false);
		}

		// Exactly three mode buttons are filled. With two controllables, buttons 0 and 1 get their
		// names and button 2 is hidden. Button 0 is then selected with state 1, which shows its
		// sub buttons without linking, since the link was already made by LinkToControllable.
		int i = 0;
		int iMax = mission.Controllables.Count;
		for (; i < 3; i++) {
			ModeButton mb = ModeButtons[i];
			// Enough to have the enabled flag satisfying the mode loop in update
			if (i < iMax) {
				Controllable controllable = mission.Controllables[i];
				WarnDisplay.LinkToWarningsSource(controllable.WarningEventReceivers, false);
				mb.SetActive(true, controllable.name);
			}
			else {
				mb.SetActive(false);
			}
		}

		ModeButtons[0].Checkbox.isChecked = true;
		OnModeButton(0, 1);
	}

	/// <summary>
	/// Does not link directly; it marks the mode button for this index as clicked and checked, as a
	/// click would.
	/// </summary>
	protected override void ExecuteChangeModeByPhysSystem (int controllableIdx, Type mechanismType)
	{
		UICheckbox cb = ModeButtons[controllableIdx].Checkbox;
		cb.isClicked = true;
		cb.isChecked = true;
	}


	void OnExtendRetractModes ()
	{
		ToggleDrawer(ModesDrawer);

		// The modes arrows turn -90 or 90 degrees depending on the drawer's tween direction. The
		// controls drawer uses the opposite signs.
		float direction = ModesDrawer.direction == AnimationOrTween.Direction.Forward ? -90 : 90;
		foreach (Transform t in ModesArrows) {
			Useful.ChangeTransformLocalEulers(t, Useful.ElemName.Z, direction);
		}
		Useful.PlayClickButtonSound();
	}

	void OnModeButtonOne (int state)
	{
		OnModeButton(0, state);
	}

	void OnModeButtonTwo (int state)
	{
		OnModeButton(1, state);
	}

	void OnModeButtonThree (int state)
	{
		OnModeButton(2, state);
	}

	void OnModeButton (int buttonIdx, int state)
	{
		// The sub button slot has the same index as the mode button. For example, mode 1 with a
		// GunshipFireCtrl fills SubModeButtons[1] with "GUNSHIP", parent 1 and that type. Sub
		// buttons owned by other modes are then hidden.
		if (state > 0) {
			Controllable controllable = mission.Controllables[buttonIdx];
			if (controllable != null) {
				int idxSubButton = buttonIdx;

				GunshipFireCtrl gs = controllable.GetComponent<GunshipFireCtrl>();
				if (gs != null) {
					SubModeButtons[idxSubButton].SetActive(true, "GUNSHIP");
					SubModeButtons[idxSubButton].SetData(buttonIdx, typeof(GunshipFireCtrl));
					idxSubButton++;
					idxSubButton %= SubModeButtons.Length;
				}
			}


			// Disable all other sub buttons
			foreach (SubModeButton smb in SubModeButtons) {
				if (smb.IdxParentModeButton != buttonIdx)
					smb.SetActive(false);
			}
		}

		// Only a click state links the controllable, and it does so with no mechanism type, so it
		// becomes Active.
		if (state == 2) {
			LinkToControllable(buttonIdx);
			Useful.PlayClickButtonSound();
		}
	}


	void OnSubModeButtonOne (int state)
	{
		OnSubModeButton(0, state);
	}

	void OnSubModeButtonTwo (int state)
	{
		OnSubModeButton(1, state);
	}

	void OnSubModeButtonThree (int state)
	{
		OnSubModeButton(2, state);
	}

	void OnSubModeButton (int buttonIdx, int state)
	{
		// Links the sub button's parent controllable through its mechanism type, which sets it to
		// ExternalInput and gives the modules that component.
		if (state == 2) {
			SubModeButton smb = SubModeButtons[buttonIdx];
			LinkToControllable(smb.IdxParentModeButton, smb.MechanismType);
			Useful.PlayClickButtonSound();
		}
	}

	
	void OnExtendRetractCtrls ()
	{
		ToggleDrawer(CtrlsDrawer);

		float direction = CtrlsDrawer.direction == AnimationOrTween.Direction.Forward ? 90 : -90;
		foreach (Transform t in CtrlsArrows) {
			Useful.ChangeTransformLocalEulers(t, Useful.ElemName.Z, direction);
		}
		Useful.PlayClickButtonSound();
	}


	/// <summary>
	/// Positive states show the group that owns the current checkbox, and a state of 2 or -2 also
	/// plays the click sound. Showing a group hides every other visible group whose mask has '1' at
	/// the same position among the first nine characters; for example, "110000000" and "010000000"
	/// overlap at position 1.
	/// </summary>
	void OnCtrlsGroup (int state)
	{
		bool show = state > 0;
		if (Mathf.Abs(state) == 2) {
			Useful.PlayClickButtonSound();
		}

		CtrlsGroup ctrlsGroup = Array.Find(CtrlsGroups, cg => cg.Checkbox == UICheckbox.current);
		ctrlsGroup.Container.SetActive(show);
		string mask = ctrlsGroup.MaskLocation;

		if (show) {
			foreach (CtrlsGroup containerCompare in CtrlsGroups) {
				if (!containerCompare.Container.activeSelf || containerCompare == ctrlsGroup)
					continue;

				string otherMask = containerCompare.MaskLocation;
				for (int i = 0; i < 9; i++) {
					if (mask[i] == '1' && otherMask[i] == '1') {
						containerCompare.Container.SetActive(false);
						break;
					}
				}
			}
		}
	}
}
