/// <summary>
/// A class, so assigning a Position shares one instance.
/// </summary>
internal class Position
{
	public int X;

	public int Y;
}
