/*
 * Runs the paid auto-play rental for boss fights and its settings panel. A status, enable, disable
 * or authorize request goes to the server through Send, and TryReceive applies the reply only if
 * its request number matches the one pending. Tick, called each frame, watches for account
 * changes, timeouts and battle entry, and asks for authorization once per battle. BeginBattle and
 * Finished bracket each fight and count completed matches. Per-gun profiles and shared loop
 * settings live in PlayerPrefs under account-scoped keys. Draw edits a copied draft, and Save
 * writes it back.
 */
using System;
using UnityEngine;

// Boss-auto rental. The paid switch, fight authorization, and quota
// are server decisions.
internal static class BossAutoRental {
    /// <summary>
    /// Per-gun automation settings, stored as JSON. Load clamps every integer field into the range
    /// the panel can produce.
    /// </summary>
    [Serializable] internal sealed class Profile {
        public int boss=1, rebel=2, suicide=3, tie=0, move=96, force=30,
                   turnDelay=0, role=0;
        public bool pow=true, retreat=true, noHeal=false;
    }
    /// <summary>
    /// Outgoing message. The request number is echoed back so TryReceive can match the reply to the
    /// request that is waiting.
    /// </summary>
    [Serializable] private sealed class Request { public int version=1; public int request; public string operation; }
    [Serializable] private sealed class Reply {
        public int version; public int request; public int price;
        public bool enabled, authorized, admin, walletReady; public long balance;
        public string kind, fightId, message;
    }

    internal static bool Enabled { get; private set; }
    internal static bool Authorized { get; private set; }
    internal static bool Visible { get; private set; }
    /// <summary>
    /// serial grows with every request and cancellation; pending holds the number of the one
    /// in-flight request, or 0 when none is waiting.
    /// </summary>
    private static int serial, pending; private static string operation;
    private static float deadline;
    private static bool admin, walletReady, confirm;
    private static long balance; private static int price = 2000;
    internal static string MessageText { get; private set; } = "Chưa kiểm tra ví Coin.";
    private static int account = -1;
    private static bool battleSeen;
    /// <summary>
    /// Screen instance that was current when authorization was granted; CanFight compares it by
    /// reference.
    /// </summary>
    private static BattleScene authorizedScreen;
    private static int selectedGun;
    private static Vector2 scroll;
    private static string help;

    internal static int Completed { get; private set; }

    // Profiles are stored separately for every gun type, including the
    // special guns.
    private static readonly string[] guns = { "Gunner", "Miss 6", "Electric", "King Kong", "Rocketer", "Granos", "Chicky", "Tarzan", "Apache", "Magenta", "Laser", "Iron Man", "Hulk", "Thor", "Loki", "Captain", "Winter Soldier", "Hawkeye", "Ultron", "Monkey" };
    /// <summary>
    /// Picker order: guns 0–9 and special modes 101–109.
    /// </summary>
    private static readonly int[] profileIds = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 101, 102, 103, 104, 105, 106, 107, 108, 109 };
    /// <summary>
    /// A positive Mode maps to 100 + Mode; for example, Mode 3 gives profile 103.
    /// </summary>
    private static int ProfileId(Player p) { return p.Mode <= 0 ? p.GunId : 100 + p.Mode; }
    /// <summary>
    /// Ids 101–109 index guns[id - 90], so 103 gives guns[13] = "Thor". Ids 0–10 index directly,
    /// and any other id gets a generic label with its number.
    /// </summary>
    private static string ProfileName(int id) { return id >= 101 && id <= 109 ? guns[id - 90] : id >= 0 && id <= 10 ? guns[id] : "Vũ khí • đạn #" + id; }

    /// <summary>
    /// Gives, for example, "bossAuto.v1.42.7" for account 42 and gun 7. Key(-1) is used as the
    /// prefix for settings shared by all guns.
    /// </summary>
    private static string Key(int gun) {
        return "bossAuto.v1." + (GameBootstrap2.Navigator == null ? -1 :
            GameBootstrap2.Navigator.AccountId) + "." + gun;
    }

    /// <summary>
    /// A stored value outside [min, max] is clamped when read, not rewritten.
    /// </summary>
    private static int Read(string name, int fallback, int min, int max) {
        return Mathf.Clamp(PlayerPrefs.GetInt(Key(-1) + name, fallback),
                           min, max);
    }

    internal static int MinPlayers { get { return Read("players", 1, 1, 8); } }

    internal static int RepeatDelay { get { return Read("delay", 5, 0, 300); } }

    internal static int ResultDelay { get { return Read("result", 3, 1, 60); } }

    internal static int MaxMatches { get { return Read("limit", 0, 0, 1000); } }

    internal static bool Repeat { get { return Read("repeat", 1, 0, 1) == 1; } }

    internal static bool AutoReady { get { return Read("ready", 1, 0, 1) == 1; } }

    internal static Profile For(Player p) { return Load(ProfileId(p)); }

    private static string cachedKey; private static Profile cachedProfile;
    private static int cachedGun = -1;
    /// <summary>
    /// Single-entry cache, cleared by Save and on account change. The returned object is shared, so
    /// callers that edit it work on a JSON copy (see Open).
    /// </summary>
    private static Profile Load(int gun) {
        string key = Key(gun);
        if (cachedKey == key && cachedGun == gun && cachedProfile != null)
            return cachedProfile;
        Profile p = null;
        // A parse that throws or returns null falls through to a default Profile below.
        try { p = JsonUtility.FromJson<Profile>(
            PlayerPrefs.GetString(key, "")); } catch (Exception) {}
        p = p ?? new Profile();
        p.boss = Mathf.Clamp(p.boss, 0, 3);
        p.rebel = Mathf.Clamp(p.rebel, 0, 3);
        p.suicide = Mathf.Clamp(p.suicide, 0, 3);
        p.role = Mathf.Clamp(p.role, 0, 1);
        p.tie = Mathf.Clamp(p.tie, 0, 2);
        p.move = Mathf.Clamp(p.move, 0, 96);
        p.force = Mathf.Clamp(p.force, 1, 30);
        p.turnDelay = Mathf.Clamp(p.turnDelay, 0, 10);
        cachedGun = gun; cachedKey = key; cachedProfile = p;
        return p;
    }

    /// <summary>
    /// Works only in boss mode. It edits a copy, so the cached profile stays unchanged until Save,
    /// and it asks the server for wallet status.
    /// </summary>
    internal static void Open() {
        if (!BossAutoController.IsBossMode) return;
        Visible = true; confirm = selectingGun = false; help = null;
        Player selected = PlayerManager.GetCurrentPlayer(); selectedGun = selected == null ? 0 : ProfileId(selected);
        draft = JsonUtility.FromJson<Profile>(JsonUtility.ToJson(Load(selectedGun)));
        BossAutoController.ClearState(true); Send("status");
    }

    /// <summary>
    /// Bumping serial makes any reply to an earlier request fail the number check in TryReceive.
    /// </summary>
    internal static void Reset() {
        serial++; pending = 0; confirm = Visible = Authorized = Enabled = false;
        authorizedScreen = null;
        battleSeen = false; Completed = 0; admin = walletReady = false;
        balance = 0; price = 2000;
        MessageText = "Chưa kiểm tra ví Coin.";
    }

    private static bool InBattle { get {
        return (object)GameMain.CurrentScreen == (object)GameMain.GameScreenView &&
               BossAutoController.IsBossMode;
    } }

    /// <summary>
    /// Only one request can be in flight; a call made while one is pending is dropped silently. The
    /// 12-second deadline uses unscaled time, so pausing or slowing the game does not stretch it.
    /// </summary>
    private static void Send(string op) {
        if (pending != 0) return;
        pending = ++serial; operation = op;
        deadline = Time.unscaledTime + 12f;
        ColorBlock p = new ColorBlock(118);
        try {
            p.GetWriter().WriteString(JsonUtility.ToJson(new Request {
                request = pending, operation = op }));
            ServerMessenger.GetInstance().Link.SendMessage(p);
        } catch (Exception) { Fail("Không gửi được yêu cầu thuê. Kiểm tra kết nối."); }
        finally { p.Flush(); }
    }

    /// <summary>
    /// Any failure also turns the rental off and clears controller state, so automation stops
    /// immediately.
    /// </summary>
    private static void Fail(string message) {
        pending = 0; Authorized = Enabled = false; MessageText = message;
        BossAutoController.ClearState(true);
    }

    /// <summary>
    /// Returns false only when the text is not a rental reply, so the caller can route it
    /// elsewhere. Stale or mismatched rental replies are still reported as consumed.
    /// </summary>
    internal static bool TryReceive(string json) {
        Reply r; try { r = JsonUtility.FromJson<Reply>(json); }
                 catch (Exception) { return false; }
        if (r == null || r.kind != "bossAutoRental") return false;
        if (r.version != 1 || pending == 0 || r.request != pending)
            return true; // a rejected reply keeps its old request until timeout
        pending = 0; admin = r.admin;
        walletReady = r.walletReady; balance = r.balance;
        // A missing or non-positive price falls back to 2000.
        price = r.price > 0 ? r.price : 2000;
        Enabled = r.enabled; MessageText = string.IsNullOrEmpty(r.message) ?
            Enabled ? "Đang bật thuê • Đã hoàn thành " + Completed + " ván." :
            "Auto đang tắt. Cài đặt rồi bấm Thuê auto để bắt đầu." : r.message;
        // Authorization holds only if the server enabled and authorized, gave a fight id, and the
        // player is still in the boss battle when the reply arrives. A refusal turns the rental
        // off through Fail.
        if (operation == "authorize") {
            Authorized = r.enabled && r.authorized && !string.IsNullOrEmpty(r.fightId) &&
                InBattle;
            authorizedScreen = Authorized ? GameMain.GameScreenView : null;
            if (!Authorized) Fail(MessageText);
        }
        if (!Enabled) { Authorized = false; BossAutoController.ClearState(true); }
        // A successful enable starts the match count from zero and closes the panel.
        if (operation == "enable" && Enabled) { Completed = 0; Visible = false; }
        return true;
    }

    internal static void Tick() {
        int account = GameBootstrap2.Navigator == null ? -1 : GameBootstrap2.Navigator.AccountId;
        // An account switch drops all rental state and the profile cache, so settings never carry
        // over between accounts.
        if (BossAutoRental.account != account) { Reset();
            BossAutoRental.account = account; cachedKey = null; }
        if (pending != 0 && Time.unscaledTime >= deadline) Fail(
            "Server chưa xác nhận. Auto đã dừng; mở lại để kiểm tra.");
        bool inBattle = InBattle;
        // Leaving battle withdraws authorization and cancels a pending authorize; the serial bump
        // makes its late reply be ignored.
        if (!inBattle && battleSeen) { battleSeen = false; Authorized = false;
            authorizedScreen = null; if (pending != 0 && operation == "authorize") { serial++; pending = 0; } }
        // Entering battle requires a fresh authorization for this fight.
        if (inBattle && !battleSeen) { battleSeen = true; Authorized = false; authorizedScreen = null; }
        // Authorization is requested automatically, but not once the result text is showing, which
        // keeps a finished fight from being billed again.
        if (inBattle && Enabled && !Authorized && pending == 0 &&
            string.IsNullOrEmpty(BattleScene.ResultText)) Send("authorize");
        if (Visible && (!BossAutoController.IsBossMode ||
            (object)GameMain.CurrentScreen != (object)GameMain.GameScreenView &&
            (object)GameMain.CurrentScreen != (object)GameMain.BossRoom)) Visible = false;
    }

    /// <summary>
    /// Also false if the battle screen object was replaced after authorization, or while the panel
    /// is open.
    /// </summary>
    internal static bool CanFight { get {
        return Enabled && Authorized && !Visible &&
               (object)authorizedScreen == (object)GameMain.GameScreenView;
    } }

    internal static bool CanRepeat { get {
        // MaxMatches 0 means no limit; with limit 3, repeating stops once Completed reaches 3.
        return Enabled && Repeat && (MaxMatches == 0 || Completed < MaxMatches);
    } }

    /// <summary>
    /// Clears authorization and the per-battle count flag and drops any in-flight request. Because
    /// battleSeen is reset, Tick treats the next battle frame as a new entry.
    /// </summary>
    internal static void BeginBattle() {
        NeighborSearch.ClearAll();
        Authorized = false; authorizedScreen = null; battleSeen = false;
        countedResult = false;
        if (pending != 0) { serial++; pending = 0; }
        BossAutoController.ClearState(false);
    }

    private static bool countedResult;
    internal static void Finished() {
        // Counts a match only if it was authorized, and only once until BeginBattle resets
        // countedResult.
        if (!Authorized || countedResult) return;
        Completed++; countedResult = true;
        // Stops when repeat is off, the limit is reached, or a non-admin's last reported balance
        // cannot cover the next match. For example, a balance of 1500 against a price of 2000
        // stops the rental.
        if (!Repeat || MaxMatches > 0 && Completed >= MaxMatches ||
            !admin && balance < price) {
            Enabled = false;
            Authorized = false;
            MessageText = !admin && balance < price ?
                "Đã dừng auto: không đủ Coin để thuê ván tiếp." :
                "Đã dừng auto sau " + Completed + " ván.";
            Send("disable");
        }
    }

    /// <summary>
    /// Writes the draft under the selected gun's key and clears the cache, so the next Load reads
    /// the saved values.
    /// </summary>
    private static void Save() {
        PlayerPrefs.SetString(Key(selectedGun), JsonUtility.ToJson(draft));
        PlayerPrefs.Save(); cachedKey = null; BossAutoController.ClearState(true);
    }
    /// <summary>
    /// Saves on close, then clears touch and key state so the click that closed the panel does not
    /// reach the game.
    /// </summary>
    private static void Close() { Save(); Visible = confirm = false; Platform.HideOverlays(); GameMain.ResetTouchState(); GameMain.ClearKeyState(); GameMain.ClearKeyHold(); }

    // UI ---------------------------------------------------------------------
    private static GUIStyle label, title, button;
    private static Profile draft; private static bool selectingGun;
    private static int settingsTab;
    /// <summary>
    /// Draws a rounded, tinted rectangle by stretching the built-in white texture.
    /// </summary>
    private static void Surface(Rect rect, Color color, float radius = 7) {
        GUI.DrawTexture(rect, Texture2D.whiteTexture, ScaleMode.StretchToFill,
                        true, 0, color, 0, radius);
    }
    /// <summary>
    /// The frame is painted only on Repaint, and is highlighted when the pointer is over it and GUI
    /// is enabled. GUI.Button with the label-based style handles the click.
    /// </summary>
    private static bool Hit(string caption, Rect rect) {
        if (Event.current.type == EventType.Repaint) {
            bool inside = rect.Contains(Event.current.mousePosition) &&
                GUI.enabled;
            Surface(rect, inside ? new Color(.25f, .67f, .70f) :
                    new Color(.16f, .34f, .39f), 7);
            Surface(new Rect(rect.x + 1, rect.y + 1, rect.width - 2,
                             rect.height - 2), new Color(.055f, .16f, .21f), 7);
        }
        return GUI.Button(rect, caption, button);
    }
    /// <summary>
    /// Layout: caption at x=12, value button from 184 to 486, help button at 500. Clicking "!"
    /// shows the explanation page.
    /// </summary>
    private static void Row(string caption, string value, string explanation,
                            float y, System.Action change) {
        GUI.Label(new Rect(12, y, 164, 30), caption, label);
        if (Hit(value, new Rect(184, y, 302, 30)))
            change();
        if (Hit("!", new Rect(500, y, 28, 30)))
            help = explanation;
    }
    /// <summary>
    /// Reads the clamped value and steps it, saturating at min or max. PlayerPrefs is written only
    /// when the value changed. For example, delay 299 plus 1 is 300, and another + leaves it at
    /// 300.
    /// </summary>
    private static void Number(string caption, string key, int fallback,
                               int min, int max, int step, string explanation,
                               float y) {
        int value = Read(key, fallback, min, max), next = value;
        GUI.Label(new Rect(12, y, 164, 30), caption, label);
        if (Hit("−", new Rect(184, y, 32, 30)))
            next = Mathf.Max(min, value - step);
        GUI.Label(new Rect(228, y, 210, 30), value == 0 && key == "limit" ?
                  "Không giới hạn" : value.ToString(), label);
        if (Hit("+", new Rect(454, y, 32, 30)))
            next = Mathf.Min(max, value + step);
        if (next != value) { PlayerPrefs.SetInt(Key(-1) + key, next);
            PlayerPrefs.Save(); }
        if (Hit("!", new Rect(500, y, 28, 30))) help = explanation;
    }
    /// <summary>
    /// The click handler inverts the value captured during this draw and stores 0 or 1 under the
    /// shared prefix.
    /// </summary>
    private static void Flag(string caption, string key, string explanation,
                             float y) {
        bool value = Read(key, 1, 0, 1) == 1;
        Row(caption, value ? "Bật" : "Tắt", explanation, y, () => {
            PlayerPrefs.SetInt(Key(-1) + key, value ? 0 : 1);
            PlayerPrefs.Save();
        });
    }

    private static string Priority(int value) {
        return value == 0 ? "Bỏ qua" : "Ưu tiên " + value;
    }

    /// <summary>
    /// Returns true when the panel drew this frame as a modal view, and false when it did not,
    /// including when it drew only the launcher button. Checks run in order: the launcher button
    /// while hidden in battle, then the screen and mode gates, then modal dialogs that own the
    /// view.
    /// </summary>
    internal static bool Draw(bool paintLauncher = false) {
        if (!Visible && BossAutoController.IsBossMode &&
            (object)GameMain.CurrentScreen == (object)GameMain.GameScreenView &&
            GameMain.ActiveDialog == null && !ServerFormsClient.Visible) {
            LauncherButton.DrawButton(paintLauncher);
            return false;
        }
        LauncherButton.ResetPress();
        if (paintLauncher && Visible) return false;
        if (!Visible && (object)GameMain.CurrentScreen == (object)GameMain.BossRoom) return false;
        if (!BossAutoController.IsBossMode || (object)GameMain.CurrentScreen != (object)GameMain.BossRoom &&
            (object)GameMain.CurrentScreen != (object)GameMain.GameScreenView) return false;
        if (!Visible && (GameMain.ActiveDialog != null || ServerFormsClient.Visible)) {
            // Another modal screen owns the view.
            return false;
        }
        // Fixed 960×540 coordinates scale into the device safe area.
        Matrix4x4 oldMatrix = GUI.matrix; Color oldColor = GUI.color; bool oldEnabled = GUI.enabled;
        // Scales the fixed layout to fit the safe area and centers it. For example, a 2340×1080
        // safe area gives scale min(2.4375, 2) = 2 and a horizontal offset of safe.x + 210.
        Rect safe = Screen.safeArea; float scale = Mathf.Min(safe.width / 960, safe.height / 540);
        // safeArea measures y from the bottom while GUI measures it from the top, so the y offset
        // starts from Screen.height - safe.yMax.
        GUI.matrix = Matrix4x4.TRS(new Vector3(safe.x + (safe.width - 960 * scale) / 2,
            Screen.height - safe.yMax + (safe.height - 540 * scale) / 2), Quaternion.identity,
            new Vector3(scale, scale, 1));
        // Styles are created once; the font is reassigned on every call.
        if (label == null) {
            label = new GUIStyle(GUI.skin.label) { fontSize = 15, wordWrap = true,
                richText = false, alignment = TextAnchor.MiddleLeft };
            title = new GUIStyle(label) { fontSize = 21 };
            button = new GUIStyle(GUI.skin.label) { fontSize = 15,
                wordWrap = true, richText = false, alignment = TextAnchor.MiddleCenter,
                padding = new RectOffset(4, 4, 1, 1) };
            button.normal.textColor = Color.white;
            button.hover.textColor = new Color(.52f, 1f, .91f);
            label.normal.textColor = new Color(.81f, .90f, .94f);
            title.normal.textColor = Color.white;
        }
        title.font = button.font = label.font = FontManager.GetUiFont(false);
        // The finally block restores matrix, color and enabled state on every early return inside
        // the panel.
        try {
        if (!Visible) return false;
        // Input is swallowed while the panel is open so touches do not act on the game underneath.
        Platform.HideOverlays(); GameMain.ResetTouchState(); GameMain.ClearKeyState();
        GameMain.ClearKeyHold();
        Surface(new Rect(176, 42, 608, 456), new Color(0, 0, 0, .28f), 13);
        Surface(new Rect(180, 38, 600, 456), new Color(.20f, .49f, .53f), 12);
        Surface(new Rect(181, 39, 598, 454), new Color(.025f, .075f, .115f), 11);
        GUI.Label(new Rect(200, 52, 410, 29), "AUTO BOSS", title);
        if (Hit("×", new Rect(736, 52, 26, 28))) { Close(); return true; }
        GUI.Label(new Rect(200, 86, 525, 24), admin ? "ADMIN • Miễn phí" : price.ToString("N0") + " Coin/ván    •    Số dư " + balance.ToString("N0"), label);
        // Pages take precedence in this order: help text, gun picker, rental confirmation, then
        // the settings tabs.
        if (help != null) {
            GUI.Label(new Rect(204, 132, 550, 240), help, label);
            if (Hit("Đã hiểu", new Rect(354, 402, 252, 34))) help = null;
            return true;
        }
        if (selectingGun) {
            GUI.Label(new Rect(202, 123, 550, 28), "Chọn nhân vật", title);
            for (int i = 0; i < profileIds.Length; i++) { int id = profileIds[i];
                // Four-column grid; i=5 lands at column 1, row 1, so x=341 and y=204. The current
                // draft is saved before switching guns so edits are not lost.
                if (Hit(ProfileName(id), new Rect(200 + i % 4 * 141,
                    164 + i / 4 * 40, 134, 33))) { Save(); selectedGun = id;
                    draft = JsonUtility.FromJson<Profile>(JsonUtility.ToJson(Load(id)));
                    selectingGun = false; }
            }
            if (Hit("Quay lại", new Rect(354, 402, 252, 34))) selectingGun = false;
            return true;
        }
        if (confirm) {
            GUI.Label(new Rect(204, 135, 550, 210), admin ?
                "Bật auto cho các ván tiếp theo? Admin được miễn phí." :
                "Mỗi ván dùng auto mất " + price.ToString("N0") +
                " Coin nạp, kể cả chế độ Chuyên cứu. Server thu khi cấp quyền trong trận. Bật Chơi tiếp sẽ tiếp tục thuê từng ván đến khi tắt, hết Coin hoặc đạt giới hạn. Bạn đồng ý?", label);
            // Confirmation buttons are disabled while a request is pending.
            GUI.enabled = pending == 0;
            if (Hit("Đồng ý thuê", new Rect(202, 398, 270, 36))) { confirm = false; Save(); Send("enable"); }
            if (Hit("Quay lại", new Rect(488, 398, 270, 36))) confirm = false;
            return true;
        }
        string[] sectionTitles = { "Chiến đấu", "Cứu & HP", "Vòng chơi" };
        for (int i = 0; i < sectionTitles.Length; i++) {
            Color before = GUI.color;
            if (settingsTab == i) GUI.color = new Color(.42f, 1f, .91f);
            if (Hit(sectionTitles[i], new Rect(198 + i * 190, 122, 184, 32))) { settingsTab = i; scroll = Vector2.zero; }
            GUI.color = before;
        }
        GUI.Label(new Rect(202, 164, 126, 31), "Nhân vật", label);
        if (Hit(ProfileName(selectedGun), new Rect(332, 164, 390, 31))) selectingGun = true;
        if (Hit("!", new Rect(734, 164, 28, 31))) help = "Cài riêng chiến đấu, Chuyên cứu và tự dùng HP cho từng nhân vật. Auto tự chọn bộ theo nhân vật đang dùng. Vòng chơi dùng chung. Bấm Lưu để áp dụng.";
        // The scroll content height depends on the active tab; switching tabs resets the scroll
        // position.
        float contentHeight = settingsTab == 0 ? 422 : settingsTab == 1 ? 300 : 242;
        scroll = GUI.BeginScrollView(new Rect(196, 206, 570, 210), scroll, new Rect(0, 0, 540, contentHeight));
        try {
        if (settingsTab == 0) {
            // Each click cycles the priority 0→1→2→3→0, where 0 skips the group.
            Row("Boss chính", Priority(draft.boss), "Ưu tiên 1 trước 2 rồi 3. Bỏ qua: không chọn nhóm đó. Boss chính gồm quái ngoài Phiến quân và Cảm tử. Không có đường an toàn thì thử mục tiêu kế tiếp.", 0, () => draft.boss = (draft.boss + 1) % 4);
            Row("Phiến quân", Priority(draft.rebel), "Chọn mức ưu tiên hoặc bỏ qua Phiến quân. Cùng mức thì dùng quy tắc Phân xử.", 38, () => draft.rebel = (draft.rebel + 1) % 4);
            Row("Cảm tử", Priority(draft.suicide), "Ưu tiên bắn Cảm tử. Né Cảm tử là tùy chọn độc lập, kể cả khi bỏ qua bắn.", 76, () => draft.suicide = (draft.suicide + 1) % 4);
            Row("Phân xử", new[] { "Ít máu trước", "Gần nhất trước", "Nhiều máu trước" }[draft.tie], "Phân xử mục tiêu cùng ưu tiên. Nếu bằng nhau chọn gần hơn. Không bắn khi đường đạn nguy hiểm cho đồng đội.", 114, () => draft.tie = (draft.tie + 1) % 3);
            Row("Tự dùng POW", draft.pow ? "Bật" : "Tắt", "Dùng POW khi đủ nộ. Hồi HP được xét trước POW; mỗi lượt chỉ dùng vật phẩm/POW theo quy định server. Chuyên cứu không dùng POW.", 152, () => draft.pow = !draft.pow);
            Row("Né Cảm tử", draft.retreat ? "Bật" : "Tắt", "Trong chế độ chiến đấu, tìm đường lùi khi Cảm tử trong bán kính 100. Chuyên cứu tránh vị trí có Cảm tử gần khi chọn đường.", 190, () => draft.retreat = !draft.retreat);
            // Cycles 0, 24, 48, 72, 96, then back to 0.
            Row("Di chuyển tối đa", draft.move + " đơn vị", "Tổng di chuyển tự động mỗi lượt, từ 0 tới 96, còn bị giới hạn bởi điểm di chuyển thực tế. Áp dụng cả bắn và đi cứu. 0: đứng yên.", 228, () => draft.move = draft.move >= 96 ? 0 : draft.move + 24);
            // 30 wraps to 5; otherwise it adds 5, so a stored 1 becomes 6, then 11.
            Row("Lực tối đa", "" + draft.force, "Lực viên đạn chính, bấm đổi theo bước 5. Lực 2 của đạn tách vẫn do bộ tính chọn. Lực thấp có thể không tới mục tiêu.", 266, () => draft.force = draft.force >= 30 ? 5 : Mathf.Min(30, draft.force + 5));
            // Cycles from 0 to 10 seconds and wraps to 0.
            Row("Chờ đầu lượt", draft.turnDelay + " giây", "Chờ 0–10 giây đầu lượt. Còn 2 giây thì xử lý ngay. Hồi HP ưu tiên trước tính góc bắn.", 304, () => draft.turnDelay = (draft.turnDelay + 1) % 11);
            GUI.Label(new Rect(12, 346, 516, 68), "Các ưu tiên bắn chỉ áp dụng khi chọn Chiến đấu. Granos có phân tán ngẫu nhiên nên đường bắn là ước tính.", label);
        } else if (settingsTab == 1) {
            Row("Vai trò", draft.role == 1 ? "Chuyên cứu" : "Chiến đấu", "Chuyên cứu: không bắn. Tìm xác đồng đội, đi tới trong bán kính 36 rồi bỏ lượt để server cứu (giới hạn server là 40). Tối đa 2 lần/người/trận, hồi 30% HP. Chưa tới được thì tiến gần qua các lượt; không có xác thì tìm chỗ thấp an toàn và chờ.", 0, () => draft.role = 1 - draft.role);
            Row("Tự hồi HP", draft.noHeal ? "Tắt" : "Bật", "Chỉ dùng HP mang trong ba lô trận. Dưới 50% HP dùng bình 50%; dưới 25% ưu tiên bình 100%, hết thì dùng 50%. Chỉ còn một loại/bình thì giữ đến dưới 25%. Không tự mua hoặc lấy từ túi đồ ngoài trận.", 40, () => draft.noHeal = !draft.noHeal);
            GUI.Label(new Rect(12, 88, 516, 76), "HP < 50%  →  dùng bình 50%\nHP < 25%  →  ưu tiên bình 100%\nChỉ còn một loại  →  chờ dưới 25%", label);
            GUI.Label(new Rect(12, 172, 516, 115), "Chuyên cứu vẫn dùng HP khi cần. Chỉ cứu xác còn trong bản đồ và chưa hết lượt cứu; tránh đường bị chặn hoặc Cảm tử áp sát. Không tự dịch chuyển, nhảy qua hố hay tiêu vật phẩm khác.", label);
        } else {
            Flag("Chơi tiếp", "repeat", "Tự về phòng sau kết quả để vào ván tiếp. Tắt: dừng đăng ký sau ván đã thuê.", 0);
            Flag("Tự sẵn sàng", "ready", "Thành viên tự sẵn sàng. Chủ phòng chỉ bắt đầu khi đủ người và mọi người đã sẵn sàng.", 38);
            Number("Chờ ván mới", "delay", 5, 0, 300, 1, "Số giây chờ trong phòng sau kết quả trước khi tự sẵn sàng/bắt đầu.", 76);
            Number("Xem kết quả", "result", 3, 1, 60, 1, "Số giây giữ màn kết quả. Ván thua cũng tính một ván thuê.", 114);
            Number("Tối thiểu người", "players", 1, 1, 8, 1, "Tính cả bạn. Chủ phòng chờ đủ số này và tất cả sẵn sàng.", 152);
            Number("Giới hạn ván", "limit", 0, 0, 1000, 1, "0: không giới hạn. Đếm các ván hoàn thành từ lúc bật thuê. Tới giới hạn thì dừng ở kết quả.", 190);
        }
        } finally { GUI.EndScrollView(); }
        // Save, rent and wallet buttons are disabled while a request is pending.
        GUI.enabled = pending == 0;
        if (Hit("Lưu cài đặt", new Rect(198, 430, 162, 34))) Save();
        // Stopping takes effect locally before the server replies. Enabling is refused on the
        // battle screen, and for non-admins without a ready wallet; otherwise it opens the
        // confirmation page.
        if (Hit(Enabled ? "Dừng thuê" : "Thuê auto", new Rect(370, 430, 220, 34))) {
            if (Enabled) { Authorized = false; BossAutoController.ClearState(true); Send("disable"); }
            else if ((object)GameMain.CurrentScreen == (object)GameMain.GameScreenView) MessageText = "Về phòng chờ để bật thuê cho ván tiếp theo.";
            else if (!admin && !walletReady) MessageText = "Ví Coin chưa sẵn sàng. Chưa thể thuê auto.";
            else confirm = true;
        }
        if (Hit("Kiểm tra ví", new Rect(600, 430, 162, 34))) Send("status");
        // While a reply is awaited, the status line shows a waiting notice instead of the last
        // message.
        GUI.Label(new Rect(200, 465, 560, 25), pending != 0 ? "Đang chờ server…" : MessageText, label);
        return true;
        } finally { GUI.matrix = oldMatrix; GUI.color = oldColor; GUI.enabled = oldEnabled; }
    }
}
