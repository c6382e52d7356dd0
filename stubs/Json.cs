// Stand-in for the game's JSON helpers: MiniJSON.Json (Dictionary/List) and the global
// JsonSerializer (Hashtable/ArrayList). Both hand on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using STJ = System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		static readonly STJ.JsonSerializerOptions options = new STJ.JsonSerializerOptions {
			Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		// Objects come back as Dictionary<string, object>, arrays as List<object>, numbers as
		// long or double; malformed text (or null) gives null.
		public static object Deserialize(string json)
		{
			return Parse(json, () => new Dictionary<string, object>(), () => new List<object>());
		}

		public static string Serialize(object obj)
		{
			return STJ.JsonSerializer.Serialize(obj, options);
		}

		internal static object Parse(string json, Func<IDictionary> newObject, Func<IList> newArray)
		{
			if (json == null)
				return null;
			try {
				using (var doc = STJ.JsonDocument.Parse(json))
					return ToObject(doc.RootElement, newObject, newArray);
			} catch (Exception) {
				return null;
			}
		}

		static object ToObject(STJ.JsonElement e, Func<IDictionary> newObject, Func<IList> newArray)
		{
			switch (e.ValueKind) {
			case STJ.JsonValueKind.Object:
				IDictionary d = newObject();
				foreach (var p in e.EnumerateObject())
					d[p.Name] = ToObject(p.Value, newObject, newArray);
				return d;
			case STJ.JsonValueKind.Array:
				IList l = newArray();
				foreach (var item in e.EnumerateArray())
					l.Add(ToObject(item, newObject, newArray));
				return l;
			case STJ.JsonValueKind.String: return e.GetString();
			case STJ.JsonValueKind.Number: return e.TryGetInt64(out long n) ? (object)n : e.GetDouble();
			case STJ.JsonValueKind.True: return true;
			case STJ.JsonValueKind.False: return false;
			default: return null;
			}
		}
	}
}

// Hashtable flavour: objects come back as Hashtable, arrays as ArrayList; malformed gives null.
public static class JsonSerializer
{
	public static string Encode(object obj)
	{
		return MiniJSON.Json.Serialize(obj);
	}

	public static object Decode(string json)
	{
		return MiniJSON.Json.Parse(json, () => new Hashtable(), () => new ArrayList());
	}
}
