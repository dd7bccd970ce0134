/*
 * Draws lobby HUD pieces with Unity's immediate-mode GUI, converting layout rectangles to screen
 * rectangles through InterfaceRenderer.ToScreenRect before each draw. Textures and fonts are
 * loaded on first use and cached in static fields, and a load that yields null is retried on the
 * next call. DrawButton picks a drawing by name: it tries CurrencyUi icons first, then the
 * transparent icon sheet, then an atlas region or a drawn fallback. All labels share one GUIStyle,
 * which GetLabelStyle rewrites on every call. The safe-area properties express the device safe
 * area in layout units.
 */
using System.Collections.Generic;
using UnityEngine;
using Application = UnityEngine.Device.Application;
using Screen = UnityEngine.Device.Screen;

public static class LobbyHud
{
    public const string AssetFolder = "res/gui/lobby-hud/";

    private static Texture2D atlasTexture;

    private static Texture2D interactCircleTexture;

    private static Texture2D portraitTexture;

    private static Texture2D clanTexture;

    /// <summary>
    /// This single style object serves every label and is overwritten by each GetLabelStyle call,
    /// so a reference kept across calls will not stay fixed.
    /// </summary>
    private static GUIStyle labelStyle;

    private static Font regularFont;

    private static Font boldFont;

    public static readonly Color TextColor = new Color(0.97f, 0.95f, 0.9f);

    public static readonly Color MutedColor = new Color(0.65f, 0.73f, 0.78f);

    public static readonly Color AccentColor = new Color(0.22f, 0.87f, 0.94f);

    private static Texture2D iconTexture;

    private static readonly Dictionary<string, Rect> iconRects;

    private static Rect SafeArea
    {
        get
        {
            // Outside iPhone builds, the whole game screen counts as safe.
            if (Application.platform != RuntimePlatform.IPhonePlayer)
            {
                return new Rect(0f, 0f, GameMain.ScreenWidth, GameMain.ScreenHeight);
            }
            // Screen.safeArea is in device pixels with a bottom-left origin, so the top is
            // measured as Screen.height minus yMax before each value is scaled to game screen
            // units. For example, height 1125 and yMax 1080 put the top at 45 pixels. Max(1, …)
            // avoids division by zero.
            Rect safeArea = Screen.safeArea;
            float num = (float)GameMain.ScreenWidth / Mathf.Max(1, Screen.width);
            float num2 = (float)GameMain.ScreenHeight / Mathf.Max(1, Screen.height);
            return new Rect(safeArea.x * num, (Screen.height - safeArea.yMax) * num2, safeArea.width * num, safeArea.height * num2);
        }
    }

    /// <summary>
    /// Each Safe* edge subtracts the GUI offset and divides by GuiScale, giving layout units that
    /// match the rectangles passed to the draw methods.
    /// </summary>
    public static float SafeBottom => (SafeArea.yMax - InterfaceRenderer.GuiOffsetY) / InterfaceRenderer.GuiScale;

    public static float SafeLeft => (SafeArea.x - InterfaceRenderer.GuiOffsetX) / InterfaceRenderer.GuiScale;

    public static float SafeRight => (SafeArea.xMax - InterfaceRenderer.GuiOffsetX) / InterfaceRenderer.GuiScale;

    public static float SafeTop => (SafeArea.y - InterfaceRenderer.GuiOffsetY) / InterfaceRenderer.GuiScale;

    public static Font GetFont(bool bold = false)
    {
        if (regularFont == null)
        {
            regularFont = FontManager.GetUiFont(false);
        }
        if (boldFont == null)
        {
            boldFont = FontManager.GetUiFont(false);
        }
        // If the cached font is still null, FontManager is asked again instead of returning null.
        return (bold ? boldFont : regularFont) ?? FontManager.GetUiFont(false);
    }

    internal static void DrawClanShortcut(Rect r)
    {
        if (clanTexture == null)
        {
            clanTexture = AssetLoader.Load<Texture2D>("res/gui/lobby-hud/shortcuts/clan");
        }
        if (clanTexture != null)
        {
            // ScaleToFit keeps the texture's aspect ratio inside r.
            GUI.DrawTexture(r, clanTexture, ScaleMode.ScaleToFit, alphaBlend: true);
        }
    }

    public static void DrawAtlasSprite(Rect dest, Rect source)
    {
        if (atlasTexture == null)
        {
            atlasTexture = AssetLoader.Load<Texture2D>("res/gui/lobby-hud/hud-atlas");
        }
        if (!(atlasTexture == null))
        {
            // Source is a pixel rectangle in the 1672 by 941 atlas with a top-left origin. The UVs
            // flip it to a bottom-left origin and pull each edge in by half a pixel so sampling
            // stays inside the sprite. Example: source (1383, 26, 62, 58) gives u 1383.5/1672, v 1
            // - 83.5/941 and size 61/1672 by 57/941.
            GUI.DrawTextureWithTexCoords(InterfaceRenderer.ToScreenRect(dest), atlasTexture, new Rect((source.x + 0.5f) / 1672f, 1f - (source.yMax - 0.5f) / 941f, (source.width - 1f) / 1672f, (source.height - 1f) / 941f), alphaBlend: true);
        }
    }

    private static bool TryDrawIcon(string name, Rect rect)
    {
        // Returning false for an unknown name or a failed sheet load lets the caller fall back to
        // its own drawing.
        if (!iconRects.TryGetValue(name, out var value))
        {
            return false;
        }
        if (iconTexture == null)
        {
            iconTexture = AssetLoader.Load<Texture2D>("res/gui/lobby-hud/hud-icons-transparent-v2");
        }
        if (iconTexture == null)
        {
            return false;
        }
        float num = value.width / value.height;
        float num2 = rect.width;
        float num3 = rect.height;
        // Fits the icon's aspect ratio into rect and centres it. Example: collapse is 221 by 136
        // (about 1.63), so in a 40 by 40 rect it keeps the full width and its height becomes about
        // 24.6.
        if (num2 / num3 > num)
        {
            num2 = num3 * num;
        }
        else
        {
            num3 = num2 / num;
        }
        // Unlike DrawAtlasSprite, these UVs have no half-pixel inset.
        GUI.DrawTextureWithTexCoords(InterfaceRenderer.ToScreenRect(new Rect(rect.center.x - num2 / 2f, rect.center.y - num3 / 2f, num2, num3)), iconTexture, new Rect(value.x / 1262f, 1f - value.yMax / 1246f, value.width / 1262f, value.height / 1246f), alphaBlend: true);
        return true;
    }

    public static void DrawBackground(Rect rect, bool highlighted = false)
    {
        ButtonSkin.DrawFrame(InterfaceRenderer.ToScreenRect(rect));
    }

    public static void DrawCollapseArrow(Rect rect, bool pointUp)
    {
        if (TryDrawIcon(pointUp ? "chevron-up" : "collapse", rect))
        {
            return;
        }
        // In the fallback chevron, the apex is the centre of one edge and both lines run from it
        // to the corners of the opposite edge, so pointUp puts the apex on top.
        Vector2 vector = new Vector2(rect.x, pointUp ? rect.yMax : rect.y);
        Vector2 vector2 = new Vector2(rect.center.x, pointUp ? rect.y : rect.yMax);
        Vector2 vector3 = new Vector2(rect.xMax, vector.y);
        Vector2[] array = new Vector2[2] { vector, vector3 };
        foreach (Vector2 vector4 in array)
        {
            Rect screenRect = InterfaceRenderer.ToScreenRect(new Rect(vector2.x, vector2.y, 1f, 1f));
            Vector2 vector5 = vector4 - vector2;
            Matrix4x4 matrix = GUI.matrix;
            Color color = GUI.color;
            // Each line is the white texture stretched to the segment length at 2 units thick and
            // rotated about the apex by the segment angle in degrees. GUI.matrix and GUI.color are
            // restored after every line so one rotation does not carry into the next.
            GUIUtility.RotateAroundPivot(Mathf.Atan2(vector5.y, vector5.x) * 57.29578f, screenRect.position);
            GUI.color = TextColor;
            GUI.DrawTexture(new Rect(screenRect.x, screenRect.y, vector5.magnitude * InterfaceRenderer.GuiScale * GuiPainter.uiScale, 2f * InterfaceRenderer.GuiScale * GuiPainter.uiScale), Texture2D.whiteTexture);
            GUI.color = color;
            GUI.matrix = matrix;
        }
    }

    public static void DrawDimmedPanel(Rect rect)
    {
        Color color = GUI.color;
        // Alpha is scaled by 0.65 only for this frame draw, then the previous color comes back.
        GUI.color = new Color(color.r, color.g, color.b, color.a * 0.65f);
        DrawBackground(rect);
        GUI.color = color;
    }

    private static GUIStyle GetTooltipStyle()
    {
        // Copies the shared label style so word wrap and zero padding stay out of later labels.
        // The GetLabelStyle call still rewrites the shared style's size, color and alignment.
        return new GUIStyle(GetLabelStyle(13, false, new Color(0.09f, 0.12f, 0.15f), TextAnchor.MiddleCenter))
        {
            wordWrap = true,
            padding = new RectOffset(0, 0, 0, 0)
        };
    }

    public static float MeasureTextHeight(string text, float width)
    {
        float num = InterfaceRenderer.GuiScale * GuiPainter.uiScale;
        // Measures in screen pixels, converts back to layout units, then adds the 8-unit padding
        // on each side that DrawTooltipBubble uses. Example: width 200 at combined scale 2
        // measures against 368 pixels, and a 60-pixel result gives 30 + 16 = 46.
        return Mathf.Ceil(GetTooltipStyle().CalcHeight(new GUIContent(text ?? ""), (width - 16f) * num) / num) + 16f;
    }

    public static void DrawTooltipBubble(Rect rect, string text)
    {
        InterfaceRenderer.FillRoundedRect(rect, new Color(0.12f, 0.1f, 0.07f), 8f);
        // A dark rounded rect with a lighter one inset by 1.5 on top forms the bubble and its
        // outline.
        InterfaceRenderer.FillRoundedRect(new Rect(rect.x + 1.5f, rect.y + 1.5f, rect.width - 3f, rect.height - 3f), new Color(1f, 0.95f, 0.83f), 7f);
        // The tail is nine rows 1.1 high, starting 2 units above the bottom, with half-width
        // shrinking from 7.2 to 0.8 in steps of 0.8. Because it starts inside the bubble, it
        // covers the bottom outline where the tail joins.
        for (int i = 0; i < 9; i++)
        {
            float num = (9 - i) * 0.8f;
            InterfaceRenderer.FillRect(new Rect(rect.center.x - num, rect.yMax - 2f + i, num * 2f, 1.1f), new Color(0.12f, 0.1f, 0.07f));
            // The light fill goes in only while the half-width exceeds 1.5 (rows 0 to 7), so the
            // tip row stays dark.
            if (num > 1.5f)
            {
                InterfaceRenderer.FillRect(new Rect(rect.center.x - num + 1.5f, rect.yMax - 2f + i, num * 2f - 3f, 1.1f), new Color(1f, 0.95f, 0.83f));
            }
        }
        GUI.Label(InterfaceRenderer.ToScreenRect(new Rect(rect.x + 8f, rect.y + 8f, rect.width - 16f, rect.height - 16f)), text, GetTooltipStyle());
    }

    public static void DrawNineSlice(Rect dest, Rect source, float sourceBorder, float destBorder)
    {
        // Caps the destination border at half the shorter side so opposite borders do not overlap.
        destBorder = Mathf.Min(destBorder, Mathf.Min(dest.width, dest.height) / 2f);
        for (int i = 0; i < 3; i++)
        {
            for (int j = 0; j < 3; j++)
            {
                // j picks the column and i the row. Index 0 is the left or top border, 1 the
                // stretched middle and 2 the right or bottom border. The centre cell is skipped,
                // so the middle stays undrawn.
                if (j != 1 || i != 1)
                {
                    float x = source.x;
                    float num;
                    switch (j)
                    {
                        case 1:
                            num = sourceBorder;
                            break;
                        case 2:
                            num = source.width - sourceBorder;
                            break;
                        default:
                            num = 0f;
                            break;
                    }
                    float x2 = x + num;
                    float y = source.y;
                    float num2;
                    switch (i)
                    {
                        case 1:
                            num2 = sourceBorder;
                            break;
                        case 2:
                            num2 = source.height - sourceBorder;
                            break;
                        default:
                            num2 = 0f;
                            break;
                    }
                    // Example: source width 30 with border 10 gives column offsets 0, 10 and 20,
                    // each 10 wide. A 100-wide destination with border 12 gives offsets 0, 12 and
                    // 88 with widths 12, 76 and 12.
                    Rect sourcePart = new Rect(x2, y + num2, (j == 1) ? (source.width - 2f * sourceBorder) : sourceBorder, (i == 1) ? (source.height - 2f * sourceBorder) : sourceBorder);
                    float x3 = dest.x;
                    float num3;
                    switch (j)
                    {
                        case 1:
                            num3 = destBorder;
                            break;
                        case 2:
                            num3 = dest.width - destBorder;
                            break;
                        default:
                            num3 = 0f;
                            break;
                    }
                    float x4 = x3 + num3;
                    float y2 = dest.y;
                    float num4;
                    switch (i)
                    {
                        case 1:
                            num4 = destBorder;
                            break;
                        case 2:
                            num4 = dest.height - destBorder;
                            break;
                        default:
                            num4 = 0f;
                            break;
                    }
                    DrawAtlasSprite(new Rect(x4, y2 + num4, (j == 1) ? (dest.width - 2f * destBorder) : destBorder, (i == 1) ? (dest.height - 2f * destBorder) : destBorder), sourcePart);
                }
            }
        }
    }

    public static void DrawLabel(string text, Rect rect, int size = 14, bool bold = false, Color? color = null, TextAnchor anchor = TextAnchor.MiddleLeft)
    {
        text = GemTextNormalizer.ReplaceGemWithDiamond(text);
        int fontSize = size;
        bool isBold = bold;
        Color? textColor = color;
        // Configures the shared labelStyle that the next line draws with; a missing color falls
        // back to TextColor.
        GetLabelStyle(fontSize, isBold, textColor ?? TextColor, anchor);
        GUI.Label(InterfaceRenderer.ToScreenRect(rect), text ?? "", labelStyle);
    }

    public static GUIStyle GetLabelStyle(int size = 14, bool bold = false, Color? color = null, TextAnchor anchor = TextAnchor.MiddleLeft)
    {
        if (labelStyle == null)
        {
            labelStyle = new GUIStyle(GUIStyle.none);
        }
        labelStyle.font = GetFont(bold);
        // Font size follows the combined GUI scale with a floor of 9. Example: size 14 at GuiScale
        // 1.5 and uiScale 1 gives 21.
        labelStyle.fontSize = Mathf.Max(9, Mathf.RoundToInt(size * InterfaceRenderer.GuiScale * GuiPainter.uiScale));
        GUIStyleState normal = labelStyle.normal;
        Color? textColor = color;
        normal.textColor = textColor ?? TextColor;
        labelStyle.alignment = anchor;
        labelStyle.wordWrap = false;
        labelStyle.richText = false;
        labelStyle.clipping = TextClipping.Clip;
        return labelStyle;
    }

    public static void DrawButton(string name, Rect rect, bool hovered = false, float progress = 1f)
    {
        // CurrencyUi gets the first chance, and if it draws, the hover tint is never applied.
        if (CurrencyUi.DrawIcon(name, InterfaceRenderer.ToScreenRect(rect), hovered))
        {
            return;
        }
        Color color = GUI.color;
        if (hovered)
        {
            // The hover tint multiplies the current color and is restored on both exits below.
            GUI.color *= new Color(0.65f, 0.86f, 1f);
        }
        if (TryDrawIcon(name, rect))
        {
            GUI.color = color;
            return;
        }
        // Names found in iconRects, such as mail or coin, reach these cases only when the icon
        // sheet fails to load. Names listed in neither place draw nothing.
        switch (name)
        {
            case "profile-frame":
            case "invite-panel":
            case "currency-pill":
            case "input":
                DrawBackground(rect);
                break;
            case "primary":
                DrawBackground(rect, highlighted: true);
                break;
            case "progress-fill":
                // Width shrinks by the clamped progress, so 0.4 of 200 leaves 80; a zero width
                // skips the draw.
                rect.width *= Mathf.Clamp01(progress);
                if (rect.width > 0f)
                {
                    DrawAtlasSprite(rect, new Rect(1211f, 213f, 213f, 7f));
                }
                break;
            case "mail":
                DrawAtlasSprite(rect, new Rect(1383f, 26f, 62f, 58f));
                break;
            case "menu":
                DrawAtlasSprite(rect, new Rect(1454f, 26f, 61f, 58f));
                break;
            case "zoom-toggle":
                DrawAtlasSprite(rect, new Rect(1523f, 26f, 62f, 58f));
                break;
            case "settings":
                DrawAtlasSprite(rect, new Rect(1592f, 26f, 61f, 58f));
                break;
            case "left":
                DrawAtlasSprite(rect, new Rect(41f, 746f, 91f, 89f));
                break;
            case "right":
                DrawAtlasSprite(rect, new Rect(213f, 746f, 91f, 89f));
                break;
            case "up":
                DrawAtlasSprite(rect, new Rect(129f, 667f, 89f, 87f));
                break;
            case "down":
                DrawAtlasSprite(rect, new Rect(129f, 826f, 89f, 87f));
                break;
            case "swords":
                DrawAtlasSprite(rect, new Rect(167f, 114f, 28f, 29f));
                break;
            case "bell-off":
                DrawAtlasSprite(rect, new Rect(1522f, 136f, 68f, 60f));
                break;
            case "close":
                DrawLabel("×", rect, 24, bold: false, null, TextAnchor.MiddleCenter);
                break;
            case "accept":
                DrawBackground(rect, highlighted: true);
                DrawLabel("Vào", rect, 15, bold: true, null, TextAnchor.MiddleCenter);
                break;
            case "coin":
                DrawAtlasSprite(rect, new Rect(1058f, 34f, 42f, 43f));
                break;
            case "gem":
                DrawAtlasSprite(rect, new Rect(1253f, 33f, 35f, 44f));
                break;
            case "chat":
                DrawAtlasSprite(rect, new Rect(423f, 677f, 32f, 27f));
                break;
            case "collapse":
                DrawCollapseArrow(rect, false);
                break;
            case "zoom-minus":
                DrawBackground(rect);
                DrawLabel("−", rect, 19, bold: true, null, TextAnchor.MiddleCenter);
                break;
            case "zoom-plus":
                DrawBackground(rect);
                DrawLabel("+", rect, 19, bold: true, null, TextAnchor.MiddleCenter);
                break;
            case "zoom-knob":
                DrawBackground(rect, highlighted: true);
                break;
            case "portrait-default":
                if (portraitTexture == null)
                {
                    portraitTexture = AssetLoader.Load<Texture2D>("res/gui/lobby-hud/portrait-default");
                }
                if (!(portraitTexture == null))
                {
                    GUI.DrawTexture(InterfaceRenderer.ToScreenRect(rect), portraitTexture, ScaleMode.ScaleToFit, alphaBlend: true);
                }
                break;
            case "interact-circle":
                if (interactCircleTexture == null)
                {
                    interactCircleTexture = AssetLoader.Load<Texture2D>("res/gui/lobby-hud/interact-circle");
                }
                if (!(interactCircleTexture == null))
                {
                    GUI.DrawTexture(InterfaceRenderer.ToScreenRect(rect), interactCircleTexture, ScaleMode.ScaleToFit, alphaBlend: true);
                }
                break;
        }
        GUI.color = color;
    }

    static LobbyHud()
    {
        // Regions are pixel rectangles in the 1262 by 1246 icon sheet with a top-left origin,
        // which TryDrawIcon flips into UV space.
        iconRects = new Dictionary<string, Rect>
        {
            { "mail", new Rect(35f, 44f, 260f, 256f) },
            { "menu", new Rect(345f, 44f, 260f, 256f) },
            { "zoom-toggle", new Rect(656f, 44f, 259f, 256f) },
            { "settings", new Rect(966f, 44f, 260f, 256f) },
            { "left", new Rect(35f, 344f, 261f, 255f) },
            { "right", new Rect(343f, 344f, 264f, 255f) },
            { "up", new Rect(654f, 344f, 263f, 255f) },
            { "down", new Rect(964f, 344f, 264f, 255f) },
            { "coin", new Rect(34f, 654f, 252f, 255f) },
            { "gem", new Rect(377f, 651f, 203f, 261f) },
            { "chat", new Rect(655f, 683f, 254f, 205f) },
            { "swords", new Rect(972f, 665f, 247f, 232f) },
            { "bell-off", new Rect(31f, 943f, 268f, 263f) },
            { "collapse", new Rect(362f, 1010f, 221f, 136f) },
            { "chevron-up", new Rect(671f, 1005f, 219f, 136f) }
        };
    }
}
