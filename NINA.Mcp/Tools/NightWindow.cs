using static System.FormattableString;

namespace NINA.Mcp.Tools;

/// <summary>
/// The night the tools plan for: a one-day window that starts at local solar noon at the site,
/// floored to the whole hour of the box's own clock.
/// </summary>
public static class NightWindow
{
    /// <summary>The gap from the site's solar time past which a box's own clock is worth a note.</summary>
    public static readonly TimeSpan OffsetNoteThreshold = TimeSpan.FromHours(3);

    /// <summary>The instant of local solar noon (12:00 at the site) on the given night, in UTC.</summary>
    public static DateTime SolarNoonUtc(DateOnly night, double longitudeDegrees) =>
        night.ToDateTime(new(12, 0), DateTimeKind.Utc) - SolarOffset(longitudeDegrees);

    /// <summary>The night's span in UTC: one day from local solar noon, floored to the hour in the box's time zone.</summary>
    public static (DateTime From, DateTime Until) Span(DateOnly night, double longitudeDegrees, TimeZoneInfo boxZone)
    {
        ArgumentNullException.ThrowIfNull(boxZone);
        DateTime solarNoonUtc = SolarNoonUtc(night, longitudeDegrees);
        // The box offset is taken at solar noon, so a DST change later in the night does not move
        // the pivot.
        TimeSpan offset = boxZone.GetUtcOffset(solarNoonUtc);
        DateTime local = solarNoonUtc + offset;
        // Flooring works on the box's local clock. For example, at longitude 10°, solar noon is
        // 11:20 UTC. With a UTC+1 box that is 12:20 local, floored to 12:00, giving a pivot of
        // 11:00 UTC.
        DateTime pivot = DateTime.SpecifyKind(
            new DateTime(local.Year, local.Month, local.Day, local.Hour, 0, 0, DateTimeKind.Unspecified) - offset,
            DateTimeKind.Utc);
        // The span is exactly 24 h in UTC, whatever the box's clock does in between.
        return (pivot, pivot.AddDays(1));
    }

    /// <summary>The local night a given instant falls in: the local solar day that began at the previous local solar noon.</summary>
    public static DateOnly Current(DateTime utcNow, double longitudeDegrees)
    {
        // The longitude is east-positive, at 15° per hour. For example, 10° gives +40 min.
        DateTime local = utcNow.ToUniversalTime() + SolarOffset(longitudeDegrees);
        // Instants before solar noon belong to the night that began the previous day.
        return DateOnly.FromDateTime(local.Hour < 12 ? local.Date.AddDays(-1) : local.Date);
    }

    /// <summary>
    /// The clock-mismatch note for a box, or null when its offset is within <see cref="OffsetNoteThreshold"/>
    /// of the site's solar time.
    /// </summary>
    public static string? OffsetNote(double longitudeDegrees, TimeSpan boxOffset)
    {
        TimeSpan gap = boxOffset - SolarOffset(longitudeDegrees);
        // A gap of exactly three hours still gets no note.
        if (gap.Duration() <= OffsetNoteThreshold)
        {
            return null;
        }

        // The sign is taken separately because Duration drops it. For example, -5:30 prints as
        // UTC-05:30.
        string sign = boxOffset < TimeSpan.Zero ? "-" : "+";
        return Invariant($"The pins box's time zone (UTC{sign}{boxOffset.Duration():hh\\:mm}) is about ")
            + Invariant($"{Math.Abs(gap.TotalHours):0} h away from the site's solar time; all times carry the ")
            + "box's offset, so convert them for the user and consider setting the box's time zone.";
    }

    private static TimeSpan SolarOffset(double longitudeDegrees) => TimeSpan.FromHours(longitudeDegrees / 15);
}
