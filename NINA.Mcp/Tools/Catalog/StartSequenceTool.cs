/*
 * Starts the advanced sequence as a background job while holding a reservation on every device
 * kind. ExecuteAsync captures the stop count, reserves all hardware through context.Jobs, and
 * turns a conflict into an error naming the running jobs that hold it. It then computes an
 * optional meridian flip note and hands a job body to RunJobAsync. That body owns the reservation,
 * releasing it on token cancellation or when the body ends, and appends the note to a successful
 * result. If RunJobAsync throws, the catch releases the reservation instead.
 */
using NINA.Mcp.Jobs;
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>
/// Starts the advanced sequence as a background job and returns immediately,
/// leaving the start pending under the job's hardware reservations while
/// NINA prepares it.
/// </summary>
internal sealed class StartSequenceTool : ObservatoryTool
{
    /// <summary>
    /// Every device kind: a sequence run can control any of them, so the
    /// start reserves them all.
    /// </summary>
    internal static readonly string[] HardwareResources = DeviceKinds.All.ToArray();

    public StartSequenceTool(IPinsObservatory observatory) : base(observatory)
    {
    }

    public override string Name => "start_sequence";

    public override string Title => "Start sequence";

    public override string Description =>
        "Starts the advanced sequence that is loaded (load_sequence) or built (add_target) and returns as " +
        "soon as it runs; it then runs on its own for hours, moving the mount, camera, focuser and guider. " +
        "NINA validates the sequence first (devices connected, filters exist, ...) and refuses with the " +
        "issues listed; skip_validation bypasses that check (not recommended). While it runs, other " +
        "hardware and change tools are refused unless force is passed. Monitor with get_status, " +
        "get_sequence and get_recent_images; stop with stop_sequence (or stop_all). Finished items are " +
        "skipped on a new start: reset_sequence first to run everything again. Refused while a job " +
        "started over MCP (slew, capture, autofocus, focuser move, filter change, guiding start, switch, " +
        "device connection) still runs: wait for it with get_job or stop it with cancel_job. A running " +
        "camera cooling job does not block the start. Runs as a background job until the sequence runs " +
        "(after a restart the sequencer can prepare for a while): a client that gives up waiting does " +
        "not stop the start; cancel_job, stop_sequence or stop_all do. Until then every device stays held " +
        "for it. The result notes targets that no meridian flip trigger covers.";

    public override ToolAnnotations Annotations => ToolAnnotations.Hardware;

    public override SequenceGuard Guard => SequenceGuard.Strict;

    protected override bool StartsJob => true;

    /// <summary>
    /// By default the tool waits as long as JobPayload allows, since preparing the start can take a
    /// while.
    /// </summary>
    protected override double DefaultWaitSeconds => JobPayload.MaxWaitSeconds;

    protected override void DefineArguments(ToolSchema arguments) => arguments.Boolean(
        "skip_validation",
        "Start even when NINA's sequence validation reports issues. Default false.",
        defaultValue: false);

    protected override async Task<ToolCallResult> ExecuteAsync(
        ToolArguments arguments,
        ToolContext context,
        CancellationToken cancellationToken)
    {
        bool skipValidation = arguments.GetBool("skip_validation") ?? false;
        // Captured at call time, before reserving and queuing, and handed to StartSequenceAsync
        // with the run.
        int stopCount = Observatory.GetSequenceStopCount();
        IDisposable reservation;
        try
        {
            // On success this returns a handle whose Dispose frees the hardware. A conflict
            // surfaces as the JobConflictException caught below.
            reservation = context.Jobs.Reserve(
                HardwareResources,
                "start_sequence (the sequence is being prepared; see list_jobs)");
        }
        catch (JobConflictException conflict)
        {
            var jobs = RunningJobsHolding(context.Jobs, HardwareResources);
            // A fenced conflict, or one where no running job is found holding the hardware, is
            // reported with the exception's own message. Only otherwise are the holders' ids and
            // descriptions listed.
            if (conflict.Fenced || jobs.Count == 0)
            {
                return ToolCallResult.Error("Refused: " + conflict.Message);
            }

            string detail = string.Join(", ", jobs.Select(job => $"{job.Id} ({job.Description})"));
            return ToolCallResult.Error(
                "Refused: MCP jobs still use the hardware the sequence needs: " + detail +
                ". Wait for them with get_job or stop them with cancel_job, then retry.");
        }

        try
        {
            // The note is computed once, before the job runs, from the sequence tree read to
            // SequenceChecks.Depth. A null note leaves the result untouched.
            string? note = SequenceChecks.MeridianFlipNote(Observatory.GetSequence(SequenceChecks.Depth));
            // Inside the job body, the token registration releases the reservation as soon as the
            // job is cancelled, and the using on held releases it when the body finishes, so
            // either path may dispose it.
            return await RunJobAsync(
                    arguments,
                    context,
                    new JobRequest("sequence_start", "Start the advanced sequence"),
                    async token =>
                    {
                        using CancellationTokenRegistration registration = token.Register(reservation.Dispose);
                        using IDisposable held = reservation;
                        var result = await Observatory
                            .StartSequenceAsync(skipValidation, stopCount, token)
                            .ConfigureAwait(false);
                        // Only a successful start gets the note, appended after a space; failures
                        // pass through unchanged.
                        result = result.Success && note is not null
                            ? OperationResult.Ok(result.Message + " " + note)
                            : result;
                        return JobPayload.ToOutcome(result);
                    },
                    cancellationToken)
                .ConfigureAwait(false);
        }
        catch
        {
            // The background job never took ownership of the reservation.
            reservation.Dispose();
            // The reservation is released first, and the original exception still reaches the
            // caller.
            throw;
        }
    }
}
