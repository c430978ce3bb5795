/*
 * Builds a deep sky catalog query from the call's arguments, runs it directly without starting a
 * job, and returns the matches as JSON. ExecuteAsync normalizes the text inputs and picks a
 * default sort order. It rejects calls that have no name and no filter, and calls whose size
 * limits are inverted. It then passes a CatalogSearch to Observatory.FindTargetsAsync. A failed
 * search becomes an error result. Otherwise each object is projected with rounded coordinates,
 * sizes and formatted RA/Dec text, and the hint depends on whether anything matched.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NINA.Mcp.Jobs;
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools.Catalog
{
    /// <summary>
    /// Searches NINA's offline deep sky object catalog (the sky atlas database on the pins box). Agents find nebulae
    /// by name without guessing coordinates, and the results carry plan_targets-ready J2000 coordinates.
    /// </summary>
    internal sealed class FindTargetsTool : ObservatoryTool
    {
        /// <summary>
        /// These are the allowed values for order. When the caller gives none, ExecuteAsync picks
        /// name or magnitude instead.
        /// </summary>
        private static readonly IReadOnlyList<string> Orders = ["name", "magnitude", "size"];

        public FindTargetsTool(IPinsObservatory observatory) : base(observatory)
        { }

        public override string Name => "find_targets";
        public override string Title => "Find targets in the catalog";

        public override string Description =>
            "Searches NINA's offline deep sky catalog on the pins box (the sky atlas database: Messier, NGC, IC, Sharpless, " +
            "common names), so coordinates never have to be guessed, also without internet. Returns J2000 RA in hours and " +
            "Dec in degrees ready for plan_targets, add_target or center_target, plus type, constellation, magnitude, " +
            "surface brightness, size in arcmin and position angle. Search by name (\"M 42\", \"NGC 7000\", \"Orion Nebula\", " +
            "substring match; an exact designation or alias comes first, then names that start with it) or browse with filters: " +
            "types (GALXY galaxy, BRTNB bright nebula, PLNNB planetary, OPNCL open cluster, GLOCL globular, DRKNB dark nebula, " +
            "SNREM supernova remnant, CL+NB cluster with nebula, ASTER asterism), constellation (three-letter IAU code such as " +
            "ORI or CYG), max_magnitude and size limits; order by name, magnitude (brightest first) or size (largest first). " +
            "Side-effect free.";

        public override ToolAnnotations Annotations => ToolAnnotations.Query;

        protected override void DefineArguments(ToolSchema arguments)
        {
            arguments.String("name", "Designation or common name to search for (substring, case-insensitive), e.g. \"M 31\" or \"Veil\".", maxLength: 100);
            // The pattern allows letters, digits, plus, comma and space, so codes such as CL+NB
            // pass. The splitting happens later, in ExecuteAsync.
            arguments.String("types", "Comma-separated type codes, e.g. \"GALXY\" or \"BRTNB,SNREM\".", maxLength: 200, pattern: @"^[A-Za-z0-9+, ]+$");
            // Exactly three letters in either case are allowed; ExecuteAsync upper-cases the
            // value.
            arguments.String("constellation", "Three-letter IAU constellation code, e.g. \"ORI\".", maxLength: 3, pattern: @"^[A-Za-z]{3}$");
            arguments.Number("max_magnitude", "Only objects at least this bright (visual magnitude, e.g. 10).", minimum: -30, maximum: 30);
            arguments.Number("min_size_arcmin", "Only objects at least this large (major axis, arcmin).", minimum: 0, maximum: 10000);
            arguments.Number("max_size_arcmin", "Only objects at most this large (major axis, arcmin).", minimum: 0, maximum: 10000);
            arguments.Enum("order", "Sort order: name (default with a name), magnitude (brightest first, default otherwise) or size (largest first).", Orders);
            arguments.Integer("limit", "Maximum number of results (1-50). Default 10.", 1, 50, defaultValue: 10);
        }

        protected override async Task<ToolCallResult> ExecuteAsync(ToolArguments arguments, ToolContext context, CancellationToken cancellationToken)
        {
            // A name of only spaces trims to empty, and the checks below treat empty the same as
            // no name.
            string? name = arguments.GetString("name")?.Trim();
            // The list is split, trimmed, upper-cased and de-duplicated. For example, "brtnb,
            // SNREM,,BRTNB" becomes [BRTNB, SNREM]. An omitted argument gives an empty list, never
            // null.
            List<string> types = (arguments.GetString("types") ?? string.Empty)
                .Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries)
                .Select(type => type.ToUpperInvariant()).Distinct().ToList();
            string? constellation = arguments.GetString("constellation")?.Trim().ToUpperInvariant();
            double? maxMagnitude = arguments.GetDouble("max_magnitude");
            double? minSize = arguments.GetDouble("min_size_arcmin");
            double? maxSize = arguments.GetDouble("max_size_arcmin");
            // An explicit order is normalized. Without one, a name search sorts by name and a
            // filter-only search sorts by magnitude.
            string order = arguments.GetString("order") is { } text
                ? ArgumentSpec.NormalizeEnumValue(text)
                : string.IsNullOrEmpty(name) ? "magnitude" : "name";
            // An empty types list counts as no filter, so passing types "," alone still fails this
            // check.
            if (string.IsNullOrEmpty(name) && types.Count == 0 && constellation is null && maxMagnitude is null && minSize is null && maxSize is null)
            {
                throw new ToolArgumentException("Give a name or at least one filter (types, constellation, max_magnitude, min_size_arcmin, max_size_arcmin).");
            }

            // Equal limits pass, for example 10 and 10; only a minimum above the maximum is
            // rejected.
            if (minSize is not null && maxSize is not null && minSize > maxSize)
            {
                throw new ToolArgumentException("Argument 'min_size_arcmin' must not be larger than 'max_size_arcmin'.");
            }

            CatalogSearch search = new(
                string.IsNullOrEmpty(name) ? null : name,
                types,
                constellation,
                maxMagnitude,
                minSize,
                maxSize,
                order,
                arguments.GetInt("limit") ?? 10);
            CatalogSearchResult result = await Observatory.FindTargetsAsync(search, cancellationToken).ConfigureAwait(false);
            if (!result.Success)
            {
                return ToolCallResult.Error(result.Message);
            }

            // Each anonymous instance is cast to object so the projection can be stored as a
            // List<object> for the JSON result.
            List<object> objects = result.Objects.Select(item => (object)new
            {
                name = item.Name,
                aliases = item.Aliases,
                type = item.Type,
                constellation = item.Constellation,
                raHours = System.Math.Round(item.RaHours, 5),
                decDegrees = System.Math.Round(item.DecDegrees, 4),
                raText = CoordinateParser.FormatRightAscension(item.RaHours),
                decText = CoordinateParser.FormatDeclination(item.DecDegrees),
                magnitude = item.Magnitude,
                surfaceBrightness = item.SurfaceBrightness,
                sizeArcmin = item.SizeArcmin is { } size ? System.Math.Round(size, 1) : (double?)null,
                sizeMinArcmin = item.SizeMinArcmin is { } sizeMin ? System.Math.Round(sizeMin, 1) : (double?)null,
                positionAngleDegrees = item.PositionAngleDegrees,
            }).ToList();
            return ToolCallResult.Json(new
            {
                count = objects.Count,
                objects,
                hint = objects.Count == 0
                    ? "Nothing found. Try a shorter name (\"M 42\" rather than \"Messier 42\"), fewer filters, or another type code."
                    : "Use raHours/decDegrees (J2000) with plan_targets to check visibility tonight.",
            });
        }
    }
}
