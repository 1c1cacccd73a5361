/*
 * Ordered list of JSON nodes that can be enumerated and is written out as a JSON array.
 */
using System.Collections;
using System.Collections.Generic;

namespace DalsaNia.CommonTypes.Json
{
	public class JsonArray : JsonNode, IEnumerable<JsonNode>
	{
		private readonly List<JsonNode> _items = new List<JsonNode>();

		public void Add(JsonNode value)
		{
			_items.Add(value);
		}

		public IEnumerator<JsonNode> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public override string ToString()
		{
			// A null item is written as the literal null, so the output stays valid JSON.
			return "[" + string.Join(",", _items.ConvertAll(i => i == null ? "null" : i.ToString())) + "]";
		}
	}
}
