/*
 * JSON object keyed by field name. Adding an existing key replaces its value. A missing key falls
 * back to the base lookup, which yields the shared null node.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace DalsaNia.CommonTypes.Json
{
	public class JsonClass : JsonNode
	{
		private readonly Dictionary<string, JsonNode> _fields = new Dictionary<string, JsonNode>();

		public override JsonNode this[string key]
		{
			get
			{
				JsonNode value;
				return _fields.TryGetValue(key, out value) ? value : base[key];
			}
		}

		public void Add(string key, JsonNode value)
		{
			_fields[key] = value;
		}

		public override bool HasField(string name)
		{
			return _fields.ContainsKey(name);
		}

		public override string ToString()
		{
			// Keys go through JsonSerializer so they come out quoted and escaped.
			return "{" + string.Join(",", _fields.Select(f => JsonSerializer.Serialize(f.Key) + ":" + (f.Value == null ? "null" : f.Value.ToString()))) + "}";
		}
	}
}
