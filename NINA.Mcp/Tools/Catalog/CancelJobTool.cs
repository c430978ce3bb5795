/*
 * Implements cancel_job. It confirms the id exists in the shared job registry, requests
 * cancellation, and long-polls for the job to end. If asked, it abandons a job that is still
 * running. It then returns the job together with any stop errors. The order of steps matters: the
 * existence check comes first so an unknown id gets its own error, Cancel comes before WaitAsync
 * so the wait sees the cancelled job, and Abandon runs only after the full wait.
 */
using NINA.Mcp.Jobs;
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>Cancels one running background job and waits briefly for it to end.</summary>
internal sealed class CancelJobTool(IPinsObservatory observatory) : ObservatoryTool(observatory)
{
    public override string Name => "cancel_job";
    public override string Title => "Cancel background job";

    public override string Description =>
        "Requests cancellation of one running background job; the hardware operation is stopped where possible (exposure aborted, slew stopped, focuser halted, autofocus aborted). Waits up to wait_seconds (default 10) for the job to end and returns it in the get_job shape, with stopErrors listing driver stop commands that failed. Cancelling a job that already finished is not an error. If the job is still running after the wait (its device does not respond), abandon: true releases its resource anyway; the device may still be busy, so check get_status afterwards. Available even in read-only mode and while a sequence runs. To stop everything at once use stop_all.";

    public override ToolAnnotations Annotations => ToolAnnotations.Stop;
    public override bool AllowedInReadOnlyMode => true;
    public override SequenceGuard Guard => SequenceGuard.None;

    protected override void DefineArguments(ToolSchema arguments)
    {
        arguments.String("job_id", "Id of the job to cancel, e.g. \"job-7f3a2c\".", required: true, maxLength: 64);
        arguments.WaitSeconds(10,
            $"Seconds to wait for the job to end after the cancel request (0-{JobPayload.MaxWaitSeconds:0}, default 10).");
        arguments.Boolean("abandon",
            "If the job is still running after wait_seconds, end it as abandoned and release its resource although its operation has not stopped. Only for a job that does not react to cancellation.",
            defaultValue: false);
    }

    protected override async Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
    {
        // Trimmed so an id pasted with surrounding spaces still matches the stored one.
        var id = arguments.GetString("job_id", required: true)!.Trim();
        // The fallback of 10 seconds matches the default declared for wait_seconds above.
        var wait = JobPayload.ReadWait(arguments, 10);
        var abandon = arguments.GetBool("abandon") ?? false;

        if (context.Jobs.Get(id) is null)
        {
            return ToolCallResult.Error($"Unknown job '{id}'. See list_jobs.");
        }

        // Only the Errors of this result are used, so failed driver stop commands are reported
        // even when the job still ended.
        var cancel = context.Jobs.Cancel(id);
        var job = await context.Jobs.WaitAsync(id, wait, cancellationToken).ConfigureAwait(false);

        // A job that finished within the wait is returned as it is. A null job (removed meanwhile)
        // is never abandoned.
        if (abandon && job?.State == JobState.Running)
        {
            // The returned job replaces the waited one, so the result shows the abandoned state.
            job = context.Jobs.Abandon(id);
        }

        // A job removed by retention in the meantime is "unknown", not "cancelled".
        return job is null
            ? ToolCallResult.Error($"Job '{id}' disappeared while cancelling. See list_jobs.")
            : JobPayload.Result(job, cancel.Errors);
    }
}
