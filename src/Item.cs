/*
 * Item holds one inventory item: kind-based values taken from static tables, an ItemInfo template,
 * part and component slots, and numeric stats. The constructor uses the kind as an index into
 * ItemNames, Categories and Directions, so the kind must be valid in all three. Template-based
 * members such as IsEquippable and GetSocketCount read Template without a null check. Clone builds
 * a partial copy whose components are new ItemSlot objects that share their ItemKind. Static
 * helpers draw a single icon or a grid of 20-pixel cells with numeric labels, filled row by row.
 */
using System;

public class Item
{
	public const int SlotSize = 20;

	public const int IconSize = 24;

	public static string[] ItemNames = Strings.ItemKindNames();

	/// <summary>
	/// With 39 entries, this table limits valid kinds in the constructor to 0 through 38. Any other
	/// kind throws IndexOutOfRangeException.
	/// </summary>
	public static sbyte[] Directions = new sbyte[39]
	{
		2,
		2,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		-1,
		-1,
		-1,
		-1,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		1,
		1
	};

	/// <summary>
	/// Every entry is 1, so every item built by the kind constructor gets Category 1.
	/// </summary>
	public static sbyte[] Categories = new sbyte[41]
	{
		1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1,
		1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1
	};

	/// <summary>
	/// Pixel gap between 20-pixel cells in the first DrawGrid overload. It is also the margin of
	/// that overload's selection highlight.
	/// </summary>
	private static int spacing = 2;

	/// <summary>
	/// Column count at which the first DrawGrid overload wraps to the next row. The second overload
	/// takes its own column count instead.
	/// </summary>
	public static int Columns = 4;

	public const sbyte KindBlock = 36;

	public const sbyte KindMinusTwo = -2;

	public const sbyte KindMinusOne = -1;

	public const sbyte KindZero = 0;

	public const sbyte KindOne = 1;

	public const sbyte KindTwo = 2;

	public const sbyte KindThree = 3;

	public const sbyte KindFour = 4;

	public const sbyte KindFive = 5;

	public const sbyte KindSix = 6;

	public const sbyte KindSeven = 7;

	public const sbyte KindEight = 8;

	public const sbyte KindNine = 9;

	public const sbyte KindTen = 10;

	public const sbyte KindEleven = 11;

	public const sbyte KindTwelve = 12;

	public const sbyte KindThirteen = 13;

	public const sbyte KindFourteen = 14;

	public const sbyte KindFifteen = 15;

	public const sbyte KindSixteen = 16;

	public const sbyte KindSeventeen = 17;

	public const sbyte KindEighteen = 18;

	public const sbyte KindNineteen = 19;

	public const sbyte KindTwenty = 20;

	public const sbyte KindTwentyOne = 21;

	public const sbyte KindTwentyTwo = 22;

	public const sbyte KindTwentyThree = 23;

	public const sbyte KindTwentyFour = 24;

	public const sbyte KindTwentyFive = 25;

	public const sbyte KindTwentySix = 26;

	public const sbyte KindTwentySeven = 27;

	public const sbyte KindTwentyEight = 28;

	public const sbyte KindTwentyNine = 29;

	/// <summary>
	/// DrawGrid draws a label value of 100 as blank text.
	/// </summary>
	public const sbyte EmptyMarker = 100;

	public const sbyte KindThirty = 30;

	public const sbyte KindThirtyOne = 31;

	public const sbyte KindThirtyTwo = 32;

	public const sbyte KindThirtyThree = 33;

	public const sbyte KindThirtyFour = 34;

	public const sbyte KindThirtyFive = 35;

	public const sbyte KindThirtySix = 36;

	public const sbyte KindThirtySeven = 37;

	public const sbyte KindFortyTwo = 42;

	public const int Level0 = 0;

	public const int Level6 = 6;

	public const int Stage0 = 0;

	public const int Stage1 = 1;

	public const int Stage2 = 2;

	public const int Stage3 = 3;

	public const int Stage4 = 4;

	public const int Stage5 = 5;

	public const int Stage6 = 6;

	public const int Stage12 = 12;

	public const int Stage7 = 7;

	public const int Stage8 = 8;

	public const int Stage9 = 9;

	public const int Stage10 = 10;

	public const int Stage11 = 11;

	private static Texture2 iconSheet;

	public bool HasIndex = true;

	public sbyte Kind;

	public string DisplayName;

	public sbyte Rank;

	public int Amount;

	public int Capacity;

	public sbyte Stage;

	public sbyte Group;

	public sbyte Category;

	public sbyte Direction;

	public bool IsPlaceable;

	public bool IsFlagged;

	public bool IsSpecial;

	public bool IsProtected
	{
		get
		{
			// Protection comes from any one of three sources: the blessed flag, a template id from
			// 391 to 401 inclusive, or a part that is not broken and has kind id 28.
			if (IsBlessed || (Template != null && Template.Id >= 391 && Template.Id <= 401))
			{
				return true;
			}
			if (Parts != null)
			{
				ItemSlot[] parts = Parts;
				// Null parts and parts with no kind are skipped rather than failing.
				foreach (ItemSlot part in parts)
				{
					if (part != null && !part.IsBroken && part.Kind != null && part.Kind.Id == 28)
					{
						return true;
					}
				}
			}
			return false;
		}
	}

	public bool IsHidden;

	public bool IsMarked;

	public int Damage;

	public int Defense;

	public int Durability;

	public long StartTick = -1L;

	public bool IsEquipped;

	public int Weight;

	public int Cost;

	public ObjectList Gems;

	public ItemSlot[] Parts;

	public ItemInfo Template;

	public ObjectList Components;

	public int Strength;

	public int Agility;

	public bool IsBroken;

	public int Level;

	public int Enchant;

	public int Cooldown;

	public long Expiry;

	public sbyte Variant;

	public int Charges;

	public bool IsBlessed;

	public int MinRange;

	public int Slot;

	public int Ammo;

	public int Reload;

	public int MaxAmmo;

	public int Mana;

	public int Health;

	public string Prefix = string.Empty;

	public string Suffix = string.Empty;

	public sbyte Tier = -1;

	public int Scale;

	public bool IsStackable;

	public AnimationData Effect;

	public int Power;

	public Texture2 Picture;

	public string Title;

	public string Description;

	public int RegistryId;

	public sbyte TierFrom;

	public sbyte TierTo;

	public bool IsRanged;

	public Item(sbyte kind, sbyte rank, int amount, int capacity)
	{
		Kind = kind;
		Rank = rank;
		Stage = 0;
		Group = 0;
		Amount = amount;
		Capacity = capacity;
		// The kind is used directly as an array index in all three tables, so it must be valid in
		// each of them.
		DisplayName = ItemNames[(int)kind];
		Category = Categories[(int)kind];
		Direction = Directions[(int)kind];
		// A negative amount clears HasIndex. Zero and positive amounts keep it set.
		if (amount < 0)
		{
			HasIndex = false;
		}
		else
		{
			HasIndex = true;
		}
		IsPlaceable = false;
		switch (Kind)
		{
		// Kinds 0 and 1 are special and always get Rank 99, whatever rank was passed in. Kinds 12
		// through 15 are placeable.
		case 0:
			IsSpecial = true;
			Rank = 99;
			break;
		case 1:
			IsSpecial = true;
			Rank = 99;
			break;
		case 12:
			IsPlaceable = true;
			break;
		case 13:
			IsPlaceable = true;
			break;
		case 14:
			IsPlaceable = true;
			break;
		case 15:
			IsPlaceable = true;
			break;
		}
	}

	public Item()
	{
	}

	public static void LoadIcon()
	{
		iconSheet = GameMain.LoadImage("/gui/item.png");
	}

	public void Register()
	{
		RegistryId = GameMain.Menu.GetItemValue(this);
	}

	/// <summary>
	/// Returns null only when both values are 0 or less. For example, Ammo 3 and MaxAmmo 10 give 3,
	/// the CurrencyLabel text, "/", 10, then the DiamondLabel text.
	/// </summary>
	public string AmmoText()
	{
		string result = string.Empty;
		if (Ammo <= 0 && MaxAmmo <= 0)
		{
			return null;
		}
		// When only one value is positive, only that value and its own label are returned. For
		// example, Ammo 0 and MaxAmmo 5 give 5 followed by the DiamondLabel text.
		if (Ammo > 0 && MaxAmmo <= 0)
		{
			result = Ammo + Strings.CurrencyLabel();
		}
		else if (MaxAmmo > 0 && Ammo <= 0)
		{
			result = MaxAmmo + Strings.DiamondLabel();
		}
		else if (Ammo > 0 && MaxAmmo > 0)
		{
			result = Ammo + Strings.CurrencyLabel() + "/" + MaxAmmo + Strings.DiamondLabel();
		}
		return result;
	}

	public bool HasPart(int kindId)
	{
		// Parts must not be null, and every non-null part needs a Kind, or a
		// NullReferenceException is thrown. The search returns on the first match.
		for (int i = 0; i < Parts.Length; i++)
		{
			ItemSlot part = Parts[i];
			if (part != null && part.Kind.Id == kindId)
			{
				return true;
			}
		}
		return false;
	}

	public Item Clone()
	{
		// Only the fields assigned below are copied. Everything else, including Kind, Rank,
		// Amount, Parts, Gems and Damage, keeps the default of the parameterless constructor.
		Item copy = new Item();
		copy.Template = Template;
		if (Components != null)
		{
			// Each component becomes a new ItemSlot, so changing a copy's Amount leaves the
			// original alone. The ItemKind object is shared, and Quality, Modifier and IsBroken
			// are not copied.
			copy.Components = new ObjectList();
			for (int i = 0; i < Components.GetCount(); i++)
			{
				ItemSlot slot = new ItemSlot();
				slot.Kind = ((ItemSlot)Components.GetAt(i)).Kind;
				slot.Amount = ((ItemSlot)Components.GetAt(i)).Amount;
				copy.Components.Add(slot);
			}
		}
		copy.Strength = Strength;
		copy.Agility = Agility;
		copy.Level = Level;
		copy.Enchant = Enchant;
		copy.Expiry = Expiry;
		copy.IsBlessed = IsBlessed;
		copy.MinRange = MinRange;
		copy.Slot = Slot;
		copy.Ammo = Ammo;
		copy.Reload = Reload;
		copy.MaxAmmo = MaxAmmo;
		copy.Mana = Mana;
		copy.Health = Health;
		copy.Scale = Scale;
		copy.IsStackable = IsStackable;
		return copy;
	}

	public bool IsEquippable()
	{
		// Requires a non-null Template. The result follows ItemInfo.IsWearable.
		if (Template.IsWearable)
		{
			return true;
		}
		return false;
	}

	public string GetTooltipLine()
	{
		return string.Empty;
	}

	public string GetFlavorText()
	{
		return string.Empty;
	}

	public bool IsInSlot()
	{
		// True only when Slot equals the socket count for the template's tier.
		if (GetSocketCount() == Slot)
		{
			return true;
		}
		return false;
	}

	public int GetSocketCount()
	{
		// Socket counts by tier: 1–19 gives 4, 20–39 gives 8, 40–49 gives 12 and 50–59 gives 14.
		// Every other tier, including 0, negative tiers and 60 or more, gives 16. For example,
		// tier 25 gives 8.
		if (Template.Tier >= 1 && Template.Tier < 20)
		{
			return 4;
		}
		if (Template.Tier >= 20 && Template.Tier < 40)
		{
			return 8;
		}
		if (Template.Tier >= 40 && Template.Tier < 50)
		{
			return 12;
		}
		if (Template.Tier >= 50 && Template.Tier < 60)
		{
			return 14;
		}
		return 16;
	}

	public static void DrawIcon(GuiPainter painter, int iconId, int x, int y)
	{
		try
		{
			// If drawing throws for any reason, a white 20x20 square is drawn in place of the
			// icon.
			SpriteCache.DrawSprite(painter, iconId, x, y, 0, 3, false);
		}
		catch (Exception)
		{
			painter.SetColor(16777215);
			painter.FillRect(x, y, 20, 20, false);
		}
	}

	public void DrawHighlight(GuiPainter painter, int x, int y)
	{
	}

	public static void DrawGrid(GuiPainter painter, int[] cells, int selectedIndex, int startX, int startY, bool wide, byte[] labels)
	{
		// The grid is drawn in two passes, the selection highlight first and then the labels, both
		// using the same cell positions. The cell stride is 22 px, or 44 px when wide. With 4
		// columns, index 5 lands in column 1, row 1, which is startX + 22 and startY + 22.
		int column = 0;
		int row = 0;
		int labelColumn = 0;
		int labelRow = 0;
		int extraGap = (wide ? 22 : 0);
		for (int i = 0; i < cells.Length; i++)
		{
			int cellX = startX + column * (20 + spacing + extraGap);
			int cellY = ((GameMain.CurrentScreen != GameMain.GameScreenView) ? (startY + row * (20 + spacing + extraGap)) : (startY + row * (20 + spacing + extraGap)));
			if (selectedIndex >= 0 && i == selectedIndex)
			{
				// The highlight blinks: it uses the first colour for three of every five frames
				// and the second colour for the other two.
				painter.SetColor((GameMain.FrameCount % 5 <= 2) ? 16711680 : 16776960);
				painter.FillRect(cellX - spacing / 2, cellY - spacing / 2, 20 + spacing, 20 + spacing, false);
			}
			column++;
			if (column > Columns - 1)
			{
				column = 0;
				row++;
			}
		}
		for (int j = 0; j < cells.Length; j++)
		{
			int labelX = startX + labelColumn * (20 + spacing + extraGap);
			int labelY = ((GameMain.CurrentScreen != GameMain.GameScreenView) ? (startY + labelRow * (20 + spacing + extraGap)) : (startY + labelRow * (20 + spacing + extraGap)));
			try
			{
				// Any exception, such as a labels array shorter than cells, is swallowed and that
				// cell's label is skipped.
				string text = ((labels[j] == 100) ? string.Empty : (labels[j] + string.Empty));
				TextStyle.SmallBlack.DrawString(painter, text, labelX + 12, labelY + 12, 0);
			}
			catch (Exception)
			{
			}
			labelColumn++;
			if (labelColumn > Columns - 1)
			{
				labelColumn = 0;
				labelRow++;
			}
		}
	}

	public static void DrawGrid(GuiPainter painter, int[] cells, int selectedIndex, int startX, int startY, bool wide, sbyte[] labels, int columns)
	{
		int column = 0;
		int row = 0;
		int labelColumn = 0;
		int labelRow = 0;
		// Frames use a horizontal stride of 24 px and a vertical stride of 23 px. Each icon is
		// anchored at the cell centre, 10 px in from the corner.
		int gap = (wide ? 3 : 3);
		int padding = 0;
		for (int i = 0; i < cells.Length; i++)
		{
			int cellX = startX + column * (20 + padding + gap + 1);
			int cellY = ((GameMain.CurrentScreen != GameMain.GameScreenView) ? (startY + row * (20 + padding + gap)) : (startY + row * (20 + padding + gap)));
			if (selectedIndex >= 0 && i == selectedIndex)
			{
				// Every cell gets a frame, and the selected index gets the selected frame instead
				// of the plain one.
				painter.DrawIconAt(BattleScene.FrameBoxSelected, cellX + 10, cellY + 10, 3, false);
			}
			else
			{
				painter.DrawIconAt(BattleScene.FrameBox, cellX + 10, cellY + 10, 3, false);
			}
			column++;
			if (column > columns - 1)
			{
				column = 0;
				row++;
			}
		}
		for (int j = 0; j < cells.Length; j++)
		{
			int labelX = startX + labelColumn * (20 + padding + gap);
			int labelY = ((GameMain.CurrentScreen != GameMain.GameScreenView) ? (startY + labelRow * (20 + padding + gap)) : (startY + labelRow * (20 + padding + gap)));
			try
			{
				// As in the first overload, the value 100 is drawn as blank and failures for one
				// cell are swallowed.
				string text = ((labels[j] == 100) ? string.Empty : (labels[j] + string.Empty));
				TextStyle.SmallBlack.DrawString(painter, text, labelX + 12, labelY + 12, 0);
			}
			catch (Exception)
			{
			}
			labelColumn++;
			if (labelColumn > columns - 1)
			{
				labelColumn = 0;
				labelRow++;
			}
		}
	}
}
