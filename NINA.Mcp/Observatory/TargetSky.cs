namespace NINA.Mcp.Observatory;

/// <summary>
/// A target's sky position and visibility across the whole night, keyed by the same
/// index as <see cref="NightSky.Times"/>.
/// </summary>
/// <param name="Name">Target name carried through unchanged from the request.</param>
/// <param name="RaHours">Requested right ascension, hours 0..24.</param>
/// <param name="DecDegrees">Requested declination, degrees -90..90.</param>
/// <param name="AltitudeNow">Target altitude above the horizon now, degrees.</param>
/// <param name="AzimuthNow">Target azimuth now, degrees 0..360, measured from north toward east.</param>
/// <param name="Altitude">
/// Target altitude at each sample time, degrees above the horizon.
/// Length == <see cref="NightSky.Times"/>.Count.
/// </param>
/// <param name="Azimuth">
/// Target azimuth at each sample time, degrees 0..360, measured from north toward east.
/// Length == <see cref="NightSky.Times"/>.Count.
/// </param>
/// <param name="HorizonAltitude">
/// Custom horizon altitude (degrees) at the target azimuth, one entry per sample
/// time. An element is <c>null</c> when no value is available.
/// </param>
/// <param name="MoonSeparation">
/// Angular separation between the target and the Moon at each sample time, degrees.
/// </param>
public sealed record TargetSky(
    string Name,
    double RaHours,
    double DecDegrees,
    double AltitudeNow,
    double AzimuthNow,
    IReadOnlyList<double> Altitude,
    IReadOnlyList<double> Azimuth,
    IReadOnlyList<double?> HorizonAltitude,
    IReadOnlyList<double> MoonSeparation);
