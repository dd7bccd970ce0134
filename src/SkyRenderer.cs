/*
 * Draws an animated sky inside a rectangle with immediate-mode GUI calls: a background image, a
 * pulsing sun flare, drifting clouds and fading wind streaks. Draw first makes sure the textures
 * exist, then clips to the rectangle and stacks each layer through DrawLayer, which applies an
 * alpha tint. All motion is derived from Time.realtimeSinceStartup, so only the cached textures
 * persist between calls.
 */
using UnityEngine;

public static class SkyRenderer {
    static Texture2D skyTexture;

    static Texture2D cloudTexture;

    static Texture2D windTexture;

    static Texture2D sunFlareTexture;

    /// <summary>
    /// Wraps into [0, 1) with a speed and start offset per index. For index 2 at time 10: 10 ×
    /// 0.184 + 0.474 = 2.314, giving 0.314.
    /// </summary>
    public static float CloudPhase(float time, int index) {
        return Mathf.Repeat(time * (0.16f + index * 0.012f) + index * 0.237f, 1);
    }

    /// <summary>
    /// The negative half of the sine is clipped to 0 and the rest is raised to the 8th power,
    /// giving short peaks up to 1 between flat zeros.
    /// </summary>
    public static float Pulse(float time) {
        return Mathf.Pow(Mathf.Max(0, Mathf.Sin(time * 1.14f)), 8);
    }

    static Texture2D CreateTexture(int width, int height, Color[] pixels, string name) {
        Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        texture.name = name;
        texture.hideFlags = UnityEngine.HideFlags.HideAndDontSave;
        texture.wrapMode = TextureWrapMode.Clamp;
        texture.filterMode = FilterMode.Bilinear;
        texture.SetPixels(pixels);
        // Uploads the pixels without a mipmap update and discards the CPU-side copy.
        texture.Apply(false, true);
        return texture;
    }

    static void EnsureTextures() {
        if (skyTexture == null) {
            skyTexture = UiTextures.LoadTexture("res/gui/equipment/sky-background");
        }
        if (cloudTexture == null) {
            cloudTexture = UiTextures.LoadTexture("res/gui/equipment/cloud-pixel");
        }
        if (windTexture == null) {
            windTexture = UiTextures.LoadTexture("res/gui/equipment/wind-pixel");
        }
        // Only the flare is generated here; the three loaded textures are retried on every call
        // while they are still null.
        if (sunFlareTexture != null) {
            return;
        }
        Color[] pixels = new Color[128 * 128];
        for (int row = 0; row < 128; row++) {
            for (int col = 0; col < 128; col++) {
                float x = (col - 63.5f) / 63.5f;
                float y = (row - 63.5f) / 63.5f;
                float distance = Mathf.Sqrt(x * x + y * y);
                // A soft radial glow plus two thin rays crossed along the axes. The final alpha
                // factor cuts everything off at distance 1 and beyond.
                float glow = Mathf.Exp(-distance * distance * 5) * Mathf.Clamp01((1 - distance) * 5);
                float rays = (Mathf.Exp(-Mathf.Abs(x) * 62f) * Mathf.Exp(-Mathf.Abs(y) * 2.8f) + Mathf.Exp(-Mathf.Abs(y) * 62f) * Mathf.Exp(-Mathf.Abs(x) * 2.8f)) * 0.65f;
                pixels[row * 128 + col] = new Color(1, 1, 0.72f, Mathf.Clamp01(glow * 0.65f + rays) * Mathf.Clamp01((1 - distance) * 10));
            }
        }
        sunFlareTexture = CreateTexture(128, 128, pixels, "Equipment sun flare");
    }

    static void DrawLayer(Texture2D texture, Rect rect, float alpha) {
        if (texture == null) {
            return;
        }
        Color previousColor = GUI.color;
        GUI.color = new Color(1, 1, 1, alpha);
        GUI.DrawTexture(InterfaceRenderer.ToScreenRect(rect), texture, ScaleMode.ScaleToFit, true);
        GUI.color = previousColor;
    }

    public static void Draw(Rect rect) {
        EnsureTextures();
        ItemRenderer.BeginClipRect(rect);
        Color previousColor = GUI.color;
        try {
            if (skyTexture != null) {
                DrawLayer(skyTexture, rect, 1);
            }
            float time = Time.realtimeSinceStartup;
            Vector2 sunCenter = new Vector2(rect.x + rect.width * 0.16f, rect.y + rect.height * 0.098f);
            float pulse = Pulse(time);
            // As pulse goes from 0 to 1, the sun radius runs from 43 to 65 and its alpha from 0.24
            // to 0.86.
            float sunRadius = 43 + 22 * pulse;
            DrawLayer(sunFlareTexture, new Rect(sunCenter.x - sunRadius, sunCenter.y - sunRadius, sunRadius * 2, sunRadius * 2), 0.24f + pulse * 0.62f);
            int cloudCount = BackgroundRenderer.IsDisabled ? 4 : 8;
            for (int i = 0; i < cloudCount; i++) {
                float cloudWidth = rect.width * (0.44f + i % 3 * 0.1f);
                float cloudHeight = cloudWidth * 0.42f;
                // As the phase goes from 0 to 1, x runs from one cloud width left of the rect to
                // its right edge, so each cloud enters and leaves fully out of view.
                float x = rect.x - cloudWidth + (rect.width + cloudWidth) * CloudPhase(time, i);
                // Four row bands at 20, 37.5, 55 and 72.5 percent of the height, each with a
                // 5-pixel bob.
                float y = rect.y + rect.height * (0.2f + i % 4 * 0.175f) + Mathf.Sin(time * 0.8f + i) * 5;
                DrawLayer(cloudTexture, new Rect(x, y, cloudWidth, cloudHeight), 0.36f + i % 3 * 0.06f);
            }
            int windCount = BackgroundRenderer.IsDisabled ? 1 : 3;
            for (int i = 0; i < windCount; i++) {
                float progress = Mathf.Repeat(time * 0.16f + i * 0.33f, 1);
                float windWidth = rect.width * 0.6f;
                float x = rect.x - windWidth * 0.5f + progress * (rect.width + windWidth * 0.5f);
                float y = rect.y + rect.height * (0.3f + i * 0.22f) + Mathf.Sin(time * 1.2f + i) * 7;
                // Alpha follows sin(progress × π): 0 at both ends of a pass and 0.27 in the
                // middle.
                DrawLayer(windTexture, new Rect(x, y, windWidth, windWidth * 0.375f), Mathf.Sin(progress * Mathf.PI) * 0.27f);
            }
        } finally {
            GUI.color = previousColor;
            ItemRenderer.EndClipRect();
        }
    }
}
