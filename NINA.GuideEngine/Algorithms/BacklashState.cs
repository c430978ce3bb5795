/*
 * Immutable pair of pulse lengths, SetPulseMs and PulseMs.
 */
namespace NINA.GuideEngine.Algorithms;

public sealed record BacklashState(int SetPulseMs, int PulseMs) {
}
