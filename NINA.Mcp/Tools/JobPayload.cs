using System.Globalization;
using NINA.Mcp.Jobs;
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools;

/// <summary>
/// How device-operation tools present a JobInfo and turn an OperationResult into a
/// job outcome, shared so every operation reports in the same shape.
/// </summary>
public static class JobPayload
{
    /// <summary>The longest a caller may ask to wait inline for a job to finish.</summary>
    public const double MaxWaitSeconds = 55;

    /// <summary>The default inline wait for a job that was just started.</summary>
    public const double DefaultStartWaitSeconds = 30;

    /// <summary>
    /// The property names of this anonymous object form the JSON shape clients read. Renaming one
    /// changes the response format.
    /// </summary>
    public static object Describe(JobInfo job) =>
        new
        {
            id = job.Id,
            kind = job.Kind,
            description = job.Description,
            resource = job.Resource,
            state = job.State,
            cancelRequested = job.CancelRequested,
            startedAt = job.StartedAt,
            finishedAt = job.FinishedAt,
            outcome = job.Outcome is null
                ? null
                : new
                {
                    success = job.Outcome.Success,
                    message = job.Outcome.Message,
                    data = job.Outcome.Data,
                },
        };

    public static ToolCallResult Result(JobInfo job) =>
        ToolCallResult.Json(new { job = Describe(job), nextStep = NextStep(job) });

    /// <summary>
    /// Like Result(job), but when stopping the device reported errors, lists them and
    /// gives a warning as the next step.
    /// </summary>
    public static ToolCallResult Result(JobInfo job, IReadOnlyList<string> stopErrors)
    {
        // With no stop errors the plain shape is returned, so a clean stop looks the same as any
        // other job result.
        if (stopErrors.Count == 0)
        {
            return Result(job);
        }

        return ToolCallResult.Json(new
        {
            job = Describe(job),
            stopErrors,
            nextStep = "Stopping the device reported an error (see stopErrors): it may still be moving. " +
                       "Check get_status; use stop_all or the device's own controls if it is.",
        });
    }

    /// <summary>Reads wait_seconds (default for an absent argument), validating [0, MaxWaitSeconds].</summary>
    public static TimeSpan ReadWait(ToolArguments arguments, double defaultSeconds)
    {
        var seconds = arguments.GetDouble("wait_seconds") ?? defaultSeconds;

        // The bounds are inclusive: 0 returns immediately and 55 is the longest wait accepted.
        if (seconds is < 0 or > MaxWaitSeconds)
        {
            throw new ToolArgumentException(
                $"Argument 'wait_seconds' must be between 0 and {MaxWaitSeconds.ToString("0", CultureInfo.InvariantCulture)} (got {seconds.ToString(CultureInfo.InvariantCulture)}).");
        }

        return TimeSpan.FromSeconds(seconds);
    }

    /// <summary>
    /// The message and data are passed through unchanged. Only Success selects between Ok and Fail.
    /// </summary>
    public static JobOutcome ToOutcome(OperationResult result, object? data = null) =>
        result.Success ? JobOutcome.Ok(result.Message, data) : JobOutcome.Fail(result.Message, data);

    /// <summary>
    /// Arms are tried in order, so the CancelRequested case must stay above plain Running. The
    /// final arm covers Failed and any other state.
    /// </summary>
    private static string NextStep(JobInfo job) => job.State switch
    {
        JobState.Running when job.CancelRequested =>
            "Cancellation was requested but the operation has not stopped yet. Poll get_job with id " +
            $"'{job.Id}'; if it does not end, call cancel_job with abandon: true to release " +
            $"the {job.Resource ?? "job"} (the device may still be busy).",
        JobState.Running => "Still running. Poll get_job with id '" + job.Id + "' (use wait_seconds to long-poll) or stop it with cancel_job.",
        JobState.Succeeded => "Finished successfully.",
        JobState.Cancelled => "The job was cancelled.",
        JobState.Abandoned => "The job was abandoned and its resource released, but the device may still be busy. Check get_status before using it.",
        _ => "The job failed; see outcome.message. Check get_status before retrying.",
    };
}
