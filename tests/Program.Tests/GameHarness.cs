using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: TestCollectionOrderer("ByName", "Program.Tests")]
[assembly: TestCaseOrderer("ByName", "Program.Tests")]

/// <summary>
/// The tests share one running program, so they run one at a time in a fixed order: classes and
/// their tests by name.
/// </summary>
public sealed class ByName : ITestCollectionOrderer, ITestCaseOrderer
{
	public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
	{
		return collections.OrderBy(c => c.DisplayName, StringComparer.Ordinal);
	}

	public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> cases) where TTestCase : ITestCase
	{
		return cases.OrderBy(c => c.TestMethod.Method.Name, StringComparer.Ordinal);
	}
}

/// <summary>
/// A loopback peer for the tests, speaking the client's framing (one sbyte kind, a 4-byte
/// big-endian length, the payload). It records what the client sends and sends what a test pushes.
/// </summary>
public sealed class TestServer
{
	private readonly TcpListener listener;

	private NetworkStream stream;

	public readonly ConcurrentQueue<KeyValuePair<sbyte, byte[]>> Received = new ConcurrentQueue<KeyValuePair<sbyte, byte[]>>();

	/// <summary>
	/// Listens where the shipped server setting points the program.
	/// </summary>
	public TestServer()
	{
		ServerList.TryParse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "servers.txt")), out ServerList list);
		listener = new TcpListener(IPAddress.Loopback, list.Ports[0]);
		listener.Start();
		new Thread(Accept) { IsBackground = true }.Start();
	}

	private void Accept()
	{
		while (true)
		{
			TcpClient client = listener.AcceptTcpClient();
			NetworkStream s = client.GetStream();
			stream = s;
			try
			{
				byte[] head = new byte[5];
				while (ReadFully(s, head))
				{
					byte[] data = new byte[(head[1] << 24) | (head[2] << 16) | (head[3] << 8) | head[4]];
					if (!ReadFully(s, data))
					{
						break;
					}
					Received.Enqueue(new KeyValuePair<sbyte, byte[]>((sbyte)head[0], data));
				}
			}
			catch (IOException)
			{
			}
		}
	}

	private static bool ReadFully(NetworkStream s, byte[] buffer)
	{
		for (int n = 0; n < buffer.Length;)
		{
			int r = s.Read(buffer, n, buffer.Length - n);
			if (r <= 0)
			{
				return false;
			}
			n += r;
		}
		return true;
	}

	/// <summary>
	/// Fields: sbyte, byte, short, int, long, bool, string (2-byte length and UTF-8), byte[] raw.
	/// </summary>
	public void Push(int kind, params object[] fields)
	{
		MemoryStream body = new MemoryStream();
		foreach (object f in fields)
		{
			byte[] b;
			switch (f)
			{
			case sbyte v: b = new[] { (byte)v }; break;
			case byte v: b = new[] { v }; break;
			case short v: b = new[] { (byte)(v >> 8), (byte)v }; break;
			case int v: b = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(v)); break;
			case long v: b = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(v)); break;
			case bool v: b = new[] { (byte)(v ? 1 : 0) }; break;
			case string v:
				byte[] text = Encoding.UTF8.GetBytes(v);
				body.WriteByte((byte)(text.Length >> 8));
				body.WriteByte((byte)text.Length);
				b = text;
				break;
			default: b = (byte[])f; break;
			}
			body.Write(b, 0, b.Length);
		}
		byte[] payload = body.ToArray();
		byte[] frame = new byte[5 + payload.Length];
		frame[0] = (byte)kind;
		frame[1] = (byte)(payload.Length >> 24);
		frame[2] = (byte)(payload.Length >> 16);
		frame[3] = (byte)(payload.Length >> 8);
		frame[4] = (byte)payload.Length;
		payload.CopyTo(frame, 5);
		stream.Write(frame, 0, frame.Length);
	}
}

/// <summary>
/// The program as the player runs it: Platform on a GameObject, frames of Update and OnGUI, clicks
/// and typing at screen pixels (1280×720), with the shipped server setting, where the test server
/// listens.
/// </summary>
public static class Game
{
	public static TestServer Server;

	private static readonly List<UnityEngine.Event> queue = new List<UnityEngine.Event>();

	/// <summary>
	/// Starts the program once, on a fresh settings folder, with the web stand-in serving its
	/// update manifest and content where the shipped settings point, and runs it to the login
	/// screen, until the update check has shown its prompt.
	/// </summary>
	public static void Boot()
	{
		if (Server != null)
		{
			return;
		}
		Server = new TestServer();
		WebServer.Start(new Uri(GameInfo.UpdateUrl).Port, Path.Combine(AppContext.BaseDirectory, "site"));
		string data = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(data);
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA", data);
		new GameObject("Platform").AddComponent<Platform>();
		Until(() => GameMain.CurrentScreen is LoginScreen2 && GameMain.ActiveDialog != null, 3000);
	}

	/// <summary>
	/// Boots, then logs in as "tester" with the login-OK message answered by the test server.
	/// </summary>
	public static void LogIn()
	{
		Boot();
		if (AppState.GetInstance().pvt)
		{
			return;
		}
		GameMain.ClearDialog();
		FillLogin("tester", "matkhau1");
		Click(1009, 501);
		Expect(1);
		Server.Push(3, 1001, "tester", 5000, 20, 0, 0, (short)0, 0, 0, 0, (sbyte)1, (sbyte)0, (sbyte)0);
		Until(() => AppState.GetInstance().pvt, 300);
		Frames(2);
	}

	/// <summary>
	/// Fills the login form as the player does: clicks each field, erases what it holds by Backspace, types the text.
	/// </summary>
	public static void FillLogin(string user, string password)
	{
		LoginScreen2 form = LoginScreen2.GetInstance();
		foreach ((float y, ArtSprite field, string text) in new[] { (265f, form.UserNameInput, user), (344f, form.PasswordInput, password) })
		{
			Click(1009, y);
			for (int n = field.GetText().Length; n > 0; n--)
			{
				Key(KeyCode.Backspace);
			}
			Type(text);
		}
	}

	/// <summary>
	/// Logs in and joins the hub (R-98/0 for the own slot), with no dialog or menu open.
	/// </summary>
	public static void InHub()
	{
		LogIn();
		if (GameMain.CurrentScreen != GameMain.SplashScreen)
		{
			GameMain.ClearDialog();
			MainMenu.GetInstance().SwitchToMe();
			Receive(-98, (sbyte)0, (sbyte)0, 1001, "tester", (short)0, 0, (short)0, (short)0, (short)0, (short)0, (short)0, (short)0, (sbyte)0, (sbyte)0, (sbyte)0, -1, (sbyte)0, (short)300, (short)200);
			Assert.IsType<MainScene>(GameMain.CurrentScreen);
		}
		GameMain.ClearDialog();
		GameMain.Scene.Close();
		ChatPopup.Current = null;
		if (ChatPanel.IsChatEnabled)
		{
			ChatPanel.Close();
		}
		Toast.Clear();
		if (GameMain.Menu != null)
		{
			GameMain.Menu.CloseMenu();
			GameMain.Menu.isActive = false;
		}
		Frames(2);
	}

	/// <summary>
	/// In the hub: talks to NPC 2 and clicks the entry of its menu (Player.AddDefaultMenuItems) with the label.
	/// </summary>
	public static void HubMenu(string label)
	{
		Talk(2);
		Choose(label);
	}

	/// <summary>
	/// Logs out by the hub menu's "Đăng xuất" when logged in: the session ends and the login form shows.
	/// </summary>
	public static void LogOut()
	{
		Boot();
		if (AppState.GetInstance().pvt)
		{
			InHub();
			HubMenu("Đăng xuất");
		}
		GameMain.ClearDialog();
		GameMain.Scene.Close();
		Until(() => GameMain.CurrentScreen is LoginScreen2, 100);
		Frames(2);
	}

	public static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
		{
			Thread.Sleep(2);
			PlayerLoop.Tick();
			PlayerLoop.OnGUI(new UnityEngine.Event { type = EventType.Layout });
			foreach (UnityEngine.Event e in queue.ToArray())
			{
				PlayerLoop.OnGUI(e);
			}
			queue.Clear();
			PlayerLoop.OnGUI(new UnityEngine.Event { type = EventType.Repaint });
		}
	}

	/// <summary>
	/// Runs frames until the condition holds; fails after maxFrames.
	/// </summary>
	public static void Until(Func<bool> done, int maxFrames)
	{
		for (int i = 0; i < maxFrames && !done(); i++)
		{
			Frames(1);
		}
		Assert.True(done(), "timed out on " + (GameMain.CurrentScreen == null ? "null" : GameMain.CurrentScreen.GetType().Name));
	}

	public static void Click(float x, float y)
	{
		Pointer(EventType.MouseDown, x, y, true);
		Pointer(EventType.MouseUp, x, y, false);
	}

	/// <summary>
	/// Presses, moves in eight steps and releases, as the player stand-in's drag does.
	/// </summary>
	public static void Drag(float x1, float y1, float x2, float y2)
	{
		Pointer(EventType.MouseDown, x1, y1, true);
		for (int s = 1; s <= 8; s++)
		{
			Pointer(EventType.MouseDrag, x1 + (x2 - x1) * s / 8f, y1 + (y2 - y1) * s / 8f, true);
		}
		Pointer(EventType.MouseUp, x2, y2, false);
	}

	/// <summary>
	/// Clicks a dialog's or the screen's soft key where HudLayout draws it: at its own place when it has one, else
	/// left, centre or right on the bottom edge.
	/// </summary>
	public static void Press(MenuButton button)
	{
		if (button.PosX > 0 && button.PosY > 0)
		{
			Click((button.PosX + button.Width / 2) * GuiPainter.uiScale, (button.PosY + button.Height / 2) * GuiPainter.uiScale);
			return;
		}
		ButtonScreen dialog = GameMain.ActiveDialog;
		MenuButton left = dialog != null ? dialog.LeftButton : GameMain.CurrentScreen.LeftButton;
		MenuButton center = dialog != null ? dialog.CenterButton : GameMain.CurrentScreen.CenterButton;
		int x = button == left ? 39 : button == center ? GameMain.HalfWidth : GameMain.ScreenWidth - 39;
		Click(x * GuiPainter.uiScale, (GameMain.ScreenHeight - Screen2.ButtonHeight + 11) * GuiPainter.uiScale);
	}

	/// <summary>
	/// Clicks the open carousel's tile with the label where ItemCarousel.Draw puts it, once the row has settled.
	/// </summary>
	public static void Choose(string label)
	{
		ItemCarousel scene = GameMain.Scene;
		Until(() => scene.IsOpen && !scene.IsSettling(), 100);
		int i = 0;
		while (((MenuButton)scene.Items.GetAt(i)).Label != label)
		{
			i++;
		}
		ObjectList items = scene.Items;
		float y = (scene.BaseY + scene.ItemHeight / 2) * GuiPainter.uiScale;
		for (int n = 0; n < 5 && scene.StartX + (i + 1) * scene.ItemWidth - ItemCarousel.ScrollOffset > GameMain.ScreenWidth; n++)
		{
			// A tile past the right edge: drag the row left by a screen's width, then let it settle.
			Drag(GameMain.ScreenWidth * GuiPainter.uiScale - 10, y, 10, y);
			Frames(60);
		}
		Click((scene.StartX + i * scene.ItemWidth + scene.ItemWidth / 2 - ItemCarousel.ScrollOffset) * GuiPainter.uiScale, y);
		Until(() => !scene.IsOpen || scene.Items != items, 100);
		Frames(1);
	}

	/// <summary>
	/// In the hub: an NPC of the id stands where the player stands (R-98/10, then the player joins again and targets
	/// it); a click on the interact button talks to it (S-98/11) and the server answers (R-98/12, no options of its
	/// own), so the carousel shows the options the client adds for that NPC.
	/// </summary>
	public static void Talk(sbyte npc)
	{
		Player me = PlayerManager.GetSelectedObject();
		Receive(-98, (sbyte)10, (sbyte)1, npc, "Hướng dẫn", (short)me.PosX, (short)me.PosY, npc, (short)0, (short)0, (short)0, (short)0, (short)0);
		Receive(-98, (sbyte)0, (sbyte)Array.IndexOf(PlayerManager.Minions, me), me.Id, me.NameText, (short)0, 20, (short)0, (short)0, (short)0, (short)0, (short)0, (short)0, (sbyte)me.Mode, (sbyte)0, (sbyte)0, -1, (sbyte)0, (short)me.PosX, (short)me.PosY);
		ClearSent();
		Click(1205, 643);
		Assert.Equal(11, Expect(-98).ReadSByte());
		Receive(-98, (sbyte)12, npc, "Chào bạn", (sbyte)0);
	}

	/// <summary>
	/// Clicks row i of the open ActionMenu's list where it is drawn: in the lobby window's list (LobbyMenuView, 960x540
	/// units at scale 0.8) for the modes it shows, else at originY + i * RowHeight, shifted up by the scroll.
	/// </summary>
	public static void Row(int i)
	{
		ActionMenu menu = GameMain.Menu;
		if (LobbyMenuView.IsPanelAvailable(menu))
		{
			InterfaceRenderer.UpdateScale(0.8f);
			Rect list = InterfaceRenderer.ToScreenRect(new Rect(43f, 132f, 545f, 345f));
			Click(list.center.x, list.y + (i + 0.5f) * LobbyMenuView.GetRowHeight(menu) * GuiPainter.uiScale);
			return;
		}
		Until(() => menu.CurrentIndex == menu.TargetIndex, 100);
		Click((menu.originX + menu.ContentWidth / 2) * GuiPainter.uiScale, (menu.originY + i * menu.RowHeight - menu.ScrollOffset + menu.RowHeight / 2) * GuiPainter.uiScale);
		Frames(2);
	}

	private static void Pointer(EventType type, float x, float y, bool pressed)
	{
		Input.SetMouse(x, y, pressed);
		queue.Add(UnityEngine.Event.Mouse(type, x, y));
		Frames(1);
	}

	/// <summary>
	/// A key as the player presses it (Platform maps it to the game's key code; the focused GUI control gets its key event).
	/// </summary>
	public static void Key(KeyCode key)
	{
		Input.SetKey(key, true);
		queue.Add(UnityEngine.Event.Key(key, '\0'));
		Frames(1);
		Input.SetKey(key, false);
		Frames(2);
	}

	public static void Type(string text)
	{
		foreach (char c in text)
		{
			queue.Add(UnityEngine.Event.Key(KeyCode.None, c));
		}
		Frames(1);
	}

	/// <summary>
	/// Clears what the client has sent so far, so Expect sees only later messages; it first lets
	/// the messages still in flight on the loopback arrive.
	/// </summary>
	public static void ClearSent()
	{
		Thread.Sleep(50);
		while (Server.Received.TryDequeue(out _))
		{
		}
	}

	/// <summary>
	/// Runs frames until the client sends a message of the kind; returns its payload.
	/// </summary>
	public static ByteReader Expect(int kind, int maxFrames = 300)
	{
		for (int i = 0; i < maxFrames; i++)
		{
			while (Server.Received.TryDequeue(out KeyValuePair<sbyte, byte[]> m))
			{
				if (m.Key == (sbyte)kind)
				{
					return new ByteReader((sbyte[])(Array)m.Value);
				}
			}
			Frames(1);
		}
		throw new Xunit.Sdk.XunitException("the client sent no message of kind " + kind);
	}

	/// <summary>
	/// Pushes a server message and runs frames until the client has handled it.
	/// </summary>
	public static void Receive(int kind, params object[] fields)
	{
		Server.Push(kind, fields);
		Frames(20);
	}

	/// <summary>
	/// The texts drawn in the last frame.
	/// </summary>
	public static string Screen
	{
		get { return string.Join("\n", PlayerLoop.DrawnTexts); }
	}
}
