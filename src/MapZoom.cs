/*
 * Turns a 0..1 zoom level into a draw scale between 1 and the scale at which the whole map fits
 * the screen. It also keeps scrolling, pointer positions, rotation and culling consistent with
 * that scale. RunScaled sets the GUI matrix and the scaling and activeScale flags for one draw
 * call, and EffectiveScale, RotateGui and AdjustCullRect read those flags while it runs.
 * RunUnscaled maps touch coordinates back through the same scale for input code, and SetZoom
 * clamps the level and re-clamps the view offset.
 */
using UnityEngine;

public static class MapZoom
{
    private static float zoom;
    private static bool hasOverridePointer;
    private static bool scaling;
    private static float activeScale;
    private static Vector2 overridePointer;

    public static bool IsScalingActive => scaling;
    public static bool CanZoom => GameMain.GameScreenView != null && GameMain.CurrentScreen == GameMain.GameScreenView && CursorController.CurrentMode != 0 && string.IsNullOrEmpty(BattleScene.ResultText);
    public static float CurrentZoom => zoom;
    /// <summary>
    /// True only when fully zoomed while the actor commands follow a target or blend; scroll
    /// clamping is skipped in that state.
    /// </summary>
    internal static bool IsOverlayActive => IsZoomedIn && BattleScene.ActorCommands != null && (BattleScene.ActorCommands.IsFollowingTarget || BattleScene.ActorCommands.IsBlending);
    /// <summary>
    /// Zoom 1 means full fit scale; any smaller level does not count as zoomed in.
    /// </summary>
    internal static bool IsZoomedIn => zoom >= 1f && CanZoom && !GameMain.GameScreenView.IsIntroPlaying;

    public static float ComputeFitScale(float screenWidth, float screenHeight, float mapWidth, float mapHeight)
    {
        // Degenerate sizes give 1. The result never exceeds 1, so the map is only ever shrunk, and
        // a 2-unit margin is kept. Example: screen 960x540 and map 1918x2000 give min(958/1918 ≈
        // 0.4995, 538/2000 = 0.269) = 0.269.
        if (screenWidth <= 0f || screenHeight <= 0f || mapWidth <= 0f || mapHeight <= 0f) return 1f;
        return Mathf.Min(1f, Mathf.Min(Mathf.Max(1f, screenWidth - 2f) / mapWidth, Mathf.Max(1f, screenHeight - 2f) / mapHeight));
    }

    public static float EffectiveScale
    {
        get
        {
            // Inside RunScaled the captured scale is returned, so every read during that draw sees
            // the same value.
            if (scaling) return activeScale;
            if (!CanZoom || GameMain.GameScreenView.IsIntroPlaying) return 1f;
            // Linear blend; for example, zoom 0.5 with a fit scale of 0.269 gives about 0.635.
            return Mathf.Lerp(1f, ComputeFitScale(GameMain.ScreenWidth, GameMain.ScreenHeight, MapManager.MapWidth, MapManager.MapHeight), zoom);
        }
    }

    public static Vector2 RenderSize
    {
        // While RunUnscaled runs, this returns the raw pointer it saved; otherwise it returns the
        // current touch coordinates.
        get => hasOverridePointer ? overridePointer : new Vector2(GameMain.TouchX, GameMain.TouchY);
    }

    public static Rect ScaledViewRect
    {
        get
        {
            // Scaling happens about the screen centre, so the visible rect grows equally on both
            // sides of the normal view. For example, k = 0.5 on a 960-wide screen gives w = 1920,
            // starting 480 left of ViewX.
            var k = EffectiveScale;
            var w = GameMain.ScreenWidth / k;
            var h = GameMain.ScreenHeight / k;
            return new Rect(
                CursorController.ViewX + (GameMain.ScreenWidth - w) * 0.5f,
                CursorController.ViewY + (GameMain.ScreenHeight - h) * 0.5f,
                w,
                h);
        }
    }

    public static Vector2 ComputeScrollRange(float viewSize, float mapSize, float scale, float minOffset)
    {
        // If the scaled view covers the whole map, both ends are equal and the map is centred.
        // Otherwise the view sees r extra units on each side of its unscaled rect, so the offset
        // range is pulled in by r. Example: view 960, map 3000 and scale 0.5 give visible 1920, r
        // = 480 and a range of 480..1560 with minOffset 0.
        var visible = viewSize / scale;
        if (visible >= mapSize) return new Vector2((mapSize - viewSize) * 0.5f, (mapSize - viewSize) * 0.5f);
        var r = (visible - viewSize) * 0.5f;
        return new Vector2(minOffset + r, mapSize - viewSize - r);
    }

    public static void ClampScrollOffset()
    {
        // Skipped when zooming is unavailable, the overlay is active, the scale is effectively 1
        // or the map has no size.
        if (!CanZoom || IsOverlayActive || EffectiveScale >= 0.99999f || MapManager.MapWidth <= 0 || MapManager.MapHeight <= 0) return;
        var q = ClampOffset(CursorController.ViewX, CursorController.ViewY);
        // The previous positions are set as well, so they match the clamped view.
        CursorController.ViewX = CursorController.PrevX = q.x;
        CursorController.ViewY = CursorController.PrevY = q.y;
    }

    internal static Vector2Int ClampOffset(int x, int y)
    {
        var xRange = ComputeScrollRange(GameMain.ScreenWidth, MapManager.MapWidth, EffectiveScale, 0f);
        // The vertical range starts from -1000 instead of 0, allowing the view 1000 more units
        // above the map than the horizontal range allows to the left.
        var yRange = ComputeScrollRange(GameMain.ScreenHeight, MapManager.MapHeight, EffectiveScale, -1000f);
        return new Vector2Int(
            Mathf.RoundToInt(Mathf.Clamp(x, xRange.x, xRange.y)),
            Mathf.RoundToInt(Mathf.Clamp(y, yRange.x, yRange.y)));
    }

    public static void SetZoom(float value)
    {
        zoom = Mathf.Clamp01(value);
        // Velocity is zeroed so leftover scrolling does not move the view after the change.
        CursorController.VelX = CursorController.VelY = 0;
        ClampScrollOffset();
    }

    public static Vector2 UnscalePoint(Vector2 point)
    {
        var center = new Vector2(GameMain.ScreenWidth * 0.5f, GameMain.ScreenHeight * 0.5f);
        // Inverse of scaling about the centre; for example, scale 0.5, centre x 480 and point 580
        // give 680.
        return center + (point - center) / EffectiveScale;
    }

    public static void RunUnscaled(System.Action action)
    {
        // The action is not run at all while the launcher button owns the pointer.
        if (LauncherButton.IsInteractingThisFrame) return;
        var savedX = GameMain.TouchX;
        var savedY = GameMain.TouchY;
        var savedHasOverride = hasOverridePointer;
        var savedOverride = overridePointer;
        // The raw pointer goes into the override before the touch coordinates are replaced, so
        // RenderSize still reports it inside the action. The earlier override values are put back
        // afterwards.
        overridePointer = new Vector2(savedX, savedY);
        hasOverridePointer = true;
        var n = UnscalePoint(overridePointer);
        try
        {
            // Rounded because the touch fields are integers. They are restored in finally even if
            // the action throws.
            GameMain.TouchX = Mathf.RoundToInt(n.x);
            GameMain.TouchY = Mathf.RoundToInt(n.y);
            action();
        }
        finally
        {
            GameMain.TouchX = savedX;
            GameMain.TouchY = savedY;
            hasOverridePointer = savedHasOverride;
            overridePointer = savedOverride;
        }
    }

    public static Matrix4x4 RotateMatrix(Matrix4x4 matrix, float angle, Vector2 pivot)
    {
        var j = angle * Mathf.Deg2Rad;
        var cos = Mathf.Cos(j);
        var sin = Mathf.Sin(j);
        var rotation = Matrix4x4.identity;
        rotation.m00 = cos; rotation.m01 = -sin;
        rotation.m10 = sin; rotation.m11 = cos;
        // Sandwiches the rotation between translations so it turns about the pivot. It is
        // multiplied on the right, so it acts in the matrix's current local space.
        return matrix * Matrix4x4.Translate(new Vector3(pivot.x, pivot.y, 0)) * rotation *
               Matrix4x4.Translate(new Vector3(-pivot.x, -pivot.y, 0));
    }

    public static void RotateGui(float angle, Vector2 pivot)
    {
        // Under a shrinking scaled draw the rotation is composed directly into GUI.matrix;
        // otherwise Unity's RotateAroundPivot is used.
        if (scaling && activeScale < 0.99999f)
            GUI.matrix = RotateMatrix(GUI.matrix, angle, pivot);
        else
            GUIUtility.RotateAroundPivot(angle, pivot);
    }

    public static void AdjustCullRect(GuiPainter painter, ref int x, ref int y, ref int width, ref int height)
    {
        // Only a full-screen rect at the origin is rewritten, and only while drawing under a
        // shrinking scale.
        if (!scaling || activeScale >= 0.99999f || x != 0 || y != 0 || width != GameMain.ScreenWidth || height != GameMain.ScreenHeight) return;
        // Grows the rect to the area visible at activeScale, relative to the painter offset.
        // Floor, ceil and 2 extra units cover partial pixels. Example: a 960-wide screen at scale
        // 0.5 with zero offset gives x = -480 and width = 1922.
        x = Mathf.FloorToInt((GameMain.ScreenWidth - GameMain.ScreenWidth / activeScale) * 0.5f) - painter.GetOffsetX();
        y = Mathf.FloorToInt((GameMain.ScreenHeight - GameMain.ScreenHeight / activeScale) * 0.5f) - painter.GetOffsetY();
        width = Mathf.CeilToInt(GameMain.ScreenWidth / activeScale) + 2;
        height = Mathf.CeilToInt(GameMain.ScreenHeight / activeScale) + 2;
    }

    public static void RunScaled(GuiPainter painter, System.Action<GuiPainter> draw)
    {
        // Read before scaling is set, because once scaling is set EffectiveScale would return the
        // previous activeScale instead.
        var scale = EffectiveScale;
        var savedMatrix = GUI.matrix;
        var savedScaling = scaling;
        var savedScale = activeScale;
        scaling = true;
        activeScale = scale;
        try
        {
            // The pivot is the screen centre multiplied by the painter's UI scale, giving GUI
            // coordinates.
            GUIUtility.ScaleAroundPivot(new Vector2(scale, scale), new Vector2(GameMain.ScreenWidth * 0.5f, GameMain.ScreenHeight * 0.5f) * GuiPainter.uiScale);
            // Clears the painter's offset by adding its negation, then opens the clip to the full
            // screen. The same is done in finally, so the caller gets that reset state back.
            painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
            painter.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
            draw(painter);
        }
        finally
        {
            // Restores the outer matrix and flags, so nested calls unwind to the values they
            // found.
            GUI.matrix = savedMatrix;
            scaling = savedScaling;
            activeScale = savedScale;
            painter.AddOffset(-painter.GetOffsetX(), -painter.GetOffsetY());
            painter.SetClip(0, 0, GameMain.ScreenWidth, GameMain.ScreenHeight);
        }
    }
}
