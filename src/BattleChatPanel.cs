/*
 * Keeps a capped, lock-guarded list of chat messages and draws it with Unity's immediate-mode GUI
 * in two ways: as a small three-line summary and as a full-screen modal panel. Messages enter
 * through AddPlayerMessage, AddSystemMessage and AddChannelMessage. Each is tagged with a kind
 * that the panel's tabs filter on. GetRecentLines and DrawChatContents read the list under
 * messagesLock. Toggle and CloseChat flip the shared IsOpen flag. DrawWindow must run inside an
 * OnGUI pass, where it hosts OnWindow and so DrawChatContents, which lays out the tabs, scroll
 * view, input field and emote picker on every GUI event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class BattleChatPanel {
    /// <summary>
    /// Limit on characters sent or typed. TruncateMessage cuts to it and the emote picker trims to
    /// it, while the text field is given the same 200 as a literal.
    /// </summary>
    private const int MaxMessageLength = 200;

    /// <summary>
    /// Written by the Add methods and read by the drawing code, so every access holds messagesLock.
    /// AddMessage caps it at 250 entries, dropping the oldest first.
    /// </summary>
    private static readonly List<ChatMessage> messages = new List<ChatMessage>();
    private static readonly object messagesLock = new object();
    /// <summary>
    /// Created once by EnsureInputDriver; non-null means the host object already exists.
    /// </summary>
    private static BattleChatInputDriver inputDriver;
    private static Texture2D frameTexture;
    /// <summary>
    /// Normalized UV box around the opaque frame region found by EnsureResources. It is only used
    /// when frameTexture is non-null.
    /// </summary>
    private static Rect frameTexCoords;
    /// <summary>
    /// Set before loading is attempted, so a missing or undecodable image is not retried on later
    /// frames.
    /// </summary>
    private static bool resourcesLoaded;
    private static GUIStyle messageStyle;
    private static GUIStyle nameStyle;
    private static GUIStyle timeStyle;
    private static GUIStyle inputStyle;
    private static GUIStyle hintStyle;
    private static GUIStyle emoteStyle;
    private static string inputText = "";
    private static string statusText = "";
    /// <summary>
    /// Kind of messages shown and the send target: 1 sends with SendChatText and 2 with
    /// SendClanMessage. Tab 0 can never become active.
    /// </summary>
    private static int activeChannel = 1;
    private static Vector2 scrollPosition;
    /// <summary>
    /// Item count from the previous draw. A change triggers the auto-scroll check, and 0 forces a
    /// jump to the bottom.
    /// </summary>
    private static int lastMessageCount;
    /// <summary>
    /// One-shot request to give the text field keyboard focus once it has been drawn.
    /// </summary>
    private static bool focusInput;
    private static bool emotesOpen;
    /// <summary>
    /// True from a mouse-down on the scrollbar track until the next mouse-up the panel sees.
    /// </summary>
    private static bool draggingScrollbar;
    /// <summary>
    /// Whether the previous draw showed the panel; a change from false to true requests focus.
    /// </summary>
    private static bool wasShown;
    public static bool IsOpen;
    /// <summary>
    /// Frame on which Toggle ran, so a mouse release in that same frame does not close the panel
    /// again.
    /// </summary>
    private static int openFrame;
    /// <summary>
    /// Built lazily in DrawRecentLines. EllipsizeToWidth measures with it, so it must exist before
    /// that call.
    /// </summary>
    private static GUIStyle recentLineStyle;

    /// <summary>
    /// Idempotent: only the first call creates the host, which DontDestroyOnLoad keeps across scene
    /// loads.
    /// </summary>
    public static void EnsureInputDriver() {
        if (inputDriver != null) {
            return;
        }
        var host = new GameObject("BattleChatInput");
        UnityEngine.Object.DontDestroyOnLoad(host);
        inputDriver = host.AddComponent<BattleChatInputDriver>();
    }

    /// <summary>
    /// All three must hold: the flag is set, the current screen is the game view, and HUD button 32
    /// is not hidden.
    /// </summary>
    public static bool ShouldShow() {
        return IsOpen && GameMain.CurrentScreen == GameMain.GameScreenView && !BattleHud.IsButtonHidden(32);
    }

    /// <summary>
    /// Opens only when button 32 is visible and the panel was closed. While the button is hidden,
    /// the result is always closed.
    /// </summary>
    public static void Toggle() {
        EnsureInputDriver();
        IsOpen = !BattleHud.IsButtonHidden(32) && !IsOpen;
        openFrame = Time.frameCount;
    }

    /// <summary>
    /// Senders that IsSystemSender recognizes are stored as system messages. GetRecentLines hides
    /// those unless they report a received item.
    /// </summary>
    public static void AddPlayerMessage(string playerName, string message) {
        AddMessage(playerName, message, 1, IsSystemSender(playerName));
    }

    public static void AddSystemMessage(string message) {
        AddMessage("Hệ thống", message, 1, true);
    }

    /// <summary>
    /// Example: for "A đã nhận được Kiếm vào hành trang", start lands just after the prefix and end
    /// at the last suffix, giving "Nhận: Kiếm". The result is null for blank input, a missing
    /// prefix, a suffix that does not come after the prefix, or an empty item. Both searches are
    /// case-insensitive.
    /// </summary>
    public static string ExtractReceivedItem(string message) {
        if (string.IsNullOrWhiteSpace(message)) {
            return null;
        }

        int start = message.IndexOf("đã nhận được ", StringComparison.OrdinalIgnoreCase);
        if (start < 0) {
            return null;
        }

        start += "đã nhận được ".Length;
        int end = message.LastIndexOf(" vào hành trang", StringComparison.OrdinalIgnoreCase);
        if (end <= start) {
            return null;
        }

        string item = message.Substring(start, end - start).Trim();
        return item.Length > 0 ? "Nhận: " + item : null;
    }

    /// <summary>
    /// Removes only kind-1 messages and keeps kind-2 history. It also clears input, status, scroll
    /// and shown state, so the next display refocuses and scrolls to the bottom.
    /// </summary>
    public static void ResetChat() {
        lock (messagesLock) messages.RemoveAll(e => e.kind == 1);
        inputText = "";
        statusText = "";
        scrollPosition = Vector2.zero;
        lastMessageCount = 0;
        wasShown = false;
        emotesOpen = false;
        draggingScrollbar = false;
    }

    /// <summary>
    /// Clearing wasShown makes the next open request focus again, and FocusControl(null) drops
    /// keyboard focus from the text field.
    /// </summary>
    private static void CloseChat() {
        IsOpen = false;
        emotesOpen = false;
        wasShown = false;
        GUI.FocusControl(null);
        // The click or key that closed the panel is used up, so the battle does not take it next.
        Platform.jgv();
        InterfaceRenderer.ClearInput();
    }

    /// <summary>
    /// Only channel 4 is kept, stored as kind 2; every other channel is ignored.
    /// </summary>
    public static void AddChannelMessage(int channel, string speaker, string text) {
        if (channel == 4) {
            AddMessage(speaker, text, 2, IsSystemSender(speaker));
        }
    }

    /// <summary>
    /// Null and whitespace-only names count as system. The three fixed names are compared
    /// case-insensitively after trimming.
    /// </summary>
    public static bool IsSystemSender(string name) {
        name = (name ?? "").Trim();
        return name.Length == 0 || string.Equals(name, "Hệ thống", StringComparison.OrdinalIgnoreCase)
               || string.Equals(name, "Server", StringComparison.OrdinalIgnoreCase)
               || string.Equals(name, "Thông báo", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Blank text is dropped. The stamp is local time at insertion as hours:minutes. Each call adds
    /// one item, so removing a single oldest entry keeps the list at 250 or fewer.
    /// </summary>
    private static void AddMessage(string speaker, string text, int channel, bool system) {
        if (string.IsNullOrWhiteSpace(text)) {
            return;
        }

        lock (messagesLock) {
            messages.Add(new ChatMessage {
                sender = speaker ?? "",
                text = text,
                kind = channel,
                isSystem = system,
                time = DateTime.Now.ToString("HH:mm")
            });
            if (messages.Count > 250) {
                messages.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Converts fractions of root into pixels. For root (100, 50, 400, 200), x .5 and w .25 give x
    /// 300 and width 100.
    /// </summary>
    private static Rect RelativeRect(Rect root, float x, float y, float w, float h) {
        return new Rect(root.x + root.width * x, root.y + root.height * y, root.width * w, root.height * h);
    }

    /// <summary>
    /// Every style starts with zero padding and margin, word wrap on and rich text off; callers
    /// adjust from there.
    /// </summary>
    private static GUIStyle CreateStyle(Font font, int size, Color color, bool bold) {
        return new GUIStyle {
            font = font,
            fontSize = size,
            fontStyle = bold ? FontStyle.Bold : FontStyle.Normal,
            normal = { textColor = color },
            padding = new RectOffset(),
            margin = new RectOffset(),
            wordWrap = true,
            richText = false
        };
    }

    /// <summary>
    /// The body runs once. It finds the rows where more than a quarter of the pixels have alpha
    /// above 128, takes the lowest and highest such rows, then the leftmost and rightmost opaque
    /// pixels between them. That box is stored as normalized coordinates so only the frame itself
    /// is drawn. The styles are built even when the image is missing.
    /// </summary>
    private static void EnsureResources() {
        if (resourcesLoaded) {
            return;
        }

        resourcesLoaded = true;
        string path = RemoteContent.GetStreamPath("battle-controls/chat-frame.png");
        if (File.Exists(path)) {
            Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            if (texture.LoadImage(File.ReadAllBytes(path), false)) {
                Color32[] p = texture.GetPixels32();
                int left = texture.width;
                int bottom = texture.height;
                int right = 0;
                int top = 0;
                for (int y = 0; y < texture.height; y++) {
                    int count = 0;
                    for (int x = 0; x < texture.width; x++) {
                        if (p[y * texture.width + x].a > 128) {
                            count++;
                        }
                    }
                    // For a 200-pixel-wide image, a row qualifies once more than 50 of its pixels
                    // are opaque.
                    if (count > texture.width * 0.25f) {
                        bottom = Math.Min(bottom, y);
                        top = Math.Max(top, y);
                    }
                }
                // Only the rows between the qualifying bottom and top are scanned for the
                // horizontal extent.
                for (int y = bottom; y <= top; y++) {
                    for (int x = 0; x < texture.width; x++) {
                        if (p[y * texture.width + x].a > 128) {
                            left = Math.Min(left, x);
                            right = Math.Max(right, x);
                        }
                    }
                }
                // Width and height add 1 because left..right and bottom..top are inclusive pixel
                // indices. For left 10 and right 189 on a 200-wide image, the width is 0.9.
                frameTexCoords = new Rect(left / (float)texture.width, bottom / (float)texture.height,
                              (right - left + 1) / (float)texture.width, (top - bottom + 1) / (float)texture.height);
                // Uploads the pixels and drops the readable CPU copy, which is safe here because
                // the alpha scan has already finished.
                texture.Apply(false, true);
                texture.filterMode = FilterMode.Bilinear;
                texture.wrapMode = TextureWrapMode.Clamp;
                frameTexture = texture;
            } else {
                UnityEngine.Object.Destroy(texture);
            }
        }

        // These are base sizes; DrawChatContents and DrawRecentLines rescale font sizes every
        // frame.
        Font font = FontManager.GetUiFont(false);
        messageStyle = CreateStyle(font, 14, new Color(.95f, .94f, .9f), false);
        nameStyle = CreateStyle(font, 14, Color.cyan, true);
        timeStyle = CreateStyle(font, 11, new Color(.67f, .69f, .69f), false);
        hintStyle = CreateStyle(font, 12, new Color(.66f, .7f, .71f), false);
        inputStyle = CreateStyle(font, 14, new Color(.98f, .97f, .92f), false);
        // Keeps the input on one line.
        inputStyle.wordWrap = false;
        emoteStyle = CreateStyle(font, 13, new Color(1f, .95f, .8f), true);
        emoteStyle.alignment = TextAnchor.MiddleCenter;
    }

    private static bool HasClan() {
        return Player.Current != null && Player.Current.Clan != null;
    }

    private static string GetOwnName() {
        return GameBootstrap2.Navigator != null ? GameBootstrap2.Navigator.ChatName : "";
    }

    /// <summary>
    /// Trims before cutting. A 250-character message keeps its first 200 characters, and null
    /// becomes an empty string.
    /// </summary>
    public static string TruncateMessage(string message) {
        message = (message ?? "").Trim();
        return message.Length <= MaxMessageLength ? message : message.Substring(0, MaxMessageLength);
    }

    /// <summary>
    /// Channel 1 is always allowed and channel 2 only with a clan. Any other channel, and text that
    /// is blank after truncation, is refused.
    /// </summary>
    public static bool CanSend(int channel, bool hasGuild, string message) {
        return (channel == 1 || (channel == 2 && hasGuild))
               && !string.IsNullOrWhiteSpace(TruncateMessage(message));
    }

    /// <summary>
    /// On refusal, the no-clan notice is shown only when that is the reason; otherwise the status
    /// is cleared. A successful channel-1 send closes the panel, while a channel-2 send keeps it
    /// open with focus requested. If sending throws, the typed text stays and a retry notice
    /// appears.
    /// </summary>
    private static void SendCurrentInput() {
        string toSend = TruncateMessage(inputText);
        if (!CanSend(activeChannel, HasClan(), toSend)) {
            statusText = activeChannel == 2 && !HasClan() ? "Bạn chưa tham gia bang hội." : "";
            return;
        }

        try {
            if (activeChannel == 2) {
                ServerMessenger.GetInstance().SendClanMessage(0, toSend, -1);
            } else {
                ServerMessenger.GetInstance().SendChatText(toSend);
            }
            inputText = "";
            statusText = "";
            focusInput = true;
            if (activeChannel == 1) {
                focusInput = false;
                CloseChat();
            }
        } catch (Exception) {
            statusText = "Chưa gửi được tin nhắn. Vui lòng thử lại.";
        }
    }

    /// <summary>
    /// Binary search for the longest prefix that still fits with an ellipsis. mid rounds up so that
    /// low always moves forward. If even one character plus the ellipsis is too wide, low ends at 0
    /// and only the ellipsis is returned.
    /// </summary>
    private static string EllipsizeToWidth(string value, float width) {
        if (recentLineStyle.CalcSize(new GUIContent(value)).x <= width) {
            return value;
        }

        int low = 0;
        int high = value.Length;
        while (low < high) {
            int mid = (low + high + 1) / 2;
            if (recentLineStyle.CalcSize(new GUIContent(value.Substring(0, mid) + "…")).x <= width) {
                low = mid;
            } else {
                high = mid - 1;
            }
        }
        return value.Substring(0, low) + "…";
    }

    /// <summary>
    /// Reference size; DrawRecentLines scales its layout by rect.width / 208.
    /// </summary>
    public static Rect GetDefaultRect() {
        return new Rect(810f, 8f, 208f, 72f);
    }

    /// <summary>
    /// Walks from newest to oldest and collects up to three lines. Non-system messages of any kind
    /// appear as "sender: text". Kind-1 system messages appear only when ExtractReceivedItem finds
    /// an item. Reversing the list puts the oldest of the three first.
    /// </summary>
    public static string[] GetRecentLines() {
        lock (messagesLock) {
            List<string> visible = new List<string>();
            for (int i = messages.Count - 1; i >= 0 && visible.Count < 3; i--) {
                ChatMessage msg = messages[i];
                if (!msg.isSystem) {
                    visible.Add(msg.sender + ": " + msg.text);
                } else if (msg.kind == 1) {
                    string loot = ExtractReceivedItem(msg.text);
                    if (loot != null) {
                        visible.Add(loot);
                    }
                }
            }
            visible.Reverse();
            return visible.ToArray();
        }
    }

    public static void DrawRecentLines(Rect rect) {
        EnsureResources();
        Color oldColor = GUI.color;
        try {
            ButtonSkin.DrawFrame(rect);
            float scale = rect.width / 208f;
            if (recentLineStyle == null) {
                recentLineStyle = CreateStyle(messageStyle.font, 12, new Color(.97f, .96f, .9f), false);
                recentLineStyle.clipping = TextClipping.Clip;
                recentLineStyle.wordWrap = false;
            }
            // Set on every call because the rect width can change; the size never drops below 9.
            recentLineStyle.fontSize = Math.Max(9, Mathf.RoundToInt(12f * scale));
            string[] lines = GetRecentLines();
            for (int i = 0; i < lines.Length; i++) {
                GUI.Label(new Rect(rect.x + 10f * scale, rect.y + (8 + i * 18) * scale, rect.width - 20f * scale, 20f * scale),
                          EllipsizeToWidth(lines[i], rect.width - 20f * scale), recentLineStyle);
            }
        } finally {
            GUI.color = oldColor;
        }
    }

    /// <summary>
    /// Draws a screen-sized, unstyled window under an identity matrix so the panel uses raw screen
    /// pixels, then raises it above other windows. The previous matrix is restored even if drawing
    /// throws.
    /// </summary>
    public static void DrawWindow() {
        if (!ShouldShow()) {
            return;
        }

        Matrix4x4 oldMatrix = GUI.matrix;
        try {
            GUI.matrix = Matrix4x4.identity;
            GUI.Window(102030, new Rect(0f, 0f, Screen.width, Screen.height), OnWindow, "", GUIStyle.none);
            GUI.BringWindowToFront(102030);
        } finally {
            GUI.matrix = oldMatrix;
        }
    }

    private static void OnWindow(int id) {
        DrawChatContents();
    }

    private static void DrawChatContents() {
        if (!ShouldShow()) {
            wasShown = false;
            return;
        }
        // Focus is requested only on the first shown frame. wasShown is cleared whenever the panel
        // is closed or reset, so reopening refocuses the input.
        if (!wasShown) {
            focusInput = true;
            wasShown = true;
        }

        EnsureResources();
        Matrix4x4 oldMatrix = GUI.matrix;
        Color oldColor = GUI.color;
        try {
            GUI.matrix = Matrix4x4.identity;
            GUI.color = Color.white;
            // Every panel element is placed relative to this rect, with a width of 440 px as the
            // reference for scale.
            Rect root = BattleHud.GetScreenRect(32);
            Event outside = Event.current;
            // Releasing the left button outside the panel closes it and uses up the event, except
            // the release that opened it.
            if (outside.type == EventType.MouseUp && outside.button == 0 && !root.Contains(outside.mousePosition) && Time.frameCount != openFrame) {
                CloseChat();
                outside.Use();
                Platform.jgv();
                return;
            }

            // Example: a root 660 px wide gives a scale of 1.5 and a text size of 21.
            float scale = root.width / 440f;
            // Darkens the whole screen behind the panel at 30% opacity.
            GUI.color = new Color(0f, 0f, 0f, .3f);
            GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), Texture2D.whiteTexture);
            Color panelColor = new Color(1f, 1f, 1f, BattleHud.GetButtonOpacity(32));
            GUI.color = panelColor;
            if (frameTexture != null) {
                GUI.DrawTextureWithTexCoords(root, frameTexture, frameTexCoords, true);
            }

            int textSize = Math.Max(10, Mathf.RoundToInt(14f * scale));
            messageStyle.fontSize = nameStyle.fontSize = inputStyle.fontSize = textSize;
            timeStyle.fontSize = Math.Max(9, Mathf.RoundToInt(11f * scale));
            hintStyle.fontSize = Math.Max(9, Mathf.RoundToInt(11f * scale));

            ButtonSkin.DrawLabeledFrame("×", RelativeRect(root, .884f, .046f, .072f, .09f));
            if (GUI.Button(RelativeRect(root, .884f, .046f, .072f, .09f), GUIContent.none, GUIStyle.none)) {
                CloseChat();
                return;
            }

            // Tab 0 is only painted as a dark block and is never clickable. Tabs 1 and 2 set
            // activeChannel and reset the scroll, the auto-scroll counter and the status. The
            // active tab gets a thin underline.
            for (int i = 0; i < 3; i++) {
                Rect tab = RelativeRect(root, .031f + i * .308f, .17f, .304f, .105f);
                if (i == 0) {
                    GUI.color = panelColor * new Color(0f, 0f, 0f, .38f);
                    GUI.DrawTexture(tab, Texture2D.whiteTexture);
                    GUI.color = panelColor;
                    continue;
                }
                if (GUI.Button(tab, GUIContent.none, GUIStyle.none)) {
                    activeChannel = i;
                    scrollPosition = Vector2.zero;
                    lastMessageCount = 0;
                    statusText = "";
                }
                if (activeChannel == i) {
                    GUI.color = panelColor * new Color(0f, .9f, .95f, .9f);
                    GUI.DrawTexture(new Rect(tab.x + 3 * scale, tab.yMax - 3 * scale, tab.width - 6 * scale, 2 * scale), Texture2D.whiteTexture);
                    GUI.color = panelColor;
                }
            }

            ChatMessage[] items;
            lock (messagesLock) {
                // Copied under the lock so that layout and drawing work on a snapshot while the
                // Add methods may still change the list.
                items = messages.FindAll(e => e.kind == activeChannel).ToArray();
            }

            Rect view = RelativeRect(root, .052f, .302f, .856f, .488f);
            float timeWidth = 43f * scale;
            float spacing = 7f * scale;
            float[] heights = new float[items.Length];
            float contentHeight = 0f;
            // Row height is the larger of one text line plus padding and the wrapped message
            // height in the width left after the time and name columns, plus spacing. The name
            // column is capped at 100 reference units, and the draw loop below reuses these
            // heights.
            for (int i = 0; i < items.Length; i++) {
                float nameWidth = Mathf.Min(100f * scale, nameStyle.CalcSize(new GUIContent(items[i].sender + " : ")).x);
                heights[i] = Mathf.Max(textSize + 4 * scale,
                                       messageStyle.CalcHeight(new GUIContent(items[i].text), view.width - timeWidth - nameWidth - 5f * scale)) + spacing;
                contentHeight += heights[i];
            }
            float maxScroll = Mathf.Max(0f, contentHeight - view.height);
            // When the count changes, the view jumps to the bottom if it was within 80 reference
            // units of it or if this is the first fill. Otherwise the reader keeps their position.
            if (items.Length != lastMessageCount) {
                if (scrollPosition.y >= maxScroll - 80f * scale || lastMessageCount == 0) {
                    scrollPosition.y = maxScroll;
                }
            }
            lastMessageCount = items.Length;
            // Clamped because content can shrink, for example after a tab switch or ResetChat.
            scrollPosition.y = Mathf.Clamp(scrollPosition.y, 0f, maxScroll);
            scrollPosition = GUI.BeginScrollView(view, scrollPosition,
                                     new Rect(0f, 0f, view.width, Mathf.Max(view.height, contentHeight)),
                                     false, false, GUIStyle.none, GUIStyle.none);
            float lineY = 0f;
            string ownName = GetOwnName();
            for (int i = 0; i < items.Length; i++) {
                ChatMessage item = items[i];
                string nameText = item.sender + " : ";
                float nameWidth = Mathf.Min(100f * scale, nameStyle.CalcSize(new GUIContent(nameText)).x);
                // nameStyle is shared, so its colour is set for each row: gold for the player's
                // own name, cyan for everyone else.
                nameStyle.normal.textColor = string.Equals(item.sender, ownName, StringComparison.Ordinal)
                    ? new Color(1f, .78f, .2f)
                    : Color.cyan;
                GUI.Label(new Rect(0f, lineY, nameWidth, heights[i]), nameText, nameStyle);
                GUI.Label(new Rect(nameWidth, lineY, view.width - timeWidth - nameWidth - 5 * scale, heights[i]), item.text, messageStyle);
                GUI.Label(new Rect(view.width - timeWidth, lineY, timeWidth, heights[i]), item.time, timeStyle);
                lineY += heights[i];
            }
            if (items.Length == 0) {
                GUI.Label(new Rect(0f, 0f, view.width, 25 * scale), activeChannel == 2 && !HasClan() ? "Bạn chưa tham gia bang hội." : "Chưa có tin nhắn.", hintStyle);
            }
            GUI.EndScrollView();

            // Custom scrollbar. The handle length is the visible fraction of the content, at least
            // 24 reference units. For a 200 px track, a 100 px view and 400 px of content, the
            // handle is 50 px. Its position maps scrollPosition.y / maxScroll onto the free length
            // of the track.
            Rect bar = RelativeRect(root, .925f, .313f, .018f, .453f);
            float handle = Mathf.Max(24 * scale, bar.height * view.height / Mathf.Max(view.height, contentHeight));
            float handleY = bar.y + (bar.height - handle) * (maxScroll > 0f ? scrollPosition.y / maxScroll : 0f);
            GUI.color = panelColor * new Color(.74f, .8f, .82f);
            GUI.DrawTexture(new Rect(bar.x, handleY, bar.width, handle), Texture2D.whiteTexture,
                            ScaleMode.StretchToFill, true, 0f, GUI.color, 0f, bar.width / 2f);
            GUI.color = panelColor;
            Event scrollEvent = Event.current;
            if (scrollEvent.type == EventType.MouseDown && bar.Contains(scrollEvent.mousePosition)) {
                draggingScrollbar = true;
                scrollEvent.Use();
            }
            // Centres the handle under the pointer. The ratio is clamped to 0..1 and then
            // multiplied by maxScroll. Max(1, ...) avoids dividing by zero when the handle fills
            // the track.
            if (draggingScrollbar && (scrollEvent.type == EventType.MouseDrag || scrollEvent.type == EventType.MouseDown)) {
                scrollPosition.y = Mathf.Clamp01((scrollEvent.mousePosition.y - bar.y - handle / 2f) / Mathf.Max(1f, bar.height - handle)) * maxScroll;
                scrollEvent.Use();
            }
            // Any mouse-up the panel receives ends the drag, even outside the track.
            if (scrollEvent.type == EventType.MouseUp) {
                draggingScrollbar = false;
            }

            // Handled before the text field is drawn, so using the event keeps the field from
            // receiving Enter. The return skips the rest of this pass.
            if (scrollEvent.type == EventType.KeyDown &&
                (scrollEvent.keyCode == KeyCode.Return || scrollEvent.keyCode == KeyCode.KeypadEnter)) {
                SendCurrentInput();
                scrollEvent.Use();
                return;
            }

            Rect fieldRect = RelativeRect(root, .061f, .856f, .566f, .064f);
            // The name lets the focus request and the placeholder check find this field.
            GUI.SetNextControlName("BattleChatInput");
            inputText = GUI.TextField(fieldRect, inputText, 200, inputStyle);
            // The placeholder shows only while the field is empty and unfocused.
            if (inputText.Length == 0 && GUI.GetNameOfFocusedControl() != "BattleChatInput") {
                GUI.Label(fieldRect, "Nhập tin nhắn...", hintStyle);
            }
            // Focus is requested after the named control exists in this pass.
            if (focusInput) {
                GUI.FocusControl("BattleChatInput");
                focusInput = false;
            }

            ButtonSkin.DrawLabeledFrame("Gửi", RelativeRect(root, .753f, .835f, .201f, .102f));
            ButtonSkin.DrawLabeledFrame(":)", RelativeRect(root, .658f, .847f, .064f, .081f));
            // Invisible buttons lie over the frames drawn just above, so the frames give the look
            // and these buttons take the clicks.
            if (GUI.Button(RelativeRect(root, .753f, .835f, .201f, .102f), GUIContent.none, GUIStyle.none)) {
                SendCurrentInput();
            }
            if (GUI.Button(RelativeRect(root, .658f, .847f, .064f, .081f), GUIContent.none, GUIStyle.none)) {
                emotesOpen = !emotesOpen;
            }
            if (emotesOpen) {
                Rect box = RelativeRect(root, .550f, .710f, .400f, .100f);
                GUI.color = panelColor * new Color(.015f, .08f, .1f, .98f);
                GUI.DrawTexture(box, Texture2D.whiteTexture);
                GUI.color = panelColor;
                string[] emotes = { ":)", ":D", ";)", ":(", "<3", "gg" };
                for (int i = 0; i < emotes.Length; i++) {
                    if (GUI.Button(new Rect(box.x + i * box.width / emotes.Length, box.y,
                                            box.width / emotes.Length, box.height), emotes[i], emoteStyle)) {
                        // Appending ":)" to "hi" gives "hi :)". On empty input, Trim removes the
                        // leading space and leaves ":)".
                        inputText = (inputText + " " + emotes[i]).Trim();
                        if (inputText.Length > MaxMessageLength) {
                            inputText = inputText.Substring(0, MaxMessageLength);
                        }
                        emotesOpen = false;
                        focusInput = true;
                    }
                }
            }

            if (statusText.Length > 0) {
                GUI.Label(RelativeRect(root, .060f, .785f, .830f, .040f), statusText, hintStyle);
            }

            if (scrollEvent.type == EventType.KeyDown && scrollEvent.keyCode == KeyCode.Return) {
                SendCurrentInput();
                scrollEvent.Use();
            } else if (scrollEvent.type == EventType.KeyDown && scrollEvent.keyCode == KeyCode.Escape) {
                // Escape closes the panel, and using the event keeps it from reaching other
                // handlers.
                CloseChat();
                scrollEvent.Use();
            }
        } finally {
            GUI.matrix = oldMatrix;
            GUI.color = oldColor;
        }
    }

    /// <summary>
    /// kind is the tab an entry belongs to (AddMessage writes 1 or 2), and time is the preformatted
    /// hours:minutes stamp.
    /// </summary>
    private sealed class ChatMessage {
        public string sender;
        public string text;
        public string time;
        public int kind;
        public bool isSystem;
    }
}
