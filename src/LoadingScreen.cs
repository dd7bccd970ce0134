/*
 * Draws the loading screen and the studio intro with Unity's immediate-mode GUI, so these methods
 * belong in an OnGUI pass. The background, studio and spinner textures are loaded on first use and
 * kept in static fields. Draw resets the painter to full screen, then lays out a background, a
 * logo, a spinning boomerang, a shadowed "Loading" label with animated dots and an optional tip,
 * all scaled from a 960 by 540 reference. DrawIntro fades the studio logo in and out over a
 * scenery image as its time argument grows.
 */
using UnityEngine;

public static class LoadingScreen
{
    public static readonly Vector2 CenterPivot = new Vector2(0.5f, 0.5f);

    private static Texture2D backgroundTexture;

    private static Texture2D studioTexture;

    private static Texture2D spinnerTexture;

    private static GUIStyle labelStyle;

    /// <summary>
    /// A square of side size, centred on center.
    /// </summary>
    public static Rect CenteredRect(Vector2 center, float size)
    {
        return new Rect(center.x - size * 0.5f, center.y - size * 0.5f, size, size);
    }

    /// <summary>
    /// Each texture is loaded only while its field is still null, so a load that returned null is
    /// tried again on the next call.
    /// </summary>
    private static void EnsureTextures()
    {
        if (backgroundTexture == null)
        {
            backgroundTexture = AssetLoader.Load<Texture2D>("res/gui/loading/background");
        }

        if (studioTexture == null)
        {
            studioTexture = AssetLoader.Load<Texture2D>("res/gui/loading/studio");
        }

        if (spinnerTexture == null)
        {
            spinnerTexture = AssetLoader.Load<Texture2D>("res/gui/loading/boomerang");
        }
    }

    public static void DrawSpinner(Vector2 center, float size)
    {
        // The spinner is drawn at 70 percent of the requested size.
        size *= 0.7f;
        EnsureTextures();
        // RotateAroundPivot changes GUI.matrix, so the matrix and colour are saved here and
        // restored in finally; without that, everything drawn afterwards would stay rotated.
        Matrix4x4 matrix = GUI.matrix;
        Color color = GUI.color;
        try
        {
            GUI.color = Color.white;
            // Turns 1200 degrees a second; Repeat keeps the angle between 0 and 360.
            GUIUtility.RotateAroundPivot(Mathf.Repeat(Time.realtimeSinceStartup * 1200f, 360f), center);
            if (spinnerTexture != null)
            {
                GUI.DrawTexture(CenteredRect(center, size), spinnerTexture, ScaleMode.ScaleToFit, true);
            }
        }
        finally
        {
            GUI.matrix = matrix;
            GUI.color = color;
        }
    }

    public static void Draw(GuiPainter painter)
    {
        EnsureTextures();
        painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
        painter.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
        float width = (float)GameMain.ScreenWidth * GuiPainter.uiScale;
        float height = (float)GameMain.ScreenHeight * GuiPainter.uiScale;
        // Scale that fits the 960 by 540 reference: a 1920 by 1080 screen gives 2, and a 1280 by
        // 1080 screen gives 1.33 because its width is the limit.
        float scale = Mathf.Min(width / 960f, height / 540f);
        Color color = GUI.color;
        try
        {
            GUI.color = Color.white;
            if (backgroundTexture != null)
            {
                GUI.DrawTexture(new Rect(0f, 0f, width, height), backgroundTexture, ScaleMode.ScaleAndCrop);
            }

            GUI.DrawTexture(new Rect(width / 2f - 160f * scale, height * 0.6f - 300f * scale, 320f * scale, 180f * scale), AssetLoader.Load<Texture2D>("res/gui/artillery/logo"), ScaleMode.ScaleToFit, true);
            DrawSpinner(new Vector2(width / 2f, height * 0.5f), 92f * scale);
            if (labelStyle == null)
            {
                labelStyle = new GUIStyle(GUI.skin.label);
            }

            // Every property is set again on each call, because the tip branch below changes the
            // alignment and font size of this same shared style.
            labelStyle.font = FontManager.GetUiFont(false);
            labelStyle.fontStyle = FontStyle.Bold;
            labelStyle.fontSize = Mathf.Max(16, Mathf.RoundToInt(29f * scale));
            labelStyle.alignment = TextAnchor.MiddleCenter;
            labelStyle.padding = new RectOffset();
            Rect labelRect = new Rect(width / 2f - 180f * scale, height * 0.835f, 360f * scale, 92f * scale);
            labelStyle.normal.textColor = new Color(0.23f, 0.08f, 0.015f);
            // A dark copy, offset by two scaled pixels, is drawn first as a shadow under the light
            // label.
            GUI.Label(new Rect(labelRect.x + 2f * scale, labelRect.y + 2f * scale, labelRect.width, labelRect.height), "Loading", labelStyle);
            labelStyle.normal.textColor = new Color(1f, 0.95f, 0.83f);
            GUI.Label(labelRect, "Loading", labelStyle);
            float textWidth = labelStyle.CalcSize(new GUIContent("Loading")).x;
            labelStyle.alignment = TextAnchor.MiddleLeft;
            // One to three dots, changing every 0.4 seconds: at 1.0 seconds, floor(2.5) is 2, and
            // 2 mod 3 plus 1 gives three dots. They start just right of the centred word, placed
            // using its measured width.
            GUI.Label(new Rect(width / 2f + textWidth / 2f, labelRect.y, 80f * scale, labelRect.height), new string('.', Mathf.FloorToInt(Time.realtimeSinceStartup / 0.4f) % 3 + 1), labelStyle);
            if (TipScreen.CurrentTipText != null)
            {
                // The tip picked for this pause, one line a row, above "Loading".
                labelStyle.alignment = TextAnchor.LowerCenter;
                labelStyle.fontSize = Mathf.Max(12, Mathf.RoundToInt(18f * scale));
                GUI.Label(new Rect(0f, labelRect.y - 90f * scale, width, 90f * scale), string.Join("\n", TipScreen.CurrentTipText), labelStyle);
            }
        }
        finally
        {
            GUI.color = color;
        }
    }

    public static void DrawIntro(GuiPainter graphics, float t)
    {
        // Only the studio texture is needed here, so only it is loaded.
        if (studioTexture == null)
        {
            studioTexture = AssetLoader.Load<Texture2D>("res/gui/loading/studio");
        }

        graphics.AddOffset(-graphics.GetOffsetX(), -graphics.GetOffsetY());
        graphics.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
        InterfaceRenderer.UpdateScale(1f);
        // The fill rect is the whole screen in GUI units: its origin is the negated GUI offset and
        // its size is the screen size, both divided by the GUI scale.
        InterfaceRenderer.FillRect(new Rect((0f - InterfaceRenderer.GuiOffsetX) / InterfaceRenderer.GuiScale, (0f - InterfaceRenderer.GuiOffsetY) / InterfaceRenderer.GuiScale, (float)GameMain.ScreenWidth / InterfaceRenderer.GuiScale, (float)GameMain.ScreenHeight / InterfaceRenderer.GuiScale), new Color(0.008f, 0.018f, 0.035f));
        GUI.DrawTexture(new Rect(0f, 0f, (float)GameMain.ScreenWidth * GuiPainter.uiScale, (float)GameMain.ScreenHeight * GuiPainter.uiScale), AssetLoader.Load<Texture2D>("res/gui/loading/intro-scenery"), ScaleMode.ScaleAndCrop, true);
        Color color = GUI.color;
        try
        {
            // Fades in over the first 0.7 seconds and out between 2.1 and 2.75 seconds; alpha is
            // 0.5 at t = 0.35 and 0 from 2.75 on.
            float alpha = Mathf.SmoothStep(0f, 1f, t / 0.7f) * (1f - Mathf.SmoothStep(0f, 1f, (t - 2.1f) / 0.65f));
            GUI.color = new Color(1f, 1f, 1f, alpha);
            float progress = Mathf.Clamp01(t / 2.75f);
            // Widens from 660 to 684 with an ease-out cubic; at half progress the width is 660 +
            // 0.875 × 24 = 681.
            float logoWidth = 660f + (1f - (1f - progress) * (1f - progress) * (1f - progress)) * 24f;
            if (studioTexture != null)
            {
                // The rect lies in the 960-wide reference space, centred on x 480, and is then
                // mapped to screen space.
                GUI.DrawTexture(InterfaceRenderer.ToScreenRect(new Rect(480f - logoWidth / 2f, 125f, logoWidth, 330f)), studioTexture, ScaleMode.ScaleToFit, true);
            }
        }
        finally
        {
            GUI.color = color;
        }
    }
}
