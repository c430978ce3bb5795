using NINA.Mcp.Jobs;
using NINA.Mcp.Observatory;
using NINA.Mcp.Schema;

namespace NINA.Mcp.Tools.Catalog;

// The observatory "safety close": stop the advanced sequence, cancel every running background
// job and abort the exposure (the stop_all mechanics), then stop guiding, park, close the dome
// shutter, close the flat panel's dust cover and optionally warm the camera, every step skipping
// a device that is not connected. The dome is only closed when the telescope is parked; with no
// mount connected it is only closed when the caller explicitly allows it. Like stop_all it
// is not refused while a sequence runs and not blocked by other jobs, but it is fenced: until the
// camera warming step no other job can start on the devices it uses. Moves the telescope and the
// dome.
internal sealed class SecureObservatoryTool : ObservatoryTool
{
    // how long the shutdown waits for the stopped sequence to end, resending the stop meanwhile
    internal static TimeSpan SequenceStopGrace { get; set; } = TimeSpan.FromSeconds(30);

    // after the cancel: how long to wait for the cancelled jobs to stop on their own
    internal static readonly TimeSpan CancelGrace = TimeSpan.FromSeconds(10);

    // The union of the fences: every device the shutdown uses, plus "camera" for its exposure
    // abort.
    internal static readonly string[] FencedResources = [.. ObservatoryResources.SecureObservatoryAll, "camera"];

    private const string FenceOperation = "secure_observatory secures the observatory";
    private const string JobKind = "secure";

    // guards reading the existing job and starting the next one, so two concurrent calls cannot
    // both pass the running-job check.
    private readonly object startGate = new();

    public SecureObservatoryTool(IPinsObservatory observatory) : base(observatory) { }

    public override string Name => "secure_observatory";
    public override string Title => "Secure the observatory";

    public override string Description =>
        "Shuts the observatory down for the end of the night or for bad weather (rain, clouds, unsafe). " +
        "In this order: stops the advanced sequence, cancels every background job and aborts the exposure (like stop_all), stops guiding, parks the mount, " +
        "closes the dome shutter and the flat panel's dust cover, and optionally warms the camera. Steps for devices that are not connected " +
        "are skipped. The dome is only closed when the mount is parked (closing a roof on an unparked telescope can damage it); a disconnected " +
        "mount counts as not parked, because its position is unknown, unless close_dome_without_mount is set. The dome step only succeeds when the dome then " +
        "reports its shutter closed. Not refused while a sequence runs and not blocked by other jobs. From the call until the camera warming starts " +
        "no other MCP tool can start a job on a device (unpark, open, start the sequence); Touch-N-Stars and NINA itself are not blocked. It waits up to 30 s " +
        "for the stopped sequence to end before it moves hardware. Runs as a background job (parking and closing take minutes): poll get_job; outcome.data lists every step. While a shutdown " +
        "runs, calling it again returns that job (its arguments are ignored) instead of starting a second one. Moves the telescope and the dome.";

    public override ToolAnnotations Annotations => ToolAnnotations.Hardware;
    public override SequenceGuard Guard => SequenceGuard.None;
    protected override bool StartsJob => true;

    protected override void DefineArguments(ToolSchema arguments)
    {
        arguments.Boolean("park", "Park the mount. Default true.", defaultValue: true);
        arguments.Boolean("close_dome", "Close the dome shutter (after the mount parked). Default true.", defaultValue: true);
        arguments.Boolean("close_dome_without_mount", "Close the dome even though no mount is connected (its position is unknown). Only for sites without a mount under the dome, or when the user has checked that the telescope cannot be hit. Default false.", defaultValue: false);
        arguments.Boolean("close_cover", "Close the flat panel's dust cover. Default true.", defaultValue: true);
        arguments.Boolean("warm_camera", "Warm the camera over 10 minutes at the end. Default false.", defaultValue: false);
    }

    protected override async Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
    {
        var park = arguments.GetBool("park") ?? true;
        var closeDome = arguments.GetBool("close_dome") ?? true;
        var closeDomeWithoutMount = arguments.GetBool("close_dome_without_mount") ?? false;
        var closeCover = arguments.GetBool("close_cover") ?? true;
        var warmCamera = arguments.GetBool("warm_camera") ?? false;
        // wait is how long this call waits for the job before returning its current state, read the
        // same way as the other job tools.
        var wait = JobPayload.ReadWait(arguments, DefaultWaitSeconds);

        JobInfo job;
        lock (startGate)
        {
            // a shutdown job already in flight: return it instead of a second shutdown racing
            // the same hardware
            var running = context.Jobs.List().FirstOrDefault(candidate => candidate.Kind == JobKind && candidate.State == JobState.Running);
            if (running is not null)
            {
                job = running;
            }
            else
            {
                var steps = new List<SecureStep>();

                // fence every device the shutdown uses before the stops and cancels, so nothing
                // can claim one of them in between
                IDisposable? fence = null;
                try
                {
                    fence = context.Jobs.Fence(FencedResources, FenceOperation);
                }
                catch (InvalidOperationException)
                {
                    // another device operation holds the fence right now: start the shutdown
                    // anyway
                }

                // These three stops run right here in the call, under startGate, before the job
                // starts. They take effect even if the background job is slow to be scheduled.
                Step(steps, "stop_sequence", Observatory.StopSequence);
                // CancelAll runs before Start, so the shutdown job being created here is not one
                // of the jobs it cancels.
                Step(steps, "cancel_jobs", () =>
                {
                    var cancel = context.Jobs.CancelAll();
                    return cancel.Errors.Count == 0
                        ? OperationResult.Ok($"Cancellation requested for {cancel.Requested} running job(s).")
                        : OperationResult.Fail($"Cancellation requested for {cancel.Requested} running job(s); stopping failed for {string.Join(" | ", cancel.Errors)}.");
                });
                // AbortExposure returns nothing, so this step fails only when it throws.
                Step(steps, "abort_exposure", () => { Observatory.AbortExposure(); return OperationResult.Ok("Exposure abort requested."); });

                // once started, the job releases the fence; if starting throws, release it here
                try
                {
                    // From here the job owns the fence and releases it in ShutDownAsync.
                    job = context.Jobs.Start(JobKind, "Secure the observatory", null,
                        token => ShutDownAsync(context.Jobs, steps, fence, park, closeDome, closeDomeWithoutMount, closeCover, warmCamera, token), null);
                }
                catch
                {
                    fence?.Dispose();
                    throw;
                }
            }
        }

        // If WaitAsync returns null, the JobInfo from the start or from the running-job lookup is
        // returned instead.
        return JobPayload.Result(await context.Jobs.WaitAsync(job.Id, wait, cancellationToken).ConfigureAwait(false) ?? job);
    }

    // A step for the outcome list.
    internal sealed record SecureStep(string Step, bool Success, string Message);

    // the background part of the shutdown: waits for the cancelled jobs and the stopped sequence,
    // secures the devices, releases the fence and then optionally warms the camera
    private async Task<JobOutcome> ShutDownAsync(IJobManager jobs, List<SecureStep> steps, IDisposable? fence, bool park, bool closeDome, bool closeDomeWithoutMount, bool closeCover, bool warmCamera, CancellationToken cancellationToken)
    {
        // Both grace periods start from this moment. The job wait comes first, so time spent there
        // eats into SequenceStopGrace. For example, if the jobs take the full 10 s, the sequence
        // gets only 20 s more.
        var started = DateTime.UtcNow;

        // a cancelled shutdown releases the fence right away
        using var registration = cancellationToken.Register(() => fence?.Dispose());

        ObservatoryStatus status;
        try
        {
            await WaitForJobsToEndAsync(jobs, steps, cancellationToken).ConfigureAwait(false);
            await WaitForSequenceToEndAsync(steps, started, cancellationToken).ConfigureAwait(false);
            // The status is read after both waits, so the device decisions see the state after the
            // stops.
            status = Observatory.GetStatus();
            await ShutDownDevicesAsync(status, steps, park, closeDome, closeDomeWithoutMount, closeCover, cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // The fence is released before the warming step. That step takes 10 minutes, and other
            // jobs may claim the devices meanwhile.
            fence?.Dispose();
        }

        // This uses the snapshot taken before the device steps, not a fresh status.
        if (warmCamera && Connected(status, DeviceKind.Camera))
        {
            await StepAsync(steps, "warm_camera", () => Observatory.WarmCameraAsync(TimeSpan.FromMinutes(10), cancellationToken)).ConfigureAwait(false);
        }

        // Warning steps are recorded with Success true, so they never make the outcome fail.
        var failed = steps.Where(step => !step.Success).Select(step => step.Step).ToList();
        return failed.Count == 0
            ? JobOutcome.Ok("Observatory secured.", steps)
            : JobOutcome.Fail("Not every step succeeded (" + string.Join(", ", failed) + "); see outcome.data and check get_status.", steps);
    }

    // wait for the stopped sequence to really end, bounded by SequenceStopGrace; resends the stop
    // meanwhile
    private async Task WaitForSequenceToEndAsync(List<SecureStep> steps, DateTime started, CancellationToken cancellationToken)
    {
        var deadline = started + SequenceStopGrace;
        // The stop is resent every 2 s, starting 2 s after the job began, while the sequence is
        // polled every 200 ms. With the 30 s grace, that is at most about 14 resends.
        var nextStop = started + TimeSpan.FromSeconds(2);
        while (Observatory.IsSequenceRunning())
        {
            if (DateTime.UtcNow >= deadline)
            {
                // Success is true here, so a slow sequence stop is reported but does not fail the
                // shutdown.
                steps.Add(new SecureStep("sequence_stop", true, "Warning: the sequence is still stopping (it may still move the mount or expose); continuing with the shutdown."));
                return;
            }

            if (DateTime.UtcNow >= nextStop)
            {
                Observatory.StopSequence();
                nextStop = DateTime.UtcNow + TimeSpan.FromSeconds(2);
            }

            // A cancellation throws here and ends the job before any device step runs.
            await Task.Delay(200, cancellationToken).ConfigureAwait(false);
        }
    }

    // the device steps: guider, mount, dome (only on a confirmed park), cover - every one
    // skipped when its device is not connected
    private async Task ShutDownDevicesAsync(ObservatoryStatus status, List<SecureStep> steps, bool park, bool closeDome, bool closeDomeWithoutMount, bool closeCover, CancellationToken cancellationToken)
    {
        if (Connected(status, DeviceKind.Guider))
        {
            await StepAsync(steps, "stop_guiding", () => Observatory.StopGuidingAsync(cancellationToken)).ConfigureAwait(false);
        }

        var mountConnected = Connected(status, DeviceKind.Mount);
        // Only a boxed bool true counts as parked. A missing or non-bool atPark counts as not
        // parked.
        var atPark = mountConnected && Property(status, DeviceKind.Mount, "atPark") is true;
        // With park false, the dome decision rests only on the atPark value in the snapshot.
        var parked = atPark;
        if (park && mountConnected)
        {
            // a failed park counts as not parked for the dome decision below
            parked = (await StepAsync(steps, "park_mount", () => Observatory.ParkAsync(cancellationToken)).ConfigureAwait(false)).Success;
        }

        // closing the dome is unsafe while the mount has not parked (the roof can move into the
        // telescope), and while no mount is connected at all (nothing reports the mount's
        // position), so both refuse - unless the caller explicitly takes the risk
        // (close_dome_without_mount)
        if (closeDome && Connected(status, DeviceKind.Dome))
        {
            // The two refusals are recorded as failed steps. This lets the outcome report the
            // shutdown as incomplete.
            if (!mountConnected && !closeDomeWithoutMount)
            {
                steps.Add(new SecureStep("close_dome", false, "Skipped: no mount is connected, so it is unknown whether the telescope is parked, and closing the dome on an unparked telescope can damage it. Reconnect and park the mount, or, once the user confirmed the telescope is clear, call secure_observatory again with close_dome_without_mount: true (or close the dome with control_dome)."));
            }
            else if (mountConnected && !parked)
            {
                steps.Add(new SecureStep("close_dome", false, "Skipped: the mount is not parked, and closing the dome on an unparked telescope can damage it. Check the mount, then close the dome with control_dome."));
            }
            else
            {
                await StepAsync(steps, "close_dome", () => CloseDomeAsync(cancellationToken)).ConfigureAwait(false);
            }
        }

        // A flat device that reports no coverState is taken to have no cover, and the step is
        // skipped without a record.
        if (closeCover && Connected(status, DeviceKind.FlatDevice) && Property(status, DeviceKind.FlatDevice, "coverState") is not null)
        {
            await StepAsync(steps, "close_cover", () => Observatory.ControlFlatDeviceAsync(FlatDeviceAction.CloseCover, null, cancellationToken)).ConfigureAwait(false);
        }
    }

    // the close command alone is not trusted: the step only succeeds when the dome then reports
    // its shutter closed
    private async Task<OperationResult> CloseDomeAsync(CancellationToken cancellationToken)
    {
        // A failed command is returned unchanged, with no shutter check.
        var commanded = await Observatory.ControlDomeAsync(DomeAction.CloseShutter, null, cancellationToken).ConfigureAwait(false);
        if (!commanded.Success)
        {
            return commanded;
        }

        // A fresh status is read after the command, because the snapshot passed in predates it.
        // Any value other than the string "ShutterClosed", including null, fails the step.
        var shutter = Property(Observatory.GetStatus(), DeviceKind.Dome, "shutter") as string;
        return shutter == "ShutterClosed"
            ? commanded
            : OperationResult.Fail($"The close command completed, but the dome reports {shutter ?? "no shutter state"} instead of ShutterClosed: it may still be moving or be stuck. Check the dome (get_status, a camera or a person) before relying on it.");
    }

    // waits up to CancelGrace for the other running jobs to end after the cancel and reports
    // those still running
    private static async Task WaitForJobsToEndAsync(IJobManager jobs, List<SecureStep> steps, CancellationToken cancellationToken)
    {
        var deadline = DateTime.UtcNow + CancelGrace;
        // Polls every 100 ms and gives up after CancelGrace. Jobs that are still running are
        // reported, not waited for.
        while (OtherRunningJobs(jobs).Count > 0 && DateTime.UtcNow < deadline)
        {
            await Task.Delay(100, cancellationToken).ConfigureAwait(false);
        }

        var still = OtherRunningJobs(jobs);
        if (still.Count > 0)
        {
            var names = string.Join(", ", still.Select(job => job.Id + " (" + job.Description + ")"));
            // Success is true here, so jobs that ignore the cancel only warn.
            steps.Add(new SecureStep("cancel_jobs_wait", true, "Warning: " + names + " did not stop after the cancel request and keep their devices; continuing."));
        }
    }

    // running jobs of every kind other than the shutdown
    private static List<JobInfo> OtherRunningJobs(IJobManager jobs)
    {
        // Every job of kind "secure" is excluded, so the shutdown never waits on itself.
        return jobs.List().Where(job => job.State == JobState.Running && job.Kind != JobKind).ToList();
    }

    // whether the device of that kind is connected
    private static bool Connected(ObservatoryStatus status, DeviceKind kind)
    {
        return status.Devices.Any(device => device.Kind == kind && device.Connected);
    }

    // the value of a property of the connected device of that kind (null when it is not
    // connected or does not report the property)
    private static object? Property(ObservatoryStatus status, DeviceKind kind, string name)
    {
        // With several connected devices of one kind, only the first one found is consulted.
        var device = status.Devices.FirstOrDefault(candidate => candidate.Kind == kind && candidate.Connected);
        return device is not null && device.Properties.TryGetValue(name, out var value) ? value : null;
    }

    // runs an action, records the outcome (a thrown exception counts as a failed step and does
    // not stop the shutdown)
    private static void Step(List<SecureStep> steps, string name, Func<OperationResult> action)
    {
        try
        {
            var result = action();
            steps.Add(new SecureStep(name, result.Success, result.Message));
        }
        catch (Exception ex)
        {
            // Everything is caught here, including OperationCanceledException, so a synchronous
            // step never ends the shutdown.
            steps.Add(new SecureStep(name, false, "Failed: " + ex.Message));
        }
    }

    // as Step, for device methods that return a task
    private static async Task<OperationResult> StepAsync(List<SecureStep> steps, string name, Func<Task<OperationResult>> action)
    {
        OperationResult result;
        try
        {
            result = await action().ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // a cancellation ends the shutdown instead of counting as a failed step
            throw;
        }
        catch (Exception ex)
        {
            result = OperationResult.Fail("Failed: " + ex.Message);
        }

        // A failed result is recorded before it is returned, so callers can use the return value
        // alone for decisions.
        steps.Add(new SecureStep(name, result.Success, result.Message));
        return result;
    }
}
