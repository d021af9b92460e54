/*
 * Builds the whole UI hierarchy in code under a new UI Root, for one of two variants. UITG and
 * UIGG both call UIBase<T> first. It creates the manager, ads, game panel, menus panel, shared
 * menus and messages. The variant then adds its own main menu and extra groups on top. Buttons and
 * checkboxes get a function name and a receiver, mostly the manager's game object. Menus and their
 * checkboxes are linked by hand after each group exists, since a group's StartCheckbox is only
 * known once Group has run. The missions menu type follows the type argument and gets one button
 * per qualifying mission.
 */
using UnityEngine;

// The UI of a variant: the UI manager, ads, the game panel and the menus panel with its button groups, menus,
// back button and messages. Menus and groups start inactive; each group's checkboxes are radio buttons.
public static partial class Scene
{
	/// <summary>
	/// Builds the variant with free flight and the aircraft viewer, on top of the shared base.
	/// </summary>
	static UIManagerTG UITG(MissionsManager missions)
	{
		// Must run first: MenusPanel, MainBttns and the manager's game object used as receiver all
		// come from the base.
		var m = UIBase<UIManagerTG>(missions);
		Transform p = m.MenusPanel.transform;
		GameObject r = m.gameObject;

		m.MainMenuTG = Menu<MenuMainTG>("MainMenu", p);
		m.MainMenuTG.FreeFlightBttn = Button("OnPlayFreeFlight", m.MainMenuTG.transform, r).GetComponent<UIButton>();
		m.MainMenuTG.FreeFlightLock = Obj("FreeFlightLock", m.MainMenuTG.FreeFlightBttn.transform);
		// The main menu has no checkbox of its own; it reuses the first checkbox of the main
		// group.
		m.MainMenuTG.MenuCheckbox = m.MainBttns.StartCheckbox;
		// The base creates MainBttns with a null related menu because the main menu type differs
		// per variant, so the link is made here.
		m.MainBttns.RelatedMenu = m.MainMenuTG;
		// Added to MainBttns after the base's checkboxes, as a plain button rather than a radio
		// checkbox.
		Button("OnAircraftViewer", m.MainBttns.transform, r);

		m.AircraftViewerMenu = Menu<MenuAircraft>("AircraftViewerMenu", p);
		GameObject viewer = m.AircraftViewerMenu.gameObject;
		m.AircraftViewerMenu.Buttons = new[] { Generic("OnLandingGear", viewer), Generic("OnDoors", viewer),   // the menu sets their functions
			Generic("OnInterior", viewer), Generic("OnLivery", viewer) };
		// The object name carries the aircraft while the function stays OnSelectAircraft, so
		// several select buttons could share one handler.
		ButtonGeneric select = Generic("OnSelectAircraft Glider", viewer, "OnSelectAircraft");
		m.AircraftViewerMenu.Data = new[] { new MenuAircraft.AircraftData { Name = "Glider", Description = "A light glider.", Button = select } };
		Viewer(m.AircraftViewerMenu, missions);
		// The group's first checkbox (OnActivateViewer) opens the viewer menu and becomes its
		// StartCheckbox; Settings is the second radio option.
		m.AircraftViewerBttns = Group("AircraftViewerBttns", p, "OnActivateViewer", m.AircraftViewerMenu, r, "OnActivateSettings");
		// Only valid after Group, which is where StartCheckbox is assigned.
		m.AircraftViewerMenu.MenuCheckbox = m.AircraftViewerBttns.StartCheckbox;
		Button("OnExitMission", m.AircraftViewerBttns.transform, r);

		m.FreeFlightMenu = Menu<MenuFreeFlight>("FreeFlightMenu", p);
		m.SelectFreeFlightBttns = Group("SelectFreeFlightBttns", p, "OnActivateFreeFlight", m.FreeFlightMenu, r);
		m.FreeFlightMenu.MenuCheckbox = m.SelectFreeFlightBttns.StartCheckbox;
		Button("OnStartFreeFlight", m.SelectFreeFlightBttns.transform, r);
		Button("OnExitMission", m.SelectFreeFlightBttns.transform, r);

		// An empty menu, used only as the target that the pause group's first checkbox opens.
		var pauseFF = Menu<MenuEmpty>("PauseFreeFlightMenu", p);
		m.PauseFreeFlightMenu = pauseFF;
		m.PauseFreeFlightBttns = Group("PauseFreeFlightBttns", p, "OnActivatePauseFreeFlight", pauseFF, r, "OnActivateSettings", "OnActivateControls");
		pauseFF.MenuCheckbox = m.PauseFreeFlightBttns.StartCheckbox;
		foreach (string f in new[] { "OnResume", "OnRestart", "OnGoToFreeFlight", "OnExitMission" })
			Button(f, m.PauseFreeFlightBttns.transform, r);

		m.MessageFreeFlight = Obj("MessageFreeFlight", p, false);
		Label("Text", m.MessageFreeFlight.transform, "FREE-FLIGHT IS LOCKED");
		Button("OnPlayFreeFlightAnyway", m.MessageFreeFlight.transform, r);
		Button("OnCloseMessage", m.MessageFreeFlight.transform, r);

		Blanks(m.MainMenuTG);
		Blanks(m.AircraftViewerMenu);
		return m;
	}

	/// <summary>
	/// The smaller variant: its own main menu plus a briefing checkbox in the shared main group.
	/// </summary>
	static UIManagerGG UIGG(MissionsManager missions)
	{
		var m = UIBase<UIManagerGG>(missions);
		m.MainMenuGG = Menu<MenuMainGG>("MainMenu", m.MenusPanel.transform);
		m.MainMenuGG.MenuCheckbox = m.MainBttns.StartCheckbox;
		m.MainBttns.RelatedMenu = m.MainMenuGG;
		Blanks(m.MainMenuGG);
		// The group's transform is passed as the last argument, as Group does, so this checkbox
		// joins the main group's radio set.
		m.BriefingMenu.MenuCheckboxes = new[] { Checkbox("OnActivateBriefing", m.MainBttns.transform, m.gameObject, m.MainBttns.transform) };
		return m;
	}

	// What both variants share.
	static T UIBase<T>(MissionsManager missions) where T : UIManager
	{
		// No parent, so the UI Root sits at the top of the scene hierarchy.
		GameObject rootGo = Obj("UI Root", null);
		var root = rootGo.AddComponent<UIRoot>();
		var m = Add<T>("UIManager", root.transform);
		GameObject r = m.gameObject;
		m.CrtVersion = "1.10";
		m.MissionsMng = missions;
		m.ImportantColor = new Color(1f, 0.65f, 0f, 1f);
		m.WarningColor = new Color(1f, 0.3f, 0.2f, 1f);
		m.AdsSystem = Add<AdsSystem>("AdsSystem", root.transform);
		// The game panel is built before the menus panel, with the manager's object as receiver
		// for its buttons.
		m.GamePanel = GamePanel(root, r);

		var menus = Add<PanelMenus>("PanelMenus", root.transform);
		menus.Root = root;
		m.MenusPanel = menus;
		Transform p = menus.transform;
		// The rewarded-ads button sends to the RewardedAds object itself, not to the manager.
		m.RewardedAds = Add<RewardedAds>("RewardedAds", p, false);
		m.RewardedAdBttn = Button("OnShowRewardedAd", m.RewardedAds.transform, m.RewardedAds.gameObject).GetComponent<UIButton>();

		// Find later looks these checkboxes up by these same strings, so renaming one here means
		// changing the matching Find call too.
		m.MainBttns = Group("MainBttns", p, "OnActivateMain", null, r, "OnActivateMissions", "OnActivateSettings",
			"OnActivateControls", "OnActivateCoins", "OnActivateInfo", "OnActivatePrivacyPolicy");
		m.SettingsMenu = Settings(p);
		m.ControlsMenu = Menu<MenuControls>("ControlsMenu", p);
		// Has to follow the main group and AdsSystem: Coins looks up OnActivateCoins and points
		// its ad buttons at AdsSystem.
		m.CoinsMenu = Coins(p, m);
		// The type argument picks the chart-style levels menu for UIManagerTG and the list-style
		// menu otherwise; the cast gives both branches one type.
		m.MissionsMenu = typeof(T) == typeof(UIManagerTG) ? (MenuBaseMissions)LevelsTG(p, missions, r) : MissionsGG(p, missions, r);
		m.MissionsMenu.MenuCheckbox = Find(m.MainBttns, "OnActivateMissions");
		m.BriefingMenu = Briefing(p);
		var info = Menu<MenuInfo>("InfoMenu", p);
		m.InfoMenu = info;
		var privacy = Menu<MenuPrivacyPolicy>("PrivacyPolicyMenu", p);
		privacy.MenuCheckbox = Find(m.MainBttns, "OnActivatePrivacyPolicy");
		m.PrivacyPolicyMenu = privacy;

		m.PauseMenu = Menu<MenuPauseMission>("PauseMenu", p);
		// Pause shows three progress rows, while the end-of-mission menu below shows five; both
		// always get three reward rows.
		PauseLabels(m.PauseMenu, 3);
		m.PauseBttns = Group("PauseBttns", p, "OnActivatePause", m.PauseMenu, r, "OnActivateSettings", "OnActivateControls");
		m.PauseMenu.MenuCheckbox = m.PauseBttns.StartCheckbox;
		foreach (string f in new[] { "OnResume", "OnRestart", "OnExitMission" })
			Button(f, m.PauseBttns.transform, r);

		var end = Menu<MenuEndMission>("EndMissionMenu", p);
		PauseLabels(end, 5);
		m.EndMissionMenu = end;
		m.EndMissionBttns = Group("EndMissionBttns", p, "OnActivateEndMission", end, r);
		end.MenuCheckbox = m.EndMissionBttns.StartCheckbox;
		foreach (string f in new[] { "OnRestart", "OnNextMission", "OnExitMission" })
			Button(f, m.EndMissionBttns.transform, r);

		m.BackBttn = Button("OnBackToMenu", p, r);
		m.BackLabelLarge = Label("BackLabelLarge", m.BackBttn.transform, "BACK");
		m.BackLabelSmall = Label("BackLabelSmall", m.BackBttn.transform);

		m.VersionUpdateInfo = Obj("VersionUpdateInfo", p, false);
		Label("Text", m.VersionUpdateInfo.transform, "THE GAME WAS UPDATED");
		Button("OnCloseMessage", m.VersionUpdateInfo.transform, r);
		m.MessageUnlock = Obj("MessageUnlock", p, false);
		m.MessageUnlockTitle = Label("Title", m.MessageUnlock.transform);
		m.MessageUnlockName = Label("Name", m.MessageUnlock.transform);
		m.MessageUnlockPrice = Label("Price", m.MessageUnlock.transform);
		Button("OnUnlockFFItem", m.MessageUnlock.transform, r);
		Button("OnCloseMessage", m.MessageUnlock.transform, r);
		m.MessageCantUnlock = Obj("MessageCantUnlock", p, false);
		m.MessageCantUnlockText = Label("Text", m.MessageCantUnlock.transform);
		Button("OnCloseMessage", m.MessageCantUnlock.transform, r);
		m.FadeScreen = Add<UISprite>("FadeScreen", p, false);

		Menus(m);
		// Covers only the shared menus; the variant menus get the same call in UITG and UIGG.
		foreach (MenuBase menu in new MenuBase[] { m.SettingsMenu, m.ControlsMenu, m.CoinsMenu, m.MissionsMenu, m.BriefingMenu, info, privacy, m.PauseMenu, end })
			Blanks(menu);
		return m;
	}

	// A generic button (label and sprites) on the menu it sends to.
	static ButtonGeneric Generic(string name, GameObject menu, string function = "")
	{
		// The name goes as a separate argument, so the object can be named differently from its
		// function.
		UIButtonMessage b = Button(function, menu.transform, menu, name);
		var g = b.gameObject.AddComponent<ButtonGeneric>();
		g.BttnMessage = b;
		Blanks(g);
		return g;
	}

	/// <summary>
	/// Built inactive via the false argument, matching the rule that menus start hidden.
	/// </summary>
	static T Menu<T>(string name, Transform parent) where T : MenuBase
	{
		return Add<T>(name, parent, false);
	}

	// A group of menu checkboxes (radio buttons), the first one opening the group's menu.
	static ButtonsGroup Group(string name, Transform parent, string start, MenuBase related, GameObject receiver, params string[] others)
	{
		var g = Add<ButtonsGroup>(name, parent, false);
		g.RelatedMenu = related;
		// Only the first checkbox is kept; callers assign it to the related menu's MenuCheckbox.
		g.StartCheckbox = Checkbox(start, g.transform, receiver, g.transform);
		// No reference is kept to the other checkboxes; they are reached later by name through
		// Find.
		foreach (string f in others) Checkbox(f, g.transform, receiver, g.transform);
		return g;
	}

	/// <summary>
	/// Transform.Find searches direct children by name; if nothing matches it returns null, and
	/// GetComponent then throws.
	/// </summary>
	static UICheckbox Find(ButtonsGroup group, string name)
	{
		return group.transform.Find(name).GetComponent<UICheckbox>();
	}

	/// <summary>
	/// Reward rows are fixed at three, while the progress row count comes from the caller (3 for
	/// pause, 5 for end).
	/// </summary>
	static void PauseLabels(MenuPauseMission menu, int progress)
	{
		Transform t = menu.transform;
		menu.RewardsDescrLabels = Labels("RewardDescr", t, 3);
		menu.RewardsValLabels = Labels("RewardVal", t, 3);
		menu.ProgressDescrLabels = Labels("ProgressDescr", t, progress);
		menu.ProgressValLabels = Labels("ProgressVal", t, progress);
	}

	// The briefing with its three scrolled lists, filled from item prefabs.
	static MenuBriefing Briefing(Transform parent)
	{
		var b = Menu<MenuBriefing>("BriefingMenu", parent);
		foreach (string list in new[] { "PlanPanel", "ReqPanel", "RewardsPanel" })
		{
			GameObject g = Obj(list, b.transform);
			g.AddComponent<UIPanel>();
			// Each list is assigned by reflection, so the strings must match public field names of
			// MenuBriefing exactly; otherwise GetField returns null and SetValue throws.
			typeof(MenuBriefing).GetField(list).SetValue(b, g.AddComponent<UIDraggablePanel>());
		}

		// The item templates are built with no parent, outside the menu, and their objects go to
		// Asset for the menu's prefab fields.
		var plan = Obj("ItemPlan", null).AddComponent<ItemPlanStep>();
		plan.Box = plan.gameObject.AddComponent<BoxCollider>();
		Blanks(plan);
		b.PrefabItemPlan = Asset(plan.gameObject);

		var req = Obj("ItemReq", null).AddComponent<ItemReqUnlock>();
		req.WingsCostLabel = Label("WingsCost", Obj("Cost", req.transform).transform);
		Blanks(req);
		b.PrefabItemReq = Asset(req.gameObject);

		var rew = Obj("ItemReward", null).AddComponent<ItemReward>();
		rew.Box = rew.gameObject.AddComponent<BoxCollider>();
		rew.WingsRewardLabel = Label("WingsReward", Obj("Wings", rew.transform).transform);
		Blanks(rew);
		b.PrefabItemRewards = Asset(rew.gameObject);
		return b;
	}

	static MenuSettings Settings(Transform parent)
	{
		var s = Menu<MenuSettings>("SettingsMenu", parent);
		s.HUDMaterial = new Material();
		s.HUDColors = new[] { Color.green, Color.white, new Color(1f, 0.92f, 0.016f, 1f), new Color(0f, 1f, 1f, 1f), Color.red };
		s.UIHUDGlasses = new[] { Add<UISprite>("HUDGlass", s.transform) };
		s.CamFlavoursPanel = Add<UIPanel>("CamFlavoursPanel", s.transform);
		// Four camera-flavour items are placed under the flavours panel.
		for (int i = 0; i < 4; i++) Blanks(Add<CamFlavourItem>("CamFlavour" + i, s.CamFlavoursPanel.transform));
		return s;
	}

	static MenuCoins Coins(Transform parent, UIManager m)
	{
		var c = Menu<MenuCoins>("CoinsMenu", parent);
		c.MenuCheckbox = Find(m.MainBttns, "OnActivateCoins");
		c.DevContainer = Obj("DevContainer", c.transform, false);
		c.NotEnoughFunds = Obj("NotEnoughFunds", c.transform, false);
		Label("Text", c.NotEnoughFunds.transform, "NOT ENOUGH WINGS");
		GameObject ads = m.AdsSystem.gameObject;
		// Both ad buttons send to the AdsSystem object, which UIBase creates before calling Coins.
		Button("OnWatchStaticAd", c.transform, ads);
		Button("OnWatchVideoAd", c.transform, ads);
		Button("OnShowRegularAds", c.transform, c.gameObject);
		m.AdsErrorLabel = Label("AdsError", c.transform);
		return c;
	}

	static MenuLevelsTG LevelsTG(Transform parent, MissionsManager missions, GameObject receiver)
	{
		var l = Menu<MenuLevelsTG>("MissionsMenu", parent);
		Transform t = l.transform;
		GameObject panel = Obj("ChartPanel", t);
		panel.AddComponent<UIPanel>();
		panel.AddComponent<UIDraggablePanel>();
		l.Chart = Obj("Chart", panel.transform);
		float x = 0f;
		foreach (Mission mission in missions.Missions)
		{
			// Missions with null UnlocksIds or no rewards get no chart button; the null check
			// comes first, so Rewards is not read in that case.
			if (mission.UnlocksIds == null || mission.Rewards.Length == 0) continue;
			UIButtonMessage b = Button("OnMissionSelect", l.Chart.transform, l.gameObject, "OnMissionSelect " + mission.MissionCode);
			// Buttons step along x by ChartXSpace: with a spacing of 100, the first three sit at
			// 0, 100 and 200.
			b.transform.localPosition = new Vector3(x, 0f, 0f);
			x += l.ChartXSpace;
			var level = b.gameObject.AddComponent<ButtonLevel>();
			level.Mission = mission;
			// Lock fills the level's cost label and wings fields through the out parameters and
			// returns the lock object.
			level.Lock = Lock(b.transform, out level.CostUnlockLabel, out level.WingsUnlock);
			Blanks(level);
		}
		l.StartLevelBttn = Button("OnStartMission", t, receiver).GetComponent<UIButton>();
		l.UnlockSkipLevelBttn = Button("OnUnlockSkipMission", t, receiver).GetComponent<UIButton>();
		l.RewardsDescrLabels = Labels("RewardDescr", t, 3);
		l.RewardsValLabels = Labels("RewardVal", t, 3);
		l.BlinkingHiglights = new[] { Obj("Blinking0", t, false), Obj("Blinking1", t, false) };
		l.HighlightSelected = Obj("HighlightSelected", t, false);
		l.UnlockArrow = Obj("UnlockArrow", t, false);
		l.GetWingsArrow = Obj("GetWingsArrow", t, false);
		l.PressToSelect = Obj("PressToSelect", t, false);
		l.CodeMissionFirstUnlock = "T-02";
		return l;
	}

	static MenuMissions MissionsGG(Transform parent, MissionsManager missions, GameObject receiver)
	{
		var l = Menu<MenuMissions>("MissionsMenu", parent);
		Transform t = l.transform;
		l.ParentMissionBttns = Obj("MissionButtons", t);
		float y = 0f;
		foreach (Mission mission in missions.Missions)
		{
			// Unlike the chart, only missions with no rewards are skipped.
			if (mission.Rewards.Length == 0) continue;
			UIButtonMessage b = Button("OnMissionSelect", l.ParentMissionBttns.transform, l.gameObject, "OnMissionSelect " + mission.MissionCode);
			b.transform.localPosition = new Vector3(0f, y, 0f);
			// A vertical list 80 units apart: 0, -80, -160 and so on.
			y -= 80f;
			var bm = b.gameObject.AddComponent<ButtonMission>();
			bm.Mission = mission;
			bm.Lock = Lock(b.transform, out bm.CostUnlockLabel, out bm.WingUnlock);
			Blanks(bm);
		}
		l.StartMissionBttn = Button("OnStartMission", t, receiver).GetComponent<UIButton>();
		// Unlike the chart version, no reference to the unlock/skip button is stored.
		Button("OnUnlockSkipMission", t, receiver);
		l.BarSelectedItems = new[] { Obj("BarSelected", t, false) };
		return l;
	}

	static PanelMainGame GamePanel(UIRoot root, GameObject receiver)
	{
		// Starts inactive and hangs directly under the UI Root, next to the menus panel.
		var g = Add<PanelMainGame>("PanelGame", root.transform, false);
		Transform t = g.transform;
		g.Root = root;
		g.OwnUIPanel = g.gameObject.AddComponent<UIPanel>();
		g.WarnDisplay = Add<WarningsDisplay>("WarningsDisplay", t);
		g.WarnDisplay.MessageLabels = Labels("Warning", g.WarnDisplay.transform, 2);
		g.WarnDisplay.FrameSprites = new[] { Add<UISprite>("Frame0", g.WarnDisplay.transform), Add<UISprite>("Frame1", g.WarnDisplay.transform) };
		Blanks(g.WarnDisplay);
		g.MarkDisplay = Add<MarkersDisplay>("MarkersDisplay", t);
		g.MsgDisplay = Add<MessageDisplay>("MessageDisplay", t);
		Blanks(g.MsgDisplay);
		g.PaningArea = Add<AxSimpleDrag>("OnPaning", t);
		// Set after Add so the drag area reports to the OnPaning callback.
		g.PaningArea.Receiver.CallbackFunction = "OnPaning";
		g.SubPanel = Obj("SubPanel", t);
		Button("OnPause", g.SubPanel.transform, receiver);
		g.EndContainer = Obj("EndContainer", t, false);
		g.FinishLabel = Label("FinishLabel", g.EndContainer.transform);
		// A second pause button sits in the end container, which starts hidden, so pause is
		// reachable from both states.
		Button("OnPause", g.EndContainer.transform, receiver);
		string[] modes = { "One", "Two", "Three" };
		g.ModeButtons = new PanelMainGame.ModeButton[3];
		for (int i = 0; i < 3; i++)
			g.ModeButtons[i] = new PanelMainGame.ModeButton { Checkbox = Checkbox("OnModeButton" + modes[i], t, g.gameObject, t), Label = Label("Mode" + modes[i], t) };
		GroundModules(g);
		Blanks(g);
		return g;
	}
}
