using System.IO;
using UnityEngine;

/// <summary>
/// The optional art of the waiting room, "waiting-room-skin/" in the remote content. A TryDraw… call
/// returns false when that art is missing, so the caller draws its own fallback. The rect helpers give
/// the room's layout in 960×540 GUI units.
/// </summary>
public static class WaitingRoomSkin
{
	private static Texture2D buttonTexture, panelTexture;

	private static GUIStyle labelStyle;

	private static bool loaded;

	private static Texture2D Load(string name)
	{
		string path = RemoteContent.GetStreamPath("waiting-room-skin/" + name);
		if (!File.Exists(path))
		{
			return null;
		}
		Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
		if (!texture.LoadImage(File.ReadAllBytes(path), true))
		{
			Object.Destroy(texture);
			return null;
		}
		return texture;
	}

	private static void EnsureLoaded()
	{
		if (loaded)
		{
			return;
		}
		// Set before loading, so a missing file is tried only once.
		loaded = true;
		buttonTexture = Load("button.png");
		panelTexture = Load("panel.png");
		labelStyle = new GUIStyle();
		labelStyle.font = FontManager.GetUiFont(false);
		labelStyle.fontStyle = FontStyle.Bold;
		labelStyle.alignment = TextAnchor.MiddleCenter;
		labelStyle.wordWrap = true;
		labelStyle.clipping = TextClipping.Clip;
		labelStyle.normal.textColor = InterfaceRenderer.AccentText;
	}

	public static bool TryDrawButton(string label, Rect screen)
	{
		EnsureLoaded();
		if (buttonTexture == null)
		{
			return false;
		}
		GUI.DrawTexture(screen, buttonTexture, ScaleMode.StretchToFill, true);
		if (!string.IsNullOrEmpty(label))
		{
			labelStyle.fontSize = Mathf.Max(8, Mathf.RoundToInt(screen.height * 0.4f));
			GUI.Label(screen, label, labelStyle);
		}
		return true;
	}

	/// <summary>Draws a panel; the atlas source 150 is the room's button piece and takes the button art.</summary>
	public static bool TryDrawSlot(Rect screen, Rect source)
	{
		EnsureLoaded();
		Texture2D texture = Mathf.Approximately(source.x, 150f) ? buttonTexture : panelTexture;
		if (texture == null)
		{
			return false;
		}
		GUI.DrawTexture(screen, texture, ScaleMode.StretchToFill, true);
		return true;
	}

	/// <summary>The skin's outlined label; size is in GUI units and scales with the rect.</summary>
	public static bool TryDrawLabel(string text, Rect screen, Rect rect, int size)
	{
		EnsureLoaded();
		if (buttonTexture == null || rect.height <= 0f)
		{
			return false;
		}
		labelStyle.fontSize = Mathf.Max(8, Mathf.RoundToInt(size * screen.height / rect.height));
		LevelStyle.DrawShadowedLabel(screen, new GUIContent(text ?? ""), labelStyle);
		return true;
	}

	/// <summary>A nine-slice piece with no area on either side (a frame smaller than its corners) is skipped.</summary>
	public static bool IsSpecialSlot(Rect source, Rect target)
	{
		return source.width <= 0f || source.height <= 0f || target.width <= 0f || target.height <= 0f;
	}

	/// <summary>Orders the edges and snaps them to whole screen pixels, so a preview is not blurred.</summary>
	public static Rect NormalizeRect(Rect rect)
	{
		float scale = Mathf.Max(0.01f, InterfaceRenderer.GuiScale * GuiPainter.uiScale);
		float ox = InterfaceRenderer.GuiOffsetX * GuiPainter.uiScale, oy = InterfaceRenderer.GuiOffsetY * GuiPainter.uiScale;
		float x0 = Mathf.Round(ox + Mathf.Min(rect.xMin, rect.xMax) * scale), x1 = Mathf.Round(ox + Mathf.Max(rect.xMin, rect.xMax) * scale);
		float y0 = Mathf.Round(oy + Mathf.Min(rect.yMin, rect.yMax) * scale), y1 = Mathf.Round(oy + Mathf.Max(rect.yMin, rect.yMax) * scale);
		return Rect.MinMaxRect((x0 - ox) / scale, (y0 - oy) / scale, (x1 - ox) / scale, (y1 - oy) / scale);
	}

	/// <summary>The five item cards in a row at the bottom left, ending 12 units before the chat panel.</summary>
	public static Rect GetItemRect(int index)
	{
		return new Rect(14f + index * 44f, 480f, 40f, 52f);
	}

	/// <summary>The label band under the icon of an item card (the icon takes ItemCard.InnerRect).</summary>
	public static Rect GetInnerRect(Rect card)
	{
		return new Rect(card.x + card.width * 0.13f, card.y + card.height * 0.69f, card.width * 0.74f, card.height * 0.23f);
	}
}
