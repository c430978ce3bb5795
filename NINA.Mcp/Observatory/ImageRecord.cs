/*
 * Immutable metadata for one captured image: time, type, filter, exposure, star and focus
 * statistics, camera temperature, guiding error, target and file path, each nullable where a value
 * can be absent.
 */
namespace NINA.Mcp.Observatory;

/// <summary>
/// FwhmPixels, Eccentricity and FocuserPosition default to null, so a constructor call may pass
/// only the first fourteen values.
/// </summary>
public sealed record ImageRecord(
    int Id,
    DateTimeOffset? Time,
    string? ImageType,
    string? Filter,
    double? ExposureSeconds,
    double? Hfr,
    int? Stars,
    double? Mean,
    double? Median,
    double? StandardDeviation,
    double? CameraTemperature,
    double? GuidingRmsArcsec,
    string? TargetName,
    string? FilePath,
    double? FwhmPixels = null,
    double? Eccentricity = null,
    int? FocuserPosition = null);
