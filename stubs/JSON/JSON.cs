// Stand-in for the JSON plug-in class: Hashtable, ArrayList, double, string, bool and null, through System.Text.Json.
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Json;

public static class JSON
{
	// Null when the text is not JSON.
	public static object JsonDecode(string json)
	{
		try
		{
			using (var document = JsonDocument.Parse(json))
				return Read(document.RootElement);
		}
		catch (JsonException)
		{
			return null;
		}
	}

	static object Read(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				var table = new Hashtable();
				foreach (var p in e.EnumerateObject())
					table[p.Name] = Read(p.Value);
				return table;
			case JsonValueKind.Array:
				var list = new ArrayList();
				foreach (var item in e.EnumerateArray())
					list.Add(Read(item));
				return list;
			case JsonValueKind.String: return e.GetString();
			case JsonValueKind.Number: return e.GetDouble();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
		}
	}

	// Other values (vectors, colours) are written as their text.
	public static string JsonEncode(object value)
	{
		var stream = new MemoryStream();
		using (var w = new Utf8JsonWriter(stream))
			Write(w, value);
		return Encoding.UTF8.GetString(stream.ToArray());
	}

	static void Write(Utf8JsonWriter w, object v)
	{
		if (v == null) w.WriteNullValue();
		else if (v is string) w.WriteStringValue((string)v);
		else if (v is bool) w.WriteBooleanValue((bool)v);
		else if (v is IDictionary)
		{
			w.WriteStartObject();
			foreach (DictionaryEntry e in (IDictionary)v)
			{
				w.WritePropertyName(e.Key.ToString());
				Write(w, e.Value);
			}
			w.WriteEndObject();
		}
		else if (v is IList)
		{
			w.WriteStartArray();
			foreach (object o in (IList)v)
				Write(w, o);
			w.WriteEndArray();
		}
		else if (v is System.IConvertible && !(v is char) && !(v is System.DateTime)) w.WriteNumberValue(System.Convert.ToDouble(v));
		else w.WriteStringValue(v.ToString());
	}
}
