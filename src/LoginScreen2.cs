using UnityEngine;

/// <summary>
/// The login screen. LoginScreen draws the form and takes its clicks and keys; this class holds
/// the fields and the login state, connects and sends the login (S1).
/// </summary>
public class LoginScreen2 : Screen2, IActionHandler
{
	public static LoginScreen2 instance;

	/// <summary>1: the account and password are saved at login (GameBootstrap.Refresh).</summary>
	public static int initialStage = 1;

	/// <summary>The name of the chosen server.</summary>
	public static string statusText;

	public static bool serverResponded;

	/// <summary>Seconds until the login is sent again, after the server's queue notice (R122).</summary>
	public static int retryCountdown;

	/// <summary>The game data (R-31/R-32/R-38 or their cached copies) is loaded: MainMenu "Căn cứ" and blocking dialogs wait for it.</summary>
	public static bool exitRequested => BattleScene.AllPlayersReady();

	public static bool spareEnabled;

	public static long currentTickMs;

	public static long lastTickMs;

	public static Texture2 RememberIcon;

	public ArtSprite UserNameInput;

	public ArtSprite PasswordInput;

	public bool hasSavedAccount;

	public LoginScreen2()
	{
		this.UserNameInput = new ArtSprite();
		this.PasswordInput = new ArtSprite();
		this.UserNameInput.SetText(GameUtil.LoadStringKey("ptdcUser") ?? string.Empty);
		this.PasswordInput.SetText(GameUtil.LoadStringKey("ptdcPass") ?? string.Empty);
	}

	public static LoginScreen2 GetInstance()
	{
		if (instance == null)
		{
			instance = new LoginScreen2();
		}
		return instance;
	}

	public static void LoadRememberIcon()
	{
		RememberIcon = GameMain.LoadImage("/gui/remember.png");
	}

	/// <summary>
	/// Connects to the chosen server unless connected or connecting already.
	/// </summary>
	public static void EnsureConnected()
	{
		MainMenu2.LoadServers();
		AppState.GetInstance().Connect(GameBootstrap2.ClientBuild, GameBootstrap2.ServerPort);
	}

	public override void SwitchToMe()
	{
		base.SwitchToMe();
		LoginScreen.ResetForm(false);
		EnsureConnected();
	}

	/// <summary>
	/// Sends S1 with the form's account and password; the message goes out once connected.
	/// </summary>
	public void TryLogin()
	{
		string user = this.UserNameInput.GetText().Trim();
		string pass = this.PasswordInput.GetText();
		retryCountdown = 0;
		if (user.Length == 0 || pass.Length == 0)
		{
			GameMain.ShowMessage("Vui lòng điền đầy đủ thông tin");
			return;
		}
		EnsureConnected();
		GameMain.ShowDialog(Strings.PleaseWait());
		ServerMessenger.GetInstance().SendLogin(user, pass, "3.8.1", 0);
	}

	/// <summary>
	/// Logged out: the session ends and the password is forgotten.
	/// </summary>
	public void EnterAltMode()
	{
		AppState.GetInstance().ResetSession();
		this.PasswordInput.SetText(string.Empty);
		this.hasSavedAccount = false;
	}

	public void ShowAccountMenu()
	{
		ObjectList list = new ObjectList();
		list.Add(new MenuButton("Đổi mật khẩu", this, 1, null));
		list.Add(new MenuButton("Đăng xuất", this, 2, null));
		GameMain.Scene.Initialize(list, 0);
	}

	public override void Update()
	{
		ServerListFetcher.Poll();
		// Logged in and the game data loaded: the lobby takes over.
		if (AppState.GetInstance().pvt && exitRequested)
		{
			GameMain.ClearDialog();
			MainMenu.GetInstance().SwitchToMe();
			return;
		}
		if (retryCountdown > 0)
		{
			currentTickMs = Clock.CurrentTimeMillis();
			if (currentTickMs - lastTickMs >= 1000)
			{
				lastTickMs = currentTickMs;
				if (--retryCountdown == 0)
				{
					this.TryLogin();
				}
			}
		}
	}

	public override void Draw(GuiPainter g)
	{
		LoginScreen.DrawScreen(g, false);
		if (retryCountdown > 0)
		{
			InterfaceRenderer.DrawLabel("Máy chủ đang đông, tự đăng nhập lại sau " + retryCountdown + " giây", new Rect(604f, 474f, 340f, 26f), 15, true, TextAnchor.MiddleLeft);
		}
	}

	public override void HandleInput()
	{
		if (GameMain.KeyPressed[13])
		{
			GameMain.ClearKeyState();
			GameMain.ShowExitPrompt();
			return;
		}
		LoginScreen.HandleClick(null, false);
	}

	public override void OnKeyDown(int key)
	{
		LoginScreen.HandleKey(false, key);
	}

	/// <summary>
	/// 1 change password, 2 log out, 1020 wipe the local data and quit, 10020 cancel.
	/// </summary>
	public void perform(int id, object data)
	{
		switch (id)
		{
		case 1:
			MainMenu.GetInstance().CreateNameDialog();
			break;
		case 2:
			FormatUtils.ResetSession();
			this.EnterAltMode();
			this.SwitchToMe();
			break;
		case 1020:
			PlayerPrefs.DeleteAll();
			if (System.IO.Directory.Exists(RemoteContent.CacheFolder))
			{
				System.IO.Directory.Delete(RemoteContent.CacheFolder, true);
			}
			GameBootstrap2.Instance.QuitGame();
			break;
		case 10020:
			GameMain.ClearDialog();
			break;
		}
	}
}
