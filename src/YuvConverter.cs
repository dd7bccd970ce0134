/// <summary>
/// Converts packed 24-bit RGB to packed YUV, with Y in bits 16-23, U in 8-15 and V in 0-7, U and V
/// offset by 128; input bits above 24 are ignored. ConvertCached computes directly and does not
/// read the table.
/// </summary>
public class YuvConverter
{
	private const int MaxColor = 16777215;

	private static int[] lookup;

	public static int ConvertCached(int color)
	{
		return ConvertToYuv(color);
	}

	public static void BuildLookup()
	{
		if (lookup == null)
		{
			lookup = new int[MaxColor + 1];
		}
		// Fills all 16,777,216 entries; the +128 here follows truncation, so pure red gives U 85
		// against 84 from ConvertToYuv.
		for (int i = 16777215; i >= 0; i--)
		{
			int red = (i & 16711680) >> 16;
			int green = (i & 65280) >> 8;
			int blue = i & 255;
			int y = (int)(0.299 * (double)red + 0.587 * (double)green + 0.114 * (double)blue);
			int u = (int)(-0.169 * (double)red - 0.331 * (double)green + 0.5 * (double)blue) + 128;
			int v = (int)(0.5 * (double)red - 0.419 * (double)green - 0.081 * (double)blue) + 128;
			lookup[i] = (y << 16 | u << 8 | v);
		}
	}

	public static int ConvertToYuv(int color)
	{
		byte red = (byte)((color & 16711680) >> 16);
		byte green = (byte)((color & 65280) >> 8);
		byte blue = (byte)(color & 255);
		byte y = (byte)(0.299 * (double)red + 0.587 * (double)green + 0.114 * (double)blue);
		byte u = (byte)(-0.169 * (double)red - 0.331 * (double)green + 0.5 * (double)blue + 128.0);
		byte v = (byte)(0.5 * (double)red - 0.419 * (double)green - 0.081 * (double)blue + 128.0);
		return (int)y << 16 | (int)u << 8 | (int)v;
	}

	public static void ClearLookup()
	{
		lookup = null;
	}
}
