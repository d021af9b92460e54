/*
 * Provides the shared base for tutorial missions. Setup stores the mission and game panel,
 * instantiates PrefabTutorial under the panel and initializes its Tutorial with this mod.
 * Subclasses call it before using those fields. OnDestroy removes the tutorial UI, and the two
 * Execute methods are empty hooks that subclasses override. UnlockAcquisition is a separate
 * serializable record of an unlockable item's id, cost, dependency and lock state.
 */
using UnityEngine;

[System.Serializable]
public sealed class UnlockAcquisition {
    /// <summary>
    /// Hidden in the Inspector, unlike the other fields, which are authored there.
    /// </summary>
    [HideInInspector] public LockState LockStatus;
    public string Description;
    public string UniqueId;
    public int Cost;
    public string DependOnId;
}

public class ModTraining : ModMission {
    // ===============================
    // Protected
    // ===============================
    protected Mission mission;
    protected Tutorial tutorial;
    protected PanelGame gamePanel;
    // ===============================
    // Public
    // ===============================
    public GameObject PrefabTutorial;
    /// <summary>
    /// Read through the mission each time, so it always reflects the current checkpoint.
    /// </summary>
    public Checkpoint CrtCheckpoint { get { return mission.FirstCrtCheckpoint; } }
    public int NumCheckpointsReached {
        get { return mission.MissionsMng.NumCheckpointsReached; }
    }

    // ===============================
    // Methods
    // ===============================
    public override void PrepareBeforeMission(Mission mission, Mission.MsObj mo)
    {
        //Store here the mission
        this.mission = mission;

        //Panel of the game to store my UI
        gamePanel = Useful.UseGamePanel;

        //Instantiate and parent my mod UI
        Transform modUI = CreateCustomMissionUI(PrefabTutorial, gamePanel);
        tutorial = modUI.GetComponent<Tutorial>();

        //Initialize tutorial
        tutorial.Init(this, gamePanel, mission.CrtControllable);
    }

    protected virtual void OnDestroy() {
        // The tutorial is null if setup never ran its base part, for example when a subclass
        // disabled itself first.
        if (tutorial != null) {
            Destroy(tutorial.gameObject);
            tutorial = null;
        }
    }

    public virtual void ExecuteButtonEvent(int idxBttnEvent) {}
    public virtual void ExecuteAnimationEvent(int idxAnimEvent) {}
}
