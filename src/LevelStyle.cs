/*
 * Helpers for showing an item's upgrade level: reading it from an item or from a " +N" name
 * suffix, mapping it to a colour band and tier count, and drawing the glow, pulsing colour, shine
 * label and orbiting sparks. Bands follow levels 1–4, 5–8, 9–12 and 13 and up, and the glow ring
 * and rounded path come from UpgradeFloorPainter. The glow and sparkles draw only during Repaint
 * events.
 */
using UnityEngine;

public static class LevelStyle {
	public static int GetBadgeLevel(Item item) {
		// Non-wearable or missing items report 0, which the drawing helpers treat as no level.
		return item?.Template != null && item.Template.IsWearable ? item.Weight : 0;
	}

	/// <summary>
	/// Reads N from a name like "Sword +7 (bound)": everything from " (" on is cut, then the digits
	/// after the last " +" are parsed. Returns 0 for a negative level, no suffix, any non-digit
	/// character, overflow or a value of 0; level is only checked for sign.
	/// </summary>
	public static int ParseLevelSuffix(int level, string name) {
		if (level < 0 || string.IsNullOrEmpty(name)) {
			return 0;
		}
		int bracket = name.IndexOf(" (", System.StringComparison.Ordinal);
		string head = bracket < 0 ? name : name.Substring(0, bracket);
		int plus = head.LastIndexOf(" +", System.StringComparison.Ordinal);
		if (plus <= 0) {
			return 0;
		}
		string digits = head.Substring(plus + 2);
		if (digits.Length == 0) {
			return 0;
		}
		foreach (char ch in digits) {
			if (ch < '0' || ch > '9') {
				return 0;
			}
		}
		return int.TryParse(digits, out int parsed) && parsed > 0 ? parsed : 0;
	}

	public static Rect SquareInside(Rect rect) {
		float size = Mathf.Min(rect.width, rect.height);
		return new Rect(rect.center.x - size / 2f, rect.center.y - size / 2f, size, size);
	}

	public static void DrawGlowOutline(Rect rect, int level) {
		if (level <= 0 || Event.current == null || Event.current.type != EventType.Repaint || rect.width < 4f || rect.height < 4f) {
			return;
		}
		UpgradeFloorPainter.DrawGlowRing(rect, level);
	}
	/// <summary>
	/// Levels 1–12 cycle from 1 to 4 within each band of four (5 gives 1, 8 gives 4); 13 gives 3
	/// and 14 or more gives 4. DrawSparkles uses this as its spark count.
	/// </summary>
	public static int GetTier(int level) => level <= 0 ? 0 : (level >= 13 ? (level < 14 ? 3 : 4) : (Mathf.Clamp(level, 1, 12) - 1) % 4 + 1);

	public static Color GetTierColor(int level) {
		return level >= 13 ? new Color(0.78f, 0.36f, 1f) : (level > 4 ? (level > 8 ? new Color(1f, 0.33f, 0.33f) : new Color(1f, 0.83f, 0.31f)) : new Color(0.34f, 0.87f, 1f));
	}

	/// <summary>
	/// Flips between white and the band colour every 0.45 s of unscaled time; levels 9–12 use a
	/// deeper red than GetTierColor. Alpha always comes from baseColor.
	/// </summary>
	public static Color PulseColor(int level, Color baseColor) {
		if (level <= 0) {
			return baseColor;
		}
		Color color = (Mathf.FloorToInt(Time.unscaledTime / 0.45f) & 1) == 0 ? Color.white : (level >= 13 ? GetTierColor(level) : level > 8 ? new Color(1f, 0.035f, 0.055f) : GetTierColor(level));
		color.a = baseColor.a;
		return color;
	}

	/// <summary>
	/// Draws a dark copy 1 pixel lower, then the text itself, then a white copy clipped to a thin
	/// strip as a highlight. The style's text colour is changed and put back, so the passed style
	/// is altered during the call.
	/// </summary>
	public static void DrawShadowedLabel(Rect rect, GUIContent content, GUIStyle style) {
		Color textColor = style.normal.textColor;
		style.normal.textColor = new Color(0.02f, 0.04f, 0.05f, textColor.a * 0.7f);
		GUI.Label(new Rect(rect.x, rect.y + 1f, rect.width, rect.height), content, style);
		style.normal.textColor = textColor;
		GUI.Label(rect, content, style);
		// Finds the top of the text line from the style's vertical alignment, so the shine strip
		// starts 24% down the line and covers 14% of its height.
		float lineHeight = Mathf.Min(rect.height, style.lineHeight), lineTop = style.alignment == TextAnchor.UpperLeft || style.alignment == TextAnchor.UpperCenter || style.alignment == TextAnchor.UpperRight ? rect.y : (style.alignment == TextAnchor.LowerLeft || style.alignment == TextAnchor.LowerCenter || style.alignment == TextAnchor.LowerRight ? rect.yMax - lineHeight : rect.y + (rect.height - lineHeight) / 2f);
		float shineTop = lineTop + lineHeight * 0.24f;
		GUI.BeginGroup(new Rect(rect.x, shineTop, rect.width, Mathf.Max(1f, lineHeight * 0.14f)));
		try {
			style.normal.textColor = new Color(1f, 1f, 1f, textColor.a * 0.55f);
			// Inside the group, coordinates start at shineTop, so the label is shifted up by that
			// amount to line up with the unclipped text.
			GUI.Label(new Rect(0f, rect.y - shineTop, rect.width, rect.height), content, style);
		} finally {
			GUI.EndGroup();
			style.normal.textColor = textColor;
		}
	}

	/// <summary>
	/// Sends GetTier(level) sparks evenly spaced around the rounded path, each lapping it every 1.4
	/// s.
	/// </summary>
	public static void DrawSparkles(Rect rect, int level) {
		if (Event.current == null || Event.current.type != EventType.Repaint || level <= 0 || rect.width < 12f || rect.height < 12f) {
			return;
		}
		int sparkCount = GetTier(level);
		Color oldColor = GUI.color;
		Color tint = GetTierColor(level);
		float intensity = Mathf.Lerp(0.8f, 1f, Mathf.Clamp01((level - 1) / 9f));
		float dotSize = Mathf.Clamp(Mathf.Min(rect.width, rect.height) * 0.042f, 2.4f, 3.5f);
		float phase = Mathf.Repeat(Time.unscaledTime / 1.4f, 1f);
		Rect local = new Rect(0f, 0f, rect.width, rect.height);
		GUI.BeginGroup(rect);
		try {
			for (int spark = 0; spark < sparkCount; spark++) {
				// Drawn from the farthest trail dot to the head so the head lands on top; each
				// step sits 0.005 of the path further back, fainter and shifting from near white
				// toward the band colour.
				for (int trail = 23; trail >= 0; trail--) {
					float strength = 1f - trail / 24f;
					Vector2 point = UpgradeFloorPainter.PointOnRoundedPath(local, phase + spark / (float)sparkCount - trail * 0.12f / 24f);
					Color dotColor = Color.Lerp(tint, Color.white, strength * strength * 0.65f);
					dotColor.a = oldColor.a * intensity * (0.2f + 0.8f * strength);
					// Level 13 and up adds two soft halo rings on every sixth trail dot, and a
					// twinkling cross at each spark head after the loop.
					if (level >= 13 && trail % 6 == 0) {
						Color haloColor = tint;
						haloColor.a = oldColor.a * strength * 0.09f * (0.8f + 0.2f * Mathf.Sin(Time.unscaledTime * 3f));
						for (int ring = 2; ring >= 1; ring--) {
							float haloSize = dotSize * (1f + ring * 0.9f);
							// A border radius of half the size turns the white square into a round
							// dot.
							GUI.DrawTexture(new Rect(point.x - haloSize / 2f, point.y - haloSize / 2f, haloSize, haloSize), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, haloColor, 0f, haloSize / 2f);
						}
					}
					GUI.DrawTexture(new Rect(point.x - dotSize / 2f, point.y - dotSize / 2f, dotSize, dotSize), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, dotColor, 0f, dotSize / 2f);
				}
			}
			if (level >= 13) {
				for (int spark = 0; spark < sparkCount; spark++) {
					Vector2 head = UpgradeFloorPainter.PointOnRoundedPath(local, phase + spark / (float)sparkCount);
					float armLength = dotSize * (1.1f + 0.3f * Mathf.Sin(Time.unscaledTime * 5f + spark));
					Color starColor = new Color(0.96f, 0.82f, 1f, oldColor.a * 0.9f);
					GUI.DrawTexture(new Rect(head.x - armLength, head.y - 0.6f, armLength * 2f, 1.2f), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, starColor, 0f, 0f);
					GUI.DrawTexture(new Rect(head.x - 0.6f, head.y - armLength, 1.2f, armLength * 2f), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, starColor, 0f, 0f);
				}
			}
		} finally {
			GUI.EndGroup();
			GUI.color = oldColor;
		}
	}
}
