/*
 * A checkpoint that, once its result is decided either way, sends a damage event of its DamageType
 * to the first non-Person physics system. The event is marked silent when the checkpoint is not
 * Visible. It also keeps a warning icon scaled with the checkpoint. Its after-message is read from
 * DamageMessage, split by Useful.SeparatorSemicolon.
 */
using System;
using UnityEngine;

public class CheckpointDamage : CheckpointNormal {
    private const float MessageTime = 40f;

    private const float WarningIconDefaultY = 5.3f;
    private const float WarningIconDefaultScale = 0.7f;

    [Space(5f)] public Damageable.DamageType DamageType;

    [TextArea(1, 3)] public string DamageMessage;

    public GameObject WarningIcon;


    public override bool IsSilent { get { return !Visible; } }
    public override Collected CheckCollected(PhysSystem[] physSystems, int layerMask) {
        var coll = base.CheckCollected(physSystems, layerMask);
        // This runs for both Yes and No, including later calls where the base returns the stored
        // result.
        if (coll != Collected.TBD) {
            for (int i = 0; i < physSystems.Length; i++) {
                var physSys = physSystems[i];
                if (physSys.TypeSystem == PhysTypeSystem.Person) continue;
                var damageable = physSys.GetComponent<Damageable>();
                if (damageable != null)
                    damageable.SendDamageEventMessage(DamageType, Damageable.DamageMsgParam.______,
                        IsSilent ? Damageable.DamageMsgParam._silent_ : Damageable.DamageMsgParam.______);
                // Only the first non-Person system receives the event.
                break;
            }
        }
        return coll;
    }

    public override void ChangeVisibility(bool trySetVisible) {
        base.ChangeVisibility(trySetVisible);
        // The icon shows only when it is being made visible and Visible is set.
        WarningIcon.SetActive(trySetVisible && Visible);
    }

    public override float GetMessageText(bool after, out string title, out string msg) {
        if (!after) return base.GetMessageText(after, out title, out msg);
        // Empty entries are dropped. One entry gives a title, a null message and the default 40. A
        // third entry is parsed as the time.
        var messages = DamageMessage.Split(Useful.SeparatorSemicolon, StringSplitOptions.RemoveEmptyEntries);
        if (messages.Length > 0) {
            title = messages[0];
            msg = messages.Length <= 1 ? null : messages[1];
            if (messages.Length > 2) return Useful.TryParseFloat(messages[2]);
            return MessageTime;
        }
        else {
            title = msg = null;
            return -1f;
        }
    }

    /// <summary>
    /// With no manager passed, the mission's manager is used and SetScale is told it runs at
    /// runtime. The object is named from the type and a two-digit id, e.g. id 7 gives CpDamage07.
    /// TypeCheckpoint is set to Normal.
    /// </summary>
    public static CheckpointDamage Create(int id, Vector3 position, Quaternion rotation, Checkpoint prevCheckpoint,
                                          Mission mission, float scale, MissionsManager manager = null) {
        var calledFromMission = manager == null;
        if (calledFromMission) manager = mission.MissionsMng;
        var prefab = manager.PrefabCheckpointDamage;
        var newCheckGO = (GameObject)Instantiate(prefab, position, rotation);
        newCheckGO.name = "Cp" + CheckType.Damage.ToString() + id.ToString("00");
        newCheckGO.transform.parent = mission.transform;
        var newCheck = newCheckGO.GetComponent<CheckpointDamage>();
        newCheck.Id = id;
        newCheck.TypeCheckpoint = CheckType.Normal;
        newCheck.Previous = prevCheckpoint;
        newCheck.SetScale(scale, calledFromMission);
        return newCheck;
    }

    public override void SetScale(float scale, bool atRuntime = false) {
        base.SetScale(scale, atRuntime);
        var iconTrans = WarningIcon.transform;
        iconTrans.localScale = Vector3.one * (WarningIconDefaultScale * scale);
        // The icon's height and size grow linearly, e.g. scale 2 puts it at y 10.6 with size 1.4.
        Useful.ChangeTransformLocalPos(iconTrans, Useful.ElemName.Y, WarningIconDefaultY * scale);
    }
}
