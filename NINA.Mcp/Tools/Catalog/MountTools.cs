using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using NINA.Mcp.Jobs;
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>
/// Parks, unparks or homes the mount as a background job holding the mount. Guiding is
/// stopped first for the moves that need it.
/// </summary>
internal sealed class MountMotionTool : ObservatoryTool
{
    // Parking and unparking are refused only while a guiding start job runs.
    internal static readonly string[] ParkRequiresIdle = ["guider"];

    // Finding home is also refused while a job holds the camera (capture, autofocus).
    internal static readonly string[] SlewRequiresIdle = ["guider", "camera"];

    private readonly string name;
    private readonly string title;
    private readonly string description;
    private readonly string jobDescription;
    private readonly IReadOnlyList<string> requiresIdle;
    private readonly Func<IPinsObservatory, CancellationToken, Task<OperationResult>> action;

    /// <summary>
    /// Private so that instances come only from the Park, Unpark and Home factories, each with its
    /// own idle set and driver call.
    /// </summary>
    private MountMotionTool(
        IPinsObservatory observatory,
        string name,
        string title,
        string description,
        string jobDescription,
        IReadOnlyList<string> requiresIdle,
        Func<IPinsObservatory, CancellationToken, Task<OperationResult>> action)
        : base(observatory)
    {
        this.name = name;
        this.title = title;
        this.description = description;
        this.jobDescription = jobDescription;
        this.requiresIdle = requiresIdle;
        this.action = action;
    }

    /// <summary>
    /// Park and unpark share ParkRequiresIdle, so a job holding the camera does not block them.
    /// </summary>
    public static MountMotionTool Park(IPinsObservatory observatory) => new MountMotionTool(observatory, "park_mount", "Park mount", "Moves the mount to its park position and stops tracking (end of session, bad weather). Moves the telescope; guiding is stopped first. Runs as a background job holding the mount; refused while a guiding start job runs. Use unpark_mount before the next slew.", "Park mount", ParkRequiresIdle, (target, token) => target.ParkAsync(token));

    public static MountMotionTool Unpark(IPinsObservatory observatory) => new MountMotionTool(observatory, "unpark_mount", "Unpark mount", "Unparks the mount so that it can slew and track. Some mounts move slightly. Runs as a background job holding the mount. Typical next steps: set_tracking, slew_mount.", "Unpark mount", ParkRequiresIdle, (target, token) => target.UnparkAsync(token));

    /// <summary>
    /// Home uses the wider SlewRequiresIdle set, which also waits for camera jobs.
    /// </summary>
    public static MountMotionTool Home(IPinsObservatory observatory) => new MountMotionTool(observatory, "home_mount", "Find mount home", "Moves the mount to its home position (driver 'find home'; not every mount supports it). Moves the telescope; guiding is stopped first. Runs as a background job holding the mount; refused while a capture, autofocus or guiding start job runs.", "Find mount home", SlewRequiresIdle, (target, token) => target.FindHomeAsync(token));

    public override string Name => this.name;

    public override string Title => this.title;

    public override string Description => this.description;

    public override ToolAnnotations Annotations => ToolAnnotations.Hardware;

    protected override bool StartsJob => true;

    protected override void DefineArguments(ToolSchema arguments)
    {
        // No arguments.
    }

    protected override Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
    {
        // The job kind is the tool name without its suffix: "park_mount" gives "park",
        // "unpark_mount" "unpark" and "home_mount" "home".
        var kind = this.name.Replace("_mount", string.Empty, StringComparison.Ordinal);
        // The job carries no outcome data; only the operation's success and message are kept.
        return this.RunJobAsync(
            arguments,
            context,
            new JobRequest(kind, this.jobDescription, "mount")
            {
                RequiresIdle = this.requiresIdle,
            },
            async token => JobPayload.ToOutcome(await this.action(this.Observatory, token).ConfigureAwait(false), null),
            cancellationToken);
    }
}

/// <summary>
/// Turns mount tracking on or off as a quick action that holds the mount slot while it runs.
/// </summary>
internal sealed class SetTrackingTool : ObservatoryTool
{
    public SetTrackingTool(IPinsObservatory observatory)
        : base(observatory)
    {
    }

    public override string Name => "set_tracking";

    public override string Title => "Set mount tracking";

    public override string Description => "Turns sidereal tracking of the mount on or off and returns once the mount reports the new state (a few seconds at most). Tracking must be on for imaging; turn it off to keep a parked or idle mount from drifting into the pier. Refused while a slew, park, unpark or home job holds the mount.";

    public override ToolAnnotations Annotations => ToolAnnotations.Hardware;

    protected override void DefineArguments(ToolSchema arguments) => arguments.Boolean("enabled", "True to start tracking, false to stop it.", defaultValue: null, required: true);

    protected override async Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
    {
        // The value is read with required set, matching the schema, so a missing or null value
        // never reaches the tracking call.
        var enabled = arguments.GetBool("enabled", required: true)!.Value;
        // A quick action through the mount slot: busy while a slew, park, unpark or home job
        // moves the mount.
        using var reservation = context.Jobs.Reserve(["mount"], enabled ? "set_tracking on" : "set_tracking off");
        // The using scope spans the await, so the mount slot stays reserved until the mount has
        // reported the new tracking state or the call has failed.
        return FromOperation(await this.Observatory.SetTrackingAsync(enabled, cancellationToken).ConfigureAwait(false));
    }
}

/// <summary>
/// Plans targets for the night: NINA's own astrometry (SOFA/NOVAS) for the site in the pins
/// profile, summarized per target as altitude now, transit and its altitude, the times it
/// rises above and sets below the altitude limit (max of the limit and the custom horizon
/// along its path), the usable hours in the dark, the longest usable window and moon
/// separation, next to sun and moon events. A query: no device moves.
/// </summary>
internal sealed class PlanTargetsTool : ObservatoryTool
{
    /// <summary>
    /// The sampling interval sets the resolution of every reported time. For a noon-to-noon night
    /// of 24 hours that is about 288 samples per series.
    /// </summary>
    internal static readonly TimeSpan Step = TimeSpan.FromMinutes(5);

    public const int MaxTargets = 10;

    public PlanTargetsTool(IPinsObservatory observatory)
        : base(observatory)
    {
    }

    public override string Name => "plan_targets";

    public override string Title => "Plan targets for a night";

    public override string Description => "Night planning at the site in the pins profile (latitude, longitude, elevation, custom horizon), computed with NINA's astrometry (SOFA/NOVAS) for one observing night from the site's solar noon to the next: sunset, civil/nautical/astronomical dusk and dawn, sunrise and the dark hours; moon illumination, phase, rise and set; and for each target (J2000) its altitude and azimuth now, transit time and altitude, when it rises above and sets below the altitude limit (the higher of min_altitude and the custom horizon at its azimuth), usable hours in the dark, the longest usable window and the moon separation in degrees. Times are local with UTC offset, to 5 minutes. Use it to choose targets and order them, to check whether a target is still high enough, and before add_target. Side-effect free; does not move anything.";

    public override ToolAnnotations Annotations => ToolAnnotations.Query;

    protected override void DefineArguments(ToolSchema arguments)
    {
        var target = new ToolSchema()
            .String("name", "Target name for the result, e.g. \"M 31\".", required: true, maxLength: 100)
            .RightAscension("ra", "J2000 right ascension in HOURS (0 <= ra < 24): a number like 5.5883 or a sexagesimal string like \"05h35m17.3s\", \"5:35:17.3\" or \"5 35 17.3\". Degrees are not accepted: divide degrees by 15.", required: true)
            .Declination("dec", "J2000 declination in DEGREES (-90..90): a number like -5.391 or a sexagesimal string like \"-05°23'28\\\"\", \"-5:23:28\", \"-5d23m28s\" or \"-5 23 28\". The sign applies to the whole value (\"-00:30:00\" is -0.5°).", required: true);
        // MaxTargets caps the schema's maxItems, so requests are limited to 1 to 10 targets.
        arguments.ObjectArray("targets", $"Targets to plan (1-{MaxTargets}), each with name, ra (J2000 hours) and dec (J2000 degrees).", target, minItems: 1, maxItems: MaxTargets, required: true);
        arguments.String("date", "Date (yyyy-MM-dd) of the evening the night starts, at the site. Omit for the current night (the one that contains now; before the site's noon that is the night that began the previous evening).", maxLength: 10, pattern: "^[0-9]{4}-[0-9]{2}-[0-9]{2}$");
        arguments.Number("min_altitude", "Altitude limit in degrees (0-89). Default 30.", minimum: 0, maximum: 89, defaultValue: 30.0);
        arguments.Enum("darkness", "Which twilight counts as dark: astronomical (sun below -18°, default) or nautical (below -12°).", ["astronomical", "nautical"]);
        arguments.Boolean("hourly", "Also return an hourly table (sun, moon and each target's altitude) between civil dusk and dawn. Default false.", defaultValue: false);
    }

    protected override Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
    {
        var targets = arguments.GetObjectArray("targets", required: true)
            .Select(item => new SkyTargetRequest(
                item.GetString("name", required: true)!.Trim(),
                CoordinateParser.ReadRightAscension(item, "ra")!.Value,
                CoordinateParser.ReadDeclination(item, "dec")!.Value))
            .ToList();
        var date = ReadDate(arguments.GetString("date"));
        // This fallback repeats the schema default of 30 degrees; keep the two equal.
        var minAltitude = arguments.GetDouble("min_altitude") ?? 30.0;
        // Any value other than "nautical" after normalization, including an absent one, gives
        // astronomical darkness.
        var darkness = ArgumentSpec.NormalizeEnumValue(arguments.GetString("darkness") ?? "astronomical") == "nautical"
            ? Darkness.Nautical
            : Darkness.Astronomical;
        var hourly = arguments.GetBool("hourly") ?? false;

        var sky = this.Observatory.GetNightSky(new NightSkyRequest(date, Step, targets));
        if (!sky.Success)
        {
            return Task.FromResult(ToolCallResult.Error(sky.Message));
        }

        // This check comes after the Success check, so an error message from the calculation takes
        // precedence over the generic one.
        if (!IsConsistent(sky, targets.Count))
        {
            return Task.FromResult(ToolCallResult.Error("The night sky calculation returned inconsistent data; the pins log has details."));
        }

        return Task.FromResult(ToolCallResult.Json(NightPlanner.Summarize(sky, minAltitude, darkness, hourly)));
    }

    private static DateOnly? ReadDate(string? text)
    {
        // An empty or whitespace date counts as omitted and selects the current night.
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        // Parsed with the invariant culture and this exact format, on top of the schema pattern.
        // "2026-02-30" passes the pattern but fails here, giving the argument error below.
        if (DateOnly.TryParseExact(text.Trim(), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var parsed))
        {
            return parsed;
        }

        throw new ToolArgumentException($"Argument 'date' must be a date like 2026-10-13 (got \"{text}\").");
    }

    /// <summary>
    /// Every series must run parallel to Times, with at least two samples. A target's horizon
    /// series may be empty, but it may not have any other length. The target count must match the
    /// request so that each requested target has a row.
    /// </summary>
    private static bool IsConsistent(NightSky sky, int targetCount)
    {
        var count = sky.Times.Count;
        return count >= 2
            && sky.SunAltitude.Count == count
            && sky.MoonAltitude.Count == count
            && sky.Targets.Count == targetCount
            && sky.Targets.All(target =>
                target.Altitude.Count == count
                && target.Azimuth.Count == count
                && target.MoonSeparation.Count == count
                && (target.HorizonAltitude.Count == count || target.HorizonAltitude.Count == 0));
    }
}

/// <summary>
/// Takes one exposure with the profile's plate solve settings and plate solves it, as a
/// background job holding the camera. Can sync the mount and rotator to the solution.
/// </summary>
internal sealed class PlateSolveTool : ObservatoryTool
{
    // Refused while a job holds any of the other devices the solve depends on.
    internal static readonly string[] SolveRequiresIdle = ["filter_wheel", "focuser", "mount", "rotator", "flat_device"];

    public PlateSolveTool(IPinsObservatory observatory)
        : base(observatory)
    {
    }

    public override string Name => "plate_solve";

    public override string Title => "Plate solve";

    public override string Description => "Takes one exposure at the current position with the profile's plate solve settings (exposure, filter, binning, gain, solver) and plate solves it. outcome.data holds the solved J2000 RA in hours and Dec in degrees, the position angle (degrees), pixel scale (arcsec/px), whether the image is flipped, and the distance from the position the mount reports (errorArcmin, raErrorArcsec, decErrorArcsec). Without a connected mount the solver searches blind. With sync: true the mount (and a connected rotator) is synced to the solution, which corrects its pointing. Does not move the mount; use center_target to slew onto coordinates. Runs as a background job holding the camera; refused while a mount, focuser, filter wheel, rotator or flat device job runs. Solving can take a minute: poll get_job.";

    public override ToolAnnotations Annotations => ToolAnnotations.Hardware;

    protected override bool StartsJob => true;

    protected override void DefineArguments(ToolSchema arguments)
    {
        arguments.Boolean("sync", "Sync the mount (and a connected rotator) to the solved position. Default false: only report it.", defaultValue: false);
    }

    protected override Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
    {
        var sync = arguments.GetBool("sync") ?? false;
        // The kind stays "plate_solve" either way; only the description shows whether the mount
        // will be synced.
        var request = new JobRequest("plate_solve", sync ? "Plate solve and sync" : "Plate solve", "camera")
        {
            RequiresIdle = SolveRequiresIdle,
        };
        // The job holds the camera, and SolveRequiresIdle blocks it while jobs hold the other
        // devices. The mount is in that set even though this tool never moves it.
        return this.RunJobAsync(
            arguments,
            context,
            request,
            async token => ToOutcome(await this.Observatory.PlateSolveAsync(sync, token).ConfigureAwait(false)),
            cancellationToken);
    }

    /// <summary>
    /// The solution is passed on for both success and failure, so a failed solve can still expose
    /// partial data.
    /// </summary>
    internal static JobOutcome ToOutcome(PlateSolveOutcome outcome)
        => outcome.Success ? JobOutcome.Ok(outcome.Message, outcome.Solution) : JobOutcome.Fail(outcome.Message, outcome.Solution);
}

/// <summary>
/// Slews to coordinates and centers them with plate solving, like NINA's Center instruction,
/// as a background job: expose, solve, sync, repeat.
/// </summary>
internal sealed class CenterTargetTool : ObservatoryTool
{
    // Centering exposes (camera), moves the mount and stops the guider.
    internal static readonly string[] CenterRequiresIdle = ["camera", "guider", "filter_wheel", "focuser", "rotator", "flat_device"];

    // Besides the mount, the job holds the camera and the guider until it ends.
    internal static readonly string[] CenterReserves = ["camera", "guider"];

    // The filter wheel is held too, after a cancel until the filter is restored.
    internal static readonly string[] CenterReservesFilter = ["filter_wheel"];

    // How long the filter wheel stays reserved after a cancel.
    internal static readonly TimeSpan FilterRestoreGrace = TimeSpan.FromMinutes(6);

    public CenterTargetTool(IPinsObservatory observatory)
        : base(observatory)
    {
    }

    public override string Name => "center_target";

    public override string Title => "Slew and center target";

    public override string Description => "Slews to J2000 coordinates and centers them with plate solving, like NINA's Center instruction: expose, solve, sync the mount (or apply the measured offset when syncing is disabled in the profile) and re-slew until the target is within the profile's centering threshold (at most 10 rounds). Uses the profile's plate solve settings. Guiding is stopped first and restarted afterwards when it was running (not when the slew to the target fails). The mount must be connected and unparked; the camera connected. Moves the telescope: make sure the user expects it. outcome.data holds the last solution and its remaining error from the target. Runs as a background job holding the mount, and also the camera, guider and filter wheel until it ends (after a cancel the filter wheel until NINA has restored the filter); refused while a capture, plate solve, autofocus, filter change, focuser, rotator, flat device or guiding start job runs. Takes one to several minutes: poll get_job. Stop it with cancel_job or stop_all.";

    public override ToolAnnotations Annotations => ToolAnnotations.Hardware;

    protected override bool StartsJob => true;

    protected override void DefineArguments(ToolSchema arguments)
    {
        arguments.RightAscension("ra", "J2000 right ascension in HOURS (0 <= ra < 24): a number like 5.5883 or a sexagesimal string like \"05h35m17.3s\", \"5:35:17.3\" or \"5 35 17.3\". Degrees are not accepted: divide degrees by 15.", required: true);
        arguments.Declination("dec", "J2000 declination in DEGREES (-90..90): a number like -5.391 or a sexagesimal string like \"-05°23'28\\\"\", \"-5:23:28\", \"-5d23m28s\" or \"-5 23 28\". The sign applies to the whole value (\"-00:30:00\" is -0.5°).", required: true);
    }

    protected override Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
    {
        var ra = CoordinateParser.ReadRightAscension(arguments, "ra")!.Value;
        var dec = CoordinateParser.ReadDeclination(arguments, "dec")!.Value;
        // One label is shared by the job and both reservations, so all of them show the same
        // target text.
        var description = $"Center RA {CoordinateParser.FormatRightAscension(ra)} Dec {CoordinateParser.FormatDeclination(dec)}";
        var request = new JobRequest("center", description, "mount")
        {
            RequiresIdle = CenterRequiresIdle,
        };
        return this.RunJobAsync(
            arguments,
            context,
            request,
            async token =>
            {
                // Taken inside the job body, so the camera and guider are reserved only while the
                // job runs. The mount slot comes from the JobRequest.
                using var reservation = context.Jobs.Reserve(CenterReserves, description);

                // On cancel the camera and guider are released at once; the filter wheel only
                // after the restore grace period.
                var filterReservation = context.Jobs.Reserve(CenterReservesFilter, description);
                // On cancel this releases the camera and guider immediately, before CenterAsync
                // has returned. At the normal end of the body the usings are disposed in reverse
                // order, so both registrations are unhooked before the reservation is disposed.
                using var registration = token.Register(reservation.Dispose);
                // The callback only starts the delay and returns at once, so cancelling is not
                // held up for FilterRestoreGrace. The later Dispose runs on the default scheduler,
                // not on the thread that signalled the cancel.
                using var restoreFilter = token.Register(() => Task.Delay(FilterRestoreGrace).ContinueWith(_ => filterReservation.Dispose(), TaskScheduler.Default));
                try
                {
                    // Centering results go through the plate solve mapping, so a failed centering
                    // still reports its last solution.
                    return PlateSolveTool.ToOutcome(await this.Observatory.CenterAsync(ra, dec, token).ConfigureAwait(false));
                }
                finally
                {
                    // After a cancel the filter wheel is left to the grace period's callback.
                    if (!token.IsCancellationRequested)
                    {
                        filterReservation.Dispose();
                    }
                }
            },
            cancellationToken);
    }
}
