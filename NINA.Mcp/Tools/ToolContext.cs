using NINA.Mcp.Jobs;

namespace NINA.Mcp.Tools;

/// <summary>Shared services handed to every tool invocation.</summary>
public sealed class ToolContext(IJobManager jobs, McpServerOptions options)
{
    /// <summary>
    /// Both values are fixed at construction and have no setters.
    /// </summary>
    public IJobManager Jobs { get; } = jobs;

    public McpServerOptions Options { get; } = options;
}
