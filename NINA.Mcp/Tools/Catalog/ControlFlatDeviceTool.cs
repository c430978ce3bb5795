/*
 * Turns a control_flat_device call into one FlatDeviceAction that runs as a background job holding
 * the flat_device resource. ExecuteAsync resolves the action through the Actions table and
 * requires brightness exactly for set_brightness. It then builds a label and hands
 * Observatory.ControlFlatDeviceAsync to RunJobAsync, with the camera listed as hardware that must
 * be idle. The same table drives the schema's allowed values, the normalizing lookup in ReadAction
 * and the reverse lookup in ActionName.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NINA.Mcp.Jobs;
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog
{
    /// <summary>
    /// Opens or closes the flat panel's dust cover, switches the light, or sets its brightness, as a background job.
    /// </summary>
    internal sealed class ControlFlatDeviceTool : ObservatoryTool
    {
        /// <summary>Hardware that must be idle before a flat device job starts.</summary>
        internal static readonly string[] FlatDeviceRequiresIdle = ["camera"];

        /// <summary>
        /// Each FlatDeviceAction appears once as a value, and ActionName relies on that when it
        /// maps an action back to its key with First.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, FlatDeviceAction> Actions = new Dictionary<string, FlatDeviceAction>
        {
            ["open_cover"] = FlatDeviceAction.OpenCover,
            ["close_cover"] = FlatDeviceAction.CloseCover,
            ["light_on"] = FlatDeviceAction.LightOn,
            ["light_off"] = FlatDeviceAction.LightOff,
            ["set_brightness"] = FlatDeviceAction.SetBrightness,
        };

        public ControlFlatDeviceTool(IPinsObservatory observatory) : base(observatory)
        { }

        public override string Name => "control_flat_device";
        public override string Title => "Control flat panel";

        public override string Description =>
            "Controls the flat panel / dust cover (flat_device): open or close the cover, switch the light on or off, or set its " +
            "brightness (in the device's own units; get_status lists brightness, minBrightness and maxBrightness, and coverState " +
            "and lightOn where the device supports them). Typical flats: close the cover, set the brightness, switch the light on, " +
            "then take test exposures with capture_image; open the cover again before imaging the sky. Runs as a background job " +
            "holding the flat device; refused while a capture, plate solve, centering or autofocus job runs.";

        public override ToolAnnotations Annotations => ToolAnnotations.Hardware;

        protected override bool StartsJob => true;

        protected override void DefineArguments(ToolSchema arguments)
        {
            arguments.Enum("action", "What to do: open_cover, close_cover, light_on, light_off or set_brightness.", Actions.Keys.ToList(), required: true);
            // The bounds 0 to 1000000 are only a schema limit. This tool does not check the
            // device's own minimum and maximum.
            arguments.Integer("brightness",
                "Brightness for set_brightness, within the device's min..max (see get_status). Only allowed with set_brightness.",
                0, 1000000);
        }

        protected override Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
        {
            // The action is required, so the null-forgiving operator is used. ReadAction throws on
            // unknown text before any brightness check runs.
            FlatDeviceAction action = ReadAction(arguments.GetString("action", required: true)!);
            int? brightness = arguments.GetInt("brightness");
            // Together with the next check, this keeps brightness present exactly for
            // set_brightness. For example, light_on with brightness 50 is rejected rather than
            // silently dropped.
            if (action == FlatDeviceAction.SetBrightness && brightness is null)
            {
                throw new ToolArgumentException("Argument 'brightness' is required for action set_brightness.");
            }

            if (action != FlatDeviceAction.SetBrightness && brightness is not null)
            {
                throw new ToolArgumentException("Argument 'brightness' only applies to action set_brightness; to switch the light use light_on or light_off.");
            }

            // For set_brightness the label shows the number, so 120 gives "Flat panel brightness
            // 120". Other actions use the key with spaces, such as "Flat device: close cover".
            string label = action == FlatDeviceAction.SetBrightness
                ? string.Create(CultureInfo.InvariantCulture, $"Flat panel brightness {brightness}")
                : "Flat device: " + ActionName(action);

            return RunJobAsync(
                arguments,
                context,
                new JobRequest("flat_device", label, "flat_device") { RequiresIdle = FlatDeviceRequiresIdle },
                async token => JobPayload.ToOutcome(await Observatory.ControlFlatDeviceAsync(action, brightness, token).ConfigureAwait(false), null),
                cancellationToken);
        }

        /// <summary>
        /// Scans the table in a loop, comparing the normalized input with each normalized key. When
        /// nothing matches, the exception lists all keys and echoes the raw text.
        /// </summary>
        private static FlatDeviceAction ReadAction(string text)
        {
            string wanted = ArgumentSpec.NormalizeEnumValue(text);
            foreach (KeyValuePair<string, FlatDeviceAction> action in Actions)
            {
                if (ArgumentSpec.NormalizeEnumValue(action.Key) == wanted)
                {
                    return action.Value;
                }
            }

            throw new ToolArgumentException($"Argument 'action' must be one of: {string.Join(", ", Actions.Keys)} (got \"{text}\").");
        }

        /// <summary>
        /// First would throw for an action missing from Actions. It is only called with values that
        /// ReadAction took from the table, and underscores become spaces for the label.
        /// </summary>
        private static string ActionName(FlatDeviceAction action) =>
            Actions.First(pair => pair.Value == action).Key.Replace('_', ' ');
    }
}
