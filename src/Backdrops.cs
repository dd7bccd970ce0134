/*
 * Builds a few soft white alpha textures in code, optionally loads one image from disk, and draws
 * animated overlays with Unity's immediate-mode GUI inside a given rectangle, chosen by an integer
 * layer from 0 to 5. DrawBackdrop is the per-frame entry point. It creates the shape textures
 * lazily, draws the shared streaks, hands layers 0 to 3 to DrawLayerEffects, and then runs its own
 * per-layer loops. Every motion comes from Time.unscaledTime through WrapPhase, and sizes scale
 * with the area width relative to 1024 pixels. The textures live in static fields, are built once
 * and then reused, and Setup can build them before the first draw. All drawing uses GUI calls, so
 * it belongs in an OnGUI pass.
 */
using System;
using System.IO;
using UnityEngine;

public static class Backdrops
{
    /// <summary>
    /// EnsureTextures checks only this field, so it stands as the "already built" flag for all
    /// three shape textures.
    /// </summary>
    private static Texture2D glowTexture;
    private static Texture2D leafTexture;
    private static Texture2D smokeTexture;
    public const float ScaleFactor = 4f;
    private static Texture2D beamTexture;
    private static Texture2D airshipTexture;
    /// <summary>
    /// Normalized rectangle around the airship pixels whose alpha is above 64. It is used as
    /// texture coordinates to crop away the transparent margins.
    /// </summary>
    private static Rect airshipUv;
    /// <summary>
    /// This is set before the file check, so a missing file is looked up only once per run.
    /// </summary>
    private static bool airshipLoaded;

    /// <summary>
    /// Shape 0 is a radial glow, 1 is a wide ellipse and 2 is a three-lobed puff; any other value
    /// leaves every pixel transparent. Pixels are white so that GUI.color alone sets the tint.
    /// Pixel centres map to -1..1, so x=0 gives 0.5/64*2-1 ≈ -0.984.
    /// </summary>
    private static Texture2D CreateTexture(int shape)
    {
        int size = 64;
        Texture2D texture = new Texture2D(size, size, TextureFormat.RGBA32, true);
        Color[] pixels = new Color[size * size];
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                float u = (x + 0.5f) / (float)size * 2f - 1f;
                float v = (y + 0.5f) / (float)size * 2f - 1f;
                float alpha = 0f;
                if (shape == 0)
                {
                    // A Gaussian falloff times an edge fade. The fade is 1 while max(|u|,|v|) ≤
                    // 0.875 and drops to 0 at the border, so clamped sampling shows no square
                    // edge. At the centre both factors are 1.
                    alpha = Mathf.Exp(-(u * u + v * v) * 5f) * Mathf.Clamp01((1f - Mathf.Max(Mathf.Abs(u), Mathf.Abs(v))) * 8f);
                }
                if (shape == 1)
                {
                    // Along v=0 alpha stays 1 while u² ≤ 1-1/12, about |u| ≤ 0.957. The vertical
                    // radius is sqrt(1/3.5) ≈ 0.53, and the edge ramps over a narrow band.
                    alpha = Mathf.Clamp01((1f - u * u - v * v * 3.5f) * 12f);
                }
                if (shape == 2)
                {
                    // Sum of three Gaussian blobs centred at u=-0.45, 0 and +0.45, with weights 1,
                    // 0.8 and 0.65. The middle blob is shifted to v=-0.15.
                    alpha = Mathf.Exp(-((u + 0.45f) * (u + 0.45f) * 8f + v * v * 15f)) + 0.8f * Mathf.Exp(-(u * u * 10f + (v + 0.15f) * (v + 0.15f) * 12f)) + 0.65f * Mathf.Exp(-((u - 0.45f) * (u - 0.45f) * 12f + v * v * 20f));
                    // The sum is clamped, then faded to zero across the outer sixth of each axis:
                    // the fade starts at |u| or |v| of 5/6.
                    alpha = Mathf.Clamp01(alpha) * Mathf.Clamp01((1f - Mathf.Abs(u)) * 6f) * Mathf.Clamp01((1f - Mathf.Abs(v)) * 6f);
                }
                pixels[y * size + x] = new Color(1f, 1f, 1f, alpha);
            }
        }
        texture.SetPixels(pixels);
        // Apply(true, true) rebuilds the mipmaps that trilinear filtering samples and makes the
        // texture non-readable, so it cannot be written again afterwards.
        texture.Apply(true, true);
        texture.filterMode = FilterMode.Trilinear;
        texture.wrapMode = TextureWrapMode.Clamp;
        return texture;
    }

    private static void EnsureTextures()
    {
        if (glowTexture != null)
        {
            return;
        }
        glowTexture = CreateTexture(0);
        leafTexture = CreateTexture(1);
        smokeTexture = CreateTexture(2);
    }

    /// <summary>
    /// Builds the shape and beam textures and tries the airship load. Each step returns early once
    /// done, so repeated calls are cheap.
    /// </summary>
    internal static void Setup()
    {
        EnsureTextures();
        EnsureBeamTexture();
        LoadAirship();
    }

    public static bool HasFireflies(int layer)
    {
        return layer == 4;
    }

    public static bool HasAirship(int layer)
    {
        return layer == 2;
    }

    public static int GetSparkCount()
    {
        return 12;
    }

    public static int GetDustCount()
    {
        return 26;
    }

    /// <summary>
    /// Returns the fractional part of time*speed+offset, in [0,1); speed is in cycles per second.
    /// Example: time 50, speed 0.025, offset 0.263 gives 1.513, so the phase is 0.513.
    /// </summary>
    public static float WrapPhase(float time, float speed, float offset)
    {
        return Mathf.Repeat(time * speed + offset, 1f);
    }

    /// <summary>
    /// x and y are the normalized centre inside area. Width and height are multiplied by 4 and
    /// capped at 85% of the area. GUI.color is left set; DrawBackdrop's finally block restores it.
    /// </summary>
    private static void DrawSprite(Rect area, float x, float y, float width, float height, Color color, Texture2D texture)
    {
        width = Mathf.Min(width * 4f, area.width * 0.85f);
        height = Mathf.Min(height * 4f, area.height * 0.85f);
        GUI.color = color;
        GUI.DrawTexture(new Rect(area.x + x * area.width - width / 2f, area.y + y * area.height - height / 2f, width, height), texture, ScaleMode.StretchToFill, true);
    }

    /// <summary>
    /// Five wide, thin glows cross left to right on rows 0.12 to 0.84. sin(phase·π) fades them in
    /// and out at the ends of each pass.
    /// </summary>
    private static void DrawStreaks(Rect area, float time, int layer)
    {
        float scale = area.width / 1024f;
        for (int i = 0; i < 5; i++)
        {
            float phase = WrapPhase(time, 0.025f + i * 0.003f, i * 0.263f);
            float row = 0.12f + i * 0.18f;
            float alpha = Mathf.Sin(phase * 3.1415927f) * 0.1f;
            // At width 1024 the scale is 1, so each streak is 75·4 = 300 px by 1.3·4 = 5.2 px.
            DrawSprite(area, phase, row + Mathf.Sin(time * 0.3f + i) * 0.008f, 75f * scale, 1.3f * scale, new Color(0.8f, 0.95f, 1f, alpha), glowTexture);
        }
    }

    /// <summary>
    /// Layers below 0 or above 5 draw nothing. Drawing order sets stacking: streaks, then
    /// DrawLayerEffects, then the blocks below, each drawn over the one before.
    /// </summary>
    public static void DrawBackdrop(Rect area, int layer)
    {
        if (layer < 0 || layer > 5)
        {
            return;
        }
        EnsureTextures();
        Color previousColor = GUI.color;
        Matrix4x4 previousMatrix = GUI.matrix;
        // Unscaled time keeps the animation running while Time.timeScale is 0.
        float time = Time.unscaledTime;
        float scale = area.width / 1024f;
        // finally restores the GUI color and matrix even if a draw throws, so later GUI code is
        // not tinted or rotated.
        try
        {
            DrawStreaks(area, time, layer);
            DrawLayerEffects(area, layer, time);
            // Layers 0, 1 and 3 share side smoke columns and pulsing red glows; layers 0 and 1
            // also get drifting motes.
            if (layer == 0 || layer == 1 || layer == 3)
            {
                for (int i = 0; i < 9; i++)
                {
                    float phase = WrapPhase(time, 0.022f, i * 0.113f);
                    float x = ((i % 2 == 0) ? 0.06f : 0.94f) + Mathf.Sin(time * 0.18f + i) * 0.025f;
                    // As phase goes from 0 to 1, each puff rises from y 0.86 to 0.34, grows, and
                    // fades from alpha 0.12 to 0.
                    DrawSprite(area, x, 0.86f - phase * 0.52f, (40f + phase * 65f) * scale, (65f + phase * 95f) * scale, new Color(0.39f, 0.48f, 0.52f, (1f - phase) * 0.12f), smokeTexture);
                }
                for (int i = 0; i < 4; i++)
                {
                    float x = ((i % 2 == 0) ? ((layer == 1) ? 0.09f : 0.05f) : ((layer == 1) ? 0.91f : 0.95f));
                    // Integer division puts i 0 and 1 on the upper row and i 2 and 3 on a row 0.13
                    // lower.
                    float y = ((layer == 0) ? 0.7f : 0.64f) + (i / 2) * 0.13f;
                    // A clamped sine raised to the fifth power gives short, sharp flashes: alpha
                    // rests at 0.08 and peaks at 0.28.
                    float alpha = 0.08f + 0.2f * Mathf.Pow(Mathf.Max(0f, Mathf.Sin(time * 2f + i * 1.3f)), 5f);
                    DrawSprite(area, x, y, 23f * scale, 23f * scale, new Color(1f, 0.12f, 0.04f, alpha), glowTexture);
                }
                if (layer == 0 || layer == 1)
                {
                    for (int i = 0; i < 9; i++)
                    {
                        float phase = WrapPhase(time, 0.025f, i * 0.151f);
                        DrawSprite(area, phase, 0.68f + Mathf.Sin(time * 0.4f + i) * 0.12f, 3f * scale, 2f * scale, new Color(0.75f, 0.63f, 0.4f, 0.22f), glowTexture);
                    }
                }
            }
            if (layer == 4)
            {
                for (int i = 0; i < 24; i++)
                {
                    float phase = WrapPhase(time, 0.008f, i * 0.061f);
                    // Repeat(i*0.137, 1) scatters the rows across 0.65 to 0.97 without random
                    // numbers.
                    float y = 0.65f + Mathf.Repeat((float)i * 0.137f, 1f) * 0.32f;
                    float alpha = 0.05f + 0.18f * Mathf.Pow(Mathf.Max(0f, Mathf.Sin(time * (0.7f + (float)i * 0.03f) + (float)i)), 4f);
                    // Widths are 12 + (7i mod 23); for example, i=4 gives 28 mod 23 = 5, so the
                    // width is 17.
                    DrawSprite(area, phase, y, (12f + Mathf.Repeat((float)i * 7f, 23f)) * scale, 2f * scale, new Color(0.65f, 0.96f, 1f, alpha), glowTexture);
                }
            }
            if (HasAirship(layer))
            {
                for (int i = 0; i < 4; i++)
                {
                    float phase = WrapPhase(time, 0.011f + i * 0.002f, i * 0.26f);
                    // x runs from -0.15 to 1.15, so each cloud enters and leaves outside the area.
                    DrawSprite(area, phase * 1.3f - 0.15f, 0.12f + i * 0.24f, 210f * scale, 65f * scale, new Color(1f, 1f, 1f, 0.12f), smokeTexture);
                }
            }
            if (HasFireflies(layer))
            {
                for (int i = 0; i < GetSparkCount(); i++)
                {
                    float phase = WrapPhase(time, 0.035f + (float)i * 0.0015f, (float)i * 0.083f);
                    // x spans -0.075 to 1.075, so sprites wrap just outside both edges.
                    float x = Mathf.Repeat(phase * 1.22f + (float)i * 0.11f, 1.15f) - 0.075f;
                    float y = Mathf.Repeat((float)i * 0.173f + phase * 0.45f, 1f);
                    // The ×4 is applied here because this block calls GUI.DrawTexture directly
                    // instead of DrawSprite, so there is no 85% cap.
                    float width = (5f + Mathf.Repeat((float)(i * 3), 5f)) * scale * 4f;
                    float height = width * 0.52f;
                    Vector2 pivot = new Vector2(area.x + x * area.width, area.y + y * area.height);
                    // RotateAroundPivot composes onto the current matrix. Resetting before each
                    // sprite stops rotations from piling up across the loop.
                    GUI.matrix = previousMatrix;
                    GUIUtility.RotateAroundPivot(time * (float)(20 + i * 2) + (float)i * 47f, pivot);
                    // Every third sprite gets the first colour; the rest get the second.
                    GUI.color = ((i % 3 == 0) ? new Color(0.85f, 0.65f, 0.23f, 0.52f) : new Color(0.4f, 0.65f, 0.17f, 0.48f));
                    GUI.DrawTexture(new Rect(pivot.x - width / 2f, pivot.y - height / 2f, width, height), leafTexture, ScaleMode.StretchToFill, true);
                    GUI.matrix = previousMatrix;
                }
            }
            if (layer == 5)
            {
                for (int i = 0; i < GetDustCount(); i++)
                {
                    float phase = WrapPhase(time, 0.045f + (float)i * 0.001f, (float)i * 0.071f);
                    float x = Mathf.Repeat(i * 0.157f + Mathf.Sin(time * 0.3f + i) * 0.025f, 1f);
                    // y runs from 1.04 down to -0.06, so the particles rise through the whole
                    // area.
                    float y = 1.04f - phase * 1.1f;
                    DrawSprite(area, x, y, (float)(3 + i % 3) * scale, (float)(5 + i % 3 * 2) * scale, new Color(1f, 0.3f + i % 3 * 0.08f, 0.04f, Mathf.Sin(phase * 3.1415927f) * 0.65f), glowTexture);
                }
                float glowAlpha = 0.1f + 0.05f * Mathf.Sin(time * 0.8f);
                // A broad glow centred just below the bottom edge. After the ×4 in DrawSprite its
                // size is limited by the 85% cap.
                DrawSprite(area, 0.5f, 1.02f, area.width * 0.75f, area.height * 0.3f, new Color(1f, 0.22f, 0.02f, glowAlpha), glowTexture);
            }
        }
        finally
        {
            GUI.matrix = previousMatrix;
            GUI.color = previousColor;
        }
    }

    /// <summary>
    /// Builds a wedge that widens from half-height 0.04 on the left to 1 on the right and fades
    /// linearly to zero at the right end. Example: at u=0.5 the half-height is 0.52; at v=0.26 that
    /// gives (1-0.5)·4, clamped to 1, so alpha is 1·0.5·0.8 = 0.4.
    /// </summary>
    private static void EnsureBeamTexture()
    {
        if (beamTexture != null)
        {
            return;
        }
        beamTexture = new Texture2D(128, 64, TextureFormat.RGBA32, true);
        Color[] pixels = new Color[128 * 64];
        for (int y = 0; y < 64; y++)
        {
            for (int x = 0; x < 128; x++)
            {
                float u = (float)x / 127f;
                float v = ((float)y / 63f - 0.5f) * 2f;
                float alpha = Mathf.Clamp01((1f - Mathf.Abs(v) / (0.04f + u * 0.96f)) * 4f);
                pixels[y * 128 + x] = new Color(1f, 1f, 1f, alpha * (1f - u) * 0.8f);
            }
        }
        beamTexture.SetPixels(pixels);
        beamTexture.Apply(true, true);
        beamTexture.filterMode = FilterMode.Trilinear;
        beamTexture.wrapMode = TextureWrapMode.Clamp;
    }

    private static void LoadAirship()
    {
        if (airshipLoaded)
        {
            return;
        }
        airshipLoaded = true;
        string path = RemoteContent.GetStreamPath("waiting-themes/moving-airship.png");
        if (!File.Exists(path))
        {
            return;
        }
        // A 2x2 placeholder that LoadImage resizes to the image. Passing false keeps it readable
        // so GetPixels32 works.
        airshipTexture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
        ImageConversion.LoadImage(airshipTexture, File.ReadAllBytes(path), false);
        Color32[] pixels = airshipTexture.GetPixels32();
        int minX = airshipTexture.width;
        int minY = airshipTexture.height;
        int maxX = 0;
        int maxY = 0;
        for (int y = 0; y < airshipTexture.height; y++)
        {
            for (int x = 0; x < airshipTexture.width; x++)
            {
                // Pixels are row-major with row 0 at the bottom, which matches Unity's UV origin,
                // so the box can be used directly as texture coordinates.
                if (pixels[y * airshipTexture.width + x].a > 64)
                {
                    minX = Math.Min(minX, x);
                    maxX = Math.Max(maxX, x);
                    minY = Math.Min(minY, y);
                    maxY = Math.Max(maxY, y);
                }
            }
        }
        // The +1 makes the bounds inclusive. Example: for a 256-wide image with minX 10 and maxX
        // 245, x is 10/256 and width is 236/256.
        airshipUv = new Rect((float)minX / (float)airshipTexture.width, (float)minY / (float)airshipTexture.height, (float)(maxX - minX + 1) / (float)airshipTexture.width, (float)(maxY - minY + 1) / (float)airshipTexture.height);
        // Runs after the scan because Apply(true, true) makes the texture non-readable.
        airshipTexture.Apply(true, true);
        airshipTexture.filterMode = FilterMode.Trilinear;
        airshipTexture.wrapMode = TextureWrapMode.Clamp;
    }

    /// <summary>
    /// Maps layers 0 to 3 to 1 to 4 and everything else to 0; DrawLayerEffects returns early on 0.
    /// </summary>
    public static int GetLayerDepth(int layer)
    {
        if (layer < 0 || layer > 3)
        {
            return 0;
        }
        return layer + 1;
    }

    /// <summary>
    /// x runs from -0.2 to 1.2. Each index gets its own row (0.2 + 0.23·index) and a bob of ±0.018,
    /// and index 1 is offset 0.53 of a cycle from index 0.
    /// </summary>
    public static Vector2 GetAirshipPosition(float time, int index)
    {
        return new Vector2(WrapPhase(time, 0.035f, (float)index * 0.53f) * 1.4f - 0.2f, 0.2f + (float)index * 0.23f + Mathf.Sin(time * 0.7f + (float)index) * 0.018f);
    }

    /// <summary>
    /// The rectangle starts at the pivot, extends length·area.width to the right and is 20% of the
    /// area height tall, so rotation swings the beam about its base. The matrix is restored; the
    /// color is not.
    /// </summary>
    private static void DrawBeam(Rect area, float x, float y, float angle, Color color, float length)
    {
        Matrix4x4 previousMatrix = GUI.matrix;
        Vector2 pivot = new Vector2(area.x + x * area.width, area.y + y * area.height);
        GUIUtility.RotateAroundPivot(angle, pivot);
        GUI.color = color;
        GUI.DrawTexture(new Rect(pivot.x, pivot.y - area.height * 0.1f, area.width * length, area.height * 0.2f), beamTexture, ScaleMode.StretchToFill, true);
        GUI.matrix = previousMatrix;
    }

    /// <summary>
    /// Centred on the pivot, with width and height in pixels as given: unlike DrawSprite there is
    /// no ×4 and no cap.
    /// </summary>
    private static void DrawRotatedGlow(Rect area, float x, float y, float angle, float width, float height, Color color)
    {
        Matrix4x4 previousMatrix = GUI.matrix;
        Vector2 pivot = new Vector2(area.x + x * area.width, area.y + y * area.height);
        GUIUtility.RotateAroundPivot(angle, pivot);
        GUI.color = color;
        GUI.DrawTexture(new Rect(pivot.x - width / 2f, pivot.y - height / 2f, width, height), glowTexture, ScaleMode.StretchToFill, true);
        GUI.matrix = previousMatrix;
    }

    private static void DrawLayerEffects(Rect area, int layer, float time)
    {
        if (GetLayerDepth(layer) == 0)
        {
            return;
        }
        EnsureBeamTexture();
        float scale = area.width / 1024f;
        if (layer == 0)
        {
            for (int i = 0; i < 17; i++)
            {
                float phase = WrapPhase(time, 0.1f + (float)i * 0.001f, (float)i * 0.067f);
                float y = 0.3f + Mathf.Repeat((float)i * 0.137f, 1f) * 0.6f + Mathf.Sin(time * 0.8f + (float)i) * 0.018f;
                // Tilted -12 degrees; x runs from -0.06 to 1.06, and alpha peaks mid-pass.
                DrawRotatedGlow(area, phase * 1.12f - 0.06f, y, -12f, 18f * scale, 6f * scale, new Color(1f, 0.66f, 0.22f, Mathf.Sin(phase * 3.1415927f) * 0.6f));
            }
            for (int i = 0; i < 6; i++)
            {
                float phase = WrapPhase(time, 0.12f, (float)i * 0.17f);
                DrawSprite(area, ((i % 2 == 0) ? 0.07f : 0.93f), 0.84f - phase * 0.38f, 30f * scale, 22f * scale, new Color(0.3f, 0.26f, 0.22f, (1f - phase) * 0.38f), smokeTexture);
            }
        }
        if (layer == 1)
        {
            // The two beams sway ±24 degrees; the right one mirrors the left, since -125 = -180 +
            // 55.
            DrawBeam(area, 0.105f, 0.68f, -55f + Mathf.Sin(time * 0.55f) * 24f, new Color(1f, 0.84f, 0.5f, 0.32f), 0.43f);
            DrawBeam(area, 0.895f, 0.68f, -125f + Mathf.Sin(time * 0.55f + 2f) * 24f, new Color(1f, 0.84f, 0.5f, 0.32f), 0.43f);
            for (int i = 0; i < 3; i++)
            {
                float phase = WrapPhase(time, 0.27f, (float)i * 0.34f);
                bool fromRight = i % 2 == 1;
                // Glows move inward from the sides (0.13 to 0.64, or 0.87 to 0.36) while rising by
                // 0.3.
                float x = Mathf.Lerp((fromRight ? 0.87f : 0.13f), fromRight ? 0.36f : 0.64f, phase);
                float y = 0.66f - phase * 0.3f;
                DrawRotatedGlow(area, x, y, (float)(fromRight ? (-150) : (-30)), 46f * scale, 7f * scale, new Color(1f, 0.72f, 0.25f, Mathf.Sin(phase * 3.1415927f) * 0.75f));
            }
        }
        if (layer == 2)
        {
            LoadAirship();
            if (airshipTexture != null)
            {
                for (int i = 0; i < 2; i++)
                {
                    Vector2 position = GetAirshipPosition(time, i);
                    float width = (float)((i == 0) ? 160 : 110) * scale;
                    // Keeps the aspect ratio of the cropped region. Example: a 200x100 px crop at
                    // width 160 gives height 80.
                    float height = width * (airshipUv.height * (float)airshipTexture.height) / (airshipUv.width * (float)airshipTexture.width);
                    GUI.color = new Color(1f, 1f, 1f, (i == 0) ? 0.95f : 0.78f);
                    GUI.DrawTextureWithTexCoords(new Rect(area.x + position.x * area.width - width / 2f, area.y + position.y * area.height - height / 2f, width, height), airshipTexture, airshipUv, true);
                }
            }
            for (int i = 0; i < 5; i++)
            {
                float phase = WrapPhase(time, 0.045f, (float)i * 0.21f);
                DrawRotatedGlow(area, phase, 0.12f + (float)i * 0.16f, 0f, 95f * scale, 5f * scale, new Color(0.85f, 0.96f, 1f, Mathf.Sin(phase * 3.1415927f) * 0.24f));
            }
        }
        if (layer == 3)
        {
            for (int i = 0; i < 10; i++)
            {
                float phase = WrapPhase(time, 0.13f, (float)i * 0.11f);
                float x = ((i % 2 == 0) ? 0.06f : 0.94f) + Mathf.Sin(phase * 3f + (float)i) * 0.03f;
                DrawSprite(area, x, 0.79f - phase * 0.35f, (15f + phase * 26f) * scale, (12f + phase * 22f) * scale, new Color(0.77f, 0.94f, 0.96f, Mathf.Sin(phase * 3.1415927f) * 0.4f), smokeTexture);
            }
            for (int i = 0; i < 15; i++)
            {
                float phase = WrapPhase(time, 0.21f + (float)i * 0.002f, (float)i * 0.071f);
                // Even sparks move right from 0.08 and odd ones move left from 0.92, each by up to
                // 0.12, while y arcs up by 0.18 and back.
                float x = ((i % 2 == 0) ? 0.08f : 0.92f) + (float)((i % 2 == 0) ? 1 : (-1)) * phase * 0.12f;
                float y = 0.73f - 0.18f * Mathf.Sin(phase * 3.1415927f);
                DrawRotatedGlow(area, x, y, (float)((i % 2 == 0) ? (-35) : (-145)), 11f * scale, 5f * scale, new Color(1f, 0.66f, 0.13f, Mathf.Sin(phase * 3.1415927f) * 0.8f));
            }
            // The Max clamps the negative half of the sine, so alpha pulses between 0.12 and 0.27.
            float alpha = 0.12f + 0.15f * Mathf.Max(0f, Mathf.Sin(time * 2.4f));
            DrawBeam(area, 0.05f, 0.73f, -38f + Mathf.Sin(time * 0.85f) * 28f, new Color(1f, 0.16f, 0.04f, alpha), 0.28f);
            DrawBeam(area, 0.95f, 0.73f, -142f + Mathf.Sin(time * 0.85f + 2f) * 28f, new Color(1f, 0.16f, 0.04f, alpha), 0.28f);
        }
    }
}
