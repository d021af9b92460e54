using System;
using System.Reflection;
using UnityEngine;

// The scene of a variant, built in code as the game's scene and prefabs have it: each object built inactive,
// its fields filled, then activated, so Awake and OnEnable run as in a loaded scene.
public static partial class Scene
{
	public static UIManager Build(string variant)
	{
		bool tg = variant == "tg";
		Engine.Reset();
		prefabs = null;
		GameObject world = World();
		GameObject plane = Plane("MenuAircraft", new Vector3(0f, 1.8f, 0f), 0f);
		MissionsManager missions = Missions();
		if (!tg) GunshipMission(missions);
		MessagesMission(missions);
		UIManager ui = tg ? (UIManager)UITG(missions) : UIGG(missions);
		missions.UIMng = ui;
		missions.Cams = world.transform.Find("Main Camera").GetComponent<FollowCams>();
		missions.Cams.RepositionObjects.Add(missions.transform);   // the missions' checkpoints move with the world
		if (tg) FreeFlight((UIManagerTG)ui, world);
		MissionHud(ui.GamePanel, missions.Cams, world);
		if (!tg) GunshipPanel(ui.GamePanel);
		CockpitPanel(ui.GamePanel, missions.Cams, missions, tg);
		AI(ui, world, tg);
		CargoPanel(ui, world);
		ModsPanel(ui.GamePanel);

		world.SetActive(true);
		plane.SetActive(true);
		missions.gameObject.SetActive(true);
		ui.transform.parent.gameObject.SetActive(true);
		return ui;
	}

	static GameObject prefabs;

	// A prefab registered in Resources: kept under an inactive holder, so it never plays while the game
	// switches it on and off around Instantiate, as it does with its assets.
	public static GameObject Prefab(string path, GameObject g)
	{
		Resources.Register(path, Asset(g));
		return g;
	}

	// A prefab the scene references directly.
	public static GameObject Asset(GameObject g)
	{
		if (prefabs == null) prefabs = Obj("Prefabs", null);
		g.transform.SetParent(prefabs.transform, false);
		g.SetActive(true);
		return g;
	}

	// A new object under parent (a root starts inactive, to be activated once filled).
	public static GameObject Obj(string name, Transform parent, bool active = true)
	{
		var g = new GameObject(name);
		if (parent == null) g.SetActive(false);
		else g.transform.SetParent(parent, false);
		if (!active) g.SetActive(false);
		return g;
	}

	public static T Add<T>(string name, Transform parent, bool active = true) where T : Component
	{
		return Obj(name, parent, active).AddComponent<T>();
	}

	// Blank widgets for the UI fields a component only writes to: every null field of an NGUI widget type,
	// GameObject or Transform gets a child object of that name (under parent, if given) holding that component.
	public static void Blanks(Component c, Transform parent = null)
	{
		Transform under = parent ?? c.transform;
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
			Type t = f.FieldType;
			if (f.GetValue(c) is UnityEngine.Object o && o != null) continue;
			if (t == typeof(GameObject)) f.SetValue(c, Obj(f.Name, under));
			else if (t == typeof(Transform)) f.SetValue(c, Obj(f.Name, under).transform);
			else if (t == typeof(UILabel) || t == typeof(UISprite) || t == typeof(UIWidget) || t == typeof(UICheckbox) || t == typeof(UISlider)
				|| t == typeof(UIButton) || t == typeof(UIButtonMessage) || t == typeof(UIPanel))
				f.SetValue(c, Obj(f.Name, under).AddComponent(t));
		}
	}

	public static UILabel Label(string name, Transform parent, string text = "")
	{
		var l = Add<UILabel>(name, parent);
		l.text = text;
		return l;
	}

	public static UILabel[] Labels(string name, Transform parent, int count)
	{
		var a = new UILabel[count];
		for (int i = 0; i < count; i++) a[i] = Label(name + i, parent);
		return a;
	}

	// A checkbox named after the message it sends (an int: +-1 set by code, +-2 clicked), a radio button in its group.
	public static UICheckbox Checkbox(string function, Transform parent, GameObject receiver, Transform radioRoot = null)
	{
		var cb = Add<UICheckbox>(function, parent);
		cb.functionName = function;
		cb.eventReceiver = receiver;
		cb.radioButtonRoot = radioRoot;
		return cb;
	}

	// A button named after the message it sends to target.
	public static UIButtonMessage Button(string function, Transform parent, GameObject target, string name = null)
	{
		var g = Obj(name ?? function, parent);
		g.AddComponent<UIButton>();
		var b = g.AddComponent<UIButtonMessage>();
		b.functionName = function;
		b.target = target;
		return b;
	}
}
