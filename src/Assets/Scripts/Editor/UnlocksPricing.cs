/*
 * Editor tool that builds the mission progression by walking missions from the first batch's
 * starting mission, processing the list from the front. It assigns unlock prices and wing rewards
 * per batch along exponent-shaped curves, and computes each level's running wing balance for the
 * three reward tiers. BuildLevelsProgression must run before SetPricing, because pricing only
 * edits levels already in Progression.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UnlocksPricing : MonoBehaviour {

	[Serializable]
	public sealed class LevelsBatch {
		public string Prefix;
		[Space(4)] public int		BeginUnlockPrice;
		public int					FinalUnlockPrice;
		public float				ExponentPrice;
		[Space(4)] public int[]		BeginReward;
		public int[]				FinalReward;
		public float[]				ExponentReward;
		[Space(4)] public bool		Enabled;

		/// <summary>
		/// Batches with fewer than two matching levels are left untouched. The price and each
		/// reward follow Lerp(begin, final, ratio^exponent) with ratio running from 0 to 1,
		/// truncated down to a multiple of 10. For example, 1234 → 123.4 → 123 → 1230. A disabled
		/// batch sets everything to 0.
		/// </summary>
		public void SetPrices(List<LevelInProgression> progression) {
			List<LevelInProgression> levels = progression.FindAll(lvl => lvl.Mission.MissionCode.Contains(Prefix));
			int lastLevelIdx = levels.Count - 1;
			if(lastLevelIdx <= 0)
				return;

			for(int idxGrade=0; idxGrade <= lastLevelIdx; ++idxGrade) {
				float ratioGrade = idxGrade / (float) lastLevelIdx;
				LevelInProgression lvl = levels[idxGrade];
				float price = Enabled ? Mathf.Lerp(BeginUnlockPrice, FinalUnlockPrice, Mathf.Pow(ratioGrade, ExponentPrice) ) * 0.1f : 0;
				lvl.Unlock.Cost = (int) price * 10;
				for(int idxReward=0; idxReward<3; ++idxReward) {
					float reward = Enabled ? Mathf.Lerp(BeginReward[idxReward], FinalReward[idxReward], Mathf.Pow(ratioGrade, ExponentReward[idxReward]) ) * 0.1f : 0;
					lvl.SetNumWings(idxReward, (int) reward * 10);
				}
			}
		}
	}

	[Serializable]
	public sealed class LevelInProgression {
		public Mission Mission;
		public UnlockAcquisition Unlock;
		public int[]		NumWings;
		[Space(4)] public int[]	Balance;

		public LevelInProgression(Mission mission, MissionsManager missionsMng) {
			Mission = mission;
			// Only the mission's first unlock id is used for its cost.
			Unlock = missionsMng.FindUnlock(mission.UnlocksIds[0]);
			NumWings = new int[3];
			for(int i=0; i<mission.Rewards.Length; ++i)
				NumWings[i] = mission.Rewards[i].GetNumWings(null);
			Balance = new int[3];
		}
		
		public void SetNumWings(int rewardIdx, int numWings) {
			// Reward indices beyond the mission's own rewards are ignored.
			if(rewardIdx < Mission.Rewards.Length) {
				Mission.Rewards[rewardIdx].EditorSetNumWings(numWings);
				NumWings[rewardIdx] = numWings;
			}
		}
	}

	[Space(5)] public MissionsManager MissionsMng;
	[Space(5)] public LevelsBatch[] Batches;

	[Space(5)] public List<LevelInProgression>	Progression;

	[Space(5)] public Vector3 PosGraph;
	public Vector3 PosGraph2;
	public float BarHeightPerUnit = 0.001f;
	public float BarsSpacing = 0.001f;
	[Space(5)][Range(0, 3)] public int ShowBalance = 0;

	public void BuildLevelsProgression() {
		Progression.Clear();
		LinkedList<Mission> missions = new LinkedList<Mission>();
		missions.AddFirst(MissionsMng.FindMission(Batches[0].Prefix, false));
		while(missions.Count > 0) {
			var mission = missions.First.Value;
			Progression.Add(new LevelInProgression(mission, MissionsMng));
			missions.RemoveFirst();
			mission.GetNextMissions(missions, MissionsMng);
		}
		CalculateBalance();
	}

	public void SetPricing() {
		foreach(var batch in Batches)
			batch.SetPrices(Progression);
		CalculateBalance();
	}

	/// <summary>
	/// For tier i, each level first deducts its unlock cost (the stored balance) and then credits
	/// the wings of rewards 0..i. For example, starting at 0 with cost 100 and wings [10,20,30],
	/// every tier stores -100, and the balances become -90, -70 and -40.
	/// </summary>
	public void CalculateBalance() {
		int[] balance = new int[3];
		foreach(LevelInProgression entry in Progression) {
			int delta = entry.Unlock.Cost;
			int sumDelta = 0;
			for(int iReward=0; iReward<3; ++iReward) {
				int tmp = balance[iReward];
				tmp -= delta;
				entry.Balance[iReward] = tmp;
				sumDelta += entry.NumWings[iReward];
				balance[iReward] = tmp + sumDelta;
			}
		}
	}

	public void OnDrawGizmos() {

	}
}
