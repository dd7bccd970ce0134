/*
 * Draws a small icon inside the largest square centred in the area: an outlined rounded arch over
 * a filled body, a shaded inset and a dark dot-and-bar mark. Every offset and size is a fraction
 * of that square's side, so a 100×60 area gives a 60-unit square starting 30 left of centre.
 */
using UnityEngine;

internal static class IconPainter
{
    private static readonly Color PrimaryColor = new Color(0.96f, 0.80f, 0.50f);
    private static readonly Color ShadeColor = new Color(0.78f, 0.57f, 0.28f);
    private static readonly Color DotColor = new Color(0.13f, 0.09f, 0.055f);

    internal static void DrawIcon(Rect area)
    {
        float size = Mathf.Min(area.width, area.height);
        float left = area.center.x - size * 0.5f;
        float top = area.center.y - size * 0.5f;
        // A non-zero border width makes Unity draw only a rounded outline, giving the hollow arch;
        // FillRounded passes 0 and gets filled shapes.
        GUI.DrawTexture(new Rect(left + size * 0.27f, top + size * 0.09f, size * 0.46f, size * 0.53f), Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, PrimaryColor, size * 0.07f, size * 0.19f);
        FillRounded(new Rect(left + size * 0.16f, top + size * 0.42f, size * 0.68f, size * 0.48f), PrimaryColor, size * 0.09f);
        FillRounded(new Rect(left + size * 0.21f, top + size * 0.47f, size * 0.58f, size * 0.38f), ShadeColor, size * 0.06f);
        FillRounded(new Rect(left + size * 0.44f, top + size * 0.53f, size * 0.12f, size * 0.12f), DotColor, size * 0.06f);
        FillRounded(new Rect(left + size * 0.475f, top + size * 0.61f, size * 0.05f, size * 0.13f), DotColor, size * 0.025f);
    }

    private static void FillRounded(Rect area, Color color, float radius)
    {
        GUI.DrawTexture(area, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, color, 0f, radius);
    }
}
