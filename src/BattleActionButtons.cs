/*
 * Draws the round battle action buttons with Unity's immediate-mode GUI and decides whether a
 * point falls on one. DrawActionButton reads the current player's skill energy and builds the
 * procedural face, shell, glow and flame textures once. It then prefers a loaded fire-button image
 * for action 7 and a pow-button image for action 9, both read from the stream path, and falls back
 * to the procedural art when they are missing. Loaded images and animation frames are cached in
 * static fields, and each loader tries only once because its attempted flag is set first. Hit
 * testing uses the same centered square as drawing, then either the loaded image through
 * BattleHud.IsTextureHit or an inscribed circle.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Круглые кнопки действий боя: отрисовка и проверка попадания.
/// </summary>
public static class BattleActionButtons
{
    private static Texture2D buttonFaceTexture;
    private static Texture2D shellTexture;
    private static Texture2D glowTexture;
    private static Texture2D fireButtonTexture;
    /// <summary>
    /// Set before the load is tried, so a missing or unreadable file is not retried on later
    /// frames.
    /// </summary>
    private static bool fireButtonLoadAttempted;
    /// <summary>
    /// Last value from SetEnergyFromOwner; DrawActionButton refreshes it on every call before
    /// checking for full charge.
    /// </summary>
    private static int energy;
    private static Texture2D powButtonTexture;
    private static bool powButtonLoadAttempted;

    /// <summary>
    /// Turns seconds into one of 40 frames at 10 frames per second, repeating every 4 seconds; for
    /// example 5.37 gives floor(53.7) = 53, and 53 % 40 = 13.
    /// </summary>
    public static int GetAnimationFrameIndex(float a) => Mathf.FloorToInt(a * 10f) % 40;

    /// <summary>
    /// Билинейная выборка цвета из массива пикселей с ограничением по краям.
    /// </summary>
    private static Color SampleBilinear(Color[] pixels, int width, int height, float x, float y)
    {
        // Clamping makes coordinates that the wave pushes outside the image read edge pixels
        // instead of indexing outside the array.
        x = Mathf.Clamp(x, 0f, width - 1);
        y = Mathf.Clamp(y, 0f, height - 1);
        // x0 and y0 are the top-left neighbour, and the right and lower neighbours are clamped
        // with Math.Min, so the last column and row blend with themselves; for example x = 3.25
        // mixes columns 3 and 4 with weight 0.25 toward column 4.
        int x0 = (int)x, y0 = (int)y;
        return Color.Lerp(Color.Lerp(pixels[y0 * width + x0], pixels[y0 * width + Math.Min(x0 + 1, width - 1)], x - x0),
                          Color.Lerp(pixels[Math.Min(y0 + 1, height - 1) * width + x0],
                                     pixels[Math.Min(y0 + 1, height - 1) * width + Math.Min(x0 + 1, width - 1)], x - x0), y - y0);
    }

    // Загружает картинку кнопки наддува и строит из неё 40 кадров,
    // в которых содержимое круга плавно колышется.
    private static Texture2D LoadPowButton()
    {
        if (powButtonLoadAttempted) return powButtonTexture;
            // The flag is set before the try, so a failed load leaves the texture null and is not
            // attempted again.
            powButtonLoadAttempted = true;
        try
        {
        string path = RemoteContent.GetStreamPath("battle-actions/pow-button.png");
            if (!File.Exists(path)) return null;
            var source = new Texture2D(2, 2, TextureFormat.RGBA32, true);
            // The 2×2 size is only a starting size; LoadImage replaces it with the file's
            // dimensions.
            if (!ImageConversion.LoadImage(source, File.ReadAllBytes(path))) return null;
            source.filterMode = FilterMode.Trilinear; source.wrapMode = TextureWrapMode.Clamp;
            // The undistorted source is what this method returns and what is drawn while not
            // charged; the 40 frames are used only in the charged state.
            powButtonTexture = source;
            var sourcePixels = source.GetPixels(); var sourceWidth = source.width; var sourceHeight = source.height;
            for (int frame = 0; frame < 40; frame++)
            {
                // Phase covers one full turn over 40 frames, and every sine below uses a whole
                // multiple of it, so frame 39 flows back into frame 0 without a jump.
                float phase = frame * Mathf.PI * 2f / 40f;
                // Every frame is 256×256 (65536 pixels) whatever the source size, because sampling
                // works in UV space.
                var pixels = new Color[65536];
                for (int row = 0; row < 256; row++) for (int column = 0; column < 256; column++)
                {
                    // каждый кадр вычисляется заново — от исходной картинки, без накопления
                    float u = (column + 0.5f) / 256f, v = (row + 0.5f) / 256f;
                    float dx = u - 0.5f, dy = v - 0.5f;
                    float distance = Mathf.Sqrt(dx * dx + dy * dy);
                    // The mask is about 1 up to radius 0.299 and falls to 0 at 0.394 from the
                    // center, so the rim and the area outside the circle stay undistorted.
                    float insideMask = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((0.394f - distance) / 0.095f));
                    // Rise goes from 0 at v = 0.14 to 1 at v = 0.84, so horizontal sway is 35% of
                    // full strength at the low-v end and full strength at the high-v end.
                    float rise = Mathf.Clamp01((v - 0.14f) / 0.7f);
                    float wave = 0.019f * Mathf.Sin(v * 18f - phase * 3f + u * 4f)
                              + 0.010f * Mathf.Sin(v * 31f - phase * 5f - u * 8f)
                              + 0.005f * Mathf.Sin(v * 49f - phase * 7f + u * 13f);
                    // Shifts are in UV units; the horizontal one is at most 0.034 and the vertical
                    // one at most 0.019 of the image.
                    float shiftX = insideMask * (0.35f + 0.65f * rise) * wave;
                    float shiftY = insideMask * (0.013f * Mathf.Sin(v * 19f - phase * 4f + u * 11f)
                                   + 0.006f * Mathf.Sin(v * 37f - phase * 7f - u * 9f));
                    // Subtracting 0.5 converts UV positions into the pixel-center coordinates that
                    // SampleBilinear expects.
                    var color = SampleBilinear(sourcePixels, sourceWidth, sourceHeight, (u + shiftX) * sourceWidth - 0.5f, (v + shiftY) * sourceHeight - 0.5f);
                    // Brightness changes by at most about ±9% inside the circle, and alpha is left
                    // as sampled.
                    float brightness = 1f + insideMask * (0.065f * Mathf.Sin(phase * 5f + v * 11f)
                                        + 0.025f * Mathf.Sin(phase * 9f - u * 8f));
                    color.r *= brightness; color.g *= brightness; color.b *= brightness;
                    pixels[row * 256 + column] = color;
                }
                var frameTexture = new Texture2D(256, 256, TextureFormat.RGBA32, true);
                // Apply(true, true) builds mipmaps and then drops the CPU-side copy of the pixels.
                frameTexture.SetPixels(pixels); frameTexture.Apply(true, true);
                frameTexture.filterMode = FilterMode.Trilinear; frameTexture.wrapMode = TextureWrapMode.Clamp;
                powButtonFrames[frame] = frameTexture;
            }
        }
        catch (Exception) { }
        // If an exception stops the loop partway, the source may already be set while later frames
        // stay null; DrawPowButton then draws the source in their place.
        return powButtonTexture;
    }

    /// <summary>
    /// Рисует кнопку наддува из загруженной картинки. Когда наддув доступен —
    /// показываются анимированные кадры и поднимающиеся искры.
    /// </summary>
    private static void DrawPowButton(Rect rect, bool enabled, bool charged, Color tint)
    {
        float time = Time.unscaledTime;
        // When charged the tint is used as is; otherwise the button is dimmed to 72%, and a
        // disabled one is also made 78% opaque.
        GUI.color = tint * (charged ? Color.white : new Color(0.72f, 0.72f, 0.72f, enabled ? 1f : 0.78f));
        var texture = charged ? powButtonFrames[GetAnimationFrameIndex(time)] : powButtonTexture;
        // A null frame falls back to the static source image.
        GUI.DrawTexture(rect, texture != null ? texture : powButtonTexture, ScaleMode.StretchToFill, true);
        if (charged)
        {
            for (int i = 0; i < 5; i++)
            {
                // Each of the five sparks loops progress from 0 to 1 at its own speed and offset,
                // so they do not rise in step.
                float progress = Mathf.Repeat(time * (0.55f + i * 0.031f) + i * 0.193f, 1f);
                float bubbleX = rect.center.x + rect.width * (0.17f * Mathf.Sin(i * 4.1f) + 0.08f * Mathf.Sin(progress * 5f + i));
                // Sparks rise from 39% of the rect height to -14%, finishing just above the top
                // edge.
                float bubbleY = rect.y + rect.height * (0.39f - progress * 0.53f);
                float size = rect.width * (0.025f + 0.012f * Mathf.Sin(i * 2f));
                // Alpha follows sin(progress·π), fading in and out with a peak of 0.85 halfway up.
                GUI.color = tint * new Color(1f, 0.55f + 0.25f * Mathf.Sin(i), 0.08f,
                    Mathf.Sin(progress * Mathf.PI) * 0.85f);
                // Each spark is 1.6 times taller than it is wide, which stretches the round glow
                // into a streak.
                GUI.DrawTexture(new Rect(bubbleX - size / 2f, bubbleY - size / 2f, size, size * 1.6f),
                    glowTexture, ScaleMode.StretchToFill, true);
            }
        }
    }

    // Картинка кнопки выстрела, если она есть среди загруженных файлов.
    private static Texture2D LoadFireButton()
    {
        if (fireButtonLoadAttempted) return fireButtonTexture;
        fireButtonLoadAttempted = true;
        try
        {
        string path = RemoteContent.GetStreamPath("battle-actions/fire-button.png");
            // On this first attempt the field is still null, so a missing file yields null.
            if (!File.Exists(path)) return fireButtonTexture;
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
            if (!ImageConversion.LoadImage(texture, File.ReadAllBytes(path)))
            {
                // The unused texture is destroyed so a failed decode does not leave an orphan
                // object.
                UnityEngine.Object.Destroy(texture); return fireButtonTexture;
            }
            texture.filterMode = FilterMode.Trilinear; texture.wrapMode = TextureWrapMode.Clamp;
            fireButtonTexture = texture;
        }
        catch (Exception) { }
        return fireButtonTexture;
    }

    /// <summary>
    /// Any owner that is not a Player, null included, gives zero energy.
    /// </summary>
    public static void SetEnergyFromOwner(object owner) { energy = (owner is Player player) ? player.SkillEnergy : 0; }
    /// <summary>
    /// The parameter hides the field, so callers pass the value they want checked.
    /// </summary>
    public static bool IsEnergyFull(int energy) => energy >= 100;
    /// <summary>
    /// Fixed screen layout: action 8 is a 56-pixel square, action 7 a 104-pixel one, and every
    /// other action a 64-pixel square at (804, 350).
    /// </summary>
    public static Rect GetButtonRect(int action)
    {
        switch (action)
        {
            case 8: return new Rect(938f, 260f, 56f, 56f);
            case 7: return new Rect(876f, 454f, 104f, 104f);
        }
        return new Rect(804f, 350f, 64f, 64f);
    }
    /// <summary>Для стандартных круглых кнопок попадание считается по эллипсу,
    /// для остальных — по прямоугольнику.</summary>
    public static bool HitTestButton(Rect rect, Vector2 point)
    {
        // Round buttons are recognised by position alone, matching the action 7 and default rects
        // from GetButtonRect within 0.1; the action 8 rect and any other rect use the rectangle
        // test.
        if (Math.Abs(rect.x - 876f) < 0.1f && Math.Abs(rect.y - 454f) < 0.1f
            || Math.Abs(rect.x - 804f) < 0.1f && Math.Abs(rect.y - 350f) < 0.1f)
        {
            // Offsets are scaled by the half-sizes so the ellipse becomes a unit circle; for the
            // 104 rect centered at (928, 506), the point (970, 506) gives dx = 42/52 ≈ 0.81, a
            // hit.
            float dx = (point.x - rect.center.x) / (rect.width / 2f);
            float dy = (point.y - rect.center.y) / (rect.height / 2f);
            return dx * dx + dy * dy <= 1f;
        }
        return rect.Contains(point);
    }
    internal static bool HitTestActionButton(int action, Rect area, Vector2 point)
    {
        // Builds the same centered square that DrawActionButton draws, so clicks match what is on
        // screen.
        float size = Mathf.Min(area.width, area.height);
        var rect = new Rect(area.center.x - size / 2f, area.center.y - size / 2f, size, size);
        if (!rect.Contains(point)) return false;
        // Every action other than 7 is tested against the pow image.
        var tex = action == 7 ? LoadFireButton() : LoadPowButton();
        // Without an image the test is an inscribed circle, since size²·0.25 equals the radius
        // squared.
        return tex != null ? BattleHud.IsTextureHit(tex, rect, point) : (point - rect.center).sqrMagnitude <= size * size * 0.25f;
    }


    private static Texture2D CreateTexture(Color[] pixels)
    {
        // Callers must pass 128×128 = 16384 pixels.
        var texture = new Texture2D(128, 128, TextureFormat.RGBA32, true);
        texture.SetPixels(pixels); texture.Apply(true, true);
        texture.filterMode = FilterMode.Trilinear; texture.wrapMode = TextureWrapMode.Clamp;
        return texture;
    }

    // Процедурные текстуры для кнопок без загруженных картинок:
    // лицевая сторона, снаряд, свечение и 8 кадров пламени.
    private static void EnsureTextures()
    {
        // All procedural textures are built together, so checking one stands for the whole set.
        if (buttonFaceTexture != null) return;
        var facePixels = new Color[128 * 128]; var shellPixels = new Color[128 * 128]; var glowPixels = new Color[128 * 128];
        for (int y = 0; y < 128; y++)
        {
            for (int x = 0; x < 128; x++)
            {
                // cx and cy map pixel centers onto -1..1, and r is the distance from the center in
                // radius units.
                float cx = (x + 0.5f) / 64f - 1f, cy = (y + 0.5f) / 64f - 1f, r = Mathf.Sqrt(cx * cx + cy * cy);
                // Alpha stays 1 until r comes within 1/128 of the edge, which gives an edge about
                // one pixel wide.
                float core = Mathf.Clamp01((1f - r) * 128f);
                Color color;
                // From the outside in: a rim shaded by -cx + cy for r above 0.9, a dark ring, a
                // cyan ring, and an interior that brightens toward the center.
                if (r > 0.9f) { var shade = 0.68f + 0.23f * (-cx + cy) * 0.5f; color = new Color(shade, shade + 0.025f, shade + 0.045f, core); }
                else if (r > 0.85f) color = new Color(0.01f, 0.07f, 0.09f, core);
                else if (r > 0.81f) color = new Color(0f, 0.89f, 0.91f, core);
                else color = new Color(0.015f, 0.17f + (1f - r) * 0.09f, 0.2f + (1f - r) * 0.09f, core);
                facePixels[y * 128 + x] = color;
                // Glow alpha is (1 − r)², so it is 0.25 at r = 0.5 and zero at and beyond the
                // edge.
                glowPixels[y * 128 + x] = new Color(1f, 0.24f, 0.01f, Mathf.Clamp01(1f - r) * Mathf.Clamp01(1f - r));
                float fx = x / 127f, fy = y / 127f;
                // The shell body is 0.46 wide, and above fy = 0.7 an elliptical profile rounds it
                // to zero width at fy = 0.93.
                float halfWidth = fy > 0.7f ? 0.23f * Mathf.Sqrt(Mathf.Max(0f, 1f - Mathf.Pow((fy - 0.7f) / 0.23f, 2f))) : 0.23f;
                bool inside = fy >= 0.18f && fy <= 0.93f && Mathf.Abs(fx - 0.5f) <= halfWidth;
                float alpha = inside ? 1f : 0f;
                // Light peaks at fx = 0.44, just left of center, which puts a highlight along the
                // body.
                float light = 1f - Mathf.Abs(fx - 0.44f) * 1.3f;
                shellPixels[y * 128 + x] = new Color(light, light * 0.78f, light * 0.35f, alpha);
                // тёмные поперечные полосы на корпусе снаряда
                if (inside && (fy < 0.25f || fy > 0.30f && fy < 0.34f))
                    shellPixels[y * 128 + x] = new Color(0.60f, 0.35f, 0.09f, alpha);
            }
        }
        buttonFaceTexture = CreateTexture(facePixels); shellTexture = CreateTexture(shellPixels); glowTexture = CreateTexture(glowPixels);
        for (int frame = 0; frame < 8; frame++)
        {
            var pixels = new Color[128 * 128];
            // Quarter-turn steps over eight frames cover a full cycle, so the animation loops.
            float phase = frame * Mathf.PI / 4f;
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    float fx = x / 127f * 2f - 1f, fy = y / 127f;
                    // Sway grows with fy, so the flame's base at fy = 0 stays fixed while higher
                    // rows bend.
                    float sway = 0.13f * Mathf.Sin(fy * 9f + phase) * fy;
                    // Width shrinks with sqrt(1 − fy) down to zero at the top, with a slight
                    // ripple that follows the phase.
                    float flameWidth = 0.62f * Mathf.Sqrt(Mathf.Max(0f, 1f - fy)) * (0.9f + 0.1f * Mathf.Sin(fy * 15f + phase));
                    float edge = flameWidth - Mathf.Abs(fx - sway);
                    // The factor of 35 makes the sides nearly hard-edged; rows below fy = 0.06 are
                    // transparent, and rows above 0.96 fade out toward 0.98.
                    float alpha = fy > 0.06f ? Mathf.Clamp01(edge * 35f) * Mathf.Clamp01((0.98f - fy) * 50f) : 0f;
                    // Heat is 1 on the swaying axis and 0 at the edge; Max(0.01, …) avoids
                    // dividing by zero where the width vanishes.
                    float heat = Mathf.Clamp01(1f - Mathf.Abs(fx - sway) / Mathf.Max(0.01f, flameWidth));
                    pixels[y * 128 + x] = new Color(1f, 0.18f + 0.75f * heat, 0.02f + 0.25f * heat * heat, alpha);
                }
            }
            flameFrames[frame] = CreateTexture(pixels);
        }
    }

    public static void DrawActionButton(int action, Rect area, bool enabled)
    {
        // Energy is refreshed on every draw so the charged look follows the current player.
        SetEnergyFromOwner(PlayerManager.GetCurrentPlayer());
        EnsureTextures();
        // GUI color and matrix are saved and restored in finally, which also covers the early
        // returns.
        var oldColor = GUI.color;
        var oldMatrix = GUI.matrix;
        float sz = Mathf.Min(area.width, area.height);
        // кнопка рисуется квадратом по центру переданной области
        var rect = new Rect(area.center.x - sz / 2f, area.center.y - sz / 2f, sz, sz);
        try
        {
            // When it loads, the fire image replaces the whole procedural drawing for action 7.
            if (action == 7 && LoadFireButton() != null)
            {
                GUI.color = oldColor * (enabled ? Color.white : new Color(1, 1, 1, 0.5f));
                GUI.DrawTexture(rect, fireButtonTexture, ScaleMode.StretchToFill, true);
                return;
            }
            // Only action 9 can be charged.
            bool charged = action == 9 && IsEnergyFull(energy);
            if (action == 9 && LoadPowButton() != null)
            {
                DrawPowButton(rect, enabled, charged, oldColor);
                return;
            }
            if (charged)
            {
                // The glow's alpha pulses between 0.35 and 0.75 and reaches 10% of the size beyond
                // each side.
                GUI.color = oldColor * new Color(1, 1, 1, 0.55f + 0.2f * Mathf.Sin(Time.unscaledTime * 7f));
                GUI.DrawTexture(new Rect(rect.x - sz * 0.1f, rect.y - sz * 0.1f, sz * 1.2f, sz * 1.2f),
                    glowTexture, ScaleMode.StretchToFill, true);
            }
            GUI.color = oldColor * (enabled ? Color.white : new Color(1, 1, 1, 0.5f));
            GUI.DrawTexture(rect, buttonFaceTexture, ScaleMode.StretchToFill, true);
            if (action == 7)
            {
                // Rotating changes GUI.matrix for the shell draw; finally puts the original matrix
                // back.
                GUIUtility.RotateAroundPivot(40f, rect.center);
                GUI.DrawTexture(new Rect(rect.center.x - sz * 0.31f, rect.center.y - sz * 0.31f, sz * 0.62f, sz * 0.62f),
                    shellTexture, ScaleMode.StretchToFill, true);
            }
            else
            {
                GUI.color = oldColor * (charged ? Color.white : new Color(0.6f, 0.65f, 0.68f, 0.6f));
                // In the charged state the flame cycles through the eight frames at 12 per second;
                // otherwise it shows frame 0 dimmed.
                int frame = charged ? Mathf.FloorToInt(Time.unscaledTime * 12f) % 8 : 0;
                float pulse = charged ? (1f + 0.025f * Mathf.Sin(Time.unscaledTime * 19f)) : 1f; // пламя дышит
                GUI.DrawTexture(new Rect(rect.center.x - sz * 0.30f, rect.center.y - sz * 0.34f, sz * 0.60f, sz * 0.66f * pulse),
                    flameFrames[frame], ScaleMode.StretchToFill, true);
            }
        }
        finally { GUI.matrix = oldMatrix; GUI.color = oldColor; }
    }
    /// <summary>
    /// Filled by EnsureTextures.
    /// </summary>
    private static readonly Texture2D[] flameFrames = new Texture2D[8];
    /// <summary>
    /// Filled by LoadPowButton; entries stay null until a load succeeds.
    /// </summary>
    private static readonly Texture2D[] powButtonFrames = new Texture2D[40];
}
