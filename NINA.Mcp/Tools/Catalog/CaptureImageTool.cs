/*
 * Turns a capture_image call into one camera exposure that runs as a background job. ExecuteAsync
 * reads the arguments into a CaptureRequest and builds a readable label. It then builds a
 * JobRequest that holds the camera resource and passes RunJobAsync a delegate. That delegate calls
 * Observatory.CaptureAsync and maps its result to a job outcome. The ranges for the arguments are
 * declared in DefineArguments, and ExecuteAsync adds no range checks of its own.
 */
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using NINA.Mcp.Jobs;
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog
{
    /// <summary>
    /// Takes a single exposure with the imaging camera, optionally switching the filter first, and reports its analysis
    /// (HFR, star count, ADU statistics). The frame is added to the image history.
    /// </summary>
    internal sealed class CaptureImageTool : ObservatoryTool
    {
        public CaptureImageTool(IPinsObservatory observatory) : base(observatory)
        { }

        public override string Name => "capture_image";
        public override string Title => "Capture image";

        public override string Description =>
            "Takes one exposure with the imaging camera (changing the filter first when 'filter' is set) and returns its " +
            "statistics in outcome.data (HFR in pixels, star count, mean/median ADU). The frame is also added to the " +
            "image history (get_recent_images). Use it for test frames: framing, focus check, exposure check. By default " +
            "the frame is analysed but not saved; save: true writes it like a normal LIGHT frame (the file path appears in " +
            "get_recent_images once it is written). Omitted gain/offset use the profile defaults; omitted binning keeps " +
            "the camera's current binning. Runs as a background job holding the camera and refused while a focuser move, " +
            "filter change or mount job (slew, park, home, centering), rotator move or flat device job runs; the default " +
            "wait covers short exposures, poll get_job for long ones. For many frames build a sequence with add_target instead.";

        public override ToolAnnotations Annotations => ToolAnnotations.Hardware;

        /// <summary>
        /// Returns true because ExecuteAsync does not answer directly: it hands its work to
        /// RunJobAsync.
        /// </summary>
        protected override bool StartsJob => true;

        protected override void DefineArguments(ToolSchema arguments)
        {
            // The exposure is required, so ExecuteAsync unwraps it with the null-forgiving
            // operator and has no fallback value.
            arguments.Number("exposure_seconds", "Exposure time in seconds (0.0001-3600).", 0.0001, 3600, required: true);
            arguments.String(
                "filter",
                "Filter name as configured in the filter wheel (see get_status), e.g. \"Ha\" or \"L\". Omit to keep the current filter.",
                maxLength: 100);
            // Gain, offset and binning stay null when omitted, and those nulls go unchanged into
            // CaptureRequest.
            arguments.Integer("gain", "Camera gain (driver units). Omit for the profile default gain.", 0, 100000);
            arguments.Integer("offset", "Camera offset (driver units). Omit for the profile default offset.", 0, 100000);
            arguments.Integer("binning", "Symmetric binning factor (1-4; 2 = 2x2). Omit to keep the current binning.", 1, 4);
            arguments.Boolean("save", "Save the frame to disk as a LIGHT frame. Default false (snapshot, analysed only).", defaultValue: false);
        }

        protected override Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
        {
            // Trimmed so that surrounding spaces reach neither the request nor the label. An
            // omitted filter stays null, but a filter made only of spaces trims to an empty
            // string, not null.
            string? filter = arguments.GetString("filter")?.Trim();
            // The argument order must match the CaptureRequest constructor. Save falls back to
            // false, the same default the schema declares.
            CaptureRequest request = new(
                arguments.GetDouble("exposure_seconds", required: true)!.Value,
                filter,
                arguments.GetInt("gain"),
                arguments.GetInt("offset"),
                arguments.GetInt("binning"),
                arguments.GetBool("save") ?? false);

            // Invariant culture with the 0.#### format gives up to four decimals and a dot
            // separator. For example, 0.5 gives "Capture 0.5 s", and 120 with filter Ha gives
            // "Capture 120 s (Ha)".
            string label = filter is null
                ? string.Create(CultureInfo.InvariantCulture, $"Capture {request.ExposureSeconds:0.####} s")
                : string.Create(CultureInfo.InvariantCulture, $"Capture {request.ExposureSeconds:0.####} s ({filter})");

            // The job kind is "capture", the label is for display, and "camera" is the resource
            // the job holds while it runs.
            JobRequest job = new("capture", label, "camera")
            {
                // A filter change, focuser move, mount, rotator or flat device job must not run while the camera exposes,
                // so refuse instead of waiting for them.
                RequiresIdle = ["filter_wheel", "focuser", "mount", "rotator", "flat_device"],
            };

            return RunJobAsync(arguments, context, job, async token =>
            {
                // The token comes from RunJobAsync through the delegate parameter, not from the
                // call's own cancellationToken.
                CaptureResult outcome = await Observatory.CaptureAsync(request, token).ConfigureAwait(false);
                // Both branches attach outcome.Image, so the frame's analysis data reaches the job
                // result even when the capture reports failure.
                return outcome.Success ? JobOutcome.Ok(outcome.Message, outcome.Image) : JobOutcome.Fail(outcome.Message, outcome.Image);
            }, cancellationToken);
        }
    }
}
