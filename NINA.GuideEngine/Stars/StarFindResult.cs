/*
 * Star-finding outcomes; Ok is zero and so the default value.
 */
namespace NINA.GuideEngine.Stars;

public enum StarFindResult {
    Ok,
    Saturated,
    LowSnr,
    LowMass,
    LowHfd,
    HighHfd,
    TooNearEdge,
    MassChange,
    Error,
}
