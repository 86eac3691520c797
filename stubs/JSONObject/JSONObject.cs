// Stand-in for the JSONObject library: a JSON value tree, parsed by System.Text.Json.
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

	public Type type = Type.NULL;
	public string str;
	public float n;
	public bool b;
	// Children: the elements of an array, or an object's values in the order of keys.
	public List<JSONObject> list = new List<JSONObject>();
	public List<string> keys = new List<string>();

	// Text that is not JSON gives a NULL object.
	public JSONObject(string text)
	{
		try
		{
			using (JsonDocument doc = JsonDocument.Parse(text ?? ""))
			{
				Build(doc.RootElement);
			}
		}
		catch (JsonException)
		{
			type = Type.NULL;
		}
	}

	JSONObject(JsonElement element)
	{
		Build(element);
	}

	void Build(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.String:
				type = Type.STRING;
				str = e.GetString();
				break;
			case JsonValueKind.Number:
				type = Type.NUMBER;
				n = (float)e.GetDouble();
				break;
			case JsonValueKind.True:
			case JsonValueKind.False:
				type = Type.BOOL;
				b = e.GetBoolean();
				break;
			case JsonValueKind.Object:
				type = Type.OBJECT;
				foreach (JsonProperty p in e.EnumerateObject())
				{
					keys.Add(p.Name);
					list.Add(new JSONObject(p.Value));
				}
				break;
			case JsonValueKind.Array:
				type = Type.ARRAY;
				foreach (JsonElement item in e.EnumerateArray())
				{
					list.Add(new JSONObject(item));
				}
				break;
		}
	}

	// An object's value by key; null when absent or not an object.
	public JSONObject this[string key]
	{
		get
		{
			int i = type == Type.OBJECT ? keys.IndexOf(key) : -1;
			return i >= 0 ? list[i] : null;
		}
	}

	// An object's string, number and bool values as text; null for anything but an object.
	public Dictionary<string, string> ToDictionary()
	{
		if (type != Type.OBJECT)
		{
			return null;
		}
		Dictionary<string, string> result = new Dictionary<string, string>();
		for (int i = 0; i < keys.Count; i++)
		{
			JSONObject v = list[i];
			switch (v.type)
			{
				case Type.STRING: result[keys[i]] = v.str; break;
				case Type.NUMBER: result[keys[i]] = v.n.ToString(CultureInfo.InvariantCulture); break;
				case Type.BOOL: result[keys[i]] = v.b.ToString(); break;
			}
		}
		return result;
	}
}
