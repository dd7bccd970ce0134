/// <summary>
/// Plain holder for a damage range, armour, speed, range and a picture.
/// </summary>
public class StatBlock
{
	public int MinDamage;

	public int MaxDamage;

	public int Armor;

	public int Speed;

	public int Range;

	public Texture2 Picture;
}
