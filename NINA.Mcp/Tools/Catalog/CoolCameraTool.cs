/*
 * Two tools drive the camera cooler through background jobs that hold the camera_cooler resource,
 * not camera. CoolCameraTool reads a target temperature and a ramp length; WarmCameraTool reads
 * only a ramp length. Each tool turns minutes into a TimeSpan, calls the matching Observatory
 * method, and converts the result with JobPayload.ToOutcome. Neither JobRequest sets RequiresIdle,
 * and the held resource differs from the one the capture tool holds.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using NINA.Mcp.Jobs;
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog
{
    /// <summary>
    /// Cools the camera sensor (cooler on plus a slow temperature ramp to the target). Runs as a background job;
    /// the ramp moves the sensor gradually over minutes rather than snapping to the set point.
    /// </summary>
    internal sealed class CoolCameraTool : ObservatoryTool
    {
        public CoolCameraTool(IPinsObservatory observatory) : base(observatory)
        { }

        public override string Name => "cool_camera";
        public override string Title => "Cool camera";

        public override string Description =>
            "Turns the camera cooler on and ramps the sensor to target_celsius over duration_minutes (a slow ramp " +
            "avoids thermal stress and icing). Usually takes several minutes, so the call returns a running job: poll " +
            "get_job or watch the camera temperature in get_status. The job holds the 'camera_cooler' resource, so test " +
            "captures are possible meanwhile. Typical target: -10 °C (check what the user's camera can reach).";

        public override ToolAnnotations Annotations => ToolAnnotations.Hardware;

        protected override bool StartsJob => true;

        protected override void DefineArguments(ToolSchema arguments)
        {
            // Required, with a range of -50 to 30 °C. ExecuteAsync unwraps it without a fallback.
            arguments.Number(
                "target_celsius",
                "Target sensor temperature in °C (-50 to 30).",
                -50,
                30,
                required: true);
            // A duration of 0 is accepted; the description says the target is then set at once.
            arguments.Number(
                "duration_minutes",
                "Ramp duration in minutes (0-60, default 10; 0 = set the target at once).",
                0,
                60,
                defaultValue: 10);
        }

        protected override Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
        {
            double target = arguments.GetDouble("target_celsius", required: true)!.Value;
            // The ?? 10 repeats the schema default, so an omitted argument still gives a 10-minute
            // ramp.
            double minutes = arguments.GetDouble("duration_minutes") ?? 10;
            return RunJobAsync(
                arguments,
                context,
                new JobRequest("cool", string.Create(CultureInfo.InvariantCulture, $"Cool camera to {target:0.#} °C over {minutes:0.#} min"), "camera_cooler"),
                async token => JobPayload.ToOutcome(await Observatory.CoolCameraAsync(target, TimeSpan.FromMinutes(minutes), token).ConfigureAwait(false), null),
                cancellationToken);
        }
    }

    /// <summary>
    /// Warms the camera back to ambient over a ramp and turns the cooler off, the end-of-session step before disconnecting.
    /// Holds the 'camera_cooler' resource.
    /// </summary>
    internal sealed class WarmCameraTool : ObservatoryTool
    {
        public WarmCameraTool(IPinsObservatory observatory) : base(observatory)
        { }

        public override string Name => "warm_camera";
        public override string Title => "Warm camera";

        public override string Description =>
            "Ramps the camera sensor back to ambient over duration_minutes and then turns the cooler off. Do this at the " +
            "end of a session before disconnecting the camera. Returns a running job (holds 'camera_cooler'); poll get_job.";

        public override ToolAnnotations Annotations => ToolAnnotations.Hardware;

        protected override bool StartsJob => true;

        /// <summary>
        /// Uses the same 0-60 range and 10-minute default as the cooling ramp. There is no target
        /// argument, so the end temperature is left to WarmCameraAsync.
        /// </summary>
        protected override void DefineArguments(ToolSchema arguments) => arguments.Number(
            "duration_minutes",
            "Ramp duration in minutes (0-60, default 10).",
            0,
            60,
            defaultValue: 10);

        protected override Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
        {
            // Falls back to 10 minutes, the same as CoolCameraTool, when the argument is omitted.
            double minutes = arguments.GetDouble("duration_minutes") ?? 10;
            return RunJobAsync(
                arguments,
                context,
                new JobRequest("warm", string.Create(CultureInfo.InvariantCulture, $"Warm camera over {minutes:0.#} min"), "camera_cooler"),
                async token => JobPayload.ToOutcome(await Observatory.WarmCameraAsync(TimeSpan.FromMinutes(minutes), token).ConfigureAwait(false), null),
                cancellationToken);
        }
    }
}
