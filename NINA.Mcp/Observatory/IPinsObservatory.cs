namespace NINA.Mcp.Observatory;

/// <summary>
/// Everything the MCP server can do to the observatory. pins implements this interface on its own
/// side, where the equipment can actually be reached; this session-free core only names the
/// operations, so the tool mapping, schemas, parsing, and formatting are unit-testable without NINA.
/// </summary>
public interface IPinsObservatory
{
    /// <summary>Connections, mount, camera, filter wheel, focuser, weather, safety, sequence flags, journal, target.</summary>
    ObservatoryStatus GetStatus();

    /// <summary>Most recent images NINA saved, newest first.</summary>
    IReadOnlyList<ImageRecord> GetRecentImages(int count);

    // Devices ---------------------------------------------------------------------

    /// <summary>
    /// Connects a device on the pins host. <c>get_status</c> reports connection state and rig
    /// details. <see cref="DeviceKind.Switch"/> connects NINA's powerbox/auxiliary switches.
    /// </summary>
    Task<OperationResult> ConnectAsync(DeviceKind kind, CancellationToken cancellationToken);

    /// <summary>Disconnects a device. Never called while it is busy; that outcome is reported.</summary>
    Task<OperationResult> DisconnectAsync(DeviceKind kind, CancellationToken cancellationToken);

    // Equipment control -------------------------------------------------------------

    /// <summary>Slews to J2000 coordinates. The client's approval is the safety gate.</summary>
    Task<OperationResult> SlewAsync(double raHours, double decDegrees, CancellationToken cancellationToken);

    /// <summary>Parks the mount. Never touches the dome.</summary>
    Task<OperationResult> ParkAsync(CancellationToken cancellationToken);

    /// <summary>Lets the mount track again after a park, as NINA offers when a stopped sequence leaves the scope parked.</summary>
    Task<OperationResult> UnparkAsync(CancellationToken cancellationToken);

    /// <summary>Seeks the mount's home position, as NINA's meridian-flip finish step does, then resumes tracking.</summary>
    Task<OperationResult> FindHomeAsync(CancellationToken cancellationToken);

    /// <summary>Turns mount tracking on or off.</summary>
    Task<OperationResult> SetTrackingAsync(bool enabled, CancellationToken cancellationToken);

    /// <summary>Aborts a slew; a no-op when none is running.</summary>
    void StopSlew();

    // Camera ------------------------------------------------------------------------

    /// <summary>Captures one image with the connected instance's settings. Dark exposures need the cover shut.</summary>
    Task<CaptureResult> CaptureAsync(CaptureRequest request, CancellationToken cancellationToken);

    /// <summary>Aborts a running exposure; a no-op when none is running.</summary>
    void AbortExposure();

    /// <summary>
    /// Starts cooling without waiting for the setpoint — a CMOS chill-down takes minutes — and with
    /// "maintain temperature" on, so NINA holds this setpoint afterwards.
    /// </summary>
    Task<OperationResult> CoolCameraAsync(double targetCelsius, TimeSpan duration, CancellationToken cancellationToken);

    /// <summary>Warms the camera to ambient, slowly; the safe end of a cooling session.</summary>
    Task<OperationResult> WarmCameraAsync(TimeSpan duration, CancellationToken cancellationToken);

    // Focuser -----------------------------------------------------------------------

    /// <summary>Moves the focuser to an absolute position, clamped to its travel by NINA.</summary>
    Task<OperationResult> MoveFocuserAsync(int position, CancellationToken cancellationToken);

    /// <summary>Runs NINA's autofocus using the selected algorithm, star detector, and settings.</summary>
    Task<AutofocusResult> RunAutofocusAsync(CancellationToken cancellationToken);

    /// <summary>Halts a running autofocus; a no-op when none is running.</summary>
    void StopFocuser();

    // Filter wheel ------------------------------------------------------------------

    /// <summary>Selects a filter slot by name (preferred) or zero-based position.</summary>
    Task<OperationResult> ChangeFilterAsync(string? name, int? position, CancellationToken cancellationToken);

    // Guiding -----------------------------------------------------------------------

    /// <summary>Starts guiding and blocks until settled, so dithers never race NINA's own settle.</summary>
    Task<OperationResult> StartGuidingAsync(bool forceCalibration, CancellationToken cancellationToken);

    /// <summary>Ends guiding and turns the guider's camera off.</summary>
    Task<OperationResult> StopGuidingAsync(CancellationToken cancellationToken);

    // Auxiliary switches / powerbox ---------------------------------------------------

    /// <summary>Writes one NINA switch: a boolean target needs 0 (off) or 1 (on), a number any finite value.</summary>
    Task<OperationResult> SetSwitchAsync(SwitchTarget target, double value, CancellationToken cancellationToken);

    // Sequencer -----------------------------------------------------------------------

    /// <summary>Flattens the sequence tree one level at a time; the root item cannot be removed.</summary>
    SequenceSnapshot GetSequence(int maxDepth);

    /// <summary>Saved sequences only, never saved templates.</summary>
    IReadOnlyList<SavedSequenceInfo> ListSavedSequences();

    /// <summary>Templates name <c>load_sequence</c> replaces; loading one is refused.</summary>
    IReadOnlyList<string> ListTargetTemplates();

    /// <summary>Swaps NINA's sequence for a saved one, after validating it against the connected rig.</summary>
    Task<OperationResult> LoadSequenceAsync(string name, CancellationToken cancellationToken);

    /// <summary>Appends a new target to the loaded sequence, after the last target and container.</summary>
    Task<OperationResult> AddTargetAsync(TargetRequest request, CancellationToken cancellationToken);

    /// <summary>Removes every target, including those nested in containers or loop blocks.</summary>
    Task<OperationResult> ClearTargetsAsync(CancellationToken cancellationToken);

    /// <summary>Saves the loaded sequence under the sequence directory and makes it the loaded one.</summary>
    Task<OperationResult> SaveSequenceAsync(string name, bool overwrite, CancellationToken cancellationToken);

    /// <summary>Runs the loaded sequence under NINA's own monitoring; the result carries the session id.</summary>
    Task<OperationResult> StartSequenceAsync(bool skipValidation, int stopCountAtRequest, CancellationToken cancellationToken);

    /// <summary>NINA's current graceful-stop counter.</summary>
    int GetSequenceStopCount();

    /// <summary>
    /// Stops the sequence gracefully: NINA finishes the task it is on first — finishing an
    /// exposure rather than abandoning it — and runs its cleanup.
    /// </summary>
    OperationResult StopSequence();

    /// <summary>Authoritative stop state: the sequencer container's status, not the window's flag.</summary>
    bool IsSequenceRunning();

    /// <summary>Resets the whole tree to Created and clears every progress count.</summary>
    OperationResult ResetSequence();

    // Solving and astrometry ----------------------------------------------------------

    /// <summary>Plate solves the latest image and optionally syncs scope and camera coordinates to it.</summary>
    Task<PlateSolveOutcome> PlateSolveAsync(bool sync, CancellationToken cancellationToken);

    /// <summary>
    /// Solves, slews toward the target, and repeats until the mount reports inside the tolerance
    /// (<see cref="PlateSolveOutcome.Converged"/>) or the iteration cap runs out.
    /// </summary>
    Task<PlateSolveOutcome> CenterAsync(double raHours, double decDegrees, CancellationToken cancellationToken);

    // Guiding analysis ------------------------------------------------------------------

    /// <summary>Live RMS, current steps, dither settling, and alerts since the last guiding start.</summary>
    GuiderReport GetGuiderReport(int maxSteps, int maxAlerts);

    /// <summary>
    /// Guider verdict, captured history, whole-session RMS, issues, and recommendations.
    /// <paramref name="includeSamples"/> returns raw RA/Dec error samples (large, opt-in).
    /// </summary>
    GuiderData GetCoachReport(int maxHistory, bool includeSamples);

    /// <summary>Persisted incidents from this session and previous runs, newest 500 per run.</summary>
    GuiderData GetGuideIncidents(int maxCount);

    /// <summary>Steps, sky and mount state around one incident, plus up to three reconstructed frames.</summary>
    GuiderData GetGuideIncident(string id, int maxFrames);

    // Logs ------------------------------------------------------------------------------

    /// <summary>Where filtered NINA logs are read from: NINA's live file or a preserved run's copy.</summary>
    LogSource GetLogSource(bool previousRun);

    // Night sky ---------------------------------------------------------------------------

    /// <summary>
    /// Today's imaging window at the rig's site: the true astronomical twilight span, Sun and Moon
    /// altitude curves, Moon phase and illumination, and one target's profile when RA/Dec is given.
    /// </summary>
    NightSky GetNightSky(NightSkyRequest request);

    // More equipment --------------------------------------------------------------------

    /// <summary>Rotates the field to a sky angle; mechanical rotators an optional degrees-per-second rate.</summary>
    Task<OperationResult> MoveRotatorAsync(double degrees, bool mechanical, CancellationToken cancellationToken);

    /// <summary>Controls the connected flat panel cover and light.</summary>
    Task<OperationResult> ControlFlatDeviceAsync(FlatDeviceAction action, int? brightness, CancellationToken cancellationToken);

    /// <summary>Handles the connected dome; roof and slew actions need client confirmation.</summary>
    Task<OperationResult> ControlDomeAsync(DomeAction action, double? azimuthDegrees, CancellationToken cancellationToken);

    // Target discovery ---------------------------------------------------------------------

    /// <summary>
    /// Searches NINA's own catalogues by name, type, object class, magnitude, size, angular
    /// separation, or position — without reversing alt-az to equatorial by hand.
    /// </summary>
    Task<CatalogSearchResult> FindTargetsAsync(CatalogSearch search, CancellationToken cancellationToken);

    // System health -------------------------------------------------------------------------

    /// <summary>Host resources, storage, and pins' recent faults — what an overnight run needs besides the rig itself.</summary>
    Task<SystemHealth> GetSystemHealthAsync(CancellationToken cancellationToken);
}
