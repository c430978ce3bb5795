using System.Globalization;

namespace NINA.Mcp.Observatory;

/// <summary>
/// A point-in-time reading of the host the broker runs on — clock, disk, CPU temperature,
/// under-voltage/throttling. Plate-solver-class software lives and dies by the wall clock being
/// right; this surfaces the things that make a night go <emph>quietly wrong</emph>.
/// </summary>
public sealed record SystemHealth(
    DateTimeOffset LocalTime,
    double? UptimeHours,
    bool? ClockSynchronized,
    DateTimeOffset? MountUtc,
    DiskSpace ImageDisk,
    DiskSpace AppDisk,
    double? CpuTemperatureCelsius,
    ThrottleState? Throttling,
    double? MemoryAvailableMb,
    double? MemoryTotalMb,
    double? LoadAverage1m);

public sealed record DiskSpace(string Path, double FreeGb, double TotalGb, bool Exists = true);

/// <summary>
/// The Pi's undervoltage/throttle bitmask, decoded. Bits 0–3 describe the condition <emph>now</emph>;
/// bits 16–19 are the same facts latched "since boot" — usually what explains yesterday's dropouts.
/// </summary>
public sealed record ThrottleState(
    string Raw,
    bool UnderVoltageNow,
    bool FrequencyCappedNow,
    bool ThrottledNow,
    bool SoftTemperatureLimitNow,
    bool UnderVoltageSinceBoot,
    bool FrequencyCappedSinceBoot,
    bool ThrottledSinceBoot,
    bool SoftTemperatureLimitSinceBoot)
{
    /// <summary>Parses <c>vcgencmd get_throttled</c> output (e.g. <c>throttled=0x50000</c>), or null if it doesn't parse.</summary>
    public static ThrottleState? Parse(string? output)
    {
        if (string.IsNullOrWhiteSpace(output))
        {
            return null;
        }

        var text = output.Trim();
        // Only the text after the first '=' is parsed, so "throttled=0x50000" becomes "0x50000";
        // bare hex with no '=' is also accepted.
        var equals = text.IndexOf('=');
        if (equals >= 0)
        {
            text = text[(equals + 1)..].Trim();
        }

        // NumberStyles.HexNumber rejects a "0x" prefix, so it is removed (case-insensitively)
        // before parsing.
        if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            text = text[2..];
        }

        // More than eight hex digits or any non-hex character fails here and yields null rather
        // than an all-false state.
        if (!int.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var bits))
        {
            return null;
        }

        // Raw keeps the whole trimmed output, prefix included. For 0x50000, bits 16 and 18 give
        // under-voltage and throttling since boot, with nothing set now.
        return new ThrottleState(
            output.Trim(),
            (bits & 0x1) != 0,
            (bits & 0x2) != 0,
            (bits & 0x4) != 0,
            (bits & 0x8) != 0,
            (bits & 0x1_0000) != 0,
            (bits & 0x2_0000) != 0,
            (bits & 0x4_0000) != 0,
            (bits & 0x8_0000) != 0);
    }
}

/// <summary>
/// One recorded thing that happened, with its kind, severity, message and optional data.
/// </summary>
public sealed record ObservatoryEvent(
    long Id,
    DateTimeOffset Time,
    string Kind,
    EventSeverity Severity,
    string Message,
    IReadOnlyDictionary<string, object?>? Data = null);
