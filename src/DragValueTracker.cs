/*
 * Turns a pointer drag into a value clamped to 1..30. Begin records the start point and value, and
 * each Update recomputes the value from the total offset since Begin. End only clears the active
 * flag, so the last value stays readable.
 */
using UnityEngine;

public sealed class DragValueTracker
{
    private bool active;
    private int pointerId;
    private float value;
    private Vector2 startPosition;
    private float startValue;
    private int axis;
    private bool absoluteHorizontal;

    public bool IsActive
    {
        get { return active; }
        private set { active = value; }
    }

    public int PointerId
    {
        get { return pointerId; }
        private set { pointerId = value; }
    }

    public float Value
    {
        get { return this.value; }
        private set { this.value = value; }
    }

    public void Begin(int id, Vector2 position, float initialValue, bool horizontalAbsolute)
    {
        IsActive = true;
        PointerId = id;
        startPosition = position;
        Value = startValue = initialValue;
        // The axis resets on every Begin, so each drag chooses its own axis.
        axis = 0;
        absoluteHorizontal = horizontalAbsolute;
    }

    /// <summary>Dominant axis prevents a diagonal drag from changing two settings.</summary>
    public float Update(Vector2 position, Rect area)
    {
        var d = position - startPosition;
        // The axis locks once the pointer moves more than 4 units on either axis: 2 means
        // vertical, 1 horizontal. Until it locks, the horizontal formula is used.
        if (axis == 0 && (Mathf.Abs(d.x) > 4f || Mathf.Abs(d.y) > 4f))
            axis = Mathf.Abs(d.y) > Mathf.Abs(d.x) ? 2 : 1;
        // Vertically, 4 units of movement make one step, and moving toward smaller y raises the
        // value. Absolute horizontal mode maps the pointer's position across the area onto 1..30.
        // Relative mode makes a full area width worth 29; for example, a width of 290 and d.x of
        // 50 adds 5.
        var v = axis == 2 ? startValue - d.y / 4f :
            absoluteHorizontal ? 1f + Mathf.InverseLerp(area.x, area.xMax, position.x) * 29f :
            startValue + d.x / area.width * 29f;
        Value = Mathf.Clamp(v, 1f, 30f);
        return Value;
    }

    public void End()
    {
        IsActive = false;
    }
}
