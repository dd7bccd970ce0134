/*
 * Draws one invitation card with immediate-mode GUI: a map preview, a frame image, three text
 * lines, a shrinking countdown bar and a seconds label. All positions are written in a 346 by 78
 * design space, and Scale maps them into the caller's rect, so the layout holds at any card size.
 * The frame texture, its trimmed UV rect and the four label styles are static state built once by
 * EnsureResources, which DrawCard calls first on every draw. The countdown helpers compare the
 * entry's expiry values against Stopwatch time in seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;

public static class InviteCard
{
	/// <summary>
	/// Maps a rect given in 346x78 design units into area; for example, area (0,0,692,156) with x
	/// 85 and width 129 gives x 170 and width 258.
	/// </summary>
	private static Rect Scale(Rect area, float x, float y, float width, float height)
	{
		return new Rect(area.x + area.width * x / 346f, area.y + area.height * y / 78f, area.width * width / 346f, area.height * height / 78f);
	}

	/// <summary>
	/// Index 0 and 1 pick the two icon slots; any other index, negatives included, gets the small
	/// slot near the top right corner.
	/// </summary>
	public static Rect GetIconRect(Rect area, int index)
	{
		if (index == 0)
		{
			return Scale(area, 223f, 20f, 53f, 31f);
		}
		if (index == 1)
		{
			return Scale(area, 284f, 20f, 34f, 31f);
		}
		return Scale(area, 325f, 10f, 14f, 14f);
	}

	private static void EnsureResources(object entry, int index)
	{
		// The flag is set before anything loads, so a missing or undecodable frame image is never
		// retried; the card is then drawn without a frame, but the styles below are still created.
		if (resourcesLoaded)
		{
			return;
		}
		resourcesLoaded = true;
		string path = RemoteContent.GetStreamPath("invite-ui/frame.png");
		if (File.Exists(path))
		{
			Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
			if (ImageConversion.LoadImage(texture, File.ReadAllBytes(path)))
			{
				// Finds the bounding box of pixels with alpha above 128 so only the visible part
				// of the image is stretched over the card; this scan must run before Apply, which
				// makes the texture unreadable.
				Color32[] pixels = texture.GetPixels32();
				int minX = texture.width;
				int minY = texture.height;
				int maxX = 0;
				int maxY = 0;
				for (int y = 0; y < texture.height; y++)
				{
					for (int x = 0; x < texture.width; x++)
					{
						if (pixels[y * texture.width + x].a > 128)
						{
							minX = Math.Min(minX, x);
							maxX = Math.Max(maxX, x);
							minY = Math.Min(minY, y);
							maxY = Math.Max(maxY, y);
						}
					}
				}
				// Normalized to 0..1; a 400 px wide image with opaque columns 10..389 gives an x
				// origin of 0.025 and a width of 0.95.
				frameUv = new Rect((float)minX / (float)texture.width, (float)minY / (float)texture.height, (float)(maxX - minX + 1) / (float)texture.width, (float)(maxY - minY + 1) / (float)texture.height);
				texture.Apply(false, true);
				texture.filterMode = FilterMode.Bilinear;
				texture.wrapMode = TextureWrapMode.Clamp;
				frameTexture = texture;
			}
			else
			{
				global::UnityEngine.Object.Destroy(texture);
			}
		}
		Font font = FontManager.GetUiFont(false);
		titleStyle = CreateStyle(font, new Color(0.98f, 0.96f, 0.88f), FontStyle.Bold, TextAnchor.MiddleLeft);
		authorStyle = CreateStyle(font, new Color(1f, 0.78f, 0.25f), FontStyle.Bold, TextAnchor.MiddleLeft);
		detailStyle = CreateStyle(font, new Color(0.94f, 0.96f, 0.97f), FontStyle.Normal, TextAnchor.MiddleLeft);
		timerStyle = CreateStyle(font, Color.white, FontStyle.Bold, TextAnchor.MiddleCenter);
	}

	private static GUIStyle CreateStyle(Font font, Color color, FontStyle fontStyle, TextAnchor anchor)
	{
		return new GUIStyle
		{
			font = font,
			normal = 
			{
				textColor = color
			},
			fontStyle = fontStyle,
			alignment = anchor,
			clipping = TextClipping.Clip,
			wordWrap = false,
			padding = new RectOffset(),
			margin = new RectOffset()
		};
	}

	/// <summary>
	/// Shrinks the nominal size one step at a time until the text fits area's width or the nominal
	/// size reaches 8; the applied size is nominal times scale, never below 8. It writes fontSize
	/// into the shared style, so every call sets its own size before drawing.
	/// </summary>
	private static void DrawFittedLabel(Rect area, string text, GUIStyle style, int fontSize, float scale)
	{
		style.fontSize = Mathf.Max(8, Mathf.RoundToInt((float)fontSize * scale));
		while (fontSize > 8 && style.CalcSize(new GUIContent(text)).x > area.width)
		{
			fontSize--;
			style.fontSize = Mathf.Max(8, Mathf.RoundToInt((float)fontSize * scale));
		}
		GUI.Label(area, text, style);
	}

	/// <summary>
	/// Remaining share of duration, clamped to 0..1; expiresAt 110, now 100 and duration 20 give
	/// 0.5. A zero or negative duration gives 0, which hides the bar.
	/// </summary>
	public static float GetProgressFraction(double expiresAt, double duration, double now)
	{
		if (!(duration <= 0.0))
		{
			return (float)Math.Max(0.0, Math.Min(1.0, (expiresAt - now) / duration));
		}
		return 0f;
	}

	/// <summary>
	/// Rounds up, so 4.2 seconds left shows as 5 and the label reads 0 only once the time has
	/// passed.
	/// </summary>
	public static int GetRemainingSeconds(double expiresAt, double now)
	{
		return (int)Math.Max(0.0, Math.Ceiling(expiresAt - now));
	}

	public static void DrawCard(Rect area, Rect previewArea, BellOverlay.BellEntry entry, int index)
	{
		EnsureResources(entry, index);
		// GUI.color is saved and restored in finally so the white tint set below does not leak
		// into whatever the caller draws next.
		Color color = GUI.color;
		try
		{
			GUI.color = Color.white;
			WaitingRoom.DrawCachedMapPreview(entry.ZoneId, Scale(previewArea, 17f, 15f, 58f, 49f));
			if (frameTexture != null)
			{
				GUI.DrawTextureWithTexCoords(area, frameTexture, frameUv, true);
			}
			// Stopwatch seconds; ExpiresAt must be on this same clock for the bar and the timer to
			// read correctly.
			double now = (double)Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency;
			double expiresAt = entry.ExpiresAt;
			double duration = entry.Duration;
			float scale = area.width / 346f;
			DrawFittedLabel(Scale(area, 85f, 9f, 129f, 18f), entry.Title, titleStyle, 16, scale);
			DrawFittedLabel(Scale(area, 85f, 29f, 129f, 13f), entry.Author + " · Cấp " + entry.Priority.ToString(), authorStyle, 11, scale);
			DrawFittedLabel(Scale(area, 85f, 45f, 129f, 12f), entry.Detail + " · " + entry.Category.ToString() + "/" + entry.Sequence.ToString(), detailStyle, 11, scale);
			// 220 design units is a full bar; the second, thinner draw is an inset highlight 0.8
			// units shorter, clamped at 0.
			float barWidth = 220f * GetProgressFraction(expiresAt, duration, now);
			if (barWidth > 0f)
			{
				GUI.DrawTexture(Scale(area, 88f, 61.7f, barWidth, 4.5f), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, new Color(0f, 0.86f, 0.91f), 0f, 2f * scale);
				GUI.DrawTexture(Scale(area, 88.4f, 62f, Mathf.Max(0f, barWidth - 0.8f), 1.2f), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, new Color(0.5f, 1f, 1f), 0f, 0.6f * scale);
			}
			DrawFittedLabel(Scale(area, 316f, 59f, 20f, 13f), GetRemainingSeconds(expiresAt, now).ToString() + "s", timerStyle, 12, scale);
		}
		finally
		{
			GUI.color = color;
		}
	}

	private static Texture2D frameTexture;

	private static Rect frameUv;

	private static bool resourcesLoaded;

	private static GUIStyle titleStyle;

	private static GUIStyle authorStyle;

	private static GUIStyle detailStyle;

	private static GUIStyle timerStyle;
}
