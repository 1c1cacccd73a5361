/*
 * Picks an item with a chance proportional to its integer weight, treating weights as parts of 100
 * unless normalized to their sum.
 */
using System.Collections.Generic;
using System.Linq;

namespace DalsaNia.CommonTypes
{
	public class ProbabilityHelper
	{	
		public static T Pick<T>(IEnumerable<ProbabilityHelperItem<T>> items, T defValue, bool normalize)
		{
			var array = items.ToArray();

			int commonWeight = 100;
			if (normalize)
			{
				commonWeight = array.Select(i => i.Probability).Sum();
			}
			
			// Example: weights A 30 and B 50 without normalize draw 1..100; 1-30 gives A, 31-80
			// gives B, 81-100 gives defValue. Normalized, the draw is 1..80 and always picks one.
			var random = RandomHelper.Next(1, commonWeight + 1); // [min..max)

			foreach (var pair in array)
			{
				if (pair.Probability <= 0)
				{
					continue;
				}

				if (pair.Probability >= random)
				{
					return pair.Id;
				}

				random -= pair.Probability;
			}

			return defValue;
		}
	}

	public class ProbabilityHelperItem<T>
	{
		public T Id { get; private set; }
		public int Probability { get; private set; }

		public ProbabilityHelperItem(T id, int probability)
		{
			Id = id;
			Probability = probability;
		}
	}
}
