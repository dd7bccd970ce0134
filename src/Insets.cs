/// <summary>
/// Holds four mutable integer edge values: left, top, right, bottom.
/// </summary>
public class Insets
{
    public int Left;
    public int Top;
    public int Right;
    public int Bottom;
}
