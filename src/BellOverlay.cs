/*
 * Shows one timed invitation bell as a panel near the top right of the screen and turns clicks on
 * its buttons into actions. ReceiveBell decodes an entry from a ByteReader and always hands it to
 * ChatPanel.AddInvite. It makes the entry the current bell only when bells are enabled and the
 * current screen allows them. Draw, HandleInput and IsPointerOverPanel all go through
 * GetVisibleBell, which drops the current bell once it expires or the screen stops allowing it.
 * Static fields hold the current bell, the enabled flag and any press in progress, so every caller
 * shares one overlay.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using UnityEngine;

public static class BellOverlay
{
	public static void Enable()
	{
		BellOverlay.bellsEnabled = true;
		// Also resets the press state, so a press begun before re-enabling cannot complete a
		// click.
		BellOverlay.ClearBell();
		BellOverlay.isPressing = false;
	}

	public static void ClearBell()
	{
		BellOverlay.currentBell = null;
		BellOverlay.pressedBell = null;
	}

	public static void SetActive(bool active)
	{
		// Turning bells off discards the current bell; turning them on again does not bring it
		// back.
		BellOverlay.bellsEnabled = active;
		if (!active)
		{
			BellOverlay.ClearBell();
		}
	}

	public static void ReceiveBell(ByteReader reader)
	{
		BellOverlay.BellEntry entry = new BellOverlay.BellEntry();
		entry.BellId = reader.ReadInt();
		entry.ZoneId = reader.ReadInt();
		entry.Title = reader.ReadText();
		entry.Author = reader.ReadText();
		entry.Priority = reader.ReadInt();
		entry.Detail = reader.ReadText();
		entry.Category = reader.ReadInt();
		entry.Sequence = reader.ReadInt();
		// The wire value is in milliseconds, clamped to 1..60000 and then converted to seconds.
		// For example, 90000 becomes 60000, giving 60.0 s, and 0 becomes 1, giving 0.001 s.
		entry.Duration = (double)Mathf.Clamp(reader.ReadInt(), 0x1, 0xea60) / 1000.0;
		entry.ExpiresAt = BellOverlay.Now + entry.Duration;
		// The level and HP block is optional and is read only while bytes remain. When it is
		// absent, Text keeps its empty default.
		if (reader.Remaining() > 0)
		{
			int minLevel = reader.ReadInt();
			int maxLevel = reader.ReadInt();
			int minHp = reader.ReadInt();
			int maxHp = reader.ReadInt();
			string note = reader.ReadText();
			entry.Text = string.Concat(new string[]
			{
				"Cấp ",
				BellOverlay.FormatRange(minLevel, maxLevel),
				"\nHP ",
				BellOverlay.FormatRange(minHp, maxHp),
				(note.Length > 0) ? ("\n" + note) : ""
			});
		}
		// The second optional block needs a flag byte of 1. Otherwise MinLevel, MaxLevel, OwnerId
		// and TargetId keep their -1 defaults.
		if (reader.Remaining() > 0 && reader.ReadByte() == 1)
		{
			entry.MinLevel = reader.ReadInt();
			entry.MaxLevel = reader.ReadInt();
			entry.ItemCount = reader.ReadInt();
			entry.OwnerId = reader.ReadInt();
			entry.TargetId = reader.ReadInt();
			entry.Reward = reader.ReadInt();
			entry.Score = reader.ReadInt();
		}
		// The invite is recorded in chat even when the overlay will not show it. A shown entry
		// replaces any earlier current bell.
		ChatPanel.AddInvite(entry);
		if (BellOverlay.bellsEnabled && BellOverlay.CanShowBell)
		{
			BellOverlay.currentBell = entry;
		}
	}

	public static bool IsDisplayable(BellOverlay.BellEntry entry)
	{
		// Also hides bells whose OwnerId matches the local navigator's Id, so the local player is
		// not shown their own bell.
		return entry != null && !entry.IsSent && !entry.IsDismissed && BellOverlay.Now < entry.ExpiresAt && BellOverlay.CanShowBell && (GameBootstrap2.Navigator == null || GameBootstrap2.Navigator.Id != entry.OwnerId);
	}

	public static float GetRemainingFraction(BellOverlay.BellEntry entry)
	{
		// Durations under one second are divided by 1.0 rather than by themselves.
		return Mathf.Clamp01((float)((entry.ExpiresAt - BellOverlay.Now) / Math.Max(1.0, entry.Duration)));
	}

	public static int GetRemainingSeconds(BellOverlay.BellEntry entry)
	{
		return Mathf.Max(0, Mathf.CeilToInt((float)(entry.ExpiresAt - BellOverlay.Now)));
	}

	public static void SendJoin(BellOverlay.BellEntry entry)
	{
		if (!BellOverlay.IsDisplayable(entry))
		{
			return;
		}
		ColorBlock message = new ColorBlock(-128);
		try
		{
			message.GetWriter().WriteSByteValue(9);
			message.GetWriter().WriteInt(entry.BellId);
			ServerMessenger.GetInstance().Link.SendMessage(message);
			// IsSent is set only after SendMessage returns. The finally block flushes the message
			// whether or not sending throws.
			entry.IsSent = true;
		}
		finally
		{
			message.Flush();
		}
	}

	private static string FormatRange(int min, int max)
	{
		if (min == 0 && max == 0)
		{
			return "không giới hạn";
		}
		// vi-VN groups digits with dots. So (1000, 5000) gives "1.000–5.000", (10, 0) gives "từ
		// 10", and (0, 50) gives "đến 50". Zero on one side means that side is open.
		CultureInfo cultureInfo = CultureInfo.GetCultureInfo("vi-VN");
		if (max == 0)
		{
			return "từ " + min.ToString("N0", cultureInfo);
		}
		if (min != 0)
		{
			return string.Concat(new string[]
			{
				min.ToString("N0", cultureInfo),
				"–",
				max.ToString("N0", cultureInfo)
			});
		}
		return "đến " + max.ToString("N0", cultureInfo);
	}

	private static BellOverlay.BellEntry GetVisibleBell()
	{
		BellOverlay.BellEntry entry = BellOverlay.currentBell;
		if (entry != null)
		{
			// An expired bell, or one on a screen that disallows bells, is cleared here rather
			// than by a timer. A bell hidden only because bells are disabled is kept.
			if (BellOverlay.Now >= entry.ExpiresAt || !BellOverlay.CanShowBell)
			{
				BellOverlay.currentBell = null;
				return null;
			}
		}
		if (!BellOverlay.bellsEnabled)
		{
			return null;
		}
		return entry;
	}

	public static void Draw()
	{
		BellOverlay.BellEntry entry = BellOverlay.GetVisibleBell();
		if (entry == null)
		{
			return;
		}
		InterfaceRenderer.UpdateScale(1f);
		Rect panel = BellOverlay.PanelRect;
		InviteCard.DrawCard(InterfaceRenderer.ToScreenRect(panel), panel, entry, 0);
		LobbyHud.DrawButton("bell-off", BellOverlay.BellOffButtonRect, false, 1f);
		LobbyHud.DrawButton("close", BellOverlay.CloseButtonRect, false, 1f);
	}

	public static bool IsPointerOverPanel
	{
		get
		{
			InterfaceRenderer.UpdateScale(1f);
			// Input.mousePosition has its origin at the bottom left, so y is flipped to the
			// top-left origin that GUI rects use.
			Vector2 p = new Vector2(Input.mousePosition.x, (float)Screen.height - Input.mousePosition.y);
			// While a press is in progress, this returns true even if the pointer has left the
			// panel.
			return BellOverlay.isPressing || (BellOverlay.GetVisibleBell() != null && InterfaceRenderer.ToScreenRect(BellOverlay.PanelRect).Contains(p));
		}
	}

	public static bool HandleInput()
	{
		InterfaceRenderer.UpdateScale(1f);
		Event current = Event.current;
		BellOverlay.BellEntry entry = BellOverlay.GetVisibleBell();
		Vector2 mousePosition = current.mousePosition;
		// True when the event is over the panel of a visible bell.
		bool flag = entry != null && InterfaceRenderer.ToScreenRect(BellOverlay.PanelRect).Contains(mousePosition);
		if (current.type == EventType.MouseDown && flag)
		{
			BellOverlay.isPressing = true;
			BellOverlay.pressedBell = entry;
			BellOverlay.pressStart = mousePosition;
			ChatPanel.UnfocusInput();
			ActionHud.CancelPendingInput();
		}
		// Dragging more than 8 pixels cancels the click but keeps the press, so the events are
		// still consumed until release.
		if (current.type == EventType.MouseDrag && BellOverlay.isPressing && Vector2.Distance(mousePosition, BellOverlay.pressStart) > 8f)
		{
			BellOverlay.pressedBell = null;
		}
		if (current.type == EventType.MouseUp && BellOverlay.isPressing)
		{
			BellOverlay.BellEntry pressed = BellOverlay.pressedBell;
			BellOverlay.isPressing = false;
			BellOverlay.pressedBell = null;
			// A click counts only for the left button, the same bell that is still visible, and a
			// release within 8 pixels of the press point.
			if (current.button == 0 && pressed != null && pressed == entry && Vector2.Distance(mousePosition, BellOverlay.pressStart) <= 8f)
			{
				// Each button needs both the press and the release inside its rect. So pressing on
				// one button and releasing on another triggers neither.
				if (InterfaceRenderer.ToScreenRect(BellOverlay.CloseButtonRect).Contains(mousePosition) && InterfaceRenderer.ToScreenRect(BellOverlay.CloseButtonRect).Contains(BellOverlay.pressStart))
				{
					BellOverlay.ClearBell();
				}
				else if (InterfaceRenderer.ToScreenRect(BellOverlay.BellOffButtonRect).Contains(mousePosition) && InterfaceRenderer.ToScreenRect(BellOverlay.BellOffButtonRect).Contains(BellOverlay.pressStart))
				{
					BellOverlay.SetActive(false);
				}
				else if (InterfaceRenderer.ToScreenRect(BellOverlay.JoinButtonRect).Contains(mousePosition) && InterfaceRenderer.ToScreenRect(BellOverlay.JoinButtonRect).Contains(BellOverlay.pressStart))
				{
					BellOverlay.SendJoin(entry);
					BellOverlay.ClearBell();
				}
			}
			ChatPanel.ResetSelection();
			current.Use();
			return true;
		}
		// Swallows mouse and scroll events over the panel, and all events during a press, so the
		// UI underneath does not react. Returns true when the event was handled.
		if (BellOverlay.isPressing || (flag && (current.isMouse || current.type == EventType.ScrollWheel)))
		{
			ChatPanel.ResetSelection();
			if (current.isMouse || current.type == EventType.ScrollWheel)
			{
				current.Use();
			}
			return true;
		}
		return false;
	}

	private static bool CanShowBell
	{
		get
		{
			// Bells are barred on the listed screens, including any LoginScreen2, and need a
			// non-null CurrentScreen and Navigator.
			return GameMain.CurrentScreen != null && GameMain.CurrentScreen != GameMain.GameScreenView && GameMain.CurrentScreen != GameMain.BossRoom && GameMain.CurrentScreen != GameMain.MainMenuView && GameMain.CurrentScreen != GameMain.Loader && GameMain.CurrentScreen != GameMain.RecruitView && !(GameMain.CurrentScreen is LoginScreen2) && GameBootstrap2.Navigator != null;
		}
	}

	public static bool IsActive
	{
		get
		{
			return BellOverlay.bellsEnabled;
		}
	}

	public static bool HasActiveBell
	{
		get
		{
			return BellOverlay.GetVisibleBell() != null;
		}
	}

	private static double Now
	{
		get
		{
			// Monotonic seconds from Stopwatch, so expiry is unaffected by changes to the wall
			// clock.
			return (double)Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency;
		}
	}

	public static Rect PanelRect
	{
		get
		{
			// Placed below the action toolbar on the splash screen when the GUI is enabled.
			// Otherwise it sits below the safe top, with a larger offset on iPhone.
			float y = (InterfaceRenderer.GuiEnabled && GameMain.SplashScreen != null && GameMain.CurrentScreen == GameMain.SplashScreen) ? (ActionHud.ToolbarBottom + 10f) : (LobbyHud.SafeTop + ((Application.platform == RuntimePlatform.IPhonePlayer) ? 112f : 98f));
			// The 346-wide panel ends 14 units left of the safe right edge.
			return new Rect(LobbyHud.SafeRight - 360f, y, 346f, 78f);
		}
	}

	public static Rect JoinButtonRect
	{
		get
		{
			return InviteCard.GetIconRect(BellOverlay.PanelRect, 0);
		}
	}

	public static Rect BellOffButtonRect
	{
		get
		{
			return InviteCard.GetIconRect(BellOverlay.PanelRect, 1);
		}
	}

	public static Rect CloseButtonRect
	{
		get
		{
			return InviteCard.GetIconRect(BellOverlay.PanelRect, 2);
		}
	}

	/// <summary>
	/// Volatile because ReceiveBell writes this field while the draw and input paths read it.
	/// </summary>
	private static volatile BellOverlay.BellEntry currentBell;

	private static bool bellsEnabled = true;

	private static bool isPressing;

	private static BellOverlay.BellEntry pressedBell;

	private static Vector2 pressStart;

	public sealed class BellEntry
	{
		public int BellId;

		public int ZoneId;

		public int Priority;

		public int Category;

		public int Sequence;

		/// <summary>
		/// -1 marks a value that the optional flagged block did not supply.
		/// </summary>
		public int MinLevel = -1;

		public int MaxLevel = -1;

		public int ItemCount;

		public int OwnerId = -1;

		public int TargetId = -1;

		public int Reward;

		public int Score;

		internal string[] Labels;

		internal string SenderName;

		internal string Description;

		public bool IsSent;

		public bool IsDismissed;

		public string Author;

		public string Title;

		public string Detail;

		public string Text = "";

		public double ExpiresAt;

		public double Duration;
	}
}
