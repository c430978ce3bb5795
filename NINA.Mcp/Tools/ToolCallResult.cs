using System.Text.Json;
using System.Text.Json.Nodes;
using NINA.Mcp.Protocol;

namespace NINA.Mcp.Tools;

/// <summary>
/// Outcome of a tool call, already shaped for the MCP wire: a text rendering that every client must understand,
/// an optional structured rendering for clients that can use it, and a flag for tool-level failure. Tool-level
/// failures are results, never protocol errors, so the agent can see and react to them.
/// </summary>
public sealed class ToolCallResult
{
    private ToolCallResult(string text, JsonObject? structured, bool isError)
    {
        this.Text = text;
        this.Structured = structured;
        this.IsError = isError;
    }

    public string Text { get; }

    public JsonObject? Structured { get; }

    public bool IsError { get; }

    /// <summary>A result carrying a structured payload; the text rendering is its JSON form.</summary>
    public static ToolCallResult Json(object payload)
    {
        JsonNode node = JsonSerializer.SerializeToNode(payload, payload.GetType(), McpJson.Options)!;
        // A payload that serialises to an array or a scalar is wrapped as { "value": ... },
        // because the structured rendering is always an object.
        JsonObject structured = node as JsonObject ?? new JsonObject { ["value"] = node };
        // The text rendering is the same JSON, so clients that ignore structured content still
        // receive all the data.
        return new ToolCallResult(structured.ToJsonString(McpJson.Options), structured, false);
    }

    /// <summary>
    /// There is no structured rendering here, only text.
    /// </summary>
    public static ToolCallResult Success(string text) => new ToolCallResult(text, null, false);

    /// <summary>A tool-level failure result (distinct from a JSON-RPC protocol error).</summary>
    public static ToolCallResult Error(string message) => new ToolCallResult(message, null, true);
}
