using UnityEngine;

public abstract class ModMission : MonoBehaviour {

    // ===============================
    // Methods
    // ===============================
    public abstract void PrepareBeforeMission(Mission mission, Mission.MsObj mo);

    protected Transform CreateCustomMissionUI(GameObject prefabUI,
        PanelGame gamePanel = null)
    {
        //Panel of the game to store my UI
        if (gamePanel == null) {
            gamePanel = Useful.UseGamePanel;
        }
        //Instantiate and parent my mod UI
        GameObject gmo = (GameObject)Instantiate(prefabUI);
        Transform modUI = gmo.transform;
        modUI.parent = gamePanel.SubPanel.transform;
        modUI.localPosition = Vector3.zero;
        modUI.localScale = Vector3.one;
        return modUI;
    }
}
