/*
 * Immutable records describing a requested imaging target with its list of exposure plan items,
 * and the result of a plate solve wrapping a solution with a success flag and message.
 */
using System.Collections.Generic;

namespace NINA.Mcp.Observatory;

/// <summary>
/// Only name and coordinates are required; slewing, guiding and meridian flip default on, autofocus
/// off.
/// </summary>
public sealed record TargetRequest(
    string Name,
    double RaHours,
    double DecDegrees,
    double? RotationDegrees = null,
    string? TemplateName = null,
    IReadOnlyList<ExposurePlanItem>? Exposures = null,
    bool SlewAndCenter = true,
    bool StartGuiding = true,
    bool AutofocusAtStart = false,
    int DitherEvery = 0,
    bool MeridianFlip = true);

public sealed record ExposurePlanItem(double ExposureSeconds, int Count, string? Filter = null, int? Gain = null, int? Offset = null, int? Binning = null);

/// <summary>
/// Solution is declared non-nullable even when Success is false.
/// </summary>
public sealed record PlateSolveOutcome(bool Success, string Message, PlateSolution Solution);

/// <summary>
/// Error, sync and attempt fields are nullable and may be absent, while position, angle, scale and
/// flip always hold values.
/// </summary>
public sealed record PlateSolution(
    double RaHours,
    double DecDegrees,
    double PositionAngleDegrees,
    double PixelScaleArcsecPerPixel,
    bool Flipped,
    double? ErrorArcmin,
    double? RaErrorArcsec,
    double? DecErrorArcsec,
    bool? Synced,
    int? Attempts);
