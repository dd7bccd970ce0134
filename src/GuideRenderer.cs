/*
 * Computes aiming trajectories as lists of integer map points and draws them over the battle map
 * with Unity IMGUI. BuildGuides (keyed by a pending item) or BuildGuideSet (keyed by a gun level
 * or mode-derived kind) call AddGuide, which turns angle, power, wind and gravity into a launch
 * point and velocity for SimulateGuide's step-by-step integration. DrawGuides walks each guide
 * through TracePath, a Bresenham walk that stops at terrain, units or a length budget, and paints
 * the surviving segments, end markers and step labels. RebuildCache keeps one guide list and its
 * two curve flags in static fields, and while that list is set DrawGuides uses it instead of
 * building guides.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GuideRenderer
{
    /// <summary>
    /// Upper bound on a traced path length in map pixels; TracePath caps its budget at the same
    /// 3200.
    /// </summary>
    public const int MaxTraceLength = 3200;
    /// <summary>
    /// Guide list stored by RebuildCache; null means no cache, and while non-null DrawGuides draws
    /// it for whichever unit is current.
    /// </summary>
    private static List<Guide> cachedGuides;
    /// <summary>
    /// Curve flags stored with cachedGuides; DrawGuides reads them only while cachedGuides is
    /// non-null.
    /// </summary>
    private static bool cachedShortCurve;
    private static bool cachedLongCurve;
    /// <summary>
    /// guideTexture and markerTexture are loaded lazily and retried whenever still null;
    /// dashTexture is generated once by GetDashTexture.
    /// </summary>
    private static Texture2D guideTexture;
    private static Texture2D markerTexture;
    private static Texture2D dashTexture;
    /// <summary>
    /// Dash period in map pixels and scroll speed in pixels per second; DrawSegment uses the same
    /// values as the literals 32 and 64.
    /// </summary>
    private const float DashLength = 32f;
    private const float DashSpeed = 64f;
    public static bool HasCachedGuides
    {
        get
        {
            return cachedGuides != null;
        }
    }
    /// <summary>
    /// After clearing, DrawGuides builds guides from the current unit on every call.
    /// </summary>
    public static void ClearCache()
    {
        cachedGuides = null;
    }
    /// <summary>
    /// Acts only for the unit of slot gcf, and GuideIgnoresItem empties the cache instead. The curve flags are
    /// stored so DrawGuides uses ones that match the cached guides.
    /// </summary>
    public static void RebuildCache(Player a)
    {
        // Units of other slots leave the existing cache unchanged.
        if (a == null || a.OwnerSlot != BattleScene.LocalSlot)
        {
            return;
        }
        // Power is clamped to 1..30 here, whereas DrawGuides passes its unclamped value; items
        // BuildGuides does not list give null, which DrawGuides treats as no cache.
        cachedGuides = ((!a.GuideIgnoresItem) ? BuildGuides(a.PendingItem, a.PosX, GetAimOriginY(a, a.PendingItem), a.Angle, Mathf.Clamp((int)a.ShotPower, 1, 30), BattleScene.WindX, BattleScene.WindY) : null);
        cachedShortCurve = ShouldUseShortCurve(a.Mode, a.PendingItem, a.GuideIgnoresItem);
        cachedLongCurve = ShouldUseLongCurve(a.Mode, a.PendingItem, a.GuideIgnoresItem);
    }
    /// <summary>
    /// Picks a guide list (cache, item guides, then the gun-based set), traces each guide against
    /// terrain and units, and paints segments, markers and branch step labels; it calls
    /// GUI.DrawTexture, so it belongs in an OnGUI pass.
    /// </summary>
    public void DrawGuides(GuiPainter a)
    {
        // Holds the current unit so CountBlockingAt can be handed to TracePath as a plain
        // delegate.
        BlockContext context = new BlockContext();
        if (!AimGuide.LineGuideEnabled)
        {
            return;
        }
        context.Unit = PlayerManager.GetCurrentPlayer();
        Player p = context.Unit;
        if (p == null)
        {
            return;
        }
        // Main power is the live ShotPower while fire is held or emv is set and it is at least 1,
        // else AimGuide.GetForceCap(false); e.g. a held ShotPower of 0.6 uses the cap.
        int num = ((p.IsFireHeld || p.emv) && p.ShotPower >= 1f) ? ((int)p.ShotPower) : AimGuide.GetForceCap(false);
        // Second power: BuildGuideSet uses it as the step index of a branch point, and below it is
        // the branch step checked and highlighted.
        int num2 = (p.emv && p.SecondShotPower >= 1f) ? ((int)p.SecondShotPower) : AimGuide.GetForceCap(true);
        Gun gun = Gun.FindById(p.GunSlot);
        // Kind for BuildGuideSet: the gun's level when GunSlot resolves, otherwise GunId.
        int num3 = (gun == null) ? p.GunId : gun.Level;
        // Mode overrides the gun: mode 1 gives kind 1 and any higher mode gives mode + 10, e.g.
        // mode 2 gives 12 and mode 8 gives 18; mode 0 or below keeps the gun value.
        if (p.Mode == 1)
        {
            num3 = 1;
        }
        else if (p.Mode > 1)
        {
            num3 = p.Mode + 10;
        }
        // -1 stands for no item, which BuildGuides answers with null so the gun-based set is used.
        int num4 = p.GuideIgnoresItem ? -1 : p.PendingItem;
        int a2 = GetAimOriginY(p, num4);
        // A cached list wins; otherwise item-based guides are tried with the raw power num.
        List<Guide> list = (cachedGuides != null) ? cachedGuides : BuildGuides(num4, p.PosX, a2, p.Angle, num, BattleScene.WindX, BattleScene.WindY);
        // When BuildGuides gave null the item counts as absent, so both curve flags fall back to
        // the unit's Mode.
        int a3 = (list == null) ? -1 : num4;
        // flag lets TracePath pass through units and flag2 makes it skip the terrain test;
        // GuideIgnoresTerrain forces flag2.
        bool flag = (cachedGuides != null) ? cachedLongCurve : ShouldUseLongCurve(p.Mode, a3, false);
        bool flag2 = p.GuideIgnoresTerrain || ((cachedGuides != null) ? cachedShortCurve : ShouldUseShortCurve(p.Mode, a3, false));
        if (list == null)
        {
            // Passing -1 means GetAimOriginY lifts the origin 25 pixels whenever the slot-5
            // equipment qualifies.
            list = BuildGuideSet(num3, p.PosX, GetAimOriginY(p, -1), p.Angle, num, num2, BattleScene.WindX, BattleScene.WindY, p.ShowsFiveGuides);
        }
        // View rectangle in map coordinates, used to skip step labels far off screen.
        Rect rect = MapZoom.IsScalingActive ? MapZoom.ScaledViewRect : new Rect((float)CursorController.ViewX, (float)CursorController.ViewY, (float)GameMain.ScreenWidth, (float)GameMain.ScreenHeight);
        // Becomes false when a branch guide fails to reach its branch step; later extra guides are
        // then skipped.
        bool flag3 = true;
        // Replacement extra guides built when a redirect stops early; consumed in order through
        // num5.
        List<Guide> list2 = null;
        AimGuide.GuideAppearance guideAppearance = AimGuide.LoadAppearance(p);
        Func<int, int, int> countBlocking = new Func<int, int, int>(context.CountBlockingAt);
        int num5 = 0;
        // Budget for extra guides, cut by a branch guide to what remains after its branch step.
        int length = guideAppearance.Length;
        foreach (Guide guide in list)
        {
            // Non-extra guides always draw; extra guides draw only while the branch holds and
            // budget remains.
            if (!guide.IsExtra || (flag3 && length > 0))
            {
                // An extra guide is swapped for the next recomputed redirect guide when list2
                // exists; kind 8 in BuildGuideSet and AddRedirectGuides each make three extras, so
                // the indexes line up.
                Guide current = (guide.IsExtra && list2 != null) ? list2[num5++] : guide;
                List<GuidePoint> list3 = current.Points;
                // A guide split by SimulateGuide mode 2 first has its removed arc step, from the
                // split point to BranchPoint, checked for blockers.
                if (current.SplitIndex >= 0)
                {
                    List<GuidePoint> list4 = new List<GuidePoint>();
                    list4.Add(list3[current.SplitIndex]);
                    list4.Add(current.BranchPoint);
                    int num7;
                    bool flag4;
                    // Budget 3200, all segments and no bounds cut-off; only num7, the stopping
                    // segment, is used.
                    TracePath(list4, new Func<int, int, bool>(IsBlockedCell), countBlocking, out flag4, flag, flag2, 3200, 0, false, out num7);
                    // Something blocks before the branch point, so the drawn path is the arc up to
                    // the split point followed by BranchPoint, dropping the straight tail.
                    if (num7 >= 0)
                    {
                        list3 = list3.GetRange(0, current.SplitIndex + 1);
                        list3.Add(current.BranchPoint);
                    }
                    else
                    {
                        // Otherwise the tail is cut at the first point more than 100 pixels beyond
                        // the left, right or bottom edge, keeping that point; the check starts
                        // with the split point itself.
                        for (int j = current.SplitIndex + 1; j < list3.Count; j++)
                        {
                            GuidePoint point = list3[j - 1];
                            if (point.X < -100 || point.X > MapManager.MapWidth + 100 || point.Y > MapManager.MapHeight + 100)
                            {
                                list3 = list3.GetRange(0, j);
                                break;
                            }
                        }
                    }
                }
                bool flag5;
                int maxIndex;
                // BranchIndex limits the segments walked (0 means all), extras get the remaining
                // budget and the off-map cut-off is on; flag5 reports a cell classed 2, an enemy.
                List<GuidePoint> list5 = TracePath(list3, new Func<int, int, bool>(IsBlockedCell), countBlocking, out flag5, flag, flag2, current.IsExtra ? length : guideAppearance.Length, current.BranchIndex, true, out maxIndex);
                if (current.HasBranch)
                {
                    // The branch holds if the trace has an entry at step num2 that is either the
                    // simulated point or a stop inside segment num2, which TracePath reports
                    // through maxIndex.
                    flag3 = (list5.Count > num2 && (SamePoint(list5[num2], current.Points[num2]) || maxIndex == num2));
                    if (flag3)
                    {
                        // Sums the traced length up to step num2; e.g. Length 600 with 250.3
                        // pixels travelled leaves 349 for the extras.
                        double num8 = 0.0;
                        for (int k = 1; k <= num2; k++)
                        {
                            double num9 = (double)(list5[k].X - list5[k - 1].X);
                            double num10 = (double)(list5[k].Y - list5[k - 1].Y);
                            num8 += Math.Sqrt(num9 * num9 + num10 * num10);
                        }
                        length = guideAppearance.Length - (int)Math.Ceiling(num8);
                    }
                    // A redirect guide stopped inside segment num2 gets its extras recomputed from
                    // the stop point rather than the simulated branch point.
                    if (flag3 && current.IsRedirect && maxIndex == num2 && !SamePoint(list5[num2], current.Points[num2]))
                    {
                        list2 = new List<Guide>();
                        AddRedirectGuides(list2, list5[num2], p.PosX, a2, p.Angle, num, BattleScene.WindX, BattleScene.WindY);
                    }
                }
                // Modern style draws orange; classic style uses red for cached guides, yellow for
                // extras and cyan otherwise; a custom appearance colour overrides these.
                Color color = !AimGuide.modernAimStyle ? ((cachedGuides != null) ? Color.red : (current.IsExtra ? new Color(1f, 0.88f, 0.12f) : new Color(0.12f, 0.94f, 1f))) : new Color(1f, 0.77f, 0.12f);
                if (guideAppearance.CustomColor)
                {
                    color = guideAppearance.Color;
                }
                // Distance travelled so far, passed as the dash phase so dashes run on across
                // segment joins.
                float num11 = 0f;
                for (int l = 1; l < list5.Count; l++)
                {
                    GuidePoint from = list5[l - 1];
                    GuidePoint to = list5[l];
                    DrawSegment(a, from, to, color, guideAppearance.Thickness, flag5, num11);
                    num11 += Vector2.Distance(new Vector2((float)from.X, (float)from.Y), new Vector2((float)to.X, (float)to.Y));
                }
                // The end marker pulses between red and white at 8 radians per second of unscaled
                // time when the path meets an enemy.
                if (AimGuide.modernAimStyle && list5.Count > 0)
                {
                    GuidePoint last = list5[list5.Count - 1];
                    DrawMarker(a, last.X, last.Y, flag5 ? Color.Lerp(Color.red, Color.white, 0.5f + 0.5f * Mathf.Sin(Time.unscaledTime * 8f)) : color);
                }
                // Labels simulated steps 1 to 30 while the traced path still coincides with them;
                // the first mismatch ends the labels.
                if (current.HasBranch)
                {
                    for (int m = 1; m <= 30; m++)
                    {
                        if (m >= list5.Count || m >= current.Points.Count)
                        {
                            break;
                        }
                        GuidePoint step = current.Points[m];
                        if (!SamePoint(list5[m], step))
                        {
                            break;
                        }
                        // Only labels within 20 pixels of the view rectangle are drawn.
                        if (step.X >= rect.xMin - 20f && step.X <= rect.xMax + 20f && step.Y >= rect.yMin - 20f && step.Y <= rect.yMax + 20f)
                        {
                            // The branch step num2 gets a yellow label and marker.
                            bool flag6 = m == num2;
                            (flag6 ? TextStyle.YellowSelected : TextStyle.LightRed).DrawString(a, m.ToString(), step.X, step.Y + 5, 2);
                            if (flag6)
                            {
                                a.SetColor(16776960);
                                DrawMarker(a, step.X, step.Y, Color.yellow);
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Lifts the origin 25 pixels when the slot-5 template has SubCategory 13, except for items 23
    /// and 24; a missing array, slot or template yields null through the null-conditional, which is
    /// not 13, so PosY is kept.
    /// </summary>
    private static int GetAimOriginY(Player a, int b)
    {
        int? num = ((Player.Equipped != null && Player.Equipped.Length > 5) ? ((Player.Equipped[5] != null) ? Player.Equipped[5].Template : null) : null)?.SubCategory;
        bool flag = num == 13;
        if (!flag || b == 23 || b == 24)
        {
            return a.PosY;
        }
        return a.PosY - 25;
    }
    /// <summary>
    /// Builds a 128x2 repeating strip whose blend factor rises from red to white over 0.49..0.51 of
    /// the width and fades back near 0.98..1.0, so one repeat is about half red, half white.
    /// </summary>
    private static Texture2D GetDashTexture()
    {
        if (dashTexture != null)
        {
            return dashTexture;
        }
        Color[] array = new Color[256];
        for (int i = 0; i < 128; i++)
        {
            float num = ((float)i + 0.5f) / 128f;
            float num2 = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((num - 0.49f) / 0.02f)) * (1f - Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((num - 0.98f) / 0.02f)));
            // Both rows get the same colour, so the strip has no vertical variation.
            array[i] = (array[i + 128] = Color.Lerp(Color.red, Color.white, num2));
        }
        Texture2D texture2D = new Texture2D(128, 2, TextureFormat.RGBA32, false);
        texture2D.wrapMode = TextureWrapMode.Repeat;
        texture2D.filterMode = FilterMode.Bilinear;
        // The generated texture is neither saved with scenes nor unloaded as unused, and stays in
        // the static field.
        texture2D.hideFlags = HideFlags.HideAndDontSave;
        dashTexture = texture2D;
        dashTexture.SetPixels(array);
        // Uploads without mipmaps and frees the CPU copy, so the pixels cannot be read back.
        dashTexture.Apply(false, true);
        return dashTexture;
    }
    /// <summary>
    /// Draws a 6x6 marker centred on a map point and scaled by uiScale; if the asset cannot be
    /// loaded nothing is drawn and loading is retried next call.
    /// </summary>
    private static void DrawMarker(GuiPainter a, int b, int c, Color e)
    {
        if (markerTexture == null)
        {
            markerTexture = AssetLoader.Load<Texture2D>("res/gui/battle/hud/marker");
        }
        if (markerTexture == null)
        {
            return;
        }
        float scale = GuiPainter.uiScale;
        Color color = GUI.color;
        GUI.color = e;
        GUI.DrawTexture(new Rect((float)(b + a.GetOffsetX() - 3) * scale, (float)(c + a.GetOffsetY() - 3) * scale, 6f * scale, 6f * scale), markerTexture);
        GUI.color = color;
    }
    /// <summary>
    /// b and c are map points, e the colour, f an explicit thickness (0 or less picks a style
    /// default), g selects the scrolling dash and m is the map distance already travelled.
    /// </summary>
    private static void DrawSegment(GuiPainter a, GuidePoint b, GuidePoint c, Color e, int f, bool g, float m)
    {
        float scale = GuiPainter.uiScale;
        Vector2 vector = new Vector2((float)(b.X + a.GetOffsetX()) * scale, (float)(b.Y + a.GetOffsetY()) * scale);
        Vector2 vector2 = new Vector2((float)(c.X + a.GetOffsetX()) * scale, (float)(c.Y + a.GetOffsetY()) * scale);
        Rect rect = MapZoom.IsScalingActive ? MapZoom.ScaledViewRect : new Rect((float)CursorController.ViewX, (float)CursorController.ViewY, (float)GameMain.ScreenWidth, (float)GameMain.ScreenHeight);
        // Culls only when both ends lie beyond the same edge of the view rectangle, so a segment
        // crossing the view diagonally still draws.
        if ((b.X < rect.xMin && c.X < rect.xMin) || (b.X > rect.xMax && c.X > rect.xMax) || (b.Y < rect.yMin && c.Y < rect.yMin) || (b.Y > rect.yMax && c.Y > rect.yMax))
        {
            return;
        }
        Matrix4x4 matrix = GUI.matrix;
        Color color = GUI.color;
        Vector2 vector3 = vector2 - vector;
        float magnitude = vector3.magnitude;
        if (magnitude < 0.1f)
        {
            return;
        }
        // The finally block restores GUI.color and GUI.matrix even if drawing throws, so later
        // IMGUI calls are not left rotated or tinted.
        try
        {
            // Rotates the GUI about the start point by the segment angle in degrees (57.29578
            // converts radians), so each quad is drawn along +x from the start.
            MapZoom.RotateGui(Mathf.Atan2(vector3.y, vector3.x) * 57.29578f, vector);
            if (guideTexture == null)
            {
                guideTexture = AssetLoader.Load<Texture2D>("res/gui/battle/hud/guide");
            }
            // Default thickness: modern max(1.4, 1.15*scale), classic cached max(1, scale),
            // classic uncached max(2, 2*scale); e.g. scale 1.5 gives 1.725, 1.5 and 3.
            float num = (f > 0) ? (f * scale) : (AimGuide.modernAimStyle ? Mathf.Max(1.4f, scale * 1.15f) : ((cachedGuides != null) ? Mathf.Max(1f, scale) : Mathf.Max(2f, scale * 2f)));
            // Classic uncached guides get a dark backing quad one pixel larger on every side as an
            // outline.
            if (!AimGuide.modernAimStyle && cachedGuides == null)
            {
                GUI.color = new Color(0.015f, 0.08f, 0.13f, 0.85f);
                GUI.DrawTexture(new Rect(vector.x - 1f, vector.y - num / 2f - 1f, magnitude + 2f, num + 2f), Texture2D.whiteTexture);
            }
            if (g)
            {
                GUI.color = Color.white;
                // U offset: one repeat spans 32 map pixels and scrolls at 64 pixels per second,
                // two repeats a second; starting from m keeps the phase continuous between
                // segments.
                float num2 = (m - Time.unscaledTime * 64f) / 32f;
                // Dividing the screen length by scale*32 keeps the dash period at 32 map pixels
                // for any uiScale.
                GUI.DrawTextureWithTexCoords(new Rect(vector.x, vector.y - num / 2f, magnitude + 0.4f, num), GetDashTexture(), new Rect(num2, 0f, (magnitude + 0.4f) / (scale * 32f), 1f), true);
            }
            else if (!AimGuide.modernAimStyle)
            {
                GUI.color = e;
                GUI.DrawTexture(new Rect(vector.x, vector.y - num / 2f, magnitude + 1f, num), Texture2D.whiteTexture);
            }
            else
            {
                GUI.color = e;
                // Falls back to a white texture when the guide asset failed to load.
                GUI.DrawTexture(new Rect(vector.x, vector.y - num / 2f, magnitude + 0.4f, num), guideTexture ?? Texture2D.whiteTexture);
            }
        }
        finally
        {
            GUI.color = color;
            GUI.matrix = matrix;
        }
    }
    private static bool SamePoint(GuidePoint a, GuidePoint b)
    {
        return a.X == b.X && a.Y == b.Y;
    }
    /// <summary>
    /// Uses a 3200-pixel budget, every segment and no off-map cut-off, and drops the stop segment
    /// index.
    /// </summary>
    public static List<GuidePoint> TracePath(List<GuidePoint> a, Func<int, int, bool> b, Func<int, int, int> c, out bool e, bool f = false, bool g = false)
    {
        int num;
        return TracePath(a, b, c, out e, f, g, 3200, 0, false, out num);
    }
    /// <summary>
    /// Walks the polyline cell by cell and returns the visible part. b tests terrain unless g is
    /// true; c classes units as 0, 1 or 2, any nonzero stops the walk unless f is true, and 2 sets
    /// e. m is the budget, n limits the segments, p enables the off-map cut-off, and r gets the
    /// segment index of a terrain or unit stop, else -1.
    /// </summary>
    internal static List<GuidePoint> TracePath(List<GuidePoint> a, Func<int, int, bool> b, Func<int, int, int> c, out bool e, bool f, bool g, int m, int n, bool p, out int r)
    {
        r = -1;
        List<GuidePoint> list = new List<GuidePoint>();
        e = false;
        if (a == null || a.Count == 0)
        {
            return list;
        }
        list.Add(a[0]);
        // The budget is capped at 3200 and each finished segment pays its Euclidean length.
        double num = (double)Math.Min(3200, m);
        // Segments walked: n when positive (at most Count - 1), else all; a single point gives 0,
        // handled as one check of that point.
        int num2 = (n > 0) ? Math.Min(n, a.Count - 1) : (a.Count - 1);
        for (int i = 1; i <= Math.Max(1, num2); i++)
        {
            GuidePoint start = a[i - 1];
            GuidePoint end = (num2 == 0) ? start : a[i];
            // With p set, the walk ends once a segment starts more than 200 pixels left or right
            // of the map or 1000 above or below it.
            if (p && (start.X < -200 || start.X > MapManager.MapWidth + 200 || start.Y < -1000 || start.Y > MapManager.MapHeight + 1000))
            {
                break;
            }
            // Bresenham set-up: num7 is the major axis length, num10 the minor, num11 the error
            // term starting at half the major. E.g. dx 4, dy 2 visits (0,0), (1,1), (2,1), (3,2),
            // (4,2), so the end cell is checked too.
            int num3 = end.X - start.X;
            int num4 = end.Y - start.Y;
            int num5 = Math.Abs(num3);
            int num6 = Math.Abs(num4);
            int num7 = Math.Max(num5, num6);
            int num8 = Math.Sign(num3);
            int num9 = Math.Sign(num4);
            int num10 = Math.Min(num5, num6);
            int num11 = num7 >> 1;
            GuidePoint cursor = start;
            GuidePoint previous = start;
            for (int j = 0; j <= num7; j++)
            {
                double num12 = (double)(cursor.X - start.X);
                double num13 = (double)(cursor.Y - start.Y);
                // Crossing the remaining budget, measured straight from the segment start, ends
                // the trace at the last cell inside it, added only if it differs from the segment
                // start.
                if (num12 * num12 + num13 * num13 > num * num)
                {
                    if (!SamePoint(start, previous))
                    {
                        list.Add(previous);
                    }
                    return list;
                }
                // A terrain stop keeps the blocked cell itself as the last point.
                if (!g && b != null && b(cursor.X, cursor.Y))
                {
                    r = i;
                    list.Add(cursor);
                    return list;
                }
                // A 2 marks the path as touching an enemy even when f lets it pass through.
                int num14 = (c == null) ? 0 : c(cursor.X, cursor.Y);
                if (num14 == 2)
                {
                    e = true;
                }
                if (num14 != 0 && !f)
                {
                    r = i;
                    list.Add(cursor);
                    return list;
                }
                previous = cursor;
                num11 += num10;
                if (num11 >= num7)
                {
                    num11 -= num7;
                    cursor = new GuidePoint(cursor.X + num8, cursor.Y + num9);
                }
                else
                {
                    cursor = ((num5 > num6) ? new GuidePoint(cursor.X + num8, cursor.Y) : new GuidePoint(cursor.X, cursor.Y + num9));
                }
            }
            if (num2 == 0)
            {
                break;
            }
            // Each finished segment appends its exact end point, then pays its length; e.g. budget
            // 100 after a 60-pixel segment leaves 40.
            list.Add(end);
            num -= Math.Sqrt((double)num3 * (double)num3 + (double)num4 * (double)num4);
            if (num <= 0.0)
            {
                break;
            }
        }
        return list;
    }
    /// <summary>
    /// With a real item (not negative, not 100) and c false the item alone decides; otherwise only
    /// mode 6 does. DrawGuides turns a true result into skipping the terrain test.
    /// </summary>
    public static bool ShouldUseShortCurve(int a, int b, bool c)
    {
        if (b >= 0 && b != 100 && !c)
        {
            switch (b)
            {
            case 18:
            case 20:
            case 23:
            case 24:
            case 26:
                return true;
            }
            return false;
        }
        return a == 6;
    }
    /// <summary>
    /// Same selection with items 1, 18, 23, 24 and mode 5; DrawGuides turns a true result into
    /// passing through units.
    /// </summary>
    public static bool ShouldUseLongCurve(int a, int b, bool c)
    {
        if (b >= 0 && b != 100 && !c)
        {
            switch (b)
            {
            case 1:
            case 18:
            case 23:
            case 24:
                return true;
            }
            return false;
        }
        return a == 5;
    }
    /// <summary>
    /// Classes map point (b, c) for unit a: 2 for an enemy health bar or an enemy footprint, 1 for
    /// a same-team footprint, 0 otherwise; the first matching unit in list order decides.
    /// </summary>
    private static int CountBlockingUnits(Player a, int b, int c)
    {
        if (PlayerManager.Players == null)
        {
            return 0;
        }
        if (EnemyHealthBars.HasBarAt(a, b, c))
        {
            return 2;
        }
        using (IEnumerator<Player> enumerator = ((IEnumerable<Player>)PlayerManager.Players).GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                Player other = enumerator.Current;
                // Counted units are named, alive, not in State 5 and not hidden; a itself counts
                // unless its Mode is 2 or 5, and with eph set any unit sharing a's NameText is
                // skipped.
                if (other != null && CharacterDisplay.IsNamed(other) && other.Hp > 0 && other.State != 5 && !other.IsHidden && (other != a || (a.Mode != 2 && a.Mode != 5)) && (!a.eph || other.NameText != a.NameText))
                {
                    int num;
                    int num2;
                    GetUnitFootprint(other, out num, out num2);
                    // The footprint is num wide centred on PosX and num2 high ending just above
                    // PosY; e.g. 24x24 at (100, 200) covers x 88..111 and y 176..199.
                    if (b >= other.PosX - num / 2 && b < other.PosX - num / 2 + num && c >= other.PosY - num2 && c < other.PosY)
                    {
                        if (other.Team != a.Team)
                        {
                            return 2;
                        }
                        return 1;
                    }
                }
            }
        }
        return 0;
    }
    /// <summary>
    /// 24x24 unless concealed, in which case the first matching rule in order picks another size.
    /// </summary>
    internal static void GetUnitFootprint(Player a, out int b, out int c)
    {
        b = (c = 24);
        if (!a.IsConcealed)
        {
            return;
        }
        if (a.Id == -54 || a.Id == -55)
        {
            b = (c = 48);
            return;
        }
        if (a.eub == 3)
        {
            b = 100;
            c = 60;
            return;
        }
        if (a.Id == -58 && a.HeadSlot == -1 && a.BodySlot == 177)
        {
            b = (c = 17);
            return;
        }
        if (PortraitRenderer.IsSpecialUnit(a))
        {
            b = (c = 28);
        }
    }
    /// <summary>
    /// a is the item, b and c the origin, e the angle, f the power, g and m the wind. Listed items
    /// return a custom path or fall through to one standard guide with wind percent num and gravity
    /// num2; any other item, including -1, gives null.
    /// </summary>
    public static List<Guide> BuildGuides(int a, int b, int c, int e, int f, int g, int m)
    {
        // GuideIgnoresWind on the current unit zeroes wind here as well as in SimulateGuide.
        if (PlayerManager.GetCurrentPlayer() != null && PlayerManager.GetCurrentPlayer().GuideIgnoresWind)
        {
            g = (m = 0);
        }
        List<Guide> list = new List<Guide>();
        int num = 0;
        // Defaults of no wind effect and gravity 80 serve items 1, 5, 8, 28 and 31 as they are.
        int num2 = 80;
        switch (a)
        {
        case 1:
        case 5:
        case 8:
        case 28:
        case 31:
            break;
        case 6:
            num = 70;
            num2 = 90;
            break;
        case 7:
            num = 70;
            num2 = 80;
            break;
        case 9:
            num = 70;
            num2 = 70;
            break;
        case 11:
            num2 = 100;
            break;
        case 16:
            num = 10;
            num2 = 50;
            break;
        case 17:
            num = 50;
            num2 = 120;
            break;
        case 19:
            num = 30;
            num2 = 60;
            break;
        case 20:
            num2 = 60;
            break;
        case 21:
            num = 20;
            num2 = 100;
            break;
        case 22:
            num2 = 20;
            break;
        case 25:
        case 27:
            num = 5;
            num2 = 60;
            break;
        case 26:
            num = 10;
            num2 = 100;
            break;
        case 29:
            num = 6;
            num2 = 60;
            break;
        case 30:
            // Three guides at -5, 0 and +5 degrees with raw power, a 20-pixel launch offset, 70%
            // wind and gravity 70.
            for (int i = -5; i <= 5; i += 5)
            {
                AddGuide(list, b, c, e + i, f, 20, 70, 70, g, m, 0);
            }
            return list;
        case 18:
        {
            // Rolls along terrain instead of flying: 4 pixels right per step when the angle is at
            // least 89, else left, for up to f*3+1 steps.
            Guide guide = new Guide();
            int num4 = b + (40 * GameUtil.Cos(e) >> 10) + ((e >= 89) ? -1 : 1);
            int num5 = c - 12 - (40 * GameUtil.Sin(e) >> 10);
            // num6 is the fall speed: each step it grows by one and the point drops that many
            // pixels unless terrain comes first, which resets it; free fall goes 1, 2, 3 pixels.
            int num6 = 0;
            guide.Points.Add(new GuidePoint(num4, num5));
            for (int k = 0; k <= f * 3; k++)
            {
                num6++;
                for (int l = 0; l < num6; l++)
                {
                    if (BattleScene.Map != null && BattleScene.Map.HitTest(num4, num5))
                    {
                        num6 = 0;
                        break;
                    }
                    num5++;
                }
                int num7 = num4;
                num4 += ((e >= 89) ? 4 : -4);
                // Terrain 5 pixels above the new position cancels the horizontal move.
                if (BattleScene.Map != null && BattleScene.Map.HitTest(num4, num5 - 5))
                {
                    num4 = num7;
                }
                else
                {
                    // Otherwise climbs by the largest step from 4 down to 0 that lands on terrain.
                    for (int step = 4; step >= 0; step--)
                    {
                        if (BattleScene.Map != null && BattleScene.Map.HitTest(num4, num5 - step))
                        {
                            num5 -= step;
                            break;
                        }
                    }
                }
                guide.Points.Add(new GuidePoint(num4, num5));
                // Stops once the point is 100 pixels below the map.
                if (num5 > MapManager.MapHeight + 100)
                {
                    break;
                }
            }
            list.Add(guide);
            return list;
        }
        case 23:
        {
            Guide guide2 = new Guide();
            guide2.Points.Add(new GuidePoint(b, c));
            // Drops four pixels per power unit; e.g. power 10 gives 40 pixels.
            guide2.Points.Add(new GuidePoint(b, c + Mathf.Clamp(f, 1, 30) * 4));
            list.Add(guide2);
            return list;
        }
        case 24:
        {
            Guide guide3 = new Guide();
            guide3.Points.Add(new GuidePoint(b, c - 12));
            guide3.Points.Add(new GuidePoint(b, c - 10));
            list.Add(guide3);
            return list;
        }
        default:
            return null;
        }
        // Standard guide with power clamped to 1..30 and a 40-pixel launch offset.
        int num8 = Mathf.Clamp(f, 1, 30);
        Guide added = AddGuide(list, b, c, e, num8, 40, num, num2, g, m, 0);
        // Item 20 with power 4 or more limits the drawn trace to power/2 - 1 segments; e.g. power
        // 10 draws 4.
        if (a == 20 && num8 >= 4)
        {
            added.BranchIndex = num8 / 2 - 1;
        }
        return list;
    }
    /// <summary>
    /// a is the kind from DrawGuides, f the main and g the second power, both clamped to 1..30, m
    /// and n the wind, and p widens kind 2; unlisted kinds give an empty list.
    /// </summary>
    public static List<Guide> BuildGuideSet(int a, int b, int c, int e, int f, int g, int m, int n, bool p)
    {
        f = Math.Max(1, Math.Min(30, f));
        g = Math.Max(1, Math.Min(30, g));
        List<Guide> list = new List<Guide>();
        switch (a)
        {
        case 0:
        case 13:
            // After the power, AddGuide takes launch offset, wind percent, gravity, the two wind
            // values and the SimulateGuide mode.
            AddGuide(list, b, c, e, f, 40, 80, 100, m, n, 0);
            break;
        case 12:
            // Zero wind values make kind 12 ignore wind.
            AddGuide(list, b, c, e, f, 40, 0, 100, 0, 0, 0);
            break;
        case 1:
        case 14:
        case 16:
            AddGuide(list, b, c, e, f, 40, 50, 50, m, n, 0);
            break;
        case 2:
        {
            // Centre guide plus pairs at 5-degree steps: three guides, or seven when p is set.
            AddGuide(list, b, c, e, f, 20, 80, 60, m, n, 0);
            int num = 1;
            while (num < (p ? 4 : 2))
            {
                AddGuide(list, b, c, e + num * 5, f, 20, 80, 60, m, n, 0);
                AddGuide(list, b, c, e - num * 5, f, 20, 80, 60, m, n, 0);
                num++;
            }
            break;
        }
        case 3:
        case 17:
        case 19:
            // Four guides at -6, -2, +2 and +6 degrees.
            for (int i = -6; i <= 6; i += 4)
            {
                AddGuide(list, b, c, e + i, f, 40, 40, 90, m, n, 0);
            }
            break;
        case 4:
            AddGuide(list, b, c, e, f, 40, 50, 80, m, n, 0);
            break;
        case 5:
            AddGuide(list, b, c, e, f, 40, 30, 90, m, n, 0);
            AddGuide(list, b, c, e, f, 40, 50, 90, m, n, 0);
            break;
        case 6:
        case 8:
        {
            // Kinds 6 and 8 branch at step g of the main guide; g is at least 1 and mode-0
            // simulations hold 181 points, so that index exists.
            bool flag = a == 8;
            Guide guide = AddGuide(list, b, c, e, f, 40, flag ? 30 : 20, flag ? 100 : 50, m, n, 0);
            guide.HasBranch = true;
            guide.IsRedirect = flag;
            if (flag)
            {
                guide.BranchIndex = g;
            }
            GuidePoint point = guide.Points[g];
            if (flag)
            {
                AddRedirectGuides(list, point, b, c, e, f, m, n);
            }
            else
            {
                // Kind 6 adds a falling extra guide from 8 pixels below the branch point with no
                // starting speed, 20% wind and gravity 50, prefixed by the branch point so it
                // joins the main path.
                Guide guide2 = SimulateGuide(point.X, point.Y + 8, 0, 0, m * 20 / 100, n * 20 / 100, 50, 0, 0);
                guide2.Points.Insert(0, point);
                guide2.IsExtra = true;
                list.Add(guide2);
            }
            break;
        }
        case 7:
        case 15:
            // Mode 1 bends the horizontal velocity back after the apex.
            AddGuide(list, b, c, e, f, 40, 10, 50, m, n, 1);
            break;
        case 9:
            // Power plus 5 and mode 2, so the path turns into a straight line once it starts
            // descending.
            AddGuide(list, b, c, e, f + 5, 40, 40, 70, m, n, 2);
            break;
        case 11:
            AddGuide(list, b, c, e, f, 40, 30, 90, m, n, 0);
            AddGuide(list, b, c, e, f, 40, 40, 90, m, n, 0);
            AddGuide(list, b, c, e, f, 40, 50, 90, m, n, 0);
            break;
        case 18:
            // Fixed power 30 without wind or gravity draws a straight line along the aim angle.
            AddGuide(list, b, c, e, 30, 40, 0, 0, 0, 0, 0);
            break;
        }
        return list;
    }
    /// <summary>
    /// Adds three extra guides fanned at -15, 0 and +15 degrees from b, each launched 20 pixels out
    /// with velocity shifted by 11 bits (half the usual scale), 30% wind and gravity 100.
    /// </summary>
    private static void AddRedirectGuides(List<Guide> a, GuidePoint b, int c, int e, int f, int g, int m, int n)
    {
        // The base direction is the aim angle plus the normalised angle from b back to the origin
        // (c, e), becoming 180 minus that sum when the aim angle is below 90.
        int num = f + GameUtil.NormalizeAngle(GameUtil.Atan2Degrees(c - b.X, e - b.Y));
        if (f < 90)
        {
            num = 180 - num;
        }
        for (int i = -15; i <= 15; i += 15)
        {
            int num2 = num + i;
            Guide guide = SimulateGuide(b.X + (20 * GameUtil.Cos(num2) >> 10), b.Y - 12 - (20 * GameUtil.Sin(num2) >> 10), g * GameUtil.Cos(num2) >> 11, -(g * GameUtil.Sin(num2) >> 11), m * 30 / 100, n * 30 / 100, 100, 0, 0);
            guide.IsExtra = true;
            a.Add(guide);
        }
    }
    /// <summary>
    /// Launch point is g pixels out along angle e and 12 up from (b, c); velocity is power f along
    /// the angle with the sine negated, and wind rates are p and r times m percent.
    /// </summary>
    private static Guide AddGuide(List<Guide> a, int b, int c, int e, int f, int g, int m, int n, int p, int r, int s = 0)
    {
        Guide guide = SimulateGuide(b + (g * GameUtil.Cos(e) >> 10), c - 12 - (g * GameUtil.Sin(e) >> 10), f * GameUtil.Cos(e) >> 10, -(f * GameUtil.Sin(e) >> 10), p * m / 100, r * m / 100, n, s, f);
        a.Add(guide);
        return guide;
    }
    /// <summary>
    /// Runs at most 180 steps, so a guide has at most 181 points. With GuideIgnoresWind set on the current unit,
    /// wind is zeroed.
    /// </summary>
    private static Guide SimulateGuide(int a, int b, int c, int e, int f, int g, int m, int n, int p = 0)
    {
        Guide guide = new Guide();
        guide.Points.Add(new GuidePoint(a, b));
        if (PlayerManager.GetCurrentPlayer() != null && PlayerManager.GetCurrentPlayer().GuideIgnoresWind)
        {
            f = (g = 0);
        }
        // Launch point kept for mode 2, which aims its straight line from here.
        int num = a;
        int num2 = b;
        // Accumulators in hundredths for wind X, wind Y and gravity carry whole units into the
        // velocity and keep the signed remainder; e.g. gravity 80 gives 80, 160→60, 140→40,
        // 120→20, 100→0, adding 4 to the vertical speed every 5 steps.
        int num3 = 0;
        int num4 = 0;
        int num5 = 0;
        // Mode 1 state: -1 before descent, 0 for the step after descent begins, then 1.
        int num6 = -1;
        // Records whether the shot started leftward or without horizontal speed, which sets the
        // sign of mode 1's push.
        bool flag = c <= 0;
        bool flag2 = false;
        for (int i = 1; i <= 180; i++)
        {
            int num7 = a;
            int num8 = b;
            a += c;
            b += e;
            guide.Points.Add(new GuidePoint(a, b));
            // The first effect sprite whose range X-5..X+10 contains the new x cuts both velocity
            // components by 2 for this step.
            if (ShootingController.HasSprites)
            {
                for (int j = 0; j < ShootingController.Effects.GetCount(); j++)
                {
                    SpinningSprite sprite = (SpinningSprite)ShootingController.Effects.GetAt(j);
                    if (a >= sprite.X - 5 && a <= sprite.X + 10)
                    {
                        c -= 2;
                        e -= 2;
                        break;
                    }
                }
            }
            num3 += f;
            num4 += g;
            num5 += m;
            if (Math.Abs(num3) >= 100)
            {
                c += num3 / 100;
                num3 %= 100;
            }
            if (Math.Abs(num4) >= 100)
            {
                e += num4 / 100;
                num4 %= 100;
            }
            if (Math.Abs(num5) >= 100)
            {
                e += num5 / 100;
                num5 %= 100;
            }
            // Positive vertical velocity means descending, since launches negate the sine term and
            // gravity adds.
            if (e > 0)
            {
                flag2 = true;
            }
            // Mode 1 pushes x velocity by 1 toward +x for leftward or zero starts (toward -x
            // otherwise) one step after descent begins, then by 2 on each later step.
            if (n == 1)
            {
                if (num6 == 0)
                {
                    c += (flag ? 1 : -1);
                    num6 = 1;
                }
                else if (num6 == 1)
                {
                    c += (flag ? 2 : -2);
                }
                else if (flag2)
                {
                    num6 = 0;
                }
            }
            else if (n == 2 && flag2)
            {
                // Mode 2 aims from the launch point through the current point at speed p+5,
                // records that point as BranchPoint, drops it from Points and backs up one step;
                // clearing wind, gravity and n leaves a straight line and keeps this from running
                // again.
                int num9 = GameUtil.Atan2Degrees(a - num, b - num2);
                c = (p + 5) * GameUtil.Cos(num9) >> 10;
                e = -(((p + 5) * GameUtil.Sin(num9) >> 10));
                guide.BranchPoint = new GuidePoint(a, b);
                guide.Points.RemoveAt(guide.Points.Count - 1);
                guide.SplitIndex = guide.Points.Count - 1;
                a = num7;
                b = num8;
                num5 = (num4 = (num3 = (m = (g = (f = (n = 0))))));
            }
        }
        return guide;
    }
    internal static bool IsBlockedCell(int a, int b)
    {
        // With no map loaded no cell is blocked.
        return BattleScene.Map != null && BattleScene.Map.HitTest(a, b);
    }
    public struct GuidePoint
    {
        public GuidePoint(int a, int b)
        {
            this.X = a;
            this.Y = b;
        }
        public int X;
        public int Y;
    }
    /// <summary>
    /// Points holds the launch point and each step; SplitIndex (-1 when unsplit) and BranchPoint
    /// come from mode 2, while HasBranch, BranchIndex, IsRedirect and IsExtra steer how DrawGuides
    /// traces and draws the guide.
    /// </summary>
    public class Guide
    {
        public bool IsExtra;
        public bool HasBranch;
        public int BranchIndex;
        public GuidePoint BranchPoint;
        public bool IsRedirect;
        public readonly List<GuidePoint> Points = new List<GuidePoint>();
        public int SplitIndex = -1;
    }
    /// <summary>
    /// Closure object that holds the unit for the unit-blocking delegate.
    /// </summary>
    private sealed class BlockContext
    {
        public Player Unit;
        internal int CountBlockingAt(int x, int y)
        {
            return GuideRenderer.CountBlockingUnits(Unit, x, y);
        }
    }
}
/// <summary>
/// Twenty-one named integer constants with values 0 through 20.
/// </summary>
public class GuideKinds
{
    public const int GuideKind0 = 0;
    public const int GuideKind1 = 1;
    public const int GuideKind2 = 2;
    public const int GuideKind3 = 3;
    public const int GuideKind4 = 4;
    public const int GuideKind5 = 5;
    public const int GuideKind6 = 6;
    public const int GuideKind7 = 7;
    public const int GuideKind8 = 8;
    public const int GuideKind9 = 9;
    public const int GuideKind10 = 10;
    public const int GuideKind11 = 11;
    public const int GuideKind12 = 12;
    public const int GuideKind13 = 13;
    public const int GuideKind14 = 14;
    public const int GuideKind15 = 15;
    public const int GuideKind16 = 16;
    public const int GuideKind17 = 17;
    public const int GuideKind18 = 18;
    public const int GuideKind19 = 19;
    public const int GuideKind20 = 20;
}
