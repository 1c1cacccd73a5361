/*
 * Picks keys at random in proportion to their accumulated weights, or uniformly from a given
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalsaNia.CommonTypes
{
	public class RandomPicker<T>
	{
		private Dictionary<T, float> _values = new Dictionary<T, float>();

		public void AddValue(T value, float weight)
		{
			if(_values.ContainsKey(value))
			{
				_values[value] += weight;
			}
			else
			{
				_values.Add(value, weight);
			}
		}

		public T GetRandom()
		{
			if(_values.Count == 0)
			{
				throw new System.InvalidOperationException("No values provided.");
			}
		
			// Example: a with 1 and b with 3 total 4; a draw of 0.5 gives 2, leaving 1 after a and
			// -2 after b, so b is picked.
			float random = _values.Values.Where(w => w > 0).Sum() * RandomHelper.NextFloat();
		
			foreach(var pair in _values.Where(p => p.Value > 0))
			{
				random -= pair.Value;
				if(random <= 0)
				{
					return pair.Key;
				}
			}

			// Reached when rounding leaves a positive remainder or when no weight is positive; in
			// the latter case First throws InvalidOperationException.
			return _values.Where(p => p.Value > 0).OrderBy(p => p.Value).Reverse().First().Key;
		}

		public static T PickAny(IEnumerable<T> array)
		{
			var list = new List<T>(array);
			
			if(list.Count == 0)
			{
				throw new ArgumentException();
			}
			
			return list[RandomHelper.Next(0, list.Count)];
		}
	}
}
