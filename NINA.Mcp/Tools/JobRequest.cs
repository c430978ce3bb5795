/*
 * A job request's kind, description, optional resource, and names required idle.
 */
namespace NINA.Mcp.Tools;

internal sealed record JobRequest(string Kind, string Description, string? Resource = null)
{
    public IReadOnlyList<string> RequiresIdle { get; init; } = [];
}
