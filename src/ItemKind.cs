/// <summary>
/// Plain data for a slot kind: id, name text used as a pattern by ItemSlot, and a value.
/// </summary>
public class ItemKind
{
	public int Id;

	public string Name;

	public int Value;
}
