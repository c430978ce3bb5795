namespace NINA.Mcp.Observatory;

/// <summary>
/// A sky target by name, right ascension in hours, and declination in degrees.
/// </summary>
public sealed record SkyTargetRequest(
    string Name,
    double RaHours,
    double DecDegrees);
