/*
 * Builds the get_session_summary report from the observatory image history. ExecuteAsync fetches
 * up to MaxImages records and filters them by image type and by an optional age window measured
 * against the injected clock. It then sorts them oldest first and groups them by target, filter or
 * both. Summarize turns each group into counts, integration time and median/percentile statistics,
 * and flags suspect frames against that group's own medians, with Reason describing why. Values
 * drops missing or non-finite readings before Percentile interpolates, and Round turns any absent
 * statistic into null.
 */
using System.Globalization;
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>
/// Catalog tool <c>get_session_summary</c>: an aggregated report of the frames taken in this pins run (the
/// image history, which is what the sequence captures), grouped by target and filter: counts, exposure time,
/// HFR/star statistics, guiding RMS and the suspect frames, so an unattended night is checkable without scrolling
/// through <c>get_recent_images</c>.
/// </summary>
internal sealed class GetSessionSummaryTool : ObservatoryTool
{
    /// <summary>
    /// Upper bound on history records fetched per call; a result this long sets historyTruncated,
    /// because older frames may then be missing from every total.
    /// </summary>
    internal const int MaxImages = 5000;

    /// <summary>A frame is suspect when its HFR exceeds the group median by this factor...</summary>
    internal const double HfrOutlierFactor = 1.3;

    /// <summary>...or its star count falls below this share of the group median.</summary>
    internal const double StarsOutlierShare = 0.5;

    /// <summary>
    /// Allowed group_by values; GroupKey treats anything other than target or filter as
    /// target_filter.
    /// </summary>
    private static readonly IReadOnlyList<string> Groupings = ["target_filter", "target", "filter"];

    /// <summary>
    /// Supplies "now" for the since_hours cutoff instead of reading the system clock directly.
    /// </summary>
    private readonly TimeProvider timeProvider;

    public GetSessionSummaryTool(IPinsObservatory observatory, TimeProvider timeProvider) : base(observatory)
    {
        this.timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
    }

    public override string Name => "get_session_summary";

    public override string Title => "Get session summary";

    public override string Description =>
        "Summary of the frames taken in this pins run (the image history, also what the sequence captured), " +
        "grouped by target and filter: frame count, total integration in hours, first and last frame time, HFR " +
        "(pixels: median, 90th percentile, best, worst), star count, FWHM (pixels) and eccentricity medians, " +
        "guiding RMS (arcsec, median and worst), camera temperature range, and suspect frames (HFR more than " +
        "30 % above the group median, or fewer than half the median stars: focus drift, clouds, dew or guiding " +
        "trouble) with their ids. By default only LIGHT frames count; image_type all includes snapshots, flats " +
        "and darks. Use it for the morning report and to decide whether a target needs more time. The history " +
        "starts empty after a pins restart. Side-effect free.";

    public override ToolAnnotations Annotations => ToolAnnotations.Query;

    protected override void DefineArguments(ToolSchema arguments)
    {
        arguments.Enum("group_by", "Grouping: target_filter (default), target or filter.", Groupings);
        arguments.Enum("image_type", "Frames to include: light (default) or all.", ["light", "all"]);
        arguments.Number("since_hours", "Only frames from the last N hours (0.1-72).", 0.1, 72);
    }

    protected override Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context,
        CancellationToken cancellationToken)
    {
        // Enum values are normalized before comparison, so GroupKey only has to match the
        // canonical spellings.
        var groupBy = ArgumentSpec.NormalizeEnumValue(arguments.GetString("group_by") ?? "target_filter");
        // Only the normalized value light restricts to LIGHT frames; all, or any other accepted
        // value, keeps every type.
        var lightsOnly = ArgumentSpec.NormalizeEnumValue(arguments.GetString("image_type") ?? "light") == "light";
        // Null when since_hours is omitted, which disables the age filter below.
        var sinceHours = arguments.GetDouble("since_hours");

        var recent = Observatory.GetRecentImages(MaxImages);
        var now = timeProvider.GetLocalNow();

        // Frames without a timestamp pass the since_hours filter and sort first, because MinValue
        // stands in for them. Id breaks ties, so order is stable and First/Last in Summarize pick
        // the oldest and newest.
        var selected = recent
            .Where(image => !lightsOnly
                || string.Equals(image.ImageType, "LIGHT", StringComparison.OrdinalIgnoreCase))
            .Where(image => !sinceHours.HasValue || !image.Time.HasValue
                || image.Time >= now - TimeSpan.FromHours(sinceHours.Value))
            .OrderBy(image => image.Time ?? DateTimeOffset.MinValue)
            .ThenBy(image => image.Id)
            .ToList();

        // GroupBy keeps the sorted order inside each group, and it compares the tuple keys by
        // value. With group_by target, two frames sharing a target land together whatever their
        // filter, because the filter part of the key is null.
        var groups = selected
            .GroupBy(image => GroupKey(image, groupBy))
            .Select(group => (object)Summarize(group.Key.Target, group.Key.Filter, group.ToList()))
            .ToList();

        // Counts types across everything fetched, not just the selected frames, so this shows what
        // the filters left out. Grouping is case-insensitive, so light and LIGHT merge under the
        // first spelling seen; a missing type counts as UNKNOWN.
        var typeCounts = recent
            .GroupBy(image => image.ImageType ?? "UNKNOWN", StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.Count());

        return Task.FromResult(ToolCallResult.Json(new
        {
            framesTotal = selected.Count,
            totalIntegrationHours = Round(selected.Sum(image => image.ExposureSeconds ?? 0) / 3600.0, 2),
            firstImage = selected.FirstOrDefault()?.Time,
            lastImage = selected.LastOrDefault()?.Time,
            imageTypes = typeCounts,
            historyTruncated = recent.Count >= MaxImages ? true : (bool?)null,
            groups,
            note = selected.Count == 0
                ? "No frames yet in this pins run (the history starts empty after a restart)."
                : "get_recent_images has the individual frames; read_log explains failures around suspect frames.",
        }));
    }

    /// <summary>
    /// Missing target or filter names get placeholder labels, so such frames still form their own
    /// group instead of being dropped.
    /// </summary>
    private static (string? Target, string? Filter) GroupKey(ImageRecord image, string groupBy) => groupBy switch
    {
        "target" => (image.TargetName ?? "(no target)", null),
        "filter" => (null, image.Filter ?? "(no filter)"),
        _ => (image.TargetName ?? "(no target)", image.Filter ?? "(no filter)"),
    };

    private static object Summarize(string? target, string? filter, List<ImageRecord> images)
    {
        // HFR and star counts are extracted into sorted, finite lists, because Percentile needs
        // ascending input.
        var hfrValues = Values(images.Select(image => image.Hfr));
        var starValues = Values(images.Select(image => image.Stars is { } stars ? (double?)stars : null));
        var medianHfr = Percentile(hfrValues, 0.5);
        var medianStars = Percentile(starValues, 0.5);

        // && binds tighter than ||, so a frame is suspect if either test alone fires. For example,
        // with a median HFR of 2.0 the HFR limit is 2.6, and with a median of 100 stars anything
        // under 50 is flagged. A group with no HFR or no star readings skips that test.
        var suspect = images
            .Where(image =>
                medianHfr is { } median && image.Hfr is { } hfr && hfr > median * HfrOutlierFactor
                || medianStars is { } medianStarCount && image.Stars is { } stars
                    && stars < medianStarCount * StarsOutlierShare)
            .Select(image => new
            {
                id = image.Id,
                time = image.Time,
                hfr = image.Hfr,
                stars = image.Stars,
                guidingRmsArcsec = image.GuidingRmsArcsec,
                reason = Reason(image, medianHfr, medianStars),
            })
            .ToList();

        var temperatures = Values(images.Select(image => image.CameraTemperature));
        var guidingValues = Values(images.Select(image => image.GuidingRmsArcsec));

        // Groups are never empty, so First and Last are safe, and they give the oldest and newest
        // frame thanks to the sort above.
        return new
        {
            target,
            filter,
            frames = images.Count,
            integrationHours = Round(images.Sum(image => image.ExposureSeconds ?? 0) / 3600.0, 2),
            exposureSeconds = images.Select(image => image.ExposureSeconds).Where(value => value.HasValue)
                .Distinct().ToList(),
            firstTime = images.First().Time,
            lastTime = images.Last().Time,
            hfr = hfrValues.Count == 0 ? null : new
            {
                median = Round(medianHfr, 2),
                p90 = Round(Percentile(hfrValues, 0.9), 2),
                best = Round(hfrValues.Min(), 2),
                worst = Round(hfrValues.Max(), 2),
            },
            stars = Round(medianStars, 0),
            fwhmPixels = Round(Percentile(Values(images.Select(image => image.FwhmPixels)), 0.5), 2),
            eccentricity = Round(Percentile(Values(images.Select(image => image.Eccentricity)), 0.5), 2),
            guidingRmsArcsec = guidingValues.Count == 0 ? null : new
            {
                median = Round(Percentile(guidingValues, 0.5), 2),
                worst = Round(guidingValues.Max(), 2),
            },
            cameraTemperatureC = temperatures.Count == 0 ? null : new
            {
                min = Round(temperatures.Min(), 1),
                max = Round(temperatures.Max(), 1),
            },
            suspectFrameIds = suspect.Count == 0 ? null : suspect.Take(20).ToList(),
            suspectFrameCount = suspect.Count,
        };
    }

    /// <summary>
    /// Repeats the two tests from Summarize separately, so a frame failing both gets both
    /// explanations joined by "; ". Formatting uses the invariant culture, so decimals always print
    /// with a dot.
    /// </summary>
    private static string Reason(ImageRecord image, double? medianHfr, double? medianStars)
    {
        var reasons = new List<string>();
        if (medianHfr is { } median && image.Hfr is { } hfr && hfr > median * HfrOutlierFactor)
        {
            reasons.Add(string.Create(CultureInfo.InvariantCulture,
                $"HFR {image.Hfr?.ToString("0.##", CultureInfo.InvariantCulture)} vs median {median.ToString("0.##", CultureInfo.InvariantCulture)}"));
        }

        if (medianStars is { } medianStarCount && image.Stars is { } stars
            && stars < medianStarCount * StarsOutlierShare)
        {
            reasons.Add(string.Create(CultureInfo.InvariantCulture,
                $"{image.Stars} stars vs median {medianStarCount.ToString("0", CultureInfo.InvariantCulture)}"));
        }

        return string.Join("; ", reasons);
    }

    /// <summary>
    /// Drops nulls, NaN and infinities, then sorts ascending; the result may be empty.
    /// </summary>
    private static List<double> Values(IEnumerable<double?> values) =>
        values.Where(value => value.HasValue && double.IsFinite(value.Value)).Select(value => value!.Value).OrderBy(value => value)
            .ToList();

    /// <summary>Linear-interpolation percentile of an ascending list, or null when empty.</summary>
    internal static double? Percentile(List<double> sorted, double share)
    {
        // An empty list yields null, which Round passes through and the report then shows as null.
        if (sorted.Count == 0)
        {
            return null;
        }

        // With 5 values and share 0.9, position is 3.6, so the result is sorted[3] + 0.6 ×
        // (sorted[4] − sorted[3]). With 4 values and share 0.5, position is 1.5, which is the mean
        // of the middle two.
        var position = share * (sorted.Count - 1);
        var lower = (int)Math.Floor(position);
        var upper = (int)Math.Ceiling(position);
        return sorted[lower] + ((sorted[upper] - sorted[lower]) * (position - lower));
    }

    /// <summary>
    /// Midpoints round away from zero, so 2.345 at two digits becomes 2.35 instead of banker's
    /// 2.34. Null and non-finite inputs return null.
    /// </summary>
    private static double? Round(double? value, int digits) =>
        value.HasValue && double.IsFinite(value.Value) ? Math.Round(value.Value, digits, MidpointRounding.AwayFromZero) : null;
}
