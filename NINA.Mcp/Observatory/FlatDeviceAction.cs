namespace NINA.Mcp.Observatory;

/// <summary>A flat panel request.</summary>
public enum FlatDeviceAction
{
    /// <summary>
    /// Only SetBrightness takes the brightness argument; the other actions need none.
    /// </summary>
    OpenCover,

    CloseCover,

    LightOn,

    LightOff,

    /// <summary>Sets panel brightness. Requires <c>brightness</c>.</summary>
    SetBrightness,
}
