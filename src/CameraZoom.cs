/*
 * Scales GUI drawing around a pivot at mid-width and 64% of screen height, using the larger of the
 * saved user zoom and the screen-to-map width ratio clamped to range. ApplyZoomMatrix first clamps
 * CursorController's ViewX and ViewY to the offsets visible at that scale. It then scales
 * GUI.matrix, but only while SceneDecor is enabled. UnscalePoint and RunWithScaledScreen map
 * points back through the same pivot.
 */
using System;
using UnityEngine;

public static class CameraZoom
{
    public const float MinZoom = 0.75f;

    public const float MaxZoom = 1.25f;

    private static float userZoom = Mathf.Clamp(PlayerPrefs.GetFloat("lobby-camera-zoom", 1f), MinZoom, MaxZoom);

    public static float Scale
    {
        get
        {
            // Example: screen width 960 and map width 800 give a target of 1.2, so with user zoom
            // 1 the scale is 1.2. Without decor or a map width the target is MinZoom, and the user
            // zoom alone decides.
            float target = SceneDecor.IsEnabled && TileMap.PixelWidth > 0 ? (float)GameMain.ScreenWidth / (float)TileMap.PixelWidth : MinZoom;
            return Mathf.Max(userZoom, Mathf.Clamp(target, MinZoom, MaxZoom));
        }
    }

    public static Vector2 ComputeClampRange(float view, float content, float scale)
    {
        // The Max guard keeps scale off zero. Example: view 960, content 1200 and scale 1.25 give
        // max -96 and availPan 336. When content is too narrow, both ends collapse to the centred
        // offset.
        float max = (view * 0.5f) * (1f / Mathf.Max(0.01f, scale) - 1f);
        float min = max;
        float availPan = content - view - max;
        if (availPan < min)
        {
            min = availPan = (content - view) * 0.5f;
        }
        return new Vector2(min, availPan);
    }

    public static void ClampZoom()
    {
        if (!SceneDecor.IsEnabled || TileMap.PixelWidth <= 0)
        {
            return;
        }
        Vector2 vector = ComputeClampRange(GameMain.ScreenWidth, TileMap.PixelWidth, Scale);
        // Rounds inward with a small tolerance; if no integer fits, the rounded midpoint is used.
        int num = Mathf.CeilToInt(vector.x - 0.001f);
        int num2 = Mathf.FloorToInt(vector.y + 0.001f);
        CursorController.ViewX = num <= num2 ? Mathf.Clamp(CursorController.ViewX, num, num2) : Mathf.RoundToInt((vector.x + vector.y) * 0.5f);
    }

    private static Vector2 Pivot => new Vector2(GameMain.ScreenWidth * 0.5f, GameMain.ScreenHeight * 0.64f);

    public static void SetZoom(float zoom)
    {
        zoom = Mathf.Round(Mathf.Clamp(zoom, MinZoom, MaxZoom) * 100f) / 100f;
        if (Mathf.Approximately(userZoom, zoom))
        {
            return;
        }
        userZoom = zoom;
        PlayerPrefs.SetFloat("lobby-camera-zoom", userZoom);
        ClampZoom();
    }

    public static Matrix4x4 ApplyZoomMatrix()
    {
        ClampZoom();
        if (SceneDecor.IsEnabled && TileMap.PixelWidth > 0)
        {
            float num = TileMap.PixelWidth * 1024f / 1536f;
            float num2 = 360f + num * 0.26f;
            float num3 = GameMain.ScreenHeight * 0.64f + GameMain.ScreenHeight * 0.36f / Scale;
            int a = Mathf.CeilToInt(360f - num * 0.89f - GameMain.ScreenHeight * 0.64f * (1f - 1f / Scale));
            int b = Mathf.FloorToInt(num2 - num3);
            InterfaceRenderer.UpdateScale(1f);
            float view = InterfaceRenderer.GuiOffsetY + (ChatPanel.AvailableHeight - 9f) * InterfaceRenderer.GuiScale;
            int num4 = Mathf.CeilToInt(360f - UnscalePoint(new Vector2(0f, view)).y);
            // The unscaled chat panel top raises the lower bound, and Max(a, b) keeps the upper
            // bound from dropping below a.
            CursorController.ViewY = Mathf.Clamp(Mathf.Max(CursorController.ViewY, num4), a, Mathf.Max(a, b));
        }
        // Captured before scaling and returned so the caller can put GUI.matrix back after
        // drawing.
        Matrix4x4 matrix = GUI.matrix;
        if (SceneDecor.IsEnabled)
        {
            GUIUtility.ScaleAroundPivot(new Vector2(Scale, Scale), Pivot * (float)GuiPainter.uiScale);
        }
        return matrix;
    }

    public static Vector2 UnscalePoint(Vector2 raw)
    {
        if (!SceneDecor.IsEnabled)
        {
            return raw;
        }
        return Pivot + (raw - Pivot) / Scale;
    }

    public static void RunWithScaledScreen(Action fn)
    {
        int dcy = GameMain.TouchX;
        int dcz = GameMain.TouchY;
        Vector2 vector = UnscalePoint(new Vector2(dcy, dcz));
        try
        {
            GameMain.TouchX = Mathf.RoundToInt(vector.x);
            GameMain.TouchY = Mathf.RoundToInt(vector.y);
            fn();
        }
        finally
        {
            GameMain.TouchX = dcy;
            GameMain.TouchY = dcz;
        }
    }
}
