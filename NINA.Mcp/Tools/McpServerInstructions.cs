namespace NINA.Mcp.Tools;

/// <summary>
/// The guidance text this server offers to clients when they connect.
/// </summary>
public sealed record McpServerInstructions(string Text);
