/// <summary>
/// Holds an item's label, code, kind, tooltip and icon path.
/// </summary>
public class ItemRecord
{
    public string Label;

    public short Code;

    public sbyte Kind;

    public string Tooltip;

    public string IconPath;
}
