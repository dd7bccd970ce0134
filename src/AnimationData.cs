/// <summary>
/// Frame list for one animation, with its frame count stored in a separate field.
/// </summary>
public class AnimationData {
    public int FrameCount;

    public AnimationFrame[] Frames;
}
