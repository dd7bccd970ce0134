/*
 * Draws skinned buttons, frames, captions and small vector icons with Unity's immediate-mode GUI,
 * and hit-tests points against the same shapes. Textures load lazily on first use through
 * EnsureLoaded. The frame image is kept as a CPU pixel array so it can be nine-slice stretched and
 * tinted into a new texture for each size and palette, with those textures held in a small FIFO
 * cache. Callers pass a name, a numbered index or a source-sheet rectangle, and these are routed
 * to frame, icon or caption drawing. When an image fails to load, flat rounded fills and text
 * glyphs are drawn instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class ButtonSkin
{
    /// <summary>
    /// Generated frame textures, keyed by palette, width and height packed into one long by
    /// GetFrameTexture.
    /// </summary>
    private static readonly Dictionary<long, Texture2D> frameCache = new Dictionary<long, Texture2D>();
    /// <summary>
    /// Insertion order of frameCache keys, so the oldest entry is evicted first once the cache
    /// holds 64 textures.
    /// </summary>
    private static readonly Queue<long> frameCacheOrder = new Queue<long>();
    /// <summary>
    /// CPU copy of the frame image; it stays null when the frame image did not load, which makes
    /// drawing and hit-testing use rounded-rectangle fallbacks.
    /// </summary>
    private static Color32[] framePixels;
    private static int frameWidth;
    private static int frameHeight;
    /// <summary>
    /// Last rectangle at which the settings button was drawn, paired with lastSettingsFrame, the
    /// frame number of that draw; the -100 start value is far from any real frame count.
    /// </summary>
    public static Rect settingsRect;
    public static int lastSettingsFrame = -100;
    /// <summary>
    /// UV rectangles of the three icons, one found in each vertical third of the icon atlas.
    /// </summary>
    private static readonly Rect[] iconRects = new Rect[3];
    private static Texture2D interactTexture;
    private static Texture2D frameTexture;
    private static Texture2D iconAtlas;
    private static Texture2D arrowTexture;
    private static Rect frameContentUv;
    private static GUIStyle labelStyle;
    /// <summary>
    /// Set before any loading is tried, so a missing or undecodable image is not retried on every
    /// call.
    /// </summary>
    private static bool loaded;
    /// <summary>
    /// The painter offset is added before scaling, e.g. x=10 with offset 5 and uiScale 2 gives a
    /// screen x of 30.
    /// </summary>
    public static Rect ScaledRect(GuiPainter painter, float x, float y, float width, float height)
    {
        float scale = GuiPainter.uiScale;
        return new Rect((x + painter.GetOffsetX()) * scale, (y + painter.GetOffsetY()) * scale, width * scale, height * scale);
    }
    /// <summary>
    /// Draws the frame through DrawButton as "primary", which draws the frame with no icon, then
    /// draws the caption inside a group inset by 5 px horizontally and 2 px vertically.
    /// </summary>
    public static void DrawPrimaryCaption(GuiPainter painter, int x, int y, int width, int height, int captionX, int captionY, string caption, string placeholder, bool highlighted)
    {
        Rect frameRect = ButtonSkin.ScaledRect(painter, (float)x, (float)y, (float)width, (float)height);
        ButtonSkin.DrawButton("primary", frameRect, highlighted);
        Rect groupRect = ButtonSkin.ScaledRect(painter, (float)(x + 5), (float)(y + 2), (float)(width - 10), (float)(height - 4));
        GUI.BeginGroup(groupRect);
        try
        {
            ButtonSkin.EnsureLoaded();
            GUIStyle style = new GUIStyle(ButtonSkin.labelStyle);
            style.alignment = TextAnchor.MiddleLeft;
            style.fontStyle = FontStyle.Normal;
            style.fontSize = Mathf.Max(10, Mathf.RoundToInt((float)(11 * GuiPainter.uiScale)));
            // An empty caption shows the placeholder in a muted colour; otherwise the caption uses
            // the normal label colour.
            style.normal.textColor = (((string.IsNullOrEmpty(caption) != false) ? new Color(0.68f, 0.79f, 0.81f) : new Color(1f, 0.95f, 0.81f)));
            // Inside the group, coordinates are relative to its corner, so the caption moves by
            // (captionX - x - 5) scaled; the label is at least as wide as the text plus 8 so the
            // group clips long text instead of squeezing it.
            GUI.Label(new Rect(((string.IsNullOrEmpty(caption) != false) ? 0f : ((float)captionX - (float)x - 5f) * GuiPainter.uiScale), 0f, Mathf.Max(groupRect.width, style.CalcSize(new GUIContent(caption ?? "")).x + 8f), groupRect.height), ((string.IsNullOrEmpty(caption) != false) ? placeholder : caption), style);
        }
        finally
        {
            GUI.EndGroup();
        }
    }
    /// <summary>
    /// Returns null when the file is missing or the bytes do not decode as an image; loaded
    /// textures have mipmaps and clamp at their edges.
    /// </summary>
    private static Texture2D LoadTexture(string path)
    {
        if (System.IO.File.Exists(path) == false)
        {
            return null;
        }
        Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
        if (texture.LoadImage(System.IO.File.ReadAllBytes(path), false) == false)
        {
            return null;
        }
        texture.filterMode = FilterMode.Trilinear;
        texture.wrapMode = TextureWrapMode.Clamp;
        return texture;
    }
    /// <summary>
    /// Scans columns startX up to endX (exclusive) in every row for pixels with alpha above 64 and
    /// returns their bounding box as a UV rectangle in 0..1 units. GetPixels32 lists rows bottom
    /// first, so y is measured from the bottom. With no qualifying pixel the bounds keep their
    /// start values and the rect gets a width and height of zero or less.
    /// </summary>
    private static Rect FindOpaqueBounds(Texture2D texture, int startX, int endX)
    {
        Color32[] pixels = texture.GetPixels32();
        int minX = endX;
        int maxX = startX;
        int minY = texture.height;
        int maxY = 0;
        int row;
        for (row = 0; row < texture.height; row++)
        {
            int column;
            for (column = startX; column < endX; column++)
            {
                if (pixels[row * texture.width + column].a > 64)
                {
                    minX = Math.Min(minX, column);
                    maxX = Math.Max(maxX, column);
                    minY = Math.Min(minY, row);
                    maxY = Math.Max(maxY, row);
                }
            }
        }
        return new Rect((float)minX / (float)texture.width, (float)minY / (float)texture.height, (float)(maxX - minX + 1) / (float)texture.width, (float)(maxY - minY + 1) / (float)texture.height);
    }
    private static void EnsureLoaded()
    {
        if (ButtonSkin.loaded)
        {
            return;
        }
        ButtonSkin.loaded = true;
        ButtonSkin.interactTexture = ButtonSkin.LoadTexture(RemoteContent.GetStreamPath("button-style/interact.png"));
        ButtonSkin.frameTexture = ButtonSkin.LoadTexture(RemoteContent.GetStreamPath("button-style/frame.png"));
        ButtonSkin.iconAtlas = ButtonSkin.LoadTexture(RemoteContent.GetStreamPath("battle-controls/buttons.png"));
        if (ButtonSkin.frameTexture != null)
        {
            ButtonSkin.frameContentUv = ButtonSkin.FindOpaqueBounds(ButtonSkin.frameTexture, 0, ButtonSkin.frameTexture.width);
            // The pixels and size are read before Apply(true, true), because that call makes the
            // texture no longer readable from the CPU.
            ButtonSkin.framePixels = ButtonSkin.frameTexture.GetPixels32();
            ButtonSkin.frameWidth = ButtonSkin.frameTexture.width;
            ButtonSkin.frameHeight = ButtonSkin.frameTexture.height;
            ButtonSkin.frameTexture.Apply(true, true);
        }
        if (ButtonSkin.iconAtlas != null)
        {
            int index;
            for (index = 0; index < 3; index++)
            {
                // Integer division splits the atlas into thirds, e.g. width 300 gives column
                // ranges 0-100, 100-200 and 200-300.
                ButtonSkin.iconRects[index] = ButtonSkin.FindOpaqueBounds(ButtonSkin.iconAtlas, index * ButtonSkin.iconAtlas.width / 3, (index + 1) * ButtonSkin.iconAtlas.width / 3);
            }
            // The atlas stays readable (second argument false) because IsInsideButton samples its
            // alpha with GetPixelBilinear.
            ButtonSkin.iconAtlas.Apply(true, false);
        }
        ButtonSkin.labelStyle = new GUIStyle();
        ButtonSkin.labelStyle.font = FontManager.GetUiFont(false);
        ButtonSkin.labelStyle.fontStyle = FontStyle.Bold;
        ButtonSkin.labelStyle.normal.textColor = new Color(1f, 0.95f, 0.81f);
        ButtonSkin.labelStyle.alignment = TextAnchor.MiddleCenter;
        ButtonSkin.labelStyle.padding = new RectOffset();
        ButtonSkin.labelStyle.margin = new RectOffset();
        ButtonSkin.labelStyle.clipping = TextClipping.Clip;
        ButtonSkin.labelStyle.wordWrap = false;
    }
    /// <summary>
    /// Maps slice index 0..3 to the four edges of a three-band split: min, min+inset, max-inset and
    /// max; any other index also gives max.
    /// </summary>
    private static float SliceEdge(float min, float max, float inset, int slice)
    {
        switch (slice)
        {
        case 2:
        {
            return max - inset;
        }
        case 1:
        {
            return min + inset;
        }
        case 0:
        {
            return min;
        }
        }
        return max;
    }
    public static Rect GetCornerSlice(Rect rect, int column, int row)
    {
        // The corner inset is 28% of the shorter side, capped at 12, e.g. a 100x30 rect gives 8.4,
        // so column 0, row 0 spans x and y from the rect's corner to 8.4 past it.
        float inset = Mathf.Min(12f, Mathf.Min(rect.width, rect.height) * 0.28f);
        return Rect.MinMaxRect(ButtonSkin.SliceEdge(rect.x, rect.xMax, inset, column), ButtonSkin.SliceEdge(rect.y, rect.yMax, inset, row), ButtonSkin.SliceEdge(rect.x, rect.xMax, inset, column + 1), ButtonSkin.SliceEdge(rect.y, rect.yMax, inset, row + 1));
    }
    public static Rect GetEdgeSlice(Rect rect, int column, int row)
    {
        // Bands are 22% of each side, and rows are flipped (2-row, 3-row), so row 0 is the band at
        // yMax, the bottom in GUI coordinates.
        return Rect.MinMaxRect(ButtonSkin.SliceEdge(rect.x, rect.xMax, rect.width * 0.22f, column), ButtonSkin.SliceEdge(rect.y, rect.yMax, rect.height * 0.22f, 2 - row), ButtonSkin.SliceEdge(rect.x, rect.xMax, rect.width * 0.22f, column + 1), ButtonSkin.SliceEdge(rect.y, rect.yMax, rect.height * 0.22f, 3 - row));
    }
    /// <summary>
    /// Nine-slice mapping: the first border units of length map to the first 22% of the UV range,
    /// the last border units to the last 22%, and the middle stretches over the remaining 56%. For
    /// length 100, border 12 and position 50: 0.22 + 38/76 * 0.56 = 0.5. Callers cap border at 28%
    /// of the shorter side, so length - 2*border stays positive.
    /// </summary>
    public static float MapStretch(float position, float length, float uvStart, float uvSize, float border)
    {
        float fraction;
        if (position < border)
        {
            fraction = position / border * 0.22f;
        }
        else
        {
            if (position > length - border)
            {
                fraction = 0.78f + (position - (length - border)) / border * 0.22f;
            }
            else
            {
                fraction = 0.22f + (position - border) / (length - 2f * border) * 0.56f;
            }
        }
        return uvStart + fraction * uvSize;
    }
    /// <summary>
    /// Bilinear sample from framePixels; the -0.5 puts texel centres at (i+0.5)/size, and
    /// coordinates clamp to the edge texels. Callers must have loaded framePixels.
    /// </summary>
    private static Color32 SampleFrame(float u, float v)
    {
        float x = Mathf.Clamp(u * (float)ButtonSkin.frameWidth - 0.5f, 0f, (float)(ButtonSkin.frameWidth - 1));
        float y = Mathf.Clamp(v * (float)ButtonSkin.frameHeight - 0.5f, 0f, (float)(ButtonSkin.frameHeight - 1));
        int x0 = (int)x;
        int y0 = (int)y;
        int x1 = Math.Min(x0 + 1, ButtonSkin.frameWidth - 1);
        int y1 = Math.Min(y0 + 1, ButtonSkin.frameHeight - 1);
        Color lower = Color.Lerp(ButtonSkin.framePixels[y0 * ButtonSkin.frameWidth + x0], ButtonSkin.framePixels[y0 * ButtonSkin.frameWidth + x1], x - (float)x0);
        Color upper = Color.Lerp(ButtonSkin.framePixels[y1 * ButtonSkin.frameWidth + x0], ButtonSkin.framePixels[y1 * ButtonSkin.frameWidth + x1], x - (float)x0);
        return Color.Lerp(lower, upper, y - (float)y0);
    }
    private static Texture2D GetFrameTexture(int width, int height, int palette)
    {
        // Packs palette into bits 48 and up, width into bits 24-47 and height into the low 32
        // bits, e.g. palette 2, 100x40 gives 2<<48 | 100<<24 | 40.
        long key = (long)palette << 48 | (long)width << 24 | (long)((uint)height);
        Texture2D texture;
        if (ButtonSkin.frameCache.TryGetValue(key, out texture))
        {
            return texture;
        }
        // Uses the same border rule as GetCornerSlice and IsInsideButton, so hit-testing matches
        // the drawn pixels.
        float border = Mathf.Min(12f, Mathf.Min(width, height) * 0.28f);
        Color32[] pixels = new Color32[width * height];
        int row;
        for (row = 0; row < height; row++)
        {
            // Pixel centres (+0.5) are mapped; row 0 samples the bottom of the frame, matching the
            // bottom-first row order of SetPixels32.
            float v = ButtonSkin.MapStretch((float)row + 0.5f, (float)height, ButtonSkin.frameContentUv.y, ButtonSkin.frameContentUv.height, border);
            int column;
            for (column = 0; column < width; column++)
            {
                float u = ButtonSkin.MapStretch((float)column + 0.5f, (float)width, ButtonSkin.frameContentUv.x, ButtonSkin.frameContentUv.width, border);
                pixels[row * width + column] = (InterfaceRenderer.TintColor(ButtonSkin.SampleFrame(u, v), palette));
            }
        }
        texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        texture.SetPixels32(pixels);
        // No mipmaps are built and the CPU copy is released; each texture is already made at its
        // exact display size.
        texture.Apply(false, true);
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.filterMode = FilterMode.Bilinear;
        // At 64 entries the oldest texture is destroyed and its key removed before the new one is
        // stored, keeping the dictionary and the queue in step.
        if (ButtonSkin.frameCache.Count >= 64)
        {
            long oldest = ButtonSkin.frameCacheOrder.Dequeue();
            GameObject.Destroy(ButtonSkin.frameCache[oldest]);
            ButtonSkin.frameCache.Remove(oldest);
        }
        ButtonSkin.frameCache[key] = texture;
        ButtonSkin.frameCacheOrder.Enqueue(key);
        return texture;
    }
    /// <summary>
    /// Tests a point against the drawn shape rather than just its rectangle. For icon indices below
    /// 3 it reads the icon's alpha; without frame pixels it uses a rounded rectangle; otherwise it
    /// samples frame alpha. scale turns rect units into the pixel size the frame texture is built
    /// at.
    /// </summary>
    internal static bool IsInsideButton(int iconIndex, Rect rect, Vector2 point, float scale)
    {
        if (rect.Contains(point) == false)
        {
            return false;
        }
        ButtonSkin.EnsureLoaded();
        if (iconIndex < 3 && ButtonSkin.iconAtlas != null)
        {
            float size = Mathf.Min(rect.width, rect.height);
            Rect square = new Rect(rect.center.x - size / 2f, rect.center.y - size / 2f, size, size);
            if (square.Contains(point) == false)
            {
                return false;
            }
            Rect uv = ButtonSkin.iconRects[iconIndex];
            // GUI y grows downward while UV v grows upward, so v uses square.yMax - point.y; alpha
            // of at least 0.15 counts as inside.
            return ButtonSkin.iconAtlas.GetPixelBilinear(uv.x + (point.x - square.x) / size * uv.width, uv.y + (square.yMax - point.y) / size * uv.height).a >= 0.15f;
        }
        if (ButtonSkin.framePixels == null)
        {
            float radius = Mathf.Min(rect.width, rect.height) * 0.20f;
            // Rounded-rectangle test: the point is clamped into the rect shrunk by the corner
            // radius, and it is inside when within radius of that clamped point, so only the
            // corners are cut.
            return (point - new Vector2(Mathf.Clamp(point.x, rect.x + radius, rect.xMax - radius), Mathf.Clamp(point.y, rect.y + radius, rect.yMax - radius))).sqrMagnitude <= radius * radius;
        }
        float scaledWidth = rect.width * scale, scaledHeight = rect.height * scale;
        float border = Mathf.Min(12f, Mathf.Min(scaledWidth, scaledHeight) * 0.28f);
        float u = ButtonSkin.MapStretch((point.x - rect.x) * scale, scaledWidth, ButtonSkin.frameContentUv.x, ButtonSkin.frameContentUv.width, border);
        float v = ButtonSkin.MapStretch((rect.yMax - point.y) * scale, scaledHeight, ButtonSkin.frameContentUv.y, ButtonSkin.frameContentUv.height, border);
        // Alpha is in bytes here, so 38 is roughly 15% opacity, about the same cut-off as the icon
        // test.
        return ButtonSkin.SampleFrame(u, v).a >= 38;
    }
    public static void DrawFrame(Rect rect)
    {
        ButtonSkin.DrawFrame(rect, InterfaceRenderer.PaletteIndex);
    }
    internal static void DrawFrame(Rect rect, int palette)
    {
        ButtonSkin.EnsureLoaded();
        if (ButtonSkin.framePixels == null)
        {
            // Fallback when the frame image is missing: a white quad tinted by the palette with
            // corners rounded to 20% of the shorter side.
            GUI.DrawTexture(rect, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, InterfaceRenderer.TintColor(new Color(0.04f, 0.25f, 0.28f), palette), 0f, Mathf.Min(rect.width, rect.height) * 0.2f);
            return;
        }
        // Size is rounded to whole pixels, at least 1, so the generated texture maps 1:1 and
        // repeated sizes hit the cache.
        int width = Mathf.Max(1, Mathf.RoundToInt(rect.width));
        int height = Mathf.Max(1, Mathf.RoundToInt(rect.height));
        GUI.DrawTexture(new Rect(Mathf.Round(rect.x), Mathf.Round(rect.y), (float)width, (float)height), ButtonSkin.GetFrameTexture(width, height, palette), ScaleMode.StretchToFill, true);
    }
    /// <summary>
    /// Shrinks the shared label font until the text fits 80% of the rect width. It starts at 38% of
    /// the height, capped at 22 and at least 10, e.g. height 40 gives 15, and steps down by 1 to no
    /// lower than 9. This leaves labelStyle.fontSize changed for later callers.
    /// </summary>
    public static void DrawCaption(Rect rect, string text)
    {
        ButtonSkin.EnsureLoaded();
        Rect area = new Rect(rect.x + rect.width * 0.1f, rect.y + rect.height * 0.12f, rect.width * 0.8f, rect.height * 0.76f);
        ButtonSkin.labelStyle.fontSize = Mathf.Max(10, Mathf.RoundToInt(Mathf.Min(rect.height * 0.38f, 22f)));
        while (ButtonSkin.labelStyle.fontSize > 9 && ButtonSkin.labelStyle.CalcSize(new GUIContent(text)).x > area.width)
        {
            int fontSize = ButtonSkin.labelStyle.fontSize;
            ButtonSkin.labelStyle.fontSize = fontSize - 1;
        }
        GUI.Label(area, text, ButtonSkin.labelStyle);
    }
    public static void DrawLabeledFrame(string text, Rect rect)
    {
        ButtonSkin.DrawFrame(rect);
        ButtonSkin.DrawCaption(rect, text);
    }
    public static void DrawPanel(Rect rect, string text)
    {
        Color previous = GUI.color;
        // White is forced so the background fill and frame are not tinted by the caller's GUI
        // colour; the previous colour is restored afterwards.
        GUI.color = Color.white;
        GUI.DrawTexture(rect, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, new Color(0.045f, 0.075f, 0.085f), 0f, 0f);
        ButtonSkin.DrawLabeledFrame(text, rect);
        GUI.color = previous;
    }
    /// <summary>
    /// With the atlas, draws the icon's slice into a centred square; without it, draws a frame with
    /// a text glyph for the icon index.
    /// </summary>
    private static void DrawIconButton(int iconIndex, Rect rect)
    {
        ButtonSkin.EnsureLoaded();
        if (ButtonSkin.iconAtlas != null)
        {
            float size = Mathf.Min(rect.width, rect.height);
            GUI.DrawTextureWithTexCoords(new Rect(rect.center.x - size / 2f, rect.center.y - size / 2f, size, size), ButtonSkin.iconAtlas, ButtonSkin.iconRects[iconIndex], true);
            return;
        }
        ButtonSkin.DrawFrame(rect);
        Rect area = rect;
        string glyph;
        switch (iconIndex)
        {
        case 1:
        {
            glyph = "…";
            break;
        }
        case 0:
        {
            glyph = "⚙";
            break;
        }
        default:
        {
            glyph = "+";
            break;
        }
        }
        ButtonSkin.DrawCaption(area, glyph);
    }
    private static void FillRounded(Rect rect, Color color, float radius)
    {
        GUI.DrawTexture(rect, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, color, 0f, radius);
    }
    private static void DrawLine(Vector2 from, Vector2 to, float thickness, Color color)
    {
        Matrix4x4 saved = GUI.matrix;
        Vector2 delta = to - from;
        // Rotates the GUI matrix around the start point by the segment angle (radians to degrees),
        // so a horizontal bar of the segment's length lies along it; the saved matrix is restored
        // afterwards.
        GUIUtility.RotateAroundPivot(Mathf.Atan2(delta.y, delta.x) * 57.29578f, from);
        ButtonSkin.FillRounded(new Rect(from.x, from.y - thickness / 2f, delta.magnitude, thickness), color, 0f);
        GUI.matrix = saved;
    }
    private static void DrawArrow(Rect rect, float angle)
    {
        // Builds a 64x64 upward triangle once and reuses it for every later arrow.
        if (ButtonSkin.arrowTexture == null)
        {
            ButtonSkin.arrowTexture = new Texture2D(64, 64, TextureFormat.RGBA32, true);
            Color[] pixels = new Color[4096];
            int row;
            for (row = 0; row < 64; row++)
            {
                int column;
                for (column = 0; column < 64; column++)
                {
                    float u = (float)column / 63f;
                    float v = (float)row / 63f;
                    // The half-width shrinks from 0.4 at v=0.15 to 0 at v=0.9; multiplying the
                    // signed distance by 64 gives about one pixel of soft edge. Row 0 is the
                    // bottom, so the tip points up at angle 0.
                    float edge = (0.9f - v) / 0.75f * 0.4f - Mathf.Abs(u - 0.5f);
                    float alpha = ((v >= 0.15f && v <= 0.9f) ? Mathf.Clamp01(edge * 64f) : 0f);
                    pixels[row * 64 + column] = new Color(1f, 0.95f, 0.81f, alpha);
                }
            }
            ButtonSkin.arrowTexture.SetPixels(pixels);
            ButtonSkin.arrowTexture.Apply(true, true);
            ButtonSkin.arrowTexture.filterMode = FilterMode.Trilinear;
        }
        Matrix4x4 saved = GUI.matrix;
        // The rotation is around the rect centre: up 0, right 90, down 180, left 270 degrees; the
        // arrow fills 64% of the shorter side.
        GUIUtility.RotateAroundPivot(angle, rect.center);
        float size = Mathf.Min(rect.width, rect.height) * 0.64f;
        GUI.DrawTexture(new Rect(rect.center.x - size / 2f, rect.center.y - size / 2f, size, size), ButtonSkin.arrowTexture, ScaleMode.StretchToFill, true);
        GUI.matrix = saved;
    }
    private static void DrawIcon(Rect rect, string name)
    {
        ButtonSkin.EnsureLoaded();
        // Arrow names are drawn as rotated textures and return here; "menu" and "mail" are drawn
        // as shapes; other names become text glyphs.
        if (name == "up" || name == "right" || name == "down" || name == "left")
        {
            ButtonSkin.DrawArrow(rect, ((name == "up") ? 0f : ((name == "right") ? 90f : ((name == "down") ? 180f : 270f))));
            return;
        }
        float size = Mathf.Min(rect.width, rect.height);
        Color color = new Color(1f, 0.95f, 0.81f);
        string glyph;
        if (name == "menu")
        {
            int line;
            for (line = 0; line < 3; line++)
            {
                // Three bars spaced 22% of the size apart, centred on the rect.
                ButtonSkin.FillRounded(new Rect(rect.center.x - size * 0.25f, rect.center.y - size * 0.22f + (float)line * size * 0.22f, size * 0.5f, size * 0.075f), color, size * 0.03f);
            }
            return;
        }
        if (name == "mail")
        {
            ButtonSkin.FillRounded(new Rect(rect.center.x - size * 0.3f, rect.center.y - size * 0.21f, size * 0.6f, size * 0.42f), color, size * 0.04f);
            // Two dark diagonals from the upper corners meeting just below the centre form the
            // envelope flap.
            ButtonSkin.DrawLine(new Vector2(rect.center.x - size * 0.25f, rect.center.y - size * 0.15f), new Vector2(rect.center.x, rect.center.y + size * 0.04f), size * 0.035f, new Color(0.02f, 0.24f, 0.26f));
            ButtonSkin.DrawLine(new Vector2(rect.center.x + size * 0.25f, rect.center.y - size * 0.15f), new Vector2(rect.center.x, rect.center.y + size * 0.04f), size * 0.035f, new Color(0.02f, 0.24f, 0.26f));
            return;
        }
        switch (name)
        {
        case "up":
        {
            glyph = "▲";
            break;
        }
        case "down":
        {
            glyph = "▼";
            break;
        }
        case "left":
        {
            glyph = "◀";
            break;
        }
        case "right":
        {
            glyph = "▶";
            break;
        }
        case "fire":
        {
            glyph = "BẮN";
            break;
        }
        case "skip":
        {
            glyph = "»";
            break;
        }
        case "pow":
        {
            glyph = "✦";
            break;
        }
        case "close":
        case "decline":
        {
            glyph = "×";
            break;
        }
        case "accept":
        {
            glyph = "✓";
            break;
        }
        case "expand":
        {
            glyph = "▲";
            break;
        }
        case "collapse":
        {
            glyph = "▼";
            break;
        }
        case "zoom-minus":
        {
            glyph = "−";
            break;
        }
        case "zoom-plus":
        {
            glyph = "+";
            break;
        }
        case "interact-circle":
        {
            glyph = "◎";
            break;
        }
        case "help":
        {
            glyph = "?";
            break;
        }
        case "empty":
        {
            return;
        }
        // Unknown names are drawn as their own text.
        default:
        {
            glyph = name;
            break;
        }
        }
        // "fire" uses a smaller font (28% instead of 52% of the size) because its glyph is a word
        // rather than a single symbol.
        ButtonSkin.labelStyle.fontSize = Mathf.Max(10, Mathf.RoundToInt(size * (((name == "fire") ? 0.28f : 0.52f))));
        GUI.Label(rect, glyph, ButtonSkin.labelStyle);
    }
    /// <summary>
    /// Names accepted by DrawButton; for any other name DrawButton draws nothing and returns false,
    /// so the caller can fall back.
    /// </summary>
    public static bool IsKnownIconName(string name)
    {
        switch (name)
        {
        case "settings":
        case "chat":
        case "zoom-toggle":
        case "mail":
        case "menu":
        case "up":
        case "down":
        case "left":
        case "right":
        case "close":
        case "accept":
        case "decline":
        case "expand":
        case "collapse":
        case "zoom-minus":
        case "zoom-plus":
        case "zoom-knob":
        case "interact-circle":
        case "primary":
        {
            return true;
        }
        }
        return false;
    }
    public static bool DrawButton(string name, Rect rect, bool highlighted)
    {
        if (ButtonSkin.IsKnownIconName(name) == false)
        {
            return false;
        }
        // Records where and in which frame the settings button was last drawn, for code outside
        // this method to read.
        if (name == "settings")
        {
            ButtonSkin.settingsRect = rect;
            ButtonSkin.lastSettingsFrame = Time.frameCount;
        }
        Color previous = GUI.color;
        try
        {
            if (highlighted)
            {
                // Highlight multiplies the current colour, reducing red and so giving a cyan tint.
                GUI.color = previous * new Color(0.72f, 1f, 1f, 1f);
            }
            if (name == "settings" || name == "chat" || name == "zoom-toggle")
            {
                ButtonSkin.DrawIconButton((name == "settings" ? 0 : ((name == "chat") ? 1 : 2)), rect);
                return true;
            }
            // If the interact image did not load, the code falls through to the generic frame plus
            // glyph.
            if (name == "interact-circle")
            {
                ButtonSkin.EnsureLoaded();
                if (ButtonSkin.interactTexture != null)
                {
                    float size = Mathf.Min(rect.width, rect.height);
                    GUI.DrawTexture(new Rect(rect.center.x - size / 2f, rect.center.y - size / 2f, size, size), ButtonSkin.interactTexture, ScaleMode.StretchToFill, true);
                    return true;
                }
            }
            ButtonSkin.DrawFrame(rect);
            // "primary" and "zoom-knob" get a plain frame with no icon.
            if (name != "primary" && name != "zoom-knob")
            {
                ButtonSkin.DrawIcon(rect, name);
            }
            return true;
        }
        finally
        {
            // Restores the caller's colour on every path, including the early returns.
            GUI.color = previous;
        }
    }
    /// <summary>
    /// Draws a button by sheet index 0..15; indices out of range return false. Indices 7 and 9 go
    /// to BattleActionButtons; disabled buttons are drawn at 35% alpha.
    /// </summary>
    public static bool DrawNumberedButton(int index, Rect rect, bool enabled)
    {
        if (index < 0 || index > 15)
        {
            return false;
        }
        if (index == 7 || index == 9)
        {
            BattleActionButtons.DrawActionButton(index, rect, enabled);
            return true;
        }
        Color previous = GUI.color;
        try
        {
            if (enabled == false)
            {
                GUI.color = previous * new Color(1f, 1f, 1f, 0.35f);
            }
            if (index == 0 || index == 1)
            {
                ButtonSkin.DrawIconButton(index, rect);
                return true;
            }
            ButtonSkin.DrawFrame(rect);
            // Icon names by index; the table has 16 entries, one for each index allowed above.
            string[] names = new string[] { "settings", "chat", "help", "up", "left", "right", "down", "fire", "skip", "pow", "empty", "left", "right", "up", "down", "right" };
            ButtonSkin.DrawIcon(rect, names[index]);
            return true;
        }
        finally
        {
            GUI.color = previous;
        }
    }
    /// <summary>
    /// The source sheet is read as 8 columns of 256 px with a second row starting at y=400, e.g.
    /// centre (600, 450) gives 2 + 8 = 10.
    /// </summary>
    public static int GetButtonIndex(Rect source)
    {
        return Mathf.Clamp(Mathf.FloorToInt(source.center.x / 256f), 0, 7) + (((source.center.y >= 400f) ? 8 : 0));
    }
    public static bool DrawTextureButton(Texture texture, Rect source, Rect target)
    {
        if (texture == null)
        {
            return false;
        }
        // The texture's name selects the behaviour: "buttons" goes through the numbered index, and
        // "force-buttons" draws zoom-plus for its left half and zoom-minus for its right.
        if (texture.name == "buttons")
        {
            return ButtonSkin.DrawNumberedButton(ButtonSkin.GetButtonIndex(source), target, true);
        }
        if (texture.name != "force-buttons")
        {
            return false;
        }
        ButtonSkin.DrawFrame(target);
        ButtonSkin.DrawIcon(target, ((source.x < (float)texture.width * 0.5f) ? "zoom-plus" : "zoom-minus"));
        return true;
    }
    /// <summary>
    /// Maps a source rectangle's position to a fixed label, using a 0.1 tolerance. The exact x/y
    /// pairs are checked before the x-only cases, so a source matching both gets the pair's label;
    /// unmatched positions return null.
    /// </summary>
    public static string ResolveFixedLabel(Rect source)
    {
        if (Math.Abs(source.y - 16f) < 0.1f && Math.Abs(source.x - 30f) < 0.1f)
        {
            return "Menu";
        }
        if (Math.Abs(source.y - 16f) < 0.1f && Math.Abs(source.x - 1473f) < 0.1f)
        {
            return "Rời phòng";
        }
        if (Math.Abs(source.x - 1269f) < 0.1f && Math.Abs(source.y - 785f) < 0.1f)
        {
            return "Vào Trận";
        }
        if (Math.Abs(source.x - 703f) < 0.1f && Math.Abs(source.y - 529f) < 0.1f)
        {
            return "Chọn map";
        }
        if (Math.Abs(source.x - 461f) < 0.1f)
        {
            return "×";
        }
        if (Math.Abs(source.x - 291f) < 0.1f)
        {
            return "✓";
        }
        if (Math.Abs(source.x - 1195f) < 0.1f)
        {
            return "×";
        }
        return null;
    }
    /// <summary>
    /// Returns true when the button was handled. Special slots are left to WaitingRoomSkin, and
    /// labelled buttons first go to WaitingRoomSkin.TryDrawButton before the built-in drawing.
    /// </summary>
    public static bool DrawOverlayButton(Rect target, Rect source)
    {
        if (WaitingRoomSkin.IsSpecialSlot(source, target))
        {
            return true;
        }
        string label = ButtonSkin.ResolveFixedLabel(source);
        if (label == null)
        {
            return false;
        }
        if (WaitingRoomSkin.TryDrawButton(label, target))
        {
            return true;
        }
        if (label == "Menu" || label == "Rời phòng")
        {
            ButtonSkin.DrawFrame(target);
            // The icon box and the caption are laid out from the target height, so the icon sits
            // at the left and the caption fills the rest of the width.
            ButtonSkin.DrawIcon(new Rect(target.x + target.height * 0.15f, target.y + target.height * 0.12f, target.height * 0.65f, target.height * 0.76f), ((label == "Menu") ? "menu" : "left"));
            ButtonSkin.DrawCaption(new Rect(target.x + target.height * 0.75f, target.y, target.width - target.height * 0.83f, target.height), label);
            return true;
        }
        ButtonSkin.DrawLabeledFrame(label, target);
        return true;
    }
}
