// Stands in for the Unity engine: Time, Screen, Application, Debug, PlayerPrefs, JsonUtility, attributes, UnityEngine.Device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
	/// <summary>Frame times are set by PlayerLoop.Tick from the real clock; realtimeSinceStartup is read live.</summary>
	public static class Time
	{
		static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
		public static double realtimeSinceStartupAsDouble => clock.Elapsed.TotalSeconds;
	}

	/// <summary>1280×720 unless the host sets another size; the safe area is the whole screen unless set.</summary>
	public static class Screen
	{
		static Rect? safe;
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static Rect safeArea { get => safe ?? new Rect(0f, 0f, width, height); set => safe = value; }
	}

	public enum RuntimePlatform { WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public static class Application
	{
		static string Dir(string path) { Directory.CreateDirectory(path); return path; }
		/// <summary>The player runs as a Linux player unless the host says otherwise.</summary>
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static bool isEditor => false;
		/// <summary>$UNITY_PERSISTENT_DATA if set, else ~/.config/unity3d/Program (Unity's place on Linux).</summary>
		public static string persistentDataPath => Dir(Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA") is string p && p.Length > 0 ? p : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "Program"));
		public static string temporaryCachePath => Dir(Path.Combine(Path.GetTempPath(), "unity3d", "Program"));
		public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
		/// <summary>Ends the player loop: PlayerLoop.QuitRequested turns true.</summary>
		public static void Quit() { PlayerPrefs.Save(); PlayerLoop.QuitRequested = true; }
	}

	/// <summary>Writes to the standard error stream, leaving standard output to the host.</summary>
	public static class Debug
	{
		static void Write(string kind, object message) => Console.Error.WriteLine(kind + message);
		public static void Log(object message) => Write("", message);
		public static void LogWarning(object message) => Write("Warning: ", message);
		public static void LogError(object message) => Write("Error: ", message);
		public static void LogException(Exception exception) => Write("Exception: ", exception);
	}

	/// <summary>Kept in PlayerPrefs.json under Application.persistentDataPath, written on each change and on Save.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> prefs;
		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
		static Dictionary<string, JsonElement> Prefs
		{
			get
			{
				if (prefs != null) return prefs;
				try { prefs = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : null; } catch (Exception) { }
				return prefs ?? (prefs = new Dictionary<string, JsonElement>());
			}
		}
		static void Set(string key, object value) { Prefs[key] = JsonSerializer.SerializeToElement(value); Save(); }
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");
		public static int GetInt(string key, int defaultValue = 0) => Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0f) => Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
		public static string GetString(string key, string defaultValue = "") => Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
		public static void Save() { if (prefs != null) File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs)); }
		public static void DeleteAll() { Prefs.Clear(); Save(); }
	}

	/// <summary>Unity's JSON: public fields only (no properties), names as declared, FormerlySerializedAs names read too.</summary>
	public static class JsonUtility
	{
		static readonly JsonSerializerOptions options = new JsonSerializerOptions
		{
			IncludeFields = true,
			NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals,
			TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } }
		};
		static void FieldsOnly(JsonTypeInfo info)
		{
			if (info.Kind != JsonTypeInfoKind.Object) return;
			for (int i = info.Properties.Count - 1; i >= 0; i--)
				if (!(info.Properties[i].AttributeProvider is FieldInfo)) info.Properties.RemoveAt(i);
			foreach (FieldInfo f in info.Type.GetFields(BindingFlags.Public | BindingFlags.Instance))
				foreach (UnityEngine.Serialization.FormerlySerializedAsAttribute a in f.GetCustomAttributes<UnityEngine.Serialization.FormerlySerializedAsAttribute>())
				{
					JsonPropertyInfo p = info.CreateJsonPropertyInfo(f.FieldType, a.oldName);
					FieldInfo field = f;
					p.Set = (o, v) => field.SetValue(o, v);
					info.Properties.Add(p);
				}
		}
		public static string ToJson(object obj) => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), options);
		/// <summary>Malformed JSON throws ArgumentException, as Unity's does; empty text gives the default.</summary>
		public static T FromJson<T>(string json)
		{
			if (string.IsNullOrEmpty(json)) return default;
			try { return JsonSerializer.Deserialize<T>(json, options); }
			catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
		}
	}

	public class UnityException : Exception { public UnityException(string message) : base(message) { } }
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; } public string oldName { get; } }
}

namespace UnityEngine.Scripting
{
	[AttributeUsage(AttributeTargets.All, Inherited = false)] public sealed class PreserveAttribute : Attribute { }
}

namespace UnityEngine.Device
{
	/// <summary>Unity's device-simulator view of the screen; in a player it is the real screen.</summary>
	public static class Screen
	{
		public static int width => UnityEngine.Screen.width;
		public static int height => UnityEngine.Screen.height;
		public static Rect safeArea => UnityEngine.Screen.safeArea;
	}

	public static class Application
	{
		public static RuntimePlatform platform => UnityEngine.Application.platform;
	}
}
