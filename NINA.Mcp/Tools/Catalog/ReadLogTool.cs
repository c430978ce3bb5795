/*
 * Implements read_log. It turns the arguments into a PinsLogQuery and picks the current or
 * previous run's log. The file, and earlier segments of a split run, are scanned on a thread-pool
 * thread under a process-wide semaphore. The newest matching entries are then trimmed to a
 * character budget and returned with scan coverage and a hint for the next call. ReadSegments
 * stitches the segments so entries stay oldest first, and Next picks the hint when nothing was
 * trimmed.
 */
using System.Diagnostics.CodeAnalysis;
using NINA.Mcp.Logs;
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>Reads the newest entries of the pins log for diagnosing failed operations without shell access.</summary>
internal sealed class ReadLogTool(IPinsObservatory observatory) : ObservatoryTool(observatory)
{
    /// <summary>Keeps a tool result well below the host's own result ceiling.</summary>
    internal const int MaxResultCharacters = 120000;

    /// <summary>
    /// At most one log-file scan per process at a time: concurrent read_log calls wait for each other.
    /// </summary>
    internal static readonly SemaphoreSlim ScanGate = new(1, 1);

    /// <summary>
    /// Ordered from lowest to highest level. It feeds both the enum schema and the error text for a
    /// bad min_level.
    /// </summary>
    private static readonly IReadOnlyList<string> Levels = new[] { "trace", "debug", "info", "warning", "error" };

    public override string Name => "read_log";
    public override string Title => "Read pins log";

    public override string Description =>
        "The newest entries of the pins (N.I.N.A.) log, oldest first: local time, level, source file, member, line, message and the exception text when there is one. Filter by min_level (default warning: warnings and errors only), by text (contains, case-insensitive, matched against message, source, member and exception) and by age (since_minutes). Use it to find out why a sequence item, slew, plate solve, autofocus or connection failed: start with the default, then widen to info around the time of the failure. previous_run reads the log of the run before this one (after a crash or restart); when a run's log was split (monthly or size roll), its earlier parts are read too. Trace and debug entries only exist when the log level in the pins settings is set that low. The result says how much of the file was scanned. Side-effect free.";

    public override ToolAnnotations Annotations => ToolAnnotations.Query;

    protected override void DefineArguments(ToolSchema arguments)
    {
        arguments.Integer("lines", "Maximum number of entries to return, the newest matching ones (1-500). Default 100.", minimum: 1, maximum: 500, defaultValue: 100);
        arguments.Enum("min_level", "Lowest level to include: trace, debug, info, warning or error. Default warning.", Levels, required: false);
        arguments.String("contains", "Only entries containing this text (case-insensitive), e.g. \"Platesolve\", \"Sequence\" or \"Exception\".", maxLength: 200);
        arguments.Number("since_minutes", "Only entries from the last N minutes (0.1-10080).", minimum: 0.1, maximum: 10080);
        arguments.Boolean("previous_run", "Read the log of the previous pins run instead of the current one. Default false.", false);
    }

    protected override async Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
    {
        var lines = arguments.GetInt("lines") ?? 100;
        var minLevelText = arguments.GetString("min_level") ?? "warning";
        var contains = arguments.GetString("contains")?.Trim();
        var sinceMinutes = arguments.GetDouble("since_minutes");
        var previousRun = arguments.GetBool("previous_run") ?? false;

        // TryParseLevel turns the text into the level that entries are compared against. Text it
        // cannot parse becomes an argument error listing every level.
        if (!PinsLogReader.TryParseLevel(minLevelText, out var minLevel))
        {
            throw new ToolArgumentException($"Argument 'min_level' must be one of: {string.Join(", ", Levels)} (got \"{minLevelText}\").");
        }

        var source = Observatory.GetLogSource(previousRun);
        // An empty FilePath means there is no file to read, and source.Message carries the reason
        // back to the caller.
        if (string.IsNullOrEmpty(source.FilePath))
        {
            return ToolCallResult.Error(source.Message);
        }

        // since_minutes becomes an absolute cutoff in local time, matching the log's local
        // timestamps. For example, 30 at 22:00 gives a cutoff of 21:30.
        var query = new PinsLogQuery(
            lines,
            minLevel,
            string.IsNullOrEmpty(contains) ? null : contains,
            sinceMinutes is null ? null : DateTime.Now - TimeSpan.FromMinutes(sinceMinutes.Value),
            MaxScanBytes: PinsLogReader.DefaultMaxScanBytes);
        // ReadSegments fills this with the names of earlier segments it read. It stays empty when
        // only the newest file was scanned.
        var segmentsRead = new List<string>();

        // The gate is taken before the try, so the finally releases it only after a successful
        // wait. A cancelled wait throws without touching the count.
        await ScanGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        PinsLogReadResult result;
        try
        {
            // The blocking file scan runs off the calling thread, and the token can stop it both
            // before it starts and during it.
            result = await Task.Run(() => ReadSegments(source, query, segmentsRead, cancellationToken), cancellationToken).ConfigureAwait(false);
        }
        catch (IOException exception)
        {
            // I/O and access failures become tool errors that name only the file name; any other
            // exception propagates.
            return ToolCallResult.Error($"The log file {Path.GetFileName(source.FilePath)} could not be read: {exception.Message}");
        }
        catch (UnauthorizedAccessException exception)
        {
            return ToolCallResult.Error($"The log file {Path.GetFileName(source.FilePath)} could not be read: {exception.Message}");
        }
        finally
        {
            ScanGate.Release();
        }

        var returned = new List<PinsLogEntry>();
        var payloadCharacters = 0;
        // Entries are oldest first, so walking backwards spends the character budget on the newest
        // ones.
        for (var i = result.Entries.Count - 1; i >= 0; i--)
        {
            var entry = result.Entries[i];
            payloadCharacters += entry.Message.Length + (entry.Detail?.Length ?? 0);
            // The Count check always keeps at least the newest entry. With entries of 70000 and
            // then 60000 characters, the running total reaches 130000, above 120000, so only the
            // first is returned.
            if (payloadCharacters > MaxResultCharacters && returned.Count > 0)
            {
                break;
            }

            returned.Add(entry);
        }

        // Restores oldest-first order for the answer.
        returned.Reverse();
        // The number of matching entries dropped by the character budget. They are always the
        // oldest ones.
        var omitted = result.Entries.Count - returned.Count;

        var entries = returned.Select(entry => new
        {
            time = entry.Time,
            level = entry.Level,
            source = entry.Source,
            member = entry.Member,
            line = entry.Line,
            message = entry.Message,
            detail = entry.Detail,
        }).ToList();
        var logFile = Path.GetFileName(source.FilePath);
        // Left null rather than an empty list when no earlier segment was read.
        object? segments = segmentsRead.Count > 0 ? segmentsRead : null;
        object coverage = new
        {
            reachedStart = result.ReachedStart,
            reachedSince = result.ReachedSince,
            oldestScannedTime = result.OldestScannedTime,
            scannedBytes = result.ScannedBytes,
            fileBytes = result.FileBytes,
        };
        // When entries were trimmed, the omitted hint takes the place of the one from Next.
        return ToolCallResult.Json(new
        {
            logFile,
            segmentsRead = segments,
            matched = entries.Count,
            entries,
            scanned = coverage,
            omitted = omitted > 0 ? omitted : (int?)null,
            next = omitted > 0 ? $"{omitted} older matching entries were left out to keep the answer small: narrow with contains or since_minutes." : Next(result, entries.Count, lines),
        });
    }

    /// <summary>Reads the newest archive and, while it reached back to its start and budget is left, the earlier parts of a split run.</summary>
    private static PinsLogReadResult ReadSegments(LogSource source, PinsLogQuery query, List<string> segmentsRead, CancellationToken cancellationToken)
    {
        // The newest file is read first with the full entry and byte budgets.
        var result = PinsLogReader.ReadTail(source.FilePath, query, cancellationToken);

        foreach (var segment in source.EarlierSegments ?? Array.Empty<string>())
        {
            // For example, with MaxEntries 100 and 40 entries found so far, the next segment may
            // return at most 60.
            var remainingEntries = query.MaxEntries - result.Entries.Count;

            // Same per-file budget; the whole read stays bounded by what is still left overall.
            var remainingScan = query.MaxScanBytes - result.ScannedBytes;
            // Older segments are only worth reading when the previous read reached its file's
            // start, did not reach the since cutoff, and still has room for entries.
            if (!result.ReachedStart || result.ReachedSince || remainingEntries <= 0)
            {
                break;
            }

            // MaxScanBytes is a total across segments: after three quarters are used, the next
            // segment gets the last quarter.
            if (remainingScan <= 0)
            {
                break;
            }

            var older = PinsLogReader.ReadTail(
                segment,
                query with { MaxEntries = remainingEntries, MaxScanBytes = remainingScan },
                cancellationToken);
            segmentsRead.Add(Path.GetFileName(segment));
            // The older entries go in front so order stays oldest first. The reach flags come from
            // the oldest segment read, since they decide whether to continue. OldestScannedTime
            // falls back when that segment yielded none, and byte counts are summed.
            result = new PinsLogReadResult(
                older.Entries.Concat(result.Entries).ToList(),
                older.ReachedStart,
                older.ReachedSince,
                older.OldestScannedTime ?? result.OldestScannedTime,
                result.ScannedBytes + older.ScannedBytes,
                result.FileBytes + older.FileBytes);
        }

        return result;
    }

    private static string Next(PinsLogReadResult result, int count, int lines)
    {
        // The entry cap was hit, so older matches may exist before the ones shown.
        if (count >= lines)
        {
            return "More matching entries may exist before these: narrow with contains or since_minutes, or raise lines.";
        }

        // Neither the start nor the cutoff was reached, so the byte budget stopped the scan. The
        // integer division rounds down: 3670016 bytes shows as 3 MB.
        if (!result.ReachedStart && !result.ReachedSince)
        {
            return string.Create(System.Globalization.CultureInfo.InvariantCulture, $"Only the last {result.ScannedBytes / 1024 / 1024} MB of the file were scanned; older entries were not searched.");
        }

        return count == 0 ? "No matching entries. Try a lower min_level or a different contains text." : "All matching entries in the scanned range are shown.";
    }
}
