/*
 * Shows timed, stacked on-screen warning messages and plays their voice callouts, denial clicks
 * and sustained alarm tones. Callers run OneTimeInit once, register OnDisplayWarning through
 * LinkToWarningsSource, and then send WarnType values to OnDisplayWarning. That method picks text,
 * timing and sounds, then claims or refreshes a slot in the shared MsgInstances list. Update
 * counts slot timers down each frame, fades and stacks the labels, blinks the landing-gear lights
 * and fades out the alarm tones. The slot list, the alarm timers and the audio sources are state
 * shared by all three.
 */
using UnityEngine;
using System.Collections.Generic;

public class WarningsDisplay : MonoBehaviour
{
	// ================================================================

	public float TimeLingerMessage = 2.0f;
	/// <summary>
	/// The last this many seconds of a message's timer are its fade, so the label alpha ramps from
	/// 1 down to 0 over this window.
	/// </summary>
	public float TimeFadeOutMessage = 0.5f;
	/// <summary>
	/// Base seconds a sustained alarm tone keeps full volume. It then gets one more second of fade
	/// before it stops.
	/// </summary>
	public float TimeLingerAlarm = 1.8f;
	public float TimeCanRepeatSound = 1.0f;
	public float TimeCanRepeatCheckpointSound = 0.5f;

	/// <summary>
	/// Y of the oldest visible message. Newer messages stack below it.
	/// </summary>
	public float DefaultYPosition = 270.0f;
	public float InsideYPosOffset = -270.0f;
	/// <summary>
	/// Fraction of the remaining distance a label moves toward its stack position each frame.
	/// </summary>
	public float LerpToPosition = 0.2f;

	public float HeightOneLine = 24.0f;
	public float Spacing = 20.0f;
	public float FrameAddedHeight = 2.0f;

	/// <summary>
	/// Each label is paired with the FrameSprites entry at the same index, so FrameSprites must be
	/// at least as long as this array.
	/// </summary>
	public UILabel[] MessageLabels;
	public UISprite[] FrameSprites;
	[Space(5)]
	public UISprite LandingGearLights;

	[Space(5)]
	public AudioClip[] AlarmsClips;
	[Range(0.0f, 1.0f)]
	public float[] AlarmsVolumes;
	public float[] AlarmsPitches;
	public float AlarmStallPitch = 1.0f;

	[Range(0.0f, 1.0f)]
	[Space(5)]
	public float VoicesVolume = 1.0f;

	public AudioClip WarningClip;
	public AudioClip StallClip;
	public AudioClip TerrainClip;
	public AudioClip PullUpClip;
	public AudioClip SpeedClip;
	public AudioClip SinkRateClip;
	public AudioClip BankAngleClip;
	public AudioClip DamageClip;
	public AudioClip MalfunctionClip;
	public AudioClip IncomingMissileClip;
	/// <summary>
	/// Minimum-altitude callouts, indexed by how far a WarnType lies above Minimums10.
	/// </summary>
	public AudioClip[] Minimums;

	[Range(0.0f, 1.0f)]
	public float DeniedVolume = 1.0f;
	public float DeniedPitch = 1.0f;
	[Space(5)]
	public AudioClip DeniedClip;

	[Range(0.0f, 1.0f)]
	public float VolumeCheckpointCollected = 0.5f;
	[Range(0.0f, 1.0f)]
	public float VolumeCheckpointMissed = 1.0f;
	[Space(5)]
	public AudioClip CheckpointCollectedClip;
	public AudioClip CheckpointMissedClip;

	/// <summary>
	/// Numeric values are gapped. Minimums10 through Minimums500 must stay consecutive, because
	/// OnDisplayWarning derives an index into Minimums by subtracting Minimums10.
	/// </summary>
	public enum WarnType
	{
		None = 0,
		Warning = 1,
		Stall = 2,
		Terrain = 3,
		PullUp = 4,
		TerrainPullUp = 5,
		SpeedCritical = 6,
		SinkRate = 7,
		BankAngle = 8,
		SystemsDamaged = 10,
		Malfunction = 11,
		GearOnGround = 19,
		GearSpeedExceeded = 20,
		GearSlowDown = 21,
		GearDeploying = 22,
		GearRetracting = 23,
		GearInoperable = 24,
		NoReversers = 25,
		ReversersInoperable = 26,
		SpoilersInoperable = 27,
		WheelBrakesInoperable = 28,
		SpoilersBrakesInoperable = 29,
		EngineStarting = 30,
		EngineShuttingDown = 31,
		EngineDefective = 32,
		OutOfFuel = 38,
		FlapsSpeedExceeded = 40,
		FlapsSlowDown = 41,
		FlapsInoperable = 42,
		AutoBrakesOff = 50,
		AutoBrakesThrottleDown = 51,
		AutoPilotNotOnGround = 60,
		TiltEnginesNoReversers = 80,
		DoorOverSpeed = 90,
		RampOverSpeed = 91,
		IncomingMissile = 100,
		ExclusionZone = 104,
		CantCoupleNoTrailer = 170,
		CantCoupleNotClose = 171,
		CantDecoupleHere = 172,
		CantDrive = 180,
		CantExitCargoBay = 181,
		CantLeaveVehicleHere = 182,
		CantLeaveVehicleSpeed = 183,
		CantTransferFlatClosed = 184,
		CantTransferNotAligned = 185,
		CantTransferNoSpace = 186,
		CantTransferNoOther = 187,
		CantTransferNothing = 188,
		CantTransferHookDeployed = 189,
		CantAirdropOnGround = 191,
		CantAirdropNotFlat = 192,
		CantAirdropObstruct = 193,
		NoFuelSupplierNear = 196,
		NothingToRefuelNear = 197,
		NoNeedToRefuel = 198,
		NotEnoughFuel = 199,
		CantRefuelInMotion = 200,
		CantRefuelInThisState = 201,
		CantRefuelTooClose = 202,
		CantRefuelInFlight = 203,
		CantDeployHookLanded = 205,
		CantDeployHookCargoBay = 206,
		NoItemToHookToNear = 207,
		CheckpointReached = 220,
		CheckpointMissed = 221,
		Success = 230,
		Failure = 231,
		Minimums10 = 240,
		Minimums20 = 241,
		Minimums30 = 242,
		Minimums40 = 243,
		Minimums50 = 244,
		Minimums100 = 245,
		Minimums200 = 246,
		Minimums300 = 247,
		Minimums400 = 248,
		Minimums500 = 249
	}

	/// <summary>
	/// One display slot. It pairs a label and frame sprite with the warning it shows, the seconds
	/// left before it expires and the seconds left before its sound may play again.
	/// </summary>
	[System.Serializable]
	public class MsgInstance
	{
		public UILabel MessageLabel;
		public UISprite FrameSprite;

		[HideInInspector]
		public WarnType Warning;
		[HideInInspector]
		public float Timer;
		[HideInInspector]
		public float TimerCanRepeatSound;
		[HideInInspector]
		public int NumLines;

		/// <summary>
		/// Marks the slot free by setting Warning to None, which is what the slot search and Update
		/// test for. It also blanks the text and hides the frame.
		/// </summary>
		public void Reset()
		{
			MessageLabel.text = string.Empty;
			FrameSprite.enabled = false;
			Warning = WarnType.None;

			Timer = TimerCanRepeatSound = 0.0f;
		}
	}
	/// <summary>
	/// Slot list ordered newest first. Occupied slots are kept ahead of free ones, because new
	/// messages move to the front and expired ones move to the back.
	/// </summary>
	private LinkedList<MsgInstance> MsgInstances;

	/// <summary>
	/// Per alarm tone, the seconds left at full volume. Values from 0 to -1 are the fade-out, and
	/// -1 or below means inactive.
	/// </summary>
	private float[] alarmsSoundTimers;
	/// <summary>
	/// Seconds left for the landing-gear lights to blink. A negative value means no blinking.
	/// </summary>
	private float   landingGearTimer;
	/// <summary>
	/// Blink phase in [0, 1). It wraps twice per second.
	/// </summary>
	private float   warningAnim;

	private AudioSource[] alarmsSoundSources;
	private AudioSource   warningSoundSource;
	private AudioSource   stallSoundSource;
	private AudioSource   terrainSoundSource;
	private AudioSource   pullUpSoundSource;
	private AudioSource   speedSoundSource;
	private AudioSource   sinkRateSoundSource;
	private AudioSource   bankAngleSoundSource;
	private AudioSource   damageSoundSource;
	private AudioSource   malfunctionSoundSource;
	private AudioSource   incomingMissileSoundSource;
	private AudioSource   checkCollectedSoundSource;
	private AudioSource   checkMissedSoundSource;

	// ================================================================

	public float MasterWarningsVolume { get; private set; }

	/// <summary>
	/// A non-zero CustomYOffset wins. Otherwise InsideYPosOffset applies while
	/// Useful.UseFollowCams.IsCrtPivotInside is true, and 0 applies in all other cases. A custom
	/// offset of exactly 0 therefore counts as unset.
	/// </summary>
	private float CrtYOffset { get { return CustomYOffset != 0.0f ? CustomYOffset : (Useful.UseFollowCams.IsCrtPivotInside ? InsideYPosOffset : 0.0f); } }
	public float CustomYOffset { get; set; }

	// ================================================================

	public void OneTimeInit()
	{
		// This just creates variable-size containers, here we simply set their size.
		MsgInstances = new LinkedList<MsgInstance>();
		// Builds one slot per label, all starting free.
		for (int i = 0; i < MessageLabels.Length; i++)
		{
			MsgInstance msgNext = new MsgInstance();
			msgNext.MessageLabel = MessageLabels[i];
			msgNext.FrameSprite  = FrameSprites[i];
			msgNext.Reset();
			MsgInstances.AddLast(msgNext);
		}

		// Creates one audio source per alarm clip with its own volume and pitch. The matching
		// timer starts at 0, so Update's fade runs it down to -1 and stops it in the first second.
		int numSounds = AlarmsClips.Length;
		alarmsSoundTimers = new float[numSounds];
		alarmsSoundSources = new AudioSource[numSounds];
		for (int i = 0; i < numSounds; i++)
		{
			alarmsSoundSources[i] = Useful.AddSoundEffect(gameObject, AlarmsClips[i], true, AlarmsVolumes[i], AlarmsPitches[i], false, -99, 99, 1.0f, 500.0f);
		}

		warningSoundSource       = Useful.AddSoundEffect(gameObject, WarningClip,       false, 1.0f, 1.0f, false, -99, 99, 1.0f, 500.0f);
		stallSoundSource         = Useful.AddSoundEffect(gameObject, StallClip,         false, 1.0f, 1.0f, false, -99, 99, 1.0f, 500.0f);
		terrainSoundSource       = Useful.AddSoundEffect(gameObject, TerrainClip,       false, 1.0f, 1.0f, false, -99, 99, 1.0f, 500.0f);
		pullUpSoundSource        = Useful.AddSoundEffect(gameObject, PullUpClip,        false, 1.0f, 1.0f, false, -99, 99, 1.0f, 500.0f);
		speedSoundSource         = Useful.AddSoundEffect(gameObject, SpeedClip,         false, 1.0f, 1.0f, false, -99, 99, 1.0f, 500.0f);
		sinkRateSoundSource      = Useful.AddSoundEffect(gameObject, SinkRateClip,      false, 1.0f, 1.0f, false, -99, 99, 1.0f, 500.0f);
		bankAngleSoundSource     = Useful.AddSoundEffect(gameObject, BankAngleClip,     false, 1.0f, 1.0f, false, -99, 99, 1.0f, 500.0f);
		damageSoundSource        = Useful.AddSoundEffect(gameObject, DamageClip,        false, 1.0f, 1.0f, false, -99, 99, 1.0f, 500.0f);
		malfunctionSoundSource   = Useful.AddSoundEffect(gameObject, MalfunctionClip,   false, 1.0f, 1.0f, false, -99, 99, 1.0f, 500.0f);
		incomingMissileSoundSource = Useful.AddSoundEffect(gameObject, IncomingMissileClip, false, 1.0f, 1.0f, false, -99, 99, 1.0f, 500.0f);
		// The two checkpoint sources get their own volumes here. SetMasterWarningsVolume never
		// rescales them.
		checkCollectedSoundSource  = Useful.AddSoundEffect(gameObject, CheckpointCollectedClip, false, VolumeCheckpointCollected, 1.0f, false, -99, 99, 1.0f, 500.0f);
		checkMissedSoundSource     = Useful.AddSoundEffect(gameObject, CheckpointMissedClip,    false, VolumeCheckpointMissed, 1.0f, false, -99, 99, 1.0f, 500.0f);
		// Applies the stored master volume to the new sources. The stored value stays 0 until
		// SetMasterWarningsVolume is called, because the setter is private to that method.
		SetMasterWarningsVolume(MasterWarningsVolume);
	}

	// ----------------------------------------------------------------

	void OnDestroy()
	{
		// The alarm array exists only after OneTimeInit, so it is the one reference checked before
		// its sources are released.
		if (alarmsSoundSources != null)
		{
			foreach (AudioSource soundSource in alarmsSoundSources)
				Useful.RemoveSoundSource(soundSource);
		}

		Useful.RemoveSoundSource(warningSoundSource);
		Useful.RemoveSoundSource(stallSoundSource);
		Useful.RemoveSoundSource(terrainSoundSource);
		Useful.RemoveSoundSource(pullUpSoundSource);
		Useful.RemoveSoundSource(speedSoundSource);
		Useful.RemoveSoundSource(sinkRateSoundSource);
		Useful.RemoveSoundSource(bankAngleSoundSource);
		Useful.RemoveSoundSource(damageSoundSource);
		Useful.RemoveSoundSource(malfunctionSoundSource);
		Useful.RemoveSoundSource(incomingMissileSoundSource);
		Useful.RemoveSoundSource(checkCollectedSoundSource);
		Useful.RemoveSoundSource(checkMissedSoundSource);
	}

	// ================================================================

	public void SetMasterWarningsVolume(float newVolume)
	{
		MasterWarningsVolume = newVolume;

		for (int i = 0; i < alarmsSoundSources.Length; i++)
		{
			Useful.ChangeSoundSourceVolumeSelf(alarmsSoundSources[i],      AlarmsVolumes[i] * MasterWarningsVolume);
		}
		Useful.ChangeSoundSourceVolumeSelf(warningSoundSource,       VoicesVolume * MasterWarningsVolume);
		Useful.ChangeSoundSourceVolumeSelf(stallSoundSource,         VoicesVolume * MasterWarningsVolume);
		Useful.ChangeSoundSourceVolumeSelf(terrainSoundSource,       VoicesVolume * MasterWarningsVolume);
		Useful.ChangeSoundSourceVolumeSelf(pullUpSoundSource,        VoicesVolume * MasterWarningsVolume);
		Useful.ChangeSoundSourceVolumeSelf(speedSoundSource,         VoicesVolume * MasterWarningsVolume);
		Useful.ChangeSoundSourceVolumeSelf(sinkRateSoundSource,      VoicesVolume * MasterWarningsVolume);
		Useful.ChangeSoundSourceVolumeSelf(bankAngleSoundSource,     VoicesVolume * MasterWarningsVolume);
		Useful.ChangeSoundSourceVolumeSelf(damageSoundSource,        VoicesVolume * MasterWarningsVolume);
		Useful.ChangeSoundSourceVolumeSelf(malfunctionSoundSource,   VoicesVolume * MasterWarningsVolume);
		Useful.ChangeSoundSourceVolumeSelf(incomingMissileSoundSource, VoicesVolume * MasterWarningsVolume);
	}

	/// <summary>
	/// Passes the reserved name, this object and the OnDisplayWarning method name to
	/// Useful.FindAndSetReceiver, so that warnings from that source reach this display.
	/// </summary>
	public void LinkToWarningsSource(Useful.EventReceivers[] warningEventReceivers, bool reset = false)
	{
		if (warningEventReceivers != null)
		{
			Useful.FindAndSetReceiver(warningEventReceivers, "_Reserved_WarningsDisplay_", gameObject, "OnDisplayWarning");
		}

		// Resetting frees every slot, silences every alarm tone and stops the gear blink. Setting
		// a timer to -1 is what makes Update skip it.
		if (reset)
		{
			foreach (MsgInstance msgNext in MsgInstances)
				msgNext.Reset();

			for (int i = 0; i < alarmsSoundSources.Length; i++)
			{
				alarmsSoundTimers[i] = -1f;
				if (alarmsSoundSources[i].isPlaying)
				{
					alarmsSoundSources[i].Stop();
				}
			}
			landingGearTimer = -1f;
		}
	}
	
	/// <summary>
	/// Turns one warning into a message, sounds and an alarm. The switch sets per-type values, a
	/// slot is found or refreshed, then the voice, denial and sustained-alarm sounds are started.
	/// Repeating the same warning refreshes its existing slot rather than adding a duplicate.
	/// </summary>
	public void OnDisplayWarning(WarnType warnType)
	{
		if (warnType == WarnType.None)
		{
			Debug.Log("Warn NONE!");
		}

		string msgText = string.Empty;
		int    numLines = 1;
		bool   alarm = false;
		// Per-type defaults that the cases below override. A case can add seconds to the display
		// time, lengthen the alarm time or change the voice delays.
		float  displayTime = TimeLingerMessage;
		int     alarmIndex = -1;
		float alarmPitch = AlarmsPitches[0];
		float sndTimeRem = TimeLingerAlarm;
		float repeatSoundTimer = TimeCanRepeatSound;
		AudioSource trySnd1  = null;
		AudioSource trySnd2  = null;
		// Delays before the first and second voice clips, so that a paired callout such as terrain
		// followed by pull-up plays in sequence. A first delay of 0 marks the checkpoint, success
		// and failure sounds. Those sounds restart immediately and always refresh their message.
		float  secondWait = 0.05f;
		float  secondWait2 = 1.05f;
		bool   deniedSound = false;

		switch (warnType)
		{
			case WarnType.Warning:
				msgText   = "WARNING!";
				alarm     = true;
				trySnd1   = warningSoundSource;
				alarmIndex = 0;
				break;
			case WarnType.Stall:
				msgText   = "STALL!";
				alarm     = true;
				trySnd1   = stallSoundSource;
				alarmPitch = AlarmStallPitch;
				alarmIndex = 0;
				break;
			case WarnType.Terrain:
				msgText   = "TERRAIN!";
				alarm     = true;
				trySnd1   = terrainSoundSource;
				alarmIndex = 0;
				break;
			case WarnType.PullUp:
				msgText   = "PULL UP!";
				alarm     = true;
				trySnd1   = pullUpSoundSource;
				alarmIndex = 0;
				break;
			case WarnType.TerrainPullUp:
				// Two voice clips: terrain first, then pull-up after secondWait2.
				msgText   = "TERRAIN! PULL UP!";
				alarm     = true;
				trySnd1   = terrainSoundSource;
				trySnd2   = pullUpSoundSource;
				alarmIndex = 0;
				break;
			case WarnType.SpeedCritical:
				msgText   = "SPEED WARNING!\n(apply brakes)";
				numLines = 2;
				alarm   = true;
				trySnd1 = speedSoundSource;
				trySnd2 = warningSoundSource;
				secondWait2 = 0.5f;
				alarmIndex = 0;
				break;
			case WarnType.SinkRate:
				msgText   = "SINK RATE!";
				alarm   = true;
				trySnd1 = sinkRateSoundSource;
				break;
			case WarnType.BankAngle:
				msgText   = "BANK ANGLE!";
				alarm   = true;
				trySnd1 = bankAngleSoundSource;
				break;
			case WarnType.SystemsDamaged:
				msgText   = "SYSTEMS DAMAGED!";
				alarm     = true;
				trySnd1   = damageSoundSource;
				displayTime += 2.0f;
				sndTimeRem  += 2.0f;
				// Uses alarm tone 1, with both the message and the tone lasting two extra seconds.
				alarmIndex   = 1;
				break;
			case WarnType.Malfunction:
				msgText   = "MALFUNCTION!";
				alarm     = true;
				trySnd1   = malfunctionSoundSource;
				break;
			case WarnType.GearOnGround:
				msgText     = "CAN'T RETRACT/DEPLOY THE\nLANDING GEAR ON GROUND";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.GearSpeedExceeded:
				msgText           = "LANDING GEAR SPEED WARNING!\n(retract gear or slow down)";
				numLines           = 2;
				displayTime++;
				// Starts the landing-gear light blink that Update runs for this many seconds.
				landingGearTimer   = TimeLingerMessage;
				break;
			case WarnType.GearSlowDown:
				msgText            = "LANDING GEAR SPEED WARNING!\n(slow down to deploy gear)";
				numLines           = 2;
				displayTime++;
				deniedSound        = true;
				break;
			case WarnType.GearDeploying:
				msgText     = "LANDING GEAR IS DEPLOYING";
				deniedSound = true;
				break;
			case WarnType.GearRetracting:
				msgText     = "LANDING GEAR IS RETRACTING";
				deniedSound = true;
				break;
			case WarnType.GearInoperable:
				msgText     = "LANDING GEAR IS DAMAGED!";
				alarm       = true;
				deniedSound = true;
				trySnd1     = malfunctionSoundSource;
				break;
			case WarnType.NoReversers:
				msgText     = "CAN'T USE THRUST REVERSERS!\n(only usable on ground)";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.ReversersInoperable:
				msgText     = "THRUST REVERSERS INOPERABLE!";
				alarm       = true;
				deniedSound = true;
				trySnd1     = malfunctionSoundSource;
				break;
			case WarnType.SpoilersInoperable:
				msgText     = "AIR SPOILERS ARE INOPERABLE!";
				alarm       = true;
				deniedSound = true;
				trySnd1     = malfunctionSoundSource;
				break;
			case WarnType.WheelBrakesInoperable:
				msgText     = "BRAKES ARE INOPERABLE!";
				alarm       = true;
				deniedSound = true;
				trySnd1     = malfunctionSoundSource;
				break;
			case WarnType.SpoilersBrakesInoperable:
				msgText     = "SPOILERS AND BRAKES ARE INOPERABLE!";
				alarm       = true;
				deniedSound = true;
				trySnd1     = malfunctionSoundSource;
				break;
			case WarnType.EngineStarting:
				msgText     = "ENGINE IS STARTING";
				deniedSound = true;
				alarmIndex = -1;
				break;
			case WarnType.EngineShuttingDown:
				msgText     = "ENGINE IS SHUTTING DOWN";
				deniedSound = true;
				break;
			case WarnType.EngineDefective:
				msgText     = "ENGINE IS DEFECTIVE!";
				alarm       = true;
				deniedSound = true;
				trySnd1     = malfunctionSoundSource;
				break;
			case WarnType.OutOfFuel:
				msgText     = "OUT OF FUEL!";
				alarm       = true;
				displayTime += 2.0f;
				deniedSound = true;
				break;
			case WarnType.FlapsSpeedExceeded:
				msgText     = "FLAPS SPEED WARNING!\n(retract flaps or slow down)";
				numLines     = 2;
				displayTime++;
				break;
			case WarnType.FlapsSlowDown:
				msgText     = "FLAPS SPEED WARNING!\n(slow down to deploy flaps)";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.FlapsInoperable:
				msgText     = "FLAPS ARE INOPERABLE!";
				alarm       = true;
				deniedSound = true;
				trySnd1     = malfunctionSoundSource;
				break;
			case WarnType.AutoBrakesOff:
				msgText    = "AUTO-BRAKES OFF\n(due to throttle above 90%)";
				numLines    = 2;
				displayTime++;
				break;
			case WarnType.AutoBrakesThrottleDown:
				msgText     = "CAN'T SET AUTO-BRAKES!\n(requires throttle below 90%)";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.AutoPilotNotOnGround:
				msgText    = "CAN'T USE WHILE ON THE GROUND!";
				displayTime++;
				break;
			case WarnType.TiltEnginesNoReversers:
				msgText     = "CAN'T USE THRUST REVERSERS!\n(due to angle above 45 deg.)";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.DoorOverSpeed:
				msgText     = "CAN'T OPEN DOOR\nAT THIS SPEED!";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.RampOverSpeed:
				msgText     = "CAN'T DEPLOY RAMP\nAT THIS SPEED!";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.ExclusionZone:
				msgText     = "TURN AWAY! RESTRICTED AREA!\n(UNLOCK IT IN FREE-FLIGHT MENU)";
				numLines     = 2;
				alarm        = true;
				displayTime++;
				sndTimeRem  += 1.0f;
				alarmIndex   = 1;
				break;
			case WarnType.CantCoupleNoTrailer:
				msgText     = "NO TRAILER IN RANGE!";
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.CantCoupleNotClose:
				msgText     = "NOT PROPERLY ALIGNED\nWITH THE COUPLING PIN!";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.CantDecoupleHere:
				msgText     = "CAN'T LEAVE TRAILER HERE!\n(too close to the cargo door)";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.CantDrive:
				msgText     = "CAN'T DRIVE VEHICLE\nDURING TRANSPORT!";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.CantExitCargoBay:
				msgText     = "CAN'T EXIT CARGO BAY!\n(open the cargo ramp first)";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.CantLeaveVehicleHere:
				msgText     = "CAN'T LEAVE VEHICLE HERE!\n(too close to the cargo door)";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.CantLeaveVehicleSpeed:
				msgText     = "CAN'T LEAVE VEHICLE NOW!\n(slow down or stop)";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.CantTransferFlatClosed:
				msgText     = "CAN'T TRANSFER CARGO!\n(must set cargo door to flat)";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.CantTransferNotAligned:
				msgText     = "NOT PROPERLY ALIGNED\nWITH THE CARGO BAY!";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.CantTransferNoSpace:
				msgText    = "NOT ENOUGH CARGO SPACE!";
				displayTime++;
				deniedSound = true;
				break;
			case WarnType.CantTransferNoOther:
				msgText     = "NO OTHER CARGO BAY\nIN RANGE!";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.CantTransferNothing:
				msgText    = "NO CARGO TO TRANSFER!";
				displayTime++;
				deniedSound = true;
				break;
			case WarnType.CantTransferHookDeployed:
				msgText     = "CAN'T TRANSFER CARGO\nWHEN THE HOOK IS DEPLOYED!";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.CantAirdropOnGround:
				msgText     = "CAN'T DROP CARGO!\n(must be higher above ground)";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.CantAirdropNotFlat:
				msgText     = "CAN'T DROP CARGO!\n(must set cargo door to flat)";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.CantAirdropObstruct:
				msgText     = "CAN'T DROP CARGO!\n(obstructed by non-droppable item)";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.NoFuelSupplierNear:
				msgText    = "NO USABLE FUEL SUPPLIER NEARBY!";
				displayTime++;
				deniedSound = true;
				break;
			case WarnType.NothingToRefuelNear:
				msgText    = "NOTHING TO REFUEL NEARBY!";
				displayTime++;
				deniedSound = true;
				break;
			case WarnType.NoNeedToRefuel:
				msgText     = "NO NEED TO REFUEL!";
				displayTime++;
				deniedSound = true;
				break;
			case WarnType.NotEnoughFuel:
				msgText    = "NOT ENOUGH FUEL AVAILABLE!";
				displayTime++;
				deniedSound = true;
				break;
			case WarnType.CantRefuelInMotion:
				msgText     = "CAN'T REFUEL ON THE\nGROUND WHILE MOVING!";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.CantRefuelInThisState:
				msgText     = "CAN'T REFUEL IN THIS\nCONDITION!";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.CantRefuelTooClose:
				msgText     = "CAN'T REFUEL, TOO CLOSE!\n(move the vehicle about 2 meters)";
				numLines     = 2;
				displayTime += 2.0f;
				deniedSound  = true;
				break;
			case WarnType.CantRefuelInFlight:
				msgText    = "CAN'T REFUEL NOW!";
				displayTime++;
				deniedSound = true;
				break;
			case WarnType.CantDeployHookLanded:
				msgText    = "CAN'T DEPLOY HOOK WHILE LANDED!";
				displayTime++;
				deniedSound = true;
				break;
			case WarnType.CantDeployHookCargoBay:
				msgText     = "CAN'T DEPLOY HOOK!\n(cargo bay must be empty)";
				numLines     = 2;
				displayTime++;
				deniedSound  = true;
				break;
			case WarnType.NoItemToHookToNear:
				msgText    = "HOOK TOO FAR FROM ANY ITEM!";
				displayTime++;
				deniedSound = true;
				break;
			case WarnType.CheckpointReached:
				msgText       = "CHECKPOINT REACHED!";
				repeatSoundTimer = TimeCanRepeatCheckpointSound;
				trySnd1      = checkCollectedSoundSource;
				secondWait    = 0f;
				break;
			case WarnType.CheckpointMissed:
				msgText       = "CHECKPOINT MISSED!";
				repeatSoundTimer = TimeCanRepeatCheckpointSound;
				trySnd1      = checkMissedSoundSource;
				secondWait    = 0.0f;
				break;
			case WarnType.Success:
				// A single space keeps these types out of the empty-text path below, so they still
				// claim a slot and play a sound.
				msgText       = " ";
				repeatSoundTimer = TimeCanRepeatCheckpointSound;
				trySnd1      = checkCollectedSoundSource;
				secondWait    = 0f;
				break;
			case WarnType.Failure:
				msgText       = " ";
				repeatSoundTimer = TimeCanRepeatCheckpointSound;
				trySnd1      = checkMissedSoundSource;
				secondWait    = 0f;
				break;
			default:
				break;
		}

		// Empty text means None, a Minimums value or a value with no case here. For example,
		// Minimums100 (245) gives index 245 - 240 = 5, and None gives -240, which is skipped. This
		// path only plays a callout and returns without showing anything.
		if (msgText == string.Empty)
		{
			int minimumIndex = (int)warnType - (int)WarnType.Minimums10;
			if (minimumIndex >= 0 && minimumIndex < Minimums.Length)
			{
				Useful.PlayOneSoundEffect(Minimums[minimumIndex], gameObject, Vector3.zero, VoicesVolume * MasterWarningsVolume, 1.0f, -99, 99, 1.0f, 500.0f);
			}
			return;
		}

		// Counts occupied slots passed before a matching warning. Only the two newest slots may
		// have their timer restarted.
		int losingWarningIndex = 0;
		MsgInstance msgToUse = null;
		LinkedListNode<MsgInstance> nodeToUse = null;

		// If the same warning is already being displayed, or a new one if there is space, set time to display appropriately.
		bool canPlayNewAlarm = true;
		// Walks newest to oldest and stops at the first free slot or the first slot already
		// showing this warning. Since free slots sit at the back, reaching one means no duplicate
		// exists.
		LinkedListNode<MsgInstance> node = MsgInstances.First;
		while (node != null)
		{
			MsgInstance msgNext = node.Value;

			if (msgNext.Warning == WarnType.None) { nodeToUse = node; break; }
			
			if (msgNext.Warning == warnType)
			{
				// If there's a chance for the message to linger a bit or quick-fade is unavailable, restart the message timer to full time.
				// Otherwise make sure that the message will fade out quickly (feedback will still be provided).
				if ((losingWarningIndex < 2 && msgNext.Timer > TimeFadeOutMessage) || secondWait == 0f)
				{
					msgToUse = msgNext;
					msgNext.Timer = displayTime;
				}
				else
					msgNext.Timer = Mathf.Min(msgNext.Timer, TimeFadeOutMessage);

				// The sound repeats only once this slot's repeat timer has run out.
				canPlayNewAlarm = (msgNext.TimerCanRepeatSound <= 0.0f);

				break;
			}

			losingWarningIndex++;

			node = node.Next;
		}

		// No live duplicate was refreshed. Either take the free slot, or drop the message and its
		// voice when the fade case hit or every slot is busy. Denial clicks and the sustained
		// alarm still play.
		if (msgToUse == null)
		{
			// if empty slot available
			if (nodeToUse != null)
			{
				msgToUse = nodeToUse.Value;

				msgToUse.Warning      = warnType;

				msgToUse.MessageLabel.text    = msgText;
				msgToUse.MessageLabel.alpha   = 1.0f;
				msgToUse.NumLines             = numLines;
				msgToUse.Timer        = displayTime;
				msgToUse.TimerCanRepeatSound = repeatSoundTimer;

				// The list front is the newest message. It is the chosen node only when every slot
				// was free, and then the message starts from the top position.
				MsgInstance lastMsg = MsgInstances.First.Value;
				// Starts the label 200 units below its stack spot so that Update slides it up.
				// Example: with the newest message at y 270 showing one line, the new label starts
				// at 270 - 24 - 20 - 200 = 26 and moves toward 226.
				float posY = -200.0f;
				if (msgToUse == lastMsg)
					posY += DefaultYPosition + CrtYOffset;
				else
					posY += lastMsg.MessageLabel.transform.localPosition.y - lastMsg.NumLines * HeightOneLine - Spacing;
				Useful.ChangeTransformLocalPos(msgToUse.MessageLabel.transform, Useful.ElemName.Y, posY);
				if (alarm)
				{
					msgToUse.FrameSprite.enabled = true;
					msgToUse.FrameSprite.alpha   = 1.0f;
					Useful.ChangeTransformLocalPos(msgToUse.FrameSprite.transform, Useful.ElemName.Y, posY);
					// Only alarm messages show a frame. Its height is the line count times
					// HeightOneLine plus FrameAddedHeight, so two lines give 2 * 24 + 2 = 50.
					Useful.ChangeTransformLocalScale(msgToUse.FrameSprite.transform, Useful.ElemName.Y, numLines * HeightOneLine + FrameAddedHeight);
				}

				// Moving the slot to the front keeps newest-first order and keeps free slots at
				// the back.
				MsgInstances.Remove(nodeToUse);
				MsgInstances.AddFirst(msgToUse);
			}
			else
				canPlayNewAlarm = false;
		}

		// Play alarm for new messages if possible.
		if (canPlayNewAlarm && trySnd1 != null)
		{
			// Checkpoint-type sounds restart at once, even mid-play. Other voice clips are only
			// queued when not already playing, so repeated calls do not stack them.
			if (secondWait == 0)
			{
				trySnd1.Play();
			}
			else if (!trySnd1.isPlaying)
			{
				trySnd1.PlayDelayed(secondWait);
			}
			if (trySnd2 != null && !trySnd2.isPlaying)
			{
				trySnd2.PlayDelayed(secondWait2);
			}
			// Restarts the repeat cooldown for this slot. This is reached only with a non-null
			// slot, since every path without one clears canPlayNewAlarm.
			msgToUse.TimerCanRepeatSound = repeatSoundTimer;
		}

		// Play common effect sounds
		if (deniedSound)
		{
			// The denial click plays on every call of a denied type, whether or not a message
			// could be shown.
			Useful.PlayOneSoundEffect(DeniedClip, gameObject, Vector3.zero, DeniedVolume, DeniedPitch, -99, 99, 1.0f, 500.0f);
		}

		// Launch sustained alarm if required.
		if (alarmIndex >= 0)
		{
			AudioSource alarmSound = alarmsSoundSources[alarmIndex];
			// Taking the maximum means a shorter request never shortens an alarm that is already
			// due to sound longer.
			alarmsSoundTimers[alarmIndex] = Mathf.Max(sndTimeRem, alarmsSoundTimers[alarmIndex]);
			// On tone 0 the stall pitch may be applied while it is playing. Any other pitch waits
			// until the tone is idle, so a stall pitch holds until the tone stops.
			if (alarmIndex == 0 && alarmsSoundSources[0].pitch != alarmPitch)
			{
				if (!alarmSound.isPlaying || alarmPitch == AlarmStallPitch)
					alarmsSoundSources[0].pitch = alarmPitch;
			}
			if (!alarmSound.isPlaying)
			{
				// Restores full volume before playing, because Update may have faded this source
				// toward zero.
				Useful.ChangeSoundSourceVolumeSelf(alarmSound, AlarmsVolumes[alarmIndex] * MasterWarningsVolume);
				alarmSound.Play();
			}
		}
	}
	
	// ================================================================

	private void Update()
	{
		float dt = Time.deltaTime;

		float posY = DefaultYPosition;
		float posYCrt = CrtYOffset;

		// Iterates from the back and caches Previous first, because a node may be moved to the
		// back during the loop.
		LinkedListNode<MsgInstance> node = MsgInstances.Last, nodePrev = node.Previous;
		for (; node != null; node = nodePrev)
		{
			MsgInstance msgNext = node.Value;
			nodePrev = node.Previous;

			if (msgNext.Warning == WarnType.None)
				continue;

			msgNext.Timer -= dt;
			msgNext.TimerCanRepeatSound -= dt;
			if (msgNext.Timer <= 0.0f)
			{
				msgNext.Reset();

				// Moves an expired slot behind the occupied ones to keep free slots at the back.
				// If the next slot is already free, it is already in place.
				if (node.Next != null && node.Next.Value.Warning != WarnType.None)
				{
					MsgInstances.Remove(node);
					MsgInstances.AddLast(msgNext);
				}
			}
			else
			{
				// The label stays opaque until the last TimeFadeOutMessage seconds. For example,
				// with 0.5 s of fade, a timer of 0.25 gives alpha 0.5.
				msgNext.MessageLabel.alpha = Mathf.InverseLerp(0.0f, TimeFadeOutMessage, msgNext.Timer);

				Transform msgTransform = msgNext.MessageLabel.transform;

				// Eases toward the stack spot, including the current camera offset, so a changed
				// offset or an expired message above makes the label glide rather than jump.
				Useful.ChangeTransformLocalPos(msgTransform, Useful.ElemName.Y, Mathf.Lerp(msgTransform.localPosition.y, posY + posYCrt, LerpToPosition));
				// The frame follows the label's alpha and height while its own alpha is above
				// zero.
				if (msgNext.FrameSprite.alpha > 0.0f)
				{
					msgNext.FrameSprite.alpha = msgNext.MessageLabel.alpha;
					Useful.ChangeTransformLocalPos(msgNext.FrameSprite.transform, Useful.ElemName.Y, msgTransform.localPosition.y);
				}
					// Each shown message pushes the next one down by its lines times HeightOneLine
					// plus Spacing, for example 2 * 24 + 20 = 68 for two lines.
					posY -= msgNext.NumLines * HeightOneLine + Spacing;
			}
		}

		if (landingGearTimer >= 0.0f)
		{
			// The phase wraps every 0.5 s and the lights are on for its second half, giving two
			// blinks per second. The lights are left fully on when the timer runs out.
			warningAnim = (warningAnim + dt * 2.0f) % 1.0f;
			landingGearTimer -= dt;
			if (landingGearTimer < 0.0f)
			{
				LandingGearLights.alpha = 1.0f;
			}
			else
				LandingGearLights.alpha = warningAnim >= 0.5f ? 1f : 0f;
		}

		// Alarm timers count down by Useful.RealDT rather than the message delta.
		for (int i = alarmsSoundSources.Length - 1; i >= 0; i--)
		{
			if (alarmsSoundTimers[i] > -1.0f)
			{
				float alm = alarmsSoundTimers[i] - Useful.RealDT;
				alarmsSoundTimers[i] = alm;
				// Example: a timer still at or above 0 gives alm 1 and full volume. At -0.5, alm
				// is 0.5 and volume is 1 - 0.5 * 0.5 = 0.75 of the scaled level. At -1, volume
				// reaches 0 and the source is stopped.
				alm = Mathf.Clamp01(alm + 1.0f);
				Useful.ChangeSoundSourceVolumeSelf(alarmsSoundSources[i], (1.0f - (1.0f - alm) * (1.0f - alm)) * AlarmsVolumes[i] * MasterWarningsVolume);

				if (alarmsSoundTimers[i] <= -1.0f)
				{
					alarmsSoundSources[i].Stop();
				}
			}
		}
	}
}
