namespace NINA.Mcp.Observatory;

/// <summary>How serious an event is, ordered so a threshold comparison is meaningful.</summary>
public enum EventSeverity
{
    /// <summary>
    /// Declared lowest to highest; inserting a level out of order breaks threshold comparisons.
    /// </summary>
    Info,
    Warning,
    Error,
    Critical,
}
