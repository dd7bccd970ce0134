using UnityEngine;

/// <summary>
/// Server choice, and the download of the big images when the server's version differs. The list
/// ("name:host:port[:prio]", see ServerList) comes from the stored "ptdcServerListV1", else from
/// Resources/servers, and is fetched again from the link stored as "PTDCIPlink" when there is one.
/// </summary>
public class MainMenu2 : Screen2, IActionHandler
{
	public static string[] ServerNames;

	public static string[] ServerHosts;

	public static short[] ServerPorts;

	public static int SelectedServer;

	public static int HighlightIndex = -1;

	public static bool IsConnecting;

	public static bool IsInGame;

	/// <summary>True while the big images are being downloaded (R-60 sub 2 is accepted only then).</summary>
	public static bool IsLeaving;

	public static int LoadProgress;

	public static int PendingAction;

	public static int PendingCount;

	public static int ResetCounter;

	public static string SessionId;

	public string DataName;

	public MainMenu2()
	{
		LoadServers();
	}

	public static void LoadServers()
	{
		if (ServerNames != null)
		{
			return;
		}
		TextAsset asset = (TextAsset)AssetLoader.Load("servers", typeof(TextAsset));
		if (!ApplyList(Storage.LoadString("ptdcServerListV1")) && asset != null)
		{
			ApplyList(asset.text);
		}
		string link = GameUtil.LoadLink();
		if (!string.IsNullOrEmpty(link))
		{
			ServerListFetcher.RequestServerList(link, OnServerList);
		}
	}

	private static void OnServerList(string raw)
	{
		if (ApplyList(raw))
		{
			Storage.SaveString("ptdcServerListV1", raw);
		}
	}

	private static bool ApplyList(string raw)
	{
		ServerList list;
		if (!ServerList.TryParse(raw, out list))
		{
			return false;
		}
		ServerNames = list.Names;
		ServerHosts = list.Hosts;
		ServerPorts = list.Ports;
		LoginScreen.SelectServer(Mathf.Clamp(Storage.LoadInt("svselect"), 0, list.Names.Length - 1));
		return true;
	}

	private static Rect Row(int i)
	{
		return new Rect(330f, 150f + i * 46f, 300f, 40f);
	}

	public override void SwitchToMe()
	{
		base.SwitchToMe();
		HighlightIndex = SelectedServer;
	}

	public override void Update()
	{
		ServerListFetcher.Poll();
	}

	public override void Draw(GuiPainter g)
	{
		InterfaceRenderer.BeginFrame(g);
		InterfaceRenderer.DrawLoginBackground();
		InterfaceRenderer.DrawLabel("Chọn máy chủ", new Rect(330f, 90f, 300f, 44f), 27, true, TextAnchor.MiddleCenter);
		if (IsLeaving)
		{
			InterfaceRenderer.DrawLabel("Đang tải dữ liệu... " + LoadProgress + "%", Row(0), 20, false, TextAnchor.MiddleCenter);
			return;
		}
		for (int i = 0; ServerNames != null && i < ServerNames.Length && i < 8; i++)
		{
			InterfaceRenderer.DrawButtonLabel(ServerNames[i], Row(i), i == HighlightIndex);
		}
	}

	public override void HandleInput()
	{
		int count = (ServerNames == null || IsLeaving) ? 0 : Mathf.Min(ServerNames.Length, 8);
		if (count == 0)
		{
			return;
		}
		if (GameMain.KeyPressed[2] || GameMain.KeyPressed[8])
		{
			HighlightIndex = (HighlightIndex + (GameMain.KeyPressed[2] ? count - 1 : 1)) % count;
			GameMain.ClearKeyState();
		}
		if (GameMain.KeyPressed[5] && HighlightIndex >= 0)
		{
			GameMain.ClearKeyState();
			this.perform(0, HighlightIndex);
			return;
		}
		for (int i = 0; i < count; i++)
		{
			if (InterfaceRenderer.IsMouseOver(Row(i)))
			{
				InterfaceRenderer.ClearInput();
				this.perform(0, i);
				return;
			}
		}
	}

	/// <summary>
	/// Action 0 picks server (int)data and goes on to the login, which connects to it.
	/// </summary>
	public void perform(int id, object data)
	{
		if (id == 0)
		{
			LoginScreen.SelectServer((int)data);
			LoginScreen2.GetInstance().SwitchToMe();
		}
	}

	/// <summary>
	/// The big images are ready: on to the login.
	/// </summary>
	public void onEnter()
	{
		IsLeaving = false;
		GameMain.ClearDialog();
		LoginScreen2.GetInstance().SwitchToMe();
	}

	/// <summary>
	/// The server's big images differ from the stored ones: downloads them (S-60), showing progress.
	/// </summary>
	public void StartMenu()
	{
		IsLeaving = true;
		LoadProgress = PendingAction = ResetCounter = 0;
		this.SwitchToMe();
		ServerMessenger.GetInstance().SendRequestBigImage();
	}
}
