using System.Text.Json;
using System.Text.Json.Nodes;

namespace NINA.Mcp.Protocol;

/// <summary>Helpers for the JSON-RPC 2.0 envelope MCP uses. Ids are passed through with their
/// original JSON type because a client may send a number or a string.</summary>
public static class JsonRpc
{
    public const string Version = "2.0";

    public const int ParseError = JsonRpcErrorCodes.ParseError;
    public const int InvalidRequest = JsonRpcErrorCodes.InvalidRequest;

    /// <summary>
    /// The id is echoed unchanged, so a number stays a number and a string stays a string.
    /// </summary>
    public static JsonObject Result(JsonNode id, JsonNode result) => new()
    {
        ["jsonrpc"] = Version,
        ["id"] = id,
        ["result"] = result
    };

    public static JsonObject Error(JsonNode id, int code, string message) => new()
    {
        ["jsonrpc"] = Version,
        ["id"] = id,
        ["error"] = new JsonObject { ["code"] = code, ["message"] = message }
    };

    /// <summary>
    /// Clone detaches the element from its JsonDocument, so the id stays usable after the request
    /// document is disposed.
    /// </summary>
    public static JsonNode CopyId(JsonElement id) => JsonValue.Create(id.Clone());
}

/// <summary>A protocol error the dispatcher turns into a JSON-RPC error response.</summary>
internal sealed class JsonRpcException : Exception
{
    public JsonRpcException(int code, string message) : base(message) => Code = code;
    public int Code { get; }
}
