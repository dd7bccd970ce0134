/*
 * Procedural scenery drawn in world space around a ground line at y=360: a lobby banner scaled to
 * the map width, water strips, drifting streaks, falling leaves and soft ground shadows.
 * Initialize builds the shadow, streak and leaf textures once, from pixel arrays computed in code.
 * DrawLeaves and DrawShadow return early when effectsEnabled is false or when their texture is
 * still null. Positions are converted to GUI pixels by adding the painter's offset and multiplying
 * by GuiPainter.uiScale.
 */
using System;
using UnityEngine;

public static class SceneDecor
{
	public const int GroundY = 360;

	public const float GroundScale = 0.74f;
	
	private static Texture2 bannerTexture;
	
	private static Texture2 waterTexture;
	
	private static Texture2 shadowTexture;
	
	private static Texture2 streakTexture;
	
	private static Texture2 greenLeafTexture;
	
	private static Texture2 goldLeafTexture;

	public static bool IsEnabled
	{
		get
		{
			return SceneDecor.effectsEnabled;
		}
	}

	public static void Initialize()
	{
		LobbyScene.EnsureInitialized();
		SceneDecor.EnsureShadowTexture();
		SceneDecor.EnsureLeafTextures();
	}

	public static Rect GetBannerRect(int width, int sourceWidth, int sourceHeight)
	{
		// The width (at least 1) keeps the source's aspect. Example: width=1200, sourceWidth=1536,
		// sourceHeight=1024 gives height 800 and top 360 - 592 = -232.
		float num = Mathf.Max(1, width);
		float num2 = num * Mathf.Max(1, sourceHeight) / Mathf.Max(1, sourceWidth);
		return new Rect(0f, GroundY - num2 * GroundScale, num, num2);
	}

	public static void DrawBanner(GuiPainter painter)
	{
		NpcUpgradeMenu.EnsureNpcOnMap();
		// Uses a fixed 1536x1024 aspect and a rise factor of 0.79 rather than GroundScale.
		// Example: PixelWidth 1200 gives height 800 and top 360 - 632 = -272. Each NPC is assigned
		// a role for this width before the scene is drawn.
		float num = (float)Mathf.Max(1, TileMap.PixelWidth);
		float num2 = num * 1024f / 1536f;
		for (int i = 0; i < MainScene.NpcList.GetCount(); i++)
		{
			MilitaryNpcs.AssignRole(MainScene.NpcList.GetAt(i) as Npc, num);
		}
		LobbyScene.DrawScene(new Rect(0f, GroundY - num2 * 0.79f, num, num2), painter.GetOffsetX(), painter.GetOffsetY(), GuiPainter.uiScale);
	}

	private static void DrawWater(GuiPainter painter, float left, float top, float width, float height)
	{
		float time = Time.time;
		// Water starts 0.49 of height below top. Strips are drawn only in a band around ViewY,
		// clipped to the water's bottom.
		float num = top + height * 0.49f;
		float num2 = Mathf.Max(num, (float)CursorController.ViewY - (float)GameMain.ScreenHeight * 0.35f);
		float num3 = Mathf.Min(top + height, (float)CursorController.ViewY + (float)GameMain.ScreenHeight * 1.4f);
		// There are 64 strips normally and 24 when BackgroundRenderer.IsDisabled is set. Each
		// strip is at least 2 px tall.
		int num4 = (!BackgroundRenderer.IsDisabled) ? 64 : 24;
		float num5 = Mathf.Max(2f, (num3 - num2) / (float)num4);
		float num6 = (float)CursorController.ViewX - (float)GameMain.ScreenWidth * 0.35f;
		float num7 = (float)GameMain.ScreenWidth * 1.7f;
		float num8 = num2;
		while (num8 < num3)
		{
			// Each strip is drawn 1 px taller than the step, except where it is clipped at the
			// bottom, so neighbouring strips overlap and leave no gaps.
			float num9 = Mathf.Min(num5 + 1f, num3 - num8);
			// The depth fraction runs from 0 at the water line to 1 at the bottom, so the sideways
			// sway num11 and the vertical wobble num12 grow with depth.
			float num10 = Mathf.InverseLerp(num, top + height, num8);
			float num11 = (Mathf.Sin(num8 * 0.055f - time * 2.8f) * 5f + Mathf.Sin(num8 * 0.13f + time * 1.7f) * 2f) * num10;
			float num12 = Mathf.Sin(num8 * 0.035f - time * 2.2f) * 1.5f * num10;
			// The source rect maps the strip back onto the texture. V is measured from the bottom,
			// hence 1 minus the offset.
			Rect rect = new Rect((num6 - left + num11) / width, 1f - (num8 - top + num9 + num12) / height, num7 / width, num9 / height);
			SceneDecor.DrawTextureRegion(painter, SceneDecor.waterTexture, num6, num8, num7, num9, rect);
			num8 += num5;
		}
		if (SceneDecor.streakTexture == null)
		{
			return;
		}
		// Five streaks each move down from y=415 to 615 over a cycle, spaced 0.2 of the cycle
		// apart. They repeat every 145 px across the visible width and widen from 90 to 145 px as
		// they go.
		float num13 = 415f;
		for (int i = 0; i < 5; i++)
		{
			float num14 = Mathf.Repeat(time * 0.23f + (float)i * 0.2f, 1f);
			float num15 = num13 + num14 * 200f;
			for (float num16 = Mathf.Floor(((float)CursorController.ViewX - 100f) / 145f) * 145f; num16 < (float)CursorController.ViewX + (float)GameMain.ScreenWidth + 140f; num16 += 145f)
			{
				float num17 = Mathf.Sin(time * 1.2f + (float)i) * 20f;
				SceneDecor.DrawTextureRegion(painter, SceneDecor.streakTexture, num16 + num17, num15, 90f + num14 * 55f, 4f + num14 * 3f, new Rect(0f, 0f, 1f, 1f));
			}
		}
	}

	private static void DrawTextureRegion(GuiPainter painter, Texture2 texture, float x, float y, float width, float height, Rect uv)
	{
		float num = GuiPainter.uiScale;
		Graphics.DrawTexture(new Rect((x + (float)painter.GetOffsetX()) * num, (y + (float)painter.GetOffsetY()) * num, width * num, height * num), texture.Texture, uv, 0, 0, 0, 0);
	}

	private static Texture2 CreateTexture(int width, int height, Color[] pixels)
	{
		Texture2 texture = new Texture2();
		// The wrapper's texture is replaced with an RGBA32 texture without mipmaps. Apply(false,
		// true) uploads the pixels and drops the CPU copy, so the pixels cannot be read back
		// afterwards.
		UnityEngine.Object.Destroy(texture.Texture);
		texture.Texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
		texture.Texture.SetPixels(pixels);
		texture.Texture.Apply(false, true);
		texture.Texture.filterMode = FilterMode.Bilinear;
		texture.Texture.wrapMode = TextureWrapMode.Clamp;
		texture.Width = width;
		texture.Height = height;
		return texture;
	}

	private static void EnsureLeafTextures()
	{
		// Checking only streakTexture is enough, because both leaf textures are created in the
		// same call.
		if (SceneDecor.streakTexture != null)
		{
			return;
		}
		// The streak is 128x12 pixels in row-major order. Alpha peaks on a band whose centre row
		// wanders 5.5 ± 2 and falls to zero two rows away. Across the width it follows a half sine
		// that is 0 at both ends, with a maximum of 0.48.
		Color[] array = new Color[1536];
		for (int i = 0; i < 12; i++)
		{
			for (int j = 0; j < 128; j++)
			{
				float num = 5.5f + Mathf.Sin((float)j * 0.065f) * 2f;
				float num2 = Mathf.Clamp01(1f - Mathf.Abs((float)i - num) / 2f) * Mathf.Sin((float)j / 127f * 3.1415927f) * 0.48f;
				array[i * 128 + j] = new Color(0.88f, 1f, 0.95f, num2);
			}
		}
		SceneDecor.streakTexture = SceneDecor.CreateTexture(128, 12, array);
		SceneDecor.greenLeafTexture = SceneDecor.CreateLeafTexture(new Color(0.36f, 0.57f, 0.23f));
		SceneDecor.goldLeafTexture = SceneDecor.CreateLeafTexture(new Color(0.8f, 0.65f, 0.28f));
	}

	private static Texture2 CreateLeafTexture(Color tint)
	{
		Color[] array = new Color[640];
		for (int i = 0; i < 20; i++)
		{
			for (int j = 0; j < 32; j++)
			{
				// Coordinates are normalised to -1..1. Alpha covers a leaf shape skewed by 0.18 of
				// x, and the vein, where |ny - 0.18 nx| < 0.09, is darkened to 70%. At column 16,
				// row 10 the shape value is about 0.95, so alpha clamps to 0.9 and the pixel lies
				// on the vein.
				float num = ((float)j - 15.5f) / 15.5f;
				float num2 = ((float)i - 9.5f) / 9.5f;
				float num3 = 1f - num * num - Mathf.Abs(num2 - num * 0.18f);
				Color color = (Mathf.Abs(num2 - num * 0.18f) >= 0.09f) ? tint : (tint * 0.7f);
				color.a = Mathf.Clamp01(num3 * 6f) * 0.9f;
				array[i * 32 + j] = color;
			}
		}
		return SceneDecor.CreateTexture(32, 20, array);
	}

	public static void DrawLeaves(GuiPainter painter)
	{
		if (!SceneDecor.IsEnabled || SceneDecor.greenLeafTexture == null || SceneDecor.bannerTexture == null)
		{
			return;
		}
		float time = Time.time;
		int num = TileMap.PixelWidth;
		// Leaves are drawn only when bannerTexture is set, because it is dereferenced here.
		int num2 = Mathf.RoundToInt((float)num * (float)SceneDecor.bannerTexture.Height / (float)SceneDecor.bannerTexture.Width);
		int num3 = GroundY - Mathf.RoundToInt((float)num2 * GroundScale);
		// Nine leaves each run on a cycle of 14 + 0.37i seconds and are visible only for the first
		// 10 s. Each falls from 22 px above the banner top to 22 px below its bottom. x wraps over
		// the map width plus 40, starting 20 px left of 0, and every third leaf is gold.
		for (int i = 0; i < 9; i++)
		{
			float num4 = Mathf.Repeat(time + (float)i * 2.1f, 14f + (float)i * 0.37f);
			if (num4 > 10f)
			{
				continue;
			}
			float num5 = num4 / 10f;
			float num6 = Mathf.Repeat((float)i * 177f + 33f + num4 * 27f + Mathf.Sin(num4 * 1.5f + (float)i) * 29f, (float)(num + 40)) - 20f;
			float num7 = (float)num3 - 22f + num5 * (float)(num2 + 44);
			// Fades in over the first second and out over the last half second. Example: t=9.8
			// gives 0.4, which scales both the size and the thickness.
			float num8 = Mathf.Min(1f, Mathf.Min(num4, (10f - num4) * 2f));
			int num9 = Mathf.Max(1, Mathf.RoundToInt((5f + Mathf.Abs(Mathf.Sin(num4 * 1.6f + (float)i)) * 6f) * num8));
			int num10 = Mathf.Max(1, Mathf.RoundToInt(7f * num8));
			// The GUI matrix is restored in finally, so the rotation applies only to this leaf,
			// even if drawing throws.
			Matrix4x4 matrix = UnityEngine.GUI.matrix;
			try
			{
				GUIUtility.RotateAroundPivot(num4 * 97f + (float)i * 57f, new Vector2((num6 + (float)painter.GetOffsetX()) * GuiPainter.uiScale, (num7 + (float)painter.GetOffsetY()) * GuiPainter.uiScale));
				painter.DrawFlippedTexture((i % 3 != 0) ? SceneDecor.greenLeafTexture : SceneDecor.goldLeafTexture, (int)num6 - num9 / 2, (int)num7 - num10 / 2, num9, num10, 0, false);
			}
			finally
			{
				UnityEngine.GUI.matrix = matrix;
			}
		}
	}

	private static void EnsureShadowTexture()
	{
		if (SceneDecor.shadowTexture != null)
		{
			return;
		}
		SceneDecor.shadowTexture = new Texture2();
		UnityEngine.Object.Destroy(SceneDecor.shadowTexture.Texture);
		SceneDecor.shadowTexture.Texture = new Texture2D(64, 16, TextureFormat.RGBA32, false);
		Color[] array = new Color[1024];
		for (int i = 0; i < 16; i++)
		{
			for (int j = 0; j < 64; j++)
			{
				float num = ((float)j - 31.5f) / 31.5f;
				float num2 = ((float)i - 7.5f) / 7.5f;
				// Radial falloff with alpha 0.43 at the centre, fading to 0 at the ellipse edge.
				float num3 = Mathf.Clamp01(1f - num * num - num2 * num2) * 0.43f;
				array[i * 64 + j] = new Color(0.13f, 0.12f, 0.07f, num3);
			}
		}
		SceneDecor.shadowTexture.Texture.SetPixels(array);
		SceneDecor.shadowTexture.Texture.Apply(false, true);
		SceneDecor.shadowTexture.Texture.filterMode = FilterMode.Bilinear;
		SceneDecor.shadowTexture.Texture.wrapMode = TextureWrapMode.Clamp;
		SceneDecor.shadowTexture.Width = 64;
		SceneDecor.shadowTexture.Height = 16;
	}

	public static void DrawShadow(GuiPainter painter, int x, int y)
	{
		if (!SceneDecor.IsEnabled || SceneDecor.shadowTexture == null)
		{
			return;
		}
		int num = Math.Max(0, GroundY - y);
		// Width shrinks from 31 by 1 every 12 px of height, down to 14. Example: y=300 gives
		// height 60, width 26 and thickness 7. Above 60 px the thickness is 4.
		int num2 = Math.Max(14, 31 - num / 12);
		// The shadow is always drawn at y 357, 3 px above the ground line, whatever the object's
		// height. Any y at or below 360 gives the full 31 px width.
		painter.DrawFlippedTexture(SceneDecor.shadowTexture, x - num2 / 2, 357, num2, (num <= 60) ? 7 : 4, 0, false);
	}
	
	/// <summary>
	/// Backs IsEnabled. When false, DrawLeaves and DrawShadow draw nothing.
	/// </summary>
	public static bool effectsEnabled = true;
}
