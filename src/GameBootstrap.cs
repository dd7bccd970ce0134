/*
 * Singleton that takes incoming game events through its ICommandSink methods and turns them into
 * screen changes, message boxes, banners, chat entries and ServerMessenger calls; many events have
 * empty bodies. The message boxes it builds carry MenuButtons that target this instance, with ids
 * 1000 to 1005 that come back to perform, so a box opened by one method is acted on by the
 * matching branch there. Everything it touches is shared static state on GameMain, GameBootstrap2,
 * LoginScreen2 and MainMenu2, so the result depends on the current screen and on whether a
 * Navigator is loaded.
 */
using System;

public class GameBootstrap : IActionHandler, ICommandSink
{
	public static bool isReady;

	public static GameBootstrap Instance = new GameBootstrap();

	public static GameBootstrap GetInstance()
	{
		return GameBootstrap.Instance;
	}

	public void Reset()
	{
		Clock.lju();
	}

	public void Close()
	{
		Clock.ljv();
	}

	public void Save()
	{
		BellOverlay.ClearBell();
		ChatPanel.UnfocusInput();
		Clock.ljw();
	}

	public void ShowStatus(string s)
	{
		Clock.ljz(s);
	}

	/// <summary>
	/// Prepares shared resources (battle background, effect texture sets 0 and 8, server cache,
	/// bell, chat panel) and stores the login fields. The please-wait dialog appears only when
	/// GameBootstrap2.IsReady is true.
	/// </summary>
	public void Refresh()
	{
		AppState.GetInstance().nqf();
		BattleBackgroundRenderer.EnsureBackgroundLoaded();
		VisualEffect.LoadTextures(0);
		VisualEffect.LoadTextures(8);
		WaitingRoom.RefreshServerCache();
		BellOverlay.Enable();
		ChatPanel.Reset();
		// Only initialStage 1 keeps the typed user name and password; every other stage writes
		// empty strings under the same two keys.
		if (LoginScreen2.initialStage == 1)
		{
			GameUtil.SaveStringPair("ptdcUser", LoginScreen2.GetInstance().UserNameInput.GetText());
			GameUtil.SaveStringPair("ptdcPass", LoginScreen2.GetInstance().PasswordInput.GetText());
		}
		else
		{
			GameUtil.SaveStringPair("ptdcUser", string.Empty);
			GameUtil.SaveStringPair("ptdcPass", string.Empty);
		}
		if (GameBootstrap2.IsReady)
		{
			GameMain.ShowDialog(Strings.PleaseWait());
		}
	}

	public void SetItemList(ObjectList objData)
	{
	}

	public void SetItemListForSlot(sbyte action, ObjectList cmd)
	{
	}

	public void AddItemToSlot(int action, int subAction, ObjectList cmd, sbyte playerType)
	{
	}

	public void SetText(string msg)
	{
		// The single OK button has id 1000, so dismissing this message makes perform call
		// SendDefaultEmptyRoom.
		GameMain.MessageBox.Setup(msg, null, new MenuButton("OK", this, 1000, null), null);
		GameMain.MessageBox.SwitchToMe();
	}

	public void SetEntry(int type, UnitData friend)
	{
	}

	public void SetPair(int id, int sub)
	{
	}

	/// <summary>
	/// The toast is cleared only when the id is the local Navigator's, but the ready state reaches
	/// the boss room for every id.
	/// </summary>
	public void SetFlag(int id, bool moreThanOne)
	{
		if (id == GameBootstrap2.Navigator.Id)
		{
			Toast.Clear();
		}
		GameMain.BossRoom.SetReadyState(id, moreThanOne);
	}

	public void SetIndex(int id)
	{
	}

	/// <summary>
	/// Shows chat text for player id in the boss room, passing 90 as the last argument, or as
	/// floating text in the game view. In a boss room with BossType 7, or on any other screen, the
	/// text is dropped.
	/// </summary>
	public void SetNamedValue(string chat, int id)
	{
		if (GameMain.BossRoom.IsActiveScreen())
		{
			if (BossRoomScreen.BossType != 7)
			{
				GameMain.BossRoom.ShowMessage(id, chat, 90);
				return;
			}
		}
		else if (GameMain.GameScreenView.IsActiveScreen())
		{
			GameMain.GameScreenView.ShowFloatText(id, chat);
		}
	}

	/// <summary>
	/// The player is always removed from the boss room first. Outside BossType 7, the local player
	/// gets a message whose OK (1005) makes perform leave the screen. In BossType 7, a local player
	/// still on the boss room goes straight to the main menu with no message.
	/// </summary>
	public void KickPlayer(int id, string chat)
	{
		GameMain.BossRoom.RemovePlayer(id);
		if (BossRoomScreen.BossType != 7)
		{
			if (id == GameBootstrap2.Navigator.Id)
			{
				GameMain.ShowMessage(chat, new MenuButton("OK", GameBootstrap.Instance, 1005, null));
			}
		}
		else
		{
			if (id == GameBootstrap2.Navigator.Id && GameMain.CurrentScreen == GameMain.BossRoom)
			{
				MainMenu.GetInstance().SwitchToMe();
				if (GameBootstrap2.Navigator.Level >= 2)
				{
					ServerMessenger.GetInstance().SendDefaultEmptyRoom();
				}
			}
		}
	}

	public void SetGridItem(sbyte type, sbyte index, ObjectList datacmd, int parentID, sbyte typface)
	{
	}

	public void SetGridBytes(sbyte type, sbyte index, int action, sbyte[] arg3List, int listSize)
	{
	}

	public void SetGridValue(sbyte type, sbyte index, int comType)
	{
	}

	public void SetGridCell(sbyte type, sbyte index, int comType, sbyte param, sbyte highlight)
	{
	}

	public void SetGridPosition(sbyte type, sbyte index)
	{
	}

	public void SetGridSize(sbyte type, sbyte index)
	{
	}

	public void ClearGridCell(sbyte type, sbyte index)
	{
	}

	public void SetGridCount(sbyte type, sbyte index, int rgbValue)
	{
	}

	public void SetListAt(int toPlayerID, ObjectList cmdData)
	{
	}

	public void AppendListAt(int pkId, ObjectList cmdData)
	{
	}

	public void SetListWithText(sbyte type, sbyte index, ObjectList datacmd, string text)
	{
		GameMain.Menu.OnEmpty2();
		GameMain.Menu.Enter();
	}

	public void ShowDialog(string url, bool onOff, string textbox, string collect)
	{
	}

	public void ShowPrompt(string url, bool onOff, string forward)
	{
		if (!onOff)
		{
			GameMain.ShowMessage(Strings.FeatureTemporarilyClosed());
		}
	}

	public void ShowNotice(string msg, string taget)
	{
	}

	/// <summary>
	/// WaitingRoom gets the list first; when it reports the list as handled, the dialog and menu
	/// stay as they are.
	/// </summary>
	public void UpdateList(ObjectList cmd)
	{
		if (WaitingRoom.HandleFriendListResponse(cmd))
		{
			return;
		}
		GameMain.ClearDialog();
		GameMain.Menu.SetFriendList(cmd);
		GameMain.Menu.Enter();
	}

	public void RefreshList(ObjectList cmd)
	{
	}

	/// <summary>
	/// Every entry must be a UnitData, or the cast throws. Each name that matches the trimmed
	/// card-entry text, ignoring case, shows a status line and sends a friend-add for its Owner, so
	/// duplicate names send several requests. A non-empty list with no match shows nothing; only an
	/// empty list reports the player as not found.
	/// </summary>
	public void ApplyList(ObjectList cmd)
	{
		if (cmd.GetCount() > 0)
		{
			for (int i = 0; i < cmd.GetCount(); i++)
			{
				UnitData unit = (UnitData)cmd.GetAt(i);
				if (unit.Name.Equals(GameMain.CardEntry.PrimaryField.GetText().Trim(), StringComparison.OrdinalIgnoreCase))
				{
					GameMain.ShowStatus(Strings.Added() + " " + unit.Name + " " + Strings.ToFriendListSuffix());
					ServerMessenger.GetInstance().SendFriendAdd(unit.Owner);
				}
			}
		}
		else
		{
			GameMain.ShowMessage(Strings.PlayerNotFound());
		}
	}

	public void SetMode(int index)
	{
		GameMain.ShowMessage("Thêm bạn");
	}

	public void SetState(int index)
	{
		GameMain.ShowMessage(Strings.RemovedFromFriendList());
		ServerMessenger.GetInstance().SendFriendAction(2, index);
	}

	public void SetPendingList(ObjectList cmd)
	{
	}

	/// <summary>
	/// SenderId -1 marks a notice: it goes to the main-menu notices and the banner and never enters
	/// the chat list. Other messages reach the whisper handler, and the local Navigator's own
	/// messages stop there.
	/// </summary>
	public void SetPlayer(ChatMessage c)
	{
		if (c.SenderId == -1)
		{
			MainMenuUi.AddServerNotice(c.SenderName, c.Text);
			GameMain.Banner.SetMessage(c.SenderName + ": " + c.Text);
			GameMain.Banner.Register();
			return;
		}
		MainMenuUi.OnWhisperReceived(c);
		if (GameBootstrap2.Navigator != null && c.SenderId == GameBootstrap2.Navigator.Id)
		{
			return;
		}
		// Index 0 of ActionMenu2 holds a header entry with SenderId -9999, added when the list is
		// empty, so new messages go in at index 1, newest first.
		if (GameMain.Menu.ActionMenu2.GetCount() == 0)
		{
			ChatMessage header = new ChatMessage();
			header.SenderId = -9999;
			header.SenderName = "Chat thế giới";
			header.Text = string.Empty;
			GameMain.Menu.ActionMenu2.Add(header);
		}
		GameMain.Menu.ActionMenu2.InsertAt(c, 1);
		// Caps the list at 20 entries, header included, by dropping the last and oldest one. A
		// header plus 19 messages becomes 21 on insert and drops back to 20, so at most 19
		// messages are kept.
		if (GameMain.Menu.ActionMenu2.GetCount() > 20)
		{
			GameMain.Menu.ActionMenu2.RemoveAt(GameMain.Menu.ActionMenu2.GetCount() - 1);
		}
		// ChatStartIndex grows by one for each stored message; the chat view is rebuilt only when
		// the menu is open in mode 6.
		GameMain.Menu.ChatStartIndex++;
		if (GameMain.Menu.isActive && GameMain.Menu.Mode == 6)
		{
			GameMain.Menu.LoadChatMessages();
		}
	}

	public void SetRecord(ItemRecord cmd)
	{
	}

	public void SetProfile(InventoryEntry cmd)
	{
	}

	public void Start()
	{
	}

	public void SetPreviewList(ObjectList cmd)
	{
	}

	public void SetTimer(short action)
	{
	}

	public void SetOverlayList(ObjectList recipe)
	{
		GameMain.Menu.OnEmpty1();
		GameMain.Menu.Enter();
	}

	public void SetSubtitle(string cmdMsg)
	{
		ChatPanel.AddEntry(5, "Hệ thống", cmdMsg, null, false);
		GameMain.Banner.SetMessage(cmdMsg);
		GameMain.Banner.Register();
	}

	/// <summary>
	/// Same as SetCaption, except that GemWorkshop.OnServerMessage receives false.
	/// </summary>
	public void SetTitle(string str)
	{
		GemWorkshop.OnServerMessage(str, false);
		GameMain.ShowMessage(str);
	}

	/// <summary>
	/// Both the Download button and the empty-labelled button carry id 1002, which opens link and
	/// then exits the app; Close (1003) only clears the dialog.
	/// </summary>
	public void SetLabels(string message, string link)
	{
		GameMain.MessageBox.Setup(message, new MenuButton("Download", this, 1002, link), new MenuButton(string.Empty, this, 1002, link), new MenuButton(Strings.Close(), this, 1003, null));
		GameMain.MessageBox.SwitchToMe();
	}

	public void SetStringPair(string message, string link, sbyte type)
	{
		// Puts the player's name in place of "@username" when a named Navigator exists; otherwise
		// the placeholder stays as received.
		if (GameBootstrap2.Navigator != null && GameBootstrap2.Navigator.NameText != null)
		{
			link = FormatUtils.ReplaceText(link, "@username", GameBootstrap2.Navigator.NameText);
		}
		// Type 0 leaves out the first button when StateFlag6 is set, and type 1 always uses three
		// buttons. Type 2 sets up the same box, then calls ClearDialog without switching to it.
		// Any other type does nothing.
		switch (type)
		{
		case 0:
			if (GameMain.StateFlag6)
			{
				GameMain.MessageBox.Setup(message, null, new MenuButton(Strings.Open(), GameBootstrap.Instance, 1002, link), new MenuButton(Strings.No(), GameBootstrap.Instance, 1003, null));
			}
			else
			{
				GameMain.MessageBox.Setup(message, new MenuButton(Strings.Open(), GameBootstrap.Instance, 1002, link), new MenuButton(string.Empty, GameBootstrap.Instance, 1002, link), new MenuButton(Strings.No(), GameBootstrap.Instance, 1003, null));
			}
			GameMain.MessageBox.SwitchToMe();
			break;
		case 1:
			GameMain.MessageBox.Setup(message, new MenuButton(Strings.Open(), GameBootstrap.Instance, 1002, link), new MenuButton(string.Empty, GameBootstrap.Instance, 1002, link), new MenuButton(Strings.No(), GameBootstrap.Instance, 1003, null));
			GameMain.MessageBox.SwitchToMe();
			break;
		case 2:
			GameMain.MessageBox.Setup(message, new MenuButton(Strings.Open(), GameBootstrap.Instance, 1002, link), new MenuButton(string.Empty, GameBootstrap.Instance, 1002, link), new MenuButton(Strings.No(), GameBootstrap.Instance, 1003, null));
			GameMain.ClearDialog();
			break;
		}
	}

	public void SetUrl(string url)
	{
	}

	public void SetRange(sbyte type, sbyte index, int comType, sbyte param, int w, int h)
	{
	}

	public void SetBytes(sbyte type, sbyte index, int comType, sbyte[] arg3List)
	{
	}

	public void SetTextAt(sbyte type, sbyte index, string text)
	{
	}

	public void SetCaption(string str)
	{
		GemWorkshop.OnServerMessage(str, true);
		GameMain.ShowMessage(str);
	}

	public void SetShortValues(sbyte type, sbyte index, short x, short y, short w, sbyte t)
	{
	}

	public void SetShortPair(sbyte type, short x, short y)
	{
	}

	public void SetShortRange(sbyte type, short x, short y)
	{
	}

	public void SetShortArrays(sbyte type, sbyte index, short[] pX, short[] pY)
	{
	}

	public void SetShort(sbyte type, short index)
	{
	}

	public void SetByte(sbyte type)
	{
	}

	public void SetByteValue(sbyte type)
	{
	}

	public void SetIndexByte(int index, sbyte flagDisable)
	{
	}

	public void SetIndexByteAt(int index, sbyte flagDisable)
	{
	}

	public void SetSlot(sbyte type)
	{
		Toast.Clear();
		GameMain.ClearDialog();
		GameMain.BossRoom.ChangeMapIndex(type);
	}

	public void SetSlotIndex(int index, sbyte isNV)
	{
		Toast.Clear();
		GameMain.BossRoom.MovePlayerToSlot(index, isNV);
	}

	public void SetTriple(int index, int x, int y)
	{
	}

	public void UpdateListForSlot(sbyte index, ObjectList recipe)
	{
	}

	/// <summary>
	/// The texture is passed on only while the boss room is the current screen; otherwise it is
	/// dropped.
	/// </summary>
	public void SetShortWithSource(short index, Texture2 img)
	{
		if (GameMain.CurrentScreen == GameMain.BossRoom)
		{
			GameMain.BossRoom.OnTextureLoaded(index, img);
		}
	}

	/// <summary>
	/// The checks are separate ifs, and each id matches at most one of them. Every id other than
	/// 2001 returns at the 2001 test.
	/// </summary>
	public void perform(int idAction, object p)
	{
		if (idAction == 5000)
		{
			if (LoginScreen2.GetInstance().hasSavedAccount)
			{
				GameBootstrap2.Instance.QuitGame();
			}
			else
			{
				GameMain.ClearDialog();
			}
		}
		if (idAction == 1000)
		{
			ServerMessenger.GetInstance().SendDefaultEmptyRoom();
		}
		if (idAction == 1001)
		{
			GameMain.ClearDialog();
		}
		if (idAction == 1002)
		{
			// p must be a string; any other type throws here, outside the try. If opening fails,
			// the error is logged and the app keeps running.
			string link = (string)p;
			try
			{
				GameBootstrap2.Instance.OpenPlatformUrl(link);
				GameBootstrap2.Instance.ExitApp();
			}
			catch (Exception)
			{
				Logger.LogError("gameLogic handler 1002");
			}
		}
		if (idAction == 1003)
		{
			GameMain.ClearDialog();
		}
		if (idAction == 1004)
		{
			// Unlike 1002, the app stays open, and the dialog is cleared even when opening fails.
			string link2 = (string)p;
			try
			{
				GameBootstrap2.Instance.OpenPlatformUrl(link2);
			}
			catch (Exception)
			{
				Logger.LogError("gameLogic handler 1004");
			}
			GameMain.ClearDialog();
		}
		// Leaves the boss room for the main menu, or reloads the game scene, and asks for an empty
		// room when the Navigator's level is 2 or more. On any other screen only the dialog is
		// cleared.
		if (idAction == 1005)
		{
			GameMain.ClearDialog();
			if (GameMain.CurrentScreen == GameMain.BossRoom)
			{
				MainMenu.GetInstance().SwitchToMe();
				if (GameBootstrap2.Navigator.Level >= 2)
				{
					ServerMessenger.GetInstance().SendDefaultEmptyRoom();
				}
			}
			else
			{
				if (GameMain.CurrentScreen == GameMain.GameScreenView)
				{
					GameMain.GameScreenView.ReloadScene();
					if (GameBootstrap2.Navigator.Level >= 2)
					{
						ServerMessenger.GetInstance().SendDefaultEmptyRoom();
					}
				}
			}
		}
		if (idAction == 2000)
		{
			// With exactly one ServerNames entry the game quits; otherwise MainMenuView is created
			// on first use and shown.
			if (MainMenu2.ServerNames != null && MainMenu2.ServerNames.Length == 1)
			{
				GameBootstrap2.Instance.QuitGame();
				return;
			}
			if (GameMain.MainMenuView == null)
			{
				GameMain.MainMenuView = new MainMenu2();
			}
			GameMain.MainMenuView.SwitchToMe();
			GameMain.ClearDialog();
		}
		if (idAction != 2001)
		{
			return;
		}
		// In game, 2001 behaves like 2000. Outside the game, a player without a saved account
		// returns to the login screen and any other player quits; any open menu or sub-menu is
		// closed.
		if (MainMenu2.IsInGame)
		{
			if (MainMenu2.ServerNames != null && MainMenu2.ServerNames.Length == 1)
			{
				GameBootstrap2.Instance.QuitGame();
			}
			else
			{
				if (GameMain.MainMenuView == null)
				{
					GameMain.MainMenuView = new MainMenu2();
				}
				GameMain.MainMenuView.SwitchToMe();
				GameMain.ClearDialog();
			}
		}
		else
		{
			GameMain.ClearDialog();
			if (!LoginScreen2.GetInstance().hasSavedAccount)
			{
				LoginScreen2.GetInstance().SwitchToMe();
			}
			else
			{
				GameBootstrap2.Instance.QuitGame();
			}
			if (GameMain.Menu.isActive)
			{
				GameMain.Menu.CloseMenu();
			}
			if (GameMain.SubMenu != null && GameMain.SubMenu.isActive)
			{
				GameMain.SubMenu.CloseMenu();
			}
		}
	}
}
