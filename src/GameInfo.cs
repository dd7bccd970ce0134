using System;

public static class GameInfo
{
	/// <summary>
	/// As const, these are copied into any assembly that uses them when it is built.
	/// </summary>
	public const int VersionCode = 389;

	public const string Version = "1.0.5";

	public const string UpdateUrl = "https://updates.example/updateArmy3.json";

	public const string ExecutableName = "PhaoThuDaiChien.exe";
}
