/*
 * Draws the mailbox's boxes and icons from nothing but tinted rounded rectangles. Fill passes
 * Unity's white texture through GUI.DrawTexture with a color and corner radius, and Line draws a
 * rotated bar. DrawSprite is the box used everywhere: a drop shadow, an edge and an inset fill
 * picked from the fills table. DrawSpriteAt and DrawTitle first convert GUI units to screen
 * pixels, and the icons place their shapes at fractions of the given rect so they scale with it.
 * Every change to GUI.color or GUI.matrix is undone before returning.
 */
using UnityEngine;

/// <summary>
/// The mailbox's boxes, badges and small icons, drawn from plain shapes. DrawSpriteAt and DrawTitle take
/// 960×540 GUI units; the other methods take screen pixels (they are also used inside GUI groups).
/// </summary>
public static class MailboxGraphics
{
	/// <summary>
	/// Fill per box: 0 button, 1 active button, 2 claim all, 3 delete, 4 letter row, 5 selected row,
	/// 6 gold slot, 7 EXP slot, 8 diamond slot, 9 item slot, 10 caption band, 11 text box.
	/// </summary>
	private static readonly Color[] fills =
	{
		new Color(0.05f, 0.14f, 0.24f), new Color(0.55f, 0.36f, 0.08f), new Color(0.42f, 0.3f, 0.06f), new Color(0.45f, 0.07f, 0.06f),
		new Color(0.03f, 0.1f, 0.18f), new Color(0.09f, 0.22f, 0.34f), new Color(0.3f, 0.22f, 0.05f), new Color(0.1f, 0.25f, 0.12f),
		new Color(0.05f, 0.2f, 0.3f), new Color(0.06f, 0.12f, 0.2f), new Color(0.14f, 0.09f, 0.03f), new Color(0.02f, 0.06f, 0.11f)
	};

	/// <summary>
	/// border edges ordinary boxes and gold edges the highlighted ones and decorates icons; red and
	/// green fill the gift, badge and tick shapes.
	/// </summary>
	private static readonly Color border = new Color(0.74f, 0.5f, 0.17f), gold = new Color(1f, 0.77f, 0.18f), red = new Color(0.8f, 0.035f, 0.05f), green = new Color(0.2f, 0.7f, 0.3f);

	/// <summary>
	/// Created on first use for the EXP label; its font size is reset every time it is used.
	/// </summary>
	private static GUIStyle textStyle;

	private static void Fill(Rect rect, Color color, float radius)
	{
		// Zero or negative sizes draw nothing.
		if (rect.width <= 0f || rect.height <= 0f)
		{
			return;
		}
		// GUI.color is set to white for the draw and restored afterward, so the color argument
		// alone decides the tint and the caller's color is kept.
		Color old = GUI.color;
		GUI.color = Color.white;
		// The corner radius is capped at half the shorter side, so a large radius yields a pill or
		// circle; for a 20 by 10 rect, a radius of 7 becomes 5.
		GUI.DrawTexture(rect, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, color, 0f, Mathf.Min(radius, Mathf.Min(rect.width, rect.height) / 2f));
		GUI.color = old;
	}

	private static void Line(Vector2 from, Vector2 to, float width, Color color)
	{
		Matrix4x4 old = GUI.matrix;
		// Rotates the GUI about the start point by the segment's angle in degrees (57.29578 per
		// radian), then draws a horizontal bar from there as long as the segment. A radius of half
		// the width rounds the ends.
		GUIUtility.RotateAroundPivot(Mathf.Atan2(to.y - from.y, to.x - from.x) * 57.29578f, from);
		Fill(new Rect(from.x, from.y - width / 2f, Vector2.Distance(from, to), width), color, width / 2f);
		GUI.matrix = old;
	}

	private static Vector2 At(Rect rect, float x, float y)
	{
		// Returns the point at fractions of the rect, so (0.5, 0.5) is the center.
		return new Vector2(rect.x + rect.width * x, rect.y + rect.height * y);
	}

	public static void DrawSpriteAt(int index, Rect rect)
	{
		DrawSprite(index, InterfaceRenderer.ToScreenRect(rect));
	}

	public static void DrawSprite(int index, Rect rect)
	{
		// All sizes scale by the product of the two UI scales. At 1, the shadow drops 2 pixels,
		// the edge is 1.5 and the corner radius 7.
		float s = InterfaceRenderer.GuiScale * GuiPainter.uiScale;
		Fill(new Rect(rect.x, rect.y + 2f * s, rect.width, rect.height), new Color(0f, 0f, 0f, 0.35f), 7f * s);
		// Only the active button (1) and the selected row (5) get the gold edge.
		Fill(rect, index == 1 || index == 5 ? gold : border, 7f * s);
		// The fill is inset 1.5s on every side, leaving the edge color showing around it. Indices
		// outside 0 to 11 are clamped to the nearest end of the table.
		Fill(new Rect(rect.x + 1.5f * s, rect.y + 1.5f * s, rect.width - 3f * s, rect.height - 3f * s), fills[Mathf.Clamp(index, 0, fills.Length - 1)], 6f * s);
	}

	public static void DrawTitle(Rect rect)
	{
		DrawSprite(10, InterfaceRenderer.ToScreenRect(rect));
		// The caption band fill (10) sits behind a centered label of size 26.
		InterfaceRenderer.DrawLabel("HỘP THƯ", rect, 26, true, TextAnchor.MiddleCenter);
	}

	public static void DrawGiftIcon(Rect rect)
	{
		// Draws the body, the lid band and a gold ribbon down the middle, then two gold bow loops
		// on either side of center above the lid.
		Fill(new Rect(rect.x + rect.width * 0.12f, rect.y + rect.height * 0.42f, rect.width * 0.76f, rect.height * 0.5f), red, rect.height * 0.06f);
		Fill(new Rect(rect.x + rect.width * 0.05f, rect.y + rect.height * 0.26f, rect.width * 0.9f, rect.height * 0.18f), new Color(0.95f, 0.2f, 0.15f), rect.height * 0.05f);
		Fill(new Rect(rect.center.x - rect.width * 0.07f, rect.y + rect.height * 0.26f, rect.width * 0.14f, rect.height * 0.66f), gold, 0f);
		Fill(new Rect(rect.center.x - rect.width * 0.3f, rect.y + rect.height * 0.06f, rect.width * 0.28f, rect.height * 0.22f), gold, rect.height * 0.11f);
		Fill(new Rect(rect.center.x + rect.width * 0.02f, rect.y + rect.height * 0.06f, rect.width * 0.28f, rect.height * 0.22f), gold, rect.height * 0.11f);
	}

	/// <summary>A gift while the rewards wait, a green tick once they are taken.</summary>
	public static void DrawToggleIcon(Rect rect, bool on)
	{
		if (!on)
		{
			DrawGiftIcon(rect);
			return;
		}
		// A round green backing with a tick of two white strokes meeting at (0.44, 0.7). The
		// stroke is 12 percent of the height but never under 1.
		Fill(rect, green, rect.height / 2f);
		float w = Mathf.Max(1f, rect.height * 0.12f);
		Line(At(rect, 0.27f, 0.52f), At(rect, 0.44f, 0.7f), w, Color.white);
		Line(At(rect, 0.44f, 0.7f), At(rect, 0.75f, 0.33f), w, Color.white);
	}

	/// <summary>An envelope: closed and bright while unread, open and dim once read.</summary>
	public static void DrawMailState(Rect rect, bool isRead)
	{
		Fill(rect, isRead ? new Color(0.45f, 0.5f, 0.55f) : new Color(1f, 0.94f, 0.8f), rect.height * 0.1f);
		float w = Mathf.Max(1f, rect.height * 0.08f);
		Color flap = isRead ? new Color(0.25f, 0.3f, 0.35f) : border;
		// When closed, the flap's tip is inside the envelope (0.55 down). For a read letter it
		// sits above the top edge (-0.3), so the V opens upward.
		float tip = isRead ? -0.3f : 0.55f;
		Line(At(rect, 0.04f, 0.06f), At(rect, 0.5f, tip), w, flap);
		Line(At(rect, 0.5f, tip), At(rect, 0.96f, 0.06f), w, flap);
	}

	public static void DrawBadgeCircle(Rect rect)
	{
		// A 1-pixel gold ring under a red disc. A radius equal to the height is capped by Fill to
		// half, which makes circles for square rects.
		Fill(new Rect(rect.x - 1f, rect.y - 1f, rect.width + 2f, rect.height + 2f), gold, rect.height);
		Fill(rect, red, rect.height);
	}

	/// <summary>Kind 1 gold, 2 diamond, 3 EXP. Gold and diamond use the currency art when it is there.</summary>
	public static void DrawCurrencyIcon(int kind, Rect rect)
	{
		// For gold and diamond the currency art is tried first, and the shapes below are drawn
		// only when CurrencyUi.DrawIcon returns false. Other kinds always use the shapes.
		if ((kind == 1 || kind == 2) && CurrencyUi.DrawIcon(kind == 1 ? "coin" : "gem", rect, false))
		{
			return;
		}
		// Icons fill 80 percent of the shorter side, centered; a 40 by 30 rect gives size 24.
		float size = Mathf.Min(rect.width, rect.height) * 0.8f;
		Rect icon = new Rect(rect.center.x - size / 2f, rect.center.y - size / 2f, size, size);
		if (kind == 2)
		{
			Matrix4x4 old = GUI.matrix;
			// The gem is a square turned 45 degrees about the icon center, with a lighter quarter
			// as a highlight.
			GUIUtility.RotateAroundPivot(45f, icon.center);
			Rect gem = new Rect(icon.center.x - size * 0.35f, icon.center.y - size * 0.35f, size * 0.7f, size * 0.7f);
			Fill(gem, new Color(0.3f, 0.85f, 1f), size * 0.08f);
			Fill(new Rect(gem.x, gem.y, gem.width * 0.5f, gem.height * 0.5f), new Color(0.75f, 0.97f, 1f), size * 0.05f);
			GUI.matrix = old;
			return;
		}
		// A disc with a lighter inner disc: gold for kind 1, green for kind 3 and grey for any
		// other kind.
		Fill(icon, kind == 1 ? new Color(0.85f, 0.6f, 0.1f) : (kind == 3 ? green : new Color(0.4f, 0.45f, 0.5f)), size / 2f);
		Fill(new Rect(icon.x + size * 0.12f, icon.y + size * 0.12f, size * 0.76f, size * 0.76f), kind == 1 ? gold : (kind == 3 ? new Color(0.35f, 0.85f, 0.45f) : new Color(0.6f, 0.65f, 0.7f)), size * 0.38f);
		if (kind == 3)
		{
			if (textStyle == null)
			{
				textStyle = new GUIStyle();
				textStyle.font = FontManager.GetUiFont(false);
				textStyle.fontStyle = FontStyle.Bold;
				textStyle.alignment = TextAnchor.MiddleCenter;
				textStyle.normal.textColor = Color.white;
			}
			// The label scales with the icon, with a floor of 7; size 24 gives round(7.68) = 8.
			textStyle.fontSize = Mathf.Max(7, Mathf.RoundToInt(size * 0.32f));
			GUI.Label(icon, "EXP", textStyle);
		}
	}
}
