/*
 * Reads guider diagnostics for the MCP interface: a live guider report and the Guiding Coach
 * report. GetGuiderReport separates three cases: a disconnected guider; a device implementing
 * IAdvancedGuider, whose status, recent alerts and recent steps become property bags; and any
 * other guider, for which FillGuider supplies state and RMS only. GetCoachReport goes through
 * TryGetGuiderFeature, which yields either the coach feature or a ready-made unavailable result.
 * Both methods log any exception and return it as a failed report instead of throwing.
 */
using System;
using System.Collections.Generic;
using NINA.Core.Utility;
using NINA.Equipment.Equipment.MyGuider;
using NINA.Equipment.Equipment.MyGuider.Advanced;
using NINA.Equipment.Interfaces;
using NINA.Equipment.Interfaces.Mediator;
using NINA.Equipment.Interfaces.ViewModel;
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Adapter {
    // The Guiding Coach: pins's own guider exposes its statistics, alerts and report cards (NINA's own
    // third-party guiders expose no such surface, so for them this reports live state alone).
    public sealed partial class NinaObservatory : IPinsObservatory {
        public GuiderReport GetGuiderReport(int maxSteps, int maxAlerts) {
            try {
                var info = guiderMediator.GetInfo();
                // A disconnected guider still yields a well-formed report with empty data and
                // lists, so callers need no null checks.
                if (info?.Connected != true) {
                    return new GuiderReport(false, null, false,
                        "Guider is not connected. Incidents and Guiding Coach reports of earlier sessions stay readable"
                        + " (list_guide_incidents, get_guiding_coach_report).",
                        new Dictionary<string, object>(), Array.Empty<IReadOnlyDictionary<string, object>>(),
                        Array.Empty<IReadOnlyDictionary<string, object>>());
                }
                var name = DisplayName(info);
                // The third constructor argument marks whether the detailed statistics surface is
                // present: true here, false for the fallback below.
                if (guiderMediator.GetDevice() is IAdvancedGuider advanced) {
                    var status = PropertyBags.FromObject(advanced.GetStatus());
                    // maxAlerts and maxSteps cap how many entries are fetched; zero or less skips
                    // the call to the guider and gives an empty list.
                    var alerts = maxAlerts > 0 ? PropertyBags.FromList(advanced.GetRecentAlerts(maxAlerts)) : new List<IReadOnlyDictionary<string, object>>();
                    var steps = maxSteps > 0 ? PropertyBags.FromList(advanced.GetRecentSteps(maxSteps)) : new List<IReadOnlyDictionary<string, object>>();
                    return new GuiderReport(true, name, true,
                        "pins internal guider. Window statistics cover the recent frames, session statistics the whole"
                        + " guiding session; alerts and steps are oldest first.",
                        status, alerts, steps);
                }
                // Any other guider exposes its state and RMS only (IGuider has no statistics surface).
                var data = new Dictionary<string, object>();
                FillGuider(data);
                return new GuiderReport(true, name, false,
                    "This guider reports only its state and RMS. Statistics, timing, alerts, incidents and the Guiding"
                    + " Coach need the pins internal guider.",
                    data, Array.Empty<IReadOnlyDictionary<string, object>>(), Array.Empty<IReadOnlyDictionary<string, object>>());
            } catch (Exception ex) {
                Logger.Error("MCP: reading the guider report failed", ex);
                return new GuiderReport(false, null, false, "Reading the guider failed: " + ex.Message,
                    new Dictionary<string, object>(), Array.Empty<IReadOnlyDictionary<string, object>>(),
                    Array.Empty<IReadOnlyDictionary<string, object>>());
            }
        }

        public GuiderData GetCoachReport(int maxHistory, bool includeSamples) {
            try {
                // When the feature is missing, unavailable is the complete answer and is returned
                // as it is.
                if (!TryGetGuiderFeature<IGuidingCoach>("The Guiding Coach", out var coach, out var unavailable)) {
                    return unavailable;
                }
                // Without samples, the CoachSampleFields are dropped from both the history entries
                // and the session status; with includeSamples, nothing is omitted.
                var omitFields = includeSamples ? null : CoachSampleFields;
                // A maxHistory of zero or less skips the fetch and gives an empty history.
                var history = maxHistory > 0
                    ? PropertyBags.FromList(coach.GetCoachHistory(maxHistory), omitFields)
                    : new List<IReadOnlyDictionary<string, object>>();
                var data = new Dictionary<string, object> {
                    ["session"] = PropertyBags.FromObject(coach.GetCoachStatus(), omitFields),
                    ["history"] = history
                };
                // The note depends only on whether any stored report came back, not on the
                // session's phase.
                var note = history.Count == 0
                    ? "No stored Guiding Coach report yet; session holds the running or last session (phase Idle before the first)."
                    : "session is the running or last session; history holds the stored report cards, newest first.";
                return new GuiderData(true, note, data);
            } catch (Exception ex) {
                Logger.Error("MCP: reading the Guiding Coach report failed", ex);
                return GuiderData.Unavailable("Reading the Guiding Coach report failed: " + ex.Message);
            }
        }
    }
}
