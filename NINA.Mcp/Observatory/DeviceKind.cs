namespace NINA.Mcp.Observatory;

/// <summary>The equipment domains pins can connect and disconnect.</summary>
public enum DeviceKind
{
    /// <summary>
    /// One entry per equipment domain that pins can connect or disconnect.
    /// </summary>
    Camera,
    Mount,
    Focuser,
    FilterWheel,
    Guider,
    Rotator,
    FlatDevice,
    Dome,
    Switch,
    Weather,
    SafetyMonitor,
}
