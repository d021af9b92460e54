/*
 * Drives a head-up display from a linked AircraftPhysics: speed and altitude tapes with reference
 * bars, a pitch ladder turned by bank, compass, landing-path deviation, wind arrow and G readout.
 * Start runs once, guarded by isStarted and also invoked from SetGyroParams, deriving the factors
 * that turn values into tape offsets and building reusable text pieces. Update skips frames while
 * the HUD container is inactive or no aircraft is set, else runs five update methods in order.
 * Each tape scrolls its label by the value modulo its window span and rewrites its lines from the
 * value rounded down to that span.
 */
using UnityEngine;
using System.Text;


public class HeadsUpDisplay : MonoBehaviour {

    [Space(5)]
	public GameObject HUDContainer;

	[Space(5)]
	public UILabel SpeedLabel;
	public UILabel SpeedUnitLabel;
	public UILabel SpeedTape;

	[Space(5)]
	public UILabel AltLabel;
	public UILabel AltUnitLabel;
	public UILabel AltTape;
	public UISprite AltTrendVector;

    [Space(5)]
    public GameObject DistGndItem;
    public UILabel DistGndLabel;
        
    [Space(5)]
    public UILabel GyroTape;
    public UILabel GyroFivePlus;
    public UILabel GyroFiveMinus;

    [Space(5)]   
    public Transform PitchAngIcon;
	public Transform VectorIcon;
                
    [Space(5)]
    public Transform BankAngleIcon;
    public Transform BankAngleRuler;
         
	public Transform StallSpeedBar;
	public Transform TakeOffSpeedBar;
	public Transform CriticalSpeedBar;
	
    public Transform WantedSpeedBox;

    public UILabel GFactor;

    [Space(5)]
    public UIPanel CompassPanel;
    public Transform Compass;

    public Transform PathContainer;
    public Transform PathAlignment;
    public Transform PathDeviation;

    public Transform WindContainer;
    public UISprite WindVectors;
   
    //refs
    private AircraftPhysics aircraft;

    //copy-reused variables
    private string specialCharTape;
    /// <summary>
    /// Shared by Start and every update method, and each one clears it before building, so none of
    /// them may run while another is mid-build.
    /// </summary>
    private StringBuilder sb;

    //speed tape
    private float maxValSpeedTape;
    /// <summary>
    /// Local tape offset per displayed speed unit: with localScale.y 20 and 6 intervals of 25, the
    /// span is 150 and the factor is (20*6-1)/150 ≈ 0.793, so a full span scrolls the label by 119.
    /// </summary>
    private float factorSpeedTape;

    //altitude tape
    private float maxValAltTape;
    /// <summary>
    /// Same derivation as the speed factor, over the altitude span; it also scales the altitude
    /// trend arrow.
    /// </summary>
    private float factorAltTape;

    //update only when needed
    private float prevSpeedConversionFactor;
    /// <summary>
    /// Together with the speed counterpart above, holds the last conversion seen; unit labels and
    /// speed bar scales are rebuilt only when a conversion changes.
    /// </summary>
    private float prevAltConversionFactor;

    //direct alt value text
    private float defaultAltTextScaleX;
    /// <summary>
    /// Label width used once the altitude text reaches five characters, one unit narrower than the
    /// width read at Start.
    /// </summary>
    private float smallerAltTextScaleX;

    //gyro tape
    private float maxValGyroTape;
    private float factorGyroTape;
    private string charSequenceGyroTapePlus;
    private string charSequenceGyroTapeMinus;
    private string charSequenceGyroHorizon; //when reaching 0
    /// <summary>
    /// Compass clip height read once at Start; SetGyroParams always scales from it, so repeated
    /// calls never compound.
    /// </summary>
    private float defaultClippingHeight;

    //start only once
    private bool isStarted;

    /// <summary>
    /// When false, the aircraft comes only from LinkToAircraft, since Start does not look it up.
    /// </summary>
    public bool IsAircraftComponent = true;

	public float SpeedTapeMaxMoveIntervals = 6;
	public int SpeedTapeValPerInterval = 25;
	public int SpeedTapeTextMidLineIdx = 12;

    public float AltTapeMaxMoveIntervals = 6;
    public int AltTapeValPerInterval = 50;
    public int AltTapeTextMidLineIdx = 12;
    /// <summary>
    /// Reciprocal of the trend arrow height that gives a full fill; fillAmount is the arrow height
    /// times this.
    /// </summary>
    public float AltTrendRegularHeightInv = 1 / 100f;
    /// <summary>
    /// Cap on the trend arrow offset, in the same local units as the altitude tape.
    /// </summary>
    public float AltTrendLimitHeight = 75;

    public float GyroTapeMaxMoveIntervals = 3;
    public int GyroTapeValPerInterval = 5;
    public int GyroTapeTextMidLineIdx = 5;
    /// <summary>
    /// Blank lines after each pitch rung; it enters factorGyroTape, so tape scale and text layout
    /// stay matched.
    /// </summary>
    public int GyroSpaceEmptyLines = 1;

    public float PathDevPointsPerDeg = 1; //x axis
    /// <summary>
    /// Cap on the lateral deviation marker offset.
    /// </summary>
    public float MaxPathDevPoints = 20;

    public float WindVectorsBaseY = -38; //y axis
    public float WindVectorsRegularLenInv = 1 / 30f;
    public float WindVectorsMaxLen = 24;

    private void Start()
    {
        // Start can also run through SetGyroParams before Unity calls it; this guard keeps the
        // setup to a single pass.
        if (isStarted)
            return;
        isStarted = true;

        //speed tape setting
        specialCharTape = AltTape.text[0].ToString();

        sb = new StringBuilder(256);
        
        maxValSpeedTape = SpeedTapeValPerInterval * SpeedTapeMaxMoveIntervals;
        factorSpeedTape = (SpeedTape.transform.localScale.y * SpeedTapeMaxMoveIntervals - 1) / maxValSpeedTape;

        //alt tape setting
        maxValAltTape = AltTapeValPerInterval * AltTapeMaxMoveIntervals;
        factorAltTape = (AltTape.transform.localScale.y * AltTapeMaxMoveIntervals - 1) / maxValAltTape;

        //direct alt value text
        defaultAltTextScaleX = AltLabel.transform.localScale.x;
        smallerAltTextScaleX = defaultAltTextScaleX - 1;

        //gyro tape setting
        sb.Append(" ");
        sb.Append(specialCharTape);
        sb.Append("     ");
        sb.Append(specialCharTape);
        sb.Append(" ");
        charSequenceGyroTapePlus = sb.ToString();   
        
        //reuse string Builder
        sb.Remove(0, sb.Length);
        // Negative rungs use "- -" in place of each tick so they read differently from positive
        // ones.
        sb.Append(" ");
        sb.Append("- -");
        sb.Append("     ");
        sb.Append("- -");
        sb.Append(" ");
        charSequenceGyroTapeMinus = sb.ToString();

        //reuse string Builder
        sb.Remove(0, sb.Length);
        // Ten ticks in a row form the zero-pitch line, which carries no number.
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

        //reuse string Builder
        sb.Remove(0, sb.Length);
        // Extra ±5 labels built around the plus and minus middles; SetGyroParams shows them only
        // when the tape interval is not 5.
        sb.Append("5");
        sb.Append(charSequenceGyroTapePlus);
        sb.Append("5");
        GyroFivePlus.text = sb.ToString();

        //reuse string Builder
        sb.Remove(0, sb.Length);
        sb.Append("5");
        sb.Append(charSequenceGyroTapeMinus);
        sb.Append("5");
        GyroFiveMinus.text = sb.ToString();

        // Must be read before the SetGyroParams call below, which rescales the clip height from
        // it.
        defaultClippingHeight = CompassPanel.clipRange.w;

        SetGyroParams(GyroTapeMaxMoveIntervals, GyroTapeValPerInterval, GyroTapeTextMidLineIdx);

        // Otherwise aircraft stays null and Update does nothing until LinkToAircraft sets it.
        if (IsAircraftComponent) {
            aircraft = GetComponent<AircraftPhysics>();
        }     
    }

    public void LinkToAircraft(AircraftPhysics aircraft) {
        this.aircraft = aircraft;

        // Zeroing forces the next frame to rebuild unit labels and bar scales, unless the current
        // conversion is itself 0.
        prevSpeedConversionFactor = 0;
        prevAltConversionFactor = 0;
    }

    public void SetGyroParams(float gyroTapeMaxMoveIntervals, int gyroTapeValPerInterval, int gyroTapeTextMidLineIdx, float compassClipFactor=1) {
        // Runs initialisation first so the shared strings, StringBuilder and default clip height
        // exist when another script calls this before this component's own Start.
        Start();

        GyroTapeMaxMoveIntervals = gyroTapeMaxMoveIntervals;
        GyroTapeValPerInterval = gyroTapeValPerInterval;
        GyroTapeTextMidLineIdx = gyroTapeTextMidLineIdx;

        maxValGyroTape = GyroTapeValPerInterval * GyroTapeMaxMoveIntervals;
        // Each rung takes GyroSpaceEmptyLines + 1 lines, hence the multiplier. With localScale.y
        // 20, 3 intervals of 5 and 1 empty line: (20*3*2 - 1)/15 ≈ 7.93 per degree.
        factorGyroTape = ((GyroTape.transform.localScale.y * GyroTapeMaxMoveIntervals) * (GyroSpaceEmptyLines + 1) - 1) / maxValGyroTape;

        // At a 5-degree interval the tape already has ±5 rungs, so the extra labels are hidden.
        GyroFivePlus.enabled = GyroFiveMinus.enabled = GyroTapeValPerInterval != 5;

        Vector4 clip = CompassPanel.clipRange;
        // A compassClipFactor of 1 restores the default height.
        clip.w = defaultClippingHeight * compassClipFactor;
        CompassPanel.clipRange = clip;
    }

    private void Update()
    {      
        //only if visible (optimization)
		if (!HUDContainer.activeInHierarchy || aircraft == null) {
            return;
        }

        UpdateSpeedDisplay();
        UpdateAltDisplay();
        UpdateGyroDisplay();
        UpdateCompassDisplay();
        UpdateMiscDisplay();
    }

    private void UpdateSpeedDisplay() {
        //tape
        float speedConversion = Useful.GetSpeedConversion();
        float speedReference = aircraft.FwdAndBackSpeed * speedConversion;
        // The label shows the signed value; only the tape and bars are clamped at zero below.
        SpeedLabel.text = speedReference.ToString("F0");

        speedReference = Mathf.Max(0, speedReference);

        // Example with span 150: speed 170 gives remainder 20 and iRef 150, so the text is rebuilt
        // around 150 and shifted down by 20 * factorSpeedTape.
        float remainder = speedReference % maxValSpeedTape;
        float height = remainder * factorSpeedTape;
        Useful.ChangeTransformLocalPos(SpeedTape.transform, Useful.ElemName.Y, -height);

        sb.Remove(0, sb.Length);
        bool even = true;

        int iRef = (int)(speedReference - remainder);
        int numColumns = SpeedTapeTextMidLineIdx * 2;
        int iLow = 0;
        for (int colIdx = iLow; colIdx < numColumns; colIdx++) {
            int iVal = iRef + (SpeedTapeTextMidLineIdx - colIdx) * SpeedTapeValPerInterval;
            if (iVal >= 0) {
                // Only even lines get a number, so labels appear on every second tick; with the
                // default mid index 12 the reference line is even and numbered.
                if (even) {
                    sb.Append(iVal.ToString());
                    sb.Append(" ");
                }
                sb.AppendLine(specialCharTape);
            }
            else {
                // Negative values still emit a line so every line keeps its position relative to
                // the scroll offset.
                sb.AppendLine();
            }

            even = !even;
        }

        SpeedTape.text = sb.ToString();

        //bars
        float stallSpeed = aircraft.StallSpeed * speedConversion;
        float takeOffSpeed = aircraft.TakeOffSpeed * speedConversion;
        float criticalSpeed = aircraft.CriticalSpeed * speedConversion;

        // Bar lengths depend only on the aircraft speeds and the conversion, so they are rescaled,
        // and the unit label refreshed, only when the conversion changes.
        if (prevSpeedConversionFactor != speedConversion) {
            Useful.ChangeTransformLocalScale(StallSpeedBar, Useful.ElemName.Y, stallSpeed * factorSpeedTape);
            Useful.ChangeTransformLocalScale(TakeOffSpeedBar, Useful.ElemName.Y, (takeOffSpeed - stallSpeed) * factorSpeedTape + 1);
            // The critical bar spans four tape windows.
            Useful.ChangeTransformLocalScale(CriticalSpeedBar, Useful.ElemName.Y, maxValSpeedTape * 4 * factorSpeedTape);

            prevSpeedConversionFactor = speedConversion;

            SpeedUnitLabel.text = Useful.GetSpeedUnitString(Useful.UnitsStandard.None);
        }

        // Positions are offsets from the clamped current speed, so the bars scroll with the tape;
        // a speed equal to the reference sits at 0.
        Useful.ChangeTransformLocalPos(StallSpeedBar, Useful.ElemName.Y, (stallSpeed - speedReference) * factorSpeedTape);
        Useful.ChangeTransformLocalPos(TakeOffSpeedBar, Useful.ElemName.Y, (takeOffSpeed - speedReference) * factorSpeedTape);
        Useful.ChangeTransformLocalPos(CriticalSpeedBar, Useful.ElemName.Y, (criticalSpeed - speedReference) * factorSpeedTape);
        
        float targetSpeed = aircraft.TargetSpeed;
        // A negative target speed hides the box.
        if (targetSpeed >= 0) {
            targetSpeed *= speedConversion;
            Useful.ChangeTransformLocalPos(WantedSpeedBox, Useful.ElemName.Y, (targetSpeed - speedReference) * factorSpeedTape);

            WantedSpeedBox.gameObject.SetActive(true);
        }
        else {
            WantedSpeedBox.gameObject.SetActive(false);
        }
    }

    private void UpdateAltDisplay() {
        //tape
        float altitudeConversion = Useful.GetAltitudeConversion();
        float altitudeReference = aircraft.Altitude * altitudeConversion;

        string altRefText = altitudeReference.ToString("F0");
        // Texts of five or more characters, such as "10000" or "-1200", narrow the label; the
        // scale is written only when it is on the wrong side of the wanted width.
        if (altRefText.Length < 5) {
            if (AltLabel.transform.localScale.x < defaultAltTextScaleX) {
                Useful.ChangeTransformLocalScale(AltLabel.transform, Useful.ElemName.X, defaultAltTextScaleX);
            }
        }
        else if (AltLabel.transform.localScale.x > smallerAltTextScaleX) {
            Useful.ChangeTransformLocalScale(AltLabel.transform, Useful.ElemName.X, smallerAltTextScaleX);
        }

        AltLabel.text = altRefText;

        // As with speed, the label keeps the signed altitude and only the tape is clamped.
        altitudeReference = Mathf.Max(0, altitudeReference);

        float remainderAlt = altitudeReference % maxValAltTape;
        float heightAlt = remainderAlt * factorAltTape;
        Useful.ChangeTransformLocalPos(AltTape.transform, Useful.ElemName.Y, -heightAlt);

        sb.Remove(0, sb.Length);
        bool evenAlt = true;

        int iRef = (int)(altitudeReference - remainderAlt);
        int numColumns = AltTapeTextMidLineIdx * 2;
        int iLow = 0;
        // Same layout as the speed tape, but numbers follow the tick and unnumbered lines show
        // "--".
        for (int colIdx = iLow; colIdx < numColumns; colIdx++) {
            int iVal = iRef + (AltTapeTextMidLineIdx - colIdx) * AltTapeValPerInterval;
            if (iVal >= 0) {
                if (evenAlt) {
                    sb.Append(specialCharTape);
                    sb.AppendLine(iVal.ToString());
                }
                else {
                    sb.AppendLine("--");
                }
            }
            else {
                sb.AppendLine();
            }

            evenAlt = !evenAlt;
        }

        AltTape.text = sb.ToString();

        if (prevAltConversionFactor != altitudeConversion) {
            prevAltConversionFactor = altitudeConversion;

            AltUnitLabel.text = Useful.GetAltitudeUnitString();
        }

        //distance from ground
        if (aircraft.GroundDist < 1500.5f) {
            if (!DistGndItem.activeSelf) {
                DistGndItem.SetActive(true);
            }

            DistGndLabel.text = (Mathf.Max(0, aircraft.GroundDist) * altitudeConversion).ToString("F0");
        }
        else if (DistGndItem.activeSelf) {
            DistGndItem.SetActive(false);
        }

        //trend vector
        float verVel = aircraft.Velocity.y;
        // Mathf.Sign returns 1 for 0, so level flight gives an arrow of height 0 pointing up.
        float sign = Mathf.Sign(verVel);
        // The magnitude is 6 * |vy| * factorAltTape, capped at AltTrendLimitHeight. Example: vy -5
        // with factor 0.793 gives about 23.8, placed at -23.8, rotated 180 to point down and
        // filled 0.238 with the default inverse height.
        float h = Mathf.Min(6 * verVel * sign * factorAltTape, AltTrendLimitHeight);
        Useful.ChangeTransformLocalPos(AltTrendVector.transform, Useful.ElemName.Y, sign * h);
        Useful.ChangeTransformLocalEulers(AltTrendVector.transform, Useful.ElemName.Z, sign >= 0 ? 0 : 180);
        AltTrendVector.fillAmount = h * AltTrendRegularHeightInv;
    }

    private void UpdateGyroDisplay() {
        //tape
        float pitchAngle = -aircraft.PitchAngle * Mathf.Rad2Deg;
        float bankAngle = aircraft.RollAngle * Mathf.Rad2Deg;

        //remember, use absolute value for remainder
        float signGyro = Mathf.Sign(pitchAngle);
        // The remainder is taken on the absolute value and given back the pitch sign: pitch -17
        // with span 15 gives remainder -2 and iRef -15.
        float remainderGyro = signGyro * (signGyro * pitchAngle % maxValGyroTape);
        float heightGyro = remainderGyro * factorGyroTape;

        Useful.ChangeTransformLocalPos(GyroTape.transform, Useful.ElemName.Y, -heightGyro);

        sb.Remove(0, sb.Length);
        int iRef = (int)(pitchAngle - remainderGyro);
        int numColumns = GyroTapeTextMidLineIdx * 2;
        int iGyroCrt; //don't overwrite "iRef"
        // 2 * mid rungs run from mid intervals above iRef downwards, and the call after the loop
        // adds the rung mid intervals below, without a trailing newline. Example: mid 5, interval
        // 5, iRef -15 gives rungs 10 down to -35, then -40.
        for (int i = 0; i < numColumns; i++) {
            iGyroCrt = iRef + (GyroTapeTextMidLineIdx - i) * GyroTapeValPerInterval;
            AppendGyroTextLine(iGyroCrt);
        }

        iGyroCrt = iRef + (-GyroTapeTextMidLineIdx) * GyroTapeValPerInterval;
        AppendGyroTextLine(iGyroCrt, true);

        GyroTape.text = sb.ToString();
                        
        // Both offsets use the per-degree pitch factor: x from AngleDeflection, y from the negated
        // AngleOfAttack.
        if (aircraft.IsVectorVisible) {
			VectorIcon.gameObject.SetActive(true);
            Useful.ChangeTransformLocalPos(VectorIcon, Useful.ElemName.XY, 
				aircraft.AngleDeflection * factorGyroTape, -aircraft.AngleOfAttack * factorGyroTape);
        }
        else {
            VectorIcon.gameObject.SetActive(false);
        }

        // In the first case the ladder and bank icon turn by the bank angle over a level ruler;
        // otherwise the ladder stays level while the ruler and pitch icon turn by the negated
        // bank.
        if (IsAircraftComponent || !Useful.UseFollowCams.IsCrtPivotHorizontal) {
            Useful.ChangeTransformLocalEulers(GyroTape.transform.parent, Useful.ElemName.Z, bankAngle);
            Useful.ChangeTransformLocalEulers(BankAngleIcon, Useful.ElemName.Z, bankAngle);
            Useful.ChangeTransformLocalEulers(BankAngleRuler, Useful.ElemName.Z, 0);
            Useful.ChangeTransformLocalEulers(PitchAngIcon.parent, Useful.ElemName.Z, 0);
        }
        else {
            Useful.ChangeTransformLocalEulers(GyroTape.transform.parent, Useful.ElemName.Z, 0);
            Useful.ChangeTransformLocalEulers(BankAngleIcon, Useful.ElemName.Z, 0);
            Useful.ChangeTransformLocalEulers(BankAngleRuler, Useful.ElemName.Z, -bankAngle);
            Useful.ChangeTransformLocalEulers(PitchAngIcon.parent, Useful.ElemName.Z, -bankAngle);
        }

        if (GyroTapeValPerInterval != 5) {
            // The labels sit where pitch +5 and -5 fall on the tape relative to the current pitch.
            Useful.ChangeTransformLocalPos(GyroFivePlus.transform, Useful.ElemName.Y, -(pitchAngle - 5) * factorGyroTape);
            Useful.ChangeTransformLocalPos(GyroFiveMinus.transform, Useful.ElemName.Y, -(pitchAngle + 5) * factorGyroTape);
        }
    }

    /// <summary>
    /// Writes one rung as the value, the plus or minus middle, then the value again, or just the
    /// horizon string for 0. Magnitudes past 90 fold back, so 100 reads 80 and -120 reads 60 with
    /// the minus middle.
    /// </summary>
    private void AppendGyroTextLine(int iVal, bool lastOne=false) {
        string iText;
        if (iVal != 0) {
            int sign = Useful.Sign(iVal);
            int valAbs = iVal * sign;
            if (valAbs > 90) {
                valAbs = 180 - valAbs;
                iVal = sign * valAbs;
            }

            iText = valAbs.ToString();
            sb.Append(iText);
            sb.Append(sign > 0 ? charSequenceGyroTapePlus : charSequenceGyroTapeMinus);
        }
        else {
            iText = charSequenceGyroHorizon;
        }

        // Non-final rungs end with a newline plus GyroSpaceEmptyLines blank lines, matching the
        // multiplier in factorGyroTape; the final rung has no trailing newline.
        if (!lastOne) {
            sb.AppendLine(iText);
            if (GyroSpaceEmptyLines > 0) {
                for (int i = GyroSpaceEmptyLines; i > 0; i--) {
                    sb.AppendLine();
                }
            }
        }
        else {
            sb.Append(iText);
        }
    }

    private void UpdateCompassDisplay() {
        //compass
        Useful.ChangeTransformLocalEulers(Compass, Useful.ElemName.Z, aircraft.Heading);

        //path indicator
        Checkpoint nextCheckpoint = Useful.UseCrtMission.FirstCrtCheckpoint;
        // The path indicator needs the first current checkpoint to be a landing checkpoint usable
        // by aircraft; otherwise it is hidden.
        if (nextCheckpoint != null &&
            nextCheckpoint.TypeCheckpoint == Checkpoint.CheckType.Landing &&
            nextCheckpoint.IsUsableBy(PhysTypeSystem.Aircraft))
        {
            PathContainer.gameObject.SetActive(true);

            Vector3 wantedForward = Useful.GetPlanarVector(nextCheckpoint.transform.forward);

            //DG alignment
            Vector3 crtForward = Useful.GetPlanarVector(aircraft.Forward);
            float angleAct = Vector3.Angle(crtForward, wantedForward); //relative to the targeted runway
            // Vector3.Angle is unsigned, 0 to 180, so the side comes from the sign of the cross
            // product's y; near 0 or 180 the cross product vanishes and the sign is fixed at 1.
            float sign = (angleAct > 0.1f && angleAct < 179.9f) ?
                            Mathf.Sign(Vector3.Cross(wantedForward, crtForward).y) : 1; //sign of the angle
            Useful.ChangeTransformLocalEulers(PathContainer, Useful.ElemName.Z, angleAct * sign);

            //X deviation position
            crtForward = Useful.GetPlanarVector(nextCheckpoint.transform.position - aircraft.Position);
            angleAct = Vector3.Angle(crtForward, wantedForward);
            // Above 90 the direction to the checkpoint opposes the runway direction; the angle is
            // folded, e.g. 120 to 60, and the alignment marker turned 180.
            if (angleAct > 90) {
                angleAct = 180 - angleAct;
                Useful.ChangeTransformLocalEulers(PathAlignment, Useful.ElemName.Z, 180);
            }
            else {
                Useful.ChangeTransformLocalEulers(PathAlignment, Useful.ElemName.Z, 0);
            }

            sign = (angleAct > 0.1f) ?
                        Mathf.Sign(Vector3.Cross(wantedForward, crtForward).y) : 1; //sign of the angle
            // Example with 1 point per degree: 30 degrees gives 30, capped to 20 points, then
            // signed.
            float devPointsX = sign * Mathf.Min(angleAct * PathDevPointsPerDeg, MaxPathDevPoints);
            Useful.ChangeTransformLocalPos(PathDeviation, Useful.ElemName.X, devPointsX);
        }
        else {
            PathContainer.gameObject.SetActive(false);
        }

        //wind indicator
        if (WindContainer != null) {
            if (aircraft.TotalWind > 0) {
                WindContainer.gameObject.SetActive(true);

                // Rotation is heading minus wind heading, so the arrow is drawn relative to the
                // aircraft's heading.
                WindContainer.localEulerAngles = new Vector3(0, 0, aircraft.Heading - Useful.GetVectorHeading(aircraft.WindForce));

                //apply Y scale
                float scaledLen = Mathf.InverseLerp(0, 9f, aircraft.TotalWind) * WindVectorsMaxLen;
                Useful.ChangeTransformLocalPos(WindVectors.transform, Useful.ElemName.Y, WindVectorsBaseY + scaledLen);

                WindVectors.fillAmount = scaledLen * WindVectorsRegularLenInv;
            }
            else {
                WindContainer.gameObject.SetActive(false);
            }
        }
    }

    private void UpdateMiscDisplay() {
        float GFactor_ = aircraft.GFactor;
        char sign;
        // The sign is written separately so the magnitude gets two decimals: -1.234 shows "G
        // -1.23" and 0 shows "G +0.00".
        if (GFactor_ < 0) {
            sign = '-';
            GFactor_ = -GFactor_;
        }
        else {
            sign = '+';
        }

        GFactor.text = string.Format("G {0}{1:F2}", sign, GFactor_);
    }
}
