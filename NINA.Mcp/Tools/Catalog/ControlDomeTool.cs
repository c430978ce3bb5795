/*
 * Maps a control_dome call to one DomeAction and runs it as a background job that holds the dome.
 * The Actions table is the only list of action names. It feeds the schema's allowed values and the
 * error message. It also drives the text-to-action lookup in ReadAction and the reverse lookup
 * that produces the job label. ExecuteAsync requires azimuth exactly when the action is
 * slew_to_azimuth. It then passes both to Observatory.ControlDomeAsync and converts the result
 * with JobPayload.ToOutcome. The JobRequest sets no RequiresIdle list, unlike the capture and flat
 * device tools.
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
    /// Controls the dome: shutter open/close, park, find home, and azimuth/sync/follow. Every dome action is a background
    /// job holding the dome, so other work (captures, the mount) can still run.
    /// </summary>
    internal sealed class ControlDomeTool : ObservatoryTool
    {
        /// <summary>
        /// Keys are the names callers send. Each DomeAction appears as a value only once, which is
        /// what lets the reverse lookup with First in ExecuteAsync find a single name per action.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, DomeAction> Actions = new Dictionary<string, DomeAction>
        {
            ["open_shutter"] = DomeAction.OpenShutter,
            ["close_shutter"] = DomeAction.CloseShutter,
            ["park"] = DomeAction.Park,
            ["find_home"] = DomeAction.FindHome,
            ["slew_to_azimuth"] = DomeAction.SlewToAzimuth,
            ["sync_to_mount"] = DomeAction.SyncToMount,
            ["start_following"] = DomeAction.StartFollowing,
            ["stop_following"] = DomeAction.StopFollowing,
        };

        public ControlDomeTool(IPinsObservatory observatory) : base(observatory)
        { }

        public override string Name => "control_dome";
        public override string Title => "Control dome";

        public override string Description =>
            "Controls the dome or roll-off roof: open_shutter, close_shutter, park, find_home, slew_to_azimuth (azimuth in degrees from north " +
            "through east), sync_to_mount (turn the slit to where the telescope points once), start_following / stop_following (keep the slit " +
            "on the telescope as it moves). Opening exposes the telescope to the weather and closing can hit a telescope pointing low: check " +
            "get_status (dome shutter, mount position, weather and safety_monitor) and confirm with the user. Other jobs do not block it, so " +
            "closing stays possible in bad weather; while the advanced sequence runs it needs force like every hardware tool. If the profile parks the " +
            "mount before shutter moves, NINA parks it as part of open_shutter and close_shutter. Runs as a background job holding the dome; " +
            "shutters can take minutes, poll get_job; cancel_job stops the dome, except while the shutter closes (closing continues). " +
            "Not every dome supports every action; roll-off roofs that open by unparking are not covered.";

        public override ToolAnnotations Annotations => ToolAnnotations.Hardware;

        protected override bool StartsJob => true;

        protected override void DefineArguments(ToolSchema arguments)
        {
            // Both the description text and the allowed values come from Actions.Keys, so a new
            // table entry shows up in both places.
            arguments.Enum("action", "What to do: " + string.Join(", ", Actions.Keys) + ".", Actions.Keys.ToList(), required: true);
            arguments.Number("azimuth",
                "Target azimuth in degrees (0 <= azimuth < 360) for slew_to_azimuth. Only allowed with that action.",
                0, 360, false, null, true);
        }

        protected override Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
        {
            string text = arguments.GetString("action", required: true)!;
            // ReadAction compares normalized forms, so input that differs from a key only in what
            // NormalizeEnumValue removes still resolves to an action.
            DomeAction action = ReadAction(text);
            double? azimuth = arguments.GetDouble("azimuth");
            // Together with the next check, this keeps azimuth present exactly for
            // slew_to_azimuth. For example, park with azimuth 90 is rejected rather than ignored.
            if (action == DomeAction.SlewToAzimuth && azimuth is null)
            {
                throw new ToolArgumentException("Argument 'azimuth' is required for action slew_to_azimuth.");
            }

            if (action != DomeAction.SlewToAzimuth && azimuth is not null)
            {
                throw new ToolArgumentException("Argument 'azimuth' only applies to action slew_to_azimuth.");
            }

            // The reverse lookup returns the table's own key, so the label uses that spelling even
            // when the caller wrote the action in another form.
            string name = Actions.First(pair => pair.Value == action).Key;
            // After the checks above, a non-null azimuth means slew_to_azimuth. For example, 45.3
            // gives "Dome: slew to azimuth 45.3°", 212.04 gives "...212°", and park gives "Dome:
            // park".
            string label = azimuth is null
                ? "Dome: " + name.Replace('_', ' ')
                : string.Create(CultureInfo.InvariantCulture, $"Dome: slew to azimuth {azimuth:0.#}°");

            return RunJobAsync(
                arguments,
                context,
                new JobRequest("dome", label, "dome"),
                async token => JobPayload.ToOutcome(await Observatory.ControlDomeAsync(action, azimuth, token).ConfigureAwait(false), null),
                cancellationToken);
        }

        /// <summary>
        /// Scans the table in a loop and compares the normalized input with each normalized key.
        /// When nothing matches, the exception lists every valid key together with the raw input.
        /// </summary>
        private static DomeAction ReadAction(string text)
        {
            string wanted = ArgumentSpec.NormalizeEnumValue(text);
            foreach (KeyValuePair<string, DomeAction> action in Actions)
            {
                if (ArgumentSpec.NormalizeEnumValue(action.Key) == wanted)
                {
                    return action.Value;
                }
            }

            throw new ToolArgumentException($"Argument 'action' must be one of: {string.Join(", ", Actions.Keys)} (got \"{text}\").");
        }
    }
}
