// Stands in for the Unity engine: Object, GameObject, Component, MonoBehaviour, coroutines, Resources, assets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace UnityEngine
{
	[Flags] public enum HideFlags { None = 0, HideAndDontSave = 61 }

	public class Object
	{
		static int nextId;
		readonly int id = ++nextId;
		internal bool destroyed;
		public string name { get; set; }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() => id;
		/// <summary>
		/// The object is marked destroyed and its OnDestroyed hook runs at once, during this call,
		/// unlike Unity, which delays destruction until the end of the current frame.
		/// </summary>
		public static void Destroy(Object obj) { if (obj is null || obj.destroyed) return; obj.destroyed = true; obj.OnDestroyed(); }
		/// <summary>
		/// The delay t is ignored and the object is destroyed at once, unlike Unity, which waits t
		/// seconds first.
		/// </summary>
		public static void Destroy(Object obj, float t) => Destroy(obj);
		public static void DontDestroyOnLoad(Object target) { }
		internal virtual void OnDestroyed() { }
		static bool Dead(Object o) => o is null || o.destroyed;
		public static bool operator ==(Object a, Object b) { bool x = Dead(a), y = Dead(b); return x || y ? x && y : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) => !(a == b);
		public static implicit operator bool(Object o) => !Dead(o);
		public override bool Equals(object o) => o is Object u ? this == u : o is null && destroyed;
		public override int GetHashCode() => id;
	}

	public class GameObject : Object
	{
		readonly List<Component> components = new List<Component>();
		public GameObject(string name) { this.name = name; }
		/// <summary>Creates the component; a MonoBehaviour joins the player loop and gets Awake and OnEnable at once.</summary>
		public T AddComponent<T>() where T : Component
		{
			T c = (T)Activator.CreateInstance(typeof(T), true);
			c.gameObject = this; c.name = name; components.Add(c);
			if (c is MonoBehaviour b) PlayerLoop.Register(b);
			return c;
		}
		internal override void OnDestroyed() { foreach (Component c in components.ToArray()) Destroy(c); }
	}

	public class Component : Object
	{
		internal GameObject gameObject;
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }

	public class AsyncOperation : YieldInstruction
	{
		public virtual bool isDone { get; internal set; } = true;
	}

	/// <summary>A running coroutine: a stack of enumerators (nested ones on top) and what the top one waits for.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal MonoBehaviour owner; internal object wait; internal float waitUntil; internal bool done;
		internal Coroutine(MonoBehaviour owner, IEnumerator e) { this.owner = owner; stack.Push(e); }
		bool Waiting()
		{
			if (wait is Coroutine c) return !c.done;
			if (wait is AsyncOperation op) return !op.isDone;
			if (wait is WaitForSeconds) return Time.time < waitUntil;
			return false;
		}
		/// <summary>Runs the coroutine up to its next yield; returns false once it has ended.</summary>
		internal bool Step()
		{
			if (done) return false;
			if (Waiting()) return true;
			wait = null;
			while (stack.Count > 0)
			{
				IEnumerator top = stack.Peek();
				if (!top.MoveNext()) { stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested) { stack.Push(nested); continue; }
				wait = y;
				if (y is WaitForSeconds w) waitUntil = Time.time + w.seconds;
				if (Waiting()) return true;
				if (y is Coroutine || y is AsyncOperation) { wait = null; continue; }
				return true;
			}
			done = true;
			return false;
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool started;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine c = new Coroutine(this, routine);
			coroutines.Add(c);
			try { if (!c.Step()) coroutines.Remove(c); }
			catch (Exception e) { coroutines.Remove(c); c.done = true; Debug.LogException(e); }
			return c;
		}
		internal override void OnDestroyed() { foreach (Coroutine c in coroutines) c.done = true; coroutines.Clear(); PlayerLoop.Call(this, "OnDestroy"); }
	}

	public class TextAsset : Object
	{
		readonly byte[] data;
		internal TextAsset(byte[] bytes) { data = bytes; }
		public byte[] bytes => (byte[])data.Clone();
		public string text { get { string s = System.Text.Encoding.UTF8.GetString(data); return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s; } }
	}

	public class Font : Object { }

	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		/// <summary>
		/// A new Shader is returned for any name, so this never gives null, unlike Unity, which
		/// returns null when no shader has that name.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
		public static int PropertyToID(string name) { if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1; return id; }
		/// <summary>
		/// Always true in this stub, whatever the shader.
		/// </summary>
		public bool isSupported => true;
	}

	public class Material : Object
	{
		public Material(Shader shader) { name = shader?.name; }
		public Texture mainTexture { get; set; }
		/// <summary>
		/// Does nothing and always reports success.
		/// </summary>
		public bool SetPass(int pass) => true;
		public void SetVector(int id, Vector4 v) { }
	}

	public sealed class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public int[] triangles { get; set; } = new int[0];
		public void MarkDynamic() { }
		public void RecalculateBounds() { }
	}

	/// <summary>Assets under the Resources folder beside the program; lookups ignore case and the file extension, as Unity's do.</summary>
	public static class Resources
	{
		static Dictionary<string, List<string>> index;
		internal static readonly string[] ImageExts = { ".png", ".jpg", ".jpeg" };
		static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");
		internal static bool IsImage(string f) => Array.IndexOf(ImageExts, Path.GetExtension(f).ToLowerInvariant()) >= 0;
		static List<string> Find(string path)
		{
			if (index == null)
			{
				index = new Dictionary<string, List<string>>();
				if (Directory.Exists(Folder))
					foreach (string f in Directory.GetFiles(Folder, "*", SearchOption.AllDirectories))
					{
						string rel = Path.GetRelativePath(Folder, f).Replace('\\', '/');
						string key = Path.ChangeExtension(rel, null).ToLowerInvariant();
						if (!index.TryGetValue(key, out List<string> l)) index[key] = l = new List<string>();
						l.Add(f);
					}
			}
			return index.TryGetValue((path ?? "").Replace('\\', '/').Trim('/').ToLowerInvariant(), out List<string> r) ? r : null;
		}
		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path, Type type)
		{
			List<string> files = Find(path);
			string image = files?.Find(IsImage), other = files?.Find(f => !IsImage(f));
			string name = Path.GetFileName(path);
			if (type == typeof(Texture2D) || type == typeof(Texture))
				return image != null ? Texture2D.FromFile(image, name) : Texture2D.Placeholder(name);
			if (type == typeof(TextAsset)) return other != null ? new TextAsset(File.ReadAllBytes(other)) { name = name } : null;
			// A Font is returned whether or not any file exists at the path, and a Shader
			// likewise, unlike Unity, which returns null for a missing asset.
			if (type == typeof(Font)) return new Font { name = name };
			if (type == typeof(Shader)) return new Shader { name = path };
			if (files == null) return null;
			return image != null ? (Object)Texture2D.FromFile(image, name) : new TextAsset(File.ReadAllBytes(other)) { name = name };
		}
		/// <summary>
		/// Empty here, so nothing is released.
		/// </summary>
		public static void UnloadAsset(Object asset) { }
	}

	public sealed class AssetBundleCreateRequest : AsyncOperation { public AssetBundle assetBundle { get; internal set; } }

	/// <summary>The stand-in reads a bundle as a zip archive whose entries are named by asset path.</summary>
	public sealed class AssetBundle : Object
	{
		ZipArchive zip;
		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			AssetBundleCreateRequest r = new AssetBundleCreateRequest();
			// The archive is opened before this returns, so the request is already done when
			// handed back, unlike Unity, where loading continues in the background. An archive
			// that cannot be opened leaves assetBundle null.
			try { r.assetBundle = new AssetBundle { zip = ZipFile.OpenRead(path), name = Path.GetFileName(path) }; } catch (Exception) { }
			return r;
		}
		public T LoadAsset<T>(string name) where T : Object
		{
			string key = name.Replace('\\', '/').ToLowerInvariant();
			foreach (ZipArchiveEntry e in zip.Entries)
			{
				string n = e.FullName.ToLowerInvariant();
				if (n != key && Path.ChangeExtension(n, null) != key) continue;
				MemoryStream ms = new MemoryStream(); using (Stream s = e.Open()) s.CopyTo(ms);
				if (typeof(T) == typeof(TextAsset)) return new TextAsset(ms.ToArray()) { name = name } as T;
				Texture2D t = new Texture2D(2, 2) { name = name };
				return t.LoadImage(ms.ToArray()) ? t as T : null;
			}
			return null;
		}
	}
}
