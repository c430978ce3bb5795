using NINA.GuideEngine.Core;

namespace NINA.GuideEngine.Calibration;

/// <summary>
/// Measures Dec play and the Dec guide rate. North pulses are sent until the star
/// follows, then South pulses return it while the take-up is recorded.
/// </summary>
public sealed class DecPlayProbe
{
    /// <summary>Consecutive followed North steps before the South return starts.</summary>
    public const int EngagedMoves = 3;

    public const double MoveFraction = 0.6;

    /// <summary>A North step must show this fraction of its predicted move to count as followed.</summary>
    public const double MinMoveFraction = 0.25;

    /// <summary>Star movement aimed for with each pulse.</summary>
    public const double StepPx = 1.5;
    public const int MinStepMs = 50;

    private readonly double maxPlayMs;
    private double yRate;
    private bool started;
    private double lastPx, reversalPx;
    private int followed;
    private double maxSouthMs;
    private readonly List<double> northSteps = [];
    private readonly List<DecTakeUpPoint> takeUp = [];

    /// <param name="yRatePxPerMs">Initial Dec rate estimate.</param>
    /// <param name="maxStepMs">Longest pulse a single step may use.</param>
    /// <param name="maxPlayMs">Play budget used to bound the North and South pulses.</param>
    public DecPlayProbe(double yRatePxPerMs, int maxStepMs, double maxPlayMs)
    {
        if (yRatePxPerMs <= 0 || !double.IsFinite(yRatePxPerMs)) throw new ArgumentOutOfRangeException(nameof(yRatePxPerMs));
        yRate = yRatePxPerMs;
        this.maxPlayMs = maxPlayMs;
        // Math.Max keeps Clamp's bounds ordered when maxStepMs is below MinStepMs. For example,
        // 0.01 px/ms gives 150 ms.
        StepMs = (int)Math.Clamp(Math.Round(StepPx / yRate), MinStepMs, Math.Max(MinStepMs, maxStepMs));
    }

    public DecPlayProbePhase Phase { get; private set; }

    /// <summary>Pulse length that moves the star about StepPx.</summary>
    public int StepMs { get; }

    /// <summary>What this probe has commanded.</summary>
    public int NorthMs { get; private set; }
    public int SouthMs { get; private set; }

    public double RatePxPerMs => yRate;

    public bool RateMeasured { get; private set; }

    public IReadOnlyList<DecTakeUpPoint> TakeUp => takeUp;

    public string? FailureReason { get; private set; }

    /// <summary>North pulses moved the star South.</summary>
    public bool DecReversed { get; private set; }

    public string Status => Phase switch {
        DecPlayProbePhase.EngageNorth => $"Dec play: North {NorthMs} ms",
        DecPlayProbePhase.ReturnSouth => $"Dec play: South {SouthMs} ms",
        DecPlayProbePhase.Measured => "Dec play measured",
        _ => "Dec play not measured: " + FailureReason,
    };

    public double Progress => Phase switch {
        DecPlayProbePhase.EngageNorth => 0.4 * Math.Min(1d, followed / (double)EngagedMoves),
        DecPlayProbePhase.ReturnSouth => 0.4 + MoveFraction * Math.Clamp(SouthMs / Math.Max(1d, maxSouthMs), 0, 1),
        _ => 1,
    };

    /// <summary>At most one pulse per Dec reading.</summary>
    public PulseCommand? Update(double decPx)
    {
        // Finished probes and non-finite readings send nothing and leave state unchanged.
        if (Phase is DecPlayProbePhase.Measured or DecPlayProbePhase.Failed || !double.IsFinite(decPx)) return null;
        return Phase == DecPlayProbePhase.EngageNorth ? EngageNorth(decPx) : ReturnSouth(decPx);
    }

    public void Abort(string reason)
    {
        if (Phase is not (DecPlayProbePhase.Measured or DecPlayProbePhase.Failed)) Fail(reason);
    }

    private PulseCommand? EngageNorth(double decPx)
    {
        var stepPx = StepMs * yRate;

        // The first reading only sets the baseline, so no growth is recorded for it.
        if (!started) {
            started = true;
            lastPx = decPx;
            return North();
        }

        var growth = decPx - lastPx;
        lastPx = decPx;
        // Any short step resets the count, so only consecutive followed steps engage.
        followed = growth >= MinMoveFraction * stepPx ? followed + 1 : 0;
        northSteps.Add(growth);

        // decPx is the offset from the start, positive North. Three steps South of it means the
        // axis is reversed.
        if (decPx <= -EngagedMoves * stepPx) {
            DecReversed = true;
            return Fail("North pulses moved the star South");
        }

        // The previous step must reach 60% of the latest, so the star is moving steadily. Three
        // followed steps guarantee that northSteps[^2] exists.
        if (followed >= EngagedMoves && northSteps[^2] >= MoveFraction * growth) {
            // Measure first, because maxSouthMs divides by the updated rate. StepMs keeps the
            // value from the initial estimate.
            MeasureRate();
            Phase = DecPlayProbePhase.ReturnSouth;
            reversalPx = decPx;
            // Allow the play budget, twice the measured offset and two steps
            // before giving up on the South return.
            maxSouthMs = maxPlayMs + 2 * decPx / yRate + 2 * StepMs;
            return ReturnSouth(decPx);
        }

        // The North budget is the play allowance plus five steps, e.g. 2000 + 5 × 150 = 2750 ms.
        if (NorthMs >= maxPlayMs + 5 * StepMs) return Fail($"the star did not follow {NorthMs} ms of North pulses");
        return North();
    }

    private PulseCommand? ReturnSouth(double decPx)
    {
        var stepPx = StepMs * yRate;
        // Each point pairs cumulative South time with the distance back from the reversal. No
        // point is added before the first South pulse.
        if (SouthMs > 0) takeUp.Add(new DecTakeUpPoint(SouthMs, reversalPx - decPx));

        if (decPx <= 0.5 * stepPx) {
            Phase = DecPlayProbePhase.Measured;
            return null;
        }
        if (SouthMs >= maxSouthMs) {
            // Accept the measurement when the last South step still moved the
            // star by a whole step.
            if (takeUp.Count > 0 && takeUp[^1].MovedPx - (takeUp.Count > 1 ? takeUp[^2].MovedPx : 0) >= stepPx) {
                Phase = DecPlayProbePhase.Measured;
                return null;
            }
            return Fail($"the star did not follow {SouthMs} ms of South pulses");
        }

        // The last step goes only back to the start, so the star is not overrun.
        var durationMs = (int)Math.Clamp(Math.Round(decPx / yRate), MinStepMs, StepMs);
        SouthMs += durationMs;
        return new PulseCommand(GuideDirection.South, durationMs);
    }

    /// <summary>Rate from the last two North steps over their commanded time.</summary>
    private void MeasureRate()
    {
        const int tail = 2;
        // Count is at least three here. For example, 1.4 and 1.6 px over 2 × 150 ms give 0.01
        // px/ms.
        var rate = northSteps.Skip(northSteps.Count - tail).Sum() / (tail * (double)StepMs);
        if (rate > 0 && double.IsFinite(rate)) {
            yRate = rate;
            RateMeasured = true;
        }
    }

    private PulseCommand North()
    {
        NorthMs += StepMs;
        return new PulseCommand(GuideDirection.North, StepMs);
    }

    private PulseCommand? Fail(string reason)
    {
        Phase = DecPlayProbePhase.Failed;
        FailureReason = reason;
        return null;
    }
}

public enum DecPlayProbePhase { EngageNorth, ReturnSouth, Measured, Failed }
