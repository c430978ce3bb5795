/*
 * Implements slew_mount. It parses J2000 right ascension in hours and declination in degrees, from
 * numbers or sexagesimal strings. It builds a readable job description and runs SlewAsync as a
 * background job on the "mount" resource. The job uses the idle requirement taken from
 * MountMotionTool. The two description constants are public and hold the argument help text.
 */
using NINA.Mcp.Jobs;
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>Slews the mount to J2000 coordinates; runs as a background job holding the mount.</summary>
internal sealed class SlewMountTool(IPinsObservatory observatory) : ObservatoryTool(observatory)
{
    /// <summary>
    /// Hours, not degrees: a right ascension of 83.82° must be passed as 5.588.
    /// </summary>
    public const string RightAscensionDescription = "J2000 right ascension in HOURS (0 <= ra < 24): a number like 5.5883 or a sexagesimal string like \"05h35m17.3s\", \"5:35:17.3\" or \"5 35 17.3\". Degrees are not accepted: divide degrees by 15.";
    public const string DeclinationDescription = "J2000 declination in DEGREES (-90..90): a number like -5.391 or a sexagesimal string like \"-05°23'28\\\"\", \"-5:23:28\", \"-5d23m28s\" or \"-5 23 28\". The sign applies to the whole value (\"-00:30:00\" is -0.5°).";

    public override string Name => "slew_mount";
    public override string Title => "Slew mount";

    public override string Description =>
        "Slews the mount to J2000 coordinates (plain goto: no plate solving or centering; add_target with slew_and_center does that in a sequence). The mount must be connected and unparked (unpark_mount). Moves the telescope: make sure the user expects it. Guiding (also a guider that only loops) is stopped for the slew, because the guide star is lost, and started again after the slew (also a refused one, as NINA's Slew instruction does), unless stop_guiding was called meanwhile; the result says whether that worked (the slew stands either way). Runs as a background job holding the mount until guiding runs again (up to five more minutes); refused while a capture, autofocus or guiding start job runs. Stop it with cancel_job or stop_all. Afterwards check the position with get_status.";

    public override ToolAnnotations Annotations => ToolAnnotations.Hardware;

    protected override bool StartsJob => true;

    protected override void DefineArguments(ToolSchema arguments)
    {
        arguments.RightAscension("ra", RightAscensionDescription, required: true);
        arguments.Declination("dec", DeclinationDescription, required: true);
    }

    protected override Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
    {
        // Both coordinates are declared required, so the null-forgiving access expects a parsed
        // value here.
        var ra = CoordinateParser.ReadRightAscension(arguments, "ra")!.Value;
        var dec = CoordinateParser.ReadDeclination(arguments, "dec")!.Value;
        // The parsed values are formatted again, so the job description reads the same whatever
        // input form was used.
        var description = "Slew to RA " + CoordinateParser.FormatRightAscension(ra) + " Dec " + CoordinateParser.FormatDeclination(dec);
        // Passed to the outcome so the result repeats the requested coordinates next to
        // SlewAsync's result.
        var target = new { ra, dec };

        // The idle requirement comes from MountMotionTool.SlewRequiresIdle, so both tools use the
        // same value.
        var request = new JobRequest("slew", description, "mount") { RequiresIdle = MountMotionTool.SlewRequiresIdle };

        return RunJobAsync(arguments, context, request,
            async token => JobPayload.ToOutcome(await Observatory.SlewAsync(ra, dec, token).ConfigureAwait(false), target), cancellationToken);
    }
}
