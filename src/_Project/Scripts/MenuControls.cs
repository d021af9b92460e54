/*
 * Mirrors the game's global control settings, held in static fields of Useful, into this menu's
 * checkboxes and sliders, saves each setting under its own PlayerPrefs key, and keeps a row of
 * preset checkboxes in step with them. Each setting has a Set method, a Get method and one or more
 * On handlers. The Set method can first let a stored value override its argument (atStart), then
 * writes Useful, redraws the roll or pitch graph where one exists, and saves the value back. The
 * Get method feeds the resulting value back to the widget. The On handlers filter UI callbacks,
 * apply the change and then re-check which presets match the live settings. OneTimeInit must run
 * first, because it is the only place manager is assigned and it applies the starting preset and
 * migrates values saved by older versions.
 */
using System.Globalization;
using UnityEngine;

public class MenuControls : MenuBase
{
	/// <summary>
	/// Indexes into Presets. Index 1 (full tilt) is used only as a literal in OnFullTiltPreset.
	/// </summary>
	public const int IdxBeginnerPreset = 0, IdxFullJoystickPreset = 2, IdxMixedPreset = 3;
	const int IdxCustomPresetA = 4, IdxCustomPresetB = 5;

	[Space(5)]
	public MobileControlPreset[] Presets;

	[Space(5)]
	public GameObject GroupDesktop;
	public GameObject GroupMobile;

	// Roll.
	[Space(5)]
	public UICheckbox RollTiltCheckbox;
	public UICheckbox RollJoystickCheckbox;
	public UICheckbox RollAngleCheckbox;
	public UICheckbox RollAngSpeedCheckbox;
	public UISlider RollSenseSlider;
	public UISlider RollSmoothSlider;
	public Transform RollGraphArea;
	/// <summary>
	/// RefreshRollCurves positions these dots, one per point in Useful.RollInputOutput. A dot or
	/// point past the shorter of the two lengths is left untouched.
	/// </summary>
	public Transform[] RollGraphDots;

	// Pitch.
	[Space(5)]
	public UICheckbox PitchTiltCheckbox;
	public UICheckbox PitchJoystickInvertedCheckbox;
	public UICheckbox PitchJoystickDirectCheckbox;
	public UICheckbox PitchAngleCheckbox;
	public UICheckbox PitchAngSpeedCheckbox;
	public UICheckbox PitchElevationCheckbox;
	public UISlider PitchSenseSlider;
	public UISlider PitchSmoothSlider;
	public Transform PitchGraphArea;
	public Transform[] PitchGraphDots;

	// Pitch keys desktop.
	[Space(3)]
	public UICheckbox KeyboardPitchInvertCheckbox;
	/// <summary>
	/// SetPitchInvert rewrites these labels only when it is called with keyboard true.
	/// </summary>
	public UILabel[] KeyboardUpLabels;
	public UILabel[] KeyboardDownLabels;

	// Steer.
	[Space(5)]
	public UICheckbox SteerTiltCheckbox;
	public UICheckbox SteerJoystickXAxisCheckbox;
	public UICheckbox SteerJoystickCircularCheckbox;
	public UICheckbox SteerDependCheckbox;
	public UICheckbox SteerSmoothCheckbox;
	public UISlider SteerSenseSlider;

	// Move and rotate.
	[Space(5)]
	public UISlider MoveSenseSlider;
	public UISlider RotateSenseSlider;

	// Graph.
	[Space(5)]
	public float GraphsWidth = 108f;
	public float GraphsBorder = 10f;

	/// <summary>
	/// One flag per slider: 0 roll sense, 1 roll smooth, 2 pitch sense, 3 pitch smooth, 4 steer
	/// sense, 5 move sense, 6 rotate sense. While a flag is raised, that slider's next callback
	/// returns early once. Code raises the flag before assigning sliderValue, so the assignment
	/// does not run the Set path or preset matching a second time.
	/// </summary>
	bool[] dontExecOptionsFirstTime = new bool[] { true, true, true, true, true, true, true };
	UIManager manager;

	// PlayerPrefs keys.
	static readonly string CustomPresetAKey = "CustomPresetA";
	static readonly string CustomPresetBKey = "CustomPresetB";
	static readonly string RollInputKey = "RollInput";
	static readonly string RollOutputKey = "RollOutput";
	static readonly string RollSenseKey = "RollSense";
	static readonly string RollSmoothKey = "RollSmooth";
	static readonly string PitchInputKey = "PitchInput";
	static readonly string PitchOutputKey = "PitchOutput";
	static readonly string PitchInvertKey = "PitchInvert";
	static readonly string PitchSenseKey = "PitchSense";
	static readonly string PitchSmoothKey = "PitchSmooth";
	static readonly string SteerInputKey = "SteerInput";
	static readonly string SteerDependKey = "SteerDepend";
	static readonly string SteerSenseKey = "SteerSense";
	static readonly string SteerSmoothKey = "SteerSmooth";
	static readonly string MoveSenseKey = "MoveSense";
	static readonly string RotateSenseKey = "RotateSense";

	/// <summary>
	/// Resets old settings in the previous version which don't work well with the current version (e.g. sensitivity).
	/// Calls SetPreset() for current preset. Enables preset checkboxes.
	/// Enables/disables some objects.
	/// </summary>
	public void OneTimeInit(UIManager manager, string prevVersion)
	{
		// Every handler that plays a click sound goes through manager, so those handlers depend on
		// this assignment.
		this.manager = manager;
		bool mobile = Useful.UseTouchControls;
		GroupDesktop.SetActive(!mobile);
		GroupMobile.SetActive(mobile);

		// Drops one trailing letter so that, for example, "1.05b" parses as 1.05. A null or empty
		// string skips this and fails the parse below.
		if (!string.IsNullOrEmpty(prevVersion) && char.IsLetter(prevVersion[prevVersion.Length-1]))
			prevVersion = prevVersion.Remove(prevVersion.Length-1);
		float prevVersionF;
		// When parsing fails, prevVersionParsed is false. The first migration block below still
		// runs in that case, but the second does not.
		bool prevVersionParsed = float.TryParse(prevVersion, NumberStyles.Float, Useful.CInfo.NumberFormat, out prevVersionF);

		if (!Useful.IsDesktopApp)
		{
			// atStart is true here, so every value already stored in PlayerPrefs wins, and the
			// beginner preset fills in only keys that are missing.
			SetPreset(IdxBeginnerPreset, true);

			// Update custom presets.
			Presets[IdxCustomPresetA].LoadControlPreset(CustomPresetAKey);
			Presets[IdxCustomPresetB].LoadControlPreset(CustomPresetBKey);
			// Runs for an unparseable previous version or one below 1.06. It resets steering to
			// tilt with sensitivity 0, both in the live settings and in each valid custom preset.
			if (!prevVersionParsed || prevVersionF < 1.06f) // 1.05
			{
				float sense1 = 0;

				// Steer.
				SetSteerInput(Useful.MobileControlMethod.Tilt, false);
				SteerTiltCheckbox.isChecked = true;
				SetSteerSensitivity(sense1, false);
				// Flag 4 is raised so that, if the slider assignment fires OnSteerSensitivity,
				// that callback returns early.
				dontExecOptionsFirstTime[4] = true;
				SteerSenseSlider.sliderValue = GetSteerSensitivitySliderVal();

				// Update XY Steer.
				MobileControlPreset p = Presets[IdxCustomPresetA];
				if (p.IsValid)
				{
					p.SteerInputType = Useful.MobileControlMethod.Tilt;
					p.SteerSensitivity = sense1;
					p.SaveControlPreset(CustomPresetAKey);
				}
				p = Presets[IdxCustomPresetB];
				if (p.IsValid)
				{
					p.SteerInputType = Useful.MobileControlMethod.Tilt;
					p.SteerSensitivity = sense1;
					p.SaveControlPreset(CustomPresetBKey);
				}
			}

			// Runs only for a parsed version below 1.08, so a parsed version below 1.06 passes
			// through both blocks. Pitch sensitivity is remapped from 0..1 onto 0.625..1; for
			// example, 0.5 becomes 0.625 + 0.375 * 0.5 = 0.8125. Rotate sensitivity is scaled by
			// 25/30; for example, 0.6 becomes 0.5.
			if (prevVersionParsed && prevVersionF < 1.08f) // 1.06
			{
				float min = 5 / 8.0f;
				float pitchDivRoll = 25 / 30.0f;

				// Pitch.
				SetPitchSensitivity(Mathf.Lerp(min, 1, Useful.PitchSensitivity), false);
				dontExecOptionsFirstTime[2] = true;
				PitchSenseSlider.sliderValue = GetPitchSensitivitySliderVal();

				// Rotate.
				SetRotateSensitivity(Useful.RotateSensitivity * pitchDivRoll, false);
				dontExecOptionsFirstTime[6] = true;
				RotateSenseSlider.sliderValue = GetRotateSensitivitySliderVal();

				// Update XY pitch + rotate.
				MobileControlPreset p = Presets[IdxCustomPresetA];
				// Custom presets get the same pitch and rotate transform as the live settings, so
				// a preset still matches after migration if it matched before.
				if (p.IsValid)
				{
					p.PitchSensitivity = Mathf.Lerp(min, 1, p.PitchSensitivity);
					p.RotateSensitivity *= pitchDivRoll;
					p.SaveControlPreset(CustomPresetAKey);
				}
				p = Presets[IdxCustomPresetB];
				if (p.IsValid)
				{
					p.PitchSensitivity = Mathf.Lerp(min, 1, p.PitchSensitivity);
					p.RotateSensitivity *= pitchDivRoll;
					p.SaveControlPreset(CustomPresetBKey);
				}
			}
		}
		else if (!mobile) // Desktop mode.
		{
			// Reads the stored invert value, defaulting to true, and writes the matching text to
			// the keyboard pitch labels.
			SetPitchInvert(true, true, true);
			// Only ticks the box when invert is on. When invert is off, the box is left as it was.
			if (GetPitchInvertCheck())
				KeyboardPitchInvertCheckbox.isChecked = true;

			// Forced on every start in this branch, and SetSteerSpeedDepend with atStart false
			// overwrites any stored speed dependence with true.
			Useful.RollOutputType = Useful.PitchOutputType = Useful.MobileControlMethod.TiltAndCircular;
			SetSteerSpeedDepend(true, false);
		}
		else // Mobile keyboard.
			SetPreset(IdxFullJoystickPreset, false);
	}

	public override UICheckbox GetMenuCheckbox()
	{
		return null;
	}

	public override void SetActive(bool value)
	{
		base.SetActive(value);
		// Showing the menu re-evaluates the preset checkmarks silently.
		if (value)
			OnSettingsChange(false);
	}

	/// <summary>
	/// Call to refresh mobile options. If val = 0, then options when sliders values are set (OnPitchX...).
	/// UI sounds generally have delay between them, and if we explicitly set them at start of menu then they all play.
	/// </summary>
	bool DontExecOptions(int idx)
	{
		// Returns true exactly once per raised flag and clears it. An idx outside 0..6 throws.
		if (dontExecOptionsFirstTime != null && dontExecOptionsFirstTime[idx])
		{
			dontExecOptionsFirstTime[idx] = false;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Call with OnClick(). Resets option if val has upper value that usually signals that while he wanted to activate a
	/// checkbox, actually same checkbox is deactivated and called again with val 0. If val is 0, we don't want to set values again.
	/// </summary>
	bool DontExecOptionCheck(int val)
	{
		// Callbacks with val -1, 0 or 1 are ignored. Only |val| >= 2 executes, and the handlers
		// then read val > 0 as checked; for example, 2 means on and -2 means off.
		return (Mathf.Abs(val) < 2);
	}

	private void OnBeginnerTiltPreset(int val)
	{
		OnSelectPreset(val, IdxBeginnerPreset);
	}

	private void OnFullTiltPreset(int val)
	{
		// Index 1 is the full-tilt preset.
		OnSelectPreset(val, 1);
	}

	private void OnFullJoystickPreset(int val)
	{
		OnSelectPreset(val, IdxFullJoystickPreset);
	}

	private void OnMixedPreset(int val)
	{
		OnSelectPreset(val, IdxMixedPreset);
	}

	private void OnCustomPresetA(int val)
	{
		OnSelectPreset(val, IdxCustomPresetA);
	}

	private void OnCustomPresetB(int val)
	{
		OnSelectPreset(val, IdxCustomPresetB);
	}

	private void OnSelectPreset(int val, int idx)
	{
		if (DontExecOptionCheck(val))
			return;
		manager.PlayClickButtonSound();
		// atStart is false, so the preset's values overwrite the stored PlayerPrefs values.
		SetPreset(idx, false);
	}

	/// <summary>
	/// Sets input type for all mobile control systems, based on what preset the player wants.
	/// </summary>
	public void SetPreset(int idx, bool atStart)
	{
		MobileControlPreset p = Presets[idx];
		// Uses the same order as OnSettingsChange: isClicked is cleared before isChecked is set.
		if (!p.Checkbox.isChecked)
		{
			p.Checkbox.isClicked = false;
			p.Checkbox.isChecked = true;
		}
		// Every slider is assigned below, so all seven skip flags are raised first.
		for (int i = dontExecOptionsFirstTime.Length - 1; i >= 0; --i)
			dontExecOptionsFirstTime[i] = true;
		
		// Equivalent of using OnRollTilt(), OnPitchTilt()...
		SetRollInput(p.RollInputType, atStart);
		// Each widget is set from the Useful value after the Set call, not from the preset. With
		// atStart true, the stored value may differ from the preset's.
		if (GetRollJoystickCheck())
			RollJoystickCheckbox.isChecked = true;
		else
			RollTiltCheckbox.isChecked = true;

		SetRollOutput(p.RollOutputType, atStart);
		if (GetRollAngleCheck())
			RollAngleCheckbox.isChecked = true;
		else
			RollAngSpeedCheckbox.isChecked = true;

		SetRollSensitivity(p.RollSensitivity, atStart);
		RollSenseSlider.sliderValue = GetRollSensitivitySliderVal();

		SetRollSmoothness(p.RollSmoothness, atStart);
		RollSmoothSlider.sliderValue = GetRollSmoothnessSliderVal();

		SetPitchInput(p.PitchInputType, atStart);
		SetPitchInvert(p.PitchInvert, atStart, false);
		// The two joystick boxes encode invert as well as input. Tilt input shows a single box
		// whatever the invert value is.
		if (GetPitchJoystickCheck())
		{
			if (GetPitchInvertCheck())
				PitchJoystickInvertedCheckbox.isChecked = true;
			else
				PitchJoystickDirectCheckbox.isChecked = true;
		}
		else
			PitchTiltCheckbox.isChecked = true;

		SetPitchOutput(p.PitchOutputType, atStart);
		// Any output other than Circular or TiltAndCircular ticks the elevation box.
		int pitchMode = GetPitchModeCheck();
		if (pitchMode == 1)
			PitchAngleCheckbox.isChecked = true;
		else if (pitchMode == 2)
			PitchAngSpeedCheckbox.isChecked = true;
		else
			PitchElevationCheckbox.isChecked = true;

		SetPitchSensitivity(p.PitchSensitivity, atStart);
		PitchSenseSlider.sliderValue = GetPitchSensitivitySliderVal();

		SetPitchSmoothness(p.PitchSmoothness, atStart);
		PitchSmoothSlider.sliderValue = GetPitchSmoothnessSliderVal();

		SetSteerInput(p.SteerInputType, atStart);
		// Steer input is read as flag bits. The Tilt bit drives the tilt box, and the Circular bit
		// picks the circular joystick box over the x-axis box.
		Useful.MobileControlMethod steer = GetSteerInput();
		SteerTiltCheckbox.isChecked = ((steer & Useful.MobileControlMethod.Tilt) != 0);
		if ((steer & Useful.MobileControlMethod.Circular) != 0)
			SteerJoystickCircularCheckbox.isChecked = true;
		else
			SteerJoystickXAxisCheckbox.isChecked = true;

		SetSteerSpeedDepend(p.SteerDependsOnSpeed, atStart);
		SteerDependCheckbox.isChecked = GetSteerSpeedDependCheck();

		SetSteerSmooth(p.SteerSmooth, atStart);
		SteerSmoothCheckbox.isChecked = GetSteerSmoothCheck();

		SetSteerSensitivity(p.SteerSensitivity, atStart);
		SteerSenseSlider.sliderValue = GetSteerSensitivitySliderVal();

		SetMoveSensitivity(p.MoveSensitivity, atStart);
		MoveSenseSlider.sliderValue = GetMoveSensitivitySliderVal();

		SetRotateSensitivity(p.RotateSensitivity, atStart);
		RotateSenseSlider.sliderValue = GetRotateSensitivitySliderVal();
	}

	/// <summary>
	/// Called by outside objects/functions to alter sensitivity from this menu
	/// (e.g. by using the easy option buttons at the bottom of the pause menu).
	/// </summary>
	public void ChangeRollPitchSensitivityExternal(float sensitivity)
	{
		// Moves roll and pitch together so that their average reaches the target. Going down
		// scales both toward 0; going up lerps both toward 1. For example, with roll 0.4 and pitch
		// 0.6 (average 0.5), a target of 0.25 gives a fraction of 0.5, so 0.2 and 0.3. A target of
		// 0.75 gives a fraction of (0.75-0.5)/0.5 = 0.5, so 0.7 and 0.8.
		float current = GetCrtAverageSensitivity();
		float roll = Useful.RollSensitivity, pitch = Useful.PitchSensitivity;
		if (sensitivity <= current)
		{
			float fract = Mathf.InverseLerp(0, current, sensitivity);
			roll = Mathf.Lerp(0, roll, fract);
			pitch = Mathf.Lerp(0, pitch, fract);
		}
		else
		{
			float fract = Mathf.InverseLerp(current, 1, sensitivity);
			roll = Mathf.Lerp(roll, 1, fract);
			pitch = Mathf.Lerp(pitch, 1, fract);
		}

		// Raised before the slider is assigned, so the assignment's callback returns early instead
		// of saving again.
		dontExecOptionsFirstTime[0] = true;
		SetRollSensitivity(roll, false);
		RollSenseSlider.sliderValue = GetRollSensitivitySliderVal();

		dontExecOptionsFirstTime[2] = true;
		SetPitchSensitivity(pitch, false);
		PitchSenseSlider.sliderValue = GetPitchSensitivitySliderVal();
	}

	public float GetCrtAverageSensitivity()
	{
		// Uses the same measure as MobileControlPreset.AverageRollPitchSense.
		return (Useful.RollSensitivity + Useful.PitchSensitivity) * 0.5f;
	}

	private void OnSaveToPresetA()
	{
		SaveToPreset(IdxCustomPresetA, CustomPresetAKey);
	}

	private void OnSaveToPresetB()
	{
		SaveToPreset(IdxCustomPresetB, CustomPresetBKey);
	}

	private void SaveToPreset(int idx, string presetKey, bool playSound = true)
	{
		if (playSound)
			manager.PlayClickButtonSound();
		// Copies the live Useful settings into the slot, then writes it. Writing also re-enables
		// the slot's button when the copy is valid.
		Presets[idx].ChangeControlPreset();
		Presets[idx].SaveControlPreset(presetKey);
	}

	public void TrySaveCurrentSettingsToPreset()
	{
		// Fills the first invalid custom slot, A before B. When both slots are valid, nothing is
		// saved.
		if (!Presets[IdxCustomPresetA].IsValid)
			SaveToPreset(IdxCustomPresetA, CustomPresetAKey, false);
		else if (!Presets[IdxCustomPresetB].IsValid)
			SaveToPreset(IdxCustomPresetB, CustomPresetBKey, false);
	}

	/// <summary>
	/// Check if mobile option equals any preset; else, remove previous check from all presets.
	/// </summary>
	private void OnSettingsChange(bool playSound = true)
	{
		if (playSound)
			manager.PlayClickButtonSound();
		// Every preset is tested, so two identical presets can both end up checked. Matching uses
		// exact float equality.
		foreach (MobileControlPreset pItem in Presets)
		{
			if (pItem.IsSameAsSettings())
			{
				pItem.Checkbox.isClicked = false;
				pItem.Checkbox.isChecked = true;
			}
			else if (pItem.Checkbox.isChecked)
				pItem.Checkbox.isChecked = false;
		}
	}

	private void OnRollTilt(int val)
	{
		if (DontExecOptionCheck(val))
			return;
		SetRollInput(Useful.MobileControlMethod.Tilt);
		OnSettingsChange();
	}

	private void OnRollJoystick(int val)
	{
		if (DontExecOptionCheck(val))
			return;
		SetRollInput(Useful.MobileControlMethod.Joystick);
		OnSettingsChange();
	}

	private bool GetRollJoystickCheck()
	{
		return (Useful.RollInputType == Useful.MobileControlMethod.Joystick);
	}

	private void SetRollInput(Useful.MobileControlMethod inputType, bool atStart = false)
	{
		// With atStart, the stored int wins and the argument serves only as its default. The
		// result is always saved back, so the key exists after any Set.
		if (atStart)
			inputType = (Useful.MobileControlMethod)PlayerPrefs.GetInt(RollInputKey, (int)inputType);
		Useful.RollInputType = inputType;
		// Called after Useful is written, because RefreshRollCurves reads the new input type from
		// Useful.
		RefreshRollCurves();
		PlayerPrefs.SetInt(RollInputKey, (int)inputType);
	}

	private void OnRollAngle(int val)
	{
		if (DontExecOptionCheck(val))
			return;
		SetRollOutput(Useful.MobileControlMethod.Circular);
		OnSettingsChange();
	}

	private void OnRollAngSpeed(int val)
	{
		if (DontExecOptionCheck(val))
			return;
		SetRollOutput(Useful.MobileControlMethod.TiltAndCircular);
		OnSettingsChange();
	}

	private bool GetRollAngleCheck()
	{
		return (Useful.RollOutputType == Useful.MobileControlMethod.Circular);
	}

	private void SetRollOutput(Useful.MobileControlMethod outputType, bool atStart = false)
	{
		if (atStart)
			outputType = (Useful.MobileControlMethod)PlayerPrefs.GetInt(RollOutputKey, (int)outputType);
		Useful.RollOutputType = outputType;
		RefreshRollCurves();
		PlayerPrefs.SetInt(RollOutputKey, (int)outputType);
	}

	private void OnRollSensitivity(float sliderVal)
	{
		// Slider changes pass playSound false, unlike the toggle handlers, which click.
		if (DontExecOptions(0))
			return;
		SetRollSensitivity(sliderVal, false);
		OnSettingsChange(false);
	}

	private float GetRollSensitivitySliderVal()
	{
		return Useful.RollSensitivity;
	}

	private void SetRollSensitivity(float sliderVal, bool atStart = false)
	{
		if (atStart)
			sliderVal = PlayerPrefs.GetFloat(RollSenseKey, sliderVal);
		Useful.RollSensitivity = sliderVal;
		RefreshRollCurves();
		PlayerPrefs.SetFloat(RollSenseKey, sliderVal);
	}

	private void OnRollSmoothness(float sliderVal)
	{
		if (DontExecOptions(1))
			return;
		SetRollSmoothness(sliderVal, false);
		OnSettingsChange(false);
	}

	private float GetRollSmoothnessSliderVal()
	{
		return Useful.RollSmoothness;
	}

	private void SetRollSmoothness(float sliderVal, bool atStart = false)
	{
		if (atStart)
			sliderVal = PlayerPrefs.GetFloat(RollSmoothKey, sliderVal);
		Useful.RollSmoothness = sliderVal;
		RefreshRollCurves();
		PlayerPrefs.SetFloat(RollSmoothKey, sliderVal);
	}

	private void OnPitchTilt(int val)
	{
		if (DontExecOptionCheck(val))
			return;
		SetPitchInput(Useful.MobileControlMethod.Tilt);
		// Tilt input always turns invert on. Only the two joystick choices let the player pick
		// between inverted and direct.
		SetPitchInvert(true);
		OnSettingsChange();
	}

	private void OnPitchJoystickInverted(int val)
	{
		if (DontExecOptionCheck(val))
			return;
		SetPitchInput(Useful.MobileControlMethod.Joystick);
		SetPitchInvert(true);
		OnSettingsChange();
	}

	private void OnPitchJoystickDirect(int val)
	{
		if (DontExecOptionCheck(val))
			return;
		SetPitchInput(Useful.MobileControlMethod.Joystick);
		SetPitchInvert(false);
		OnSettingsChange();
	}

	private bool GetPitchJoystickCheck()
	{
		return (Useful.PitchInputType == Useful.MobileControlMethod.Joystick);
	}

	private void SetPitchInput(Useful.MobileControlMethod inputType, bool atStart = false)
	{
		if (atStart)
			inputType = (Useful.MobileControlMethod)PlayerPrefs.GetInt(PitchInputKey, (int)inputType);
		Useful.PitchInputType = inputType;
		RefreshPitchCurves();
		PlayerPrefs.SetInt(PitchInputKey, (int)inputType);
	}

	private void OnPitchAngle(int val)
	{
		if (DontExecOptionCheck(val))
			return;
		SetPitchOutput(Useful.MobileControlMethod.Circular);
		OnSettingsChange();
	}

	private void OnPitchAngSpeed(int val)
	{
		if (DontExecOptionCheck(val))
			return;
		SetPitchOutput(Useful.MobileControlMethod.TiltAndCircular);
		OnSettingsChange();
	}

	private void OnPitchElevation(int val)
	{
		if (DontExecOptionCheck(val))
			return;
		SetPitchOutput(Useful.MobileControlMethod.Elevation);
		OnSettingsChange();
	}

	/// <summary>
	/// Returns 1 if its angle, 2 if angle+speed, 3 if elevation.
	/// </summary>
	private int GetPitchModeCheck()
	{
		if (Useful.PitchOutputType == Useful.MobileControlMethod.Circular)
			return 1;
		else if (Useful.PitchOutputType == Useful.MobileControlMethod.TiltAndCircular)
			return 2;
		return 3;
	}

	private void SetPitchOutput(Useful.MobileControlMethod outputType, bool atStart = false)
	{
		if (atStart)
			outputType = (Useful.MobileControlMethod)PlayerPrefs.GetInt(PitchOutputKey, (int)outputType);
		Useful.PitchOutputType = outputType;
		RefreshPitchCurves();
		PlayerPrefs.SetInt(PitchOutputKey, (int)outputType);
	}

	private void OnPitchInvertedKeyboard(int val)
	{
		if (DontExecOptionCheck(val))
			return;
		// Invert is set with keyboard true, so the key labels are rewritten. The click sound is
		// played here because OnSettingsChange is not called.
		SetPitchInvert((val > 0), false, true);
		manager.PlayClickButtonSound();
	}

	private bool GetPitchInvertCheck()
	{
		return Useful.PitchInvert;
	}

	/// <summary>
	/// Set whether mobile pitch input should be natural (move phone forward to move forward).
	/// </summary>
	public void SetPitchInvert(bool val, bool atStart = false, bool keyboard = false)
	{
		if (atStart)
			val = (PlayerPrefs.GetInt(PitchInvertKey, val ? 1 : 0) > 0);
		Useful.PitchInvert = val;
		PlayerPrefs.SetInt(PitchInvertKey, val ? 1 : 0);

		if (keyboard)
		{
			// When invert is on, the keys bound to the up labels show "Pitch Down" and the down
			// keys show "Pitch Up".
			string upVal = val ? "Pitch\nDown" : "Pitch\nUp";
			foreach (UILabel l in KeyboardUpLabels)
				l.text = upVal;
			string downVal = val ? "Pitch\nUp" : "Pitch\nDown";
			foreach (UILabel l in KeyboardDownLabels)
				l.text = downVal;
		}
	}

	private void OnPitchSensitivity(float sliderVal)
	{
		if (DontExecOptions(2))
			return;
		SetPitchSensitivity(sliderVal, false);
		OnSettingsChange(false);
	}

	private float GetPitchSensitivitySliderVal()
	{
		return Useful.PitchSensitivity;
	}

	private void SetPitchSensitivity(float sliderVal, bool atStart = false)
	{
		if (atStart)
			sliderVal = PlayerPrefs.GetFloat(PitchSenseKey, sliderVal);
		Useful.PitchSensitivity = sliderVal;
		RefreshPitchCurves();
		PlayerPrefs.SetFloat(PitchSenseKey, sliderVal);
	}

	private void OnPitchSmoothness(float sliderVal)
	{
		if (DontExecOptions(3))
			return;
		SetPitchSmoothness(sliderVal, false);
		OnSettingsChange(false);
	}

	private float GetPitchSmoothnessSliderVal()
	{
		return Useful.PitchSmoothness;
	}

	private void SetPitchSmoothness(float sliderVal, bool atStart = false)
	{
		if (atStart)
			sliderVal = PlayerPrefs.GetFloat(PitchSmoothKey, sliderVal);
		Useful.PitchSmoothness = sliderVal;
		RefreshPitchCurves();
		PlayerPrefs.SetFloat(PitchSmoothKey, sliderVal);
	}

	private void OnSteerTilt(int val)
	{
		if (DontExecOptionCheck(val))
			return;
		// Toggling tilt keeps the joystick shape. For example, from Circular, val 2 gives
		// TiltAndCircular and -2 gives Circular. Without the Circular bit, the result is Tilt or
		// Joystick.
		Useful.MobileControlMethod steerVal = GetSteerInput();
		if ((steerVal & Useful.MobileControlMethod.Circular) != 0)
			steerVal = (val > 0) ? Useful.MobileControlMethod.TiltAndCircular : Useful.MobileControlMethod.Circular;
		else
			steerVal = (val > 0) ? Useful.MobileControlMethod.Tilt : Useful.MobileControlMethod.Joystick;
		SetSteerInput(steerVal);
		OnSettingsChange();
	}

	private void OnSteerJoystickXAxis(int val)
	{
		if (DontExecOptionCheck(val))
			return;
		Useful.MobileControlMethod steerVal = GetSteerInput();
		// Choosing the x-axis joystick keeps tilt when the Tilt bit is set, giving Tilt; otherwise
		// it gives Joystick.
		if ((steerVal & Useful.MobileControlMethod.Tilt) != 0)
			steerVal = Useful.MobileControlMethod.Tilt;
		else
			steerVal = Useful.MobileControlMethod.Joystick;
		SetSteerInput(steerVal);
		OnSettingsChange();
	}

	private void OnSteerJoystickCircular(int val)
	{
		if (DontExecOptionCheck(val))
			return;
		Useful.MobileControlMethod steerVal = GetSteerInput();
		// Choosing the circular joystick keeps tilt when the Tilt bit is set, giving
		// TiltAndCircular; otherwise it gives Circular.
		if ((steerVal & Useful.MobileControlMethod.Tilt) != 0)
			steerVal = Useful.MobileControlMethod.TiltAndCircular;
		else
			steerVal = Useful.MobileControlMethod.Circular;
		SetSteerInput(steerVal);
		OnSettingsChange();
	}

	// inputType can be: 0 (joystick x-axis), 1 (tilt or joystick x-axis), 2 (joystick circular), 3 (tilt or joystick circular).
	private Useful.MobileControlMethod GetSteerInput()
	{
		return Useful.SteerInputType;
	}

	private void SetSteerInput(Useful.MobileControlMethod inputType, bool atStart = false)
	{
		if (atStart)
			inputType = (Useful.MobileControlMethod)PlayerPrefs.GetInt(SteerInputKey, (int)inputType);
		// Steer, move and rotate have no graph, so their Set methods skip the curve refresh.
		Useful.SteerInputType = inputType;
		PlayerPrefs.SetInt(SteerInputKey, (int)inputType);
	}

	private void OnSteerSpeedDepend(int val)
	{
		if (DontExecOptionCheck(val))
			return;
		SetSteerSpeedDepend((val > 0), false);
		OnSettingsChange();
	}

	private bool GetSteerSpeedDependCheck()
	{
		return Useful.SteerDependsOnSpeed;
	}

	public void SetSteerSpeedDepend(bool val, bool atStart = false)
	{
		if (atStart)
			val = (PlayerPrefs.GetInt(SteerDependKey, val ? 1 : 0) > 0);
		Useful.SteerDependsOnSpeed = val;
		PlayerPrefs.SetInt(SteerDependKey, val ? 1 : 0);
	}

	private void OnSteerSmooth(int val)
	{
		if (DontExecOptionCheck(val))
			return;
		SetSteerSmooth((val > 0), false);
		OnSettingsChange();
	}

	private bool GetSteerSmoothCheck()
	{
		return Useful.SteerSmooth;
	}

	/// <summary>
	/// Set whether steering should use a lerp resulting in smoother turns.
	/// </summary>
	public void SetSteerSmooth(bool val, bool atStart = false)
	{
		if (atStart)
			val = (PlayerPrefs.GetInt(SteerSmoothKey, val ? 1 : 0) > 0);
		Useful.SteerSmooth = val;
		PlayerPrefs.SetInt(SteerSmoothKey, val ? 1 : 0);
	}

	private void OnSteerSensitivity(float sliderVal)
	{
		if (DontExecOptions(4))
			return;
		SetSteerSensitivity(sliderVal, false);
		OnSettingsChange(false);
	}

	private float GetSteerSensitivitySliderVal()
	{
		return Useful.SteerSensitivity;
	}

	private void SetSteerSensitivity(float sliderVal, bool atStart = false)
	{
		if (atStart)
			sliderVal = PlayerPrefs.GetFloat(SteerSenseKey, sliderVal);
		Useful.SteerSensitivity = sliderVal;
		PlayerPrefs.SetFloat(SteerSenseKey, sliderVal);
	}

	private void OnMoveSensitivity(float sliderVal)
	{
		if (DontExecOptions(5))
			return;
		SetMoveSensitivity(sliderVal, false);
		OnSettingsChange(false);
	}

	private float GetMoveSensitivitySliderVal()
	{
		return Useful.MoveSensitivity;
	}

	private void SetMoveSensitivity(float sliderVal, bool atStart = false)
	{
		if (atStart)
			sliderVal = PlayerPrefs.GetFloat(MoveSenseKey, sliderVal);
		Useful.MoveSensitivity = sliderVal;
		PlayerPrefs.SetFloat(MoveSenseKey, sliderVal);
	}

	private void OnRotateSensitivity(float sliderVal)
	{
		if (DontExecOptions(6))
			return;
		SetRotateSensitivity(sliderVal, false);
		OnSettingsChange(false);
	}

	private float GetRotateSensitivitySliderVal()
	{
		return Useful.RotateSensitivity;
	}

	private void SetRotateSensitivity(float sliderVal, bool atStart = false)
	{
		if (atStart)
			sliderVal = PlayerPrefs.GetFloat(RotateSenseKey, sliderVal);
		Useful.RotateSensitivity = sliderVal;
		PlayerPrefs.SetFloat(RotateSenseKey, sliderVal);
	}

	/// <summary>
	/// Recreates roll curves as world coords (y axis midpoint, x axis from left)
	/// and plots round dots for in/out there (full map whole zero-to-one invterval).
	/// </summary>
	private void RefreshRollCurves()
	{
		// Regenerated first, because the dots are placed from Useful.RollInputOutput.
		Useful.GenerateRollCurves();

		// Width of graph in world units; calculate scales and new positions for dots.
		float xScale = GraphsWidth - GraphsBorder * 2;
		// Tilt input values are divided by 90 so that 0..90 spans the plot, while other inputs are
		// taken as 0..1. For example, with xScale 88, a tilt input of 45 lands 44 units right of
		// inPos.
		float inScale = xScale / (Useful.RollInputType == Useful.MobileControlMethod.Tilt ? 90 : 1);
		float outScale = xScale / (Useful.RollOutputType == Useful.MobileControlMethod.Circular ? 90 : 1);
		float inPos = RollGraphArea.localPosition.x + GraphsBorder;
		// The vertical origin is the graph area's y position plus the border, and each output
		// value is scaled the same way as the input.
		float outPos = RollGraphArea.localPosition.y + GraphsBorder;
		int num = Mathf.Min(RollGraphDots.Length, Useful.RollInputOutput.Length);

		for (int i = 0; i < num; ++i)
		{
			Vector2 v = Useful.RollInputOutput[i];
			Useful.ChangeTransformLocalPos(RollGraphDots[i], Useful.ElemName.XY, new float[] { inPos + inScale * v.x, outPos + outScale * v.y });
		}
	}

	/// <summary>
	/// Exactly the same as roll, but for pitch.
	/// </summary>
	private void RefreshPitchCurves()
	{
		Useful.GeneratePitchCurves();

		float xScale = GraphsWidth - GraphsBorder * 2;
		float inScale = xScale / (Useful.PitchInputType == Useful.MobileControlMethod.Tilt ? 90 : 1);
		// Unlike roll, every pitch output except TiltAndCircular is divided by 90.
		float outScale = xScale / (Useful.PitchOutputType != Useful.MobileControlMethod.TiltAndCircular ? 90 : 1);
		float inPos = PitchGraphArea.localPosition.x + GraphsBorder;
		float outPos = PitchGraphArea.localPosition.y + GraphsBorder;
		int num = Mathf.Min(PitchGraphDots.Length, Useful.PitchInputOutput.Length);

		for (int i = 0; i < num; ++i)
		{
			Vector2 v = Useful.PitchInputOutput[i];
			Useful.ChangeTransformLocalPos(PitchGraphDots[i], Useful.ElemName.XY, new float[] { inPos + inScale * v.x, outPos + outScale * v.y });
		}
	}

	/// <summary>
	/// Mobile options. If it doesn't have a preset, it's blank.
	/// </summary>
	[System.Serializable]
	public sealed class MobileControlPreset
	{
		/// <summary>
		/// The number of floats in a stored preset: one per field below, excluding Checkbox.
		/// </summary>
		public const int NumDataPoints = 15;
		/// <summary>
		/// At 100, this default is at or above the 99 threshold in IsValid, so slots filled from it
		/// read as invalid.
		/// </summary>
		public const float DefaultValue = 100.0f;

		/// <summary>
		/// After each load or save, the UIButton on this checkbox is enabled only when the preset
		/// is valid.
		/// </summary>
		public UICheckbox Checkbox;

		// Roll: input, output, smoothness, sensitivity.
		[Space(5)]
		public Useful.MobileControlMethod RollInputType;
		public Useful.MobileControlMethod RollOutputType;
		public float RollSensitivity;
		public float RollSmoothness;

		// Pitch: input, output, invert, sensitivity, smoothness.
		[Space(5)]
		public Useful.MobileControlMethod PitchInputType;
		public Useful.MobileControlMethod PitchOutputType;
		public bool PitchInvert;
		public float PitchSensitivity;
		public float PitchSmoothness;

		// Steer.
		[Space(5)]
		public Useful.MobileControlMethod SteerInputType;
		public bool SteerDependsOnSpeed;
		public bool SteerSmooth;
		public float SteerSensitivity;

		// Move, rotate.
		[Space(5)]
		public float MoveSensitivity;
		public float RotateSensitivity;

		public bool IsValid
		{
			// Validity depends only on RollSmoothness being below 99, so real presets must keep it
			// under that.
			get { return RollSmoothness < 99.0f; }
		}

		public float AverageRollPitchSense
		{
			get { return 0.5f * (RollSensitivity + PitchSensitivity); }
		}

		public void LoadControlPreset(string presetKey)
		{
			// Slot layout: enums are stored as their int values and bools as 1/0, read back with >
			// 0.5. Smoothness sits at index 2 and 7, before sensitivity at 3 and 8.
			// SaveControlPreset must keep the same indexes.
			float[] data = PlayerPrefsX.GetFloatArray(presetKey, MobileControlPreset.DefaultValue, MobileControlPreset.NumDataPoints);
			RollInputType = (Useful.MobileControlMethod)(int)data[0];
			RollOutputType = (Useful.MobileControlMethod)(int)data[1];
			RollSmoothness = data[2];
			RollSensitivity = data[3];
			PitchInputType = (Useful.MobileControlMethod)(int)data[4];
			PitchOutputType = (Useful.MobileControlMethod)(int)data[5];
			PitchInvert = data[6] > 0.5f;
			PitchSmoothness = data[7];
			PitchSensitivity = data[8];
			SteerInputType = (Useful.MobileControlMethod)(int)data[9];
			SteerDependsOnSpeed = data[10] > 0.5f;
			SteerSmooth = data[11] > 0.5f;
			SteerSensitivity = data[12];
			MoveSensitivity = data[13];
			RotateSensitivity = data[14];

			Checkbox.GetComponent<UIButton>().isEnabled = IsValid;
		}

		public void SaveControlPreset(string presetKey)
		{
			float[] dataToSave = new float[MobileControlPreset.NumDataPoints];
			// Index order here must match LoadControlPreset exactly, or saved presets will load
			// into the wrong fields.
			dataToSave[0] = (int)RollInputType;
			dataToSave[1] = (int)RollOutputType;
			dataToSave[2] = RollSmoothness;
			dataToSave[3] = RollSensitivity;
			dataToSave[4] = (int)PitchInputType;
			dataToSave[5] = (int)PitchOutputType;
			dataToSave[6] = PitchInvert ? 1 : 0;
			dataToSave[7] = PitchSmoothness;
			dataToSave[8] = PitchSensitivity;
			dataToSave[9] = (int)SteerInputType;
			dataToSave[10] = SteerDependsOnSpeed ? 1 : 0;
			dataToSave[11] = SteerSmooth ? 1 : 0;
			dataToSave[12] = SteerSensitivity;
			dataToSave[13] = MoveSensitivity;
			dataToSave[14] = RotateSensitivity;
			PlayerPrefsX.SetFloatArray(presetKey, dataToSave);

			Checkbox.GetComponent<UIButton>().isEnabled = IsValid;
		}

		public void ChangeControlPreset()
		{
			// Only copies the live values; neither saving nor the checkbox state happens here.
			RollInputType = Useful.RollInputType;
			RollOutputType = Useful.RollOutputType;
			RollSmoothness = Useful.RollSmoothness;
			RollSensitivity = Useful.RollSensitivity;

			PitchInputType = Useful.PitchInputType;
			PitchOutputType = Useful.PitchOutputType;
			PitchInvert = Useful.PitchInvert;
			PitchSmoothness = Useful.PitchSmoothness;
			PitchSensitivity = Useful.PitchSensitivity;

			SteerInputType = Useful.SteerInputType;
			SteerDependsOnSpeed = Useful.SteerDependsOnSpeed;
			SteerSmooth = Useful.SteerSmooth;
			SteerSensitivity = Useful.SteerSensitivity;

			MoveSensitivity = Useful.MoveSensitivity;
			RotateSensitivity = Useful.RotateSensitivity;
		}

		public bool IsSameAsSettings()
		{
			// Compares all 15 stored values. The floats use exact equality, so a slider left even
			// slightly off a preset's value breaks the match.
			if (RollInputType != Useful.RollInputType) return false;
			if (RollOutputType != Useful.RollOutputType) return false;
			if (RollSmoothness != Useful.RollSmoothness) return false;
			if (RollSensitivity != Useful.RollSensitivity) return false;

			if (PitchInputType != Useful.PitchInputType) return false;
			if (PitchOutputType != Useful.PitchOutputType) return false;
			if (PitchInvert != Useful.PitchInvert) return false;
			if (PitchSmoothness != Useful.PitchSmoothness) return false;
			if (PitchSensitivity != Useful.PitchSensitivity) return false;

			if (SteerInputType != Useful.SteerInputType) return false;
			if (SteerDependsOnSpeed != Useful.SteerDependsOnSpeed) return false;
			if (SteerSmooth != Useful.SteerSmooth) return false;
			if (SteerSensitivity != Useful.SteerSensitivity) return false;

			if (MoveSensitivity != Useful.MoveSensitivity) return false;
			if (RotateSensitivity != Useful.RotateSensitivity) return false;

			return true;
		}
	}
}
