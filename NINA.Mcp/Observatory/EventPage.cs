namespace NINA.Mcp.Observatory;

/// <summary>
/// One page of an event read: the entries, the cursor to pass back next time, and whether the buffer
/// outran the caller.
/// </summary>
/// <param name="Events">Entries with id greater than the requested cursor, oldest first, at most <c>max</c> of them.</param>
/// <param name="LatestId">Id of the buffer's newest entry at the time of the read — the buffer's head, not merely the last row of this page.</param>
/// <param name="NextSinceId">
/// Where to resume, for reading forward: the last delivered entry's id when more entries are waiting,
/// otherwise the buffer's head.
/// </param>
/// <param name="More"><c>true</c> when entries beyond this page were already available — call again with <c>NextSinceId</c>.</param>
/// <param name="Missed"><c>true</c> when the buffer's held entries are not fully accounted for: events were dropped after the <c>sinceId</c> supplied, or the cursor did not belong to this buffer and the entries returned are the oldest held instead.</param>
/// <param name="RunId">Id of the buffer's own run; a cursor resent with a mismatched run is treated as expired rather than compared.</param>
public sealed record EventPage(
    IReadOnlyList<ObservatoryEvent> Events,
    long LatestId,
    long NextSinceId,
    bool More,
    bool Missed,
    string? RunId = null);
