// Replacement for MiniJSON: Json.Deserialize on System.Text.Json, into dictionaries, lists, strings, numbers and bools.
using System.Linq;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			// A null string or an object with a repeated key throws here, whereas MiniJSON returns
			// null for null and keeps the last value for a repeated key.
			try { return Valor(JsonDocument.Parse(json).RootElement); }
			catch (JsonException) { return null; }
		}
		static object Valor(JsonElement e) => e.ValueKind switch
		{
			JsonValueKind.Object => e.EnumerateObject().ToDictionary(p => p.Name, p => Valor(p.Value)),
			JsonValueKind.Array => e.EnumerateArray().Select(Valor).ToList(),
			JsonValueKind.String => e.GetString(),
			JsonValueKind.Number => e.TryGetInt64(out var l) ? l : e.GetDouble(),
			JsonValueKind.True => true,
			JsonValueKind.False => false,
			_ => null
		};
	}
}
