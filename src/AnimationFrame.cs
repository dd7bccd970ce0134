/// <summary>
/// One animation frame: source coordinates in its image plus a delay.
/// </summary>
public class AnimationFrame {
    public int SourceX;

    public int SourceY;

    public int Delay;
}
