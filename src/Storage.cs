using System;
using UnityEngine;

/// <summary>
/// The record store, kept in PlayerPrefs. A missing int reads as -1 and missing data as null; byte
/// data is stored as base64 text.
/// </summary>
public class Storage
{
	public static int LoadInt(string key)
	{
		return PlayerPrefs.GetInt(key, -1);
	}

	public static void SaveInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
	}

	public static string LoadString(string key)
	{
		return PlayerPrefs.GetString(key, null);
	}

	public static void SaveString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
	}

	public static sbyte[] LoadData(string key)
	{
		string text = PlayerPrefs.GetString(key, null);
		if (string.IsNullOrEmpty(text))
		{
			return null;
		}
		try
		{
			return SByteConversion.ToSBytes(Convert.FromBase64String(text));
		}
		catch (FormatException)
		{
			return null;
		}
	}

	public static void SaveData(string key, sbyte[] data)
	{
		if (data == null)
		{
			PlayerPrefs.SetString(key, string.Empty);
			return;
		}
		PlayerPrefs.SetString(key, Convert.ToBase64String(SByteConversion.ToBytes(data)));
	}
}
