/*
 * Static IMGUI helpers that lay out a virtual 960×540 canvas. The canvas is scaled uniformly to
 * fit the screen and centred, leaving bands on the longer axis. UpdateScale sets the shared
 * GuiScale and offsets, and ToScreenRect maps every virtual rectangle through them and
 * GuiPainter.uiScale. The painter-based entry points instead set scale 1 and offset 0 for one call
 * and restore them afterwards. Textures, the UI font and one shared label style are loaded lazily
 * and reused. A palette choice is persisted in Storage and applied by TintColor.
 */
using UnityEngine;

public static class InterfaceRenderer
{
    public static float GuiScale;
    public static float GuiOffsetX;
    public static float GuiOffsetY;
    public static bool GuiEnabled = true;
    public static readonly Color LightText = new Color(0.95f, 0.96f, 0.9f);
    public static readonly Color AccentText = new Color(1f, 0.93f, 0.79f);
    internal static readonly string[] PaletteNames = new string[]
    {
        "Xanh ngọc",
        "Lam biển",
        "Tím",
        "Hồng",
        "Đỏ",
        "Hổ phách",
        "Lục",
        "Xám bạc",
        "Nâu"
    };
    internal static readonly Color[] PaletteColors = new Color[]
    {
        new Color(0.13f, 0.84f, 1f),
        new Color(0.29f, 0.59f, 1f),
        new Color(0.77f, 0.48f, 1f),
        new Color(1f, 0.48f, 0.77f),
        new Color(1f, 0.38f, 0.36f),
        new Color(1f, 0.72f, 0.31f),
        new Color(0.42f, 1f, 0.49f),
        new Color(0.78f, 0.85f, 0.94f),
        new Color(0.79f, 0.53f, 0.33f)
    };
    private static int paletteIndex = -1;
    private const string PaletteKey = "interfacePalette";
    private static Texture2D frameTexture;
    private static Texture2D iconTexture;
    private static Texture2D loginBackground;
    private static Texture2D logoTexture;
    private static Font uiFont;
    private static GUIStyle labelStyle;
    private const float FrameBorderX = 124f;
    private const float FrameBorderY = 112f;
    private static Texture2D eyeOpenTexture;
    private static Texture2D eyeHiddenTexture;
    /// <summary>
    /// Read lazily from Storage on first use. A stored value outside 0..8 falls back to palette 0.
    /// </summary>
    internal static int PaletteIndex
    {
        get
        {
            if (paletteIndex < 0)
            {
                int stored = Storage.LoadInt("interfacePalette");
                paletteIndex = ((stored >= 0 && stored < PaletteNames.Length) ? stored : 0);
            }
            return paletteIndex;
        }
    }
    internal static void SetPalette(int index)
    {
        // Out-of-range and unchanged indices are ignored, so Storage is written only when the
        // choice actually changes.
        if (index < 0 || index >= PaletteNames.Length || index == PaletteIndex)
        {
            return;
        }
        paletteIndex = index;
        Storage.SaveInt("interfacePalette", index);
    }
    /// <summary>
    /// Only recolours colours whose red is their lowest channel and whose larger of green and blue
    /// exceeds red by more than 0.035. Strength ramps from 0 to 1 as that excess grows from 0.035
    /// to 0.125. The palette argument must be a valid index into PaletteColors.
    /// </summary>
    internal static Color TintColor(Color color, int palette)
    {
        float peak = Mathf.Max(color.g, color.b);
        float excess = peak - color.r;
        if (color.g < color.r || color.b < color.r || excess <= 0.035f)
        {
            return color;
        }
        float strength = Mathf.Clamp01((excess - 0.035f) / 0.09f);
        float lift = (1f - peak) * 0.055f;
        // Palette 0 only lightens slightly. For example, (0.1, 0.3, 0.4) has lift (1 − 0.4) ×
        // 0.055 = 0.033 at full strength and becomes about (0.115, 0.333, 0.433).
        if (palette == 0)
        {
            return new Color(color.r + lift * strength * 0.45f, color.g + lift * strength, color.b + lift * strength, color.a);
        }
        // Other palettes rebuild the colour from red plus the accent scaled by 1.12 × excess. For
        // (0.1, 0.3, 0.4) with palette 4, base is 0.123 and amount is 0.336, giving about (0.459,
        // 0.251, 0.244). That result is blended back by strength.
        Color accent = PaletteColors[palette];
        float baseValue = color.r + lift * 0.7f;
        float amount = excess * 1.12f;
        Color result = new Color(Mathf.Clamp01(baseValue + accent.r * amount), Mathf.Clamp01(baseValue + accent.g * amount), Mathf.Clamp01(baseValue + accent.b * amount), color.a);
        return Color.Lerp(color, result, strength);
    }

    public static void BeginFrame(GuiPainter painter)
    {
        UpdateScale(1f);
        // Passing the negated current offset brings the painter's translation back to the origin
        // before the clip is set to the whole screen.
        painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
        painter.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
        EnsureResources();
    }
    private static void EnsureResources()
    {
        if (frameTexture == null)
        {
            frameTexture = UiTextures.LoadTexture("res/gui/artillery/frames");
            if (frameTexture != null)
            {
                frameTexture.filterMode = FilterMode.Bilinear;
                frameTexture.wrapMode = TextureWrapMode.Clamp;
            }
        }
        if (iconTexture == null)
        {
            iconTexture = UiTextures.LoadTexture("res/gui/artillery/icons");
        }
        if (uiFont == null)
        {
            uiFont = FontManager.GetUiFont(false);
        }
        // The style is created once. Its font, padding and clipping are reset on every call
        // because the drawing methods below change the same shared instance.
        if (labelStyle == null)
        {
            labelStyle = new GUIStyle(GUI.skin.label);
        }
        labelStyle.font = ((uiFont != null) ? uiFont : GUI.skin.font);
        labelStyle.padding = new RectOffset();
        labelStyle.margin = new RectOffset();
        labelStyle.contentOffset = Vector2.zero;
        labelStyle.richText = false;
        labelStyle.clipping = TextClipping.Clip;
    }

    /// <summary>
    /// Takes painter-space pixel coordinates. With GuiScale 1 and offset 0, ToScreenRect reduces to
    /// multiplying by uiScale. The finally block restores the canvas mapping even if drawing
    /// throws.
    /// </summary>
    public static void DrawFrameAt(GuiPainter painter, float x, float y, float width, float height, int style = 1, float radius = 7f, bool hollow = false)
    {
        EnsureResources();
        float savedScale = GuiScale;
        float savedOffsetX = GuiOffsetX;
        float savedOffsetY = GuiOffsetY;
        try
        {
            GuiScale = 1f;
            GuiOffsetX = (GuiOffsetY = 0f);
            DrawNineSlice(new Rect(x + painter.GetOffsetX(), y + painter.GetOffsetY(), width, height), style, radius, hollow);
        }
        finally
        {
            GuiScale = savedScale;
            GuiOffsetX = savedOffsetX;
            GuiOffsetY = savedOffsetY;
        }
    }

    public static void DrawTextAt(GuiPainter painter, string text, Rect rect, int size = 12, bool accent = false, TextAnchor anchor = TextAnchor.MiddleCenter)
    {
        EnsureResources();
        float savedScale = GuiScale;
        float savedOffsetX = GuiOffsetX;
        float savedOffsetY = GuiOffsetY;
        try
        {
            GuiScale = 1f;
            GuiOffsetX = (GuiOffsetY = 0f);
            rect.x += painter.GetOffsetX();
            rect.y += painter.GetOffsetY();
            DrawLabel(text, rect, size, accent, anchor);
        }
        finally
        {
            GuiScale = savedScale;
            GuiOffsetX = savedOffsetX;
            GuiOffsetY = savedOffsetY;
        }
    }

    internal static void DrawGoldBanner(GuiPainter painter, Rect rect, string text)
    {
        EnsureResources();
        float savedScale = GuiScale;
        float savedOffsetX = GuiOffsetX;
        float savedOffsetY = GuiOffsetY;
        try
        {
            GuiScale = 1f;
            GuiOffsetX = (GuiOffsetY = 0f);
            rect.x += painter.GetOffsetX();
            rect.y += painter.GetOffsetY();
            // A 3-pixel inset gold fill with a dark label inset 5 pixels, both in painter pixels
            // under the same temporary identity mapping.
            FillRoundedRect(new Rect(rect.x + 3f, rect.y + 3f, rect.width - 6f, rect.height - 6f), new Color(0.98f, 0.76f, 0.32f), 5f);
            Color color = new Color(0.14f, 0.075f, 0.035f);
            DrawWrappedLabel(text, new Rect(rect.x + 5f, rect.y + 5f, rect.width - 10f, rect.height - 10f), Vector2.zero, 13, false, TextAnchor.MiddleCenter, color);
        }
        finally
        {
            GuiScale = savedScale;
            GuiOffsetX = savedOffsetX;
            GuiOffsetY = savedOffsetY;
        }
    }

    public static void UpdateScale(float factor)
    {
        // Example: at 1280×1024 the scale is min(1.333, 1.896) = 1.333. The canvas then spans
        // 1280×720, so OffsetX is 0 and OffsetY is (1024 − 720) / 2 = 152.
        GuiScale = Mathf.Min((float)GameMain.ScreenWidth / 960f, (float)GameMain.ScreenHeight / 540f) * factor;
        GuiOffsetX = ((float)GameMain.ScreenWidth - 960f * GuiScale) / 2f;
        GuiOffsetY = ((float)GameMain.ScreenHeight - 540f * GuiScale) / 2f;
    }

    public static Rect ToScreenRect(Rect rect)
    {
        float uiScale = GuiPainter.uiScale;
        // The offsets are added before uiScale is applied, so they are in the same units as the
        // screen size rather than in final GUI pixels.
        return new Rect((GuiOffsetX + rect.x * GuiScale) * uiScale, (GuiOffsetY + rect.y * GuiScale) * uiScale, rect.width * GuiScale * uiScale, rect.height * GuiScale * uiScale);
    }

    /// <summary>
    /// Inverts the canvas mapping, without uiScale, for the current touch point.
    /// </summary>
    public static Vector2 VirtualMousePosition => new Vector2(((float)GameMain.TouchX - GuiOffsetX) / GuiScale, ((float)GameMain.TouchY - GuiOffsetY) / GuiScale);

    public static bool IsDraggingWithin(Rect rect)
    {
        // True only on release of a tracked touch that did not drag, when both where it started
        // and where it ended lie inside the rect.
        if (!GameMain.IsPointerReleased || !GameMain.IsTracking || GameMain.HasDragged)
        {
            return false;
        }
        Vector2 start = new Vector2(((float)GameMain.TouchOriginX - GuiOffsetX) / GuiScale, ((float)GameMain.TouchOriginY - GuiOffsetY) / GuiScale);
        if (rect.Contains(start))
        {
            return rect.Contains(VirtualMousePosition);
        }
        return false;
    }

    public static bool IsMouseOver(Rect rect)
    {
        // Reports a hit only on the frame the pointer is released.
        if (GameMain.IsPointerReleased)
        {
            return rect.Contains(VirtualMousePosition);
        }
        return false;
    }

    public static void ClearInput()
    {
        GameMain.ClearKeyState();
        GameMain.ResetTouchState();
    }

    public static void FillRect(Rect rect, Color color)
    {
        Color previous = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(ToScreenRect(rect), Texture2D.whiteTexture);
        GUI.color = previous;
    }

    public static void FillRoundedRect(Rect rect, Color color, float radius = 11f)
    {
        if (!(rect.width <= 0f) && !(rect.height <= 0f))
        {
            Rect position = ToScreenRect(rect);
            float border = Mathf.Clamp(radius, 0f, Mathf.Min(rect.width, rect.height) / 2f) * GuiScale * GuiPainter.uiScale;
            Color previous = GUI.color;
            try
            {
                // The fill colour goes through the DrawTexture colour argument. GUI.color is set
                // to white for the call and restored in the finally block.
                GUI.color = Color.white;
                GUI.DrawTexture(position, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, color, 0f, border);
            }
            finally
            {
                GUI.color = previous;
            }
        }
    }
    public static void DrawScreenDim()
    {
        // Converts the whole physical screen back into canvas units so the dim also covers the
        // letterbox bands. With OffsetY 152 and scale 1.333 this gives y = −114 and height 768.
        FillRect(new Rect((0f - GuiOffsetX) / GuiScale, (0f - GuiOffsetY) / GuiScale, (float)GameMain.ScreenWidth / GuiScale, (float)GameMain.ScreenHeight / GuiScale), new Color(0.015f, 0.04f, 0.07f, 0.65f));
    }
    /// <summary>
    /// Source regions for frame styles 0 to 3, in a 1536×1024 reference layout that is rescaled to
    /// the loaded texture's real size.
    /// </summary>
    private static readonly Rect[] frameRegions = new Rect[4]
    {
        new Rect(58f, 133f, 676f, 405f),
        new Rect(802f, 133f, 676f, 405f),
        new Rect(58f, 600f, 676f, 278f),
        new Rect(802f, 600f, 676f, 278f)
    };

    public static void DrawNineSlice(Rect rect, int style = 1, float radius = 16f, bool hollow = false)
    {
        // Solid frames go to ButtonSkin, so style and radius only affect hollow frames. A hollow
        // frame without the atlas draws nothing.
        if (!hollow)
        {
            ButtonSkin.DrawFrame(ToScreenRect(rect));
            return;
        }
        if (frameTexture == null)
        {
            if (!hollow)
            {
                FillRect(rect, (style == 1) ? AccentText : new Color(0.08f, 0.19f, 0.29f));
            }
            return;
        }
        Rect region = frameRegions[Mathf.Clamp(style, 0, frameRegions.Length - 1)];
        float width = frameTexture.width;
        float height = frameTexture.height;
        float scaleX = width / 1536f;
        float scaleY = height / 1024f;
        Rect source = new Rect(region.x * scaleX, region.y * scaleY, region.width * scaleX, region.height * scaleY);
        float borderX = 124f * scaleX;
        float borderY = 112f * scaleY;
        // The radius is capped at half the shorter side so the middle cells never get a negative
        // size. corner is the on-screen size of each corner cell.
        radius = Mathf.Min(radius, Mathf.Min(rect.width, rect.height) / 2f);
        Rect screen = ToScreenRect(rect);
        float corner = radius * GuiScale * GuiPainter.uiScale;
        for (int row = 0; row < 3; row++)
        {
            for (int column = 0; column < 3; column++)
            {
                if (hollow && column == 1 && row == 1)
                {
                    continue;
                }
                // Each of the 3×3 cells picks the left, middle or right band of the source and the
                // matching destination band. Destination edges are rounded to whole pixels so
                // neighbouring cells meet without seams.
                float srcX = source.x + ((column != 1) ? ((column == 0) ? 0f : (source.width - borderX)) : borderX);
                float srcY = source.y + ((row != 1) ? ((row == 0) ? 0f : (source.height - borderY)) : borderY);
                float srcWidth = ((column == 1) ? (source.width - 2f * borderX) : borderX);
                float srcHeight = ((row == 1) ? (source.height - 2f * borderY) : borderY);
                float left = Mathf.Round((column != 1) ? ((column == 0) ? screen.x : (screen.xMax - corner)) : (screen.x + corner));
                float right = Mathf.Round((column != 1) ? ((column == 0) ? (screen.x + corner) : screen.xMax) : (screen.xMax - corner));
                float top = Mathf.Round((row != 1) ? ((row == 0) ? screen.y : (screen.yMax - corner)) : (screen.y + corner));
                float bottom = Mathf.Round((row != 1) ? ((row == 0) ? (screen.y + corner) : screen.yMax) : (screen.yMax - corner));
                Rect uv;
                // For a hollow frame the edge strips are thinned to a third of the corner size,
                // cropping the source by the same ratio. For example, a 21-pixel corner gives
                // 7-pixel strips with a third of the source height. Bottom and right strips keep
                // the outer part of the source.
                if (hollow)
                {
                    if (column == 1 && row != 1)
                    {
                        float thickness = Mathf.Max(1f, Mathf.Round((bottom - top) / 3f));
                        float ratio = thickness / Mathf.Max(1f, bottom - top);
                        if (row == 0)
                        {
                            bottom = top + thickness;
                            srcHeight *= ratio;
                        }
                        else
                        {
                            top = bottom - thickness;
                            srcY += srcHeight * (1f - ratio);
                            srcHeight *= ratio;
                        }
                    }
                    else if (row == 1 && column != 1)
                    {
                        float thickness = Mathf.Max(1f, Mathf.Round((right - left) / 3f));
                        float ratio = thickness / Mathf.Max(1f, right - left);
                        if (column == 0)
                        {
                            right = left + thickness;
                            srcWidth *= ratio;
                        }
                        else
                        {
                            left = right - thickness;
                            srcX += srcWidth * (1f - ratio);
                            srcWidth *= ratio;
                        }
                    }
                }
                // Zero-area cells are skipped. In the UV rectangle v is flipped because texture
                // coordinates start at the bottom, and half a texel is trimmed on each side so
                // bilinear filtering doesn't pick up neighbouring atlas regions.
                if (!(right <= left) && !(bottom <= top))
                {
                    uv = new Rect((srcX + 0.5f) / (float)frameTexture.width, 1f - (srcY + srcHeight - 0.5f) / (float)frameTexture.height, (srcWidth - 1f) / (float)frameTexture.width, (srcHeight - 1f) / (float)frameTexture.height);
                    GUI.DrawTextureWithTexCoords(Rect.MinMaxRect(left, top, right, bottom), frameTexture, uv);
                }
            }
        }
    }

    public static void DrawLabel(string text, Rect rect, int size = 19, bool accent = false, TextAnchor anchor = TextAnchor.MiddleLeft)
    {
        DrawWrappedLabel(text, rect, Vector2.zero, size, accent, anchor);
    }

    public static void DrawWrappedLabel(string text, Rect rect, Vector2 offset, int size = 19, bool accent = false, TextAnchor anchor = TextAnchor.MiddleLeft, Color? color = null, bool shadowed = false)
    {
        text = GemTextNormalizer.ReplaceGemWithDiamond(text);
        labelStyle.font = FontManager.GetUiFont(size >= 22);
        // The size scales with canvas and uiScale, with a floor of 10. For example, 19 at GuiScale
        // 2 becomes 38. The loop then shrinks it one step at a time until the wrapped text fits
        // the height or the size reaches 8.
        labelStyle.fontSize = Mathf.Max(10, Mathf.RoundToInt((float)size * GuiScale * GuiPainter.uiScale));
        labelStyle.fontStyle = FontStyle.Normal;
        labelStyle.normal.textColor = color ?? (accent ? AccentText : LightText);
        labelStyle.alignment = anchor;
        labelStyle.wordWrap = true;
        Rect screen = ToScreenRect(rect);
        // The offset is subtracted after conversion, so it is in screen pixels and not canvas
        // units.
        screen.position -= offset;
        GUIContent content = new GUIContent(text ?? "");
        while (labelStyle.fontSize > 8 && labelStyle.CalcHeight(content, screen.width) > screen.height)
        {
            labelStyle.fontSize--;
        }
        if (shadowed)
        {
            LevelStyle.DrawShadowedLabel(screen, content, labelStyle);
        }
        else
        {
            GUI.Label(screen, content, labelStyle);
        }
    }

    /// <summary>
    /// Uses the same sizing as DrawWrappedLabel but without shrinking, then divides by the combined
    /// scale to return the height in canvas units. labelStyle exists only after EnsureResources has
    /// run.
    /// </summary>
    public static float MeasureTextHeight(string text, float width, int size = 18)
    {
        text = GemTextNormalizer.ReplaceGemWithDiamond(text);
        labelStyle.font = FontManager.GetUiFont(size >= 22);
        labelStyle.fontSize = Mathf.Max(10, Mathf.RoundToInt((float)size * GuiScale * GuiPainter.uiScale));
        labelStyle.fontStyle = FontStyle.Normal;
        labelStyle.wordWrap = true;
        return labelStyle.CalcHeight(new GUIContent(text ?? ""), width * GuiScale * GuiPainter.uiScale) / (GuiScale * GuiPainter.uiScale);
    }

    public static void DrawButtonLabel(string text, Rect rect, bool pressed = false)
    {
        // Solid frame, so it is drawn by ButtonSkin. The label uses accent colour only while the
        // button is not pressed.
        DrawNineSlice(rect, pressed ? 2 : 3, 12f, false);
        DrawLabel(text, new Rect(rect.x + 8f, rect.y + 2f, rect.width - 16f, rect.height - 4f), 20, !pressed, TextAnchor.MiddleCenter);
    }

    public static void DrawIcon(int index, Rect rect)
    {
        if (!(iconTexture == null))
        {
            // The icon atlas is read as a 4×2 grid counted from the top left. Index 5 maps to
            // column 1 of the bottom row, at u 0.25 and v 0.
            GUI.DrawTextureWithTexCoords(ToScreenRect(rect), iconTexture, new Rect((float)(index % 4) * 0.25f, 1f - (float)(index / 4 + 1) * 0.5f, 0.25f, 0.5f));
        }
    }

    public static void DrawLoginBackground()
    {
        if (loginBackground == null)
        {
            loginBackground = UiTextures.LoadTexture("res/gui/artillery/login-background");
        }
        if (loginBackground != null)
        {
            // Drawn in raw screen pixels over the whole screen, ignoring the virtual canvas.
            // ScaleAndCrop fills it without distortion.
            GUI.DrawTexture(new Rect(0f, 0f, (float)(GameMain.ScreenWidth * GuiPainter.uiScale), (float)(GameMain.ScreenHeight * GuiPainter.uiScale)), loginBackground, ScaleMode.ScaleAndCrop);
        }
    }

    public static void DrawLogo(Rect rect)
    {
        if (logoTexture == null)
        {
            logoTexture = UiTextures.LoadTexture("res/gui/artillery/logo");
        }
        if (logoTexture != null)
        {
            GUI.DrawTexture(ToScreenRect(rect), logoTexture, ScaleMode.ScaleToFit);
        }
        else
        {
            // When the logo texture is unavailable, a large accent-coloured title stands in for
            // it.
            DrawLabel("PHÁO THỦ ĐẠI CHIẾN", rect, 32, true, TextAnchor.MiddleCenter);
        }
    }

    public static void DrawEyeToggle(Rect rect, bool hidden)
    {
        if (eyeOpenTexture == null)
        {
            eyeOpenTexture = AssetLoader.Load<Texture2D>("res/gui/approved102/eye-open");
        }
        if (eyeHiddenTexture == null)
        {
            eyeHiddenTexture = AssetLoader.Load<Texture2D>("res/gui/approved102/eye-hidden");
        }
        Texture2D texture = (hidden ? eyeHiddenTexture : eyeOpenTexture);
        if (!(texture == null))
        {
            texture.filterMode = FilterMode.Bilinear;
            Color previous = GUI.color;
            GUI.color = Color.white;
            // A fixed 26×19.5 canvas-unit icon is centred in the rect, whatever the rect's size.
            GUI.DrawTexture(ToScreenRect(new Rect(rect.center.x - 13f, rect.center.y - 9.75f, 26f, 19.5f)), texture, ScaleMode.ScaleToFit);
            GUI.color = previous;
        }
    }

    public static void DrawCrossMark(Rect rect, bool flipped)
    {
        float direction = (flipped ? (-1) : 1);
        Vector2 center = rect.center;
        float halfWidth = Mathf.Min(12f, rect.width * 0.24f);
        float halfHeight = Mathf.Min(15f, rect.height * 0.25f);
        // Two strokes form a chevron pointing right, from upper left to the middle right and back
        // to lower left. flipped mirrors it to point left. The half extents are capped at 12 and
        // 15.
        DrawLine(center + new Vector2((0f - direction) * halfWidth / 2f, 0f - halfHeight), center + new Vector2(direction * halfWidth / 2f, 0f), AccentText, 4f);
        DrawLine(center + new Vector2(direction * halfWidth / 2f, 0f), center + new Vector2((0f - direction) * halfWidth / 2f, halfHeight), AccentText, 4f);
    }

    private static void DrawLine(Vector2 from, Vector2 to, Color color, float thickness)
    {
        Matrix4x4 matrix = GUI.matrix;
        Rect start = ToScreenRect(new Rect(from.x, from.y, 1f, 1f));
        Vector2 delta = to - from;
        // Rotates the GUI matrix about the start pixel so a horizontal white bar lies along the
        // segment. The thickness extends to one side of the line rather than being centred on it.
        // The saved matrix and colour are restored afterwards.
        GUIUtility.RotateAroundPivot(Mathf.Atan2(delta.y, delta.x) * (180f / Mathf.PI), new Vector2(start.x, start.y));
        Color previous = GUI.color;
        GUI.color = color;
        GUI.DrawTexture(new Rect(start.x, start.y, delta.magnitude * GuiScale * GuiPainter.uiScale, thickness * GuiScale * GuiPainter.uiScale), Texture2D.whiteTexture);
        GUI.color = previous;
        GUI.matrix = matrix;
    }
}
