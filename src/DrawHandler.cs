/// <summary>
/// Delegate type for a void callback that takes a painter and two integers.
/// </summary>
public delegate void DrawHandler(GuiPainter p0, int p1, int p2);
