/*
 * Returns the arrow icon for the UI scale clamped to 1..4, caching each load; slot 0 stays unused
 * and a failed load is retried next call.
 */
using UnityEngine;

public static class LegacyArrowIcons
{
	public static Texture2 GetLegacyArrowIcon(Texture2 fallback)
	{
		int scale = Mathf.Clamp(GuiPainter.uiScale, 1, 4);
		if (icons[scale] == null)
		{
			Texture2D texture = AssetLoader.Load<Texture2D>("res/gui/approved102/legacy-arrow-" + scale.ToString());
			if (texture != null)
			{
				icons[scale] = Texture2.FromTexture(texture);
			}
		}
		return icons[scale] ?? fallback;
	}

	private static Texture2[] icons = new Texture2[5];
}
