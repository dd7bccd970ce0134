/*
 * Thin wrapper over System.Random: NextInt(n) yields [0, n), and NextInt(lower, upper) excludes
 * upper.
 */
using System;

public class RandomSource
{
	public Random generator;

	public RandomSource()
	{
		this.generator = new Random();
	}

	public int NextInt()
	{
		return this.generator.Next();
	}

	public int NextInt(int n)
	{
		return this.generator.Next(n);
	}

	public int NextInt(int lower, int upper)
	{
		return this.generator.Next(lower, upper);
	}
}
