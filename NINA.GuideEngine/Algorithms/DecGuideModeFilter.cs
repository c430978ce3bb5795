/*
 * Gates guide pulses by Dec guide mode: RA moves always pass, and Dec moves in a direction the
 * mode forbids get zero duration.
 */
using NINA.GuideEngine.Core;

namespace NINA.GuideEngine.Algorithms;

public static class DecGuideModeFilter
{
    public static bool Allows(DecGuideMode mode, GuideDirection direction)
    {
        if (direction.Axis() != GuideAxis.Dec)
        {
            return true;
        }

        return mode switch
        {
            DecGuideMode.Off                       => false,
            DecGuideMode.North when direction == GuideDirection.South => false,
            DecGuideMode.South when direction == GuideDirection.North => false,
            _                                       => true
        };
    }

    public static int Apply(DecGuideMode mode, GuideDirection direction, int durationMs, bool isAlgorithmOrDeducedMove = true)
    {
        // Moves flagged as neither algorithm nor deduced skip the mode check, so Apply(Off, North,
        // 500, false) still returns 500.
        if (!isAlgorithmOrDeducedMove) return durationMs;

        return !Allows(mode, direction) ? 0 : durationMs;
    }
}
