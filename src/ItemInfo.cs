/// <summary>
/// Shared description of an item type, linked from Item.Template. IsWearable is true for categories
/// 0 to 5 and for 18. EquipSlot returns the category itself, except that 18 maps to slot 6; for
/// example, category 3 gives slot 3. The constructor does not set Price, SellPrice or Lines.
/// </summary>
public class ItemInfo
{
	public short Id;

	public sbyte Category;

	public sbyte SubCategory;

	public string Title;

	public string[] Lines;

	public string Description;

	public sbyte Tier;

	public short Width;

	public short Height;

	public bool IsStackable;

	public int Price;

	public int SellPrice;

	public int Stack;

	public bool IsWearable
	{
		get
		{
			if ((Category < 0 || Category > 5) && Category != 18)
			{
				return false;
			}
			return true;
		}
	}

	public int EquipSlot
	{
		get
		{
			if (Category != 18)
			{
				return Category;
			}
			return 6;
		}
	}

	public ItemInfo(short id, sbyte category, sbyte subCategory, string title, string description, sbyte tier, int stack, short width, short height, bool isStackable)
	{
		Id = id;
		Category = category;
		SubCategory = subCategory;
		Title = title;
		Description = description;
		Tier = tier;
		Stack = stack;
		Width = width;
		Height = height;
		IsStackable = isStackable;
	}
}
