/*
 * Builds and switches the cockpit screens shown in the HUD for the current PhysSystem.
 * LinkToPhysSystem destroys any previous screens, picks the prefab list for aircraft, vehicle or
 * person, creates each under Pivot, plus the DMG screen named by an aircraft's Cockpit, and shows
 * the remembered screen. The selected index is kept per system kind in crtScreenIdx, through
 * CrtScreenIdx. A timed switch by screen type stores the previous index and sets timerSwitch, and
 * Update restores that index when the timer runs out.
 */
using UnityEngine;

//Controls screens that switch in the HUD - when you travel aboard aircraft or vehicles

public class HUDScreensDisplay : MonoBehaviour
{
    [Space(5)]
    public string[] AircraftScreensPrefabsNames;

    [Space(4)]
    public string[] VehicleScreensPrefabsNames;

    [Space(4)]
    public string[] PersonScreensPrefabsNames;

    [Space(5)]
    public Transform Pivot;
    [Space(5)]
    public UILabel ScreensLabel;

    private ScreenCockpit[] screens;
    private int numScreens;

    //switch between screens
    private int prevScreenIdx;
    private float timerSwitch;

    //status memory
    private int crtPhysSystemIdx;
    /// <summary>
    /// Slot 0 is aircraft, 1 vehicle, 2 person; kept across relinks so each kind returns to its
    /// last screen.
    /// </summary>
    private int[] crtScreenIdx = new int[3];

    private int CrtScreenIdx {
        get {
            return crtScreenIdx[crtPhysSystemIdx];
        }

        set {
           crtScreenIdx[crtPhysSystemIdx] = value;
        }
    } 
    
    public void LinkToPhysSystem(PhysSystem physSystem, PanelGame gamePanel) {
        // Old screens are destroyed first. A pending timed switch is undone here, before
        // crtPhysSystemIdx changes, so the old kind's slot keeps the screen chosen before that
        // switch.
        if (screens != null) {
            for (int i = 0; i < numScreens; i++) {
                if (screens[i] != null) {
                    DestroyObject(screens[i].gameObject);
                    screens[i] = null;
                }
            }
                        
            if (timerSwitch > 0) {
                timerSwitch = 0;
                CrtScreenIdx = prevScreenIdx;
            }
        }

        // With null, the old screens are gone and nothing is created.
        if (physSystem == null) {
            return;
        }

        string[] prefabNames;
        if (physSystem.TypeSystem == PhysTypeSystem.Aircraft) {
            crtPhysSystemIdx = 0;
            prefabNames = AircraftScreensPrefabsNames;
            // One slot more for the DMG screen.
            numScreens = prefabNames.Length + 1; //because of DMGScreen
        }
        else if (physSystem.TypeSystem == PhysTypeSystem.Vehicle) {
            crtPhysSystemIdx = 1;
            prefabNames = VehicleScreensPrefabsNames;
            numScreens = prefabNames.Length;
        }
        else {
            crtPhysSystemIdx = 2;
            prefabNames = PersonScreensPrefabsNames;
            numScreens = prefabNames.Length;
        }

        // The array is reused when the count matches.
        if (screens == null || screens.Length != numScreens) {
            screens = new ScreenCockpit[numScreens];
        }

        //create screens
        int i2 = 0;
        for ( ; i2 < prefabNames.Length; i2++) {
            screens[i2] = ScreenCockpit.CreateScreen(prefabNames[i2], Pivot, physSystem);
        }

        //add the DMGScreen if this is an aircraft
        if (i2 == numScreens-1) {
            Cockpit cockpit = physSystem.GetComponent<Cockpit>();
            screens[i2] = ScreenCockpit.CreateScreen(cockpit.UIScreenDMGPrefabName, Pivot, physSystem);
        }

        gamePanel.RefreshUIPanelsOpacity(Pivot); //don't wait for Update(), to make the action seems immediate - it's aesthetic
        // -1 keeps the stored index and only refreshes active states and the label.
        SwitchToScreen(-1); //show current screen
    }
    
    //don't switch now - when needed, the instant Update will set the screen
    public void PrepSwitchToScreen(int idx) {
        // Writes the aircraft slot directly, whatever kind is current, and cancels any timed
        // switch; SwitchToScreen is not called here.
        crtScreenIdx[0] = idx;
        timerSwitch = 0;
    } 
    
    //negative idx -> next screen
    private void SwitchToScreen(int idx) { 
        // An index past the end advances cyclically, so with 3 screens, 2 becomes 0; a negative
        // index keeps the current one.
        if (idx >= 0) {
            if (idx < numScreens) {
                CrtScreenIdx = idx;
            }
            else {
                CrtScreenIdx = (CrtScreenIdx + 1) % numScreens;
            }
        }

        for (int i = 0; i < numScreens; i++) {
            // Every slot must hold a screen here.
            screens[i].gameObject.SetActive(i == CrtScreenIdx);
        }

        // The label is 1-based, e.g. "1 / 3".
        ScreensLabel.text = string.Format("{0} / {1}", CrtScreenIdx + 1, numScreens);
    }

    //switch temporarily. if time = 0, switch until change
    public void SwitchToScreen<T>(float time=0) where T : ScreenCockpit {
        // Uses the first screen of type T. If it is already current nothing changes; otherwise
        // time > 0 also remembers the current index and starts the timer, while time 0 leaves any
        // running timer as it is.
        T screen;
        for (int i = 0; i < numScreens; i++) {
            screen = screens[i] as T;
            if (screen != null) {
                if (i != CrtScreenIdx) {
                    if (time > 0) {
                        timerSwitch = time;
                        prevScreenIdx = CrtScreenIdx;
                    }
                    SwitchToScreen(i);
                }
                            
                break;
            }
        }
    } 
    
    //return screen or null
    public T FindScreen<T>() where T : ScreenCockpit {
        for (int i = 0; i < numScreens; i++) {
            // Returns the first screen of type T, or null if none matches.
            if (screens[i] is T)
                return screens[i] as T;
        }
        return null;
    } 
      
    
    private void Update()
    {
        //update screen timer
        if (timerSwitch > 0) {
            timerSwitch -= Time.deltaTime;
            // When the timer crosses zero, the remembered index is restored.
            if (timerSwitch <= 0) {
                SwitchToScreen(prevScreenIdx);
            }
        }
    }

    private void OnSwitchToNextScreen() {
        // 255 takes the advance branch while there are at most 255 screens; zeroing the timer
        // keeps a pending timed switch from reverting this choice.
        SwitchToScreen(255);
        timerSwitch = 0;

        Useful.PlayClickButtonSound();
    }
}
