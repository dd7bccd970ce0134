/*
 * Draws and handles an IMGUI main menu: equipment, bag and storage item grids, character info with
 * potential-point allocation, tasks, a four-channel chat, an inbox, and a settings page with
 * volume, zoom, font, palette and avatar pickers. DrawMenu and HandleInput each begin with
 * SyncTabWithMenu, which maps the ActionMenu's Mode and SubMode to a tab, so drawing and input
 * always work on the same tab. All state lives in static fields that the drawing and input code
 * share. Layout uses fixed virtual coordinates that ToScreenRect and IsTapped convert with values
 * UpdateLayoutScale captures each frame, and dialog buttons call back through the nested
 * IActionHandler classes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class MainMenuUi
{
    /// <summary>
    /// IsMenuTargetValid and TryOpenMenu both refuse to work while this is false.
    /// </summary>
    public static bool menuEnabled = true;

    private static MenuTab currentTab;
    private static int selectedIndex;
    /// <summary>
    /// Page of task lines (six per page) on the Tasks tab and of inbox entries (five per page) in
    /// DrawInbox.
    /// </summary>
    private static int pageIndex;
    private static int secondaryPage;
    private static int tertiaryPage;
    /// <summary>
    /// Starting at -1 makes the first SyncTabWithMenu always run. ResetMenuState sets both back to
    /// -1, which forces the tab to be derived from the menu again.
    /// </summary>
    private static int lastMode = -1;
    private static int lastSubMode = -1;

    /// <summary>
    /// Maps each on-screen equipment position (0–7, laid out by GetSlotRect) to a Player.Equipped
    /// index. Position 0 shows slot 3 and position 6 shows slot 5. The last position holds -1,
    /// which DrawSlot draws as an icon with no item.
    /// </summary>
    public static readonly int[] equipmentSlotOrder = { 3, 2, 1, 6, 0, 4, 5, -1 };

    /// <summary>
    /// Positions below this count go in the left column of the equipment panel and the rest go in
    /// the right one. The value is also the number of rows in each column.
    /// </summary>
    private const int EquipmentRows = 4;
    private static int backpackPage;
    private static float infoRequestTime;
    /// <summary>
    /// Cleared by RefreshInfo and set by TryBeginPointEdit. Until it is true, AllocatePoint does
    /// nothing and DrawInfo shows placeholders instead of point values.
    /// </summary>
    private static bool pointsLoaded;

    /// <summary>
    /// Indexed by the stat number 0–5 that AllocatePoint and PointAllocHandler pass around. The
    /// same order gives the row labels of the potential-point column in DrawInfo.
    /// </summary>
    private static readonly string[] potentialStatNames =
    {
        "HP", "Giáp", "Tấn công", "Lucky", "Đồng đội", "Hiệu quả nạp"
    };

    /// <summary>
    /// Template id that FindPotionSlot and CountPotions search for in Player.Inventory.
    /// </summary>
    private const int PotionTypeId = 256;
    private static Texture2 avengerIcon;
    private static Texture2 expIcon;
    private static Font uiFont;
    private static Texture2D whiteTexture;
    private static GUIStyle labelStyle;
    /// <summary>
    /// Screen position of the GUI group that is currently open. DrawText and DrawBadgeText subtract
    /// it because positions inside GUI.BeginGroup are relative to the group's corner. Every group
    /// block resets it to zero in its finally.
    /// </summary>
    private static Vector2 groupOffset;
    /// <summary>
    /// guiScale and the two offsets are copied from InterfaceRenderer, and screenScale from
    /// GuiPainter, by UpdateLayoutScale at the start of each DrawMenu and HandleInput.
    /// </summary>
    private static float guiScale;
    private static float guiOffsetX;
    private static float guiOffsetY;
    private static float screenScale;
    private static bool detailsOpen;
    /// <summary>
    /// isDragging is shared by the grid drag and the details-text drag, and draggingDetails records
    /// which of them owns it. HandleScrollArea ignores the other area while a drag is in progress.
    /// </summary>
    private static bool isDragging;
    private static bool draggingDetails;
    private static float detailsScroll;
    private static float detailsMaxScroll;
    /// <summary>
    /// Vertical offset of the item grid in virtual units. GetGridSlotRect subtracts it, and
    /// UpdateGridScroll clamps it each frame to the range from GetGridMaxScroll.
    /// </summary>
    private static float gridScroll;
    private static float dragLastY;
    private static float dragDistance;
    private static Vector2 dragStart;
    /// <summary>
    /// Fling speed in virtual units per second. It is gathered during a drag, and SmoothScroll
    /// decays it after the release.
    /// </summary>
    private static float gridVelocity;
    private static float dragLastTime;
    /// <summary>
    /// Time of the previous animation step. UpdateGridScroll stops any animation when more than 0.2
    /// s have passed since this time, so it must be refreshed whenever an animation starts.
    /// </summary>
    private static float lastScrollTime;
    /// <summary>
    /// When set, UpdateGridScroll eases gridScroll toward this value with SettleScroll instead of
    /// applying velocity.
    /// </summary>
    private static float? gridScrollTarget;
    /// <summary>
    /// SmoothScroll stops outright at speeds below this value.
    /// </summary>
    private const float MinScrollVelocity = 8f;
    /// <summary>
    /// After a pause longer than this in a drag, the collected velocity is dropped, so a slow
    /// release does not fling the content.
    /// </summary>
    private const float ScrollIdleTime = 0.1f;
    /// <summary>
    /// One list per chat tab index 0–3, each holding at most the 20 newest entries. AddChatMessage
    /// never writes index 2, because private messages are kept per peer in privateMessages.
    /// </summary>
    private static readonly List<ChatMessage>[] channelMessages =
    {
        new List<ChatMessage>(), new List<ChatMessage>(), new List<ChatMessage>(), new List<ChatMessage>()
    };
    private static int chatChannel;
    /// <summary>
    /// Keys compare case-insensitively, so one name written with different casing shares a single
    /// thread.
    /// </summary>
    private static readonly Dictionary<string, List<ChatMessage>> privateMessages = new Dictionary<string, List<ChatMessage>>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Newest first, at most 8 names, with no case-insensitive duplicates. DrawChat shows the first
    /// three as quick-pick buttons.
    /// </summary>
    private static readonly List<string> recentPeers = new List<string>();
    /// <summary>
    /// Current recipient on the private tab. An empty value means no recipient is chosen, and
    /// sending then opens the peer-name input instead.
    /// </summary>
    private static string privatePeer = string.Empty;
    /// <summary>
    /// Distance scrolled up from the newest message. At 0 the last message sits at the bottom of
    /// ChatArea, and larger values reveal older messages.
    /// </summary>
    private static float chatScroll;
    private static float chatContentHeight;
    private static float chatDragLastY;
    private static float chatDragDistance;
    private static bool chatDragging;
    /// <summary>
    /// Container the selection belongs to: 0 equipped, 1 inventory, 2 backpack items, 3 storage.
    /// ActiveContainer combines it with the current tab.
    /// </summary>
    private static int selectedContainer;
    /// <summary>
    /// actionSlot, actionContainer and actionItem form the cache key for actionList. RefreshActions
    /// reuses the list while the same item reference stays selected in the same slot and container,
    /// and ClearActionCache resets all four fields.
    /// </summary>
    private static int actionSlot = -1;
    private static int actionContainer = -1;
    private static ObjectList actionList;
    private static Item actionItem;
    private static readonly Color TextColor = new Color(0.95f, 0.96f, 0.9f);
    private static readonly Color AccentColor = new Color(0.25f, 0.88f, 0.94f);
    private static readonly Color TitleColor = new Color(1f, 0.9f, 0.73f);
    private static readonly Color HighlightColor = new Color(1f, 0.73f, 0.2f);
    private static readonly Color HintColor = new Color(0.72f, 0.86f, 0.94f);
    /// <summary>
    /// Parallel to InventoryTabLabels: label i is drawn on the button for InventoryTabs[i], and a
    /// tap on that button switches to that tab.
    /// </summary>
    private static readonly MenuTab[] InventoryTabs = { MenuTab.Equipment, MenuTab.Storage, MenuTab.Info };
    private static readonly string[] InventoryTabLabels = { "Trang bị", "Rương & Ba lô", "Thông tin" };

    /// <summary>
    /// Expandable grids always show at least this many slots. Slots past the real count are locked
    /// and can be bought six at a time, starting from BaseSlots, so 24 + 10 × 6 reaches 84.
    /// </summary>
    private const int MaxExpandedSlots = 84;
    private const int BaseSlots = 24;
    private const int SlotsPerExpansion = 6;
    private const int BackpackPageSize = 5;
    /// <summary>
    /// SlotPitch equals SlotSize plus SlotSpacing. Six slots with five gaps fill GridWidth: 6 ×
    /// 69.8333 + 5 × 5 ≈ 444.
    /// </summary>
    internal const float SlotSpacing = 5f;
    private const float GridWidth = 444f;
    internal const float SlotSize = 69.833336f;
    private const float SlotPitch = 74.833336f;
    /// <summary>
    /// Shared handler for the wrapped buttons that OpenItemActions places into GameMain.Scene.
    /// </summary>
    private static readonly IActionHandler itemActionHandler = new ItemActionHandler();

    private static readonly Color panelBorder = PanelFrame.DefaultBorderColor;
    private static readonly Color panelHighlight = PanelFrame.HighlightBorderColor;
    private static readonly Color TitleTextColor = new Color(0.89f, 0.97f, 0.97f);
    private static readonly Color SubtleTextColor = new Color(0.64f, 0.8f, 0.82f);
    private static readonly Color LineColor = new Color(0.13f, 0.34f, 0.39f);
    private static readonly Color PanelFill = new Color(0.10f, 0.23f, 0.27f);
    private static readonly Color DarkFill = PanelFrame.DarkFillColor;

    private static readonly string[] equipmentStatNames =
    {
        "Sinh lực", "Tấn công", "Giáp", "May mắn", "Nạp đạn", "Đồng đội"
    };

    /// <summary>
    /// Display position i shows equipmentStatNames[i] with the value Stats[equipmentStatOrder[i]].
    /// Stats index 4 is formatted as a percent.
    /// </summary>
    private static readonly int[] equipmentStatOrder = { 1, 0, 3, 4, 2, 5 };
    private static GUIStyle badgeStyle;
    private const int AvatarColumns = 4;
    /// <summary>
    /// Slot count recorded when a bag or storage expansion purchase was sent. ApplyExpansion
    /// compares incoming sizes against it and clears it, and 0 means no purchase is pending.
    /// </summary>
    private static int pendingBagExpansion;
    private static int pendingStorageExpansion;
    private static readonly Rect prevPageButton = new Rect(798f, 117f, 32f, 28f);
    private static readonly Rect nextPageButton = new Rect(879f, 117f, 32f, 28f);
    private static readonly Rect storageSkillIconRect = new Rect(876f, 250f, 32f, 32f);
    /// <summary>
    /// DrawItemDetails recomputes this from its content before using it. HandleInput reads the
    /// value left by the last drawn frame through DetailsPanelRect and DetailsTextRect.
    /// </summary>
    private static float detailsHeight = 376f;
    private static bool graphicsListOpen;
    private static bool paletteListOpen;
    private static bool avatarPickerOpen;
    private static readonly Rect avatarButton = new Rect(625f, 323f, 250f, 46f);
    /// <summary>
    /// 1-based avatar and frame ids shown in the picker before saving. A previewAvatar below 1
    /// makes DrawAvatarPicker load the current ids from AvatarManager.
    /// </summary>
    private static int previewAvatar;
    private static int previewFrame;
    /// <summary>
    /// -1 shows the intro text, 0 lists avatars and 1 lists frames.
    /// </summary>
    private static int avatarCategory = -1;
    private static float avatarScroll;
    private static float avatarVelocity;
    private static float avatarDragLastY;
    private static float avatarDragLastTime;
    private static float avatarLastTime;
    private static bool avatarDragging;
    private static bool avatarDragMoved;
    /// <summary>
    /// Set after TrySave succeeds. Once AvatarManager stops reporting a pending save,
    /// DrawAvatarPicker reloads the preview from the saved ids and clears this flag.
    /// </summary>
    private static bool avatarSaveRequested;
    private static bool volumeDragging;
    /// <summary>
    /// Option under the pointer when the press began. A release counts as a pick only if it is
    /// still over this option and the pointer did not drag.
    /// </summary>
    private static int avatarPressedIndex = -1;
    private static readonly Rect avatarTabButton = new Rect(332f, 176f, 262f, 42f);
    private static readonly Rect frameTabButton = new Rect(606f, 176f, 262f, 42f);
    private static readonly Rect avatarGridRect = new Rect(332f, 231f, 548f, 202f);
    private static readonly Rect volumeBar = new Rect(109f, 289f, 162f, 8f);
    private static readonly Rect volumeHitArea = new Rect(103f, 276f, 174f, 34f);
    private static readonly Rect volumeDownButton = new Rect(65f, 275f, 34f, 36f);
    private static readonly Rect volumeUpButton = new Rect(281f, 275f, 34f, 36f);
    private static readonly Rect muteButton = new Rect(65f, 323f, 250f, 38f);
    private static readonly Rect zoomOutButton = new Rect(345f, 336f, 50f, 38f);
    private static readonly Rect zoomResetButton = new Rect(403f, 336f, 134f, 38f);
    private static readonly Rect zoomInButton = new Rect(545f, 336f, 50f, 38f);
    /// <summary>
    /// Starts at -10 so that the 1-second throttle in HandleInput allows the first power-visibility
    /// toggle straight away.
    /// </summary>
    private static float lastPowerToggleTime = -10f;
    private static Texture2D switchTexture;
    private static bool fontListOpen;
    private static readonly Rect fontButton = new Rect(345f, 390f, 250f, 42f);
    private static readonly Rect paletteButton = new Rect(345f, 247f, 250f, 44f);
    private static readonly Rect paletteListRect = new Rect(345f, 299f, 336f, 132f);
    private static readonly Rect downloadButton = new Rect(625f, 385f, 250f, 40f);
    private static readonly IActionHandler pointHandler = new PointAllocHandler();

    /// <summary>
    /// Slot-name hints shown in empty equipment slots, indexed by Player.Equipped index.
    /// </summary>
    private static string[] EquipmentSlotNames => WeaponTiers.CurrentPresentation.equipmentSlots;

    /// <summary>
    /// True only when GameMain.Menu exists, passes IsMenuTargetValid and the Info tab is showing.
    /// </summary>
    public static bool CanEditPoints =>
        GameMain.Menu != null && IsMenuTargetValid(GameMain.Menu) && currentTab == MenuTab.Info;

    /// <summary>
    /// Marks points as loaded, clears any toast and sends SendSimpleToggle. It returns false with
    /// no side effects when CanEditPoints does not hold. AllocatePoint needs this to have run after
    /// the most recent RefreshInfo.
    /// </summary>
    public static bool TryBeginPointEdit()
    {
        if (!CanEditPoints)
        {
            return false;
        }

        pointsLoaded = true;
        Toast.Clear();
        ServerMessenger.GetInstance().SendSimpleToggle();
        return true;
    }

    /// <summary>
    /// Builds a ColorBlock with code -46 carrying a single sbyte 0 and sends it over the
    /// messenger's link.
    /// </summary>
    private static void RequestCharacterInfo()
    {
        ColorBlock message = new ColorBlock(-46);
        message.GetWriter().WriteSByteValue(0);
        ServerMessenger.GetInstance().Link.SendMessage(message);
    }

    /// <summary>
    /// Callers such as TryOpenItemActions, CanEditPoints and TryOpenItemActions refuse to act when
    /// this is false. The menu must be the global GameMain.Menu, it must be active, the splash
    /// screen must be current, and Mode must be one of the six listed values.
    /// </summary>
    public static bool IsMenuTargetValid(ActionMenu menu)
    {
        return menuEnabled &&
               ReferenceEquals(menu, GameMain.Menu) &&
               menu.isActive &&
               ReferenceEquals(GameMain.CurrentScreen, GameMain.SplashScreen) &&
               (menu.Mode == 23 ||
                menu.Mode == 4 ||
                menu.Mode == 5 ||
                menu.Mode == 2 ||
                menu.Mode == 6 ||
                menu.Mode == 29);
    }

    /// <summary>
    /// Returns every tab, selection, scroll, drag and pending-expansion field to its starting
    /// value. The volume drag is ended first so that a changed volume gets saved.
    /// </summary>
    public static void ResetMenuState()
    {
        StopScrolling();
        EndVolumeDrag();
        isDragging = false;
        detailsOpen = false;
        chatScroll = gridScroll = detailsScroll = 0f;
        chatDragging = false;
        selectedContainer = 0;
        currentTab = MenuTab.Equipment;
        fontListOpen = false;
        selectedIndex = -1;
        tertiaryPage = secondaryPage = pageIndex = 0;
        lastMode = lastSubMode = -1;
        pendingBagExpansion = pendingStorageExpansion = 0;
        ClearActionCache();
    }

    /// <summary>
    /// Stores the message on chat tab 0 and also passes it to ChatPanel.
    /// </summary>
    public static void AddLocalChatMessage(string sender, string text)
    {
        AddChatMessage(0, sender, text, null, false);
        ChatPanel.ReceiveWhisper(sender, text);
    }

    /// <summary>
    /// The notice goes to tab 1. ChatPanel receives entry kind 5 when the sender is "HỆ THỐNG" and
    /// kind 2 otherwise.
    /// </summary>
    public static void AddServerNotice(string sender, string text)
    {
        AddChatMessage(1, sender, text, null, false);
        ChatPanel.AddEntry(sender == "HỆ THỐNG" ? 5 : 2, sender, text, null, false);
    }

    /// <summary>
    /// Decides which private thread a whisper belongs to. An echo of the local player's own
    /// message, detected because the sender id equals the navigator's CharacterId, goes to the
    /// current privatePeer. Any other message goes to the sender's name. Without a navigator the id
    /// is -1, so every message counts as incoming.
    /// </summary>
    public static void OnWhisperReceived(global::ChatMessage message)
    {
        if (message == null)
        {
            return;
        }

        ChatPanel.AddIncomingMessage(message);
        int ownId = GameBootstrap2.Navigator == null ? -1 : GameBootstrap2.Navigator.CharacterId;
        bool isOwn = message.SenderId == ownId;
        string peer = isOwn ? privatePeer : message.SenderName;
        // When an own message arrives while privatePeer is empty, falling back to SenderName keeps
        // AddChatMessage from dropping it, since that method needs a peer.
        if (string.IsNullOrWhiteSpace(peer))
        {
            peer = message.SenderName ?? string.Empty;
        }

        RememberPeer(peer);
        // Own messages carry the sender label "Bạn", which RememberPeer never records as a peer.
        AddChatMessage(2, isOwn ? "Bạn" : message.SenderName, message.Text, peer, isOwn);
    }

    /// <summary>
    /// Writes to the battle chat panel, to tab index 3 of this menu, and to ChatPanel as entry kind
    /// 4.
    /// </summary>
    public static void AddSystemMessage(string sender, string text)
    {
        BattleChatPanel.AddChannelMessage(4, sender, text);
        AddChatMessage(3, sender, text, null, false);
        ChatPanel.AddEntry(4, sender, text, null, false);
    }

    /// <summary>
    /// Channel 2 messages go to a per-peer list in privateMessages, created on first use; other
    /// channels use channelMessages. A message is dropped when its channel is out of range, its
    /// text is blank, or it is on channel 2 with a blank peer. A blank sender is replaced with
    /// "Người chơi".
    /// </summary>
    private static void AddChatMessage(int channel, string sender, string text, string peer, bool isOwn)
    {
        if (channel < 0 || channel >= channelMessages.Length || string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        List<ChatMessage> messages;
        if (channel == 2)
        {
            if (string.IsNullOrWhiteSpace(peer))
            {
                return;
            }

            if (!privateMessages.TryGetValue(peer, out messages))
            {
                messages = new List<ChatMessage>();
                privateMessages[peer] = messages;
            }
        }
        else
        {
            messages = channelMessages[channel];
        }

        messages.Add(new ChatMessage
        {
            Sender = string.IsNullOrWhiteSpace(sender) ? "Người chơi" : sender,
            Text = text,
            Target = peer,
            IsOwn = isOwn,
            TimeText = DateTime.Now.ToString("HH:mm")
        });
        // Trimming from index 0 keeps the 20 newest entries, so adding a 21st removes the oldest.
        while (messages.Count > 20)
        {
            messages.RemoveAt(0);
        }

        // When the changed channel is the one on screen, the view jumps back to the newest
        // message. On channel 2 this happens whichever peer the message belongs to.
        if (channel == chatChannel)
        {
            chatScroll = 0f;
        }
    }

    /// <summary>
    /// Moves a name to the front of recentPeers. Every case-insensitive match is removed first, the
    /// name is inserted at index 0, and the list is cut back to 8. Blank names and "Bạn" are
    /// ignored. Example: ["An", "Binh"] plus "binh" gives ["binh", "An"].
    /// </summary>
    private static void RememberPeer(string peer)
    {
        var matcher = new NameMatcher();
        matcher.name = peer;
        if (string.IsNullOrWhiteSpace(matcher.name) || matcher.name == "Bạn")
        {
            return;
        }

        recentPeers.RemoveAll(matcher.MatchesName);
        recentPeers.Insert(0, matcher.name);
        if (recentPeers.Count > 8)
        {
            recentPeers.RemoveAt(recentPeers.Count - 1);
        }
    }

    /// <summary>
    /// Receives the text typed into the peer-name input. Blank input shows a prompt and keeps the
    /// old peer. Otherwise the trimmed name becomes the recipient, is remembered, and the view
    /// resets to the newest message.
    /// </summary>
    private static void SetPrivatePeer(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            GameMain.ShowMessage("Nhập tên nhân vật cần nhắn riêng.");
            return;
        }

        privatePeer = value.Trim();
        RememberPeer(privatePeer);
        chatScroll = 0f;
    }

    /// <summary>
    /// On the private tab with no peer, or with no thread yet, a new empty list is returned.
    /// Callers can iterate it without a null check, but anything added to it is not stored.
    /// </summary>
    private static List<ChatMessage> GetVisibleMessages()
    {
        if (chatChannel != 2)
        {
            return channelMessages[chatChannel];
        }

        List<ChatMessage> messages;
        if (string.IsNullOrWhiteSpace(privatePeer) || !privateMessages.TryGetValue(privatePeer, out messages))
        {
            return new List<ChatMessage>();
        }

        return messages;
    }

    /// <summary>
    /// Shows the text-entry dialog. Its send button carries code: 3001 sends the text and 3002 sets
    /// the private peer. Its close button carries 3003, and both buttons route to ChatSendHandler.
    /// On touch devices with uiScale above 1, the on-screen keyboard is opened as well.
    /// </summary>
    private static void OpenChatInput(int code, string text)
    {
        GameMain.CardEntry.SetupSerialEntry(text,
            new MenuButton("Gửi", ChatSendHandler.Instance, code, null),
            new MenuButton("Đóng", ChatSendHandler.Instance, 3003, null),
            ArtSprite.TextInput,
            false);
        GameMain.CardEntry.PrimaryField.IsFocused = true;
        GameMain.CardEntry.SwitchToMe();
        if (GameMain.IsTouchDevice && GuiPainter.uiScale > 1f)
        {
            GameMain.CardEntry.PrimaryField.OpenKeyboard(false);
        }
    }

    /// <summary>
    /// Sends trimmed text of at most 200 characters on the current tab. Tab 0 uses SendTradeName on
    /// the splash screen or SendNote in the boss room or game screen, tab 1 uses SendNamedValue
    /// with -1, tab 2 whispers to privatePeer, and any other tab needs the player to have a clan.
    /// Blank text sends nothing.
    /// </summary>
    private static void SendChat(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }

        text = text.Trim();
        if (text.Length > 200)
        {
            text = text.Substring(0, 200);
        }

        if (chatChannel == 0)
        {
            if (ReferenceEquals(GameMain.CurrentScreen, GameMain.SplashScreen))
            {
                ServerMessenger.GetInstance().SendTradeName(text);
                return;
            }

            if (ReferenceEquals(GameMain.CurrentScreen, GameMain.BossRoom) || ReferenceEquals(GameMain.CurrentScreen, GameMain.GameScreenView))
            {
                ServerMessenger.GetInstance().SendNote(text);
                return;
            }

            GameMain.ShowMessage("Chat công cộng chỉ dùng được khi bạn đang ở bản đồ hoặc phòng đấu.");
            return;
        }

        if (chatChannel == 1)
        {
            ServerMessenger.GetInstance().SendNamedValue(-1, text);
            return;
        }

        if (chatChannel == 2)
        {
            if (string.IsNullOrWhiteSpace(privatePeer))
            {
                OpenChatInput(3002, string.Empty);
                return;
            }

            ServerMessenger.GetInstance().SendWithChatLog(privatePeer, text);
            return;
        }

        if (Player.Current == null || Player.Current.Clan == null)
        {
            GameMain.ShowMessage("Bạn cần tham gia biệt đội để chat kênh này.");
            return;
        }

        ServerMessenger.GetInstance().SendClanMessage(0, text, -1);
    }

    /// <summary>
    /// On the private tab the area starts 21 units lower and is 21 units shorter, which leaves room
    /// for the row of recent-peer buttons at y 145.
    /// </summary>
    private static Rect ChatArea
    {
        get
        {
            return chatChannel == 2
                ? new Rect(43f, 178f, 874f, 257f)
                : new Rect(43f, 157f, 874f, 278f);
        }
    }

    /// <summary>
    /// Draws only. Taps on these buttons are handled in the Mail branch of HandleInput, which uses
    /// the same rectangles.
    /// </summary>
    private static void DrawChat(GuiPainter painter, ActionMenu menu)
    {
        string[] channels = { "Công cộng", "Thế giới", "Riêng tư", "Biệt đội" };
        for (int i = 0; i < channels.Length; ++i)
        {
            DrawButton(channels[i], new Rect(35 + i * 220, 75f, 211f, 35f), chatChannel == i);
        }

        string kind = chatChannel == 0
            ? "Tin trong bản đồ/phòng"
            : chatChannel == 1
                ? "Tin toàn máy chủ · 10 kim cương/tin"
                : chatChannel == 2
                    ? "Tin nhắn riêng · chọn người nhận"
                    : Player.Current != null && Player.Current.Clan != null
                        ? "Biệt đội: " + Player.Current.Clan.Name
                        : "Chưa tham gia biệt đội";
        DrawText(kind, 52f, 119f, 600f, 28f, 17, AccentColor, TextAnchor.MiddleLeft, true, false);
        if (chatChannel == 2)
        {
            DrawButton(string.IsNullOrEmpty(privatePeer) ? "Chọn người" : "Gửi tới: " + privatePeer,
                new Rect(666f, 116f, 232f, 34f),
                !string.IsNullOrEmpty(privatePeer));
            for (int i = 0; i < 3 && i < recentPeers.Count; ++i)
            {
                DrawButton(recentPeers[i],
                    new Rect(47 + i * 145, 145f, 138f, 28f),
                    string.Equals(privatePeer, recentPeers[i], StringComparison.OrdinalIgnoreCase));
            }
        }

        Rect chat = ChatArea;
        DrawBox(chat.x, chat.y, chat.width, chat.height, 1, 12f);
        var messages = GetVisibleMessages();
        // Each message takes max(44, wrapped text height at width 660 + 27) units. HandleInput
        // recomputes the same sum to get its scroll limit.
        chatContentHeight = 0f;
        foreach (ChatMessage message in messages)
        {
            chatContentHeight += Mathf.Max(44f, InterfaceRenderer.MeasureTextHeight(message.Text, 660f, 17) + 27f);
        }

        // Example: 400 units of messages in the 278-unit area give a scroll range of 400 − 278 +
        // 10 = 132.
        float maxScroll = Mathf.Max(0f, chatContentHeight - chat.height + 10f);
        chatScroll = Mathf.Clamp(chatScroll, 0f, maxScroll);
        var clip = ToScreenRect(chat.x + 8f, chat.y + 6f, chat.width - 16f, chat.height - 12f);
        GUI.BeginGroup(clip);
        groupOffset = clip.position;
        try
        {
            // Messages are stacked upward from the bottom. With chatScroll at 0 the last message
            // ends 6 units above the area's bottom, and each unit of chatScroll moves every
            // message down by one unit.
            float y = chat.yMax - 6f - chatContentHeight + chatScroll;
            foreach (ChatMessage message in messages)
            {
                float height = Mathf.Max(44f, InterfaceRenderer.MeasureTextHeight(message.Text, 660f, 17) + 27f);
                // Own messages sit against the right edge and others against the left; both are
                // 690 wide.
                float x0 = message.IsOwn ? chat.x + chat.width - 700f : chat.x + 10f;
                float w = 690f;
                DrawBox(x0, y + 2f, w, height - 4f, message.IsOwn ? 3 : 1, 9f);
                DrawText(message.Sender + "  ·  " + message.TimeText,
                    x0 + 12f, y + 4f, w - 24f, 18f, 13,
                    message.IsOwn ? HighlightColor : AccentColor,
                    TextAnchor.MiddleLeft, true, false);
                DrawText(message.Text,
                    x0 + 12f, y + 20f, w - 24f, height - 22f, 17,
                    TextColor, TextAnchor.MiddleLeft, true, false);
                y += height;
            }
        }
        finally
        {
            groupOffset = Vector2.zero;
            GUI.EndGroup();
        }

        // The bar appears only when content overflows. The thumb moves from the track top at
        // chatScroll 0 to height − 48 below it at maxScroll.
        if (maxScroll > 0f)
        {
            FillRect(chat.xMax - 7f, chat.y + 5f, 3f, chat.height - 10f, new Color(0.45f, 0.34f, 0.22f));
            FillRect(chat.xMax - 8f, chat.y + 5f + chatScroll / maxScroll * (chat.height - 48f), 5f, 42f, HighlightColor);
        }

        DrawText(messages.Count + "/20 tin gần nhất", 52f, 439f, 350f, 22f, 14, AccentColor, TextAnchor.MiddleLeft, true, false);
        DrawButton(chatChannel == 2
                ? string.IsNullOrWhiteSpace(privatePeer) ? "Chọn người" : "Nhắn tin"
                : "Nhập tin nhắn",
            new Rect(430f, 440f, 240f, 44f),
            false);
        DrawButton("Gửi", new Rect(680f, 440f, 218f, 44f), true);
    }

    /// <summary>
    /// Works only while menuEnabled is set and the splash screen is current. It clears any sub
    /// menu, creates GameMain.Menu on first use and opens its main menu.
    /// </summary>
    public static bool TryOpenMenu()
    {
        if (!menuEnabled || !ReferenceEquals(GameMain.CurrentScreen, GameMain.SplashScreen))
        {
            return false;
        }

        GameMain.SubMenu = null;
        if (GameMain.Menu == null)
        {
            GameMain.Menu = new ActionMenu();
        }

        GameMain.Menu.OpenMainMenu();
        return true;
    }

    /// <summary>
    /// Runs only when Mode or SubMode changed since the last call, so a tab chosen through
    /// SwitchTab, which records the current pair, is not overwritten on the next frame. Mode 6
    /// gives Mail, 29 gives Info and 2 gives Storage. Mode 23 picks by SubMode: 0 Tasks, 1
    /// Equipment, 2 or 3 Storage, 4 and up Functions. Any other mode gives Equipment when Mode is 4
    /// or SubMode is 2, and Storage otherwise.
    /// </summary>
    private static void SyncTabWithMenu(ActionMenu menu)
    {
        if (lastMode == menu.Mode && lastSubMode == menu.SubMode)
        {
            return;
        }

        StopScrolling();
        if (menu.Mode == 6)
        {
            currentTab = MenuTab.Mail;
        }
        else if (menu.Mode == 29)
        {
            currentTab = MenuTab.Info;
        }
        else if (menu.Mode == 23)
        {
            currentTab = menu.SubMode == 0
                ? MenuTab.Tasks
                : menu.SubMode == 1
                    ? MenuTab.Equipment
                    : menu.SubMode < 4
                        ? MenuTab.Storage
                        : MenuTab.Functions;
        }
        else if (menu.Mode == 2)
        {
            currentTab = MenuTab.Storage;
        }
        else
        {
            currentTab = menu.Mode == 4 || menu.SubMode == 2 ? MenuTab.Equipment : MenuTab.Storage;
        }

        // After the mapping, tabs that show server data ask for it. Info refreshes character info.
        // Equipment sends a toggle and cancels crafting queries. Equipment and Storage both send
        // state change 0.
        if (currentTab == MenuTab.Info)
        {
            RefreshInfo();
        }

        if (currentTab == MenuTab.Equipment)
        {
            ServerMessenger.GetInstance().SendSimpleToggle();
            CraftingService.CancelQuery();
        }

        if (currentTab == MenuTab.Equipment || IsStorageTab)
        {
            ServerMessenger.GetInstance().SendStateChange(0);
        }

        lastMode = menu.Mode;
        lastSubMode = menu.SubMode;
        // Equipment starts on the position that shows Player.Equipped slot 5, which is position 6
        // in equipmentSlotOrder. Storage starts with nothing selected, and other tabs start at 0.
        selectedIndex = currentTab == MenuTab.Equipment
            ? Array.IndexOf(equipmentSlotOrder, 5)
            : IsStorageTab ? -1 : 0;
        tertiaryPage = secondaryPage = pageIndex = backpackPage = 0;
        ClearActionCache();
    }

    /// <summary>
    /// Menu and Functions open server-driven forms and leave the current tab unchanged. Other tabs
    /// tell the ActionMenu which page to show (Tasks 0, Equipment and Bag 1, Storage 3, anything
    /// else 4), send the same data requests as SyncTabWithMenu, and then clear selection, scrolls,
    /// details and the action cache.
    /// </summary>
    private static void SwitchTab(ActionMenu menu, MenuTab tab)
    {
        if (tab == MenuTab.Menu)
        {
            OpenMenuForm();
            return;
        }

        if (tab == MenuTab.Functions)
        {
            OpenFunctionsForm();
            return;
        }

        menu.OpenMenuTab(tab == MenuTab.Tasks
            ? 0
            : tab == MenuTab.Equipment || tab == MenuTab.Bag
                ? 1
                : tab == MenuTab.Storage
                    ? 3
                    : 4);
        if (tab == MenuTab.Equipment || tab == MenuTab.Bag || tab == MenuTab.Storage)
        {
            ServerMessenger.GetInstance().SendStateChange(0);
        }

        if (tab == MenuTab.Equipment)
        {
            ServerMessenger.GetInstance().SendSimpleToggle();
        }

        StopScrolling();
        currentTab = tab;
        isDragging = false;
        if (tab == MenuTab.Info)
        {
            RefreshInfo();
        }

        selectedIndex = -1;
        tertiaryPage = secondaryPage = pageIndex = backpackPage = 0;
        detailsOpen = false;
        chatScroll = gridScroll = detailsScroll = 0f;
        chatDragging = false;
        selectedContainer = 0;
        // Recording the current pair keeps the next SyncTabWithMenu from remapping the tab that
        // was just chosen.
        lastMode = menu.Mode;
        lastSubMode = menu.SubMode;
        ClearActionCache();
    }

    /// <summary>
    /// Clears the navigator's Status, so DrawInfo shows placeholders until new data arrives, and
    /// marks points as not loaded, so allocation waits for TryBeginPointEdit. It then asks the
    /// server for fresh info. Does nothing without a navigator.
    /// </summary>
    private static void RefreshInfo()
    {
        if (GameBootstrap2.Navigator == null)
        {
            return;
        }

        GameBootstrap2.Navigator.Status = null;
        infoRequestTime = Time.realtimeSinceStartup;
        ServerMessenger.GetInstance().SendSimpleToggle();
        pointsLoaded = false;
        RequestCharacterInfo();
        ServerMessenger.GetInstance().SendStateChange(0);
    }

    /// <summary>
    /// Equipment and Storage use PlatformUiScale, which is 0.94 on iPhone and 0.8 elsewhere; every
    /// other tab uses 0.8. This must run before any ToScreenRect or IsTapped call in a frame.
    /// </summary>
    private static void UpdateLayoutScale()
    {
        screenScale = GuiPainter.uiScale;
        InterfaceRenderer.UpdateScale(IsEquipmentTab || IsStorageTab ? PlatformUiScale : 0.8f);
        guiScale = InterfaceRenderer.GuiScale;
        guiOffsetX = InterfaceRenderer.GuiOffsetX;
        guiOffsetY = InterfaceRenderer.GuiOffsetY;
    }

    /// <summary>
    /// Example: with guiScale 0.8, guiOffsetX 20 and screenScale 2, virtual x 100 maps to (20 + 100
    /// × 0.8) × 2 = 200.
    /// </summary>
    private static Rect ToScreenRect(float x, float y, float width, float height)
    {
        return new Rect((guiOffsetX + x * guiScale) * screenScale,
            (guiOffsetY + y * guiScale) * screenScale,
            width * guiScale * screenScale,
            height * guiScale * screenScale);
    }

    /// <summary>
    /// Tints the shared white texture and then restores GUI.color, so later draws are not tinted.
    /// </summary>
    private static void FillRect(float x, float y, float width, float height, Color fill)
    {
        Color color = GUI.color;
        GUI.color = fill;
        GUI.DrawTexture(ToScreenRect(x, y, width, height), whiteTexture);
        GUI.color = color;
    }

    private static void DrawBox(float x, float y, float width, float height, int style, float radius = 12f)
    {
        InterfaceRenderer.DrawNineSlice(new Rect(x, y, width, height), style, radius, false);
    }

    /// <summary>
    /// Draws a label in virtual coordinates with the shared labelStyle, whose settings are all
    /// reset on each call so nothing carries over from an earlier call. Sizes of 23 and up use the
    /// large UI font. The scaled font size is lowered one step at a time until the text fits the
    /// rect height, and also its width when unwrapped, stopping at 8.
    /// </summary>
    private static void DrawText(string text,
        float x,
        float y,
        float width,
        float height,
        int size,
        Color color,
        TextAnchor alignment = TextAnchor.MiddleLeft,
        bool wrap = true,
        bool shadow = false)
    {
        text = GemTextNormalizer.ReplaceGemWithDiamond(text);
        labelStyle.font = FontManager.GetUiFont(size >= 23);
        labelStyle.fontSize = Mathf.Max(10, Mathf.RoundToInt(size * guiScale * screenScale));
        labelStyle.fontStyle = FontStyle.Normal;
        // Colors whose brightest channel is below 0.5 are replaced with the light text color,
        // keeping only their alpha, so a dark color passed in is never drawn.
        if (Mathf.Max(color.r, Mathf.Max(color.g, color.b)) < 0.5f)
        {
            color = new Color(0.95f, 0.96f, 0.9f, color.a);
        }

        labelStyle.normal.textColor = color;
        labelStyle.alignment = alignment;
        labelStyle.wordWrap = wrap;
        labelStyle.padding = new RectOffset();
        labelStyle.margin = new RectOffset();
        labelStyle.contentOffset = Vector2.zero;
        labelStyle.richText = false;
        labelStyle.clipping = TextClipping.Clip;
        var rect = ToScreenRect(x, y, width, height);
        // Needed when the call happens inside a GUI group, whose coordinates start at the group's
        // corner.
        rect.position -= groupOffset;
        GUIContent content = new GUIContent(text ?? string.Empty);
        while (labelStyle.fontSize > 8 &&
               (labelStyle.CalcHeight(content, rect.width) > rect.height ||
                (!wrap && labelStyle.CalcSize(content).x > rect.width)))
        {
            --labelStyle.fontSize;
        }

        if (shadow)
        {
            LevelStyle.DrawShadowedLabel(rect, content, labelStyle);
            return;
        }

        GUI.Label(rect, content, labelStyle);
    }

    /// <summary>
    /// Draws only; hit testing is done separately with IsTapped or IsDraggingWithin on the same
    /// rect. Inventory-style tabs draw a framed box with a highlighted border when selected, and
    /// other tabs draw nine-slice style 2 when selected and style 3 otherwise.
    /// </summary>
    private static void DrawButton(string text, Rect rect, bool selected = false)
    {
        if (UsesInventoryStyle)
        {
            DrawFramedBox(rect,
                selected ? panelHighlight : panelBorder,
                selected ? new Color(0.16f, 0.48f, 0.5f) : LineColor,
                8f,
                2f);
        }
        else
        {
            DrawBox(rect.x, rect.y, rect.width, rect.height, selected ? 2 : 3, 10f);
        }

        DrawText(text,
            rect.x + 8f,
            rect.y + 2f,
            rect.width - 16f,
            rect.height - 4f,
            18,
            selected && !UsesInventoryStyle ? TextColor : Color.white,
            TextAnchor.MiddleCenter,
            true,
            false);
    }

    private static Rect GetInventoryTabRect(int index)
    {
        // Tab buttons are 148 wide on a 152 pitch starting at x 26.
        return new Rect(26 + index * 152, 72f, 148f, 34f);
    }

    private static void DrawInventoryTabs()
    {
        for (int i = 0; i < InventoryTabs.Length; ++i)
        {
            DrawButton(InventoryTabLabels[i], GetInventoryTabRect(i), currentTab == InventoryTabs[i]);
        }
    }

    public static Rect GetSlotRect(int index)
    {
        // Rows are spread evenly from y 128 to 384.17. The value index % 4 gives t = 0, 1/3, 2/3
        // or 1, so the rows sit at 128, about 213.4, about 298.8 and 384.17. Positions 0–3 sit at
        // x 40 and positions 4–7 at x 367.
        float y = Mathf.Lerp(128f, 384.16666f, index % EquipmentRows / 3f);
        return new Rect(index < EquipmentRows ? 40 : 367, y, SlotSize, SlotSize);
    }

    private static bool IsEquipmentTab => currentTab == MenuTab.Equipment;
    private static bool IsStorageTab => currentTab == MenuTab.Storage;
    private static bool UsesInventoryStyle => ActiveContainer >= 0 || currentTab == MenuTab.Info;

    internal static float PlatformUiScale =>
        UnityEngine.Device.Application.platform != RuntimePlatform.IPhonePlayer
            ? 0.8f
            : 0.94f;

    /// <summary>
    /// Only the inventory (1) and storage (3) grids have lockable extra slots.
    /// </summary>
    private static bool IsExpandable => GridContainer == 1 || GridContainer == 3;

    /// <summary>
    /// Example: 30 inventory slots are displayed as 84, with 54 of them locked. A non-expandable
    /// container shows exactly its length.
    /// </summary>
    private static int GetDisplaySlotCount(int count)
    {
        return IsExpandable ? Mathf.Max(MaxExpandedSlots, count) : count;
    }

    /// <summary>
    /// The storage viewport is exactly four slot rows high: 4 × 74.8333 = 299.33.
    /// </summary>
    private static Rect GridRect => IsStorageTab
        ? new Rect(44f, 150f, 444f, 299.33334f)
        : IsEquipmentTab
            ? new Rect(472f, 150f, 444f, 308f)
            : new Rect(44f, 145f, 593.6667f, 354f);

    private static int GridColumns => IsExpandable ? 6 : 8;

    /// <summary>
    /// Example: in a 6-column grid, index 8 is column 2 of row 1, so x = grid.x + 149.67 and y =
    /// grid.y + 74.83 − gridScroll.
    /// </summary>
    private static Rect GetGridSlotRect(int index)
    {
        var grid = GridRect;
        return new Rect(grid.x + index % GridColumns * SlotPitch,
            grid.y + index / GridColumns * SlotPitch - gridScroll,
            SlotSize,
            SlotSize);
    }

    /// <summary>
    /// index is the position on the current backpack page (0–4), not the global item index.
    /// </summary>
    private static Rect GetBackpackSlotRect(int index)
    {
        return new Rect(540f + index * SlotPitch, 150f, SlotSize, SlotSize);
    }

    /// <summary>
    /// The Equipment tab uses selectedContainer (0 for the equipped slots, 1 for the grid). Bag is
    /// always 1. Storage gives 2 while the backpack is selected and 3 otherwise. Tabs without items
    /// give -1, which turns off item selection and actions.
    /// </summary>
    private static int ActiveContainer => IsEquipmentTab
        ? selectedContainer
        : currentTab == MenuTab.Bag
            ? 1
            : IsStorageTab
                ? (selectedContainer != 2 ? 3 : 2)
                : -1;

    /// <summary>
    /// On the equipment slots, selectedIndex is a screen position that has to be translated through
    /// equipmentSlotOrder; everywhere else it is already the array index. Positions outside the
    /// table, and position 7 whose entry is -1, give -1, and GetItem returns null for it.
    /// </summary>
    private static int ActiveSlot
    {
        get
        {
            if (currentTab != MenuTab.Equipment || ActiveContainer != 0)
            {
                return selectedIndex;
            }

            if (selectedIndex < 0 || selectedIndex >= equipmentSlotOrder.Length)
            {
                return -1;
            }

            return equipmentSlotOrder[selectedIndex];
        }
    }

    /// <summary>
    /// Any number other than 0, 1 or 2 falls through to storage items, -1 included.
    /// </summary>
    private static Item[] GetContainerItems(int container)
    {
        switch (container)
        {
            case 2:
                return Player.Items;
            case 1:
                return Player.Inventory;
            case 0:
                return Player.Equipped;
        }

        return Player.StorageItems;
    }

    /// <summary>
    /// Returns null for a missing array or an out-of-range index, so callers can pass -1 or the
    /// indices of locked slots.
    /// </summary>
    private static Item GetItem(int container, int index)
    {
        var items = GetContainerItems(container);
        return items == null || index < 0 || index >= items.Length
            ? null
            : items[index];
    }

    private static Item SelectedItem =>
        ActiveContainer >= 0 ? GetItem(ActiveContainer, ActiveSlot) : null;

    /// <summary>
    /// Index 0 is the actions button, 1 the info button and 2 the sort button. On the storage tab,
    /// indices 0 and 1 share the rect at x 44; the info button is neither drawn nor tapped there.
    /// </summary>
    public static Rect GetActionButtonRect(int index)
    {
        if (IsStorageTab)
        {
            return new Rect(index == 2 ? 272f : 44f, 470f, 216f, 36f);
        }

        return IsEquipmentTab
            ? new Rect(458 + index * 158, 479f, 148f, 36f)
            : new Rect(28 + index * 361, 540f, 180f, 36f);
    }

    private static Rect ActionButtonRect => GetActionButtonRect(0);

    private static Rect InfoButtonRect => GetActionButtonRect(1);

    /// <summary>
    /// Rank used to sort item actions: "Sử dụng" or "Trang bị" rank 0, "Sử dụng nhiều" 1, labels
    /// containing any of the three backpack spellings 2, labels containing "rương" 3, "Bán" 4, and
    /// everything else 5. The Contains checks are case-sensitive.
    /// </summary>
    public static int GetActionOrder(string text)
    {
        if (text == "Sử dụng" || text == "Trang bị")
        {
            return 0;
        }

        if (text == "Sử dụng nhiều")
        {
            return 1;
        }

        if (text.Contains("ba lô") || text.Contains("balo") || text.Contains("balô"))
        {
            return 2;
        }

        if (text.Contains("rương"))
        {
            return 3;
        }

        return text == "Bán" ? 4 : 5;
    }

    /// <summary>
    /// Opens the action list from outside the menu. It refuses when a pending select, dialog, toast
    /// or open scene exists, or when the tab has no selected item. The tab is synced first so that
    /// ActiveContainer reflects the menu's current mode.
    /// </summary>
    public static bool TryOpenItemActions()
    {
        ActionMenu menu = GameMain.Menu;
        if (menu == null ||
            !menu.isActive ||
            menu.HasPendingSelect ||
            !IsMenuTargetValid(menu) ||
            GameMain.ActiveDialog != null ||
            Toast.IsActive ||
            GameMain.Scene.IsOpen)
        {
            return false;
        }

        SyncTabWithMenu(menu);
        if (ActiveContainer < 0 || SelectedItem == null)
        {
            return false;
        }

        OpenItemActions(menu);
        ConsumeInput();
        return true;
    }

    /// <summary>
    /// Selection, details and the action cache are cleared before the menu confirms the action, so
    /// no selection or cached list from before the action remains afterwards.
    /// </summary>
    private static void ExecuteItemAction(ActionMenu menu, MenuButton button, int container, int slot, Item item)
    {
        if (item == null)
        {
            return;
        }

        detailsOpen = false;
        detailsScroll = 0f;
        isDragging = false;
        selectedIndex = -1;
        ClearActionCache();
        menu.ConfirmItemAction(button, container, slot, item);
    }

    /// <summary>
    /// Draws at most six buttons (ActionCount), either in the storage panel or in the details
    /// panel. The use and equip labels are drawn as selected.
    /// </summary>
    private static void DrawActionButtons(bool storageLayout)
    {
        if (actionList == null)
        {
            return;
        }

        for (int i = 0; i < ActionCount; ++i)
        {
            MenuButton button = (MenuButton)actionList.GetAt(i);
            DrawButton(button.Label,
                storageLayout ? GetStorageActionRect(i) : GetDetailsActionRect(i),
                button.Label == "Sử dụng" || button.Label == "Trang bị");
        }
    }

    /// <summary>
    /// Copies the current action list, sorts it by GetActionOrder, and wraps each entry in a new
    /// button. The wrapper's data holds the original button plus the container, slot and item taken
    /// at this moment, so ItemActionHandler acts on what was selected when the list opened. The
    /// wrapped list is shown in GameMain.Scene with the first entry selected, and an empty list
    /// shows a message instead.
    /// </summary>
    private static void OpenItemActions(ActionMenu menu)
    {
        if (GameMain.Scene != null && GameMain.Scene.IsOpen)
        {
            return;
        }

        ClearActionCache();
        RefreshActions(menu);
        if (actionList == null || actionList.GetCount() == 0)
        {
            GameMain.ShowMessage("Vật phẩm này không có thao tác.");
            return;
        }

        List<MenuButton> source = new List<MenuButton>();
        for (int i = 0; i < actionList.GetCount(); ++i)
        {
            source.Add((MenuButton)actionList.GetAt(i));
        }

        // The delegate is created once and kept in CachedComparison. List.Sort is not stable, so
        // buttons with equal rank have no guaranteed relative order.
        source.Sort(ActionOrderComparer.CachedComparison ??
                    (ActionOrderComparer.CachedComparison = ActionOrderComparer.Instance.Compare));

        ObjectList loaded = new ObjectList();
        foreach (MenuButton button in source)
        {
            loaded.Add(new MenuButton(button.Label,
                itemActionHandler,
                1,
                new object[]
                {
                    button,
                    ActiveContainer,
                    ActiveSlot,
                    SelectedItem
                }));
        }

        StopScrolling();
        detailsOpen = false;
        GameMain.Scene.Initialize(loaded, 0);
        GameMain.Scene.SelectedIndex = 0;
    }

    private static Rect SortButtonRect => GetActionButtonRect(2);

    /// <summary>
    /// Draws a right-aligned badge in two passes: a black copy one pixel lower as a shadow, then
    /// yellow text on top. The rect is rounded to whole pixels, and the font is lowered, down to 9,
    /// until the text width fits.
    /// </summary>
    private static void DrawBadgeText(string text, Rect rect)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        if (badgeStyle == null)
        {
            badgeStyle = new GUIStyle
            {
                font = FontManager.GetUiFont(false),
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleRight,
                clipping = TextClipping.Clip,
                wordWrap = false,
                padding = new RectOffset(),
                margin = new RectOffset()
            };
        }

        var p = ToScreenRect(rect.x, rect.y, rect.width, rect.height);
        p.position -= groupOffset;
        p = new Rect(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.width), Mathf.Round(p.height));
        badgeStyle.fontSize = Mathf.Max(10, Mathf.RoundToInt(13f * guiScale * screenScale));
        while (badgeStyle.fontSize > 9 && badgeStyle.CalcSize(new GUIContent(text)).x > p.width)
        {
            --badgeStyle.fontSize;
        }

        badgeStyle.normal.textColor = Color.black;
        GUI.Label(new Rect(p.x, p.y + 1f, p.width, p.height), text, badgeStyle);
        badgeStyle.normal.textColor = new Color(1f, 0.87f, 0.25f);
        GUI.Label(p, text, badgeStyle);
    }

    private static void DrawFramedBox(Rect rect, Color fill, Color line, float radius, float thickness)
    {
        PanelFrame.DrawFramedPanel(
            ToScreenRect(rect.x, rect.y, rect.width, rect.height),
            guiScale * screenScale,
            fill,
            line,
            radius,
            thickness,
            true,
            0);
    }

    /// <summary>
    /// Equipment slots (container 0) show an icon for a negative index, the slot-name hint when
    /// empty, or the item. Other containers draw only a present item, with sparkles and the badge
    /// text. Only ranged items in the inventory grid get the highlight color on their frame.
    /// </summary>
    private static void DrawSlot(GuiPainter painter, Rect outer, int container, int index, string text, bool selected)
    {
        Item item = GetItem(container, index);
        Color? highlight = container != 1 || item == null || !item.IsRanged
            ? (Color?)null
            : HighlightColor;
        PanelFrame.DrawPanel(ToScreenRect(outer.x, outer.y, outer.width, outer.height),
            guiScale * screenScale,
            item != null,
            selected,
            highlight,
            LevelStyle.GetBadgeLevel(item));
        if (container == 0)
        {
            if (index < 0)
            {
                IconPainter.DrawIcon(ToScreenRect(outer.center.x - 14f, outer.center.y - 14f, 28f, 28f));
                return;
            }

            if (item == null)
            {
                DrawText(text, outer.x + 5f, outer.y + 5f, outer.width - 10f, outer.height - 10f,
                    17, HintColor, TextAnchor.MiddleCenter, true, false);
                return;
            }

            ItemRenderer.DrawItem(painter,
                item,
                new Rect(outer.x + 4f, outer.y + 4f, outer.width - 8f, outer.height - 8f),
                true,
                false);
            LevelStyle.DrawSparkles(ToScreenRect(outer.x, outer.y, outer.width, outer.height), item.Weight);
            return;
        }

        if (item != null)
        {
            ItemRenderer.DrawItem(painter,
                item,
                new Rect(outer.x + 4f, outer.y + 4f, outer.width - 8f, outer.height - 8f),
                true,
                false);
            LevelStyle.DrawSparkles(ToScreenRect(outer.x, outer.y, outer.width, outer.height), item.Weight);
            DrawBadgeText(text, new Rect(outer.x + 3f, outer.y + outer.height - 21f, outer.width - 6f, 18f));
        }
    }

    /// <summary>
    /// The frame is always drawn; the item is drawn only when it has a Template.
    /// </summary>
    private static void DrawItemPreview(GuiPainter painter, Item item, Rect r)
    {
        var rect = ToScreenRect(r.x, r.y, r.width, r.height);
        float scale = guiScale * screenScale;
        bool filled = item != null;
        bool selected = false;
        int level = LevelStyle.GetBadgeLevel(item);
        PanelFrame.DrawPanel(rect, scale, filled, selected, null, level);
        if (item?.Template == null)
        {
            return;
        }

        ItemRenderer.DrawItem(painter,
            item,
            new Rect(r.x + 4f, r.y + 4f, r.width - 8f, r.height - 8f),
            true,
            false);
        LevelStyle.DrawSparkles(ToScreenRect(r.x, r.y, r.width, r.height), item.Weight);
    }

    private static void ClearActionCache()
    {
        actionList = null;
        actionItem = null;
        actionSlot = actionContainer = -1;
    }

    /// <summary>
    /// Rebuilds the action list only when the selected item reference, slot or container differs
    /// from the cached key. With no valid selection the cache is cleared. Drawing and input call
    /// this every frame, so BuildItemMenu runs about once per selection change.
    /// </summary>
    private static void RefreshActions(ActionMenu menu)
    {
        var item = SelectedItem;
        if (ActiveContainer < 0 || item == null || item.Template == null)
        {
            ClearActionCache();
            return;
        }

        if (ReferenceEquals(actionItem, item) && actionSlot == ActiveSlot && actionContainer == ActiveContainer)
        {
            return;
        }

        actionList = menu.BuildItemMenu(ActiveContainer, ActiveSlot);
        actionItem = item;
        actionSlot = ActiveSlot;
        actionContainer = ActiveContainer;
        // A rebuilt list starts again at its first action page.
        tertiaryPage = 0;
    }

    /// <summary>
    /// Draws one frame. GUI.matrix, GUI.color and the painter's offset and clip are restored in
    /// finally, so the early returns below leave other drawing unaffected. The white texture, UI
    /// font and label style are created lazily on the first frame.
    /// </summary>
    public static void DrawMenu(GuiPainter painter, ActionMenu menu)
    {
        SyncTabWithMenu(menu);
        InterfaceRenderer.BeginFrame(painter);
        UpdateLayoutScale();
        if (whiteTexture == null)
        {
            whiteTexture = Texture2D.whiteTexture;
        }

        if (uiFont == null)
        {
            uiFont = FontManager.GetUiFont(false);
        }

        if (labelStyle == null)
        {
            labelStyle = new GUIStyle(GUI.skin.label);
        }

        labelStyle.font = uiFont != null ? uiFont : GUI.skin.font;
        var matrix = GUI.matrix;
        var color = GUI.color;
        try
        {
            // Subtracting the current offsets moves the painter back to the origin, so virtual
            // coordinates are not shifted by the world view.
            painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
            painter.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
            GUI.color = Color.white;
            InterfaceRenderer.DrawScreenDim();
            if (UseCompactPanel)
            {
                DrawCompactPanel(menu, GameBootstrap2.Navigator ?? PlayerManager.GetSelectedObject());
                return;
            }

            if (UsesInventoryStyle)
            {
                // The Bag tab's outer frame is 60 units taller than the other tabs' frames.
                DrawFramedBox(new Rect(10f, 8f, 940f, currentTab == MenuTab.Bag ? 584 : 524),
                    new Color(0.68f, 0.8f, 0.82f),
                    DarkFill,
                    18f,
                    5f);
                DrawFramedBox(new Rect(21f, 20f, 918f, 45f), panelBorder, LineColor, 9f, 2f);
            }
            else
            {
                DrawBox(10f, 8f, 940f, 524f, 0, 20f);
            }

            string title = currentTab == MenuTab.Equipment
                ? "Hành trang"
                : IsStorageTab
                    ? "Rương đồ và Ba lô"
                    : currentTab == MenuTab.Tasks
                        ? "Nhiệm vụ"
                        : currentTab == MenuTab.Mail
                            ? "Trò chuyện"
                            : currentTab == MenuTab.Info
                                ? "Thông tin"
                                : currentTab == MenuTab.Settings
                                    ? "Cài đặt"
                                    : "Chức năng";
            if (UsesInventoryStyle)
            {
                DrawText(title, 150f, 22f, 660f, 42f, 30, TitleTextColor, TextAnchor.MiddleCenter, true, false);
            }
            else
            {
                DrawText(title, 60f, 29f, 650f, 42f, 30, TitleColor, TextAnchor.MiddleLeft, true, false);
            }

            DrawButton("X", new Rect(882f, 29f, 44f, 38f), false);
            // The character drawing prefers the selected object and falls back to the navigator,
            // while info and stats prefer the navigator.
            var owner = PlayerManager.GetSelectedObject() ?? GameBootstrap2.Navigator;
            var infoTarget = GameBootstrap2.Navigator ?? owner;
            if (ActiveContainer >= 0 || currentTab == MenuTab.Info)
            {
                DrawInventoryTabs();
                if (currentTab == MenuTab.Info)
                {
                    DrawInfo(painter, infoTarget);
                }
                else if (IsEquipmentTab)
                {
                    DrawFramedBox(new Rect(28f, 112f, 422f, 358f), panelBorder, PanelFill, 11f, 2f);
                    DrawFramedBox(new Rect(458f, 112f, 472f, 358f), panelBorder, PanelFill, 11f, 2f);
                    DrawText("Vật phẩm", 474f, 116f, 235f, 31f, 21, TitleTextColor, TextAnchor.MiddleLeft, true, false);
                    DrawEquipmentPanel(painter, owner, infoTarget);
                    DrawItemGrid(painter);
                    DrawCurrencyBar(infoTarget);
                }
                else if (IsStorageTab)
                {
                    DrawFramedBox(new Rect(28f, 112f, 482f, 400f), panelBorder, PanelFill, 11f, 2f);
                    DrawText("Rương đồ", 44f, 116f, 246f, 31f, 21, TitleTextColor, TextAnchor.MiddleLeft, true, false);
                    DrawItemGrid(painter);
                    DrawBackpack(painter);
                    RefreshActions(menu);
                    DrawStorageDetails(painter);
                }
                else
                {
                    DrawFramedBox(new Rect(28f, 112f, 902f, 400f), panelBorder, PanelFill, 11f, 2f);
                    DrawText("Hành trang", 51f, 116f, 600f, 31f, 22, TitleTextColor, TextAnchor.MiddleLeft, true, false);
                    DrawItemGrid(painter);
                }

                // The details panel is drawn last, over the grid, and ends the frame.
                if (detailsOpen && !IsStorageTab)
                {
                    RefreshActions(menu);
                    DrawItemDetails(painter);
                    return;
                }
            }
            else
            {
                DrawBox(28f, 112f, 902f, 400f, 1, 18f);
                if (currentTab == MenuTab.Tasks)
                {
                    DrawTasks();
                    return;
                }

                if (currentTab == MenuTab.Functions || currentTab == MenuTab.Settings)
                {
                    DrawFunctionsOrSettings(menu);
                    return;
                }

                if (currentTab == MenuTab.Info)
                {
                    DrawInfo(null, infoTarget);
                    return;
                }

                if (currentTab == MenuTab.Mail)
                {
                    DrawChat(painter, menu);
                    return;
                }

                // Tabs not matched above fall through to the inbox.
                DrawInbox(menu);
            }
        }
        finally
        {
            GUI.matrix = matrix;
            GUI.color = color;
            painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
            painter.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
        }
    }

    /// <summary>
    /// Like the other Open*Form methods, this opens a server form only while the splash screen is
    /// current.
    /// </summary>
    public static void OpenMenuForm()
    {
        if (ReferenceEquals(GameMain.CurrentScreen, GameMain.SplashScreen))
        {
            ServerFormsClient.Open("menu");
        }
    }

    public static void OpenSettingsForm()
    {
        if (ReferenceEquals(GameMain.CurrentScreen, GameMain.SplashScreen))
        {
            ServerFormsClient.Open("screen.settings");
        }
    }

    /// <summary>
    /// Closes the palette, graphics and avatar lists so the settings open on their main page.
    /// </summary>
    public static void OpenSettingsTab()
    {
        paletteListOpen = graphicsListOpen = avatarPickerOpen = false;
        ServerMessenger.GetInstance().SendSimpleToggle();
        OpenTab(MenuTab.Settings);
    }

    public static void OpenChatForm()
    {
        if (ReferenceEquals(GameMain.CurrentScreen, GameMain.SplashScreen))
        {
            ServerFormsClient.Open("screen.chat");
        }
    }

    /// <summary>
    /// Works as a toggle: when ChatPanel is already open it is closed instead of opening the Mail
    /// tab.
    /// </summary>
    public static void OpenMailTab()
    {
        if (ChatPanel.IsChatEnabled)
        {
            ChatPanel.Close();
            return;
        }

        OpenTab(MenuTab.Mail);
    }

    public static void OpenFunctionsForm()
    {
        if (ReferenceEquals(GameMain.CurrentScreen, GameMain.SplashScreen))
        {
            ServerFormsClient.Open("functions");
        }
    }

    /// <summary>
    /// Opens the Bag tab with inventory slot index selected and its details open. It returns false
    /// for an empty or out-of-range slot. The cache is cleared after SwitchTab so that actions get
    /// built for this item.
    /// </summary>
    public static bool TryUseBagItem(int index)
    {
        if (Player.Inventory == null || index < 0 ||
            index >= Player.Inventory.Length || Player.Inventory[index] == null)
        {
            return false;
        }

        OpenTab(MenuTab.Bag);
        selectedContainer = 1;
        selectedIndex = index;
        detailsOpen = true;
        detailsScroll = 0f;
        ClearActionCache();
        return true;
    }

    /// <summary>
    /// Codes 0, 2 and 3 open Tasks, Bag and Storage; any other code does nothing.
    /// </summary>
    public static void OpenTabByCode(int tab)
    {
        if (tab == 0)
        {
            OpenTab(MenuTab.Tasks);
            return;
        }

        if (tab == 2)
        {
            OpenTab(MenuTab.Bag);
            return;
        }

        if (tab == 3)
        {
            OpenTab(MenuTab.Storage);
        }
    }

    public static void OpenInfoForm()
    {
        if (ReferenceEquals(GameMain.CurrentScreen, GameMain.SplashScreen))
        {
            ServerFormsClient.Open("screen.info");
        }
    }

    public static void OpenInfoTab()
    {
        OpenTab(MenuTab.Info);
    }

    public static void OpenEquipmentForm()
    {
        if (ReferenceEquals(GameMain.CurrentScreen, GameMain.SplashScreen))
        {
            ServerFormsClient.Open("screen.equipment");
        }
    }

    public static void OpenEquipmentTab()
    {
        OpenTab(MenuTab.Equipment);
    }

    /// <summary>
    /// Does nothing off the splash screen. Otherwise it opens the main menu first, so the menu is
    /// active with its new Mode before SwitchTab records it.
    /// </summary>
    private static void OpenTab(MenuTab tab)
    {
        if (!ReferenceEquals(GameMain.CurrentScreen, GameMain.SplashScreen))
        {
            return;
        }

        GameMain.SubMenu = null;
        if (GameMain.Menu == null)
        {
            GameMain.Menu = new ActionMenu();
        }

        GameMain.Menu.OpenMainMenu();
        SwitchTab(GameMain.Menu, tab);
    }

    /// <summary>
    /// Multiplies by 3, clamps to 0–8000 and divides by 100, formatting with up to two decimals in
    /// the vi-VN culture. Example: 25 gives 75, shown as 0.75 with that culture's decimal
    /// separator; 5000 gives 15000, capped to 8000, shown as "80%". The cast to long keeps the
    /// multiplication from overflowing int.
    /// </summary>
    internal static string FormatPercent(int value)
    {
        return ((decimal)Math.Min(8000L, Math.Max(0L, (long)value) * 3L) / 100m)
            .ToString("0.##", CultureInfo.GetCultureInfo("vi-VN")) + "%";
    }

    /// <summary>
    /// Draws the target's name, level and rank icon, the owner's character scaled up, a six-stat
    /// box and the eight equipment positions. Status data is used when present; otherwise level and
    /// rank come from the Player itself.
    /// </summary>
    private static void DrawEquipmentPanel(GuiPainter painter, Player owner, Player target)
    {
        MatchStatus status = target?.Status;
        DrawText(target == null ? "Nhân vật" : target.NameText,
            139f, 125f, 224f, 30f, 23, TitleTextColor, TextAnchor.MiddleCenter, true, false);
        DrawText(status == null ? target?.LevelText : "Cấp " + status.Rank,
            139f, 157f, 224f, 19f, 15, SubtleTextColor, TextAnchor.MiddleCenter, true, false);
        int rankIcon = status == null
            ? (target != null ? target.RankIcon : -1)
            : status.Flags;
        if (rankIcon >= 0)
        {
            ItemRenderer.DrawSprite(painter, rankIcon, new Rect(108f, 133f, 32f, 32f), true);
        }

        if (owner != null)
        {
            // The character is drawn at the pixel point for virtual (238, 324) and scaled around
            // that point. Example: guiScale 0.8 gives 150 × 0.8 / 60 = 2, inside the 0.7–3 clamp.
            int x = Mathf.RoundToInt(guiOffsetX + 238f * guiScale);
            int y = Mathf.RoundToInt(guiOffsetY + 324f * guiScale);
            float scale = Mathf.Clamp(150f * guiScale / 60f, 0.7f, 3f);
            Matrix4x4 matrix = GUI.matrix;
            try
            {
                GUIUtility.ScaleAroundPivot(new Vector2(scale, scale), new Vector2(x * screenScale, y * screenScale));
                owner.DrawCharacter(painter, x, y);
            }
            finally
            {
                GUI.matrix = matrix;
            }
        }

        DrawFramedBox(new Rect(120f, 335f, 235f, 128f), panelBorder, DarkFill, 6f, 1f);
        for (int i = 0; i < equipmentStatNames.Length; ++i)
        {
            // Two columns 112 apart and three rows 40 apart; a missing Stats array or entry shows
            // a dash.
            float x = 128 + i % 2 * 112;
            float y = 339 + i / 2 * 40;
            int[] stats = status?.Stats;
            int statIndex = equipmentStatOrder[i];
            int value = stats != null && statIndex < stats.Length ? stats[statIndex] : -1;
            string text = value < 0
                ? "—"
                : statIndex == 4
                    ? FormatPercent(value)
                    : FormatUtils.FormatMilliseconds(value);
            DrawText(equipmentStatNames[i], x, y, 58f, 40f, 16, SubtleTextColor, TextAnchor.MiddleLeft, false, false);
            DrawText(text, x + 61f, y, 43f, 40f, 22, Color.white, TextAnchor.MiddleRight, false, false);
            // Divider lines are drawn only under the first two rows.
            if (i < 4)
            {
                FillRect(x, y + 39f, 104f, 1f, LineColor);
            }
        }

        // A position is highlighted only while the details panel is open for it.
        for (int i = 0; i < equipmentSlotOrder.Length; ++i)
        {
            int slot = equipmentSlotOrder[i];
            DrawSlot(painter,
                GetSlotRect(i),
                0,
                slot,
                slot < 0 ? string.Empty : EquipmentSlotNames[slot],
                detailsOpen && selectedContainer == 0 && selectedIndex == i);
        }
    }

    /// <summary>
    /// Two boxes, gold first and gems second; a null player shows 0 in both.
    /// </summary>
    private static void DrawCurrencyBar(Player player)
    {
        for (int i = 0; i < 2; ++i)
        {
            var rect = new Rect(28 + 213 * i, 479f, 208f, 36f);
            DrawFramedBox(rect, panelBorder, PanelFill, 6f, 2f);
            CurrencyUi.DrawIcon(i == 0 ? "coin" : "gem",
                ToScreenRect(rect.x + 8f, rect.y + 5f, 26f, 26f),
                false);
            DrawText(FormatUtils.FormatMilliseconds(player == null ? 0 : i == 0 ? player.Gold : player.Gems),
                rect.x + 40f,
                rect.y,
                rect.width - 49f,
                rect.height,
                17,
                TitleTextColor,
                TextAnchor.MiddleRight,
                true,
                false);
        }
    }

    /// <summary>
    /// The Equipment and Storage tabs fix the grid to inventory (1) and storage (3); other tabs use
    /// ActiveContainer.
    /// </summary>
    private static int GridContainer => IsEquipmentTab
        ? 1
        : IsStorageTab
            ? 3
            : ActiveContainer;

    /// <summary>
    /// Badge text for a stack: empty below 2, otherwise whole thousands or millions with the
    /// remainder cut off. Examples: 1 gives "", 950 gives "950", 1999 gives "1k" and 2500000 gives
    /// "2m".
    /// </summary>
    private static string FormatQuantity(int amount)
    {
        if (amount < 2)
        {
            return string.Empty;
        }

        if (amount >= 1000000)
        {
            return (amount / 1000000) + "m";
        }

        if (amount >= 1000)
        {
            return (amount / 1000) + "k";
        }

        return amount.ToString();
    }

    /// <summary>
    /// Advances any scroll animation before drawing, then draws only the slots that overlap the
    /// viewport, inside a clip. Slots at or past the real count get a lock icon. It also draws the
    /// sort, action and info buttons and the used/total counter.
    /// </summary>
    private static void DrawItemGrid(GuiPainter painter)
    {
        Item[] items = GetContainerItems(GridContainer);
        int count = items == null ? 0 : items.Length;
        Rect viewport = GridRect;
        int displayCount = GetDisplaySlotCount(count);
        float maxScroll = GetGridMaxScroll(displayCount);
        UpdateGridScroll(maxScroll);
        FillRect(viewport.x, viewport.y, viewport.width, viewport.height, DarkFill);
        ItemRenderer.BeginClipRect(viewport);
        try
        {
            for (int i = 0; i < displayCount; ++i)
            {
                Rect r = GetGridSlotRect(i);
                if (!ItemRenderer.Overlaps(r, viewport))
                {
                    continue;
                }

                Item item = GetItem(GridContainer, i);
                DrawSlot(painter,
                    r,
                    GridContainer,
                    i,
                    item != null ? FormatQuantity(item.Enchant) : string.Empty,
                    ActiveContainer == GridContainer && selectedIndex == i);
                if (i >= count)
                {
                    IconPainter.DrawIcon(ToScreenRect(r.center.x - 12f, r.center.y - 12f, 24f, 24f));
                }
            }
        }
        finally
        {
            ItemRenderer.EndClipRect();
        }

        if (maxScroll > 0f)
        {
            FillRect(viewport.xMax + 5f, viewport.y, 4f, viewport.height, LineColor);
            // The thumb is 52 units tall and travels height − 52 over the full scroll range.
            FillRect(viewport.xMax + 5f,
                viewport.y + gridScroll / maxScroll * (viewport.height - 52f),
                4f,
                52f,
                panelHighlight);
        }

        DrawButton(IsStorageTab ? "Sắp xếp rương" : "Sắp xếp", SortButtonRect, false);
        int usedCount = 0;
        if (items != null)
        {
            foreach (Item value in items)
            {
                if (value != null)
                {
                    usedCount++;
                }
            }
        }

        DrawButton("Thao tác", ActionButtonRect, true);
        if (SelectedItem != null && !IsStorageTab)
        {
            DrawButton(detailsOpen ? "Đóng" : "Xem thông tin", InfoButtonRect);
        }

        if (IsStorageTab)
        {
            // The storage counter also shows the displayed maximum, for example "10/30 ô · tối đa
            // 84".
            DrawText(usedCount + "/" + count + " ô  ·  tối đa " + displayCount,
                viewport.xMax - 192f, 116f, 186f, 29f, 17, panelHighlight, TextAnchor.MiddleRight, true, false);
            return;
        }

        DrawText("Ô: " + usedCount + "/" + count + (IsExpandable ? " · " + displayCount : string.Empty),
            viewport.xMax - 132f, 116f, 126f, 29f, 18, panelHighlight, TextAnchor.MiddleRight, true, false);
    }

    /// <summary>
    /// Called with a container's new size. While a purchase is pending, any size different from the
    /// recorded one clears it, and a size exactly six larger also shows the banner. Example: with
    /// 24 pending, size 30 clears it and shows the banner, while size 24 leaves it pending.
    /// </summary>
    internal static void ApplyExpansion(bool storage, int size)
    {
        int pending = storage ? pendingStorageExpansion : pendingBagExpansion;
        if (pending == 0 || size == pending)
        {
            return;
        }

        if (storage)
        {
            pendingStorageExpansion = 0;
        }
        else
        {
            pendingBagExpansion = 0;
        }

        if (size == pending + SlotsPerExpansion)
        {
            NotificationBanner.ShowFailureToast(storage
                ? "Đã mở thêm 6 ô rương đồ"
                : "Đã mở thêm 6 ô hành trang");
        }
    }

    /// <summary>
    /// slot is the container's current size, which is also the index of the first locked slot. Only
    /// sizes from 24 to 83 can be expanded. The row shown is slot / 6 + 1, so a size of 30 asks for
    /// row 6. The confirm button carries (container, slot) for SlotExpandHandler.
    /// </summary>
    private static void ConfirmSlotExpansion(int container, int slot)
    {
        if (slot < BaseSlots || slot >= MaxExpandedSlots)
        {
            return;
        }

        StopScrolling();
        string title = container == 3 ? "rương đồ" : "hành trang";
        SlotExpandHandler handler = SlotExpandHandler.Instance;
        GameMain.ShowConfirm("Mở hàng " + (slot / SlotsPerExpansion + 1) + " (6 ô) trong " + title + " với " + 60 + " KC?",
            new MenuButton("Mua", handler, SlotExpandHandler.ConfirmCode, (container, slot)),
            new MenuButton("Hủy", handler, SlotExpandHandler.CancelCode, null));
    }

    /// <summary>
    /// Details layouts move their text down by one row when the item has slot indices.
    /// </summary>
    private static bool HasSlotRow => ItemHelper.GetSlotIndices(SelectedItem).Count > 0;

    private static int BackpackCapacity => Player.Items?.Length ?? 0;

    /// <summary>
    /// Example: 12 backpack slots give ceil(12 / 5) = 3 pages, and no backpack gives 1 page, so
    /// page clamps stay valid.
    /// </summary>
    private static int BackpackPageCount => Mathf.Max(1, Mathf.CeilToInt(BackpackCapacity / 5f));

    /// <summary>
    /// The text area ends above the action buttons. Example: with a slot row and three actions (two
    /// rows), top is 358 and height is 493 − 70 − 358 = 65.
    /// </summary>
    private static Rect StorageDetailsRect
    {
        get
        {
            float top = HasSlotRow ? 358 : 325;
            return new Rect(540f, top, 369f, 493 - ActionRows * 35 - top);
        }
    }

    /// <summary>
    /// Two columns 187 apart and rows 35 apart, placed so that the last row ends at y 496; a single
    /// action spans the full 369 width. Example: three actions make two rows at y 430, 430 and 465.
    /// </summary>
    private static Rect GetStorageActionRect(int index)
    {
        return new Rect(540 + index % 2 * 187,
            500 - ActionRows * 35 + index / 2 * 35,
            ActionCount == 1 ? 369 : 182,
            31f);
    }

    /// <summary>
    /// Draws the five slots of the current page using global indices: position i on page p is item
    /// p × 5 + i. Positions at or past the capacity get a lock icon.
    /// </summary>
    private static void DrawBackpack(GuiPainter painter)
    {
        DrawFramedBox(new Rect(520f, 112f, 410f, 118f), panelBorder, PanelFill, 11f, 2f);
        backpackPage = Mathf.Clamp(backpackPage, 0, BackpackPageCount - 1);
        int count = 0;
        if (Player.Items != null)
        {
            foreach (Item value in Player.Items)
            {
                if (value != null)
                {
                    count++;
                }
            }
        }

        DrawText("Ba lô", 540f, 116f, 105f, 31f, 21, TitleTextColor, TextAnchor.MiddleLeft, true, false);
        DrawText("Ô: " + count + "/" + BackpackCapacity,
            650f, 116f, 128f, 31f, 18, panelHighlight,
            BackpackPageCount > 1 ? TextAnchor.MiddleLeft : TextAnchor.MiddleRight,
            true,
            false);
        if (BackpackPageCount > 1)
        {
            DrawButton("‹", prevPageButton, false);
            DrawText((backpackPage + 1) + "/" + BackpackPageCount,
                831f, 117f, 47f, 28f, 15, TitleTextColor, TextAnchor.MiddleCenter, true, false);
            DrawButton("›", nextPageButton, false);
        }

        for (int i = 0; i < BackpackPageSize; ++i)
        {
            int globalIndex = backpackPage * BackpackPageSize + i;
            Rect slot = GetBackpackSlotRect(i);
            Item item = GetItem(2, globalIndex);
            DrawSlot(painter,
                slot,
                2,
                globalIndex,
                item == null ? string.Empty : FormatQuantity(item.Enchant),
                ActiveContainer == 2 && selectedIndex == globalIndex);
            if (globalIndex >= BackpackCapacity)
            {
                IconPainter.DrawIcon(ToScreenRect(slot.center.x - 12f, slot.center.y - 12f, 24f, 24f));
            }
        }
    }

    /// <summary>
    /// A negative index clears the selection and closes details. The cache is cleared so that the
    /// next RefreshActions rebuilds it.
    /// </summary>
    private static void SelectSlot(int container, int index)
    {
        selectedContainer = container;
        selectedIndex = index;
        detailsScroll = 0f;
        detailsOpen = index >= 0;
        ClearActionCache();
    }

    /// <summary>
    /// Handles storage-tab input around the backpack: page buttons, presses on backpack slots, left
    /// and right keys inside the backpack, and the right key from the grid's last column into the
    /// backpack. capacity is the storage grid's display count. Returns true when the input was
    /// used.
    /// </summary>
    private static bool HandleBackpackInput(int capacity)
    {
        backpackPage = Mathf.Clamp(backpackPage, 0, BackpackPageCount - 1);
        if (BackpackPageCount > 1 && (IsTapped(prevPageButton) || IsTapped(nextPageButton)))
        {
            int next = Mathf.Clamp(backpackPage + (IsTapped(nextPageButton) ? 1 : -1), 0, BackpackPageCount - 1);
            // Changing page while the backpack holds the selection moves the selection to storage
            // with nothing chosen, since the selected slot would no longer be visible.
            if (next != backpackPage && ActiveContainer == 2)
            {
                SelectSlot(3, -1);
            }

            backpackPage = next;
            ConsumeInput();
            return true;
        }

        for (int i = 0; i < BackpackPageSize; ++i)
        {
            int globalIndex = backpackPage * BackpackPageSize + i;
            if (InterfaceRenderer.IsDraggingWithin(GetBackpackSlotRect(i)))
            {
                StopScrolling();
                if (GetItem(2, globalIndex) != null)
                {
                    SelectSlot(2, globalIndex);
                }

                ConsumeInput();
                return true;
            }
        }

        bool left = GameMain.KeyPressed[4];
        bool right = GameMain.KeyPressed[6];
        if (ActiveContainer == 2 && selectedIndex >= 0 && (left | right))
        {
            if (left && selectedIndex == 0)
            {
                // Left from the first backpack slot jumps to the last column of the grid's top
                // visible row. Example: gridScroll 100 gives row ceil(1.34) = 2 and index 2 × 6 +
                // 5 = 17, capped at capacity − 1.
                int row = Mathf.CeilToInt(gridScroll / SlotPitch);
                SelectSlot(3, Mathf.Min(capacity - 1, row * GridColumns + GridColumns - 1));
                if (selectedIndex >= 0)
                {
                    ScrollToSelection(capacity);
                }
            }
            else
            {
                // The step is clamped to the backpack range, and the page follows the new slot.
                // Example: index 4 moved right becomes 5, on page 1.
                int globalIndex = Mathf.Clamp(selectedIndex + (left ? -1 : 1), 0, Mathf.Max(0, BackpackCapacity - 1));
                SelectSlot(2, globalIndex);
                backpackPage = globalIndex / BackpackPageSize;
            }

            ConsumeInput();
            return true;
        }

        // Right from the grid enters the backpack only from the last column, at the first slot of
        // the current page.
        if (right && ActiveContainer == 3 && selectedIndex >= 0 &&
            selectedIndex % GridColumns == GridColumns - 1 && BackpackCapacity > 0)
        {
            StopScrolling();
            SelectSlot(2, backpackPage * BackpackPageSize);
            ConsumeInput();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Shows the selected item's preview, title, container name, skill icon, optional slot row and
    /// a scrollable list of comparison lines plus its description, followed by the action buttons.
    /// With nothing selected, a prompt is drawn and the scroll is reset.
    /// </summary>
    private static void DrawStorageDetails(GuiPainter painter)
    {
        DrawFramedBox(new Rect(520f, 240f, 410f, 272f), panelBorder, PanelFill, 11f, 2f);
        Item item = SelectedItem;
        if (item == null || item.Template == null)
        {
            detailsScroll = detailsMaxScroll = 0f;
            DrawText("Thông tin vật phẩm", 540f, 248f, 369f, 38f, 22, TitleTextColor, TextAnchor.MiddleLeft, true, false);
            DrawText("Chọn một ô đồ trong rương hoặc ba lô.", 540f, 338f, 369f, 48f, 18, SubtleTextColor, TextAnchor.MiddleCenter, true, false);
            return;
        }

        DrawItemPreview(painter, item, new Rect(540f, 248f, SlotSize, SlotSize));
        DrawText(item.Template.Title + (item.Weight > 0 ? " +" + item.Weight : string.Empty),
            620f,
            244f,
            SkillHud.GetSkillSlot(item) >= 0 ? 249 : 289,
            48f,
            22,
            LevelStyle.PulseColor(item.Weight, TextColor),
            TextAnchor.MiddleLeft,
            true,
            item.Weight > 0);
        DrawText(ActiveContainer == 2 ? "Ba lô" : "Rương đồ",
            620f, 294f, 240f, 21f, 15, SubtleTextColor, TextAnchor.MiddleLeft, true, false);
        SkillHud.DrawSkillIconForOwner(item,
            ToScreenRect(storageSkillIconRect.x, storageSkillIconRect.y, storageSkillIconRect.width, storageSkillIconRect.height));
        if (HasSlotRow)
        {
            ItemRenderer.DrawSlotRow(painter, item, new Rect(540f, 325f, 369f, 30f));
        }

        List<ItemHelper.TooltipLine> texts = ItemHelper.BuildCompareLines(item,
            Player.Equipped,
            GameBootstrap2.Navigator == null ? 0 : GameBootstrap2.Navigator.ClassId);
        if (!string.IsNullOrWhiteSpace(item.Template.Description))
        {
            texts.Add(new ItemHelper.TooltipLine(item.Template.Description, AccentColor));
        }

        Rect textRect = StorageDetailsRect;
        float contentHeight = 0f;
        float wrapWidth = textRect.width - 12f;
        foreach (ItemHelper.TooltipLine text in texts)
        {
            // Each line takes max(25, wrapped height + 5) units; the drawing loop below uses the
            // same formula, so the scroll limit matches what is drawn.
            contentHeight += Mathf.Max(25f, InterfaceRenderer.MeasureTextHeight(text.Text, wrapWidth, 17) + 5f);
        }

        detailsMaxScroll = Mathf.Max(0f, contentHeight - textRect.height);
        detailsScroll = Mathf.Clamp(detailsScroll, 0f, detailsMaxScroll);
        Rect clip = ToScreenRect(textRect.x, textRect.y, textRect.width, textRect.height);
        GUI.BeginGroup(clip);
        groupOffset = clip.position;
        try
        {
            float y = textRect.y - detailsScroll;
            foreach (ItemHelper.TooltipLine text in texts)
            {
                float rowHeight = Mathf.Max(25f, InterfaceRenderer.MeasureTextHeight(text.Text, wrapWidth, 17) + 5f);
                DrawText(text.Text, textRect.x, y, wrapWidth, rowHeight, 17, text.Color, TextAnchor.MiddleLeft, true, false);
                y += rowHeight;
            }
        }
        finally
        {
            groupOffset = Vector2.zero;
            GUI.EndGroup();
        }

        if (detailsMaxScroll > 0f)
        {
            FillRect(textRect.xMax - 4f, textRect.y, 3f, textRect.height, LineColor);
            FillRect(textRect.xMax - 4f,
                textRect.y + detailsScroll / detailsMaxScroll * (textRect.height - 26f),
                3f,
                26f,
                panelHighlight);
        }

        DrawActionButtons(true);
    }

    /// <summary>
    /// Its height comes from detailsHeight, which DrawItemDetails sets.
    /// </summary>
    private static Rect DetailsPanelRect => new Rect(619f, 128f, 286f, detailsHeight);

    /// <summary>
    /// The list is capped at six buttons.
    /// </summary>
    private static int ActionCount => actionList == null ? 0 : Math.Min(actionList.GetCount(), 6);

    /// <summary>
    /// Example: three actions give (3 + 1) / 2 = 2 rows. Zero actions still reserve one row.
    /// </summary>
    private static int ActionRows => Math.Max(1, (ActionCount + 1) / 2);

    private static Rect DetailsTextRect
    {
        get
        {
            // Example: with no slot row, detailsHeight 336 and one action row, the height is 128 +
            // 336 − 13 − 35 − 48 − 216 = 152.
            float top = HasSlotRow ? 252 : 216;
            return new Rect(638f,
                top,
                245f,
                Mathf.Max(45f, DetailsPanelRect.yMax - 13f - ActionRows * 35 - 48f - top));
        }
    }

    /// <summary>
    /// Sizes the panel from its content before laying it out, then draws the preview, title, close
    /// button, skill icon, optional slot row, scrollable lines, description and action buttons.
    /// When the selection has no item or template, the panel closes instead.
    /// </summary>
    private static void DrawItemDetails(GuiPainter painter)
    {
        var item = SelectedItem;
        if (item == null || item.Template == null)
        {
            detailsOpen = false;
            return;
        }

        List<ItemHelper.TooltipLine> allTexts = ItemHelper.BuildCompareLines(item,
            Player.Equipped,
            GameBootstrap2.Navigator == null ? 0 : GameBootstrap2.Navigator.ClassId);
        float contentHeight = 0f;
        foreach (ItemHelper.TooltipLine text in allTexts)
        {
            contentHeight += Mathf.Max(29f, InterfaceRenderer.MeasureTextHeight(text.Text, 233f, 17) + 7f);
        }

        // Example: 100 units of lines, no slot row and one action row give 100 + 157 + 35 + 44 =
        // 336, which lies inside the 288–376 clamp.
        detailsHeight = Mathf.Clamp(contentHeight + (HasSlotRow ? 207 : 157) + ActionRows * 35 + 44f,
            HasSlotRow ? 322 : 288,
            376f);
        Rect textRect = DetailsTextRect;
        detailsMaxScroll = Mathf.Max(0f, contentHeight - textRect.height);
        detailsScroll = Mathf.Clamp(detailsScroll, 0f, detailsMaxScroll);
        DrawFramedBox(DetailsPanelRect, panelBorder, PanelFill, 12f, 2f);
        DrawItemPreview(painter, item, new Rect(638f, 139f, SlotSize, SlotSize));
        DrawText(item.Template.Title + (item.Weight > 0 ? " +" + item.Weight : string.Empty),
            719f,
            139f,
            SkillHud.GetSkillSlot(item) >= 0 ? 100 : 136,
            70f,
            22,
            LevelStyle.PulseColor(item.Weight, TextColor),
            TextAnchor.MiddleLeft,
            true,
            item.Weight > 0);
        // HandleInput tests the same rect to close the panel.
        DrawButton("X", new Rect(864f, 142f, 26f, 26f), false);
        SkillHud.DrawSkillIconForOwner(item, ToScreenRect(827f, 142f, 30f, 30f));
        if (HasSlotRow)
        {
            ItemRenderer.DrawSlotRow(painter, item, new Rect(638f, 218f, 245f, 30f));
        }

        var clip = ToScreenRect(textRect.x, textRect.y, textRect.width, textRect.height);
        GUI.BeginGroup(clip);
        groupOffset = clip.position;
        try
        {
            float y = textRect.y - detailsScroll;
            foreach (ItemHelper.TooltipLine text in allTexts)
            {
                float rowHeight = Mathf.Max(29f, InterfaceRenderer.MeasureTextHeight(text.Text, textRect.width - 12f, 17) + 7f);
                DrawText(text.Text, textRect.x, y, textRect.width - 12f, rowHeight, 17, text.Color, TextAnchor.MiddleLeft, true, false);
                y += rowHeight;
            }
        }
        finally
        {
            groupOffset = Vector2.zero;
            GUI.EndGroup();
        }

        if (detailsMaxScroll > 0f)
        {
            FillRect(886f, textRect.y, 3f, textRect.height, new Color(0.6f, 0.48f, 0.32f));
            FillRect(885f,
                textRect.y + detailsScroll / detailsMaxScroll * (textRect.height - 38f),
                5f,
                38f,
                HighlightColor);
        }

        FillRect(638f, textRect.yMax + 3f, 245f, 1f, AccentColor);
        DrawText(item.Template.Description, 638f, textRect.yMax + 9f, 245f, 33f, 17, AccentColor, TextAnchor.MiddleCenter, true, false);
        DrawActionButtons(false);
    }

    /// <summary>
    /// Two columns 126 apart, with rows ending 13 units above the panel bottom; a single action
    /// spans 246.
    /// </summary>
    private static Rect GetDetailsActionRect(int index)
    {
        return new Rect(637 + index % 2 * 126,
            DetailsPanelRect.yMax - 13f - ActionRows * 35 + index / 2 * 35,
            ActionCount == 1 ? 246 : 120,
            31f);
    }

    private static bool UseCompactPanel => false;

    private static Rect CompactPanelRect => currentTab != MenuTab.Functions
        ? new Rect(151f, 86f, 658f, 367f)
        : new Rect(245f, 139f, 470f, 262f);

    /// <summary>
    /// While UseCompactPanel is false this returns the rect of the X that DrawMenu draws at (882,
    /// 29).
    /// </summary>
    private static Rect CloseButtonRect
    {
        get
        {
            var panel = CompactPanelRect;
            return !UseCompactPanel
                ? new Rect(882f, 29f, 44f, 38f)
                : new Rect(panel.xMax - 44f, panel.y + 12f, 30f, 30f);
        }
    }

    /// <summary>
    /// Three columns on a 146 pitch and rows on a 57 pitch, measured from the panel corner.
    /// </summary>
    private static Rect GetFunctionButtonRect(int index)
    {
        var panel = CompactPanelRect;
        return new Rect(panel.x + 17f + index % 3 * 146, panel.y + 72f + index / 3 * 57, 142f, 51f);
    }

    private static void DrawCompactPanel(ActionMenu menu, Player player)
    {
        var panel = CompactPanelRect;
        DrawBox(panel.x, panel.y, panel.width, panel.height, 0, 16f);
        DrawText(currentTab == MenuTab.Info
                ? "Thông tin"
                : currentTab == MenuTab.Settings ? "Cài đặt" : "Chức năng",
            panel.x + 23f, panel.y + 10f, panel.width - 160f, 34f, 27, TitleColor, TextAnchor.MiddleLeft, true, false);
        DrawButton("X", CloseButtonRect, false);
        DrawBox(panel.x + 12f, panel.y + 56f, panel.width - 24f, panel.height - 68f, 1, 13f);
        if (currentTab == MenuTab.Info)
        {
            DrawInfo(null, player);
            return;
        }

        DrawFunctionsOrSettings(menu);
    }

    /// <summary>
    /// The frame list uses FallbackNames, and the avatar list uses AvatarNames.
    /// </summary>
    private static int AvatarOptionCount => avatarCategory != 1
        ? AvatarManager.AvatarNames.Length
        : AvatarManager.FallbackNames.Length;

    /// <summary>
    /// Example: 30 options make 8 rows of 110, so 880 − 202 = 678.
    /// </summary>
    private static float AvatarMaxScroll =>
        Mathf.Max(0f, Mathf.Ceil(AvatarOptionCount / (float)AvatarColumns) * 110f - avatarGridRect.height);

    private static Rect GetAvatarOptionRect(int index)
    {
        return new Rect(avatarGridRect.x + index % AvatarColumns * 135,
            avatarGridRect.y + index / AvatarColumns * 110 - avatarScroll,
            126f,
            102f);
    }

    private static void SelectAvatarCategory(int category)
    {
        avatarCategory = category;
        avatarScroll = avatarVelocity = 0f;
        avatarDragging = avatarDragMoved = false;
        avatarPressedIndex = -1;
        avatarLastTime = Time.unscaledTime;
    }

    /// <summary>
    /// Draws the preview of the chosen avatar and frame, the category buttons, either the intro
    /// text or a clipped, scrolled grid of options, the status line and the cancel and save
    /// buttons. Saving completes asynchronously, so the preview is reloaded once the save stops
    /// being pending.
    /// </summary>
    private static void DrawAvatarPicker()
    {
        DrawText("BỘ SƯU TẬP AVATAR & KHUNG", 65f, 132f, 810f, 32f, 24, TextColor, TextAnchor.MiddleLeft, true, false);
        // Falls back to head slot 59 when no navigator exists.
        int headSlot = GameBootstrap2.Navigator != null ? GameBootstrap2.Navigator.HeadSlot : 59;
        if (previewAvatar < 1)
        {
            previewAvatar = AvatarManager.LocalAvatarId;
            previewFrame = AvatarManager.LocalFrameId;
        }

        if (avatarSaveRequested && !AvatarManager.IsSavePending)
        {
            avatarSaveRequested = false;
            previewAvatar = AvatarManager.LocalAvatarId;
            previewFrame = AvatarManager.LocalFrameId;
        }

        AvatarManager.DrawAvatarWithFrame(headSlot,
            ToScreenRect(80f, 192f, 205f, 205f),
            previewAvatar,
            previewFrame,
            GameBootstrap2.Navigator == null ? -1 : GameBootstrap2.Navigator.ClassId);
        DrawText("Xem trước", 80f, 405f, 205f, 25f, 18, AccentColor, TextAnchor.MiddleCenter, true, false);
        DrawButton("Chọn avatar", avatarTabButton, avatarCategory == 0);
        DrawButton("Chọn khung", frameTabButton, avatarCategory == 1);
        if (avatarCategory < 0)
        {
            DrawText("30 avatar · Cổ điển đến tương lai", 350f, 250f, 500f, 35f, 21, TextColor, TextAnchor.MiddleLeft, true, false);
            DrawText("Khung mặc định: Đồng sáng", 350f, 299f, 500f, 30f, 18, HighlightColor, TextAnchor.MiddleLeft, true, false);
            DrawText("Chọn một danh mục để mở bảng chọn. Kéo lên xuống hoặc lăn chuột để xem thêm.",
                350f, 345f, 500f, 70f, 17, AccentColor, TextAnchor.MiddleLeft, true, false);
        }
        else
        {
            Rect clip = ToScreenRect(avatarGridRect.x, avatarGridRect.y, avatarGridRect.width, avatarGridRect.height);
            GUI.BeginGroup(clip);
            groupOffset = clip.position;
            try
            {
                for (int i = 0; i < AvatarOptionCount; ++i)
                {
                    Rect option = GetAvatarOptionRect(i);
                    // Options lying fully outside the grid area are skipped.
                    if (option.yMax < avatarGridRect.y || option.y > avatarGridRect.yMax)
                    {
                        continue;
                    }

                    // Option i stands for id i + 1, so it is compared with the 1-based preview
                    // ids.
                    bool selected = avatarCategory == 1 ? previewFrame == i + 1 : previewAvatar == i + 1;
                    Rect box = ToScreenRect(option.x, option.y, option.width, option.height);
                    // Converted to coordinates relative to the group, since GUI.DrawTexture inside
                    // a group is offset by it.
                    box.position -= clip.position;
                    GUI.DrawTexture(box, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f,
                        selected ? new Color(0.23f, 0.88f, 0.92f) : new Color(0.22f, 0.39f, 0.45f),
                        0f, 7f * guiScale * screenScale);
                    GUI.DrawTexture(new Rect(box.x + 1f, box.y + 1f, box.width - 2f, box.height - 2f),
                        Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f,
                        selected ? new Color(0.08f, 0.27f, 0.3f) : new Color(0.05f, 0.13f, 0.18f),
                        0f, 6f * guiScale * screenScale);
                    Rect icon = ToScreenRect(option.x + 25f, option.y + 5f, 76f, 76f);
                    icon.position -= clip.position;
                    if (avatarCategory == 1)
                    {
                        AvatarManager.DrawFrame(icon, i + 1, false);
                    }
                    else
                    {
                        AvatarManager.DrawAvatar(i + 1, icon);
                    }

                    DrawText(avatarCategory == 1 ? AvatarManager.FallbackNames[i] : AvatarManager.AvatarNames[i],
                        option.x + 3f, option.y + 80f, option.width - 6f, 20f, 13,
                        selected ? AccentColor : TextColor, TextAnchor.MiddleCenter, false, false);
                }
            }
            finally
            {
                groupOffset = Vector2.zero;
                GUI.EndGroup();
            }

            if (AvatarMaxScroll > 0f)
            {
                // The thumb's size is proportional to the visible share. Example: 202 × 202 / (678
                // + 202) ≈ 46.4.
                float thumb = avatarGridRect.height * avatarGridRect.height / (AvatarMaxScroll + avatarGridRect.height);
                FillRect(884f, avatarGridRect.y + avatarScroll / AvatarMaxScroll * (avatarGridRect.height - thumb), 3f, thumb, AccentColor);
            }
        }

        DrawText(AvatarManager.IsSavePending ? "Đang lưu trên server…" : AvatarManager.StatusMessage,
            65f, 449f, 580f, 36f, 15, AccentColor, TextAnchor.MiddleLeft, true, false);
        DrawButton("Hủy", new Rect(657f, 453f, 100f, 38f), false);
        DrawButton(AvatarManager.IsSavePending ? "Đang lưu…" : "Lưu lựa chọn", new Rect(767f, 453f, 120f, 38f), true);
    }

    /// <summary>
    /// Finds the option under a virtual position. Row and column come from the scrolled offsets;
    /// the final Contains check rejects the gaps between cells (126 of 135 wide, 102 of 110 high).
    /// Returns -1 outside the grid or when no category is chosen.
    /// </summary>
    private static int GetAvatarOptionAt(Vector2 position)
    {
        if (avatarCategory < 0 || !avatarGridRect.Contains(position))
        {
            return -1;
        }

        int row = Mathf.FloorToInt((position.y - avatarGridRect.y + avatarScroll) / 110f);
        int column = Mathf.FloorToInt((position.x - avatarGridRect.x) / 135f);
        int index = row * AvatarColumns + column;
        if (column < 0 || column >= AvatarColumns || index < 0 || index >= AvatarOptionCount ||
            !GetAvatarOptionRect(index).Contains(position))
        {
            return -1;
        }

        return index;
    }

    /// <summary>
    /// Owns all menu input while the picker is open. Close, cancel and back end it; the category
    /// buttons and save come next; then the list scrolls by inertia, mouse wheel and drag, and a
    /// clean tap picks an option. At the end, keys are cleared and touch state is reset unless the
    /// pointer is still down.
    /// </summary>
    private static void HandleAvatarPickerInput(bool back)
    {
        if (back ||
            InterfaceRenderer.IsDraggingWithin(new Rect(882f, 29f, 44f, 38f)) ||
            InterfaceRenderer.IsDraggingWithin(new Rect(657f, 453f, 100f, 38f)))
        {
            avatarPickerOpen = false;
            avatarDragging = false;
            avatarVelocity = 0f;
            ConsumeInput();
            return;
        }

        if (InterfaceRenderer.IsDraggingWithin(avatarTabButton))
        {
            SelectAvatarCategory(0);
            ConsumeInput();
            return;
        }

        if (InterfaceRenderer.IsDraggingWithin(frameTabButton))
        {
            SelectAvatarCategory(1);
            ConsumeInput();
            return;
        }

        if (InterfaceRenderer.IsDraggingWithin(new Rect(767f, 453f, 120f, 38f)))
        {
            if (AvatarManager.TrySave(previewAvatar, previewFrame))
            {
                avatarSaveRequested = true;
            }

            ConsumeInput();
            return;
        }

        // The pointer uses guiScale only, while the wheel position below also divides by
        // screenScale.
        Vector2 pointer = new Vector2((GameMain.PointerX - guiOffsetX) / guiScale, (GameMain.PointerY - guiOffsetY) / guiScale);
        float now = Time.unscaledTime;
        float delta = Mathf.Clamp(now - avatarLastTime, 0.001f, 0.05f);
        avatarLastTime = now;
        if (!avatarDragging && avatarCategory >= 0)
        {
            float decay = Mathf.Exp(-1.65f * delta);
            // Exponential decay with rate 1.65; the distance added is velocity × (1 − decay) /
            // 1.65. Example: velocity 580 with delta 0.05 adds about 28 units and leaves about
            // 534.
            float next = avatarScroll + avatarVelocity * (1f - decay) / 1.65f;
            avatarScroll = Mathf.Clamp(next, 0f, AvatarMaxScroll);
            // Hitting either end of the range stops the motion.
            avatarVelocity = next == avatarScroll ? avatarVelocity * decay : 0f;
            if (Mathf.Abs(avatarVelocity) < 4f)
            {
                avatarVelocity = 0f;
            }

            Vector3 mouse = Input.mousePosition;
            Vector2 mousePosition = new Vector2((mouse.x / screenScale - guiOffsetX) / guiScale,
                ((Screen.height - mouse.y) / screenScale - guiOffsetY) / guiScale);
            if (avatarGridRect.Contains(mousePosition) && Input.mouseScrollDelta.y != 0f)
            {
                float wheel = -Input.mouseScrollDelta.y;
                avatarScroll = Mathf.Clamp(avatarScroll + wheel * 32f, 0f, AvatarMaxScroll);
                // Each wheel step jumps 32 units and also adds 580 units/s of inertia, capped at
                // ±5000.
                avatarVelocity = Mathf.Clamp(avatarVelocity + wheel * 580f, -5000f, 5000f);
            }
        }

        // A new touch in the grid stops the inertia and records the option under the finger as the
        // press target.
        if (GameMain.IsTouched && avatarCategory >= 0 && avatarGridRect.Contains(pointer))
        {
            avatarDragging = true;
            avatarDragMoved = false;
            avatarVelocity = 0f;
            avatarDragLastY = pointer.y;
            avatarDragLastTime = now;
            avatarPressedIndex = GetAvatarOptionAt(pointer);
            GameMain.IsTouched = false;
        }

        if (avatarDragging && (GameMain.IsPointerDown || GameMain.IsPointerReleased))
        {
            float moved = avatarDragLastY - pointer.y;
            avatarDragMoved |= GameMain.HasDragged;
            if (Mathf.Abs(moved) > 0.01f)
            {
                avatarScroll = Mathf.Clamp(avatarScroll + moved, 0f, AvatarMaxScroll);
                // The velocity is eased toward the speed of the latest movement so that the
                // release keeps moving at about the finger's recent speed.
                avatarVelocity = Mathf.Lerp(avatarVelocity,
                    Mathf.Clamp(moved / Mathf.Max(0.005f, now - avatarDragLastTime), -5000f, 5000f),
                    0.75f);
                avatarDragLastY = pointer.y;
                avatarDragLastTime = now;
            }
            else if (now - avatarDragLastTime > ScrollIdleTime)
            {
                avatarVelocity = 0f;
            }

            if (GameMain.IsPointerReleased)
            {
                // A pick needs a release with no drag, over the pressed option, and no save in
                // progress.
                if (!avatarDragMoved && avatarPressedIndex >= 0 &&
                    GetAvatarOptionAt(pointer) == avatarPressedIndex && !AvatarManager.IsSavePending)
                {
                    if (avatarCategory == 1)
                    {
                        previewFrame = avatarPressedIndex + 1;
                    }
                    else
                    {
                        previewAvatar = avatarPressedIndex + 1;
                    }

                    avatarVelocity = 0f;
                }

                avatarDragging = false;
            }
        }

        GameMain.ClearKeyState();
        if (!GameMain.IsPointerDown)
        {
            GameMain.ResetTouchState();
        }
    }

    private static Rect GetSettingRect(int index)
    {
        // Index 0 goes at column 0 and index 1 at column 1, both at y 194; index 2 at column 0, y
        // 378; index 3 at column 2, y 194. Columns are 280 apart from x 65.
        int column = index == 3 ? 2 : index == 1 ? 1 : 0;
        return new Rect(65 + column * 280, index == 2 ? 378 : 194, 250f, 44f);
    }

    private static Rect GetGraphicsOptionRect(int index)
    {
        return new Rect(345f, 242 + index * 43, 250f, 42f);
    }

    private static Rect GetFontOptionRect(int index)
    {
        return new Rect(252f, 185 + index * 48, 456f, 41f);
    }

    /// <summary>
    /// Draws five font options, matching the five that HandleInput tests, with the selected one
    /// checked.
    /// </summary>
    private static void DrawFontList()
    {
        DrawBox(228f, 130f, 504f, 330f, 1, 15f);
        DrawText("Chọn font chữ", 250f, 140f, 430f, 34f, 25, TitleColor, TextAnchor.MiddleLeft, true, false);
        for (int i = 0; i < 5; ++i)
        {
            bool selected = i == FontManager.SelectedFontIndex;
            DrawButton(FontManager.FontLabels[i] + (selected ? "  ✓" : string.Empty), GetFontOptionRect(i), selected);
        }

        DrawText("Áp dụng ngay cho toàn bộ giao diện", 252f, 427f, 456f, 25f, 16, AccentColor, TextAnchor.MiddleCenter, true, false);
    }

    private static Rect GetPaletteOptionRect(int index)
    {
        // Three columns on a 108 pitch and rows on a 39 pitch inside paletteListRect.
        return new Rect(paletteListRect.x + 8f + index % 3 * 108, paletteListRect.y + 8f + index / 3 * 39, 104f, 35f);
    }

    private static void DrawPaletteSelector()
    {
        int current = InterfaceRenderer.PaletteIndex;
        DrawButton("Màu giao diện: " + InterfaceRenderer.PaletteNames[current] + "  ▾", paletteButton, paletteListOpen);
        if (!paletteListOpen)
        {
            return;
        }

        DrawBox(paletteListRect.x, paletteListRect.y, paletteListRect.width, paletteListRect.height, 1, 10f);
        for (int i = 0; i < InterfaceRenderer.PaletteNames.Length; ++i)
        {
            Rect option = GetPaletteOptionRect(i);
            DrawBox(option.x, option.y, option.width, option.height, 3, 10f);
            FillRect(option.x + 8f, option.y + 10f, 15f, 15f, InterfaceRenderer.PaletteColors[i]);
            DrawText(InterfaceRenderer.PaletteNames[i], option.x + 28f, option.y, 57f, option.height, 15, TextColor, TextAnchor.MiddleLeft, false, false);
            if (i == current)
            {
                DrawText("✓", option.xMax - 18f, option.y, 14f, option.height, 16, HighlightColor, TextAnchor.MiddleCenter, true, false);
            }
        }
    }

    /// <summary>
    /// The switch texture holds both states stacked: the top half is drawn for on and the bottom
    /// half for off. Disabled switches are drawn at 45% alpha. Nothing but the title is drawn if
    /// the texture fails to load.
    /// </summary>
    private static void DrawToggle(string title, Rect rect, bool on, bool enabled = true)
    {
        DrawText(title, rect.x, rect.y, 154f, rect.height, 18, TextColor, TextAnchor.MiddleLeft, true, false);
        if (switchTexture == null)
        {
            switchTexture = AssetLoader.Load<Texture2D>("res/gui/artillery/settings-switches");
        }

        if (switchTexture == null)
        {
            return;
        }

        Color color = GUI.color;
        if (!enabled)
        {
            GUI.color = new Color(1f, 1f, 1f, 0.45f);
        }

        GUI.DrawTextureWithTexCoords(ToScreenRect(rect.x + 161f, rect.y + 8f, 84f, 28f),
            switchTexture,
            new Rect(0f, on ? 0f : 0.5f, 1f, 0.5f),
            true);
        GUI.color = color;
    }

    private static void DrawVolumeControl()
    {
        int volume = VolumeOverlay.Volume;
        DrawText("Âm lượng tổng", 65f, 238f, 174f, 32f, 18, TextColor, TextAnchor.MiddleLeft, true, false);
        DrawText(volume + "%", 243f, 238f, 72f, 32f, 18, AccentColor, TextAnchor.MiddleRight, true, false);
        DrawButton("−", volumeDownButton, false);
        DrawButton("+", volumeUpButton, false);
        DrawButton(volume == 0 ? "Bật tiếng" : "Tắt tiếng", muteButton, false);
        // Example: volume 50 fills 162 × 50 / 100 = 81 units of the bar, and the knob is centered
        // on that point.
        float fill = volumeBar.width * volume / 100f;
        InterfaceRenderer.FillRoundedRect(volumeBar, new Color(0.1f, 0.2f, 0.24f), 4f);
        if (fill > 0f)
        {
            InterfaceRenderer.FillRoundedRect(new Rect(volumeBar.x, volumeBar.y, fill, volumeBar.height), AccentColor, 4f);
        }

        InterfaceRenderer.FillRoundedRect(new Rect(volumeBar.x + fill - 6f, volumeBar.center.y - 9f, 12f, 18f), TitleColor, 5f);
    }

    /// <summary>
    /// Saves the volume once when a drag ends; it does nothing when no drag is active.
    /// </summary>
    private static void EndVolumeDrag()
    {
        if (!volumeDragging)
        {
            return;
        }

        volumeDragging = false;
        VolumeOverlay.SaveIfDirty();
    }

    /// <summary>
    /// A touch anywhere in the hit area, which is larger than the bar, starts a drag. While the
    /// pointer is held, or on its release, the volume follows the pointer's x on the bar. Once the
    /// pointer is up the drag ends, is saved, and the input is consumed. Returns true for every
    /// frame of the drag.
    /// </summary>
    private static bool HandleVolumeDrag()
    {
        Vector2 position = InterfaceRenderer.VirtualMousePosition;
        if (GameMain.IsTouched && volumeHitArea.Contains(position))
        {
            volumeDragging = true;
        }

        if (!volumeDragging)
        {
            return false;
        }

        if (GameMain.IsPointerDown || GameMain.IsPointerReleased)
        {
            VolumeOverlay.SetVolume(VolumeOverlay.PercentFromX(position.x, volumeBar.x, volumeBar.width));
        }

        GameMain.IsTouched = false;
        if (!GameMain.IsPointerDown)
        {
            EndVolumeDrag();
            ConsumeInput();
        }

        return true;
    }

    /// <summary>
    /// Applies a relative change and saves it at once; the -10 and +10 buttons use this.
    /// </summary>
    private static void AdjustVolume(int delta)
    {
        VolumeOverlay.SetVolume(VolumeOverlay.Volume + delta);
        VolumeOverlay.SaveIfDirty();
    }

    /// <summary>
    /// On Settings, an open avatar picker or font list replaces the whole page. Otherwise the
    /// sound, volume, invite, graphics, power-visibility, zoom, download, palette and font controls
    /// are drawn, with the graphics options last so they sit on top. On other tabs, nine function
    /// buttons are drawn from menu.MenuItems, with the last one labelled "GiftCode".
    /// </summary>
    private static void DrawFunctionsOrSettings(ActionMenu menu)
    {
        if (currentTab == MenuTab.Settings)
        {
            if (avatarPickerOpen)
            {
                DrawAvatarPicker();
                return;
            }

            if (fontListOpen)
            {
                DrawFontList();
                return;
            }

            bool lowGraphics = Storage.LoadInt("graphic") == 1;
            DrawButton("Font chữ: " + FontManager.FontLabels[FontManager.SelectedFontIndex] + "  ▾", fontButton, false);
            DrawButton("Avatar & khung sưu tập", avatarButton, false);
            DrawText("Âm thanh & trò chuyện", 65f, 143f, 250f, 32f, 21, TextColor, TextAnchor.MiddleLeft, true, false);
            DrawText("Hình ảnh", 345f, 143f, 250f, 32f, 21, TextColor, TextAnchor.MiddleLeft, true, false);
            DrawText("Thông tin nhân vật", 625f, 143f, 250f, 32f, 21, TextColor, TextAnchor.MiddleLeft, true, false);
            DrawToggle("Âm thanh", GetSettingRect(0), !Clock.SoundDisabled, true);
            DrawVolumeControl();
            DrawToggle("Mời thế giới", GetSettingRect(2), BellOverlay.IsActive, true);
            DrawButton((lowGraphics ? "Đồ họa: Thấp" : "Đồ họa: Cao") + "  ▾", GetSettingRect(1), false);
            MatchStatus status = GameBootstrap2.Navigator?.Status;
            bool ready = status != null && status.HasExpiry;
            // The switch is drawn dimmed until the status reports an expiry; a missing status is
            // shown as on.
            DrawToggle("Công khai lực chiến", GetSettingRect(3), status == null || status.IsActive, ready);
            DrawText(ready ? "Cho phép người khác xem lực chiến của bạn." : "Đang chờ dữ liệu từ server.",
                625f, 239f, 250f, 29f, 13, AccentColor, TextAnchor.MiddleLeft, true, false);
            if (!graphicsListOpen)
            {
                DrawText("Thu phóng sảnh", 345f, 299f, 250f, 32f, 18, TextColor, TextAnchor.MiddleLeft, true, false);
                DrawButton("−", zoomOutButton, false);
                DrawButton(Mathf.RoundToInt(CameraZoom.Scale * 100f) + "%  ↺", zoomResetButton, false);
                DrawButton("+", zoomInButton, false);
            }

            if (RemoteContent.IsReady)
            {
                DrawButton("Tải toàn bộ dữ liệu", downloadButton, false);
                DrawText(RemoteContent.ProgressText, 625f, 429f, 250f, 28f, 14, AccentColor, TextAnchor.MiddleLeft, true, false);
            }

            DrawPaletteSelector();
            if (graphicsListOpen)
            {
                DrawButton("Cao", GetGraphicsOptionRect(0), !(Storage.LoadInt("graphic") == 1));
                DrawButton("Thấp", GetGraphicsOptionRect(1), Storage.LoadInt("graphic") == 1);
            }

            return;
        }

        string[] items = menu.MenuItems;
        for (int i = 0; i < 9; ++i)
        {
            DrawButton(i == 8 ? "GiftCode" : items[i], GetFunctionButtonRect(i), i == 8);
        }
    }

    /// <summary>
    /// Builds the text lines for the Tasks tab: the joined title, intro lines, one line per
    /// non-empty step, and footer lines. Without quest data it returns two fixed hint lines.
    /// </summary>
    private static List<string> BuildTaskLines()
    {
        List<string> lines = new List<string>();
        Inventory quest = GameBootstrap2.Navigator?.Quest;
        if (quest == null)
        {
            lines.Add("Chưa có dữ liệu nhiệm vụ.");
            lines.Add("Gặp NPC Chỉ huy để xem nhiệm vụ hiện tại.");
            return lines;
        }

        lines.Add(quest.TitleLines == null ? "Nhiệm vụ" : string.Join(" ", quest.TitleLines));
        if (quest.Intro != null)
        {
            lines.AddRange(quest.Intro);
        }

        if (quest.Steps != null)
        {
            for (int i = 0; i < quest.Steps.Length; ++i)
            {
                if (string.IsNullOrEmpty(quest.Steps[i]))
                {
                    continue;
                }

                string progress;
                if (quest.StepCounts == null || i >= quest.StepCounts.Length || quest.StepCounts[i] < 0)
                {
                    progress = string.Empty;
                }
                else
                {
                    // Steps before the current one count as complete, the current one shows
                    // Progress, and later ones show 0. A missing or negative count omits the
                    // progress text.
                    int done = i < quest.CurrentStep
                        ? quest.StepCounts[i]
                        : i == quest.CurrentStep ? quest.Progress : 0;
                    progress = "  (" + done + "/" + quest.StepCounts[i] + ")";
                }

                // Done steps are marked "✓ ", the current step "> ", and later steps "• ".
                lines.Add((i < quest.CurrentStep ? "✓ " : i == quest.CurrentStep ? "> " : "• ") + quest.Steps[i] + progress);
            }
        }

        if (quest.FooterLines != null)
        {
            lines.AddRange(quest.FooterLines);
        }

        return lines;
    }

    private static void DrawTasks()
    {
        DrawText("NHIỆM VỤ HIỆN TẠI", 55f, 147f, 840f, 40f, 27, TextColor, TextAnchor.MiddleLeft, true, false);
        List<string> lines = BuildTaskLines();
        // Example: 13 lines give lastPage (13 − 1) / 6 = 2, which is shown as 3 pages.
        int lastPage = Math.Max(0, (lines.Count - 1) / 6);
        pageIndex = Mathf.Clamp(pageIndex, 0, lastPage);
        for (int i = 0; i < 6; ++i)
        {
            int index = pageIndex * 6 + i;
            if (index >= lines.Count)
            {
                break;
            }

            DrawText(lines[index], 59f, 202 + i * 39, 832f, 38f, 19, TextColor, TextAnchor.MiddleLeft, true, false);
        }

        DrawButton("<", new Rect(56f, 459f, 53f, 30f), false);
        DrawButton(">", new Rect(849f, 459f, 53f, 30f), false);
        DrawText((pageIndex + 1) + " / " + (lastPage + 1), 126f, 459f, 704f, 30f, 17, AccentColor, TextAnchor.MiddleCenter, true, false);
    }

    private static Rect GetAllocateButtonRect(int index)
    {
        return new Rect(808f, 180 + index * 43, 101f, 32f);
    }

    private static Rect CleanserButtonRect => new Rect(797f, 455f, 108f, 35f);

    /// <summary>
    /// Returns the first inventory index holding the potion template with a positive Enchant, or -1
    /// when there is none.
    /// </summary>
    public static int FindPotionSlot()
    {
        if (Player.Inventory != null)
        {
            for (int i = 0; i < Player.Inventory.Length; ++i)
            {
                Item item = Player.Inventory[i];
                if (item != null && item.Template != null && item.Template.Id == PotionTypeId && item.Enchant > 0)
                {
                    return i;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Adds up Enchant over every matching stack; Enchant serves as the stack quantity here, as it
    /// does for the grid badges.
    /// </summary>
    private static int CountPotions()
    {
        int count = 0;
        if (Player.Inventory != null)
        {
            foreach (Item item in Player.Inventory)
            {
                if (item != null && item.Template != null && item.Template.Id == PotionTypeId && item.Enchant > 0)
                {
                    count += item.Enchant;
                }
            }
        }

        return count;
    }

    /// <summary>
    /// Opens a numeric dialog for stat 0–5 once points are loaded and the Info tab is editable;
    /// with no points left a message is shown instead. The field length is the digit count of the
    /// available points, so 37 points allow two digits. PointAllocHandler checks the typed value.
    /// </summary>
    public static void AllocatePoint(int stat)
    {
        if (!CanEditPoints || !pointsLoaded || stat < 0 || stat >= 6)
        {
            return;
        }

        int points = GameBootstrap2.Navigator == null ? 0 : GameBootstrap2.Navigator.PotentialPoints;
        if (points <= 0)
        {
            GameMain.ShowMessage("Bạn không còn điểm tiềm năng.");
            return;
        }

        if (GameMain.CardEntry == null)
        {
            GameMain.CardEntry = new CardEntryDialog();
        }

        GameMain.CardEntry.SetupSerialEntry(potentialStatNames[stat] + ": nhập số điểm (1–" + points + ")",
            new MenuButton("Tăng", pointHandler, 1, stat),
            new MenuButton("Hủy", pointHandler, 3, null),
            ArtSprite.NumberInput,
            false);
        GameMain.CardEntry.PrimaryField.SetMaxLength(points.ToString().Length);
        GameMain.CardEntry.SwitchToMe();
    }

    /// <summary>
    /// Checks that a cleanser exists before asking for confirmation; PointAllocHandler looks for it
    /// again when the confirm button is pressed.
    /// </summary>
    private static void ConfirmResetPoints()
    {
        if (FindPotionSlot() < 0)
        {
            GameMain.ShowMessage("Bạn không có Dung dịch tẩy điểm.");
            return;
        }

        GameMain.ShowConfirm("Dùng 1 Dung dịch tẩy điểm để hoàn lại toàn bộ điểm đã cộng?",
            new MenuButton("Sử dụng", pointHandler, 2, null),
            new MenuButton("Hủy", pointHandler, 3, null));
    }

    /// <summary>
    /// Draws stats, play time and score on the left, and the potential-point rows with their add
    /// buttons and the cleanser box on the right. Stats come from Status when present, otherwise
    /// they show dashes. Point values and increments appear only after pointsLoaded is set.
    /// </summary>
    private static void DrawInfo(GuiPainter painter, Player player)
    {
        DrawFramedBox(new Rect(28f, 112f, 474f, 400f), panelBorder, PanelFill, 11f, 2f);
        DrawFramedBox(new Rect(510f, 112f, 420f, 400f), panelBorder, PanelFill, 11f, 2f);
        if (player == null)
        {
            DrawText("Chưa có thông tin nhân vật.", 45f, 140f, 445f, 40f, 22, AccentColor, TextAnchor.MiddleLeft, true, false);
            return;
        }

        MatchStatus status = player.Status;
        DrawText(player.NameText, 46f, 124f, 320f, 50f, 28, TextColor, TextAnchor.MiddleLeft, false, false);
        int rankIcon = status == null ? player.RankIcon : status.Flags;
        if (rankIcon >= 0)
        {
            ItemRenderer.DrawSprite(painter, rankIcon, new Rect(383f, 132f, 34f, 34f), true);
        }

        DrawText(status == null ? player.LevelText : status.Rank.ToString(),
            423f, status == null ? 134 : 124, 61f, 30f, 24, TextColor, TextAnchor.MiddleRight, false, false);
        if (status != null)
        {
            DrawText("+" + status.Percent + "%", 423f, 154f, 61f, 18f, 12, AccentColor, TextAnchor.MiddleRight, false, false);
        }

        FillRect(46f, 177f, 438f, 1f, new Color(0.15f, 0.3f, 0.38f, 0.25f));
        if (ActionMenu.ItemIcons == null)
        {
            ActionMenu.LoadItemIcons();
        }

        // iconOrder picks the icon for each stat box; labels[i] describes Stats[i], and index 4 is
        // formatted as a percent.
        int[] iconOrder = { 2, 0, 5, 1, 3, 4 };
        string[] labels = { "Tấn công", "Sinh lực", "Tốc độ", "Phòng thủ", "May mắn", "Đồng đội" };
        for (int i = 0; i < 6; ++i)
        {
            float x = 46f + i % 2 * 225f;
            float y = 190f + i / 2 * 80f;
            DrawFramedBox(new Rect(x, y, 213f, 72f), panelBorder, DarkFill, 8f, 1f);
            if (ActionMenu.ItemIcons != null)
            {
                ItemRenderer.DrawIcon(painter, ActionMenu.ItemIcons[iconOrder[i]], new Rect(x + 12f, y + 18f, 36f, 36f), false);
            }

            DrawText(labels[i], x + 60f, y + 9f, 141f, 22f, 17, SubtleTextColor, TextAnchor.MiddleLeft, false, false);
            DrawText(status == null
                    ? "—"
                    : i == 4 ? FormatPercent(status.Stats[i]) : FormatUtils.FormatMilliseconds(status.Stats[i]),
                x + 60f, y + 31f, 141f, 30f, 24, TitleTextColor, TextAnchor.MiddleLeft, false, false);
        }

        if (expIcon == null)
        {
            expIcon = GameMain.LoadImage("/exp.png");
        }

        if (avengerIcon == null)
        {
            avengerIcon = GameMain.LoadImage("/gui/avenger.png");
        }

        float secondX = 271f;
        DrawFramedBox(new Rect(46f, 438f, 213f, 49f), panelBorder, DarkFill, 8f, 2f);
        DrawFramedBox(new Rect(secondX, 438f, 213f, 49f), panelBorder, DarkFill, 8f, 2f);
        ItemRenderer.DrawIcon(painter, expIcon, new Rect(56f, 450.5f, 40f, 24f), false);
        ItemRenderer.DrawIcon(painter, avengerIcon, new Rect(secondX + 16f, 448.5f, 28f, 28f), false);
        DrawText(FormatUtils.FormatMilliseconds(status == null ? player.PlayTime : status.TimeLeft),
            106f, 438f, 141f, 49f, 20, TitleTextColor, TextAnchor.MiddleRight, false, false);
        DrawText((status == null ? player.ScoreTotal : status.Score).ToString(),
            secondX + 60f, 438f, 141f, 49f, 20, TitleTextColor, TextAnchor.MiddleRight, false, false);
        DrawText("ĐIỂM TIỀM NĂNG", 527f, 125f, 233f, 33f, 22, TextColor, TextAnchor.MiddleLeft, true, false);
        DrawFramedBox(new Rect(768f, 125f, 142f, 33f), panelBorder, DarkFill, 8f, 2f);
        DrawText("Còn lại: " + (pointsLoaded ? player.PotentialPoints.ToString() : "…"),
            772f, 126f, 134f, 30f, 18, TitleTextColor, TextAnchor.MiddleCenter, true, false);
        for (int i = 0; i < 6; ++i)
        {
            float y = 179 + i * 43;
            if (ActionMenu.ItemIcons != null)
            {
                ItemRenderer.DrawIcon(painter, ActionMenu.ItemIcons[i], new Rect(530f, y + 2f, 28f, 28f), false);
            }

            DrawText(potentialStatNames[i], 568f, y + 1f, 120f, 30f, 18, TextColor, TextAnchor.MiddleLeft, true, false);
            // The row value is the menu's current value for this stat, followed by "(+n)" when an
            // increment is pending.
            int increment = GameMain.Menu.StatIncrements[i];
            DrawText(pointsLoaded
                    ? GameMain.Menu.ownedIndices[i] + (increment > 0 ? " (+" + increment + ")" : string.Empty)
                    : "—",
                696f, y + 1f, 98f, 30f, 18, TextColor, TextAnchor.MiddleRight, true, false);
            DrawButton("Tăng", GetAllocateButtonRect(i), false);
            FillRect(525f, y + 38f, 385f, 1f, new Color(0.15f, 0.3f, 0.38f, 0.15f));
        }

        DrawFramedBox(new Rect(524f, 445f, 390f, 54f), panelBorder, DarkFill, 9f, 2f);
        ItemRenderer.DrawIcon(painter, GameMain.LoadImage("/item/potential-cleanser.png"), new Rect(534f, 458f, 28f, 28f), false);
        DrawText("Dung dịch tẩy điểm", 574f, 451f, 208f, 22f, 17, TextColor, TextAnchor.MiddleLeft, true, false);
        DrawText("Đang có: " + CountPotions(), 574f, 475f, 208f, 18f, 14, AccentColor, TextAnchor.MiddleLeft, true, false);
        DrawButton("Sử dụng", CleanserButtonRect, false);
    }

    /// <summary>
    /// Lists five inbox entries of the current page, with a dot for unread ones, and shows the
    /// selected message. selectedIndex is clamped to the entry count, and with no entries nothing
    /// is shown on the right.
    /// </summary>
    private static void DrawInbox(ActionMenu menu)
    {
        DrawText("TIN NHẮN", 56f, 148f, 820f, 38f, 27, TextColor, TextAnchor.MiddleLeft, true, false);
        int count = menu.ActionMenu2.GetCount();
        selectedIndex = Mathf.Clamp(selectedIndex, 0, Math.Max(0, count - 1));
        for (int i = 0; i < 5; ++i)
        {
            int index = pageIndex * 5 + i;
            if (index >= count)
            {
                break;
            }

            global::ChatMessage message = (global::ChatMessage)menu.ActionMenu2.GetAt(index);
            DrawButton(message.SenderName + (message.IsRead ? string.Empty : " •"),
                new Rect(56f, 201 + i * 47, 244f, 41f),
                selectedIndex == index);
        }

        if (selectedIndex < count)
        {
            global::ChatMessage message = (global::ChatMessage)menu.ActionMenu2.GetAt(selectedIndex);
            DrawText(message.SenderName, 329f, 201f, 548f, 32f, 23, TextColor, TextAnchor.MiddleLeft, true, false);
            DrawText(message.Text, 329f, 245f, 548f, 160f, 19, TextColor, TextAnchor.MiddleLeft, true, false);
        }

        DrawButton("<", new Rect(56f, 455f, 45f, 30f), false);
        DrawButton(">", new Rect(255f, 455f, 45f, 30f), false);
        DrawButton("Trả lời", new Rect(330f, 451f, 170f, 38f), false);
        DrawButton("Xóa", new Rect(514f, 451f, 170f, 38f), false);
        DrawButton("Về menu", new Rect(698f, 451f, 180f, 38f), false);
    }

    /// <summary>
    /// True only on a release inside the rect converted to pointer pixels with the gui offset and
    /// guiScale.
    /// </summary>
    private static bool IsTapped(Rect rect)
    {
        return GameMain.IsPointerReleased &&
               GameMain.IsTouchReleasedInArea(Mathf.RoundToInt(guiOffsetX + rect.x * guiScale),
                   Mathf.RoundToInt(guiOffsetY + rect.y * guiScale),
                   Mathf.RoundToInt(rect.width * guiScale),
                   Mathf.RoundToInt(rect.height * guiScale));
    }

    /// <summary>
    /// Clears key and touch state so that no later check, in this frame or the next, sees the same
    /// press again.
    /// </summary>
    private static void ConsumeInput()
    {
        GameMain.ClearKeyState();
        GameMain.ResetTouchState();
    }

    /// <summary>
    /// Example: 84 slots in 6 columns make 14 rows × 74.83 ≈ 1047.7; minus the 308-unit equipment
    /// viewport this leaves about 739.7.
    /// </summary>
    private static float GetGridMaxScroll(int count)
    {
        return Mathf.Max(0f, Mathf.Ceil(count / (float)GridColumns) * SlotPitch - GridRect.height);
    }

    /// <summary>
    /// Drops velocity and any target. It cancels a grid drag but leaves a details drag running.
    /// </summary>
    private static void StopScrolling()
    {
        gridVelocity = 0f;
        gridScrollTarget = null;
        if (isDragging && !draggingDetails)
        {
            isDragging = false;
        }
    }

    /// <summary>
    /// Integrates a velocity that decays as e^(−6t): the distance added is velocity × (1 −
    /// e^(−6·dt)) / 6. Example: 600 units/s over 0.016 s moves about 9.1 units and leaves about
    /// 545. Velocities under 8 stop at once, and reaching either end zeroes the velocity.
    /// </summary>
    internal static float SmoothScroll(float position, ref float velocity, float deltaTime, float maxScroll)
    {
        if (Math.Abs(velocity) < MinScrollVelocity)
        {
            velocity = 0f;
            return position;
        }

        if (deltaTime <= 0f)
        {
            return position;
        }

        float decay = (float)Math.Exp(-6f * deltaTime);
        float next = position + velocity * (1f - decay) / 6f;
        velocity *= decay;
        if (next <= 0f || next >= maxScroll)
        {
            velocity = 0f;
        }

        return Math.Max(0f, Math.Min(next, maxScroll));
    }

    /// <summary>
    /// Returns the smallest scroll change that brings an item fully into view, capped at maxScroll.
    /// Example: current 0, top 374.17, height 74.83 and view 308 give 141; current 300 with top
    /// 149.67 gives 149.67.
    /// </summary>
    internal static float ClampScrollTarget(float current, float top, float itemHeight, float viewHeight, float maxScroll)
    {
        return Math.Min(Math.Max(Math.Max(0f, top + itemHeight - viewHeight), Math.Min(current, top)), maxScroll);
    }

    /// <summary>
    /// Moves a fixed share of the remaining distance each step, with rate 16, and snaps to the
    /// target within 0.25. Example: from 0 toward 141 in 0.016 s it reaches about 31.9.
    /// </summary>
    internal static float SettleScroll(float current, float target, float deltaTime)
    {
        if (deltaTime <= 0f)
        {
            return current;
        }

        float next = target + (current - target) * (float)Math.Exp(-16f * deltaTime);
        return Math.Abs(next - target) < 0.25f ? target : next;
    }

    /// <summary>
    /// Sets a target that keeps the selected grid row visible, starting from any target already set
    /// so that repeated key presses build on each other. The timer is reset only when no animation
    /// was running, since a running one already has a fresh time.
    /// </summary>
    private static void ScrollToSelection(int count)
    {
        float current = gridScrollTarget ?? gridScroll;
        bool hadTarget = gridScrollTarget.HasValue;
        StopScrolling();
        float top = selectedIndex / GridColumns * SlotPitch;
        float target = ClampScrollTarget(current, top, SlotPitch, GridRect.height, GetGridMaxScroll(count));
        if (Mathf.Approximately(target, gridScroll))
        {
            return;
        }

        gridScrollTarget = target;
        if (!hadTarget)
        {
            lastScrollTime = Time.unscaledTime;
        }
    }

    /// <summary>
    /// Clamps the scroll to the current range every frame, then runs one animation step unless a
    /// drag is active or nothing is moving. Any open dialog, toast or scene, or a gap over 0.2 s
    /// since the last step, stops the animation.
    /// </summary>
    private static void UpdateGridScroll(float maxScroll)
    {
        gridScroll = Mathf.Clamp(gridScroll, 0f, maxScroll);
        if (isDragging || gridVelocity == 0f && !gridScrollTarget.HasValue)
        {
            return;
        }

        if (GameMain.ActiveDialog != null || Toast.IsActive || GameMain.Scene != null && GameMain.Scene.IsOpen)
        {
            StopScrolling();
            return;
        }

        float now = Time.unscaledTime;
        float delta = now - lastScrollTime;
        lastScrollTime = now;
        if (delta > 0.2f)
        {
            StopScrolling();
            return;
        }

        if (gridScrollTarget.HasValue)
        {
            float target = Mathf.Clamp(gridScrollTarget.Value, 0f, maxScroll);
            gridScroll = SettleScroll(gridScroll, target, delta);
            if (gridScroll == target)
            {
                gridScrollTarget = null;
            }
        }
        else
        {
            gridScroll = SmoothScroll(gridScroll, ref gridVelocity, delta, maxScroll);
        }
    }

    /// <summary>
    /// Wheel steps scroll 42 units each and stop any animation. A touch inside the area starts a
    /// drag. Moves count as scrolling only after the pointer has gone more than 6 units from the
    /// start point. A release after real scrolling keeps the fling velocity and consumes the input;
    /// a release without scrolling returns false so the press can still select a slot.
    /// </summary>
    private static bool HandleGridDrag(Rect area, Vector2 pointer)
    {
        float maxScroll = GetGridMaxScroll(GetDisplaySlotCount(GetContainerItems(GridContainer)?.Length ?? 0));
        float now = Time.unscaledTime;
        if (area.Contains(pointer) && Input.mouseScrollDelta.y != 0f)
        {
            StopScrolling();
            gridScroll = Mathf.Clamp(gridScroll - Input.mouseScrollDelta.y * 42f, 0f, maxScroll);
        }

        if (GameMain.IsTouched && area.Contains(pointer))
        {
            StopScrolling();
            isDragging = true;
            draggingDetails = false;
            dragStart = pointer;
            dragLastY = pointer.y;
            dragDistance = 0f;
            dragLastTime = now;
            GameMain.IsTouched = false;
        }

        if (!isDragging)
        {
            return false;
        }

        bool released = GameMain.IsPointerReleased;
        if (!GameMain.IsPointerDown && !released)
        {
            StopScrolling();
            return false;
        }

        // The distance is measured from the start until it passes 6 and is not updated after that.
        if (dragDistance <= 6f)
        {
            dragDistance = (pointer - dragStart).magnitude;
        }

        if (dragDistance > 6f)
        {
            float moved = dragLastY - pointer.y;
            if (!Mathf.Approximately(moved, 0f))
            {
                float previous = gridScroll;
                gridScroll = Mathf.Clamp(previous + moved, 0f, maxScroll);
                float elapsed = now - dragLastTime;
                if (elapsed > ScrollIdleTime)
                {
                    gridVelocity = 0f;
                }

                // The speed sample uses the change that was actually applied after clamping, with
                // elapsed time of at least 0.008 s and a cap of ±2600, and is blended into the
                // running velocity at 70%.
                float velocity = Mathf.Clamp((gridScroll - previous) / Mathf.Max(0.008f, elapsed), -2600f, 2600f);
                gridVelocity = Mathf.Lerp(gridVelocity, velocity, 0.7f);
                dragLastY = pointer.y;
                dragLastTime = now;
            }
        }

        if (!released)
        {
            return false;
        }

        isDragging = false;
        if (dragDistance <= 6f)
        {
            gridVelocity = 0f;
            return false;
        }

        if (now - dragLastTime > ScrollIdleTime)
        {
            gridVelocity = 0f;
        }

        lastScrollTime = now;
        ConsumeInput();
        return true;
    }

    /// <summary>
    /// Routes the grid area to HandleGridDrag. For the details text it handles wheel steps of 28
    /// units and a drag whose travel is summed as absolute distance. A release after more than 6
    /// units is consumed and returns true. A drag owned by the other area makes it return false.
    /// </summary>
    private static bool HandleScrollArea(Rect area, bool details)
    {
        Vector2 pointer = InterfaceRenderer.VirtualMousePosition;
        if (isDragging && draggingDetails != details)
        {
            return false;
        }

        if (!details)
        {
            return HandleGridDrag(area, pointer);
        }

        if (area.Contains(pointer) && Input.mouseScrollDelta.y != 0f)
        {
            detailsScroll = Mathf.Clamp(detailsScroll - Input.mouseScrollDelta.y * 28f, 0f, detailsMaxScroll);
        }

        if (GameMain.IsTouched && area.Contains(pointer))
        {
            isDragging = true;
            draggingDetails = true;
            dragLastY = pointer.y;
            dragDistance = 0f;
            GameMain.IsTouched = false;
        }

        if (isDragging && GameMain.IsPointerDown)
        {
            float moved = dragLastY - pointer.y;
            dragDistance += Mathf.Abs(moved);
            dragLastY = pointer.y;
            detailsScroll = Mathf.Clamp(detailsScroll + moved, 0f, detailsMaxScroll);
        }

        if (isDragging && GameMain.IsPointerReleased)
        {
            isDragging = false;
            if (dragDistance > 6f)
            {
                ConsumeInput();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// On the storage tab details always stay open; elsewhere this flips them. Opening builds the
    /// actions for the selection.
    /// </summary>
    private static void ToggleDetails(ActionMenu menu)
    {
        if (SelectedItem == null)
        {
            return;
        }

        StopScrolling();
        detailsOpen = IsStorageTab || !detailsOpen;
        detailsScroll = 0f;
        if (detailsOpen)
        {
            RefreshActions(menu);
        }
    }

    /// <summary>
    /// Handles one frame of menu input in priority order, with the first handler that uses the
    /// input returning. The order is: blocking dialogs, the end of a grid drag, skill tooltips,
    /// open overlays (font list, avatar picker, palette), item action buttons, the actions, info
    /// and sort buttons, the modal details panel, closing, tab switching, storage scrolling,
    /// backpack input, key navigation, grid drag, and finally slot presses and per-tab buttons.
    /// </summary>
    public static void HandleInput(ActionMenu menu)
    {
        SyncTabWithMenu(menu);
        UpdateLayoutScale();
        // While a dialog, toast or scene is open the menu takes no input, and scrolling and volume
        // drags are ended so nothing keeps moving underneath.
        if (GameMain.ActiveDialog != null || Toast.IsActive || GameMain.Scene != null && GameMain.Scene.IsOpen)
        {
            StopScrolling();
            EndVolumeDrag();
            return;
        }

        // The release that ends a grid drag is handled first, so lifting the finger over a button
        // after scrolling does not also press it.
        if (isDragging && !draggingDetails && GameMain.IsPointerReleased && HandleScrollArea(GridRect, false))
        {
            return;
        }

        if (IsStorageTab || detailsOpen)
        {
            Rect iconRect = IsStorageTab
                ? ToScreenRect(storageSkillIconRect.x, storageSkillIconRect.y, storageSkillIconRect.width, storageSkillIconRect.height)
                : ToScreenRect(827f, 142f, 30f, 30f);
            if (SkillHud.HandleSkillTooltip(SelectedItem, iconRect))
            {
                return;
            }
        }

        // With the chat panel open on the Mail tab, any input just closes the panel.
        if (currentTab == MenuTab.Mail && ChatPanel.IsChatEnabled)
        {
            ChatPanel.Close();
            ConsumeInput();
            return;
        }

        // The Functions tab hands control to the server form.
        if (currentTab == MenuTab.Functions)
        {
            OpenFunctionsForm();
            ConsumeInput();
            return;
        }

        // Key 13 and Escape both act as back.
        bool back = GameMain.KeyPressed[13] || Input.GetKeyDown(KeyCode.Escape);
        // The font list is modal: picking an option applies it, while back or a release outside
        // the list closes it. Touch state is kept while the pointer is down so a press can finish
        // on an option.
        if (currentTab == MenuTab.Settings && fontListOpen)
        {
            if (back)
            {
                fontListOpen = false;
                ConsumeInput();
                return;
            }

            for (int i = 0; i < 5; ++i)
            {
                if (InterfaceRenderer.IsDraggingWithin(GetFontOptionRect(i)))
                {
                    if (!FontManager.TrySelectFont(i))
                    {
                        GameMain.ShowMessage("Không tải được font chữ này.");
                    }

                    fontListOpen = false;
                    ConsumeInput();
                    return;
                }
            }

            if (GameMain.IsPointerReleased && !new Rect(228f, 130f, 504f, 330f).Contains(InterfaceRenderer.VirtualMousePosition))
            {
                fontListOpen = false;
            }

            GameMain.ClearKeyState();
            if (!GameMain.IsPointerDown)
            {
                GameMain.ResetTouchState();
            }

            return;
        }

        if (currentTab == MenuTab.Settings && avatarPickerOpen)
        {
            HandleAvatarPickerInput(back);
            return;
        }

        // The palette list closes on back or on any release; a release over an option applies that
        // palette first.
        if (currentTab == MenuTab.Settings && paletteListOpen)
        {
            if (back || GameMain.IsPointerReleased)
            {
                if (!back)
                {
                    for (int i = 0; i < InterfaceRenderer.PaletteNames.Length; ++i)
                    {
                        if (IsTapped(GetPaletteOptionRect(i)))
                        {
                            InterfaceRenderer.SetPalette(i);
                            break;
                        }
                    }
                }

                paletteListOpen = false;
                ConsumeInput();
            }

            return;
        }

        // Action buttons in the visible details or storage panel are checked before any other
        // button.
        if ((IsStorageTab || detailsOpen) && SelectedItem != null)
        {
            RefreshActions(menu);
            for (int i = 0; i < ActionCount; ++i)
            {
                if (IsTapped(IsStorageTab ? GetStorageActionRect(i) : GetDetailsActionRect(i)))
                {
                    ExecuteItemAction(menu, (MenuButton)actionList.GetAt(i), ActiveContainer, ActiveSlot, SelectedItem);
                    ConsumeInput();
                    return;
                }
            }
        }

        if (ActiveContainer >= 0 && IsTapped(ActionButtonRect))
        {
            if (SelectedItem != null)
            {
                OpenItemActions(menu);
            }
            else
            {
                GameMain.ShowMessage("Hãy chọn một vật phẩm.");
            }

            ConsumeInput();
            return;
        }

        // Key 5 also toggles the details panel.
        if (ActiveContainer >= 0 && SelectedItem != null &&
            (!IsStorageTab && IsTapped(InfoButtonRect) || GameMain.KeyPressed[5]))
        {
            ToggleDetails(menu);
            ConsumeInput();
            return;
        }

        if (ActiveContainer >= 0 && IsTapped(SortButtonRect))
        {
            if (GridContainer == 1 || GridContainer == 3)
            {
                StopScrolling();
                // Sorting sends state 1 for the inventory and 2 for storage, and clears the
                // selection because items move.
                ServerMessenger.GetInstance().SendStateChange((sbyte)(GridContainer == 1 ? 1 : 2));
                selectedIndex = -1;
                detailsOpen = false;
                ClearActionCache();
            }
            else
            {
                GameMain.ShowMessage("Hãy sắp xếp trong Hành trang hoặc Rương đồ.");
            }

            ConsumeInput();
            return;
        }

        // While open, the details panel is modal: it scrolls, closes on back or X, closes on a
        // release outside it, and blocks every other button below.
        if (detailsOpen && !IsStorageTab)
        {
            RefreshActions(menu);
            if (SelectedItem == null)
            {
                detailsOpen = false;
                ConsumeInput();
                return;
            }

            if (HandleScrollArea(DetailsTextRect, true))
            {
                return;
            }

            if (back || IsTapped(new Rect(864f, 142f, 26f, 26f)))
            {
                detailsOpen = false;
                ConsumeInput();
                return;
            }

            if (GameMain.IsPointerReleased && !DetailsPanelRect.Contains(InterfaceRenderer.VirtualMousePosition))
            {
                detailsOpen = false;
            }

            GameMain.ClearKeyState();
            if (!GameMain.IsPointerDown)
            {
                GameMain.ResetTouchState();
            }

            return;
        }

        // Back or the X closes the whole menu and marks it inactive.
        if (back || IsTapped(CloseButtonRect))
        {
            StopScrolling();
            EndVolumeDrag();
            menu.CloseMenu();
            menu.isActive = false;
            ConsumeInput();
            return;
        }

        if (ActiveContainer >= 0 || currentTab == MenuTab.Info)
        {
            for (int i = 0; i < InventoryTabs.Length; ++i)
            {
                if (InterfaceRenderer.IsDraggingWithin(GetInventoryTabRect(i)))
                {
                    SwitchTab(menu, InventoryTabs[i]);
                    ConsumeInput();
                    return;
                }
            }
        }

        // The storage details text scrolls before the grid gets a chance to handle the same drag.
        if (IsStorageTab)
        {
            RefreshActions(menu);
            if (SelectedItem != null && HandleScrollArea(StorageDetailsRect, true))
            {
                return;
            }
        }

        if (ActiveContainer >= 0)
        {
            int displayCount = GetDisplaySlotCount(GetContainerItems(GridContainer)?.Length ?? 0);
            if (IsStorageTab && HandleBackpackInput(displayCount))
            {
                return;
            }

            // Key 4 steps −1, key 6 +1, key 2 −GridColumns and key 8 +GridColumns.
            int step = GameMain.KeyPressed[4]
                ? -1
                : GameMain.KeyPressed[6]
                    ? 1
                    : GameMain.KeyPressed[2]
                        ? -GridColumns
                        : GameMain.KeyPressed[8] ? GridColumns : 0;
            if (displayCount > 0 && step != 0)
            {
                bool wasSelected = selectedContainer == GridContainer && !(selectedIndex < 0);
                selectedContainer = GridContainer;
                // The first key press while the grid does not hold the selection picks slot 0.
                // Example: index 5 moved with +6 in an 84-slot grid becomes 11, clamped to the
                // display count.
                selectedIndex = wasSelected ? Mathf.Clamp(selectedIndex + step, 0, displayCount - 1) : 0;
                if (IsStorageTab)
                {
                    detailsScroll = 0f;
                    ClearActionCache();
                }

                ScrollToSelection(displayCount);
                ConsumeInput();
                return;
            }

            if (HandleScrollArea(GridRect, false))
            {
                return;
            }

            if (currentTab == MenuTab.Equipment)
            {
                // A press on an equipment position opens details only when that position holds an
                // item.
                for (int i = 0; i < equipmentSlotOrder.Length; ++i)
                {
                    if (IsTapped(GetSlotRect(i)) && GetItem(0, equipmentSlotOrder[i]) != null)
                    {
                        StopScrolling();
                        selectedContainer = 0;
                        selectedIndex = i;
                        detailsScroll = 0f;
                        detailsOpen = true;
                        ClearActionCache();
                        ConsumeInput();
                        return;
                    }
                }
            }

            Item[] items = GetContainerItems(GridContainer);
            int count = items == null ? 0 : items.Length;
            // The loop stops at the first slot that ItemRenderer.IsVisibleAt accepts.
            for (int i = 0; i < GetDisplaySlotCount(count); ++i)
            {
                if (!ItemRenderer.IsVisibleAt(GetGridSlotRect(i), GridRect))
                {
                    continue;
                }

                // When that slot lies past the real count of an expandable grid, the purchase
                // dialog opens for the next row, based on the real count.
                if (IsExpandable && i >= count && items != null)
                {
                    ConfirmSlotExpansion(GridContainer, count);
                    ConsumeInput();
                    return;
                }

                if (GetItem(GridContainer, i) != null)
                {
                    SelectSlot(GridContainer, i);
                }

                break;
            }
        }
        else if (currentTab == MenuTab.Functions)
        {
            for (int i = 0; i < 9; ++i)
            {
                if (!IsTapped(GetFunctionButtonRect(i)))
                {
                    continue;
                }

                if (i == 5)
                {
                    SwitchTab(menu, MenuTab.Settings);
                }
                else if (i == 8)
                {
                    menu.perform(12000, null);
                }
                else
                {
                    menu.OpenMenuByIndex(i);
                }

                break;
            }
        }
        else if (currentTab == MenuTab.Settings)
        {
            // The graphics list waits for a release. A choice that differs from the stored
            // "graphic" value calls SplashScreen.perform(28), and any release closes the list.
            if (graphicsListOpen)
            {
                if (!GameMain.IsPointerReleased)
                {
                    return;
                }

                int choice = IsTapped(GetGraphicsOptionRect(0)) ? 0 : IsTapped(GetGraphicsOptionRect(1)) ? 1 : -1;
                graphicsListOpen = false;
                if (choice >= 0 && (Storage.LoadInt("graphic") == 1 ? 1 : 0) != choice)
                {
                    GameMain.SplashScreen.perform(28, null);
                }

                ConsumeInput();
                return;
            }

            if (IsTapped(downloadButton) && RemoteContent.IsReady)
            {
                RemoteContent.RequestAll();
                ConsumeInput();
                return;
            }

            // A volume drag takes precedence over every settings button below.
            if (HandleVolumeDrag())
            {
                return;
            }

            // Only the first matching button in this chain reacts to a release.
            if (IsTapped(volumeDownButton))
            {
                AdjustVolume(-10);
            }
            else if (IsTapped(volumeUpButton))
            {
                AdjustVolume(10);
            }
            else if (IsTapped(muteButton))
            {
                VolumeOverlay.ToggleMute();
            }
            else if (IsTapped(avatarButton))
            {
                previewAvatar = AvatarManager.LocalAvatarId;
                previewFrame = AvatarManager.LocalFrameId;
                avatarPickerOpen = true;
                avatarSaveRequested = false;
                SelectAvatarCategory(-1);
            }
            else if (IsTapped(zoomOutButton))
            {
                CameraZoom.SetZoom(CameraZoom.Scale - 0.05f);
            }
            else if (IsTapped(zoomInButton))
            {
                CameraZoom.SetZoom(CameraZoom.Scale + 0.05f);
            }
            else if (IsTapped(zoomResetButton))
            {
                CameraZoom.SetZoom(1f);
            }
            else if (IsTapped(GetSettingRect(0)))
            {
                GameMain.SplashScreen.perform(27, null);
            }
            else if (IsTapped(GetSettingRect(1)))
            {
                graphicsListOpen = true;
            }
            else if (IsTapped(fontButton))
            {
                fontListOpen = true;
            }
            else if (IsTapped(paletteButton))
            {
                paletteListOpen = true;
            }
            else if (IsTapped(GetSettingRect(2)))
            {
                BellOverlay.SetActive(!BellOverlay.IsActive);
            }
            else if (IsTapped(GetSettingRect(3)))
            {
                MatchStatus status = GameBootstrap2.Navigator?.Status;
                // Visibility changes are throttled to one per second once the status reports an
                // expiry. Without that data, SendSimpleToggle is sent instead.
                if (status != null && status.HasExpiry && Time.unscaledTime - lastPowerToggleTime >= 1f)
                {
                    lastPowerToggleTime = Time.unscaledTime;
                    ServerMessenger.GetInstance().SendBoolOption(!status.IsActive);
                }
                else if (status == null || !status.HasExpiry)
                {
                    ServerMessenger.GetInstance().SendSimpleToggle();
                }
            }

            // Settings always consume the input, whether or not a button was hit.
            ConsumeInput();
            return;
        }
        else if (currentTab == MenuTab.Tasks)
        {
            if (IsTapped(new Rect(56f, 459f, 53f, 30f)))
            {
                pageIndex = Math.Max(0, pageIndex - 1);
            }

            if (IsTapped(new Rect(849f, 459f, 53f, 30f)))
            {
                // The next-page limit is recomputed from the current task lines, in the same way
                // as DrawTasks.
                pageIndex = Math.Min(Math.Max(0, (BuildTaskLines().Count - 1) / 6), pageIndex + 1);
            }
        }
        else if (currentTab == MenuTab.Info)
        {
            for (int i = 0; i < 6; ++i)
            {
                if (IsTapped(GetAllocateButtonRect(i)))
                {
                    AllocatePoint(i);
                    ConsumeInput();
                    return;
                }
            }

            if (IsTapped(CleanserButtonRect))
            {
                ConfirmResetPoints();
                ConsumeInput();
                return;
            }
        }
        else if (currentTab == MenuTab.Mail)
        {
            // Switching the chat tab resets the view to the newest messages.
            for (int i = 0; i < 4; ++i)
            {
                if (IsTapped(new Rect(35 + i * 220, 75f, 211f, 35f)))
                {
                    chatChannel = i;
                    chatScroll = 0f;
                    ConsumeInput();
                    return;
                }
            }

            if (chatChannel == 2)
            {
                if (IsTapped(new Rect(666f, 116f, 232f, 34f)))
                {
                    OpenChatInput(3002, string.Empty);
                    ConsumeInput();
                    return;
                }

                for (int i = 0; i < 3 && i < recentPeers.Count; ++i)
                {
                    if (IsTapped(new Rect(47 + i * 145, 145f, 138f, 28f)))
                    {
                        privatePeer = recentPeers[i];
                        chatScroll = 0f;
                        ConsumeInput();
                        return;
                    }
                }
            }

            // The scroll limit is recomputed with the same per-message formula DrawChat uses.
            Rect chat = ChatArea;
            List<ChatMessage> messages = GetVisibleMessages();
            float contentHeight = 0f;
            foreach (ChatMessage message in messages)
            {
                contentHeight += Mathf.Max(44f, InterfaceRenderer.MeasureTextHeight(message.Text, 660f, 17) + 27f);
            }

            float maxScroll = Mathf.Max(0f, contentHeight - chat.height + 10f);
            Vector2 pointer = InterfaceRenderer.VirtualMousePosition;
            if (chat.Contains(pointer) && Input.mouseScrollDelta.y != 0f)
            {
                chatScroll = Mathf.Clamp(chatScroll + Input.mouseScrollDelta.y * 28f, 0f, maxScroll);
            }

            if (chatDragging && GameMain.IsPointerDown)
            {
                // The scroll follows the finger: dragging down by 10 units raises chatScroll by 10
                // and reveals older messages.
                float moved = pointer.y - chatDragLastY;
                chatDragDistance += Mathf.Abs(moved);
                chatScroll = Mathf.Clamp(chatScroll + moved, 0f, maxScroll);
                chatDragLastY = pointer.y;
                GameMain.ClearKeyState();
                return;
            }

            if (chatDragging && GameMain.IsPointerReleased)
            {
                chatDragging = false;
                // A release after more than 6 units of travel ends the drag and is not treated as
                // a tap.
                bool wasDrag = chatDragDistance > 6f;
                ConsumeInput();
                if (wasDrag)
                {
                    return;
                }
            }

            if (GameMain.IsTouched && chat.Contains(pointer))
            {
                chatDragging = true;
                chatDragLastY = pointer.y;
                chatDragDistance = 0f;
                GameMain.IsTouched = false;
            }

            if (IsTapped(new Rect(430f, 440f, 240f, 44f)) || IsTapped(new Rect(680f, 440f, 218f, 44f)))
            {
                // On the private tab with no recipient, both buttons open the peer-name input
                // (3002) instead of the message input (3001).
                OpenChatInput(chatChannel == 2 && string.IsNullOrWhiteSpace(privatePeer) ? 3002 : 3001, string.Empty);
                ConsumeInput();
                return;
            }
        }

        // Unused input is cleared, but touch state is kept while the pointer is down so that drags
        // continue into the next frame.
        GameMain.ClearKeyState();
        if (!GameMain.IsPointerDown)
        {
            GameMain.ResetTouchState();
        }
    }

    /// <summary>
    /// One stored chat line. Target holds the peer for private messages and is null otherwise;
    /// TimeText is the local time when the line was stored.
    /// </summary>
    private sealed class ChatMessage
    {
        public string Sender;
        public string Text;
        public string Target;
        public string TimeText;
        public bool IsOwn;
    }

    /// <summary>
    /// Receives the button codes from OpenChatInput. The trimmed field text is read before the
    /// dialog is cleared; 3001 then sends it, 3002 sets the private peer, and 3003 only closes the
    /// dialog.
    /// </summary>
    private sealed class ChatSendHandler : IActionHandler
    {
        public static readonly ChatSendHandler Instance = new ChatSendHandler();

        public void perform(int code, object data)
        {
            string text = GameMain.CardEntry.PrimaryField.GetText().Trim();
            GameMain.ClearDialog();
            if (code == 3001)
            {
                SendChat(text);
                return;
            }

            if (code == 3002)
            {
                SetPrivatePeer(text);
            }
        }
    }

    /// <summary>
    /// Unpacks the object[] built in OpenItemActions (button, container, slot, item), closes the
    /// scene and runs the action through ExecuteItemAction.
    /// </summary>
    private sealed class ItemActionHandler : IActionHandler
    {
        public void perform(int code, object data)
        {
            object[] args = (object[])data;
            GameMain.Scene.Close();
            ExecuteItemAction(GameMain.Menu, (MenuButton)args[0], (int)args[1], (int)args[2], (Item)args[3]);
        }
    }

    /// <summary>
    /// On confirm, nothing is sent unless the container still has exactly the size recorded in the
    /// dialog, so a dialog opened before another expansion arrived does nothing. Then the pending
    /// size is recorded for ApplyExpansion and SendToggleFlag goes out with the storage flag and
    /// that size.
    /// </summary>
    private sealed class SlotExpandHandler : IActionHandler
    {
        internal const int ConfirmCode = 1;
        internal const int CancelCode = 2;

        internal static readonly SlotExpandHandler Instance = new SlotExpandHandler();

        public void perform(int code, object data)
        {
            GameMain.ClearDialog();
            if (code != ConfirmCode)
            {
                return;
            }

            var target = ((int, int))data;
            if (GetContainerItems(target.Item1)?.Length != target.Item2)
            {
                return;
            }

            bool storage = target.Item1 == 3;
            if (storage)
            {
                pendingStorageExpansion = target.Item2;
            }
            else
            {
                pendingBagExpansion = target.Item2;
            }

            ServerMessenger.GetInstance().SendToggleFlag(storage, target.Item2);
        }
    }

    /// <summary>
    /// Code 3 closes the dialog. The other codes require CanEditPoints. Code 1 checks the typed
    /// amount against the current points and sends SendTypedValue(stat, amount). Code 2 looks for a
    /// cleanser again, uses one, and requests fresh character data. Any other code does nothing.
    /// </summary>
    private sealed class PointAllocHandler : IActionHandler
    {
        public void perform(int code, object data)
        {
            if (code == 3)
            {
                GameMain.ClearDialog();
                return;
            }

            if (!CanEditPoints)
            {
                return;
            }

            if (code == 1)
            {
                // The stat arrives as a boxed int from AllocatePoint's button; any other data
                // gives -1, which is rejected.
                int stat = data is int index ? index : -1;
                int amount;
                int available = GameBootstrap2.Navigator == null ? 0 : GameBootstrap2.Navigator.PotentialPoints;
                if (stat < 0 || stat >= 6)
                {
                    return;
                }

                // Example: with 5 points available, "7", "0" and "abc" all show the range message
                // and leave the dialog open.
                if (!int.TryParse(GameMain.CardEntry.PrimaryField.GetText(), out amount) ||
                    amount < 1 ||
                    amount > available)
                {
                    GameMain.ShowMessage("Số điểm phải từ 1 đến " + available + ".");
                    return;
                }

                GameMain.ClearDialog();
                Toast.ShowStatus();
                ServerMessenger.GetInstance().SendTypedValue((sbyte)stat, amount);
                return;
            }

            if (code != 2)
            {
                return;
            }

            int slot = FindPotionSlot();
            GameMain.ClearDialog();
            if (slot < 0)
            {
                GameMain.ShowMessage("Bạn không có Dung dịch tẩy điểm.");
                return;
            }

            ServerMessenger.GetInstance().SendUseBagItem((sbyte)slot, 1);
            RequestCharacterInfo();
            ServerMessenger.GetInstance().SendSimpleToggle();
            ServerMessenger.GetInstance().SendStateChange(0);
        }
    }

    /// <summary>
    /// Orders buttons by GetActionOrder of their labels. OpenItemActions wraps Compare in a
    /// Comparison delegate once and keeps it in CachedComparison.
    /// </summary>
    [Serializable]
    private sealed class ActionOrderComparer
    {
        public static Comparison<MenuButton> CachedComparison;

        public static readonly ActionOrderComparer Instance = new ActionOrderComparer();

        internal int Compare(MenuButton a, MenuButton b)
        {
            return GetActionOrder(a.Label).CompareTo(GetActionOrder(b.Label));
        }
    }

    /// <summary>
    /// Carries the name so that MatchesName can be passed to RemoveAll as a case-insensitive
    /// predicate.
    /// </summary>
    private sealed class NameMatcher
    {
        public string name;

        internal bool MatchesName(string x)
        {
            return string.Equals(x, name, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Tabs the menu can show. These values are not the ActionMenu page numbers; SwitchTab converts
    /// a tab to its page number separately.
    /// </summary>
    private enum MenuTab
    {
        Menu = 0,
        Equipment = 1,
        Bag = 2,
        Storage = 3,
        Tasks = 4,
        Functions = 5,
        Info = 6,
        Mail = 7,
        Settings = 8
    }
}
