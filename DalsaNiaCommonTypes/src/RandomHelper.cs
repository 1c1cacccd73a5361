/*
 * Wraps one shared Random seeded from the clock; Next(min, max) excludes max and NextFloat is in
 * [0, 1).
 */
using System;

namespace DalsaNia.CommonTypes
{
	public static class RandomHelper
	{
		private static Random _random = new Random((int)DateTime.Now.Ticks);

		public static int Next()
		{
			return _random.Next();
		}

		public static int Next(int minValue, int maxValue)
		{
			return _random.Next(minValue, maxValue);
		}

		public static float NextFloat()
		{
			return (float)_random.NextDouble();
		}
	}
}
