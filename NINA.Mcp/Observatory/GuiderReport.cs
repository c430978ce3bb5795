using System.Collections.Generic;

namespace NINA.Mcp.Observatory;

/// <summary>
/// Snapshot of the guider: connection state, identity, whether it supports the
/// advanced feature set, a status dictionary, active alerts, and recent guide steps.
/// </summary>
public sealed record GuiderReport(
    bool Connected,
    string Name,
    bool Advanced,
    string Message,
    IReadOnlyDictionary<string, object> Status,
    IReadOnlyList<IReadOnlyDictionary<string, object>> Alerts,
    IReadOnlyList<IReadOnlyDictionary<string, object>> Steps);
