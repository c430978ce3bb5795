namespace NINA.Mcp.Logs;

/// <summary>One record from the Pins log.</summary>
public sealed record PinsLogEntry(
    string Time,
    PinsLogLevel Level,
    string? Source,
    string? Member,
    int? Line,
    string? Message,
    string? Detail)
{
    /// <summary><see cref="Time"/> parsed as a date and time, when available.</summary>
    public DateTime? ParsedTime { get; init; }
}

/// <summary>Query parameters for the Pins log.</summary>
/// <param name="MaxEntries">Number of most recent matching entries to return.</param>
/// <param name="MinLevel">Minimum severity to return.</param>
/// <param name="Contains">Substring to match against the entries.</param>
/// <param name="Since">Returns entries at or after this time.</param>
/// <param name="MaxScanBytes">Cap on bytes read from the end of the file.</param>
public sealed record PinsLogQuery(
    int MaxEntries,
    PinsLogLevel MinLevel = PinsLogLevel.Info,
    string? Contains = null,
    DateTime? Since = null,
    long MaxScanBytes = PinsLogReader.DefaultMaxScanBytes);

/// <summary>Result of reading matching entries from the tail of the Pins log.</summary>
public sealed record PinsLogReadResult(
    IReadOnlyList<PinsLogEntry> Entries,
    bool ReachedStart,
    bool ReachedSince,
    string? OldestScannedTime,
    long ScannedBytes,
    long FileBytes);
