/// <summary>
/// Static holder for a signed byte buffer and its label.
/// </summary>
public class RawPayload
{
    public static sbyte[] RawData;
    public static string Label;
}
