// Stand-in for the community PlayerPrefsX script: arrays kept in PlayerPrefs as strings (numbers comma-separated, bytes as base64).
using System;
using System.Globalization;
using UnityEngine;

public static partial class PlayerPrefsX
{
	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

	public static void SetIntArray(string key, int[] values)
	{
		// Saved as comma-separated text here, while the community PlayerPrefsX packs arrays as
		// base64 bytes and returns a bool, so neither reads the other's data.
		PlayerPrefs.SetString(key, string.Join(",", Array.ConvertAll(values, v => v.ToString(Inv))));
	}

	public static int[] GetIntArray(string key)
	{
		string s = PlayerPrefs.GetString(key, "");
		return s.Length == 0 ? new int[0] : Array.ConvertAll(s.Split(','), p => int.Parse(p, Inv));
	}

	public static void SetFloatArray(string key, float[] values)
	{
		PlayerPrefs.SetString(key, string.Join(",", Array.ConvertAll(values, v => v.ToString("R", Inv))));
	}

	// A missing key gives defaultSize copies of defaultValue.
	public static float[] GetFloatArray(string key, float defaultValue, int defaultSize)
	{
		if (!PlayerPrefs.HasKey(key))
		{
			float[] d = new float[defaultSize];
			for (int i = 0; i < defaultSize; i++) d[i] = defaultValue;
			return d;
		}
		string s = PlayerPrefs.GetString(key, "");
		return s.Length == 0 ? new float[0] : Array.ConvertAll(s.Split(','), p => float.Parse(p, Inv));
	}

	public static void SetByteArray(string key, byte[] values)
	{
		PlayerPrefs.SetString(key, Convert.ToBase64String(values));
	}

	public static byte[] GetByteArray(string key)
	{
		return Convert.FromBase64String(PlayerPrefs.GetString(key, ""));
	}
}
