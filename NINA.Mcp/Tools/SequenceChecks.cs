namespace NINA.Mcp.Tools;

using NINA.Mcp.Observatory;

/// <summary>
/// Things a tool result can say about the loaded sequence, derived from its snapshot rather than from
/// anything the tools remember. The snapshot is re-read on every call, so once an agent adds a target or
/// a trigger the finding goes away without the tools tracking any of it.
/// </summary>
internal static class SequenceChecks
{
    public const int Depth = 10;

    private const string MeridianFlipTrigger = "MeridianFlipTrigger";

    /// <summary>
    /// Targets of the main sequence that no meridian flip trigger covers. A trigger counts when it is an
    /// ancestor of the target, the way N.I.N.A. scopes a trigger to the instructions inside its container, so
    /// one in the main container covers every target and one under a single target covers just that one. The
    /// roots are walked unconditionally, which keeps a container root instruction's own targetName in scope.
    /// </summary>
    public static IReadOnlyList<string> TargetsWithoutMeridianFlip(SequenceSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        List<string> targets = new List<string>();
        foreach (SequenceNode root in snapshot.Nodes)
        {
            // Each root starts uncovered. Coverage only flows from a node to its descendants, so a
            // trigger on one sibling never covers another.
            Visit(root, covered: false, targets);
        }

        return targets;
    }

    /// <summary>The note a tool result can carry, or null when every target has a trigger above it.</summary>
    public static string? MeridianFlipNote(SequenceSnapshot snapshot)
    {
        IReadOnlyList<string> targets = TargetsWithoutMeridianFlip(snapshot);
        // An empty list gives null rather than an empty sentence, so callers can leave the note
        // out entirely.
        if (targets.Count == 0)
        {
            return null;
        }
        return "No meridian flip trigger covers " + string.Join(", ", targets) +
            ". On a German equatorial mount that crosses the meridian during the target, add one (add_target adds " +
            "it unless meridian_flip was false or no mount was connected when the target was added); fork and " +
            "alt-az mounts do not need it.";
    }

    private static void Visit(SequenceNode node, bool covered, List<string> targets)
    {
        // A node's own trigger covers its own targetName as well as everything below it.
        covered = covered || SequenceChecks.HasMeridianFlipTrigger(node);

        if (!covered && node.Details.TryGetValue("targetName", out object? name))
        {
            string? target = name as string;
            // A targetName that is not a string, or is empty, falls back to the node name. Two
            // uncovered nodes with the same name are both listed.
            targets.Add(target is { Length: > 0 } ? target : node.Name);
        }

        foreach (SequenceNode child in node.Children)
        {
            SequenceChecks.Visit(child, covered, targets);
        }
    }

    /// <summary>
    /// A triggers entry that is not an enumerable of dictionaries, or a type that is not exactly
    /// this string, counts as no trigger. The target is then reported as uncovered.
    /// </summary>
    private static bool HasMeridianFlipTrigger(SequenceNode node) =>
        node.Details.TryGetValue("triggers", out object? triggers) &&
        triggers is IEnumerable<object> list &&
        list.OfType<IReadOnlyDictionary<string, object>>().Any(trigger =>
            trigger.TryGetValue("type", out object? type) && type as string == SequenceChecks.MeridianFlipTrigger);
}
