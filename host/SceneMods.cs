using System.Linq;
using UnityEngine;

// Mission mods and trainings (G5-G12): the mods' prefabs (PrefabType.Mod) and the missions whose data they read.
public static partial class Scene
{
	static Mission[] ModMissions(MissionsManager mng)
	{
		Transform t = mng.transform;
		int emergency = ModPrefab(mng, "EmergencyLanding", Obj("ModEmergencyLanding", null).AddComponent<ModEmergencyLanding>());

		Mission el = NewMission(t, "M-EMERG", "Engine Out", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "60"),
			NewReward("Stop within 400 m of the field", Mission.Reward.TypeCondition.Special1, "400", "40"));
		el.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 6; -1100 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.SetInFlight, "200"));
		el.MissionObjects.Add(MsObject(1, "Mod", emergency, "", Mission.MsTypeParam.ModMissionData, "0; 1"));
		Transform cps = Obj("M-EMERG", null).transform;
		((CheckpointTrigger)Cp(cps, mng.PrefabCheckpointTrigger, 1, null, new Vector3(0f, 0f, -600f))).Trigger = CheckpointTrigger.TriggerType.LandedAnywhere;
		Prefab("Missions/M-EMERG", cps.gameObject);

		// rings turning about the flight path; rings kept at the craft's height (down to their floor above the ground) until it lands
		int anim = ModPrefab(mng, "CheckpointsAnim", Obj("ModCheckpointsAnim", null).AddComponent<ModCheckpointsAnim>());
		var glideMod = Obj("ModCheckpointsGlide", null).AddComponent<ModCheckpointsGlide>();
		glideMod.StationaryLayers = LayerMask.GetMask(Useful.TerrainsLayerName, Useful.RunwayLayerName);
		int glide = ModPrefab(mng, "CheckpointsGlide", glideMod);
		Mission moving = NewMission(t, "M-ANIM", "Spinning Rings", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "50"));
		moving.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 300; -250 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.SetInFlight, "300"));
		Vector3 c = Glide(0f, 300f);
		moving.MissionObjects.Add(MsObject(1, "Mod", anim, "", Mission.MsTypeParam.ModMissionData,
			string.Format(System.Globalization.CultureInfo.InvariantCulture, "1; 90; 0; {0}; {1}; 90; 0; 0", c.y, c.z)));
		cps = Obj("M-ANIM", null).transform;
		Cp(cps, mng.PrefabCheckpointNormal, 2, Cp(cps, mng.PrefabCheckpointNormal, 1, null, c + new Vector3(6f, 0f, 0f)), Glide(0f, 600f));
		Prefab("Missions/M-ANIM", cps.gameObject);

		Mission glider = NewMission(t, "M-GLIDE", "Low Pass", LockState.Unlocked, null,
			NewReward("Complete the mission", Mission.Reward.TypeCondition.Complete_Mission, "", "50"));
		glider.MissionObjects.Add(MsObject(0, "Glider", 0, "0; 40; -1700 | 0; 0; 0", Mission.MsTypeParam.UserControlled, "0",
			Mission.MsTypeParam.SetInFlight, "250"));
		glider.MissionObjects.Add(MsObject(1, "Mod", glide, ""));
		cps = Obj("M-GLIDE", null).transform;
		Checkpoint ring = null;
		for (int i = 1; i <= 3; i++) ring = Cp(cps, mng.PrefabCheckpointNormal, i, ring, new Vector3(0f, 200f, i < 3 ? -1700f + 400f * i : 3000f));
		Prefab("Missions/M-GLIDE", cps.gameObject);

		return new[] { el, moving, glider };
	}

	// A mod's prefab registered in Resources and listed in the manager's prefabs; its index there.
	static int ModPrefab(MissionsManager mng, string name, ModMission mod)
	{
		Prefab("Mods/" + name, mod.gameObject);
		mng.Prefabs = Append(mng.Prefabs, new MissionsManager.PrefabData { Name = name, AssetName = "Mods/" + name, TypePrefab = MissionsManager.PrefabType.Mod });
		return mng.Prefabs.Length - 1;
	}
}
