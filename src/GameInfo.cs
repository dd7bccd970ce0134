using System;
using UnityEngine;

public static class GameInfo
{
	/// <summary>
	/// As const, these are copied into any assembly that uses them when it is built.
	/// </summary>
	public const int VersionCode = 389;

	public const string Version = "1.0.5";

	/// <summary>
	/// The update manifest's address, from the setting Resources/update (one line).
	/// </summary>
	public static string UpdateUrl { get { return ((TextAsset)AssetLoader.Load("update", typeof(TextAsset))).text.Trim(); } }

	public const string ExecutableName = "PhaoThuDaiChien.exe";
}
