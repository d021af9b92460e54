/*
 * Collects the game's shared helpers on one static class: unit and input constants, layer indices
 * and masks that are looked up on first read and cached, and global manager references that the
 * convenience properties dereference without null checks. Mobile control curves are built into
 * fixed 16-point arrays by the Generate methods and then sampled by GetRollOutput and
 * GetPitchOutput through GetOutputFromGraph. Audio sources made or registered here go into one
 * list that keeps each source's own volume, so that changing a master volume rescales every
 * matching source. Other helpers cover plane and vector math, a two-equation solver, unit
 * conversion and in-text replacement of kilometre units, colours, running averages and crash
 * markers. ReplaceSpeedAndFarDist and PrintCrashMarkersInfo both clear and reuse the shared
 * StrBuilder.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.Text;
using System.Collections.Generic;

public static class Useful
{
	/// <summary>
	/// Index of Unity's built-in Ignore Raycast layer.
	/// </summary>
	public const int IgnoreRaycastLayer = 2;
	public const int PathsLayer = 17;  // every path will need to be in this layer

	/// <summary>
	/// Threshold below which the equation solvers treat a denominator or coefficient as zero and
	/// fall back to a default result.
	/// </summary>
	public const float SmallNumber			= 0.000001f;
	/// <summary>
	/// Equal to 1/60. TimeStringSec multiplies by it to turn seconds into the fractional value that
	/// TimeString formats.
	/// </summary>
	public const float SecondsToMinutes		= 0.0166666668f;

	/// <summary>
	/// GenerateRollCurves uses this value twice: as the fraction along the start-to-max chord where
	/// the middle control point sits, and as the lower end of the sensitivity lerp that shrinks the
	/// input needed for full output. GeneratePitchCurves also reads it for its middle control
	/// point.
	/// </summary>
	private const float RollMedInputFactor	= 0.4f;   // the input % at which the median (with 'sensitivity' factor) is found
	
	public const float RollAngleMaxInput	= 90f;   // let's be logical, mobile devices won't exceed 90 deg tilt
	public const float RollMedOutput		= RollAngleMaxInput;
	/// <summary>
	/// Evaluates to 90 * 5 / 3 = 150 degrees, the highest output a circular roll curve reaches when
	/// sensitivity is 0.5 or more.
	/// </summary>
	public const float RollMaxOutput		= RollAngleMaxInput * 5 / 3f;


	/// <summary>
	/// Read only in GeneratePitchCurves, as the fraction of the full input range needed for full
	/// output when pitch sensitivity is 1.
	/// </summary>
	private const float PitchMedInputFactor	= 0.2f;   // the input % at which the median (with 'sensitivity' factor) is found
	
	public const float PitchAngleMaxInput	= 90f;   // let's be logical, mobile devices won't exceed 90 deg tilt
	public const float PitchMaxOutput		= PitchAngleMaxInput;


	/// <summary>
	/// GetMaxSteeringWheelAngle lerps from MaxSteeringWheelAngle at sensitivity 0 down to this
	/// value at sensitivity 1.
	/// </summary>
	public const float MinSteeringWheelAngle	= 45;   // 315 or -45
	public const float MaxSteeringWheelAngle	= 135;  // 225 or - 135

	// Constants
	public const float PIp2		= 1.570796327f;
	public const float PiTimes126	= 2.199114858f;	// 126 degrees in radians

	// SFX Constants
	public const float Not2DSound = -99f;
	/// <summary>
	/// Not2DSound and Not3DSound are sentinel defaults for the pan and doppler parameters of the
	/// sound helpers. Leaving dopplerLevel at Not3DSound makes a source fully 2D, and leaving pan2D
	/// at Not2DSound leaves its stereo pan untouched.
	/// </summary>
	public const float Not3DSound = 99f;

	// Speed conversions
    public const float MItoM    = 1609.3f;		// Miles to Meters
    public const float NMItoM   = 1852f;		// Nautical Miles to Meters
	public const float MStoKMH	= 3.6f;			// Meters per Second to Kilometers per Hour
	public const float MStoMPH	= 2.23694f;		// Meters per Second to Miles per Hour
	public const float MStoKN	= 1.94384f;		// Meters per Second to Knots
	public const float MtoFT	= 3.28084f;		// Meters to Feet
	public const float MtoKM	= 0.001f;		// Meters to Kilometers
	public const float MtoMI	= 0.00062138814f;	// Meters to Miles
	public const float MtoNMI	= 0.0005399568f;	// Meters to Nautical Miles
	public const float KMtoMI	= 0.62138814f;	// Kilometers to Miles
	public const float KMtoNMI	= 0.5399568f;	// Kilometers to Nautical Miles

	public const float KMHtoMS	= 0.2777778f;	// Kilometers per Hour to Meters per Second
	public const float KMHtoMPH	= 0.6213722f;	// Kilometers per Hour to Miles per Hour
	public const float KMHtoKN	= 0.5399556f;	// Kilometers per Hour to Knots

	// RPM conversions
	public const float RPMtoDegS	= 6f;		// RPM to Degrees per Second

	// Color conversions
	public const float ColorByteToFloat	= 1f / 255f;

	// The following Useful references should be set once at the beginning of a game
	public static FollowCams UseFollowCams;
	/// <summary>
	/// These references start as null. Every property below that reads through one of them throws
	/// NullReferenceException if it is used before the reference is assigned.
	/// </summary>
	public static WorldContainer UseWorldContainer;
	public static TimeWeatherManager UseTimeWeatherMng;
	public static HeightGrid UseHeightGrid;
	public static UIManager UseUIManager;
	public static PanelGame UseGamePanel;
	public static MissionsManager UseMissionsMng;
	public static PathsManager UsePathsManager;

	public static CommonSFXManager UseSFXManager;

	public static CommonMatManager UseMatManager;

	public static FuelingManager UseFuelingManager;
	public static AmmoTargetsManager UseAmmoTargetsMng;
	public static DamagedPartsManager UseDamagedPartsMng;

	/// <summary>
	/// Gravity is filled once by the static constructor from the magnitude of Physics.gravity, so a
	/// later change to Physics.gravity is not reflected here unless this field is reassigned.
	/// </summary>
	public static float UseScreenAspect;
	public static float UseUIScreenHeight;
	public static float Gravity;

	/// <summary>
	/// Only Metric and Imperial have their own cases in the conversion and unit-string switches.
	/// Aviation falls to the default branches (knots, feet, nautical miles). None is used by the
	/// string getters to mean "use UnitsMeasureStandard".
	/// </summary>
	public enum UnitsStandard
	{
		Metric,
		Aviation,
		Imperial,
		None = 99
	}
	
	public static UnitsStandard UnitsMeasureStandard = UnitsStandard.Metric;
	public static float CollisionWarnTime;

	/// <summary>
	/// Forwards to the UI manager on every read, so UseUIManager must already be assigned.
	/// </summary>
	public static bool AreMobileControlsEnabled
	{
		get
		{
            return UseUIManager.AreControlsEnabled();
		}
	}

	// Upgrade Options
	public static bool BlobSahdows;
	public static bool TerrainBump;

	// Particular cases
	public static bool IsRenderingInTexture = false;
	public static float FlickerAnim;
	public static bool FlickerOn;

	// debugging helper
	public static bool BreakpointTestFlag = false;

    // to reduce the time garbage collection takes:
    public static StringBuilder StrBuilder = new StringBuilder(256);

	/// <summary>
	/// The RealDTUpdate component is fetched from Camera.main on the first read and then cached. It
	/// is fetched again only while the cache compares equal to null, which under Unity's overloaded
	/// equality also covers a destroyed component.
	/// </summary>
	private static RealDTUpdate realDtUpdate = null;
	public static float RealDT
	{
		get
		{
			if (realDtUpdate == null)
			{
				realDtUpdate = Camera.main.GetComponent<RealDTUpdate>();
			}

			return realDtUpdate.RealDT;
		}
	}

	#region Tags

	public static string TagUntagged					= "Untagged";
	public static string TagWreckNoDamageableCollisions	= "WNDC";
	public static string TagWreckMassColliderPrefix		= "WM";
	public static string TagStartsOff					= "SOFF";

	/// <summary>
	/// Decodes tags that start with "WM" and are followed by two digit characters as a mass. The
	/// first digit is the integer part and the second digit the tenths, and the result is squared:
	/// for "WM25", 2 + 0.5 = 2.5 gives 6.25. Any other tag returns -1.
	/// </summary>
	public static float ExtractMassFromCollidersTag(Collider coll)
	{
		string tag = coll.tag;
		if (tag.Length == 4 && tag[0] == 'W' && tag[1] == 'M')
		{
			int iValDecimals = (int)(tag[2] - '0');
			int iValMantissa = (int)(tag[3] - '0');  // the second digit
			float val = (float)iValDecimals + 0.1f * (float)iValMantissa;
			return val * val;  // values will be squared
		}
		return -1;
	}

	#endregion

	#region Layers

	public static readonly string DefaultLayerName		= "Default";

	/// <summary>
	/// Each layer cache uses 0 as "not yet looked up". A missing layer name makes NameToLayer
	/// return -1, which is then cached because it is nonzero.
	/// </summary>
	private static int terrainLayer = 0;
	public static readonly string TerrainsLayerName		= "Terrains";
	public static int TerrainsLayer
	{
		get
		{
			if (terrainLayer == 0)
			{
				terrainLayer = LayerMask.NameToLayer(TerrainsLayerName);
			}
			return terrainLayer;
		}
	}

	private static int waterLayer = 0;
	public static readonly string WaterLayerName		= "Water";
	public static int WaterLayer
	{
		get
		{
			if (waterLayer == 0)
			{
				waterLayer = LayerMask.NameToLayer(WaterLayerName);
			}
			return waterLayer;
		}
	}

	private static int runwayLayer = 0;
	public static readonly string RunwayLayerName		= "Runway";
	public static int RunwayLayer
	{
		get
		{
			if (runwayLayer == 0)
			{
				runwayLayer = LayerMask.NameToLayer(RunwayLayerName);
			}
			return runwayLayer;
		}
	}

	private static int structuresLayer = 0;
	public static readonly string StructuresLayerName	= "Structures";
	public static int StructuresLayer
	{
		get
		{
			if (structuresLayer == 0)
			{
				structuresLayer = LayerMask.NameToLayer(StructuresLayerName);
			}
			return structuresLayer;
		}
	}

	private static int aircraftLayer = 0;
	public static readonly string AircraftLayerName		= "Aircraft";
	public static int AircraftLayer
	{
		get
		{
			if (aircraftLayer == 0)
			{
				aircraftLayer = LayerMask.NameToLayer(AircraftLayerName);
			}
			return aircraftLayer;
		}
	}

	private static int vehiclesLayer = 0;
	public static readonly string VehiclesLayerName		= "Vehicles";
	public static int VehiclesLayer
	{
		get
		{
			if (vehiclesLayer == 0)
			{
				vehiclesLayer = LayerMask.NameToLayer(VehiclesLayerName);
			}
			return vehiclesLayer;
		}
	}

	private static int personsLayer = 0;
	public static readonly string PersonsLayerName	= "Persons";
	public static int PersonsLayer
	{
		get
		{
			if (personsLayer == 0)
			{
				personsLayer = LayerMask.NameToLayer(PersonsLayerName);
			}
			return personsLayer;
		}
	}

	private static int proxyCollidersLayer = 0;
	public static readonly string ProxyCollidersLayerName	= "ProxyColliders";
	public static int ProxyCollidersLayer
	{
		get
		{
			if (proxyCollidersLayer == 0)
			{
				proxyCollidersLayer = LayerMask.NameToLayer(ProxyCollidersLayerName);
			}
			return proxyCollidersLayer;
		}
	}

	private static int proxyCollPersOnlyLayer = 0;
	public static readonly string ProxyCollPersOnlyLayerName	= "ProxyCollPersOnly";
	public static int ProxyCollPersOnlyLayer
	{
		get
		{
			if (proxyCollPersOnlyLayer == 0)
			{
				proxyCollPersOnlyLayer = LayerMask.NameToLayer(ProxyCollPersOnlyLayerName);
			}
			return proxyCollPersOnlyLayer;
		}
	}

	private static int cargoItemsLayer = 0;
	public static readonly string CargoItemsLayerName	= "CargoItems";
	public static int CargoItemsLayer
	{
		get
		{
			if (cargoItemsLayer == 0)
			{
				cargoItemsLayer = LayerMask.NameToLayer(CargoItemsLayerName);
			}
			return cargoItemsLayer;
		}
	}

	private static int wrecksLayer = 0;
	public static readonly string WrecksLayerName		= "Wrecks";
	public static int WrecksLayer
	{
		get
		{
			if (wrecksLayer == 0)
			{
				wrecksLayer = LayerMask.NameToLayer(WrecksLayerName);
			}
			return wrecksLayer;
		}
	}

	// render layers are not in Unity's physics Layers section
	private static int nearRenderLayer = 0;
	/// <summary>
	/// The render layers are looked up by literal name strings rather than through a public name
	/// field.
	/// </summary>
	public static int NearRenderLayer
	{
		get
		{
			if (nearRenderLayer == 0)
			{
				nearRenderLayer = LayerMask.NameToLayer("NearRender");
			}
			return nearRenderLayer;
		}
	}

	private static int farRenderLayer = 0;
	public static int FarRenderLayer
	{
		get
		{
			if (farRenderLayer == 0)
			{
				farRenderLayer = LayerMask.NameToLayer("FarRender");
			}
			return farRenderLayer;
		}
	}

	private static int ignoreCtrlLayer = 0;
	public static int IgnoreCtrlLayer
	{
		get
		{
			if (ignoreCtrlLayer == 0)
			{
				ignoreCtrlLayer = LayerMask.NameToLayer("IgnoreControllables");
			}
			return ignoreCtrlLayer;
		}
	}


	// layer masks

	private static int maskEnviro = 0;
	/// <summary>
	/// Combines the four environment layers into one bit mask for raycasts. For example, with
	/// Terrains on layer 8 and Water on layer 9, those two bits alone give 256 + 512 = 768.
	/// </summary>
	public static int MaskEnviro
	{
		get
		{
			if (maskEnviro == 0)
			{
				maskEnviro =
					LayerMask.GetMask(TerrainsLayerName, WaterLayerName, RunwayLayerName, StructuresLayerName);
			}
			return maskEnviro;
		}
	}
	
	private static int maskProxyFullPerson = 0;
	/// <summary>
	/// Bit mask covering both proxy-collider layers, cached after the first read the same way as
	/// MaskEnviro.
	/// </summary>
	public static int MaskProxyFullPerson
	{
		get
		{
			if (maskProxyFullPerson == 0)
			{
				maskProxyFullPerson =
					LayerMask.GetMask(ProxyCollidersLayerName, ProxyCollPersOnlyLayerName);
			}
			return maskProxyFullPerson;
		}
	}

	#endregion

	#region Useful managers properties

	/// <summary>
	/// The mission helpers below chain through UseMissionsMng, so the manager, and for the current
	/// mission or controllable also its CrtMission, must be set before they are read.
	/// </summary>
	public static GameObject UseTempMissionObject
	{
		get
		{
			return UseMissionsMng.TempMissionObject;
		}
	}

	public static Transform UseTempMissionTransform
	{
		get
		{
			return UseMissionsMng.TempMissionObject.transform;
		}
	}

	public static Mission UseCrtMission
	{
		get
		{
			return UseMissionsMng.CrtMission;
		}
	}

	public static Controllable UseCrtControllable
	{
		get
		{
			return UseMissionsMng.CrtMission.CrtControllable;
		}
	}

	public static MarkersDisplay UseMarkDisplay
	{
		get
		{
			return UseGamePanel.MarkDisplay;
		}
	}

	public static void UseWarningMessage(WarningsDisplay.WarnType warnType)
	{
		UseGamePanel.WarnDisplay.OnDisplayWarning(warnType);
	}

	public static float UseOriginY
	{
		get
		{
			return UseWorldContainer.OriginY;
		}
	}

	public static float UseMaxViewingDistance
	{
		get
		{
			return UseFollowCams.MaxViewingDistance;
		}
	}

    /// <summary>
    /// When a GameObject is given and the current mission knows it as a mission object, that
    /// object's description is passed along. Otherwise the description stays null. The bool result
    /// comes from the UI manager.
    /// </summary>
    public static bool UseCustomItem( FFParamType itemType, GameObject gameObjReference = null )
    {
        string customDescription = null;

        if (gameObjReference != null)
        {
            Mission.MsObj mso = UseCrtMission.GetMissionObject(gameObjReference);

            if (mso != null)
            {
                customDescription = mso.Description;
            }
        }

        return UseUIManager.UseCustomItem(itemType, customDescription);
    }

    /// <summary>
    /// Formats with two decimals, so 3.14159 shows as "3.14".
    /// </summary>
    public static void UseDebugLabel(float debugValue)
	{
		UseGamePanel.DebugLabel.text = debugValue.ToString("F2");
	}

	#endregion

	/// <summary>
	/// Runs before the first access to any static member. IsDesktopApp is true only for the Windows
	/// and macOS players, web players and editors listed, so every other platform reads as
	/// non-desktop. Gravity takes Physics.gravity's magnitude, for example 9.81 for (0, -9.81, 0).
	/// </summary>
	static Useful()
	{
		IsDesktopApp = Application.platform == RuntimePlatform.WindowsPlayer
					|| Application.platform == RuntimePlatform.WindowsWebPlayer
					|| Application.platform == RuntimePlatform.WindowsEditor
					|| Application.platform == RuntimePlatform.OSXPlayer
					|| Application.platform == RuntimePlatform.OSXWebPlayer
					|| Application.platform == RuntimePlatform.OSXEditor;
		Gravity = Physics.gravity.magnitude;
	}

	public static bool IsDesktopApp { get; private set; }
    public static bool UseTouchControls { get; set; }

	/// <summary>
	/// The integer part becomes the first field and the fraction times 60 becomes the second,
	/// truncated: 2.5 gives "02:30" and 2.99 gives "02:59".
	/// </summary>
	public static string TimeString(float timeInMinutes)
	{
		int hours = Mathf.FloorToInt(timeInMinutes);
		int minutes = (int)((timeInMinutes - hours) * 60);

		return string.Format("{0:00}:{1:00}", hours, minutes);
	}

    /// <summary>
    /// Divides seconds by 60 before formatting, so 150 seconds becomes 2.5 and prints as "02:30",
    /// that is, minutes and seconds.
    /// </summary>
    public static string TimeStringSec( float timeInSeconds )
    {
        return TimeString( timeInSeconds * SecondsToMinutes );
    }

    /// <summary>
    /// Fixed culture for TryParseFloat, so '.' is read as the decimal point whatever the device's
    /// regional settings are.
    /// </summary>
    public static readonly System.Globalization.CultureInfo CInfo = CultureInfo.GetCultureInfo( "en-US" );

	public static readonly char[] SeparatorSpace		= new char[] { ' ' };
	public static readonly char[] SeparatorSlash		= new char[] { '/' };
	public static readonly char[] SeparatorSemicolon	= new char[] { ';' };
	public static readonly char[] SeparatorChars		= new char[] { ';', ',', '|', ' ', '\n' };

    // This is mobile development, we'll get rid of the rotate direction complexity
    public static bool IsTiltCalibrated { get; set; }

    /// <summary>
    /// Mirrors the roll curve for negative input: the graph is sampled at |input| and the original
    /// sign is put back. Mathf.Sign(0) is 1, so zero samples the curve at its start.
    /// </summary>
    public static float GetRollOutput(float input)
    {
        float inputSign = Mathf.Sign(input);
        return inputSign * GetOutputFromGraph(inputSign * input, RollInputOutput);
    }

    /// <summary>
    /// Identity until CalibrateTiltControl runs, so GetCalibratedTilt returns the raw accelerometer
    /// reading before any calibration.
    /// </summary>
    private static Matrix4x4 tiltCalibrationMatrix = Matrix4x4.identity;

	/// <summary>
	/// Samples the pitch curve at |input|. PitchInvert flips the sign of the result, so with
	/// inversion on an input of 0.3 returns the negated curve value.
	/// </summary>
	public static float GetPitchOutput(float input)
    {
        float inputSign = Mathf.Sign(input);
        return GetOutputFromGraph(inputSign * input, PitchInputOutput) * (PitchInvert ? -inputSign : inputSign);
    }

	/// <summary>
	/// float.MinValue marks "no history", so the first call after a reset returns its input
	/// unchanged. Later calls lerp from the stored value: stored 10, input 20 and lerp 0.25 give
	/// 12.5, which is stored and returned.
	/// </summary>
	private static float averageElevationInput = float.MinValue;
	public static float GetAverageElevationInput(float elevationInput, float lerp)
	{
		if (averageElevationInput != float.MinValue)
		{
			elevationInput = Mathf.Lerp(averageElevationInput, elevationInput, lerp);
		}

		averageElevationInput = elevationInput;
		return elevationInput;
	}
	public static void ResetAverageElevationInput()
	{
		averageElevationInput = float.MinValue;
	}

    /// <summary>
    /// The value 0 is MobileControlMethod.Joystick, so every input type defaults to joystick until
    /// it is set.
    /// </summary>
    public static MobileControlMethod RollInputType = 0;
    public static MobileControlMethod RollOutputType = 0;
    public static float RollSmoothness = 0;
    public static float RollSensitivity = 0;
    /// <summary>
    /// GenerateRollCurves overwrites all 16 samples. Until it runs, every point is (0,0) and
    /// GetRollOutput returns 0 for any input.
    /// </summary>
    public static Vector2[] RollInputOutput = new Vector2[16];
    
    public static MobileControlMethod PitchInputType = 0;
    public static MobileControlMethod PitchOutputType = 0;
	public static bool PitchInvert = false;
    public static float PitchSmoothness = 0;
    public static float PitchSensitivity = 0;
    public static Vector2[] PitchInputOutput = new Vector2[16];

    public static MobileControlMethod SteerInputType = 0;
    public static bool SteerDependsOnSpeed = false;
    public static bool SteerSmooth = false;
    public static float SteerSensitivity = 0;

	public static float MoveSensitivity = 0;
	public static float RotateSensitivity = 0;

	public static bool AutoCalibrate = true;
    
	/// <summary>
	/// Several names share a value: Tilt and TiltAndJoystick are 1, Circular and Angle are 2,
	/// TiltAndCircular and AngSpeed are 3. A comparison with one name is therefore also true for
	/// its alias.
	/// </summary>
	public enum MobileControlMethod
	{
		Joystick = 0,
		Tilt = 1, TiltAndJoystick = 1,
		Circular = 2, TiltAndCircular = 3,
		Angle = 2, AngSpeed = 3,
		Elevation = 4
	}

	// Calculates Roll output graph
	public static void GenerateRollCurves()
	{
		// Builds a quadratic Bezier curve from (0,0) through control point medValue to maxValue.
		// With Circular (or Angle) output, sensitivity 0 to 0.5 raises the top output from 90 to
		// 150, and 0.5 to 1 shrinks the input needed for it from the full range to 40 percent. For
		// example, tilt input with sensitivity 0.75 gives maxValue (0.7 * 90 = 63, 150). Other
		// output types keep output 1 and only shrink the input.
		Vector2 maxValue;
		float inputMultiplier = RollInputType == MobileControlMethod.Joystick ? 1f : RollAngleMaxInput;  // 1f = max possible joystick input
		if (RollOutputType == MobileControlMethod.Circular)
		{
			float factorInputOutput = Mathf.InverseLerp(0.5f, 1f, RollSensitivity);
			float factorInput = Mathf.InverseLerp(0f, 0.5f, RollSensitivity);
			maxValue = new Vector2(Mathf.Lerp(1f, RollMedInputFactor, factorInputOutput) * inputMultiplier,
								   Mathf.Lerp(RollAngleMaxInput, RollMaxOutput, factorInput));
		}
		else
		{
			maxValue = new Vector2(Mathf.Lerp(1f, RollMedInputFactor, RollSensitivity) * inputMultiplier, 1f);
		}


		Vector2 startValue = Vector2.zero;
		// With smoothness 0 the control point lies on the straight chord, so the curve is a
		// straight line. Smoothness 1 drops it to (0.4 * inputMultiplier, 0), which flattens the
		// start so that small inputs produce little output.
		Vector2 medIdeal = Vector2.Lerp(startValue, maxValue, RollMedInputFactor);
		Vector2 medValue = startValue + Vector2.Lerp(medIdeal - startValue, new Vector2(RollMedInputFactor * inputMultiplier, 0), RollSmoothness);

		// Evaluates the Bezier curve by nested lerps at 16 evenly spaced t values, from t = 0
		// (start) to t = 1 (maxValue). With smoothness between 0 and 1, medValue.x stays between 0
		// and maxValue.x, so the sampled x values never decrease, as GetOutputFromGraph expects.
		// For example, joystick input with sensitivity and smoothness 0 gives maxValue (1,1),
		// medValue (0.4,0.4) and (0.45,0.45) at t = 0.5.
		for (int count = 0, totalCount = RollInputOutput.Length; count < totalCount; count++)
		{
			float percentage = (float)count / (totalCount - 1);
			RollInputOutput[ count ] = Vector2.Lerp(Vector2.Lerp(startValue, medValue,  percentage),
													Vector2.Lerp(medValue,   maxValue, percentage), percentage);
		}
	}

	public static void GeneratePitchCurves()
    {
        // Follows the same Bezier construction as the roll curve. The output top is 1 for
        // TiltAndCircular (also AngSpeed) and 90 for every other output type. Sensitivity moves
        // the input needed for full output from the full range down to 20 percent of it.
        Vector2 startValue = Vector2.zero;

        float inputMultiplier = PitchInputType == MobileControlMethod.Joystick       ? 1f : PitchAngleMaxInput;  // 1f = max joystick input
        float outputMultiplier = PitchOutputType == MobileControlMethod.TiltAndCircular ? 1f : PitchMaxOutput;

        Vector2 maxValue = new Vector2(Mathf.Lerp(1f, PitchMedInputFactor, PitchSensitivity) * inputMultiplier, outputMultiplier);

        Vector2 medIdeal = Vector2.Lerp(startValue, maxValue, RollMedInputFactor);
        // The x of the smoothed control point is capped at maxValue.x, so the control point never
        // passes the end point and the sampled x values stay non-decreasing.
        Vector2 medValue = startValue + Vector2.Lerp(medIdeal - startValue, new Vector2(Mathf.Min(maxValue.x, RollMedInputFactor * inputMultiplier), 0), PitchSmoothness);

		for (int count = 0, totalCount = PitchInputOutput.Length; count < totalCount; count++)
		{
			float percentage = (float)count / (totalCount - 1);
			PitchInputOutput[ count ] = Vector2.Lerp(Vector2.Lerp(startValue, medValue,  percentage),
													 Vector2.Lerp(medValue,   maxValue, percentage), percentage);
		}
	}

    /// <summary>
    /// Tilt input gets a base gain of 2 instead of 1, and sensitivity is added to the gain before
    /// clamping to -1..1. For joystick input 0.4 with sensitivity 0.5, 0.4 * 1.5 gives 0.6, or 0.36
    /// when SteerSmooth squares it while keeping the sign. The same tilt input gives 0.4 * 2.5 = 1.
    /// </summary>
    public static float GetSteerOutput(float input, bool fromTilt = false)
	{
        float maxInput = fromTilt ? 2 : 1;  // mobile rotations can exceed 90 deg, joystick - no
        float output = Mathf.Clamp(input * (maxInput + SteerSensitivity), -1f, 1f);
        return SteerSmooth ? Mathf.Sign(input) * output * output : output;

	}

    /// <summary>
    /// Sensitivity 0 gives 135 degrees, 1 gives 45, and 0.5 gives 90.
    /// </summary>
    public static float GetMaxSteeringWheelAngle()
    {
        return Mathf.Lerp(MaxSteeringWheelAngle, MinSteeringWheelAngle, SteerSensitivity);
    }

	public static void InitiateGyro()
    {
    }

    public static void CalibrateTiltControl()
    {
        // The stored matrix is the inverse of the rotation that carries Vector3.back onto the
        // current gravity reading. Multiplying later readings by it maps the pose held at
        // calibration time back onto the back axis, so that pose reads as neutral.
        Quaternion baseRotation = Quaternion.FromToRotation(Vector3.back, Input.acceleration);
        tiltCalibrationMatrix = Matrix4x4.TRS(Vector3.zero, baseRotation, Vector3.one).inverse;
        
		IsTiltCalibrated = true;

		// when calibrating, the elevation input average goes back to zero
		ResetAverageElevationInput();
	}

    public static Vector3 GetCalibratedTilt(ref bool getGyro)
    {
        // Applies the calibration matrix to the current accelerometer vector.
        return tiltCalibrationMatrix.MultiplyVector(Input.acceleration);
    }

	#region Math

	/// <summary>
	/// Tests the lowest bit, which also works for negative numbers in two's complement: -3 is odd.
	/// </summary>
	public static bool IsOdd(int number)
	{
		return ((number & 1) != 0);
	}

	/// <summary>
	/// Both overloads return 1 for zero, unlike Math.Sign, which returns 0.
	/// </summary>
	public static int Sign(int number)
	{
		return number >= 0 ? 1 : -1;
	}
	public static int Sign(float number)
	{
		return number >= 0 ? 1 : -1;
	}

	/// <summary>
	/// Parses with the en-US number format. A string that fails to parse, including null, leaves
	/// the out value at 0, so 0 is returned.
	/// </summary>
	public static float TryParseFloat(string str)
	{
		float number;
		Single.TryParse(str, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign | NumberStyles.Float, CInfo.NumberFormat, out number);
		return number;
	}
	/// <summary>
	/// Uses the current culture. Any parse failure returns 0, which cannot be told apart from a
	/// parsed "0".
	/// </summary>
	public static int TryParseInt(string str)
	{
		int number;
		Int32.TryParse(str, out number);
		return number;
	}

	#endregion


	/// <summary>
	/// Computes lhs.y*rhs.x - lhs.x*rhs.y. For lhs (1,0) and rhs (0,1) this is -1, so the result is
	/// positive when rhs lies clockwise of lhs.
	/// </summary>
	public static float Cross2D(Vector2 lhs, Vector2 rhs)
	{
		return lhs.y * rhs.x - lhs.x * rhs.y;
	}

	/// <summary>
	/// Applies the same formula on the XZ plane. With lhs forward (0,0,1) and rhs right (1,0,0) the
	/// result is 1, so it is positive when rhs lies to the right of lhs seen from above.
	/// </summary>
	public static float CrossInPlane(Vector3 lhs, Vector3 rhs)
	{
		return lhs.z * rhs.x - lhs.x * rhs.z;
	}

	/// <summary>
	/// Maps world x and z onto the 2D x and y, and drops the height.
	/// </summary>
	public static Vector2 GetPlanarVector2D(Vector3 vector, bool normalize = false)
	{
		Vector2 planar2D = new Vector2(vector.x, vector.z);
		if (normalize)
		{
			planar2D.Normalize();
		}

		return planar2D;
	}

	public static Vector3 GetPlanarVector(Vector3 vector)
	{
		vector.y = 0;
		return vector;
	}
	/// <summary>
	/// Flattens the vector and then normalizes it. A vector that is vertical or zero normalizes to
	/// zero.
	/// </summary>
	public static Vector3 GetPlanarVector(Vector3 vector, bool normalize)
	{
		vector.y = 0;
		vector.Normalize();

		return vector;
	}

	/// <summary>
	/// Measures the angle from +Z in the horizontal plane, clockwise seen from above, over 0 to
	/// 360. (1,0,1) gives 45, (-1,0,1) gives 315, and (0,0,-1) gives 180.
	/// </summary>
	public static float GetVectorHeading(Vector3 vector)
	{
		float headingRelative = Vector3.Angle(Vector3.forward, GetPlanarVector(vector));
		return vector.x >= 0 ? headingRelative : 360f - headingRelative;
	}

	/// <summary>
	/// A negative turn maps forward (0,0,1) to (-1,0,0), a quarter turn to the left. A positive
	/// turn maps it to (1,0,0), to the right. Zero returns the vector unchanged. Height is kept in
	/// every case.
	/// </summary>
	public static Vector3 RotateVectorInPlane90(Vector3 vector, float signTurn)
	{
		if (signTurn < 0)
		{
			return new Vector3(-vector.z, vector.y, vector.x);
		}
		else if (signTurn > 0)
		{
			return new Vector3(vector.z, vector.y, -vector.x);
		}
		return vector;
	}

    public static Vector3 RotateVectorInPlane(Vector3 vector, float angle)
    {
        // The angle is negated so that positive degrees turn clockwise seen from above: forward
        // rotated by 90 gives sin = -1 and cos = 0, which yields (1,0,0), matching
        // GetVectorHeading.
        float angleRad = -angle * Mathf.Deg2Rad;
        float angleSin = Mathf.Sin(angleRad);
        float angleCos = Mathf.Cos(angleRad);

        return new Vector3(angleCos * vector.x - angleSin * vector.z, vector.y, angleSin * vector.x + angleCos * vector.z);
    }

	public static Vector2 RotateVector2D(Vector2 vector, float angle)
    {
        // Negates the angle in the same way, so (0,1) rotated by 90 becomes (1,0).
        float angleRad = -angle * Mathf.Deg2Rad;
        float angleSin = Mathf.Sin(angleRad);
        float angleCos = Mathf.Cos(angleRad);

        return new Vector2(angleCos * vector.x - angleSin * vector.y, angleSin * vector.x + angleCos * vector.y);
    }

    /// <summary>
    /// Adds or subtracts whole turns until the angle lies in [lowerLimit, 360]. With the default
    /// limit, -400 becomes -40 and 725 becomes 5.
    /// </summary>
    public static float ClampAngle(float angle, float lowerLimit = -360)
    {
        for (; angle < lowerLimit; angle += 360) { }
        for (; angle > 360f; angle -= 360f) { }
        
        return angle;
    }

    /// <summary>
    /// Wraps first and then folds into -180..180: 270 becomes -90 and -270 becomes 90. Exactly 180
    /// stays 180.
    /// </summary>
    public static float ClampAngle180(float angle)
    {
        angle = ClampAngle(angle);
        if (angle > 180)
        {
            return angle - 360f;
        }
        else if (angle < -180f)
        {
            return 360f + angle;
        }
        return angle;
    }

    /// <summary>
    /// Clamps after wrapping to -360..360 only. 350 stays 350 and, with limits -30 and 30, is
    /// clamped to 30.
    /// </summary>
    public static float ClampAngle(float angle, float min, float max)
    {
        return Mathf.Clamp(ClampAngle(angle), min, max);
    }

	/// <summary>
	/// Picks an index with chance proportional to its weight. For weights [1, 3] the draw falls in
	/// 0..4: below 1 picks 0, otherwise 1. A non-negative sum passed in is used as given instead of
	/// being summed, and an empty array returns 0.
	/// </summary>
	public static int ChooseRandomFromArray( float[] arrayProbabilities,  float sum = -1 )
	{
		if (sum < 0)
		{
			sum = 0;
			foreach (float probability in arrayProbabilities)
			{
				sum += probability;
			}
		}

		float random = UnityEngine.Random.Range(0, sum);
		sum = 0;

		for (int count = 0; count < arrayProbabilities.Length; count++)
		{
			sum += arrayProbabilities[ count ];

			if (random < sum)
			{
				return count;
			}
		}

		return 0;
	}


	public static string HeadingString(float angle)
	{
		// Maps the angle (0 = north, positive = east) onto eight 45-degree sectors centred on the
		// compass points. 100 gives "E", -30 gives "N-W", and 200 wraps to -160, giving "S".
		// Exactly 22.5 still counts as "N".
		angle = ClampAngle180(angle);

		if (angle < -22.5f)
		{
			if (angle > -67.5f)			return "N-W";
			else if (angle > -112.5f)	return "W";
			else if (angle > -157.5f)	return "S-W";
			else						return "S";
		}
		else if (angle > 22.5f)
		{
			if (angle < 67.5f)			return "N-E";
			else if (angle < 112.5f)	return "E";
			else if (angle < 157.5f)	return "S-E";
			else						return "S";
		}
		return "N";
	}

    public static float GetOutputFromGraph(float xInput, Vector2[] graph) // will assume x is increasing
    {
		// Interpolates linearly between points whose x values increase, scanning down from the
		// last point. Input at or beyond the last x returns the last y, and input below the first
		// x returns the first y. For x values (0, 1, 2) with y values (0, 10, 40), input 1.5 gives
		// 25. An empty graph throws.
		int index = graph.Length - 1;
		if (xInput >= graph[index].x)
		{
			return graph[index].y;
		}
		
		for (; index > 0; index--)
		{
			if (xInput >= graph[index - 1].x)
				{
				float tempLerp = Mathf.InverseLerp(graph[index-1].x, graph[index].x, xInput);
				return Mathf.Lerp(graph[index-1].y, graph[index].y, tempLerp);
			}
		}

		return graph[0].y;
    }

    public static Vector2 SolveTwoEquationsTwoUnknowns(float ax, float ay, float ac, float bx, float by, float bc)
    {
        float x;
        float y;

        // Solves ax*x + ay*y = ac and bx*x + by*y = bc. The sign flips cancel in each ratio, so
        // each unknown is Cramer's rule. For x + y = 3 and x - y = 1, both denominators are 2, y =
        // (3 - 1) / 2 = 1, and back-substitution gives x = 2. When both denominators fall below
        // SmallNumber (parallel or degenerate lines), the result is (0,0).
        float signX = Mathf.Sign(ax * bx);

        // let's multiply [ ax, ay, ac ] by |b|
        // and [ bx, by, bc ] by |a|
        // (in cases where ax and bx are opposing signs, one of them will be negative)
        float newBx = bx * signX;
        float newAx = -ax * signX;

        // the factors for the denominator sum
        float factorXDen = ay * newBx + by * newAx;
		
		// find the direction to multiply the coordinates
		// we don't want for a to equal 0 (or b to equal 0)
		float signY = Mathf.Sign(ay * by);

		// after rotating the coordinates (so that the Y values are equal and their signs opposing),
		// we apply the transformation matrix
		float newBy = by * signY;
		float newAy = -ay * signY;

		// we have to make sure our rotated coordinates stay perpendicular with each other
		// we add (a.y * newB.x) when we need to use positive Y values for "b";
		// we add (b.y * newA.x) when we need to use positive Y values for "a";
		// this would be equivalent with rotating the X and Y coordinates using 
		// float newABx = bx * signX * signY, newAAx = -ax * signX * signY,
		// float newBBy = by * signY * signX, newABy = -ay * signY * signX
        float factorYDen = ax * newBy + bx * newAy;

		// if |x| >= |y|, let's lower the error by decreasing the denominator for x and increasing it for y
		if (Mathf.Abs(factorXDen) >= Mathf.Abs(factorYDen))
		{
			// do this to prevent NaN or very small values greater than Epsilon
			if (Mathf.Abs(factorXDen) > SmallNumber)
			{
				// With signX cancelling, this equals (ac*bx - bc*ax) / (ay*bx - by*ax), that is, y
				// by Cramer's rule.
				y = (ac * newBx + bc * newAx)  / factorXDen;
				
				// Substitutes y back into whichever equation has the larger x coefficient, so the
				// division is by the larger magnitude.
				if (Mathf.Abs(ax) > Mathf.Abs(bx))
				{
					if (Mathf.Abs(ax) > SmallNumber)
					{
						x = (ac - ay * y) / ax;
					}
					else
					{
						x = 0;
					}
				}
				else
				{
					if (Mathf.Abs(bx) > SmallNumber)
					{
						x = (bc - by * y) / bx;
					}
					else
					{
						x = 0;
					}
				}
			}
			else
			{
				x = y = 0;  // we simply pick the origin (0,0) as a result
			}
		}
		// factorYDen is bigger, and we know that ax != 0 and by != 0
		// lower the denominator for y and increase it for the x part
		else
		{
			// do this to prevent NaN or very small values greater than Epsilon
			if (Mathf.Abs(factorYDen) > SmallNumber)
			{
				// With signY cancelling, this equals (ac*by - bc*ay) / (ax*by - ay*bx), that is, x
				// by Cramer's rule.
				x = (ac * newBy + bc * newAy)  / factorYDen;

				// Substitutes x back into whichever equation has the larger y coefficient.
				if (Mathf.Abs(ay) > Mathf.Abs(by))
				{
					if (Mathf.Abs(ay) > SmallNumber)
					{
						y = (ac - ax * x) / ay;
					}
					else
					{
						y = 0;
					}
				}
				else
				{
					if (Mathf.Abs(by) > SmallNumber)
					{
						y = (bc - bx * x) / by;
					}
					else
					{
						y = 0;
					}
				}
			}
			else
			{
				x = y = 0;  // we simply pick the origin (0,0) as a result
			}
		}

        return new Vector2(x, y);
    }

	// same function, but using doubles for higher precision
	public static Vector2 SolveTwoEquationsTwoUnknownsDouble(float ax, float ay, float ac, float bx, float by, float bc)
	{
		double x;
		double y;
		double SmallNumberDouble = SmallNumber;

		// Math.Sign returns 0 for a zero product, unlike Mathf.Sign. When ax or bx is zero,
		// factorXDen is therefore 0 and the y-denominator branch is taken. The inputs and the
		// returned vector stay float, and only the intermediate terms are computed as double.
		int signX = Math.Sign(ax * bx);

		// let's multiply [ ax, ay, ac ] by |b|
		// and [ bx, by, bc ] by |a|
		// (in cases where ax and bx are opposing signs, one of them will be negative)
		double newBx = bx * signX;
		double newAx = -ax * signX;

		// the factors for the denominator sum
		double factorXDen = ay * newBx + by * newAx;
		
		// find the direction to multiply the coordinates
		// we don't want for a to equal 0 (or b to equal 0)
		int signY = Math.Sign(ay * by);
		
		// after rotating the coordinates (so that the Y values are equal and their signs opposing),
		// we apply the transformation matrix
		double newBy = by * signY;
		double newAy = -ay * signY;
		
		// we have to make sure our rotated coordinates stay perpendicular with each other
		// we add (a.y * newB.x) when we need to use positive Y values for "b";
		// we add (b.y * newA.x) when we need to use positive Y values for "a";
		// this would be equivalent with rotating the X and Y coordinates using 
		// float newABx = bx * signX * signY, newAAx = -ax * signX * signY,
		// float newBBy = by * signY * signX, newABy = -ay * signY * signX
		double factorYDen = ax * newBy + bx * newAy;
		
		// if |x| >= |y|, let's lower the error by decreasing the denominator for x and increasing it for y
		if (Math.Abs(factorXDen) >= Math.Abs(factorYDen))
		{
			// do this to prevent NaN or very small values greater than Epsilon
			if (Math.Abs(factorXDen) > SmallNumber)
			{
				y = (ac * newBx + bc * newAx)  / factorXDen;
				
				if (Math.Abs(ax) > Math.Abs(bx))
				{
					if (Math.Abs(ax) > SmallNumberDouble)
					{
						x = (ac - ay * y) / ax;
					}
					else
					{
						x = 0;
					}
				}
				else
				{
					if (Math.Abs(bx) > SmallNumberDouble)
					{
						x = (bc - by * y) / bx;
					}
					else
					{
						x = 0;
					}
				}
			}
			else
			{
				x = y = 0;  // we simply pick the origin (0,0) as a result
			}
		}
		// factorYDen is bigger, and we know that ax != 0 and by != 0
		// lower the denominator for y and increase it for the x part
		else
		{
			// do this to prevent NaN or very small values greater than Epsilon
			if (Math.Abs(factorYDen) > SmallNumberDouble)
			{
				x = (ac * newBy + bc * newAy)  / factorYDen;
				
				if (Math.Abs(ay) > Math.Abs(by))
				{
					if (Math.Abs(ay) > SmallNumber)
					{
						y = (ac - ax * x) / ay;
					}
					else
					{
						y = 0;
					}
				}
				else
				{
					if (Math.Abs(by) > SmallNumberDouble)
					{
						y = (bc - bx * x) / by;
					}
					else
					{
						y = 0;
					}
				}
			}
			else
			{
				x = y = 0;  // we simply pick the origin (0,0) as a result
			}
		}
		
		return new Vector2((float)x, (float)y);
	}

    #region Transforms' Manipulations
    public static void ChangeTransformPos(Transform transform, ElemName elemName, params float[] vals)
    {
        // Transform properties return struct copies, so a single component cannot be assigned in
        // place. These helpers read the vector, replace the chosen components and write the whole
        // vector back.
        transform.position = ChangeVector3(transform.position, elemName, vals);
    }

    public static void ChangeTransformLocalPos(Transform transform, ElemName elemName, params float[] vals)
    {
        transform.localPosition = ChangeVector3(transform.localPosition, elemName, vals);
    }

    public static void ChangeTransformForward(Transform transform, ElemName elemName, params float[] vals)
    {
        transform.forward = ChangeVector3(transform.forward, elemName, vals);
    }

    public static void ChangeTransformEulers(Transform transform, ElemName elemName, params float[] vals)
    {
        transform.eulerAngles = ChangeVector3(transform.eulerAngles, elemName, vals);
    }

    public static void ChangeTransformLocalEulers(Transform transform, ElemName elemName, params float[] vals)
    {
        transform.localEulerAngles = ChangeVector3(transform.localEulerAngles, elemName, vals);
    }

    public static void ChangeTransformLocalScale(Transform transform, ElemName elemName, params float[] vals)
    {
        transform.localScale = ChangeVector3(transform.localScale, elemName, vals);
    }

    /// <summary>
    /// The order of the letters matches the order of vals: XZ takes vals[0] for x and vals[1] for
    /// z.
    /// </summary>
    public enum ElemName
    {
        X, Y, Z,
        XY, XZ, YZ,
        XYZ
    }

    public static Vector2 ChangeVector2(Vector2 p, ElemName elemName, params float[] vals)
    {
        // Only X, Y and XY apply to a Vector2. Any other ElemName returns the vector unchanged.
        // Too few vals throws IndexOutOfRangeException.
        switch (elemName)
        {
            case ElemName.X:
                p.x = vals[0];
                break;
            case ElemName.Y:
                p.y = vals[0];
                break;
            case ElemName.XY:
                p.x = vals[0];
                p.y = vals[1];
                break;
        }

        return p;
    }

    public static Vector3 ChangeVector3(Vector3 p, ElemName elemName, params float[] vals)
    {
        switch (elemName)
        {
            case ElemName.X:
                p.x = vals[0];
                break;
            case ElemName.Y:
                p.y = vals[0];
                break;
            case ElemName.Z:
                p.z = vals[0];
                break;

            case ElemName.XY:
                p.x = vals[0];
                p.y = vals[1];
                break;
            case ElemName.XZ:
                p.x = vals[0];
                p.z = vals[1];
                break;
            case ElemName.YZ:
                p.y = vals[0];
                p.z = vals[1];
                break;

            case ElemName.XYZ:
                p.x = vals[0];
                p.y = vals[1];
                p.z = vals[2];
                break;
        }

        return p;
    }
    #endregion

    #region Axis Systems (SpaceTransorms)
    public static void CreateAxisSystem(Quaternion rot,
                                        out Vector3 axisFwd, out Vector3 axisUp, out Vector3 axisRight)
    {
        // Produces the rotated forward, up and right unit vectors that TransformIntoAxisSystem
        // projects onto.
        axisFwd			= rot * Vector3.forward;
        axisUp			= rot * Vector3.up;
        axisRight		= rot * Vector3.right;
    }

    public static Vector3 TransformIntoAxisSystem(Vector3 posWS, Vector3 originWS,
                                                  Vector3 axisFwd, Vector3 axisUp, Vector3 axisRight)
    {
        // Projects the offset from the origin onto each axis. With orthonormal axes this is the
        // inverse rotation: for a 90-degree turn about Y, world point (1,0,0) becomes local
        // (0,0,1).
        Vector3 v = posWS - originWS;
        return new Vector3(Vector3.Dot(v, axisRight), Vector3.Dot(v, axisUp), Vector3.Dot(v, axisFwd));
    }

    public static Vector3 TransformIntoQuaternionSystem(Vector3 posWS, Vector3 originWS, Quaternion rot)
    {
        Vector3 v = posWS - originWS;
        // Gives the same result as CreateAxisSystem followed by TransformIntoAxisSystem, but
        // rebuilds the axes from rot on every call.
        return new Vector3(Vector3.Dot(v, rot * Vector3.right), Vector3.Dot(v, rot * Vector3.up), Vector3.Dot(v, rot * Vector3.forward));
    }
    
    public static Vector3 TransformOutOfQuaternionSystem(Vector3 posLocal, Vector3 originWS, Quaternion rot)
    {
        // Inverse of TransformIntoQuaternionSystem, so a point run through both with the same
        // origin and rotation returns to where it started.
        return originWS + rot * posLocal;
    }

    // used to detect if a pivot is with rotation clockwise or counter-clockwise
    /// <summary>
    /// Returns the signed angle between the provided pivot's right vector and its parent's right vector.
    /// </summary>
    /// <param name="pivotParent">Provide this argument, or set the parent of pivot to the parent of your desired pivot.</param>
    public static float GetTraverseAngle(Transform pivot, Transform pivotParent = null)
    {
		// Without an explicit parent the pivot's own parent is used, so a root pivot with no
		// argument throws NullReferenceException. The sign comes from the pivot's forward along
		// the parent's right: a pivot yawed 30 degrees to the right reads +30.
		if ( pivotParent == null )
		{
			pivotParent = pivot.parent;
		}

		// Vector3.Angle returns 0 -> 180f
		return Vector3.Angle(pivot.right, pivotParent.right) * Mathf.Sign(Vector3.Dot(pivot.forward, pivotParent.right));
	}
	
	/// <summary>
	/// Returns the signed angle between the provided pivot's up vector and its parent's up vector
	/// </summary>
	/// <param name="pivotParent">Provide this argument, or set the parent of pivot to the parent of your desired pivot.</param>
	public static float GetElevationAngle(Transform pivot, Transform pivotParent = null)
	{
		if ( pivotParent == null )
		{
			pivotParent = pivot.parent;
		}
		// The sign comes from the pivot's forward along the parent's up, so a pivot pitched 20
		// degrees nose-up reads +20.
		return Vector3.Angle(pivot.up, pivotParent.up) * Mathf.Sign(Vector3.Dot(pivot.forward, pivotParent.up));
	}
	#endregion

	// used to mount cameras on foils
	public static float IntersectPlane(Vector3 pos, Vector3 dir, Transform planeTr, Vector4 extents)
	{
		// The extents hold the half width along right (x), the half height along up (y), the
		// offset of the plane along its normal (z), and a sign or scale for the normal (w). Rays
		// that do not point against the normal return -1.
		Vector3 planeNormal = planeTr.forward * extents.w;
		float dotProd = Vector3.Dot(dir, planeNormal);

		if (dotProd > -0.000001f)
		{
			return -1;
		}

		Vector3 planePos = planeTr.position + planeNormal * extents.z;
		// This is the ray-plane distance ((planePos - pos) · n) / (dir · n), measured in multiples
		// of dir. From (0,0,5) looking along (0,0,-1) at a plane through the origin facing +Z, it
		// gives 5.
		float distToCollision = -(Vector3.Dot(planePos, -planeNormal) + Vector3.Dot(pos, planeNormal)) / dotProd;

		// The hit point is taken relative to the plane centre and tested against the half extents
		// along right and up. Hits outside the rectangle return -1.
		Vector3 collisionPoint = pos + distToCollision * dir - planePos;
		dotProd = Vector3.Dot(collisionPoint, planeTr.right);
		if (dotProd < -extents.x || dotProd > extents.x)
		{
			return -1;
		}

		dotProd = Vector3.Dot(collisionPoint, planeTr.up);
		if (dotProd < -extents.y || dotProd > extents.y)
		{
			return -1;
		}

		return distToCollision;
	}

	/// <summary>
	/// Passing (0,0,0) as targetPos counts as no override, so the transform's position is used
	/// instead.
	/// </summary>
	public static Vector3 ComputeInterceptionPos(Vector3 ownPos, float ownSpeed, Transform target, Vector3 targetPos = default(Vector3))
	{
		if (targetPos == default(Vector3))
		{
			targetPos = target.position;
		}

		Rigidbody targetRb = target.GetComponent<Rigidbody>();
		// Targets without a Rigidbody, with a kinematic one, or moving at 0.01 or less are aimed
		// at where they are now.
		if (targetRb == null || targetRb.isKinematic)
		{
			return targetPos;
		}

		Vector3 tV = targetRb.velocity;
		float tVelMag = tV.magnitude;
		if (tVelMag > 0.01f)
		{
			float speedRatio = ownSpeed / tVelMag;
			Vector3 F = targetPos - ownPos;

			Vector3 targetVelDir = tV / tVelMag;
			float distProjOnTargetDir = Vector3.Dot(F, targetVelDir);

			// Splits the offset to the target into a part along the target's heading and a
			// perpendicular part. The quadratic below then has a = r²-1, b = -2(F·d) and c =
			// -|F|², where r is the speed ratio, from requiring |F + d·x| = r·x.
			float sqrMagFtarget = F.sqrMagnitude - distProjOnTargetDir * distProjOnTargetDir;  // sqrMag minus dot squared
			float dotProdSign = Mathf.Sign(distProjOnTargetDir);
			distProjOnTargetDir *= dotProdSign;

			// solve a*x^2 + b*x + c <= 0
			// in the edge case, x should result x = dist to inteception
			float a = speedRatio * speedRatio - 1;
			float b = -2f * distProjOnTargetDir * dotProdSign;
			float c = -sqrMagFtarget - distProjOnTargetDir * distProjOnTargetDir;

			// (Delta)^2 = b^2 - 4*a*c
			float results = b * b - 4 * a * c;
			// sqrt(results)
			float sqrtRes = results <= 0 ? 0 : Mathf.Sqrt(results);

			// (x1, x2) = (-b + Math.sqrt(Delta(squared)), -b - Math.sqrt(Delta(squared)) / (2 * a)
			float x1 = (-b + sqrtRes) / (2 * a);
			float x2 = (-b - sqrtRes) / (2 * a);

			// Takes the larger root. For example, own position at the origin with speed 20 and a
			// target at (0,0,100) moving +X at 10 gives r = 2, roots ±57.7 and the point (57.7, 0,
			// 100), which is 115.5 away, twice 57.7.
			return targetPos + targetVelDir * Mathf.Max(x1, x2);
		}
		return targetPos;
	}

	/// <summary>
	/// Returns the index of the first receiver whose callback name equals the search with ordinal
	/// comparison, or -1.
	/// </summary>
	public static int FindReceiverByFunctionName(EventReceivers[] evReceivers, string funcNameSearch)
	{
		for (int count = 0; count < evReceivers.Length; count++)
		{
			if (evReceivers[ count ].CallbackFunction == funcNameSearch)
			{
				return count;
			}
		}

		return -1;
	}

	/// <summary>
	/// Indexing an array element yields a variable, not a copy, so the struct method changes the
	/// stored element in place. The first match is updated and its index returned, or -1 if there
	/// is none.
	/// </summary>
	public static int FindAndSetReceiver(EventReceivers[] evReceivers, string funcNameSearch, GameObject newReceiver, string newFunc)
	{
		for (int count = 0; count < evReceivers.Length; count++)
		{
			if (evReceivers[ count ].CallbackFunction == funcNameSearch)
			{
				evReceivers[ count ].SetObjectAndFunc(newReceiver, newFunc);
				return count;
			}
		}

		return -1;
	}

    [System.Serializable]
    public struct EventReceivers
    {
        public GameObject	ReceiverObject;
        public string       CallbackFunction;
        
        /// <summary>
        /// A receiver with a null or empty callback name is inactive and SendMessage returns at
        /// once.
        /// </summary>
        public bool IsInactive
        {
            get
            {
                return String.IsNullOrEmpty(CallbackFunction);
            }
        }
        
        public void SetObjectAndFunc(GameObject receiver, string function)
        {
            ReceiverObject = receiver;
            CallbackFunction = function;
        }

        // used to know if a button (some2dobject; could be an action defined per-instance) was pressed in the menu
        public void SendMessage(object value, GameObject senderObject = null)   // if value is null, the message is sent without it
        {
            // ReceiverObject takes precedence and senderObject is used only when it is null. A
            // null value sends the message without an argument, while a boxed value type such as 0
            // is still passed. DontRequireReceiver makes a missing method silent.
            if (IsInactive)
            {
                return;
            }

            if (value != null)
            {
                if (ReceiverObject != null)
                {
                    ReceiverObject.SendMessage(CallbackFunction, value, SendMessageOptions.DontRequireReceiver);
                }
                // the sender object is the button controlling a state machine SIDEactions
                else if (senderObject != null)
                {
                    senderObject.SendMessage(CallbackFunction, value, SendMessageOptions.DontRequireReceiver);
                }
            }
            else
            {
                if (ReceiverObject != null)
                {
                    ReceiverObject.SendMessage(CallbackFunction, SendMessageOptions.DontRequireReceiver);
                }
                // the sender object is the button controlling a state machine SIDEactions
                else if (senderObject != null)
                {
                    senderObject.SendMessage(CallbackFunction, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }

    public delegate void SimpleEventHandler();

    #region Sounds Management
    public static void PlayClickButtonSound()
    {
        UseUIManager.PlayClickButtonSound();
    }

    // spawn a temporary gameobject with a source attached to it that gets destroyed when the clip finishes playing
	// delay is used when you have a layered source/clip. In this case you need a main source (this one) and a secondSource that starts playing after 'delay' seconds
    public static void PlayOneSoundEffect(AudioClip clip, GameObject parentObj, Vector3 localPos,
                                float volumeSelf, float pitch = 1, float pan2D = Not2DSound, float dopplerLevel = Not3DSound,
                                float minDist = 1, float maxDist = 500, float delay = 0)
    {
        // The temporary source is a child of parentObj, so destroying the parent earlier also
        // removes it. This source is not added to soundData, so later master-volume changes do not
        // reach it.
        GameObject tempSourceObj = new GameObject("TempSFX");

        tempSourceObj.transform.parent = parentObj.transform;
        tempSourceObj.transform.localPosition = localPos;
        AudioSource tempSource = tempSourceObj.AddComponent<AudioSource>();
        tempSource.clip = clip;
        tempSource.loop = false;
        tempSource.volume = volumeSelf * SoundMasterVolume;
        tempSource.pitch = pitch;

        if (dopplerLevel != Not3DSound)
        {
            tempSource.spatialBlend = 1f;
            tempSource.dopplerLevel = dopplerLevel;
            tempSource.minDistance = minDist;
            tempSource.maxDistance = maxDist;
            tempSource.velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;
            tempSource.outputAudioMixerGroup = UseSFXManager.InsideMixerGroup;
        }
        else
        {
            tempSource.spatialBlend = 0;
            if (pan2D != Not2DSound)
            {
                tempSource.panStereo = pan2D;
            }
        }

        // by default, play all 3D sounds instantly
        if (delay == 0)
        {
            tempSource.Play();
        }
        else
        {
            // set priority to high
            tempSource.priority = 10;
            // A delayed start is scheduled on the audio DSP clock instead of a frame timer, and
            // the destroy time adds the delay so the clip is not cut short.
            tempSource.PlayScheduled(AudioSettings.dspTime + delay);
        }
        GameObject.Destroy(tempSourceObj, clip.length + delay + 0.1f);  // the destroy will happen accordingly
    }

    /// <summary>
    /// Each entry pairs a source with its own volume. The applied volume is always own volume times
    /// the sound or music master volume, which lets the master setters rescale every entry.
    /// </summary>
    private static List<SoundData> soundData = new List<SoundData>();  // for master volume control
    private sealed class SoundData
    {
        public AudioSource  Source;
        public float        VolumeSelf;    // the source's own volume, before the master volume is applied
        public bool         IsMusic;

        public SoundData(AudioSource source, float volumeSelf, bool isMusic = false)
        {
            Source = source;
            VolumeSelf = volumeSelf;
            IsMusic = isMusic;
        }
    }

    /// <summary>
    /// Both master volumes start at 0 until ChangeSoundMasterVolume or ChangeMusicMasterVolume is
    /// called. Sources added before that play silent, but they keep their own volume and take it up
    /// when a master is set.
    /// </summary>
    public static float SoundMasterVolume { get; private set; }
    public static float MusicMasterVolume { get; private set; }

    public static AudioSource AddSoundEffect(GameObject owner, AudioClip clip, bool loop,
                                             float startVolumeSelf = 1, float startPitch = 1, bool playOnAwake = false,
                                             float pan2D = Not2DSound, float dopplerLevel = Not3DSound,
                                             float minDist = 1, float maxDist = 500)
    {
		// Adds the source to the owner and registers it as a sound. A doppler level other than
		// Not3DSound makes it fully 3D, with distance settings and the inside mixer group.
		// Otherwise it is 2D and panned only when a pan value is given.
		AudioSource addedSource = owner.AddComponent<AudioSource>();
		addedSource.clip = clip;
        addedSource.loop = loop;
		addedSource.volume = startVolumeSelf * SoundMasterVolume;
		addedSource.pitch = startPitch;
        addedSource.playOnAwake = playOnAwake;
        if (dopplerLevel != Not3DSound)
        {
            addedSource.spatialBlend = 1f;
            addedSource.dopplerLevel = dopplerLevel;
            addedSource.minDistance = minDist;
            addedSource.maxDistance = maxDist;
            addedSource.velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;
            addedSource.outputAudioMixerGroup = UseSFXManager.InsideMixerGroup;
        }
        else
        {
            addedSource.spatialBlend = 0;
            if (pan2D != Not2DSound)
            {
                addedSource.panStereo = pan2D;
            }
        }

        soundData.Add(new SoundData(addedSource, startVolumeSelf));
        
		return addedSource;
	}

    public static AudioSource AddMusicSource(GameObject owner, AudioClip clip, float startVolumeSelf)
    {
        // Music sources always loop, stay 2D, do not play on awake, and are scaled by the music
        // master volume.
        AudioSource addedSource = owner.AddComponent<AudioSource>();
        addedSource.clip = clip;
        addedSource.loop = true;
        addedSource.volume = startVolumeSelf * MusicMasterVolume;
        addedSource.playOnAwake = false;
        addedSource.spatialBlend = 0;

        soundData.Add(new SoundData(addedSource, startVolumeSelf, true));  // true means it's music

        return addedSource;
    }

    public static void RemoveSoundSource(AudioSource audioSrc = null, AudioClip clip = null)
    {
        // The source argument takes precedence over the clip. Only the first registered match is
        // removed, and only the AudioSource component is destroyed, not its GameObject. An
        // unregistered source is left alone.
        if (audioSrc != null)
        {
            int index = soundData.FindIndex((SoundData data) => {
                return data.Source == audioSrc;
            });

            if (index >= 0)
            {
                GameObject.Destroy(soundData[ index ].Source);
                soundData.RemoveAt(index);
            }
        }
        else if (clip != null)
        {
            int index = soundData.FindIndex((SoundData data) => {
                return data.Source.clip == clip;
            });

            if (index >= 0)
            {
                GameObject.Destroy(soundData[ index ].Source);
                soundData.RemoveAt(index);
            }
        }
    }

	// used for the on-screen input panel
	public static void RegisterSoundSource(AudioSource audioSrc)
    {
        // the current volume becomes the source's own volume, scaled by the master volume
        float volumeSelf = audioSrc.volume;
        // The source's current volume becomes its own volume: 0.8 with a master of 0.5 is stored
        // as 0.8 and applied as 0.4.
        audioSrc.volume *= SoundMasterVolume; 

        soundData.Add(new SoundData(audioSrc, volumeSelf));
    }

    public static void UnregisterSoundSource(AudioSource audioSrc)
    {
        // Removes the bookkeeping entry only. The AudioSource itself is not destroyed or changed.
        int foundSoundDataIndex = soundData.FindIndex((SoundData data) => {
            return data.Source == audioSrc;
        });

		if (foundSoundDataIndex >= 0)
		{
			soundData.RemoveAt(foundSoundDataIndex);
		}
    }

    public static AudioSource FindSoundSourceByClip(AudioClip clip)
    {
        // Returns the first registered source playing that clip, or null.
        int foundSoundDataIndex = soundData.FindIndex((SoundData data) => {
            return data.Source.clip == clip;
        });

        return foundSoundDataIndex >= 0 ? soundData[ foundSoundDataIndex ].Source : null;
    }

    // when the mechanic affects a single source (instead of the mechanic affecting everything)
    public static void ChangeSoundSourceVolumeSelf(AudioSource audioSrc, float volumeSelf)
    {
        // A registered source is scaled by the music or sound master to match its entry, and its
        // own volume is stored. An unregistered source is scaled by the sound master without being
        // recorded.
        int foundSoundDataIndex = soundData.FindIndex((SoundData data) => {
            return data.Source == audioSrc;
        });

        if (foundSoundDataIndex >= 0)
        {
            float masterVol = soundData[ foundSoundDataIndex ].IsMusic ? MusicMasterVolume : SoundMasterVolume;
            soundData[ foundSoundDataIndex ].Source.volume = volumeSelf * masterVol;
            soundData[ foundSoundDataIndex ].VolumeSelf = volumeSelf;
        }
        else
        {
            audioSrc.volume = volumeSelf * SoundMasterVolume;
        }
    }

    public static void ChangeSoundSourceVolumeSelf(AudioClip clip, float volumeSelf)
    {
        // Only the first registered source with that clip changes. With no match nothing happens.
        int foundSoundDataIndex = soundData.FindIndex((SoundData data) => {
            return data.Source.clip == clip;
        });

        if (foundSoundDataIndex >= 0)
        {
            float masterVol = soundData[ foundSoundDataIndex ].IsMusic ? MusicMasterVolume : SoundMasterVolume;
            soundData[ foundSoundDataIndex ].Source.volume = volumeSelf * masterVol;
            soundData[ foundSoundDataIndex ].VolumeSelf = volumeSelf;
        }
    }

    public static void FadeOutSoundSourceVolumeSelf(AudioSource audioSrc, float lerp)
    {
        float vol;

        int foundSoundDataIndex = soundData.FindIndex((SoundData data) => {
            return data.Source == audioSrc;
        });

        if (foundSoundDataIndex >= 0)
        {
            // Each call moves the own volume the given fraction toward 0, so calling it every
            // frame fades exponentially: 1, 0.9, 0.81 for a lerp of 0.1.
            vol = Mathf.Lerp(soundData[ foundSoundDataIndex ].VolumeSelf, 0, lerp);
            soundData[ foundSoundDataIndex ].VolumeSelf = vol;
            vol *= soundData[ foundSoundDataIndex ].IsMusic ? MusicMasterVolume : SoundMasterVolume;
        }
        else
        {
            vol = Mathf.Lerp(audioSrc.volume, 0, lerp);
        }
        
        audioSrc.volume = vol;
        // The check uses the applied volume, so with a master of 0.5 the source stops once its own
        // volume drops below 0.1. It keeps that reduced own volume afterwards.
        if (vol < 0.05f)
        {
            audioSrc.Stop();
        }
    }

    public static float GetSoundSourceVolumeSelf(AudioSource audioSrc)
    {
        int foundSoundDataIndex = soundData.FindIndex((SoundData data) => {
            return data.Source == audioSrc;
        });
        // Returns 0 for a source that is not registered.
        return foundSoundDataIndex >= 0 ? soundData[ foundSoundDataIndex ].VolumeSelf : 0;
    }

    public static void ChangeSoundMasterVolume(float volume)
    {
        SoundMasterVolume = volume;
        // Only non-music entries are rescaled, with own volume times the new master.
        foreach (SoundData data in soundData)
        {
            if (data.IsMusic)
            {
                continue;
            }
            data.Source.volume = data.VolumeSelf * volume;
        }
    }

    public static void ChangeMusicMasterVolume(float volume)
    {
        MusicMasterVolume = volume;
        // Only music entries are rescaled.
        foreach (SoundData data in soundData)
        {
            if (!data.IsMusic)
            {
                continue;
            }
            data.Source.volume = data.VolumeSelf * volume;
        }
    }
    #endregion

    #region Measuring Units
    #region Conversions
	public static float GetSpeedConversion()
	{
		// Multiplier from metres per second: 100 m/s becomes 360 km/h, 223.7 mph or 194.4 kn.
		// Aviation and None fall to knots.
		switch (UnitsMeasureStandard)
        {
			case UnitsStandard.Metric:	return MStoKMH;
			case UnitsStandard.Imperial:return MStoMPH;
			default:					return MStoKN;
		}
	}
	public static float GetSpeedConversionFromKMH()
	{
		// Multiplier from km/h. Metric returns 1 so values pass through unchanged.
		switch (UnitsMeasureStandard)
        {
			case UnitsStandard.Metric:	return 1f;
			case UnitsStandard.Imperial:return KMHtoMPH;
			default:					return KMHtoKN;
		}
	}

	public static float GetAltitudeConversion()
	{
		// Every standard except Metric shows feet.
		switch (UnitsMeasureStandard)
        {
			case UnitsStandard.Metric:	return 1f;
			default:					return MtoFT;
		}
	}

	public static float GetDistanceConversion(bool close = false)
	{
		// Close distances are shown in metres or feet. Far ones are converted from metres, so 5000
		// m becomes 5 km, 3.1 mi or 2.7 nmi.
		if (close)
        {
			switch (UnitsMeasureStandard)
            {
				case UnitsStandard.Metric:	return 1f;
				default:					return MtoFT;
			}
		}

		switch(UnitsMeasureStandard)
        {
			case UnitsStandard.Metric:	return MtoKM;
			case UnitsStandard.Imperial:return MtoMI;
			default:					return MtoNMI;
		}
	}
	public static float GetDistanceConversionFromKM()
	{
		// Multiplier from kilometres, used by ReplaceSpeedAndFarDist for distances written in km.
		switch(UnitsMeasureStandard)
        {
			case UnitsStandard.Metric:	return 1f;
			case UnitsStandard.Imperial:return KMtoMI;
			default:					return KMtoNMI;
		}
	}
	#endregion

	#region Strings for Measuring Units
	public static string GetSpeedUnitString(UnitsStandard units = UnitsStandard.None)
	{
		// None means the current global standard, which lets callers format for a standard other
		// than the active one.
		if (units == UnitsStandard.None)
        {
			units = UnitsMeasureStandard;
		}

		switch (units)
        {
			case UnitsStandard.Metric:	return "km/h";
			case UnitsStandard.Imperial:return "mph";
			default:					return "kn";
		}
	}
	public static string GetAltitudeUnitString()
	{
		switch (UnitsMeasureStandard)
        {
			case UnitsStandard.Metric:	return "m";
			default:					return "ft";
		}
	}
	public static string GetDistanceUnitString(bool close = false, UnitsStandard units = UnitsStandard.None)
	{
		// Uses the same None rule as GetSpeedUnitString. The close and far unit strings match the
		// factors of GetDistanceConversion.
		if (units == UnitsStandard.None)
        {
			units = UnitsMeasureStandard;
		}

		if (close)
        {
			switch (units)
            {
				case UnitsStandard.Metric:	return "m";
				default:					return "ft";
			}
		}
		switch (units)
        {
			case UnitsStandard.Metric:	return "km";
			case UnitsStandard.Imperial:return "mi";
			default:					return "nmi";
		}
	}
	#endregion
	#endregion Measuring Units

	#region Text Analysis

	// search for the unit strings knots -> kn, km/h -> kmh, mph
	public static string ReplaceSpeedAndFarDist(string text)
	{
        // Metric text is returned unchanged. Otherwise each "km" or "km/h" preceded by a space and
        // digits is replaced with the converted whole number and the new unit. Tracing "Fly 120
        // km/h for 30 km" in Imperial gives "Fly " + "74 mph" + " for " + "18 mi". Conversion
        // truncates toward zero.
        if (UnitsMeasureStandard != UnitsStandard.Metric)
        {
            const string searchedString = "km";
            ArrayR<char> nums = new ArrayR<char>(0, 4);
            ArrayR<string> finalStrBuilder = new ArrayR<string>(0, 8);  // 4 * 2: 2 textNrUnit + 2 replacedTextNrUnit
            int index = 0;
            int prevIndex = 0;
            int indexLen = text.Length;
            while (index < indexLen)
            {
                // Keeps searching from just past the previous unit. When no match remains, the
                // rest of the text is appended and the scan ends.
                index = text.IndexOf(searchedString, index);
                
                // found no more matches
                if (index < 0)
                {
                    finalStrBuilder.Add( text.Substring( prevIndex, text.Length - prevIndex ) );
                    break;
                }

                nums.ClearCount();
                // Digits are collected right to left and stop at the first non-digit, so only the
                // run directly before the space is read. ind is left on the character just before
                // that run.
                int ind = index - 1;
                if (ind >= 0 && text[ind] == ' ')
                {
                    --ind;  // should see a number here...
                    for (; ind >= 0; ind--)
                    {
                        if (Char.IsDigit(text[ ind ]))
                        {
                            nums.Add( text[ ind ] );
                            continue;
                        }
                        break;
                    }
                }

                bool tryReplace = false;    // was it a speed (/h) or a distance?
                
                // A unit followed by "/h" is a speed and is converted with the speed factor.
                // Anything else is a distance.
                int indexPastUnit = index + 2;  // the index of the last char in "km" + 1
                if (indexPastUnit < indexLen && text[ indexPastUnit ] == '/')
                {
                    ++indexPastUnit;   // jump over '/' sign
                    if (indexPastUnit < indexLen && text[ indexPastUnit ] == 'h')
                    {
                        ++indexPastUnit;  // jump over 'h' sign
                        tryReplace = true;
                    }
                }
                index = indexPastUnit;  // there might be more matches; jump over the "km" in the next search;
                
                if (nums.Count > 0)    // found km, or km/h
                {
                    StrBuilder.Remove(0, StrBuilder.Length);

                    for (int count = nums.Count - 1; count >= 0; count--)
                    {
                        StrBuilder.Append(nums[ count ]);
                    }

					string unitString;
					// The digits were collected in reverse, so they are appended backwards to
					// restore their order before parsing.
					int crtValue = TryParseInt(StrBuilder.ToString(0, nums.Count));
					if (tryReplace)
                    {
						crtValue = (int)(crtValue * GetSpeedConversionFromKMH());
						unitString = GetSpeedUnitString();  // kn, mph, kmh
					}
					else
                    {
						crtValue = (int)(crtValue * GetDistanceConversionFromKM());
						unitString = GetDistanceUnitString();  // nmi, mi, km
					}

                    StrBuilder.Remove(0, StrBuilder.Length);
                    StrBuilder.Append(crtValue.ToString());
                    StrBuilder.Append(" ");
                    StrBuilder.Append(unitString);
                    
                    // save the normal text up till the index of ' 'before the number ;; - 1 for the char after the "km" was located
                    if (prevIndex < ind)
                    {
                        // Keeps the untouched text from the end of the previous match up to and
                        // including the character before the number.
                        finalStrBuilder.Add( text.Substring( prevIndex, ind - prevIndex + 1 ) );
                    }

                    // save the replaced text; replaced "km/h" with something else
                    finalStrBuilder.Add( StrBuilder.ToString() );
                }
                else
                {
                    // A "km" with no number before it is copied through unchanged, together with
                    // the text before it.
                    if (prevIndex < indexPastUnit - 1)
                    {
                        finalStrBuilder.Add( text.Substring( prevIndex, indexPastUnit - prevIndex ) );
                    }
				}

                prevIndex = indexPastUnit;
            }

            // StrBuilder is shared, so any content a caller left in it is lost here.
            StrBuilder.Remove(0, StrBuilder.Length);

            foreach (string str in finalStrBuilder)
            {
                StrBuilder.Append(str);
            }

            return StrBuilder.ToString();
        }
        return text;
	}

	#endregion Text Analysis

    #region Colors
	public static readonly Color ColorEmpty = new Color(0f, 0f, 0f, 0f);

	/// <summary>
	/// Maps 0..255 channels to 0..1, with 255 becoming 1. The three-argument form leaves alpha at
	/// 1.
	/// </summary>
	public static Color ColorFromInt(int r, int g, int b)
	{
		return new Color( r * ColorByteToFloat, g * ColorByteToFloat, b * ColorByteToFloat );
	}
	public static Color ColorFromInt(int r, int g, int b, int a)
	{
		return new Color( r * ColorByteToFloat, g * ColorByteToFloat, b * ColorByteToFloat, a * ColorByteToFloat );
	}

	public enum ColorElemName
    {
		A, R, G, B, RGB
	}

	/// <summary>
	/// Replaces only the named channels. RGB takes vals[0], vals[1] and vals[2] in that order.
	/// </summary>
	public static Color ChangeColorElements(Color color, ColorElemName elemName, params float[] vals)
	{
		switch (elemName)
        {
			case ColorElemName.A:	color.a = vals[ 0 ]; break;
			case ColorElemName.R:	color.r = vals[ 0 ]; break;
			case ColorElemName.G:	color.g = vals[ 0 ]; break;
			case ColorElemName.B:	color.b = vals[ 0 ]; break;
			case ColorElemName.RGB:
				color.r = vals[ 0 ];
				color.g = vals[ 1 ];
				color.b = vals[ 2 ];
				break;
		}

		return color;
	}

	public static Color ChangeColorElements(Color color, ColorElemName elemName, params int[] vals)
	{
		switch (elemName)
        {
			// The integer overload takes 0..255 values and scales them to 0..1.
			case ColorElemName.A:	color.a = vals[ 0 ] * ColorByteToFloat; break;
			case ColorElemName.R:	color.r = vals[ 0 ] * ColorByteToFloat; break;
			case ColorElemName.G:	color.g = vals[ 0 ] * ColorByteToFloat; break;
			case ColorElemName.B:	color.b = vals[ 0 ] * ColorByteToFloat; break;
			case ColorElemName.RGB:
				color.r = vals[ 0 ] * ColorByteToFloat;
				color.g = vals[ 1 ] * ColorByteToFloat;
				color.b = vals[ 2 ] * ColorByteToFloat;
				break;
		}

		return color;
	}

	public static Color MultiplyColorRGB(Color color, float factor)
	{
		// Alpha is left unchanged.
		color.r *= factor;
		color.g *= factor;
		color.b *= factor;

		return color;
	}

	// a proper way to compute colors is to use HSL or HSV
	public static Color HSLToRGB(float h, float s, float l)
	{
		// Expects h, s and l in 0..1. temp1 and temp2 are the upper and lower channel bounds, and
		// red and blue are sampled a third of a turn either side of green. For h = 0, s = 1 and l
		// = 0.5, temp1 = 1 and temp2 = 0, giving pure red.
		if (s == 0)	return new Color(l, l, l);  // greyscale
		if (l == 0)	return Color.black;

		float temp1 = l < 0.5f ? l * (1 + s) : l + s - l * s;
		float temp2 = 2 * l - temp1;
		
		return new Color(HueTransform(temp2, temp1, h + 0.33333f),		// Red
							HueTransform(temp2, temp1, h),				// Green
							HueTransform(temp2, temp1, h - 0.33333f));	// Blue
	}

	private static float HueTransform(float p, float q, float t)
	{
		// Brings t back into 0..1 by one turn, then ramps up over the first sixth, holds the upper
		// bound until one half, and ramps down until two thirds.
		if (t < 0)
		{
			t++;
		}
		else if (t > 1)
		{
			t--;
		}
		if (t < 0.166666f)
		{
			return p + (q - p) * 6 * t;
		}
		if (t < 0.5f)
		{
			return q;
		}
		if (t < 0.666666f)
		{
			return p + (q - p) * (0.666666f - t) * 6f;
		}
		return p;
	}

	public static Color HSLToRGB2(float h, float s, float l)
	{
		// Computes the same colour with the closed-form k-offset formula. For h = 0, s = 1 and l =
		// 0.5, a = 0.5 and the channels come out 1, 0 and 0.
		float a = s * Mathf.Min(l, 1 - l);

		return new Color(HSLFunc((0  + h * 12) % 12, a, l),
						 HSLFunc((8  + h * 12) % 12, a, l),
						 HSLFunc((4  + h * 12) % 12, a, l));
	}

	private static float HSLFunc(float k, float a, float l)
    {
		// Clamps min(k - 3, 9 - k, 1) to at least -1, which gives the trapezoid shape of each
		// channel over k in 0..12.
		return l - a * Mathf.Max(-1, Mathf.Min(new float[] { k - 3, 9 - k, 1 }));
	}
	#endregion

	/// <summary>
	/// Keeps a running mean. After Reset(10), adding 20 gives 15 and adding 30 gives 20.
	/// </summary>
	[System.Serializable]
	public sealed class Averager
	{
		public float CrtAverage;
		public int CrtNumDataPoints;

		public void Reset()
		{
			CrtAverage = 0;
			CrtNumDataPoints = 0;
		}
		public void Reset(float startValue)
		{
			CrtAverage = startValue;
			CrtNumDataPoints = 1;
		}

		public void AddDataPoint(float dataPoint)
		{
			// The count is incremented before dividing, so after Reset() the first point replaces
			// the zero average.
			CrtAverage += (dataPoint - CrtAverage) / ++CrtNumDataPoints;
		}
		public void AddDataPoint(float dataPoint, int limitDataPoints)
		{
			// The count stops at limitDataPoints - 1. With a limit of 4, every later point weighs
			// 1/3, which turns the mean into an exponential moving average.
			if (CrtNumDataPoints + 1 < limitDataPoints)
			{
				++CrtNumDataPoints;
			}

			CrtAverage += (dataPoint - CrtAverage) / (float)(CrtNumDataPoints);
		}
	}

	[System.Serializable]
	public sealed class AveragerVector3
	{
		public Vector3 CrtAverage;
		public int CrtNumDataPoints;

		public void Reset()
		{
			CrtAverage = Vector3.zero;
			CrtNumDataPoints = 0;
		}
		public void Reset(Vector3 startValue)
		{
			CrtAverage = startValue;
			CrtNumDataPoints = 1;
		}

		public void AddDataPoint(Vector3 dataPoint)
		{
			// Applies the same incremental mean per component as Averager.
			float lerpValue = 1f / (++CrtNumDataPoints);
			CrtAverage = CrtAverage + (dataPoint - CrtAverage) * lerpValue;
		}
		public void AddDataPoint(Vector3 dataPoint, int limitDataPoints)
		{
			// Caps the count at limitDataPoints - 1, as the float version does.
			if (CrtNumDataPoints + 1 < limitDataPoints)
			{
				++CrtNumDataPoints;
			}
			float lerpValue = 1 / (float)(CrtNumDataPoints);
			CrtAverage = CrtAverage + (dataPoint - CrtAverage) * lerpValue;
		}
	}

    /// <summary>
    /// Describes an oriented box centred on a transform, with Extents as half sizes.
    /// </summary>
    [System.Serializable]
    public sealed class Area
    {
        public Transform CenterTrans;
        public Vector3 Extents;

        /// <summary>
        /// Returns true if the world position is inside the box described by the CenterTrans and Extents.
        /// </summary>
        public bool CheckInside(Vector3 worldPos)
        {
            if (CenterTrans == null)
                return false;

            // InverseTransformPoint also removes the transform's scale, so Extents are in scaled
            // local units: a scale of 2 with extents of 1 covers 2 world units each way. The
            // bounds are inclusive.
            Vector3 localPos = CenterTrans.InverseTransformPoint(worldPos);

            if (localPos.x < -Extents.x || localPos.x > Extents.x ||
                localPos.y < -Extents.y || localPos.y > Extents.y ||
                localPos.z < -Extents.z || localPos.z > Extents.z)
            {
                return false;
            }

            return true;
        }
    }
	
	#region Crashes
	/// <summary>
	/// Kept in order of last update, because SetCrashMarker moves an updated marker to the end. A
	/// printout therefore ends with the most recent marker.
	/// </summary>
	private static List<CrashMarker> crashMarkers = new List<CrashMarker>();
	public static bool CrashMonitoringEnabled = false;

	private class CrashMarker
    {
		public string Name;
		public int Branch;
		/// <summary>
		/// Branch holds the last value passed for this name, and Iteration counts the calls since
		/// the last reset.
		/// </summary>
		public int Iteration;
	}

	public static void ResetAllCrashMarkersIterations()
	{
		// With monitoring off, the stored iterations are left as they are.
		if (!CrashMonitoringEnabled)
			return;

		foreach (CrashMarker mark in crashMarkers)
		{
			mark.Iteration = 0;
		}
	}

	public static void SetCrashMarker(string name, int branch, bool printHere = false)
	{
		if (!CrashMonitoringEnabled)
			return;

		int prevMarkerIndex;
		// Markers are matched by name. A repeat call updates Branch, increments Iteration and
		// moves the marker to the end, while a new name starts at 1.
		if ((prevMarkerIndex = crashMarkers.FindIndex(cm => cm.Name == name)) >= 0)
		{
			CrashMarker temp =  crashMarkers[ prevMarkerIndex ];
			temp.Branch = branch;
			++temp.Iteration;

			crashMarkers.RemoveAt(prevMarkerIndex);
			crashMarkers.Add(temp);
		}
		else
		{
			CrashMarker temp = new CrashMarker();
			temp.Name = name;
			temp.Branch = branch;
			temp.Iteration = 1;

			crashMarkers.Add(temp);
		}

		if (printHere)
		{
			PrintCrashMarkersInfo();
		}
	}

	public static void PrintCrashMarkersInfo()
	{
		// Prints whatever markers exist even when monitoring is off, and clears the shared
		// StrBuilder first.
		StrBuilder.Remove(0, StrBuilder.Length);

		foreach (CrashMarker mark in crashMarkers)
		{
			StrBuilder.AppendFormat("{0} | B:{1} | I:{2}\n", mark.Name, mark.Branch, mark.Iteration);
		}

		Debug.Log(StrBuilder.ToString());
	}
	#endregion
}
