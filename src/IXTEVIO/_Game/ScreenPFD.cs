/*
 * Draws a primary flight display each frame: speed and altitude tapes with numeric readouts, a
 * pitch ladder turned by roll, a flight-path icon, a ground bar and a ground-distance readout.
 * ExplicitInit must run first, because it sets the tape scroll factors and the gyro text pieces
 * from the Inspector settings and the label scales. Each Update rebuilds every tape's text in the
 * builder sb. It scrolls each tape by how far the value lies inside one tape cycle. It ends with
 * UpdateHeadingDisplay, which is empty here and filled in by subclasses.
 */
#region Using Statements
using System.Collections.Generic;
using UnityEngine;
#endregion

// ========================================================////

public class ScreenPFD : ScreenCockpit {
	/// <summary>
	/// The speed tape scrolls through this many intervals before its text is rebuilt around a new
	/// base value. With the defaults, one cycle spans 6 × 25 = 150 units.
	/// </summary>
	public float SpeedTapeMaxMoveIntervals	= 6f;
	public int SpeedTapeValPerInterval		= 25;
	/// <summary>
	/// This is the number of text lines above the base value. The tape text gets twice this many
	/// lines.
	/// </summary>
	public int SpeedTapeTextMidLineIdx		= 12;

	public float AltTapeMaxMoveIntervals	= 6f;
	public int AltTapeValPerInterval		= 50;
	public int AltTapeTextMidLineIdx		= 12;

	public float GyroTapeMaxMoveIntervals	= 3f;	// A min value of 1 should be kept
	public int GyroTapeValPerInterval		= 5;
	public int GyroTapeTextMidLineIdx		= 5;
	/// <summary>
	/// These blank lines follow each gyro text line, and factorGyroTape counts them as extra line
	/// height.
	/// </summary>
	public int GyroSpaceEmptyLines			= 1;

	[Space(5)]
	public UILabel SpeedLabel;
	public UILabel SpeedUnitLabel;
	public UILabel SpeedTape;

	[Space(5)]
	public UILabel AltLabel;
	public UILabel AltUnitLabel;
	public UILabel AltTape;

	[Space(5)]
	public UILabel DistGndLabel;

	[Space(5)]
	public Transform Gyro;
	public UILabel GyroTape;
	public Transform GyroGround;

	[Space(5)]
	public UIWidget PitchAngIcon;
	public Transform VectorIcon;

	private AircraftPhysics aircraft;
	private string specialCharTape;

	private float maxValSpeedTape;
	private float factorSpeedTape;
	private float prevSpeedConversionFactor;

	private float maxValAltTape;
	private float factorAltTape;
	private float prevAltConversionFactor;

	private float maxValGyroTape;
	private float factorGyroTape;
	private float maxDispGyroGround;

	private string charSequenceGyroTapePlus;
	private string charSequenceGyroTapeMinus;
	private string charSequenceGyroHorizon;

	// ------

	#region Unity Lifecycle

	// ---

	public override void ExplicitInit(PhysSystem physSystem) {
		base.ExplicitInit(physSystem);

		aircraft						= physSystem as AircraftPhysics;
		// The first character of AltTape's initial text becomes the tick glyph used in the gyro
		// sequences, so that label must not start empty.
		specialCharTape				= AltTape.text[0].ToString();

		maxValSpeedTape					= SpeedTapeValPerInterval * SpeedTapeMaxMoveIntervals;
		// This is the scroll distance per displayed unit. A full cycle of maxValSpeedTape moves
		// the tape by localScale.y × intervals − 1. For example, a y scale of 10 gives (60 − 1) /
		// 150 ≈ 0.39 per unit.
		factorSpeedTape					= (SpeedTape.transform.localScale.y * SpeedTapeMaxMoveIntervals - 1f) / maxValSpeedTape;

		maxValAltTape					= AltTapeValPerInterval * AltTapeMaxMoveIntervals;
		factorAltTape					= (AltTape.transform.localScale.y * AltTapeMaxMoveIntervals - 1f) / maxValAltTape;

		maxValGyroTape					= GyroTapeValPerInterval * GyroTapeMaxMoveIntervals;
		// The factor multiplies by (GyroSpaceEmptyLines + 1) because each labelled line is
		// followed by that many blank lines. With the defaults, one cycle covers 5 × 3 = 15
		// degrees.
		factorGyroTape					= (GyroTape.transform.localScale.y * GyroTapeMaxMoveIntervals * (GyroSpaceEmptyLines + 1f) - 1f) / maxValGyroTape;
		// The ground bar can move at most half its own height up or down.
		maxDispGyroGround				= GyroGround.localScale.y * 0.5f;

		// The gyro text uses three fixed pieces: tick, six spaces, tick for positive pitch; dashes
		// around the spaces for negative pitch; and ten ticks for the horizon line.
		sb.Remove(0, sb.Length);
		sb.Append(specialCharTape);
		sb.Append("      ");
		sb.Append(specialCharTape);
		charSequenceGyroTapePlus		= sb.ToString();

		sb.Remove(0, sb.Length);
		sb.Append("--");
		sb.Append("      ");
		sb.Append("--");
		charSequenceGyroTapeMinus		= sb.ToString();

		sb.Remove(0, sb.Length);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		charSequenceGyroHorizon			= sb.ToString();
	}

	// ---

	private void Update() {
		UpdateSpeedDisplay();
		UpdateAltDisplay();
		UpdateGyroDisplay();
		UpdateHeadingDisplay();

		// Update the icons depths 
		if (PitchAngIcon.depth < 1) {
			// Raises the pitch icon's depth by one per frame until it reaches 1.
			PitchAngIcon.depth++;
		}
	}
	
	#endregion

	private void UpdateSpeedDisplay() {
		float waitConversionFactor	= Useful.GetSpeedConversion();
		// The readout keeps the sign of the speed, so reverse motion shows as negative. The tape
		// below clamps it to zero.
		float crtVal				= aircraft.FwdAndBackSpeed * waitConversionFactor;

		// Update the text label
		SpeedLabel.text				= crtVal.ToString("F0");
		
		// Update the tape label
		crtVal						= Mathf.Max(0f, crtVal);
		// Example with the defaults: a speed of 170 gives remainder 20, which scrolls the tape,
		// and base 150. The 24 lines then run from 450 down to −125, and the negative lines are
		// left blank.
		float remainder				= crtVal % maxValSpeedTape;
		float tapeYValue			= remainder * factorSpeedTape;
		Useful.ChangeTransformLocalPos(SpeedTape.transform, Useful.ElemName.Y, -tapeYValue);

		// Compute the tape text
		sb.Remove(0, sb.Length);
		bool showText				= true;
		int curLabelValue			= (int) (crtVal - remainder);
		for (int i = 0, l = SpeedTapeTextMidLineIdx * 2; i < l; i++) {
			int crtV				= curLabelValue + (SpeedTapeTextMidLineIdx - i) * SpeedTapeValPerInterval;

			if (crtV >= 0) {
				// Only even lines carry a number and odd lines are a bare tick, so labels appear
				// every 50 units with the defaults.
				if (showText) {
					sb.Append(crtV.ToString());
				}
				sb.AppendLine("-");

			} else {
				sb.AppendLine();
			}

			showText				= !showText;
		}
		SpeedTape.text				= sb.ToString();

		// Update the unit label
		if (prevSpeedConversionFactor != waitConversionFactor) {
			prevSpeedConversionFactor	= waitConversionFactor;
			SpeedUnitLabel.text			= Useful.GetSpeedUnitString();
		}
	}

	private void UpdateAltDisplay() {
		// Update the text label
		float waitConversionFactor	= Useful.GetAltitudeConversion();
		float crtVal				= aircraft.Altitude * waitConversionFactor;
		AltLabel.text				= crtVal.ToString("F0");
		
		// Update the tape label
		crtVal						= Mathf.Max(0f, crtVal);
		// This works like the speed tape, but the base is a multiple of 300 with the defaults.
		// Numbers sit to the right of the tick, and unlabelled lines show "--".
		float remainder				= crtVal % maxValAltTape;
		float tapeYValue			= remainder * factorAltTape;
		Useful.ChangeTransformLocalPos(AltTape.transform, Useful.ElemName.Y, -tapeYValue);

		// Compute the tape text
		sb.Remove(0, sb.Length);
		bool showText				= true;
		int curLabelValue			= (int) (crtVal - remainder);
		for (int i = 0, l = AltTapeTextMidLineIdx * 2; i < l; i++) {
			int crtV				= curLabelValue + (AltTapeTextMidLineIdx - i) * AltTapeValPerInterval;

			if (crtV >= 0) {
				if (showText) {
					sb.Append("-");
					sb.AppendLine(crtV.ToString());
				} else {
					sb.AppendLine("--");
				}

			} else {
				sb.AppendLine();
			}

			showText				= !showText;
		}
		AltTape.text				= sb.ToString();

		// Update the unit label
		if (prevAltConversionFactor != waitConversionFactor) {
			prevAltConversionFactor = waitConversionFactor;
			AltUnitLabel.text		= Useful.GetAltitudeUnitString();
		}

		// Update the ground distance text
		if (aircraft.GroundDist < 1500.5f) {
			DistGndLabel.text		= (Mathf.Max(0f, aircraft.GroundDist) * waitConversionFactor).ToString("F0");
		} else if (DistGndLabel.text.Length > 0) {
			DistGndLabel.text		= string.Empty;
		}
	}

	private void UpdateGyroDisplay() {
		// Update the tape text
		float pitchAng				= -aircraft.PitchAngle * Mathf.Rad2Deg;
		float rollAng				= aircraft.RollAngle * Mathf.Rad2Deg;

		// The remainder keeps the sign of the pitch. Example: a pitch of −22 gives remainder −7
		// and base −15. The ten lines are then 10, 5, 0 … −35, plus a final −40 line.
		float pitchSign				= Mathf.Sign(pitchAng);
		float remainder				= pitchSign * ((pitchSign * pitchAng) % maxValGyroTape);
		float yOffsetTape			= remainder * factorGyroTape;
		Useful.ChangeTransformLocalPos(GyroTape.transform, Useful.ElemName.Y, -yOffsetTape);

		sb.Remove(0, sb.Length);
		int curLabelValue			= (int) (pitchAng - remainder);
		for (int i = 0, l = GyroTapeTextMidLineIdx * 2; i < l; i++) {
			AppendGyroTextLine(curLabelValue + (GyroTapeTextMidLineIdx - i) * GyroTapeValPerInterval);
		}

		int valHigh					= GyroTapeTextMidLineIdx;
		AppendGyroTextLine(curLabelValue + (-valHigh) * GyroTapeValPerInterval, true);

		GyroTape.text				= sb.ToString();

		// Update the icon and the gyro
		Useful.ChangeTransformLocalPos(VectorIcon.transform, Useful.ElemName.XY, aircraft.AngleDeflection * factorGyroTape, -aircraft.AngleOfAttack * factorGyroTape);
		Useful.ChangeTransformLocalEulers(Gyro, Useful.ElemName.Z, rollAng);

		yOffsetTape					= -pitchAng * factorGyroTape;
		Useful.ChangeTransformLocalPos(GyroGround, Useful.ElemName.Y, Mathf.Clamp(yOffsetTape, -maxDispGyroGround, maxDispGyroGround));

		// Update the rotation of the pitch representation in order to still point toward the vertical (using the level horizon as reference)
		Useful.ChangeTransformLocalEulers(PitchAngIcon.transform.parent, Useful.ElemName.Z, -rollAng);
	}

	/// <summary>
	/// Values beyond ±90 are folded back, so 100 shows as 80. A non-zero line is the number, the
	/// tick or dash sequence, then the number again. Zero gives the horizon line. With lastOne set,
	/// the trailing newline and blank lines are left off.
	/// </summary>
	private void AppendGyroTextLine(int iVal, bool lastOne = false) {
		string strToDisplay;

		if (iVal != 0) {
			int sign			= Useful.Sign(iVal);
			int iVal2			= iVal * sign;
			if (iVal2 > 90) {
				iVal2			= 180 - iVal2;
				iVal			= sign * iVal2;
			}
			strToDisplay		= iVal2.ToString();
			sb.Append(strToDisplay);

			sb.Append(sign > 0 ? charSequenceGyroTapePlus : charSequenceGyroTapeMinus);

		} else {
			strToDisplay		= charSequenceGyroHorizon;
		}

		if (!lastOne) {
			sb.AppendLine(strToDisplay);

			if (GyroSpaceEmptyLines > 0) {
				for (int i = GyroSpaceEmptyLines; i > 0; i--) {
					sb.AppendLine();
				}
			}

		} else {
			sb.Append(strToDisplay);
		}
	}

	// Behavior is overridden by the derived screens
	protected virtual void UpdateHeadingDisplay() {

	}

}
