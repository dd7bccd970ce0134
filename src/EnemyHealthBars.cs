/*
 * Keeps a per-id table of hovering bars fed by network messages, and draws each one as a ship
 * texture with two status bars above a tracked player. ReadUpdate adds, refreshes or removes
 * entries. DrawAll follows the tracked player, eases the display position toward a point 110 units
 * above it, and draws the result. HasBarAt hit-tests that same hover point for a given player. All
 * of them share the static dictionary, which Clear empties.
 */
using System.Collections.Generic;
using UnityEngine;

public static class EnemyHealthBars
{
    /// <summary>
    /// Latest server values for one bar, plus the smoothed position and timing that DrawAll uses.
    /// </summary>
    private sealed class BarState
    {
        public int TargetIndex;
        public int TargetX;
        public int TargetY;
        public int Health;
        public int MaxHealth;
        public int Charge;
        public int MaxCharge;
        public float DisplayX;
        public float DisplayY;
        public float FlashUntil;
        public float LastTime;
        public bool Initialized;
    }

    /// <summary>
    /// Keyed by the message id; HasBarAt also uses the key as an index into PlayerManager.Players.
    /// </summary>
    private static readonly Dictionary<int, BarState> bars = new Dictionary<int, BarState>();
    private static Texture2D ufoTexture;

    public static void Clear()
    {
        bars.Clear();
    }

    public static void ReadUpdate(ColorBlock message)
    {
        // Fields are read in a fixed order (three signed bytes, four shorts, two ints), and all of
        // them are read before the type is examined.
        int type = message.GetReader().ReadSByte();
        int id = message.GetReader().ReadSByte();
        int playerId = message.GetReader().ReadSByte();
        int x = message.GetReader().ReadShort();
        int y = message.GetReader().ReadShort();
        int state = message.GetReader().ReadShort();
        int maxState = message.GetReader().ReadShort();
        int hp = message.GetReader().ReadInt();
        int maxHp = message.GetReader().ReadInt();
        // Type 5 removes the bar and, when BombList exists, spawns effect 9 at the bar's hover
        // point; type 3 removes it without an effect.
        if (type == 5)
        {
            bars.Remove(id);
            if (BattleScene.BombList != null)
                new VisualEffect(x, Mathf.Max(35, y - 110), 9);
            return;
        }
        if (type == 3)
        {
            bars.Remove(id);
            return;
        }
        // Only types 0 to 4 with a non-negative id and a positive maxState create or update a bar;
        // DrawAll divides by MaxHealth.
        if (type < 0 || type > 4 || id < 0 || maxState <= 0) return;
        BarState e;
        if (!bars.TryGetValue(id, out e))
        {
            e = new BarState();
            bars.Add(id, e);
        }
        e.TargetIndex = playerId;
        e.TargetX = x;
        e.TargetY = y;
        // The two shorts fill Health and MaxHealth, and the two ints fill Charge and MaxCharge.
        e.Health = state;
        e.MaxHealth = maxState;
        e.Charge = hp;
        e.MaxCharge = maxHp;
        // Type 2 starts a 1.2-second beam flash and snaps the display position straight to the
        // target instead of easing it there.
        if (type == 2)
        {
            e.FlashUntil = Time.realtimeSinceStartup + 1.2f;
            e.DisplayX = x;
            e.DisplayY = Mathf.Max(35, y - 110);
            e.Initialized = true;
        }
    }

    internal static bool HasBarAt(Player player, int x, int y)
    {
        if (PlayerManager.Players == null) return false;
        foreach (KeyValuePair<int, BarState> pair in bars)
        {
            BarState e = pair.Value;
            Player o = (pair.Key < PlayerManager.Players.Length) ? PlayerManager.Players[pair.Key] : null;
            // Skips a bar that has no Charge, whose key does not index a present player, or whose
            // key player is on the caller's team.
            if (e.Charge <= 0 || o == null || o.Team == player.Team) continue;
            Player n = (e.TargetIndex >= 0 && e.TargetIndex < PlayerManager.Players.Length) ? PlayerManager.Players[e.TargetIndex] : null;
            // Uses the tracked player's live position while alive, otherwise the last position
            // from the message.
            int px = (n != null && n.Hp > 0) ? n.PosX : e.TargetX;
            int py = (n != null && n.Hp > 0) ? n.PosY : e.TargetY;
            // The hit box spans 36 units either side horizontally and 23 vertically around the
            // hover point; for example, target y 200 gives hover y 90, so y from 67 to 113
            // matches.
            if (Mathf.Abs(x - px) <= 36 && Mathf.Abs(y - Mathf.Max(35, py - 110)) <= 23)
                return true;
        }
        return false;
    }

    public static void DrawAll(GuiPainter g)
    {
        if (bars.Count == 0) return;
        if (ufoTexture == null) ufoTexture = UiTextures.LoadTexture("res/gui/battle/ufo");
        float now = Time.realtimeSinceStartup;
        float s = GuiPainter.uiScale;
        Color oldColor = GUI.color;
        // The finally block restores GUI.color even if drawing throws.
        try
        {
            foreach (BarState e in bars.Values)
            {
                if (e.TargetIndex >= 0 && PlayerManager.Players != null && e.TargetIndex < PlayerManager.Players.Length)
                {
                    Player n = PlayerManager.Players[e.TargetIndex];
                    // Follows the player only when n.ejl is set and PosY is within the map height;
                    // otherwise the bar keeps its last target.
                    if (n != null && n.ejl && n.PosY <= MapManager.MapHeight)
                    {
                        e.TargetX = n.PosX;
                        e.TargetY = n.PosY;
                    }
                }
                // The hover point sits 110 above the target but never above y 35; for example,
                // target y 120 gives 35, not 10.
                float bp = Mathf.Max(35, e.TargetY - 110);
                // The step is zero on the first draw and capped at 0.1 s, so easing at 240 units
                // per second moves at most 24 units per frame.
                float dt = (e.LastTime == 0f) ? 0f : Mathf.Min(.1f, now - e.LastTime);
                e.LastTime = now;
                if (!e.Initialized)
                {
                    e.DisplayX = e.TargetX;
                    e.DisplayY = bp;
                    e.Initialized = true;
                }
                e.DisplayX = Mathf.MoveTowards(e.DisplayX, e.TargetX, 240f * dt);
                e.DisplayY = Mathf.MoveTowards(e.DisplayY, bp, 240f * dt);
                // A bob of up to 3 units each way, applied only to drawn y positions.
                float def = Mathf.Sin(now * 3f) * 3f;
                GUI.color = Color.white;
                if (ufoTexture != null)
                {
                    GUI.DrawTexture(new Rect((e.DisplayX - 42f + g.GetOffsetX()) * s,
                        (e.DisplayY + def - 29f + g.GetOffsetY()) * s, 84f * s, 58f * s),
                        ufoTexture, ScaleMode.ScaleToFit, true);
                }
                else if (Player.eks != null)
                {
                    Player.DrawCrown(g, (int)e.DisplayX, (int)e.DisplayY);
                }

                // The lower bar fills with the missing fraction of Health; for example, Health 30
                // of 120 fills 1 - 0.25 = 75%.
                float hpR = 1f - Mathf.Clamp01((float)e.Health / (float)e.MaxHealth);
                Rect fill = new Rect((e.DisplayX - 25f + g.GetOffsetX()) * s,
                    (e.DisplayY + def - 34f + g.GetOffsetY()) * s, 50f * s, 4f * s);
                GUI.color = new Color(0.03f, 0.08f, 0.12f, 0.95f);
                GUI.DrawTexture(fill, Texture2D.whiteTexture);
                GUI.color = new Color(0.10f, 0.85f, 1f, 1f);
                GUI.DrawTexture(new Rect(fill.x, fill.y, fill.width * hpR, fill.height), Texture2D.whiteTexture);

                Rect hpBar = new Rect(fill.x, fill.y - 7f * s, fill.width, 5f * s);
                GUI.color = new Color(0.15f, 0.02f, 0.02f, 1f);
                GUI.DrawTexture(hpBar, Texture2D.whiteTexture);
                GUI.color = new Color(0.15f, 1f, 0.25f, 1f);
                // MaxCharge is floored at 1 so the ratio never divides by zero.
                GUI.DrawTexture(new Rect(hpBar.x, hpBar.y, hpBar.width * Mathf.Clamp01((float)e.Charge / (float)Mathf.Max(1, e.MaxCharge)), hpBar.height), Texture2D.whiteTexture);

                if (now < e.FlashUntil)
                {
                    // The beam runs from 10 below the hover point down to TargetY and is at least
                    // 1 unit tall.
                    float ceilingY = e.DisplayY + 10f;
                    float shipY = e.TargetY;
                    GUI.color = new Color(0.10f, 0.85f, 1f, 0.65f);
                    GUI.DrawTexture(new Rect((e.TargetX - 5 + g.GetOffsetX()) * s,
                        (ceilingY + g.GetOffsetY()) * s, 10f * s,
                        Mathf.Max(1f, shipY - ceilingY) * s),
                        Texture2D.whiteTexture);
                    GUI.color = Color.white;
                    GUI.DrawTexture(new Rect((e.TargetX - 1 + g.GetOffsetX()) * s,
                        (ceilingY + g.GetOffsetY()) * s, 2f * s,
                        Mathf.Max(1f, shipY - ceilingY) * s),
                        Texture2D.whiteTexture);
                }
            }
        }
        finally { GUI.color = oldColor; }
    }
}
