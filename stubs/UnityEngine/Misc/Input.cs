// Stand-in for UnityEngine.Input: axes, buttons, keys, mouse and accelerometer as the host sets them; "Down" states last one frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None = 0, Return = 13, Alpha0 = 48, KeypadEnter = 271 }

	public static partial class Input
	{
		static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		static readonly HashSet<string> buttonsDown = new HashSet<string>();
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; private set; }
		public static Vector3 acceleration { get; private set; } = new Vector3(0f, 0f, -1f);

		/// <summary>
		/// Unset axes read 0 here; Unity throws for an axis not defined in its input settings.
		/// </summary>
		public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }
		public static bool GetButtonDown(string buttonName) { return buttonsDown.Contains(buttonName); }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
		public static void PressButton(string buttonName) { buttonsDown.Add(buttonName); }
		public static void PressKey(KeyCode key) { keysDown.Add(key); }
		public static void SetMousePosition(Vector3 position) { mousePosition = position; }
		public static void SetAcceleration(Vector3 value) { acceleration = value; }

		internal static void EndFrame() { buttonsDown.Clear(); keysDown.Clear(); }
		internal static void Reset() { axes.Clear(); EndFrame(); }
	}
}
