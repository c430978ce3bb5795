using System;
using System.Linq;
using NINA.GuideEngine.Core;

namespace NINA.GuideEngine.Algorithms;

/// <summary>
/// Identifies a stored model by profile and mount; the storage key joins both
/// with a '|' separator.
/// </summary>
public sealed record PeriodicErrorKey(string ProfileId, string MountName)
{
    /// <summary>
    /// Null parts join as empty strings; for example ("p1", "EQ6") gives "p1|EQ6".
    /// </summary>
    public string StorageKey =>
        string.Join('|', new[] { ProfileId, MountName });
}

/// <summary>
/// Immutable display snapshot of the play (backlash) model.
/// </summary>
public sealed record PlayModelValues(
    double FullReversalMs,
    double SlackNorthMs,
    double SlackSouthMs,
    GuideDirection? Engaged,
    bool StateKnown,
    string Shape,
    double NoiseSigmaPx,
    int Reversals,
    int HeldMoves,
    double LearnedWindows,
    int LastCompensationMs,
    bool ShapeFromCalibration);

/// <summary>
/// Persistent state of the learned play model.
/// </summary>
public sealed record PlayModelState
{
    public DateTimeOffset LearnedAt { get; init; }

    /// <summary>
    /// Has no default, so it stays null unless set in the initializer.
    /// </summary>
    public double[] CalibratedWeights { get; init; }

    /// <summary>
    /// Record equality compares these arrays by reference, not by contents.
    /// </summary>
    public double[] LogPosterior { get; init; } = Array.Empty<double>();

    public double LearnedWindows { get; init; }
}
