// Stand-in for UnityEngine.PlayerPrefs: values kept in a text file (one "type<TAB>key<TAB>value" line each) under a settable folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static partial class PlayerPrefs
	{
		static string folder = Environment.GetEnvironmentVariable("FLIGHTGAME_PREFS")
			?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".flightgame");
		static Dictionary<string, object> values;

		public static string Folder { get { return folder; } set { folder = value; values = null; } }
		/// <summary>
		/// Unity keeps these values in the registry on Windows and in a plist on macOS rather than
		/// in one text file.
		/// </summary>
		static string FilePath { get { return Path.Combine(folder, "playerprefs.txt"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (values != null) return values;
				values = new Dictionary<string, object>();
				if (!File.Exists(FilePath)) return values;
				foreach (var line in File.ReadAllLines(FilePath))
				{
					var f = line.Split('\t');
					if (f.Length != 3) continue;
					string key = Unescape(f[1]), v = Unescape(f[2]);
					values[key] = f[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture) : f[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
				}
				return values;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c == '\\' && i + 1 < s.Length) { c = s[++i]; c = c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c; }
				sb.Append(c);
			}
			return sb.ToString();
		}

		static T Get<T>(string key, T defaultValue) { return Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue; }
		/// <summary>
		/// Every set rewrites the whole file through Save here, unlike Unity, which holds changes
		/// in memory until Save is called or the application quits.
		/// </summary>
		static void Set(string key, object value) { Values[key] = value; Save(); }

		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value ?? ""); }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }

		public static void Save()
		{
			var sb = new StringBuilder();
			foreach (var kv in Values)
			{
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string v = kv.Value is float fv ? fv.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(v)).Append('\n');
			}
			Directory.CreateDirectory(folder);
			string tmp = FilePath + ".tmp";
			File.WriteAllText(tmp, sb.ToString());
			File.Move(tmp, FilePath, true);
		}
	}
}
