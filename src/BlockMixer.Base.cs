/// <summary>
/// Adds no members of its own; all behaviour comes from PixelHelper.
/// </summary>
public partial class BlockMixer: PixelHelper {
    }
