/*
 * Answers get_status by merging one observatory snapshot with the background jobs that are
 * currently running. Each device is reshaped into a kind name, a connected flag, a device name and
 * its property readings. This sits next to the sequence running flag and its active items. The
 * tool takes no arguments and only reads state it is handed.
 */
using NINA.Mcp.Jobs;
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog;

/// <summary>
/// Catalog tool <c>get_status</c>: one snapshot of the whole observatory plus background job state.
/// </summary>
internal sealed class GetStatusTool : ObservatoryTool
{
    public GetStatusTool(IPinsObservatory observatory) : base(observatory)
    {
    }

    public override string Name => "get_status";

    public override string Title => "Get observatory status";

    public override string Description =>
        "Snapshot of the whole observatory: every device slot (camera, mount, focuser, filter_wheel, guider, " +
        "rotator, flat_device, dome, switch, weather, safety_monitor) with connected flag, device name and key " +
        "readings (e.g. camera temperature in °C and cooler power, mount RA in hours / Dec in degrees (J2000; the " +
        "mount's native epoch values are in raHoursMount/decDegreesMount), altitude, tracking, park state, " +
        "focuser position in steps, current filter, guider state (e.g. Guiding, Looping, Calibrating, Stopped) " +
        "and RMS in arcsec), whether the advanced sequence is running and which items run, and all running " +
        "background jobs. Fast and side-effect free; it does not wait for hardware. Call it first in every " +
        "session, before acting on hardware, and to monitor progress.";

    public override ToolAnnotations Annotations => ToolAnnotations.Query;

    /// <summary>
    /// No arguments are declared, so the tool is always called bare.
    /// </summary>
    protected override void DefineArguments(ToolSchema arguments)
    {
    }

    protected override Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context,
        CancellationToken cancellationToken)
    {
        // One GetStatus call yields the device list, sequence flags and timestamp together, so all
        // reported fields come from the same snapshot.
        var status = Observatory.GetStatus();
        // Finished, failed or otherwise non-running jobs are left out; each remaining job is
        // rendered by JobPayload.Describe.
        var jobs = context.Jobs.List().Where(job => job.State == JobState.Running).Select(JobPayload.Describe).ToList();

        return Task.FromResult(ToolCallResult.Json(new
        {
            time = status.Time,
            devices = status.Devices
                .Select(device => new
                {
                    kind = DeviceKinds.ToName(device.Kind),
                    connected = device.Connected,
                    name = device.Name,
                    properties = device.Properties,
                })
                .ToList(),
            sequence = new
            {
                running = status.SequenceRunning,
                runningItems = status.RunningSequenceItems,
            },
            jobs,
        }));
    }
}
