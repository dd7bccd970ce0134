/*
 * Tracks which avatar and frame each player has chosen, fetches and saves those choices through
 * server messages, and draws avatar portraits in IMGUI with an animated frame and a level badge.
 * Drawing calls read a per-player cache through GetSelectionById. When an entry is missing or
 * expired, that lookup sends throttled requests. ApplySyncMessage fills the cache from server
 * replies and also ends a pending local save. Textures and frame animation data are loaded lazily
 * and kept for the life of the class, while Reset clears only the player-related state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class AvatarManager {
	/// <summary>
	/// One cached server answer for a player. ExpiresAt is in realtimeSinceStartup seconds, and
	/// FrameId holds the version number the server sent.
	/// </summary>
	private sealed class CachedSelection {
		public int AvatarId;
		public int FrameId;
		public float ExpiresAt;
	}
	[Serializable]
	private sealed class FrameAnimation {
		public string texture;
		public float fps;
		public int columns = 1;
		public int rows = 1;
		public int frameCount = 1;
	}
	/// <summary>
	/// Upper bound for avatar ids accepted by ApplySyncMessage. TrySave checks the same range with
	/// a literal 30.
	/// </summary>
	public const int MaxAvatarId = 30;
	public static readonly string[] AvatarNames = new string[] {
		"Tân binh", "Nữ ngự lâm", "Lính hỏa mai", "Nữ hải tặc", "Cao bồi", "Nữ cảnh trưởng", "Cận vệ cổ", "Kỹ sư hơi nước", "Xạ thủ thuộc địa", "Nữ sĩ quan cổ",
		"Lính chiến hào", "Nữ liên lạc", "Lính dù", "Nữ kháng chiến", "Trung sĩ", "Nữ trinh sát rừng", "Biệt kích sa mạc", "Nữ hải quân", "Xạ thủ hạng nặng", "Nữ quân y",
		"Chuyên gia bom", "Nữ đặc nhiệm", "Lính sơn cước", "Nữ phi công", "Nữ cyborg", "Robot chiến đấu", "Nữ android", "Pháo thủ mecha", "Lính giáp công nghệ", "Nữ điều khiển drone"
	};
	public static readonly string[] FallbackNames = new string[] { "Đồng sáng" };
	private static readonly Dictionary<int, CachedSelection> selections = new Dictionary<int, CachedSelection>();
	/// <summary>
	/// nextRequestTimes holds when each player's selection may be requested again, which is 8 s
	/// after a request. playerLevels holds the last level seen for each player.
	/// </summary>
	private static readonly Dictionary<int, float> nextRequestTimes = new Dictionary<int, float>();
	private static readonly Dictionary<int, int> playerLevels = new Dictionary<int, int>();
	private static readonly Dictionary<string, Texture2D> textureCache = new Dictionary<string, Texture2D>();
	private static readonly Dictionary<int, FrameAnimation> frameAnimations = new Dictionary<int, FrameAnimation>();
	public static string StatusMessage = "Đang tải lựa chọn từ server…";
	private static GUIStyle badgeStyle;
	/// <summary>
	/// Minimum gap of 0.08 s between any two selection requests, so a screen of uncached players
	/// sends at most about 12 requests per second.
	/// </summary>
	private static float nextRequestTime;
	/// <summary>
	/// Zero when no save is waiting; otherwise the realtime at which an unanswered save is given
	/// up.
	/// </summary>
	private static float saveDeadline;
	/// <summary>
	/// Reading this property has a side effect: once the deadline passes, it clears the deadline
	/// and replaces StatusMessage with a retry prompt.
	/// </summary>
	public static bool IsSavePending { get {
		if (saveDeadline > 0f && Time.realtimeSinceStartup >= saveDeadline) { saveDeadline = 0f; StatusMessage = "Chưa nhận xác nhận. Vui lòng thử lưu lại."; }
		return saveDeadline > 0f;
	} }
	/// <summary>
	/// True once any selection for the local player is cached, even an expired one.
	/// </summary>
	public static bool IsLocalAvatarLoaded { get { return GameBootstrap2.Navigator != null && selections.ContainsKey(GameBootstrap2.Navigator.Id); } }

	/// <summary>
	/// The texture and frame-animation caches survive Reset.
	/// </summary>
	public static void Reset() { selections.Clear(); nextRequestTimes.Clear(); playerLevels.Clear(); nextRequestTime = saveDeadline = 0f; StatusMessage = "Đang tải lựa chọn từ server…"; }
	/// <summary>
	/// Negative levels, such as DrawSlot's default of -1, never overwrite a recorded level.
	/// </summary>
	public static void RecordSlot(int playerId, int level) { if (playerId > 0 && level >= 0) playerLevels[playerId] = level; }
	/// <summary>
	/// The local player's level comes live from Navigator. Other players use the last recorded
	/// value, and -1 means no badge is drawn.
	/// </summary>
	private static int GetLevel(int playerId) { return GameBootstrap2.Navigator != null && playerId == GameBootstrap2.Navigator.Id ? GameBootstrap2.Navigator.Level : (playerLevels.TryGetValue(playerId, out int v) ? v : -1); }
	public static int LocalAvatarId { get { return GetSelectionForPlayer(GameBootstrap2.Navigator).AvatarId; } }
	public static int LocalFrameId { get { return GetSelectionForPlayer(GameBootstrap2.Navigator).FrameId; } }
	public static bool IsLocalPlayer(Player player) { return player != null && GameBootstrap2.Navigator != null && player.Id == GameBootstrap2.Navigator.Id; }
	private static CachedSelection GetSelectionForPlayer(Player player) { return GetSelectionById(player == null ? 0 : player.Id); }
	/// <summary>
	/// Always returns an entry: the cached one even when expired, otherwise avatar 0 and frame 1. A
	/// request goes out only when three conditions hold: the entry is missing or stale, at least
	/// 0.08 s have passed since any request, and this player's 8 s window has elapsed. Ids of 0 or
	/// below never trigger a request.
	/// </summary>
	private static CachedSelection GetSelectionById(int playerId) {
		if (playerId <= 0) return new CachedSelection { AvatarId = 0, FrameId = 1 };
		float now = Time.realtimeSinceStartup;
		selections.TryGetValue(playerId, out CachedSelection v);
		if ((v == null || v.ExpiresAt < now) && now >= nextRequestTime) {
			if (!nextRequestTimes.TryGetValue(playerId, out float next) || next < now) {
				nextRequestTimes[playerId] = now + 8f; nextRequestTime = now + 0.08f; SendRequest(0, playerId, 0);
			}
		}
		return v ?? new CachedSelection { AvatarId = 0, FrameId = 1 };
	}
	/// <summary>
	/// Message -94 carries the action as a signed byte and then the id; only a save (action 1)
	/// appends the extra int. With no link the request is dropped silently, and the message is
	/// flushed whether sending succeeds or throws.
	/// </summary>
	private static void SendRequest(int action, int id, int extra) {
		if (ServerMessenger.GetInstance().Link == null) return;
		ColorBlock message = new ColorBlock(-94);
		try {
			message.GetWriter().WriteSByteValue(action); message.GetWriter().WriteInt(id); if (action == 1) message.GetWriter().WriteInt(extra);
			ServerMessenger.GetInstance().Link.SendMessage(message);
		}
		catch (Exception e) { Debug.LogException(e); }
		finally { message.Flush(); }
	}
	/// <summary>
	/// A save needs the local selection loaded, no save in flight, an avatar from 1 to 30 and frame
	/// 1. On success it starts an 8 s wait, which ends in ApplySyncMessage or in IsSavePending.
	/// </summary>
	public static bool TrySave(int avatarId, int frameId) {
		if (!IsLocalAvatarLoaded) { StatusMessage = "Chưa kết nối dịch vụ avatar trên server."; return false; }
		if (IsSavePending || avatarId < 1 || avatarId > 30 || frameId != 1) return false;
		saveDeadline = Time.realtimeSinceStartup + 8f; StatusMessage = "Đang lưu trên server…"; SendRequest(1, avatarId, frameId); return true;
	}
	/// <summary>
	/// Only replies whose first byte is 1 are read. The third int is stored as FrameId and entries
	/// stay fresh for 120 s. The player's request throttle is cleared, so a later expiry can
	/// re-request at once. A reply for the local player also settles any pending save.
	/// </summary>
	public static void ApplySyncMessage(ByteReader reader) {
		if (reader.ReadByte() != 1) return;
		int player = reader.ReadInt(), avatar = reader.ReadInt(), version = reader.ReadInt();
		if (player <= 0 || avatar < 1 || avatar > MaxAvatarId || version < 1) return;
		selections[player] = new CachedSelection { AvatarId = avatar, FrameId = version, ExpiresAt = Time.realtimeSinceStartup + 120f };
		nextRequestTimes.Remove(player);
		if (GameBootstrap2.Navigator != null && player == GameBootstrap2.Navigator.Id) { saveDeadline = 0f; StatusMessage = "Đã đồng bộ với server"; }
	}
	/// <summary>
	/// Successful loads are cached by path, but failures are not, so a missing texture is retried
	/// on every call. Avatar textures with mipmaps get trilinear filtering and a negative bias,
	/// which keeps downscaled portraits sharper. A missing avatar falls back to avatar 1, and the
	/// path check stops that fallback from recursing.
	/// </summary>
	private static Texture2D LoadTexture(string path) {
		bool isChoice = path.Contains("/avatars/");
		if (!textureCache.TryGetValue(path, out Texture2D value)) {
			value = AssetLoader.Load<Texture2D>(path);
			if (value != null) {
				if (isChoice && value.mipmapCount > 1) {
					value.filterMode = FilterMode.Trilinear; value.mipMapBias = -.5f;
				}
				textureCache[path] = value;
			}
		}
		return value ?? (isChoice && path != "res/gui/identity/avatars/1" ? LoadTexture("res/gui/identity/avatars/1") : null);
	}
	public static Rect SquareRect(Rect rect) { float size = Mathf.Min(rect.width, rect.height); return new Rect(rect.center.x - size / 2f, rect.center.y - size / 2f, size, size); }
	public static bool DrawAvatar(int avatarId, Rect rect) { Texture2D value = LoadTexture("res/gui/identity/avatars/" + avatarId); if (value == null) return false; GUI.DrawTexture(rect, value, ScaleMode.ScaleToFit, true); return true; }
	/// <summary>
	/// Frame data is cached per id. Without an .animation asset, the frame is a single image named
	/// after the id. A frame whose texture is missing is replaced by frame 1.
	/// </summary>
	public static void DrawFrame(Rect rect, int frameId, bool _unused = false) {
		if (frameId < 1) frameId = 1;
		if (!frameAnimations.TryGetValue(frameId, out FrameAnimation animation)) {
			TextAsset asset = AssetLoader.Load<TextAsset>("res/gui/identity/frames/" + frameId + ".animation");
			animation = asset != null ? JsonUtility.FromJson<FrameAnimation>(asset.text) : new FrameAnimation { texture = frameId.ToString() };
			frameAnimations[frameId] = animation ?? new FrameAnimation { texture = frameId.ToString() };
		}
		animation = frameAnimations[frameId];
		Texture2D texture = LoadTexture("res/gui/identity/frames/" + (string.IsNullOrEmpty(animation.texture) ? frameId.ToString() : animation.texture));
		if (texture == null && frameId != 1) { DrawFrame(rect, 1); return; }
		if (texture == null) return;
		int columns = Mathf.Max(1, animation.columns), rows = Mathf.Max(1, animation.rows), count = Mathf.Clamp(animation.frameCount, 1, columns * rows);
		// Unscaled time keeps the animation running when timeScale is changed. With fps 0, the
		// first cell stays on screen.
		int frame = animation.fps > 0f ? Mathf.FloorToInt(Time.unscaledTime * animation.fps) % count : 0;
		// UV origin is bottom-left, so rows count down from the top. Example: with 4 columns, 2
		// rows and frame 5, the cell is column 1, row 1, giving the rect (0.25, 0, 0.25, 0.5).
		GUI.DrawTextureWithTexCoords(rect, texture, new Rect(frame % columns / (float)columns, 1f - (frame / columns + 1) / (float)rows, 1f / columns, 1f / rows), true);
	}
	public static Texture2D GetAvatarTexture(Player player) { CachedSelection profile = GetSelectionForPlayer(player); return LoadTexture("res/gui/identity/avatars/" + (profile.AvatarId > 0 ? profile.AvatarId : 1)); }
	/// <summary>
	/// Converts painter coordinates to screen pixels by adding the painter offset and multiplying
	/// by uiScale.
	/// </summary>
	public static void DrawSlot(GuiPainter painter, int playerId, int headSlot, float x, float y, float size, int level = -1) { RecordSlot(playerId, level); float ratio = GuiPainter.uiScale; DrawAvatarById(playerId, headSlot, new Rect((x + painter.GetOffsetX()) * ratio, (y + painter.GetOffsetY()) * ratio, size * ratio, size * ratio)); }
	public static void DrawAvatarById(int playerId, int headSlot, Rect rect) { CachedSelection profile = GetSelectionById(playerId); DrawAvatarWithFrame(headSlot, rect, profile.AvatarId, profile.FrameId, GetLevel(playerId)); }
	public static void DrawPlayer(Player player, Rect rect) { if (player == null) return; RecordSlot(player.Id, player.Level); CachedSelection profile = GetSelectionForPlayer(player); DrawAvatarWithFrame(player.HeadSlot, rect, profile.AvatarId, profile.FrameId, player.Level); }
	/// <summary>
	/// Negative ids mean the local player's choice. The avatar is inset 9% per side so it sits
	/// inside the frame: a 100 px square gives an 82 px portrait at offset 9. The frame and then
	/// the badge are drawn over it.
	/// </summary>
	public static void DrawAvatarWithFrame(int headSlot, Rect rect, int avatarId = -1, int frameId = -1, int level = -1) { Rect square = SquareRect(rect); if (avatarId < 0) avatarId = LocalAvatarId; if (frameId < 0) frameId = LocalFrameId; float margin = square.width * .09f; Rect inner = new Rect(square.x + margin, square.y + margin, square.width - 2f * margin, square.height - 2f * margin); if (!DrawAvatar(avatarId, inner)) DrawAvatar(1, inner); DrawFrame(square, frameId); DrawLevelBadge(square, level); }
	public static void DrawLevelBadge(Rect rect, int level) {
		// All badge sizes are relative to a 60 px portrait.
		if (level < 0) return; Rect square = SquareRect(rect); float scale = square.width / 60f;
		if (badgeStyle == null) badgeStyle = new GUIStyle { font = FontManager.GetUiFont(false), fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, padding = new RectOffset(), margin = new RectOffset(), clipping = TextClipping.Clip };
		// Font size starts at 19% of the width, capped at 22 and at least 7; a 60 px square gives
		// 11.
		badgeStyle.fontSize = Mathf.Max(7, Mathf.RoundToInt(Mathf.Min(22f, square.width * .19f))); string text = "Lv " + level.ToString(CultureInfo.InvariantCulture);
		float width = Mathf.Min(square.width * .76f, badgeStyle.CalcSize(new GUIContent(text)).x + 8f * scale), height = Mathf.Max(badgeStyle.fontSize + 2f, 14f * scale);
		// The badge sits at the bottom-right corner and is at most 76% of the square wide.
		Rect red = new Rect(square.xMax - width, square.yMax - height, width, height);
		// GUI.color is restored in finally, so the tint set here never leaks into later IMGUI
		// drawing.
		Color old = GUI.color;
		try {
			GUI.color = Color.white;
			float border = Mathf.Max(1f, scale), round = Mathf.Max(2f, 3f * scale);
			// Three layers: a dark translucent outline, a gold rectangle, then a dark fill inset
			// by the border width.
			GUI.DrawTexture(new Rect(red.x - border, red.y - border, red.width + border, red.height + border), Texture2D.whiteTexture,
				ScaleMode.StretchToFill, true, 0f, new Color(0f, 0f, 0f, .85f), 0f, round);
			GUI.DrawTexture(red, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f,
				new Color(1f, .78f, .25f), 0f, round);
			Rect inner = new Rect(red.x + border, red.y + border, red.width - 2f * border, red.height - 2f * border);
			GUI.DrawTexture(inner, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f,
				new Color(.025f, .065f, .1f, 1f), 0f, Mathf.Max(1f, round - border));
			while (badgeStyle.fontSize > 6 && badgeStyle.CalcSize(new GUIContent(text)).x > inner.width) badgeStyle.fontSize--;
			// A black copy shifted down by the border acts as a shadow under the light label.
			badgeStyle.normal.textColor = Color.black;
			GUI.Label(new Rect(red.x, red.y + border, red.width, red.height), text, badgeStyle);
			badgeStyle.normal.textColor = new Color(1f, .96f, .78f); GUI.Label(red, text, badgeStyle);
		} finally { GUI.color = old; }
	}
}
