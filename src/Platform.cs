using UnityEngine;

/// <summary>
/// The component the Unity scene holds. Awake builds the game (GameBootstrap2: ScreenHost and
/// GameMain); each Update hands keys and the pointer to GameMain, then runs its frame; each OnGUI
/// event paints through GameMain.Render (GuiPainter itself draws only on Repaint) and the overlays.
/// </summary>
public class Platform : MonoBehaviour
{
	public static Platform main;

	/// <summary>
	/// The root of the game's files under Resources.
	/// </summary>
	public static string res = "res";

	public static bool isPC = Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.LinuxPlayer;

	public static bool isWindowsPhone;

	public static bool isIpod;

	public static sbyte clientType;

	public static int FPS = 60;

	public static int numberQuit;

	private static bool pointerSwallowed;

	private static readonly KeyCode[] Keys = new KeyCode[]
	{
		KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.Return, KeyCode.KeypadEnter, KeyCode.F1, KeyCode.F2, KeyCode.Escape, KeyCode.Backspace
	};

	/// <summary>
	/// The phone key codes GameMain takes: arrows -1..-4, fire -5, soft keys -6/-7 (Escape is the
	/// right one, back), Backspace 8. Typed characters come through OnGUI as their own codes.
	/// </summary>
	private static readonly int[] KeyCodes = new int[] { -1, -2, -3, -4, -5, -5, -6, -7, -7, 8 };

	private readonly bool[] keyHeld = new bool[Keys.Length];

	private bool pointerDown;

	private int lastX;

	private int lastY;

	private GuiPainter painter;

	private void Awake()
	{
		Platform.main = this;
		Platform.isIpod = Application.platform == RuntimePlatform.IPhonePlayer && Mathf.Max(Screen.width, Screen.height) <= 1136;
		Platform.clientType = (sbyte)(Platform.isWindowsPhone ? 6 : ((Application.platform == RuntimePlatform.Android) ? 2 : ((Application.platform == RuntimePlatform.IPhonePlayer) ? 3 : 4)));
		ScaleGui.InitScale();
		new GameBootstrap2().LoadProvider();
		// The roster and the local profile exist from the start: the managers (the banner's
		// mover) read the local slot, and the login message fills the profile in.
		PlayerManager.Players = new Player[PlayerManager.MaxPlayers];
		PlayerManager.Players[BattleScene.LocalSlot] = Player.Current = new Player();
		GameMain.CreateManagers();
		this.painter = new GuiPainter();
	}

	private void Update()
	{
		GameMain game = GameMain.Instance;
		for (int i = 0; i < Keys.Length; i++)
		{
			bool held = Input.GetKey(Keys[i]);
			bool pressed = Input.GetKeyDown(Keys[i]);
			if (pressed)
			{
				game.OnKeyDown(KeyCodes[i]);
			}
			if (!held && (pressed || this.keyHeld[i]))
			{
				game.OnKeyUp(KeyCodes[i]);
			}
			this.keyHeld[i] = held;
		}
		bool down = Input.touchCount > 0 || Input.GetMouseButton(0);
		Vector2 p = (Input.touchCount > 0) ? Input.GetTouch(0).position : new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		int x = (int)p.x / GuiPainter.uiScale;
		int y = (int)((float)Screen.height - p.y) / GuiPainter.uiScale;
		game.SetPointer(x, y);
		if (Platform.pointerSwallowed)
		{
			Platform.pointerSwallowed = down;
		}
		else if (down && !this.pointerDown)
		{
			game.OnTouchDown(x, y);
		}
		else if (down && (x != this.lastX || y != this.lastY))
		{
			game.OnTouchMove(x, y);
		}
		else if (!down && this.pointerDown)
		{
			game.OnTouchDrag(x, y);
		}
		this.pointerDown = down && !Platform.pointerSwallowed;
		this.lastX = x;
		this.lastY = y;
		AppState.GetInstance().Update();
		game.RunFrame();
		GameUpdater.StartUpdateCheck();
	}

	private void OnGUI()
	{
		Event e = Event.current;
		if (e.type == EventType.KeyDown && e.character != '\0' && GUIUtility.keyboardControl == 0)
		{
			GameMain.Instance.OnKeyDown(e.character);
			GameMain.Instance.OnKeyUp(e.character);
		}
		if (e.type != EventType.Repaint && e.type != EventType.Layout && BellOverlay.HandleInput())
		{
			return;
		}
		ScaleGui.ApplyScale();
		GameMain.Instance.Render(this.painter);
		ScaleGui.RestoreMatrix();
		BellOverlay.Draw();
		ServerFormsClient.Draw();
		UpgradeState.Draw();
		RemoteContent.DrawLoadingScreen();
	}

	/// <summary>
	/// The pointer held now belongs to an overlay that just closed: the game sees neither its
	/// moves nor its release.
	/// </summary>
	public static void jgv()
	{
		Platform.pointerSwallowed = true;
	}

	public static void HideKeyboard()
	{
		KeyboardHelper.CloseKeyboard();
		if (TouchScreenKeyboard.Current != null)
		{
			TouchScreenKeyboard.Current.active = false;
		}
	}

	/// <summary>
	/// Called while a full-screen panel is up: the keyboard and the volume panel close.
	/// </summary>
	public static void HideOverlays()
	{
		Platform.HideKeyboard();
		VolumeOverlay.Dismiss();
	}

	/// <summary>
	/// Wipes the record store when it was written at another GUI scale or by another data version,
	/// since the stored images and tables depend on both, then marks the store as theirs.
	/// </summary>
	public void doClearRMS()
	{
		if (Storage.LoadInt("uiScale") != GuiPainter.uiScale || Storage.LoadInt(GameBootstrap2.DataVersion) != 1)
		{
			PlayerPrefs.DeleteAll();
			Storage.SaveInt("uiScale", GuiPainter.uiScale);
			Storage.SaveInt(GameBootstrap2.DataVersion, 1);
		}
	}

	public static void exit()
	{
		PlayerPrefs.Save();
		Application.Quit();
	}
}
