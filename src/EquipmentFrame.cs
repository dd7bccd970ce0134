/*
 * Draws an item slot frame: a black fill under a nine-slice texture whose 58-pixel source corners
 * are drawn as a border of 3 to 6 screen pixels, 6.5% of the shorter side. The centre slice is
 * skipped so the black fill shows through.
 */
using UnityEngine;

public static class EquipmentFrame {
	private static Texture2D frameTexture;

	public static void DrawEquipmentFrame(Rect rect) {
		if (frameTexture == null) {
			frameTexture = AssetLoader.Load<Texture2D>("res/gui/approved102/equipment-frame");
		}
		if (frameTexture == null) {
			return;
		}
		// Rounded to whole pixels so the slice edges do not blur.
		rect = Rect.MinMaxRect(Mathf.Round(rect.xMin), Mathf.Round(rect.yMin), Mathf.Round(rect.xMax), Mathf.Round(rect.yMax));
		Color oldColor = GUI.color;
		GUI.color = Color.black;
		GUI.DrawTexture(rect, Texture2D.whiteTexture);
		GUI.color = oldColor;
		frameTexture.filterMode = FilterMode.Bilinear;
		float border = Mathf.Clamp(Mathf.Round(Mathf.Min(rect.width, rect.height) * 0.065f), 3f, 6f), slice = 58f;
		for (int row = 0; row < 3; row++) {
			for (int col = 0; col < 3; col++) {
				if (col != 1 || row != 1) {
					float u = col == 1 ? slice : (col == 0 ? 0f : frameTexture.width - slice), v = row == 1 ? slice : (row == 0 ? 0f : frameTexture.height - slice);
					float uWidth = col == 1 ? frameTexture.width - 2f * slice : slice, vHeight = row == 1 ? frameTexture.height - 2f * slice : slice;
					float x = col == 1 ? rect.x + border : (col == 0 ? rect.x : rect.xMax - border);
					float y = row == 1 ? rect.y + border : (row == 0 ? rect.y : rect.yMax - border);
					// UVs are inset by half a texel on each side so bilinear filtering does not
					// pull in the neighbouring slice; v is flipped because the slice offsets count
					// from the top. Example: an 80-pixel rect gives a 5-pixel border.
					GUI.DrawTextureWithTexCoords(new Rect(x, y, col == 1 ? rect.width - 2f * border : border, row == 1 ? rect.height - 2f * border : border), frameTexture, new Rect((u + 0.5f) / frameTexture.width, 1f -(v + vHeight - 0.5f) / frameTexture.height, (uWidth - 1f) / frameTexture.width, (vHeight - 1f) / frameTexture.height), true);
				}
			}
		}
	}
}
