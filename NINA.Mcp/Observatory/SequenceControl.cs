/*
 * Records describing sequence state as a tree of nodes, plus saved-sequence file entries.
 */
namespace NINA.Mcp.Observatory;

public sealed record SequenceSnapshot(
    bool Initialized,
    bool Running,
    string? Name,
    IReadOnlyList<SequenceNode> Nodes);

/// <summary>
/// Children nest recursively, so the whole tree hangs from SequenceSnapshot.Nodes.
/// </summary>
public sealed record SequenceNode(
    string Path,
    string Name,
    string Type,
    string Status,
    IReadOnlyDictionary<string, object?> Details,
    IReadOnlyList<SequenceNode> Children);

public sealed record SavedSequenceInfo(
    string Name,
    string FileName,
    DateTimeOffset LastModified);
