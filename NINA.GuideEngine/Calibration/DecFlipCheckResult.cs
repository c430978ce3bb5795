/*
 * Carries the outcome of a Dec flip check as immutable values.
 */
namespace NINA.GuideEngine.Calibration;

/// <summary>
/// Being a record, two results are equal when all six values match.
/// </summary>
public sealed record DecFlipCheckResult(
    DecFlipVerdict Verdict,
    int FramesObserved,
    int CorrectionsEvaluated,
    int WrongSign,
    int RightSign,
    double TotalGrowthPx);
