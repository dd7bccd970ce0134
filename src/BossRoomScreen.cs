/*
 * Runs the pre-match room for a boss fight. Up to eight players sit in `PlayerManager.Players`,
 * indexed by seat: even seats form one team on the left and odd seats the other on the right. Each
 * frame, `Update` picks the soft buttons from ownership, ready state and cooldowns, and
 * `HandleInput`, `OnKeyDown` and `Draw` handle taps, keys and rendering. Every `MenuButton` calls
 * back into `perform` with an action id, which either opens a submenu or sends a request through
 * `ServerMessenger`. Incoming room changes arrive through the public setters such as `SetOwner`,
 * `SetReadyState`, `SetEntryFee`, `MovePlayerToSlot` and `RemovePlayer`. While
 * `WaitingRoom.IsEnabled` is set, input, drawing and chat messages are handed to `WaitingRoom`
 * instead.
 */
using System;

public class BossRoomScreen : Screen2, IActionHandler
{
	/// <summary>
	/// Read-only view of the owner id that `SetOwner` and `ApplyRoomInfo` store.
	/// </summary>
	public int OwnerIdValue
	{
		get
		{
			return this.ownerId;
		}
	}

    /// <summary>
    /// Exposes the entry fee; `ToggleReady` compares the local gold against this value before it
    /// sends a ready request.
    /// </summary>
    public int RequiredCoins
    {
        get
        {
            return this.entryFee;
        }
    }

	/// <summary>
	/// Returns false rather than throwing when no local `Navigator` exists yet.
	/// </summary>
	public bool IsLocalOwner
	{
		get
		{
			return GameBootstrap2.Navigator != null && this.ownerId == GameBootstrap2.Navigator.Id;
		}
	}

	/// <summary>
	/// Left empty, so a texture arriving for an icon triggers no redraw or state change here.
	/// </summary>
	public void OnTextureLoaded(short iconId, Texture2 texture)
	{
	}

	/// <summary>
	/// First marks every entry as -2, then overrides the first four. With the default `ListLength`
	/// of 8, entries 0 and 1 become 0, entries 2 and 3 become 1, and entries 4 to 7 stay -2. The
	/// array is static, so the reset affects every instance.
	/// </summary>
	public void ResetSlotStates()
	{
		for (int i = 0; i < BossRoomScreen.slotStates.Length; i++)
		{
			BossRoomScreen.slotStates[i] = -2;
		}
		BossRoomScreen.slotStates[0] = 0;
		BossRoomScreen.slotStates[1] = 0;
		BossRoomScreen.slotStates[2] = 1;
		BossRoomScreen.slotStates[3] = 1;
	}

	/// <summary>
	/// Sized by `ListLength`, so with the default it returns eight zeros.
	/// </summary>
	public static int[] CreateSlotArray()
	{
		return new int[(int)BossRoomScreen.ListLength];
	}

	/// <summary>
	/// Returns a fresh array, so a caller can change the copy without touching the shared static
	/// `slotStates`.
	/// </summary>
	public int[] CopySlotStates()
	{
		int[] array = new int[BossRoomScreen.slotStates.Length];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = BossRoomScreen.slotStates[i];
		}
		return array;
	}

	/// <summary>
	/// The slot must be occupied, because an empty seat holds null and its `Id` cannot be read.
	/// </summary>
	public int GetSlotOwnerId(int slot)
	{
		return PlayerManager.Players[slot].Id;
	}

	/// <summary>
	/// Writes the seat directly. Unlike `MovePlayerToSlot`, it does not set the team or update the
	/// local slot.
	/// </summary>
	public void SetSlotPlayer(int slot, Player player)
	{
		PlayerManager.Players[slot] = player;
	}

	/// <summary>
	/// Lists every seated player except the local one and entries marked with id -1, which is the
	/// marker `RemovePlayer` leaves during a battle. Each button carries its `Player` as data for
	/// action 1000.
	/// </summary>
	public void ShowViewMenu()
	{
		ObjectList list = new ObjectList("do view mess");
		for (int i = 0; i < PlayerManager.Players.Length; i++)
		{
			Player player = PlayerManager.Players[i];
			if (player != null && player.Id != GameBootstrap2.Navigator.Id && player.Id != -1)
			{
				list.Add(new MenuButton(player.NameText, this, 1000, player));
			}
		}
		GameMain.Scene.Initialize(list, 0);
	}

	/// <summary>
	/// Places the eight seats in two rows of four mirrored around the centre. For a 320x240 screen
	/// with `HalfHeight` 120: `column` = 64, `shift` = 32, `rowY` = 100. Seats 0 and 6 land at x
	/// 32, seats 2 and 4 at 96, seats 3 and 5 at 224, and seats 1 and 7 at 288. Seats 0, 1, 4 and 5
	/// sit at y 100, and seats 2, 3, 6 and 7 sit 70 lower at 170.
	/// </summary>
	public void ComputeSeatLayout()
	{
		this.seatX = new int[(int)BossRoomScreen.SlotCount];
		this.seatY = new int[(int)BossRoomScreen.SlotCount];
		int column = Screen2.ScreenWidth / 5;
		int rowY = GameMain.HalfHeight - 20;
		int rowGap = 70;
		// On screens shorter than 200 px the top row moves up another 25 px so the second row
		// still fits.
		if (Screen2.ScreenHeight < 200)
		{
			rowY = GameMain.HalfHeight - 45;
		}
		int shift = Screen2.ScreenWidth / 10;
		this.seatX[0] = column - shift;
		this.seatY[0] = rowY;
		this.seatX[1] = GameMain.ScreenWidth - column + shift;
		this.seatY[1] = rowY;
		// `column << 1` is twice the column width, so seats 2 to 5 sit one column further in than
		// seats 0, 1, 6 and 7.
		this.seatX[2] = (column << 1) - shift;
		this.seatY[2] = rowY + rowGap;
		this.seatX[3] = GameMain.ScreenWidth - (column << 1) + shift;
		this.seatY[3] = rowY + rowGap;
		this.seatX[4] = (column << 1) - shift;
		this.seatY[4] = rowY;
		this.seatX[5] = GameMain.ScreenWidth - (column << 1) + shift;
		this.seatY[5] = rowY;
		this.seatX[6] = column - shift;
		this.seatY[6] = rowY + rowGap;
		this.seatX[7] = GameMain.ScreenWidth - column + shift;
		this.seatY[7] = rowY + rowGap;
	}

	/// <summary>
	/// Sends friend action 0 with target -1 and shows the status toast; the screen itself does not
	/// change here.
	/// </summary>
	private void CancelFriendAction()
	{
		ServerMessenger.GetInstance().SendFriendAction(0, -1);
		Toast.ShowStatus();
	}

	/// <summary>
	/// Only sends the leave request and shows the status toast. Nothing in this method switches
	/// screens.
	/// </summary>
	protected void LeaveBossRoom()
	{
		ServerMessenger.GetInstance().SendLeaveMatch();
		Toast.ShowStatus();
	}

	/// <summary>
	/// Does nothing when the player is not seated, when the target is outside the array, or when
	/// the player is already in that seat. The team follows from seat parity, so seat 5 gives team
	/// 1 and seat 4 gives team 0. The target entry is replaced and the source seat is set to null.
	/// </summary>
	public void MovePlayerToSlot(int playerId, sbyte slot)
	{
		int current = this.FindSlotIndex(playerId);
		if (current < 0 || (int)slot < 0 || (int)slot >= PlayerManager.Players.Length || current == (int)slot)
		{
			return;
		}
		Player value = PlayerManager.Players[current];
		PlayerManager.Players[(int)slot] = value;
		PlayerManager.Players[(int)slot].Team = (sbyte)((slot % 2 != 0) ? 1 : 0);
		PlayerManager.Players[current] = null;
		if (playerId == GameBootstrap2.Navigator.Id)
		{
			// Both copies of the local seat are updated so that later lookups through `LocalSlot`,
			// in `Update` and `ToggleReady`, find the moved player.
			BattleScene.LocalSlot = slot;
			GameBootstrap2.Navigator.OwnerSlot = slot;
		}
		GameUtil.Log("indexOfme= " + ((int)BattleScene.LocalSlot).ToString());
	}

	/// <summary>
	/// Offers the same players as `ShowViewMenu`. Choosing one reaches action 1016, which sends
	/// friend action 1 with that player's id.
	/// </summary>
	protected void ShowFriendMenu()
	{
		ObjectList list = new ObjectList("do fire friend");
		for (int i = 0; i < PlayerManager.Players.Length; i++)
		{
			Player player = PlayerManager.Players[i];
			if (player != null && player.Id != GameBootstrap2.Navigator.Id && player.Id != -1)
			{
				list.Add(new MenuButton(player.NameText, this, 1016, player));
			}
		}
		GameMain.Scene.Initialize(list, 0);
	}

	/// <summary>
	/// This filter is `Id &gt;= 0`, so every negative id is left out, not just -1. Choosing a
	/// player reaches action 1017, which refuses players whose `IsRoomReady` flag is set.
	/// </summary>
	protected void ShowKickMenu()
	{
		ObjectList list = new ObjectList("do kick");
		for (int i = 0; i < PlayerManager.Players.Length; i++)
		{
			Player player = PlayerManager.Players[i];
			if (player != null && player.Id != GameBootstrap2.Navigator.Id && player.Id >= 0)
			{
				list.Add(new MenuButton(player.NameText, this, 1017, player));
			}
		}
		GameMain.Scene.Initialize(list, 0);
	}

	protected void StartBossFight()
	{
		// The status toast is shown before the start request is sent.
		Toast.ShowStatus();
		ServerMessenger.GetInstance().SendStartGame();
	}

	/// <summary>
	/// Empty text sends nothing, but the cooldown is still set and the dialog still closes. Outside
	/// the waiting room the sender sees their own line as a 90-tick bubble at their seat, since the
	/// server echo is not awaited.
	/// </summary>
	protected void SubmitChat()
	{
		string text = GameMain.CardEntry.PrimaryField.GetText();
		if (!text.Equals(string.Empty))
		{
			ServerMessenger.GetInstance().SendChatText(text);
			if (!WaitingRoom.IsEnabled)
			{
				this.ShowMessage(GameBootstrap2.Navigator.Id, GameMain.CardEntry.PrimaryField.GetText(), 90);
			}
		}
		// `Update` counts this down by one per call, so it lasts 30 updates.
		this.readyCooldown = 30;
		GameMain.ClearDialog();
	}

	private void ToggleReady()
	{
		// While `startCooldown` is non-zero, every toggle is ignored.
		if (this.startCooldown != 0)
		{
			return;
		}
		// Toggles the local player's IsRoomReady flag. The coin check applies only when it is being set,
		// so clearing it is always allowed.
		bool ready = !PlayerManager.Players[(int)BattleScene.LocalSlot].IsRoomReady;
		if (ready)
		{
			if (GameBootstrap2.Navigator.Gold < this.entryFee)
			{
				GameMain.ShowMessage(Strings.NotEnoughGoldToJoin());
				return;
			}
			// Setting ready starts a 30-update lockout. It also keeps the centre ready button
			// hidden in `Update` until the lockout reaches zero.
			this.startCooldown = 30;
		}
		Toast.ShowStatus();
		ServerMessenger.GetInstance().SendReadyState(ready);
	}

	protected void OpenStore()
	{
		GameMain.Menu.ShowBossTab();
		GameMain.Menu.Enter();
	}

	private void SendFlagRequest()
	{
		ServerMessenger.GetInstance().SendFlagAndValue(true, -1);
		GameMain.ShowMessage(Strings.PleaseWait());
	}

	/// <summary>
	/// Each `BossType` offers a fixed set of bets, and `perform` maps ids 2001 to 2011 to the
	/// amounts sent. Types 2 and 3 share the same three options, and any other type opens an empty
	/// list.
	/// </summary>
	protected void ShowBetMenu()
	{
		ObjectList list = new ObjectList("menu");
		if (BossRoomScreen.BossType == 0)
		{
			list.Add(new MenuButton("100\n" + Strings.CurrencyLabel(), this, 2001));
			list.Add(new MenuButton("200\n" + Strings.CurrencyLabel(), this, 2002));
			list.Add(new MenuButton("500\n" + Strings.CurrencyLabel(), this, 2003));
			list.Add(new MenuButton("1000\n" + Strings.CurrencyLabel(), this, 2004));
		}
		if (BossRoomScreen.BossType == 1)
		{
			list.Add(new MenuButton("1000\n" + Strings.CurrencyLabel(), this, 2005));
			list.Add(new MenuButton("2000\n" + Strings.CurrencyLabel(), this, 2006));
			list.Add(new MenuButton("5000\n" + Strings.CurrencyLabel(), this, 2007));
			list.Add(new MenuButton("10000\n" + Strings.CurrencyLabel(), this, 2008));
		}
		if (BossRoomScreen.BossType == 2)
		{
			list.Add(new MenuButton("10000\n" + Strings.CurrencyLabel(), this, 2009));
			list.Add(new MenuButton("20000\n" + Strings.CurrencyLabel(), this, 2010));
			list.Add(new MenuButton("50000\n" + Strings.CurrencyLabel(), this, 2011));
		}
		if (BossRoomScreen.BossType == 3)
		{
			list.Add(new MenuButton("10000\n" + Strings.CurrencyLabel(), this, 2009));
			list.Add(new MenuButton("20000\n" + Strings.CurrencyLabel(), this, 2010));
			list.Add(new MenuButton("50000\n" + Strings.CurrencyLabel(), this, 2011));
		}
		GameMain.Scene.Initialize(list, 0);
	}

	/// <summary>
	/// Creates a new entry dialog. OK (1020) sends the field text with `SendRoomName` and confirms
	/// that the password is set; 1019 just closes the dialog.
	/// </summary>
	private void ShowRoomNameDialog()
	{
		GameMain.CardEntry = new CardEntryDialog();
		GameMain.CardEntry.SetupSerialEntry(Strings.RoomPassword(), new MenuButton(string.Empty, this, 1020, null), new MenuButton(string.Empty, this, 1019, null), ArtSprite.AnyText, false);
		GameMain.CardEntry.SwitchToMe();
	}

	/// <summary>
	/// Reuses the existing `GameMain.CardEntry` instead of creating one, so a dialog must already
	/// exist. OK (1021) sends non-empty text with `SendPlayerName` and copies it into
	/// `ActionMenu.ScreenTitle`.
	/// </summary>
	private void ShowPlayerNameDialog()
	{
		GameMain.CardEntry.SetupSerialEntry(Strings.RoomName(), new MenuButton(string.Empty, this, 1021, null), new MenuButton(string.Empty, this, 1019, null), ArtSprite.AnyText, false);
		GameMain.CardEntry.SwitchToMe();
		GameMain.CardEntry.PrimaryField.OpenKeyboard(false);
	}

	protected void StartMatch()
	{
		// Resets the auto controller and shows the tip screen, then raises `IsLoadingRoom` before
		// the leave request is sent. Only after that does it switch to the main menu and clear the
		// map caches.
		BossAutoController.ResetAll();
		TipScreen.GetInstance().SwitchToMe();
		BossRoomScreen.IsLoadingRoom = true;
		ServerMessenger.GetInstance().SendLeaveBoard();
		MainMenu.GetInstance().SwitchToMe();
		MapManager.ImageCache.ClearAll();
		MapManager.Territories.ClearAll();
	}

	/// <summary>
	/// Actions 1022 to 1025 send 8, 6, 4 and 2, the total number of seats across both teams.
	/// </summary>
	protected void ShowMaxPlayerMenu()
	{
		ObjectList list = new ObjectList(" do set max player");
		list.Add(new MenuButton("4 vs 4", this, 1022));
		list.Add(new MenuButton("3 vs 3", this, 1023));
		list.Add(new MenuButton("2 vs 2", this, 1024));
		list.Add(new MenuButton("1 vs 1", this, 1025));
		GameMain.Scene.Initialize(list, 0);
	}

	/// <summary>
	/// Builds the room menu from role and device. The owner also gets the shop, settings and, when
	/// others are seated, kick. On non-touch devices clan and invite are added. Unlike the other
	/// menus, it installs a fresh `ItemCarousel` as `GameMain.Scene`.
	/// </summary>
	private void ShowRoomMenu()
	{
		ObjectList list = new ObjectList();
		if (this.ownerId == GameBootstrap2.Navigator.Id)
		{
			list.Add(this.bossTabButton);
		}
		MenuButton settingsButton = new MenuButton(Strings.LabelSettings(), this, 1027, null);
		MenuButton kickButton = new MenuButton("Kick..", this, 1031, null);
		// Leave is offered when the local player's IsRoomReady flag is clear, or to the owner.
		if (!PlayerManager.Players[(int)BattleScene.LocalSlot].IsRoomReady || this.ownerId == GameBootstrap2.Navigator.Id)
		{
			list.Add(this.leaveButton);
		}
		if (this.ownerId == GameBootstrap2.Navigator.Id)
		{
			list.Add(settingsButton);
		}
		// True when any seated player other than the local one has an id other than -1. It gates
		// both the friend and kick entries.
		bool hasOthers = false;
		for (int i = 0; i < PlayerManager.Players.Length; i++)
		{
			Player player = PlayerManager.Players[i];
			if (player != null && player.Id != GameBootstrap2.Navigator.Id && player.Id != -1)
			{
				hasOthers = true;
				break;
			}
		}
		if (hasOthers)
		{
			list.Add(this.friendButton);
		}
		if (!GameMain.IsTouchDevice)
		{
			list.Add(new MenuButton(Strings.LabelClan(), this, 2000, null));
		}
		if (hasOthers && this.ownerId == GameBootstrap2.Navigator.Id)
		{
			list.Add(kickButton);
		}
		if (!GameMain.IsTouchDevice)
		{
			list.Add(this.InviteButton);
		}
		GameMain.Scene = new ItemCarousel();
		GameMain.Scene.Initialize(list, 0);
	}

	/// <summary>
	/// Closes any dialog before storing the new map. In waiting-room mode it also resets ready
	/// flags, so everyone must ready again for the new map.
	/// </summary>
	public void ChangeMapIndex(sbyte index)
	{
		GameMain.ClearDialog();
		BossRoomScreen.MapIndex = index;
		if (WaitingRoom.IsEnabled)
		{
			this.RefreshOwnerFlags();
		}
	}

	/// <summary>
	/// The player must be seated, because `GetPlayerById` returns null otherwise. `gunIndex` must
	/// be within the 12 entries of `ClassNames`.
	/// </summary>
	public void SetPlayerRank(int playerId, sbyte gunIndex)
	{
		this.GetPlayerById(playerId).GunId = gunIndex;
		this.ShowMessage(playerId, "Doi sung\n" + BossRoomScreen.ClassNames[(int)gunIndex] + " !", 40);
	}

	/// <summary>
	/// Linear scan that returns the first seat holding `playerId`, or -1 when none does.
	/// </summary>
	public int FindSlotIndex(int playerId)
	{
		for (int i = 0; i < PlayerManager.Players.Length; i++)
		{
			Player player = PlayerManager.Players[i];
			if (player != null && player.Id == playerId)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Order matters here. The waiting room takes all input, and an open menu blocks everything
	/// else. Taps are checked before keys, the chat dialog is opened and submitted before the clan
	/// shortcut, and `base.HandleInput` runs before the input state is cleared.
	/// </summary>
	public override void HandleInput()
	{
		if (WaitingRoom.IsEnabled)
		{
			WaitingRoom.UpdateWaitingRoom(this);
			return;
		}
		if (GameMain.Menu.isActive)
		{
			return;
		}
		if (GameMain.IsPointerReleased)
		{
			// The hit area starts 15 px left of and above the first cell and spans 30 px per item,
			// the same spacing `DrawEquipSlots` uses.
			if (GameMain.IsTouchInArea(this.equipBarX - 15, this.equipBarY - 15, Player.Items.Length * 30, 30))
			{
				this.bagButton.Execute();
			}
			// A touch on the top-centre area, where the map info is drawn, opens the shop for the
			// owner only.
			if (this.ownerId == GameBootstrap2.Navigator.Id && GameMain.IsTouchDevice && GameMain.IsTouchInArea(GameMain.HalfWidth - 50, 10, 100, 90) && GameMain.IsTouchDevice)
			{
				this.bossTabButton.Execute();
			}
		}
		if (GameMain.KeyPressed[4] || Screen2.UpKeyDown)
		{
			// With focus on the seat list (0), up moves the row and wraps from 0 to `ListLength -
			// 1`, which is 7. With focus on the equip bar (1), it cycles the item from 0 to 9
			// while picking, and otherwise returns focus to the list's last row.
			if (this.focusArea == 0)
			{
				if (!this.IsListMode)
				{
					this.selectedRow--;
					if (this.selectedRow < 0)
					{
						this.selectedRow = BossRoomScreen.ListLength - 1;
					}
				}
			}
			else if (this.focusArea == 1)
			{
				if (this.isPickingItem)
				{
					this.selectedItem--;
					if (this.selectedItem < 0)
					{
						this.selectedItem = 9;
					}
					this.MoveItemCursor(this.equipBarX - 45, this.equipBarY - 22);
				}
				else
				{
					this.focusArea = 0;
					this.selectedRow = BossRoomScreen.ListLength - 1;
				}
			}
		}
		else if (GameMain.KeyPressed[6] || Screen2.DownKeyDown)
		{
			// Mirrors the up branch: the row wraps from 7 back to 0, the item from 9 to 0, and
			// leaving the equip bar lands on row 0.
			if (this.focusArea == 0)
			{
				if (!this.IsListMode)
				{
					this.selectedRow++;
					if (this.selectedRow > BossRoomScreen.ListLength - 1)
					{
						this.selectedRow = 0;
					}
				}
			}
			else if (this.focusArea == 1)
			{
				if (this.isPickingItem)
				{
					this.selectedItem++;
					if (this.selectedItem > 9)
					{
						this.selectedItem = 0;
					}
					this.MoveItemCursor(this.equipBarX - 45, this.equipBarY - 22);
				}
				else
				{
					this.focusArea = 0;
					this.selectedRow = 0;
				}
			}
		}
		if (GameMain.IsPointerReleased && GameMain.IsTouchInArea(0, 0, 50, 50))
		{
			// Consuming the release here stops the later tap checks in this same call from firing
			// on the same touch.
			GameMain.IsPointerReleased = false;
			if (GameMain.ActiveDialog == null)
			{
				GameMain.CardEntry = new CardEntryDialog();
				GameMain.CardEntry.SetupSerialEntry("Chat", new MenuButton(Strings.Ok(), this, 1, null), new MenuButton(Strings.Close(), this, 2, null), ArtSprite.AnyText, false);
				GameMain.CardEntry.SwitchToMe();
				// On touch devices with a UI scale above 1 the keyboard opens immediately instead
				// of waiting for a tap on the field.
				if (GameMain.IsTouchDevice && GuiPainter.uiScale > 1)
				{
					GameMain.CardEntry.PrimaryField.OpenKeyboard(false);
				}
			}
		}
		if (GameMain.CardEntry.PrimaryField.IsSubmitted && !GameMain.Menu.IsEnteringRoom)
		{
			// The flag is cleared before the chat is sent so the same submission is not sent again
			// on the next frame. It is left alone while the menu is entering a room.
			GameMain.CardEntry.PrimaryField.IsSubmitted = false;
			this.SubmitChat();
		}
		// The clan shortcut at the top right only responds when `ActionMenu2` holds at least two
		// entries, the same condition under which `Draw` shows the chat count badge there.
		if (GameMain.IsTouchDevice && GameMain.Menu.ActionMenu2.GetCount() >= 2 && !GameMain.Menu.isActive && GameMain.IsTouchInArea(GameMain.ScreenWidth - 30, 40, 30, 30) && GameMain.IsPointerReleased)
		{
			GameMain.IsPointerReleased = false;
			GameMain.Menu.ShowClanTab();
			GameMain.Menu.Enter();
		}
		base.HandleInput();
		Screen2.ClearInputState();
	}

	private void MoveItemCursor(int x, int y)
	{
	}

	public void ResetSelection()
	{
	}

	/// <summary>
	/// Runs once per frame. If the local seat is empty it returns right after the rental tick, so
	/// the cooldowns do not count down and the buttons keep their previous assignment.
	/// </summary>
	public override void Update()
	{
		BossAutoRental.Tick();
		if (PlayerManager.Players[(int)BattleScene.LocalSlot] == null)
		{
			return;
		}
		BattleScene.TickChatTimer();
		// Every occupied seat other than those marked -1 updates its AI state here, including the
		// local player.
		for (int i = 0; i < 8; i++)
		{
			Player player = PlayerManager.Players[i];
			if (player != null && player.Id != -1)
			{
				player.UpdateAiState();
			}
		}
		if (this.startCooldown > 0)
		{
			this.startCooldown--;
		}
		if (this.readyCooldown > 0)
		{
			this.readyCooldown--;
		}
		// Centres the equip bar and points at the middle of the first cell. With a 320 px screen
		// and 6 items: 160 - 90 + 15 = 85. This replaces the value set in the constructor.
		this.equipBarX = GameMain.ScreenWidth / 2 - Player.Items.Length * 30 / 2 + 15;
		if (GameMain.IsTouchDevice)
		{
			this.CenterButton = this.InviteButton;
		}
		else
		{
			this.CenterButton = null;
		}
		this.LeftButton = this.menuButton;
		// The owner always gets Start on the right. Others get Ready, except in `BossType` 7,
		// where they also get Start.
		if (this.ownerId == GameBootstrap2.Navigator.Id)
		{
			this.RightButton = this.startButton;
			this.startButton.Label = Strings.Start();
		}
		else
		{
			if (BossRoomScreen.BossType != 7)
			{
				this.RightButton = this.readyButton;
			}
			else
			{
				this.RightButton = this.startButton;
			}
			this.readyButton.Label = Strings.Ready();
			// Shows the alternate ready label for the local player when their IsRoomReady flag is set. The
			// centre button appears only once the start cooldown has expired.
			for (int j = 0; j < PlayerManager.Players.Length; j++)
			{
				Player other = PlayerManager.Players[j];
				if (other != null && other.Id == GameBootstrap2.Navigator.Id && other.IsRoomReady)
				{
					this.readyButton.Label = Strings.CancelReady();
					if (this.startCooldown == 0)
					{
						this.CenterButton = this.readyButton;
					}
					else
					{
						this.CenterButton = null;
					}
				}
			}
		}
		// This block runs after the ready logic above and overrides the centre button set there.
		// For the owner it is the bag when dbi is false. For a non-owner whose IsRoomReady flag is set it
		// is cleared. Otherwise it is the bag when dbi is false.
		if (this.ownerId == GameBootstrap2.Navigator.Id)
		{
			if (!GameMain.IsTouchDevice)
			{
				this.CenterButton = this.bagButton;
			}
		}
		else if (PlayerManager.Players[(int)BattleScene.LocalSlot].IsRoomReady)
		{
			this.CenterButton = null;
		}
		else if (!GameMain.IsTouchDevice)
		{
			this.CenterButton = this.bagButton;
		}
		// While an item is being picked, both side buttons are removed so that only the picker's
		// controls respond.
		if (this.isPickingItem)
		{
			this.LeftButton = (this.RightButton = null);
		}
	}

	/// <summary>
	/// In the normal view, draws the background, seats and players, then the map info (whose
	/// exceptions are discarded) and the equip bar. It then resets the offset and clip so that chat
	/// and icons are drawn in screen coordinates above everything else.
	/// </summary>
	public override void Draw(GuiPainter painter)
	{
		if (WaitingRoom.IsEnabled)
		{
			// The open rental panel takes the input before the room's own controls beneath it.
			if (UnityEngine.Event.current.type != UnityEngine.EventType.Repaint && BossAutoRental.Draw())
			{
				return;
			}
			WaitingRoom.DrawRoomScreen(this, painter);
			// Drawn a second time after the room so the rental panel appears on top. The return
			// value is ignored on this pass.
			BossAutoRental.Draw();
			return;
		}
		BackgroundRenderer.DrawBackground(painter);
		this.DrawSeats(painter);
		this.DrawPlayerNames(painter);
		if (!GameMain.Menu.isActive)
		{
			GameMain.NotifyHeaderLayers(painter);
		}
		try
		{
			this.DrawMapInfo(painter);
		}
		catch (Exception)
		{
		}
		this.DrawEquipSlots(painter, this.equipBarX, this.equipBarY);
		// Adding the negated current offsets returns the painter to the origin. `DrawPlayerNames`
		// reset only the vertical part.
		painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
		painter.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
		BattleScene.DrawChatLog(painter);
		if (GameMain.IsTouchDevice)
		{
			painter.DrawIconAt(BossRoomScreen.ChatIcon, 10, 10, 0, false);
		}
		// Shows a count badge at the top right when `ChatStartIndex` is above zero and no menu is
		// open.
		if (GameMain.Menu.ChatStartIndex > 0 && !GameMain.Menu.isActive)
		{
			painter.DrawIconAt(BossRoomScreen.ChatIcon, GameMain.ScreenWidth - 5, 45, GuiPainter.AlignMiddle | GuiPainter.AlignRight, false);
			TextStyle.YellowBold11.DrawString(painter, GameMain.Menu.ChatStartIndex.ToString() + string.Empty, GameMain.ScreenWidth - 28, 47, 1, TextStyle.BlackText);
		}
		base.Draw(painter);
	}

	/// <summary>
	/// Draws a seat marker at all eight positions, whether or not a player sits there.
	/// </summary>
	private void DrawSeats(GuiPainter painter)
	{
		for (int i = 0; i < 8; i++)
		{
			painter.DrawIconAt(MainMenu.StoneIcon, this.seatX[i], this.seatY[i], GuiPainter.AlignMiddle | GuiPainter.AlignCenterX, false);
		}
	}

	private void DrawMapInfo(GuiPainter painter)
	{
		// When the screen is at least 210 px tall and the map's sprite is loaded, `top` moves down
		// by the sprite height. With a 40 px sprite, `top` becomes 50, and the name, record, fee
		// and bar rows follow at 60, 75, 87 to 90 and 105. Shorter screens skip the map preview
		// and start these rows at 10.
		int top = 10;
		if (GameMain.ScreenHeight >= 210)
		{
			if (SpriteCache.Slots[(int)MapManager.FindMapFileById(BossRoomScreen.MapIndex).StartFlags] != null && SpriteCache.Slots[(int)MapManager.FindMapFileById(BossRoomScreen.MapIndex).StartFlags].Texture != null)
			{
				top = 10 + SpriteCache.Slots[(int)MapManager.FindMapFileById(BossRoomScreen.MapIndex).StartFlags].Texture.GetFrameHeight();
			}
			try
			{
				SpriteCache.DrawSprite(painter, (int)MapManager.FindMapFileById(BossRoomScreen.MapIndex).StartFlags, (float)GameMain.HalfWidth, 10f, 0, GuiPainter.AlignCenterX | GuiPainter.AlignMiddle, false);
				TextStyle.YellowBold11.DrawString(painter, MapManager.FindMapFileById(BossRoomScreen.MapIndex).MapName, GameMain.HalfWidth, top + 10, 2, TextStyle.BlackText);
			}
			catch (Exception)
			{
				// Used when any map lookup or drawing step throws: the random-map image and the
				// text "Unknown" replace the map's own sprite and name.
				painter.DrawIconAt(BossRoomScreen.RandomMapImage, GameMain.HalfWidth, 36, GuiPainter.AlignCenterY | GuiPainter.AlignCenterX, false);
				TextStyle.YellowBold11.DrawString(painter, "Unknown", GameMain.HalfWidth, top + 10, 2, TextStyle.BlackText);
			}
		}
		// Shows the room label followed by `WinCount` and `LossCount`, separated by a dash.
		TextStyle.YellowBold11.DrawString(painter, Strings.Room() + " " + this.WinCount.ToString() + "-" + this.LossCount.ToString(), GameMain.HalfWidth, top + 25, 2, TextStyle.BlackText);
		// The fee row with its money icon only appears for a non-zero fee.
		if (this.entryFee != 0)
		{
			painter.DrawIconAt(ActionMenu.IconMoney, GameMain.HalfWidth - 26, top + 37, 0, false);
			TextStyle.YellowSelected.DrawString(painter, this.entryFee.ToString() + string.Empty, GameMain.HalfWidth - 8, top + 40, 0, TextStyle.BlackText);
		}
		BattleScene.DrawBorderBar(BattleScene.LineColor00, BattleScene.LineColor01, BattleScene.LineColor02, (float)(GameMain.HalfWidth - 25), (float)(top + 55), 50, painter);
		// The bar is 50 px wide and fills `teamOnePercent >> 1` pixels, so 100% fills it and 60%
		// fills 30 px. The two percentages are printed on either side of the bar.
		BattleScene.DrawClippedBar(BattleScene.LineColor20, BattleScene.LineColor21, BattleScene.LineColor22, GameMain.HalfWidth - 25, top + 55, 50, BossRoomScreen.teamOnePercent >> 1, painter);
		TextStyle.YellowValue.DrawString(painter, BossRoomScreen.teamOnePercent.ToString() + string.Empty, GameMain.HalfWidth - 27, top + 52, 1, TextStyle.WhiteText);
		TextStyle.WhitePanelText.DrawString(painter, BossRoomScreen.teamTwoPercent.ToString() + string.Empty, GameMain.HalfWidth + 27, top + 52, 0, TextStyle.WhiteText);
	}

	/// <summary>
	/// Adds up the item counts of seated players, skipping entries marked with id -1, with even
	/// seats counted for team one and odd seats for team two. Both shares become integer
	/// percentages of the total. Counts of 3 and 1 give 75 and 25, while 2 and 1 give 66 and 33
	/// because the division truncates. `DrawMapInfo` reads these fields but this method is not
	/// called from it.
	/// </summary>
	public static void ComputeTeamPercents()
	{
		if (PlayerManager.Players == null)
		{
			return;
		}
		BossRoomScreen.totalStrength = 0;
		BossRoomScreen.teamOnePercent = 0;
		BossRoomScreen.teamTwoPercent = 0;
		for (int i = 0; i < 8; i++)
		{
			Player player = PlayerManager.Players[i];
			if (player != null)
			{
				if (player == null || player.Id != -1)
				{
					BossRoomScreen.totalStrength += player.ItemCount;
				}
			}
		}
		// With no items in play both percentages stay 0, and this early return avoids dividing by
		// zero.
		if (BossRoomScreen.totalStrength == 0)
		{
			return;
		}
		for (int j = 0; j < 8; j++)
		{
			Player other = PlayerManager.Players[j];
			if (other != null)
			{
				if (other == null || other.Id != -1)
				{
					if (j % 2 == 0)
					{
						BossRoomScreen.teamOnePercent += other.ItemCount;
					}
					else
					{
						BossRoomScreen.teamTwoPercent += other.ItemCount;
					}
				}
			}
		}
		BossRoomScreen.teamOnePercent = BossRoomScreen.teamOnePercent * 100 / BossRoomScreen.totalStrength;
		BossRoomScreen.teamTwoPercent = BossRoomScreen.teamTwoPercent * 100 / BossRoomScreen.totalStrength;
	}

	/// <summary>
	/// For each seated player, this adds up team points by seat parity and turns the player toward
	/// the centre. It then draws the character, status icons and the ready or owner tag. The name
	/// and the item count alternate below the seat.
	/// </summary>
	public void DrawPlayerNames(GuiPainter painter)
	{
		this.TeamOneTotal = 0;
		this.TeamTwoTotal = 0;
		for (int i = 0; i < 8; i++)
		{
			Player player = PlayerManager.Players[i];
			if (player != null && player.Id != -1)
			{
				if (i % 2 == 0)
				{
					this.TeamOneTotal += player.RoomPoints;
				}
				else
				{
					this.TeamTwoTotal += player.RoomPoints;
				}
				int bubbleSide;
				if (i % 2 == 0)
				{
					bubbleSide = 0;
				}
				else
				{
					bubbleSide = 2;
				}
				// Writes into `player.Direction`, so drawing also leaves the player facing right
				// (0) on even seats and left (2) on odd seats.
				int facing = player.Direction = ((i % 2 != 0) ? 2 : 0);
				player.enm = -1;
				player.DrawCharacter(painter, this.seatX[i], this.seatY[i]);
				player.DrawOnlineStatus(painter, this.seatX[i] + ((bubbleSide != 2) ? -14 : 15), this.seatY[i] - 27);
				player.DrawStatusIcon(painter, this.seatX[i] + ((facing != 2) ? -5 : 25), this.seatY[i] - 53);
				// The ready tag is not shown for the owner. The owner's own tag is drawn at the
				// same spot instead.
				if (player.IsRoomReady && player.Id != this.ownerId)
				{
					TextStyle.YellowBold11.DrawString(painter, "ok", this.seatX[i] + ((facing != 2) ? 5 : -5), this.seatY[i] - 48, 2, TextStyle.BlackText);
				}
				if (player.Id == this.ownerId)
				{
					TextStyle.YellowBold11.DrawString(painter, Strings.RoomOwner(), this.seatX[i] + ((facing != 2) ? 5 : -5), this.seatY[i] - 48, 2, TextStyle.BlackText);
				}
				TextStyle nameStyle;
				if (i % 2 == 0)
				{
					nameStyle = TextStyle.YellowSeatName;
				}
				else
				{
					nameStyle = TextStyle.YellowValue;
				}
				TextStyle shadowStyle;
				if (i % 2 == 0)
				{
					shadowStyle = TextStyle.BlackListText;
				}
				else
				{
					shadowStyle = TextStyle.BlackListText;
				}
				// In each 60-frame cycle, frames 31 to 59 show the name and frames 0 to 30 show
				// the item count. When the count is zero nothing is shown during those frames.
				if (GameMain.FrameCount % 60 > 30)
				{
					nameStyle.DrawString(painter, player.NameText, (i % 2 != 0) ? (this.seatX[i] + 16) : (this.seatX[i] - 16), this.seatY[i] + 5, (i % 2 != 0) ? 1 : 0, shadowStyle);
				}
				else if (player.ItemCount != 0)
				{
					nameStyle.DrawString(painter, "SM: " + player.ItemCount.ToString(), (i % 2 != 0) ? (this.seatX[i] + 16) : (this.seatX[i] - 16), this.seatY[i] + 5, (i % 2 != 0) ? 1 : 0, shadowStyle);
				}
			}
		}
		if (GameMain.ScreenHeight > 220)
		{
			try
			{
				if (BossRoomScreen.BossType == 5)
				{
					// Maps the map index to a frame. With a `MapOrder` length of 5, a `MapCount`
					// of 10 and a `MapIndex` of 7, this gives 5 - (10 - 7) = 2. An out-of-range
					// result throws, and the catch below discards it.
					int frameIndex = BossRoomScreen.MapOrder.Length - (MapManager.MapCount - (int)BossRoomScreen.MapIndex);
					Player.DrawItemFx((int)BossRoomScreen.MapFrames[frameIndex], GameMain.ScreenWidth / 2, GameMain.ScreenHeight - 95 - ((!GameMain.IsTouchDevice) ? 0 : 4), painter);
				}
			}
			catch (Exception)
			{
			}
		}
		// Resets only the vertical offset; `Draw` resets both afterwards.
		painter.AddOffset(0, -painter.GetOffsetY());
	}

	/// <summary>
	/// `left` and `top` are not used. The panel is placed 80 px above the vertical centre of the
	/// area above the buttons, with a different size on touch devices.
	/// </summary>
	public void DrawHeader(int left, int top, GuiPainter painter)
	{
		int y = (GameMain.ScreenHeight - Screen2.ButtonHeight) / 2 - 80;
		Screen2.DrawTitledPanel(painter, y, (!GameMain.IsTouchDevice) ? 3 : 4, (!GameMain.IsTouchDevice) ? 118 : 138, Strings.WaitingRoom());
	}

	/// <summary>
	/// Requests the clan icon for every non-null entry, including those marked with id -1.
	/// </summary>
	public void SyncPlayerIcons()
	{
		for (int i = 0; i < PlayerManager.Players.Length; i++)
		{
			Player player = PlayerManager.Players[i];
			if (player != null)
			{
				ServerMessenger.GetInstance().RequestCachedIcon((short)player.ClanIconId);
			}
		}
	}

	/// <summary>
	/// Clears both map caches before selecting the current map, so the next map does not draw from
	/// stale images.
	/// </summary>
	public void ResetMapSelection()
	{
		MapManager.ImageCache.ClearAll();
		MapManager.Territories.ClearAll();
		BattleScene.Map.SelectMap((int)BossRoomScreen.MapIndex);
	}

	/// <summary>
	/// Returns the game to the room. It resets the battle view if one is showing, enters the
	/// waiting room, and removes leftover speech bubbles and chat. It then resets the camera,
	/// dialogs and player states, recomputes the seats, and unloads the battle's map layers,
	/// minions and sprite slots.
	/// </summary>
	public override void SwitchToMe()
	{
		if (GameMain.GameScreenView != null && GameMain.CurrentScreen == GameMain.GameScreenView)
		{
			GameMain.GameScreenView.ResetBattle();
		}
		WaitingRoom.EnterRoom(this);
		BattleScene.ClearChat();
		// Walks backwards so that removing a layer does not shift the index of the layers still to
		// be checked.
		for (int i = GameMain.Layers.GetCount() - 1; i >= 0; i--)
		{
			if (GameMain.Layers.GetAt(i) is SpeechBubble2)
			{
				GameMain.Layers.RemoveAt(i);
			}
		}
		Haptics.Play(Haptics.lkp);
		CursorController.ViewY = 0;
		CursorController.ViewX = 0;
		MainMenu.Instance = null;
		BattleScene.IsTrainingMode = false;
		if (GameMain.CurrentScreen == MainMenu.GetInstance())
		{
			BattleScene.ChatLog.ClearAll();
		}
		GameMain.ClearDialog();
		Toast.Clear();
		this.ResetSelection();
		Player.IsShotPending = false;
		if (GameMain.GameScreenView != null)
		{
			GameMain.GameScreenView.ClearTextureRefs();
		}
		BackgroundRenderer.LoadBackground(MapManager.FindMapFileById(BossRoomScreen.MapIndex).BackgroundId);
		GameUtil.Log("show ok");
		GameMain.Menu.CloseMenu();
		for (int i = 0; i < PlayerManager.Players.Length; i++)
		{
			if (PlayerManager.Players[i] != null)
			{
				// Every seated player's `State` returns to 0, including entries that
				// `RemovePlayer` marked with 5 during the battle.
				PlayerManager.Players[i].State = 0;
			}
		}
		// Outside BossType 7, ShowsFiveGuides is cleared for every seated player. In type 7 it is kept.
		if (BossRoomScreen.BossType != 7)
		{
			for (int j = 0; j < 8; j++)
			{
				Player player = PlayerManager.Players[j];
				if (player != null && player.Id != -1)
				{
					player.ShowsFiveGuides = false;
				}
			}
		}
		// Recomputed here so the seats match the current screen size each time the room is shown.
		this.ComputeSeatLayout();
		for (int k = 0; k < 8; k++)
		{
			Player other = PlayerManager.Players[k];
			if (other != null && other.Id != -1)
			{
				other.ewk = (other.ewj = (other.eus = 0));
			}
		}
		base.SwitchToMe();
		// Minions are cleared after `base.SwitchToMe`, so they are gone before the next frame is
		// drawn.
		for (int l = 0; l < PlayerManager.Minions.Length; l++)
		{
			if (PlayerManager.Minions[l] != null)
			{
				PlayerManager.Minions[l] = null;
			}
		}
		if (MainScene.MapLayer != null)
		{
			MainScene.MapLayer.Unload();
		}
		if (MainScene.ItemMapLayer != null)
		{
			MainScene.ItemMapLayer.Unload();
		}
		MainScene.NpcList.ClearAll();
		SpriteCache.ClearSlots();
		MainMenu.GetInstance().ReleaseKillIcons();
	}

	public static void NoOpDraw(GuiPainter painter, int x, int y, int anchor)
	{
	}

	/// <summary>
	/// Draws one frame per item slot, 30 px apart starting at `x`. Each item is clipped to a 22x22
	/// box around its cell, and the clip is restored after every item. Items of category 5 are
	/// drawn 11 px to the right and anchored differently from the rest.
	/// </summary>
	public void DrawEquipSlots(GuiPainter painter, int x, int y)
	{
		for (int i = 0; i < Player.Items.Length; i++)
		{
			painter.DrawIconAt(BattleScene.FrameBox, x + i * 30, y, 3, false);
			if (Player.Items[i] != null)
			{
				painter.SetClip(x + i * 30 - 11, y - 11, 22, 22);
				if (Player.Items[i].Template.Category == 5)
				{
					SpriteCache.DrawUnit(painter, Player.Items[i], (float)(x + i * 30 + 11), (float)y, 0, GuiPainter.AlignCenterY | GuiPainter.AlignRight, true);
				}
				else
				{
					SpriteCache.DrawUnit(painter, Player.Items[i], (float)(x + i * 30), (float)y, 0, 3, true);
				}
				painter.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
			}
		}
		if (this.focusArea == 1 && !this.isPickingItem)
		{
			// The focus highlight blinks: out of every 10 frames, 6 use the first colour and 4 use
			// the second.
			painter.SetColor((GameMain.FrameCount % 10 <= 5) ? 16711680 : 16776960);
			painter.FillRect(x + Item.Columns * 18 - 1, y + 9, 26, 18, false);
		}
	}

	public static void DrawNumber(int value, int x, int y, GuiPainter painter)
	{
		TextStyle.SmallBlack.DrawString(painter, value.ToString() + string.Empty, x, y, 2);
	}

	/// <summary>
	/// Returns the name of the first seat with that id, or an empty string when no seat matches.
	/// </summary>
	public string GetPlayerName(int playerId)
	{
		for (int i = 0; i < PlayerManager.Players.Length; i++)
		{
			Player player = PlayerManager.Players[i];
			if (player != null && player.Id == playerId)
			{
				return player.NameText;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Returns null when the player is not seated, so callers such as `SetPlayerRank` need an id
	/// that is present.
	/// </summary>
	public Player GetPlayerById(int playerId)
	{
		for (int i = 0; i < PlayerManager.Players.Length; i++)
		{
			Player player = PlayerManager.Players[i];
			if (player != null && player.Id == playerId)
			{
				return player;
			}
		}
		return null;
	}

	/// <summary>
	/// The index of each entry in `units` is taken as its seat. The local seat becomes the first
	/// entry owned by the local player. If none is found, `LocalSlot` keeps its previous value.
	/// </summary>
	public void ApplyRoomInfo(int roomOwnerId, int fee, ObjectList units)
	{
		this.entryFee = fee;
		this.SetOwner(roomOwnerId);
		for (int i = 0; i < units.GetCount(); i++)
		{
			if (((UnitData)units.GetAt(i)).Owner == GameBootstrap2.Navigator.Id)
			{
				BattleScene.LocalSlot = (sbyte)i;
				return;
			}
		}
	}

	public void SetOwner(int playerId)
	{
		// This only sets IsRoomReady for the owner and never clears it for others. RefreshOwnerFlags does
		// both.
		this.ownerId = playerId;
		for (int i = 0; i < PlayerManager.Players.Length; i++)
		{
			Player player = PlayerManager.Players[i];
			if (player != null && player.Id == this.ownerId)
			{
				player.IsRoomReady = true;
			}
		}
	}

	/// <summary>
	/// In waiting-room mode the text goes to the room chat. Otherwise a bubble appears 40 px above
	/// the sender's seat, and text from an unseated id is dropped.
	/// </summary>
	public void ShowMessage(int playerId, string text, int duration)
	{
		if (WaitingRoom.IsEnabled)
		{
			WaitingRoom.PostChatMessage(playerId, text);
			return;
		}
		int slot = this.FindSlotIndex(playerId);
		if (slot != -1)
		{
			SpeechBubble2 bubble = new SpeechBubble2();
			bubble.ShowAt(duration, this.seatX[slot], this.seatY[slot] - 40, text);
		}
	}

	public void RequestClose()
	{
		this.closeRequested = true;
	}

	/// <summary>
	/// During a battle (the game screen is current) the entry is kept but blanked and marked with
	/// id -1 and `State` 5, so seat indices stay stable while the battle runs. On any other screen
	/// the seat is cleared to null. Every matching entry is handled, since the loop does not stop
	/// at the first.
	/// </summary>
	public void RemovePlayer(int playerId)
	{
		if (PlayerManager.Players == null)
		{
			return;
		}
		for (int i = 0; i < PlayerManager.Players.Length; i++)
		{
			Player player = PlayerManager.Players[i];
			if (player != null && player.Id == playerId)
			{
				if (GameMain.CurrentScreen == GameMain.GameScreenView)
				{
					player.Id = -1;
					player.NameText = string.Empty;
					player.IsRoomReady = false;
					player.Hp = 0;
					player.State = 5;
					player.HasTurn = false;
				}
				else
				{
					PlayerManager.Players[i] = null;
				}
			}
		}
	}

	/// <summary>
	/// Unlike `SetOwner`, this clears the flag for everyone except the owner, so all other players
	/// must ready again.
	/// </summary>
	public void RefreshOwnerFlags()
	{
		for (int i = 0; i < PlayerManager.Players.Length; i++)
		{
			Player player = PlayerManager.Players[i];
			if (player != null)
			{
				if (player.Id == this.ownerId)
				{
					player.IsRoomReady = true;
				}
				else
				{
					player.IsRoomReady = false;
				}
			}
		}
	}

	/// <summary>
	/// Updates every entry with that id and ignores unknown ids.
	/// </summary>
	public void SetReadyState(int playerId, bool ready)
	{
		for (int i = 0; i < PlayerManager.Players.Length; i++)
		{
			Player player = PlayerManager.Players[i];
			if (player != null && player.Id == playerId)
			{
				player.IsRoomReady = ready;
			}
		}
	}

	/// <summary>
	/// Clears `IsRoomReady` for every seat, the owner included, unlike `RefreshOwnerFlags`, which
	/// keeps the owner set.
	/// </summary>
	public void SetEntryFee(int fee)
	{
		this.entryFee = fee;
		for (int i = 0; i < PlayerManager.Players.Length; i++)
		{
			if (PlayerManager.Players[i] != null)
			{
				PlayerManager.Players[i].IsRoomReady = false;
			}
		}
	}

	public void HandleChatLine(string line)
	{
	}

	/// <summary>
	/// Key codes -1 to -7 count as system keys. `OnKeyDown` uses this to keep them from opening the
	/// chat.
	/// </summary>
	public static bool IsSystemCode(int keyCode)
	{
		return keyCode == -1 || keyCode == -2 || keyCode == -3 || keyCode == -4 || keyCode == -5 || keyCode == -6 || keyCode == -7;
	}

	public override void OnKeyDown(int keyCode)
	{
		if (WaitingRoom.IsEnabled)
		{
			WaitingRoom.HandleKeyCommand(this, keyCode);
			return;
		}
		// Any other key, except 10, opens the chat dialog and forwards the key, so the first typed
		// character lands in the field. This only happens when no scene, menu or dialog is open.
		// It reuses the existing `CardEntry`.
		if (!GameMain.Scene.IsOpen && !GameMain.Menu.isActive && keyCode != 10 && GameMain.ActiveDialog == null && !BossRoomScreen.IsSystemCode(keyCode))
		{
			GameMain.CardEntry.SetupSerialEntry("Chat", new MenuButton(Strings.Ok(), this, 1, null), new MenuButton(Strings.Close(), this, 2, null), ArtSprite.AnyText, false);
			GameMain.CardEntry.SwitchToMe();
			GameMain.CardEntry.PrimaryField.OnKey(keyCode);
			GameMain.CardEntry.PrimaryField.OpenKeyboard(false);
		}
		base.OnKeyDown(keyCode);
	}

	/// <summary>
	/// Each action id has its own independent `if`, and a few branches return early. Ids that match
	/// no branch do nothing.
	/// </summary>
	public void perform(int actionId, object data)
	{
		if (actionId == 1)
		{
			this.SubmitChat();
		}
		if (actionId == 2)
		{
			GameMain.ClearDialog();
		}
		if (actionId == 1001)
		{
			this.ShowRoomMenu();
		}
		if (actionId == 1002)
		{
			this.SubmitChat();
		}
		if (actionId == 1003)
		{
			this.LeaveBossRoom();
		}
		if (actionId == 1004)
		{
			this.ShowFriendMenu();
		}
		if (actionId == 1005)
		{
			this.OpenStore();
		}
		if (actionId == 1006)
		{
			this.SendFlagRequest();
		}
		if (actionId == 1007)
		{
			this.ToggleReady();
		}
		if (actionId == 1008)
		{
			this.StartBossFight();
		}
		if (actionId == 1009)
		{
			// Looks up the local player by id rather than through `LocalSlot`, and leaves `self`
			// null when either list is missing.
			Player self = null;
			if (PlayerManager.Players != null && GameBootstrap2.Navigator != null)
			{
				for (int i = 0; i < PlayerManager.Players.Length; i++)
				{
					if (PlayerManager.Players[i] != null && PlayerManager.Players[i].Id == GameBootstrap2.Navigator.Id)
					{
						self = PlayerManager.Players[i];
						break;
					}
				}
			}
			// A player whose IsRoomReady flag is set and who is not the owner may not leave for the match
			// screen from here.
			if (self != null && self.IsRoomReady && self.Id != this.ownerId)
			{
				GameMain.ShowMessage(Strings.ReadyWaitForOwner());
				return;
			}
			this.StartMatch();
		}
		if (actionId == 1010)
		{
			// Only clears `IsStartEnabled`; nothing is sent.
			this.IsStartEnabled = false;
		}
		if (actionId == 1011)
		{
			this.CancelFriendAction();
		}
		if (actionId == 1012)
		{
			GameMain.Menu.ShowClanTab();
			GameMain.Menu.Enter();
		}
		if (actionId == 1013)
		{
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
		if (actionId == 1014)
		{
			// Steps the map back and wraps around. With `mapCount` 3, index 0 becomes 2.
			if ((int)BossRoomScreen.MapIndex > 0)
			{
				BossRoomScreen.MapIndex -= 1;
			}
			else
			{
				BossRoomScreen.MapIndex = (sbyte)(this.mapCount - 1);
			}
		}
		if (actionId == 1015)
		{
			// One key has three jobs, checked in order: leave list mode, otherwise leave item
			// picking, otherwise step the map forward and wrap from `mapCount - 1` back to 0.
			if (this.IsListMode)
			{
				this.IsListMode = false;
			}
			else if (this.isPickingItem)
			{
				this.isPickingItem = false;
			}
			else if ((int)BossRoomScreen.MapIndex < (int)this.mapCount - 1)
			{
				BossRoomScreen.MapIndex += 1;
			}
			else
			{
				BossRoomScreen.MapIndex = 0;
			}
		}
		if (actionId == 1016)
		{
			Player target = (Player)data;
			ServerMessenger.GetInstance().SendFriendAction(1, target.Id);
			Toast.ShowStatus();
		}
		if (actionId == 1017)
		{
			Player kicked = (Player)data;
			// A player whose IsRoomReady flag is set cannot be kicked. The message is shown and no request
			// is sent.
			if (kicked.IsRoomReady)
			{
				GameMain.ShowMessage(Strings.CannotKickReadyPlayer());
				return;
			}
			ServerMessenger.GetInstance().SendKickPlayer(kicked.Id);
		}
		if (actionId == 1018)
		{
			try
			{
				// Text that is not a number throws, and the catch leaves the dialog open. A
				// negative amount also returns with the dialog still open. An amount above the
				// player's gold closes the dialog and shows the player's balance.
				int amount = int.Parse(GameMain.CardEntry.PrimaryField.GetText());
				if (amount < 0)
				{
					return;
				}
				GameMain.ClearDialog();
				if (amount > GameBootstrap2.Navigator.Gold)
				{
					GameMain.ShowMessage(Strings.NotEnoughGoldYouHave() + GameBootstrap2.Navigator.Gold.ToString());
					return;
				}
				ServerMessenger.GetInstance().SendSetMoney(amount);
				// Changing the bet clears IsRoomReady for every seated player, the same as SetEntryFee
				// does when the server sends a new fee.
				for (int j = 0; j < PlayerManager.Players.Length; j++)
				{
					if (PlayerManager.Players[j] != null)
					{
						PlayerManager.Players[j].IsRoomReady = false;
					}
				}
			}
			catch (Exception)
			{
			}
		}
		if (actionId == 1019)
		{
			GameMain.ClearDialog();
		}
		if (actionId == 1020)
		{
			ServerMessenger.GetInstance().SendRoomName(GameMain.CardEntry.PrimaryField.GetText());
			GameMain.ShowMessage(Strings.RoomPasswordSet());
		}
		if (actionId == 1021)
		{
			if (GameMain.CardEntry.PrimaryField.GetText().Equals(string.Empty))
			{
				return;
			}
			string text = GameMain.CardEntry.PrimaryField.GetText();
			ServerMessenger.GetInstance().SendPlayerName(text);
			ActionMenu.ScreenTitle = text;
			GameMain.ShowMessage(Strings.RoomRenamed());
		}
		// The four ids send the total seat counts chosen in `ShowMaxPlayerMenu`: 8, 6, 4 and 2.
		if (actionId == 1022)
		{
			ServerMessenger.GetInstance().SendSelectedIndex(8);
		}
		if (actionId == 1023)
		{
			ServerMessenger.GetInstance().SendSelectedIndex(6);
		}
		if (actionId == 1024)
		{
			ServerMessenger.GetInstance().SendSelectedIndex(4);
		}
		if (actionId == 1025)
		{
			ServerMessenger.GetInstance().SendSelectedIndex(2);
		}
		if (actionId == 1026)
		{
			this.ShowBetMenu();
		}
		if (actionId == 1028)
		{
			this.ShowRoomNameDialog();
		}
		if (actionId == 1029)
		{
			this.ShowMaxPlayerMenu();
		}
		if (actionId == 1030)
		{
			this.ShowPlayerNameDialog();
		}
		if (actionId == 1027)
		{
			// The settings submenu leads to the bet menu (1026), the password dialog (1028) and
			// the player-count menu (1029).
			ObjectList list = new ObjectList("action 1027");
			list.Add(new MenuButton(Strings.Bet(), this, 1026));
			list.Add(new MenuButton(Strings.RoomPassword(), this, 1028));
			list.Add(new MenuButton(Strings.PlayerCount(), this, 1029));
			GameMain.Scene.Initialize(list, 0);
		}
		if (actionId == 1031)
		{
			this.ShowKickMenu();
		}
		if (actionId == 1032)
		{
			this.ShowViewMenu();
		}
		if (actionId == 1033)
		{
			ServerMessenger.GetInstance().SendResetAll();
		}
		if (actionId == 2000)
		{
			GameMain.Menu.ShowClanTab();
			GameMain.Menu.Enter();
		}
		// Fixed bets from `ShowBetMenu`. Ids 2004 and 2005 both send 1000, and ids 2008 and 2009
		// both send 10000, because neighbouring boss types share those amounts.
		if (actionId == 2001)
		{
			ServerMessenger.GetInstance().SendSetMoney(100);
		}
		if (actionId == 2002)
		{
			ServerMessenger.GetInstance().SendSetMoney(200);
		}
		if (actionId == 2003)
		{
			ServerMessenger.GetInstance().SendSetMoney(500);
		}
		if (actionId == 2004)
		{
			ServerMessenger.GetInstance().SendSetMoney(1000);
		}
		if (actionId == 2005)
		{
			ServerMessenger.GetInstance().SendSetMoney(1000);
		}
		if (actionId == 2006)
		{
			ServerMessenger.GetInstance().SendSetMoney(2000);
		}
		if (actionId == 2007)
		{
			ServerMessenger.GetInstance().SendSetMoney(5000);
		}
		if (actionId == 2008)
		{
			ServerMessenger.GetInstance().SendSetMoney(10000);
		}
		if (actionId == 2009)
		{
			ServerMessenger.GetInstance().SendSetMoney(10000);
		}
		if (actionId == 2010)
		{
			ServerMessenger.GetInstance().SendSetMoney(20000);
		}
		if (actionId == 2011)
		{
			ServerMessenger.GetInstance().SendSetMoney(50000);
		}
	}

	/// <summary>
	/// Indexed by `gunIndex` in `SetPlayerRank`; there are 12 entries, so valid indices are 0 to
	/// 11.
	/// </summary>
	public static string[] ClassNames = new string[]
	{
		"GUNNER",
		"MISS 6",
		"ELECTICIAN",
		"KING KONG",
		"ROCKETER",
		"GRANOS",
		"CHICKY",
		"TARZAN",
		"APACHE",
		"MAGENTA",
		"LASER GIRL",
		"COW GIRL"
	};

	public static sbyte ModeIndex;

	public static sbyte BossType;

	/// <summary>
	/// Sizes `seatX` and `seatY`. `ComputeSeatLayout` writes indices 0 to 7, so the value must be
	/// at least 8.
	/// </summary>
	public static sbyte SlotCount = 8;

	public static sbyte MapIndex = 0;

	public int SelectedSlot;

	public static sbyte[] MapOrder;

	public static sbyte[] MapFrames;

	/// <summary>
	/// Sizes `slotStates` and bounds the wrap of `selectedRow`.
	/// </summary>
	public static sbyte ListLength = 8;

	private int[] seatX;

	private int[] seatY;

	/// <summary>
	/// Static fields are initialised in the order they are written, so `ListLength` is already 8
	/// when this array is created.
	/// </summary>
	public static int[] slotStates = new int[(int)BossRoomScreen.ListLength];

	private int borderSize;

	private int entryFee;

	private int ownerId;

	public static sbyte DefaultMode = 4;

	private int textGap;

	private int iconGap;

	private int cellPadding = 30;

	private int cellWidth = 60;

	private int cellHeight = 30;

	/// <summary>
	/// Upper bound for the map stepping in actions 1014 and 1015.
	/// </summary>
	private sbyte mapCount = 3;

	public static SpriteSet BossSpriteSet;

	public bool IsListMode;

	private bool isPickingItem;

	private int selectedRow;

	private int selectedItem;

	/// <summary>
	/// 0 means the up and down keys move through the seat list, and 1 means they act on the equip
	/// bar.
	/// </summary>
	private int focusArea;

	private int equipBarX;

	public static short DefaultOffset = 0;

	private int equipBarY;

	private int centerY;

	private int centerX;

	private bool closeRequested = false;

	public SpeechBubble2 MessageBubble = new SpeechBubble2();

	public MenuButton ChatButton;

	public MenuButton InviteButton;

	private MenuButton startButton;

	private MenuButton readyButton;

	private MenuButton menuButton;

	private MenuButton leaveButton;

	private MenuButton friendButton;

	private MenuButton bagButton;

	private MenuButton mapLeftButton;

	private MenuButton mapRightButton;

	private MenuButton cancelStartButton;

	private MenuButton cancelFriendButton;

	private MenuButton clanButton;

	private MenuButton bossTabButton;

	private MenuButton flagButton;

	public static Texture2 RandomMapImage;

	public static sbyte[] RoomStates;

	public static bool IsLoadingRoom = false;

	public static Texture2 ChatIcon;

	/// <summary>
	/// Set to 30 by `SubmitChat` and counted down by `Update`.
	/// </summary>
	public int readyCooldown;

	/// <summary>
	/// Set to 30 when readying. While it is non-zero, `ToggleReady` is blocked and the centre ready
	/// button is hidden.
	/// </summary>
	public int startCooldown;

	public bool IsStartEnabled;

	public int LossCount;

	public int WinCount;

	public sbyte TeamOneTotal;

	public sbyte TeamTwoTotal;

	public static bool IsDebug = false;

	/// <summary>
	/// Static working values for `ComputeTeamPercents`, shared by all instances and drawn by
	/// `DrawMapInfo`.
	/// </summary>
	private static int totalStrength;

	private static int teamOnePercent;

	private static int teamTwoPercent;

	public ObjectList BossInfoMenu = new ObjectList("boss info");

	public BossRoomScreen()
	{
		this.ComputeSeatLayout();
		this.ResetSlotStates();
		// A starting estimate only; `Update` recalculates `equipBarX` on every frame.
		this.equipBarX = GameMain.ScreenWidth - 181 >> 1;
		if (Screen2.ScreenHeight < 200)
		{
			this.equipBarY = GameMain.ScreenHeight - (Screen2.ButtonHeight + 18);
		}
		else
		{
			this.equipBarY = GameMain.ScreenHeight - (Screen2.ButtonHeight + 42) + 5;
		}
		this.centerX = GameMain.ScreenWidth / 2 - 80 + 12;
		this.centerY = GameMain.ScreenHeight / 2 - 40;
		// Pushes the equip bar down until it is at least 55 px below the lowest seat. The cap that
		// follows can pull it back up. For example, on a 240 px screen with 20 px buttons, 183
		// rises to 225 and is then capped at 210.
		while (this.equipBarY < this.seatY[7] + 55)
		{
			this.equipBarY++;
		}
		if (this.equipBarY > GameMain.ScreenHeight - 30)
		{
			this.equipBarY = GameMain.ScreenHeight - 30;
		}
		// Cell metrics are tuned for 176, 240 and 320 px widths. Other widths keep the field
		// defaults and zero gaps.
		int screenWidth = GameMain.ScreenWidth;
		switch (screenWidth)
		{
		case 176:
			this.cellPadding = 10;
			this.cellWidth = 40;
			this.cellHeight = 30;
			this.textGap = 15;
			this.iconGap = 3;
			this.borderSize = 2;
			break;
		case 240:
			this.cellPadding = 30;
			this.cellWidth = 60;
			this.cellHeight = 45;
			this.textGap = 20;
			this.iconGap = 10;
			this.borderSize = 8;
			break;
		default:
			if (screenWidth == 320)
			{
				this.cellPadding = 30;
				this.cellWidth = 40;
				this.cellHeight = 33;
				this.textGap = 20;
				this.iconGap = 10;
				this.borderSize = 2;
			}
			break;
		}
		// Each button carries the action id that `perform` dispatches on.
		this.menuButton = new MenuButton("Menu", this, 1001);
		this.ChatButton = new MenuButton("Chat", this, 1002);
		this.leaveButton = new MenuButton(Strings.LeaveRoom(), this, 1003);
		this.friendButton = new MenuButton(Strings.LabelFriends(), this, 1004);
		this.bossTabButton = new MenuButton(Strings.MenuShop(), this, 1005);
		this.flagButton = new MenuButton(Strings.PlantFlag(), this, 1006);
		this.readyButton = new MenuButton(Strings.Ready(), this, 1007);
		this.startButton = new MenuButton(Strings.Start(), this, 1008);
		this.InviteButton = new MenuButton(Strings.Invite(), this, 1009);
		this.cancelStartButton = new MenuButton(Strings.Cancel(), this, 1010);
		this.cancelFriendButton = new MenuButton(Strings.Cancel(), this, 1011);
		this.clanButton = new MenuButton(Strings.LabelClan(), this, 1012);
		this.bagButton = new MenuButton("Balô", this, 1013);
		this.mapLeftButton = new MenuButton("Left", this, 1014);
		this.mapRightButton = new MenuButton(Strings.Cancel(), this, 1015);

		this.LeftButton = this.menuButton;
		this.RightButton = this.InviteButton;

		// On touch devices the invite button becomes a small 34x24 button in the top-right corner,
		// 44 px in from the right edge.
		if (GameMain.IsTouchDevice)
		{
			this.InviteButton.IsLeftAligned = true;
			this.InviteButton.Width = 34;
			this.InviteButton.Height = 24;
			this.InviteButton.PosX = Screen2.ScreenWidth - 44;
			this.InviteButton.PosY = 10;
		}
	}

	/// <summary>
	/// Load failures are discarded and leave the images null.
	/// </summary>
	public static void LoadIcons()
	{
		try
		{
			BossRoomScreen.RandomMapImage = GameMain.LoadImage("/randomMap.png");
			BossRoomScreen.ChatIcon = GameMain.LoadImage("/iconChat.png");
		}
		catch (Exception)
		{
		}
	}

	public static void LogMapCount()
	{
		GameUtil.Log("MM.NUMBMAP= " + MapManager.MapCount.ToString());
	}
}
