/*
 * Two star-finding modes; Centroid is zero and so the default value.
 */
namespace NINA.GuideEngine.Stars;

public enum StarFindMode {
    Centroid,
    Peak,
}
