// Stand-in for the outside JSONObject class (a small JSON DOM): only the members src/Authentication.cs calls.
// Parsing and writing are handed on to System.Text.Json. Text that does not parse gives a value with no fields.
using System.Text.Json;
using System.Text.Json.Nodes;

public class JSONObject
{
	public string str;
	public float n;

	private JsonNode node;

	public JSONObject()
	{
		node = new JsonObject();
	}

	public JSONObject(string text)
	{
		try
		{
			node = JsonNode.Parse(text);
		}
		catch (JsonException)
		{
			node = null;
		}
		ReadValue();
	}

	private JSONObject(JsonNode value)
	{
		node = value;
		ReadValue();
	}

	private void ReadValue()
	{
		if (node is JsonValue v)
		{
			if (v.GetValueKind() == JsonValueKind.String)
				str = v.GetValue<string>();
			else if (v.GetValueKind() == JsonValueKind.Number)
				n = v.GetValue<float>();
		}
	}

	private JsonObject Fields
	{
		get
		{
			if (!(node is JsonObject))
				node = new JsonObject();
			return (JsonObject)node;
		}
	}

	public void AddField(string name, string value) { Fields[name] = value; }
	public void AddField(string name, bool value) { Fields[name] = value; }
	public void SetField(string name, string value) { Fields[name] = value; }
	public void SetField(string name, bool value) { Fields[name] = value; }

	public JSONObject GetField(string name)
	{
		if (node is JsonObject o && o.TryGetPropertyValue(name, out JsonNode value))
			return new JSONObject(value);
		return null;
	}

	public bool HasFields(string[] names)
	{
		if (!(node is JsonObject o))
			return false;
		foreach (string name in names)
			if (!o.ContainsKey(name))
				return false;
		return true;
	}

	public override string ToString()
	{
		return node == null ? "null" : node.ToJsonString();
	}
}
