/*
 * Internal immutable value pairing a DecDirectionNoteKind with a message string.
 */
namespace NINA.GuideEngine.Algorithms;

internal sealed record DecDirectionNote(DecDirectionNoteKind Kind, string Message) {
}
