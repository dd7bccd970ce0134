/*
 * Draws a painted grave sprite in the IMGUI overlay that rises out of the ground as its age grows.
 * The texture is built once, on first use, by filling colored polygons into a pixel array, and is
 * then kept in a static field for later draws. DrawGrave scales the screen rectangle and the
 * sampled texture region by the same fraction, so the image is revealed from the bottom up.
 */
using UnityEngine;

internal static class GraveOverlayDrawer
{
	private const int GraveWidth = 44;

	private const int GraveHeight = 30;

	private const int PixelScale = 4;

	private static Texture2D graveTexture;

	internal static void DrawGrave(GuiPainter painter, int x, int y, int age)
	{
		// Age 10 gives progress 0.4. Ages of 25 and above draw the full grave, and zero or
		// negative ages draw nothing.
		float progress = Mathf.Clamp01((float)age / 25f);
		if (progress <= 0f)
		{
			return;
		}
		if (graveTexture == null)
		{
			graveTexture = CreateGraveTexture();
		}
		float uiScale = GuiPainter.uiScale;
		float visibleHeight = 30f * progress;
		// The bottom edge stays at y + 3 while the top rises by visibleHeight, and uiScale
		// converts the result to screen pixels.
		Rect position = new Rect(((float)x + painter.GetOffsetX() - 22f) * uiScale, ((float)(y + 3) + painter.GetOffsetY() - visibleHeight) * uiScale, 44f * uiScale, visibleHeight * uiScale);
		Color color = GUI.color;
		GUI.color = Color.white;
		// Texture V runs upward from the bottom, so 0 to progress samples only the lower part and
		// matches the shortened rect without squashing it.
		GUI.DrawTextureWithTexCoords(position, graveTexture, new Rect(0f, 0f, 1f, progress), alphaBlend: true);
		GUI.color = color;
	}

	private static Texture2D CreateGraveTexture()
	{
		Color32[] pixels = new Color32[21120];
		// Polygons are filled in order, and later ones overwrite earlier pixels. Their coordinates
		// are on a 44 by 30 grid that FillPolygon samples four times per unit.
		FillPolygon(pixels, 2369313, 1, 27, 5, 24, 12, 23, 30, 22, 37, 24, 43, 27, 40, 29, 5, 29);
		FillPolygon(pixels, 4340524, 3, 27, 10, 24, 19, 24, 28, 23, 36, 25, 41, 27, 35, 28, 9, 28);
		FillPolygon(pixels, 6443322, 6, 26, 11, 24, 20, 24, 17, 26, 13, 27);
		FillPolygon(pixels, 2239017, 11, 24, 12, 6, 16, 2, 24, 1, 29, 4, 33, 23, 30, 27, 15, 27);
		FillPolygon(pixels, 4410439, 24, 2, 29, 5, 32, 23, 29, 26, 25, 24);
		FillPolygon(pixels, 8292736, 13, 23, 14, 7, 17, 3, 23, 2, 26, 5, 29, 23, 26, 25, 15, 25);
		FillPolygon(pixels, 11186336, 14, 14, 14, 7, 17, 3, 23, 2, 26, 5, 23, 4, 18, 5, 16, 8);
		FillPolygon(pixels, 6122337, 15, 22, 16, 10, 18, 6, 23, 5, 25, 7, 27, 21, 24, 23);
		FillPolygon(pixels, 11253157, 18, 11, 23, 10, 24, 12, 19, 13);
		FillPolygon(pixels, 9018252, 18, 15, 24, 14, 24, 15, 18, 16);
		FillPolygon(pixels, 3160887, 24, 5, 22, 9, 25, 13, 22, 16, 25, 19, 24, 24, 25, 22, 26, 18, 24, 16, 27, 13, 23, 9);
		FillPolygon(pixels, 11910314, 25, 6, 24, 9, 27, 13, 25, 15, 28, 13, 25, 9);
		FillPolygon(pixels, 4412474, 13, 21, 16, 19, 18, 21, 21, 22, 22, 25, 15, 25);
		FillPolygon(pixels, 7636825, 14, 22, 16, 20, 19, 22, 17, 23, 14, 24);
		FillPolygon(pixels, 3159340, 4, 27, 7, 24, 10, 24, 12, 27, 9, 29, 5, 29);
		FillPolygon(pixels, 7897713, 5, 26, 7, 24, 10, 24, 10, 26, 7, 27);
		FillPolygon(pixels, 3159340, 29, 27, 32, 23, 37, 23, 40, 27, 37, 29, 31, 29);
		FillPolygon(pixels, 7831917, 31, 26, 33, 23, 37, 23, 38, 25, 34, 26);
		FillPolygon(pixels, 6716235, 35, 24, 37, 22, 39, 21, 38, 24);
		FillPolygon(pixels, 9205586, 14, 27, 17, 26, 21, 26, 19, 27);
		Texture2D texture2D = new Texture2D(176, 120, TextureFormat.RGBA32, mipChain: true)
		{
			name = "Cracked battle grave",
			wrapMode = TextureWrapMode.Clamp,
			filterMode = FilterMode.Trilinear
		};
		texture2D.SetPixels32(pixels);
		// After this call the pixel data is no longer kept in CPU memory and cannot be read back.
		texture2D.Apply(updateMipmaps: true, makeNoLongerReadable: true);
		return texture2D;
	}

	private static void FillPolygon(Color32[] pixels, int rgb, params int[] points)
	{
		int width = 176;
		int height = 120;
		Color32 fillColor = new Color32((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb, byte.MaxValue);
		for (int row = 0; row < height; row++)
		{
			float rowCenter = (float)row + 0.5f;
			float sampleY = rowCenter / 4f;
			for (int column = 0; column < width; column++)
			{
				float columnCenter = (float)column + 0.5f;
				float sampleX = columnCenter / 4f;
				bool inside = false;
				int current = 0;
				// Points are x,y pairs. Starting previous at the last vertex closes the polygon.
				int previous = points.Length - 2;
				while (current < points.Length)
				{
					float currentY = points[current + 1];
					float previousY = points[previous + 1];
					// Even-odd test: each edge that crosses the sample's row to the right of the
					// sample toggles inside.
					if ((currentY > sampleY) != previousY > sampleY && sampleX < (float)(points[previous] - points[current]) * (sampleY - currentY) / (previousY - currentY) + (float)points[current])
					{
						inside = !inside;
					}
					previous = current;
					current += 2;
				}
				if (inside)
				{
					// Polygon y grows downward and texture rows grow upward, so row 0 (grid y
					// 0.125) lands in texture row 119.
					pixels[(120 - 1 - row) * 176 + column] = fillColor;
				}
			}
		}
	}
}
