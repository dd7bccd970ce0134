/// <summary>
/// Plain data record holding a rank, label, texture, count and flags.
/// </summary>
public class InventoryEntry
{
    public short Rank;

    public string Label;

    public Texture2 Source;

    public int Count;

    public sbyte[] Flags;
}
