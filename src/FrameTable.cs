/// <summary>
/// Plain holder for frame index, frame duration and signed-byte frame data arrays.
/// </summary>
public class FrameTable
{
	public short[] frameIndexes;

	public short[] frameDurations;

	public sbyte[] frameData;

	public FrameTable()
	{
	}
}
