/*
 * Bit-flag penalties, one bit each, so several combine with bitwise OR.
 */
using System;

namespace NINA.GuideEngine.Stars;

[Flags]
public enum AutoFindPenalty {
    None = 0,
    LowHfd = 1 << 0,
    Crowded = 1 << 1,
    NearEdge = 1 << 2,
}
