/*
 * Turns a rotator move into a background job. The schema limits position to the half-open range 0
 * to 360 and adds an optional mechanical flag. ExecuteAsync reads both, builds a readable job
 * description, and hands the observatory call to RunJobAsync. The JobRequest lists the camera in
 * RequiresIdle, so the move is refused while camera work runs. The observatory's result is turned
 * into the job outcome by JobPayload.ToOutcome.
 */
using System.Globalization;
using System.Text.Json.Nodes;
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>
/// <c>move_rotator</c>: turn the rotator to a position angle (job-backed); refused while the camera
/// is busy (<see cref="RotatorRequiresIdle"/>).
/// </summary>
internal sealed class MoveRotatorTool(IPinsObservatory observatory) : ObservatoryTool(observatory) {
    /// <summary>
    /// Devices that must be idle before this job may start; internal static so other code can refer
    /// to the same list.
    /// </summary>
    internal static readonly string[] RotatorRequiresIdle = ["camera"];

    public override string Name => "move_rotator";

    public override string Title => "Move rotator";

    public override string Description =>
        "Turns the camera rotator to a position angle in degrees (0-360). By default this is the sky position " +
        "angle, which needs a rotator synced by a plate solve (plate_solve with sync: true); before that the " +
        "call is refused. mechanical: true moves to the mechanical position of the device instead. NINA may " +
        "adjust the target to the rotator's allowed range (the result reports where it ended). Runs as a " +
        "background job holding the rotator; refused while a capture, plate solve, centering or autofocus job " +
        "runs, because rotating smears an exposure. get_status shows the current position.";

    public override ToolAnnotations Annotations => ToolAnnotations.Hardware;

    protected override bool StartsJob => true;

    protected override void DefineArguments(ToolSchema arguments) {
        // exclusiveMaximum keeps 360 out, since it is the same angle as 0; 0 itself is accepted.
        arguments.Number("position", "Target position angle in degrees (0 <= position < 360).",
            minimum: 0, maximum: 360, required: true, exclusiveMaximum: true);
        arguments.Boolean("mechanical", "Move to the mechanical position instead of the sky position angle. Default false.", false);
    }

    protected override Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken) {
        double position = arguments.GetDouble("position", required: true)!.Value;
        // An omitted mechanical flag means the sky position angle.
        bool mechanical = arguments.GetBool("mechanical") ?? false;
        // The description rounds to two decimals: 123.456 with mechanical gives "Move rotator to
        // 123.46° (mechanical)".
        string description =
            $"Move rotator to {position.ToString("0.##", CultureInfo.InvariantCulture)}°{(mechanical ? " (mechanical)" : string.Empty)}";
        return RunJobAsync(arguments, context, new JobRequest("rotator", description, "rotator") {
                RequiresIdle = RotatorRequiresIdle
            },
            async token => JobPayload.ToOutcome(await Observatory.MoveRotatorAsync(position, mechanical, token).ConfigureAwait(false)), cancellationToken);
    }
}
