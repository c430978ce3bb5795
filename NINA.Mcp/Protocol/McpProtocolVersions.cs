namespace NINA.Mcp.Protocol;

/// <summary>The MCP protocol versions this server speaks, oldest first.</summary>
public static class McpProtocolVersions
{
    /// <summary>2025-03-26 still allows batches; 2025-06-18 removed them.</summary>
    public static IReadOnlyList<string> Supported { get; } = ["2025-03-26", "2025-06-18"];

    /// <summary>The version offered to a client that asks for one this server does not speak.</summary>
    public static string Latest => Supported[^1];

    public static bool IsSupported(string version) => Supported.Contains(version, StringComparer.Ordinal);
}
