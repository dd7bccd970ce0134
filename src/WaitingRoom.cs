/*
 * Draws and drives a boss-room waiting screen and exchanges its room messages with the server.
 * UpdateWaitingRoom reads pointer and keyboard input each frame, DrawRoomScreen paints the room
 * and whichever overlay is open, and HandleServerPacket applies server replies. All three work on
 * the static fields below, so state set while handling input or a packet is what the next draw
 * shows. EnterRoom and ResetState put that shared state back to its starting values. Map previews
 * come from a bundled asset, the disk cache or the server; server bytes queue in pendingPreviews
 * until ProcessPendingPreview decodes them on the main thread and writes them to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class WaitingRoom
{
    private const string TextureFolder = "res/gui/waiting-room/";
    private static Texture2D referenceAtlas, chromeTexture, backgroundTexture, islandTexture, cloudTexture;
    public static bool IsEnabled = true;
    private static bool menuOpen, mapPickerOpen, itemPickerOpen, pointerDown, pointerDragged, chatDragging, friendListLoaded;
    private static int itemSlotIndex, menuSelection;
    private static float pressX, pressY, chatScroll;
    private static bool chatFocusRequested, chatFocusPending;
    private static BossRoomScreen friendInviteRoom, friendListRoom;
    private static float friendInviteTime, friendListTime;
    private static int friendListRoomKey, friendListMode;
    private static float lastSupportRequest;
    private static GUIStyle nameStyle;
    private static string cacheKey;
    /// <summary>
    /// The map list that background preloading is walking through. UpdatePreviewLoading compares it
    /// by reference with MapManager.MapFiles and restarts from index 0 when a new list object
    /// appears.
    /// </summary>
    private static ObjectList previewMaps;
    /// <summary>
    /// preloadStep counts from 0 to 5 through the fixed room textures, one per UpdatePreviewLoading
    /// call; previewIndex is the next entry of previewMaps to request.
    /// </summary>
    private static int preloadStep, previewIndex;
    private static float nextPreviewTime;
    private static bool inviteOpen, inviteLoaded, inviteSending, inviteEdited;
    private static int inviteRequestId, inviteFrame;
    private static BossRoomScreen inviteRoom;
    private static float inviteTime;
    /// <summary>
    /// Carousel state shared by the map picker and the item picker. Only one picker is open at a
    /// time, and each opener resets these fields. Position is a fractional card index in the map
    /// picker and a fractional page in the item picker.
    /// </summary>
    private static float carouselPosition, carouselVelocity, dragLastX, dragLastTime;
    private static int carouselTarget, pressedIndex;
    private static Vector2 dragStart;
    private static bool dragging, dragMoved;
    private static Item pressedItem;
    /// <summary>
    /// Preview textures keyed by map id, which RequestPreview limits to 0..127. Holds bundled
    /// assets as well as textures decoded from PNG bytes.
    /// </summary>
    private static readonly Dictionary<int, Texture2D> previewTextures = new Dictionary<int, Texture2D>();
    /// <summary>
    /// Raw PNG bytes from HandleServerPacket waiting to be decoded. Every access locks the
    /// dictionary itself.
    /// </summary>
    private static readonly Dictionary<int, byte[]> pendingPreviews = new Dictionary<int, byte[]>();
    /// <summary>
    /// Time of the last server request for each map id, so the same preview is requested at most
    /// once every 15 seconds.
    /// </summary>
    private static readonly Dictionary<int, float> previewRequestTimes = new Dictionary<int, float>();
    private static readonly List<ChatMessage> chatMessages = new List<ChatMessage>();
    /// <summary>
    /// selectedSlot is -1 when no player popup is shown. playerCapacity is clamped to 2..8 by the
    /// server packet. teamSupport is -1 until the server answers; otherwise it is in hundredths of
    /// a percent, so 250 is shown as 2.5.
    /// </summary>
    private static int selectedSlot = -1, selectedPlayerId = -1, currentRoomKey = -1, playerCapacity = 8, teamSupport = -1;
    private static string chatInput = "";
    /// <summary>
    /// friendIds holds the ids from the last accepted friend-list reply. pendingFriendIds holds ids
    /// a request was sent to in this room, which keeps them out of the candidate lists.
    /// </summary>
    private static readonly HashSet<int> friendIds = new HashSet<int>();
    private static readonly HashSet<int> pendingFriendIds = new HashSet<int>();
    private static readonly List<MapInfo> mapChoices = new List<MapInfo>();
    private static readonly List<int> itemChoices = new List<int>();
    private static readonly RoomMenuHandler menuHandler = new RoomMenuHandler();
    /// <summary>
    /// These rectangles are in the screen's virtual layout units; InterfaceRenderer.ToScreenRect
    /// converts them to pixels at draw and hit-test time.
    /// </summary>
    private static readonly Rect menuButtonRect = new Rect(18, 9, 99, 39), exitButtonRect = new Rect(846, 9, 102, 39);
    private static readonly Rect bossAutoButtonRect = new Rect(734, 9, 102, 39);
    private static readonly Rect titleRect = new Rect(340, 18, 278, 72);
    private static readonly Rect mapCardRect = new Rect(399, 136, 163, 170);
    private static readonly Rect mapPreviewRect = new Rect(409, 147, 143, 90);
    private static readonly Rect betRect = new Rect(411, 270, 139, 25);
    private static readonly Rect chatPanelRect = new Rect(242, 414, 476, 120);
    private static readonly Rect chatLogRect = new Rect(263, 445, 438, 49);
    internal static readonly Rect ReadyButtonRect = new Rect(780, 478, 170, 56);
    /// <summary>
    /// Ids whose textures LoadPreview created from bytes. Only these are destroyed when the cache
    /// key changes; bundled preview assets are left alone.
    /// </summary>
    private static readonly HashSet<int> cachedPreviewIds = new HashSet<int>();
    private static int focusedField = -1;
    /// <summary>
    /// Texts of the four invite inputs, laid out two per row: 0 and 1 are the minimum and maximum
    /// level, 2 and 3 the minimum and maximum HP.
    /// </summary>
    private static string[] inviteFields = { "0", "0", "0", "0" };
    private static string inviteNote = "", inviteStatus = "";
    private static readonly Rect mapPickerRect = new Rect(85, 105, 790, 340), mapCarouselRect = new Rect(104, 159, 752, 220), mapPickerCloseRect = new Rect(828, 118, 32, 30);
    private static readonly Rect itemPickerRect = new Rect(130, 100, 700, 350), itemGridRect = new Rect(156, 155, 648, 220), itemPickerCloseRect = new Rect(782, 112, 32, 30);
    private static readonly Rect removeItemRect = new Rect(382, 398, 196, 34);
    /// <summary>
    /// Item slot rectangles are defined by WaitingRoomSkin; indices 0..4 are the five room item
    /// slots.
    /// </summary>
    public static Rect GetSlotRect(int a) =>
        WaitingRoomSkin.GetItemRect(a);
    /// <summary>
    /// x is the right edge of the rightmost of the five item slots plus a 12-unit gap; y is the
    /// ready button's left edge minus 12.
    /// </summary>
    internal static Vector2 PanelExtent { get { float a = 0; for (int b = 0; b < 5; b++) { a = Mathf.Max(a, GetSlotRect(b).xMax); } return new Vector2(a + 12, ReadyButtonRect.xMin - 12); } }
    /// <summary>
    /// Seat centres for slots 0..7. Even slots sit on the left at x 145 or 305, odd slots mirror
    /// them on the right at 815 or 650. Slots 0, 1, 4 and 5 are on the upper row (y 212) and the
    /// rest on the lower row (y 368). An index outside 0..7 throws.
    /// </summary>
    public static Vector2 GetSlotPosition(int a) { return new Vector2(new[] { 145, 815, 305, 650, 305, 650, 145, 815 }[a], a == 0 || a == 1 || a == 4 || a == 5 ? 212 : 368); }
    /// <summary>
    /// A seat counts as empty when the players array is missing, the index is out of range, the
    /// entry is null or its Id is negative.
    /// </summary>
    private static Player GetSlotPlayer(int a) =>
        PlayerManager.Players == null || a < 0 || a >= PlayerManager.Players.Length || PlayerManager.Players[a] == null || PlayerManager.Players[a].Id < 0 ? null : PlayerManager.Players[a];
    /// <summary>
    /// 29 by 29 hit box centred on the seat, used to pick an empty seat.
    /// </summary>
    private static Rect GetSeatRect(int a) { Vector2 c = GetSlotPosition(a); return new Rect(c.x - 14.5f, c.y - 14.5f, 29, 29); }
    /// <summary>
    /// Badge row under a seat: b shifts the badge 26 units per step, so -1 is the trade badge, 0
    /// the ready badge and 1 the kick badge. The seat's y is taken to pixels, passed through
    /// MapTheme.ApplyBossInset, then turned back into layout units so badges follow the inset
    /// characters.
    /// </summary>
    private static Rect GetBadgeRect(int a, int b) { Vector2 c = GetSlotPosition(a); float y = (MapTheme.ApplyBossInset(InterfaceRenderer.GuiOffsetY + c.y * InterfaceRenderer.GuiScale, InterfaceRenderer.GuiScale) - InterfaceRenderer.GuiOffsetY) / InterfaceRenderer.GuiScale; return new Rect(c.x - 11 + b * 26, y + 3, 22, 22); }
    private static Rect GetReadyBadgeRect(int a) => GetBadgeRect(a, 0);
    private static Rect GetTradeBadgeRect(int a) => GetBadgeRect(a, -1);
    /// <summary>
    /// The 190-wide popup is centred above the seat, with x clamped to 8..762 so it stays between 8
    /// and 952. For seat 0 at x 145 the left edge is 50.
    /// </summary>
    private static Rect GetPlayerPopupRect(int a) { Vector2 c = GetSlotPosition(a); return new Rect(Mathf.Clamp(c.x - 95, 8, 762), c.y - 129, 190, 82); }
    private static Rect GetPopupAddFriendRect(Rect a) => new Rect(a.xMax - 36, a.y + 7, 29, 26);
    private static bool IsOtherPlayer(Player a) => a != null && GameBootstrap2.Navigator != null && a.Id != GameBootstrap2.Navigator.Id;
    /// <summary>
    /// The popup needs the seat still to hold the same player id that was selected and that player
    /// not to be the local one. If someone else takes the seat, the popup disappears without
    /// clearing selectedSlot.
    /// </summary>
    private static Player GetSelectedPlayer() { Player a = GetSlotPlayer(selectedSlot); return !IsOtherPlayer(a) || a.Id != selectedPlayerId ? null : a; }
    /// <summary>
    /// a is a screen-space point. The popup closes unless the point is inside it or on the selected
    /// seat's trade badge, so a click on the badge that opened it does not close it.
    /// </summary>
    internal static void HandleOutsideClick(Vector2 a)
    {
        if (selectedSlot < 0) { return; }
        InterfaceRenderer.UpdateScale(1); if (InterfaceRenderer.ToScreenRect(GetPlayerPopupRect(selectedSlot)).Contains(a) || InterfaceRenderer.ToScreenRect(GetTradeBadgeRect(selectedSlot)).Contains(a)) { return; }
        selectedSlot = -1;
    }
    /// <summary>
    /// The name label's width comes from measuring the name in the current UI font at pixel size.
    /// The measurement is divided back into layout units, padded by 6 and clamped to 36..110. Its y
    /// sits above the inset seat position, raised by GetNameOffset times the map's scale factor.
    /// The shared GUIStyle is created once and its font size is refreshed on every call.
    /// </summary>
    private static Rect GetNameRect(int a, Player b) { Vector2 c = GetSlotPosition(a); float y = (MapTheme.ApplyBossInset(InterfaceRenderer.GuiOffsetY + c.y * InterfaceRenderer.GuiScale, InterfaceRenderer.GuiScale) - InterfaceRenderer.GuiOffsetY) / InterfaceRenderer.GuiScale + (1 + GetNameOffset(b)) * MapTheme.GetScaleFactor(); if (nameStyle == null) { nameStyle = new GUIStyle(); } nameStyle.font = FontManager.GetUiFont(false); nameStyle.fontSize = Mathf.Max(10, Mathf.RoundToInt(17 * Mathf.Max(.01f, InterfaceRenderer.GuiScale * GuiPainter.uiScale))); float w = Mathf.Clamp(nameStyle.CalcSize(new GUIContent(b.NameText ?? "")).x / Mathf.Max(.01f, InterfaceRenderer.GuiScale * GuiPainter.uiScale) + 6, 36, 110); return new Rect(c.x - w * .5f, y - 29, w, 25); }
    private static Rect GetKickBadgeRect(int a) { return GetBadgeRect(a, 1); }
    private static bool IsOwner(BossRoomScreen a) { return a.IsLocalOwner; }
    public static bool IsAnyPanelOpen => menuOpen || mapPickerOpen || itemPickerOpen || inviteOpen;
    public static int ChatMessageCount => chatMessages.Count;
    public static int PlayerCapacity => playerCapacity;

    /// <summary>
    /// Clears per-room UI state when leaving. friendIds, teamSupport and the invite fields are left
    /// as they are; EnterRoom resets the first two and OpenInvite the last.
    /// </summary>
    public static void ResetState()
    {
        inviteOpen = false; inviteRoom = null; chatMessages.Clear(); chatScroll = 0; currentRoomKey = -1;
        selectedSlot = -1; chatDragging = itemPickerOpen = mapPickerOpen = menuOpen = false; friendInviteRoom = null; friendListRoom = null; friendListMode = 0;
        pendingFriendIds.Clear(); chatInput = ""; chatFocusRequested = chatFocusPending = false;
    }
    /// <summary>
    /// Prepares for a newly shown room and immediately sends room actions 10 and 2, a state change
    /// and a preview request for the current map. The room key packs the two room numbers, so room
    /// 3-7 becomes 3*256+7 = 775.
    /// </summary>
    public static void EnterRoom(BossRoomScreen a)
    {
        inviteOpen = false; inviteRoom = null; teamSupport = -1; lastSupportRequest = Time.realtimeSinceStartup; SendRoomAction(10); friendInviteRoom = null;
        int id = a.WinCount * 256 + a.LossCount; chatMessages.Clear(); chatScroll = 0; currentRoomKey = id; selectedSlot = -1; friendListRoom = null; friendListMode = 0; friendIds.Clear(); pendingFriendIds.Clear();
        chatFocusPending = chatFocusRequested = chatDragging = pointerDown = itemPickerOpen = mapPickerOpen = menuOpen = false; chatInput = ""; playerCapacity = 8;
        SendRoomAction(2); ServerMessenger.GetInstance().SendStateChange(0); RequestPreview(BossRoomScreen.MapIndex);
    }
    /// <summary>
    /// Sends a room packet: header sbyte -128, then the action code as a sbyte, then b as an int
    /// when b is not negative. For action 1 a third int is also written, and since c defaults to -1
    /// the value -1 goes out when no inventory index is given. Action 4 is sent only from the boss
    /// room screen; it records the room and time that HandleServerPacket's reply of type 4 is
    /// checked against. Flush runs in finally so the message is released even if sending throws.
    /// </summary>
    public static void SendRoomAction(int a, int b = -1, int c = -1)
    {
        if (a == 4) { if (GameMain.BossRoom == null || GameMain.CurrentScreen != GameMain.BossRoom) { return; } friendInviteRoom = GameMain.BossRoom; friendInviteTime = Time.realtimeSinceStartup; }
        ColorBlock message = new ColorBlock((sbyte)-128);
        try { message.GetWriter().WriteSByteValue(a); if (b >= 0) { message.GetWriter().WriteInt(b); } if (c >= -1 && a == 1) { message.GetWriter().WriteInt(c); } ServerMessenger.GetInstance().Link.SendMessage(message); }
        finally { message.Flush(); }
    }
    /// <summary>
    /// When AppState's pvu value changes, every preview decoded from bytes is destroyed and pending
    /// bytes are dropped, because the disk cache folder is named after that value. The request
    /// throttle and the preload walk are reset on every call, so previews are requested again from
    /// the start.
    /// </summary>
    internal static void RefreshServerCache()
    {
        string a = AppState.GetInstance().pvu;
        if (cacheKey != a) {
            foreach (int id in cachedPreviewIds) { if (previewTextures.TryGetValue(id, out Texture2D t)) { UnityEngine.Object.Destroy(t); } previewTextures.Remove(id); }
            cachedPreviewIds.Clear(); lock (pendingPreviews) { pendingPreviews.Clear(); } cacheKey = a;
        }
        previewRequestTimes.Clear(); ResetPreviewQueue(); nextPreviewTime = 0;
    }
    internal static void ResetPreviewQueue()
    {
        previewMaps = null; previewIndex = 0;
    }
    /// <summary>
    /// Does at most one unit of work per call, in this order: decode one pending preview, load the
    /// next fixed texture, let MapTheme load its next asset, then request one map preview. Nothing
    /// runs until a cache key exists and AppState's pvt flag is set.
    /// </summary>
    internal static void UpdatePreviewLoading()
    {
        if (!IsEnabled || cacheKey == null || !AppState.GetInstance().pvt) { return; }
        if (ProcessPendingPreview()) { return; }
        switch (preloadStep) {
            case 0: if (backgroundTexture == null) { backgroundTexture = UiTextures.LoadTexture(TextureFolder + "background"); } break;
            case 1: if (islandTexture == null) { islandTexture = UiTextures.LoadTexture(TextureFolder + "island"); } break;
            case 2: if (referenceAtlas == null) { referenceAtlas = UiTextures.LoadTexture(TextureFolder + "reference-atlas"); } break;
            case 3: if (chromeTexture == null) { chromeTexture = UiTextures.LoadTexture(TextureFolder + "chrome"); } break;
            case 4: if (cloudTexture == null) { cloudTexture = UiTextures.LoadTexture("res/gui/equipment/cloud-pixel"); } break;
        }
        // Steps 0..4 each load one texture; step 5 has no case, so from then on the code falls
        // through to MapTheme and the preview walk.
        if (preloadStep < 5) { preloadStep++; return; }
        if (MapTheme.TryLoadNext()) { return; }
        if (previewMaps != MapManager.MapFiles) { previewMaps = MapManager.MapFiles; previewIndex = 0; }
        if (previewMaps == null || previewIndex >= previewMaps.GetCount() || Time.realtimeSinceStartup < nextPreviewTime) { return; }
        // previewIndex moves on even when RequestPreview returns false, so maps already bundled or
        // cached are skipped at once. The 0.12 second pause starts only after a real server
        // request, which spaces those requests out.
        if (previewMaps.GetAt(previewIndex++) is MapInfo b && RequestPreview(b.MapId)) { nextPreviewTime = Time.realtimeSinceStartup + .12f; }
    }
    /// <summary>
    /// The cache folder name includes cacheKey, so previews stored under one key are never read
    /// under another.
    /// </summary>
    private static string GetPreviewCachePath(int a) => System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "room-preview-v1-" + cacheKey, a + ".png");
    /// <summary>
    /// Returns true only when a request went to the server. Checks run in order: id within 0..127,
    /// texture already loaded, a request made in the last 15 seconds, a bundled asset, then a disk
    /// file that is non-empty, at most 60000 bytes, younger than 7 days and a valid PNG. An IO or
    /// permission error while reading the disk file falls through to the server request.
    /// </summary>
    private static bool RequestPreview(int a)
    {
        if (a < 0 || a > 127 || previewTextures.ContainsKey(a)) { return false; }
        float now = Time.realtimeSinceStartup;
        if (previewRequestTimes.TryGetValue(a, out float r) && now - r < 15) { return false; }
        Texture2D atlas = AssetLoader.Load<Texture2D>("res/gui/map-previews/" + a);
        if (atlas != null) { previewTextures[a] = atlas; return false; }
        if (cacheKey != null) {
            try {
                FileInfo f = new FileInfo(GetPreviewCachePath(a));
                if (f.Exists && f.Length > 0 && f.Length <= 60000 && DateTime.UtcNow - f.LastWriteTimeUtc < TimeSpan.FromDays(7) && LoadPreview(a, File.ReadAllBytes(f.FullName))) { return false; }
            }
            catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
        previewRequestTimes[a] = now; SendRoomAction(0, a); return true;
    }
    /// <summary>
    /// Checks the eight-byte PNG signature, then the IHDR chunk type at bytes 12..15. Width and
    /// height are read as big-endian values at bytes 16..19 and 20..23; bytes 0,0,1,64 give 256+64
    /// = 320. Data shorter than 33 bytes or longer than 60000 is rejected before any index is read,
    /// and only images up to 320 by 180 pass.
    /// </summary>
    internal static bool IsValidPng(byte[] a)
    {
        if (a == null || a.Length < 33 || a.Length > 60000 || a[0] != 137 || a[1] != 80 || a[2] != 78 || a[3] != 71 || a[4] != 13 || a[5] != 10 || a[6] != 26 || a[7] != 10 || a[12] != 73 || a[13] != 72 || a[14] != 68 || a[15] != 82) { return false; }
        uint width = (uint)a[16] << 24 | (uint)a[17] << 16 | (uint)a[18] << 8 | a[19];
        uint height = (uint)a[20] << 24 | (uint)a[21] << 16 | (uint)a[22] << 8 | a[23];
        return width > 0 && width <= 320 && height > 0 && height <= 180;
    }

    /// <summary>
    /// The 2 by 2 texture is a placeholder that LoadImage resizes. The decoded size is checked
    /// again because the header is only a claim. LoadImage's last argument makes the pixels
    /// non-readable after upload; a failed decode destroys the texture so it does not leak.
    /// </summary>
    private static bool LoadPreview(int a, byte[] d)
    {
        if (!IsValidPng(d)) { return false; }
        Texture2D t = new Texture2D(2, 2, TextureFormat.RGB24, false);
        if (!ImageConversion.LoadImage(t, d, true) || t.width > 320 || t.height > 180) { UnityEngine.Object.Destroy(t); return false; }
        t.wrapMode = TextureWrapMode.Clamp;
        previewTextures[a] = t; cachedPreviewIds.Add(a); return true;
    }
    /// <summary>
    /// The first byte picks the packet type. Each branch reads only its own fields and returns, and
    /// an unknown type is ignored.
    /// </summary>
    public static void HandleServerPacket(ByteReader a)
    {
        int t = a.ReadByte();
        if (t == 0) {
            int id = a.ReadInt(), len = a.ReadInt();
            // The claimed length must fit both the 60000-byte cap and the bytes actually left in
            // the reader, so a large claim is dropped before the array is allocated.
            if (id < 0 || id > 127 || len < 0 || len > 60000 || len > a.Remaining()) { return; }
            byte[] b = new byte[len];
            // Bytes are read one at a time as signed values and cast back to byte, so -1 becomes
            // 255.
            for (int i = 0; i < len; i++) { b[i] = (byte)a.ReadSByteAlias(); }
            // Only queued here; decoding and disk writes happen later in ProcessPendingPreview. A
            // second packet for the same id replaces bytes that were not yet processed.
            lock (pendingPreviews) { pendingPreviews[id] = b; }
            return;
        }
        // The capacity is clamped to 2..8, so 12 becomes 8 and 0 becomes 2. It limits which empty
        // seats can be clicked.
        if (t == 2) { playerCapacity = Mathf.Clamp(a.ReadByte(), 2, 8); return; }
        if (t == 10) {
            int x = a.ReadSByteAlias(), z = a.ReadSByteAlias(), w = a.ReadInt();
            BossRoomScreen current = GameMain.BossRoom;
            // The support value is applied only if the reply names the room currently on screen,
            // and is clamped to 0..1500, which shows as at most 15%.
            if (current != null && GameMain.CurrentScreen == current && current.WinCount == x && current.LossCount == z) { teamSupport = Mathf.Clamp(w, 0, 1500); }
            return;
        }
        if (t == 4) {
            // The reply counts only within 15 seconds of the action 4 request and while the same
            // room is still on screen. friendInviteRoom is cleared either way, so any later
            // duplicate reply is dropped.
            bool expired = friendInviteRoom == null || GameMain.CurrentScreen != friendInviteRoom || GameMain.BossRoom != friendInviteRoom || Time.realtimeSinceStartup - friendInviteTime >= 15;
            friendInviteRoom = null; if (expired) { return; }
            ObjectList menu = new ObjectList(); int count = a.ReadByte();
            // Each entry is an int id and a name; its button carries code 5, which RoomMenuHandler
            // sends back as room action 5 with that id.
            for (int i = 0; i < count; i++) { int id = a.ReadInt(); string name = a.ReadText(); menu.Add(new MenuButton(name, menuHandler, 5, id)); }
            if (count == 0) { GameMain.ShowMessage("Chưa có bạn bè đang ở sảnh."); return; }
            menu.Add(new MenuButton("Đóng", menuHandler, 0, null)); GameMain.Scene.Initialize(menu, 0); return;
        }
        if (t == 12) {
            int x = a.ReadInt(), z = a.ReadInt(); string[] v = { a.ReadInt().ToString(), a.ReadInt().ToString(), a.ReadInt().ToString(), a.ReadInt().ToString() }; string note = a.ReadText();
            // Invite requirements from the server fill the panel only if it is still open for the
            // same room. They are ignored while a send is in progress or after the user has edited
            // a field, so typed values are not overwritten.
            if (inviteOpen && inviteRoom != null && GameMain.CurrentScreen == inviteRoom && GameMain.BossRoom == inviteRoom && inviteRoom.WinCount == x && inviteRoom.LossCount == z) {
                if (inviteSending || inviteEdited) { return; }
                // An all-zero reply with an empty note is replaced by the same defaults OpenInvite
                // sets.
                if (v[0] == "0" && v[1] == "0" && v[2] == "0" && v[3] == "0" && note.Length == 0) { v = new[] { "1", "99", "2000", "0" }; }
                inviteFields = v; inviteNote = note; inviteLoaded = true;
            }
            return;
        }
        if (t == 14) {
            int requestId = a.ReadInt(), x = a.ReadInt(), z = a.ReadInt(), accepted = a.ReadByte(); string message = a.ReadText();
            // The send result must carry the request id of the latest SendInvite and the current
            // room. Replies to older sends are ignored. An accepted value of 1 also closes the
            // panel and drops keyboard focus.
            if (inviteOpen && inviteSending && requestId == inviteRequestId && inviteRoom != null && GameMain.CurrentScreen == inviteRoom && GameMain.BossRoom == inviteRoom && inviteRoom.WinCount == x && inviteRoom.LossCount == z) {
                inviteSending = false; inviteStatus = message; if (accepted == 1) { inviteOpen = false; focusedField = -1; GUI.FocusControl(null); }
            }
            return;
        }
        if (t == 8) { BellOverlay.ReceiveBell(a); return; }
        // An invitation from another player becomes a confirm dialog; its join button carries code
        // 6 and the two room numbers for RoomMenuHandler.
        if (t == 6) { string invitor = a.ReadText(); int x = a.ReadInt(), z = a.ReadInt(); GameMain.ShowConfirm(invitor + " mời bạn vào Phòng " + x + "-" + z + ".", new MenuButton("Vào phòng", menuHandler, 6, new[] { x, z }), new MenuButton("Đóng", menuHandler, 0, null)); return; }
    }

    /// <summary>
    /// a is the sender id; a negative id marks a system notice. A non-negative id that matches no
    /// loaded player is dropped. Messages are ignored outside the boss room screen or when the text
    /// is blank.
    /// </summary>
    public static void PostChatMessage(int a, string b)
    {
        if (GameMain.BossRoom == null || GameMain.CurrentScreen != GameMain.BossRoom || string.IsNullOrWhiteSpace(b)) { return; }
        Player sender = null; if (PlayerManager.Players != null) { foreach (Player c in PlayerManager.Players) { if (c != null && c.Id == a) { sender = c; break; } } }
        if (a >= 0 && sender == null) { return; }
        if (sender != null) { ChatPanel.ReceiveWhisper(sender.NameText, b); } else if (ChatPanel.IsChatEnabled) { ChatPanel.AddEntry(5, "Thông báo", b, null, false); }
        // Only the last 15 messages are kept; each bubble shows for 5 seconds, and scrolling
        // returns to 0 so the new message is visible.
        chatMessages.Add(new ChatMessage { SenderId = a, SenderName = sender != null ? sender.NameText : "Thông báo", MessageText = b, ExpiresAt = Time.realtimeSinceStartup + 5 }); if (chatMessages.Count > 15) { chatMessages.RemoveAt(0); } chatScroll = 0;
    }
    /// <summary>
    /// Loads synchronously any fixed texture that preloading has not reached yet, so the first
    /// frame of the room can draw even before UpdatePreviewLoading has run. One pending preview is
    /// also decoded.
    /// </summary>
    private static void LoadTextures() { if (referenceAtlas == null) { referenceAtlas = UiTextures.LoadTexture(TextureFolder + "reference-atlas"); } if (chromeTexture == null) { chromeTexture = UiTextures.LoadTexture(TextureFolder + "chrome"); } if (backgroundTexture == null) { backgroundTexture = UiTextures.LoadTexture(TextureFolder + "background"); } if (islandTexture == null) { islandTexture = UiTextures.LoadTexture(TextureFolder + "island"); } if (cloudTexture == null) { cloudTexture = UiTextures.LoadTexture("res/gui/equipment/cloud-pixel"); } ProcessPendingPreview(); }
    /// <summary>
    /// Takes one queued entry, the first the dictionary enumerates, inside the lock and decodes it
    /// outside the lock. Returns true whenever an entry was taken, even if decoding failed, so
    /// UpdatePreviewLoading counts that call as its work. Bytes are written to disk only after a
    /// successful decode while a cache key exists; a write error is ignored.
    /// </summary>
    private static bool ProcessPendingPreview()
    {
        KeyValuePair<int, byte[]> p = default;
        lock (pendingPreviews) { if (pendingPreviews.Count == 0) { return false; } foreach (KeyValuePair<int, byte[]> v in pendingPreviews) { p = v; break; } pendingPreviews.Remove(p.Key); }
        if (previewTextures.ContainsKey(p.Key) || !LoadPreview(p.Key, p.Value) || cacheKey == null) { return true; }
        try { string f = GetPreviewCachePath(p.Key); Directory.CreateDirectory(Path.GetDirectoryName(f)); File.WriteAllBytes(f, p.Value); }
        catch (IOException) { } catch (UnauthorizedAccessException) { }
        return true;
    }
    private static void DrawFrameButton(string t, Rect r) { ButtonSkin.DrawFrame(InterfaceRenderer.ToScreenRect(r)); InterfaceRenderer.DrawLabel(t, new Rect(r.x + 10, r.y + 3, r.width - 20, r.height - 6), 15, true, TextAnchor.MiddleCenter); }
    /// <summary>
    /// u is a source rectangle in the 1672 by 941 reference atlas and is matched by its x
    /// coordinate. Some values draw generic buttons instead, some are remapped to rectangles in the
    /// 1536 by 1024 chrome texture, and the rest are sampled from the reference atlas.
    /// </summary>
    private static void DrawSprite(Rect r, Rect u)
    {
        Rect rr = InterfaceRenderer.ToScreenRect(r);
        if (u.x == 30) { ButtonSkin.DrawFrame(rr); InterfaceRenderer.DrawLabel("Menu", new Rect(r.x + 12, r.y + 3, r.width - 24, r.height - 6), 17, true, TextAnchor.MiddleCenter); return; }
        if (u.x == 1473) { DrawFrameButton("", r); return; }
        if (u.x == 1269) { WaitingRoomSkin.TryDrawButton("", rr); return; }
        if (u.x == 703) { WaitingRoomSkin.TryDrawButton("", rr); return; }
        // When WaitingRoomSkin reports that it handles this source and target, nothing more is
        // drawn here.
        if (WaitingRoomSkin.IsSpecialSlot(u, r)) { return; }
        Rect v = new Rect();
        bool mapped = true;
        if (u.x == 594) { v = new Rect(48, 0, 600, 164); }
        else if (u.x == 703) { v = new Rect(605, 157, 408, 190); }
        else if (u.x == 461) { v = new Rect(1183, 509, 196, 226); }
        else if (u.x == 291) { v = new Rect(1209, 347, 157, 155); }
        else if (u.x == 1195) { v = new Rect(716, 350, 151, 152); }
        else if (u.x == 553) { v = new Rect(239, 348, 151, 153); }
        else if (u.x == 178) { v = new Rect(250, 551, 127, 119); }
        else if (u.x == 783) { v = new Rect(722, 539, 145, 151); }
        else if (u.x == 1142) { v = new Rect(1258, 740, 142, 118); }
        else { mapped = false; }
        if (mapped && chromeTexture != null) { DrawChrome(r, v); return; }
        if (referenceAtlas == null) { return; }
        // Texture coordinates start at the bottom, so y is flipped: a source at (54,102,39,38)
        // samples from x 54/1672 ≈ 0.032 and y 1-140/941 ≈ 0.851.
        UnityEngine.GUI.DrawTextureWithTexCoords(rr, referenceAtlas, new Rect(u.x / 1672, 1 - u.yMax / 941, u.width / 1672, u.height / 941));
    }
    private static void DrawChrome(Rect a, Rect b)
    {
        DrawChromeScreen(InterfaceRenderer.ToScreenRect(a), b);
    }
    private static void DrawChromeScreen(Rect a, Rect b)
    {
        // Chrome sources are inset by half a texel on every side so bilinear sampling does not
        // take in neighbouring atlas pixels at the piece's edges.
        if (chromeTexture != null) { UnityEngine.GUI.DrawTextureWithTexCoords(a, chromeTexture, new Rect((b.x + .5f) / 1536, 1 - (b.yMax - .5f) / 1024, (b.width - 1) / 1536, (b.height - 1) / 1024)); }
    }
    /// <summary>
    /// Draws r from source s in the reference atlas, split into nine pieces. c and e are the source
    /// corner width and height, f the target corner size. WaitingRoomSkin gets the first chance.
    /// Two sources draw a whole chrome image, and other sources use one of three fixed chrome
    /// regions with 16 or 24 pixel corners. Only when the chrome texture is missing does the
    /// reference atlas nine-slice run.
    /// </summary>
    private static void DrawNineSlice(Rect r, Rect s, float c = 18, float e = 15, float f = 9)
    {
        if (WaitingRoomSkin.TryDrawSlot(InterfaceRenderer.ToScreenRect(r), s)) { return; }
        if (s.x == 594) { DrawChrome(r, new Rect(48, 0, 600, 164)); return; }
        if (s.x == 150) { DrawChrome(r, new Rect(1070, 201, 415, 106)); return; }
        if (chromeTexture != null) {
            Rect u = s.x == 120 ? new Rect(728, 850, 158, 155) : s.x == 466 ? new Rect(681, 747, 491, 86) : new Rect(93, 169, 446, 155);
            // The corner size is capped at half the shorter side so opposite corners never
            // overlap: f 9 on a 10-unit-high rect becomes 5.
            float ca = s.x == 120 ? 16 : 24; f = Mathf.Min(f, Mathf.Min(r.width, r.height) / 2);
            // Piece edges are computed in pixels and rounded to whole pixels, so adjacent pieces
            // share edges and no gaps or seams appear.
            Rect q = InterfaceRenderer.ToScreenRect(r); float lr = f * InterfaceRenderer.GuiScale * GuiPainter.uiScale; float[] xe = { Mathf.Round(q.x), Mathf.Round(q.x + lr), Mathf.Round(q.xMax - lr), Mathf.Round(q.xMax) }, ye = { Mathf.Round(q.y), Mathf.Round(q.y + lr), Mathf.Round(q.yMax - lr), Mathf.Round(q.yMax) };
            float[] ue = { u.x, u.x + ca, u.xMax - ca, u.xMax }, ve = { u.y, u.y + ca, u.yMax - ca, u.yMax };
            for (int j = 0; j < 3; j++) {
                for (int i = 0; i < 3; i++) { DrawChromeScreen(Rect.MinMaxRect(xe[i], ye[j], xe[i + 1], ye[j + 1]), Rect.MinMaxRect(ue[i], ve[j], ue[i + 1], ve[j + 1])); }
            }
            return;
        }
        float[] x = { r.x, r.x + f, r.xMax - f, r.xMax }, y = { r.y, r.y + f, r.yMax - f, r.yMax };
        float[] a = { s.x, s.x + c, s.xMax - c, s.xMax }, b = { s.y, s.y + e, s.yMax - e, s.yMax };
        // The centre piece always uses the small fixed (750,752,12,8) patch stretched to fill,
        // instead of the middle of s.
        for (int j = 0; j < 3; j++) { for (int i = 0; i < 3; i++) { DrawSprite(Rect.MinMaxRect(x[i], y[j], x[i + 1], y[j + 1]), i == 1 && j == 1 ? new Rect(750, 752, 12, 8) : Rect.MinMaxRect(a[i], b[j], a[i + 1], b[j + 1])); } }
    }
    private static void DrawPanel(Rect r) { DrawNineSlice(r, new Rect(423, 719, 829, 213), 24, 25, 12); }
    private static void DrawText(string t, Rect r, int z = 18) { if (WaitingRoomSkin.TryDrawLabel(t, InterfaceRenderer.ToScreenRect(r), r, z)) { return; } InterfaceRenderer.DrawLabel(t, r, z, true, TextAnchor.MiddleCenter); }
    private static void DrawButton(string t, Rect r) { if (WaitingRoomSkin.TryDrawButton(t, InterfaceRenderer.ToScreenRect(r))) { return; } DrawNineSlice(r, new Rect(150, 386, 201, 47), 37, 11, 10); DrawText(t, r, 17); }
    /// <summary>
    /// Called every frame; RequestPreview's loaded check and 15 second throttle keep this cheap.
    /// Until a texture exists, an empty label fills the area.
    /// </summary>
    private static void DrawMapPreview(int a, Rect r) { RequestPreview(a); if (previewTextures.TryGetValue(a, out Texture2D t)) { UnityEngine.GUI.DrawTexture(InterfaceRenderer.ToScreenRect(r), t, ScaleMode.ScaleToFit); return; } DrawText("", r, 14); }
    /// <summary>
    /// Decodes one queued preview first, so screens that do not run UpdatePreviewLoading still pick
    /// up server previews.
    /// </summary>
    public static void DrawCachedMapPreview(int a, Rect r) { ProcessPendingPreview(); DrawMapPreview(a, r); }

    /// <summary>
    /// Draw order sets the stacking: background, clouds, title, buttons, seats, map card, bet, item
    /// slots, chat, ready button, bubbles and popup, then the menu, pickers and invite panel on
    /// top. It also sends the support request every 3 seconds while the room is drawn.
    /// </summary>
    public static void DrawRoomScreen(BossRoomScreen a, GuiPainter c)
    {
        InterfaceRenderer.BeginFrame(c); LoadTextures(); MapTheme.SelectBoss(MapManager.FindMapFileById(BossRoomScreen.MapIndex));
        VolumeOverlay.SetAnchor(InterfaceRenderer.ToScreenRect(new Rect(127, 9, 40, 39)), 0);
        if (backgroundTexture != null) { MapTheme.DrawBackground(new Rect(0, 0, GameMain.ScreenWidth * GuiPainter.uiScale, GameMain.ScreenHeight * GuiPainter.uiScale), backgroundTexture, ScaleMode.ScaleAndCrop); }
        if (MapTheme.GetPlainTexture(cloudTexture) != null) {
            for (int index = 0; index < 3; index++) {
                // CloudPhase times 1400 minus 340 places each 330-wide cloud between x -340 and
                // 1060, so it moves from fully off the left edge to past the right of the layout.
                float x = SkyRenderer.CloudPhase(Time.realtimeSinceStartup, index) * 1400 - 340;
                // GUI.color is saved and restored around each cloud so the 0.23 alpha does not
                // affect later drawing.
                Color before = UnityEngine.GUI.color; UnityEngine.GUI.color = new Color(1, 1, 1, .23f);
                UnityEngine.GUI.DrawTexture(InterfaceRenderer.ToScreenRect(new Rect(x, 90 + index * 105, 330, 110)), cloudTexture, ScaleMode.ScaleToFit);
                UnityEngine.GUI.color = before;
            }
        }
        DrawNineSlice(titleRect, new Rect(594, 32, 482, 126), 91, 28, 32); DrawText("Phòng " + a.WinCount + "-" + a.LossCount, titleRect, 35);
        if (Time.realtimeSinceStartup - lastSupportRequest >= 3) { lastSupportRequest = Time.realtimeSinceStartup; SendRoomAction(10); }
        // teamSupport is in hundredths of a percent: 1500 is shown as 15 and 250 as 2.5.
        if (teamSupport >= 0) { DrawText("Hỗ trợ đội: +" + (teamSupport / 100f).ToString("0.##") + "% HP / sát thương", new Rect(300, 94, 360, 22), 13); }
        DrawSprite(menuButtonRect, new Rect(30, 16, 172, 67)); DrawSprite(exitButtonRect, new Rect(1473, 16, 179, 68));
        if (BossAutoController.IsBossMode) { DrawFrameButton("", bossAutoButtonRect); }
        for (int i = 0; i < 8; i++) { DrawSlot(a, c, i); }
        DrawNineSlice(mapCardRect, new Rect(693, 236, 285, 295), 20, 22, 10);
        DrawMapPreview(BossRoomScreen.MapIndex, WaitingRoomSkin.NormalizeRect(mapPreviewRect));
        MapInfo map = MapManager.FindMapFileById(BossRoomScreen.MapIndex);
        DrawText(map == null ? "Ngẫu nhiên" : map.MapName, new Rect(407, 241, 148, 27), 22);
        DrawNineSlice(betRect, new Rect(715, 471, 246, 46), 18, 12, 7);
        DrawSprite(new Rect(449, 273, 21, 21), new Rect(783, 475, 40, 40));
        DrawText(a.RequiredCoins.ToString("N0"), new Rect(472, 270, 69, 25), 22);
        DrawItemSlots(c);
        ChatPanel.DrawChatPanel();
        // The room owner, or anyone when BossType is 7, gets the single sprite button; other
        // players get a text button whose label follows their own ready state.
        if (IsOwner(a) || BossRoomScreen.BossType == 7) { DrawSprite(ReadyButtonRect, new Rect(1269, 785, 387, 135)); }
        else { DrawButton(GetSlotPlayer(BattleScene.LocalSlot) != null && GetSlotPlayer(BattleScene.LocalSlot).IsRoomReady ? "Hủy sẵn sàng" : "Sẵn sàng", ReadyButtonRect); }
        DrawChatBubbles();
        Player selected = GetSelectedPlayer();
        // The player popup is hidden while the menu or a picker is open, but the selection is
        // kept.
        if (selected != null && !menuOpen && !mapPickerOpen && !itemPickerOpen) {
            Rect r = GetPlayerPopupRect(selectedSlot);
            DrawButton("", r);
            DrawText(selected.NameText, new Rect(r.x + 5, r.y + 5, 145, 28), 16);
            DrawText("Cấp " + selected.Level + " • " + (selected.Id == a.OwnerIdValue ? "Chủ phòng" : selected.IsRoomReady ? "Đã sẵn sàng" : "Chưa sẵn sàng"), new Rect(r.x, r.y + 34, r.width, 27), 15);
            DrawAddFriendIcon(GetPopupAddFriendRect(r));
        }
        if (menuOpen) { DrawMenu(a); }
        if (mapPickerOpen) { DrawMapPicker(); }
        if (itemPickerOpen) { DrawItemPicker(c); }
        UpdateInvitePanel();
    }
    /// <summary>
    /// Draws an add-friend glyph from proportions of a: a round backdrop, a head, a body and a plus
    /// sign made of two bars.
    /// </summary>
    private static void DrawAddFriendIcon(Rect a)
    {
        InterfaceRenderer.FillRoundedRect(a, new Color(.03f, .2f, .34f), a.width * .5f);
        Color b = new Color(1, .83f, .3f);
        InterfaceRenderer.FillRoundedRect(new Rect(a.x + a.width * .22f, a.y + a.height * .18f, a.width * .25f, a.height * .25f), b, a.width * .13f);
        InterfaceRenderer.FillRoundedRect(new Rect(a.x + a.width * .13f, a.y + a.height * .48f, a.width * .45f, a.height * .32f), b, a.width * .12f);
        InterfaceRenderer.FillRect(new Rect(a.x + a.width * .62f, a.y + a.height * .36f, a.width * .12f, a.height * .4f), b);
        InterfaceRenderer.FillRect(new Rect(a.x + a.width * .49f, a.y + a.height * .5f, a.width * .38f, a.height * .12f), b);
    }
    /// <summary>
    /// Three nested rounded rects, each inset by two pixels more than the last, make a gold ring
    /// around a blue disc.
    /// </summary>
    private static void DrawTradeIcon(Rect a)
    {
        InterfaceRenderer.FillRoundedRect(a, new Color(.1f, .07f, .025f), a.width * .5f);
        Rect b = new Rect(a.x + 1, a.y + 1, a.width - 2, a.height - 2);
        InterfaceRenderer.FillRoundedRect(b, new Color(1, .78f, .08f), b.width * .5f);
        Rect c = new Rect(a.x + 3, a.y + 3, a.width - 6, a.height - 6);
        InterfaceRenderer.FillRoundedRect(c, new Color(.04f, .22f, .35f), c.width * .5f);
        DrawText("", a, 23);
    }
    /// <summary>
    /// Returns the highest (smallest) y among the frame parts that will be drawn: the head part,
    /// with group 59 standing in when HeadSlot is negative, and the hat part only when there is no
    /// head slot. Each group and frame is bounds-checked. If nothing qualifies the default -31 is
    /// used.
    /// </summary>
    private static float GetNameOffset(Player a)
    {
        float top = -31; bool found = false;
        int[] slots = { a.HeadSlot < 0 ? 59 : a.HeadSlot, a.HeadSlot >= 0 ? -1 : a.HatSlot };
        for (int i = 0; i < slots.Length; i++) {
            int slot = slots[i]; int part = i == 0 ? 0 : 4;
            if (GameMain.PartGroups != null && slot >= 0 && slot < GameMain.PartGroups.Length) {
                SlotGroup group = GameMain.PartGroups[slot]; int frame = Player.FrameParts[0][part][0];
                if (group != null && group.Slots != null && frame >= 0 && frame < group.Slots.Length && group.Slots[frame] != null) {
                    float y = Player.FrameParts[0][part][2] + group.Slots[frame].Tier; top = found ? Mathf.Min(top, y) : y; found = true;
                }
            }
        }
        return top;
    }
    /// <summary>
    /// Draws one seat: the island, then for an occupied seat the character, badges, an outlined
    /// name, a kick badge seen only by the owner, and the owner banner.
    /// </summary>
    private static void DrawSlot(BossRoomScreen a, GuiPainter c, int i)
    {
        Vector2 p = GetSlotPosition(i); Player r = GetSlotPlayer(i); if (islandTexture != null) { MapTheme.DrawIslandBackground(InterfaceRenderer.ToScreenRect(new Rect(p.x - 77, p.y - 13, 154, 84)), islandTexture, new Rect(.03f, .07f, .94f, .77f), true); }
        if (r != null) {
            // Direction and enm are changed only for this draw and restored in finally, along with
            // GUI.matrix, so the character keeps its game state even if drawing throws.
            float x = InterfaceRenderer.GuiOffsetX + p.x * InterfaceRenderer.GuiScale; float y = MapTheme.ApplyBossInset(InterfaceRenderer.GuiOffsetY + p.y * InterfaceRenderer.GuiScale, InterfaceRenderer.GuiScale); Matrix4x4 old = UnityEngine.GUI.matrix; int bct = r.Direction, bcu = r.enm;
            // ScaleAroundPivot works in pixels, so the pivot uses the pixel position times
            // uiScale. Even seats get Direction 0 and odd seats Direction 2.
            try { UnityEngine.GUIUtility.ScaleAroundPivot(new Vector2(MapTheme.GetScaleFactor() * InterfaceRenderer.GuiScale, MapTheme.GetScaleFactor() * InterfaceRenderer.GuiScale), new Vector2(x * GuiPainter.uiScale, y * GuiPainter.uiScale)); r.Direction = (i % 2) == 0 ? 0 : 2; r.enm = -1; r.DrawCharacter(c, (int)x, (int)y); }
            finally { UnityEngine.GUI.matrix = old; r.Direction = bct; r.enm = bcu; }
            if (r.IsRoomReady || r.Id == a.OwnerIdValue) { DrawSprite(GetReadyBadgeRect(i), new Rect(291, 334, 54, 54)); }
            if (IsOtherPlayer(r)) { DrawTradeIcon(GetTradeBadgeRect(i)); }
        }
        if (r != null) {
            Rect label = GetNameRect(i, r);
            Color before = UnityEngine.GUI.color;
            try {
                UnityEngine.GUI.color = Color.white;
                // texel is the size of one screen pixel in layout units; the eight offset copies
                // in black form a one-pixel outline behind the name.
                float texel = 1 / Mathf.Max(.01f, InterfaceRenderer.GuiScale * GuiPainter.uiScale);
                for (int dx = -1; dx <= 1; dx++) for (int dy = -1; dy <= 1; dy++) { if (dx != 0 || dy != 0) { Rect l = label; l.position += new Vector2(dx * texel, dy * texel); InterfaceRenderer.DrawWrappedLabel(r.NameText, l, Vector2.zero, 17, true, TextAnchor.MiddleCenter, Color.black, false); } }
                InterfaceRenderer.DrawWrappedLabel(r.NameText, label, Vector2.zero, 17, true, TextAnchor.MiddleCenter, r.Id == a.OwnerIdValue ? new Color(1, .18f, .18f, 1) : InterfaceRenderer.AccentText, false);
            } finally { UnityEngine.GUI.color = before; }
            if (IsOwner(a) && r.Id != a.OwnerIdValue) { DrawSprite(GetKickBadgeRect(i), new Rect(1195, 225, 51, 51)); }
        }
        if (r != null && r.Id == a.OwnerIdValue) {
            Rect o = new Rect(p.x - 47, p.y + 39, 94, 24);
            InterfaceRenderer.FillRoundedRect(o, new Color(.025f, .075f, .13f, .97f), 4);
            InterfaceRenderer.FillRect(new Rect(o.x + 4, o.y, o.width - 8, 1), new Color(.82f, .58f, .19f));
            DrawSprite(new Rect(p.x - 41, p.y + 42, 17, 16), new Rect(178, 433, 29, 26));
            DrawText("Chủ phòng", new Rect(p.x - 20, p.y + 40, 64, 21), 14);
        }
    }
    /// <summary>
    /// Slot a is usable when it is one of the five slots and the player has more item entries than
    /// a; with 3 entries only slots 0..2 open.
    /// </summary>
    internal static bool IsSlotUnlocked(int a, int b) => a >= 0 && a < 5 && a < b;
    private static bool IsSlotUnlocked(int a) => IsSlotUnlocked(a, Player.Items?.Length ?? 0);
    /// <summary>
    /// Locked slots are dimmed and show an icon, filled slots show the item and its count, and
    /// empty slots show a plus sign.
    /// </summary>
    private static void DrawItemSlots(GuiPainter a)
    {
        for (int i = 0; i < 5; i++) {
            Rect r = GetSlotRect(i); bool m = IsSlotUnlocked(i); Item q = m ? Player.Items[i] : null; ItemCard.DrawItemCard(InterfaceRenderer.ToScreenRect(r), q);
            if (!m) {
                InterfaceRenderer.FillRoundedRect(new Rect(r.x + 4, r.y + 4, r.width - 8, r.height - 8), new Color(0, 0, 0, .6f), 5);
                IconPainter.DrawIcon(InterfaceRenderer.ToScreenRect(new Rect(r.center.x - 13, r.center.y - 13, 26, 26)));
                continue;
            }
            if (q != null) { DrawSlotItem(q, r, a); ItemCard.DrawCount(q.Enchant, InterfaceRenderer.ToScreenRect(r)); continue; }
            Vector2 c = ItemCard.InnerRect(r).center; Color w = new Color(1, .95f, .8f);
            InterfaceRenderer.FillRect(new Rect(c.x - 6, c.y - 1.5f, 12, 3), w); InterfaceRenderer.FillRect(new Rect(c.x - 1.5f, c.y - 6, 3, 12), w);
        }
    }
    private static void DrawSlotItem(Item a, Rect r, GuiPainter c) { if (a == null || a.Template == null) { return; } ItemRenderer.DrawItem(c, a, ItemCard.InnerRect(r), true, false); }

    /// <summary>
    /// Total height of the chat log at a wrap width of 410, with each message at least 17 high.
    /// Used to clamp chatScroll.
    /// </summary>
    private static float GetChatHeight()
    {
        float t = 0; foreach (ChatMessage m in chatMessages) { t += Mathf.Max(17, InterfaceRenderer.MeasureTextHeight(m.SenderName + ": " + m.MessageText, 410, 14)); } return t;
    }
    /// <summary>
    /// Non-owners see three menu rows without the owner-only second entry, so their rows 0, 1, 2
    /// map to entries 0, 2, 3. The owner's rows map to themselves.
    /// </summary>
    private static int MapMenuIndex(BossRoomScreen a, int b) { return !IsOwner(a) && b != 0 ? b + 1 : b; }
    /// <summary>
    /// Returns true only when the command is known and the boss room is on screen.
    /// </summary>
    public static bool HandleCommand(string x)
    {
        if (GameMain.CurrentScreen != GameMain.BossRoom || GameMain.BossRoom == null) { return false; }
        if (x == "maps") { OpenMapPicker(); }
        else if (x == "room.items") { OpenItemPicker(0); }
        else if (x == "room.invite") { OpenInvite(GameMain.BossRoom); }
        else { return false; }
        return true;
    }
    /// <summary>
    /// Raises inviteRequestId so replies of type 14 to earlier sends no longer match. inviteLoaded
    /// is set at once, so the defaults can be edited while action 12 asks the server for the saved
    /// values. inviteFrame stores the frame that opened the panel.
    /// </summary>
    private static void OpenInvite(BossRoomScreen a)
    {
        inviteRoom = a; inviteOpen = true; focusedField = -1; inviteRequestId++; inviteLoaded = true; inviteSending = inviteEdited = false;
        inviteFields = new[] { "1", "99", "2000", "0" }; inviteNote = ""; inviteStatus = "";
        inviteTime = Time.realtimeSinceStartup; inviteFrame = Time.frameCount; ChatPanel.UnfocusInput(); SendRoomAction(12);
    }
    public static Rect InvitePanelRect => new Rect(225, 17, 510, 506);
    private static Rect InviteRect(float a, float b, float c, float d) { Rect p = InvitePanelRect; return InterfaceRenderer.ToScreenRect(new Rect(p.x + a, p.y + b, c, d)); }
    /// <summary>
    /// While a dialog or toast is up the panel is only not drawn. It is closed if its room is no
    /// longer on screen or the player is no longer the owner.
    /// </summary>
    public static void UpdateInvitePanel()
    {
        if (!inviteOpen || GameMain.ActiveDialog != null || Toast.IsActive) { return; }
        BossRoomScreen c = inviteRoom; if (c == null || GameMain.CurrentScreen != c || GameMain.BossRoom != c || !IsOwner(c)) { inviteOpen = false; focusedField = -1; GUI.FocusControl(null); return; }
        DrawInvitePanel(0);
    }
    public static bool CanEditInvite => inviteOpen && inviteRoom != null && GameMain.CurrentScreen == inviteRoom && GameMain.BossRoom == inviteRoom && IsOwner(inviteRoom) && GameMain.ActiveDialog == null && !Toast.IsActive;
    /// <summary>
    /// Immediate-mode panel: drawing and input share one pass. The id parameter is not read.
    /// </summary>
    private static void DrawInvitePanel(int id)
    {
        BossRoomScreen room = inviteRoom; EventType type = Event.current.type;
        bool escape = type == EventType.KeyDown && Event.current.keyCode == KeyCode.Escape; Vector2 mouse = Event.current.mousePosition;
        InterfaceRenderer.UpdateScale(1); float s = InterfaceRenderer.GuiScale * GuiPainter.uiScale;
        // The release that opened the panel from the room menu is not a release outside it.
        if (type == EventType.MouseUp && Event.current.button == 0 && Time.frameCount != inviteFrame) { Rect rr = InterfaceRenderer.ToScreenRect(InvitePanelRect); if (!rr.Contains(mouse)) { inviteOpen = false; focusedField = -1; GUI.FocusControl(null); Event.current.Use(); Platform.jgv(); InterfaceRenderer.ClearInput(); return; } }
        InterfaceRenderer.DrawScreenDim(); InvitationUi.DrawPanel(InterfaceRenderer.ToScreenRect(InvitePanelRect), "dialog", s);
        InvitationUi.DrawLabel("MỜI THẾ GIỚI", InviteRect(22, 17, 425, 32), 24, s, true, InvitationUi.AccentColor, false, TextAnchor.UpperLeft);
        if (InvitationUi.DrawButton("×", InviteRect(457, 15, 30, 30), s, false, true)) { inviteOpen = false; focusedField = -1; GUI.FocusControl(null); }
        InvitationUi.DrawDivider(InviteRect(22, 59, 466, 1), s);
        InvitationUi.DrawPanel(InviteRect(18, 72, 474, 72), "surface", s);
        Rect card = InvitePanelRect; DrawCachedMapPreview(BossRoomScreen.MapIndex, new Rect(card.x + 25, card.y + 79, 100, 58));
        InvitationUi.DrawLabel("Phòng " + room.WinCount + "-" + room.LossCount, InviteRect(140, 81, 330, 24), 20, s, true, null, false, TextAnchor.UpperLeft);
        MapInfo map = MapManager.FindMapFileById(BossRoomScreen.MapIndex); string name = map != null ? map.MapName : "Bản đồ #" + BossRoomScreen.MapIndex;
        int players = 0;
        if (PlayerManager.Players != null) { foreach (Player pp in PlayerManager.Players) { if (pp != null && pp.Id >= 0) { players++; } } }
        InvitationUi.DrawLabel(name + " · " + players + "/" + playerCapacity + " người · Cược " + room.RequiredCoins.ToString("N0") + " xu", InviteRect(140, 110, 330, 27), 12, s, false, InvitationUi.MutedColor, true, TextAnchor.UpperLeft);
        InvitationUi.DrawLabel("Yêu cầu tham gia", InviteRect(23, 158, 460, 27), 19, s, true, null, false, TextAnchor.UpperLeft); InvitationUi.DrawLabel("Tối thiểu", InviteRect(164, 193, 145, 22), 14, s, true, null, false, TextAnchor.MiddleCenter); InvitationUi.DrawLabel("Tối đa", InviteRect(327, 193, 145, 22), 14, s, true, null, false, TextAnchor.MiddleCenter);
        // After 15 seconds without a reply the status text suggests reopening. Fields accept input
        // only after loading and while no send is in progress; GUI.enabled is switched for them
        // and restored.
        bool retryable = Time.realtimeSinceStartup - inviteTime > 15, editable = inviteLoaded && !inviteSending; bool oldEnabled = UnityEngine.GUI.enabled; UnityEngine.GUI.enabled = editable;
        InvitationUi.DrawInvitationTexture("star", InviteRect(27, 231, 22, 22)); InvitationUi.DrawLabel("Cấp độ", InviteRect(56, 227, 90, 30), 17, s, true, InvitationUi.AccentColor, false, TextAnchor.MiddleLeft);
        InvitationUi.DrawInvitationTexture("heart", InviteRect(27, 275, 22, 22)); InvitationUi.DrawLabel("HP", InviteRect(56, 271, 90, 30), 17, s, true, InvitationUi.SecondaryAccentColor, false, TextAnchor.MiddleLeft);
        for (int i = 0; i < 4; i++) {
            // Two columns 163 units apart and rows 44 apart; each field is named so that
            // GUI.FocusControl can find it later.
            Rect f = InviteRect(164 + (i % 2) * 163, 222 + (i / 2) * 44, 145, 36); UnityEngine.GUI.SetNextControlName("WorldInvitationField" + i);
            string old = inviteFields[i]; inviteFields[i] = InvitationUi.DrawInputField(inviteFields[i], f, 10, s, false, i == 3 ? "Không giới hạn" : null); if (old != inviteFields[i]) { inviteEdited = true; }
            if (editable && type == EventType.MouseDown && f.Contains(mouse)) { focusedField = i; inviteEdited = true; }
        }
        UnityEngine.GUI.enabled = oldEnabled;
        InvitationUi.DrawLabel("Nhập 0 để không giới hạn · HP chưa cộng hỗ trợ đồng đội", InviteRect(25, 312, 460, 20), 11, s, false, InvitationUi.MutedColor, false, TextAnchor.UpperLeft);
        InvitationUi.DrawLabel("Ghi chú", InviteRect(25, 340, 400, 24), 17, s, true, null, false, TextAnchor.UpperLeft); int len = inviteNote.Length; InvitationUi.DrawLabel(len + "/80", InviteRect(424, 343, 60, 20), 11, s, false, InvitationUi.MutedColor, false, TextAnchor.MiddleRight);
        UnityEngine.GUI.enabled = editable; UnityEngine.GUI.SetNextControlName("WorldInvitationField4"); string oldNote = inviteNote; inviteNote = InvitationUi.DrawInputField(inviteNote, InviteRect(22, 368, 466, 56), 80, s, true, null); if (oldNote != inviteNote) { inviteEdited = true; } UnityEngine.GUI.enabled = oldEnabled;
        if (editable && type == EventType.MouseDown && InviteRect(22, 368, 466, 56).Contains(mouse)) { focusedField = 4; }
        // Focus is set by name on mouse down, so the clicked field, or the note as field 4, takes
        // keyboard input.
        if (editable && focusedField >= 0 && type == EventType.MouseDown) { GUI.FocusControl("WorldInvitationField" + focusedField); }
        // Status precedence: loading, then sending, then the last server or validation message,
        // then the default hint. The retry hints replace the first two after 15 seconds.
        InvitationUi.DrawLabel(!inviteLoaded ? (retryable ? "Chưa tải được yêu cầu. Đóng và thử lại." : "Đang tải yêu cầu…") : inviteSending ? (retryable ? "Chưa nhận xác nhận. Đóng và mở lại để kiểm tra." : "Đang gửi lời mời…") : inviteStatus.Length > 0 ? inviteStatus : "Lời mời có hiệu lực 1 phút", InviteRect(25, 430, 460, 24), 12, s, false, inviteStatus.Length > 0 ? new Color(1, .67f, .5f) : InvitationUi.MutedColor, true, TextAnchor.UpperLeft);
        if (InvitationUi.DrawButton("GỬI LỜI MỜI THẾ GIỚI", InviteRect(22, 462, 345, 32), s, true, editable)) { SendInvite(room); }
        if (InvitationUi.DrawButton("Hủy", InviteRect(379, 462, 109, 32), s, false, true) || escape) { inviteOpen = false; focusedField = -1; GUI.FocusControl(null); }
        ChatPanel.ResetSelection();
    }
    /// <summary>
    /// Each field must parse as a non-negative int. A maximum of 0 means no limit and skips the
    /// comparison, so min 50 with max 0 passes while min 50 with max 40 is rejected with a status
    /// message.
    /// </summary>
    private static bool TryParseInviteFields(out int[] outv)
    {
        outv = new int[4];
        for (int i = 0; i < 4; i++) { if (!int.TryParse(inviteFields[i], out outv[i]) || outv[i] < 0) { inviteStatus = "Hãy nhập số nguyên không âm."; return false; } }
        if ((outv[1] > 0 && outv[0] > outv[1]) || (outv[3] > 0 && outv[2] > outv[3])) { inviteStatus = "Tối đa phải lớn hơn hoặc bằng tối thiểu."; return false; }
        return true;
    }
    /// <summary>
    /// Packet layout: action 14, a new request id, the two room numbers, the four limits, then the
    /// note with line breaks turned into spaces and trimmed. inviteSending stays set until the type
    /// 14 reply with this id arrives or the panel closes.
    /// </summary>
    private static void SendInvite(BossRoomScreen room)
    {
        if (!IsOwner(room) || GameMain.CurrentScreen != room || inviteSending || !inviteLoaded) { return; }
        if (!TryParseInviteFields(out int[] v)) { return; }
        ColorBlock p; inviteRequestId++; p = new ColorBlock((sbyte)-128);
        try { p.GetWriter().WriteSByteValue(14); p.GetWriter().WriteInt(inviteRequestId); p.GetWriter().WriteInt(room.WinCount); p.GetWriter().WriteInt(room.LossCount); for (int i = 0; i < 4; i++) { p.GetWriter().WriteInt(v[i]); } p.GetWriter().WriteUtf8String(inviteNote.Replace("\r", " ").Replace("\n", " ").Trim()); ServerMessenger.GetInstance().Link.SendMessage(p); }
        finally { p.Flush(); }
        inviteSending = true; inviteTime = Time.realtimeSinceStartup; inviteStatus = "";
    }
    /// <summary>
    /// Only unexpired messages from seated players get a bubble, and only the latest one per
    /// sender, so older lines do not stack. The 200-wide bubble sits above the seat, is clamped
    /// inside the HUD safe area horizontally, and is kept below the safe top.
    /// </summary>
    private static void DrawChatBubbles()
    {
        foreach (var m in chatMessages)
        {
            if (!(m.ExpiresAt < Time.realtimeSinceStartup))
            {
                for (int i = 0; i < 8; i++)
                {
                    if (GetSlotPlayer(i) != null && GetSlotPlayer(i).Id == m.SenderId)
                    {
                        bool later = false; for (int j = chatMessages.IndexOf(m) + 1; j < chatMessages.Count; j++) { if (chatMessages[j].SenderId == m.SenderId) { later = true; } }
                        if (later) { break; }
                        Vector2 p = GetSlotPosition(i); float h = LobbyHud.MeasureTextHeight(m.MessageText, 200);
                        float x = Mathf.Clamp(p.x - 100, LobbyHud.SafeLeft + 8, LobbyHud.SafeRight - 200 - 8);
                        float yy = Mathf.Max(LobbyHud.SafeTop + 8, p.y - 95 - h);
                        LobbyHud.DrawTooltipBubble(new Rect(x, yy, 200, h), m.MessageText);
                        break;
                    }
                }
            }
        }
    }
    private static Rect GetMenuItemRect(int a) => new Rect(20, 52 + a * 33, 152, 33);
    private static void DrawMenu(BossRoomScreen a)
    {
        // The owner sees 6 rows and others 3; the panel height is rows times 33 plus 7.
        int n = IsOwner(a) ? 6 : 3; DrawPanel(new Rect(18, 49, 157, n * 33 + 7));
        var labels = new[] { "Mời bạn", "Mời thế giới", "Kết bạn", "Đổi phe", "Cài số người", "Cài mật khẩu", "Yêu cầu vào phòng" };
        for (int i = 0; i < n; i++)
        {
            Rect f = GetMenuItemRect(i);
            if (i == menuSelection) { DrawNineSlice(f, new Rect(150, 386, 201, 47), 37, 11, 8); }
            int capability = MapMenuIndex(a, i);
            // Entries 0 and 1 get an icon, and the label is shifted right by 30 to make room.
            if (capability < 2) { DrawSprite(new Rect(f.x + 8, f.y + 7, 20, 20), capability == 0 ? new Rect(54, 102, 39, 38) : new Rect(54, 160, 39, 39)); f.x += 30; f.width -= 30; }
            DrawText(labels[capability], f, 18);
        }
    }
    /// <summary>
    /// a is the friend list. Returns seated players other than the local one who are not already
    /// friends and have no pending request, one entry per id.
    /// </summary>
    public static List<Player> GetInvitableFriends(ObjectList a)
    {
        var menu = new HashSet<int>(); if (a != null) { for (int i = 0; i < a.GetCount(); i++) { if (a.GetAt(i) is Player p) { menu.Add(p.Id); } } }
        var list = new List<Player>(); var seen = new HashSet<int>(); int self = GameBootstrap2.Navigator == null ? -1 : GameBootstrap2.Navigator.Id;
        if (PlayerManager.Players != null) { foreach (Player r in PlayerManager.Players) { if (r != null && r.Id >= 0 && r.Id != self && !menu.Contains(r.Id) && !pendingFriendIds.Contains(r.Id) && seen.Add(r.Id)) { list.Add(r); } } }
        return list;
    }
    /// <summary>
    /// Mode 1 asks HandleFriendListResponse to show the candidate menu; the room key and time let
    /// it drop late replies.
    /// </summary>
    public static void RequestFriendList(BossRoomScreen a)
    {
        if (a == null || GameMain.CurrentScreen != a) { return; }
        friendListRoom = a; friendListRoomKey = a.WinCount * 256 + a.LossCount; friendListMode = 1; friendListTime = Time.realtimeSinceStartup; GameMain.ShowStatus("Đang tải danh sách kết bạn…"); ServerMessenger.GetInstance().SendFriendAction(0, -1);
    }
    /// <summary>
    /// Returns false when no request is waiting so the caller can handle the list another way.
    /// Returns true when the reply is consumed, including when it is discarded because the room
    /// changed or more than 15 seconds passed. Mode 2 only refreshes friendIds; mode 1 also builds
    /// a menu whose buttons carry code 8.
    /// </summary>
    public static bool HandleFriendListResponse(ObjectList a)
    {
        if (friendListRoom == null || friendListMode == 0) { return false; }
        BossRoomScreen room = friendListRoom; int mode = friendListMode; friendListRoom = null; friendListMode = 0;
        if (GameMain.CurrentScreen != room || GameMain.BossRoom != room || room.WinCount * 256 + room.LossCount != friendListRoomKey || Time.realtimeSinceStartup - friendListTime > 15) { return true; }
        friendIds.Clear(); if (a != null) { for (int i = 0; i < a.GetCount(); i++) { if (a.GetAt(i) is Player p) { friendIds.Add(p.Id); } } } friendListLoaded = true;
        if (mode == 2) { return true; }
        if (mode == 3) { friendListLoaded = true; return true; }
        GameMain.ClearDialog(); var items = GetInvitableFriends(a); var menu = new ObjectList(); foreach (Player p in items) { menu.Add(new MenuButton(p.NameText, menuHandler, 8, p.Id)); }
        if (items.Count == 0) { GameMain.ShowMessage("Không có người chơi chưa kết bạn trong phòng."); return true; }
        menu.Add(new MenuButton("Đóng", menuHandler, 0, null)); GameMain.Scene.Initialize(menu, 0); return true;
    }
    /// <summary>
    /// Returns a seated player only when the id is not the local player, not a friend and not
    /// already requested.
    /// </summary>
    private static Player FindFriendCandidate(int a)
    {
        if (GameMain.CurrentScreen != GameMain.BossRoom || GameBootstrap2.Navigator == null || a == GameBootstrap2.Navigator.Id || friendIds.Contains(a) || pendingFriendIds.Contains(a)) { return null; }
        if (PlayerManager.Players != null) { foreach (Player p in PlayerManager.Players) { if (p != null && p.Id >= 0 && p.Id == a) { return p; } } }
        return null;
    }
    /// <summary>
    /// Lists only maps from the same group as the current one, ids 50..63 or all others. The
    /// carousel starts on the current map, or on card 0 when it is not in the list.
    /// </summary>
    private static void OpenMapPicker()
    {
        bool current = BossRoomScreen.MapIndex >= 50 && BossRoomScreen.MapIndex <= 63;
        mapChoices.Clear();
        if (MapManager.MapFiles != null) {
            for (int b = 0; b < MapManager.MapFiles.GetCount(); b++) {
                if (MapManager.MapFiles.GetAt(b) is MapInfo c) { bool e = c.MapId >= 50 && c.MapId <= 63; if (current == e) { mapChoices.Add(c); } }
            }
        }
        carouselTarget = Mathf.Max(0, mapChoices.FindIndex(m => m.MapId == BossRoomScreen.MapIndex));
        carouselPosition = carouselTarget; carouselVelocity = 0; dragging = dragMoved = false;
        mapPickerOpen = true; chatDragging = pointerDown = menuOpen = itemPickerOpen = false;
    }
    /// <summary>
    /// Only the owner can select. The picker closes in any case, and a change is sent only when the
    /// chosen map differs from the current one.
    /// </summary>
    private static void SelectMap(BossRoomScreen a, int b)
    {
        if (!IsOwner(a) || b < 0 || b >= mapChoices.Count) { return; }
        dragMoved = dragging = mapPickerOpen = false;
        sbyte c = mapChoices[b].MapId;
        if (c == BossRoomScreen.MapIndex) { return; }
        Toast.ShowStatus(); ServerMessenger.GetInstance().SendChangeMap(c);
    }
    /// <summary>
    /// Rounds the position pushed by the flick velocity, clamped to ±8 and weighted by 0.18.
    /// Position 2.3 with velocity 5 gives 3.2, which rounds to card 3. The result is clamped to
    /// 0..c-1, and 0 for an empty list.
    /// </summary>
    internal static int GetCarouselIndex(float a, float b, int c) => Mathf.Clamp(Mathf.RoundToInt(a + Mathf.Clamp(b, -8, 8) * .18f), 0, Mathf.Max(0, c - 1));
    /// <summary>
    /// Card a is 242 units per step from centre and scales from 0.88 at one card or more away to
    /// 1.10 when centred. A centred card is 237.6 by 182.6; a neighbour is 190 by 146.
    /// </summary>
    internal static Rect GetMapCardRect(int a, float b)
    {
        float c = Mathf.Clamp01(1 - Mathf.Abs(a - b)); float e = .88f + .22f * c;
        return new Rect(mapCarouselRect.center + new Vector2((a - b) * 242, 0) - new Vector2(108, 83) * e, new Vector2(216, 166) * e);
    }
    /// <summary>
    /// Estimates the nearest card from the horizontal offset, then confirms the point lies inside
    /// that card's scaled rectangle, so gaps between cards return -1.
    /// </summary>
    private static int GetCardAt(Vector2 a)
    {
        if (!mapCarouselRect.Contains(a)) { return -1; }
        int b = Mathf.RoundToInt(carouselPosition + (a.x - mapCarouselRect.center.x) / 242);
        return b < 0 || b >= mapChoices.Count || !GetMapCardRect(b, carouselPosition).Contains(a) ? -1 : b;
    }
    /// <summary>
    /// A 7-unit dead zone (squared 49) must be passed before dragging moves anything. Position
    /// changes by the pointer delta divided by c units per card or page. Velocity in cards per
    /// second is clamped to ±8 and blended 65% toward the new sample, with the time step floored at
    /// 0.008 s to avoid huge spikes.
    /// </summary>
    private static void DragCarousel(Vector2 a, float b, float c, int e)
    {
        if (!dragMoved) { if ((a - dragStart).sqrMagnitude <= 49) { return; } dragMoved = true; }
        float f = (dragLastX - a.x) / c;
        if (Mathf.Approximately(f, 0)) { return; }
        carouselPosition = Mathf.Clamp(carouselPosition + f, 0, Mathf.Max(0, e - 1));
        float g = f / Mathf.Max(.008f, b - dragLastTime);
        carouselVelocity = Mathf.Lerp(carouselVelocity, Mathf.Clamp(g, -8, 8), .65f);
        dragLastX = a.x; dragLastTime = b;
    }
    private static void BeginDrag(Vector2 a, float b, int c)
    {
        // Clears GameMain.IsTouched so the press is not handled again by other input code.
        dragStart = a; dragging = true; dragMoved = false; pressedIndex = c; dragLastX = a.x; dragLastTime = b; carouselVelocity = 0; GameMain.IsTouched = false;
    }
    /// <summary>
    /// A release after a pause of more than 0.1 s, or with no real drag, keeps no fling speed. If
    /// the remaining velocity points away from the chosen target it is zeroed, so SmoothDamp does
    /// not overshoot.
    /// </summary>
    private static void EndDrag(float a, int b)
    {
        if (!dragMoved || a - dragLastTime > .1f) { carouselVelocity = 0; }
        carouselTarget = GetCarouselIndex(carouselPosition, carouselVelocity, b);
        if ((carouselTarget - carouselPosition) * carouselVelocity <= 0) { carouselVelocity = 0; }
    }
    /// <summary>
    /// Clamps to the current count, then eases toward the target over about 0.2 s at up to 12 units
    /// per second, with the time step capped at 0.05 s. Once within 0.001 and nearly still it snaps
    /// exactly.
    /// </summary>
    private static void UpdateCarousel(int a)
    {
        int b = Mathf.Max(0, a - 1);
        carouselTarget = Mathf.Clamp(carouselTarget, 0, b); carouselPosition = Mathf.Clamp(carouselPosition, 0, b);
        if (dragging) { return; }
        carouselPosition = Mathf.SmoothDamp(carouselPosition, carouselTarget, ref carouselVelocity, .2f, 12, Mathf.Min(.05f, Time.unscaledDeltaTime));
        if (Mathf.Abs(carouselPosition - carouselTarget) < .001f && Mathf.Abs(carouselVelocity) < .01f) { carouselPosition = carouselTarget; carouselVelocity = 0; }
    }
    /// <summary>
    /// Runs only for the owner; Escape or losing ownership closes the picker. Arrow keys step the
    /// target and Enter selects it. A drag moves the carousel only if it began inside the carousel.
    /// </summary>
    private static void UpdateMapPicker(BossRoomScreen a, Vector2 b)
    {
        if (!IsOwner(a) || Input.GetKeyDown(KeyCode.Escape)) { dragMoved = dragging = mapPickerOpen = false; InterfaceRenderer.ClearInput(); return; }
        if (Input.GetKeyDown(KeyCode.LeftArrow)) { carouselTarget = Mathf.Max(0, carouselTarget - 1); }
        if (Input.GetKeyDown(KeyCode.RightArrow)) { carouselTarget = Mathf.Min(Mathf.Max(0, mapChoices.Count - 1), carouselTarget + 1); }
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) { SelectMap(a, carouselTarget); InterfaceRenderer.ClearInput(); return; }
        float now = Time.unscaledTime;
        if (GameMain.IsTouched) { BeginDrag(b, now, GetCardAt(b)); }
        if (!dragging) { return; }
        if (mapCarouselRect.Contains(dragStart) && (GameMain.IsPointerDown || GameMain.IsPointerReleased)) { DragCarousel(b, now, 242, mapChoices.Count); }
        if (!GameMain.IsPointerReleased) {
            // When the pointer is neither held nor released the drag was lost, so the carousel
            // snaps to the nearest card without momentum.
            if (!GameMain.IsPointerDown) { dragging = dragMoved = false; carouselVelocity = 0; carouselTarget = GetCarouselIndex(carouselPosition, 0, mapChoices.Count); }
            return;
        }
        dragging = false;
        if (!dragMoved) {
            // A tap closes the picker when both press and release are outside the panel or both
            // are on the close button. A tap that starts and ends on the same card selects it.
            if ((!mapPickerRect.Contains(dragStart) && !mapPickerRect.Contains(b)) || (mapPickerCloseRect.Contains(dragStart) && mapPickerCloseRect.Contains(b))) { mapPickerOpen = false; }
            else if (pressedIndex >= 0 && GetCardAt(b) == pressedIndex) { SelectMap(a, pressedIndex); }
        }
        EndDrag(now, mapChoices.Count); dragMoved = false; InterfaceRenderer.ClearInput();
    }
    /// <summary>
    /// Cards are drawn inside a GUI group clipped to the carousel. Only cards within two places of
    /// the current position are considered, and those not overlapping the area are skipped.
    /// </summary>
    private static void DrawMapPicker()
    {
        InterfaceRenderer.DrawScreenDim(); DrawPanel(mapPickerRect);
        DrawText("Chọn bản đồ", new Rect(130, 117, 700, 35), 27); DrawButton("X", mapPickerCloseRect);
        if (mapChoices.Count == 0) { DrawText("", mapCarouselRect, 18); return; }
        UpdateCarousel(mapChoices.Count);
        DrawPanel(new Rect(mapCarouselRect.x - 5, mapCarouselRect.y - 5, mapCarouselRect.width + 10, mapCarouselRect.height + 10));
        InterfaceRenderer.FillRoundedRect(mapCarouselRect, new Color(.015f, .055f, .1f, .92f), 5);
        Rect a = InterfaceRenderer.ToScreenRect(mapCarouselRect); float offsetX = InterfaceRenderer.GuiOffsetX, offsetY = InterfaceRenderer.GuiOffsetY;
        GUI.BeginGroup(a);
        try {
            // BeginGroup moves the GUI origin to the group's corner, so the layout offsets are
            // shifted by the same amount. The finally block restores them before EndGroup.
            InterfaceRenderer.GuiOffsetX -= a.x / GuiPainter.uiScale; InterfaceRenderer.GuiOffsetY -= a.y / GuiPainter.uiScale;
            int first = Mathf.Max(0, Mathf.FloorToInt(carouselPosition) - 2), last = Mathf.Min(mapChoices.Count - 1, Mathf.CeilToInt(carouselPosition) + 2);
            for (int g = first; g <= last; g++) {
                Rect m = GetMapCardRect(g, carouselPosition);
                if (!m.Overlaps(mapCarouselRect)) { continue; }
                float n = m.width / 216;
                // The card the carousel will settle on gets a two-layer glow behind it.
                if (g == GetCarouselIndex(carouselPosition, 0, mapChoices.Count)) {
                    InterfaceRenderer.FillRoundedRect(new Rect(m.x - 5, m.y - 5, m.width + 10, m.height + 10), new Color(.08f, .72f, 1, .24f), 10);
                    InterfaceRenderer.FillRoundedRect(new Rect(m.x - 2, m.y - 2, m.width + 4, m.height + 4), new Color(.34f, .93f, 1, 1), 8);
                }
                DrawPanel(m);
                DrawMapPreview(mapChoices[g].MapId, new Rect(m.x + 8 * n, m.y + 8 * n, 200 * n, 112 * n));
                DrawText(mapChoices[g].MapName, new Rect(m.x + 5 * n, m.y + 126 * n, 206 * n, 30 * n), Mathf.RoundToInt(18 * n));
            }
        } finally { InterfaceRenderer.GuiOffsetX = offsetX; InterfaceRenderer.GuiOffsetY = offsetY; GUI.EndGroup(); }
        DrawText((GetCarouselIndex(carouselPosition, 0, mapChoices.Count) + 1) + " / " + mapChoices.Count, new Rect(155, 389, 650, 32), 16);
    }
    /// <summary>
    /// Enchant is used as the item count and must be positive. Template ids 391..401 are excluded,
    /// and only categories 5 and 10 are allowed.
    /// </summary>
    public static bool IsUsableItem(Item a)
    {
        ItemInfo b = a != null ? a.Template : null;
        if (b == null || a.Enchant <= 0 || (b.Id >= 391 && b.Id <= 401)) { return false; }
        return b.Category == 5 || b.Category == 10;
    }
    /// <summary>
    /// Counts items with the same template in the equipped slots, skipping slot b that is about to
    /// be replaced. Templates 220 and 221 allow 2 copies and all others 1; with one 220 already in
    /// slot 2, equipping another into slot 0 is allowed, but a third is not.
    /// </summary>
    public static bool HasItemConflict(Item a, int b = -1)
    {
        if (a == null || a.Template == null || Player.Items == null) { return false; }
        int limit = a.Template.Id == 220 || a.Template.Id == 221 ? 2 : 1; int count = 0;
        for (int f = 0; f < Player.Items.Length; f++) { Item g = Player.Items[f]; if (f != b && g != null && g.Template != null && g.Template.Id == a.Template.Id) { count++; } }
        return count >= limit;
    }
    /// <summary>
    /// 48 cells per page, rounded up and never below 1: 49 items give 2 pages.
    /// </summary>
    private static int ItemPageCount => Mathf.Max(1, (itemChoices.Count + 48 - 1) / 48);
    private static float ItemPageWidth => itemGridRect.width + 18;
    private static void RefreshItemChoices()
    {
        itemChoices.Clear();
        if (Player.Inventory == null) { return; }
        for (int a = 0; a < Player.Inventory.Length; a++) { if (IsUsableItem(Player.Inventory[a])) { itemChoices.Add(a); } }
    }
    private static void OpenItemPicker(int a)
    {
        if (!IsSlotUnlocked(a)) { return; }
        itemSlotIndex = a; itemPickerOpen = true; chatDragging = pointerDown = menuOpen = mapPickerOpen = false;
        carouselTarget = 0; carouselPosition = carouselVelocity = 0; dragging = dragMoved = false; pressedItem = null;
        RefreshItemChoices(); ServerMessenger.GetInstance().SendStateChange(0);
    }
    /// <summary>
    /// Each page is a 12 by 4 grid with 53 by 52 unit pitch; pages lie side by side ItemPageWidth
    /// apart and b is the fractional page in view. Index 50 is page 1, cell 2: column 2, row 0.
    /// </summary>
    internal static Rect GetItemCellRect(int a, float b)
    {
        int page = a / 48, cell = a % 48;
        return new Rect(itemGridRect.x + 9 + (page - b) * ItemPageWidth + cell % 12 * 53, itemGridRect.y + 8 + cell / 12 * 52, 46, 46);
    }
    /// <summary>
    /// Scans the page in view and the next one, 96 cells, and returns the inventory index, not the
    /// position in itemChoices.
    /// </summary>
    private static int GetItemAt(Vector2 a)
    {
        if (!itemGridRect.Contains(a)) { return -1; }
        int start = Mathf.Max(0, Mathf.FloorToInt(carouselPosition)) * 48;
        for (int e = start; e < Mathf.Min(start + 96, itemChoices.Count); e++) { if (GetItemCellRect(e, carouselPosition).Contains(a)) { return itemChoices[e]; } }
        return -1;
    }
    /// <summary>
    /// pressedIndex holds an inventory index here. On release the inventory entry is compared by
    /// reference with the item under the press, so a changed inventory between press and release
    /// cancels the choice. The remove button sends action 1 with the default -1 as the third int.
    /// </summary>
    private static void UpdateItemPicker(Vector2 a)
    {
        if (!IsSlotUnlocked(itemSlotIndex) || Input.GetKeyDown(KeyCode.Escape)) { dragMoved = dragging = itemPickerOpen = false; InterfaceRenderer.ClearInput(); return; }
        float now = Time.unscaledTime;
        if (GameMain.IsTouched) { RefreshItemChoices(); int c = GetItemAt(a); pressedItem = c >= 0 ? Player.Inventory[c] : null; BeginDrag(a, now, c); }
        if (!dragging) { return; }
        if (itemGridRect.Contains(dragStart) && (GameMain.IsPointerDown || GameMain.IsPointerReleased)) { DragCarousel(a, now, ItemPageWidth, ItemPageCount); }
        if (!GameMain.IsPointerReleased) {
            if (!GameMain.IsPointerDown) { dragging = dragMoved = false; EndDrag(now, ItemPageCount); }
            return;
        }
        dragging = false;
        if (!dragMoved) {
            if ((!itemPickerRect.Contains(dragStart) && !itemPickerRect.Contains(a)) || (itemPickerCloseRect.Contains(dragStart) && itemPickerCloseRect.Contains(a))) { itemPickerOpen = false; }
            else if (removeItemRect.Contains(dragStart) && removeItemRect.Contains(a)) { SendRoomAction(1, itemSlotIndex); itemPickerOpen = false; }
            else if (pressedIndex >= 0 && GetItemAt(a) == pressedIndex) {
                Item[] items = Player.Inventory; Item g = items != null && pressedIndex < items.Length ? items[pressedIndex] : null;
                if ((object)pressedItem == g && IsUsableItem(g)) {
                    if (HasItemConflict(g, itemSlotIndex)) { GameMain.ShowMessage("Tối đa 2 dịch chuyển, 2 cứu thương cơ bản; các vật phẩm khác chỉ được mang 1 mỗi loại."); }
                    else { SendRoomAction(1, itemSlotIndex, pressedIndex); itemPickerOpen = false; }
                }
            }
        }
        EndDrag(now, ItemPageCount); dragMoved = false; pressedItem = null; InterfaceRenderer.ClearInput();
    }
    /// <summary>
    /// Choices are rebuilt every draw, so items used up elsewhere leave the grid at once.
    /// </summary>
    private static void DrawItemPicker(GuiPainter a)
    {
        RefreshItemChoices(); UpdateCarousel(ItemPageCount); InterfaceRenderer.DrawScreenDim(); DrawPanel(itemPickerRect);
        DrawText("Vật phẩm · Ô " + (itemSlotIndex + 1), new Rect(200, 112, 560, 35), 26); DrawButton("X", itemPickerCloseRect);
        ItemRenderer.DrawToggle(new Rect(itemGridRect.x - 4, itemGridRect.y - 4, itemGridRect.width + 8, itemGridRect.height + 8), false, false);
        if (itemChoices.Count == 0) { DrawText("", itemGridRect, 18); }
        else {
            ItemRenderer.BeginClipRect(itemGridRect);
            try {
                int start = Mathf.Max(0, Mathf.FloorToInt(carouselPosition)) * 48;
                for (int f = start; f < Mathf.Min(start + 96, itemChoices.Count); f++) {
                    Rect g = GetItemCellRect(f, carouselPosition);
                    if (!g.Overlaps(itemGridRect)) { continue; }
                    // itemChoices holds inventory indices; the rebuild just above keeps them in
                    // range for this frame.
                    Item m = Player.Inventory[itemChoices[f]]; Rect n = InterfaceRenderer.ToScreenRect(g);
                    ItemCard.DrawItemCard(n, m); ItemRenderer.DrawItem(a, m, ItemCard.InnerRect(g), true, false); ItemCard.DrawCount(m.Enchant, n);
                }
            } finally { ItemRenderer.EndClipRect(); }
        }
        DrawText((GetCarouselIndex(carouselPosition, 0, ItemPageCount) + 1) + " / " + ItemPageCount, new Rect(159, 387, 138, 39), 15);
        DrawButton("Bỏ vật phẩm", removeItemRect);
    }
    /// <summary>
    /// The row is mapped to its menu entry first. Owner-only entries are checked again here, so a
    /// non-owner cannot trigger them even through a stale menu.
    /// </summary>
    private static void HandleMenuChoice(BossRoomScreen a, int b)
    {
        b = MapMenuIndex(a, b); menuOpen = false;
        if (b == 0) { SendRoomAction(4); return; }
        if (b == 1 && IsOwner(a)) { OpenInvite(a); return; }
        if (b == 2) { RequestFriendList(a); return; }
        if (b == 3) { SendRoomAction(11); return; }
        if (b == 4 && IsOwner(a)) { a.perform(1029, null); return; }
        if (b == 5 && IsOwner(a)) { a.perform(1028, null); return; }
        if (b == 6 && IsOwner(a)) { OpenInvite(a); }
    }
    /// <summary>
    /// Key code -21 opens the menu and -22 closes it; nothing happens while the invite panel, a
    /// dialog, a scene or the game menu is open.
    /// </summary>
    public static void HandleKeyCommand(BossRoomScreen a, int b)
    {
        if (inviteOpen || GameMain.ActiveDialog != null || GameMain.Scene.IsOpen || GameMain.Menu.isActive) { return; }
        if (b == -21) { OpenMenu(); InterfaceRenderer.ClearInput(); return; }
        if (b == -22) { menuOpen = false; InterfaceRenderer.ClearInput(); }
    }
    public static void ConfirmKickPlayer(BossRoomScreen a, Player b)
    {
        if (!IsOwner(a) || b == null || b.Id == a.OwnerIdValue) { return; }
        GameMain.ShowConfirm("Bạn có muốn kick " + b.NameText + " khỏi phòng?", new MenuButton("Kick", menuHandler, 1, b.Id), new MenuButton("Hủy", menuHandler, 0, null));
    }
    private static void OpenMenu()
    {
        menuOpen = true; menuSelection = 0; mapPickerOpen = itemPickerOpen = false; chatFocusRequested = chatFocusPending = false; GUI.FocusControl(null);
    }
    /// <summary>
    /// Per-frame input in priority order: the invite panel swallows all input; dialogs and the chat
    /// panel block the rest; then F keys, card entry, the pickers, pointer tracking, Escape, menu
    /// keys, and finally release clicks.
    /// </summary>
    public static void UpdateWaitingRoom(BossRoomScreen a)
    {
        if (inviteOpen) { InterfaceRenderer.ClearInput(); return; }
        if (GameMain.Menu.isActive || GameMain.ActiveDialog != null || GameMain.Scene.IsOpen || Toast.IsActive || ChatPanel.IsPointerOverChat) { return; }
        if (Input.GetKeyDown(KeyCode.F1)) { OpenMenu(); InterfaceRenderer.ClearInput(); return; }
        if (Input.GetKeyDown(KeyCode.F2)) { menuOpen = false; InterfaceRenderer.ClearInput(); return; }
        InterfaceRenderer.UpdateScale(1); Vector2 b = InterfaceRenderer.VirtualMousePosition;
        if (GameMain.CardEntry != null && GameMain.CardEntry.PrimaryField.IsSubmitted) { GameMain.CardEntry.PrimaryField.IsSubmitted = false; a.perform(1, null); return; }
        if (mapPickerOpen) { UpdateMapPicker(a, b); return; }
        if (itemPickerOpen) { UpdateItemPicker(b); return; }
        // The press position is stored for drag detection. Chat dragging starts only when the
        // press is inside the chat log.
        if (GameMain.IsTouched) { pressX = b.x; pressY = b.y; pointerDown = true; pointerDragged = false; chatDragging = !mapPickerOpen && !itemPickerOpen && chatLogRect.Contains(b); GameMain.IsTouched = false; }
        if (pointerDown && GameMain.IsPointerDown) {
            // A movement of more than 6 units, summed over x and y, marks the gesture as a drag so
            // its release is not treated as a click.
            if (Mathf.Abs(b.x - pressX) + Mathf.Abs(b.y - pressY) > 6) { pointerDragged = true; }
            // Scrolls by the vertical movement since the last frame, clamped between 0 and the
            // log's overflow height.
            if (chatDragging) { chatScroll = Mathf.Clamp(chatScroll + pressY - b.y, 0, Mathf.Max(0, GetChatHeight() - chatLogRect.height)); pressY = b.y; }
        }
        // Each wheel step scrolls 24 units, with the same clamp as dragging.
        if (!mapPickerOpen && !itemPickerOpen && chatPanelRect.Contains(b) && Input.mouseScrollDelta.y != 0) { chatScroll = Mathf.Clamp(chatScroll + Input.mouseScrollDelta.y * 24, 0, Mathf.Max(0, GetChatHeight() - chatLogRect.height)); }
        bool escape = Input.GetKeyDown(KeyCode.Escape);
        // Escape first closes the player popup, then open overlays, and only then triggers the
        // room's exit action.
        if (escape && GetSelectedPlayer() != null) { selectedSlot = -1; InterfaceRenderer.ClearInput(); return; }
        if (escape) {
            if (mapPickerOpen || itemPickerOpen || menuOpen) { menuOpen = itemPickerOpen = mapPickerOpen = false; } else { a.perform(1009, null); }
            InterfaceRenderer.ClearInput(); return;
        }
        if (menuOpen) {
            int count = IsOwner(a) ? 6 : 3;
            if (Input.GetKeyDown(KeyCode.UpArrow)) { menuSelection = (menuSelection + count - 1) % count; }
            if (Input.GetKeyDown(KeyCode.DownArrow)) { menuSelection = (menuSelection + 1) % count; }
            if (Input.GetKeyDown(KeyCode.Return)) { HandleMenuChoice(a, menuSelection); InterfaceRenderer.ClearInput(); return; }
        } else if (Input.GetKeyDown(KeyCode.Return)) { ChatPanel.FocusInput(); InterfaceRenderer.ClearInput(); return; }
        // Everything below reacts only on pointer release.
        if (!GameMain.IsPointerReleased) { return; }
        pointerDown = false; chatDragging = false;
        if (pointerDragged) { InterfaceRenderer.ClearInput(); return; }
        if (!menuOpen) {
            Player selected = GetSelectedPlayer();
            // A release inside the popup is consumed; only the add-friend icon acts, passing
            // through the same code 8 confirm path as the menu.
            if (selected != null && GetPlayerPopupRect(selectedSlot).Contains(b)) {
                if (InterfaceRenderer.IsMouseOver(GetPopupAddFriendRect(GetPlayerPopupRect(selectedSlot)))) { menuHandler.perform(8, selected.Id); }
                InterfaceRenderer.ClearInput(); return;
            }
            for (int i = 0; i < 8; i++) {
                Player p = GetSlotPlayer(i);
                // Clicking a trade badge sends a trade request to that player and clears the
                // selection.
                if (IsOtherPlayer(p) && InterfaceRenderer.IsMouseOver(GetTradeBadgeRect(i))) { selectedSlot = -1; InterfaceRenderer.ClearInput(); ServerMessenger.GetInstance().SendTradeValue(p.Id, null); return; }
            }
            selectedSlot = -1;
        }
        if (InterfaceRenderer.IsMouseOver(menuButtonRect)) { menuOpen = !menuOpen; menuSelection = 0; }
        else if (menuOpen) {
            int count = IsOwner(a) ? 6 : 3;
            for (int r = 0; r < count; r++) { if (GetMenuItemRect(r).Contains(b)) { HandleMenuChoice(a, r); break; } }
            menuOpen = false;
        } else {
            if (BossAutoController.IsBossMode && InterfaceRenderer.IsMouseOver(bossAutoButtonRect)) { InterfaceRenderer.ClearInput(); BossAutoRental.Open(); Platform.jgv(); return; }
            if (InterfaceRenderer.IsMouseOver(exitButtonRect)) { InterfaceRenderer.ClearInput(); a.perform(1009, null); return; }
            if (InterfaceRenderer.IsMouseOver(ReadyButtonRect)) { a.perform(IsOwner(a) || BossRoomScreen.BossType == 7 ? 1008 : 1007, null); }
            else if (IsOwner(a) && InterfaceRenderer.IsMouseOver(betRect)) { a.perform(1026, null); }
            else if (IsOwner(a) && InterfaceRenderer.IsMouseOver(mapCardRect)) { OpenMapPicker(); }
            else {
                bool handled = false;
                for (int x = 0; x < 5; x++) { if (InterfaceRenderer.IsMouseOver(GetSlotRect(x))) { OpenItemPicker(x); handled = true; break; } }
                if (!handled) {
                    for (int y = 0; y < 8; y++) {
                        Player p = GetSlotPlayer(y);
                        // An empty seat below the capacity sends action 7 with the seat index; the
                        // kick badge shows a confirm for the owner.
                        if (p == null && y < playerCapacity && InterfaceRenderer.IsMouseOver(GetSeatRect(y))) { SendRoomAction(7, y); break; }
                        if (p != null && IsOwner(a) && p.Id != a.OwnerIdValue && InterfaceRenderer.IsMouseOver(GetKickBadgeRect(y))) { ConfirmKickPlayer(a, p); break; }
                    }
                }
            }
        }
        InterfaceRenderer.ClearInput();
    }
    /// <summary>
    /// One chat line; ExpiresAt controls only the bubble, while the log keeps the message until it
    /// is pushed out.
    /// </summary>
    private sealed class ChatMessage { public int SenderId; public string SenderName; public string MessageText; public float ExpiresAt; }
    /// <summary>
    /// Handles the codes carried by menu and dialog buttons: 0 only closes, 1 kicks, 5 sends room
    /// action 5, 6 joins an invited room, 8 confirms a friend request, and 9 sends it. Any open
    /// dialog or scene is closed first.
    /// </summary>
    private sealed class RoomMenuHandler : IActionHandler
    {
        public void perform(int a, object v)
        {
            GameMain.ClearDialog(); if (GameMain.Scene.IsOpen) { GameMain.Scene.Close(); }
            BossRoomScreen r = GameMain.BossRoom;
            if (a == 1 && r != null && WaitingRoom.IsOwner(r)) { ServerMessenger.GetInstance().SendKickPlayer((int)v); return; }
            if (a == 5) { WaitingRoom.SendRoomAction(5, (int)v); return; }
            if (a == 8) {
                // The friend list must have loaded at least once, or a player who is already a
                // friend could be offered again.
                if (!WaitingRoom.friendListLoaded) { GameMain.ShowMessage("Đang tải danh sách bạn bè, vui lòng thử lại."); return; }
                if (WaitingRoom.friendIds.Contains((int)v)) { GameMain.ShowMessage("Đã có trong danh sách bạn bè"); return; }
                Player p = WaitingRoom.FindFriendCandidate((int)v);
                if (p == null) { GameMain.ShowMessage("Người chơi đã rời phòng hoặc đã gửi lời mời kết bạn."); return; }
                GameMain.ShowConfirm("Gửi yêu cầu kết bạn với " + p.NameText + "?", new MenuButton("Gửi yêu cầu", WaitingRoom.menuHandler, 9, p.Id), new MenuButton("Hủy", WaitingRoom.menuHandler, 0, null)); return;
            }
            if (a == 9)
            {
                if (WaitingRoom.friendIds.Contains((int)v)) { GameMain.ShowMessage("Đã có trong danh sách bạn bè"); return; }
                Player p = WaitingRoom.FindFriendCandidate((int)v);
                if (p == null) { GameMain.ShowMessage("Người chơi đã rời phòng hoặc đã gửi lời mời kết bạn."); return; }
                // The id is marked pending at once so it leaves the candidate lists. Mode 2 makes
                // the following friend-list reply refresh friendIds without showing a menu.
                WaitingRoom.pendingFriendIds.Add(p.Id); WaitingRoom.friendListRoom = r; WaitingRoom.friendListRoomKey = r.WinCount * 256 + r.LossCount; WaitingRoom.friendListMode = 2; WaitingRoom.friendListTime = Time.realtimeSinceStartup; ServerMessenger.GetInstance().SendFriendAction(1, p.Id); return;
            }
            if (a == 6)
            {
                int[] v2 = (int[])v;
                // An invite is only accepted from outside a room; the join goes out as room
                // settings with the two room numbers and an empty string.
                if (GameMain.CurrentScreen == GameMain.BossRoom) { GameMain.ShowMessage("Hãy rời phòng hiện tại trước khi nhận lời mời."); return; }
                ServerMessenger.GetInstance().SendRoomSettings((sbyte)v2[0], (sbyte)v2[1], "");
            }
        }
    }
}
