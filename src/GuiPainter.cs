/*
 * Draws immediate-mode GUI content with Unity's GUI, Graphics and GL APIs. Callers pass logical
 * coordinates, which are multiplied by the static uiScale. The pixel offset built up by AddOffset
 * is added while offsetActive is set. Draws can be clipped to the rectangle recorded by SetClip,
 * using a GUI.BeginGroup/EndGroup pair. Solid fills and lines use 1×1 textures coloured from the
 * current SetColor state and kept in a static string-keyed cache. Sprites are cropped to the clip,
 * mirrored with negative rect sizes, or rotated by turning GUI.matrix about a pivot from
 * UpdateAnchor and then restoring it. SetColor must come before a fill, SetClip and AddOffset
 * before the draws they affect, and ResetState clears clip and offset.
 */
using System;
using System.Collections;
using UnityEngine;

public class GuiPainter
{
	/// <summary>
	/// The cache is static and shared by every instance. Once it holds more than 400 entries it is
	/// emptied completely, not trimmed. Callers reach this only after looking up the key and
	/// getting null, so Hashtable.Add, which throws on a duplicate key, does not meet an existing
	/// key in that flow.
	/// </summary>
	private void CacheTexture(string key, Texture texture)
	{
		if (GuiPainter.textureCache.Count > 400)
		{
			GuiPainter.textureCache.Clear();
		}
		// Textures whose area is at least the screen area are not stored, so they are rebuilt on
		// every call. Example: on an 800×600 screen, an 800×600 texture is never cached.
		if (texture.width * texture.height < GameMain.ScreenWidth * GameMain.ScreenHeight)
		{
			GuiPainter.textureCache.Add(key, texture);
		}
	}

	public void SetLayer(int layer)
	{
	}

	/// <summary>
	/// Paints a rectangle of colour 0 at alpha 0.5 over the given area. It also replaces the
	/// current colour for later fills.
	/// </summary>
	public void DrawSprite(Texture2 sprite, int x, int y, int width, int height)
	{
		this.SetColor(0, 0.5f);
		this.FillRect(x * GuiPainter.uiScale, y * GuiPainter.uiScale, width * GuiPainter.uiScale, height * GuiPainter.uiScale);
	}

	/// <summary>
	/// Deltas are logical units and are stored scaled to pixels. Example with uiScale 2:
	/// AddOffset(5,0) makes offsetX 10, and a later AddOffset(-5,0) brings it back to 0, so
	/// offsetActive turns off again.
	/// </summary>
	public void AddOffset(int dx, int dy)
	{
		dx *= GuiPainter.uiScale;
		dy *= GuiPainter.uiScale;
		this.offsetX += dx;
		this.offsetY += dy;
		this.offsetActive = true;
		if (this.offsetX == 0 && this.offsetY == 0)
		{
			this.offsetActive = false;
		}
	}

	/// <summary>
	/// Float deltas are not scaled and go into separate totals. The zero test here looks only at
	/// those float totals.
	/// </summary>
	public void AddOffset(float dx, float dy)
	{
		this.floatOffsetX += dx;
		this.floatOffsetY += dy;
		this.offsetActive = true;
		if (this.floatOffsetX == 0f && this.floatOffsetY == 0f)
		{
			this.offsetActive = false;
		}
	}

	/// <summary>
	/// Converts the pixel offset back to logical units with integer division, which truncates
	/// toward zero. Example: offsetX 7 at scale 2 gives 3.
	/// </summary>
	public int GetOffsetX()
	{
		return this.offsetX / GuiPainter.uiScale;
	}

	/// <summary>
	/// Unlike GetOffsetX, this adds the static baseYOffset to the result.
	/// </summary>
	public int GetOffsetY()
	{
		return this.offsetY / GuiPainter.uiScale + GuiPainter.baseYOffset;
	}

	/// <summary>
	/// MapZoom.AdjustCullRect may change the logical rectangle before it is scaled to pixels.
	/// </summary>
	public void SetClip(int x, int y, int width, int height)
	{
		MapZoom.AdjustCullRect(this, ref x, ref y, ref width, ref height);
		x *= GuiPainter.uiScale;
		y *= GuiPainter.uiScale;
		width *= GuiPainter.uiScale;
		height *= GuiPainter.uiScale;
		// With a clampRect, the clip is moved into screen space by adding the offset and
		// intersected with the clamp, rounding the clamp inward. It is then moved back. Example:
		// x=10 at scale 2 gives 20; with offsetX 4 and clamp xMin 30.2, left=max(24,31)=31, so
		// x=27.
		if (this.clampRect.HasValue)
		{
			Rect rect = this.clampRect.Value;
			int left = Mathf.Max(x + this.offsetX, Mathf.CeilToInt(rect.xMin));
			int top = Mathf.Max(y + this.offsetY, Mathf.CeilToInt(rect.yMin));
			int right = Mathf.Min(x + this.offsetX + width, Mathf.FloorToInt(rect.xMax));
			int bottom = Mathf.Min(y + this.offsetY + height, Mathf.FloorToInt(rect.yMax));
			x = left - this.offsetX;
			y = top - this.offsetY;
			// Width and height are kept at zero or above when the clip and clamp do not overlap.
			width = Mathf.Max(0, right - left);
			height = Mathf.Max(0, bottom - top);
		}
		// The offset in force now is captured, so later draws place the clip group at
		// clipX+clipOffsetX even if the offset changes afterwards.
		this.clipOffsetX = this.offsetX;
		this.clipOffsetY = this.offsetY;
		this.clipX = x;
		this.clipY = y;
		this.clipWidth = width;
		this.clipHeight = height;
		this.clipActive = true;
	}

	/// <summary>
	/// While map zoom scaling is active, the scaled view rect is used with its minimum floored, so
	/// fractional edges stay inside.
	/// </summary>
	public int GetScreenX()
	{
		if (MapZoom.IsScalingActive)
		{
			return Mathf.FloorToInt(MapZoom.ScaledViewRect.xMin);
		}
		return CursorController.ViewX;
	}

	public int GetScreenY()
	{
		if (MapZoom.IsScalingActive)
		{
			return Mathf.FloorToInt(MapZoom.ScaledViewRect.yMin);
		}
		return CursorController.ViewY;
	}

	/// <summary>
	/// When scaling is active the size is rounded up, so with the floored origin the whole visible
	/// area is covered. Without scaling, the source depends on whether a clip is active.
	/// </summary>
	public int GetScreenWidth()
	{
		if (MapZoom.IsScalingActive)
		{
			return Mathf.CeilToInt(MapZoom.ScaledViewRect.width);
		}
		if (this.clipActive)
		{
			return GameMain.ScreenWidth;
		}
		return Screen2.ScreenWidth;
	}

	public int GetScreenHeight()
	{
		if (MapZoom.IsScalingActive)
		{
			return Mathf.CeilToInt(MapZoom.ScaledViewRect.height);
		}
		if (this.clipActive)
		{
			return GameMain.ScreenHeight;
		}
		return Screen2.ScreenHeight;
	}

	/// <summary>
	/// Fixes alpha at 0.5 and replaces the current colour before filling.
	/// </summary>
	public void FillRect(int x, int y, int width, int height, int color, int extra, bool clipped)
	{
		float alpha = 0.5f;
		this.SetColor(color, alpha);
		this.FillRect(x, y, width, height, clipped);
	}

	/// <summary>
	/// Unpacks a 0xRRGGBB integer: blue is the low byte, green bits 8–15 and red bits 16–23, and
	/// higher bits are dropped. Dividing by 256 means 255 becomes 0.996, never exactly 1.
	/// </summary>
	public Color ColorFromRgb(int rgb)
	{
		int blue = rgb & 255;
		int green = rgb >> 8 & 255;
		int red = rgb >> 16 & 255;
		float blueValue = (float)blue / 256f;
		float greenValue = (float)green / 256f;
		float redValue = (float)red / 256f;
		return new Color(redValue, greenValue, blueValue);
	}

	/// <summary>
	/// Reverses the /256 scaling channel by channel. Example: 0.5 gives 128.
	/// </summary>
	public float[] ToScaledRgb(Color color)
	{
		float red = 256f * color.r;
		float green = 256f * color.g;
		float blue = 256f * color.b;
		return new float[]
		{
			red,
			green,
			blue
		};
	}

	/// <summary>
	/// Draws four one-unit strips. The right and bottom strips sit at x+width and y+height and are
	/// one unit longer, so the bottom-right corner is covered. Example: x=0, width=10 spans 11
	/// units in total.
	/// </summary>
	public void DrawBorder(int x, int y, int width, int height, bool clipped)
	{
		int thickness = 1;
		this.FillRect(x, y, width, thickness, clipped);
		this.FillRect(x, y, thickness, height, clipped);
		this.FillRect(x + width, y, thickness, height + 1, clipped);
		this.FillRect(x, y + height, width + 1, thickness, clipped);
	}

	public void DrawAligned(float x, float y, float width, float height, int anchor, bool clipped, int level, bool sparkles)
	{
		// IMGUI calls OnGUI for layout and input events as well. Drawing is done only during
		// Repaint, and a level of zero or less draws nothing.
		if (level <= 0 || Event.current == null || Event.current.type != EventType.Repaint)
		{
			return;
		}
		x = x * (float)GuiPainter.uiScale + (float)((!this.offsetActive) ? 0 : this.offsetX);
		y = y * (float)GuiPainter.uiScale + (float)((!this.offsetActive) ? 0 : this.offsetY);
		width *= (float)GuiPainter.uiScale;
		height *= (float)GuiPainter.uiScale;
		// Anchor bits move the origin. If CenterX and Right are both set, the rect shifts left by
		// one and a half widths.
		if ((anchor & GuiPainter.AlignCenterX) != 0)
		{
			x -= width / 2f;
		}
		if ((anchor & GuiPainter.AlignRight) != 0)
		{
			x -= width;
		}
		if ((anchor & GuiPainter.AlignCenterY) != 0)
		{
			y -= height / 2f;
		}
		if ((anchor & GuiPainter.AlignBottom) != 0)
		{
			y -= height;
		}
		Rect maskRect = LevelStyle.SquareInside(new Rect(x, y, width, height));
		// GUI.BeginGroup makes coordinates relative to the group, so the mask rect is moved by the
		// group origin after the group is opened.
		bool grouped = this.clipActive && clipped;
		if (grouped)
		{
			Rect screenRect = new Rect((float)(this.clipX + ((!this.offsetActive) ? 0 : this.clipOffsetX)), (float)(this.clipY + ((!this.offsetActive) ? 0 : this.clipOffsetY)), (float)this.clipWidth, (float)this.clipHeight);
			GUI.BeginGroup(screenRect);
			maskRect.position -= screenRect.position;
		}
		// The finally block makes sure EndGroup always matches BeginGroup, even if drawing throws;
		// an unmatched group would upset every later IMGUI draw.
		try
		{
			if (sparkles)
			{
				LevelStyle.DrawSparkles(maskRect, level);
			}
			else
			{
				LevelStyle.DrawGlowOutline(maskRect, level);
			}
		}
		finally
		{
			if (grouped)
			{
				GUI.EndGroup();
			}
		}
	}

	/// <summary>
	/// Coordinates are logical and are scaled here. A negative size after scaling draws nothing,
	/// while a zero size goes ahead.
	/// </summary>
	public void FillRect(int x, int y, int width, int height, bool clipped)
	{
		x *= GuiPainter.uiScale;
		y *= GuiPainter.uiScale;
		width *= GuiPainter.uiScale;
		height *= GuiPainter.uiScale;
		if (width < 0 || height < 0)
		{
			return;
		}
		if (this.offsetActive)
		{
			x += this.offsetX;
			y += this.offsetY;
		}
		int textureWidth = 1;
		int textureHeight = 1;
		// The key joins "fr", the 1×1 size and the four colour floats, so every distinct colour
		// gets its own cached 1×1 texture. The Hashtable indexer returns null for a missing key,
		// which starts the build below.
		string key = string.Concat(new object[]
		{
			"fr",
			textureWidth,
			textureHeight,
			this.colorRed,
			this.colorGreen,
			this.colorBlue,
			this.colorAlpha
		});
		Texture2D texture2D = (Texture2D)GuiPainter.textureCache[key];
		if (texture2D == null)
		{
			texture2D = new Texture2D(textureWidth, textureHeight);
			Color pixel = new Color(this.colorRed, this.colorGreen, this.colorBlue, this.colorAlpha);
			texture2D.SetPixel(0, 0, pixel);
			texture2D.Apply();
			this.CacheTexture(key, texture2D);
		}
		int groupX = 0;
		int groupY = 0;
		int groupWidth = 0;
		int groupHeight = 0;
		// The group is used only when a clip exists and the caller asks for clipping. Otherwise
		// groupX and groupY stay 0, and the subtraction below changes nothing.
		if (this.clipActive && clipped)
		{
			groupX = this.clipX;
			groupY = this.clipY;
			groupWidth = this.clipWidth;
			groupHeight = this.clipHeight;
			if (this.offsetActive)
			{
				groupX += this.clipOffsetX;
				groupY += this.clipOffsetY;
			}
		}
		if (this.clipActive && clipped)
		{
			GUI.BeginGroup(new Rect((float)groupX, (float)groupY, (float)groupWidth, (float)groupHeight));
		}
		GUI.DrawTexture(new Rect((float)(x - groupX), (float)(y - groupY), (float)width, (float)height), texture2D);
		if (this.clipActive && clipped)
		{
			GUI.EndGroup();
		}
	}

	/// <summary>
	/// Of the SetColor overloads, this is the only one that passes the code through
	/// ColorblindFilter.RemapColorCode.
	/// </summary>
	public void SetColor(int color)
	{
		color = ColorblindFilter.RemapColorCode(color);
		int blue = color & 255;
		int green = color >> 8 & 255;
		int red = color >> 16 & 255;
		this.colorBlue = (float)blue / 256f;
		this.colorGreen = (float)green / 256f;
		this.colorRed = (float)red / 256f;
		this.colorAlpha = 255f;
	}

	/// <summary>
	/// Unpacks the same way as SetColor(int) but without the colourblind remap.
	/// </summary>
	public void SetColor(int color, int unusedA, int unusedB)
	{
		int blue = color & 255;
		int green = color >> 8 & 255;
		int red = color >> 16 & 255;
		this.colorBlue = (float)blue / 256f;
		this.colorGreen = (float)green / 256f;
		this.colorRed = (float)red / 256f;
		this.colorAlpha = 255f;
	}

	/// <summary>
	/// Copies only red, green and blue. Alpha keeps the value from the last SetColor call, so
	/// transparency set earlier carries over.
	/// </summary>
	public void SetColor(Color color)
	{
		this.colorBlue = color.b;
		this.colorGreen = color.g;
		this.colorRed = color.r;
	}

	/// <summary>
	/// This method has no clipped parameter and clips whenever a clip is active.
	/// </summary>
	public void DrawLabel(string text, int x, int y, GUIStyle style)
	{
		text = GemTextNormalizer.ReplaceGemWithDiamond(text);
		x *= GuiPainter.uiScale;
		y *= GuiPainter.uiScale;
		if (this.offsetActive)
		{
			x += this.offsetX;
			y += this.offsetY;
		}
		int groupX = 0;
		int groupY = 0;
		int groupWidth = 0;
		int groupHeight = 0;
		if (this.clipActive)
		{
			groupX = this.clipX;
			groupY = this.clipY;
			groupWidth = this.clipWidth;
			groupHeight = this.clipHeight;
			if (this.offsetActive)
			{
				groupX += this.clipOffsetX;
				groupY += this.clipOffsetY;
			}
		}
		if (this.clipActive)
		{
			GUI.BeginGroup(new Rect((float)groupX, (float)groupY, (float)groupWidth, (float)groupHeight));
		}
		// The label rect is the scaled screen width wide and at least 100 pixels or two line
		// heights tall. Text is therefore limited by the clip group rather than by the label rect.
		GUI.Label(new Rect((float)(x - groupX), (float)(y - groupY), (float)(GameMain.ScreenWidth * GuiPainter.uiScale), Mathf.Max(100f, style.lineHeight * 2f)), text, style);
		if (this.clipActive)
		{
			GUI.EndGroup();
		}
	}

	/// <summary>
	/// Unpacks like the other overloads and uses the alpha given, with no colourblind remap.
	/// </summary>
	public void SetColor(int color, float alpha)
	{
		int blue = color & 255;
		int green = color >> 8 & 255;
		int red = color >> 16 & 255;
		this.colorBlue = (float)blue / 256f;
		this.colorGreen = (float)green / 256f;
		this.colorRed = (float)red / 256f;
		this.colorAlpha = alpha;
	}

	/// <summary>
	/// Maps an anchor code to an origin on the device screen. Code 3 uses half the element size,
	/// and unknown codes leave the origin at (0,0). Screen halves use integer division.
	/// </summary>
	private void UpdateAnchor(int anchor)
	{
		Vector2 origin = new Vector2(0f, 0f);
		switch (anchor)
		{
		case 3:
			origin = new Vector2(this.elementSize.x / 2f, this.elementSize.y / 2f);
			break;
		case 20:
			origin = new Vector2(0f, 0f);
			break;
		case 17:
			origin = new Vector2((float)(UnityEngine.Device.Screen.width / 2), 0f);
			break;
		case 24:
			origin = new Vector2((float)UnityEngine.Device.Screen.width, 0f);
			break;
		case 6:
			origin = new Vector2(0f, (float)(UnityEngine.Device.Screen.height / 2));
			break;
		case 10:
			origin = new Vector2((float)UnityEngine.Device.Screen.width, (float)(UnityEngine.Device.Screen.height / 2));
			break;
		case 36:
			origin = new Vector2(0f, (float)UnityEngine.Device.Screen.height);
			break;
		case 33:
			origin = new Vector2((float)(UnityEngine.Device.Screen.width / 2), (float)UnityEngine.Device.Screen.height);
			break;
		case 40:
			origin = new Vector2((float)UnityEngine.Device.Screen.width, (float)UnityEngine.Device.Screen.height);
			break;
		}
		// The pivot is the centre of anchorRect, which is anchorPosition itself. Example for code
		// 3: size (40,20) and offset (100,50) give origin (20,10) and pivot (120,60). That is the
		// centre of a sprite whose top-left is (100,50).
		this.anchorPosition = origin + this.anchorOffset;
		this.anchorRect = new Rect(this.anchorPosition.x - this.elementSize.x * 0.5f, this.anchorPosition.y - this.elementSize.y * 0.5f, this.elementSize.x, this.elementSize.y);
		this.pivot = new Vector2(this.anchorRect.xMin + this.anchorRect.width * 0.5f, this.anchorRect.yMin + this.anchorRect.height * 0.5f);
	}

	/// <summary>
	/// The source origin is scaled along with position and size, so texture sampling uses the same
	/// scaled pixel units.
	/// </summary>
	public void DrawIcon(Texture2 sprite, int srcX, int srcY, int width, int height, int transform, int x, int y, int anchor, bool clipped)
	{
		x *= GuiPainter.uiScale;
		y *= GuiPainter.uiScale;
		srcX *= GuiPainter.uiScale;
		srcY *= GuiPainter.uiScale;
		width *= GuiPainter.uiScale;
		height *= GuiPainter.uiScale;
		this.DrawRotatedSpriteFloat(sprite, (float)srcX, (float)srcY, width, height, transform, x, y, anchor, clipped);
	}

	/// <summary>
	/// Float positions are truncated after scaling. Example: 10.7 at scale 2 becomes 21.4 and then
	/// 21.
	/// </summary>
	public void DrawIcon(Texture2 sprite, int srcX, int srcY, int width, int height, int transform, float x, float y, int anchor, bool clipped)
	{
		x *= (float)GuiPainter.uiScale;
		y *= (float)GuiPainter.uiScale;
		srcX *= GuiPainter.uiScale;
		srcY *= GuiPainter.uiScale;
		width *= GuiPainter.uiScale;
		height *= GuiPainter.uiScale;
		this.DrawRotatedSprite(sprite, srcX, srcY, width, height, transform, (float)((int)x), (float)((int)y), anchor, clipped);
	}

	/// <summary>
	/// Takes one of two paths. A sprite with CurrencyType 0 or above is drawn through CurrencyUi as
	/// "coin" for 0 and "gem" otherwise; it uses the anchor but ignores transform and the source
	/// rect. Any other sprite is drawn from its texture below.
	/// </summary>
	public void DrawRotatedSprite(Texture2 sprite, int srcX, int srcY, int width, int height, int transform, float x, float y, int anchor, bool clipped)
	{
		if (sprite != null && sprite.CurrencyType >= 0)
		{
			float left = x + (float)((!this.offsetActive) ? 0 : this.offsetX);
			float top = y + (float)((!this.offsetActive) ? 0 : this.offsetY);
			if ((anchor & GuiPainter.AlignCenterX) == GuiPainter.AlignCenterX)
			{
				left -= (float)width * 0.5f;
			}
			if ((anchor & GuiPainter.AlignCenterY) == GuiPainter.AlignCenterY)
			{
				top -= (float)height * 0.5f;
			}
			if ((anchor & GuiPainter.AlignRight) == GuiPainter.AlignRight)
			{
				left -= (float)width;
			}
			if ((anchor & GuiPainter.AlignBottom) == GuiPainter.AlignBottom)
			{
				top -= (float)height;
			}
			Rect iconRect = new Rect(left, top, (float)width, (float)height);
			// The currency icon is placed relative to the clip group, and the group is closed
			// before returning.
			if (this.clipActive && clipped)
			{
				Rect screenRect = new Rect((float)(this.clipX + ((!this.offsetActive) ? 0 : this.clipOffsetX)), (float)(this.clipY + ((!this.offsetActive) ? 0 : this.clipOffsetY)), (float)this.clipWidth, (float)this.clipHeight);
				GUI.BeginGroup(screenRect);
				iconRect.x -= screenRect.x;
				iconRect.y -= screenRect.y;
				CurrencyUi.DrawIcon((sprite.CurrencyType != 0) ? "gem" : "coin", iconRect, false);
				GUI.EndGroup();
				return;
			}
			CurrencyUi.DrawIcon((sprite.CurrencyType != 0) ? "gem" : "coin", iconRect, false);
			return;
		}
		else
		{
			// A null sprite draws nothing.
			if (sprite == null)
			{
				return;
			}
			if (this.offsetActive)
			{
				x += (float)this.offsetX;
				y += (float)this.offsetY;
			}
			float drawWidth = (float)width;
			float drawHeight = (float)height;
			float cropX = 0f;
			float cropY = 0f;
			float shiftX = 0f;
			float shiftY = 0f;
			float flipX = 1f;
			float sourceShift = 0f;
			int flipY = 1;
			if ((anchor & GuiPainter.AlignCenterX) == GuiPainter.AlignCenterX)
			{
				shiftX -= drawWidth / 2f;
			}
			if ((anchor & GuiPainter.AlignCenterY) == GuiPainter.AlignCenterY)
			{
				shiftY -= drawHeight / 2f;
			}
			if ((anchor & GuiPainter.AlignRight) == GuiPainter.AlignRight)
			{
				shiftX -= drawWidth;
			}
			if ((anchor & GuiPainter.AlignBottom) == GuiPainter.AlignBottom)
			{
				shiftY -= drawHeight;
			}
			x += shiftX;
			y += shiftY;
			int groupX = 0;
			int groupY = 0;
			int groupWidth = 0;
			int groupHeight = 0;
			// The sprite rect is intersected with the clip rect in screen space, and nothing is
			// drawn if there is no overlap. cropX and cropY are what the clip cut from the left
			// and top, and they move both the destination and the source. Example: a sprite at
			// x=90, 40 wide, with the clip starting at 100 gives cropX 10 and drawWidth 30.
			if (this.clipActive && clipped)
			{
				groupX = this.clipX;
				groupY = this.clipY;
				groupWidth = this.clipWidth;
				groupHeight = this.clipHeight;
				if (this.offsetActive)
				{
					groupX += this.clipOffsetX;
					groupY += this.clipOffsetY;
				}
				Rect visibleRect;
				Rect spriteRect = new Rect(x, y, (float)width, (float)height);
				Rect screenRect = new Rect((float)groupX, (float)groupY, (float)groupWidth, (float)groupHeight);
				visibleRect = this.IntersectRects(spriteRect, screenRect);
				if (visibleRect.width <= 0f || visibleRect.height <= 0f)
				{
					return;
				}
				drawWidth = visibleRect.width;
				drawHeight = visibleRect.height;
				cropX = visibleRect.x - spriteRect.x;
				cropY = visibleRect.y - spriteRect.y;
			}
			float flipOffsetX = 0f;
			float flipOffsetY = 0f;
			// Transform 1 mirrors vertically, 2 horizontally and 3 both ways. Each uses a negative
			// destination size with the origin moved by the drawn size, which Graphics.DrawTexture
			// draws mirrored.
			switch (transform)
			{
			case 1:
				flipY = -1;
				flipOffsetY += drawHeight;
				break;
			case 2:
				flipOffsetX += drawWidth;
				flipX = -1f;
				// When mirrored, the part cut off on screen comes from the other side of the
				// source. A left cut cancels the crop; a right cut moves the source by the
				// overhang. Example: x=180, width 40, clip right edge 200 gives a shift of 20, so
				// columns srcX+20 to srcX+40 are shown mirrored.
				if (this.clipActive && clipped)
				{
					if ((float)groupX > x)
					{
						sourceShift = 0f - cropX;
					}
					else if ((float)(groupX + groupWidth) < x + (float)width)
					{
						sourceShift = 0f - ((float)(groupX + groupWidth) - x - (float)width);
					}
				}
				break;
			case 3:
				flipY = -1;
				flipOffsetY += drawHeight;
				flipX = -1f;
				flipOffsetX += drawWidth;
				break;
			}
			int extraX = 0;
			int extraY = 0;
			Matrix4x4 previousMatrix = GUI.matrix;
			// Transforms 4 to 7 rotate GUI.matrix about the sprite centre, which UpdateAnchor(3)
			// computes from elementSize and anchorOffset. 5 is 90°, 6 is 270°, 4 is 270° with a
			// horizontal mirror and 7 is 270° with a vertical mirror. The matrix saved above is
			// restored after drawing.
			if (transform == 5 || transform == 6 || transform == 4 || transform == 7)
			{
				this.elementSize = new Vector2((float)width, (float)height);
				this.anchorOffset = new Vector2(x, y);
				switch (transform)
				{
				case 4:
					this.UpdateAnchor(3);
					break;
				case 6:
					this.UpdateAnchor(3);
					break;
				case 5:
					this.elementSize = new Vector2((float)width, (float)height);
					this.UpdateAnchor(3);
					break;
				case 7:
					this.UpdateAnchor(3);
					break;
				}
				switch (transform)
				{
				case 4:
					MapZoom.RotateGui(270f, this.pivot);
					flipOffsetX += drawWidth;
					flipX = -1f;
					if (this.clipActive && clipped)
					{
						if ((float)groupX > x)
						{
							sourceShift = 0f - cropX;
						}
						else if ((float)(groupX + groupWidth) < x + (float)width)
						{
							sourceShift = 0f - ((float)(groupX + groupWidth) - x - (float)width);
						}
					}
					break;
				case 5:
					MapZoom.RotateGui(90f, this.pivot);
					break;
				case 6:
					MapZoom.RotateGui(270f, this.pivot);
					break;
				case 7:
					MapZoom.RotateGui(270f, this.pivot);
					flipY = -1;
					flipOffsetY += drawHeight;
					break;
				}
			}
			// Texture UV coordinates start at the bottom-left, so v is measured down from the top.
			// Example: texture height 256, srcY 0 and drawHeight 32 give v=(256−32−0)/256=0.875,
			// the top strip. The four zeros are the border sizes for Graphics.DrawTexture.
			Graphics.DrawTexture(new Rect(x + cropX + flipOffsetX + (float)extraX, y + cropY + (float)extraY + flipOffsetY, drawWidth * flipX, drawHeight * (float)flipY), sprite.Texture, new Rect(((float)srcX + cropX + sourceShift) / (float)sprite.Texture.width, ((float)sprite.Texture.height - drawHeight - ((float)srcY + cropY)) / (float)sprite.Texture.height, drawWidth / (float)sprite.Texture.width, drawHeight / (float)sprite.Texture.height), 0, 0, 0, 0);
			if (transform == 5 || transform == 6 || transform == 4 || transform == 7)
			{
				GUI.matrix = previousMatrix;
			}
			return;
		}
	}

	/// <summary>
	/// Uses the same steps as DrawRotatedSprite, with float source coordinates and integer
	/// destination coordinates.
	/// </summary>
	public void DrawRotatedSpriteFloat(Texture2 sprite, float srcX, float srcY, int width, int height, int transform, int x, int y, int anchor, bool clipped)
	{
		if (sprite != null && sprite.CurrencyType >= 0)
		{
			float left = (float)(x + ((!this.offsetActive) ? 0 : this.offsetX));
			float top = (float)(y + ((!this.offsetActive) ? 0 : this.offsetY));
			if ((anchor & GuiPainter.AlignCenterX) == GuiPainter.AlignCenterX)
			{
				left -= (float)width * 0.5f;
			}
			if ((anchor & GuiPainter.AlignCenterY) == GuiPainter.AlignCenterY)
			{
				top -= (float)height * 0.5f;
			}
			if ((anchor & GuiPainter.AlignRight) == GuiPainter.AlignRight)
			{
				left -= (float)width;
			}
			if ((anchor & GuiPainter.AlignBottom) == GuiPainter.AlignBottom)
			{
				top -= (float)height;
			}
			Rect iconRect = new Rect(left, top, (float)width, (float)height);
			if (this.clipActive && clipped)
			{
				Rect screenRect = new Rect((float)(this.clipX + ((!this.offsetActive) ? 0 : this.clipOffsetX)), (float)(this.clipY + ((!this.offsetActive) ? 0 : this.clipOffsetY)), (float)this.clipWidth, (float)this.clipHeight);
				GUI.BeginGroup(screenRect);
				iconRect.x -= screenRect.x;
				iconRect.y -= screenRect.y;
				CurrencyUi.DrawIcon((sprite.CurrencyType != 0) ? "gem" : "coin", iconRect, false);
				GUI.EndGroup();
				return;
			}
			CurrencyUi.DrawIcon((sprite.CurrencyType != 0) ? "gem" : "coin", iconRect, false);
			return;
		}
		else
		{
			if (sprite == null)
			{
				return;
			}
			if (this.offsetActive)
			{
				x += this.offsetX;
				y += this.offsetY;
			}
			float drawWidth = (float)width;
			float drawHeight = (float)height;
			float cropX = 0f;
			float cropY = 0f;
			float shiftX = 0f;
			float shiftY = 0f;
			float flipX = 1f;
			float sourceShift = 0f;
			int flipY = 1;
			if ((anchor & GuiPainter.AlignCenterX) == GuiPainter.AlignCenterX)
			{
				shiftX -= drawWidth / 2f;
			}
			if ((anchor & GuiPainter.AlignCenterY) == GuiPainter.AlignCenterY)
			{
				shiftY -= drawHeight / 2f;
			}
			if ((anchor & GuiPainter.AlignRight) == GuiPainter.AlignRight)
			{
				shiftX -= drawWidth;
			}
			if ((anchor & GuiPainter.AlignBottom) == GuiPainter.AlignBottom)
			{
				shiftY -= drawHeight;
			}
			// Anchor shifts are truncated toward zero. Example: a width of 15 centred shifts by
			// −7, not −7.5.
			x += (int)shiftX;
			y += (int)shiftY;
			int groupX = 0;
			int groupY = 0;
			int groupWidth = 0;
			int groupHeight = 0;
			if (this.clipActive && clipped)
			{
				groupX = this.clipX;
				groupY = this.clipY;
				groupWidth = this.clipWidth;
				groupHeight = this.clipHeight;
				if (this.offsetActive)
				{
					groupX += this.clipOffsetX;
					groupY += this.clipOffsetY;
				}
				Rect visibleRect;
				Rect spriteRect = new Rect((float)x, (float)y, (float)width, (float)height);
				Rect screenRect = new Rect((float)groupX, (float)groupY, (float)groupWidth, (float)groupHeight);
				visibleRect = this.IntersectRects(spriteRect, screenRect);
				if (visibleRect.width <= 0f || visibleRect.height <= 0f)
				{
					return;
				}
				drawWidth = visibleRect.width;
				drawHeight = visibleRect.height;
				cropX = visibleRect.x - spriteRect.x;
				cropY = visibleRect.y - spriteRect.y;
			}
			float flipOffsetX = 0f;
			float flipOffsetY = 0f;
			switch (transform)
			{
			case 1:
				flipY = -1;
				flipOffsetY += drawHeight;
				break;
			case 2:
				flipOffsetX += drawWidth;
				flipX = -1f;
				if (this.clipActive && clipped)
				{
					// Decides the mirrored source shift the same way as DrawRotatedSprite,
					// comparing integer coordinates.
					if (groupX > x)
					{
						sourceShift = 0f - cropX;
					}
					else if (groupX + groupWidth < x + width)
					{
						sourceShift = (float)(-(groupX + groupWidth - x - width));
					}
				}
				break;
			case 3:
				flipY = -1;
				flipOffsetY += drawHeight;
				flipX = -1f;
				flipOffsetX += drawWidth;
				break;
			}
			int extraX = 0;
			int extraY = 0;
			Matrix4x4 previousMatrix = GUI.matrix;
			if (transform == 5 || transform == 6 || transform == 4 || transform == 7)
			{
				this.elementSize = new Vector2((float)width, (float)height);
				this.anchorOffset = new Vector2((float)x, (float)y);
				// Code 3 centres the pivot on the sprite rectangle.
				this.UpdateAnchor(3);
				if (transform != 6)
				{
					if (transform == 5)
					{
						this.elementSize = new Vector2((float)width, (float)height);
					}
				}
				switch (transform)
				{
				case 4:
					MapZoom.RotateGui(270f, this.pivot);
					flipOffsetX += drawWidth;
					flipX = -1f;
					if (this.clipActive && clipped)
					{
						if (groupX > x)
						{
							sourceShift = 0f - cropX;
						}
						else if (groupX + groupWidth < x + width)
						{
							sourceShift = (float)(-(groupX + groupWidth - x - width));
						}
					}
					break;
				case 5:
					MapZoom.RotateGui(90f, this.pivot);
					break;
				case 6:
					MapZoom.RotateGui(270f, this.pivot);
					break;
				case 7:
					MapZoom.RotateGui(270f, this.pivot);
					flipY = -1;
					flipOffsetY += drawHeight;
					break;
				}
			}
			Graphics.DrawTexture(new Rect((float)x + cropX + flipOffsetX + (float)extraX, (float)y + cropY + (float)extraY + flipOffsetY, drawWidth * flipX, drawHeight * (float)flipY), sprite.Texture, new Rect((srcX + cropX + sourceShift) / (float)sprite.Texture.width, ((float)sprite.Texture.height - drawHeight - (srcY + cropY)) / (float)sprite.Texture.height, drawWidth / (float)sprite.Texture.width, drawHeight / (float)sprite.Texture.height), 0, 0, 0, 0);
			if (transform == 5 || transform == 6 || transform == 4 || transform == 7)
			{
				GUI.matrix = previousMatrix;
			}
			return;
		}
	}

	/// <summary>
	/// Only sets GUI.color through ColorFromRgb and draws nothing. The colour stays in force for
	/// later IMGUI draws until something resets it.
	/// </summary>
	public void DrawTinted(Texture2 sprite, float srcX, float srcY, int width, int height, int transform, float x, float y, int anchor)
	{
		GUI.color = this.ColorFromRgb(807956);
	}

	/// <summary>
	/// Builds a cropped and transformed texture with Texture2.Create and caches it under the source
	/// rect, the transform and the sprite's hash code. The destination uses unscaled width and
	/// height, and GUI.color is set back to opaque white at the end.
	/// </summary>
	public void DrawTintedTexture(Texture2 sprite, float srcX, float srcY, int width, int height, int transform, int x, int y, int anchor)
	{
		GUI.color = sprite.Tint;
		if (this.offsetActive)
		{
			x += this.offsetX;
			y += this.offsetY;
		}
		string key = string.Concat(new object[]
		{
			"dg",
			srcX,
			srcY,
			width,
			height,
			transform,
			sprite.GetHashCode()
		});
		Texture2D texture2D = (Texture2D)GuiPainter.textureCache[key];
		if (texture2D == null)
		{
			texture2D = Texture2.Create(sprite, (int)srcX, (int)srcY, width, height, transform).Texture;
			this.CacheTexture(key, texture2D);
		}
		int groupX = 0;
		int groupY = 0;
		int groupWidth = 0;
		int groupHeight = 0;
		float drawWidth = (float)width;
		float drawHeight = (float)height;
		float shiftX = 0f;
		float shiftY = 0f;
		if ((anchor & GuiPainter.AlignCenterX) == GuiPainter.AlignCenterX)
		{
			shiftX -= drawWidth / 2f;
		}
		if ((anchor & GuiPainter.AlignCenterY) == GuiPainter.AlignCenterY)
		{
			shiftY -= drawHeight / 2f;
		}
		if ((anchor & GuiPainter.AlignRight) == GuiPainter.AlignRight)
		{
			shiftX -= drawWidth;
		}
		if ((anchor & GuiPainter.AlignBottom) == GuiPainter.AlignBottom)
		{
			shiftY -= drawHeight;
		}
		x += (int)shiftX;
		y += (int)shiftY;
		// Like DrawLabel, this clips whenever a clip is active and has no clipped parameter.
		if (this.clipActive)
		{
			groupX = this.clipX;
			groupY = this.clipY;
			groupWidth = this.clipWidth;
			groupHeight = this.clipHeight;
			if (this.offsetActive)
			{
				groupX += this.clipOffsetX;
				groupY += this.clipOffsetY;
			}
		}
		if (this.clipActive)
		{
			GUI.BeginGroup(new Rect((float)groupX, (float)groupY, (float)groupWidth, (float)groupHeight));
		}
		GUI.DrawTexture(new Rect((float)(x - groupX), (float)(y - groupY), (float)width, (float)height), texture2D);
		if (this.clipActive)
		{
			GUI.EndGroup();
		}
		GUI.color = new Color(1f, 1f, 1f, 1f);
	}

	/// <summary>
	/// Draws the texture twice. The first copy is centred on the scaled point at double pixel size
	/// with no offset. The second is at native size with its top-left at the scaled point plus the
	/// pixel offset, added whether or not offsetActive is set.
	/// </summary>
	public void DrawDot(Texture2 sprite, float x, float y)
	{
		x *= (float)GuiPainter.uiScale;
		y *= (float)GuiPainter.uiScale;
		GUI.DrawTexture(new Rect(x - (float)(sprite.GetPixelWidth() * 2 / 2), y - (float)(sprite.GetPixelHeight() * 2 / 2), (float)(sprite.GetPixelWidth() * 2), (float)(sprite.GetPixelHeight() * 2)), sprite.Texture);
		GUI.DrawTexture(new Rect(x + (float)this.offsetX, y + (float)this.offsetY, (float)sprite.GetPixelWidth(), (float)sprite.GetPixelHeight()), sprite.Texture);
	}

	/// <summary>
	/// Draws the whole frame using GetIconWidth and GetIconHeight, with no source offset and no
	/// transform.
	/// </summary>
	public void DrawIconAt(Texture2 sprite, int x, int y, int anchor, bool clipped)
	{
		if (sprite != null)
		{
			this.DrawIcon(sprite, 0, 0, GuiPainter.GetIconWidth(sprite), GuiPainter.GetIconHeight(sprite), 0, x, y, anchor, clipped);
		}
	}

	public void DrawIconAt(Texture2 sprite, int x, int y, bool clipped)
	{
		if (sprite != null)
		{
			// AlignMiddle|AlignStretch is 20. None of the bits the draw paths test (1, 2, 8, 32)
			// are in it, so the icon is placed by its top-left corner.
			this.DrawIcon(sprite, 0, 0, GuiPainter.GetIconWidth(sprite), GuiPainter.GetIconHeight(sprite), 0, x, y, GuiPainter.AlignMiddle | GuiPainter.AlignStretch, clipped);
		}
	}

	public void DrawIconAt(Texture2 sprite, float x, float y, int anchor, bool clipped)
	{
		if (sprite != null)
		{
			this.DrawIcon(sprite, 0, 0, GuiPainter.GetIconWidth(sprite), GuiPainter.GetIconHeight(sprite), 0, x, y, anchor, clipped);
		}
	}

	/// <summary>
	/// Uses the remapping SetColor(int), so colourblind remapping applies to outlines and to
	/// DrawFilledRect.
	/// </summary>
	public void DrawOutline(int x, int y, int width, int height, int color, int extra, bool clipped)
	{
		this.SetColor(color);
		this.DrawBorder(x, y, width, height, clipped);
	}

	public void DrawFilledRect(int x, int y, int width, int height, int color, int extra, bool clipped)
	{
		this.SetColor(color);
		this.FillRect(x, y, width, height, clipped);
	}

	/// <summary>
	/// Clears the clip flag and the integer offset. The clip rect fields, float offsets, colour and
	/// saved matrix keep their values.
	/// </summary>
	public void ResetState()
	{
		this.clipActive = false;
		this.offsetActive = false;
		this.offsetX = 0;
		this.offsetY = 0;
	}

	/// <summary>
	/// A nonzero flip gives a negative width, which mirrors the image. The offset is added without
	/// checking offsetActive, and no clip is applied.
	/// </summary>
	public void DrawFlippedTexture(Texture2 sprite, int x, int y, int width, int height, int flip, bool clipped)
	{
		x *= GuiPainter.uiScale;
		y *= GuiPainter.uiScale;
		width *= GuiPainter.uiScale;
		height *= GuiPainter.uiScale;
		if (sprite != null)
		{
			Graphics.DrawTexture(new Rect((float)(x + this.offsetX), (float)(y + this.offsetY), (flip != 0) ? ((float)(-(float)width)) : ((float)width), (float)height), sprite.Texture);
		}
	}

	/// <summary>
	/// Scales only the position; the texture is drawn at its native size with no offset or clip.
	/// </summary>
	public void DrawTextureAtSize(Texture2 sprite, int x, int y)
	{
		x *= GuiPainter.uiScale;
		y *= GuiPainter.uiScale;
		if (sprite != null)
		{
			Graphics.DrawTexture(new Rect((float)x, (float)y, (float)sprite.Width, (float)sprite.Height), sprite.Texture);
		}
	}

	/// <summary>
	/// A null sprite gives 1, so callers always get a positive size.
	/// </summary>
	public static int GetIconWidth(Texture2 sprite)
	{
		if (sprite != null)
		{
			return sprite.GetFrameWidth();
		}
		return 1;
	}

	public static int GetIconHeight(Texture2 sprite)
	{
		if (sprite != null)
		{
			return sprite.GetFrameHeight();
		}
		return 1;
	}

	/// <summary>
	/// Only transparent black and transparent white count as invisible; other colours with zero
	/// alpha count as visible.
	/// </summary>
	public static bool IsVisibleColor(Color color)
	{
		return !(color == Color.clear) && !(color == GuiPainter.ignoredColor);
	}

	/// <summary>
	/// Returns a new Texture2. Each visible pixel is moved linearly toward the target colour by
	/// amount, and alpha is kept. Example: red 0.2, target 0.6 and amount 0.5 give 0.4. GetPixels
	/// returns a copy, so the source texture is left unchanged.
	/// </summary>
	public static Texture2 BlendTexture(Texture2 sprite, float amount, int color)
	{
		if (sprite == null || sprite.Texture == null)
		{
			return null;
		}
		int blue = color & 255;
		int green = color >> 8 & 255;
		int red = color >> 16 & 255;
		float blueValue = (float)blue / 256f;
		float greenValue = (float)green / 256f;
		float redValue = (float)red / 256f;
		Color target = new Color(redValue, greenValue, blueValue);
		Color[] pixels = sprite.Texture.GetPixels();
		float targetRed = target.r;
		float targetGreen = target.g;
		float targetBlue = target.b;
		for (int i = 0; i < pixels.Length; i++)
		{
			Color pixel = pixels[i];
			if (GuiPainter.IsVisibleColor(pixel))
			{
				float newRed = (targetRed - pixel.r) * amount + pixel.r;
				float newGreen = (targetGreen - pixel.g) * amount + pixel.g;
				float newBlue = (targetBlue - pixel.b) * amount + pixel.b;
				if (newRed > 255f)
				{
					newRed = 255f;
				}
				if (newRed < 0f)
				{
					newRed = 0f;
				}
				if (newGreen > 255f)
				{
					newGreen = 255f;
				}
				if (newGreen < 0f)
				{
					newGreen = 0f;
				}
				if (newBlue < 0f)
				{
					newBlue = 0f;
				}
				if (newBlue > 255f)
				{
					newBlue = 255f;
				}
				pixels[i].r = newRed;
				pixels[i].g = newGreen;
				pixels[i].b = newBlue;
			}
		}
		Texture2 result = Texture2.Create(sprite.GetPixelWidth(), sprite.GetPixelHeight());
		result.Texture.SetPixels(pixels);
		Texture2.PrepareTexture(result.Texture);
		result.Texture.Apply();
		return result;
	}

	/// <summary>
	/// Static twin of ColorFromRgb, using the same /256 unpacking.
	/// </summary>
	public static Color ColorFromRgb2(int rgb)
	{
		int blue = rgb & 255;
		int green = rgb >> 8 & 255;
		int red = rgb >> 16 & 255;
		float blueValue = (float)blue / 256f;
		float greenValue = (float)green / 256f;
		float redValue = (float)red / 256f;
		return new Color(redValue, greenValue, blueValue);
	}

	public void DrawSprite(Texture2 sprite, int x, int y, int width, int height, bool clipped)
	{
		this.SetColor(0, 0.5f);
		this.FillRect(x * GuiPainter.uiScale, y * GuiPainter.uiScale, width * GuiPainter.uiScale, height * GuiPainter.uiScale, clipped);
	}

	/// <summary>
	/// Unpacks with Texture2.ColorFromInt and repacks with ColorToInt. Color.Lerp clamps amount to
	/// 0..1.
	/// </summary>
	public static int BlendColor(float amount, int fromColor, int toColor)
	{
		Color target = Texture2.ColorFromInt(toColor);
		Color source = Texture2.ColorFromInt(fromColor);
		return GuiPainter.ColorToInt(Color.Lerp(source, target, amount));
	}

	/// <summary>
	/// Packs channels multiplied by 255 and truncated. Colours from the /256 unpackers come back
	/// one step lower: 255/256×255 = 254.004, which packs as 254. Fully transparent colours and
	/// exact black are handled before the packing.
	/// </summary>
	public static int ColorToInt(Color color)
	{
		float red = color.r * 255f;
		float blue = color.b * 255f;
		float green = color.g * 255f;
		if (color.Equals(Color.clear) || color.a == 0f)
		{
			return 16777215;
		}
		if (color.Equals(Color.black))
		{
			return 0;
		}
		return ((int)red & 255) << 16 | ((int)green & 255) << 8 | ((int)blue & 255);
	}

	/// <summary>
	/// Uses the sprite's Width, unlike GetIconWidth which uses the frame width. Null gives 1.
	/// </summary>
	public static int GetTextureWidth(Texture2 sprite)
	{
		if (sprite != null)
		{
			return sprite.Width;
		}
		return 1;
	}

	public static int GetTextureHeight(Texture2 sprite)
	{
		if (sprite != null)
		{
			return sprite.Height;
		}
		return 1;
	}

	/// <summary>
	/// Coordinates are multiplied by uiScale here and again inside FillRect. At scale 2, a width of
	/// 5 covers 20 pixels. The fill uses the current colour.
	/// </summary>
	public void FillRectScaled(int x, int y, int width, int height, int color, int extra, bool clipped)
	{
		this.FillRect(x * GuiPainter.uiScale, y * GuiPainter.uiScale, width * GuiPainter.uiScale, height * GuiPainter.uiScale, clipped);
	}

	/// <summary>
	/// Returns GameUtil.Atan2Degrees of the x difference and the y difference. The parameter order
	/// pairs x1 with x2 and y1 with y2.
	/// </summary>
	public static int GetDistance(int x1, int x2, int y1, int y2)
	{
		return GameUtil.Atan2Degrees(x1 - x2, y1 - y2);
	}

	/// <summary>
	/// Pairs with SaveAndRotate. There is only one saved slot, so a second SaveAndRotate before
	/// this call overwrites the first matrix.
	/// </summary>
	public void RestoreMatrix()
	{
		GUI.matrix = this.savedMatrix;
	}

	public void SaveAndRotate(int angle, int x, int y)
	{
		this.savedMatrix = GUI.matrix;
		// The pivot is (logical position + logical offset) × uiScale. GetOffsetY includes
		// baseYOffset, so the pivot also moves by baseYOffset×uiScale.
		this.pivot = new Vector2((float)((x + this.GetOffsetX()) * GuiPainter.uiScale), (float)((y + this.GetOffsetY()) * GuiPainter.uiScale));
		MapZoom.RotateGui((float)angle, this.pivot);
	}

	public static void DrawRotatedIcon(Texture2 sprite, int angle, GuiPainter painter, int x, int y, bool clipped)
	{
		painter.SaveAndRotate(angle, x, y);
		// Anchor 3 is CenterX|CenterY, so the icon is centred on the pivot and turns about its own
		// centre. It is drawn unclipped whatever clipped says.
		painter.DrawIconAt(sprite, x, y, 3, false);
		painter.RestoreMatrix();
	}

	public void FillRectScaledAlt(int x, int y, int width, int height, int color, int extra, bool clipped)
	{
		this.FillRect(x * GuiPainter.uiScale, y * GuiPainter.uiScale, width * GuiPainter.uiScale, height * GuiPainter.uiScale, clipped);
	}

	/// <summary>
	/// Float values are truncated toward zero before the integer SetClip.
	/// </summary>
	public void SetClip(float x, float y, float width, int height)
	{
		this.SetClip((int)x, (int)y, (int)width, height);
	}

	public void DrawCoinIcon(int x, int y, Texture2 sprite, int extra, int speed, bool clipped)
	{
		// Chooses a Clock icon for an absolute speed of 60, 70 or 90, and the default icon
		// otherwise. Positive speed draws it as is, negative speed draws it mirrored with
		// transform 2, and zero draws nothing.
		int absSpeed = GameUtil.Abs(speed);
		Texture2 icon = Clock.IconDefault;
		switch (absSpeed)
		{
		case 60:
			icon = Clock.Icon60;
			break;
		case 70:
			icon = Clock.Icon70;
			break;
		case 90:
			icon = Clock.Icon90;
			break;
		}
		if (speed > 0)
		{
			this.DrawIcon(icon, 0, 0, GuiPainter.GetIconWidth(icon), GuiPainter.GetIconHeight(icon), 0, x, y, 0, clipped);
			return;
		}
		if (speed < 0)
		{
			this.DrawIcon(icon, 0, 0, GuiPainter.GetIconWidth(icon), GuiPainter.GetIconHeight(icon), 2, x, y, 0, clipped);
		}
	}

	/// <summary>
	/// Returns the overlap of the two rects with its size truncated to whole units. When they do
	/// not overlap, the width or height is negative, down to −30000, so callers test for &lt;= 0.
	/// Example: spans [0,10] and [20,30] give left 20 and width −10.
	/// </summary>
	public Rect IntersectRects(Rect first, Rect second)
	{
		float left = first.x;
		float top = first.y;
		float otherLeft = second.x;
		float otherTop = second.y;
		float right = left;
		right += first.width;
		float bottom = top;
		bottom += first.height;
		float otherRight = otherLeft;
		otherRight += second.width;
		float otherBottom = otherTop;
		otherBottom += second.height;
		if (left < otherLeft)
		{
			left = otherLeft;
		}
		if (top < otherTop)
		{
			top = otherTop;
		}
		if (right > otherRight)
		{
			right = otherRight;
		}
		if (bottom > otherBottom)
		{
			bottom = otherBottom;
		}
		right -= left;
		bottom -= top;
		if (right < -30000f)
		{
			right = -30000f;
		}
		if (bottom < -30000f)
		{
			bottom = -30000f;
		}
		return new Rect(left, top, (float)((int)right), (float)((int)bottom));
	}

	/// <summary>
	/// Narrows the clip to its overlap with a new rect. The stored pixel clip is divided by uiScale
	/// to get logical units, intersected, and passed to SetClip, which scales it again, reapplies
	/// AdjustCullRect and the clamp, and records the current offset.
	/// </summary>
	public void SetClipToIntersection(int x, int y, int width, int height)
	{
		Rect requested = new Rect
		{
			x = (float)x,
			y = (float)y,
			width = (float)width,
			height = (float)height
		};
		Rect current = new Rect
		{
			x = (float)this.clipX / (float)GuiPainter.uiScale,
			y = (float)this.clipY / (float)GuiPainter.uiScale,
			width = (float)this.clipWidth / (float)GuiPainter.uiScale,
			height = (float)this.clipHeight / (float)GuiPainter.uiScale
		};
		Rect intersection = default(Rect);
		intersection = this.IntersectRects(requested, current);
		this.SetClip((int)intersection.x, (int)intersection.y, (int)intersection.width, (int)intersection.height);
	}

	/// <summary>
	/// Fills with the current colour, unclipped, through FillRectScaledAlt.
	/// </summary>
	public void DrawCoinIconDefault(int x, int y, int width, int height, int color, int extra)
	{
		this.FillRectScaledAlt(x, y, width, height, color, extra, false);
	}

	/// <summary>
	/// Does not change the colour; it fills with whatever SetColor set last.
	/// </summary>
	public void FillRectPlain(int x, int y, int width, int height, int color, int extra, bool clipped)
	{
		this.FillRect(x, y, width, height, clipped);
	}

	/// <summary>
	/// Loads the material on first use. It tries the project shader first, then the built-in
	/// Hidden/Internal-Colored shader. If both fail, it logs an error and leaves lineMaterial null,
	/// and FlushLines then discards its queue.
	/// </summary>
	public void EnsureMaterial()
	{
		if (!this.lineMaterial)
		{
			Shader shader = AssetLoader.Load<Shader>("res/gui/battle/ColoredLines");
			if (shader == null)
			{
				shader = Shader.Find("Hidden/Internal-Colored");
			}
			if (shader == null)
			{
				Debug.LogError("Cannot load colored line shader.");
				return;
			}
			this.lineMaterial = new Material(shader);
			// HideAndDontSave keeps the material out of the hierarchy and stops it from being
			// saved.
			this.lineMaterial.hideFlags = HideFlags.HideAndDontSave;
		}
	}

	public void QueueLine(int x1, int y1, int x2, int y2, int color, ref ObjectList lines)
	{
		// The end point is stored in the ColorRect's Width and Height fields, and FlushLines reads
		// it back as the end point.
		ColorRect value = new ColorRect(x1, y1, x2, y2, color);
		lines.Add(value);
	}

	public void FlushLines(ObjectList lines)
	{
		// Without a material, or if SetPass fails, the queued lines are dropped so they do not
		// build up.
		if (this.lineMaterial == null || !this.lineMaterial.SetPass(0))
		{
			lines.ClearAll();
			return;
		}
		GL.PushMatrix();
		GL.Begin(GL.LINES);
		for (int i = 0; i < lines.GetCount(); i++)
		{
			ColorRect line = (ColorRect)lines.GetAt(i);
			GL.Color(new Color(line.Red, line.Green, line.Blue, line.Alpha));
			int startX = line.X * GuiPainter.uiScale;
			int startY = line.Y * GuiPainter.uiScale;
			int endX = line.Width * GuiPainter.uiScale;
			int endY = line.Height * GuiPainter.uiScale;
			if (this.offsetActive)
			{
				startX += this.offsetX;
				startY += this.offsetY;
				endX += this.offsetX;
				endY += this.offsetY;
			}
			// Draws each line uiScale times to thicken it. Step 0 is the line itself. Each later
			// step j adds copies moved by (j,j), (j,0) and (0,j). Example: scale 2 gives four
			// segments per line.
			for (int j = 0; j < GuiPainter.uiScale; j++)
			{
				GL.Vertex(new Vector2((float)(startX + j), (float)(startY + j)));
				GL.Vertex(new Vector2((float)(endX + j), (float)(endY + j)));
				if (j > 0)
				{
					GL.Vertex(new Vector2((float)(startX + j), (float)startY));
					GL.Vertex(new Vector2((float)(endX + j), (float)endY));
					GL.Vertex(new Vector2((float)startX, (float)(startY + j)));
					GL.Vertex(new Vector2((float)endX, (float)(endY + j)));
				}
			}
		}
		GL.End();
		GL.PopMatrix();
		// The list is always emptied, so each queued line is drawn in only one flush.
		lines.ClearAll();
	}

	public void DrawPlaceholder(int x, int y, int width, int height, bool clipped)
	{
	}

	public void DrawPlaceholder(float x, float y, float width, float height, bool clipped)
	{
	}

	/// <summary>
	/// Same as the clipped FillRect, except it clips whenever a clip is active.
	/// </summary>
	public void FillRect(int x, int y, int width, int height)
	{
		x *= GuiPainter.uiScale;
		y *= GuiPainter.uiScale;
		width *= GuiPainter.uiScale;
		height *= GuiPainter.uiScale;
		if (width < 0 || height < 0)
		{
			return;
		}
		if (this.offsetActive)
		{
			x += this.offsetX;
			y += this.offsetY;
		}
		int textureWidth = 1;
		int textureHeight = 1;
		string key = string.Concat(new object[]
		{
			"fr",
			textureWidth,
			textureHeight,
			this.colorRed,
			this.colorGreen,
			this.colorBlue,
			this.colorAlpha
		});
		Texture2D texture2D = (Texture2D)GuiPainter.textureCache[key];
		if (texture2D == null)
		{
			texture2D = new Texture2D(textureWidth, textureHeight);
			Color pixel = new Color(this.colorRed, this.colorGreen, this.colorBlue, this.colorAlpha);
			texture2D.SetPixel(0, 0, pixel);
			texture2D.Apply();
			this.CacheTexture(key, texture2D);
		}
		int groupX = 0;
		int groupY = 0;
		int groupWidth = 0;
		int groupHeight = 0;
		if (this.clipActive)
		{
			groupX = this.clipX;
			groupY = this.clipY;
			groupWidth = this.clipWidth;
			groupHeight = this.clipHeight;
			if (this.offsetActive)
			{
				groupX += this.clipOffsetX;
				groupY += this.clipOffsetY;
			}
		}
		if (this.clipActive)
		{
			GUI.BeginGroup(new Rect((float)groupX, (float)groupY, (float)groupWidth, (float)groupHeight));
		}
		GUI.DrawTexture(new Rect((float)(x - groupX), (float)(y - groupY), (float)width, (float)height), texture2D);
		if (this.clipActive)
		{
			GUI.EndGroup();
		}
	}

	public void DrawLine(int x1, int y1, int x2, int y2)
	{
		x1 *= GuiPainter.uiScale;
		y1 *= GuiPainter.uiScale;
		x2 *= GuiPainter.uiScale;
		y2 *= GuiPainter.uiScale;
		// Horizontal and vertical lines become one-unit-thick FillRects. Coordinates are divided
		// back by uiScale because FillRect scales again. Example: (0,5)–(10,5) becomes
		// FillRect(0,5,10,1).
		if (y1 == y2)
		{
			if (x1 > x2)
			{
				int swap = x2;
				x2 = x1;
				x1 = swap;
			}
			this.FillRect(x1 / GuiPainter.uiScale, y1 / GuiPainter.uiScale, (x2 - x1) / GuiPainter.uiScale, 1);
			return;
		}
		if (x1 == x2)
		{
			if (y1 > y2)
			{
				int swap = y2;
				y2 = y1;
				y1 = swap;
			}
			this.FillRect(x1 / GuiPainter.uiScale, y1 / GuiPainter.uiScale, 1, (y2 - y1) / GuiPainter.uiScale);
			return;
		}
		if (this.offsetActive)
		{
			x1 += this.offsetX;
			y1 += this.offsetY;
			x2 += this.offsetX;
			y2 += this.offsetY;
		}
		// This key has no alpha, and the 1×1 texture is built opaque.
		string key = string.Concat(new object[]
		{
			"dl",
			this.colorRed,
			this.colorGreen,
			this.colorBlue
		});
		Texture2D texture2D = (Texture2D)GuiPainter.textureCache[key];
		if (texture2D == null)
		{
			texture2D = new Texture2D(1, 1);
			Color pixel = new Color(this.colorRed, this.colorGreen, this.colorBlue);
			texture2D.SetPixel(0, 0, pixel);
			texture2D.Apply();
			this.CacheTexture(key, texture2D);
		}
		Vector2 start = new Vector2((float)x1, (float)y1);
		Vector2 delta = new Vector2((float)x2, (float)y2) - start;
		// Converts the slope to degrees, adding 180° when the line points left. Example: delta
		// (−10,10) gives atan(−1) = −45°, then 135°.
		float angle = 57.29578f * Mathf.Atan(delta.y / delta.x);
		if (delta.x < 0f)
		{
			angle += 180f;
		}
		int halfWidth = (int)Mathf.Ceil(0f);
		// The GUI is rotated about the start point, so the rect below runs along the line. The
		// rotation is undone afterwards by rotating by −angle, not by restoring a saved matrix.
		MapZoom.RotateGui(angle, start);
		int groupX = 0;
		int groupY = 0;
		int groupWidth = 0;
		int groupHeight = 0;
		if (this.clipActive)
		{
			groupX = this.clipX;
			groupY = this.clipY;
			groupWidth = this.clipWidth;
			groupHeight = this.clipHeight;
			if (this.offsetActive)
			{
				groupX += this.clipOffsetX;
				groupY += this.clipOffsetY;
			}
		}
		if (this.clipActive)
		{
			GUI.BeginGroup(new Rect((float)groupX, (float)groupY, (float)groupWidth, (float)groupHeight));
		}
		// The diagonal line is one pixel thick at any scale, while axis-aligned lines are uiScale
		// pixels thick.
		Graphics.DrawTexture(new Rect(start.x - (float)groupX, start.y - (float)halfWidth - (float)groupY, delta.magnitude, 1f), texture2D);
		if (this.clipActive)
		{
			GUI.EndGroup();
		}
		MapZoom.RotateGui(-angle, start);
	}

	public const int ModeSixtyFour = 64;

	public const int ModeZero = 0;

	public const int ModeOne = 1;

	public const int ModeTwo = 2;

	public const int StateOne = 1;

	public const int StateFour = 4;

	public const int StateSeven = 7;

	public const int StateZero = 0;

	public const int ModeThree = 3;

	public const int ModeSix = 6;

	public const int ModeFive = 5;

	/// <summary>
	/// Colour channels in 0..1 set by SetColor. They are also part of the texture cache keys used
	/// by FillRect and DrawLine.
	/// </summary>
	private float colorRed;

	private float colorGreen;

	private float colorBlue;

	private float colorAlpha;

	/// <summary>
	/// Clip rect in pixels, relative to the offset saved in clipOffsetX and clipOffsetY.
	/// </summary>
	public int clipX;

	public int clipY;

	public int clipWidth;

	public int clipHeight;

	/// <summary>
	/// Set by SetClip and cleared only by ResetState.
	/// </summary>
	private bool clipActive;

	/// <summary>
	/// Accumulated offset in pixels, already multiplied by uiScale.
	/// </summary>
	private int offsetX;

	private int offsetY;

	private float floatOffsetX;

	private float floatOffsetY;

	/// <summary>
	/// Static extra Y offset, added only by GetOffsetY.
	/// </summary>
	public static int baseYOffset;

	private int clipOffsetX;

	private int clipOffsetY;

	private Rect anchorRect;

	private Matrix4x4 savedMatrix;

	private Vector2 pivot;

	public Color drawColor;

	private Material lineMaterial;

	/// <summary>
	/// Optional screen-space pixel bounds that SetClip narrows every clip to.
	/// </summary>
	public Rect? clampRect;

	/// <summary>
	/// Starts true, so offsets apply from the first draw; AddOffset and ResetState change it later.
	/// </summary>
	private bool offsetActive = true;

	private Vector2 anchorPosition = new Vector2(0f, 0f);

	/// <summary>
	/// Sprite size that UpdateAnchor centres the pivot on. The rotation paths set it before calling
	/// UpdateAnchor.
	/// </summary>
	public Vector2 elementSize = new Vector2(128f, 128f);

	public Vector2 anchorOffset = new Vector2(0f, 0f);

	/// <summary>
	/// Anchor bit flags that can be combined. The draw paths test CenterX (1), CenterY (2), Right
	/// (8) and Bottom (32).
	/// </summary>
	public static int AlignCenterX = 1;

	public static int AlignCenterY = 2;

	public static int AlignStretch = 4;

	public static int AlignRight = 8;

	public static int AlignMiddle = 16;

	public static int AlignBottom = 32;

	/// <summary>
	/// Logical-to-pixel multiplier applied by most draw methods.
	/// </summary>
	public static int uiScale = 2;

	/// <summary>
	/// Static cache shared by every instance, cleared in full by CacheTexture once it holds more
	/// than 400 entries.
	/// </summary>
	public static Hashtable textureCache = new Hashtable();

	/// <summary>
	/// Transparent white, which IsVisibleColor treats as invisible.
	/// </summary>
	public static Color ignoredColor = new Color(1f, 1f, 1f, 0f);
}
