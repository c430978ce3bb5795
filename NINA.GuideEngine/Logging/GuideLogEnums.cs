/*
 * Enumerations for calibration directions and noise-reduction choices, each numbered from zero.
 */
namespace NINA.GuideEngine.Logging;

public enum GuideLogCalibrationDirection { West, East, Backlash, North, South, NudgeSouth }
public enum GuideLogNoiseReduction { None, Mean2x2, Median3x3 }
