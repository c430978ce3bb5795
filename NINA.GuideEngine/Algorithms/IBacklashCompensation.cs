using System;
using NINA.GuideEngine.Core;

namespace NINA.GuideEngine.Algorithms;

/// <summary>
/// Backlash-compensation algorithm. Adjusts Dec move durations to account for
/// the mechanical lag between a direction reversal and the mount actually
/// responding.
/// </summary>
public interface IBacklashCompensation
{
    bool IsEnabled { get; }
    int PulseWidthMs { get; }
    /// <summary>
    /// Nullable, so implementations can report that no direction is known.
    /// </summary>
    GuideDirection? LastDirection { get; }

    /// <summary>
    /// <paramref name="yRawOffset"/> is the Y (Dec) offset in pixels;
    /// <paramref name="decMinMove"/> is the minimum-move threshold.
    /// </summary>
    void TrackResults(MoveOptions options, double yRawOffset, double decMinMove, double yRate, DateTimeOffset now = default);

    /// <summary>
    /// Returns the compensated Dec move duration in respect to backlash reversal.
    /// </summary>
    int Apply(MoveOptions options, double yGuideDistance, ref int yAmountMs, DateTimeOffset now = default);

    /// <summary>
    /// Decides whether the current step is held. Default implementation
    /// returns false (never holds).
    /// </summary>
    bool HoldMove(MoveOptions options, double yGuideDistance, double yRate, DateTimeOffset now = default)
    {
        return false;
    }

    void ResetState();

    /// <summary>
    /// Returns the duration less the compensation, never below zero.
    /// </summary>
    double EffectiveMs(GuideDirection direction, int durationMs, int compensationMs)
    {
        // 300 ms with 120 ms compensation gives 180; 100 ms with 120 ms gives 0 rather than -20.
        // The direction is ignored here.
        return Math.Max(0, durationMs - compensationMs);
    }

    /// <summary>
    /// No-op by default; implementations override it only if they track sent pulses.
    /// </summary>
    void PulseSent(GuideDirection direction, int durationMs) { }

    /// <summary>
    /// Also a no-op by default.
    /// </summary>
    void GearEngaged(GuideDirection direction) { }
}
