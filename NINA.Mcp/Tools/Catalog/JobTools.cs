/*
 * Implements the get_job and list_jobs query tools over the shared context.Jobs registry. get_job
 * returns one job and can long-poll until it finishes. list_jobs returns every job together with
 * the number still running. Both shape each job through JobPayload, so their output matches what
 * cancel_job returns.
 */
using NINA.Mcp.Jobs;
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>Reads the state of one background job; optionally waits briefly for it to finish.</summary>
internal sealed class GetJobTool(IPinsObservatory observatory) : ObservatoryTool(observatory)
{
    public override string Name => "get_job";
    public override string Title => "Get background job";

    public override string Description =>
        "State of one background job started by a hardware tool (slew_mount, capture_image, run_autofocus, cool_camera, ...). Returns { job: { id, kind, description, resource, state (running | succeeded | failed | cancelled | abandoned), cancelRequested, startedAt, finishedAt, outcome: { success, message, data } } }. Set wait_seconds to long-poll: the call returns as soon as the job finishes or the wait elapses. Finished jobs are kept for one hour.";

    public override ToolAnnotations Annotations => ToolAnnotations.Query;

    protected override void DefineArguments(ToolSchema arguments)
    {
        arguments.String("job_id", "Job id as returned by the tool that started it, e.g. \"job-7f3a2c\".", required: true, maxLength: 64);
        arguments.WaitSeconds(0, $"Seconds to wait for the job to finish before returning (0-{JobPayload.MaxWaitSeconds:0}, default 0 = return immediately).");
    }

    protected override async Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
    {
        var id = arguments.GetString("job_id", required: true)!.Trim();
        // The default of 0 means no waiting, so get_job reports the current state at once unless
        // the client asks to long-poll.
        var wait = JobPayload.ReadWait(arguments, 0);

        // WaitAsync also serves as the lookup: null means the id is unknown or already removed, so
        // unlike cancel_job there is no separate Get check.
        var job = await context.Jobs.WaitAsync(id, wait, cancellationToken).ConfigureAwait(false);
        return job is null
            ? ToolCallResult.Error($"Unknown job '{id}'. It may have expired (finished jobs are kept for one hour); see list_jobs.")
            : JobPayload.Result(job);
    }
}

/// <summary>Lists all background jobs of this pins instance.</summary>
internal sealed class ListJobsTool(IPinsObservatory observatory) : ObservatoryTool(observatory)
{
    public override string Name => "list_jobs";
    public override string Title => "List background jobs";

    public override string Description =>
        "All background jobs of this pins instance (from any MCP session): running jobs first, then finished jobs of the last hour, newest first, in the same shape as get_job. Use it to find a job id after losing track of it, or to see what currently holds the mount, camera, focuser or other device.";

    public override ToolAnnotations Annotations => ToolAnnotations.Query;

    /// <summary>
    /// list_jobs takes no arguments, so the schema stays empty.
    /// </summary>
    protected override void DefineArguments(ToolSchema arguments)
    {
    }

    /// <summary>
    /// Nothing here is awaited, so the result is wrapped with Task.FromResult.
    /// </summary>
    protected override Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
    {
        var all = context.Jobs.List();
        // count is the number of running jobs, not the length of jobs, which also holds finished
        // ones.
        return Task.FromResult(ToolCallResult.Json(new
        {
            count = all.Count(job => job.State == JobState.Running),
            jobs = all.Select(JobPayload.Describe).ToList(),
        }));
    }
}
