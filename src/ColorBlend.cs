/// <summary>
/// Mixes packed 0xRRGGBB colours using fixed integer weights. Each method masks out green (0xFF00)
/// and red-with-blue (0xFF00FF), multiplies them by weights that sum to 4, 8 or 16, adds the
/// results, then shifts right by 2, 3 or 4 and masks again. A weighted 8-bit channel needs at most
/// 12 bits, so blue cannot carry into red at bit 16. No mask covers bits 24 to 31, so a blended
/// result always has a zero top byte.
/// </summary>
public static class ColorBlend
{
	public static int Blend3To1(int colorA, int colorB)
	{
		// Equal inputs return colorA unchanged, including its top byte.
		if (colorA == colorB)
		{
			return colorA;
		}
		// Weights 3:1 over 4: blue 255 mixed with 0 gives 765 >> 2 = 191.
		return ((colorA & 65280) * 3 + (colorB & 65280) >> 2 & 65280) | ((colorA & 16711935) * 3 + (colorB & 16711935) >> 2 & 16711935) | (((colorA & 16711680) >> 2) * 3 + ((colorB & 16711680) >> 2) & 16711680);
	}

	public static int BlendEqual3(int colorA, int colorB, int colorC)
	{
		// Weights 2:1:1 over 4, so colorA counts double.
		return ((colorA & 65280) * 2 + (colorB & 65280) + (colorC & 65280) >> 2 & 65280) | ((colorA & 16711935) * 2 + (colorB & 16711935) + (colorC & 16711935) >> 2 & 16711935) | (((colorA & 16711680) >> 2) * 2 + ((colorB & 16711680) >> 2) + ((colorC & 16711680) >> 2) & 16711680);
	}

	public static int Blend7To1(int colorA, int colorB)
	{
		if (colorA == colorB)
		{
			return colorA;
		}
		// Weights 7:1 over 8: green 0xFF00 mixed with 0 gives 0xFF00 * 7 >> 3, which masks to
		// 0xDF00, or 223.
		return ((colorA & 65280) * 7 + (colorB & 65280) >> 3 & 65280) | ((colorA & 16711935) * 7 + (colorB & 16711935) >> 3 & 16711935) | (((colorA & 16711680) >> 3) * 7 + ((colorB & 16711680) >> 3) & 16711680);
	}

	public static int Blend2_7_7(int colorA, int colorB, int colorC)
	{
		// Weights 2:7:7 over 16.
		return ((colorA & 65280) * 2 + (colorB & 65280) * 7 + (colorC & 65280) * 7 >> 4 & 65280) | ((colorA & 16711935) * 2 + (colorB & 16711935) * 7 + (colorC & 16711935) * 7 >> 4 & 16711935) | (((colorA & 16711680) >> 4) * 2 + ((colorB & 16711680) >> 4) * 7 + ((colorC & 16711680) >> 4) * 7 & 16711680);
	}

	public static int BlendHalf(int colorA, int colorB)
	{
		if (colorA == colorB)
		{
			return colorA;
		}
		// Weights 1:1 over 2: 0x0000FF mixed with 0 gives blue 127.
		return ((colorA & 65280) + (colorB & 65280) >> 1 & 65280) | ((colorA & 16711935) + (colorB & 16711935) >> 1 & 16711935) | (((colorA & 16711680) >> 1) + ((colorB & 16711680) >> 1) & 16711680);
	}

	public static int Blend5_2_1(int colorA, int colorB, int colorC)
	{
		// Weights 5:2:1 over 8.
		return ((colorA & 65280) * 5 + (colorB & 65280) * 2 + (colorC & 65280) >> 3 & 65280) | ((colorA & 16711935) * 5 + (colorB & 16711935) * 2 + (colorC & 16711935) >> 3 & 16711935) | (((colorA & 16711680) >> 3) * 5 + ((colorB & 16711680) >> 3) * 2 + ((colorC & 16711680) >> 3) & 16711680);
	}

	public static int Blend6_1_1(int colorA, int colorB, int colorC)
	{
		// Weights 6:1:1 over 8.
		return ((colorA & 65280) * 6 + (colorB & 65280) + (colorC & 65280) >> 3 & 65280) | ((colorA & 16711935) * 6 + (colorB & 16711935) + (colorC & 16711935) >> 3 & 16711935) | (((colorA & 16711680) >> 3) * 6 + ((colorB & 16711680) >> 3) + ((colorC & 16711680) >> 3) & 16711680);
	}

	public static int Blend5To3(int colorA, int colorB)
	{
		if (colorA == colorB)
		{
			return colorA;
		}
		// Weights 5:3 over 8.
		return ((colorA & 65280) * 5 + (colorB & 65280) * 3 >> 3 & 65280) | ((colorA & 16711935) * 5 + (colorB & 16711935) * 3 >> 3 & 16711935) | (((colorA & 16711680) >> 3) * 5 + ((colorB & 16711680) >> 3) * 3 & 16711680);
	}

	public static int Blend2_3_3(int colorA, int colorB, int colorC)
	{
		// Weights 2:3:3 over 8.
		return ((colorA & 65280) * 2 + (colorB & 65280) * 3 + (colorC & 65280) * 3 >> 3 & 65280) | ((colorA & 16711935) * 2 + (colorB & 16711935) * 3 + (colorC & 16711935) * 3 >> 3 & 16711935) | (((colorA & 16711680) >> 3) * 2 + ((colorB & 16711680) >> 3) * 3 + ((colorC & 16711680) >> 3) * 3 & 16711680);
	}

	public static int Blend14_1_1(int colorA, int colorB, int colorC)
	{
		// Weights 14:1:1 over 16, the largest total, which still fits within 12 bits per channel.
		return ((colorA & 65280) * 14 + (colorB & 65280) + (colorC & 65280) >> 4 & 65280) | ((colorA & 16711935) * 14 + (colorB & 16711935) + (colorC & 16711935) >> 4 & 16711935) | (((colorA & 16711680) >> 4) * 14 + ((colorB & 16711680) >> 4) + ((colorC & 16711680) >> 4) & 16711680);
	}

	/// <summary>
	/// The same value is also written inline in each blend.
	/// </summary>
	private const int RedMask = 16711680;

	private const int GreenMask = 65280;

	private const int RedBlueMask = 16711935;
}
