/*
 * Maps each device kind to the snake_case name tools accept, and back. ToName looks the name up in
 * the Names table, and TryParse matches input text against those names after both pass through
 * ArgumentSpec.NormalizeEnumValue. Read wraps TryParse so that a bad argument becomes a
 * ToolArgumentException listing every name in All.
 */
using NINA.Mcp.Observatory;

namespace NINA.Mcp.Tools;

/// <summary>
/// Conversion between the device names tools accept and the DeviceKind values,
/// shared by every tool that takes a device name.
/// </summary>
public static class DeviceKinds
{
    /// <summary>
    /// Every DeviceKind needs an entry here: All calls ToName for each enum value, so a missing
    /// entry throws while the class initializes.
    /// </summary>
    private static readonly IReadOnlyDictionary<DeviceKind, string> Names =
        new Dictionary<DeviceKind, string>
        {
            [DeviceKind.Camera] = "camera",
            [DeviceKind.Mount] = "mount",
            [DeviceKind.Focuser] = "focuser",
            [DeviceKind.FilterWheel] = "filter_wheel",
            [DeviceKind.Guider] = "guider",
            [DeviceKind.Rotator] = "rotator",
            [DeviceKind.FlatDevice] = "flat_device",
            [DeviceKind.Dome] = "dome",
            [DeviceKind.Switch] = "switch",
            [DeviceKind.Weather] = "weather",
            [DeviceKind.SafetyMonitor] = "safety_monitor",
        };

    /// <summary>Device names accepted by this server, in the order of DeviceKind.</summary>
    public static IReadOnlyList<string> All { get; } =
        Enum.GetValues<DeviceKind>().Select(ToName).ToList();

    public static string ToName(DeviceKind kind)
    {
        if (!Names.TryGetValue(kind, out var name))
        {
            throw new ArgumentOutOfRangeException(nameof(kind), kind, "Unknown device kind.");
        }

        return name;
    }

    public static bool TryParse(string? text, out DeviceKind kind)
    {
        // Camera only fills the out parameter; when the method returns false, callers must go by
        // the return value, not by kind.
        kind = DeviceKind.Camera;

        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        var normalized = ArgumentSpec.NormalizeEnumValue(text);

        foreach (var (candidate, name) in Names)
        {
            // Each table name is normalized the same way as the input, so a match does not depend
            // on how the table spells it.
            if (ArgumentSpec.NormalizeEnumValue(name) == normalized)
            {
                kind = candidate;
                return true;
            }
        }

        return false;
    }

    public static DeviceKind Read(ToolArguments arguments, string name)
    {
        var text = arguments.GetString(name, required: true)!;

        if (!TryParse(text, out var kind))
        {
            throw new ToolArgumentException(
                $"Argument '{name}' must be one of: {string.Join(", ", All)} (got \"{text}\").");
        }

        return kind;
    }
}
