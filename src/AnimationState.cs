/// <summary>
/// Playback position in an AnimationData; CurrentDelay reads the current frame's Delay.
/// </summary>
public class AnimationState {
    public int FrameIndex;

    public Player Owner;

    public AnimationData Data;

    public bool IsLooping;

    public int CurrentDelay() {
        return Data.Frames[FrameIndex].Delay;
    }
}
