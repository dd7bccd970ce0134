/// <summary>
/// Tracks one indexed window. After Open, the first matching Advance returns 1. After MarkPending,
/// the next matching call returns 2 once, and after that Advance returns 0 until Open or Close.
/// </summary>
public sealed class TimedWindow {
    public bool IsActive { get; private set; }
    public int Index { get; private set; }
    public void Open(int a) { Index = a; IsActive = true; isPending = hasStarted = isDone = false; }
    public void Close() { IsActive = false; isPending = hasStarted = isDone = false; }
    public void MarkPending() { if (IsActive) isPending = true; }
    /// <summary>
    /// An inactive window matches any input.
    /// </summary>
    public bool Matches(int a, bool b, int c) => !IsActive || Index == a && b && c <= 0;
    public int Advance(int a, bool b, int c) {
        if (!IsActive || isDone || !Matches(a, b, c)) return 0;
        if (isPending) { isDone = true; return 2; }
        if (!hasStarted) { hasStarted = true; return 1; }
        return 0;
    }
    private bool isPending, hasStarted, isDone;
}
