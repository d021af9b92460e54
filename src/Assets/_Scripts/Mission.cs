/*
 * Holds one mission's stored definition (objects with typed string parameters, rewards, unlocks,
 * and time and weather presets) and turns it into a running session. The manager calls OneTimeInit
 * once. PrepareBeforeMission then loads checkpoints and instantiates each mission object under a
 * temporary container with its parameters applied, and CleanupAfterMission tears everything down
 * again. While the mission is active, Update advances the chain of current checkpoints against the
 * controllables' physics systems and reports to the manager, and fatal damage to user vehicles
 * ends the mission. Free-flight missions rebuild their object list and checkpoints from menu
 * choices, and the static MsObj.NextUniqueId is shared state across all of this.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Mission : MonoBehaviour, IDamageReceiver
{
	/// <summary>
	/// Values are explicit and leave gaps. Unity serializes an enum field by its numeric value, so
	/// renumbering an entry changes how parameters that are already stored are read back.
	/// </summary>
	[Serializable]
	public enum MsTypeParam : byte
	{
		None = 0,
		UserControlled   = 1,
		SetInFlight      = 2,
		RoutePoints      = 3,
		FuelQuantity     = 45,
		RefuelableInFlight = 48,
		EnginesInitialRPM = 50,
		DoorsInitialStates = 60,
		VTOLInitialState = 70,
		Livery           = 80,
		CustomColor      = 84,
		AIParams         = 130,
		NotUnderTempObj  = 148,
		SetOcclusion     = 149,
		EnableChildItem  = 150,
		EnableParachute  = 154,
		ModMissionData   = 160,
		SetAsChild       = 180,
		SetInTransport   =181,
		CreateIfUnlocked = 190,
		TestGunTarget    = 200,
		ExistingCheckpoint = 220
	}

	public enum EnemyThreatDescr
	{
		None = 0,
		Low = 1,
		Moderate = 2,
		Significant = 3,
		Severe = 4
	}

    // Used to store mission information contained in file.
    // If an entry in the array of parameters must be removed or a new one added, other code shifts the remaining, so:
    // DO NOT PUT ANY INDEXING-LIKE INFORMATION INSIDE THE STRING VALUE !!!.
	[Serializable]
	public struct MsParam
	{
		/// <summary>
		/// One object may hold several entries of the same type (see FindParams), and
		/// PrepMissionObject reads most of them by scanning the whole list in order.
		/// </summary>
		public MsTypeParam TypeParam;
        public string Value;   // parameter may be strings, floats or ints, depending on specific case

		public MsParam(MsTypeParam type, string val)
		{ TypeParam = type; Value = val; }

		/// <summary>
		/// Parsing goes through Useful.TryParseFloat and Useful.TryParseInt, so a malformed value
		/// does not throw here; the fallback result comes from those helpers.
		/// </summary>
		public float ParseFloatValue()
		{ return Useful.TryParseFloat(Value); }
		public int ParseIntValue()
		{
            return Useful.TryParseInt(Value);
        }
		/// <summary>
		/// Because empty tokens are dropped, repeated separators add no zero entries: the result
		/// length equals the number of non-empty tokens.
		/// </summary>
		public float[] ParseMultipleFloatValues(string strValue = null)
		{
			string[] splitStrings = SplitValues(strValue);
			float[] parsedValues = new float[splitStrings.Length];
			for (int i = 0; i < splitStrings.Length; i++)
				parsedValues[i] = Useful.TryParseFloat(splitStrings[i]);
			return parsedValues;
		}
		public int[] ParseMultipleIntValues(string strValue = null)
		{
			string[] splitStrings = SplitValues(strValue);
			int[] parsedValues = new int[splitStrings.Length];
			for (int i = 0; i < splitStrings.Length; i++)
				parsedValues[i] = Useful.TryParseInt(splitStrings[i]);
			return parsedValues;
		}

		public string[] SplitValues(string strValue = null)
		{
			if (strValue == null)
				strValue = Value;
			// RemoveEmptyEntries makes an empty or separator-only value yield a zero-length array.
			// Callers that read index 0 unconditionally (AIParams, SetInFlight, SetInTransport)
			// therefore need a non-empty value, and a null Value throws here.
			return strValue.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
		}
        /// <summary>
        /// Walks Value newline by newline, producing one string per route line. Empty lines between
        /// consecutive newlines are skipped because the end index then equals the start. The text
        /// after the last newline is always added, even when it is empty, so an empty Value returns
        /// a list holding one empty string.
        /// </summary>
        public List<string> SplitMultilineValues()
        {
			List<string> splittedStrings = new List<string>();
			int indexSplitStart = 0;
			for ( ; ; )
			{
				int indexSplitEnd = Value.IndexOf('\n', indexSplitStart);
				if (indexSplitEnd >= 0)
				{
					if (indexSplitEnd > indexSplitStart)
						splittedStrings.Add(Value.Substring(indexSplitStart, indexSplitEnd - indexSplitStart - 1));
					indexSplitStart = indexSplitEnd + 1;
				}
				else
				{
					splittedStrings.Add(Value.Substring(indexSplitStart, (Value.Length - indexSplitStart)));
					break;
				}
			}
			return splittedStrings;
		}

		/// <summary>
		/// Both operators defer to the default struct Equals, which compares TypeParam and Value
		/// field by field.
		/// </summary>
		public static bool operator ==(MsParam mp1, MsParam mp2)
		{ return mp1.Equals(mp2); }
		public static bool operator !=(MsParam mp1, MsParam mp2)
		{ return !mp1.Equals(mp2); }
	}

	/// <summary>
	/// GameObjReference links this definition to a live instance only between PrepMissionObject and
	/// either CleanupAfterMission or DestroyMissionObject.
	/// </summary>
	[Serializable]
	public class MsObj
	{
		public int UniqueId;   // Identification code
		public string Description;  // Debug purposes
		public int PrefabIdx;  // Index in MissionManager.Prefabs
		public string LocationString; // Position in world in local coordinates in world-container, and orientation (in eulers)
		public List<MsParam> Params;  // Specific parameters (such as user-controlled, aggressivity, fuel qty, etc...)

		[HideInInspector] public GameObject GameObjReference;   // Reference popultated when mission becomes active

		/// <summary>
		/// PrefabIdx -1 means no prefab is chosen. PrepMissionObject indexes manager.Prefabs with
		/// it directly, so the object needs a valid index before preparation.
		/// </summary>
		public MsObj()
		{
            PrefabIdx = -1;
            Params = new List<MsParam>();
		}
        public MsObj(int uniqueId, string description)
        {
			UniqueId = uniqueId;
			Description = description;
            PrefabIdx = -1;
            Params = new List<MsParam>();
		}
        /// <summary>
        /// MsParam is a struct, so adding the entries one by one gives the copy its own list.
        /// LocationString is not copied and IsSpawned stays false, so the copy has no position
        /// until one is encoded.
        /// </summary>
        public MsObj(int uniqueId, MsObj src)
        {
			UniqueId = uniqueId;
			Description = src.Description;
			PrefabIdx = src.PrefabIdx;
			Params = new List<MsParam>();
			foreach (MsParam par in src.Params)
				Params.Add(par);
		}
        /// <summary>
        /// isSpawned marks objects created during play. CleanupAfterMission and
        /// DestroyMissionObject remove such objects from MissionObjects, while objects loaded with
        /// the mission are kept for the next run.
        /// </summary>
        public MsObj(int uniqueId, string description, int prefabIdx, bool isSpawned = false)
        {
			IsSpawned = isSpawned;
			UniqueId = uniqueId;
			Description = description;
			PrefabIdx = prefabIdx;
			Params = new List<MsParam>();
		}

		public bool IsSpawned { get; private set; }
		/// <summary>
		/// Next free id, shared by every mission. PrepareBeforeMission resets it to 0 and
		/// IncrementNextUniqueId raises it for each prepared object, so it ends one past the
		/// largest id seen; e.g. ids 0, 5, 3 leave it at 6.
		/// </summary>
		public static int NextUniqueId;
		public static void IncrementNextUniqueId(MsObj mo)
		{ NextUniqueId = Mathf.Max(NextUniqueId, mo.UniqueId + 1); }
		
		public void EncodeLocation(Vector3 position, Vector3 eulers)
		{ EncodeLocation(out LocationString, position, eulers); }
		public static void EncodeLocation(out string locationString, Vector3 position, Vector3 eulers)
		{
			// Writes fixed two-decimal text. For example, position (1, 2.5, -3) with eulers (0,
			// 90, 0) gives "1.00; 2.50; -3.00 | 0.00; 90.00; 0.00". ParseLocation reads the six
			// numbers back in this order, and precision is limited to 0.01.
			locationString = string.Format("{0:F2}; {1:F2}; {2:F2} | {3:F2}; {4:F2}; {5:F2}",
				  position.x, position.y, position.z, eulers.x, eulers.y, eulers.z);
		}
		// If returns false, zero values are set to out parameters.
		public bool ParseLocation(out Vector3 position, out Vector3 eulers)
		{ return ParseLocation(LocationString, out position, out eulers); }
		public static bool ParseLocation(string locationString, out Vector3 position, out Vector3 eulers)
		{
			// A null or empty string means no explicit location; PrepMissionObject then falls back
			// to TrySetRelativePosition or the prefab's own transform.
			if (string.IsNullOrEmpty(locationString))
			{
				position = eulers = Vector3.zero;
				return false;
			}
			// Expects at least six tokens after splitting: three position values, then three Euler
			// angles. Fewer raises an index exception, and any extra tokens are ignored.
			string[] valuesPosEulers = locationString.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
			position.x = Useful.TryParseFloat(valuesPosEulers[0]);
			position.y = Useful.TryParseFloat(valuesPosEulers[1]);
			position.z = Useful.TryParseFloat(valuesPosEulers[2]);
			eulers.x = Useful.TryParseFloat(valuesPosEulers[3]);
			eulers.y = Useful.TryParseFloat(valuesPosEulers[4]);
			eulers.z = Useful.TryParseFloat(valuesPosEulers[5]);
			return true;
		}

		/// <summary>
		/// Returns the index of the first matching entry, or -1. Callers use it both as a presence
		/// test and to read Params[idx].Value.
		/// </summary>
		public int FindParam(MsTypeParam typeParam)
		{ return Params.FindIndex(delegate (MsParam mp) { return mp.TypeParam == typeParam; }); }

        // typeParam can be specified more than once
		public ArrayR<int> FindParams(MsTypeParam typeParam)
		{
			// Returns null rather than an empty array when no entry of the type exists; otherwise
			// it returns the matching indices in list order.
			ArrayR<int> strArray = null;
			for (int i = 0; i < Params.Count; i++)
			{
				if (Params[i].TypeParam == typeParam)
				{
					if (strArray == null)
						strArray = new ArrayR<int>(0);
					strArray.Add(i);
				}
			}
			return strArray;
		}
	}


	// Each mission has a code that identifies it of the form
	// "where they came from-short alphanumeric sequence". Ex: HA17NBA-ABF17.
    // Mission code is the name of its prefab inside Resources/Missions folder.
	[Space(8)]
	public string MissionCode;
	[TextArea(1, 2)]
	public string MissionTitle;
	[TextArea(1, 5)]
	public string MissionBriefing;
	[Space(8)]
	public PlanSteps[] MissionPlan;
	public int PlanUpdateFromIdx;
	// For point-to-point missions, if checkpoint mission(s) are hidden (to reduce visual clutter)
	public bool MapHideInactiveCheckpoints;

	[Space(8)]
	public LockState LockStatus;
	public string[] UnlocksIds;
	public Reward[] Rewards; // Idx 0 must be "Mission Won" ("Claimed" when the reward has been claimed)

	public enum TypeGameplay
	{
		/// <summary>
		/// Empty is the state before preparation. OneTimeInit sets Menu, Viewer or FreeFlight from
		/// MissionCode, PrepareBeforeMission infers Flags or Route from the checkpoints, and a Mod
		/// object can switch it to EmergencyLanding or Follow.
		/// </summary>
		Empty = 0, Menu = 1, Viewer, FreeFlight = 10, Route = 20, CargoDrop = 30, EmergencyLanding = 35, Flags = 40,
        Follow = 50
    }
	public TypeGameplay TypeOfMission { get; private set; }

    /// <summary>
    /// OneTimeInit matches these with string.Contains against MissionCode, so any code containing
    /// one of the substrings gets that mission type.
    /// </summary>
    public static readonly string UniqueIdMenuMission = "MENU";
    public static readonly string UniqueIdViewer = "VIEWER";
    public static readonly string UniqueIdFreeFlight = "FREE-FLIGHT";

	[Space(8)]
	public int TimeOfDayPreset; // presets that are stored in the Time-Weather manager
	public int WeatherPreset;
    public TimeWeatherManager.Season Season;

	[Serializable]
	public struct PlanSteps
	{ public string Text; }

	[Serializable]
	public sealed class Reward
	{
		/// <summary>
		/// Flags are combined in Conditions. In GetConditionsString, Complete_In and the two
		/// Special flags each take the next CondParams value in bit order, while CheckRewardsWon
		/// always reads the first value for whichever condition uses it.
		/// </summary>
		[Flags]
		public enum TypeCondition
		{
			Complete_Mission = 0x00000001,  // Params: -
			Complete_In = 0x00000002,  // Params:  1. Time limit (sec)
			Reach_All_Checkpoints = 0x00000004, // Params: 0. Num Checkpoints (-, 0, specified checkpoints count)
			No_Infractions = 0x00000008,
			Only_Minor_Infractions = 0x00000010,
			No_Severe_Infractions = 0x00000020,
            Special1 = 0x00000040, //as needed, usually 1st params is % of Param01 or Param02
            Special2 = 0x00000080, //as needed
        }
		public string Description;
		[EnumFlags]
		public TypeCondition Conditions;
		public string CondParams; // parameters are separated by semicolon
		public string RewardParams;  // 1st param is num wings, next are Ids of unlocks // parameters are separated by semicolon

		/// <summary>
		/// Holds three states: 0 not won, 1 won but unclaimed, 2 claimed. Setting IsWon true from
		/// state 2 drops back to 1, and setting IsClaimed false leaves 1 (won), so the two setters
		/// are not symmetric.
		/// </summary>
		int wonFlag;  // not saved, not copied
		// IsWon and IsClaimed are states that are not saved directy as a flag, but combined as three states (0, 1, or 2) with another flag
		public bool IsWon { get { return wonFlag > 0; } set { wonFlag = value ? 1 : 0; } }
		public bool IsClaimed { get { return wonFlag == 2; } set { wonFlag = value ? 2 : 1; } }

		/// <summary>
		/// A null parameter string throws here; an empty one gives an empty array.
		/// </summary>
		public string[] SplitParamsStrings(bool parseReward)
		{
			string strParams = parseReward ? RewardParams : CondParams;
			string[] splitParams = strParams.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
			return splitParams;
		}
		// Set idx==0 for num wings. Idx > 0 may be for unlock ids or others.
		// Returns Int32.MinValue if not set.
		public int ParseIntParam(bool parseReward, int idx, string[] strSplit = null)
		{
			// Callers that read several values can pass the array from SplitParamsStrings once
			// instead of splitting again for every index.
			if (strSplit == null)
				strSplit = SplitParamsStrings(parseReward);
			return (idx < strSplit.Length) ? Useful.TryParseInt(strSplit[idx]) : Int32.MinValue;
		}
		// Set idx==0 for num wings. Idx > 0 may be for unlock ids or others.
		// Returns float.MinValue if not set.
		public float ParseFloatParam(bool parseReward, int idx, string[] strSplit = null)
		{
			if (strSplit == null)
				strSplit = SplitParamsStrings(parseReward);
			return (idx < strSplit.Length) ? Useful.TryParseFloat(strSplit[idx]) : float.MinValue;
		}
		public string ParseStringParam(bool parseReward, int idx, string[] strSplit = null)
		{
			if (strSplit == null)
				strSplit = SplitParamsStrings(parseReward);
			return (idx < strSplit.Length) ? strSplit[idx] : String.Empty;
		}

		/// <summary>
		/// An empty RewardParams yields Int32.MinValue, which is why callers test the result with
		/// &gt; 0 rather than != 0.
		/// </summary>
		public int GetNumWings(string[] strSplit = null)
		{
			return ParseIntParam(true, 0, strSplit);
		}
		/// <summary>
		/// Rewrites RewardParams with the wing count first and keeps the unlock ids after it; e.g.
		/// "50; M2" with 80 becomes "80; M2". An empty RewardParams becomes just the number.
		/// </summary>
		public void EditorSetNumWings(int numWings)
		{
			string[] splitStrings = SplitParamsStrings(true);
			string val = numWings.ToString();
			for (int i = 1; i < splitStrings.Length; i++)
				val += "; " + splitStrings[i];
			RewardParams = val;
		}

		/// <summary>
		/// Wings take precedence over unlocks. "50; M2" shows "+50" before winning and "DONE"
		/// after, while "0; M2" shows "UNLOCK M2" and then "M2 UNLOCKED". With neither wings nor
		/// unlocks, the result is empty.
		/// </summary>
		public string GetRewardText()
		{
			string[] strReward = SplitParamsStrings(true);
			int numWings = GetNumWings(strReward);
			if (!IsWon)
			{
				if (numWings > 0)
					return String.Format("+{0}", numWings);
				if (strReward.Length > 1)
					return "UNLOCK " + strReward[1];
			}
			else
			{
				if (numWings > 0)
					return "DONE";
				if (strReward.Length > 1)
					return strReward[1] + " UNLOCKED";
			}
			return string.Empty;
		}

        // Returns null if the reward is not won or already claimed (numWings is then zero), otherwise array with unlock ids.
        // Out parameter num wings indicates the number of wings corresponding to the reward (zero on skip).
		// Idx 0 can be for wings, other ids are for unlocks
		public string[] ClaimRewardAndUnlocks(out int numWings, bool onSkip = false)
		{
			// A normal claim only proceeds from state 1 and moves it to 2, so a second call
			// returns null. A skip bypasses the state check, leaves the flag unchanged and reports
			// zero wings, but still returns the unlock ids.
			if (!onSkip)
			{
				if (wonFlag != 1)
				{
					numWings = 0;
					return null;
				}
				wonFlag = 2;
			}
			string[] splitStrings = SplitParamsStrings(true);

			numWings = onSkip ? 0 : GetNumWings(splitStrings);
			// Unlock ids are every token after the first; e.g. "20; A; B" yields 20 wings and
			// {"A", "B"}. "20" alone yields an empty array rather than null.
			int numStrings = splitStrings.Length - 1;
			if (numStrings > 0)
			{
				string[] unlockIds = new string[numStrings];
				Array.Copy(splitStrings, 1, unlockIds, 0, numStrings);
				return unlockIds;
			}
			else
				return new string[0];
		}

		public bool HasUnlock(string unlockId)
		{
			string[] splitStrings = SplitParamsStrings(true);
			// Starts at 1 because index 0 holds the wing count.
			for (int i = 1; i < splitStrings.Length; i++)
			{
				if (splitStrings[i] == unlockId)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Builds one line per set flag, in bit order. Plain flags show the enum name. Complete_In
		/// appends a formatted time when its parameter is positive, and Special1 and Special2 show
		/// their CondParams text instead, skipped when empty. Underscores become spaces in the
		/// final text.
		/// </summary>
		public string GetConditionsString()
		{
			string conditionsString = String.Empty;
			int flagConditions = (int) Conditions;
			int idxCondParam = 0;
			// i doubles from 1 to 128, visiting each defined flag once. idxCondParam advances only
			// for conditions that own a parameter, which keeps values matched to conditions in
			// order.
			for (int i = 1; i <= (int) TypeCondition.Special2; i *= 2)
			{
				if ((flagConditions & i) != 0)
				{
					string curConditionText = null;
					TypeCondition curCondition = (TypeCondition) i;
					if (curCondition < TypeCondition.Special1)
					{
						curConditionText = curCondition.ToString();
						if (curCondition == TypeCondition.Complete_In)
						{
							float maximumTime = ParseFloatParam(false, idxCondParam++);
							if (maximumTime > 0f)
								curConditionText = String.Format("{0} {1} or Less", curConditionText, Useful.TimeStringSec(maximumTime));
						}
					}
					else
						curConditionText = ParseStringParam(false, idxCondParam++);
					if (!String.IsNullOrEmpty(curConditionText))
					{
						if (conditionsString == String.Empty)
							conditionsString = curConditionText;
						else
							conditionsString += '\n' + curConditionText;
					}
				}
			}
			return conditionsString.Replace('_', ' ');
		}
	}

	// This array is the list of missions objects that exist in the mission
	[SerializeField, HideInInspector]
	public List<MsObj> MissionObjects;

	/// <summary>
	/// Meaningful only after preparation, when NextUniqueId sits one past the largest prepared id.
	/// </summary>
	public int LastUsedUniqueId { get { return MsObj.NextUniqueId - 1; } }	// Last obj id loaded


	// Variables and methods that handle the mission data and behaviour enclosed in this mission prefab
	// ------------------------------------------------------------------------------------------------------
	private MissionsManager manager;
	private FollowCams cams;

	/// <summary>
	/// Returns the prefab data of the first user-controlled object whose prefab is an aircraft, or
	/// PrefabData.Empty. It reads manager, so it is usable only after OneTimeInit.
	/// </summary>
	public MissionsManager.PrefabData UserAircraftPrefab()
	{
		foreach (MsObj msObj in MissionObjects)
		{
			if (msObj.FindParam(MsTypeParam.UserControlled) < 0)
				continue;

			MissionsManager.PrefabData prefabData = manager.Prefabs[msObj.PrefabIdx];
			if (prefabData.TypePrefab == MissionsManager.PrefabType.Aircraft)
				return prefabData;
		}
		return MissionsManager.PrefabData.Empty;
	}

	public MissionsManager MissionsMng { get { return manager; } }

	/// <summary>
	/// The container is stored on the manager, not on this mission. PrepareBeforeMission creates it
	/// and CleanupAfterMission destroys it.
	/// </summary>
	public GameObject TempMissionObj
	{   // temporal object (child to WorldContainer) where mission objects will be added to
        get { return manager.TempMissionObject; }
        private set { manager.TempMissionObject = value; }
	}

	public int UnlockCost
	{
		get
		{
			// Sums the decoded costs of listed unlocks that are not yet Unlocked. Ids the manager
			// cannot find are logged and count as zero, and an empty list returns 0.
			if (UnlocksIds.Length > 0)
			{
				int unlockCost = 0;
				foreach (string unlockId in UnlocksIds)
				{
					UnlockAcquisition unlockAcq = manager.FindUnlock(unlockId);
					if (unlockAcq == null)
						Debug.Log(String.Format("Unlock not found: {0}", unlockId));
					else if (unlockAcq.LockStatus != LockState.Unlocked)
						unlockCost += manager.DecodeExternalW(unlockAcq.Cost);
				}
				return unlockCost;
			}
			return 0;
		}
	}
	public int SkipFee { get { return manager.GetSkipMissionFeeW(); } }

	// Get the mission object with the given MsObj::UniqueId.
	public MsObj GetMissionObject(int uniqueId)
	{ return MissionObjects.Find(delegate(MsObj mo) { return mo.UniqueId == uniqueId; }); }

	// Idem, but GameObject reference is passed.
	public MsObj GetMissionObject(GameObject gameObjReference)
	{ return MissionObjects.Find(delegate(MsObj mo) { return mo.GameObjReference == gameObjReference; }); }

	/// <summary>
	/// Compares the position of the first UserControlled entry within Params with the argument, so
	/// the default 0 matches objects whose UserControlled entry is their first parameter.
	/// </summary>
	public MsObj GetControlledMissionObject(int userControlledParam = 0)
	{
		return MissionObjects.Find(delegate (MsObj mo)
		{
			return mo.FindParam(MsTypeParam.UserControlled) == userControlledParam;
		});
	}

	// Get the spawned GameObject of the mission object with the given MsObj::UniqueId.
	public GameObject GetMissionGameObject(int uniqueId)
	{
		// A negative id is treated as no object, without a warning. A missing or not yet
		// instantiated object logs a warning and returns null.
		if (uniqueId < 0)
			return null;
		MsObj msObj = GetMissionObject(uniqueId);
		if (msObj != null && msObj.GameObjReference != null)
			return msObj.GameObjReference;
		Debug.LogWarningFormat("Mission object with id {0} was not found", uniqueId);
		return null;
	}

	// Get a component of the spawned GameObject of the mission object with the given MsObj::UniqueId.
	// CANNOT BE USED FOR  CHECKPOINTS.
	public T GetComponentOfMissionObject<T>(int uniqueId) where T : Component
	{
		// Returns null when the object has no live instance or the instance lacks the component.
		GameObject gameObj = GetMissionGameObject(uniqueId);
        return gameObj != null ? gameObj.GetComponent<T>() : null;
	}
	public T[] GetComponentsOfMissionObjects<T>() where T : Component
	{
		ArrayR<T> arrayComponents = new ArrayR<T>(0, 4);
		foreach (MsObj msObj in MissionObjects)
        {
			GameObject msObjGameObject = msObj.GameObjReference;
			if (msObjGameObject != null)
			{
				T component = msObjGameObject.GetComponent<T>();
				if (component != null)
					arrayComponents.Add(component);
			}
		}
		return arrayComponents.GetData(true);
	}

	// Post-mission-creation status.
	// -----------------------------
	public ArrayR<Controllable> Controllables
	{ get; private set; }
	/// <summary>
	/// The controllable the user currently drives. PrepMissionObject first sets it to the object
	/// whose UserControlled value is 0.
	/// </summary>
	private Controllable crtControllable;
	/// <summary>
	/// Physics systems of Controllables, built in PrepareBeforeMission and passed to every
	/// Checkpoint.CheckCollected call. It is null outside a prepared mission.
	/// </summary>
	private PhysSystem[] physControllables;
	public Controllable CrtControllable
	{
		get { return crtControllable; }
		// Besides storing the value, swaps its PhysSystem into slot 0 of physControllables; e.g.
		// {A, B, C} with C selected becomes {C, B, A}. This needs the array that
		// PrepareBeforeMission builds.
		set
		{
			crtControllable = value;
			for (int i = 0, count = physControllables.Length; i < count; i++)
			{
				if (crtControllable.PhysSystem == physControllables[i])
				{
					PhysSystem temp = physControllables[0];
					physControllables[0] = physControllables[i];
					physControllables[i] = temp;
				}
			}
		}
	}
	public int IdxCrtControllable
	{ get { return Controllables.FindByValue(crtControllable); } }

	public Controllable GetControllableOfPhysType(PhysTypeSystem physType)
	{
		// Returns the first controllable whose physics system has the given type, or null.
		int idx = Controllables.FindByPredicate(delegate (Controllable ctrl) { return ctrl.PhysSystem.TypeSystem == physType; });
		return (idx >= 0) ? Controllables[idx] : null;
	}

	// Checkpoint stuff
	// ----------------
	// Checkpoints of the mission (contains all of them) with the current status
	private ArrayR<Checkpoint> checkpoints;
    /// <summary>
    /// Returns null before checkpoints are prepared or when no checkpoint is current.
    /// </summary>
    public Checkpoint FirstCrtCheckpoint { get { return crtCheckpoints != null && crtCheckpoints.Count > 0 ? crtCheckpoints[0] : null; } }
    public ArrayR<Checkpoint> AllCheckpoints { get { return checkpoints; } }

    /// <summary>
    /// Counts non-silent checkpoints. LoadCheckpoints sets it, and the free-flight add and remove
    /// methods adjust it.
    /// </summary>
    public int NumCheckpoints { get; private set; }
    public int NumCheckpointsNoLanding
	{
		get
		{
			if (NumCheckpoints == 0)
				return 0;
			// Only the last checkpoint in the list is checked; e.g. 5 checkpoints ending in a
			// landing give 4.
			return checkpoints.LastElement.TypeCheckpoint == Checkpoint.CheckType.Landing ? NumCheckpoints - 1 : NumCheckpoints;
		}
	}

	// Checkpoints that are active at a time now (only the next one for each branch).
	// May contain all current checkpoints for missions in which CheckpointTriggers cant produce branches.
	private ArrayR<Checkpoint> crtCheckpoints;
	/// <summary>
	/// Set when free-flight edits change the checkpoint list. The next UpdateCheckpoints (once the
	/// game panel is active) or PrepareBeforeMission rebuilds the current set, and PrepCheckpoints
	/// clears the flag.
	/// </summary>
	private bool prepCheckpointsOnFirstUpdate;
	/// <summary>
	/// Holds one bit per layer used by a user-controlled object, built in PrepMissionObject and
	/// passed to checkpoint collection tests; e.g. layers 8 and 9 give 0x300.
	/// </summary>
	private int layerMaskControllable;


	/// <summary>
	/// Must run before anything that touches manager or cams. The checkpoints and Controllables
	/// arrays are created here and are only cleared, not recreated, by cleanup. Menu missions take
	/// the first Controllable found in the scene and stay active; every other mission is
	/// deactivated until PrepareBeforeMission.
	/// </summary>
	public void OneTimeInit(MissionsManager manager, FollowCams cams)
	{
		this.manager = manager;
		this.cams = cams;

		checkpoints = new ArrayR<Checkpoint>(0, 8);
		Controllables = new ArrayR<Controllable>(0, 1);
		if (MissionCode.Contains(UniqueIdMenuMission))
		{
			TypeOfMission = TypeGameplay.Menu;
			Controllables.Add(FindObjectOfType<Controllable>());
			crtControllable = Controllables[0];
			cams.AddReposObject(crtControllable.transform);
			cams.ResetCamViews(crtControllable.GetComponent<CamViews>());
        }
        else
        { 
            if (MissionCode.Contains(UniqueIdViewer))
			    TypeOfMission = TypeGameplay.Viewer;
            else if (MissionCode.Contains(UniqueIdFreeFlight))
			    TypeOfMission = TypeGameplay.FreeFlight;
		    gameObject.SetActive(false);  // hide mission
        }
	}

	// Unlocks and rewards
	// -------------------
	public UnlockAcquisition GetUnlock(int idx)
	{
		// Indexes UnlocksIds directly, so idx must be in range. GetUnlockCost below also expects
		// the id to resolve to an entry.
		return manager.FindUnlock(UnlocksIds[idx]);
	}
	public int GetUnlockCost(int idx)
	{
		UnlockAcquisition unlockAcq = GetUnlock(idx);
		return manager.DecodeExternalW(unlockAcq.Cost);
	}
	public int GetUnlockCost(UnlockAcquisition unlock)
	{
		return manager.DecodeExternalW(unlock.Cost);
	}

	public Reward FindUnlockAmongRewards(string unlockId)
	{
		foreach (Reward reward in Rewards)
		{
			if (reward.HasUnlock(unlockId))
				return reward;
		}
		return null;
	}

	/// <summary>
	/// Rewards that are already won are skipped, so this method only turns rewards from not won to
	/// won. Every set condition it checks must pass, and the first failing one skips the reward.
	/// Complete_Mission and the infraction flags are not examined here.
	/// </summary>
	public void CheckRewardsWon(float timerMission, int numCheckpointsReached)
	{
		foreach (Reward reward in Rewards)
		{
			if (reward.IsWon)
				continue;

			bool timeParamUsed = false;
			if ((reward.Conditions & Reward.TypeCondition.Complete_In) != 0)
			{
				// The limit is compared in whole seconds: with CondParams "120", a timer of 120.9
				// floors to 120 and passes, while 121.0 fails.
				int maximumTime = reward.ParseIntParam(false, 0);
				if (Mathf.FloorToInt(timerMission) > maximumTime)
					continue;
				timeParamUsed = true;
			}
			if ((reward.Conditions & Reward.TypeCondition.Reach_All_Checkpoints) != 0)
			{
				// When Complete_In is set, the first CondParams value belongs to it, so the
				// required count falls back to NumCheckpoints. A value of 0 or less, or a missing
				// one (Int32.MinValue), also means all reachable checkpoints; e.g. "0" with 6
				// checkpoints requires 6.
				int numRequired = !timeParamUsed ? reward.ParseIntParam(false, 0) : -1;
				if (numRequired <= 0)
					numRequired = NumCheckpoints;
				if (numCheckpointsReached < numRequired)
					continue;
			}
			// The meaning of Special1 depends on the mission type. In Follow, Param02Mission is
			// compared in whole percent (0.847 rounds to 85, which passes against "80"). In
			// EmergencyLanding, Param01Mission must not exceed the float value. Other mission
			// types pass.
			if ((reward.Conditions & Reward.TypeCondition.Special1) != 0)
			{
				if (TypeOfMission == TypeGameplay.Follow)
				{
					int minPercent = reward.ParseIntParam(false, 0);
					if (Mathf.RoundToInt(manager.Param02Mission * 100f) < minPercent)
						continue;
				}
				else if (TypeOfMission == TypeGameplay.EmergencyLanding)
				{
					float maxValue = reward.ParseFloatParam(false, 0);
					if (manager.Param01Mission > maxValue)
						continue;
				}
			}
			reward.IsWon = true;
		}
	}

	// Adds to the list the missions unlocked by the rewards of this mission (no duplicates).
	public void GetNextMissions(LinkedList<Mission> nextMissionsList, MissionsManager mng = null)
	{
		// Unlock ids (RewardParams from index 1) are looked up as mission codes. Ids that are not
		// missions are skipped, and the list's Contains check prevents duplicates. A passed mng
		// overrides the stored manager.
		if (mng == null)
			mng = MissionsMng;
		foreach (Reward reward in Rewards)
		{
			string[] splitStrings = reward.SplitParamsStrings(true);
			for (int i = 1; i < splitStrings.Length; i++)
			{
				Mission nextMission = mng.FindMission(splitStrings[i], true);
				if (nextMission != null && !nextMissionsList.Contains(nextMission))
					nextMissionsList.AddLast(nextMission);
			}
		}
	}

	// Lock states up to 2 are stored as is; above, 3 plus one bit per won reward.
	public byte EncodeMissionStatus()
	{
		// Example: with a lock state above 2 and rewards 0 and 2 won, the bits give 0b101 = 5, and
		// adding 3 gives 8.
		byte lockValue = (byte)LockStatus;
		if (lockValue <= 2)
			return lockValue;
		int status = 0;
		for (int i = 0; i < Rewards.Length; i++)
		{
			if (Rewards[i].IsWon)
				status |= 1 << (i & 31);
		}
		status += 3;
		return (byte)status;
	}
	public void DecodeMissionStatus(byte val)
	{
		// Any value above 2 becomes CanGoNext. After subtracting 3, bit i marks reward i as
		// claimed (not just won), and a clear bit marks it not won; e.g. 8 − 3 = 5 claims rewards
		// 0 and 2.
		if (val <= 2)
			LockStatus = (LockState)val;
		else
		{
			LockStatus = LockState.CanGoNext;
			val -= 3;
			for (int i = 0; i < Rewards.Length; i++)
			{
				// Shifting left by 7 − i puts bit i into the top bit of a byte, the cast drops
				// higher bits, and >> 7 leaves 0 or 1; e.g. val 5 and i 2 give 160, then 1. Only
				// indices 0 to 7 are covered.
				int bitWon = (byte)(val << (7 - i)) >> 7;
				if (bitWon == 1)
					Rewards[i].IsClaimed = true;
				else
					Rewards[i].IsWon = false;
			}
		}
	}

	// Unlike other resources ans asset items, missions can be loaded/unloaded from memory as needed.
	public void CleanupAfterMission()
	{
		// Undoes PrepareBeforeMission: resets camera factors and views, unloads checkpoints,
		// empties the fueling, ammo-target, damaged-part and material managers, hides the mission,
		// removes instances and forgets controllables. It relies on cams and Controllables from
		// OneTimeInit.
		cams.ResetCamViews(null);
		cams.ReducedDistFactor = cams.ReducedHeightFactor = 1f;

		UnloadCheckpoints();
		Useful.UseFuelingManager.Clear();
		Useful.UseAmmoTargetsMng.ClearAll();

		gameObject.SetActive(false);
		cams.ClearAndDestroyReposObjects();

		if (TempMissionObj != null)
		{
			// Walks backwards so RemoveAt on spawned entries does not shift entries not yet
			// visited. Paths are unregistered from the paths manager before their instances go
			// away. Every GameObjReference is cleared, and loaded objects stay in the list for the
			// next run.
			for (int i = MissionObjects.Count - 1; i >= 0; i--)
			{
				MsObj msObj = MissionObjects[i];
				MissionsManager.PrefabData prefabData = manager.Prefabs[msObj.PrefabIdx];
				if (prefabData.TypePrefab == MissionsManager.PrefabType.Path)
				{
					GameObject gameObjRefer = msObj.GameObjReference;
					if (gameObjRefer != null)
					{
						Path path = gameObjRefer.GetComponent<Path>();
						if (path != null)
							Useful.UsePathsManager.RegisterUnregisterPrefabPath(path, false);
					}
				}
				msObj.GameObjReference = null;
				if (msObj.IsSpawned)  // remove spawned ones
					MissionObjects.RemoveAt(i);
			}
			// Destroying the container removes every instance still parented under it. Objects
			// moved to the scene root are not under it; they were registered through
			// cams.AddReposObject.
			DestroyImmediate(TempMissionObj);
			TempMissionObj = null;
		}
        Useful.UseDamagedPartsMng.Clear();
        Useful.UseMatManager.Clear();

		// Dropping the event delegate removes every checkpoint listener at once.
		changedCP = null;   // clean up checkpoint listeners
		Controllables.Clear(true, true);
		crtControllable = null;
		physControllables = null;
	}

    // Not called for viewer-menu missions
    public void PrepareBeforeMission()
    {
        // Must follow OneTimeInit, which deactivated this object. GetComponentsInChildren without
        // includeInactive skips inactive objects, so activating first lets LoadCheckpoints find
        // the checkpoint children.
        gameObject.SetActive(true);

        // Apply the mission's time of day and weather presets.
        TimeWeatherManager timeWeatherMng = Useful.UseTimeWeatherMng;
        timeWeatherMng.ApplyTimeOfDayPreset(TimeOfDayPreset);
        timeWeatherMng.ApplyWeatherPreset(WeatherPreset, true);

        // Create temporal child object, relative position is (0, 0, 0).
        // The parent is the world container.
        WorldContainer worldContainer = Useful.UseWorldContainer;
        // The container sits under the world container at local zero, so LocationString
        // coordinates are effectively local to the world container.
        TempMissionObj = new GameObject(manager.NameTempMissionObject);
        TempMissionObj.transform.parent = worldContainer.transform;
        TempMissionObj.transform.localPosition = Vector3.zero;

        // Load checkpoints objects from its resource file or from mission's child objects in the editor.
        LoadCheckpoints();

        // For missions based in checkpoints, identify which one is, if we can tell from the checkpoints type,
        // ie: if mission has flags, then set TypeOfMission to TypeGameplay.Flags, otherwise TypeGameplay.Route.
        if (TypeOfMission == TypeGameplay.Empty && checkpoints.Count > 0)
        {
            // Samples the middle checkpoint, and only while the type is still Empty; e.g. 5
            // checkpoints check index 2. Menu, Viewer and FreeFlight keep their type.
            if (checkpoints[checkpoints.Count / 2].TypeCheckpoint == Checkpoint.CheckType.Flag)
                TypeOfMission = TypeGameplay.Flags;
            else
                TypeOfMission = TypeGameplay.Route;
        }

        // Iterate on mobileObj list and populate spawned instances, with all the parameters encoded
        layerMaskControllable = 0;
        // The reset makes ids restart from the loaded objects; each PrepMissionObject raises the
        // counter past the prepared object's id.
        MsObj.NextUniqueId = 0;

        // Objects are prepared in list order. An object that refers to another by id (SetAsChild,
        // SetInTransport, TestGunTarget) finds that object's instance only if it comes earlier in
        // the list.
        foreach (MsObj msObj in MissionObjects)
        {
            // Objects that depend on an unlock are not created while it is still locked.
            int paramCreateIfUnlocked = msObj.FindParam(MsTypeParam.CreateIfUnlocked);
            if (paramCreateIfUnlocked >= 0) // Handled specifically.
            {
                string createIfUnlockedId = msObj.Params[paramCreateIfUnlocked].Value;
                UnlockAcquisition createIfEntry = MissionsMng.FindUnlock(createIfUnlockedId);
                // An object is skipped only when its unlock exists and is Locked or CanUnlock; an
                // unknown id does not block creation. Skipped objects do not raise NextUniqueId.
                if (createIfEntry != null && (createIfEntry.LockStatus == LockState.Locked || createIfEntry.LockStatus == LockState.CanUnlock))
                    continue;
            }
            PrepMissionObject(msObj);
        }

        // Cache the physical systems of the controllables.
        int controlledCount = Controllables.Count;
        // Built after every object is prepared, so indices match Controllables and slot 0 holds
        // the primary user controllable inserted at the front.
        physControllables = new PhysSystem[controlledCount];
        for (int idMob = 0; idMob < controlledCount; idMob++)
            physControllables[idMob] = Controllables[idMob].PhysSystem;

        PrepCheckpoints();

        worldContainer.InitItemsOnMissionStart(Season);
    }


	/// <summary>
	/// Builds one live instance from an MsObj. With a location, the instance may be parented to
	/// another mission object, and for Exisitng prefabs only a checkpoint is moved. Without a
	/// location, the position comes from TrySetRelativePosition or from the prefab itself.
	/// Parameters are applied per prefab type and then for any type while the instance is inactive,
	/// and the instance is then activated and registered as an ammo target.
	/// </summary>
	void PrepMissionObject(MsObj mo)
	{
		// Runs before any early return, so even an Exisitng object that spawns nothing reserves
		// its id.
		MsObj.IncrementNextUniqueId(mo);
		Vector3 position, eulers;
		bool locationSet = mo.ParseLocation(out position, out eulers);

        Transform parentTransf = TempMissionObj.transform;
        MissionsManager.PrefabData prefabData = manager.Prefabs[mo.PrefabIdx];
		if (locationSet)
        {
			// Add to specific parent transform, if any parameter was found.
			int paramSetAsChild = mo.FindParam(MsTypeParam.SetAsChild);
			if (paramSetAsChild >= 0)
            {
				// The SetAsChild value is a mission object id. If that object has no instance yet,
				// a warning is logged and the temporary container stays the parent.
				GameObject setParentGameObj = GetMissionGameObject(mo.Params[paramSetAsChild].ParseIntValue());
				if (setParentGameObj != null)
					parentTransf = setParentGameObj.transform;
			}

			// Existing checkpoints are only repositioned
			if (prefabData.TypePrefab == MissionsManager.PrefabType.Exisitng)
            {
				// No instance is created and GameObjReference stays null. The ExistingCheckpoint
				// value is a checkpoint Id, and if no checkpoint matches, nothing moves. This
				// branch is reached only with a location set.
				Transform existingTransf = null;
				int paramCheckpoint = mo.FindParam(MsTypeParam.ExistingCheckpoint);
				if (paramCheckpoint >= 0)
				{
					Checkpoint checkpoint = GetCheckpoint(mo.Params[paramCheckpoint].ParseIntValue());
					if (checkpoint != null)
						existingTransf = checkpoint.transform;
				}
				if (existingTransf != null)
				{
					existingTransf.parent = parentTransf;
					existingTransf.localPosition = position;
					existingTransf.localRotation = Quaternion.Euler(eulers);
				}
				return;
			}
        }

        // Deactivating the prefab asset before Instantiate makes the clone start inactive, so its
        // Awake and OnEnable run only at SetActive(true) after all parameters are applied. The
        // prefab is reactivated at the end of this method.
        GameObject prefabGameObject = Resources.Load<GameObject>(prefabData.AssetName);
		prefabGameObject.SetActive(false);
		GameObject spawnedGO = Instantiate(prefabGameObject);
		spawnedGO.name = mo.Description;
		// Without a LocationString, SetInTransport places the object relative to its carrier.
		// Failing that, the prefab's own position and angles are used as local values.
		if (!locationSet)
        {
			if (!TrySetRelativePosition(prefabData, mo, ref position, ref eulers))
            {
				position = prefabGameObject.transform.position;
                eulers = prefabGameObject.transform.eulerAngles;
            }
        }
		Transform spawnedTransf = spawnedGO.transform;
		spawnedTransf.parent = parentTransf;
		spawnedTransf.localPosition = position;
		spawnedTransf.localRotation = Quaternion.Euler(eulers);

		bool toBeUpdated = true;
		bool inactivePhysics = false;
		float maxSpeedKmph = 0;

		// Handle AI object aggressivity
		int paramAI = mo.FindParam(MsTypeParam.AIParams);
		// The first value sets Aggressivity and must exist; an optional second sets
		// FlightCentrifugalGLimit. For example, "0.7; 4" sets both.
		if (paramAI >= 0)
        {
			AircraftAIInput aircraftAIInput = spawnedGO.GetComponent<AircraftAIInput>();
			if (aircraftAIInput != null)
			{
				float[] parsedValues = mo.Params[paramAI].ParseMultipleFloatValues();
				aircraftAIInput.Aggressivity = parsedValues[0];
				if (parsedValues.Length > 1)
					aircraftAIInput.FlightCentrifugalGLimit = parsedValues[1];
			}
		}
		// Explicit initialization of components, in order
        ExplicitInitBehaviour[] explInitComps = spawnedGO.GetComponents<ExplicitInitBehaviour>();
        // Components are sorted with ExplicitInitBehaviour.ComparisonFunc and initialized in that
        // order, before the user-control and type-specific settings below touch them.
        Array.Sort(explInitComps, ExplicitInitBehaviour.ComparisonFunc);
        foreach (ExplicitInitBehaviour explInitComp in explInitComps)
            explInitComp.ExplicitInit();

        // A UserControlled value of 0 marks the primary user object. It becomes crtControllable,
        // goes to the front of Controllables and sets inactivePhysics, which keeps its light
        // source on and sends its SetInFlight throttle to user input. Other values are appended.
        // Any user-controlled prefab needs a Controllable, and its Damageable reports to
        // OnApplyDamageEffect.
        int paramUserControlled = mo.FindParam(MsTypeParam.UserControlled);
		if (paramUserControlled >= 0)
		{
			Controllable spawnedControllable = spawnedGO.GetComponent<Controllable>();
			// For example, layer 9 sets bit 0x200; the & 31 keeps the shift within an int.
			layerMaskControllable |= 1 << (spawnedControllable.gameObject.layer & 31); // always save controllable layer
			Damageable spawnedDamageable = spawnedGO.GetComponent<Damageable>();
			if (spawnedDamageable != null)
				Useful.FindAndSetReceiver(spawnedDamageable.DamageEventReceivers, "_Reserved_Mission_", gameObject, "OnApplyDamageEffect");

			if (mo.Params[paramUserControlled].ParseIntValue() == 0)
			{
				inactivePhysics = true;
				crtControllable = spawnedControllable;
				Controllables.Insert(spawnedControllable, 0);
			}
			else
				Controllables.Add(spawnedControllable);
		}
		// Moved to the scene root after being positioned. Assigning Transform.parent keeps the
		// world position, so the placement computed above is preserved.
		if (paramUserControlled >= 0 || mo.FindParam(MsTypeParam.NotUnderTempObj) >= 0)
        {
			spawnedTransf.parent = null;    // add to scene root
			cams.AddReposObject(spawnedTransf);
		}

		// Instantiate values from parameters that fit the specific prefab type
		if (prefabData.TypePrefab == MissionsManager.PrefabType.Aircraft)
        {
			AircraftPhysics spawnedAircraftPhysics = spawnedGO.GetComponent<AircraftPhysics>();
			spawnedAircraftPhysics.WindForce = Useful.UseTimeWeatherMng.WindForceVector;
			maxSpeedKmph = spawnedAircraftPhysics.MaxSpeedKmph;

			AircraftAIInput aircraftAIInput = spawnedGO.GetComponent<AircraftAIInput>();
			if (aircraftAIInput != null)
			{
				aircraftAIInput.MissionObjectUniqueId = mo.UniqueId;
				if (paramUserControlled >= 0 && TypeOfMission == TypeGameplay.FreeFlight)
				{
					if (Useful.UseCustomItem(FFParamType.ItemAutoReturn))
						aircraftAIInput.CanAutoReturn = true;
				}
            }

			// This applies to everything except the primary user object: its light source is
			// switched off. Objects that are not user-controlled at all also get Doppler enabled
			// on their AircraftSounds, which they must have.
			if (!inactivePhysics)
			{
				ObjectLights spawnedLights = spawnedGO.GetComponent<ObjectLights>();
				if (spawnedLights != null)
					spawnedLights.LightSource.enabled = false;
				if (paramUserControlled < 0)
				{
					AircraftSounds acftSounds = spawnedGO.GetComponent<AircraftSounds>();
					acftSounds.EnableDisableDoppler(true);
				}
			}

			foreach (MsParam msPar in mo.Params)
			{
				// If starting flying, must be set before start physics (there may be starting sounds or animations)
				if (msPar.TypeParam == MsTypeParam.SetInFlight)
				{
					// The first value is speed in km/h and the optional second the power lever
					// position (−1 when absent). SetInFlight returns a lever position, which the
					// primary user's AircraftUserInput receives as throttle input.
					float[] parsedValues = msPar.ParseMultipleFloatValues();
					float speedKmph = parsedValues[0];
					float powerLeverPos = parsedValues.Length > 1 ? parsedValues[1] : -1f;
					powerLeverPos = spawnedAircraftPhysics.SetInFlight(speedKmph, powerLeverPos);
					if (inactivePhysics)
						((AircraftUserInput)crtControllable).ReceiveThrottleInput(new Vector2(0, powerLeverPos));
				}
				else if (msPar.TypeParam == MsTypeParam.RoutePoints)
				{
					// A route is activated only when PrepAIRoute returns true, meaning no
					// "Postpone" line. Instances with a Controllable hand control exclusively to
					// the AI through ControlStatus.ExternalInput; instances without one just
					// switch the AI on.
					if (aircraftAIInput != null && PrepAIRoute(msPar, aircraftAIInput.Route))
                    {
                        Controllable spawnedControllable = spawnedGO.GetComponent<Controllable>();
                        if (spawnedControllable != null)
                        {
							aircraftAIInput.ExclusiveWhenActive = true;
							spawnedControllable.State = ControlStatus.ExternalInput;
						}
						else
							aircraftAIInput.Active = true;
					}
				}
				else if (msPar.TypeParam == MsTypeParam.FuelQuantity)
				{
                    FuelSystem fuelSystem = spawnedGO.GetComponent<FuelSystem>();
					if (fuelSystem != null)
						fuelSystem.CrtQuantityNormalized = msPar.ParseFloatValue();
				}
				else if (msPar.TypeParam == MsTypeParam.RefuelableInFlight)
				{
					AircraftFuelSystem fuelSystem = spawnedGO.GetComponent<AircraftFuelSystem>();
					if (fuelSystem != null)
						fuelSystem.CanRefuelInMidAir = true;
				}
				else if (msPar.TypeParam == MsTypeParam.EnginesInitialRPM)
				{
					float chosenRatioRPM = msPar.ParseFloatValue();
					spawnedAircraftPhysics.EnginesInitialRPM = chosenRatioRPM;
					// An RPM ratio of exactly 0 means engines start stopped, so the bulbs are also
					// switched off before start.
					if (chosenRatioRPM == 0f)
					{
						ObjectLights spawnedLights = spawnedGO.GetComponent<ObjectLights>();
						if (spawnedLights != null)
							spawnedLights.SetBulbsOffBeforeStart();
					}
				}
				else if (msPar.TypeParam == MsTypeParam.DoorsInitialStates)
				{
					Interior aircraftInterior = spawnedGO.GetComponent<Interior>();
					if (aircraftInterior != null)
					{
						// Each value is an index into DoorsOperations, and that door is forced
						// open; e.g. "0; 2" opens doors 0 and 2. An index out of range throws.
						int[] doorIndices = msPar.ParseMultipleIntValues();
						foreach (int idxDoor in doorIndices)
							aircraftInterior.DoorsOperations[idxDoor].ForceSetOpen();
					}
				}
				else if (msPar.TypeParam == MsTypeParam.VTOLInitialState)
				{
					VTOLPhysics vtolPhysics = spawnedAircraftPhysics as VTOLPhysics;
					if (vtolPhysics != null)
						vtolPhysics.SetInitialVTOLElements(msPar.ParseFloatValue());
				}
				else if (msPar.TypeParam == MsTypeParam.Livery)
				{
					MatIllumOcc matIllumOcc = spawnedGO.GetComponent<MatIllumOcc>();
					if (matIllumOcc != null)
					{
						// Indexes the Liveries of the vehicle prep found by this prefab's asset
						// name; indices past the end are ignored.
						int idxLivery = msPar.ParseIntValue();
						MissionsManager.VehiclePrepPrms vehicleParams = MissionsMng.FindVehiclePrep(prefabData.AssetName);
						string[] vehicleLiveries = vehicleParams.Liveries;
						if (idxLivery < vehicleLiveries.Length)
							matIllumOcc.SetNewLiveryMaterial(vehicleLiveries[idxLivery]);
					}
				}
			}
		}

		if (prefabData.TypePrefab == MissionsManager.PrefabType.Vehicle)
        {
			VehiclePhysics vehiclePhysics = spawnedGO.GetComponent<VehiclePhysics>();
			maxSpeedKmph = vehiclePhysics.MaxSpeed;

			foreach (MsParam msPar in mo.Params)
            {
				if (msPar.TypeParam == MsTypeParam.RoutePoints)
				{
					VehicleAIInput vehicleAIInput = spawnedGO.GetComponent<VehicleAIInput>();
					if (vehicleAIInput != null)
						PrepAIRoute(msPar, vehicleAIInput.Route);
				}
				else if (msPar.TypeParam == MsTypeParam.SetInTransport)
				{
					// The vehicle is immobilized. Only the first value (the carrier id) is read
					// here; the remaining values are placement offsets.
					vehiclePhysics.Mobility = PhysSystem.MobilityState.ToImmobilize;
					float[] parsedValues = msPar.ParseMultipleFloatValues();
					int idCargoParent = (int)parsedValues[0];
					// The rest of the parameters are used in TrySetRelativePosition();

					// object might be inside InteriorObject, so try to export 'detail-occlusion' from parent to this obj
					TryOccludeTransportedItem(idCargoParent, spawnedGO);
				}
				else if (msPar.TypeParam == MsTypeParam.EnableParachute)
				{
					CargoItem cargoItem = spawnedGO.GetComponent<CargoItem>();
					if (cargoItem != null)
						cargoItem.CanBeAirdropped = true;
				}
				else if (msPar.TypeParam == MsTypeParam.FuelQuantity)
				{
					FuelSystem fuelSystem = spawnedGO.GetComponent<FuelSystem>();
					if (fuelSystem != null)
						fuelSystem.CrtQuantityNormalized = msPar.ParseFloatValue();
				}
			}
		}
		else if (prefabData.TypePrefab == MissionsManager.PrefabType.CargoItem)
        {
			// The cargo is attached to the carrier's CargoBay with optional longitudinal and
			// height offsets that default to 0. If the carrier has no instance or no bay, the
			// cargo stays where it was placed.
			CargoItem cargoItem = spawnedGO.GetComponent<CargoItem>();
			if (cargoItem != null)
			{
				int idxCargoParams = mo.FindParam(MsTypeParam.SetInTransport);
				if (idxCargoParams >= 0)
				{
					float[] parsedValues = mo.Params[idxCargoParams].ParseMultipleFloatValues();
					int idCargoParent = (int)parsedValues[0];
					CargoBay cargoOwner = GetComponentOfMissionObject<CargoBay>(idCargoParent);
					if (cargoOwner != null)
					{
						float longitudinalMeters = 0f;
						float heightMeters = 0f;
						if (parsedValues.Length > 1)
                        {
							longitudinalMeters = parsedValues[1];
							if (parsedValues.Length > 2)
								heightMeters = parsedValues[2];
						}
						cargoOwner.AddCargoItem(cargoItem, longitudinalMeters, heightMeters);
						TryOccludeTransportedItem(idCargoParent, spawnedGO);
					}
				}
			}
		}
		else if (prefabData.TypePrefab == MissionsManager.PrefabType.Path)
        {
			Path path = spawnedGO.GetComponent<Path>();
			if (path != null)
            {
				// The Path id is taken from the first parameter, whatever its type.
				if (mo.Params.Count > 0)
					path.PathId = mo.Params[0].ParseIntValue();
				Useful.UsePathsManager.RegisterUnregisterPrefabPath(path, true);
			}
		}
		else if (prefabData.TypePrefab == MissionsManager.PrefabType.Mod)
        {
			ModMission modMission = spawnedGO.GetComponent<ModMission>();
			modMission.PrepareBeforeMission(this, mo);
			// A Mod object can override the TypeOfMission inferred from checkpoints.
			if (modMission is ModEmergencyLanding)
				TypeOfMission = Mission.TypeGameplay.EmergencyLanding;
			else if (modMission is ModFollowTraining)
				TypeOfMission = Mission.TypeGameplay.Follow;
		}

        // Parameters that apply to any prefab type
        foreach (MsParam msPar in mo.Params)
        {
            if (msPar.TypeParam == MsTypeParam.CustomColor)
            {
                MatIllumOcc matIllumOcc = spawnedGO.GetComponent<MatIllumOcc>();
                if (matIllumOcc != null)
                {
                    float[] parsedValues = msPar.ParseMultipleFloatValues();
                    matIllumOcc.SetNewColoredMaterial(parsedValues);
                }
            }
            else if (msPar.TypeParam == MsTypeParam.SetOcclusion)
            {
                MatIllumOcc matIllum = spawnedGO.GetComponent<MatIllumOcc>();
                if (matIllum != null)
                {
                    int[] parsedValues = msPar.ParseMultipleIntValues();
                    matIllum.SetOccluded(parsedValues[0], parsedValues.Length > 1 ? parsedValues[1] : 0);
                }
            }
            else if (msPar.TypeParam == MsTypeParam.EnableChildItem)
            {
                Transform locTransf = spawnedGO.transform;
                // Looks up Value as a path relative to the instance, then relative to each direct
                // child from last to first. The object found is activated, and it and all its
                // descendants (inactive included) are untagged.
                Transform child = locTransf.Find(msPar.Value);
                GameObject childGameObject = null;
                if (child != null)
                    childGameObject = child.gameObject;
                else
                {
                    for (int i = locTransf.childCount - 1; i >= 0; i--)
                    {
                        child = locTransf.GetChild(i).Find(msPar.Value);
                        if (child != null)
                        {
                            childGameObject = child.gameObject;
                            break;
                        }
                    }
                }
                if (childGameObject != null)
                {
                    childGameObject.SetActive(true);
                    childGameObject.tag = Useful.TagUntagged;
                    Transform[] descendantsTransf = childGameObject.transform.GetComponentsInChildren<Transform>(true);
                    foreach (Transform descendantTransf in descendantsTransf)
                        descendantTransf.gameObject.tag = Useful.TagUntagged;
                }
            }
            else if (msPar.TypeParam == MsTypeParam.TestGunTarget)
            {
                // Value is a mission object id; every Turret on this instance targets that
                // object's transform.
                GameObject targetGameObject = GetMissionGameObject(msPar.ParseIntValue());
                if (targetGameObject != null)
                {
                    Turret[] turrets = spawnedGO.GetComponents<Turret>();
                    foreach (Turret turret in turrets)
                        turret.CrtTarget = targetGameObject.transform;
                }
            }
        }

        // finalization
        mo.GameObjReference = spawnedGO;
		if (toBeUpdated)
        {
			spawnedGO.SetActive(true);
			// maxSpeedKmph stays 0 for prefab types other than Aircraft and Vehicle.
			Useful.UseAmmoTargetsMng.AddTarget(spawnedGO, maxSpeedKmph);
		}
		// Restores the prefab asset's active state that was changed before Instantiate.
		prefabGameObject.SetActive(true);
	}

	/// <summary>
	/// Each line of the value becomes a RoutePoint: path id, then location kind, then the remaining
	/// tokens from index 2. Lines with fewer than two tokens are ignored, except a lone "Postpone",
	/// which makes the result false. An empty value adds nothing and returns true.
	/// </summary>
	bool PrepAIRoute(MsParam msPar, List<ChasePoint.RoutePoint> route)
	{
		bool prepared = true;
		List<string> splitMultipleLines = msPar.SplitMultilineValues();
		foreach(string strPoint in splitMultipleLines)
		{
			string[] pointPathSteps = strPoint.Split(Useful.SeparatorChars, StringSplitOptions.RemoveEmptyEntries);
			if (pointPathSteps.Length >= 2)
			{
				ChasePoint.RoutePoint rp = new ChasePoint.RoutePoint();
				rp.PathId = Useful.TryParseInt(pointPathSteps[0]);
				rp.Kind = ChasePoint.RoutePoint.IdentifyLocationKind(pointPathSteps[1]);
				rp.SetValueStrings(pointPathSteps, 2);
				route.Add(rp);
			}
			else if (pointPathSteps.Length == 1 && pointPathSteps[0] == "Postpone")
				prepared = false;
		}
		return prepared;
	}

	/// <summary>
	/// The SetInTransport value holds the carrier id, then optional longitudinal offset, height
	/// offset and yaw flag; e.g. "4; 1.5; 0.2; 1". Returns false when the parameter is absent or
	/// the carrier is unknown. The carrier's instance must already exist, because its transform is
	/// read.
	/// </summary>
	bool TrySetRelativePosition(MissionsManager.PrefabData prefabData, MsObj msObj, ref Vector3 pos, ref Vector3 eulers)
	{
		int msParamSetInTransport = msObj.FindParam(MsTypeParam.SetInTransport);
		if (msParamSetInTransport < 0)
			return false;

		float[] parsedValues = msObj.Params[msParamSetInTransport].ParseMultipleFloatValues();
		int idCargoParent = (int)parsedValues[0];
		MsObj cargoParent = GetMissionObject(idCargoParent);
		if (cargoParent == null)
			return false;

		// Get world origin to have 'absolute' position of carrier
		Vector3 worldOrigin = -Useful.UseWorldContainer.Origin;
		Transform cargoParentTransf = cargoParent.GameObjReference.transform;
		pos = cargoParentTransf.position + worldOrigin;
		eulers = cargoParentTransf.eulerAngles;
		Quaternion orient = Quaternion.Euler(eulers);

		string prefabAssetName = manager.Prefabs[cargoParent.PrefabIdx].AssetName;
		var vehiclePrepParams = manager.FindVehiclePrep(prefabAssetName);

		Vector3 pivotLocal;
		float yawOppositeDeg = 0f;
		float longitudinalMeters = 0f;
		float heightMeters = 0f;
		if (parsedValues.Length > 1)
        {
			longitudinalMeters = parsedValues[1];
			if (parsedValues.Length > 2)
            {
				heightMeters = parsedValues[2];
				if (parsedValues.Length > 3)
					yawOppositeDeg = parsedValues[3];
			}
		}

		// Persons use the carrier's person pivot and everything else its cargo pivot. The offsets
		// go into the pivot's local z and x, and TransformOutOfQuaternionSystem then carries the
		// pivot into place using the carrier's position and rotation.
		if (prefabData.TypePrefab == MissionsManager.PrefabType.Person)
			pivotLocal = vehiclePrepParams.PivotPersonLocal;
		else
			pivotLocal = vehiclePrepParams.PivotCargoLocal;
		pivotLocal.z += longitudinalMeters;
		pivotLocal.x += heightMeters;

		pos = Useful.TransformOutOfQuaternionSystem(pivotLocal, pos, orient);

		// Any positive fourth value turns the object 180° about the vertical axis relative to the
		// carrier.
		if (yawOppositeDeg > 0f)
		{
			orient = Quaternion.Euler(0, 180, 0) * orient;
			eulers = orient.eulerAngles;
		}
		return true;
	}

	/// <summary>
	/// Copies the carrier's child occlusion levels to the item only when the carrier has a
	/// MatIllumOcc with LevelOcclusionOnChildren above 0.
	/// </summary>
	void TryOccludeTransportedItem(int idCargoParent, GameObject itemObject)
	{
		MatIllumOcc cargoParentMatOcc = GetComponentOfMissionObject<MatIllumOcc>(idCargoParent);
		if (cargoParentMatOcc != null && cargoParentMatOcc.LevelOcclusionOnChildren > 0)
		{
			MatIllumOcc itemMatOcc = itemObject.GetComponent<MatIllumOcc>();
			if (itemMatOcc != null)
				itemMatOcc.SetOccluded(cargoParentMatOcc.LevelOcclusionOnChildren, cargoParentMatOcc.LevelBoostAmbientOnChildren);
		}
	}

	// Checkpoint methods
	// ------------------
	public Checkpoint GetCheckpoint(int uniqueId)
	{
		// Linear search by Id; returns null when no checkpoint matches.
		int idx = checkpoints.FindByPredicate(delegate (Checkpoint cp) { return cp.Id == uniqueId; });
		return idx >= 0 ? checkpoints[idx] : null;
	}

	public Checkpoint GetCheckpointByType(Checkpoint.CheckType typeCheckpoint, bool onlyNotCollected = false)
	{
		// With onlyNotCollected set, only checkpoints still TBD qualify.
		int idx = checkpoints.FindByPredicate(delegate (Checkpoint cp)
		{ return cp.TypeCheckpoint == typeCheckpoint && (!onlyNotCollected || cp.IsCollected == Checkpoint.Collected.TBD); });
		return idx >= 0 ? checkpoints[idx] : null;
	}

	public void SaveOrClearCheckpoints(bool save)
	{
        // Children are first copied into an array because each reparenting shifts the remaining
        // child indices. Moving them all under a temporary object and destroying it with
        // DestroyImmediate removes them at once, in edit mode too.
        GameObject temp = new GameObject(MissionCode);
        Transform tempTransf = temp.transform;
        tempTransf.position = transform.position;
        int auxChildrenCount = transform.childCount;
        Transform[] auxChildren = new Transform[auxChildrenCount]; // save them, since are going to be altered in the loops
        for (int i = 0; i < auxChildrenCount; i++)
            auxChildren[i] = transform.GetChild(i);
        for (int i = 0; i < auxChildrenCount; i++)
            auxChildren[i].parent = tempTransf; // just move childs to temporal parent just to be deleted transform
        DestroyImmediate(temp);
    }

    public void LoadCheckpoints()
    {
        // Create child checkpoints from prefabs.
        if (transform.childCount == 0)  // not needed in editor, since objects are edited by developer and saved as part of project
        {
            // A mission with no children loads them from Resources at "Missions/" plus
            // MissionCode. The prefab is instantiated at this position, its children are moved
            // here, and the empty shell is destroyed (Destroy in play, DestroyImmediate in the
            // editor).
            GameObject loadedResource = Resources.Load<GameObject>("Missions/" + MissionCode);
            if (loadedResource != null)
            {
                GameObject obj = Instantiate(loadedResource);
                Transform objTransf = obj.transform;
                objTransf.position = transform.position;
                int childrenCount = objTransf.childCount;
                Transform[] children = new Transform[childrenCount]; // save them, since are going to be altered in the loops
                for (int i = 0; i < childrenCount; i++)
                    children[i] = objTransf.GetChild(i);
                for (int i = 0; i < childrenCount; i++)
                    children[i].parent = transform; // just move childs to this mission object
                if (Application.isPlaying)
                    Destroy(obj);
                else
                    DestroyImmediate(obj, false);
            }
        }
        // In play mode the checkpoint list is rebuilt from the children, but nothing is started
        // yet; PrepCheckpoints does that.
        if (Application.isPlaying) // only look for the checkpoints, but do not start them yet
        {
			int numReachable = 0;
			checkpoints.SetData(GetComponentsInChildren<Checkpoint>());

			// Checkpoint route finish marker (is tried from back to front to set it in last reachable CP only).
			for (int idx = checkpoints.Count - 1; idx >= 0; idx--)
			{
				// Silent checkpoints are skipped and not counted, while flags and triggers count
				// but get no marker. Landings get a marker chosen by GroundOnly and StopToCollect
				// (ground-only without stopping gets none). Other types get the normal finish
				// marker only when no checkpoint names them as Previous.
				Checkpoint checkpoint = checkpoints[idx];
                if (checkpoint.IsSilent)
                    continue;
                numReachable++;

                // Marker matters?
                if (checkpoint.TypeCheckpoint == Checkpoint.CheckType.Flag || checkpoint.TypeCheckpoint == Checkpoint.CheckType.Trigger)
                    continue;

                // Is last reachable checkpoint?
                GameObject prefab = null;
				if (checkpoint.TypeCheckpoint == Checkpoint.CheckType.Landing)
				{
					CheckpointLanding chkLanding = checkpoint as CheckpointLanding;
					if (!chkLanding.GroundOnly)
						prefab = chkLanding.StopToCollect ? manager.PrefabRouteFinishLandingStop : manager.PrefabRouteFinishLandingSlow;
					else if (chkLanding.StopToCollect)
						prefab = manager.PrefabRouteStop;
				}
				else  // other checkpoints
				{
					// Checks that no other checkpoint is exists after.
					if (checkpoints.FindByPredicate(delegate (Checkpoint cp) { return cp.Previous == checkpoint; }) < 0)
						prefab = manager.PrefabRouteFinishNormal;
				}
				if (prefab != null)
					checkpoint.SetMarkerObject(prefab);
			}
			NumCheckpoints = numReachable;
			// Capacity is at least 1, even for missions without checkpoints.
			crtCheckpoints = new ArrayR<Checkpoint>(0, Mathf.Max(1, checkpoints.Count));
		}
    }

	// The mission object might be cleaned, just unload checkpoints.
	void UnloadCheckpoints()
    {
		// Nulling crtCheckpoints makes UpdateCheckpoints and DirectionOverCheckpoint return early
		// until LoadCheckpoints runs again in play mode.
		checkpoints.Clear(true, false);
        crtCheckpoints = null; // will be repopulated by LoadCheckpoints
		prepCheckpointsOnFirstUpdate = false;
        SaveOrClearCheckpoints(false);
    }

    /// <summary>
    /// After free-flight edits, checkpoints still TBD are reset and the route resumes from the
    /// Previous of the first TBD one, so collected checkpoints stay collected; with none TBD it
    /// resumes from null. Otherwise every checkpoint is reset and the route starts at those with no
    /// Previous. The flag is cleared only after GoToNextCheckpoint, so that call passes false as
    /// its last manager argument.
    /// </summary>
    void PrepCheckpoints()
    {
        if (prepCheckpointsOnFirstUpdate)
        {
            // not yet collected checkpoints are to be collected
            bool firstFound = false;
            Checkpoint previousCheckPoint = null;
            foreach (Checkpoint checkpoint in checkpoints)
            {
                if (checkpoint.IsCollected == Checkpoint.Collected.TBD)
                {
                    checkpoint.SetNextState(true);
                    if (!firstFound)
                    {
                        previousCheckPoint = checkpoint.Previous;
                        firstFound = true;
                    }
                }
            }
            GoToNextCheckpoint(previousCheckPoint);
            prepCheckpointsOnFirstUpdate = false;
        }
        else
        {
            // all checkpoints are to be collected
            foreach (Checkpoint checkpoint in checkpoints)
                checkpoint.SetNextState(true);
            GoToNextCheckpoint(null);
        }
    }

    /// <summary>
    /// Raised by NotifyCheckpointListeners after each collected or missed checkpoint, and cleared
    /// in CleanupAfterMission.
    /// </summary>
    private event CheckpointEventHandler changedCP;
	public void AddCheckpointListener(CheckpointEventHandler eventHandler)
    {   changedCP += eventHandler;  }
	public void RemoveCheckpointListener(CheckpointEventHandler eventHandler)
    {   changedCP -= eventHandler;  }
	public void NotifyCheckpointListeners(Checkpoint cp)
	{
		// An event field with no subscribers is null, hence the check.
		if (changedCP != null)
			changedCP(cp);
	}

	// Customize Free Flight aircraft and/or vehicles
	// ----------------------------------------------
	public void SetLandingInFreeFlightMission(Runway runway, bool main)
	{
        // A landing checkpoint at the end of the list is removed first, and the new one is
        // appended after whatever checkpoint is then last.
        RemoveCheckpointInFreeFlightMission(-1);

		// The new id is one above the largest existing Id (1 for an empty list), so ids stay
		// unique after removals.
		int idCP = 0;
        foreach (Checkpoint chkpointAux in checkpoints)
			if (idCP < chkpointAux.Id)
				idCP = chkpointAux.Id;
		idCP += 1;
        Checkpoint previous = checkpoints.LastElement;

		Path landPath = main ? runway.MainDir : runway.BackDir;
		PathPoint landingPoint = landPath.FirstPoint;
		// The centre lies half of (runway length + 310 m) along the landing direction, and the
		// zone is 310 m shorter than the runway; e.g. a 1000 m runway gives a centre 655 m in and
		// a length of 690 m.
		Vector3 landMiddleCP = landingPoint.Position + landingPoint.Forward * (runway.Length + 310f) * 0.5f;
		Quaternion landOrient = Quaternion.LookRotation(landingPoint.Forward);
		CheckpointLanding cp = CheckpointLanding.Create(idCP, landMiddleCP, landOrient, previous, this, 4.0f);
		cp.SetLength(runway.Length - 310f);
		cp.SetWidth(36f);
		cp.Visible = false;
		cp.MaxSpeedToCollect = 25f;
		cp.SetMarkerObject(manager.PrefabRouteFinishLandingSlow);
		checkpoints.Add(cp);

		NumCheckpoints++;
		// Clearing the set and raising the flag defers the rebuild to UpdateCheckpoints, once the
		// game panel is active.
		crtCheckpoints.Clear(true, true);
		prepCheckpointsOnFirstUpdate = true;
    }
	public void AddCheckpointInFreeFlightMission(int idxCP, Vector3 pos)
	{
		int idCP = 0;
		foreach (Checkpoint chkpointAux in checkpoints)
			if (idCP < chkpointAux.Id)
				idCP = chkpointAux.Id;
		idCP += 1;
		// The new checkpoint's Previous is the list entry before idxCP (null at 0), and the entry
		// that follows is relinked to it. For example, inserting at 2 between A (index 1) and B
		// (index 2) gives new.Previous = A and B.Previous = new.
		Checkpoint previous = idxCP > 0 ? checkpoints[idxCP - 1] : null;

		CheckpointFree cp = CheckpointFree.Create(idCP, pos, Quaternion.identity, previous, this, 1f);
		checkpoints.Insert(cp, idxCP);
		if (idxCP < checkpoints.Count - 1)
			checkpoints[idxCP + 1].Previous = cp;

		NumCheckpoints++;
		crtCheckpoints.Clear(true, true);
		prepCheckpointsOnFirstUpdate = true;    // all checkpoints are active (before setup).
	}
	public void RemoveCheckpointInFreeFlightMission(int idxCP)
    {
		Checkpoint cp;
		// With an index, the entry is removed and its successor inherits its Previous, bridging
		// the chain. With a negative index, only a trailing landing checkpoint is removed, and
		// anything else returns with no change. The GameObject is destroyed immediately.
		if (idxCP >= 0)
		{
			cp = checkpoints[idxCP];
			checkpoints.RemAt(idxCP);
			if (idxCP < checkpoints.Count)
				checkpoints[idxCP].Previous = cp.Previous; // thus route can be bridged
		}
		else
        {
			cp = checkpoints.LastElement;
			if (cp == null || cp.TypeCheckpoint != Checkpoint.CheckType.Landing)  // landing is special, check
				return;
			checkpoints.RemLast(1);
		}

        NumCheckpoints--;
		crtCheckpoints.Clear(true, true);
		prepCheckpointsOnFirstUpdate = true;	// all checkpoints are active (before setup).
		DestroyImmediate(cp.gameObject);
	}
	// Collected Checkpoints only may by destroyed for now
	public bool RemoveAllCollectedCheckpointInFreeFlightMission()
    {
        // Goes backwards so removals do not disturb indices not yet visited, and each successor
        // inherits the removed checkpoint's Previous. The current set is reset only once, on the
        // first removal.
        bool removedOneCheckpoint = false;
        for (int idxCP = checkpoints.Count - 1; idxCP >= 0; idxCP--)
        {
            Checkpoint cp = checkpoints[idxCP];
            if (cp.IsCollected != Checkpoint.Collected.TBD)
            {
                checkpoints.RemAt(idxCP);
                if (idxCP < checkpoints.Count)
                    checkpoints[idxCP].Previous = cp.Previous; // thus route can be bridged
                if (!removedOneCheckpoint)
                { // Prepare for checkpoint updates
                    crtCheckpoints.Clear(true, true);
                    prepCheckpointsOnFirstUpdate = true;    // all checkpoints are active (before setup).
                    removedOneCheckpoint = true;
                }
                NumCheckpoints--;
                DestroyImmediate(cp.gameObject);
		    }
        }
        return removedOneCheckpoint;
    }
    /// <summary>
    /// Rewrites the free-flight definition from menu choices: season, fields of the free-flight
    /// weather preset, and MissionObjects. The first two objects are kept and object 0 is reused
    /// for the first aircraft. Further aircraft and used vehicles are appended with UserControlled
    /// values and unique ids counting up from 2. PrepareBeforeMission reads the result.
    /// </summary>
    public void CustomizeFreeFlightMission(MenuFreeFlight.TimeOfDayItem preset, ArrayR<MenuFreeFlight.AircraftItem> usedAircraft, MenuFreeFlight.VehicleItem[] vehicles)
    {
        TimeOfDayPreset = preset.TimeOfDayUniqueId;
        TimeWeatherManager timeWeatherMng = Useful.UseTimeWeatherMng;
        TimeWeatherManager.WeatherPreset chosenWeather = timeWeatherMng.GetWeatherPreset(preset.WeatherUniqueId);
        TimeWeatherManager.WeatherPreset simulatedWeather = timeWeatherMng.GetWeatherPreset(manager.FreeFlightWeatherPresetId);
        float windStrength = 0f;
        float windOrientation = 0f;
        float lightningFrequency = 0f;
        foreach (FFParam ffParam in preset.Params)
        {
            // mission's environment season
            if (ffParam.PType == FFParamType.PresetSeason)
            {
                string strPreset = ffParam.PValue;
                // The season index is parsed from the text after the first six characters of the
                // value.
                int indexSeason = Useful.TryParseInt(strPreset.Substring(6));
                Season = (TimeWeatherManager.Season)indexSeason;
            }

            // weather-custom params: wind, fog, lightning
            if (ffParam.PType == FFParamType.PresetWindStrength)
                windStrength = Useful.TryParseFloat(ffParam.PValue);
            else if (ffParam.PType == FFParamType.PresetWindDirection)
                windOrientation = Useful.TryParseFloat(ffParam.PValue);
            else if (ffParam.PType == FFParamType.PresetLightningFrequency)
                lightningFrequency = Useful.TryParseFloat(ffParam.PValue);

        }
        simulatedWeather.FogDensity = chosenWeather.FogDensity;
        simulatedWeather.Lightning = lightningFrequency;
        // The wind direction rotates Vector3.forward in the horizontal plane, and strength scales
        // the magnitude as 1 + 9·strength; e.g. 0.5 gives 5.5.
        simulatedWeather.WindForce = Useful.RotateVectorInPlane(Vector3.forward, windOrientation) * (1f + windStrength * 9f);
        WeatherPreset = simulatedWeather.UniqueId;

        // Construct mission objects from initial point and used vehicles
        MsObj moFirstAcft = MissionObjects[0];
        int pilotCount = 2;
        // Everything after index 1 is removed, so a list of two or fewer objects is left as it is.
        int moCount = MissionObjects.Count - 2;
        if (moCount > 0)
            MissionObjects.RemoveRange(2, moCount);
        int nextUniqueId = 2;
        Vector3 worldOriginOpposite = -Useful.UseWorldContainer.Origin;
        Vector3 position = Vector3.zero;
        Vector3 eulers = Vector3.zero;
        for (int i = 0; i < usedAircraft.Count; i++)    // the FF aircraft must be used
        {
            MenuFreeFlight.AircraftItem ffAcftItem = usedAircraft[i];
            string selectedSimInsPrefabName = ffAcftItem.ReliablePrefabName;
            var selectedSimInsVehiclePrep = manager.FindVehiclePrep(selectedSimInsPrefabName);

            // first moObj changed, rest of aircraft added
            List<MsParam> msParams;
            if (i == 0)
            {
                moFirstAcft.PrefabIdx = manager.FindPrefabIdx(selectedSimInsPrefabName);
                moFirstAcft.Description = selectedSimInsPrefabName;
                msParams = moFirstAcft.Params;
                // Keeps only the first parameter of the reused object before the start-state
                // entries are added.
                msParams.RemoveRange(1, msParams.Count - 1);
            }
            else
            {
                moFirstAcft = new MsObj(nextUniqueId, selectedSimInsPrefabName, manager.FindPrefabIdx(selectedSimInsPrefabName));
                msParams = moFirstAcft.Params;
                msParams.Add(new MsParam(MsTypeParam.UserControlled, pilotCount.ToString()));   // is controlled
                MissionObjects.Add(moFirstAcft);
                nextUniqueId++;
                pilotCount++;
            }

            // Set position and starting state of specified aircraft
            FFParam locationParam = ffAcftItem.Params[0];
            // The first item parameter is the location, and its PType picks the start state. In
            // flight: SetInFlight from the vehicle prep and fuel 0.4. Engine off: fuel 0.1, RPM 0
            // and doors. Engine on: fuel 0.25 and VTOL state 1. Otherwise: fuel 0.1, plus RPM 0 at
            // an airport. Ground starts are lifted by PivotAboveGnd.
            MsObj.ParseLocation(locationParam.PValue, out position, out eulers);
            Vector3 overallPos = position + worldOriginOpposite;    // parameter provided requires world origin offset
            if (locationParam.PType == FFParamType.LocationInFlight)
            {
                msParams.Add(new MsParam(MsTypeParam.SetInFlight, selectedSimInsVehiclePrep.SetInMotionParams));
                msParams.Add(new MsParam(MsTypeParam.FuelQuantity, "0.4"));
            }
            else
            {  // Elements start stopped: move up pivot above ground
                overallPos += Vector3.up * selectedSimInsVehiclePrep.PivotAboveGnd;
                if (locationParam.PType == FFParamType.LocationEngOFF)
                {
                    msParams.Add(new MsParam(MsTypeParam.FuelQuantity, "0.1"));
                    msParams.Add(new MsParam(MsTypeParam.EnginesInitialRPM, "0"));
                    // For example, an OtherDoorOpenInitially of 3 gives "0; 3", so doors 0 and 3
                    // start open.
                    string strParam = selectedSimInsVehiclePrep.OtherDoorOpenInitially <= 0 ? "0" : "0; " + selectedSimInsVehiclePrep.OtherDoorOpenInitially.ToString();
                    msParams.Add(new MsParam(MsTypeParam.DoorsInitialStates, strParam));
                }
                else if (locationParam.PType == FFParamType.LocationEngON)
                {
                    msParams.Add(new MsParam(MsTypeParam.FuelQuantity, "0.25"));
                    msParams.Add(new MsParam(MsTypeParam.VTOLInitialState, "1"));
                }
                else
                {
                    msParams.Add(new MsParam(MsTypeParam.FuelQuantity, "0.1"));
                    if (locationParam.PType == FFParamType.LocationAirport)
                        msParams.Add(new MsParam(MsTypeParam.EnginesInitialRPM, "0"));
                }
            }
            moFirstAcft.EncodeLocation(overallPos, eulers);


            // special parameters, mostly fittings for aircraft and / or cargo
            for (int j = 1; j < ffAcftItem.Params.Length; j++)
            {
                // Items without a value are skipped. Plane packages become ten cargo objects on
                // this aircraft. A livery name becomes its index in the prep's Liveries, and
                // unknown names are dropped. Colour and refuelling items map to CustomColor and
                // RefuelableInFlight.
                FFParam ffParam = ffAcftItem.Params[j];
                if (!ffParam.HasValue)
                    continue;
                if (ffParam.PType == FFParamType.ItemPlanePackages)
                    AddTransportedPackages(moFirstAcft.UniqueId, manager.FindPrefabIdx(ffParam.PValue), ref nextUniqueId);
                else if (ffParam.PType == FFParamType.ItemLivery)
                {
                    string nameLivery = ffParam.PValue;
                    int idxLivery = Array.FindIndex(selectedSimInsVehiclePrep.Liveries, (string livery) => { return livery == nameLivery; });
                    if (idxLivery >= 0)
                        msParams.Add(new MsParam(MsTypeParam.Livery, idxLivery.ToString()));
                }
                else if (ffParam.PType == FFParamType.ItemColor)
                    msParams.Add(new MsParam(MsTypeParam.CustomColor, ffParam.PValue));
                else if (ffParam.PType == FFParamType.ItemRefuelProbe || ffParam.PType == FFParamType.ItemRefuelE42 || ffParam.PType == FFParamType.ItemRefuelXV40)
                    msParams.Add(new MsParam(MsTypeParam.RefuelableInFlight, "1"));
            }
        }

        // Used Vehicles
        foreach (MenuFreeFlight.VehicleItem ffVhcItem in vehicles)
        {
            // Each used vehicle becomes a new user-controlled object. At an airport it gets an
            // encoded location. When transported, its SetInTransport names carrier 0, with the
            // location text appended as offsets, except Truck8x8, whose parsed location only feeds
            // the trailer placement below.
            if (!ffVhcItem.IsUsed)
                continue;
            string selectedSimInsPrefabName = ffVhcItem.ReliablePrefabName;
            MsObj moVehicle = new MsObj(nextUniqueId, selectedSimInsPrefabName, manager.FindPrefabIdx(selectedSimInsPrefabName));
            List<MsParam> msParams = moVehicle.Params;
            msParams.Add(new MsParam(MsTypeParam.UserControlled, pilotCount.ToString()));
            MissionObjects.Add(moVehicle);
            nextUniqueId++;
            pilotCount++;

            FFParam[] ffParams = ffVhcItem.Params;
            FFParam locationParam = ffParams[0];
            if (locationParam.PType == FFParamType.LocationAirport)
            {
                MsObj.ParseLocation(locationParam.PValue, out position, out eulers);
                moVehicle.EncodeLocation(position + worldOriginOpposite, eulers);
            }
            else if (locationParam.PType == FFParamType.LocationTransported)
            {
                if (ffVhcItem.UnlockId == "Truck8x8")
                {
                    MsObj.ParseLocation(locationParam.PValue, out position, out eulers);
                    moVehicle.Params.Add(new MsParam(MsTypeParam.SetInTransport, "0"));
                }
                else
                    moVehicle.Params.Add(new MsParam(MsTypeParam.SetInTransport, "0 " + locationParam.PValue));
            }
            // A vehicle whose UnlockId contains "Fuel" gets no FuelQuantity entry; all others
            // start half full.
            if (!ffVhcItem.UnlockId.Contains("Fuel"))   // all vehicles supply their own fuel, except the already-fed fuel bowser itself!
                moVehicle.Params.Add(new MsParam(MsTypeParam.FuelQuantity, "0.5"));

            for (int j = 1; j < ffParams.Length; j++)
            {
                FFParam ffParam = ffParams[j];
                if (!ffParam.HasValue)
                    continue;
                if (ffParam.PType == FFParamType.ItemTruckPackages)
                    AddTransportedPackages(moVehicle.UniqueId, manager.FindPrefabIdx(ffParam.PValue), ref nextUniqueId);
                else if (ffParam.PType == FFParamType.Item4x4Parachute || ffParam.PType == FFParamType.ItemAPCParachute)
                    moVehicle.Params.Add(new MsParam(MsTypeParam.EnableParachute, string.Empty));
                else if (ffParam.PType == FFParamType.ItemPlatformTrailer)
                {
                    int trailerPrefabIdx = manager.FindPrefabIdx(ffParam.PValue);
                    // The trailer gets a NotUnderTempObj entry and is placed 20 m behind the most
                    // recently parsed location along its heading, with the same angles.
                    MsObj moTrailer = new MsObj(nextUniqueId++, manager.Prefabs[trailerPrefabIdx].Name, trailerPrefabIdx);  // trailer placed behind the vehicle, with the same orientation
                    moTrailer.Params.Add(new MsParam(MsTypeParam.NotUnderTempObj, string.Empty));
                    Vector3 backOffs = Useful.RotateVectorInPlane(Vector3.forward, eulers.y);
                    moTrailer.EncodeLocation(position - backOffs * 20f + worldOriginOpposite, eulers);
                    MissionObjects.Add(moTrailer);
                }
                else if (ffParam.PType == FFParamType.ItemAPVTRC700 || ffParam.PType == FFParamType.ItemAPVAPC600 || ffParam.PType == FFParamType.ItemAPV4x4)
                    moVehicle.Params.Add(new MsParam(MsTypeParam.EnableChildItem, ffParam.PValue));
            }
        }
    }
    /// <summary>
    /// Adds ten package objects referring to the carrier through SetInTransport. The longitudinal
    /// value starts at 0.5 + 2·(8/4) = 4.5 and drops by 1 per package to −4.5, while the third
    /// value alternates 0.75 and −0.75. A negative prefab index adds nothing.
    /// </summary>
    void AddTransportedPackages(int cargoVehicleObjUniqueId, int packagePrefabIdx, ref int nextUniqueId)
    {
		if (packagePrefabIdx >= 0)
		{
            string selectedSimInsPrefabName = manager.Prefabs[packagePrefabIdx].Name;
            int mockPackCount = 10;
            float mockPackBackwardMeters = 0.75f;
            float mockPackDistMeters = 1f;
            float packBackwardMeters = mockPackDistMeters * 0.5f + 2f * mockPackDistMeters * ((mockPackCount - 2f) / 4f);
            for (int i = 0; i < mockPackCount; i++)
            {
                MsObj moPackage = new MsObj(nextUniqueId++, selectedSimInsPrefabName, packagePrefabIdx);
                moPackage.Params.Add(new MsParam(MsTypeParam.SetInTransport, string.Format("{0}; {1}; {2}", cargoVehicleObjUniqueId, packBackwardMeters, mockPackBackwardMeters)));
                MissionObjects.Add(moPackage);
                packBackwardMeters -= mockPackDistMeters;
                mockPackBackwardMeters = -mockPackBackwardMeters;
            }
        }
	}

	// Methods of activation / operations on realtime
	// -----------------------------------------------------------------------------------
	void Update()
	{
		// Checkpoints advance before the manager evaluates mission status, so the status sees this
		// frame's collections.
		UpdateCheckpoints();

		manager.UpdateMissionStatus();
	}

	void UpdateCheckpoints()
	{
		// Nothing runs without a driven controllable, or after checkpoints are unloaded.
		if (crtControllable == null || crtCheckpoints == null)
			return;

		// While a rebuild is pending, collection checks wait until the game panel is active.
		if (prepCheckpointsOnFirstUpdate)
		{
			if (Useful.UseGamePanel.ActiveSelf) // to avoid pre-checkpoint trigger issues
				PrepCheckpoints();
			else
				return;
		}
        // Only the first collected or missed checkpoint is handled per frame; the loop breaks
        // because handling it modifies crtCheckpoints.
        foreach (Checkpoint checkpoint in crtCheckpoints)
        {
            Checkpoint.Collected collected = checkpoint.CheckCollected(physControllables, layerMaskControllable);
            if (collected != Checkpoint.Collected.TBD) // collected or missed
            {
				if (checkpoint.TypeCheckpoint != Checkpoint.CheckType.Flag)
	                GoToNextCheckpoint(checkpoint);
				else
	                GoToNextFlagCheckpoint(checkpoint);
				NotifyCheckpointListeners(checkpoint);
                break;
            }
        }
    }

	/// <summary>
	/// Rebuilds the current set as every checkpoint whose Previous is prevCheckpoint (null means
	/// route start), so a branch yields several. The old current ones are passed to inactive, the
	/// new ones are shown, and checkpoints one step beyond them are revealed too. The manager is
	/// then informed.
	/// </summary>
	void GoToNextCheckpoint(Checkpoint prevCheckpoint)
	{
		foreach (Checkpoint chkpointAux in crtCheckpoints)
			chkpointAux.SetNextState(false);  // pass to inactive previous reachables

		crtCheckpoints.Clear(true, true);
		foreach (Checkpoint chkpointAux in checkpoints)
		{
			if (chkpointAux.Previous == prevCheckpoint)
			{
				crtCheckpoints.Add(chkpointAux);
				chkpointAux.SetNextState(false);
				chkpointAux.ChangeVisibility(true);
			}
			else if (crtCheckpoints.FindByValue(chkpointAux.Previous) >= 0) // pass to other selectable checpoints
				chkpointAux.ChangeVisibility(true);
		}

		manager.OnCheckpoint(prevCheckpoint, crtCheckpoints, true, !prepCheckpointsOnFirstUpdate);
	}
	/// <summary>
	/// Flags are independent of each other: the collected flag leaves the current set without
	/// activating any other, and the manager is told with its third argument false.
	/// </summary>
	void GoToNextFlagCheckpoint(Checkpoint checkpoint)
    {
		checkpoint.SetNextState(false);
		crtCheckpoints.RemByValue(checkpoint, ArrayR<Checkpoint>.Occurence.FirstOnly);

		manager.OnCheckpoint(checkpoint, crtCheckpoints, false, true);
	}

	// return null if no chk over
	public Checkpoint DirectionOverCheckpoint(Vector3 origin, Vector3 vectorNormal, ref float minDist)
	{
		// Tests only current checkpoints, passing minDist by reference to each test; when several
		// succeed, the later one in the set is returned.
		if (crtCheckpoints == null)
			return null;
		Checkpoint chkThrough = null;
		foreach (Checkpoint checkpoint in crtCheckpoints)
		{
			if (checkpoint.DirectionIntersectApprox(origin, vectorNormal, ref minDist))
				chkThrough = checkpoint;
		}
		return chkThrough;
	}

	// Dynamic Spawning elements during the mission
	// --------------------------------------------
	public MsObj SpawnMissionObject(string prefabName, Vector3 pos, Vector3 dir, float speedMS)
    {
        // Creates a spawned object at pos with yaw taken from dir, in flight at speedMS converted
        // to km/h (50 m/s gives "180.00"). The empty RoutePoints entry makes PrepAIRoute return
        // true, so the AI takes over. An unknown prefab name returns null, and the object's id is
        // the current NextUniqueId.
        int prefabIdx = manager.FindPrefabIdx(prefabName);
		if (prefabIdx < 0)
			return null;

        Vector3 worldOriginOpposite = -Useful.UseWorldContainer.Origin;
        MsObj msObj = new MsObj(MsObj.NextUniqueId, prefabName, prefabIdx, true);
		List<MsParam> msParams = msObj.Params;
		msParams.Add(new MsParam(MsTypeParam.SetInFlight, (speedMS * 3.6f).ToString("F2")));
		msParams.Add(new MsParam(MsTypeParam.RoutePoints, string.Empty));
		msObj.EncodeLocation(pos + worldOriginOpposite, new Vector3(0, Useful.GetVectorHeading(dir), 0));
		MissionObjects.Add(msObj);
        PrepMissionObject(msObj);
        return msObj;
    }

    public void DestroyMissionObject(int uniqueId)
    {
		// Destroy removes the instance at the end of the frame. Loaded objects stay in
		// MissionObjects without an instance, and only spawned ones are removed.
		MsObj msObj = GetMissionObject(uniqueId);
		if (msObj != null)
        {
			if (msObj.GameObjReference != null)
			{
				Destroy(msObj.GameObjReference);
				msObj.GameObjReference = null;
			}
			if (msObj.IsSpawned)
				MissionObjects.Remove(msObj);
		}
    }

    // Event handling.
    // ----------------------------------------------------------------------------------------------------------------
    public void OnApplyDamageEffect(Damageable.DamageData dmgData)
    {
		// Ignored once MissionOver is non-zero, so the mission ends only once, and only Full or
		// PartialButDead damage counts. In free flight, only damage to the driven controllable
		// ends the mission.
		if (manager.MissionOver != 0)
			return;

        if (dmgData.DamageType == Damageable.DamageType.Full || dmgData.DamageType == Damageable.DamageType.PartialButDead)
        {
            Damageable dmgable = dmgData.Dmgable;
            if (TypeOfMission == TypeGameplay.FreeFlight)
            {   // Only the user's current controllable matters in FF missions
                if (dmgable == null || dmgable.gameObject != crtControllable.gameObject)
                    return;
            }
            PhysSystem physSystem = null;
            if (dmgable != null)
            {
                if (dmgable.gameObject == crtControllable.gameObject)
                    physSystem = crtControllable.PhysSystem;
                else
                    physSystem = dmgable.GetComponent<PhysSystem>();
            }
            // The cause text depends on the physics type; damage with no Damageable is reported as
            // a vehicle.
            bool wasAircraft = physSystem != null && physSystem.TypeSystem == PhysTypeSystem.Aircraft;
            string okCause = wasAircraft ? "CAUSE: Aircraft destroyed" : "CAUSE: Vehicle destroyed";
			if (TypeOfMission == TypeGameplay.FreeFlight)
                okCause += " while being in it";
            manager.OnMissionOver(false, okCause);

            if (dmgable != null && dmgable.WreckPartCamTrack != null)
            {
                // Switches to forward floating unless the camera is already Floating or Cinematic.
                // Except in Cinematic, it tracks the wreck part, and for aircraft a coroutine
                // reduces the follow distance and height.
                CamPivot.Category curCamGategory = cams.CrtCamGategory;
                bool camTrackWrecked = curCamGategory != CamPivot.Category.Cinematic;
                if (curCamGategory != CamPivot.Category.Floating && curCamGategory != CamPivot.Category.Cinematic)
                    cams.SelectCamPivot(CamPivot.Flavour.Forward_Floating, true);
                if (camTrackWrecked)
                {
                    cams.SetTrackOther(dmgable.WreckPartCamTrack);
                    // reduce distance/height on crash, only for aircraft
                    if (wasAircraft)
                        StartCoroutine(cams.SetReducedDistHeightFactor(0.01f, 0.9f, 2f));
                }
            }
        }
    }


}
