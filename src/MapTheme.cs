using UnityEngine;

/// <summary>
/// The waiting room's theme for the room's map: the map's preview picture, loaded one step after
/// the room's own textures, replaces the plain background and its clouds, and the players on
/// the islands are drawn a little smaller and lower over it.
/// </summary>
public static class MapTheme
{
	private static MapInfo selected;

	private static int loadedId = -1;

	private static Texture2D preview;

	private static bool Themed => MapTheme.selected != null && MapTheme.loadedId == MapTheme.selected.MapId && MapTheme.preview != null;

	public static void SelectBoss(MapInfo map) => MapTheme.selected = map;

	public static bool TryLoadNext()
	{
		if (MapTheme.selected == null || MapTheme.loadedId == MapTheme.selected.MapId)
		{
			return false;
		}
		MapTheme.loadedId = MapTheme.selected.MapId;
		MapTheme.preview = UiTextures.LoadTexture("res/gui/map-previews/" + MapTheme.loadedId);
		return true;
	}

	public static void DrawBackground(Rect rect, Texture2D texture, ScaleMode mode)
	{
		GUI.DrawTexture(rect, MapTheme.Themed ? MapTheme.preview : texture, mode);
	}

	public static Texture2D GetPlainTexture(Texture2D texture) => MapTheme.Themed ? null : texture;

	public static void DrawIslandBackground(Rect rect, Texture2D texture, Rect texCoords, bool alphaBlend)
	{
		GUI.DrawTextureWithTexCoords(rect, texture, texCoords, alphaBlend);
	}

	public static float GetScaleFactor() => MapTheme.Themed ? 0.9f : 1f;

	public static float ApplyBossInset(float y, float scale) => MapTheme.Themed ? (y + 4f * scale) : y;
}
