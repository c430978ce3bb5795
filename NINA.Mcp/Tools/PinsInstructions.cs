/*
 * Supplies the guidance text that agents receive at initialization: one constant for full-control
 * mode, plus a private note that is appended in read-only mode. Build picks between them. With
 * readOnly false it returns Text unchanged; with true it returns Text followed by the note. Both
 * strings are compile-time constants, so the wording is fixed in the build, and the only choice
 * made at run time is whether the note is added. The text spells out force and wait_seconds
 * literally instead of going through ObservatoryTool.ForceArgument and WaitArgument, so renaming
 * those constants means editing this text by hand.
 */
namespace NINA.Mcp.Tools;

/// <summary>
/// Server instructions (the initialize-time guidance agents receive). Deliberately compact.
/// </summary>
internal static class PinsInstructions
{
    /// <summary>
    /// Begins with a newline because Text's last sentence has no trailing newline; without it, the
    /// note would run straight on from the end of the failure-diagnosis line. The note is private
    /// and is reached only through Build(true), so full-control callers get Text alone.
    /// </summary>
    private const string ReadOnlyNote = "\n" +
        "READ-ONLY MODE: this server only exposes queries plus stop_all and cancel_job. Hardware and sequence " +
        "editing tools are not available (the administrator enables them by setting PINS_MCP_TOKEN on the pins " +
        "box). Do not plan steps that need them; describe what the user would have to do instead.";

    /// <summary>
    /// The guidance for a server in full-control mode.
    /// </summary>
    public const string Text =
        "pins (PI 'N' Stars) is a headless Linux build of N.I.N.A. that controls a real telescope: mount, camera, " +
        "focuser, filter wheel, guider, rotator, dome, switches. Tools act on physical hardware outdoors; confirm " +
        "with the user before moving the mount, switching power or starting a sequence, and never guess coordinates.\n" +
        "\n" +
        "Units and formats\n" +
        "- Coordinates are J2000. RA in hours (0 <= ra < 24) as number or string: 05h35m17.3s, 5:35:17.3, 5 35 17.3. " +
        "Dec in degrees (-90..90) as number or string: -05°23'28\", -5:23:28, -5 23 28. RA in degrees must be " +
        "divided by 15.\n" +
        "- Temperatures °C, exposures seconds, focuser positions steps, guiding RMS arcsec, HFR pixels.\n" +
        "\n" +
        "Jobs\n" +
        "Long operations (connect, slew, park, capture, cool, focus, filter change, guiding, switches, plate " +
        "solving, centering, rotator, flat panel, dome, starting the sequence) run as background jobs. The tool waits up to " +
        "wait_seconds (default 30, max 55) and returns { job: { id, state, outcome } }. If state is \"running\", poll " +
        "get_job (with wait_seconds to long-poll) or check get_status. A device busy with another job refuses new " +
        "jobs; cancel_job stops one job.\n" +
        "\n" +
        "Safety guard\n" +
        "While the advanced sequence runs, hardware and editing tools are refused so they cannot disturb it. " +
        "Pass force: true only when the user " +
        "explicitly wants that; load_sequence, clear_targets, reset_sequence and start_sequence need the sequence " +
        "stopped (stop_sequence). stop_all is the emergency stop: it stops the sequence, cancels all jobs, aborts " +
        "the exposure, stops slewing and the focuser. It is never refused, not even in read-only mode (cancel_job " +
        "neither). Use it when the user says stop or something looks wrong; for rain or the end of the night use " +
        "secure_observatory.\n" +
        "\n" +
        "Typical imaging session\n" +
        "1. get_status (what is connected, sequence state, running jobs) and get_system_health (with the client's " +
        "real UTC time if you can read it: a wrong clock on the Pi spoils solving and planning).\n" +
        "2. connect_device for camera, mount, focuser, filter_wheel, guider as needed.\n" +
        "3. cool_camera (e.g. -10 °C, poll until reached); unpark_mount.\n" +
        "4. Get coordinates from find_targets (offline catalog) and choose with plan_targets (transit, hours above " +
        "the altitude limit in the dark, moon). Either center_target (or slew_mount) + capture_image to frame " +
        "manually, or build the plan: clear_targets, add_target (name, ra, dec, exposures or a template from " +
        "list_target_templates); or load_sequence from list_saved_sequences.\n" +
        "5. run_autofocus and start_guiding (a target from add_target does centering, guiding and optional " +
        "autofocus itself).\n" +
        "6. start_sequence, then monitor with get_events (long-poll for what happens: unsafe, device dropped, save " +
        "failed, guiding alerts), get_status, get_sequence and get_recent_images (HFR rising → focus; star " +
        "count dropping → clouds).\n" +
        "7. End or bad weather: secure_observatory (stops everything, parks, closes dome and cover); " +
        "get_session_summary for the report.\n" +
        "\n" +
        "Diagnosing problems\n" +
        "- Guiding: get_guider_report (RMS, drift, polar alignment error, loop timing, alerts with fixes); " +
        "list_guide_incidents and get_guide_incident (flight recorder: what happened frame by frame and the " +
        "likely cause); get_guiding_coach_report.\n" +
        "- Failures (sequence aborted, slew, solve or autofocus failed, device dropped): read_log, warnings and " +
        "errors by default; widen the level or filter by text around the time of the failure.";

    /// <summary>Instructions for the server, in read-only or full-control mode.</summary>
    public static string Build(bool readOnly) => readOnly ? Text + ReadOnlyNote : Text;
}
