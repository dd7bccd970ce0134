/// <summary>
/// Holds one item's small signed counters and text fields; UpdateMode turns the integer ratio of
/// Front to Front plus Back into Mode.
/// </summary>
public class ItemState
{
	public sbyte Level;

	public sbyte Front;

	public sbyte Back;

	public sbyte Spare;

	public string Title = string.Empty;

	public string Subtitle = string.Empty;

	public string Note = string.Empty;

	public string[] Labels;

	public sbyte Depth;

	public sbyte Shift;

	public int Mode;

	public int Extra;

	public ItemState(sbyte level, sbyte front, sbyte back, sbyte depth)
	{
		Level = level;
		Front = front;
		Back = back;
		Depth = depth;
	}

	public ItemState()
	{
	}

	public void UpdateMode()
	{
		// A zero total becomes 1 so the division cannot throw.
		int total = Front + Back;
		if (total == 0)
		{
			total = 1;
		}
		// Integer division: Front 0, Back 3 gives 0 and Mode 2; Front 3, Back 0 gives 1 and Mode
		// 0; ratios outside 0 and 1 leave Mode unchanged.
		int ratio = Front / total;
		if (ratio >= 0 && ratio <= 0)
		{
			Mode = 2;
		}
		else if (ratio > 0 && ratio <= 0)
		{
			Mode = 1;
		}
		else if (ratio > 0 && ratio <= 1)
		{
			Mode = 0;
		}
	}
}
