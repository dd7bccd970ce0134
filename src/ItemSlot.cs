/// <summary>
/// ItemSlot is one stat line on an item: a shared ItemKind plus an amount, quality, modifier and
/// broken flag. The id constructor takes the kind from BattleScene.ItemKinds, but the parameterless
/// one leaves Kind null, and every text method reads Kind. Label puts Amount in place of "#" in the
/// kind name, except that kind 15 returns fixed text. NameOnly removes "+#", and NameWithModifier
/// puts the signed modifier there, so 5 gives "+5" and -3 gives "-3". DescriptionWithRange adds a
/// range ending at Amount whose width depends on the kind: 50, 10, 5 or 3. For example, kind 6 with
/// amount 30 adds "(21-30)", and unlisted kinds add no range.
/// </summary>
public class ItemSlot
{
	public int Amount;

	public byte Quality;

	public ItemKind Kind;

	public int Modifier;

	public bool IsBroken;

	public ItemSlot()
	{
		IsBroken = false;
	}

	/// <summary>
	/// The kind is fetched from BattleScene.ItemKinds, so slots share ItemKind objects.
	/// </summary>
	public ItemSlot(sbyte kindId, int amount)
	{
		Amount = amount;
		Kind = BattleScene.ItemKinds[kindId];
	}

	public string Label()
	{
		if (Kind.Id == 15)
		{
			return "Đang đục lỗ";
		}
		return FormatUtils.ReplaceText(Kind.Name, "#", Amount + string.Empty);
	}

	public string NameOnly()
	{
		return FormatUtils.ReplaceText(Kind.Name, "+#", string.Empty);
	}

	public string NameWithModifier()
	{
		return FormatUtils.ReplaceText(Kind.Name, "+#", (Modifier < 0) ? (string.Empty + Modifier) : ("+" + Modifier));
	}

	public string DescriptionWithRange()
	{
		int minValue = 0;
		if (Kind.Id == 0 || Kind.Id == 1 || Kind.Id == 21 || Kind.Id == 22 || Kind.Id == 23 || Kind.Id == 24 || Kind.Id == 25 || Kind.Id == 26)
		{
			minValue = Amount - 50 + 1;
			return FormatUtils.ReplaceText(Kind.Name, "#", Amount + string.Empty) + " (" + minValue + "-" + Amount + ")";
		}
		if (Kind.Id == 6 || Kind.Id == 7 || Kind.Id == 8 || Kind.Id == 9 || Kind.Id == 19)
		{
			minValue = Amount - 10 + 1;
			return FormatUtils.ReplaceText(Kind.Name, "#", Amount + string.Empty) + " (" + minValue + "-" + Amount + ")";
		}
		if (Kind.Id == 2 || Kind.Id == 3 || Kind.Id == 4 || Kind.Id == 5 || Kind.Id == 10 || Kind.Id == 11 || Kind.Id == 12 || Kind.Id == 13 || Kind.Id == 14 || Kind.Id == 15 || Kind.Id == 17 || Kind.Id == 18 || Kind.Id == 20)
		{
			minValue = Amount - 5 + 1;
			return FormatUtils.ReplaceText(Kind.Name, "#", Amount + string.Empty) + " (" + minValue + "-" + Amount + ")";
		}
		if (Kind.Id == 16)
		{
			minValue = Amount - 3 + 1;
			return FormatUtils.ReplaceText(Kind.Name, "#", Amount + string.Empty) + " (" + minValue + "-" + Amount + ")";
		}
		return FormatUtils.ReplaceText(Kind.Name, "#", Amount + string.Empty);
	}
}
