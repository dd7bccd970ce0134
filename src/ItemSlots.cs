/// <summary>
/// Puts an entry into a slot array, as the room's join message does for its seats.
/// </summary>
public class ItemSlots
{
	public static void PlaceItem<T>(T[] slots, int index, T item)
	{
		slots[index] = item;
	}
}
