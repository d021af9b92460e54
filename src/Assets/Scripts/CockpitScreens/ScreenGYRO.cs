/*
 * Renders an artificial horizon: a gyro rotated by roll, a scrolling pitch-ladder text tape, and a
 * ground plate shifted by pitch. ExplicitInit derives scale factors from the tape and ground
 * transforms and prebuilds runs of the tape label's first character. Update and AppendGyroTextLine
 * then reuse those runs every frame through the StringBuilder shared with the base class. The tape
 * label therefore needs its first character set before init.
 */
using UnityEngine;

public class ScreenGYRO : ScreenCockpit
{
	[Space(5)]
	public Transform Gyro;
	public UILabel GyroTape;
	public Transform GyroGround;
	
	public float GyroTapeMaxMoveIntervals = 3;
	public int GyroTapeValPerInterval = 10;
	public int GyroTapeTextMidLineIdx = 5;
	
	override public void ExplicitInit(PhysSystem physSystem)
	{
		base.ExplicitInit(physSystem);
		aircraft = physSystem as AircraftPhysics;
		specialCharTape = GyroTape.text[0].ToString();
		maxValGyroTape = GyroTapeValPerInterval * GyroTapeMaxMoveIntervals;
		// Converts degrees of pitch into a local Y offset of the tape, e.g. tape scale y 20 with 3
		// intervals of 10 gives (20*3*2-1)/30, about 3.97 per degree.
		factorGyroTape = (((GyroTape.transform.localScale.y * GyroTapeMaxMoveIntervals) * 2.0f - 1.0f) /
								maxValGyroTape);
		maxDispGyroGround = GyroGround.localScale.y * 0.5f;

		// Sequences of special character to draw a tape line.
		// Computed once to increase performance.
		sb.Remove(0, sb.Length);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		charSequenceLines = sb.ToString();
		
		sb.Remove(0, sb.Length);
		sb.Append(specialCharTape);
		charSequenceInterLines = sb.ToString();
		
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
		sb.Append(specialCharTape);
		sb.Append(specialCharTape);
		charSequenceGyroHorizon = sb.ToString();		
	}
	
	void Update()
	{
		float pitch = -aircraft.PitchAngle * Mathf.Rad2Deg;
		float roll = aircraft.RollAngle * Mathf.Rad2Deg;
		
		float tapeSign = Mathf.Sign(pitch);
		// Remainder of pitch within one tape span, keeping pitch's sign. E.g. pitch 47 with span
		// 30 gives 17, so the tape scrolls by 17 degrees' worth and the labels restart from 30.
		float pitch2 = tapeSign * (tapeSign * pitch % maxValGyroTape);
		float dispPitchWhole = pitch2 * factorGyroTape;
		Useful.ChangeTransformLocalPos(GyroTape.transform, Useful.ElemName.Y, -dispPitchWhole);
		sb.Remove(0, sb.Length);
		int pitchInt = (int) (pitch - pitch2);
		// Writes 2*midIdx lines from midIdx intervals above pitchInt downward, then one last line
		// without a newline. With the defaults and pitchInt 30, the values run 80, 70 ... -10,
		// then -20.
		for(int ii = 0, imax = GyroTapeTextMidLineIdx * 2 ; ii < imax; ii++)
		{
			AppendGyroTextLine(pitchInt + ((GyroTapeTextMidLineIdx - ii) * GyroTapeValPerInterval));
		}
		AppendGyroTextLine(pitchInt + (-GyroTapeTextMidLineIdx * GyroTapeValPerInterval), true);
		GyroTape.text = sb.ToString();
		Useful.ChangeTransformLocalEulers(Gyro, Useful.ElemName.Z, roll);
		
		// Unlike the tape, the ground plate uses the full pitch, clamped to half its height.
		float dispHorPLocalPos = -pitch * factorGyroTape;
		Useful.ChangeTransformLocalPos(GyroGround, Useful.ElemName.Y,
					Mathf.Clamp(dispHorPLocalPos, -maxDispGyroGround, maxDispGyroGround));
	}
	
	/// <summary>
	/// A non-zero value is written as value, three tape characters, then the value again. Values
	/// past 90 fold back and show unsigned (100 becomes 80, -120 shows 60). Zero is drawn as the
	/// twelve-character horizon line instead. Non-final lines end with a newline plus a
	/// one-character spacer line.
	/// </summary>
	void AppendGyroTextLine(int iVal, bool lastOne = false)
	{
		string text;
		if(iVal != 0)
		{
			int iValS = Useful.Sign(iVal);
			int iValA = iVal * iValS;
			if(iValA > 90)
			{
				iValA = 180 - iValA;
				iVal = iValS * iValA;
			}
			text = iValA.ToString();
			sb.Append(text);
			sb.Append(charSequenceLines);
		}
		else
		{
			text = charSequenceGyroHorizon;
		}
		
		if(! lastOne)
		{
			sb.AppendLine(text);
			sb.AppendLine(charSequenceInterLines);
		}
		else
		{
			sb.Append(text);
		}
	}
	
	AircraftPhysics aircraft;
	
	string specialCharTape;
	float maxValGyroTape;
	float factorGyroTape;
	float maxDispGyroGround;
	string charSequenceLines;
	string charSequenceInterLines;
	string charSequenceGyroHorizon;
}
