/*
 * Shows floating damage numbers above players during the IMGUI pass. Spawn prunes expired popups,
 * caps the list and picks a free lane for each owner. DrawAll then animates each popup from its
 * age, removes those past their lifetime and draws outlined text, an optional star icon and a
 * critical banner pass. Popups and the tracked-player set are static state that both methods
 * share, and a popup's critical flag defaults to whether its owner was passed to Track. The
 * enabled flag is read from storage once and written back on every toggle.
 */
using System.Collections.Generic;
using UnityEngine;

internal static class DamagePopups
{
    /// <summary>
    /// One live number. baseX and baseY are captured at spawn, and DrawAll draws from them rather
    /// than from Owner, so the popup stays where the hit happened even if the player moves.
    /// </summary>
    internal sealed class DamagePopup
    {
        public int baseX;
        public int baseY;
        public Player Owner;
        public int Lane;
        public float StartTime;
        public long Amount;
        public string Text;
        public bool IsCritical;
        public bool ShowIcon;

        /// <summary>
        /// Folds another hit into an existing popup. The total grows, the text is rebuilt from the
        /// total, and the critical flag can turn on but never off. StartTime is left as it is, so a
        /// merge does not extend the popup's lifetime.
        /// </summary>
        public void AddAmount(long amount, bool critical)
        {
            Amount += amount;
            Text = "-" + Amount;
            IsCritical |= critical;
        }
    }

    /// <summary>
    /// Lifetimes in unscaled seconds. Critical popups last longer and are also drawn larger.
    /// </summary>
    private const float NormalDuration = 4.1f;
    private const float CriticalDuration = 4.4f;

    /// <summary>
    /// Read once when the class is first used; afterwards only ToggleEnabled writes it.
    /// </summary>
    private static bool enabled = Storage.LoadInt("groupBattleDamage") == 1;
    private static readonly HashSet<Player> tracked = new HashSet<Player>();
    private static readonly List<DamagePopup> popups = new List<DamagePopup>();
    /// <summary>
    /// Four one-unit offsets for the dark outline copies of the text; diagonals are not used.
    /// </summary>
    private static readonly Vector2[] outlineOffsets = { new Vector2(-1,0), new Vector2(1,0), new Vector2(0,-1), new Vector2(0,1) };
    private static GUIStyle style;
    private static UnityEngine.Texture2D iconTexture;

    public static bool IsEnabled
    {
        get { return enabled; }
        private set { enabled = value; }
    }

    public static void ToggleEnabled()
    {
        IsEnabled = !IsEnabled;
        Storage.SaveInt("groupBattleDamage", IsEnabled ? 1 : 0);
    }

    public static void ClearAll() { popups.Clear(); ClearTracked(); }
    public static void Track(Player player) { tracked.Add(player); }
    internal static bool IsTracked(Player player) { return tracked.Contains(player); }
    public static void ClearTracked() { tracked.Clear(); }

    internal static DamagePopup Spawn(Player player, long amount, bool? critical = null, bool showIcon = false)
    {
        var now = Time.unscaledTime;
        // Expired popups are pruned here as well as in DrawAll, so their lanes can be reused even
        // if no draw ran since they expired.
        popups.RemoveAll(e => now - e.StartTime >= (e.IsCritical ? CriticalDuration : NormalDuration));
        // Popups are appended in spawn order, so index 0 is the oldest and is the one dropped at
        // the cap of 64.
        if (popups.Count >= 64) popups.RemoveAt(0);
        // Picks the lowest lane number that no live popup of the same player occupies. For
        // example, with lanes 0 and 2 in use it picks lane 1, so simultaneous hits spread out
        // instead of overlapping.
        var lane = 0;
        while (popups.Exists(e => e.Owner == player && e.Lane == lane)) lane++;
        // Anchored 36 units above the player's position. A null critical argument falls back to
        // membership in the tracked set.
        var popup = new DamagePopup { baseX = player.PosX, baseY = player.PosY - 36, Owner = player, Lane = lane, StartTime = now,
            Amount = amount, Text = "-" + amount, IsCritical = critical ?? tracked.Contains(player), ShowIcon = showIcon};
        popups.Add(popup);
        return popup;
    }

    public static void DrawAll(GuiPainter painter)
    {
        if (popups.Count == 0) return;
        if (style == null) style = new GUIStyle { font = FontManager.GetUiFont(false), alignment = TextAnchor.MiddleCenter };
        var now = Time.unscaledTime;
        var scale = GuiPainter.uiScale;
        // Walks backwards so that RemoveAt(i) does not shift the entries still to be visited.
        for (var i = popups.Count - 1; i >= 0; i--)
        {
            var e = popups[i];
            // Age is normalised to 0..1 of the popup's own lifetime.
            var age = (now - e.StartTime) / (e.IsCritical ? CriticalDuration : NormalDuration);
            if (age >= 1f) { popups.RemoveAt(i); continue; }
            // pop covers the first 9% of the lifetime, during which lift eases out quadratically
            // to 18. After that it rises linearly by another 59, reaching 77 at the end. Example:
            // at age 0.045, pop is 0.5, the ease term is 0.75 and lift is 13.5.
            var pop = Mathf.Clamp01(age / 0.09f);
            var lift = Mathf.Lerp(0f, 18f, 1f - (1f - pop) * (1f - pop)) +
                       59f * Mathf.InverseLerp(0.09f, 1f, age);
            // Fully opaque until 84% of the lifetime, then fades linearly to zero.
            var alpha = 1f - Mathf.InverseLerp(0.84f, 1f, age);
            var size = Mathf.Lerp(9f, e.IsCritical ? 16f : 14f, pop);
            style.fontSize = Mathf.RoundToInt(size * scale);

            // Lane % 3 picks the column (0 centre, 1 left, 2 right) and Lane / 3 picks the row,
            // with rows stacked 29 units up. Side lanes sit 6 units higher than the centre lane.
            // Example: Lane 4 is the left column, row 1, so dx = -x and dy = 35. x widens from 40
            // to 58 over the popup's life.
            var lane = e.Lane % 3;
            var row = e.Lane / 3;
            var side = lane == 1 ? -1 : lane == 0 ? 0 : 1;
            var x = Mathf.Lerp(40f, 58f, age);
            var dx = side * x;
            var dy = row * 29f + (lane == 0 ? 0f : 6f);
            // The painter offset moves world coordinates to screen space before the whole sum is
            // multiplied by the UI scale. The 170 by 40 rect is centred on that point.
            var screenX = (e.baseX + painter.GetOffsetX() + dx) * scale;
            var screenY = (e.baseY + painter.GetOffsetY() - lift - dy) * scale;
            var rect = new Rect(screenX - 85 * scale, screenY - 20 * scale, 170 * scale, 40 * scale);
            var color = e.IsCritical ? new Color(1f, 0.83f, 0.26f, alpha) : new Color(1f, 0.22f, 0.18f, alpha);
            DrawText(rect, e.Text, color, scale);
            if (e.ShowIcon)
            {
                // The icon sits right of the text's measured width at the current font size, with
                // one scale unit of gap, near the top of the glyphs.
                var width = style.CalcSize(new GUIContent(e.Text)).x;
                var iconSize = 10 * scale;
                var icon = new Rect(rect.center.x + width / 2f + scale,
                    rect.center.y - style.fontSize * 0.58f, iconSize, iconSize);
                // Multiplies the current GUI tint's alpha by the popup's alpha, then restores the
                // tint so the fade applies only to this texture.
                var prior = GUI.color;
                GUI.color = new Color(prior.r, prior.g, prior.b, prior.a * alpha);
                GUI.DrawTexture(icon, Diamond(), ScaleMode.StretchToFill, true);
                GUI.color = prior;
            }
            if (e.IsCritical)
            {
                // The banner pass shrinks the font and swaps in the other UI font. It then puts
                // the original font back so later popups are unaffected.
                style.fontSize = Mathf.RoundToInt((9 - 1) * scale);
                var banner = new Rect(rect.x, rect.y - 7 * scale, rect.width, 18 * scale);
                var font = style.font;
                style.font = FontManager.GetUiFont(true);
                DrawText(banner, "", color, scale);
                style.font = font;
            }
        }
    }

    /// <summary>
    /// Builds the icon once and caches it: a 48-pixel, 16-point star whose even vertices lie at
    /// radius 22 and odd ones at 11. A pixel inside the star shrunk by 1/1.18 (tested by scaling
    /// the point up) is yellow. A pixel only inside the full-size star is dark, which gives a
    /// border. All other pixels stay at the zeroed default, which is transparent. Apply with true
    /// releases the CPU-side copy, so the pixels cannot be read back later.
    /// </summary>
    private static UnityEngine.Texture2D Diamond()
    {
        if (iconTexture != null) return iconTexture;
        const int size = 48;
        iconTexture = new UnityEngine.Texture2D(size, size, TextureFormat.RGBA32, false);
        iconTexture.wrapMode = TextureWrapMode.Clamp;
        iconTexture.filterMode = FilterMode.Bilinear;
        var pixels = new Color32[size * size];
        var dark = new Color32(117, 41, 23, 255);
        var yellow = new Color32(255, 223, 107, 255);
        var outer = new Vector2[16];
        for (var i = 0; i < outer.Length; i++)
        {
            var a = i * Mathf.PI / 8f;
            var r = i % 2 == 0 ? 22f : 11f;
            outer[i] = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r;
        }
        for (var y = 0; y < size; y++)
        for (var x = 0; x < size; x++)
        {
            var p = new Vector2(x + 0.5f - size / 2f, y + 0.5f - size / 2f);
            if (Polygon(p * 1.18f, outer)) pixels[y * size + x] = yellow;
            else if (Polygon(p, outer)) pixels[y * size + x] = dark;
        }
        iconTexture.SetPixels32(pixels);
        iconTexture.Apply(false, true);
        return iconTexture;
    }

    /// <summary>
    /// Even-odd crossing test: for each edge that straddles the point's y, it toggles when the
    /// crossing lies right of the point. The division runs only for straddling edges, so b.y - a.y
    /// is never zero there.
    /// </summary>
    private static bool Polygon(Vector2 p, Vector2[] points)
    {
        var inside = false;
        for (int i = 0, j = points.Length - 1; i < points.Length; j = i++)
        {
            var a = points[i];
            var b = points[j];
            if (a.y > p.y != b.y > p.y && p.x < a.x + (b.x - a.x) * (p.y - a.y) / (b.y - a.y)) inside = !inside;
        }
        return inside;
    }

    /// <summary>
    /// Draws four dark copies shifted by 0.85 scale units, with the same alpha as the text, then
    /// the coloured text on top. The shared style's text colour is left set to the main colour
    /// afterwards.
    /// </summary>
    private static void DrawText(Rect rect, string text, Color color, int scale)
    {
        style.normal.textColor = new Color(0.09f, 0.025f, 0.035f, color.a);
        foreach (var offset in outlineOffsets)
        {
            var r = rect;
            r.position += offset * (0.85f * scale);
            GUI.Label(r, text, style);
        }
        style.normal.textColor = color;
        GUI.Label(rect, text, style);
    }
}
