// Stand-in for UnityEngine.Application, Screen, Resources and Debug: host-settable values, a registry of named assets, log to stderr.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, WindowsWebPlayer = 5, WindowsEditor = 7, Android = 11 }

	public static partial class Application
	{
		public static bool isPlaying { get; set; } = true;
		// The device the game runs on: a desktop, unless FLIGHTGAME_PLATFORM names another (e.g. Android, a touch device).
		public static RuntimePlatform platform { get; set; } =
			Enum.TryParse(Environment.GetEnvironmentVariable("FLIGHTGAME_PLATFORM"), true, out RuntimePlatform p) ? p : RuntimePlatform.WindowsPlayer;
		public static int targetFrameRate { get; set; } = -1;

		public static void CaptureScreenshot(string filename, int superSize = 1)
		{
			int s = Math.Max(1, superSize);
			// Encodes a new texture sized to the screen times superSize, not the rendered frame
			// that Unity saves.
			File.WriteAllBytes(filename, new Texture2D(Screen.width * s, Screen.height * s, TextureFormat.RGB24, false).EncodeToPNG());
		}
	}

	public static partial class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
	}

	public static partial class Resources
	{
		static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public static void Register(string path, Object asset) { assets[path] = asset; }
		/// <summary>
		/// Returns only assets added through Register, and null otherwise; Unity loads from
		/// Resources folders.
		/// </summary>
		public static Object Load(string path) { return assets.TryGetValue(path, out Object o) ? o : null; }
		public static T Load<T>(string path) where T : Object { return Load(path) as T; }
		public static void UnloadUnusedAssets() { }
	}

	public static partial class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
	}
}
