/// <summary>
/// Draws a lobby panel and handles its input each frame, choosing the layout by menu.Mode. Modes 18
/// and 21 are handed to RankingWindow and ClanPanel, mode 28 gets a player-info dialog, 9 a friend
/// list, 22 an achievement list, and all other modes a generic list drawn by the menu itself with a
/// scrollable detail pane and up to six action buttons. Draw and HandleInput share static scroll,
/// velocity and drag state. Both call SyncState first, which resets that state whenever the menu,
/// its mode, its sub-mode or the list it shows changes. HandleInput does its work at most once per
/// frame, so repeated calls in one frame do not apply inertia or clicks twice.
/// </summary>
public static class LobbyMenuView {
	/// <summary>
	/// Close, Message, AddFriend and Back are read only by the player-info dialog (mode 28) and its
	/// input handler. All rects here are layout coordinates that InterfaceRenderer.ToScreenRect
	/// converts for drawing.
	/// </summary>
	private static readonly UnityEngine.Rect CloseButtonRect = new UnityEngine.Rect(750f, 113f, 38f, 34f);

	private static readonly UnityEngine.Rect MessageButtonRect = new UnityEngine.Rect(376f, 363f, 126f, 39f);

	private static readonly UnityEngine.Rect AddFriendButtonRect = new UnityEngine.Rect(514f, 363f, 130f, 39f);

	private static readonly UnityEngine.Rect BackButtonRect = new UnityEngine.Rect(656f, 363f, 124f, 39f);

	/// <summary>
	/// Left list area: used as the clip rect, as the origin for rows and, after conversion, as the
	/// hit area for taps and the mouse wheel.
	/// </summary>
	private static readonly UnityEngine.Rect ListRect = new UnityEngine.Rect(43f, 132f, 545f, 345f);

	/// <summary>
	/// Right pane for detail text. Hit tests against it use InterfaceRenderer.VirtualMousePosition
	/// rather than the raw pointer.
	/// </summary>
	private static readonly UnityEngine.Rect DetailRect = new UnityEngine.Rect(630f, 140f, 275f, 225f);

	/// <summary>
	/// Together with cachedMenu and the cached list and player fields, these record what SyncState
	/// saw last time; any mismatch triggers a reset.
	/// </summary>
	private static int cachedSubMode = -1;

	private static int cachedMode = -1;

	private static ActionMenu cachedMenu;

	private static ObjectList cachedFriendList;

	private static ObjectList cachedItemList;

	/// <summary>
	/// Loaded on the first frame that draws the friend pane with no friend selected. If loading
	/// yields null, it is tried again on the next such frame.
	/// </summary>
	private static UnityEngine.Texture2D friendsIcon;

	private static Player cachedPlayer;

	/// <summary>
	/// Scroll speeds in units per second. SmoothScroll consumes them while no drag is active,
	/// ApplyDrag sets them from pointer motion, and each mouse-wheel notch changes them by 180.
	/// </summary>
	private static float listVelocity = 0f;

	private static float detailVelocity = 0f;

	/// <summary>
	/// Unscaled time of the last HandleInput pass that ran, used to derive deltaTime.
	/// </summary>
	private static float lastFrameTime = 0f;

	/// <summary>
	/// Time of the last drag step that moved. ApplyDrag and the release check share it, and a gap
	/// of more than 0.12 s drops inertia.
	/// </summary>
	private static float lastDragTime = 0f;

	/// <summary>
	/// Offset in row-height units, the same units GetRowHeight returns. Row positions divide it by
	/// GuiScale to get layout units.
	/// </summary>
	private static float listScroll = 0f;

	/// <summary>
	/// Pointer y at the previous drag step; the delta is last minus current, so moving the finger
	/// up increases the scroll.
	/// </summary>
	private static float lastPointerY = 0f;

	/// <summary>
	/// Total absolute pointer travel during the current drag; 6 or less on release counts as a tap.
	/// </summary>
	private static float dragDistance = 0f;

	private static float detailScroll = 0f;

	/// <summary>
	/// Recomputed by Draw from measured text heights; HandleInput uses the value from the latest
	/// Draw.
	/// </summary>
	private static float detailScrollMax = 0f;

	private static bool isDragging = false;

	/// <summary>
	/// Decided when the press starts, so a drag keeps scrolling the pane where it began.
	/// </summary>
	private static bool isDraggingDetail = false;

	/// <summary>
	/// -1 means no frame has been processed yet, which makes the first deltaTime 0.
	/// </summary>
	private static int lastFrame = 0 - 1;

	/// <summary>
	/// True only when the GUI is enabled and menu is the active GameMain.Menu. Any popup blocks the
	/// panel except in mode 21, as do the shop, the gem workshop and a valid main-menu target. The
	/// mode must also be one of the listed values.
	/// </summary>
	public static bool IsPanelAvailable(ActionMenu menu)
	{
		// The cast to object forces a reference comparison, so any == overload on ActionMenu is
		// bypassed.
		if (!InterfaceRenderer.GuiEnabled || menu == null || (object)menu != GameMain.Menu || !menu.isActive) {
			return false;
		}
		if (menu.IsPopupOpen && menu.Mode != 21) {
			return false;
		}
		if (ShopWindow.ShouldShowShop(menu) || GemWorkshop.IsWorkshopOpen(menu) || MainMenuUi.IsMenuTargetValid(menu)) {
			return false;
		}
		switch (menu.Mode) {
			case 6:
			case 9:
			case 10:
			case 11:
			case 12:
			case 13:
			case 18:
			case 21:
			case 22:
			case 25:
			case 26:
			case 27:
			case 28:
			case 29:
			case 30:
				return true;
			default:
				return false;
		}
	}

	/// <summary>
	/// Mode 22 rows are 98 scaled by GuiScale, with a minimum of 1; for example, GuiScale 0.8 gives
	/// round(78.4) = 78. Modes 9 and 10 use a fixed 44, and every other mode uses menu.RowHeight
	/// but never less than 28. Callers divide by GuiScale to turn this into layout units.
	/// </summary>
	public static int GetRowHeight(ActionMenu menu)
	{
		if (menu.Mode == 22) {
			return UnityEngine.Mathf.Max(1, UnityEngine.Mathf.RoundToInt(98f * InterfaceRenderer.GuiScale));
		} else {
			return menu.Mode == 9 || menu.Mode == 10 ? 44 : UnityEngine.Mathf.Max(28, menu.RowHeight);
		}
	}

	/// <summary>
	/// Maps the mode to header text; any mode not listed falls back to the last default string.
	/// </summary>
	private static string GetTitle(ActionMenu menu)
	{
		int mode = menu.Mode;
		if (mode == 9) {
			return "Bạn bè";
		} else if (mode == 10) {
			return "Người chơi";
		} else if (mode == 21) {
			return "Biệt đội";
		} else if (mode == 22) {
			return "Thành tích";
		} else if (mode == 6) {
			return "Tin nhắn";
		} else if (mode == 11) {
			return "Nhiệm vụ";
		} else if (mode == 25) {
			return "Khu vực";
		} else if (mode == 28 || mode == 29) {
			return "Thông tin nhân vật";
		}
		return mode == 30 ? "Cộng sự" : "Danh sách";
	}

	/// <summary>
	/// Cheap enough to run on every Draw and HandleInput. Only a change in the menu reference,
	/// SubMode, Mode or the mode-specific data triggers a reset of selection, scroll, velocity and
	/// drag.
	/// </summary>
	private static void SyncState(ActionMenu menu)
	{
		// Outside mode 9 (and 22 or 28 for the other two fields) the cached value is null, so list
		// swaps in other modes do not cause a reset.
		ObjectList friendList = menu.Mode == 9 ? menu.FriendList : null;
		if (cachedMenu != menu || (cachedSubMode != menu.SubMode || (cachedMode != menu.Mode || (cachedFriendList != friendList || cachedItemList != (menu.Mode == 22 ? menu.ItemList : null) || cachedPlayer != (menu.Mode == 28 ? menu.OwnerMenu : null)))))
		{
			cachedMenu = menu;
			cachedSubMode = menu.SubMode;
			cachedMode = menu.Mode;
			cachedFriendList = friendList;
			cachedItemList = menu.Mode == 22 ? menu.ItemList : null;
			cachedPlayer = menu.Mode == 28 ? menu.OwnerMenu : null;
			menu.ClearSelection();
			detailVelocity = 0f;
			listVelocity = 0f;
			detailScroll = 0f;
			listScroll = 0f;
			isDragging = false;
			// The player-info dialog reloads its items each time the shown player or mode changes.
			if (menu.Mode == 28) {
				menu.ReloadItems();
			}
			// Achievements open on the first claimable entry, or on entry 0 when none can be
			// claimed. The list then scrolls so that entry sits at the top; for example, index 3
			// with row height 78 gives 234, clamped to the maximum.
			if (menu.Mode == 22 && menu.VisibleItemCount > 0) {
				int firstClaimable = 0;
				for (int i = 0; i < menu.VisibleItemCount; i++) {
					// Entries that are not a TaskProgress count as not claimable through the
					// null-propagation and GetValueOrDefault.
					if (((menu.ItemList.GetAt(i) as TaskProgress)?.CanClaim).GetValueOrDefault())
					{
						firstClaimable = i;
						break;
					}
				}
				menu.SelectIndex(firstClaimable);
				listScroll = UnityEngine.Mathf.Clamp(firstClaimable * GetRowHeight(menu), 0f, GetMaxListScroll(menu));
			}
		}
		// Cleared on every call, not only when the state changes.
		GameMain.SubMenu = null;
	}

	/// <summary>
	/// Content height (rows × row height) minus the visible list height in the same units, floored
	/// at 0. For example, if the visible height is 345, ten rows of 44 give 440 - 345 = 95, and
	/// eight rows give 0.
	/// </summary>
	private static float GetMaxListScroll(ActionMenu menu)
	{
		return UnityEngine.Mathf.Max(0f, menu.VisibleItemCount * GetRowHeight(menu) - InterfaceRenderer.ToScreenRect(ListRect).height / GuiPainter.uiScale);
	}

	/// <summary>
	/// Shares 858 units among the tabs, capped at 152 each; Max(1, count) prevents division by
	/// zero. Three tabs get 152 each, while eight get 107.25. Each tab is drawn 4 units narrower to
	/// leave a gap.
	/// </summary>
	private static UnityEngine.Rect GetTabRect(int index, int count)
	{
		float width = UnityEngine.Mathf.Min(152f, 858f / UnityEngine.Mathf.Max(1, count));
		return new UnityEngine.Rect(26f + (float)index * width, 72f, width - 4f, 34f);
	}

	/// <summary>
	/// Two-column grid of buttons: index 0 is at (630,380), 1 at (771,380), 2 at (630,418) and 3 at
	/// (771,418). Callers use at most six slots, so the rows reach y 456.
	/// </summary>
	private static UnityEngine.Rect GetActionButtonRect(int index)
	{
		return new UnityEngine.Rect(630 + (index % 2 * 141), 380 + (index / 2 * 38), 133f, 33f);
	}

	/// <summary>
	/// Null when there is no friend list or the entry is not a Player.
	/// </summary>
	private static Player GetFriend(ActionMenu menu, int index)
	{
		return menu.FriendList?.GetAt(index) as Player;
	}

	/// <summary>
	/// Only statuses 2 and 1 get their own text; every other value gets the last one. Keep this in
	/// step with GetStatusColor.
	/// </summary>
	private static string GetStatusText(Player player)
	{
		sbyte status = player.OnlineStatus;
		if (status == 2) {
			return "Đang trong trận";
		} else {
			return status == 1 ? "Trực tuyến" : "Ngoại tuyến";
		}
	}

	private static UnityEngine.Color GetStatusColor(Player player)
	{
		sbyte status = player.OnlineStatus;
		if (status == 2) {
			return new UnityEngine.Color(1f, 0.79f, 0.36f);
		} else {
			return status == 1 ? new UnityEngine.Color(0.48f, 0.95f, 0.69f) : new UnityEngine.Color(0.72f, 0.79f, 0.84f);
		}
	}

	private static void DrawAvatar(GuiPainter painter, Player player, UnityEngine.Rect area)
	{
		AvatarManager.DrawPlayer(player, InterfaceRenderer.ToScreenRect(area));
	}

	/// <summary>
	/// A positive Kind is drawn as a sprite id. A negative Kind draws the clan flag at the area's
	/// center, converted back to painter units by dividing by uiScale. No clan, or Kind 0, draws
	/// nothing.
	/// </summary>
	private static void DrawClanBadge(GuiPainter painter, Player player, UnityEngine.Rect area)
	{
		if (player.Clan != null && player.Clan.Kind != 0) {
			if (player.Clan.Kind > 0) {
				ItemRenderer.DrawSprite(painter, player.Clan.Kind, area, false);
				return;
			}
			UnityEngine.Vector2 center = InterfaceRenderer.ToScreenRect(area).center / GuiPainter.uiScale;
			player.DrawClanFlag(painter, UnityEngine.Mathf.RoundToInt(center.x), UnityEngine.Mathf.RoundToInt(center.y));
		}
	}

	/// <summary>
	/// Counts friends with a status above 0 (both 1 and 2) as online for the header. It then draws
	/// the clipped rows and a detail pane for the selected friend, or a placeholder icon and text
	/// when no friend is selected.
	/// </summary>
	private static void DrawFriends(GuiPainter painter, ActionMenu menu)
	{
		int onlineCount = 0;
		for (int i = 0; i < menu.VisibleItemCount; i++) {
			if ((GetFriend(menu, i)?.OnlineStatus).GetValueOrDefault() > 0) {
				onlineCount++;
			}
		}
		ItemRenderer.DrawCenteredLabel($"{menu.VisibleItemCount} bạn bè  •  {onlineCount} trực tuyến", new UnityEngine.Rect(48f, 73f, 530f, 30f), 18, true);
		if (menu.VisibleItemCount == 0) {
			ItemRenderer.DrawRightLabel("Chưa có bạn bè", ListRect, 23, true);
		}
		// Clamped every frame because the list can shrink between frames.
		listScroll = UnityEngine.Mathf.Clamp(listScroll, 0f, GetMaxListScroll(menu));
		float rowHeight = GetRowHeight(menu) / InterfaceRenderer.GuiScale;
		ItemRenderer.BeginClipRect(ListRect);
		try {
			for (int j = 0; j < menu.VisibleItemCount; j++) {
				Player friend = GetFriend(menu, j);
				// For example, with j = 2, listScroll 30 and GuiScale 0.8, the row top is 132 +
				// (88 - 30) / 0.8 = 204.5.
				UnityEngine.Rect row = new UnityEngine.Rect(ListRect.x, ListRect.y + ((float)j * GetRowHeight(menu) - listScroll) / InterfaceRenderer.GuiScale, ListRect.width, rowHeight - 4f);
				// Null or off-screen rows are skipped but still take up their slot, so the indices
				// stay aligned with taps.
				if (friend == null || !ItemRenderer.Overlaps(row, ListRect)) {
					continue;
				}
				bool isSelected = j == menu.SelectedIndex;
				// The color is restored in finally so that a throwing DrawBox does not tint every
				// later draw.
				UnityEngine.Color previousColor = UnityEngine.GUI.color;
				try {
					UnityEngine.GUI.color = (isSelected ? UnityEngine.Color.white : new UnityEngine.Color(0.76f, 0.76f, 0.76f, 1f));
					ItemRenderer.DrawBox(row, 1, 8);
				} finally {
					UnityEngine.GUI.color = previousColor;
				}
				DrawAvatar(painter, friend, new UnityEngine.Rect(row.x + 11f, row.y + 5f, 43f, row.height - 10f));
				ItemRenderer.DrawCenteredLabel(friend.NameText, new UnityEngine.Rect(row.x + 65f, row.y + 4f, row.width - 274f, row.height * 0.5f), 22, true);
				ItemRenderer.DrawCenteredLabel(friend.GetLevelName(), new UnityEngine.Rect(row.x + 65f, row.y + row.height * 0.51f, row.width - 274f, row.height * 0.4f), 16, true);
				InterfaceRenderer.DrawWrappedLabel(GetStatusText(friend), new UnityEngine.Rect(row.xMax - 199f, row.y, 111f, row.height), UnityEngine.Vector2.zero, 16, false, UnityEngine.TextAnchor.MiddleRight, GetStatusColor(friend), false);
				DrawClanBadge(painter, friend, new UnityEngine.Rect(row.xMax - 79f, row.center.y - 13f, 26f, 26f));
				ItemRenderer.DrawSprite(painter, friend.RankIcon, new UnityEngine.Rect(row.xMax - 43f, row.center.y - 16f, 31f, 32f), false);
			}
		}
		finally {
			// Clipping always ends, even when a row throws.
			ItemRenderer.EndClipRect();
		}
		Player selected = GetFriend(menu, menu.SelectedIndex);
		if (selected != null) {
			DrawAvatar(painter, selected, new UnityEngine.Rect(727f, 148f, 86f, 86f));
			ItemRenderer.DrawRightLabel(selected.NameText, new UnityEngine.Rect(630f, 240f, 280f, 38f), 26, true);
			InterfaceRenderer.DrawWrappedLabel(GetStatusText(selected), new UnityEngine.Rect(630f, 280f, 280f, 27f), UnityEngine.Vector2.zero, 18, false, UnityEngine.TextAnchor.MiddleCenter, GetStatusColor(selected), false);
			ItemRenderer.DrawSprite(painter, selected.RankIcon, new UnityEngine.Rect(659f, 316f, 30f, 30f), false);
			ItemRenderer.DrawCenteredLabel(selected.GetLevelName(), new UnityEngine.Rect(698f, 316f, 166f, 30f), 18, true);
			DrawClanBadge(painter, selected, new UnityEngine.Rect(864f, 316f, 27f, 30f));
			// One action button appears for at least one entry and a second for at least two.
			// Clicks on them are handled by HandleInput's generic entries loop.
			if ((menu.SelectedEntries?.GetCount()).GetValueOrDefault() > 0) {
				ItemRenderer.DrawText("Nhắn tin", GetActionButtonRect(0), true);
			}
			if ((menu.SelectedEntries?.GetCount()).GetValueOrDefault() > 1) {
				ItemRenderer.DrawText("Xóa bạn", GetActionButtonRect(1), false);
			}
		}
		else
		{
			if (friendsIcon == null) {
				friendsIcon = AssetLoader.Load<UnityEngine.Texture2D>("res/gui/lobby-hud/shortcuts/friends");
			}
			if (friendsIcon != null) {
				UnityEngine.GUI.DrawTexture(InterfaceRenderer.ToScreenRect(new UnityEngine.Rect(737f, 188f, 66f, 66f)), friendsIcon, UnityEngine.ScaleMode.ScaleToFit, true);
			}
			ItemRenderer.DrawRightLabel("Chọn một người bạn", new UnityEngine.Rect(630f, 267f, 280f, 32f), 22, true);
		}
	}

	/// <summary>
	/// Draws a dark rounded background, a muted label on the left, and the value from x+132, using
	/// the row width minus 145.
	/// </summary>
	private static void DrawInfoRow(string label, string value, UnityEngine.Rect area)
	{
		InterfaceRenderer.FillRoundedRect(area, new UnityEngine.Color(0.025f, 0.12f, 0.16f), 7f);
		InterfaceRenderer.DrawWrappedLabel(label, new UnityEngine.Rect(area.x + 13f, area.y + 4f, 113f, area.height - 8f), UnityEngine.Vector2.zero, 16, false, UnityEngine.TextAnchor.MiddleLeft, new UnityEngine.Color(0.62f, 0.77f, 0.8f), false);
		ItemRenderer.DrawCenteredLabel(value, new UnityEngine.Rect(area.x + 132f, area.y + 4f, area.width - 145f, area.height - 8f), 19, true);
	}

	/// <summary>
	/// Draw returns before its own BeginPanel and SyncState in mode 28, so this dialog calls them
	/// itself. The buttons are drawn with empty text at the same rects that HandlePlayerInfoInput
	/// tests.
	/// </summary>
	private static void DrawPlayerInfo(GuiPainter painter, ActionMenu menu)
	{
		ItemRenderer.BeginPanel(painter);
		SyncState(menu);
		InterfaceRenderer.DrawScreenDim();
		ItemRenderer.DrawBox(new UnityEngine.Rect(150f, 95f, 660f, 350f), 0, 16);
		ItemRenderer.DrawCenteredLabel("Thông tin nhân vật", new UnityEngine.Rect(178f, 111f, 540f, 38f), 27, true);
		ItemRenderer.DrawText(string.Empty, CloseButtonRect, false);
		Player player = menu.OwnerMenu;
		if (player == null) {
			ItemRenderer.DrawRightLabel("Chưa có thông tin nhân vật", new UnityEngine.Rect(176f, 170f, 608f, 225f), 22, true);
			return;
		}
		InterfaceRenderer.FillRoundedRect(new UnityEngine.Rect(176f, 165f, 175f, 250f), new UnityEngine.Color(0.025f, 0.13f, 0.17f), 10f);
		DrawAvatar(painter, player, new UnityEngine.Rect(197f, 185f, 133f, 133f));
		InterfaceRenderer.DrawWrappedLabel(GetStatusText(player), new UnityEngine.Rect(186f, 337f, 155f, 30f), UnityEngine.Vector2.zero, 18, false, UnityEngine.TextAnchor.MiddleCenter, GetStatusColor(player), false);
		ItemRenderer.DrawCenteredLabel(player.NameText, new UnityEngine.Rect(376f, 164f, 404f, 38f), 28, true);
		ItemRenderer.DrawCenteredLabel($"Level {player.Level}", new UnityEngine.Rect(376f, 199f, 404f, 24f), 18, true);
		DrawInfoRow("Quân hàm", player.GetLevelName(), new UnityEngine.Rect(376f, 228f, 404f, 36f));
		// A negative Power shows the hidden text. Otherwise the value is formatted with group
		// separators from the vi-VN culture.
		string powerText = ((player.Power >= 0) ? player.Power.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("vi-VN")) : "Đã ẩn");
		DrawInfoRow("Lực chiến", powerText, new UnityEngine.Rect(376f, 270f, 404f, 36f));
		string clanText = ((player.Clan != null && !string.IsNullOrEmpty(player.Clan.Name)) ? player.Clan.Name : "Chưa có biệt đội");
		DrawInfoRow("Biệt đội", clanText, new UnityEngine.Rect(376f, 312f, 404f, 36f));
		if ((menu.SelectedEntries?.GetCount()).GetValueOrDefault() > 0) {
			ItemRenderer.DrawText(string.Empty, MessageButtonRect, true);
		}
		// The add-friend button is hidden when there is no Navigator or the player shown is the
		// Navigator. The input handler checks the same condition.
		if (GameBootstrap2.Navigator != null && player.Id != GameBootstrap2.Navigator.Id) {
			ItemRenderer.DrawText(string.Empty, AddFriendButtonRect, false);
		}
		ItemRenderer.DrawText(string.Empty, BackButtonRect, false);
	}

	/// <summary>
	/// Close checks come first, so key 13, Escape, or the close or back rect reported by IsHovered
	/// wins over the other buttons in the same frame.
	/// </summary>
	private static void HandlePlayerInfoInput(ActionMenu menu)
	{
		if (GameMain.KeyPressed[13] || UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape) || ItemRenderer.IsHovered(CloseButtonRect) || ItemRenderer.IsHovered(BackButtonRect)) {
			menu.CloseMenu();
			// Clearing isActive makes IsPanelAvailable return false from the next frame on.
			menu.isActive = false;
			ItemRenderer.ResetLayout();
		} else {
			// Repeats the draw-time guard, so the hidden button cannot send a request.
			if (ItemRenderer.IsHovered(AddFriendButtonRect) && menu.OwnerMenu != null && GameBootstrap2.Navigator != null && menu.OwnerMenu.Id != GameBootstrap2.Navigator.Id) {
				ServerMessenger.GetInstance().SendFriendAdd(menu.OwnerMenu.Id);
				Toast.ShowStatus();
				ItemRenderer.ResetLayout();
				return;
			}
			if ((ItemRenderer.IsHovered(MessageButtonRect) || GameMain.KeyPressed[5]) && (menu.SelectedEntries?.GetCount()).GetValueOrDefault() > 0) {
				((MenuButton)menu.SelectedEntries.GetAt(0)).Execute();
			}
			ItemRenderer.ResetLayout();
		}
	}

	/// <summary>
	/// Drags smaller than 0.01 are ignored. The speed is the actual scroll change after clamping
	/// divided by the elapsed time (at least 0.008 s), limited to ±2600, and velocity moves 70% of
	/// the way toward it. For example, 10 units in 0.016 s gives 625, and starting from 0 the
	/// velocity becomes 437.5. Hitting an edge yields a speed of 0.
	/// </summary>
	private static void ApplyDrag(ref float scroll, ref float velocity, float delta, float max, float now)
	{
		if (!(UnityEngine.Mathf.Abs(delta) < 0.01f)) {
			float previous = scroll;
			scroll = UnityEngine.Mathf.Clamp(scroll + delta, 0f, max);
			float elapsed = now - lastDragTime;
			// A pause longer than 0.12 s discards the old velocity, so a slow drag does not
			// inherit an earlier flick.
			if (elapsed > 0.12f) {
				velocity = 0f;
			}
			float speed = UnityEngine.Mathf.Clamp((scroll - previous) / UnityEngine.Mathf.Max(0.008f, elapsed), -2600f, 2600f);
			velocity = UnityEngine.Mathf.Lerp(velocity, speed, 0.7f);
			lastDragTime = now;
		}
	}

	/// <summary>
	/// Rows are spaced by GetRowHeight / GuiScale, about 98 layout units, but drawn 92 tall, which
	/// leaves a gap of about 6.
	/// </summary>
	private static void DrawAchievements(GuiPainter painter, ActionMenu menu)
	{
		int claimableCount = 0;
		int completedCount = 0;
		for (int i = 0; i < menu.VisibleItemCount; i++) {
			if (menu.ItemList.GetAt(i) is TaskProgress task) {
				if (task.CanClaim) {
					claimableCount++;
				}
				if (task.IsComplete) {
					completedCount++;
				}
			}
		}
		ItemRenderer.DrawCenteredLabel($"{claimableCount} có thể nhận  •  {completedCount}/{menu.VisibleItemCount} đã nhận đủ", new UnityEngine.Rect(48f, 74f, 840f, 29f), 18, true);
		listScroll = UnityEngine.Mathf.Clamp(listScroll, 0f, GetMaxListScroll(menu));
		ItemRenderer.BeginClipRect(ListRect);
		try {
			for (int j = 0; j < menu.VisibleItemCount; j++) {
				if (!(menu.ItemList.GetAt(j) is TaskProgress item)) {
					continue;
				}
				UnityEngine.Rect row = new UnityEngine.Rect(ListRect.x, ListRect.y + ((float)j * GetRowHeight(menu) - listScroll) / InterfaceRenderer.GuiScale, ListRect.width, 92f);
				if (!ItemRenderer.Overlaps(row, ListRect)) {
					continue;
				}
				InterfaceRenderer.FillRoundedRect(row, (j == menu.SelectedIndex) ? new UnityEngine.Color(0.07f, 0.32f, 0.36f) : new UnityEngine.Color(0.035f, 0.16f, 0.2f), 11f);
				UnityEngine.Color accent = (item.CanClaim ? new UnityEngine.Color(0.48f, 0.95f, 0.69f) : (item.IsComplete ? new UnityEngine.Color(0.7f, 0.8f, 0.83f) : new UnityEngine.Color(1f, 0.79f, 0.36f)));
				InterfaceRenderer.FillRect(new UnityEngine.Rect(row.x, row.y + 8f, 3f, 76f), accent);
				ItemRenderer.DrawCenteredLabel(item.Name, new UnityEngine.Rect(row.x + 14f, row.y + 5f, 320f, 28f), 22, true);
				ItemRenderer.DrawCenteredLabel($"Bậc {item.Level}", new UnityEngine.Rect(row.xMax - 100f, row.y + 5f, 86f, 28f), 17, true);
				InterfaceRenderer.DrawWrappedLabel(item.StatusText, new UnityEngine.Rect(row.x + 14f, row.y + 35f, 245f, 23f), UnityEngine.Vector2.zero, 16, false, UnityEngine.TextAnchor.MiddleLeft, accent, false);
				ItemRenderer.DrawCenteredLabel($"{item.Progress} / {item.Goal}", new UnityEngine.Rect(row.xMax - 235f, row.y + 35f, 220f, 23f), 16, true);
				UnityEngine.Rect bar = new UnityEngine.Rect(row.x + 14f, row.y + 69f, row.width - 28f, 9f);
				InterfaceRenderer.FillRoundedRect(bar, new UnityEngine.Color(0.015f, 0.08f, 0.11f), 4f);
				// Reward is used as a percentage of the bar width: Reward 40 on the 517-wide bar
				// (545 - 28) gives 206.8. With Reward 0 the fill is skipped.
				bar.width *= item.Reward / 100f;
				if (bar.width > 0f) {
					InterfaceRenderer.FillRoundedRect(bar, accent, 4f);
				}
			}
		}
		finally {
			ItemRenderer.EndClipRect();
		}
		// The thumb length is proportional to the visible share, with a minimum of 26. For
		// example, with GuiScale 1 and a maximum of 345, it is 345 × 345 / 690 = 172.5. It moves
		// from the top to the bottom as listScroll goes from 0 to the maximum.
		float maxScroll = GetMaxListScroll(menu);
		if (maxScroll > 0f) {
			float viewHeight = ListRect.height * InterfaceRenderer.GuiScale;
			float thumbHeight = UnityEngine.Mathf.Max(26f, ListRect.height * viewHeight / (viewHeight + maxScroll));
			InterfaceRenderer.FillRoundedRect(new UnityEngine.Rect(591f, ListRect.y, 3f, ListRect.height), new UnityEngine.Color(0.025f, 0.1f, 0.13f), 2f);
			InterfaceRenderer.FillRoundedRect(new UnityEngine.Rect(590f, ListRect.y + ((ListRect.height - thumbHeight) * listScroll / maxScroll), 5f, thumbHeight), new UnityEngine.Color(0.48f, 0.79f, 0.8f), 3f);
		}
		// The index is range-checked before GetAt, because SelectedIndex can be -1 after
		// ClearSelection.
		TaskProgress selected = ((menu.SelectedIndex >= 0 && menu.SelectedIndex < menu.VisibleItemCount) ? (menu.ItemList.GetAt(menu.SelectedIndex) as TaskProgress) : null);
		if (selected == null) {
			ItemRenderer.DrawRightLabel("Chưa có thành tích", DetailRect, 22, true);
			return;
		}
		ItemRenderer.DrawCenteredLabel(selected.Name, new UnityEngine.Rect(630f, 140f, 275f, 40f), 25, true);
		ItemRenderer.DrawCenteredLabel(selected.Description, new UnityEngine.Rect(630f, 188f, 275f, 90f), 19, true);
		ItemRenderer.DrawCenteredLabel($"Tiến độ: {selected.Progress} / {selected.Goal}", new UnityEngine.Rect(630f, 285f, 275f, 30f), 18, true);
		ItemRenderer.DrawCenteredLabel(selected.StatusText, new UnityEngine.Rect(630f, 321f, 275f, 30f), 20, true);
		ItemRenderer.DrawCenteredLabel($"Phần thưởng: {selected.Cost} kim cương", new UnityEngine.Rect(630f, 355f, 275f, 30f), 19, true);
		// The claim button uses action slot 2, the same slot HandleInput tests. Otherwise a line
		// explains why nothing can be claimed, with the busy state shown separately.
		if (selected.CanClaim) {
			ItemRenderer.DrawText("Nhận thưởng", GetActionButtonRect(2), true);
		} else {
			ItemRenderer.DrawCenteredLabel(selected.IsComplete ? "Đã nhận toàn bộ phần thưởng" : (selected.isBusy ? "Đang chờ máy chủ xác nhận" : "Hoàn thành mục tiêu để nhận"), new UnityEngine.Rect(630f, 410f, 275f, 66f), 17, true);
		}
		if (GameBootstrap2.Navigator != null) {
			ItemRenderer.DrawStatRange(painter, GameBootstrap2.Navigator.Experience, GameBootstrap2.Navigator.ExperienceMax, new UnityEngine.Rect(48f, 483f, 530f, 24f));
		}
	}

	/// <summary>
	/// Modes 18, 21 and 28 fully replace this layout. Modes 9 and 22 share the frame, title and
	/// tabs but return before the generic list and detail pane.
	/// </summary>
	public static void Draw(GuiPainter painter, ActionMenu menu)
	{
		if (menu.Mode == 18) {
			RankingWindow.Draw(painter, menu);
			return;
		}
		if (menu.Mode == 21) {
			ClanPanel.Draw(painter, menu);
			return;
		}
		if (menu.Mode == 28) {
			DrawPlayerInfo(painter, menu);
			return;
		}
		ItemRenderer.BeginPanel(painter);
		SyncState(menu);
		InterfaceRenderer.DrawScreenDim();
		ItemRenderer.DrawBox(new UnityEngine.Rect(10f, 8f, 940f, 524f), 0, 20);
		ItemRenderer.DrawCenteredLabel(GetTitle(menu), new UnityEngine.Rect(48f, 27f, 750f, 40f), 30, true);
		ItemRenderer.DrawText("X", new UnityEngine.Rect(882f, 29f, 44f, 38f), false);
		// TextLines must not be null here; tabs are drawn only when there are at least two.
		string[] tabs = menu.TextLines;
		if (tabs.Length > 1) {
			for (int i = 0; i < tabs.Length; i++) {
				ItemRenderer.DrawText(tabs[i], GetTabRect(i, tabs.Length), i == menu.SubMode);
			}
		}
		ItemRenderer.DrawBox(new UnityEngine.Rect(28f, 112f, 570f, 400f), 1, 14);
		ItemRenderer.DrawBox(new UnityEngine.Rect(610f, 112f, 320f, 400f), 1, 14);
		if (menu.Mode == 9) {
			DrawFriends(painter, menu);
			return;
		}
		if (menu.Mode == 22) {
			DrawAchievements(painter, menu);
			return;
		}
		UnityEngine.Rect screenRect = InterfaceRenderer.ToScreenRect(ListRect);
		float scale = GuiPainter.uiScale;
		listScroll = UnityEngine.Mathf.Clamp(listScroll, 0f, GetMaxListScroll(menu));
		// The list rect is converted to screen space and back through uiScale, so DrawScaled gets
		// painter units plus the current scroll.
		menu.DrawScaled(painter, new UnityEngine.Rect(screenRect.x / scale, screenRect.y / scale, screenRect.width / scale, screenRect.height / scale), listScroll);
		ItemRenderer.BeginPanel(painter);
		string[] labels = menu.ActionLabelsList;
		float totalHeight = 0f;
		if (labels != null && labels.Length != 0) {
			System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();
			string[] source = labels;
			for (int j = 0; j < source.Length; j++) {
				// Removes each segment enclosed by a pair of '|', bars included: "a|x|b" becomes
				// "ab". Null labels become empty.
				string line = System.Text.RegularExpressions.Regex.Replace((source[j] ?? string.Empty), "\\|[^|]*\\|", string.Empty);
				lines.Add(line);
				totalHeight += UnityEngine.Mathf.Max(25f, InterfaceRenderer.MeasureTextHeight(line, DetailRect.width - 10f, 17) + 5f);
			}
			// The content is taller than the 225-unit pane by this much; for example, lines
			// totalling 300 give a maximum of 75.
			detailScrollMax = UnityEngine.Mathf.Max(0f, totalHeight - DetailRect.height);
			detailScroll = UnityEngine.Mathf.Clamp(detailScroll, 0f, detailScrollMax);
			UnityEngine.Rect detailScreenRect = InterfaceRenderer.ToScreenRect(DetailRect);
			UnityEngine.GUI.BeginGroup(detailScreenRect);
			float y = DetailRect.y - detailScroll;
			foreach (string item in lines) {
				float lineHeight = UnityEngine.Mathf.Max(25f, InterfaceRenderer.MeasureTextHeight(item, DetailRect.width - 10f, 17) + 5f);
				InterfaceRenderer.DrawWrappedLabel(item, new UnityEngine.Rect(DetailRect.x, y, DetailRect.width - 10f, lineHeight), detailScreenRect.position, 17, false, UnityEngine.TextAnchor.MiddleLeft, null, false);
				y += lineHeight;
			}
			UnityEngine.GUI.EndGroup();
		} else {
			detailScrollMax = 0f;
			ItemRenderer.DrawRightLabel("Chọn một mục để xem thông tin", DetailRect, 20, false);
		}
		// DetailRows take priority over SelectedEntries. At most six buttons are drawn, with the
		// first one highlighted; HandleInput uses the same order and limit.
		string[][] detailRows = menu.DetailRows;
		if (detailRows != null) {
			for (int k = 0; k < detailRows.Length && k < 6; k++) {
				ItemRenderer.DrawText(string.Join(" ", detailRows[k]), GetActionButtonRect(k), k == 0);
			}
		}
		ObjectList entries = menu.SelectedEntries;
		if (detailRows == null && entries != null) {
			for (int l = 0; l < entries.GetCount() && l < 6; l++) {
				ItemRenderer.DrawText(((MenuButton)entries.GetAt(l)).Label, GetActionButtonRect(l), l == 0);
			}
		}
		Player navigator = GameBootstrap2.Navigator;
		if (navigator != null) {
			ItemRenderer.DrawStatRange(painter, navigator.Experience, navigator.ExperienceMax, new UnityEngine.Rect(48f, 483f, 530f, 24f));
		}
	}

	/// <summary>
	/// Per frame, after delegation and the frame guard: input is blocked while overlays are open,
	/// then come inertia, close, tabs, wheel, press, drag, release or tap, keyboard stepping, and
	/// finally the claim or action buttons. Each action that fires returns early, so only one
	/// happens per frame.
	/// </summary>
	public static void HandleInput(ActionMenu menu)
	{
		if (menu.Mode == 18) {
			RankingWindow.Update(menu);
			return;
		}
		if (menu.Mode == 21) {
			ClanPanel.HandleInput(menu);
			return;
		}
		InterfaceRenderer.UpdateScale(0.8f);
		SyncState(menu);
		// SyncState still runs on repeated calls, but the rest runs once per frame.
		if (lastFrame == UnityEngine.Time.frameCount) {
			return;
		}
		float now = UnityEngine.Time.unscaledTime;
		// Capped at 0.05 s, so a 0.2 s hitch advances the inertia as if only 0.05 s had passed.
		float deltaTime = ((lastFrame < 0) ? 0f : UnityEngine.Mathf.Clamp(now - lastFrameTime, 0f, 0.05f));
		lastFrame = UnityEngine.Time.frameCount;
		lastFrameTime = now;
		// While a dialog, toast or scene is open, any drag ends and all inertia stops.
		if (GameMain.ActiveDialog != null || Toast.IsActive || GameMain.Scene.IsOpen) {
			isDragging = false;
			detailVelocity = (listVelocity = 0f);
			return;
		}
		if (menu.Mode == 28) {
			HandlePlayerInfoInput(menu);
			return;
		}
		if (!isDragging) {
			listScroll = MainMenuUi.SmoothScroll(listScroll, ref listVelocity, deltaTime, GetMaxListScroll(menu));
			detailScroll = MainMenuUi.SmoothScroll(detailScroll, ref detailVelocity, deltaTime, detailScrollMax);
		}
		if (GameMain.KeyPressed[13] || ItemRenderer.IsHovered(new UnityEngine.Rect(882f, 29f, 44f, 38f))) {
			menu.CloseMenu();
			menu.isActive = false;
			ItemRenderer.ResetLayout();
			return;
		}
		string[] tabs = menu.TextLines;
		if (tabs.Length > 1) {
			for (int i = 0; i < tabs.Length; i++) {
				// Tabs switch through IsDraggingWithin, not IsHovered.
				if (InterfaceRenderer.IsDraggingWithin(GetTabRect(i, tabs.Length))) {
					menu.SelectSubTab(i);
					ItemRenderer.ResetLayout();
					return;
				}
			}
		}
		UnityEngine.Rect screenRect = InterfaceRenderer.ToScreenRect(ListRect);
		float scale = GuiPainter.uiScale;
		UnityEngine.Rect listArea = new UnityEngine.Rect(screenRect.x / scale, screenRect.y / scale, screenRect.width / scale, screenRect.height / scale);
		UnityEngine.Vector2 pointer = new UnityEngine.Vector2(GameMain.PointerX, GameMain.PointerY);
		// Wheel input is ignored during a drag. A notch up (positive y) lowers velocity toward the
		// top; the list amount is scaled by GuiScale, and both are limited to ±1800.
		if (!isDragging && UnityEngine.Input.mouseScrollDelta.y != 0f) {
			if (DetailRect.Contains(InterfaceRenderer.VirtualMousePosition)) {
				detailVelocity = UnityEngine.Mathf.Clamp(detailVelocity - UnityEngine.Input.mouseScrollDelta.y * 180f, -1800f, 1800f);
			} else if (listArea.Contains(pointer)) {
				listVelocity = UnityEngine.Mathf.Clamp(listVelocity - UnityEngine.Input.mouseScrollDelta.y * 180f * InterfaceRenderer.GuiScale, -1800f, 1800f);
			}
		}
		// A press in either pane starts a drag. IsTouched is cleared so later handlers do not see
		// the same press.
		if (GameMain.IsTouched && (listArea.Contains(pointer) || DetailRect.Contains(InterfaceRenderer.VirtualMousePosition))) {
			isDragging = true;
			isDraggingDetail = DetailRect.Contains(InterfaceRenderer.VirtualMousePosition);
			lastPointerY = pointer.y;
			dragDistance = 0f;
			listVelocity = (detailVelocity = 0f);
			lastDragTime = now;
			GameMain.IsTouched = false;
		}
		if (isDragging && (GameMain.IsPointerDown || GameMain.IsPointerReleased)) {
			float dragDelta = lastPointerY - pointer.y;
			lastPointerY = pointer.y;
			dragDistance += UnityEngine.Mathf.Abs(dragDelta);
			if (isDraggingDetail) {
				// Detail scroll is in layout units, so the pointer delta is divided by GuiScale;
				// the list uses the raw delta.
				ApplyDrag(ref detailScroll, ref detailVelocity, dragDelta / InterfaceRenderer.GuiScale, detailScrollMax, now);
			} else {
				ApplyDrag(ref listScroll, ref listVelocity, dragDelta, GetMaxListScroll(menu), now);
			}
		}
		if (isDragging && GameMain.IsPointerReleased) {
			isDragging = false;
			// Inertia is kept only for a real drag (more than 6) released within 0.12 s of its
			// last movement.
			if (dragDistance <= 6f || now - lastDragTime > 0.12f) {
				listVelocity = (detailVelocity = 0f);
			}
			if (dragDistance > 6f) {
				ItemRenderer.ResetLayout();
				return;
			}
			if (!isDraggingDetail && listArea.Contains(pointer)) {
				// For a tap 40 below the list top with scroll 100 and row height 44, the row is
				// floor(140 / 44) = 3.
				int row = UnityEngine.Mathf.FloorToInt((pointer.y - listArea.y + listScroll) / GetRowHeight(menu));
				menu.SelectIndex(row);
				detailScroll = (detailVelocity = 0f);
				ItemRenderer.ResetLayout();
				return;
			}
		}
		// A drag ends if the pointer is neither down nor just released.
		if (isDragging && !GameMain.IsPointerDown && !GameMain.IsPointerReleased) {
			isDragging = false;
			detailVelocity = (listVelocity = 0f);
		}
		// Keys 2 and 8 move the selection by -1 and +1, and with no selection it jumps to 0. The
		// scroll then changes only as much as needed to show the row. For index 10, row height 44
		// and area height 345, listScroll is held between 139 and 440.
		int direction = (GameMain.KeyPressed[2] ? (-1) : (GameMain.KeyPressed[8] ? 1 : 0));
		if (direction != 0 && menu.VisibleItemCount > 0) {
			detailVelocity = (listVelocity = 0f);
			int index = UnityEngine.Mathf.Clamp((menu.SelectedIndex < 0) ? 0 : (menu.SelectedIndex + direction), 0, menu.VisibleItemCount - 1);
			menu.SelectIndex(index);
			float rowTop = index * GetRowHeight(menu);
			listScroll = UnityEngine.Mathf.Clamp(listScroll, UnityEngine.Mathf.Max(0f, rowTop + GetRowHeight(menu) - listArea.height), rowTop);
			ItemRenderer.ResetLayout();
		} else if (menu.Mode == 22) {
			TaskProgress task = ((menu.SelectedIndex >= 0 && menu.SelectedIndex < menu.VisibleItemCount) ? (menu.ItemList.GetAt(menu.SelectedIndex) as TaskProgress) : null);
			// Claiming needs a claimable task plus a hit on action slot 2 or key 5. In all other
			// cases the frame's keys are cleared, and touches too when the pointer is up.
			if (task == null || !task.CanClaim || (!ItemRenderer.IsHovered(GetActionButtonRect(2)) && !GameMain.KeyPressed[5])) {
				GameMain.ClearKeyState();
				if (!GameMain.IsPointerDown) {
					GameMain.ResetTouchState();
				}
			}
			else
			{
				menu.perform(70001, task);
				ItemRenderer.ResetLayout();
			}
		} else {
			// Same priority as Draw: DetailRows choose a row, and only without them are
			// SelectedEntries executed.
			string[][] detailRows = menu.DetailRows;
			if (detailRows != null) {
				for (int j = 0; j < detailRows.Length && j < 6; j++) {
					if (ItemRenderer.IsHovered(GetActionButtonRect(j))) {
						menu.SelectDetailRow(j);
						ItemRenderer.ResetLayout();
						return;
					}
				}
			}
			ObjectList entries = menu.SelectedEntries;
			if (detailRows == null && entries != null) {
				for (int k = 0; k < entries.GetCount() && k < 6; k++) {
					if (ItemRenderer.IsHovered(GetActionButtonRect(k))) {
						((MenuButton)entries.GetAt(k)).Execute();
						ItemRenderer.ResetLayout();
						return;
					}
				}
			}
			GameMain.ClearKeyState();
			if (!GameMain.IsPointerDown) {
				GameMain.ResetTouchState();
			}
		}
	}
}
