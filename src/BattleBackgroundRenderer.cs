/*
 * Draws the full-screen battle background, preferring the dusk city asset with two drifting fog
 * layers and otherwise a PNG from the stream path. Loading happens once, on the first draw.
 * DrawBackground returns false when neither source exists, so callers can fall back to something
 * else. It saves the GUI matrix and color and restores them afterwards.
 */
using System;
using UnityEngine;

public static class BattleBackgroundRenderer
{
    private static Texture2D backgroundTexture;
    private static Texture2D fogTexture;
    /// <summary>
    /// Fog is loaded only with the dusk background, so the fallback image is drawn without fog.
    /// </summary>
    private static bool loadAttempted, isDuskLoaded;

    internal static bool IsDuskLoaded { get => isDuskLoaded; private set => isDuskLoaded = value; }

    internal static void EnsureBackgroundLoaded()
    {
        if (loadAttempted) return;
        loadAttempted = true;
        backgroundTexture = AssetLoader.Load<Texture2D>("res/gui/battle-city-dusk");
        IsDuskLoaded = backgroundTexture != null;
        if (IsDuskLoaded) fogTexture = AssetLoader.Load<Texture2D>("res/gui/x2/fog1");
        else backgroundTexture = LoadFallbackBackground();
    }

    private static Texture2D LoadFallbackBackground()
    {
        string a = RemoteContent.GetStreamPath("battle-background.png");
        if (!System.IO.File.Exists(a)) return null;
        var t = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        // The final true makes the texture non-readable once it has been uploaded; on failure the
        // object is destroyed and null is returned.
        if (!ImageConversion.LoadImage(t, System.IO.File.ReadAllBytes(a), true)) { UnityEngine.Object.Destroy(t); return null; }
        t.filterMode = FilterMode.Bilinear;
        t.wrapMode = TextureWrapMode.Clamp;
        return t;
    }

    /// <summary>Рисует задний план боя на весь экран; возвращает false, если фона нет.</summary>
    public static bool DrawBackground()
    {
        EnsureBackgroundLoaded();
        if (backgroundTexture == null) return false;
        var oldMatrix = GUI.matrix;
        var oldColor = GUI.color;
        try
        {
            // An identity matrix makes the rect cover the real screen pixels, whatever GUI scaling
            // is active.
            GUI.matrix = Matrix4x4.identity;
            GUI.color = Color.white;
            var rect = new Rect(0f, 0f, Screen.width, Screen.height);
            // ScaleAndCrop fills the screen without stretching and crops whatever overflows.
            GUI.DrawTexture(rect, backgroundTexture, ScaleMode.ScaleAndCrop, false);
            if (fogTexture != null && !BackgroundRenderer.IsDisabled)
            {
                float phase = Time.unscaledTime;
                DrawFogLayer(rect, phase * 0.028f, 0.46f, 0.74f, 0.22f, new Color(0.65f, 0.75f, 0.85f, 0.26f));
                DrawFogLayer(rect, phase * 0.05f + 0.5f, 0.39f, 0.83f, 0.24f, new Color(0.57f, 0.69f, 0.82f, 0.34f));
            }
        }
        finally
        {
            GUI.matrix = oldMatrix;
            GUI.color = oldColor;
        }
        return true;
    }

    private static void DrawFogLayer(Rect rect, float phase, float duration,
                                float y, float elementHeight, Color color)
    {
        // Duration acts as the spacing between fog sprites as a fraction of screen width; for a
        // 1920-pixel screen, 0.46 gives 883-pixel spacing and 1634-pixel sprites, so neighbours
        // overlap.
        float width = rect.width * duration;
        if (width <= 0f) return;
        float spriteWidth = width * 1.85f;
        float shift = Mathf.Repeat(phase, 1f) * width;
        GUI.color = color;
        // Starting one spacing left of the shift keeps the row covering the screen as the shift
        // wraps from width back to zero.
        for (float x = rect.x + shift - width; x < rect.xMax + width; x += width)
            GUI.DrawTexture(new Rect(x - spriteWidth * 0.5f,
                rect.y + rect.height * y, spriteWidth,
                rect.height * elementHeight), fogTexture, ScaleMode.StretchToFill, true);
    }
}
