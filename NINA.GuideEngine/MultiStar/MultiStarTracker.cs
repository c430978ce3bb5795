/*
 * Enumerations for multi-star tracking: bounding-box state, star-selection errors, tracked-star
 * status and tracker outcomes; none sets explicit values, so each counts from zero in declaration
 * order.
 */
namespace NINA.GuideEngine.MultiStar {
    public enum BoundingBoxState { Other, Selected, Calibrating, Guiding }

    public enum StarSelectionError { None, NoStar, NearEdge, Busy, NotLooping, Cancelled }

    public enum TrackedStarStatus {
        Primary, PrimaryLost, Used, Miss, ReferenceReset, Lost, DroppedZero, NotMeasured, Resnapped,
        FallbackUsed, FallbackRejected, NotGuiding, Settling, Stabilizing, BeyondMaxStars, GuideStarLost,
        Subframe, MultiStarOff,
    }

    public enum TrackerOutcome { Found, Estimated, Lost, JumpRejected, NoStarSelected }
}
