// Small working replacement, written for this project, for the PlayerPrefsElite asset: arrays are kept as JSON
// in one UnityEngine.PlayerPrefs key; SetFloat also stores a checksum of the value, which VerifyFloat compares.
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using UnityEngine;

public static class PlayerPrefsElite
{
	public static void SetStringArray(string key, string[] value)
	{
		PlayerPrefs.SetString(key, JsonSerializer.Serialize(value ?? new string[0]));
	}

	public static string[] GetStringArray(string key)
	{
		return GetArray<string>(key);
	}

	public static void SetIntArray(string key, int[] value)
	{
		PlayerPrefs.SetString(key, JsonSerializer.Serialize(value ?? new int[0]));
	}

	public static int[] GetIntArray(string key)
	{
		return GetArray<int>(key);
	}

	public static void SetFloat(string key, float value)
	{
		PlayerPrefs.SetFloat(key, value);
		PlayerPrefs.SetString(key + "_check", Checksum(key, value));
	}

	public static bool VerifyFloat(string key)
	{
		return PlayerPrefs.HasKey(key) && PlayerPrefs.GetString(key + "_check", "") == Checksum(key, PlayerPrefs.GetFloat(key));
	}

	private static T[] GetArray<T>(string key)
	{
		string json = PlayerPrefs.GetString(key, "");
		if (string.IsNullOrEmpty(json)) return new T[0];
		try { return JsonSerializer.Deserialize<T[]>(json) ?? new T[0]; }
		catch (JsonException) { return new T[0]; }
	}

	private static string Checksum(string key, float value)
	{
		byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(key + "|" + value.ToString("R", CultureInfo.InvariantCulture)));
		return Convert.ToBase64String(hash);
	}
}
