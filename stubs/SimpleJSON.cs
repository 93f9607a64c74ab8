// Stand-in for SimpleJSON, which no registry serves here: JSON.Parse and the JSONNode members that the scripts
// use, with the parsing handed to System.Text.Json.
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text) => new JSONNode(JsonDocument.Parse(text).RootElement);
    }

#pragma warning disable CS0660, CS0661 // nodes are compared with text and booleans only, through the operators below
    public class JSONNode
    {
        // Undefined for a key that the reply does not hold, so such a node reads as "".
        readonly JsonElement element;

        internal JSONNode(JsonElement element)
        {
            this.element = element;
        }

        public JSONNode this[string key] => new JSONNode(
            element.ValueKind == JsonValueKind.Object && element.TryGetProperty(key, out JsonElement value) ? value : default);

        public override string ToString() => element.ValueKind switch
        {
            JsonValueKind.String => element.GetString(),
            JsonValueKind.Undefined => "",
            _ => element.GetRawText(),
        };

        public static implicit operator string(JSONNode node) => node.ToString();

        public static bool operator ==(JSONNode node, string text) => node.ToString() == text;
        public static bool operator !=(JSONNode node, string text) => !(node == text);
        public static bool operator ==(JSONNode node, bool value) => node.element.ValueKind == (value ? JsonValueKind.True : JsonValueKind.False);
        public static bool operator !=(JSONNode node, bool value) => !(node == value);
    }
}
