/*
 * Holds a list of (Ms, Npix) corrections and three boolean flags as one immutable value.
 */
using System.Collections.Generic;

namespace NINA.GuideEngine.Algorithms;

public sealed record BacklashEvent(IReadOnlyList<(long Ms, double Npix)> Corrections,
    bool InitialOvershoot, bool InitialUndershoot, bool StictionSeen) {
}
