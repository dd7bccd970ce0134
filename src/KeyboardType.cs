/// <summary>
/// Enumerates three keyboard layouts, valued 0 to 2: Default, ASCIICapable and NumberPad.
/// </summary>
public enum KeyboardType
{
	Default,
	ASCIICapable,
	NumberPad
}
