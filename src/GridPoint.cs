/// <summary>
/// Holds a mutable integer X and Y pair with no behavior.
/// </summary>
public class GridPoint {
    public int X;

    public int Y;
}
