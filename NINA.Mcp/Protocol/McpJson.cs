using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NINA.Mcp.Protocol;

/// <summary>
/// The serializer settings of every message and tool result: camelCase property names, and enum
/// values as the lower-case words the tool descriptions quote ("running", "filter_wheel").
/// </summary>
public static class McpJson
{
    public static JsonSerializerOptions Options { get; } = new(JsonSerializerDefaults.Web)
    {
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.SnakeCaseLower) },
    };
}
