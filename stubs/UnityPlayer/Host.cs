// Stands in for the Unity player: puts the scene's start component (Platform) on a GameObject and runs
// the frames (Update, coroutines, then OnGUI with Layout, each queued input event, Repaint), fed by
// commands from a script file or standard input.
//   dotnet run --project stubs/UnityPlayer -- [--screen WxH] [script]
// Commands, one a line: frames N | click X Y | drag X1 Y1 X2 Y2 | key NAME | type TEXT | screen | quit
// (# starts a comment). Coordinates are screen pixels from the top left. At the end of input it quits.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

internal static class UnityPlayerHost
{
	private static readonly List<Event> queue = new List<Event>();

	private static readonly Stopwatch clock = Stopwatch.StartNew();

	private static long frameCount;

	private static int Main(string[] args)
	{
		string script = null;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--screen" && i + 1 < args.Length)
			{
				string[] size = args[++i].Split('x');
				Screen.width = int.Parse(size[0]);
				Screen.height = int.Parse(size[1]);
			}
			else
			{
				script = args[i];
			}
		}
		TextReader input = (script != null) ? new StreamReader(script) : Console.In;
		new GameObject("Platform").AddComponent<Platform>();
		Frame();
		string line;
		while (!PlayerLoop.QuitRequested && (line = input.ReadLine()) != null)
		{
			string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || w[0].StartsWith("#"))
			{
				continue;
			}
			try
			{
				if (!Run(w, line.Trim()))
				{
					break;
				}
			}
			catch (FormatException)
			{
				Console.Error.WriteLine("bad command: " + line);
			}
			catch (IndexOutOfRangeException)
			{
				Console.Error.WriteLine("bad command: " + line);
			}
		}
		if (!PlayerLoop.QuitRequested)
		{
			Application.Quit();
		}
		return 0;
	}

	private static bool Run(string[] w, string line)
	{
		switch (w[0])
		{
		case "frames":
			for (int n = int.Parse(w[1]); n > 0 && !PlayerLoop.QuitRequested; n--)
			{
				Frame();
			}
			return true;
		case "click":
			Pointer(EventType.MouseDown, float.Parse(w[1]), float.Parse(w[2]), true);
			Pointer(EventType.MouseUp, float.Parse(w[1]), float.Parse(w[2]), false);
			return true;
		case "drag":
		{
			float x1 = float.Parse(w[1]), y1 = float.Parse(w[2]), x2 = float.Parse(w[3]), y2 = float.Parse(w[4]);
			Pointer(EventType.MouseDown, x1, y1, true);
			for (int s = 1; s <= 8; s++)
			{
				Pointer(EventType.MouseDrag, x1 + (x2 - x1) * s / 8f, y1 + (y2 - y1) * s / 8f, true);
			}
			Pointer(EventType.MouseUp, x2, y2, false);
			return true;
		}
		case "key":
		{
			KeyCode key = (KeyCode)Enum.Parse(typeof(KeyCode), w[1], true);
			int k = (int)key;
			char c = (k == 32 || (k >= 48 && k <= 57) || (k >= 97 && k <= 122)) ? (char)k : '\0';
			Input.SetKey(key, true);
			queue.Add(Event.Key(key, c));
			Frame();
			Input.SetKey(key, false);
			Frame();
			return true;
		}
		case "type":
			foreach (char c in line.Substring(4).TrimStart())
			{
				queue.Add(Event.Key(KeyCode.None, c));
			}
			Frame();
			return true;
		case "screen":
			foreach (string text in PlayerLoop.DrawnTexts)
			{
				Console.WriteLine(text);
			}
			Console.WriteLine("screen: " + ((GameMain.CurrentScreen == null) ? "null" : GameMain.CurrentScreen.GetType().Name));
			return true;
		case "quit":
			return false;
		}
		Console.Error.WriteLine("unknown command: " + line);
		return true;
	}

	/// <summary>
	/// One frame with the mouse at (x, y), button held or not, and the matching GUI event.
	/// </summary>
	private static void Pointer(EventType type, float x, float y, bool pressed)
	{
		Input.SetMouse(x, y, pressed);
		queue.Add(Event.Mouse(type, x, y));
		Frame();
	}

	/// <summary>
	/// Frames are paced at 60 per second, as the player runs them, so timed screens behave.
	/// </summary>
	private static void Frame()
	{
		long due = frameCount++ * 1000L / 60L;
		long wait = due - clock.ElapsedMilliseconds;
		if (wait > 0)
		{
			System.Threading.Thread.Sleep((int)wait);
		}
		PlayerLoop.Tick();
		PlayerLoop.OnGUI(new Event { type = EventType.Layout });
		foreach (Event e in queue.ToArray())
		{
			PlayerLoop.OnGUI(e);
		}
		queue.Clear();
		PlayerLoop.OnGUI(new Event { type = EventType.Repaint });
	}
}
