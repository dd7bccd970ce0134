/*
 * Integer math helpers. IntegerSqrt binary-searches for the floor square root and returns -1 for
 * negative input.
 */
using UnityEngine;

public class MathHelper
{
	public static int Abs(int value)
	{
		if (value > 0)
		{
			return value;
		}
		return -value;
	}

	public static int Min(int a, int b)
	{
		if (a < b)
		{
			return a;
		}
		return b;
	}

	public static int Max(int a, int b)
	{
		if (a > b)
		{
			return a;
		}
		return b;
	}

	public static int Power(int value, int exponent)
	{
		int num = 1;
		// A zero or negative exponent skips the loop and returns 1.
		for (int i = 0; i < exponent; i++)
		{
			num *= value;
		}
		return num;
	}

	public static int IntegerSqrt(int value)
	{
		if (value < 0)
		{
			return -1;
		}
		if (value == 0 || value == 1)
		{
			return value;
		}
		int i = 1;
		int num = value;
		int num2 = i + (num - i) / 2;
		// Comparing against value / num2 rather than num2 * num2 avoids overflow. For 10, the
		// search narrows from 5 to 3, then stops because 3 <= 10/3 and 4 > 10/4.
		while (num2 > value / num2 || num2 + 1 <= value / (num2 + 1))
		{
			if (num2 > value / num2)
			{
				num = num2;
			}
			else
			{
				i = num2;
			}
			num2 = i + (num - i) / 2;
		}
		return num2;
	}
}
