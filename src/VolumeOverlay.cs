/*
 * Keeps the master volume, which is always clamped to 0..100 and saved under "volume", and draws
 * its button and slider panel during OnGUI. A screen calls SetAnchor each GUI pass with the button
 * rect; SetAnchor stores the current frame in anchorFrame. IsPanelOpen, IsMouseOver and SetAnchor
 * itself treat the panel as gone once more than one frame passes without that call. Volume changes
 * only set dirty, and SaveIfDirty writes them out when the panel closes, a drag ends, mute toggles
 * or Dismiss runs.
 */
using UnityEngine;

/// <summary>
/// The master volume (0..100, saved as "volume") and its panel. A screen calls SetAnchor every frame
/// while it shows the volume button: that draws the button, a tap on it opens or closes the panel
/// under it (style 0: left edges aligned, 1: centred under the button), and the panel closes by
/// itself once no screen anchors it.
/// </summary>
public class VolumeOverlay
{
	/// <summary>
	/// Read once, when the class is first used; LoadVolume turns a negative stored value into 100
	/// and clamps the rest, so a stored 150 gives 100.
	/// </summary>
	private static int volume = VolumeOverlay.LoadVolume();

	private static int volumeBeforeMute = 100;

	private static bool dirty;

	private static bool panelOpen;

	private static bool dragging;

	private static Rect anchor;

	private static int anchorStyle;

	/// <summary>
	/// Starting at -10 keeps Time.frameCount - anchorFrame above 1, so nothing counts as anchored
	/// until SetAnchor first runs; Dismiss puts the same value back.
	/// </summary>
	private static int anchorFrame = -10;

	public static int Volume
	{
		get
		{
			return VolumeOverlay.volume;
		}
	}

	public static bool IsPanelOpen
	{
		get
		{
			// The check allows only the current or the previous frame, so a panel left open by a
			// screen that stopped calling SetAnchor reads as closed.
			return VolumeOverlay.panelOpen && Time.frameCount - VolumeOverlay.anchorFrame <= 1;
		}
	}

	private static int LoadVolume()
	{
		int stored = Storage.LoadInt("volume");
		return (stored < 0) ? 100 : Mathf.Clamp(stored, 0, 100);
	}

	public static void SetVolume(int value)
	{
		value = Mathf.Clamp(value, 0, 100);
		// Only a real change sets dirty, so repeated drag events at the same percent lead to no
		// save.
		if (value != VolumeOverlay.volume)
		{
			VolumeOverlay.volume = value;
			VolumeOverlay.dirty = true;
		}
	}

	public static void SaveIfDirty()
	{
		if (VolumeOverlay.dirty)
		{
			VolumeOverlay.dirty = false;
			Storage.SaveInt("volume", VolumeOverlay.volume);
		}
	}

	/// <summary>
	/// Muting remembers the volume; unmuting restores it, or 100 if it was 0.
	/// </summary>
	public static void ToggleMute()
	{
		if (VolumeOverlay.volume > 0)
		{
			VolumeOverlay.volumeBeforeMute = VolumeOverlay.volume;
			VolumeOverlay.SetVolume(0);
		}
		else
		{
			VolumeOverlay.SetVolume((VolumeOverlay.volumeBeforeMute > 0) ? VolumeOverlay.volumeBeforeMute : 100);
		}
		VolumeOverlay.SaveIfDirty();
	}

	public static int PercentFromX(float x, float barX, float barWidth)
	{
		if (barWidth <= 0f)
		{
			return VolumeOverlay.volume;
		}
		// Example: a bar at x 100 and 200 wide, with the pointer at 250, gives 150 / 200 * 100 =
		// 75; any point left of the bar gives 0, and any point right of it gives 100.
		return Mathf.Clamp(Mathf.RoundToInt((x - barX) / barWidth * 100f), 0, 100);
	}

	public static void Dismiss()
	{
		VolumeOverlay.panelOpen = false;
		VolumeOverlay.dragging = false;
		VolumeOverlay.anchorFrame = -10;
		VolumeOverlay.SaveIfDirty();
	}

	private static Rect PanelRect
	{
		get
		{
			// Everything scales with the button height: a 42 px button gives a 286 by 100 panel 6
			// px below it, and an 84 px button doubles all three. The clamp keeps the panel on
			// screen, and a panel wider than the screen is pinned at x 0.
			float scale = VolumeOverlay.anchor.height / 42f;
			float width = 286f * scale;
			float x = (VolumeOverlay.anchorStyle == 1) ? (VolumeOverlay.anchor.center.x - width / 2f) : VolumeOverlay.anchor.x;
			x = Mathf.Clamp(x, 0f, Mathf.Max(0f, Screen.width - width));
			return new Rect(x, VolumeOverlay.anchor.yMax + 6f * scale, width, 100f * scale);
		}
	}

	public static bool IsMouseOver()
	{
		if (Time.frameCount - VolumeOverlay.anchorFrame > 1)
		{
			return false;
		}
		// Input.mousePosition counts y from the bottom, while GUI rects count from the top, so y
		// is flipped before the test.
		Vector2 p = new Vector2(Input.mousePosition.x, (float)Screen.height - Input.mousePosition.y);
		return VolumeOverlay.anchor.Contains(p) || (VolumeOverlay.IsPanelOpen && VolumeOverlay.PanelRect.Contains(p));
	}

	/// <summary>
	/// Called from OnGUI with the button's screen rect.
	/// </summary>
	public static void SetAnchor(Rect rect, int style)
	{
		// A gap of more than one frame means the button was not shown in between, so a stale open
		// state is dropped before this pass.
		if (Time.frameCount - VolumeOverlay.anchorFrame > 1)
		{
			VolumeOverlay.panelOpen = false;
		}
		VolumeOverlay.anchor = rect;
		VolumeOverlay.anchorStyle = style;
		VolumeOverlay.anchorFrame = Time.frameCount;
		LobbyButtons.DrawLobbyButton("volume", rect);
		Event e = Event.current;
		// The button tap returns before the panel is handled, so the same click never reaches the
		// bar or the outside-click test.
		if (e != null && e.type == EventType.MouseDown && rect.Contains(e.mousePosition))
		{
			VolumeOverlay.panelOpen = !VolumeOverlay.panelOpen;
			if (!VolumeOverlay.panelOpen)
			{
				VolumeOverlay.SaveIfDirty();
			}
			e.Use();
			return;
		}
		if (!VolumeOverlay.panelOpen)
		{
			return;
		}
		Rect panel = VolumeOverlay.PanelRect;
		// One unit is a hundredth of the panel height. For a 100 px panel the bar sits at (20,
		// 58), is 16 high and 150 narrower than the panel, and the mute button starts 14 to its
		// right.
		float unit = panel.height / 100f;
		Rect bar = new Rect(panel.x + 20f * unit, panel.y + 58f * unit, panel.width - 150f * unit, 16f * unit);
		Rect mute = new Rect(bar.xMax + 14f * unit, panel.y + 46f * unit, 96f * unit, 40f * unit);
		ButtonSkin.DrawFrame(panel);
		GUI.Label(new Rect(panel.x + 20f * unit, panel.y + 10f * unit, panel.width - 40f * unit, 36f * unit), "Âm lượng: " + VolumeOverlay.volume + "%", GUI.skin.label);
		GUI.DrawTexture(bar, Texture2D.whiteTexture, ScaleMode.StretchToFill, false, 0f, new Color(0.1f, 0.2f, 0.24f), 0f, 4f * unit);
		GUI.DrawTexture(new Rect(bar.x, bar.y, bar.width * VolumeOverlay.volume / 100f, bar.height), Texture2D.whiteTexture, ScaleMode.StretchToFill, false, 0f, new Color(0.3f, 0.85f, 0.95f), 0f, 4f * unit);
		if (GUI.Button(mute, (VolumeOverlay.volume == 0) ? "Bật tiếng" : "Tắt tiếng", GUI.skin.button))
		{
			VolumeOverlay.ToggleMute();
		}
		if (e == null)
		{
			return;
		}
		// Once a press lands on the bar, later drag and up events keep setting the volume even off
		// the bar, because only dragging is checked; mouse up ends the drag and saves.
		if (e.type == EventType.MouseDown && bar.Contains(e.mousePosition))
		{
			VolumeOverlay.dragging = true;
		}
		if (VolumeOverlay.dragging && (e.type == EventType.MouseDown || e.type == EventType.MouseDrag || e.type == EventType.MouseUp))
		{
			VolumeOverlay.SetVolume(VolumeOverlay.PercentFromX(e.mousePosition.x, bar.x, bar.width));
			if (e.type == EventType.MouseUp)
			{
				VolumeOverlay.dragging = false;
				VolumeOverlay.SaveIfDirty();
			}
			e.Use();
		}
		else if (e.type == EventType.MouseDown && !panel.Contains(e.mousePosition))
		{
			// A press outside the panel closes it without using the event, so the control under
			// the pointer still receives it.
			VolumeOverlay.panelOpen = false;
			VolumeOverlay.SaveIfDirty();
		}
		else if (e.isMouse && panel.Contains(e.mousePosition))
		{
			// Other mouse events inside the panel are used up, so controls drawn later do not
			// react through it.
			e.Use();
		}
	}
}
