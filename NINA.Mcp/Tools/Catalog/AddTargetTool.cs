/*
 * Checks an add_target call and turns it into one TargetRequest for the observatory. ExecuteAsync
 * first requires exactly one of 'template' or 'exposures'. In the template branch it also rejects
 * plan-only options and resolves the name against the saved templates, preferring an exact match
 * over a case-insensitive one. Both branches then build the same request, where absent plan
 * options take the defaults the schema advertises. A successful operation is echoed back as JSON
 * with the coordinates in both numeric and formatted form, and a failed one becomes an error
 * carrying the operation's message.
 */
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>
/// Adds a target with an exposure plan to the advanced sequence's target area.
/// </summary>
internal sealed class AddTargetTool : ObservatoryTool
{
    /// <summary>
    /// Options that only shape a generated exposure plan. ExecuteAsync refuses a template call that
    /// carries any of them, because a template brings its own instructions.
    /// </summary>
    private static readonly string[] PlanOnlyArguments =
    [
        "slew_and_center",
        "start_guiding",
        "autofocus_at_start",
        "dither_every",
        "meridian_flip",
    ];

    public AddTargetTool(IPinsObservatory observatory) : base(observatory)
    {
    }

    public override string Name => "add_target";

    public override string Title => "Add target to sequence";

    /// <summary>
    /// The defaults named here (true, true, false, 0, true) are the same fallbacks ExecuteAsync
    /// applies with ?? when it builds the request, so change them together.
    /// </summary>
    public override string Description =>
        "Adds an imaging target to the end of the advanced sequence's target area. Two ways, pass exactly " +
        "one: (1) 'template': a saved target template (list_target_templates) whose target name and " +
        "coordinates are replaced; the template's own instructions are used and the plan options below " +
        "are not allowed. (2) 'exposures': an exposure plan; pins builds the target from standard " +
        "instructions in this order: slew and center with plate solving (slew_and_center, default true), " +
        "autofocus (autofocus_at_start, default false), start guiding (start_guiding, default true), then " +
        "one exposure block per entry (filter, exposure, count, gain/offset/binning, dithering every " +
        "dither_every frames), with NINA's meridian flip trigger on the target (meridian_flip, default " +
        "true; settings from the profile) so that a German equatorial mount flips instead of tracking " +
        "into the pier. Coordinates are J2000. Only edits the sequence (nothing moves); check the result " +
        "with get_sequence, then start_sequence. Adding while the sequence runs needs force.";

    public override ToolAnnotations Annotations => ToolAnnotations.Change;

    protected override void DefineArguments(ToolSchema arguments)
    {
        arguments.String(
            "name",
            "Target name used for the sequence container and file names, e.g. \"M 42\".",
            required: true,
            maxLength: 100);
        arguments.RightAscension(
            "ra",
            "J2000 right ascension in HOURS (0 <= ra < 24): a number like 5.5883 or a sexagesimal string like " +
            "\"05h35m17.3s\", \"5:35:17.3\" or \"5 35 17.3\". Degrees are not accepted: divide degrees by 15.",
            required: true);
        arguments.Declination(
            "dec",
            "J2000 declination in DEGREES (-90..90): a number like -5.391 or a sexagesimal string like " +
            "\"-05°23'28\\\"\", \"-5:23:28\", \"-5d23m28s\" or \"-5 23 28\". The sign applies to the whole " +
            "value (\"-00:30:00\" is -0.5°).",
            required: true);
        arguments.Number(
            "rotation_degrees",
            "Desired sky position angle of the camera in degrees (0 <= x < 360), used by slew-and-center " +
            "with a rotator. Omit to keep the default.",
            0,
            360,
            required: false,
            finiteOnly: true);
        // Both template and exposures are optional in the schema. Their mutual exclusion is
        // enforced in ExecuteAsync, not here.
        arguments.String(
            "template",
            "Name of a saved target template (list_target_templates). Mutually exclusive with exposures.");
        // Each entry is a nested object that ToPlanItem reads back. The schema allows 1 to 20
        // entries, and each block runs in the order given.
        arguments.ObjectArray(
            "exposures",
            "Exposure plan: one block per entry, executed in order. Mutually exclusive with template.",
            new ToolSchema()
                .Number("exposure_seconds", "Exposure time of each frame in seconds (0.0001-3600).", 0.0001, 3600, required: true)
                .Integer("count", "Number of frames (1-1000).", 1, 1000, required: true)
                .String("filter", "Filter name as configured in the filter wheel, e.g. \"Ha\". Omit for no filter change.", maxLength: 100)
                .Integer("gain", "Camera gain. Omit for the profile default.", 0, 100000)
                .Integer("offset", "Camera offset. Omit for the profile default.", 0, 100000)
                .Integer("binning", "Symmetric binning (1-4). Omit for 1x1 / profile default.", 1, 4),
            minItems: 1,
            maxItems: 20);
        arguments.Boolean(
            "slew_and_center",
            "Exposure plan only: slew, plate solve and center (and rotate) before imaging. Default true.",
            defaultValue: true);
        arguments.Boolean(
            "start_guiding",
            "Exposure plan only: start guiding before the exposures. Default true.",
            defaultValue: true);
        arguments.Boolean(
            "autofocus_at_start",
            "Exposure plan only: run autofocus after centering. Default false.",
            defaultValue: false);
        // 0 means never dither, which is also the fallback ExecuteAsync uses when the argument is
        // absent.
        arguments.Integer(
            "dither_every",
            "Exposure plan only: dither after every N frames (0 = never, max 32 like NINA). Default 0.",
            0,
            32,
            defaultValue: 0);
        arguments.Boolean(
            "meridian_flip",
            "Exposure plan only: add NINA's meridian flip trigger to the target. Default true; turn off for fork mounts.",
            defaultValue: true);
    }

    protected override async Task<ToolCallResult> ExecuteAsync(
        ToolArguments arguments,
        ToolContext context,
        CancellationToken cancellationToken)
    {
        // Trimming lets "  Foo " find a saved "Foo". An absent template stays null.
        string? templateName = arguments.GetString("template")?.Trim();
        var plan = arguments.GetObjectArray("exposures");
        // Equal null-ness means both or neither were passed, and the call is refused in either
        // case.
        if ((templateName is null) == (plan is null))
        {
            throw new ToolArgumentException(
                "Pass exactly one of 'template' (a saved target template) or 'exposures' (an exposure plan).");
        }

        if (templateName is not null)
        {
            // Collects every plan-only argument the call carries, so a single error names all the
            // offending options at once.
            var stray = PlanOnlyArguments.Where(arguments.Has).ToList();
            if (stray.Count > 0)
            {
                throw new ToolArgumentException(
                    string.Join(", ", stray) +
                    " only apply to an exposure plan; with a template its own instructions are used. Remove them.");
            }

            var templates = Observatory.ListTargetTemplates();
            // An exact ordinal match wins, and a case-insensitive match is accepted only when none
            // exists: "deep sky" finds "Deep Sky" if no "deep sky" is saved. Among several case
            // variants, the first one listed is taken.
            var resolved = templates.FirstOrDefault(candidate => string.Equals(candidate, templateName, StringComparison.Ordinal))
                ?? templates.FirstOrDefault(candidate => string.Equals(candidate, templateName, StringComparison.OrdinalIgnoreCase));
            if (resolved is null)
            {
                // Listing the available names lets the caller retry without a separate
                // list_target_templates call.
                string available = templates.Count == 0
                    ? "There are no saved target templates; pass 'exposures' instead."
                    : "Available: " + string.Join(", ", templates.Select(candidate => $"\"{candidate}\"")) + ".";
                return ToolCallResult.Error($"No target template named \"{templateName}\". {available}");
            }

            // The stored spelling, not the caller's, is what gets sent to the observatory and
            // echoed in the result.
            templateName = resolved;
        }

        // In the template branch the plan-only options were refused above, so they are absent here
        // and fall back to their defaults; the ! operators depend on the required name, ra and dec
        // having been supplied.
        var request = new TargetRequest(
            arguments.GetString("name", required: true)!.Trim(),
            CoordinateParser.ReadRightAscension(arguments, "ra")!.Value,
            CoordinateParser.ReadDeclination(arguments, "dec")!.Value,
            arguments.GetDouble("rotation_degrees"),
            templateName,
            plan is null
                ? null
                : plan.Select(ToPlanItem).ToList(),
            arguments.GetBool("slew_and_center") ?? true,
            arguments.GetBool("start_guiding") ?? true,
            arguments.GetBool("autofocus_at_start") ?? false,
            arguments.GetInt("dither_every") ?? 0,
            arguments.GetBool("meridian_flip") ?? true);
        // This only edits the sequence. Success on the returned operation chooses between the JSON
        // result and an error.
        var operation = await Observatory.AddTargetAsync(request, cancellationToken).ConfigureAwait(false);
        // raHours/decDegrees and ra/dec come from the same request values, numeric and formatted,
        // so the caller can compare what was parsed with what it sent.
        return operation.Success
            ? ToolCallResult.Json(new
            {
                success = true,
                message = operation.Message,
                added = new
                {
                    name = request.Name,
                    raHours = request.RaHours,
                    decDegrees = request.DecDegrees,
                    ra = CoordinateParser.FormatRightAscension(request.RaHours),
                    dec = CoordinateParser.FormatDeclination(request.DecDegrees),
                    rotationDegrees = request.RotationDegrees,
                    template = request.TemplateName,
                    exposures = request.Exposures,
                },
                nextStep = "Review with get_sequence, then start_sequence (or save_sequence to keep it).",
            })
            : ToolCallResult.Error(operation.Message);
    }

    /// <summary>
    /// Maps one exposures entry. exposure_seconds and count are required, the filter is trimmed,
    /// and gain, offset and binning stay null when omitted.
    /// </summary>
    private static ExposurePlanItem ToPlanItem(ToolArguments item) =>
        new ExposurePlanItem(
            item.GetDouble("exposure_seconds", required: true)!.Value,
            item.GetInt("count", required: true)!.Value,
            item.GetString("filter")?.Trim(),
            item.GetInt("gain"),
            item.GetInt("offset"),
            item.GetInt("binning"));
}
