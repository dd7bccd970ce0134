/*
 * Draws a motor-speed slider with minus, plus and reset buttons, and turns touches on it into
 * speed values. DrawSlider and HandleSliderInput share one layout measured in fractions of the
 * rect: the buttons sit below 15% and above 71% of the width, and the track runs from 18% to 69%.
 * HandleSliderInput keeps drag state for each slider in two-element arrays indexed by id. It reads
 * and clears static input flags resolved by reflection from the module of the passed type, then
 * invokes the resolved speed and move methods.
 */
using System;
using System.Reflection;
using UnityEngine;

public static class EnhanceSlider
{
    static GUIStyle _labelStyle;
    static bool[] _initialDrag = new bool[2];
    static bool[] _dragging = new bool[2];

    /// <summary>
    /// When entry 10 of GameMain.KeyPressed is set, it is cleared so it acts only once, and the
    /// battle chat panel is toggled.
    /// </summary>
    public static void ClearPendingRefresh(Type p)
    {
        if (GameMain.KeyPressed[10])
        {
            GameMain.KeyPressed[10] = false;
            BattleChatPanel.Toggle();
        }
    }

    /// <summary>
    /// Places the percentage label at fixed fractions of the slider rect, rounded to whole pixels;
    /// a rect at 0,0 sized 200 by 100 gives x 57, y 63, width 60, height 27.
    /// </summary>
    public static Rect GetHandleRect(Rect r, float s)
    {
        return new Rect(Mathf.Round(r.x + r.width * 0.285f), Mathf.Round(r.y + r.height * 0.63f), Mathf.Round(r.width * 0.3f), Mathf.Round(r.height * 0.27f));
    }

    static void MotorRect(Rect r, Color c, float radius)
    {
        GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill, true, 0f, c * GUI.color, 0f, radius);
    }

    public static void DrawSlider(Rect rect, float ratio, float rpm)
    {
        // The style is built once and reused; its text colour is set again before each label draw
        // below.
        if (_labelStyle == null)
        {
            _labelStyle = new GUIStyle();
            _labelStyle.font = FontManager.GetUiFont(false);
            _labelStyle.fontStyle = FontStyle.Bold;
            _labelStyle.alignment = TextAnchor.MiddleCenter;
            _labelStyle.normal.textColor = new Color(1f, 0.94f, 0.8f);
            _labelStyle.clipping = TextClipping.Clip;
            _labelStyle.padding = new RectOffset();
        }
        Color old = GUI.color;
        ButtonSkin.DrawFrame(rect);
        ButtonSkin.DrawLabeledFrame("−", new Rect(rect.x + rect.width * 0.045f, rect.y + rect.height * 0.22f, rect.width * 0.095f, rect.height * 0.43f));
        ButtonSkin.DrawLabeledFrame("+", new Rect(rect.x + rect.width * 0.73f, rect.y + rect.height * 0.22f, rect.width * 0.095f, rect.height * 0.43f));
        ButtonSkin.DrawLabeledFrame("↻", new Rect(rect.x + rect.width * 0.87f, rect.y + rect.height * 0.22f, rect.width * 0.095f, rect.height * 0.43f));
        float left = rect.x + rect.width * 0.18f, right = rect.x + rect.width * 0.69f;
        float knobX = Mathf.Lerp(left, right, Mathf.Clamp01(ratio)), y = rect.y + rect.height * 0.43f;
        float h = rect.height * 0.19f;
        MotorRect(new Rect(left, y - rect.height * 0.065f, right - left, rect.height * 0.13f), new Color(0.005f, 0.06f, 0.08f), rect.height * 0.05f);
        MotorRect(new Rect(left, y - rect.height * 0.055f, knobX - left, rect.height * 0.11f), new Color(0f, 0.85f, 0.88f), rect.height * 0.05f);
        MotorRect(new Rect(knobX - h, y - h, h * 2f, h * 2f), new Color(0.73f, 0.8f, 0.82f), h);
        MotorRect(new Rect(knobX - h * 0.76f, y - h * 0.76f, h * 1.52f, h * 1.52f), new Color(0f, 0.7f, 0.76f), h);
        for (int i = -1; i <= 1; i++)
            MotorRect(new Rect(knobX + i * h * 0.35f - h * 0.06f, y - h * 0.36f, h * 0.12f, h * 0.72f), new Color(0f, 0.43f, 0.49f), h * 0.06f);
        Rect label = GetHandleRect(rect, ratio);
        _labelStyle.fontSize = Mathf.Max(11, Mathf.RoundToInt(label.height * 0.9f));
        string speed = Mathf.RoundToInt(rpm) + "%";
        // Draws the text once in near-black one pixel lower and then in cream on top, which gives
        // a drop shadow.
        _labelStyle.normal.textColor = new Color(0f, 0f, 0f, 0.95f);
        GUI.Label(new Rect(label.x, label.y + 1f, label.width, label.height), speed, _labelStyle);
        _labelStyle.normal.textColor = new Color(1f, 0.96f, 0.84f);
        GUI.Label(label, speed, _labelStyle);
        GUI.color = old;
    }

    public static bool HandleSliderInput(Type p, int setMotorSpeedIndex, int startMoveIndex, Rect pos, Vector2 touchPos, bool mainTouch, int id, float r)
    {
        // A touch that is not the main one, or an open chat panel for slider 0, drops any drag on
        // this slider and reports the input as not handled.
        if (!mainTouch || id == 0 && BattleChatPanel.ShouldShow())
        {
            _initialDrag[id] = _dragging[id] = false;
            return false;
        }
        var m = p.Module;
        var down = m.ResolveField(67109629);
        var mainDown = m.ResolveField(67109626);
        var upNow = m.ResolveField(67109628);
        bool wasDown = (bool)down.GetValue(null);
        bool mainWasDown = (bool)mainDown.GetValue(null);
        bool upWasNow = (bool)upNow.GetValue(null);
        // A fresh press inside the slider picks an action by its horizontal position. The left 15%
        // steps r down, right of 85% resets it (0 for slider 0, 1 for slider 1), 71% to 85% steps
        // it up, and anywhere else starts a track drag. Steps are 0.1 for slider 0 and 0.05 for
        // slider 1.
        if (wasDown && pos.Contains(touchPos))
        {
            _dragging[id] = true;
            float rel = (touchPos.x - pos.x) / pos.width;
            if (rel < 0.15f)
                r -= id == 0 ? 0.1f : 0.05f;
            else if (rel > 0.85f)
                r = id == 0 ? 0f : 1f;
            else if (rel > 0.71f)
                r += id == 0 ? 0.1f : 0.05f;
            else
                _initialDrag[id] = true;
        }
        if (!_dragging[id])
            return false;
        if (_initialDrag[id])
        {
            // Maps the track span, 18% to 69% of the width, to 0..1, and slider 1 then spans 0.75
            // to 1.25. With width 200 at x 0 and a touch at x 87, (87 − 36) / 102 = 0.5, so r is
            // 0.5 or 1.0.
            float track = Mathf.Clamp01((touchPos.x - pos.x - pos.width * 0.18f) / (pos.width * 0.51f));
            r = id == 0 ? track : 0.75f + track * 0.5f;
        }
        m.ResolveMethod(setMotorSpeedIndex).Invoke(null, new object[] { r });
        // Clears the press and release flags so the same touch is not handled a second time.
        down.SetValue(null, false);
        upNow.SetValue(null, false);
        // Once the main press has ended or a release has arrived, the move method runs and the
        // drag ends; until then the speed is updated on every call.
        if (!mainWasDown | upWasNow)
            m.ResolveMethod(startMoveIndex).Invoke(null, null);
        if (!mainWasDown | upWasNow)
            _initialDrag[id] = _dragging[id] = false;
        return true;
    }
}
