/*
 * Reads an optional client time, takes one health snapshot from the observatory, derives warnings
 * by comparing its values with the thresholds below, and returns the raw snapshot fields together
 * with those warnings as JSON. Without client_time no clock error is computed, so no clock-offset
 * warning can appear; the NTP flag is then the only clock check. Every warning is judged from that
 * single snapshot, so the report reflects one moment.
 */
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>A Raspberry Pi without a realtime clock battery and without network starts with a wrong
/// clock. The clock warning then tells the operator why plate solving, planning or meridian flips
/// misbehave, instead of leaving them to find out in the logs.</summary>
internal sealed class GetSystemHealthTool : ObservatoryTool
{
    /// <summary>
    /// Compared with the absolute clock error, and only a value strictly above it warns: an error
    /// of exactly 30.0 s passes silently.
    /// </summary>
    internal const double ClockWarningSeconds = 30;
    /// <summary>
    /// Warns only when free space is strictly below this number of GB.
    /// </summary>
    internal const double LowDiskGb = 5;
    /// <summary>
    /// Warns only when the CPU is strictly above this temperature; an unknown temperature never
    /// warns.
    /// </summary>
    internal const double HotCelsius = 80;

    public GetSystemHealthTool(IPinsObservatory observatory) : base(observatory)
    {
    }

    public override string Name => "get_system_health";
    public override string Title => "Get system health";
    public override string Description => "Health of the pins box: local time and, when client_time is given, the clock error against it (a Raspberry Pi without RTC battery and without network starts with a wrong clock, which spoils plate solving, planning and meridian flips), whether the clock is NTP-synchronized, the UTC time the mount last reported, free disk space for images and for pins, CPU temperature, power problems (under-voltage, frequency capping, thermal throttling, now and since boot: brown-outs at the field power supply show up here), memory and load. warnings lists what needs attention. Call it at the start of a session and when frames fail to save or devices drop. Pass client_time only with a time read from a real clock (e.g. date -u on the client); a guessed time produces a false clock warning. Side-effect free.";
    public override ToolAnnotations Annotations => ToolAnnotations.Query;

    protected override void DefineArguments(ToolSchema arguments) =>
        arguments.String("client_time", "The client's current time as ISO 8601 with offset or Z, e.g. \"2026-10-13T21:05:00Z\", to measure the pins clock error.", false, 40, null);

    protected override async Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
    {
        var clientTime = arguments.GetString("client_time", false);
        DateTimeOffset? clientUtc = null;
        if (!string.IsNullOrWhiteSpace(clientTime))
        {
            // AssumeUniversal reads a time without an offset as UTC, so "2026-10-13T21:05:00"
            // counts as 21:05:00Z. Surrounding whitespace is trimmed first.
            if (!DateTimeOffset.TryParse(clientTime.Trim(), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out var parsed))
            {
                throw new ToolArgumentException($"Argument 'client_time' must be an ISO 8601 time like 2026-10-13T21:05:00Z (got \"{clientTime}\").");
            }

            clientUtc = parsed;
        }

        var health = await Observatory.GetSystemHealthAsync(cancellationToken).ConfigureAwait(false);

        var warnings = new List<string>();
        // Positive means the pins clock is ahead. DateTimeOffset subtraction compares instants, so
        // differing offsets cancel out. Example: local 21:05:40Z against client 21:05:00Z gives
        // +40.0, which is above 30 and is reported as "+40 s".
        var clockErrorSeconds = clientUtc is not null
            ? Math.Round((health.LocalTime - clientUtc.Value).TotalSeconds, 1)
            : (double?)null;
        if (clockErrorSeconds is { } error && Math.Abs(error) > ClockWarningSeconds)
        {
            warnings.Add(string.Create(System.Globalization.CultureInfo.InvariantCulture, $"The pins clock is {clockErrorSeconds:+0;-0} s off the client's time. Fix the system time before plate solving, planning or a sequence with meridian flips."));
        }

        // A null value, meaning the sync state is unknown, produces no warning; only an explicit
        // false does.
        if (health.ClockSynchronized == false)
        {
            warnings.Add("The system clock is not NTP-synchronized (no internet or time server); compare it with client_time.");
        }

        // Matches only when an image disk was reported and its folder is missing.
        if (health.ImageDisk is { Exists: false } missing)
        {
            warnings.Add($"The image folder {missing.Path} does not exist (unmounted drive?); frames cannot be saved there.");
        }

        // Skips absent disks and merges entries with the same free and total size, so when images
        // and pins share one disk a single low-space warning appears, naming the image path
        // because it comes first.
        foreach (var disk in new[] { health.ImageDisk, health.AppDisk }.Where(disk => disk is not null).DistinctBy(disk => (disk!.FreeGb, disk!.TotalGb)))
        {
            if (disk!.FreeGb < LowDiskGb)
            {
                warnings.Add(string.Create(System.Globalization.CultureInfo.InvariantCulture, $"Only {disk.FreeGb:0.0} GB free on the disk of {disk.Path}."));
            }
        }

        if (health.CpuTemperatureCelsius is > HotCelsius)
        {
            warnings.Add(string.Create(System.Globalization.CultureInfo.InvariantCulture, $"CPU temperature {health.CpuTemperatureCelsius:0} °C: the box overheats."));
        }

        if (health.Throttling is { } throttling)
        {
            // Only one under-voltage warning is added: the current condition takes precedence over
            // the since-boot message.
            if (throttling.UnderVoltageNow || throttling.UnderVoltageSinceBoot)
            {
                warnings.Add(throttling.UnderVoltageNow
                    ? "Under-voltage right now: the supply is too weak or the cable too thin. Devices may drop and files may get corrupted."
                    : "Under-voltage occurred since boot: check the supply and cables (inrush when switching loads, dew heaters).");
            }

            // Only the current throttling and soft-limit flags raise this warning.
            if (throttling.ThrottledNow || throttling.SoftTemperatureLimitNow)
            {
                warnings.Add("The CPU is throttled right now (temperature or power): plate solving and image processing are slower.");
            }
        }

        // Uptime is rounded to two decimals. The warnings list is always present and is empty when
        // nothing needs attention.
        return ToolCallResult.Json(new
        {
            localTime = health.LocalTime,
            clockErrorSeconds,
            clockSynchronized = health.ClockSynchronized,
            mountUtc = health.MountUtc,
            uptimeHours = health.UptimeHours is { } hours ? Math.Round(hours, 2) : (double?)null,
            imageDisk = health.ImageDisk,
            appDisk = health.AppDisk,
            cpuTemperatureCelsius = health.CpuTemperatureCelsius,
            throttling = health.Throttling,
            memoryAvailableMb = health.MemoryAvailableMb,
            memoryTotalMb = health.MemoryTotalMb,
            loadAverage1m = health.LoadAverage1m,
            warnings
        });
    }
}
