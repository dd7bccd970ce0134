/// <summary>
/// Plain data record of six public fields with no behaviour.
/// </summary>
public class ServerRecord
{
    public sbyte Type;

    public string Label;

    public int Amount;

    public int Count;

    public sbyte Flags;

    public sbyte Quality;
}
