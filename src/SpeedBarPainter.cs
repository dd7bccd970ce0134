/*
 * Draws a value bar with Unity IMGUI: an optional uppercase label with an icon above a point, a
 * bar split into segments of 1000 units whose palette depends on the fill ratio, and the number
 * below it. Screen positions come from the GuiPainter offset times uiScale. One shared label style
 * is created on first use and has its text color and size rewritten on each call, and GUI.color is
 * restored in a finally block.
 */
using UnityEngine;

internal static class SpeedBarPainter
{
    /// <summary>
    /// Fill color used when the bar is at least half full.
    /// </summary>
    private static readonly Color BarColor = new Color(0.09f, 0.7f, 0.62f);

    private const int SegmentValue = 1000;

    private const int BarWidth = 29;

    /// <summary>
    /// Shared by the label and the value text, so every draw sets its color and size before using
    /// it.
    /// </summary>
    private static GUIStyle labelStyle = null;

    /// <summary>
    /// Empty or negative rectangles are skipped. Otherwise the white texture is stretched and
    /// tinted with the color, with an optional corner radius.
    /// </summary>
    private static void FillRect(Rect rect, Color color, float radius = 0f)
    {
        if (rect.width <= 0f || rect.height <= 0f)
        {
            return;
        }

        GUI.DrawTexture(rect, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, color, 0f, radius);
    }

    /// <summary>
    /// The point (x, y) is the horizontal center of the bar. The label sits labelOffset units above
    /// it, and isFriendly picks one of two label colors.
    /// </summary>
    internal static void DrawSpeedBar(GuiPainter painter, int x, int y, int labelOffset, string label, int value, int maxValue, int iconId, bool isFriendly)
    {
        float scale = GuiPainter.uiScale;
        float centerX = (float) (x + painter.GetOffsetX()) * scale;
        float centerY = (float) (y + painter.GetOffsetY()) * scale;

        if (labelStyle == null)
        {
            labelStyle = new GUIStyle
            {
                font = FontManager.GetUiFont(true),
                fontStyle = FontStyle.Bold,
                alignment = TextAnchor.MiddleCenter,
                clipping = TextClipping.Clip,
                wordWrap = false,
                padding = new RectOffset()
            };
        }

        Color previousColor = GUI.color;
        GUI.color = Color.white;
        try
        {
            labelStyle.normal.textColor = isFriendly ? new Color(0.25f, 1f, 0.25f) : new Color(1f, 0.25f, 0.25f);
            // Font size is 9 units, rounded and at least 8; at scale 2 it is 18.
            labelStyle.fontSize = Mathf.Max(8, Mathf.RoundToInt(9f * scale));

            if (!string.IsNullOrWhiteSpace(label))
            {
                GUIContent content = new GUIContent(label.ToUpperInvariant());
                float iconSpace = iconId >= 0 ? 13f * scale : 0f;
                // An icon reserves 13 units. The label width is text plus icon plus 12 units,
                // capped at 190 units.
                float labelWidth = Mathf.Min(190f * scale, labelStyle.CalcSize(content).x + iconSpace + 12f * scale);

                Rect labelRect = new Rect(centerX - labelWidth / 2f, centerY - (float) labelOffset * scale, labelWidth, 14f * scale);
                if (iconId >= 0)
                {
                    SpriteCache.DrawSpriteFrame(iconId, new Rect(labelRect.x + 2f * scale, labelRect.y + scale, 11f * scale, 11f * scale));
                }

                DrawOutlinedLabel(new Rect(labelRect.x + iconSpace + 4f * scale, labelRect.y, labelRect.width - iconSpace - 8f * scale, labelRect.height), content);
            }

            labelStyle.normal.textColor = new Color(1f, 0.96f, 0.87f);
            // Capacity is at least 1 and never below the value. The segment count is the ceiling
            // of capacity / 1000, done in long so the + 999 cannot overflow; capacity 2500 gives 3
            // segments.
            int capacity = Mathf.Max(1, Mathf.Max(value, maxValue));
            int segmentCount = (int) (((long) capacity + 1000L - 1L) / 1000L);
            GUIContent valueContent = new GUIContent(value.ToString());

            float valueWidth = labelStyle.CalcSize(valueContent).x + 6f * scale;
            float barWidth = 29f * scale;
            float frameWidth = barWidth + 6f * scale;
            Rect frameRect = new Rect(centerX - frameWidth / 2f, centerY + 3f * scale, frameWidth, 12f * scale);
            Rect barRect = new Rect(frameRect.x + 3f * scale, frameRect.y + 4f * scale, barWidth, 4f * scale);

            FillRect(new Rect(barRect.x - scale, barRect.y - scale, barRect.width + 2f * scale, barRect.height + 2f * scale), new Color(0.025f, 0.07f, 0.075f), scale);
            FillRect(barRect, new Color(0.035f, 0.19f, 0.18f));

            // A negative value clamps to no fill. At scale 1 with capacity 2500, each segment is
            // 29 * 1000 / 2500 = 11.6 pixels wide.
            float fillRatio = Mathf.Clamp01((float) value / (float) capacity);
            float fillWidth = barRect.width * fillRatio;
            float segmentWidth = barRect.width * 1000f / (float) capacity;
            // Segments are drawn separately only when one still spans at least a pixel after map
            // zoom; otherwise one solid fill is used. Every segment after the first starts with a
            // gap of the smaller of scale and 24% of the segment width.
            if (fillWidth > 0f && segmentWidth * MapZoom.EffectiveScale >= 1f)
            {
                for (int j = 0; j < segmentCount; j++)
                {
                    float segmentStart = (float) j * segmentWidth;
                    if (segmentStart >= fillWidth)
                    {
                        break;
                    }

                    float gap = (j == 0) ? 0f : Mathf.Min(scale, segmentWidth * 0.24f);
                    float segmentEnd = Mathf.Min(fillWidth, Mathf.Min(barRect.width, segmentStart + segmentWidth));
                    if (segmentEnd > segmentStart + gap)
                    {
                        DrawBarSegment(new Rect(barRect.x + segmentStart + gap, barRect.y, segmentEnd - segmentStart - gap, barRect.height), scale, fillRatio);
                    }
                }
            }
            else if (fillWidth > 0f)
            {
                DrawBarSegment(new Rect(barRect.x, barRect.y, fillWidth, barRect.height), scale, fillRatio);
            }

            // Dividers are drawn at every segment boundary, across the empty part of the bar too.
            if (segmentWidth * MapZoom.EffectiveScale >= 1f)
            {
                for (int k = 1; k < segmentCount; k++)
                {
                    FillRect(new Rect(barRect.x + (float) k * segmentWidth, barRect.y, Mathf.Min(scale, segmentWidth * 0.24f), barRect.height), new Color(0.025f, 0.07f, 0.075f));
                }
            }

            DrawOutlinedLabel(new Rect(centerX - valueWidth / 2f, frameRect.yMax + scale, valueWidth, 11f * scale), valueContent);
        }
        finally
        {
            GUI.color = previousColor;
        }
    }

    /// <summary>
    /// Draws the text eight times in black, offset by 1 / EffectiveScale (at most 20) so the
    /// outline stays near one pixel under zoom, keeping the original alpha. It then restores the
    /// style color and draws the text on top.
    /// </summary>
    private static void DrawOutlinedLabel(Rect rect, GUIContent content)
    {
        Color textColor = labelStyle.normal.textColor;
        float outline = 1f / Mathf.Max(0.05f, MapZoom.EffectiveScale);
        labelStyle.normal.textColor = new Color(0f, 0f, 0f, textColor.a);
        for (int i = -1; i <= 1; i++)
        {
            for (int j = -1; j <= 1; j++)
            {
                if (i != 0 || j != 0)
                {
                    GUI.Label(new Rect(rect.x + (float) i * outline, rect.y + (float) j * outline, rect.width, rect.height), content, labelStyle);
                }
            }
        }

        labelStyle.normal.textColor = textColor;
        GUI.Label(rect, content, labelStyle);
    }

    /// <summary>
    /// A fill ratio below 0.15 picks the first palette and below 0.5 the second; otherwise BarColor
    /// is used. The edge value sets the thickness of the highlight strip at the top and the shadow
    /// strip at the bottom.
    /// </summary>
    private static void DrawBarSegment(Rect rect, float edge, float fillRatio)
    {
        Color color = BarColor;
        Color highlight = new Color(0.53f, 1f, 0.88f);
        Color shadow = new Color(0.03f, 0.37f, 0.34f);
        if (fillRatio < 0.15f)
        {
            color = new Color(0.86f, 0.16f, 0.16f);
            highlight = new Color(1f, 0.55f, 0.48f);
            shadow = new Color(0.53f, 0.07f, 0.09f);
        }
        else if (fillRatio < 0.5f)
        {
            color = new Color(0.92f, 0.7f, 0.16f);
            highlight = new Color(1f, 0.92f, 0.52f);
            shadow = new Color(0.58f, 0.38f, 0.07f);
        }

        FillRect(rect, color);
        FillRect(new Rect(rect.x, rect.y, rect.width, edge), highlight);
        FillRect(new Rect(rect.x, rect.yMax - edge, rect.width, edge), shadow);
    }
}
