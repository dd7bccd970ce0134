/// <summary>
/// Keeps ItemInfo objects in one static store, keyed by their Id as a decimal string, and looks
/// their width and height up by that key.
/// </summary>
public class ItemRegistry
{
	public static KeyedStore Store = new KeyedStore();

	public static void Save(ItemInfo info)
	{
		Store.loo(info.Id + string.Empty, info);
	}

	public static ItemInfo Find(string key)
	{
		return (ItemInfo)Store.lok(key);
	}

	public static short GetHeight(string key)
	{
		return Find(key).Height;
	}

	public static short GetWidth(string key)
	{
		return Find(key).Width;
	}
}
