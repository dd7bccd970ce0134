/// <summary>
/// Plain record. Nothing here validates its fields or gives them defaults beyond zero and null.
/// </summary>
public class EffectInfo {
    public sbyte Kind;

    public sbyte Variant;

    public int Value;

    public string Label;
}
