using System.Text.Json.Nodes;

namespace NINA.Mcp.Protocol;

/// <summary>What a dispatched message produces: the response, if there is one, and the protocol
/// version the message initialized, if any.</summary>
public sealed record McpDispatchResult(JsonObject? Response, string? InitializedProtocolVersion = null)
{
    /// <summary>
    /// This is one shared instance for messages that produce no response and initialize no version.
    /// </summary>
    public static McpDispatchResult None { get; } = new((JsonObject?)null);
}
