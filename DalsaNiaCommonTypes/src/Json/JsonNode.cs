/*
 * Parse turns a System.Text.Json document into a tree: objects become JsonClass, arrays become
 * JsonArray, strings and other scalars become plain nodes that hold their text, and JSON null
 * becomes the shared null node. ToString writes the tree back as JSON text.
 */
using System.Globalization;
using System.Text.Json;

namespace DalsaNia.CommonTypes.Json
{
	/// <summary>
	/// A JSON value. A missing key and JSON null both read as a node that equals null and whose
	/// Value is null, so lookups chain without checks.
	/// </summary>
	public class JsonNode
	{
		/// <summary>
		/// The one shared null instance; the == operator treats it the same as a null reference.
		/// </summary>
		private static readonly JsonNode _null = new JsonNode(null, false);

		private readonly string _value;
		/// <summary>
		/// Marks text that came from a JSON string, so ToString quotes and escapes it instead of
		/// writing it raw.
		/// </summary>
		private readonly bool _isString;

		protected JsonNode()
		{
		}

		private JsonNode(string value, bool isString)
		{
			_value = value;
			_isString = isString;
		}

		public virtual JsonNode this[string key]
		{
			get { return _null; }
		}

		public string Value
		{
			get { return _value; }
		}

		public int AsInt
		{
			// Truncates the long, so values outside the int range wrap; for example 4294967297
			// reads as 1.
			get { return (int)AsLong; }
		}

		public long AsLong
		{
			get
			{
				long result;
				// Text that is not an invariant-culture integer reads as 0, for example "12.5",
				// true, or a missing value.
				return long.TryParse(_value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
			}
		}

		public bool AsBool
		{
			// Only the text is compared, so both the literal true and the JSON string "true" read
			// as true.
			get { return _value == "true"; }
		}

		public JsonArray AsArray
		{
			get { return this as JsonArray; }
		}

		public virtual bool HasField(string name)
		{
			return false;
		}

		public static JsonNode Parse(string json)
		{
			using(var document = JsonDocument.Parse(json))
			{
				return FromElement(document.RootElement);
			}
		}

		private static JsonNode FromElement(JsonElement element)
		{
			switch(element.ValueKind)
			{
				case JsonValueKind.Object:
					var jsonClass = new JsonClass();
					foreach(var property in element.EnumerateObject())
					{
						jsonClass.Add(property.Name, FromElement(property.Value));
					}
					return jsonClass;
				case JsonValueKind.Array:
					var jsonArray = new JsonArray();
					foreach(var item in element.EnumerateArray())
					{
						jsonArray.Add(FromElement(item));
					}
					return jsonArray;
				case JsonValueKind.String:
					return new JsonNode(element.GetString(), true);
				case JsonValueKind.Null:
					return _null;
				default:
					// Numbers, true and false keep their raw JSON text and are written back
					// unquoted.
					return new JsonNode(element.GetRawText(), false);
			}
		}

		public override string ToString()
		{
			if(_isString)
			{
				return JsonSerializer.Serialize(_value);
			}

			return _value ?? "null";
		}

		public static implicit operator JsonNode(string value)
		{
			// A null string becomes the shared null node, not a string node.
			return value == null ? _null : new JsonNode(value, true);
		}

		public static implicit operator JsonNode(int value)
		{
			return (long)value;
		}

		public static implicit operator JsonNode(long value)
		{
			return new JsonNode(value.ToString(CultureInfo.InvariantCulture), false);
		}

		public static implicit operator JsonNode(bool value)
		{
			return new JsonNode(value ? "true" : "false", false);
		}

		public static bool operator ==(JsonNode left, JsonNode right)
		{
			// Any two null-like nodes are equal. Otherwise equality is by reference, so two nodes
			// parsed from the same text differ.
			if(IsNull(left) || IsNull(right))
			{
				return IsNull(left) && IsNull(right);
			}

			return ReferenceEquals(left, right);
		}

		public static bool operator !=(JsonNode left, JsonNode right)
		{
			return !(left == right);
		}

		public override bool Equals(object obj)
		{
			return this == obj as JsonNode;
		}

		public override int GetHashCode()
		{
			// Null-like nodes share hash 0 to stay consistent with ==.
			return IsNull(this) ? 0 : base.GetHashCode();
		}

		private static bool IsNull(JsonNode node)
		{
			return ReferenceEquals(node, null) || ReferenceEquals(node, _null);
		}
	}
}
