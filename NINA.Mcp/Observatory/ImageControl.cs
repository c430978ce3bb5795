/*
 * Records for a camera capture request and its outcome, whose Image may be null.
 */
namespace NINA.Mcp.Observatory;

/// <summary>
/// Only exposure seconds is required; Save defaults to false.
/// </summary>
public sealed record CaptureRequest(
    double ExposureSeconds,
    string? Filter = null,
    int? Gain = null,
    int? Offset = null,
    int? Binning = null,
    bool Save = false);

public sealed record CaptureResult(
    bool Success,
    string Message,
    ImageRecord? Image);
