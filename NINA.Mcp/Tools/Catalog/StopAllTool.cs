/*
 * Runs five stop steps in a fixed order, each wrapped by Step so that an exception is logged as a
 * failed entry instead of ending the call. The result lists every step with its own ok flag and
 * message, in the order the steps ran, together with a reminder to check the state afterwards.
 */
using System.Text.Json.Nodes;
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>The emergency stop. Together with <c>cancel_job</c> it stays available in read-only mode,
/// and every step runs even if an earlier one fails. Everything here is safe to repeat, which is what
/// an operator under time pressure does.</summary>
internal sealed class StopAllTool : ObservatoryTool
{
    public StopAllTool(IPinsObservatory observatory) : base(observatory)
    {
    }

    public override string Name => "stop_all";
    public override string Title => "Stop everything";
    public override string Description => "Emergency stop. In this order: stops the advanced sequence (so it cannot start its next item), cancels every background job, aborts the running camera exposure, stops the mount if it is slewing and halts a focuser move started over MCP. Every step runs even if an earlier one fails; the result lists each step. It does NOT park the mount, stop guiding, warm the camera or disconnect anything; an idle mount is left alone (note that aborting a slew stops tracking on some mount drivers); a dome shutter that is closing keeps closing. Safe to repeat. Use it whenever the user says stop/abort or something looks wrong (unexpected movement, collision risk, clouds/rain). This tool is never refused: together with cancel_job it stays available in read-only mode, and it needs no force while a sequence runs. Afterwards check get_status.";
    public override ToolAnnotations Annotations => ToolAnnotations.Stop;
    public override bool AllowedInReadOnlyMode => true;
    public override SequenceGuard Guard => SequenceGuard.None;

    protected override void DefineArguments(ToolSchema arguments)
    {
    }

    /// <summary>
    /// Nothing is awaited: every step runs synchronously and the finished result is wrapped in
    /// Task.FromResult.
    /// </summary>
    protected override Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
    {
        var steps = new List<object>();

        Step(steps, "stop_sequence", () =>
        {
            var result = Observatory.StopSequence();
            return (result.Success, result.Message);
        });

        // Any error from CancelAll marks this step not ok, but its message still reports how many
        // jobs were asked to cancel and lists the failures.
        Step(steps, "cancel_jobs", () =>
        {
            var result = context.Jobs.CancelAll();
            return result.Errors.Count > 0
                ? (false, $"Cancellation requested for {result.Requested} running job(s); stopping failed for {string.Join(" | ", result.Errors)}.")
                : (true, $"Cancellation requested for {result.Requested} running job(s).");
        });

        // From here on, ok only means the call returned without throwing; nothing checks that the
        // motion actually stopped, hence the get_status note.
        Step(steps, "abort_exposure", () =>
        {
            Observatory.AbortExposure();
            return (true, "Exposure abort requested.");
        });

        Step(steps, "stop_slew", () =>
        {
            Observatory.StopSlew();
            return (true, "Slew stop requested.");
        });

        Step(steps, "stop_focuser", () =>
        {
            Observatory.StopFocuser();
            return (true, "Focuser halt requested.");
        });

        // The overall ok is always true; failures show up only in the per-step entries.
        return Task.FromResult(ToolCallResult.Json(new
        {
            ok = true,
            steps,
            note = "Check get_status to confirm that the mount, camera and focuser are idle."
        }));
    }

    /// <summary>
    /// Catches any exception from the action and records its message with a Failed prefix, so the
    /// following steps still run.
    /// </summary>
    private static void Step(List<object> steps, string name, Func<(bool ok, string message)> action)
    {
        try
        {
            var (ok, message) = action();
            steps.Add(new { name, ok, message });
        }
        catch (Exception exception)
        {
            steps.Add(new { name, ok = false, message = $"Failed: {exception.Message}" });
        }
    }
}
