/*
 * Draws and drives a scrollable ranking screen with a row of tabs for player leaderboards plus one
 * extra last tab that switches to a clan leaderboard. Draw paints the frame, tabs, list and side
 * panel from the menu's current sub-mode, Player.Rankings and menu.PartyMembers. Update runs input
 * at most once per frame: wheel, drag with momentum, taps, key steps and the close action. Draw
 * and Update share static scroll, velocity, drag and selection state. EnsureTabs must build the
 * tab titles before either of them reads tabTitles, and Reset clears all of it so the next open
 * starts fresh.
 */
using System.Collections.Generic;
using UnityEngine;

public static class RankingWindow
{
	private const float TabGap = 7f;

	/// <summary>
	/// Horizontal distance between the starts of neighbouring tabs. A tab is drawn 113.2 wide,
	/// which is this stride minus TabGap.
	/// </summary>
	private const float TabStride = 120.2f;

	/// <summary>
	/// True while the last tab is active. In that state GetPlayers returns an empty array and the
	/// clan list is drawn instead of players.
	/// </summary>
	private static bool showClans;

	private static readonly Rect TabBarRect = new Rect(38f, 67f, 594f, 37f);

	private static readonly Rect ListRect = new Rect(38f, 151f, 574f, 327f);

	private static readonly Rect SidePanelRect = new Rect(642f, 67f, 286f, 423f);

	private static readonly Rect CloseRect = new Rect(877f, 21f, 43f, 33f);

	private static readonly Rect MyRankButtonRect = new Rect(674f, 443f, 222f, 37f);

	/// <summary>
	/// Vertical distance between list rows. Rows are 60 tall, so each row leaves a 5-unit gap,
	/// which GetMaxListScroll subtracts once.
	/// </summary>
	private const float RowStride = 65f;

	private const float TapDelay = 0.1f;

	private static string[] tabTitles;

	/// <summary>
	/// Scroll offsets are in virtual UI units, from 0 up to MaxTabScroll or GetMaxListScroll. The
	/// velocities carry fling momentum that MainMenuUi.SmoothScroll consumes while no drag is held.
	/// </summary>
	private static float tabScroll;

	private static float listScroll;

	private static float tabVelocity;

	private static float listVelocity;

	private static float lastFrameTime;

	/// <summary>
	/// Time of the last applied drag movement. ApplyDrag and the release check use it to drop
	/// momentum after a pause longer than 0.1 seconds.
	/// </summary>
	private static float lastDragTime;

	/// <summary>
	/// dragStart anchors the tap test and the 6-unit slop check, and dragLast holds the previous
	/// pointer so each frame scrolls by the difference.
	/// </summary>
	private static Vector2 dragStart;

	private static Vector2 dragLast;

	private static bool draggingTabs;

	private static bool draggingList;

	private static bool dragMoved;

	private static readonly Color AccentColor = new Color(0.33f, 0.77f, 0.84f);

	private static readonly Color DividerColor = new Color(0.32f, 0.42f, 0.48f);

	private static readonly Color MutedColor = new Color(0.73f, 0.81f, 0.86f);

	private static readonly Color CreamColor = new Color(0.98f, 0.93f, 0.78f);

	private static readonly Color GoldColor = new Color(1f, 0.81f, 0.31f);

	/// <summary>
	/// Index into menu.PartyMembers of the highlighted clan, or -1 for none. While it is -1, the
	/// side panel falls back to the clan whose Rarity is 1.
	/// </summary>
	private static int selectedClan = -1;

	private static readonly Dictionary<string, Texture2D> textureCache = new Dictionary<string, Texture2D>();

	/// <summary>
	/// Base positions of the six twinkling sparks around the leader avatar in the side panel. Each
	/// one gets its own phase in DrawLeaderEffects.
	/// </summary>
	private static readonly Vector2[] SparkPoints = new Vector2[6]
	{
		new Vector2(707f, 157f),
		new Vector2(854f, 142f),
		new Vector2(870f, 193f),
		new Vector2(705f, 225f),
		new Vector2(845f, 240f),
		new Vector2(745f, 136f)
	};

	/// <summary>
	/// Time.frameCount of the last processed Update, so repeat calls in one frame do nothing. At -1
	/// the first frame uses a delta time of zero.
	/// </summary>
	private static int lastUpdateFrame = -1;

	private static int GetActiveTab(ActionMenu menu)
	{
		// The clan tab is always the last title, so its index is derived from the array length
		// rather than from menu.SubMode.
		if (!showClans)
		{
			return menu.SubMode;
		}
		return tabTitles.Length - 1;
	}

	private static int GetClanCount(ActionMenu menu)
	{
		return menu.PartyMembers?.Length ?? 0;
	}

	public static void Reset()
	{
		// Clearing tabTitles makes the next EnsureTabs rebuild the titles from the menu and scroll
		// the current tab into view again.
		tabTitles = null;
		showClans = false;
		selectedClan = -1;
		listVelocity = (tabVelocity = (listScroll = (tabScroll = 0f)));
		lastUpdateFrame = -1;
		dragMoved = (draggingList = (draggingTabs = false));
	}

	private static void EnsureTabs(ActionMenu menu)
	{
		// This runs on every Draw and Update call, so GameMain.SubMenu stays null while the window
		// is open, even after the tabs exist.
		GameMain.SubMenu = null;
		if (tabTitles != null)
		{
			return;
		}
		// The menu's own titles come first and one clan entry is appended, so the clan tab index
		// equals menu.TextLines.Length.
		List<string> list = new List<string>(menu.TextLines);
		list.Add("TOP đội");
		tabTitles = list.ToArray();
		menu.ClearSelection();
		ScrollTabIntoView(menu.SubMode);
	}

	private static Player[] GetPlayers(ActionMenu menu)
	{
		if (showClans)
		{
			return System.Array.Empty<Player>();
		}
		// The rankings are indexed by tab. A missing table, a null entry or an out-of-range
		// sub-mode all give an empty list, which callers show as the no-data state.
		Player[][] lists = Player.Rankings;
		int tab = menu.SubMode;
		if (lists == null || tab < 0 || tab >= lists.Length || lists[tab] == null)
		{
			return System.Array.Empty<Player>();
		}
		return lists[tab];
	}

	internal static string FormatScore(Player player, int tab)
	{
		// On the LV tab the score shows level and progress, for example Level 12 with progress 45
		// gives "12+45%". Every other tab uses the player's ScoreText as it is.
		if (!string.Equals(GetTabTitle(tab), "LV", System.StringComparison.OrdinalIgnoreCase))
		{
			return player.ScoreText;
		}
		return player.Level + "+" + player.LevelProgress + "%";
	}

	private static int FindOwnClanIndex(ActionMenu menu)
	{
		// Falls back to Player.Current's clan. Returns −1 until the clan list has arrived.
		ProfileRecord ownClan = GameBootstrap2.Navigator?.Clan;
		// Navigator's clan wins when present. Clans are matched by Index rather than by reference,
		// because the list is a separate array received from the server.
		if (ownClan == null)
		{
			ownClan = Player.Current?.Clan;
		}
		ProfileRecord[] clans = menu.PartyMembers;
		if (ownClan == null || clans == null)
		{
			return -1;
		}
		return System.Array.FindIndex(clans, (ProfileRecord c) => c != null && c.Index == ownClan.Index);
	}

	private static void DrawClanEmblem(GuiPainter painter, ProfileRecord clan, Rect rect)
	{
		// A positive Kind is treated as a sprite id. A negative Kind indexes the colour palette by
		// its absolute value. Zero, or a negative value past the palette, falls back to the
		// generic "clan" button.
		if (clan.Kind > 0)
		{
			ItemRenderer.DrawSprite(painter, clan.Kind, rect, false);
			return;
		}
		if (clan.Kind < 0 && -clan.Kind < PagedItemPanel.ColorPalette.Length)
		{
			int color = PagedItemPanel.ColorPalette[-clan.Kind];
			// Palette entries pack red, green and blue as 0xRRGGBB, and each byte cast keeps the
			// low 8 bits. For example, 0x336699 gives red 0x33, green 0x66 and blue 0x99, fully
			// opaque.
			InterfaceRenderer.FillRoundedRect(rect, new Color32((byte)(color >> 16), (byte)(color >> 8), (byte)color, byte.MaxValue), 5f);
			DrawCenteredLabel("★", rect, 24, CreamColor);
		}
		else
		{
			LobbyHud.DrawButton("clan", rect, false, 1f);
		}
	}

	private static void DrawClanList(GuiPainter painter, ActionMenu menu)
	{
		ProfileRecord[] clans = menu.PartyMembers ?? System.Array.Empty<ProfileRecord>();
		DrawSliced("panel", new Rect(29f, 112f, 606f, 378f), 38f, 31f, 16f, 15f);
		DrawSliced("tab", new Rect(37f, 117f, 589f, 29f), 29f, 25f, 10f, 6f);
		DrawCenteredLabel("Hạng", new Rect(45f, 116f, 78f, 29f), 19, CreamColor);
		DrawLabel("Biệt đội", new Rect(231f, 116f, 183f, 29f), 19, CreamColor);
		DrawCenteredLabel("Cấp đội", new Rect(473f, 116f, 146f, 29f), 18, CreamColor);
		// The scroll is clamped here because the clan count can shrink when a new list arrives,
		// which would otherwise leave the view past the end.
		listScroll = Mathf.Clamp(listScroll, 0f, GetMaxListScroll(clans.Length));
		ItemRenderer.BeginClipRect(ListRect);
		// The try/finally makes sure the clip rect is ended even if drawing a row throws, so later
		// drawing is not clipped.
		try
		{
			for (int i = 0; i < clans.Length; i++)
			{
				ProfileRecord clan = clans[i];
				Rect rect = GetRowRect(i);
				// Only rows that intersect the visible list area are drawn. Null entries are
				// skipped but still take up their row slot.
				if (clan != null && rect.Overlaps(ListRect))
				{
					// The clan's Rarity serves as its rank here. Rank 1 always gets the
					// first-place style, even when it is also the selected row.
					DrawSliced((clan.Rarity == 1) ? "row-first" : ((i == selectedClan) ? "panel" : "row"), rect, 30f, 22f, 12f, 9f);
					DrawRankBadge(clan.Rarity, new Rect(rect.x + 25f, rect.y + 13f, 42f, 34f));
					DrawClanEmblem(painter, clan, new Rect(rect.x + 104f, rect.y + 5f, 50f, 50f));
					DrawLabel(clan.Name, new Rect(rect.x + 193f, rect.y + 5f, 217f, 26f), 23, (clan.Rarity == 1) ? GoldColor : Color.white);
					DrawLabel(clan.Cost + "/" + clan.Weight + " thành viên", new Rect(rect.x + 193f, rect.y + 31f, 217f, 22f), 16, MutedColor);
					DrawLabel(clan.Slot + "+" + clan.Tier + "%", new Rect(rect.x + 413f, rect.y + 5f, 145f, 50f), 25, CreamColor, TextAnchor.MiddleRight);
				}
			}
		}
		finally
		{
			ItemRenderer.EndClipRect();
		}
		if (clans.Length == 0)
		{
			// A null PartyMembers means the request sent by SelectTab has not been answered yet.
			// An empty array means the server returned no clans.
			DrawCenteredLabel((menu.PartyMembers == null) ? "Đang tải TOP đội…" : "Chưa có dữ liệu biệt đội", ListRect, 21, MutedColor);
		}
		float maxScroll = GetMaxListScroll(clans.Length);
		if (maxScroll > 0f)
		{
			// The thumb length is proportional to visible over total height, with a minimum of 22.
			// For example, 10 rows give maxScroll 318, so the thumb is 327·327/645, about 165.8.
			float thumb = Mathf.Max(22f, ListRect.height * ListRect.height / (ListRect.height + maxScroll));
			InterfaceRenderer.FillRoundedRect(new Rect(619f, ListRect.y + listScroll / maxScroll * (ListRect.height - thumb), 5f, thumb), AccentColor, 3f);
		}
		DrawSliced("panel", SidePanelRect, 38f, 31f, 16f, 15f);
		// The side panel shows the selected clan if its index is still in range, and otherwise the
		// first clan with Rarity 1.
		ProfileRecord shown = ((selectedClan >= 0 && selectedClan < clans.Length) ? clans[selectedClan] : System.Array.Find(clans, (ProfileRecord c) => c != null && c.Rarity == 1));
		DrawTexture("crown", new Rect(762f, 73f, 46f, 26f), ScaleMode.ScaleToFit);
		DrawCenteredLabel((shown == null) ? "TOP ĐỘI" : ("TOP " + shown.Rarity), new Rect(680f, 98f, 210f, 32f), 30, GoldColor);
		if (shown != null)
		{
			DrawClanEmblem(painter, shown, new Rect(735f, 140f, 100f, 100f));
			DrawCenteredLabel(shown.Name, new Rect(657f, 248f, 256f, 35f), 26, GoldColor);
			DrawCenteredLabel("Đội trưởng: " + shown.Description, new Rect(657f, 285f, 256f, 25f), 16, CreamColor);
			DrawCenteredLabel("Cấp " + shown.Slot + "+" + shown.Tier + "%", new Rect(657f, 317f, 256f, 28f), 23, GoldColor);
			DrawCenteredLabel("Lực chiến: " + shown.Title, new Rect(657f, 350f, 256f, 26f), 16, CreamColor);
		}
		int ownIndex = FindOwnClanIndex(menu);
		// ownIndex is only non-negative when clans is non-null and contains the clan, so the index
		// into clans is in range.
		DrawCenteredLabel((ownIndex < 0) ? "Đội của bạn chưa vào TOP" : ("Đội của bạn: Hạng " + clans[ownIndex].Rarity), new Rect(657f, 394f, 256f, 30f), 17, CreamColor);
		DrawTexture((ownIndex >= 0) ? "button" : "score", MyRankButtonRect);
		DrawCenteredLabel("Xem vị trí đội tôi", MyRankButtonRect, 20, (ownIndex >= 0) ? GoldColor : MutedColor);
	}

	private static string GetTabTitle(int tab)
	{
		// An out-of-range tab gets a generic header title instead of throwing.
		if (tab < 0 || tab >= tabTitles.Length)
		{
			return "Chỉ số";
		}
		string text = tabTitles[tab];
		if (string.Equals(text, "Th.Tích", System.StringComparison.OrdinalIgnoreCase))
		{
			return "Thành tích";
		}
		if (!string.IsNullOrWhiteSpace(text))
		{
			return text;
		}
		// A blank title becomes a numbered label that counts from 1, so tab 0 reads "Bảng 1".
		return "Bảng " + (tab + 1);
	}

	private static string GetScoreHeader(int tab, bool longForm)
	{
		string text = GetTabTitle(tab);
		if (string.Equals(text, "LV", System.StringComparison.OrdinalIgnoreCase))
		{
			return "Cấp độ";
		}
		// This comparison uses the already-renamed long title that GetTabTitle returns, not the
		// raw "Th.Tích" text.
		if (text == "Thành tích")
		{
			if (!longForm)
			{
				return "Điểm";
			}
			return "Điểm thành tích";
		}
		return text;
	}

	/// <summary>
	/// Total tab strip length minus the trailing gap and the bar width. For example, 6 titles give
	/// 721.2 − 7 − 594 = 120.2, and 5 or fewer titles give 0.
	/// </summary>
	private static float MaxTabScroll => Mathf.Max(0f, (float)tabTitles.Length * 120.2f - 7f - TabBarRect.width);

	private static float GetMaxListScroll(int count)
	{
		// For example, 10 rows give 650 − 5 − 327 = 318, while 5 rows fit without scrolling and
		// give 0.
		return Mathf.Max(0f, (float)count * 65f - 5f - ListRect.height);
	}

	private static void ScrollTabIntoView(int tab)
	{
		float start = (float)tab * 120.2f;
		float max = MaxTabScroll;
		// The inner clamp moves the strip the least needed to show the whole tab, and the outer
		// clamp keeps the result within the valid range. For example, tab 5 starts at 601 and
		// needs a scroll of at least 120.2, which equals the maximum for 6 tabs.
		tabScroll = Mathf.Clamp(Mathf.Clamp(tabScroll, start + 120.2f - 7f - TabBarRect.width, start), 0f, max);
	}

	private static void ScrollRowIntoView(int row, int count)
	{
		float start = (float)row * 65f;
		float max = GetMaxListScroll(count);
		// This is the same minimal-move rule as ScrollTabIntoView, applied to a 60-tall row with a
		// 65 stride.
		listScroll = Mathf.Clamp(Mathf.Clamp(listScroll, start + 65f - 5f - ListRect.height, start), 0f, max);
	}

	private static Rect GetTabRect(int tab)
	{
		// Tabs move left by tabScroll, so tab i sits at i·120.2 − tabScroll from the bar's left
		// edge.
		return new Rect(TabBarRect.x + (float)tab * 120.2f - tabScroll, TabBarRect.y, 113.2f, TabBarRect.height - 3f);
	}

	private static Rect GetRowRect(int row)
	{
		return new Rect(ListRect.x, ListRect.y + (float)row * 65f - listScroll, ListRect.width, 60f);
	}

	private static Rect Inset(Rect rect, float amount)
	{
		return new Rect(rect.x + amount, rect.y + amount, rect.width - 2f * amount, rect.height - 2f * amount);
	}

	private static Texture2D GetTexture(string name)
	{
		if (!textureCache.TryGetValue(name, out var value))
		{
			// The texture cache entry is added even when the load returns null, so a missing asset
			// is looked up only once and then quietly skipped by the draw helpers.
			value = AssetLoader.Load<Texture2D>("res/gui/ranking/" + name);
			textureCache.Add(name, value);
		}
		return value;
	}

	private static void DrawTexture(string name, Rect rect, ScaleMode scaleMode = ScaleMode.StretchToFill)
	{
		Texture2D texture = GetTexture(name);
		if (texture != null)
		{
			GUI.DrawTexture(InterfaceRenderer.ToScreenRect(rect), (Texture)texture, scaleMode);
		}
	}

	/// <summary>
	/// This gives the four cut positions along one axis of a nine-slice: 0, the border, the size
	/// minus the border, and the full size. Index j and j+1 bound slice j.
	/// </summary>
	private static float SliceEdge(float size, float border, int index)
	{
		return index switch
		{
			0 => 0f, 
			1 => border, 
			2 => size - border, 
			_ => size, 
		};
	}

	private static void DrawSliced(string name, Rect rect, float borderX, float borderY, float minCorner, float maxCorner)
	{
		Texture2D texture = GetTexture(name);
		if (texture == null)
		{
			return;
		}
		Rect screen = InterfaceRenderer.ToScreenRect(rect);
		// The on-screen corner size follows the GUI scale but is capped at 49% of each side, so
		// the middle slice keeps a non-negative size on small rects.
		float scale = InterfaceRenderer.GuiScale * (float)GuiPainter.uiScale;
		float cornerX = Mathf.Min(minCorner * scale, screen.width * 0.49f);
		float cornerY = Mathf.Min(maxCorner * scale, screen.height * 0.49f);
		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 3; j++)
			{
				float left = Mathf.Round(screen.x + SliceEdge(screen.width, cornerX, j));
				float right = Mathf.Round(screen.x + SliceEdge(screen.width, cornerX, j + 1));
				float top = Mathf.Round(screen.y + SliceEdge(screen.height, cornerY, i));
				float bottom = Mathf.Round(screen.y + SliceEdge(screen.height, cornerY, i + 1));
				// Rounded edges can make a slice empty, and empty slices are skipped rather than
				// drawn with zero or negative size.
				if (!(left >= right) && !(top >= bottom))
				{
					float l = SliceEdge((float)texture.width, borderX, j) / (float)texture.width;
					float r = SliceEdge((float)texture.width, borderX, j + 1) / (float)texture.width;
					// Texture v runs bottom-up while GUI y runs top-down, so the row edges are
					// flipped and the top slice samples the top of the texture.
					float b = 1f - SliceEdge((float)texture.height, borderY, i + 1) / (float)texture.height;
					float t = 1f - SliceEdge((float)texture.height, borderY, i) / (float)texture.height;
					GUI.DrawTextureWithTexCoords(Rect.MinMaxRect(left, top, right, bottom), (Texture)texture, Rect.MinMaxRect(l, b, r, t));
				}
			}
		}
	}

	private static void DrawLabel(string text, Rect rect, int fontSize, Color color, TextAnchor anchor = TextAnchor.MiddleLeft)
	{
		InterfaceRenderer.DrawWrappedLabel(text, rect, Vector2.zero, fontSize, false, anchor, color, false);
	}

	private static void DrawCenteredLabel(string text, Rect rect, int fontSize, Color color)
	{
		DrawLabel(text, rect, fontSize, color, TextAnchor.MiddleCenter);
	}

	private static void DrawAvatar(GuiPainter painter, Player player, Rect rect, bool large)
	{
		AvatarManager.DrawPlayer(player, InterfaceRenderer.ToScreenRect(rect));
	}

	private static void DrawLeaderEffects()
	{
		float unscaledTime = Time.unscaledTime;
		Color color = GUI.color;
		// pulse oscillates between 0 and 1 with a period of 2π/2.4, about 2.6 seconds, and drives
		// the glow and halo alpha.
		float pulse = 0.5f + 0.5f * Mathf.Sin(unscaledTime * 2.4f);
		GUI.color = new Color(1f, 0.87f, 0.64f, 0.42f + 0.28f * pulse);
		DrawTexture("spark", new Rect(707f, 119f, 156f, 144f));
		GUI.color = new Color(1f, 1f, 1f, 0.68f + 0.32f * pulse);
		DrawTexture("halo", new Rect(663f, 116f, 244f, 148f));
		for (int i = 0; i < SparkPoints.Length; i++)
		{
			// Each spark runs at a slightly different speed and offset, so they do not twinkle in
			// step.
			float value = unscaledTime * (0.58f + (float)i * 0.03f) + (float)i * 0.37f;
			float phase = Mathf.Repeat(value, 1f);
			// Raising the sine to the fifth power keeps each spark nearly invisible for most of
			// its cycle, with a short flash at phase 0.5. Size grows from 11 up to 33 at the peak
			// while the spark drifts up to 9 units upward.
			float alpha = Mathf.Pow(Mathf.Sin(phase * Mathf.PI), 5f);
			float size = 11f + 22f * alpha;
			Vector2 position = SparkPoints[i] + new Vector2(Mathf.Sin(unscaledTime * 1.7f + (float)i) * 5f, (0f - phase) * 9f);
			GUI.color = new Color(1f, 1f, 1f, alpha);
			DrawTexture("spark", new Rect(position.x - size / 2f, position.y - size / 2f, size, size));
		}
		// The caller's GUI.color is restored, because every texture drawn afterwards would
		// otherwise inherit the last spark's alpha.
		GUI.color = color;
	}

	private static void DrawRankBadge(int rank, Rect rect)
	{
		// Ranks 1 to 3 use medal textures with dark text. Any other value, including 0 or a
		// negative rank, uses a small sliced badge.
		if (rank >= 1 && rank <= 3)
		{
			DrawTexture(string.Concat("medal-", rank), new Rect(rect.center.x - 30f, rect.y - 8f, 60f, 52f), ScaleMode.ScaleToFit);
			DrawCenteredLabel(rank.ToString(), new Rect(rect.x, rect.y - 4f, rect.width, rect.height), 23, new Color(0.08f, 0.055f, 0.025f));
		}
		else
		{
			DrawSliced("row", rect, 21f, 19f, 7f, 6f);
			DrawCenteredLabel(rank.ToString(), rect, 23, Color.white);
		}
	}

	public static void Draw(GuiPainter painter, ActionMenu menu)
	{
		// The tab titles must exist before DrawTabs, GetActiveTab and GetTabTitle read tabTitles,
		// so EnsureTabs runs first.
		ItemRenderer.BeginPanel(painter);
		EnsureTabs(menu);
		Player[] players = GetPlayers(menu);
		// In clan mode players is empty, so the local index is -1 and only the clan branch below
		// uses the menu.
		int ownIndex = FindLocalPlayerIndex(players);
		InterfaceRenderer.DrawScreenDim();
		DrawSliced("chassis", new Rect(10f, 8f, 940f, 524f), 63f, 49f, 35f, 26f);
		DrawTexture("trophy", new Rect(41f, 25f, 43f, 31f), ScaleMode.ScaleToFit);
		DrawLabel("BẢNG XẾP HẠNG", new Rect(91f, 24f, 540f, 32f), 32, GoldColor);
		DrawTexture("close", CloseRect);
		DrawCenteredLabel("X", CloseRect, 26, Color.white);
		DrawTabs(GetActiveTab(menu));
		if (showClans)
		{
			DrawClanList(painter, menu);
		}
		else
		{
			DrawPlayerList(painter, menu, players);
			DrawLeaderPanel(painter, menu, players, ownIndex);
		}
		DrawLabel("Dữ liệu xếp hạng từ máy chủ", new Rect(43f, 493f, 490f, 20f), 14, MutedColor);
	}

	private static void DrawTabs(int activeTab)
	{
		ItemRenderer.BeginClipRect(TabBarRect);
		for (int i = 0; i < tabTitles.Length; i++)
		{
			Rect rect = GetTabRect(i);
			if (rect.Overlaps(TabBarRect))
			{
				bool active = i == activeTab;
				DrawSliced(active ? "tab-active" : "tab", rect, 29f, 25f, 11f, 8f);
				DrawCenteredLabel(GetTabTitle(i), Inset(rect, 4f), 21, active ? GoldColor : Color.white);
			}
		}
		ItemRenderer.EndClipRect();
		// The scroll indicator under the tabs appears only when the titles overflow the bar, and
		// its thumb position scales linearly with tabScroll.
		float maxScroll = MaxTabScroll;
		if (maxScroll > 0f)
		{
			float thumb = TabBarRect.width * TabBarRect.width / (TabBarRect.width + maxScroll);
			InterfaceRenderer.FillRect(new Rect(TabBarRect.x, TabBarRect.yMax + 1f, TabBarRect.width, 2f), DividerColor);
			InterfaceRenderer.FillRect(new Rect(TabBarRect.x + tabScroll / maxScroll * (TabBarRect.width - thumb), TabBarRect.yMax + 1f, thumb, 2f), AccentColor);
		}
	}

	private static void DrawPlayerList(GuiPainter painter, ActionMenu menu, Player[] players)
	{
		DrawSliced("panel", new Rect(29f, 112f, 606f, 378f), 38f, 31f, 16f, 15f);
		DrawSliced("tab", new Rect(37f, 117f, 589f, 29f), 29f, 25f, 10f, 6f);
		DrawCenteredLabel("Hạng", new Rect(45f, 116f, 78f, 29f), 19, CreamColor);
		DrawLabel("Người chơi", new Rect(231f, 116f, 183f, 29f), 19, CreamColor);
		DrawCenteredLabel(GetScoreHeader(menu.SubMode, longForm: false), new Rect(473f, 116f, 146f, 29f), 18, CreamColor);
		// Returning here happens before BeginClipRect, so there is no clip rect left open.
		if (players.Length == 0)
		{
			DrawCenteredLabel("Chưa có dữ liệu xếp hạng", ListRect, 21, MutedColor);
			return;
		}
		ItemRenderer.BeginClipRect(ListRect);
		for (int i = 0; i < players.Length; i++)
		{
			Player player = players[i];
			Rect rect = GetRowRect(i);
			if (player == null || !rect.Overlaps(ListRect))
			{
				continue;
			}
			bool isFirst = player.Rank == 1;
			// Player selection lives in the menu's SelectedIndex, while clan selection uses the
			// separate selectedClan field.
			bool selected = i == menu.SelectedIndex;
			Color color = (isFirst ? GoldColor : Color.white);
			DrawSliced(isFirst ? "row-first" : (selected ? "panel" : "row"), rect, 30f, 22f, 12f, 9f);
			DrawRankBadge(player.Rank, new Rect(rect.x + 25f, rect.y + 13f, 42f, 34f));
			DrawAvatar(painter, player, new Rect(rect.x + 104f, rect.y + 5f, 50f, 50f), large: false);
			InterfaceRenderer.FillRect(new Rect(rect.x + 179f, rect.y + 13f, 1f, 34f), MutedColor);
			DrawLabel(player.NameText, new Rect(rect.x + 193f, rect.y + 5f, 217f, 26f), 23, color);
			DrawLabel(player.GetLevelName(), new Rect(rect.x + 193f, rect.y + 31f, 217f, 22f), 16, MutedColor);
			DrawLabel(FormatScore(player, menu.SubMode), new Rect(rect.x + 413f, rect.y + 5f, 145f, 50f), 28, color, TextAnchor.MiddleRight);
		}
		ItemRenderer.EndClipRect();
		float maxScroll = GetMaxListScroll(players.Length);
		if (!(maxScroll <= 0f))
		{
			float thumb = Mathf.Max(22f, ListRect.height * ListRect.height / (ListRect.height + maxScroll));
			InterfaceRenderer.FillRoundedRect(new Rect(618f, ListRect.y, 7f, ListRect.height), new Color(0.12f, 0.19f, 0.24f), 4f);
			InterfaceRenderer.FillRoundedRect(new Rect(619f, ListRect.y + listScroll / maxScroll * (ListRect.height - thumb), 5f, thumb), AccentColor, 3f);
		}
	}

	private static int FindLocalPlayerIndex(Player[] players)
	{
		// The local player is matched by Id, so this returns -1 when Navigator is null or the
		// player is not on the current board.
		Player localPlayer = GameBootstrap2.Navigator;
		if (localPlayer == null)
		{
			return -1;
		}
		for (int i = 0; i < players.Length; i++)
		{
			if (players[i] != null && players[i].Id == localPlayer.Id)
			{
				return i;
			}
		}
		return -1;
	}

	private static void DrawLeaderPanel(GuiPainter painter, ActionMenu menu, Player[] players, int ownIndex)
	{
		DrawSliced("panel", SidePanelRect, 38f, 31f, 16f, 15f);
		DrawTexture("crown", new Rect(762f, 73f, 46f, 26f), ScaleMode.ScaleToFit);
		InterfaceRenderer.FillRect(new Rect(662f, 113f, 58f, 1.5f), GoldColor);
		InterfaceRenderer.FillRect(new Rect(850f, 113f, 58f, 1.5f), GoldColor);
		DrawCenteredLabel("TOP 1", new Rect(720f, 97f, 130f, 32f), 30, GoldColor);
		// The leader is found by Rank 1 rather than by position 0, so an unsorted or partial list
		// still shows the right player.
		Player leader = System.Array.Find(players, (Player player) => player != null && player.Rank == 1);
		if (leader != null)
		{
			DrawLeaderEffects();
			DrawAvatar(painter, leader, new Rect(730f, 134f, 111f, 111f), large: true);
			DrawCenteredLabel(leader.NameText, new Rect(659f, 247f, 252f, 34f), 30, GoldColor);
			DrawCenteredLabel(leader.GetLevelName(), new Rect(661f, 281f, 248f, 23f), 17, Color.white);
			DrawTexture("score", new Rect(690f, 307f, 190f, 47f));
			DrawCenteredLabel(FormatScore(leader, menu.SubMode), new Rect(696f, 309f, 178f, 29f), 28, GoldColor);
			DrawCenteredLabel(GetScoreHeader(menu.SubMode, longForm: true).ToUpperInvariant(), new Rect(697f, 337f, 176f, 14f), 12, CreamColor);
		}
		else
		{
			DrawCenteredLabel("Chưa có người dẫn đầu", new Rect(656f, 134f, 258f, 220f), 19, MutedColor);
		}
		InterfaceRenderer.FillRect(new Rect(660f, 365f, 114f, 1f), DividerColor);
		InterfaceRenderer.FillRect(new Rect(796f, 365f, 114f, 1f), DividerColor);
		DrawTexture("spark", new Rect(774f, 355f, 22f, 20f), ScaleMode.ScaleToFit);
		DrawTexture("my-rank", new Rect(657f, 373f, 256f, 66f));
		DrawCenteredLabel("HẠNG CỦA BẠN", new Rect(665f, 389f, 240f, 15f), 15, CreamColor);
		if (ownIndex >= 0)
		{
			// ownIndex came from FindLocalPlayerIndex on this same array, so the entry is
			// non-null.
			Player own = players[ownIndex];
			DrawCenteredLabel(own.Rank.ToString(), new Rect(669f, 404f, 63f, 27f), 22, Color.white);
			InterfaceRenderer.FillRect(new Rect(735f, 407f, 1f, 20f), DividerColor);
			DrawAvatar(painter, own, new Rect(745f, 404f, 31f, 27f), large: false);
			DrawLabel(own.NameText, new Rect(785f, 404f, 114f, 27f), 18, Color.white);
		}
		else
		{
			DrawCenteredLabel("Bạn chưa có trong danh sách", new Rect(665f, 404f, 240f, 27f), 15, MutedColor);
		}
		DrawTexture((ownIndex >= 0) ? "button" : "score", MyRankButtonRect);
		DrawCenteredLabel("Xem vị trí của tôi", MyRankButtonRect, 20, (ownIndex >= 0) ? GoldColor : MutedColor);
	}

	private static void ApplyDrag(ref float scroll, ref float velocity, float delta, float max, float now)
	{
		// Zero movement leaves the velocity unchanged, so holding still briefly before release
		// does not cancel a fling.
		if (!Mathf.Approximately(delta, 0f))
		{
			float previous = scroll;
			scroll = Mathf.Clamp(previous + delta, 0f, max);
			float elapsed = now - lastDragTime;
			// A pause longer than 0.1 seconds since the last movement drops the old velocity
			// before blending in the new one.
			if (elapsed > 0.1f)
			{
				velocity = 0f;
			}
			// The velocity is the actual clamped movement divided by the elapsed time, with at
			// least 8 ms assumed, capped at ±2600 and blended 70% toward the new value. For
			// example, 10 units in 0.02 seconds from rest gives 500, and the result is 350.
			float target = Mathf.Clamp((scroll - previous) / Mathf.Max(0.008f, elapsed), -2600f, 2600f);
			velocity = Mathf.Lerp(velocity, target, 0.7f);
			lastDragTime = now;
		}
	}

	public static void Update(ActionMenu menu)
	{
		InterfaceRenderer.UpdateScale(0.8f);
		EnsureTabs(menu);
		if (lastUpdateFrame == Time.frameCount)
		{
			return;
		}
		float unscaledTime = Time.unscaledTime;
		// The frame delta is capped at 0.05 seconds so a hitch cannot fling the smooth scroll far.
		// On the first processed frame it is 0.
		float deltaTime = ((lastUpdateFrame >= 0) ? Mathf.Clamp(unscaledTime - lastFrameTime, 0f, 0.05f) : 0f);
		lastUpdateFrame = Time.frameCount;
		lastFrameTime = unscaledTime;
		// While a dialog, a toast or the scene is open, drags and momentum are cancelled and no
		// input is read. The clearing of key and touch state at the end of Update is also skipped.
		if (GameMain.ActiveDialog != null || Toast.IsActive || (GameMain.Scene != null && GameMain.Scene.IsOpen))
		{
			draggingTabs = (draggingList = false);
			tabVelocity = (listVelocity = 0f);
			return;
		}
		if (GameMain.KeyPressed[13] || Input.GetKeyDown(KeyCode.Escape) || InterfaceRenderer.IsDraggingWithin(CloseRect))
		{
			// Key slot 13, Escape or the close button all close the menu.
			menu.CloseMenu();
			menu.isActive = false;
			ItemRenderer.ResetLayout();
			return;
		}
		Player[] players = GetPlayers(menu);
		Vector2 pointer = InterfaceRenderer.VirtualMousePosition;
		// In clan mode the list length comes from the clan array, because players is empty there.
		float maxListScroll = GetMaxListScroll(showClans ? GetClanCount(menu) : players.Length);
		if (!draggingTabs)
		{
			tabScroll = MainMenuUi.SmoothScroll(tabScroll, ref tabVelocity, deltaTime, MaxTabScroll);
		}
		if (!draggingList)
		{
			listScroll = MainMenuUi.SmoothScroll(listScroll, ref listVelocity, deltaTime, maxListScroll);
		}
		if (TabBarRect.Contains(pointer) && !draggingTabs && Input.mouseScrollDelta != Vector2.zero)
		{
			// Horizontal wheel movement is used when present, and otherwise vertical wheel up
			// moves the tabs left. Each notch moves 55 units and stops any tab momentum.
			float wheel = ((Input.mouseScrollDelta.x != 0f) ? Input.mouseScrollDelta.x : (0f - Input.mouseScrollDelta.y));
			tabScroll = Mathf.Clamp(tabScroll + wheel * 55f, 0f, MaxTabScroll);
			tabVelocity = 0f;
		}
		if (ListRect.Contains(pointer) && !draggingList && Input.mouseScrollDelta.y != 0f)
		{
			// One wheel notch scrolls exactly one row stride.
			listScroll = Mathf.Clamp(listScroll - Input.mouseScrollDelta.y * 65f, 0f, maxListScroll);
			listVelocity = 0f;
		}
		if (GameMain.IsTouched)
		{
			// A touch starts a drag only inside the tab bar or the list. It is consumed by
			// resetting IsTouched so that other handlers do not act on the same press.
			draggingTabs = TabBarRect.Contains(pointer);
			draggingList = ListRect.Contains(pointer);
			if (draggingTabs || draggingList)
			{
				dragStart = (dragLast = pointer);
				dragMoved = false;
				tabVelocity = (listVelocity = 0f);
				lastDragTime = unscaledTime;
				GameMain.IsTouched = false;
			}
		}
		if (draggingTabs || draggingList)
		{
			if (GameMain.IsPointerDown || GameMain.IsPointerReleased)
			{
				Vector2 drag = dragLast - pointer;
				// Movement counts as a drag only once the pointer has moved more than 6 units (36
				// squared) from the start. The first step then uses the full offset from
				// dragStart, so the slop distance still scrolls.
				if (!dragMoved && (dragStart - pointer).sqrMagnitude > 36f)
				{
					dragMoved = true;
					drag = dragStart - pointer;
				}
				dragLast = pointer;
				if (dragMoved && draggingTabs)
				{
					ApplyDrag(ref tabScroll, ref tabVelocity, drag.x, MaxTabScroll, unscaledTime);
				}
				if (dragMoved && draggingList)
				{
					ApplyDrag(ref listScroll, ref listVelocity, drag.y, maxListScroll, unscaledTime);
				}
				if (GameMain.IsPointerReleased)
				{
					// A fling survives release only if the pointer was actually dragged and moved
					// within the last 0.1 seconds.
					if (!dragMoved || unscaledTime - lastDragTime > 0.1f)
					{
						tabVelocity = (listVelocity = 0f);
					}
					if (!dragMoved)
					{
						// A release without dragging is a tap. HandleTap receives the same
						// pointer, and the drag flags are still set so it knows which area was
						// pressed.
						HandleTap(menu, players, pointer);
					}
					draggingTabs = (draggingList = false);
					ItemRenderer.ResetLayout();
					return;
				}
			}
		}
		if (InterfaceRenderer.IsDraggingWithin(MyRankButtonRect))
		{
			int ownIndex = (showClans ? FindOwnClanIndex(menu) : FindLocalPlayerIndex(players));
			if (ownIndex >= 0)
			{
				if (showClans)
				{
					selectedClan = ownIndex;
				}
				else
				{
					menu.SelectIndex(ownIndex);
				}
				listVelocity = 0f;
				// The own row is scrolled to the top of the list, clamped so the list never
				// scrolls past its end.
				listScroll = Mathf.Clamp((float)ownIndex * 65f, 0f, maxListScroll);
			}
		}
		// Key slot 4 steps one tab back and slot 6 one tab forward. The result is clamped, so the
		// first and last tabs do not wrap.
		int tabStep = (GameMain.KeyPressed[4] ? (-1) : (GameMain.KeyPressed[6] ? 1 : 0));
		if (tabStep != 0 && tabTitles.Length != 0)
		{
			SelectTab(menu, Mathf.Clamp(GetActiveTab(menu) + tabStep, 0, tabTitles.Length - 1));
		}
		int rowStep = (GameMain.KeyPressed[2] ? (-1) : (GameMain.KeyPressed[8] ? 1 : 0));
		// With a tab step in the same frame, row steps are ignored. With no clan selected, the
		// first press picks clan 0 regardless of direction.
		if (showClans && tabStep == 0 && rowStep != 0 && GetClanCount(menu) > 0)
		{
			selectedClan = Mathf.Clamp((selectedClan < 0) ? 0 : (selectedClan + rowStep), 0, GetClanCount(menu) - 1);
			listVelocity = 0f;
			ScrollRowIntoView(selectedClan, GetClanCount(menu));
		}
		// This branch can only act in player mode, because GetPlayers returns an empty array while
		// showClans is true.
		if (tabStep == 0 && rowStep != 0 && players.Length != 0)
		{
			int row = Mathf.Clamp((menu.SelectedIndex < 0) ? 0 : (menu.SelectedIndex + rowStep), 0, players.Length - 1);
			if (players[row] != null)
			{
				listVelocity = 0f;
				menu.SelectIndex(row);
				ScrollRowIntoView(row, players.Length);
			}
		}
		if (!showClans && GameMain.KeyPressed[5])
		{
			OpenSelected(menu);
		}
		// Key state is cleared after handling, and touch state is reset only once the pointer is
		// up, so a drag still in progress keeps its state.
		GameMain.ClearKeyState();
		if (!GameMain.IsPointerDown)
		{
			GameMain.ResetTouchState();
		}
	}

	private static void HandleTap(ActionMenu menu, Player[] players, Vector2 pointer)
	{
		if (draggingTabs && TabBarRect.Contains(pointer))
		{
			// The tab is computed from the scrolled x position. It is accepted only when both the
			// press point and the release point lie inside the same tab rect, so a press in the
			// gap between tabs selects nothing.
			int tab = Mathf.FloorToInt((pointer.x - TabBarRect.x + tabScroll) / 120.2f);
			Rect tabRect = GetTabRect(tab);
			if (tab < tabTitles.Length && tabRect.Contains(pointer) && tabRect.Contains(dragStart))
			{
				SelectTab(menu, tab);
			}
		}
		if (!draggingList || !ListRect.Contains(pointer))
		{
			return;
		}
		// pointer is inside ListRect and listScroll is at least 0, so row is never negative here.
		int row = Mathf.FloorToInt((pointer.y - ListRect.y + listScroll) / 65f);
		Rect rowRect = GetRowRect(row);
		if (showClans)
		{
			if (row >= 0 && row < GetClanCount(menu) && rowRect.Contains(pointer) && rowRect.Contains(dragStart))
			{
				selectedClan = row;
			}
			return;
		}
		// A tap on a player row selects the player and opens them in one step, while a tap on a
		// clan row only selects the clan.
		if (row >= players.Length || players[row] == null || !rowRect.Contains(pointer) || !rowRect.Contains(dragStart))
		{
			return;
		}
		menu.SelectIndex(row);
		OpenSelected(menu);
	}

	private static void OpenSelected(ActionMenu menu)
	{
		ObjectList entries = menu.SelectedEntries;
		// Opening does nothing when the menu has no entries for the selection or no scene exists.
		if (entries != null && entries.GetCount() > 0 && GameMain.Scene != null)
		{
			GameMain.Scene.Initialize(entries, 0);
		}
	}

	private static void SelectTab(ActionMenu menu, int tab)
	{
		tabVelocity = 0f;
		if (tab == tabTitles.Length - 1)
		{
			// Entering clan mode clears the clan list to null, which makes DrawClanList show its
			// loading text until the friends request is answered. Selecting the clan tab again
			// does not send another request.
			if (!showClans)
			{
				showClans = true;
				selectedClan = -1;
				listVelocity = (listScroll = 0f);
				menu.PartyMembers = null;
				ServerMessenger.GetInstance().SendRequestFriends();
			}
			ScrollTabIntoView(tab);
			return;
		}
		// Leaving clan mode resets the list scroll, because the player list has a different
		// length.
		if (showClans)
		{
			showClans = false;
			listVelocity = (listScroll = 0f);
		}
		// The sub-tab change and cleared selection happen only for a different tab, so re-tapping
		// the current tab keeps the selection and scroll position.
		if (tab != menu.SubMode)
		{
			menu.SelectSubTab(tab);
			menu.ClearSelection();
			listVelocity = (listScroll = 0f);
		}
		ScrollTabIntoView(tab);
	}
}
