// Stand-in for the JSONObject plugin (a small JSON DOM): parses its text with Newtonsoft.Json and
// writes it back compactly.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject
{
    private readonly JToken _token;

    public JSONObject(string json)
    {
        _token = string.IsNullOrEmpty(json) ? JValue.CreateNull() : JToken.Parse(json);
    }

    public override string ToString()
    {
        return _token.ToString(Formatting.None);
    }
}
