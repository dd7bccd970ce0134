/// <summary>
/// Plain data holder with three short stat fields and an sbyte tier.
/// </summary>
internal class ItemStats
{
	public short Attack;

	public short Defense;

	public short Health;

	public sbyte Tier;
}
