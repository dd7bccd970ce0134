/// <summary>
/// Holds sbyte code constants and a level cap of 200. IsSpecialCode is true for exactly five listed
/// code values.
/// </summary>
public class FlagCodes
{
	public static bool IsSpecialCode(sbyte code)
	{
		return code == -120 || code == -31 || code == -41 || code == -60 || code == -92;
	}

	public const short MaxLevel = 200;

	public const sbyte FlagA = -27;

	public const sbyte FlagB = -102;

	public const sbyte FlagC = -127;
}
