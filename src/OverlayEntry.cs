/// <summary>
/// One overlay image of a chunked (V2) map: the layer it is drawn on and where.
/// </summary>
public class OverlayEntry
{
	public int LayerId;

	public int X;

	public int Y;

	public int Width;

	public int Height;

	public Texture2 Image;
}
