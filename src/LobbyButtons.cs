/*
 * Draws and hit-tests lobby buttons from textures cached by name, dimming every button except the
 * one named in highlightedButton. UpdateHighlight sets that name to "volume" while the volume
 * panel is open and clears it only when no dialog, scene or menu is active, so while one of those
 * is open the previous highlight stays.
 */
using System.Collections.Generic;
using UnityEngine;

public static class LobbyButtons
{
	public static string highlightedButton;

	public static void UpdateHighlight()
	{
		bool busy = GameMain.ActiveDialog != null || GameMain.Scene.IsOpen || GameMain.Menu.isActive;
		if (VolumeOverlay.IsPanelOpen)
		{
			highlightedButton = "volume";
			return;
		}
		if (!busy)
		{
			highlightedButton = null;
		}
	}

	private static Texture2D GetButtonTexture(string name)
	{
		Texture2D texture;
		// A failed load is stored as null too, so a missing asset is looked up only once.
		if (!buttonTextures.TryGetValue(name, out texture))
		{
			texture = AssetLoader.Load<Texture2D>("res/gui/approved102/lobby-buttons/" + name);
			buttonTextures[name] = texture;
		}
		return texture;
	}

	internal static bool HitTestButton(string name, Rect area, Vector2 point)
	{
		return BattleHud.IsTextureHit(GetButtonTexture(name), area, point);
	}

	public static void DrawLobbyButton(string name, Rect area)
	{
		Color color = GUI.color;
		try
		{
			// Buttons other than the highlighted one are multiplied to 40% brightness, alpha
			// unchanged.
			if (highlightedButton != null && name != highlightedButton)
			{
				GUI.color = color * new Color(0.4f, 0.4f, 0.4f, 1f);
			}
			// "clan" uses no texture: it draws a frame and the clan shortcut inset 8% horizontally
			// and 6% vertically.
			if (name == "clan")
			{
				ButtonSkin.DrawFrame(area, 0);
				LobbyHud.DrawClanShortcut(new Rect(area.x + area.width * 0.08f, area.y + area.height * 0.06f, area.width * 0.84f, area.height * 0.88f));
				return;
			}
			Texture2D texture = GetButtonTexture(name);
			if (texture == null)
			{
				return;
			}
			texture.filterMode = FilterMode.Bilinear;
			GUI.DrawTexture(area, texture, ScaleMode.StretchToFill, true);
		}
		finally
		{
			GUI.color = color;
		}
	}

	private static readonly Dictionary<string, Texture2D> buttonTextures = new Dictionary<string, Texture2D>();
}
