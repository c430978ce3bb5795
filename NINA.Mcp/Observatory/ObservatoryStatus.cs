/*
 * Snapshot at Time of every reported device's kind, connection and properties, plus whether a
 * sequence runs and which items are active.
 */
namespace NINA.Mcp.Observatory;

public sealed record ObservatoryStatus(
    IReadOnlyList<DeviceStatus> Devices,
    bool SequenceRunning,
    IReadOnlyList<string> RunningSequenceItems,
    DateTimeOffset Time);

/// <summary>
/// Property values are object? so each device can report values of differing types, including null.
/// </summary>
public sealed record DeviceStatus(
    DeviceKind Kind,
    bool Connected,
    string Name,
    IReadOnlyDictionary<string, object?> Properties);
