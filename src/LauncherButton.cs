/*
 * Draws a draggable round "Auto" button inside the screen's safe area and handles its input. Its
 * position is stored as fractions of the safe area inset by the radius, so it survives resolution
 * changes, and it is reloaded from preferences on every call while not pressed. A press and
 * release inside the circle opens BossAutoRental. Moving past a threshold turns the press into a
 * drag, which moves the button and saves the new position on release. IsInteractingThisFrame stays
 * true during a press and on the release frame so other input code can stand aside.
 */
using UnityEngine;

internal static class LauncherButton
{
    private const string PrefKeyX = "bossAuto.launcher.x";
    private const string PrefKeyY = "bossAuto.launcher.y";

    private static bool pressed;
    private static bool dragging;
    private static int pressControlId;
    /// <summary>
    /// Frame of the last release; starts at -1 so no frame matches before the first press.
    /// </summary>
    private static int releaseFrame = -1;
    private static Vector2 pressMouse;
    private static Vector2 pressCenter;
    private static Vector2 center;
    private static GUIStyle labelStyle;

    /// <summary>
    /// Also true on the release frame, so code checking it during that frame still treats the
    /// pointer as belonging to the button.
    /// </summary>
    internal static bool IsInteractingThisFrame => pressed || releaseFrame == Time.frameCount;

    private static Rect SafeRect
    {
        get
        {
            // Screen.safeArea is measured from the bottom-left. Flipping y gives the top-left GUI
            // coordinates the rest of the class uses.
            var area = Screen.safeArea;
            return new Rect(area.x, Screen.height - area.yMax, area.width, area.height);
        }
    }

    /// <summary>
    /// A safe height of 540 gives scale 1, clamped to 0.75..2; for example, 1080 gives 2 and 360
    /// gives 0.75.
    /// </summary>
    private static float UiScale => Mathf.Clamp(SafeRect.height / 540f, 0.75f, 2f);

    private static float ButtonSize => 42f * UiScale;

    private static Vector2 ClampToRect(Vector2 point, Rect rect, float margin)
    {
        return new Vector2(
            Mathf.Clamp(point.x, rect.xMin + margin, rect.xMax - margin),
            Mathf.Clamp(point.y, rect.yMin + margin, rect.yMax - margin));
    }

    /// <summary>
    /// Stored fractions map onto the range in which the centre keeps the whole button on screen.
    /// The defaults 0.94 and 0.2 place it near the right edge in the upper part. Example: for an
    /// area 0..1000 wide with margin 21, x = 21 + 0.94 * 958 ≈ 921.5.
    /// </summary>
    private static Vector2 LoadPosition(Rect area, float margin)
    {
        return new Vector2(
            Mathf.Lerp(area.xMin + margin, area.xMax - margin, Mathf.Clamp01(PlayerPrefs.GetFloat(PrefKeyX, 0.94f))),
            Mathf.Lerp(area.yMin + margin, area.yMax - margin, Mathf.Clamp01(PlayerPrefs.GetFloat(PrefKeyY, 0.2f))));
    }

    /// <summary>
    /// Inverse of LoadPosition. InverseLerp keeps the stored fractions within 0..1.
    /// </summary>
    private static void SavePosition(Rect area, float margin)
    {
        PlayerPrefs.SetFloat(PrefKeyX, Mathf.InverseLerp(area.xMin + margin, area.xMax - margin, center.x));
        PlayerPrefs.SetFloat(PrefKeyY, Mathf.InverseLerp(area.yMin + margin, area.yMax - margin, center.y));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Records the release frame and gives up hot control only if this button still holds it, so a
    /// control that has taken over is not cleared.
    /// </summary>
    internal static void ResetPress()
    {
        if (pressed)
        {
            releaseFrame = Time.frameCount;
            if (GUIUtility.hotControl == pressControlId) GUIUtility.hotControl = 0;
        }
        pressed = dragging = false;
    }

    internal static void DrawButton(bool sessionActive)
    {
        // GUI state is saved here and restored in finally, which also covers the early return
        // after drawing.
        var previousMatrix = GUI.matrix;
        var previousColor = GUI.color;
        var previousEnabled = GUI.enabled;
        try
        {
            // The identity matrix makes the event's mouse position and the drawn rect use the same
            // raw screen coordinates.
            GUI.matrix = Matrix4x4.identity;
            GUI.color = Color.white;
            GUI.enabled = true;

            var safe = SafeRect;
            var size = ButtonSize;
            var radius = size * 0.5f;
            // While pressed, center is driven by the drag and must not be overwritten from
            // preferences.
            if (!pressed) center = LoadPosition(safe, radius);
            center = ClampToRect(center, safe, radius);

            var e = Event.current;
            // When sessionActive is true, the button is only drawn, and the method returns before
            // any event handling. When it is false, events are handled and nothing is drawn.
            if (sessionActive)
            {
                var r = new Rect(center.x - radius, center.y - radius, size, size);
                // Three rounded textures whose corner radius is half the size, which makes them
                // circles. They are a 35% black shadow 2 scale units lower, a ring coloured by
                // BossAutoRental.Enabled, and an inner disc inset by hole that leaves a 2-unit
                // border.
                GUI.DrawTexture(
                    new Rect(r.x, r.y + 2f * UiScale, size, size),
                    Texture2D.whiteTexture,
                    ScaleMode.StretchToFill,
                    true,
                    0f,
                    new Color(0f, 0f, 0f, 0.35f),
                    0f,
                    radius);
                GUI.DrawTexture(
                    r,
                    Texture2D.whiteTexture,
                    ScaleMode.StretchToFill,
                    true,
                    0f,
                    BossAutoRental.Enabled ? new Color(0.24f, 0.94f, 0.73f) : new Color(0.40f, 0.68f, 0.76f),
                    0f,
                    radius);
                var hole = 2f * UiScale;
                GUI.DrawTexture(
                    new Rect(r.x + hole, r.y + hole, size - 2f * hole, size - 2f * hole),
                    Texture2D.whiteTexture,
                    ScaleMode.StretchToFill,
                    true,
                    0f,
                    pressed ? new Color(0.08f, 0.28f, 0.33f) : new Color(0.035f, 0.14f, 0.19f, 0.95f),
                    0f,
                    radius - hole);
                // The style is created once. Font, size and colour are refreshed on every draw so
                // a changed UI scale takes effect.
                if (labelStyle == null)
                    labelStyle = new GUIStyle(GUI.skin.label)
                    {
                        alignment = TextAnchor.MiddleCenter,
                        wordWrap = false,
                        padding = new RectOffset(),
                        richText = false
                    };
                labelStyle.font = FontManager.GetUiFont(false);
                labelStyle.fontSize = Mathf.RoundToInt(12f * UiScale);
                labelStyle.normal.textColor = Color.white;
                GUI.Label(r, "Auto", labelStyle);
                return;
            }

            var controlId = GUIUtility.GetControlID("BattleAutoButton".GetHashCode(), FocusType.Passive);
            // A press counts only inside the circle, tested by comparing squared distance with the
            // squared radius.
            if (e.type == EventType.MouseDown && e.button == 0 &&
                (e.mousePosition - center).sqrMagnitude <= radius * radius)
            {
                pressed = true;
                dragging = false;
                pressControlId = controlId;
                pressMouse = e.mousePosition;
                pressCenter = center;
                // Taking hot control and clearing HUD, touch and key state keeps the press from
                // also acting on the game. Use stops other GUI code from handling the event.
                GUIUtility.hotControl = controlId;
                BattleHud.ResetHudState();
                GameMain.ResetTouchState();
                GameMain.ClearKeyState();
                GameMain.ClearKeyHold();
                e.Use();
            }
            else if (pressed && e.type == EventType.MouseDrag && e.button == 0)
            {
                // The drag threshold is 6 scale units, compared squared. Once exceeded, dragging
                // stays set for the rest of the press, and the centre follows the pointer's offset
                // from the press point rather than its absolute position.
                if ((e.mousePosition - pressMouse).sqrMagnitude >= 36f * UiScale * UiScale) dragging = true;
                if (dragging) center = ClampToRect(pressCenter + e.mousePosition - pressMouse, safe, radius);
                GameMain.ResetTouchState();
                e.Use();
            }
            else if (pressed && e.type == EventType.MouseUp && e.button == 0)
            {
                // Decided before ResetPress, which clears dragging. A tap that slides off the
                // circle before release does not open.
                var openRequested = !dragging && (e.mousePosition - center).sqrMagnitude <= radius * radius;
                if (dragging)
                {
                    center = ClampToRect(pressCenter + e.mousePosition - pressMouse, safe, radius);
                    SavePosition(safe, radius);
                }
                ResetPress();
                GameMain.ResetTouchState();
                e.Use();
                // Opened last, after the press state is cleared and the event consumed.
                if (openRequested) BossAutoRental.Open();
            }
            else if (pressed && (e.type == EventType.Ignore || GUIUtility.hotControl != pressControlId))
            {
                // Cancels the press when the event is ignored or another control has taken hot
                // control.
                ResetPress();
            }
        }
        finally
        {
            GUI.matrix = previousMatrix;
            GUI.color = previousColor;
            GUI.enabled = previousEnabled;
        }
    }
}
