using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools;

/// <summary>
/// Ranks catalogue matches so an exact name or alias is never buried under prefix matches.
/// </summary>
public static class CatalogRanking
{
    /// <summary>
    /// How many matches are fetched when a name is searched. A name is never expected
    /// to match hundreds of objects, and the limit exists only to bound the result.
    /// </summary>
    public const int NameSearchFetchLimit = 200;

    /// <summary>
    /// Orders matches for <paramref name="name"/>: exact name or alias first, then a match at the
    /// start of the name or an alias, then a match anywhere, in the original order within each tier.
    /// A blank name leaves the original ordering untouched.
    /// </summary>
    public static IReadOnlyList<CatalogObject> Rank(IEnumerable<CatalogObject> objects, string? name)
    {
        ArgumentNullException.ThrowIfNull(objects);
        // A null or whitespace-only name normalises to empty and keeps the original order.
        var query = Normalize(name);
        if (query.Length == 0)
        {
            return objects.ToList();
        }

        return objects
            .Select((item, index) => (item, index, tier: Tier(item, query)))
            .OrderBy(entry => entry.tier)
            .ThenBy(entry => entry.index)
            .Select(entry => entry.item)
            .ToList();
    }

    /// <summary>0 exact name or alias, 1 prefix of the name or an alias, 2 match anywhere.</summary>
    private static int Tier(CatalogObject item, string query)
    {
        // Name and aliases are normalised like the query, so an alias "M 31" matches "m31"
        // exactly.
        var candidates = new[] { item.Name }.Concat(item.Aliases).Select(Normalize).ToList();
        if (candidates.Any(candidate => candidate == query))
        {
            return 0;
        }

        if (candidates.Any(candidate => candidate.StartsWith(query, StringComparison.Ordinal)))
        {
            return 1;
        }

        return 2;
    }

    /// <summary>Removes all whitespace and folds case, so "ngc 253" equals "NGC253".</summary>
    private static string Normalize(string? text) =>
        string.Concat((text ?? string.Empty).Where(character => !char.IsWhiteSpace(character))).ToUpperInvariant();
}
