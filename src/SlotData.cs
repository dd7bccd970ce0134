/// <summary>
/// One slot's amount, minimum level and tier, stored as small integers.
/// </summary>
public class SlotData
{
    public short Amount;
    public sbyte MinLevel;
    public sbyte Tier;
}
