/// <summary>
/// Chooses and draws battle portraits. PickTargets returns up to four players from the roster.
/// DrawPortrait takes its image from fixed textures for bosses, from the avatar for ordinary
/// players, and from part icons with an optional hat layer for special units. It fits the layers
/// into an inset rectangle at one shared scale and grays them, adding an overlay, for dead units.
/// The gray material and the overlay texture are created on first use and reused.
/// </summary>
public static class PortraitRenderer {
    private static UnityEngine.Material grayMaterial;
    private static UnityEngine.Texture2D deadOverlay;
    public static bool IsSpecialUnit(Player a) => a != null && a.IsNpc && a.Team == 2;
    public static bool IsBoss(Player a) => IsSpecialUnit(a) && (a.Rank == 3 || a.TypeId is <= -54 and >= -58);
    /// <summary>
    /// With c set and any special unit present, only special units are taken, and only bosses if
    /// any boss exists. Otherwise players below slot 8 that are not special are taken. If no
    /// special unit is present, c false keeps b's team and c true keeps other teams. Array order
    /// decides which four are kept.
    /// </summary>
    public static System.Collections.Generic.List<Player> PickTargets(Player[] a, Player b, bool c) {
        var e = new System.Collections.Generic.List<Player>(4);
        if (a == null || b == null) return e;
        bool f = false, g = false;
        foreach (Player p in a) { f |= IsSpecialUnit(p); g |= IsBoss(p); }
        foreach (Player r in a)
            if (r != null && (f && c ? IsSpecialUnit(r) && (!g || IsBoss(r)) : r.OwnerSlot < 8 && !IsSpecialUnit(r) && (f || (r.Team == b.Team) != c))) {
                e.Add(r);
                if (e.Count == 4) break;
            }
        return e;
    }
    public static int GetIconIndex(int a, int b) {
        if (GameMain.PartGroups == null || a < 0 || a >= GameMain.PartGroups.Length) return -1;
        SlotGroup c = GameMain.PartGroups[a]; int e = Player.FrameParts[0][b][0];
        return c == null || c.Slots == null || e < 0 || e >= c.Slots.Length || c.Slots[e] == null ? -1 : c.Slots[e].Amount;
    }
    /// <summary>
    /// Prefers the atlas entry, with its pixel rect scaled by uiScale. Otherwise it loads the small
    /// slot on demand and uses the whole texture. An out-of-range index gives an empty sprite.
    /// </summary>
    private static PortraitSprite LoadSprite(int a) {
        var b = default(PortraitSprite);
        if (a < 0 || a >= SpriteCache.Slots.Length) return b;
        if (SpriteCache.BigTextures != null && SpriteCache.Table != null && a < SpriteCache.Table.Length) {
            int[] e = SpriteCache.Table[a];
            if (e != null && e[0] >= 0 && e[0] < SpriteCache.BigTextures.Length && SpriteCache.BigTextures[e[0]] != null) {
                b.Texture = SpriteCache.BigTextures[e[0]].Image;
                float f = GuiPainter.uiScale;
                b.SourceRect = new UnityEngine.Rect(e[1] * f, e[2] * f, e[3] * f, e[4] * f);
                return b;
            }
        }
        SpriteSlot c = SpriteCache.Slots[a];
        if (c == null) { SpriteCache.LoadSmall(a); c = SpriteCache.Slots[a]; }
        if (c != null && c.Texture != null) { b.Texture = c.Texture.Image; b.SourceRect = new UnityEngine.Rect(0f, 0f, b.Texture.width, b.Texture.height); }
        return b;
    }
    /// <summary>
    /// For example, a 100x50 area and a 200x200 source give scale 0.25, a centered 50x50 rect. A
    /// zero source size gives an empty rect at the center.
    /// </summary>
    public static UnityEngine.Rect FitRect(UnityEngine.Rect a, float b, float c) {
        if (b <= 0f || c <= 0f) return new UnityEngine.Rect(a.center.x, a.center.y, 0, 0);
        float e = UnityEngine.Mathf.Min(a.width / b, a.height / c);
        return new UnityEngine.Rect(a.center.x - b * e / 2f, a.center.y - c * e / 2f, b * e, c * e);
    }
    public static void DrawPortrait(Player a, UnityEngine.Rect b) {
        // A unit counts as dead when State is 5 or Hp is 0 or less.
        bool c = a.State == 5 || a.Hp <= 0;
        PortraitSprite e = default, f = default;
        if (IsBoss(a)) {
            bool s = a.TypeId == -58 || a.Rank == 3;
            string x = a.TypeId == -55 ? "res/effect/30/x4" : s ? "res/x4/boss/than" : "res/effect/28/x4";
            e.Texture = UiTextures.LoadTexture(x);
            e.SourceRect = a.TypeId == -55 ? new UnityEngine.Rect(310, 348, 191, 171) : s ? new UnityEngine.Rect(0, 0, 344, 280) : new UnityEngine.Rect(0, 170, 208, 145);
        } else if (!IsSpecialUnit(a)) {
            e.Texture = AvatarManager.GetAvatarTexture(a);
            if (e.Texture != null) e.SourceRect = new UnityEngine.Rect(0f, 0f, e.Texture.width, e.Texture.height);
        } else {
            // A head slot uses its own group. With no head but a hat, group 59 is used. With
            // neither, the index is -1, which draws nothing.
            e = LoadSprite(GetIconIndex(a.HeadSlot >= 0 ? a.HeadSlot : a.HatSlot >= 0 ? 59 : -1, 0));
            if (a.HeadSlot < 0) f = LoadSprite(GetIconIndex(a.HatSlot, 4));
        }
        UnityEngine.Rect g = new UnityEngine.Rect(b.x + 2f, b.y + 2f, UnityEngine.Mathf.Max(0f, b.width - 4f), UnityEngine.Mathf.Max(0f, b.height - 4f));
        // Both layers share one scale taken from the larger width and height, so the hat layer
        // keeps its size relative to the head.
        float m = UnityEngine.Mathf.Max(e.SourceRect.width, f.SourceRect.width), n = UnityEngine.Mathf.Max(e.SourceRect.height, f.SourceRect.height);
        UnityEngine.Rect p = FitRect(g, m, n);
        float r = m <= 0f ? 0f : p.width / m;
        UnityEngine.GUI.BeginGroup(b);
        try {
            // Rects are relative to the group started at b, so b.x and b.y are subtracted.
            DrawSprite(e, new UnityEngine.Rect(g.center.x - b.x - e.SourceRect.width * r / 2f, g.center.y - b.y - e.SourceRect.height * r / 2f, e.SourceRect.width * r, e.SourceRect.height * r), c);
            DrawSprite(f, new UnityEngine.Rect(g.center.x - b.x - f.SourceRect.width * r / 2f, g.center.y - b.y - f.SourceRect.height * r / 2f, f.SourceRect.width * r, f.SourceRect.height * r), c);
            if (c) {
                if (deadOverlay == null) deadOverlay = UiTextures.LoadTexture("res/gui/battle/dead");
                if (deadOverlay != null) UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(0f, 0f, b.width, b.height), deadOverlay, UnityEngine.ScaleMode.ScaleToFit);
            }
        } finally { UnityEngine.GUI.EndGroup(); }
    }
    private static void DrawSprite(PortraitSprite a, UnityEngine.Rect b, bool c) {
        if (a.Texture == null || b.width <= 0f || b.height <= 0f) return;
        // Pixel rects count from the top, but texture coordinates count from the bottom, so y is
        // flipped. With height 512 and a rect from 0 to 280, v starts at 1 - 280/512.
        var e = new UnityEngine.Rect(a.SourceRect.x / a.Texture.width, 1f - a.SourceRect.yMax / a.Texture.height, a.SourceRect.width / a.Texture.width, a.SourceRect.height / a.Texture.height);
        if (c) {
            if (grayMaterial == null) {
                UnityEngine.Shader f = AssetLoader.Load<UnityEngine.Shader>("res/gui/battle/PortraitGray");
                if (f != null) { UnityEngine.Material g = new UnityEngine.Material(f); g.hideFlags = UnityEngine.HideFlags.HideAndDontSave; grayMaterial = g; }
            }
            if (grayMaterial != null) {
                // Graphics.DrawTexture is drawn only on Repaint events. If the shader is missing,
                // drawing falls back to a normal, ungrayed draw.
                if (UnityEngine.Event.current.type == UnityEngine.EventType.Repaint)
                    UnityEngine.Graphics.DrawTexture(b, a.Texture, e, 0, 0, 0, 0, UnityEngine.Color.white, grayMaterial);
                return;
            }
        }
        UnityEngine.GUI.DrawTextureWithTexCoords(b, a.Texture, e);
    }
    private struct PortraitSprite { public UnityEngine.Texture2D Texture; public UnityEngine.Rect SourceRect; }
}
