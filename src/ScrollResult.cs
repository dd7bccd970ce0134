/// <summary>
/// One ListScroller update's outcome; Index -1 means no selection.
/// </summary>
public class ScrollResult
{
	public int Index = -1;

	public bool DidSnap;

	public bool IsDragging;
}
