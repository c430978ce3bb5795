using System;
using System.Collections.Generic;

namespace NINA.Mcp.Observatory;

/// <summary>
/// Request for a night-sky schedule: the local night, the sample spacing, and
/// the targets to compute.
/// </summary>
public sealed record NightSkyRequest(
    DateOnly? Night,
    TimeSpan Step,
    IReadOnlyList<SkyTargetRequest> Targets);
