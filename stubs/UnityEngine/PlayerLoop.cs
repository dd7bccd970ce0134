// Stands in for the Unity engine: the player loop that the host (stubs/UnityPlayer) drives.
//
// Host API (one frame: set input, Tick, then OnGUI with Layout, each input event, Repaint):
//   new GameObject(name).AddComponent<T>()   creates a behaviour; Awake and OnEnable run at once
//   PlayerLoop.Tick()                        Time advances by the real clock, the input set since the last frame becomes
//                                            current, then each live behaviour gets Start (once) and Update, its coroutines
//                                            step, and LateUpdate
//   PlayerLoop.OnGUI(Event e)                one OnGUI pass over the live behaviours with Event.current = e;
//                                            events: new Event { type = EventType.Layout / Repaint }, Event.Mouse(type, x, y),
//                                            Event.Key(keyCode, character); e.type is Used afterwards if a control took it
//   PlayerLoop.DrawnTexts                    texts given to GUI.Label/Button/TextField/TextArea/Window in the last Repaint pass
//   PlayerLoop.QuitRequested                 set by Application.Quit
//   Input.SetMouse / SetKey / SetScroll / SetTouches, TouchScreenKeyboard.Current   input of the coming frame
//   Screen.width / height / safeArea, Application.platform (LinuxPlayer by default)  settable
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class PlayerLoop
	{
		static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static float lastTick = -1f;
		public static readonly List<string> DrawnTexts = new List<string>();
		public static bool QuitRequested { get; set; }

		internal static void Register(MonoBehaviour b)
		{
			behaviours.Add(b);
			Call(b, "Awake");
			Call(b, "OnEnable");
		}

		internal static void Call(MonoBehaviour b, string method)
		{
			for (Type t = b.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m == null) continue;
				try { if (m.Invoke(b, null) is System.Collections.IEnumerator e) b.StartCoroutine(e); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
				return;
			}
		}

		static bool Live(MonoBehaviour b) => b;

		public static void Tick()
		{
			float now = Time.realtimeSinceStartup, dt = lastTick < 0f ? 0.02f : Math.Max(0f, now - lastTick);
			lastTick = now;
			Time.unscaledDeltaTime = dt; Time.unscaledTime += dt; Time.time += dt; Time.frameCount++;
			Input.BeginFrame();
			behaviours.RemoveAll(b => !b);
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (Live(b) && !b.started) { b.started = true; Call(b, "Start"); }
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (Live(b)) Call(b, "Update");
			foreach (MonoBehaviour b in behaviours.ToArray())
			{
				if (!Live(b)) continue;
				foreach (Coroutine c in b.coroutines.ToArray())
				{
					try { if (!c.Step()) b.coroutines.Remove(c); }
					catch (Exception e) { b.coroutines.Remove(c); c.done = true; Debug.LogException(e); }
				}
			}
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (Live(b)) Call(b, "LateUpdate");
		}

		public static void OnGUI(Event e)
		{
			if (e.type == EventType.Repaint) DrawnTexts.Clear();
			Event.current = e;
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (Live(b)) { GUI.BeginPass(); Call(b, "OnGUI"); }
			Event.current = null;
		}
	}
}
