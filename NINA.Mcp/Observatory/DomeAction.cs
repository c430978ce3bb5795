namespace NINA.Mcp.Observatory;

/// <summary>A dome command, named for what the client asked NINA to do.</summary>
public enum DomeAction
{
    /// <summary>Opens the roof. The most safety-relevant command; it always requires confirmation.</summary>
    OpenShutter,

    /// <summary>Closes the roof; the device closes the shutter before parking.</summary>
    CloseShutter,

    /// <summary>Parks the dome at its park position.</summary>
    Park,

    /// <summary>Seeks the dome's home position.</summary>
    FindHome,

    /// <summary>Rotates the dome to an azimuth. Requires <c>azimuthDegrees</c>.</summary>
    SlewToAzimuth,

    /// <summary>Rotates the dome to match the mount's azimuth.</summary>
    SyncToMount,

    /// <summary>Slaves the dome to follow mount azimuth (NINA StartSyncRoutine).</summary>
    StartFollowing,

    /// <summary>Stops dome azimuth following.</summary>
    StopFollowing,
}
