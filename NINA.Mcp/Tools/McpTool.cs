namespace NINA.Mcp.Tools;

/// <summary>
/// One tool exposed over MCP: its wire shape plus the code that runs it.
/// </summary>
public abstract class McpTool
{
    /// <summary>The name clients call the tool by.</summary>
    public abstract string Name { get; }

    /// <summary>Short human-readable title.</summary>
    public abstract string Title { get; }

    /// <summary>
    /// Tells the model what the tool does, which devices and world state it needs
    /// connected, and which other tools to use instead.
    /// </summary>
    public abstract string Description { get; }

    /// <summary>The JSON Schema for the tool's arguments.</summary>
    public abstract System.Text.Json.Nodes.JsonObject InputSchema { get; }

    /// <summary>
    /// AllowedInReadOnlyMode follows ReadOnly by default. Overriding it is the only way a tool that
    /// changes state can run while the server is read-only.
    /// </summary>
    public abstract ToolAnnotations Annotations { get; }

    /// <summary>
    /// Whether the tool may run while the server is read-only; by default only
    /// tools that merely read state may.
    /// </summary>
    public virtual bool AllowedInReadOnlyMode => Annotations.ReadOnly;

    /// <summary>
    /// Runs the tool.
    /// </summary>
    public abstract Task<ToolCallResult> InvokeAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken);
}
