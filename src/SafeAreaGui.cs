/*
 * Places GUI rectangles laid out for a fixed virtual screen into the device safe area, enlarging
 * them by 1.3 and keeping each near the edge it sits against, then uses that placement both to
 * draw texture regions and to hit-test touches. AdjustForUnitySafeZone converts the device safe
 * area into virtual-screen coordinates before PlaceScaledRect positions the rect.
 */
using UnityEngine;

public static class SafeAreaGui
{
	public static Rect PlaceScaledRect(Rect position, float width, float height, Rect safezone)
	{
		float num = 12f;
		// A rect centred within 90 of the left edge keeps its scaled distance from the safe area's
		// left plus a 12 margin; near the right edge it is measured from the right; otherwise it
		// is scaled about the screen centre, e.g. width 800, x 300 gives 400 + (300 - 400) * 1.3 =
		// 270.
		float x = ((position.center.x < 90f) ? (safezone.xMin + num + position.x * 1.3f) : ((position.center.x > width - 90f) ? (safezone.xMax - num - (width - position.x) * 1.3f) : (width / 2f + (position.x - width / 2f) * 1.3f)));
		// Rects centred in the top half are pinned to the safe area's top, all others to its
		// bottom.
		float y = ((!(position.center.y < height / 2f)) ? (safezone.yMax - num - (height - position.y) * 1.3f) : (safezone.yMin + num + position.y * 1.3f));
		return new Rect(x, y, position.width * 1.3f, position.height * 1.3f);
	}

	private static Rect AdjustForUnitySafeZone(Rect position)
	{
		Rect safeArea = UnityEngine.Device.Screen.safeArea;
		float num = (float)Screen2.ScreenWidth / (float)UnityEngine.Device.Screen.width;
		float num2 = (float)Screen2.ScreenHeight / (float)UnityEngine.Device.Screen.height;
		// Unity's safe area has its origin at the bottom, so y is flipped to the top-origin GUI
		// space.
		Rect safezone = new Rect(safeArea.x * num, ((float)UnityEngine.Device.Screen.height - safeArea.yMax) * num2, safeArea.width * num, safeArea.height * num2);
		return PlaceScaledRect(position, Screen2.ScreenWidth, Screen2.ScreenHeight, safezone);
	}

	public static bool HitTestSafeArea(int x, int y, int w, int h)
	{
		// Outside the game screen view the plain area test is used; inside it, a supported
		// BattleHud makes every test fail.
		if (!object.ReferenceEquals(GameMain.CurrentScreen, GameMain.GameScreenView))
		{
			return GameMain.IsTouchInArea(x, y, w, h);
		}
		if (BattleHud.IsSupported)
		{
			return false;
		}
		Rect rect = AdjustForUnitySafeZone(new Rect(x, y, w, h));
		return rect.Contains(new Vector2(GameMain.TouchX, GameMain.TouchY));
	}

	public static void DrawSprite(GuiPainter rp, Texture2 tex, int offsetx, int offsety, int anchor, bool border)
	{
		if (tex != null)
		{
			int iconRectWidth = GuiPainter.GetIconWidth(tex);
			int iconRectHeight = GuiPainter.GetIconHeight(tex);
			DrawSpriteRegion(rp, tex, 0, 0, iconRectWidth, iconRectHeight, 0, offsetx, offsety, anchor, border);
		}
	}

	public static void DrawSpriteRegion(GuiPainter rp, Texture2 tex, int bitmapX, int bitmapY, int width, int height, int flip, int offsetx, int offsety, int anchor, bool border)
	{
		if (tex != null && width > 0 && height > 0)
		{
			// Bit 8 treats offsetx as the right edge and bit 1 as the centre; bits 0x20 and 2 do
			// the same for y, and right or bottom wins if both are set.
			if ((anchor & 8) != 0)
			{
				offsetx -= width;
			}
			else if ((anchor & 1) != 0)
			{
				offsetx -= width / 2;
			}
			if ((anchor & 0x20) != 0)
			{
				offsety -= height;
			}
			else if ((anchor & 2) != 0)
			{
				offsety -= height / 2;
			}
			Rect position = AdjustForUnitySafeZone(new Rect(offsetx, offsety, width, height));
			float uiScale = GuiPainter.uiScale;
			// Texture v runs upward from the bottom, so the region's top row maps to 1 minus its
			// lower edge.
			Rect texCoords = new Rect((float)bitmapX * uiScale / (float)tex.NativeTexture.width, 1f - (float)(bitmapY + height) * uiScale / (float)tex.NativeTexture.height, (float)width * uiScale / (float)tex.NativeTexture.width, (float)height * uiScale / (float)tex.NativeTexture.height);
			// Flip 2 mirrors horizontally, 1 vertically and 3 both, by shifting the origin and
			// negating the size.
			if (flip == 2 || flip == 3)
			{
				texCoords.x += texCoords.width;
				texCoords.width = 0f - texCoords.width;
			}
			if (flip == 1 || flip == 3)
			{
				texCoords.y += texCoords.height;
				texCoords.height = 0f - texCoords.height;
			}
			GUI.DrawTextureWithTexCoords(new Rect(position.x * uiScale, position.y * uiScale, position.width * uiScale, position.height * uiScale), tex.NativeTexture, texCoords, true);
		}
	}
}
