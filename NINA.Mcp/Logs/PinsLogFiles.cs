namespace NINA.Mcp.Logs;

/// <summary>The Pins session segment chosen for a query, with the segments preceding it.</summary>
public sealed record PinsLogSelection(PinsLogFile File, IReadOnlyList<PinsLogFile> EarlierSegments)
{
    /// <summary>
    /// Used when there are no earlier segments. The empty array keeps EarlierSegments non-null.
    /// </summary>
    public PinsLogSelection(PinsLogFile file) : this(file, Array.Empty<PinsLogFile>())
    {
    }
}

/// <summary>
/// Finds the Pins log populated by the running (or last) NINA instance.
/// </summary>
/// <remarks>
/// Log file names carry a <c>.{PID}-</c> marker. Matching on that marker, or on the name of the
/// targeted window's open file up to and including it, picks this instance's session log.
/// </remarks>
public static class PinsLogFiles
{
    /// <summary>
    /// Picks the session log file name, falling back to the newest .log on disk.
    /// </summary>
    /// <param name="files">Every .log file directly under the log directory.</param>
    /// <param name="openFileName">File name of the targeted window's file handle, when available.</param>
    /// <param name="processId">Process ID of the NINA instance being queried.</param>
    /// <param name="previousRun">When true, selects the run before the current one instead.</param>
    public static PinsLogSelection Select(IEnumerable<PinsLogFile> files, string openFileName, int processId, bool previousRun)
    {
        ArgumentNullException.ThrowIfNull(files);

        var marker = $".{processId}-";

        // Reduce the open file name to its prefix through the PID marker, so every file of the
        // targeted run matches it.
        var runPrefix = RunPrefix(openFileName, marker);

        // Newest first, so each FirstOrDefault below returns the most recently written match, and
        // the earlier segments keep that order.
        var ordered = files.OrderByDescending(file => file.LastWriteTimeUtc).ToList();

        bool IsCurrentRun(PinsLogFile file) => runPrefix is null
            ? file.Name.Contains(marker, StringComparison.Ordinal)
            : file.Name.StartsWith(runPrefix, StringComparison.Ordinal);

        // For the previous run, this takes the newest file outside the current run.
        var selected = previousRun
            ? ordered.FirstOrDefault(file => !IsCurrentRun(file))
            : ordered.FirstOrDefault(IsCurrentRun);

        if (selected is null)
        {
            // A null File with no segments means no log matched.
            return new(null);
        }

        // Earlier segments of the same run share the selected file's segment prefix and were last
        // written no later than it.
        var segmentPrefix = SegmentPrefix(selected.Name);

        var earlier = segmentPrefix is null
            ? new()
            : ordered.Where(file => file != selected
                && file.LastWriteTimeUtc <= selected.LastWriteTimeUtc
                && file.Name.StartsWith(segmentPrefix, StringComparison.Ordinal)).ToList();

        return new(selected, earlier);
    }

    /// <summary>
    /// The stem every segment of this run's session log shares: everything up to and including the
    /// last dash, provided the part between the preceding "." and that dash is all digits. Null for a
    /// name that does not have that shape, which keeps it on the single-file path.
    /// </summary>
    private static string? SegmentPrefix(string name)
    {
        var counter = name.LastIndexOf('-');
        if (counter < 0)
        {
            return null;
        }

        var start = name.LastIndexOf('.', counter);
        // With no "." before the dash, the discriminator is empty and the name stays on the
        // single-file path. For example, "nina.1234-2.log" gives discriminator "1234" and prefix
        // "nina.1234-".
        var discriminator = start >= 0 ? name[(start + 1)..counter] : string.Empty;

        return discriminator.Length > 0 && discriminator.All(char.IsAsciiDigit)
            ? name[..(counter + 1)]
            : null;
    }

    private static string? RunPrefix(string? openFileName, string marker)
    {
        if (openFileName is null)
        {
            return null;
        }

        var name = Path.GetFileName(openFileName);
        var markerIndex = name.IndexOf(marker, StringComparison.Ordinal);

        // Without the marker, the whole file name becomes the prefix, so only names beginning with
        // that full name count as the current run.
        return markerIndex < 0 ? name : name[..(markerIndex + marker.Length)];
    }
}
