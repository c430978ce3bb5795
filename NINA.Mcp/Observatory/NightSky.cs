namespace NINA.Mcp.Observatory;

/// <summary>
/// The observing site used for a night-sky computation, echoing the effective
/// coordinates the sampler resolved.
/// </summary>
/// <param name="LatitudeDegrees">Site latitude in degrees, positive north, -90..90.</param>
/// <param name="LongitudeDegrees">Site longitude in degrees, positive east, -180..180.</param>
/// <param name="ElevationMeters">Site elevation above sea level in meters.</param>
/// <param name="CustomHorizon">
/// <c>true</c> when a custom horizon was active for the computation and its
/// per-target <c>HorizonAltitude</c> values are present; <c>false</c> otherwise.
/// </param>
public sealed record ObservingSite(
    double LatitudeDegrees,
    double LongitudeDegrees,
    double ElevationMeters,
    bool CustomHorizon);

/// <summary>
/// Result of computing sky geometry over a night for one or more targets.
/// Altitude and azimuth are degrees: altitude above the horizon -90..90, azimuth
/// 0..360 measured from north toward east.
/// </summary>
/// <param name="Success">
/// <c>true</c> when the geometry was computed; <c>false</c> when the computation
/// failed — in that case all timing/sample content is empty/null and
/// <see cref="Message"/> carries the failure reason verbatim.
/// </param>
/// <param name="Message">
/// Informational or failure message; on failure this is the tool-error message
/// and is returned verbatim to the LLM.
/// </param>
/// <param name="Site">The observing site used for the computation.</param>
/// <param name="Now">Sampler's current time.</param>
/// <param name="Times">
/// Sample times covering the queried window.
/// </param>
/// <param name="SunAltitude">
/// Sun altitude in degrees at each sample time. Length equals <see cref="Times"/>.Count.
/// </param>
/// <param name="MoonAltitude">
/// Moon altitude in degrees at each sample time. Length equals <see cref="Times"/>.Count.
/// </param>
/// <param name="MoonIllumination">
/// Moon illumination as a fraction in 0..1 (0 = new, 1 = full). <c>null</c> only if the
/// value could not be computed for this call.
/// </param>
/// <param name="MoonPhase">
/// Moon phase name (e.g. <c>"Waxing Gibbous"</c>), or <c>null</c> if the phase could not
/// be determined for this call.
/// </param>
/// <param name="Targets">
/// One entry per request target in request order, each index-aligned with
/// <see cref="Times"/>.
/// </param>
/// <param name="Notes">
/// Notes supplied by the tool layer, or <c>null</c> when none applies.
/// </param>
public sealed record NightSky(
    bool Success,
    string Message,
    ObservingSite? Site,
    DateTimeOffset Now,
    IReadOnlyList<DateTimeOffset> Times,
    IReadOnlyList<double> SunAltitude,
    IReadOnlyList<double> MoonAltitude,
    double? MoonIllumination,
    string? MoonPhase,
    IReadOnlyList<TargetSky> Targets,
    IReadOnlyList<string>? Notes = null) {
    /// <summary>
    /// Builds a failure result: <see cref="Success"/> false, every timing/sample
    /// collection empty, nullable scalars <c>null</c>, and <see cref="Message"/> set to
    /// the given failure reason, verbatim.
    /// </summary>
    public static NightSky Fail(string message, DateTimeOffset now) => new(
        Success: false,
        Message: message,
        Site: null,
        Now: now,
        Times: [],
        SunAltitude: [],
        MoonAltitude: [],
        MoonIllumination: null,
        MoonPhase: null,
        Targets: []);
}
