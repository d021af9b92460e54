using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

// The start: builds the scene of a variant, starts it, then runs one command a line from stdin and prints the result.
public static class Program
{
	public static int Main(string[] args)
	{
		string variant = args.Length > 0 ? args[0].ToLowerInvariant() : "";
		if (variant != "tg" && variant != "gg")
		{
			Console.Error.WriteLine("usage: host tg|gg   (then commands on stdin: click, slide, stick, drag, hold, axis, key, tilt, run, show, state, quit)");
			return 2;
		}
		var runner = new Runner(variant);
		Console.WriteLine(runner.Execute("show"));
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			if (line.Trim() == "quit") break;
			if (line.Trim().Length == 0) continue;
			Console.WriteLine(runner.Execute(line));
		}
		return 0;
	}
}

// Runs the typed commands on a started scene, as a user acts on the screen or keyboard; the tests use it too.
public sealed class Runner
{
	public const float SettleSeconds = 0.5f;

	public UIManager Manager { get; }

	public Runner(string variant)
	{
		Manager = Scene.Build(variant);
		Engine.Run(1f);
	}

	public string Execute(string line)
	{
		string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0) return "";
		try
		{
			switch (w[0])
			{
				case "click":
					Find(Rest(w, 1, 0)).SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
					return Settle(Show);
				case "slide":
					Get<UISlider>(Rest(w, 1, 1)).sliderValue = Num(w[w.Length - 1]);
					return Settle(Show);
				case "stick":
					Stick(Get<AxJoystick>(Rest(w, 1, 2)), Num(w[w.Length - 2]), Num(w[w.Length - 1]));
					return Settle(State);
				case "drag":
					Drag(Find(Rest(w, 1, 2)), Num(w[w.Length - 2]), Num(w[w.Length - 1]));
					return Settle(State);
				case "hold":
					Hold(Find(Rest(w, 1, 1)), Num(w[w.Length - 1]));
					return Settle(State);
				case "axis":
					Input.SetAxis(Rest(w, 1, 1), Num(w[w.Length - 1]));
					return Settle(State);
				case "key":
					if (Enum.TryParse(w[1], true, out KeyCode key)) Input.PressKey(key);
					else Input.PressButton(w[1]);
					return Settle(State);
				case "tilt":
					Input.SetAcceleration(new Vector3(Num(w[1]), Num(w[2]), Num(w[3])));
					return Settle(State);
				case "run":
					Engine.Run(Num(w[1]));
					return State();
				case "show":
					return Show();
				case "state":
					return State();
				default:
					return "unknown command: " + w[0];
			}
		}
		catch (Exception e) when (e is CommandException || e is FormatException || e is IndexOutOfRangeException)
		{
			return "error: " + e.Message;
		}
	}

	sealed class CommandException : Exception { public CommandException(string m) : base(m) { } }

	// Runs a few frames so the messages the command started settle, then prints.
	static string Settle(Func<string> print)
	{
		Engine.Run(SettleSeconds);
		return print();
	}

	static string Round(float v) => (Math.Round(v) + 0.0).ToString(CultureInfo.InvariantCulture);

	static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);

	// The words from start, leaving `trailing` numbers at the end (names may hold spaces).
	static string Rest(string[] w, int start, int trailing)
	{
		if (w.Length - trailing <= start) throw new CommandException("missing name");
		return string.Join(" ", w, start, w.Length - trailing - start);
	}

	static void Stick(AxJoystick joystick, float x, float y)
	{
		joystick.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		joystick.CalculateAndSetThumbPos(x, y, true);
		if (x == 0f && y == 0f) joystick.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
	}

	// A press at the screen's centre, a move of DX, DY pixels (none: a tap) and a release on a drag area.
	static void Drag(GameObject area, float dx, float dy)
	{
		Input.SetMousePosition(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
		area.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		if (dx != 0f || dy != 0f) area.SendMessage("OnDrag", new Vector2(dx, dy), SendMessageOptions.DontRequireReceiver);
		area.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
	}

	// A press on a button held for SECONDS of game time, then released.
	static void Hold(GameObject button, float seconds)
	{
		button.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
		Engine.Run(seconds);
		button.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
	}

	// The active object of that name on the screen.
	public GameObject Find(string name)
	{
		GameObject found = Find(Manager.transform.parent, name);
		return found ?? throw new CommandException("nothing named '" + name + "' on the screen");
	}

	T Get<T>(string name) where T : Component
	{
		T c = Find(name).GetComponent<T>();
		return c ?? throw new CommandException("'" + name + "' is no " + typeof(T).Name);
	}

	static GameObject Find(Transform t, string name)
	{
		if (!t.gameObject.activeInHierarchy) return null;
		if (t.name == name) return t.gameObject;
		foreach (Transform c in t)
		{
			GameObject g = Find(c, name);
			if (g != null) return g;
		}
		return null;
	}

	// The texts of the active labels, the buttons, checkboxes and sliders, grouped by the menu or panel they belong to.
	public string Show()
	{
		var groups = new List<(string head, StringBuilder body, bool always)>();
		Collect(Manager.transform.parent, null, groups);
		var sb = new StringBuilder();
		foreach (var (head, body, always) in groups)
			if (body.Length > 0 || always) sb.Append("== ").AppendLine(head).Append(body);
		return sb.ToString().TrimEnd();
	}

	// Menus and button groups are shown even when empty; panels only when something on them is.
	static void Collect(Transform t, StringBuilder body, List<(string, StringBuilder, bool)> groups)
	{
		GameObject g = t.gameObject;
		if (!g.activeInHierarchy) return;
		MenuBase menu = g.GetComponent<MenuBase>();
		bool isGroup = g.GetComponent<ButtonsGroup>() != null;
		if (body == null || menu != null || isGroup)
			groups.Add((g.name, body = new StringBuilder(), isGroup || (menu != null && !(menu is PanelMenus) && !(menu is PanelGame))));

		UIButton button = g.GetComponent<UIButton>();
		UICheckbox checkbox = g.GetComponent<UICheckbox>();
		UISlider slider = g.GetComponent<UISlider>();
		UILabel label = g.GetComponent<UILabel>();
		if (checkbox != null) body.Append("  [").Append(checkbox.isChecked ? 'x' : ' ').Append("] ").AppendLine(g.name);
		else if (g.GetComponent<UIButtonMessage>() != null)
			body.Append("  <").Append(g.name).Append(button != null && !button.isEnabled ? " (disabled)" : "").AppendLine(">");
		if (slider != null) body.Append("  ").Append(g.name).Append(" = ").AppendLine(slider.sliderValue.ToString("F2", CultureInfo.InvariantCulture));
		if (label != null && label.enabled && label.text.Length > 0) body.Append("  ").AppendLine(label.text.Replace("\n", " / "));
		foreach (Transform c in t) Collect(c, body, groups);
	}

	// The current mission, the wings and the controlled craft's speed, altitude, heading and fuel.
	public string State()
	{
		MissionsManager mm = Manager.MissionsMng;
		Mission m = mm.CrtMission;
		var sb = new StringBuilder();
		sb.Append("mission ").Append(m.MissionCode).Append("  wings ").Append(mm.GetCrtNumW());
		Controllable c = m.CrtControllable;
		if (c != null && c.PhysSystem != null)
		{
			PhysSystem ps = c.PhysSystem;
			var ap = ps as AircraftPhysics;
			float altitude = ap != null ? ap.Altitude : ps.transform.position.y - Useful.UseOriginY;
			FuelSystem fuel = ps.GetComponent<FuelSystem>();
			sb.Append("\ncraft ").Append(c.name).Append("  speed ").Append(Round(ps.ForwardSpeed * 3.6f)).Append(" km/h  altitude ")
				.Append(Round(altitude)).Append(" m  heading ").Append(Round(ps.Heading))
				.Append("  fuel ").Append(fuel != null ? Round(fuel.CrtQuantityNormalized * 100f) + "%" : "-");
		}
		return sb.ToString();
	}
}
