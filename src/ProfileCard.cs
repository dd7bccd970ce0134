/*
 * Draws a player profile card with a frame image, the avatar, the name, a level label, a status
 * value and an experience bar. Every element is placed in a 230-unit-wide layout that ScaleRect
 * scales to the card's screen width. Text goes through DrawLabel, which shares one lazily built
 * style and shrinks the font size to fit.
 */
using System.IO;
using UnityEngine;

public static class ProfileCard
{

	private static Texture2D frameTexture;


	private static GUIStyle labelStyle;


	public static void DrawProfileCard(Rect rect, Player player, Player statsPlayer)
	{
		Rect rect2 = InterfaceRenderer.ToScreenRect(rect);
		// Height is forced to a third of the width, so the card keeps a 3:1 shape whatever height
		// the caller passes. num is the scale from layout units to pixels.
		rect2.height = rect2.width / 3f;
		float num = rect2.width / 230f;
		// While the file is missing the texture stays null, so the lookup repeats on every call
		// and the card draws without a frame.
		if (ProfileCard.frameTexture == null)
		{
			string text = RemoteContent.GetStreamPath("profile-metal/frame-default.png");
			if (File.Exists(text))
			{
				ProfileCard.frameTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
				ImageConversion.LoadImage(ProfileCard.frameTexture, File.ReadAllBytes(text), true);
			}
		}
		if (ProfileCard.frameTexture != null)
		{
			GUI.DrawTexture(rect2, ProfileCard.frameTexture);
		}
		if (player != null)
		{
			AvatarManager.DrawPlayer(player, ProfileCard.ScaleRect(rect2, 13f, 9f, 60f, 60f));
		}
		if (player == null)
		{
			return;
		}
		// Level, status and progress come from statsPlayer when it is given, otherwise from
		// player; the name and avatar always come from player.
		statsPlayer = (statsPlayer ?? player);
		ProfileCard.DrawLabel(player.NameText, ProfileCard.ScaleRect(rect2, 82f, 8f, 123f, 17f), 15f * num, Color.white, TextAnchor.MiddleLeft);
		ProfileCard.DrawLabel("CẤP " + statsPlayer.Level.ToString(), ProfileCard.ScaleRect(rect2, 85f, 31f, 39f, 12f), 8f * num, new Color(1f, 0.83f, 0.34f), TextAnchor.MiddleCenter);
		// Shows "…" when there is no status or when its ExpiryTicks is negative.
		string text2 = (statsPlayer.Status != null && statsPlayer.Status.ExpiryTicks >= 0L) ? CurrencyUi.FormatCompact(statsPlayer.Status.ExpiryTicks, false) : "…";
		ProfileCard.DrawLabel("LC " + text2, ProfileCard.ScaleRect(rect2, 132f, 30f, 78f, 14f), 9f * num, new Color(1f, 0.83f, 0.34f), TextAnchor.MiddleRight);
		ProfileCard.DrawLabel("EXP", ProfileCard.ScaleRect(rect2, 82f, 45f, 100f, 9f), 8f * num, new Color(0.83f, 0.88f, 0.9f), TextAnchor.MiddleLeft);
		// LevelProgress is read as a percentage, clamped to 0..100 and mapped onto a 132-unit bar;
		// e.g. 50 gives 66 units. Nothing is drawn at 0.
		float num2 = 132f * Mathf.Clamp01(statsPlayer.LevelProgress / 100f);
		if (num2 > 0f)
		{
			GUI.DrawTexture(ProfileCard.ScaleRect(rect2, 79.4f, 57.5f, num2, 4.3f), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, new Color(0f, 0.83f, 0.86f), 0f, 2f * num);
		}
	}


	private static Rect ScaleRect(Rect rect, float num, float num2, float num3, float num4)
	{
		// Both axes use the width-based scale, so layout units stay square whatever the rect
		// height.
		float num5 = rect.width / 230f;
		return new Rect(rect.x + num * num5, rect.y + num2 * num5, num3 * num5, num4 * num5);
	}


	private static void DrawLabel(string text, Rect rect, float num, Color color, TextAnchor textAnchor)
	{
		if (ProfileCard.labelStyle == null)
		{
			ProfileCard.labelStyle = new GUIStyle();
			ProfileCard.labelStyle.font = FontManager.GetUiFont(false);
			ProfileCard.labelStyle.fontStyle = FontStyle.Bold;
			ProfileCard.labelStyle.clipping = TextClipping.Clip;
			ProfileCard.labelStyle.padding = new RectOffset();
		}
		// Starts from the rounded size with a floor of 7, then lowers it one step at a time until
		// the text fits the width. It never goes below 7, even if the text still overflows.
		ProfileCard.labelStyle.fontSize = Mathf.Max(7, Mathf.RoundToInt(num));
		while (ProfileCard.labelStyle.fontSize > 7 && ProfileCard.labelStyle.CalcSize(new GUIContent(text)).x > rect.width)
		{
			ProfileCard.labelStyle.fontSize--;
		}
		ProfileCard.labelStyle.normal.textColor = color;
		ProfileCard.labelStyle.alignment = textAnchor;
		GUI.Label(rect, text, ProfileCard.labelStyle);
	}
}
