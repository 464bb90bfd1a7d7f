// Stand-in for the SimpleJSON library: a JSON tree that reads, builds and writes JSON text (parsing by System.Text.Json).
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
	public abstract class JSONNode
	{
		public virtual JSONNode this[string key] => new JSONNull();
		public virtual JSONNode this[int index] => new JSONNull();
		public virtual string Value => "";
		public virtual IEnumerable<JSONNode> Children => Enumerable.Empty<JSONNode>();
		public virtual int Count => 0;
		public virtual bool IsNull => false;
		public virtual bool IsString => false;
		public virtual void Add(string key, JSONNode item) { }
		public void Add(JSONNode item) => Add(null, item);
		public virtual double AsDouble => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;
		public int AsInt => (int)AsDouble;
		public float AsFloat => (float)AsDouble;
		public virtual bool AsBool => bool.TryParse(Value, out var b) ? b : AsDouble != 0;
		public JSONArray AsArray => this as JSONArray;

		/// <summary>
		/// Only strings convert implicitly here, whereas SimpleJSON also converts numbers and bools
		/// to nodes.
		/// </summary>
		public static implicit operator JSONNode(string s) => s is null ? new JSONNull() : new JSONString(s);
		static bool Nullish(object o) => o is null || o is JSONNode n && n.IsNull;
		public static bool operator ==(JSONNode a, object b) => ReferenceEquals(a, b) || Nullish(a) && Nullish(b);
		public static bool operator !=(JSONNode a, object b) => !(a == b);
		public override bool Equals(object o) => ReferenceEquals(this, o);
		public override int GetHashCode() => base.GetHashCode();

		public override string ToString()
		{
			var sb = new StringBuilder();
			Write(sb);
			return sb.ToString();
		}
		internal abstract void Write(StringBuilder sb);
	}

	public class JSONArray : JSONNode
	{
		readonly List<JSONNode> theItems = new List<JSONNode>();
		public override JSONNode this[int index] => index >= 0 && index < theItems.Count ? theItems[index] : new JSONNull();
		public override IEnumerable<JSONNode> Children => theItems;
		public override int Count => theItems.Count;
		public override void Add(string key, JSONNode item) => theItems.Add(item ?? new JSONNull());
		internal override void Write(StringBuilder sb)
		{
			sb.Append('[');
			for (int i = 0; i < theItems.Count; i++) { if (i > 0) sb.Append(','); theItems[i].Write(sb); }
			sb.Append(']');
		}
	}

	public class JSONObject : JSONNode
	{
		readonly List<KeyValuePair<string, JSONNode>> theItems = new List<KeyValuePair<string, JSONNode>>();
		/// <summary>
		/// A missing key gives a new JSONNull, and neither indexer has a setter; SimpleJSON returns
		/// a lazy creator there instead, and assigning to it adds the key.
		/// </summary>
		public override JSONNode this[string key] => theItems.FirstOrDefault(p => p.Key == key).Value ?? new JSONNull();
		public override IEnumerable<JSONNode> Children => theItems.Select(p => p.Value);
		public override int Count => theItems.Count;
		public override void Add(string key, JSONNode item)
		{
			theItems.RemoveAll(p => p.Key == key);
			// A null key is stored as an empty one and replaces any earlier empty key, whereas
			// SimpleJSON gives a null key a fresh unique key instead.
			theItems.Add(new KeyValuePair<string, JSONNode>(key ?? "", item ?? new JSONNull()));
		}
		internal override void Write(StringBuilder sb)
		{
			sb.Append('{');
			for (int i = 0; i < theItems.Count; i++)
			{
				if (i > 0) sb.Append(',');
				sb.Append(JSONString.Quote(theItems[i].Key)).Append(':');
				theItems[i].Value.Write(sb);
			}
			sb.Append('}');
		}
	}

	public class JSONNull : JSONNode
	{
		public override bool IsNull => true;
		internal override void Write(StringBuilder sb) => sb.Append("null");
	}

	public class JSONString : JSONNode
	{
		readonly string theValue;
		public JSONString(string value) { theValue = value ?? ""; }
		public override string Value => theValue;
		public override bool IsString => true;
		static readonly JsonSerializerOptions theOptions = new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
		internal static string Quote(string s) => JsonSerializer.Serialize(s, theOptions);
		internal override void Write(StringBuilder sb) => sb.Append(Quote(theValue));
	}

	public class JSONBool : JSONNode
	{
		readonly bool theValue;
		public JSONBool(bool value) { theValue = value; }
		public override string Value => theValue ? "true" : "false";
		public override bool AsBool => theValue;
		internal override void Write(StringBuilder sb) => sb.Append(Value);
	}

	public class JSONNumber : JSONNode
	{
		readonly double theValue;
		public JSONNumber(double value) { theValue = value; }
		public override string Value => theValue.ToString("R", CultureInfo.InvariantCulture);
		public override double AsDouble => theValue;
		internal override void Write(StringBuilder sb) => sb.Append(Value);
	}

	public static class JSON
	{
		public static JSONNode Parse(string text)
		{
			if (string.IsNullOrWhiteSpace(text)) return null;
			using (var doc = JsonDocument.Parse(text)) return From(doc.RootElement);
		}

		static JSONNode From(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var o = new JSONObject();
					foreach (var p in e.EnumerateObject()) o.Add(p.Name, From(p.Value));
					return o;
				case JsonValueKind.Array:
					var a = new JSONArray();
					foreach (var i in e.EnumerateArray()) a.Add(From(i));
					return a;
				case JsonValueKind.String: return new JSONString(e.GetString());
				case JsonValueKind.Number: return new JSONNumber(e.GetDouble());
				case JsonValueKind.True: return new JSONBool(true);
				case JsonValueKind.False: return new JSONBool(false);
				default: return new JSONNull();
			}
		}
	}
}
