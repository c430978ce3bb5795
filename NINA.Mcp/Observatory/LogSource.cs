using System.Collections.Generic;

namespace NINA.Mcp.Observatory;

/// <summary>
/// Location of a log file, with an optional message and any earlier segments
/// of the same log.
/// </summary>
public sealed record LogSource(
    string FilePath,
    string Message,
    IReadOnlyList<string>? EarlierSegments = null);
