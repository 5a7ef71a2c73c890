// Stand-in for the MiniJSON helper: jsonEncode and jsonDecode, handing on to System.Text.Json.
// Objects decode to Hashtable, arrays to ArrayList, whole numbers to int, other numbers to double;
// text that is not JSON decodes to null.
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Json;

public class MiniJSON
{
	public static string jsonEncode(object json)
	{
		var stream = new MemoryStream();
		using (var writer = new Utf8JsonWriter(stream))
		{
			Write(writer, json);
		}
		return Encoding.UTF8.GetString(stream.ToArray());
	}

	public static object jsonDecode(string json)
	{
		try
		{
			using var document = JsonDocument.Parse(json ?? "");
			return Read(document.RootElement);
		}
		catch (JsonException)
		{
			return null;
		}
	}

	static void Write(Utf8JsonWriter writer, object value)
	{
		switch (value)
		{
			case null: writer.WriteNullValue(); break;
			case string s: writer.WriteStringValue(s); break;
			case bool b: writer.WriteBooleanValue(b); break;
			case int i: writer.WriteNumberValue(i); break;
			case long l: writer.WriteNumberValue(l); break;
			case float f: writer.WriteNumberValue(f); break;
			case double d: writer.WriteNumberValue(d); break;
			case IDictionary dictionary:
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in dictionary)
				{
					writer.WritePropertyName(entry.Key.ToString());
					Write(writer, entry.Value);
				}
				writer.WriteEndObject();
				break;
			case IEnumerable list:
				writer.WriteStartArray();
				foreach (var item in list)
				{
					Write(writer, item);
				}
				writer.WriteEndArray();
				break;
			default: writer.WriteStringValue(value.ToString()); break;
		}
	}

	static object Read(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
				var table = new Hashtable();
				foreach (var property in element.EnumerateObject())
				{
					table[property.Name] = Read(property.Value);
				}
				return table;
			case JsonValueKind.Array:
				var list = new ArrayList();
				foreach (var item in element.EnumerateArray())
				{
					list.Add(Read(item));
				}
				return list;
			case JsonValueKind.String: return element.GetString();
			case JsonValueKind.Number: return element.TryGetInt32(out var i) ? (object)i : element.GetDouble();
			case JsonValueKind.True: return true;
			case JsonValueKind.False: return false;
			default: return null;
		}
	}
}
