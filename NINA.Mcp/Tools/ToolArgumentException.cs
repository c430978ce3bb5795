namespace NINA.Mcp.Tools;

/// <summary>
/// Thrown when a tool call's arguments are malformed or missing.
/// The message should help the caller fix the call, so say what was wrong and what a valid value looks like.
/// </summary>
public sealed class ToolArgumentException(string message) : Exception(message);
