/// <summary>
/// Only LogError produces output, passing its message to Unity's Debug.LogError; every other level
/// discards its message, and nothing here changes LogCount.
/// </summary>
public class Logger {
	public static int LogCount;
	public static void LogInfo(string message){
	}
	public static void LogWarning(string message){
	}
	public static void LogDebug(string message){
	}
	public static void LogTrace(string message){
	}
	public static void LogError(string message){
		UnityEngine.Debug.LogError(message);
	}
	public static void LogVerbose(string message){
	}
}
