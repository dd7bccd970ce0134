/*
 * Draws inventory item cards and their quantity badges, sharing one texture and one text style
 * through static fields. EnsureLoaded builds both on first use. When the texture file is absent,
 * the card falls back to a generic panel. The item overload draws the base card and then layers
 * level glow and sparkles over it.
 */
using System.Globalization;
using System.IO;
using UnityEngine;

public static class ItemCard
{

	private static Texture2D cardTexture;


	private static GUIStyle countStyle;


	private static bool initialized;


	private static void EnsureLoaded()
	{
		if (initialized)
		{
			return;
		}
		// Set before loading, so a missing file is not looked up again; cardTexture then stays
		// null for the rest of the run.
		initialized = true;
		string text = RemoteContent.GetStreamPath("waiting-room-skin/item-card.png");
		if (File.Exists(text))
		{
			ItemCard.cardTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
			ImageConversion.LoadImage(ItemCard.cardTexture, File.ReadAllBytes(text), true);
		}
		ItemCard.countStyle = new GUIStyle();
		ItemCard.countStyle.font = FontManager.GetUiFont(false);
		ItemCard.countStyle.fontStyle = FontStyle.Bold;
		ItemCard.countStyle.alignment = TextAnchor.MiddleCenter;
		ItemCard.countStyle.padding = new RectOffset();
		ItemCard.countStyle.clipping = TextClipping.Clip;
	}


	public static void DrawItemCard(Rect rect)
	{
		ItemCard.EnsureLoaded();
		if (ItemCard.cardTexture != null)
		{
			GUI.DrawTexture(rect, ItemCard.cardTexture);
			return;
		}
		PanelFrame.DrawPanel(rect, rect.height / 52f, true, false, null, 0);
	}


	public static void DrawItemCard(Rect rect, Item item)
	{
		ItemCard.DrawItemCard(rect);
		int badgeLevel = LevelStyle.GetBadgeLevel(item);
		LevelStyle.DrawGlowOutline(rect, badgeLevel);
		LevelStyle.DrawSparkles(rect, badgeLevel);
	}


	public static string FormatCount(int num)
	{
		if (num < 1000)
		{
			return num.ToString(CultureInfo.InvariantCulture);
		}
		// Values of 1000 or more are shown in thousands with at most one decimal; e.g. 1500 gives
		// "1.5k", 12345 gives "12.3k" and 1000 gives "1k".
		return ((decimal)num / new decimal(1000)).ToString("0.#", CultureInfo.InvariantCulture) + "k";
	}


	public static Rect InnerRect(Rect rect)
	{
		return new Rect(rect.x + rect.width * 0.13f, rect.y + rect.height * 0.08f, rect.width * 0.74f, rect.height * 0.59f);
	}


	public static void DrawCount(int quantity, Rect rect)
	{
		// Zero or negative quantities draw nothing.
		if (quantity < 1)
		{
			return;
		}
		ItemCard.EnsureLoaded();
		Rect rect2 = WaitingRoomSkin.GetInnerRect(rect);
		// Scales to 12 at a card height of 52, with a floor of 7; e.g. height 104 gives 24. The
		// loop then lowers it one step at a time until the text fits the inner width or the size
		// reaches 6.
		ItemCard.countStyle.fontSize = Mathf.Max(7, Mathf.RoundToInt(12f * rect.height / 52f));
		string text = ItemCard.FormatCount(quantity);
		while (ItemCard.countStyle.fontSize > 6 && ItemCard.countStyle.CalcSize(new GUIContent(text)).x > rect2.width)
		{
			ItemCard.countStyle.fontSize--;
		}
		// A black copy one pixel lower acts as a shadow under the gold text drawn next.
		ItemCard.countStyle.normal.textColor = Color.black;
		GUI.Label(new Rect(rect2.x, rect2.y + 1f, rect2.width, rect2.height), text, ItemCard.countStyle);
		ItemCard.countStyle.normal.textColor = new Color(1f, 0.8f, 0.18f);
		GUI.Label(rect2, text, ItemCard.countStyle);
	}
}
