/*
 * Runs the main menu as a lazily created singleton with three list levels: 0 shows RootMenuItems,
 * 1 the MenuItems entry of the chosen root row, 2 the match-mode list (slot 6) or the settings
 * list (slot 8). BuildMenuStrings fills these static tables and row indexes, and SetMenu turns a
 * level into RowCounts, a PopupMenu column and scroll bounds. HandleInput moves SelectedIndex and
 * HandleSelect acts on it, mostly by sending server requests or opening other screens. Buttons and
 * dialogs call back into perform with numeric action ids; Update eases the scroll and Draw paints
 * background, player panel and list.
 */
using System;

/// <summary>
/// Every MenuButton created here passes this screen as its handler, so its action id comes back
/// through perform.
/// </summary>
public class MainMenu : Screen2, IActionHandler
{
	public const sbyte MaxItems = 6;

	public const sbyte ChatRow = 2;

	public const sbyte IdleState = 0;

	public const sbyte ActiveState = 1;

	public const sbyte ThirdState = 2;

	public const sbyte FourthState = 3;

	public const sbyte FifthState = 4;

	public const sbyte SixthState = 5;

	public const sbyte ZeroLevel = 0;

	public const sbyte OneLevel = 1;

	public const sbyte TwoLevel = 2;

	public const sbyte ThreeLevel = 3;

	public const sbyte FourLevel = 4;

	public const sbyte FiveLevel = 5;

	public const sbyte ZeroTab = 0;

	public const sbyte OneTab = 1;

	public const sbyte TwoTab = 2;

	public const sbyte ThreeTab = 3;

	public const sbyte FourTab = 4;

	public const sbyte ZeroPage = 0;

	public const sbyte OnePage = 1;

	public const sbyte TwoPage = 2;

	public const sbyte TwoSlot = 2;

	public const sbyte ThreeSlot = 3;

	public const sbyte FourSlot = 4;

	public const sbyte ZeroRank = 0;

	public const sbyte OneRank = 1;

	public const sbyte TwoRank = 2;

	public const sbyte ModeOne = 1;

	public const sbyte ModeZero = 0;

	public const sbyte ModeOne2 = 1;

	public const sbyte ModeTwo = 2;

	public const sbyte ZeroView = 0;

	public const sbyte OneView = 1;

	public const sbyte TwoView = 2;

	public const sbyte ThreeView = 3;

	public const sbyte FourView = 4;

	public static string EventTitle = "SỰ KIỆN";

	public static string WapHost = "mobile.example";

	/// <summary>
	/// Root row positions that double as MenuItems slots; BuildMenuStrings sets them to 0..5 in
	/// both its modes, so root row 0 maps to MenuItems[0], row 1 to MenuItems[1], and so on.
	/// </summary>
	public static sbyte BattleMenuIndex;

	public static sbyte BaseMenuIndex;

	public static sbyte TeamMenuIndex;

	public static sbyte ExtraMenuIndex;

	public static sbyte ForumMenuIndex;

	public static sbyte ShopMenuIndex;

	public static sbyte ProfileMenuIndex;

	public static sbyte LogoutMenuIndex;

	/// <summary>
	/// Opened by action 1005, after which the app exits.
	/// </summary>
	public static string EventUrl;

	/// <summary>
	/// Highlighted row on the current level; HandleInput wraps it at both ends and copies it into
	/// MenuList.SelectedRows[CurrentMenu].
	/// </summary>
	public int SelectedIndex;

	private int headerY;

	private int panelHeight;

	/// <summary>
	/// Nine slots: the submenu lists sit at the four menu index positions (0..3 after
	/// BuildMenuStrings), slot 6 holds the match-mode list and slot 8 the settings list;
	/// BuildMenuStrings fills no other slot.
	/// </summary>
	public static string[][] MenuItems = new string[9][];

	public static Texture2 StoneIcon;

	public static Texture2 KillIcon;

	public static Texture2 KillAssistIcon;

	public static Texture2 AvengerIcon;

	public static Texture2 ItemIcon;

	public PopupMenu MenuList = new PopupMenu();

	/// <summary>
	/// List level set by SetMenu (0, 1 or 2); HandleSelect also has a branch for level 3.
	/// </summary>
	public int CurrentMenu;

	/// <summary>
	/// Root row whose submenu is open. SetMenu reads this static value, not its subMenu argument,
	/// to choose the level 2 list, so an earlier level 1 call must have set it.
	/// </summary>
	public static int CurrentSubMenu;

	public static int PreviousSubMenu;

	public static bool PendingJoin;

	/// <summary>
	/// Starts with one empty row, so the constructor's SetMenu(0, 0) has a one-row list until
	/// BuildMenuStrings installs the five root labels.
	/// </summary>
	public static string[] RootMenuItems = new string[]
	{
		string.Empty
	};

	public static string CachedAccount;

	public static ObjectList ScrollbarState = new ObjectList("menuScroll");

	public static string CachedToken;

	/// <summary>
	/// One entry per row of the shown column, each set to half the screen width; its Length is the
	/// row count used by wrap-around, ScrollToRow, ScrollLimit2 and UpdateListLayout.
	/// </summary>
	public static int[] RowCounts;

	private MenuButton backButton;

	private MenuButton exitButton;

	/// <summary>
	/// 32 on touch devices and 20 otherwise, set in the constructor.
	/// </summary>
	private int rowHeight;

	private int listY;

	/// <summary>
	/// Rows that fit the list area, computed by UpdateListLayout and never more than
	/// RowCounts.Length.
	/// </summary>
	private int visibleRows;

	public static MainMenu Instance;

	public static int QueueCount;

	/// <summary>
	/// Set before a training request; SwitchToMe and EnterMode clear it.
	/// </summary>
	public static bool RedirectPending;

	public static bool WaitingForServer = false;

	/// <summary>
	/// ScrollToRow sets this target; UpdateScroll eases ScrollPosition2 toward it through
	/// ScrollVelocity2 and ScrollDelta2, and SetMenu stores the list's overflow in ScrollLimit2.
	/// </summary>
	public int ScrollTarget;

	public int ScrollPosition2;

	public int ScrollVelocity2;

	public int ScrollDelta2;

	public int ScrollLimit2;

	public int ScrollOffset;

	/// <summary>
	/// Old, new and confirmed password, filled in that order by actions 1007, 1008 and 1011.
	/// </summary>
	private string[] passwordInputs = new string[3];

	/// <summary>
	/// Prompt texts for the three steps; action 1007 reloads them from Strings.
	/// </summary>
	private string[] passwordPrompts = new string[]
	{
		Strings.PromptOldPassword(),
		Strings.PromptNewPassword(),
		Strings.PromptConfirmPassword()
	};

	private int scrollMargin;

	public MainMenu()
	{
		Screen2.ScreenWidth = GameMain.ScreenWidth;
		Screen2.ScreenHeight = GameMain.ScreenHeight;
		this.CurrentMenu = 0;
		MainMenu.CurrentSubMenu = 0;
		MainMenu.PreviousSubMenu = 0;
		this.SetMenu(this.CurrentMenu, MainMenu.CurrentSubMenu);
		this.CreateButtons();
		this.IsPressed = true;
		// This height feeds every layout and scroll calculation below.
		if (GameMain.IsTouchDevice)
		{
			this.rowHeight = 32;
		}
		else
		{
			this.rowHeight = 20;
		}
		// At the low or lowest clock level the forum submenu keeps only its first entry, and
		// HandleSelect then ignores rows past 0 there; a later BuildMenuStrings call puts back the
		// two-entry list.
		if (Clock.CurrentLevel == Clock.LevelLow || Clock.CurrentLevel == Clock.LevelLowest)
		{
			MainMenu.MenuItems[(int)MainMenu.ForumMenuIndex] = new string[]
			{
				"Diễn đàn"
			};
		}
		else
		{
			MainMenu.MenuItems[(int)MainMenu.ForumMenuIndex] = new string[]
			{
				"Diễn đàn",
				Strings.LabelSettings()
			};
		}
	}

	public static void LoadStoneIcon()
	{
		MainMenu.StoneIcon = GameMain.LoadImage("/gui/stone.png");
	}

	/// <summary>
	/// Each icon loads only while its field is null, so the call made on every SwitchToMe reuses
	/// loaded images; ReleaseKillIcons clears three of them but leaves ItemIcon loaded.
	/// </summary>
	public static void LoadKillIcons()
	{
		if (MainMenu.KillIcon == null)
		{
			MainMenu.KillIcon = GameMain.LoadImage("/kd.png");
		}
		if (MainMenu.KillAssistIcon == null)
		{
			MainMenu.KillAssistIcon = GameMain.LoadImage("/kda.png");
		}
		if (MainMenu.AvengerIcon == null)
		{
			MainMenu.AvengerIcon = GameMain.LoadImage("/gui/avenger.png");
		}
		if (MainMenu.ItemIcon == null)
		{
			MainMenu.ItemIcon = GameMain.LoadImage("/item/2.png");
		}
	}

	public void ReleaseKillIcons()
	{
		MainMenu.KillIcon = null;
		MainMenu.KillAssistIcon = null;
		MainMenu.AvengerIcon = null;
	}

	/// <summary>
	/// Modes 0 and 1 set the same indexes and root labels; any other mode leaves both as they were
	/// but still rebuilds the submenu, match-mode and settings lists. The sound flag is also
	/// reloaded from the stored "dissound" value.
	/// </summary>
	public static void BuildMenuStrings(int mode)
	{
		if (mode == 0)
		{
			MainMenu.BattleMenuIndex = 0;
			MainMenu.BaseMenuIndex = 1;
			MainMenu.TeamMenuIndex = 2;
			MainMenu.ForumMenuIndex = 3;
			MainMenu.ProfileMenuIndex = 4;
			MainMenu.LogoutMenuIndex = 5;
			MainMenu.RootMenuItems = new string[]
			{
				Strings.MenuPlay(),
				Strings.MenuShop(),
				Strings.MenuSocial(),
				Strings.MenuMore(),
				Strings.MenuAccount()
			};
			GameUtil.Log("menuString !=null");
		}
		if (mode == 1)
		{
			MainMenu.BattleMenuIndex = 0;
			MainMenu.BaseMenuIndex = 1;
			MainMenu.TeamMenuIndex = 2;
			MainMenu.ForumMenuIndex = 3;
			MainMenu.ProfileMenuIndex = 4;
			MainMenu.LogoutMenuIndex = 5;
			MainMenu.RootMenuItems = new string[]
			{
				Strings.MenuPlay(),
				Strings.MenuShop(),
				Strings.MenuSocial(),
				Strings.MenuMore(),
				Strings.MenuAccount()
			};
		}
		MainMenu.MenuItems[(int)MainMenu.BattleMenuIndex] = new string[]
		{
			"Chiến đấu",
			"Căn cứ",
			Strings.LabelResetAll(),
			Strings.LabelMail(),
			"Ghép ngọc",
			Strings.LabelTraining()
		};
		MainMenu.MenuItems[(int)MainMenu.TeamMenuIndex] = new string[]
		{
			Strings.LabelFriends(),
			Strings.LabelClan(),
			Strings.LabelRanking(),
			"Biệt đội",
			"Thành tích"
		};
		// Always two entries here, replacing the one-entry list the constructor may have set.
		MainMenu.MenuItems[(int)MainMenu.ForumMenuIndex] = new string[]
		{
			"Diễn đàn",
			Strings.LabelSettings()
		};
		MainMenu.MenuItems[(int)MainMenu.BaseMenuIndex] = new string[]
		{
			Strings.LabelShop(),
			Strings.LabelEquipShop()
		};
		MainMenu.MenuItems[6] = new string[]
		{
			Strings.LabelFindRoom(),
			"1 VS 1",
			"2 VS 2",
			"3 VS 3",
			"4 VS 4"
		};
		Clock.SoundDisabled = (Storage.LoadInt("dissound") == 1);
		// The graphics label takes entry 0 of GraphicsLevels while the background renderer is
		// enabled and entry 1 when it is disabled; the sound row shows its first word while sound
		// is on and the second while it is off.
		MainMenu.MenuItems[8] = new string[]
		{
			"Đồ họa: " + Strings.GraphicsLevels()[(!BackgroundRenderer.IsDisabled) ? 0 : 1],
			((!Clock.SoundDisabled) ? "Tắt" : "Bật") + " âm thanh"
		};
	}

	/// <summary>
	/// Any exception from opening the URL is swallowed, so a failure leaves the menu as it was.
	/// </summary>
	public void OpenForumUrl()
	{
		try
		{
			GameBootstrap2.Instance.OpenPlatformUrl("https://forum.example/");
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// Moves X by one step of Y per call and turns it downward once X passes 5, upward once |X|
	/// passes limit while moving down. With limit 10, starting at X 0 and Y -1, X falls to -11,
	/// climbs to 6, then falls again, cycling between -11 and 6.
	/// </summary>
	public Hitbox AdvancePulse(Hitbox pulse, int limit)
	{
		pulse.X += pulse.Y;
		if (pulse.Y == -1 && MathHelper.Abs(pulse.X) > limit)
		{
			pulse.Y *= -1;
		}
		if (pulse.Y == 1 && pulse.X > 5)
		{
			pulse.Y *= -1;
		}
		return pulse;
	}

	/// <summary>
	/// Needs RowCounts from SetMenu. Non-touch rows fit into half the screen height minus 20, touch
	/// rows into the full height below listY minus the button bar and 10; the count is capped at
	/// the row total. Example, non-touch: HalfHeight 160 and rowHeight 20 give 7 rows, 5 items cut
	/// that to 5, and panelHeight 5 * 20 + 35 = 135 stays under the 154 cap.
	/// </summary>
	public void UpdateListLayout()
	{
		this.listY = 0;
		this.headerY = this.listY - 25;
		this.visibleRows = (GameMain.HalfHeight - 20) / this.rowHeight;
		if (GameMain.IsTouchDevice)
		{
			this.visibleRows = (GameMain.ScreenHeight - this.listY - Screen2.ButtonHeight - 10) / this.rowHeight;
		}
		if (this.visibleRows >= MainMenu.RowCounts.Length)
		{
			this.visibleRows = MainMenu.RowCounts.Length;
		}
		this.panelHeight = this.visibleRows * this.rowHeight + 35;
		if (this.panelHeight > ((!GameMain.IsTouchDevice) ? 154 : (GameMain.ScreenHeight - Screen2.ButtonHeight + 15 - this.listY)))
		{
			this.panelHeight = ((!GameMain.IsTouchDevice) ? 154 : (GameMain.ScreenHeight - Screen2.ButtonHeight + 15 - this.listY));
		}
	}

	/// <summary>
	/// Created on the first call; the constructor then uses whatever RootMenuItems and MenuItems
	/// hold at that moment.
	/// </summary>
	public static MainMenu GetInstance()
	{
		if (MainMenu.Instance == null)
		{
			MainMenu.Instance = new MainMenu();
		}
		return MainMenu.Instance;
	}

	/// <summary>
	/// Resets state for a fresh visit and ends by switching to TipScreen and sending a trade reset.
	/// CurrentMenu is zeroed here by assignment, not through SetMenu, so RowCounts and the popup
	/// columns are not rebuilt by this call.
	/// </summary>
	public override void SwitchToMe()
	{
		for (int i = 0; i < PlayerManager.Minions.Length; i++)
		{
			if (PlayerManager.Minions[i] != null)
			{
				PlayerManager.Minions[i] = null;
			}
		}
		Haptics.Play(Haptics.MenuTheme);
		CursorController.ViewY = (CursorController.ViewX = 0);
		this.CurrentMenu = (MainMenu.CurrentSubMenu = (MainMenu.PreviousSubMenu = 0));
		ActionMenu.UnloadItemIcons();
		MainMenu.LoadKillIcons();
		// The login screen's stored instance is cleared before GetInstance is asked for it, and
		// native keyboards on its two fields are closed.
		LoginScreen2.instance = null;
		if (LoginScreen2.GetInstance() != null)
		{
			if (LoginScreen2.GetInstance().UserNameInput.NativeKeyboard != null)
			{
				LoginScreen2.GetInstance().UserNameInput.NativeKeyboard.Close();
			}
			if (LoginScreen2.GetInstance().PasswordInput.NativeKeyboard != null)
			{
				LoginScreen2.GetInstance().PasswordInput.NativeKeyboard.Close();
			}
		}
		BattleScene.ChatLog.ClearAll();
		Player.Current.State = 2;
		LoginScreen2.spareEnabled = true;
		MainMenu.RedirectPending = false;
		PlayerManager.ClearPlayers();
		TipScreen.GetInstance().SwitchToMe();
		ServerMessenger.GetInstance().SendTradeReset();
	}

	/// <summary>
	/// Sizes RowCounts for the requested level, then sets selection, scroll target and right soft
	/// key, then pushes the level's strings into MenuList. Level 0 highlights row subMenu, which
	/// lets Back return to the root row it came from; level 1 stores subMenu in CurrentSubMenu and
	/// highlights row 0; level 2 changes neither.
	/// </summary>
	public void SetMenu(int menu, int subMenu)
	{
		switch (menu)
		{
		case 0:
			MainMenu.RowCounts = new int[MainMenu.RootMenuItems.Length];
			break;
		case 1:
			MainMenu.RowCounts = new int[MainMenu.MenuItems[subMenu].Length];
			break;
		case 2:
			// The battle submenu leads to the match-mode list, the forum submenu to the settings
			// list, any other to that submenu's own entries.
			if (MainMenu.CurrentSubMenu == MainMenu.BattleMenuIndex)
			{
				MainMenu.RowCounts = new int[MainMenu.MenuItems[6].Length];
			}
			else if (MainMenu.CurrentSubMenu == MainMenu.ForumMenuIndex)
			{
				MainMenu.RowCounts = new int[MainMenu.MenuItems[8].Length];
			}
			else
			{
				MainMenu.RowCounts = new int[MainMenu.MenuItems[subMenu].Length];
			}
			break;
		}
		this.CurrentMenu = menu;
		for (int i = 0; i < MainMenu.RowCounts.Length; i++)
		{
			MainMenu.RowCounts[i] = GameMain.ScreenWidth >> 1;
		}
		switch (menu)
		{
		case 0:
			this.SelectedIndex = subMenu;
			this.ScrollToRow(subMenu, MainMenu.RowCounts.Length);
			if (!GameMain.IsTouchDevice)
			{
				this.RightButton = this.exitButton;
			}
			break;
		case 1:
			MainMenu.CurrentSubMenu = subMenu;
			this.SelectedIndex = 0;
			this.MenuList.SelectedRows[this.CurrentMenu] = 0;
			// The scroll range is worked out as if the list had two extra rows.
			this.ScrollToRow(0, MainMenu.RowCounts.Length + 2);
			if (!GameMain.IsTouchDevice)
			{
				this.RightButton = this.backButton;
			}
			break;
		}
		int bottomPadding = (!GameMain.IsTouchDevice) ? 0 : 5;
		// How far the list overflows the area above the button bar. Example, non-touch: 6 rows of
		// 20 on a 240-high screen with a 30-high button bar give 0 + 120 - (240 - 30 - 30 - 0) =
		// -60, so nothing overflows.
		this.ScrollLimit2 = this.listY + MainMenu.RowCounts.Length * this.rowHeight - (GameMain.ScreenHeight - Screen2.ButtonHeight - 30 - bottomPadding);
		if (this.CurrentMenu == 1)
		{
			this.MenuList.PushColumn(this.CurrentMenu, MainMenu.MenuItems[MainMenu.CurrentSubMenu]);
		}
		if (this.CurrentMenu == 0)
		{
			this.MenuList.PushColumn(this.CurrentMenu, MainMenu.RootMenuItems);
		}
		if (this.CurrentMenu == 2)
		{
			if (MainMenu.CurrentSubMenu == MainMenu.BattleMenuIndex)
			{
				this.MenuList.PushColumn(this.CurrentMenu, MainMenu.MenuItems[6]);
				// The match-mode list needs no label refresh, so the method ends here.
				return;
			}
			if (MainMenu.CurrentSubMenu == MainMenu.ForumMenuIndex)
			{
				this.MenuList.PushColumn(this.CurrentMenu, MainMenu.MenuItems[8]);
				// Settings labels are rebuilt from storage on each visit: the graphics label
				// follows the stored "graphic" flag (1 means low) and the sound label the stored
				// "dissound" flag, replacing the texts BuildMenuStrings made.
				bool lowGraphics = Storage.LoadInt("graphic") == 1;
				GameUtil.Log("last  grap= " + lowGraphics + "+++++++++++++++++++++++++++++++++++++++++++++++++++++");
				this.UpdateListLayout();
				this.MenuList.ColumnItems[2][0] = "Đồ họa: " + ((!lowGraphics) ? "Cao" : "Thấp");
				Clock.SoundDisabled = (Storage.LoadInt("dissound") == 1);
				this.MenuList.ColumnItems[2][1] = ((!Clock.SoundDisabled) ? "Tắt" : "Bật") + " âm thanh";
			}
		}
	}

	/// <summary>
	/// Back (1000) and Exit (1001) are always created; only non-touch devices get soft keys, Select
	/// on left and center (both 1002) and Exit on the right. SetMenu later swaps the right key
	/// between Exit at level 0 and Back at level 1.
	/// </summary>
	public void CreateButtons()
	{
		this.backButton = new MenuButton(Strings.Back(), this, 1000, null);
		this.exitButton = new MenuButton(Strings.LabelExit(), this, 1001, null);
		if (!GameMain.IsTouchDevice)
		{
			this.LeftButton = new MenuButton(Strings.LabelSelect(), this, 1002, null);
			this.CenterButton = new MenuButton(string.Empty, this, 1002, null);
			this.RightButton = this.exitButton;
		}
	}

	/// <summary>
	/// Yes and the empty middle button both send 1003, which logs out to the login screen; No sends
	/// 1004, which closes the dialog.
	/// </summary>
	protected void ShowExitPrompt()
	{
		GameMain.MessageBox.Setup(Strings.ExitConfirm(), new MenuButton(Strings.Yes(), this, 1003, null), new MenuButton(string.Empty, this, 1003, null), new MenuButton(Strings.No(), this, 1004, null));
		GameMain.MessageBox.SwitchToMe();
	}

	/// <summary>
	/// Per frame: advance the view counter, ease the scroll, update bomb effects and the player's
	/// AI state, then let MenuList process a pending selection before the base screen updates.
	/// </summary>
	public override void Update()
	{
		CursorController.ViewX++;
		this.UpdateScroll();
		MainMenu.UpdateEffects();
		Player.Current.UpdateAiState();
		this.MenuList.ProcessSelection();
		base.Update();
	}

	/// <summary>
	/// Nothing else happens when MainMenuUi.TryOpenMenu returns true. Screens wider than two
	/// ActionMenu cells open the mail tab plus a second ActionMenu on the guild tab; narrower ones
	/// open only the rank tab.
	/// </summary>
	public void EnterBattle()
	{
		if (MainMenuUi.TryOpenMenu())
		{
			return;
		}
		if (GameMain.ScreenWidth > 2 * ActionMenu.ItemCellWidth)
		{
			GameMain.Menu.ShowMailTab();
			GameMain.Menu.Enter();
			GameMain.SubMenu = new ActionMenu();
			GameMain.SubMenu.ShowGuildTab();
			GameMain.SubMenu.Enter();
		}
		else
		{
			GameMain.Menu.ShowRankTab();
			GameMain.Menu.Enter();
		}
	}

	/// <summary>
	/// With the GUI enabled while the splash screen is current, the gem workshop opens instead;
	/// otherwise the store tab plus a guild-tab ActionMenu on wide screens, or the inventory tab
	/// alone on narrow ones.
	/// </summary>
	public void EnterBase()
	{
		if (InterfaceRenderer.GuiEnabled && GameMain.CurrentScreen == GameMain.SplashScreen)
		{
			GemWorkshop.Open(0, null);
		}
		else if (GameMain.ScreenWidth > 2 * ActionMenu.ItemCellWidth)
		{
			GameMain.Menu.ShowStoreTab();
			GameMain.Menu.Enter();
			GameMain.SubMenu = new ActionMenu();
			GameMain.SubMenu.ShowGuildTab();
			GameMain.SubMenu.Enter();
		}
		else
		{
			GameMain.Menu.ShowInventoryTab();
			GameMain.Menu.Enter();
		}
	}

	public void ShowNotice()
	{
		GameMain.ShowMessage(Strings.PleaseWait());
		ServerMessenger.GetInstance().SendRequestFriends();
	}

	/// <summary>
	/// ExitApp runs only if opening the URL did not throw; any exception is swallowed and the app
	/// keeps running.
	/// </summary>
	private void OpenUrlAndExit(string url)
	{
		try
		{
			GameBootstrap2.Instance.OpenPlatformUrl(url);
			GameBootstrap2.Instance.ExitApp();
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// A navigator below level 2 skips the mode list: map caches are cleared and mode 1 is
	/// requested at once. Otherwise the level 2 list opens, which from HandleSelect is the
	/// match-mode list because the battle submenu is current.
	/// </summary>
	public void StartMap()
	{
		if (GameBootstrap2.Navigator.Level < 2)
		{
			GameUtil.Log("CLEAR MAP");
			MapManager.Territories.ClearAll();
			MapManager.ImageCache.ClearAll();
			this.EnterMode(1);
		}
		else
		{
			this.SetMenu(2, this.SelectedIndex);
		}
		BossRoomScreen.IsLoadingRoom = false;
	}

	/// <summary>
	/// Dispatches on CurrentMenu, then CurrentSubMenu, then SelectedIndex. Root rows 0..3 open
	/// their submenu because the menu indexes equal those row positions.
	/// </summary>
	public void HandleSelect()
	{
		GameUtil.Log("currMenu= " + this.CurrentMenu + "select= " + this.SelectedIndex);
		if (this.CurrentMenu == 0)
		{
			if (this.SelectedIndex == MainMenu.BattleMenuIndex)
			{
				this.SetMenu(1, this.SelectedIndex);
			}
			else if (this.SelectedIndex == MainMenu.BaseMenuIndex)
			{
				this.SetMenu(1, this.SelectedIndex);
			}
			else if (this.SelectedIndex == MainMenu.TeamMenuIndex)
			{
				this.SetMenu(1, this.SelectedIndex);
			}
			else if (this.SelectedIndex == MainMenu.ForumMenuIndex)
			{
				this.SetMenu(1, this.SelectedIndex);
			}
			else if (this.SelectedIndex == MainMenu.ProfileMenuIndex)
			{
				LoginScreen2.GetInstance().ShowAccountMenu();
			}
			else if (this.SelectedIndex == MainMenu.LogoutMenuIndex)
			{
				FormatUtils.ResetSession();
				LoginScreen2.GetInstance().EnterAltMode();
				LoginScreen2.GetInstance().SwitchToMe();
			}
		}
		else
		{
			if (this.CurrentMenu == 1)
			{
				if (MainMenu.CurrentSubMenu == MainMenu.BattleMenuIndex)
				{
					switch (this.SelectedIndex)
					{
					case 0:
						this.StartMap();
						break;
					case 1:
						// Acts only once LoginScreen2.exitRequested is set; until then a not-ready
						// message is shown.
						if (LoginScreen2.exitRequested)
						{
							ServerMessenger.GetInstance().SendTradeReset();
						}
						else
						{
							GameMain.ShowMessage("Chưa tải dữ liệu xong!");
						}
						break;
					case 2:
						// PendingJoin is set before the reset-all request goes out.
						MainMenu.PendingJoin = true;
						ServerMessenger.GetInstance().SendResetAll();
						Toast.ShowStatus();
						break;
					case 3:
						this.EnterBattle();
						break;
					case 4:
						this.EnterBase();
						break;
					case 5:
						// Training flags are set and chat cleared before the request is sent, then
						// a wait dialog covers the screen.
						BossRoomScreen.IsLoadingRoom = false;
						MainMenu.RedirectPending = true;
						BattleScene.IsTrainingMode = true;
						ServerMessenger.GetInstance().SendTraining();
						BattleScene.ChatLog.ClearAll();
						GameMain.ShowDialog(Strings.PleaseWait());
						break;
					}
				}
				else if (MainMenu.CurrentSubMenu == MainMenu.BaseMenuIndex)
				{
					switch (this.SelectedIndex)
					{
					case 0:
						Toast.ShowStatus();
						ServerMessenger.GetInstance().SendRequestShopData();
						break;
					case 1:
						Toast.ShowStatus();
						ServerMessenger.GetInstance().SendRequestShopEquip();
						break;
					case 2:
						// Rows 2 and 3 act only when the base submenu has exactly four entries;
						// the list BuildMenuStrings makes has two.
						if (MainMenu.MenuItems[(int)MainMenu.BaseMenuIndex].Length == 4)
						{
							this.SelectTab(0);
						}
						break;
					case 3:
						if (MainMenu.MenuItems[(int)MainMenu.BaseMenuIndex].Length == 4)
						{
							this.SelectTab(1);
						}
						break;
					}
				}
				else if (MainMenu.CurrentSubMenu == MainMenu.TeamMenuIndex)
				{
					switch (this.SelectedIndex)
					{
					case 0:
						this.OpenTeam();
						break;
					case 1:
						GameMain.Menu.ShowClanTab();
						GameMain.Menu.Enter();
						break;
					case 2:
						ServerMessenger.GetInstance().SendTopRanking(-1);
						Toast.ShowStatus();
						break;
					case 3:
						GameMain.Menu.ShowHomeTab();
						GameMain.Menu.Enter();
						break;
					case 4:
						ServerMessenger.GetInstance().SendTradeOpen();
						Toast.ShowStatus();
						break;
					}
				}
				else if (MainMenu.CurrentSubMenu == MainMenu.ForumMenuIndex)
				{
					// With the one-entry forum list from the constructor, rows past 0 do nothing.
					if (MainMenu.MenuItems[(int)MainMenu.ForumMenuIndex].Length == 1 && this.SelectedIndex > 0)
					{
						return;
					}
					switch (this.SelectedIndex)
					{
					case 0:
						this.OpenForumUrl();
						break;
					case 1:
						this.SetMenu(2, this.SelectedIndex);
						break;
					case 2:
						// The notice opens only when Clock reports it ready; its OK button sends
						// 999, which marks it closed again.
						if (Clock.NoticeReady)
						{
							GameMain.ShowMessage(Clock.NoticeText, new MenuButton(Strings.Ok(), this, 999, null));
							Clock.SetNoticeOpen(true);
						}
						else
						{
							GameMain.ShowMessage("Vui lòng thử lại sau 5 giây");
						}
						break;
					}
				}
			}
			else if (this.CurrentMenu == 2)
			{
				if (MainMenu.CurrentSubMenu == MainMenu.BattleMenuIndex)
				{
					// Players are cleared and training mode switched off for every row here. Row 0
					// asks the server for an empty room; rows 1..4 match the "N VS N" labels, so
					// "2 VS 2" at row 2 calls EnterMode(2).
					PlayerManager.ClearPlayers();
					if (this.SelectedIndex == 0)
					{
						MapManager.ImageCache.ClearAll();
						ServerMessenger.GetInstance().SendEmptyRoomRequest(0, -1, null);
						Toast.ShowStatus();
					}
					else
					{
						MapManager.ImageCache.ClearAll();
						this.EnterMode((sbyte)this.SelectedIndex);
					}
					BattleScene.IsTrainingMode = false;
				}
				else if (MainMenu.CurrentSubMenu == MainMenu.ForumMenuIndex)
				{
					if (this.SelectedIndex == 0)
					{
						// Toggles the stored graphics flag; switching to low also stores effect =
						// 1. The OK button on the restart message sends 9999, which quits the
						// game, and the renderer itself is not changed here.
						bool lowGraphics = Storage.LoadInt("graphic") == 1;
						lowGraphics = !lowGraphics;
						this.MenuList.ColumnItems[2][0] = "Đồ họa: " + ((!lowGraphics) ? "Cao" : "Thấp");
						if (lowGraphics)
						{
							GameUtil.SaveInt("effect", 1);
						}
						GameUtil.SaveInt("graphic", (!lowGraphics) ? 0 : 1);
						GameMain.ShowMessage("Vui lòng khởi động lại game để thay đổi cấu hình", new MenuButton(Strings.Ok(), this, 9999, null));
					}
					else if (this.SelectedIndex == 1)
					{
						// The flag flips at once, the label and stored value follow, and turning
						// sound off also calls Haptics.StopAll.
						Clock.SoundDisabled = !Clock.SoundDisabled;
						this.MenuList.ColumnItems[2][1] = ((!Clock.SoundDisabled) ? "Tắt" : "Bật") + " âm thanh";
						GameUtil.SaveInt("dissound", (!Clock.SoundDisabled) ? 0 : 1);
						if (Clock.SoundDisabled)
						{
							Haptics.StopAll();
						}
					}
				}
			}
			else if (this.CurrentMenu == 3)
			{
				if (MainMenu.CurrentSubMenu == 0)
				{
					// Rows are shifted by one: row 0 gives -1 and row 1 gives 0, which EnterMode
					// does not send, while row 2 requests mode 1.
					this.EnterMode((sbyte)(this.SelectedIndex - 1));
				}
				BattleScene.IsTrainingMode = false;
			}
		}
		// Recomputed after every selection because SetMenu may have changed the row count.
		this.UpdateListLayout();
	}

	protected void OnFire()
	{
		GameUtil.Log("do fire");
		this.HandleSelect();
	}

	private void OpenHostAndExit(string host)
	{
		try
		{
			GameBootstrap2.Instance.OpenPlatformUrl(host);
			GameBootstrap2.Instance.ExitApp();
		}
		catch (Exception)
		{
		}
	}

	public void SelectTab(sbyte tab)
	{
		GameMain.ShowTopUpMenu(tab);
	}

	public void ExitToHall()
	{
		ServerMessenger.GetInstance().SendDefaultEmptyRoom();
		GameMain.ShowDialog(Strings.PleaseWait());
	}

	/// <summary>
	/// Only modes 1..5 reach the server; mode 5 also sets the debug flag, and any other value only
	/// clears that flag.
	/// </summary>
	public void EnterMode(sbyte mode)
	{
		if (mode == 5)
		{
			BossRoomScreen.IsDebug = true;
		}
		else
		{
			BossRoomScreen.IsDebug = false;
		}
		if (mode >= 1 && mode <= 5)
		{
			MainMenu.RedirectPending = false;
			BattleScene.IsTrainingMode = false;
			BossRoomScreen.IsLoadingRoom = false;
			Toast.ShowStatus();
			ServerMessenger.GetInstance().SendTeamChoice(mode);
		}
	}

	public void OpenTeam()
	{
		ServerMessenger.GetInstance().SendFriendAction(0, -1);
		Toast.ShowStatus();
	}

	/// <summary>
	/// Starts the password change with the masked old-password prompt, whose confirm sends 1007 and
	/// cancel 1012; perform then asks for the new password (1008) and the confirmation (1011) in
	/// turn.
	/// </summary>
	public void CreateNameDialog()
	{
		GameMain.CardEntry = new CardEntryDialog();
		GameMain.CardEntry.SetupSerialEntry(this.passwordPrompts[0], new MenuButton(string.Empty, this, 1007, null), new MenuButton(Strings.Cancel(), this, 1012, null), ArtSprite.AnyText, false);
		GameMain.CardEntry.SwitchToMe();
		GameMain.CardEntry.PrimaryField.SetMasked(true);
	}

	/// <summary>
	/// The gap times 4 is added to the velocity, the position moves by velocity / 16, and the low 4
	/// bits stay as a remainder, so each frame covers about a quarter of the gap. Example: target
	/// 100 from 0 gives 25 (velocity 400, remainder 0), then 43 (velocity 300, remainder 12).
	/// </summary>
	public void UpdateScroll()
	{
		if (this.ScrollPosition2 != this.ScrollTarget)
		{
			this.ScrollDelta2 = this.ScrollTarget - this.ScrollPosition2 << 2;
			this.ScrollVelocity2 += this.ScrollDelta2;
			this.ScrollPosition2 += this.ScrollVelocity2 >> 4;
			this.ScrollVelocity2 &= 15;
		}
	}

	/// <summary>
	/// Draws the 50-pixel background bar, then clips to LevelProgress / 2 pixels wide and 7 high
	/// before drawing the coloured bar, so progress 60 shows 30 of the 50 pixels and 100 fills it.
	/// </summary>
	public static void DrawHealthBar(GuiPainter painter, int x, int y)
	{
		int health = GameBootstrap2.Navigator.LevelProgress;
		BattleScene.DrawBorderBar(BattleScene.LineBack0, BattleScene.LineBack1, BattleScene.LineBack2, (float)x, (float)y, 50, painter);
		painter.SetClip(x, y, health >> 1, 7);
		BattleScene.DrawBorderBar(BattleScene.LineColor00, BattleScene.LineColor01, BattleScene.LineColor02, x, y, painter);
		GameMain.ResetTranslation(painter);
	}

	/// <summary>
	/// Same clipping scheme as DrawHealthBar, driven by Energy and the second colour set.
	/// </summary>
	public static void DrawEnergyBar(GuiPainter painter, int x, int y)
	{
		int energy = GameBootstrap2.Navigator.Energy;
		BattleScene.DrawBorderBar(BattleScene.LineBack0, BattleScene.LineBack1, BattleScene.LineBack2, (float)x, (float)y, 50, painter);
		painter.SetClip(x, y, energy >> 1, 7);
		BattleScene.DrawBorderBar(BattleScene.LineColor20, BattleScene.LineColor21, BattleScene.LineColor22, x, y, painter);
		GameMain.ResetTranslation(painter);
	}

	public static void UpdateEffects()
	{
		BattleScene.BombList.Update();
	}

	/// <summary>
	/// Adding the negative of the current offsets brings the painter's translation back to zero.
	/// Screens taller than 220 draw the header layers here when the menu is not active; shorter
	/// ones get them at the end of Draw.
	/// </summary>
	public static void DrawBackground(GuiPainter painter)
	{
		BackgroundRenderer.DrawBackground(painter);
		painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
		if (!GameMain.Menu.isActive && GameMain.ScreenHeight > 220)
		{
			GameMain.NotifyHeaderLayers(painter);
		}
	}

	/// <summary>
	/// Places an 80x149 framed panel 90 pixels in from the right edge (82 on screens narrower than
	/// 200), its top tied to the first menu column's Y, with name, title, rank icon, two bars and
	/// five icon rows 17 pixels apart. The player sprite goes below the panel on tall or narrow
	/// screens and near the screen centre otherwise.
	/// </summary>
	public void DrawPlayerPanel(GuiPainter painter)
	{
		int panelX = GameMain.ScreenWidth - 90;
		if (GameMain.ScreenWidth < 200)
		{
			panelX = GameMain.ScreenWidth - 82;
		}
		Player player = GameBootstrap2.Navigator;
		int panelY = (int)(this.MenuList.ColumnYs[0] - 63);
		Screen2.DrawFramedPanel(painter, panelX, panelY + 20, 80, 149);
		TextStyle.HeaderFont.DrawString(painter, player.NameText, panelX + 40, panelY + 26, 2);
		TextStyle.SubtitleFont.DrawString(painter, player.TitleText, panelX + 50, panelY + 40, 2);
		SpriteCache.DrawSprite(painter, (int)player.RankIcon, (float)(panelX + 5), (float)(panelY + 45), 0, 0, false);
		MainMenu.DrawHealthBar(painter, panelX + 25, panelY + 55);
		painter.DrawIconAt(MainMenu.AvengerIcon, panelX + 4, panelY + 61, 0, false);
		MainMenu.DrawEnergyBar(painter, panelX + 25, panelY + 68);
		TextStyle valueFont = TextStyle.ValueFont;
		TextStyle valueOutline = TextStyle.ValueOutline;
		int rowY = panelY + 81;
		painter.DrawIcon(MainMenu.ItemIcon, 0, 0, 16, 16, 0, panelX + 6, rowY, 0, false);
		valueFont.DrawString(painter, player.ItemCount.ToString() + string.Empty, panelX + 27, rowY + 2, 0, valueOutline);
		rowY += 17;
		painter.DrawIconAt(MainMenu.KillAssistIcon, panelX + 6, rowY, 0, false);
		valueFont.DrawString(painter, player.KillAssistCount + string.Empty, panelX + 27, rowY + 2, 0, valueOutline);
		rowY += 17;
		painter.DrawIconAt(ActionMenu.IconMoney, panelX + 6, rowY, 0, false);
		valueFont.DrawString(painter, player.MoneyText, panelX + 27, rowY + 2, 0, valueOutline);
		rowY += 17;
		painter.DrawIconAt(ActionMenu.BadgeTexture, panelX + 6, rowY, 0, false);
		valueFont.DrawString(painter, player.BadgeText, panelX + 27, rowY + 2, 0, valueOutline);
		rowY += 17;
		painter.DrawIconAt(ActionMenu.IconScroll, panelX + 6, rowY, 0, false);
		valueFont.DrawString(painter, Player.ScrollCount.ToString() + "/" + Player.ScrollMax.ToString(), panelX + 27, rowY + 2, 0, valueOutline);
		if (GameMain.ScreenHeight > 220 || GameMain.ScreenWidth <= 220)
		{
			Player.Current.PosX = panelX + 40;
			Player.Current.PosY = panelY + 180;
		}
		else
		{
			Player.Current.PosX = GameMain.HalfWidth + 8;
			Player.Current.PosY = GameMain.HalfHeight + 10;
		}
		if (!Player.Current.IsAiControlled())
		{
			// The stone is drawn under the player only when it is not AI controlled.
			painter.DrawIconAt(MainMenu.StoneIcon, Player.Current.PosX, Player.Current.PosY + 29, GuiPainter.AlignMiddle | GuiPainter.AlignCenterX, false);
		}
		Player.Current.DrawPlayerSprite(painter, Player.Current.PosX, Player.Current.PosY + 29);
		Player.Current.DrawInfo(painter, Player.Current.PosX + 24, Player.Current.PosY + 3);
	}

	public override void Draw(GuiPainter painter)
	{
		MainMenu.DrawBackground(painter);
		// While a dialog is active only the background is drawn; the chat badge in the top right
		// appears when ChatStartIndex is above 0.
		if (GameMain.ActiveDialog == null)
		{
			this.DrawPlayerPanel(painter);
			base.Draw(painter);
			if (GameMain.Menu.ChatStartIndex > 0 && !GameMain.Menu.isActive)
			{
				painter.DrawIconAt(BossRoomScreen.ChatIcon, GameMain.ScreenWidth - 5, 5, GuiPainter.AlignMiddle | GuiPainter.AlignRight, false);
				TextStyle.HeaderFont.DrawString(painter, GameMain.Menu.ChatStartIndex.ToString() + string.Empty, GameMain.ScreenWidth - 28, 7, 1, TextStyle.HeaderOutline);
			}
			if (!GameMain.Menu.isActive)
			{
				this.MenuList.Draw(painter);
			}
			if (GameMain.ScreenHeight <= 220)
			{
				GameMain.NotifyHeaderLayers(painter);
			}
		}
	}

	/// <summary>
	/// All input is ignored while GameMain.Menu is active. Keys 2 and 8 move up and down with
	/// wrap-around: with 5 rows, up from 0 goes to 4 and down from 4 to 0. On touch devices
	/// MenuList takes pointer input, and a release in the top-right 30x30 corner opens the clan
	/// tab.
	/// </summary>
	public override void HandleInput()
	{
		if (GameMain.Menu.isActive)
		{
			Screen2.ClearInputState();
			return;
		}
		base.HandleInput();
		bool moved = false;
		if (GameMain.KeyPressed[2])
		{
			GameMain.KeyPressed[2] = false;
			moved = true;
			this.SelectedIndex = ((this.SelectedIndex - 1 >= 0) ? (this.SelectedIndex - 1) : (MainMenu.RowCounts.Length - 1));
			this.MenuList.SelectedRows[this.CurrentMenu] = this.SelectedIndex;
		}
		else if (GameMain.KeyPressed[8])
		{
			moved = true;
			GameMain.KeyPressed[8] = false;
			this.SelectedIndex = ((this.SelectedIndex + 1 <= MainMenu.RowCounts.Length - 1) ? (this.SelectedIndex + 1) : 0);
			this.MenuList.SelectedRows[this.CurrentMenu] = this.SelectedIndex;
		}
		if (moved)
		{
			this.ScrollToRow(this.SelectedIndex, MainMenu.RowCounts.Length);
		}
		if (GameMain.IsTouchDevice)
		{
			this.MenuList.HandleInput();
			if (GameMain.Menu.ActionMenu2.GetCount() >= 0 && !GameMain.Menu.isActive && GameMain.IsTouchInArea(GameMain.ScreenWidth - 30, 0, 30, 30) && GameMain.IsPointerReleased)
			{
				GameMain.IsPointerReleased = false;
				GameMain.Menu.ShowClanTab();
				GameMain.Menu.Enter();
			}
		}
		// Cleared at the end so each key press is handled once.
		Screen2.ClearInputState();
	}

	/// <summary>
	/// The row's top, less half the margin and plus 10 on touch except for row 0, is clamped to [0,
	/// rowCount * rowHeight - visible height]. Example, non-touch: row 6 of 8 with height 20 and 5
	/// visible rows is capped at 160 - 100 = 60. The lower clamp comes last, so a list shorter than
	/// the view scrolls to 0.
	/// </summary>
	private void ScrollToRow(int row, int rowCount)
	{
		this.ScrollTarget = row * this.rowHeight - this.scrollMargin / 2;
		if (GameMain.IsTouchDevice && row != 0)
		{
			this.ScrollTarget += 10;
		}
		int visibleHeight = this.visibleRows * this.rowHeight;
		if (this.ScrollTarget > rowCount * this.rowHeight - visibleHeight)
		{
			this.ScrollTarget = rowCount * this.rowHeight - visibleHeight;
		}
		if (this.ScrollTarget < 0)
		{
			this.ScrollTarget = 0;
		}
	}

	/// <summary>
	/// Ids are checked in turn; each password step returns early on an empty field, showing an
	/// error whose button sends 1010.
	/// </summary>
	public void perform(int actionId, object data)
	{
		// Back clears the current level's highlight and goes up one level, never below 0; passing
		// CurrentSubMenu makes the root list highlight the row that was opened.
		if (actionId == 1000)
		{
			this.MenuList.SelectedRows[this.CurrentMenu] = 0;
			int previousMenu = this.CurrentMenu - 1;
			if (previousMenu < 0)
			{
				previousMenu = 0;
			}
			this.SetMenu(previousMenu, MainMenu.CurrentSubMenu);
		}
		if (actionId == 1001)
		{
			this.ShowExitPrompt();
		}
		if (actionId == 1002)
		{
			this.OnFire();
		}
		// Confirmed exit: the dialog is dropped and LoggingOut set before switching to the login
		// screen.
		if (actionId == 1003)
		{
			GameMain.ActiveDialog = null;
			GameMain.LoggingOut = true;
			LoginScreen2.GetInstance().SwitchToMe();
		}
		if (actionId == 1004)
		{
			GameMain.ClearDialog();
		}
		if (actionId == 1005)
		{
			this.OpenUrlAndExit(MainMenu.EventUrl);
		}
		if (actionId == 1006)
		{
			this.OpenHostAndExit(MainMenu.WapHost);
		}
		if (actionId == 1008)
		{
			if (GameMain.CardEntry.PrimaryField.GetText().Equals(string.Empty))
			{
				GameMain.ShowMessage(Strings.ErrorEmptyNewPassword(), new MenuButton(string.Empty, this, 1010, null));
				return;
			}
			// Stores the new password and opens the confirmation prompt, which is left unmasked.
			this.passwordInputs[1] = GameMain.CardEntry.PrimaryField.GetText();
			GameMain.CardEntry = new CardEntryDialog();
			GameMain.CardEntry.SetupSerialEntry(this.passwordPrompts[2], new MenuButton(string.Empty, this, 1011, null), new MenuButton(Strings.Cancel(), this, 1012, null), ArtSprite.AnyText, false);
			GameMain.CardEntry.SwitchToMe();
			GameMain.CardEntry.PrimaryField.SetMasked(false);
		}
		if (actionId == 1009)
		{
			GameMain.ClearDialog();
		}
		if (actionId == 1010)
		{
			GameMain.ActiveDialog = null;
		}
		if (actionId == 1007)
		{
			if (GameMain.CardEntry.PrimaryField.GetText().Equals(string.Empty))
			{
				GameMain.ShowMessage(Strings.ErrorEmptyOldPassword(), new MenuButton(string.Empty, this, 1010, null));
				return;
			}
			// Prompt texts are reloaded, the old password stored and the masked new-password
			// prompt opened, with cancel sending 1009.
			this.passwordPrompts[0] = Strings.PromptOldPassword();
			this.passwordPrompts[1] = Strings.PromptNewPassword();
			this.passwordPrompts[2] = Strings.PromptConfirmPassword();
			this.passwordInputs[0] = GameMain.CardEntry.PrimaryField.GetText();
			GameMain.CardEntry = new CardEntryDialog();
			GameMain.CardEntry.SetupSerialEntry(this.passwordPrompts[1], new MenuButton(string.Empty, this, 1008, null), new MenuButton(Strings.Cancel(), this, 1009, null), ArtSprite.AnyText, false);
			GameMain.CardEntry.SwitchToMe();
			GameMain.CardEntry.PrimaryField.SetMasked(true);
		}
		if (actionId == 1011)
		{
			if (GameMain.CardEntry.PrimaryField.GetText().Equals(string.Empty))
			{
				GameMain.ShowMessage(Strings.ErrorEmptyConfirmPassword(), new MenuButton(string.Empty, this, 1010, null));
				return;
			}
			this.passwordInputs[2] = GameMain.CardEntry.PrimaryField.GetText();
			// Only matching new and confirmed values send old and new to the server; a mismatch
			// just shows an error.
			if (this.passwordInputs[2].Equals(this.passwordInputs[1]))
			{
				ServerMessenger.GetInstance().SendPair(this.passwordInputs[0], this.passwordInputs[1]);
				GameMain.ClearDialog();
				GameMain.ShowMessage(Strings.PleaseWait());
			}
			else
			{
				GameMain.ShowMessage(Strings.ErrorPasswordMismatch());
			}
		}
		if (actionId == 1012)
		{
			GameMain.ClearDialog();
		}
		// Sent by the restart message after a graphics change.
		if (actionId == 9999)
		{
			GameBootstrap2.Instance.QuitGame();
		}
		if (actionId == 999)
		{
			Clock.SetNoticeOpen(false);
			GameMain.ClearDialog();
		}
	}
}
