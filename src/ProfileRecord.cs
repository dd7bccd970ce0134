/// <summary>
/// Plain data record with public fields; Name, Icon and Tooltip start empty rather than null, and
/// Weight starts at 50.
/// </summary>
public class ProfileRecord
{
    public int Index;

    public int Kind;

    public string Name = string.Empty;

    public string Icon = string.Empty;

    public string Tooltip = string.Empty;

    public int Group;

    public string Title;

    public int Cost;

    public int Weight = 50;

    public int Level;

    public int Rarity;

    public string Description;

    public int Slot;

    public sbyte Tier;
}
