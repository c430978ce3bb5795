namespace NINA.Mcp.Observatory;

/// <summary>
/// Parsed inputs to a deep-sky catalog search. Every filter is optional; with
/// only <see cref="Limit"/> set, the search lists the top-ranked objects regardless of type.
/// </summary>
/// <param name="Name">Catalog designation to look up (e.g. <c>M 31</c>, <c>NGC7000</c>) —
/// case-insensitive, matched exactly against primary names and aliases. When set, the
/// other filters are ignored.</param>
/// <param name="Types">Object-type codes (<c>Gx</c>, <c>Gc</c>, <c>Nb</c>, <c>Pn</c>, <c>OC</c>,
/// <c>C+N</c> …) — the object's type must be one of these, or match a parent class.</param>
/// <param name="Constellation">Three-letter IAU constellation abbreviation (e.g. <c>Ori</c>).</param>
/// <param name="MaxMagnitude">Keep objects at or brighter than this magnitude (objects with no
/// known magnitude are dropped under this filter).</param>
/// <param name="MinSizeArcmin">Keep objects at least this large, in arcminutes.</param>
/// <param name="MaxSizeArcmin">Keep objects no larger than this, in arcminutes.</param>
/// <param name="Order">Rank the results by <c>magnitude</c> (brightest first — the
/// default) or apparent <c>size</c> (largest first, objects with no known size ranked last).
/// Ignored for a name lookup.</param>
/// <param name="Limit">Maximum number of objects to return (1–200).</param>
public sealed record CatalogSearch(
    string? Name,
    IReadOnlyList<string>? Types,
    string? Constellation,
    double? MaxMagnitude,
    double? MinSizeArcmin,
    double? MaxSizeArcmin,
    string Order,
    int Limit);

/// <summary>
/// The outcome of <see cref="IPinsObservatory.FindTargetsAsync"/>. <c>success</c>, when false, means a
/// deep-sky database couldn't be loaded (bundled resource missing) or the search was malformed;
/// otherwise <see cref="Objects"/> holds the matches (empty when nothing matched — a valid
/// answer, not an error) and is ordered per <c>order</c>.
/// </summary>
public sealed record CatalogSearchResult(
    bool Success,
    string Message,
    IReadOnlyList<CatalogObject> Objects);

/// <summary>
/// One deep-sky catalog object as returned by <c>find_targets</c>: a primary <see cref="Name"/>
/// plus the names other catalogues use for the same object in <see cref="Aliases"/> (e.g. <c>M 31</c> for the Andromeda galaxy) so a lookup by any name finds
/// it, its type code <see cref="Type"/> (e.g. <c>Gx</c>), its <see cref="Constellation"/>, and its
/// position (RA in <b>hours</b> <c>[0, 24)</c>, Dec in degrees <c>[-90, 90]</c>).
/// <see cref="Magnitude"/>, <see cref="SurfaceBrightness"/> and the apparent
/// <see cref="SizeArcmin"/>/<see cref="SizeMinArcmin"/> are <c>null</c> when the catalogue
/// doesn't record them; <see cref="PositionAngleDegrees"/> measures the major axis from north,
/// eastward.
/// </summary>
public sealed record CatalogObject(
    string Name,
    IReadOnlyList<string> Aliases,
    string Type,
    string Constellation,
    double RaHours,
    double DecDegrees,
    double? Magnitude,
    double? SurfaceBrightness,
    double? SizeArcmin,
    double? SizeMinArcmin,
    double? PositionAngleDegrees);
