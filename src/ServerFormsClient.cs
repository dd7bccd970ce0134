/*
 * Runs server-defined forms by sending JSON requests ("hello", "open", "action") over the server
 * link and applying JSON replies that must echo the number of the request awaited. Each reply can
 * refresh the toolbar, show a validated form, hand off to a built-in screen, close, or show a
 * message. The code keeps one shared static state: serial and pending match replies to requests;
 * waiting and deadline set a 12-second timeout; visible, current, token and values hold the open
 * form. EnsureReady sends a hello until a reply sets Ready, Open asks for a form, Receive applies
 * replies, and Draw renders each GUI frame and submits. Close and Reset clear the state; Reset
 * also drops Ready and the toolbar.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Scripting;

public static class ServerFormsClient
{
    /// <summary>
    /// One form row; value seeds the edited text, and choices supply the options for the select,
    /// list and table types.
    /// </summary>
    [Serializable] [Preserve] public class Field {
        public string id;
        public string type;
        public string label;
        public string value;
        public bool required;
        public int maxLength;
        public int min;
        public int max;
        public string[] choices;
    }
    /// <summary>
    /// A form button; a non-empty confirm text makes the user confirm before the action is
    /// submitted.
    /// </summary>
    [Serializable] [Preserve] public class Action { public string id; public string label; public string kind; public string target; public string confirm; }
    [Serializable] [Preserve] public class Form {
        public string id;
        public string title;
        public string text;
        public string closeLabel;
        public int minLevel;
        public bool enabled;
        public Field[] fields;
        public Action[] actions;
    }
    [Serializable] [Preserve] public class Value { public string id; public string value; }
    /// <summary>
    /// Outgoing message; Send fills request with a fresh serial, and version stays 1 unless set.
    /// </summary>
    [Serializable] [Preserve] public class Request {
        public int request;
        public string operation;
        public string form;
        public string token;
        public string action;
        public Value[] values;
        public int version = 1;
    }
    [Serializable] [Preserve] public class Entry { public string id; public string label; public string icon; public string form; public bool enabled; }
    /// <summary>
    /// Incoming message; request 0 with kind "form" or "builtin" is accepted as unsolicited
    /// navigation once Ready.
    /// </summary>
    [Serializable] [Preserve] public class Reply {
        public int version;
        public int request;
        public string kind;
        public string token;
        public string builtin;
        public string message;
        public Form form;
        public Entry[] toolbar;
        public Value[] arguments;
    }
    /// <summary>
    /// Handles carousel buttons: action code 0 is the close button, and any other code carries the
    /// chosen Action as value.
    /// </summary>
    sealed class MenuActions : IActionHandler {
        public void perform(int action, object value)
        {
            if (action == 0) { Close(); return; }
            var item = value as Action;
            // Ignored while a request is in flight or when no form is held.
            if (item == null || waiting || current == null) return;
            if (GameMain.Scene != null) GameMain.Scene.Close();
            // visible is set so that Draw shows the wait, the status or the confirmation prompt;
            // Draw keeps a horizontal menu open only while confirmation is set.
            if (string.IsNullOrEmpty(item.confirm)) { visible = true; Submit(item); }
            else { confirmation = item; visible = true; }
        }
    }
    /// <summary>
    /// Field id to its current string value, seeded from each form reply and read back by Submit
    /// and Draw.
    /// </summary>
    static readonly Dictionary<string, string> values = new Dictionary<string, string>();
    static readonly IActionHandler menuActions = new MenuActions();
    public static Entry[] Toolbar { get; private set; } = new Entry[0];
    static float nextHello;
    /// <summary>
    /// serial grows on every send, close, reset and unsolicited reply; pending holds the serial of
    /// the reply awaited, or 0 when none is.
    /// </summary>
    static int serial, pending;
    /// <summary>
    /// ownsWait is true only when Send showed the toast, so EndWait clears a toast only if this
    /// class put it up.
    /// </summary>
    static bool visible, waiting, ownsWait;
    static float deadline;
    static Form current;
    static string token, status, lastForm;
    static Action confirmation;
    static Vector2 scroll;
    static GUIStyle titleStyle, labelStyle, buttonStyle;
    static GUISkin observedSkin;
    public static bool Ready { get; private set; }
    static void EndWait()
    {
        if (!ownsWait) return;
        Toast.Clear();
        ownsWait = false;
    }
    public static bool WaitingForServer { get { return visible && waiting; } }
    public static bool Visible { get { return visible; } }
    /// <summary>
    /// Incrementing serial and zeroing pending makes any late reply fail the match in Receive.
    /// </summary>
    public static void Reset()
    {
        EndWait();
        Ready = false; Toolbar = new Entry[0]; nextHello = 0; serial++;
        pending = 0; visible = waiting = false; current = null; confirmation = null;
        values.Clear(); lastForm = status = token = null;
    }
    /// <summary>
    /// Sends a hello at most once every 30 seconds and never while the panel is visible. Example: a
    /// call at t=100 sets nextHello to 130, and calls before then return at once.
    /// </summary>
    public static void EnsureReady()
    {
        if (visible || Time.realtimeSinceStartup < nextHello) return;
        // A request still within its deadline is not replaced.
        if (waiting && Time.realtimeSinceStartup <= deadline) return;
        nextHello = Time.realtimeSinceStartup + 30;
        waiting = false;
        Send(new Request { operation = "hello" });
    }
    /// <summary>
    /// The first enabled entry with that id opens its form; "menu" falls back to the form with that
    /// id even when the toolbar lacks it.
    /// </summary>
    public static void OpenToolbar(string id)
    {
        foreach (var item in Toolbar)
            if (item.enabled && item.id == id) { Open(item.form); return; }
        if (id == "menu") Open("menu");
    }
    /// <summary>
    /// The panel is shown before the reply arrives, so Draw holds input during the wait; lastForm
    /// feeds the retry button.
    /// </summary>
    public static void Open(string id)
    {
        if (string.IsNullOrEmpty(id)) return;
        if (GameMain.Scene != null) GameMain.Scene.Close();
        UpgradeState.ResetUpgradeState();
        if (GameMain.CurrentScreen == GameMain.SplashScreen) ActionHud.CommitPendingInput();
        visible = true;
        lastForm = id;
        confirmation = null;
        scroll = Vector2.zero;
        Send(new Request { operation = "open", form = id });
    }
    /// <summary>
    /// The same new serial goes into the request and into pending, so only the reply that echoes it
    /// is accepted.
    /// </summary>
    static void Send(Request request)
    {
        request.request = pending = ++serial;
        waiting = true;
        deadline = Time.realtimeSinceStartup + 12;
        status = null;
        // The toast shows only for visible requests, so background hellos stay silent.
        if (visible)
        {
            Toast.ShowStatus();
            ownsWait = true;
        }
        // The packet is flushed in finally whether or not the send succeeded.
        ColorBlock packet = new ColorBlock(127);
        try {
            var json = JsonUtility.ToJson(request);
            // JSON over 6000 UTF-8 bytes goes to the catch block, which drops the wait and sets a
            // status message.
            if (Encoding.UTF8.GetByteCount(json) > 6000) throw new ArgumentException();
            packet.GetWriter().WriteUtf8String(json);
            ServerMessenger.GetInstance().Link.SendMessage(packet);
        } catch (Exception) {
            EndWait();
            waiting = false; pending = 0;
            status = "Chưa gửi được yêu cầu. Kiểm tra kết nối.";
        } finally { packet.Flush(); }
    }
    /// <summary>
    /// Accepts a form only with an id of 1 to 64 characters, a title of at most 120, at most 32
    /// fields and 32 actions, unique non-empty field ids, maxLength from 0 to 500, one of seven
    /// field types, and 1 to 64 choices for choice types. Receive seeds one value per field id, and
    /// Draw and Submit rely on that.
    /// </summary>
    static bool Valid(Form f)
    {
        if (f == null || string.IsNullOrEmpty(f.id) || f.id.Length > 64 || f.title == null || f.title.Length > 120 ||
            f.fields == null || f.fields.Length > 32 || f.actions == null || f.actions.Length > 32) return false;
        HashSet<string> ids = new HashSet<string>();
        foreach (var field in f.fields) {
            if (field == null || string.IsNullOrEmpty(field.id) || !ids.Add(field.id) || field.maxLength < 0 || field.maxLength > 500) return false;
            if (field.type != "text" && field.type != "number" && field.type != "toggle" && field.type != "select" &&
                field.type != "label" && field.type != "list" && field.type != "table") return false;
            if ((field.type == "select" || field.type == "list" || field.type == "table") && (field.choices == null || field.choices.Length < 1 || field.choices.Length > 64)) return false;
        }
        // Cleared so that action ids are checked apart from field ids.
        ids.Clear();
        foreach (var item in f.actions) {
            // Action ids must be unique and labels from 1 to 100 characters.
            if (item == null || string.IsNullOrEmpty(item.id) || !ids.Add(item.id) || string.IsNullOrEmpty(item.label) || item.label.Length > 100) return false;
        }
        return true;
    }
    public static void Receive(string json)
    {
        // Replies over 24000 characters are dropped, and BossAutoRental gets the first chance to
        // consume the JSON.
        if (json == null || json.Length > 24000) return;
        if (BossAutoRental.TryReceive(json)) return;
        Reply reply;
        try { reply = JsonUtility.FromJson<Reply>(json); } catch (Exception) { return; }
        // Malformed JSON and any version other than 1 are dropped without a message.
        if (reply == null || reply.version != 1) return;
        bool unsolicitedNavigation = reply.request == 0 && Ready && (reply.kind == "form" || reply.kind == "builtin");
        // A solicited reply must match pending while still waiting, so replies after a timeout,
        // Close or Reset are ignored.
        if (!unsolicitedNavigation && (reply.request != pending || !waiting)) return;
        // An unsolicited reply is taken even during a wait; pending is zeroed below, so the reply
        // to that request is then dropped.
        if (unsolicitedNavigation) { ++serial; visible = true; }
        Ready = true;
        // The toolbar is replaced only when sent with at most 9 entries, keeping only enabled ones
        // with a form and an icon; a longer list leaves the old toolbar.
        if (reply.toolbar != null && reply.toolbar.Length <= 9) {
            var visibleToolbar = new List<Entry>();
            foreach (var entry in reply.toolbar)
                if (entry != null && entry.enabled && !string.IsNullOrEmpty(entry.form) && !string.IsNullOrEmpty(entry.icon)) visibleToolbar.Add(entry);
            Toolbar = visibleToolbar.ToArray();
        }
        EndWait();
        pending = 0; waiting = false; status = null; confirmation = null;
        // "ready" only updates Ready and the toolbar.
        if (reply.kind == "ready") return;
        if (reply.kind == "form") {
            // An invalid form or a missing token leaves any current form in place and shows a
            // status message.
            if (!Valid(reply.form) || string.IsNullOrEmpty(reply.token)) { status = "Giao diện không tương thích."; return; }
            visible = true;
            current = reply.form; token = reply.token; lastForm = current.id;
            scroll = Vector2.zero;
            values.Clear();
            // Null field values become "".
            foreach (var field in current.fields) values[field.id] = field.value ?? "";
            // A "menu" or "functions" form with no fields goes to the carousel; current and token
            // stay set so carousel buttons can still submit.
            if (HorizontalMenu(current)) { ShowHorizontalMenu(); visible = false; return; }
        } else if (reply.kind == "builtin") {
            // On failure the panel is reshown with current null, so the next Draw closes it and
            // passes the status to ShowMessage.
            visible = false;
            current = null; token = null;
            if (GameMain.Menu != null) { GameMain.Menu.CloseMenu(); GameMain.Menu.isActive = false; }
            if (GameMain.SubMenu != null) GameMain.SubMenu.isActive = false;
            if (!OpenBuiltin(reply.builtin, reply.arguments)) { visible = true; status = "Màn hình này chưa sẵn sàng trong trạng thái hiện tại."; }
            return;
        } else if (reply.kind == "close") Close();
        else status = reply.message ?? "Chưa thực hiện được yêu cầu.";
    }
    /// <summary>
    /// Sends the value of each field except label and table rows, along with the token from the
    /// form reply; it does nothing while waiting.
    /// </summary>
    static void Submit(Action action)
    {
        if (waiting || current == null || string.IsNullOrEmpty(token)) return;
        List<Value> changed = new List<Value>();
        foreach (var field in current.fields)
            if (field.type != "label" && field.type != "table") changed.Add(new Value { id = field.id, value = values[field.id] });
        Send(new Request { operation = "action", token = token, action = action.id, values = changed.ToArray() });
    }
    /// <summary>
    /// Besides clearing form state, it drops GUI focus, touch and key state and hides the keyboard,
    /// so no input carries over into the game.
    /// </summary>
    static void Close()
    {
        EndWait();
        ++serial; pending = 0; visible = waiting = false; current = null; confirmation = null;
        values.Clear(); status = token = null;
        GUI.FocusControl(null);
        GameMain.ResetTouchState(); GameMain.ClearKeyState(); GameMain.ClearKeyHold(); Platform.HideKeyboard();
    }
    static bool HorizontalMenu(Form form)
    { return form != null && (form.id == "menu" || form.id == "functions") && form.fields.Length == 0; }
    /// <summary>
    /// Builds one carousel button per action with code 1 and a final close button with code 0,
    /// labelled closeLabel or Strings.Close().
    /// </summary>
    static void ShowHorizontalMenu()
    {
        if (GameMain.Scene == null) GameMain.Scene = new ItemCarousel();
        GameMain.Scene.Close();
        ObjectList m = new ObjectList();
        foreach (var item in current.actions) m.Add(new MenuButton(item.label, menuActions, 1, item));
        m.Add(new MenuButton(current.closeLabel ?? Strings.Close(), menuActions, 0, null));
        GameMain.Scene.Initialize(m, 0);
    }
    /// <summary>
    /// Returns true when a screen was opened or a request sent. "shot.settings" also works on the
    /// game screen, room keys go to WaitingRoom, and the rest need the splash screen.
    /// </summary>
    static bool OpenBuiltin(string key, Value[] arguments)
    {
        if (key == "shot.settings" && (GameMain.CurrentScreen == GameMain.GameScreenView || GameMain.CurrentScreen == GameMain.SplashScreen)) { new ShotSettingsDialog().Show(); return true; }
        if (key == "maps" || key == "room.items" || key == "room.invite") return WaitingRoom.HandleCommand(key);
        if (GameMain.CurrentScreen != GameMain.SplashScreen) return false;
        if (GameMain.Menu == null) GameMain.Menu = new ActionMenu();
        // Missing or non-numeric arguments come back as -1, so the player cases need at least 1
        // and "npc" needs 0 or more.
        int playerId = Argument(arguments, "playerId");
        int itemSlot = Argument(arguments, "itemSlot");
        int npcId = Argument(arguments, "npcId");
        switch (key) {
            case "player.info": if (playerId < 1) return false; ServerMessenger.GetInstance().SendTradeValue(playerId, null); return true;
            case "player.menu": if (playerId < 1) return false; ServerMessenger.GetInstance().SendEmptyTrade(playerId); return true;
            case "ranking.details": if (playerId < 1) return false; ServerMessenger.GetInstance().SendItemDetail(playerId); return true;
            case "trade": if (playerId < 1) return false; ServerMessenger.GetInstance().SendTradeAction(0, playerId, -1, -1); return true;
            case "npc": if (npcId < 0) return false; ServerMessenger.GetInstance().SendNpcInteract(npcId); return true;
            case "item.details": return MainMenuUi.TryUseBagItem(itemSlot);
            // The slot must index a non-null item in Player.Items.
            case "item.sell": if (Player.Items == null || itemSlot < 0 || itemSlot >= Player.Items.Length || Player.Items[itemSlot] == null) return false; new QuantityDialog(Player.Items[itemSlot], itemSlot, true, null).SwitchToMe(); return true;
            case "clan.shop": ServerMessenger.GetInstance().SendClanShopPage(0); return true;
            case "clan.status": ServerMessenger.GetInstance().SendClanShopRefresh(); return true;
            case "shot.settings": new ShotSettingsDialog().Show(); return true;
            case "equipment": MainMenuUi.OpenEquipmentTab(); return true;
            case "inventory": MainMenuUi.OpenTabByCode(2); return true;
            case "storage": MainMenuUi.OpenTabByCode(3); return true;
            case "tasks": MainMenuUi.OpenTabByCode(0); return true;
            case "info": MainMenuUi.OpenInfoTab(); return true;
            case "settings": MainMenuUi.OpenSettingsTab(); return true;
            case "chat": MainMenuUi.OpenMailTab(); return true;
            case "mail": MailboxPanel.Open(); return true;
            case "shop": ServerMessenger.GetInstance().SendRequestShopData(); return true;
            case "friends": GameMain.SplashScreen.perform(16, null); return true;
            case "clan": GameMain.SplashScreen.perform(15, null); return true;
            case "ranking": GameMain.SplashScreen.perform(17, null); return true;
            case "achievements": ServerMessenger.GetInstance().SendTradeOpen(); return true;
            case "partner": ServerMessenger.GetInstance().SendCancelRequest(); return true;
            case "zones": ServerMessenger.GetInstance().SendTradeAccept(); return true;
            case "rooms": ServerMessenger.GetInstance().SendDefaultEmptyRoom(); return true;
            case "map.filter": ServerMessenger.GetInstance().SendTradeOpenWindow(); return true;
            case "money.filter": ServerMessenger.GetInstance().SendTradeWindowClose(); return true;
            case "gems.embed": GemWorkshop.Open(0, null); return true;
            case "gems.merge": GemWorkshop.Open(1, null); return true;
            case "gems.remove": GemWorkshop.Open(2, null); return true;
            case "gems.drill": GemWorkshop.Open(3, null); return true;
            case "workshop.upgrade": UpgradeState.BeginUpgrade(0); return true;
            case "workshop.evolve": UpgradeState.BeginUpgrade(1); return true;
            case "workshop.transfer": UpgradeState.BeginUpgrade(2); return true;
            case "logout": GameMain.Menu.OpenMenuByIndex(7); return true;
            default: return false;
        }
    }
    /// <summary>
    /// Returns the first matching entry whose value parses; entries that fail to parse are skipped.
    /// Example: ("playerId","x") then ("playerId","42") gives 42.
    /// </summary>
    static int Argument(Value[] args, string id)
    {
        if (args != null) foreach (var item in args) { if (item == null || item.id != id) continue; int value; if (int.TryParse(item.value, out value)) return value; }
        return -1;
    }
    /// <summary>
    /// Splits on tabs, draws at most 8 columns and splits 620 units evenly among them; 4 columns
    /// get 155 each.
    /// </summary>
    static void TableRow(string row, GUIStyle style)
    {
        var columns = row.Split('\t');
        var count = Mathf.Min(8, columns.Length);
        GUILayout.BeginHorizontal();
        for (var i = 0; i < count; i++) GUILayout.Label(columns[i], style, GUILayout.Width(620f / Mathf.Max(1, count)));
        GUILayout.EndHorizontal();
    }
    /// <summary>
    /// Returns true when the panel took the frame, false when nothing is shown.
    /// </summary>
    public static bool Draw()
    {
        if (!visible) return false;
        // Reaching the game screen closes any form.
        if (GameMain.GameScreenView != null && GameMain.CurrentScreen == GameMain.GameScreenView) { Close(); return false; }
        // After the 12-second deadline the wait is dropped, and zeroing pending makes a late reply
        // be ignored.
        if (waiting && Time.realtimeSinceStartup > deadline)
        {
            EndWait();
            waiting = false; pending = 0; status = "Chưa nhận được kết quả. Mở lại form để kiểm tra trước khi thử tiếp.";
        }
        // Keys and the keyboard are cleared every frame so game input does not act under the
        // panel.
        Platform.HideKeyboard();
        GameMain.ClearKeyState();
        GameMain.ClearKeyHold();
        // With no form, or with a horizontal menu and no confirmation, nothing is drawn; once not
        // waiting it closes and shows any status through ShowMessage.
        if (current == null || HorizontalMenu(current) && confirmation == null) {
            if (!waiting) { var shown = status; Close(); if (!string.IsNullOrEmpty(shown)) GameMain.ShowMessage(shown); }
            return true;
        }
        // Saved GUI state is restored in finally, including after the early return from the close
        // button.
        Matrix4x4 oldMatrix = GUI.matrix; Color oldColor = GUI.color; bool oldEnabled = GUI.enabled;
        try {
            GUI.color = new Color(0f, 0f, 0f, .78f); GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height), Texture2D.whiteTexture); GUI.color = Color.white;
            // Lays out a virtual 960x540 area scaled evenly and centred. Example: at 1920x1200 the
            // scale is 2 and the offset is (0, 60).
            float scale = Mathf.Min(Screen.width/960f, Screen.height/540f);
            GUI.matrix = Matrix4x4.TRS(new Vector3((Screen.width-960*scale)/2, (Screen.height-540*scale)/2), Quaternion.identity, new Vector3(scale,scale,1));
            GUI.DrawTexture(new Rect(130,20,700,500), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color(.12f,.39f,.43f), 0, 12);
            GUI.DrawTexture(new Rect(133,23,694,494), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0, new Color(.025f,.12f,.15f), 0, 10);
            // Styles are rebuilt when the skin changes; richText is off so server text shows as
            // plain text.
            if (observedSkin != GUI.skin || titleStyle == null) {
                observedSkin = GUI.skin;
                titleStyle = new GUIStyle(GUI.skin.label) { fontSize = 24, alignment = TextAnchor.MiddleLeft, richText = false };
                labelStyle = new GUIStyle(GUI.skin.label) { fontSize = 18, wordWrap = true, richText = false };
                buttonStyle = new GUIStyle(GUI.skin.button) { fontSize = 18, wordWrap = true, richText = false };
            }
            GUIStyle title = titleStyle, label = labelStyle, button = buttonStyle;
            GUI.Label(new Rect(152,30,570,40), current == null ? "…" : current.title, title);
            if (GUI.Button(new Rect(730,32,76,34), current == null ? "×" : current.closeLabel ?? "×", button)) { Close(); return true; }
            GUILayout.BeginArea(new Rect(152,82,656,420));
            scroll = GUILayout.BeginScrollView(scroll);
            if (!string.IsNullOrEmpty(status)) GUILayout.Label(status, label);
            // All controls are disabled while a request is in flight.
            GUI.enabled = !waiting;
            if (confirmation != null) {
                GUILayout.Label(confirmation.confirm, label);
                // confirmation is cleared before submitting so the prompt does not come back after
                // the reply.
                if (GUILayout.Button(confirmation.label, button, GUILayout.Height(42))) { var action = confirmation; confirmation = null; Submit(action); }
                if (GUILayout.Button(current.closeLabel ?? "×", button, GUILayout.Height(38))) confirmation = null;
            } else if (current != null) {
                if (!string.IsNullOrEmpty(current.text)) GUILayout.Label(current.text, label);
                foreach (var field in current.fields) {
                    if (field.type != "toggle") GUILayout.Label(field.label ?? "", label);
                    string current = values[field.id];
                    // Toggles store "true" or "false", tables draw value as a header row above
                    // their choices, and text fields default to a 500-character limit when
                    // maxLength is 0.
                    if (field.type == "label") GUILayout.Label(current, label);
                    else if (field.type == "toggle") values[field.id] = GUILayout.Toggle(current == "true", field.label ?? "").ToString().ToLowerInvariant();
                    else if (field.type == "table") { if (!string.IsNullOrEmpty(field.value)) TableRow(field.value, label); foreach (string row in field.choices) TableRow(row ?? "", label); }
                    else if (field.type == "select" || field.type == "list") {
                        // A value not among the choices gives -1, clamped to 0, so the first
                        // choice gets written back; lists use one column and selects up to three.
                        int selected = Array.IndexOf(field.choices, current);
                        selected = GUILayout.SelectionGrid(Mathf.Max(0, selected), field.choices, field.type == "list" ? 1 : Mathf.Min(3, field.choices.Length), button);
                        values[field.id] = field.choices[selected];
                    }
                    else values[field.id] = GUILayout.TextField(current, field.maxLength == 0 ? 500 : field.maxLength, GUILayout.Height(38));
                }
                foreach (var action in current.actions) {
                    GUILayout.Space(6);
                    // A non-empty confirm text opens the prompt instead of submitting.
                    if (GUILayout.Button(action.label, button, GUILayout.MinHeight(40))) { if (string.IsNullOrEmpty(action.confirm)) Submit(action); else confirmation = action; }
                }
            }
            // The retry button appears only with a status and no wait, and reopens the last form
            // or "menu".
            if (!waiting && !string.IsNullOrEmpty(status) && GUILayout.Button("↻", button, GUILayout.Height(38))) Open(lastForm ?? "menu");
            GUILayout.EndScrollView(); GUILayout.EndArea();
        } finally { GUI.enabled = oldEnabled; GUI.color = oldColor; GUI.matrix = oldMatrix; }
        return true;
    }
}
