/*
 * Draws rounded panels in three layers using GUI.DrawTexture's border radius: a gradient border, a
 * dark inner plate and a fill, each inset inside the last. Colours can be tinted through
 * InterfaceRenderer's current palette, and a levelled light panel shows an upgrade floor texture
 * instead of the gradient fill. DrawMetalPanel is a separate nine-slice panel built from a texture
 * asset.
 */
using UnityEngine;

public static class PanelFrame {
	private static Texture2D metalPanelTexture, gradientTexture;
	internal static readonly Color DefaultBorderColor = new Color(0.39f, 0.57f, 0.6f), HighlightBorderColor = new Color(0.43f, 0.93f, 0.91f), DarkFillColor = new Color(0.035f, 0.09f, 0.11f);
	private static readonly Color LightFillColor = new Color(0.115f, 0.26f, 0.3f), InnerColor = new Color(0.025f, 0.062f, 0.077f);

	/// <summary>
	/// Light panels with a level use the floor texture and skip fill tinting; highlighted panels
	/// get a brighter, thicker border that overrides borderColor.
	/// </summary>
	internal static void DrawPanel(Rect rect, float scale, bool light, bool highlighted = false, Color? borderColor = null, int level = 0) {
		bool useFloor = light && level > 0;
		DrawFramedPanel(rect, scale, highlighted ? HighlightBorderColor : borderColor ?? DefaultBorderColor, light ? LightFillColor : DarkFillColor, 7f, highlighted ? 3 : 2, !useFloor, useFloor ? level : 0);
	}

	internal static void DrawFramedPanel(Rect rect, float scale, Color border, Color fill, float radius, float borderWidth, bool tintFill = true, int floorLevel = 0) {
		if (rect.width <= 0f || rect.height <= 0f || scale <= 0f) {
			return;
		}
		// Caps the scale so the shorter side spans at least 18 units; e.g. a 36-pixel panel is
		// drawn at scale 2 at most.
		scale = Mathf.Min(scale, Mathf.Min(rect.width, rect.height) / 18f);
		int palette = InterfaceRenderer.PaletteIndex;
		if (tintFill) {
			fill = InterfaceRenderer.TintColor(fill, palette);
		}
		// The fill is tinted whenever tintFill is set, the border only when the palette index is
		// not 0.
		if (palette != 0) {
			border = InterfaceRenderer.TintColor(border, palette);
		}
		if (gradientTexture == null) {
			// Built once; SetPixels fills from the bottom row, so the gradient runs from mid grey
			// at the bottom to white at the top.
			gradientTexture = new Texture2D(1, 4, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
			gradientTexture.SetPixels(new[] { new Color(0.49f, 0.49f, 0.49f), new Color(0.68f, 0.68f, 0.68f), new Color(0.84f, 0.84f, 0.84f), Color.white });
			gradientTexture.Apply(false, true);
		}
		Color oldColor = GUI.color;
		// Set to white because the previous GUI colour is multiplied into each colour by hand; it
		// is restored in finally.
		GUI.color = Color.white;
		try {
			GUI.DrawTexture(rect, gradientTexture, ScaleMode.StretchToFill, true, 0f, border * oldColor, 0f, radius * scale);
			float inset = borderWidth * scale;
			Rect inner = Rect.MinMaxRect(rect.x + inset, rect.y + inset, rect.xMax - inset, rect.yMax - inset);
			GUI.DrawTexture(inner, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, InnerColor * oldColor, 0f, (radius - borderWidth) * scale);
			// Inset by one scale unit on the sides and bottom and two at the top, leaving a
			// thicker dark line along the top; each radius shrinks with its inset so the corners
			// nest.
			GUI.DrawTexture(Rect.MinMaxRect(inner.x + scale, inner.y + 2f * scale, inner.xMax - scale, inner.yMax - scale), floorLevel > 0 ? UpgradeFloorPainter.GetFloorTexture(floorLevel) : gradientTexture, ScaleMode.StretchToFill, true, 0f, (floorLevel > 0 ? oldColor : fill * oldColor), 0f, Mathf.Max(0f, radius - borderWidth - 1f) * scale);
		} finally {
			GUI.color = oldColor;
		}
	}

	public static void DrawMetalPanel(Rect rect) {
		if (metalPanelTexture == null) {
			metalPanelTexture = AssetLoader.Load<Texture2D>("res/gui/approved102/inventory-metal-panel");
		}
		if (metalPanelTexture == null) {
			return;
		}
		// Edges are at most 12 pixels and at most 8% of the height. The source is treated as
		// 256×256 with 32-pixel edges, and v is flipped because those offsets count from the top.
		float border = Mathf.Min(12f, rect.height * 0.08f);
		for (int row = 0; row < 3; row++) {
			for (int col = 0; col < 3; col++) {
				float u = col == 1 ? 32 : (col == 0 ? 0 : 224), v = row == 1 ? 32 : (row == 0 ? 0 : 224), uWidth = col == 1 ? 192 : 32, vHeight = row == 1 ? 192 : 32;
				float x = col == 1 ? rect.x + border : (col == 0 ? rect.x : rect.xMax - border), y = row == 1 ? rect.y + border : (row == 0 ? rect.y : rect.yMax - border);
				GUI.DrawTextureWithTexCoords(new Rect(x, y, col == 1 ? rect.width - 2f * border : border, row == 1 ? rect.height - 2f * border : border), metalPanelTexture, new Rect(u / 256f, 1f - (v + vHeight) / 256f, uWidth / 256f, vHeight / 256f));
			}
		}
	}
}
