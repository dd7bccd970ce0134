/*
 * Keeps a capped list of chat entries and draws it as an immediate-mode panel, so DrawChatPanel
 * has to run inside OnGUI every frame. Incoming lines arrive through ReceiveWhisper,
 * AddIncomingMessage, ShowNotice and AddInvite, which all go through AddEntry. The entry's kind
 * then decides which of the four tabs shows the line and what color it gets. FocusInput and
 * UnfocusInput only request a focus change; the next draw carries it out, where GUI focus can be
 * moved. Send turns the input line into one server request chosen by the current tab, and clears
 * the line only when a request went out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The lobby chat at the bottom of the base hub and of the waiting room. Closed, it shows the last three
/// lines; open (IsChatEnabled), it has the four channels, the message list and an input line. Sending goes
/// through the same requests as the rest of the code: public S-98/3 in the hub or S9 in a room (as
/// BossRoomScreen.SubmitChat), world S5(-1), private S5(-2, name), clan S-106/0.
/// </summary>
public static class ChatPanel
{
	/// <summary>
	/// One chat line. The draw loop finds a row's place in entries by reference.
	/// </summary>
	private sealed class Entry
	{
		/// <summary>
		/// Index into tabOfKind, so it decides the tab; ColorOf also picks the row color from it.
		/// </summary>
		public int Kind;

		public string Sender;

		public string Text;

		/// <summary>
		/// For private lines, the other party: the recipient when the line is the player's own.
		/// Clicking the row copies it into peer.
		/// </summary>
		public string Target;

		/// <summary>
		/// Own lines take the highlight color in ColorOf before any kind color.
		/// </summary>
		public bool IsOwn;

		/// <summary>
		/// When set, the row is drawn narrower and gets a join button while BellOverlay says the
		/// invite can still be shown.
		/// </summary>
		public BellOverlay.BellEntry Invite;
	}

	/// <summary>Entry kinds 0 public, 1 and 2 world, 3 private, 4 clan, 5 system, 6 invite; -1 shows in every tab.</summary>
	private static readonly int[] tabOfKind = { 0, 1, 1, 2, 3, -1, 0 };

	/// <summary>
	/// Labels for tab indices 0 to 3. These are not the same numbers as entry kinds; tabOfKind maps
	/// between them.
	/// </summary>
	private static readonly string[] tabNames = { "Công cộng", "Thế giới", "Riêng tư", "Biệt đội" };

	/// <summary>
	/// Oldest first; AddEntry keeps at most 100 entries.
	/// </summary>
	private static readonly List<Entry> entries = new List<Entry>();

	/// <summary>
	/// focusRequested and unfocusRequested carry a focus change from the public calls to the next
	/// DrawChatPanel, which is where GUI focus is changed.
	/// </summary>
	private static bool open, focused, focusRequested, unfocusRequested;

	/// <summary>
	/// scrollLines counts visible entries hidden below the bottom row. selected indexes entries,
	/// not the filtered list. shownFrame starts far back, so IsPointerOverChat is false before the
	/// first draw.
	/// </summary>
	private static int tab, scrollLines, selected = -1, shownFrame = -10;

	/// <summary>
	/// peer is the private recipient and status a one-line error shown above the input. lastNotice
	/// holds the last private text shown by ShowNotice until its echo comes back.
	/// </summary>
	private static string input = "", peer = "", status = "", lastNotice;

	private static GUIStyle fieldStyle;

	public static bool IsChatEnabled => open;

	public static bool IsTextFocused => focused;

	/// <summary>True while the pointer is on the chat drawn this frame or the last one.</summary>
	public static bool IsPointerOverChat => Time.frameCount - shownFrame <= 1 && PanelRect.Contains(InterfaceRenderer.VirtualMousePosition);

	/// <summary>GUI height above the chat, kept free for the map view.</summary>
	public static float AvailableHeight => PanelRect.y;

	private static Rect PanelRect
	{
		get
		{
			// Default horizontal span in the hub. On the room screen, the waiting room's panel
			// extent supplies left (x) and right (y) instead.
			float left = 242f, right = 718f;
			if (GameMain.CurrentScreen is BossRoomScreen)
			{
				Vector2 extent = WaitingRoom.PanelExtent;
				left = extent.x;
				right = extent.y;
			}
			// The bottom edge stays at or above the safe area, and both states share it and grow
			// upward. Example: SafeBottom 540 gives bottom 534, so the closed panel starts at y
			// 414 and the open one at y 234.
			float bottom = Mathf.Min(534f, LobbyHud.SafeBottom - 6f), height = open ? 300f : 120f;
			return new Rect(left, bottom - height, right - left, height);
		}
	}

	public static void AddEntry(int kind, string sender, string text, string target, bool isOwn)
	{
		// Blank or whitespace text adds nothing; otherwise the text is trimmed and a null sender
		// becomes empty.
		if (string.IsNullOrWhiteSpace(text))
		{
			return;
		}
		entries.Add(new Entry { Kind = kind, Sender = sender ?? "", Text = text.Trim(), Target = target, IsOwn = isOwn });
		// Dropping the oldest entry shifts every index down by one, so selected is decremented to
		// stay on the same entry; once it is below zero it matches no row.
		if (entries.Count > 100)
		{
			entries.RemoveAt(0);
			selected--;
		}
		// Any new line jumps the list back to the newest entry.
		scrollLines = 0;
	}

	/// <summary>A line said in the hub or the room.</summary>
	public static void ReceiveWhisper(string sender, string text)
	{
		AddEntry(0, sender, text, null, false);
	}

	/// <summary>A private message (R5). The echo of a line this panel has just shown as sent is skipped.</summary>
	public static void AddIncomingMessage(ChatMessage message)
	{
		// A message counts as the player's own when its sender id matches the navigator's id;
		// without a navigator, every message counts as incoming.
		bool own = GameBootstrap2.Navigator != null && message.SenderId == GameBootstrap2.Navigator.Id;
		// ShowNotice already listed this text, so the first matching echo is dropped and
		// lastNotice cleared. A second identical echo would be shown.
		if (own && message.Text == lastNotice)
		{
			lastNotice = null;
			return;
		}
		// The first incoming private sender becomes the recipient only if none is chosen yet, so a
		// reply needs no typing.
		if (!own && string.IsNullOrEmpty(peer))
		{
			peer = message.SenderName ?? "";
		}
		AddEntry(3, own ? "Bạn" : message.SenderName, message.Text, own ? peer : message.SenderName, own);
	}

	/// <summary>Shows a private message as it is sent to name.</summary>
	public static void ShowNotice(string name, string text)
	{
		// Remembered so that AddIncomingMessage can drop the server's copy of this same text.
		lastNotice = text;
		AddEntry(3, "Bạn → " + name, text, name, true);
	}

	public static void AddInvite(BellOverlay.BellEntry entry)
	{
		// Title and text are joined on one line, with newlines in the text turned into spaces.
		AddEntry(6, entry.Author, entry.Title + (string.IsNullOrEmpty(entry.Text) ? "" : " · " + entry.Text.Replace('\n', ' ')), null, false);
		// Sets Invite on the last entry, which is the one just appended when the joined text is
		// not blank.
		entries[entries.Count - 1].Invite = entry;
	}

	public static void FocusInput()
	{
		// Opens the panel and asks the next draw to focus the input field. A pending unfocus is
		// dropped so the two requests do not cancel out.
		open = focusRequested = true;
		unfocusRequested = false;
	}

	public static void UnfocusInput()
	{
		focusRequested = false;
		// Asks the next draw to clear GUI focus only when the chat field had it, so focus held by
		// other controls is left alone.
		unfocusRequested = focused;
		focused = false;
	}

	public static void ResetSelection()
	{
		selected = -1;
	}

	public static void Close()
	{
		open = false;
		status = "";
		UnfocusInput();
	}

	/// <summary>Clears the chat for a new login.</summary>
	public static void Reset()
	{
		// Unlike Close, also forgets entries, the typed line, the recipient, the tab and the
		// scroll position.
		entries.Clear();
		Close();
		input = peer = "";
		lastNotice = null;
		tab = scrollLines = 0;
		selected = -1;
	}

	private static bool InTab(Entry e)
	{
		// Kinds outside the table are treated as -1 and, like system lines, appear in every tab.
		int t = e.Kind >= 0 && e.Kind < tabOfKind.Length ? tabOfKind[e.Kind] : -1;
		return t < 0 || t == tab;
	}

	private static Color ColorOf(Entry e)
	{
		// Own lines win over kind. Kinds without a color of their own use the renderer's light
		// text color.
		return e.IsOwn ? new Color(1f, 0.78f, 0.2f) : (e.Kind == 5 ? new Color(0.5f, 1f, 0.55f) : (e.Kind == 3 ? new Color(1f, 0.6f, 0.85f) : (e.Kind == 4 ? Color.cyan : (e.Kind == 6 ? new Color(1f, 0.9f, 0.4f) : InterfaceRenderer.LightText))));
	}

	private static bool HitButton(string label, Rect rect, bool pressed)
	{
		InterfaceRenderer.DrawButtonLabel(label, rect, pressed);
		// The label is only drawn; the click comes from an invisible GUI.Button over the same area
		// in screen coordinates.
		return GUI.Button(InterfaceRenderer.ToScreenRect(rect), GUIContent.none, GUIStyle.none);
	}

	private static string Field(string name, string text, Rect rect, string hint)
	{
		InterfaceRenderer.FillRoundedRect(rect, new Color(0f, 0f, 0f, 0.55f), 5f);
		Rect screen = InterfaceRenderer.ToScreenRect(new Rect(rect.x + 6f, rect.y, rect.width - 12f, rect.height));
		// Font size follows both UI scales, with a floor of 10; at scales 1 and 1 it is 15.
		fieldStyle.fontSize = Mathf.Max(10, Mathf.RoundToInt(15f * InterfaceRenderer.GuiScale * GuiPainter.uiScale));
		// Both chat fields get names starting with LobbyChat, which DrawChatPanel checks by prefix
		// to tell whether the chat holds focus.
		GUI.SetNextControlName(name);
		text = GUI.TextField(screen, text, 200, fieldStyle);
		// The hint is drawn over an empty field only while another control has focus.
		if (text.Length == 0 && GUI.GetNameOfFocusedControl() != name)
		{
			InterfaceRenderer.DrawLabel(hint, new Rect(rect.x + 6f, rect.y, rect.width - 12f, rect.height), 14, false, TextAnchor.MiddleLeft);
		}
		return text;
	}

	public static void DrawChatPanel()
	{
		InterfaceRenderer.UpdateScale(1f);
		// Built once on the first draw and reused; only its font size changes per field.
		if (fieldStyle == null)
		{
			fieldStyle = new GUIStyle();
			fieldStyle.font = FontManager.GetUiFont(false);
			fieldStyle.alignment = TextAnchor.MiddleLeft;
			fieldStyle.clipping = TextClipping.Clip;
			fieldStyle.normal.textColor = InterfaceRenderer.LightText;
		}
		// Recorded on every draw, open or closed, for IsPointerOverChat.
		shownFrame = Time.frameCount;
		if (unfocusRequested)
		{
			unfocusRequested = false;
			// Clears focus only if a chat field still holds it, so a control that took focus since
			// the request keeps it.
			if (GUI.GetNameOfFocusedControl().StartsWith("LobbyChat", StringComparison.Ordinal))
			{
				GUI.FocusControl(null);
			}
		}
		Rect panel = PanelRect;
		InterfaceRenderer.FillRoundedRect(panel, new Color(0.02f, 0.06f, 0.1f, open ? 0.88f : 0.6f), 10f);
		if (!open)
		{
			int shown = 0;
			// Closed, the panel shows the last three entries with the newest at the bottom: rows
			// at y+62, y+38 and y+14 for the newest, second and third.
			for (int i = entries.Count - 1; i >= 0 && shown < 3; i--, shown++)
			{
				Entry e = entries[i];
				InterfaceRenderer.DrawWrappedLabel(e.Sender + ": " + e.Text, new Rect(panel.x + 12f, panel.y + 62f - shown * 24f, panel.width - 24f, 24f), Vector2.zero, 14, false, TextAnchor.MiddleLeft, ColorOf(e), false);
			}
			InterfaceRenderer.DrawLabel(entries.Count == 0 ? "Chạm để trò chuyện" : "Chạm để mở khung chat", new Rect(panel.x + 12f, panel.yMax - 30f, panel.width - 24f, 24f), 13, true, TextAnchor.MiddleCenter);
			// Opens on a click only while no menu panel, carousel, mailbox, prompt, dialog or room panel lies over it.
			if (!GameMain.Menu.isActive && GameMain.ActiveDialog == null && !GameMain.Scene.IsOpen && !WaitingRoom.IsAnyPanelOpen && GUI.Button(InterfaceRenderer.ToScreenRect(panel), GUIContent.none, GUIStyle.none))
			{
				FocusInput();
				InterfaceRenderer.ClearInput();
			}
			// While closed, nothing else is drawn or handled, keys included.
			return;
		}
		Event ev = Event.current;
		// Read from the GUI on each draw; true when either the recipient field or the input field
		// has focus.
		focused = GUI.GetNameOfFocusedControl().StartsWith("LobbyChat", StringComparison.Ordinal);
		// Key handling runs before the fields are drawn, and Use() marks the event, so Enter and
		// Escape do not also reach the text field.
		if (ev != null && ev.type == EventType.KeyDown && focused)
		{
			if (ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter)
			{
				Send();
				ev.Use();
				InterfaceRenderer.ClearInput();
			}
			else if (ev.keyCode == KeyCode.Escape)
			{
				Close();
				ev.Use();
				return;
			}
		}
		// The four tabs share the width minus room for the close button. A 476-wide panel gives
		// 104 per tab, each drawn 4 narrower to leave a gap.
		float tabWidth = (panel.width - 60f) / 4f;
		for (int i = 0; i < 4; i++)
		{
			if (HitButton(tabNames[i], new Rect(panel.x + 8f + i * tabWidth, panel.y + 6f, tabWidth - 4f, 30f), tab == i))
			{
				// Switching tabs returns to the newest line and clears any error text.
				tab = i;
				scrollLines = 0;
				status = "";
			}
		}
		if (HitButton("×", new Rect(panel.xMax - 46f, panel.y + 6f, 38f, 30f), false))
		{
			Close();
			InterfaceRenderer.ClearInput();
			return;
		}
		float top = panel.y + 42f;
		// Only the private tab shows the recipient field, which pushes the message list down by
		// 32.
		if (tab == 2)
		{
			InterfaceRenderer.DrawLabel("Gửi tới:", new Rect(panel.x + 12f, top, 80f, 28f), 14, true, TextAnchor.MiddleLeft);
			peer = Field("LobbyChatPeer", peer, new Rect(panel.x + 92f, top, panel.width - 104f, 28f), "Tên nhân vật");
			top += 32f;
		}
		List<Entry> visible = entries.FindAll(InTab);
		// The list ends 46 above the panel bottom to leave room for the input row, plus 20 more
		// while a status line is shown.
		Rect list = new Rect(panel.x + 12f, top, panel.width - 24f, panel.yMax - 46f - top - (status.Length > 0 ? 20f : 0f));
		if (ev != null && ev.type == EventType.ScrollWheel && InterfaceRenderer.ToScreenRect(list).Contains(ev.mousePosition))
		{
			// Wheel up (negative delta) moves one entry back in history and wheel down one
			// forward, clamped between 0 and the last visible entry.
			scrollLines = Mathf.Clamp(scrollLines + (ev.delta.y < 0f ? 1 : -1), 0, Mathf.Max(0, visible.Count - 1));
			ev.Use();
		}
		float y = list.yMax;
		// Rows are laid out bottom-up from the newest shown entry, each at least 22 high. The
		// first row that would cross the top stops the loop, so older lines are not drawn.
		for (int i = visible.Count - 1 - scrollLines; i >= 0; i--)
		{
			Entry e = visible[i];
			// Invite rows leave 96 on the right for the join button.
			float width = e.Invite != null ? list.width - 96f : list.width;
			string line = e.Sender + ": " + e.Text;
			float height = Mathf.Max(22f, InterfaceRenderer.MeasureTextHeight(line, width, 14));
			if (y - height < list.y)
			{
				break;
			}
			y -= height;
			Rect row = new Rect(list.x, y, width, height);
			// The selection is kept as an index into the full list, so it survives tab switches.
			int index = entries.IndexOf(e);
			if (index == selected)
			{
				InterfaceRenderer.FillRect(row, new Color(1f, 1f, 1f, 0.12f));
			}
			InterfaceRenderer.DrawWrappedLabel(line, row, Vector2.zero, 14, false, TextAnchor.MiddleLeft, ColorOf(e), false);
			// The join button is tested first and the row click sits in the else branch, so
			// pressing join does not also select the row.
			if (e.Invite != null && BellOverlay.IsDisplayable(e.Invite) && HitButton("Tham gia", new Rect(list.xMax - 92f, y + (height - 22f) / 2f, 92f, 22f), false))
			{
				BellOverlay.SendJoin(e.Invite);
			}
			else if (GUI.Button(InterfaceRenderer.ToScreenRect(row), GUIContent.none, GUIStyle.none))
			{
				// Picking a player's line sets the private recipient.
				selected = index;
				// The other party is the recipient of one's own line, else its sender. Only public
				// and private lines set the recipient; other rows are only selected.
				string name = e.IsOwn ? e.Target : e.Sender;
				if ((e.Kind == 0 || e.Kind == 3) && !string.IsNullOrEmpty(name))
				{
					peer = name;
				}
			}
		}
		if (visible.Count == 0)
		{
			// On the clan tab without a clan, an empty list shows that reason instead of the usual
			// empty text.
			InterfaceRenderer.DrawLabel(tab == 3 && !HasClan() ? "Bạn chưa tham gia biệt đội." : "Chưa có tin nhắn.", list, 14, false, TextAnchor.MiddleCenter);
		}
		if (status.Length > 0)
		{
			InterfaceRenderer.DrawLabel(status, new Rect(panel.x + 12f, panel.yMax - 64f, panel.width - 24f, 18f), 12, true, TextAnchor.MiddleLeft);
		}
		input = Field("LobbyChatInput", input, new Rect(panel.x + 8f, panel.yMax - 40f, panel.width - 104f, 32f), tab == 1 ? "Tin thế giới · 10 kim cương/tin" : "Nhập tin nhắn...");
		// Focus is applied after the input field has been drawn in this pass, so a control with
		// that name exists to receive it.
		if (focusRequested)
		{
			focusRequested = false;
			GUI.FocusControl("LobbyChatInput");
			focused = true;
		}
		if (HitButton("Gửi", new Rect(panel.xMax - 90f, panel.yMax - 40f, 82f, 32f), true))
		{
			Send();
		}
	}

	private static bool HasClan()
	{
		return Player.Current != null && Player.Current.Clan != null;
	}

	private static void Send()
	{
		string text = input.Trim();
		// Whitespace-only input sends nothing and is kept as typed.
		if (text.Length == 0)
		{
			return;
		}
		ServerMessenger messenger = ServerMessenger.GetInstance();
		status = "";
		// Tab 0 uses the room request on the room screen and the hub request anywhere else.
		if (tab == 0)
		{
			if (GameMain.CurrentScreen is BossRoomScreen)
			{
				messenger.SendChatText(text);
			}
			else
			{
				messenger.SendTradeName(text);
			}
		}
		else if (tab == 1)
		{
			messenger.SendNamedValue(-1, text);
		}
		else if (tab == 2)
		{
			// A missing recipient sets status and returns before the input is cleared, so the text
			// stays for another try. The clan check below works the same way.
			if (string.IsNullOrWhiteSpace(peer))
			{
				status = "Nhập tên nhân vật cần nhắn riêng.";
				return;
			}
			messenger.SendWithChatLog(peer.Trim(), text);
		}
		else
		{
			if (!HasClan())
			{
				status = "Bạn chưa tham gia biệt đội.";
				return;
			}
			messenger.SendClanMessage(0, text, -1);
		}
		// Reached only after a request was sent. The sent line itself is not added to the list
		// here.
		input = "";
		scrollLines = 0;
	}
}
